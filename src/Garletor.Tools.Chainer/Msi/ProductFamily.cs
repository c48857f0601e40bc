using System;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.Tools.Msi
{
	/// <summary>
	/// The products that share an upgrade code.
	/// </summary>
	public class ProductFamily
	{
		private readonly Guid upgradeCode;

		public ProductFamily(Guid upgradeCode)
		{
			this.upgradeCode=upgradeCode;
		}

		/// <summary>
		/// The installed products registered against the upgrade code.
		/// </summary>
		public IEnumerable<ProductInstance> FamilyMembers()
		{
			return InstallerRegistry.UpgradeCodeProducts(upgradeCode)
				.Select(product => new ProductInstance(product)).Where(product => product.IsInstalled);
		}
	}
}
