using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.Tools.Msi
{
	/// <summary>
	/// Every product installed on the machine, or the installations that match an InstanceParameters.
	/// </summary>
	public class ProductInstanceEnumerator : IEnumerable<ProductInstance>
	{
		private readonly InstanceParameters installation;

		/// <summary>
		/// Enumerates every installed product once.
		/// </summary>
		public ProductInstanceEnumerator() {}

		/// <summary>
		/// Enumerates the given product in each context the parameters name: the machine first, then the user.
		/// </summary>
		public ProductInstanceEnumerator(InstanceParameters installation)
		{
			this.installation=installation;
		}

		public IEnumerator<ProductInstance> GetEnumerator()
		{
			if (installation==null)
				return InstallerRegistry.Sids().SelectMany(InstallerRegistry.Products).Distinct()
					.Select(product => new ProductInstance(product)).GetEnumerator();

			var sids=new List<string>();
			if ((installation.Context & API.InstallContext.Machine)!=0)
				sids.Add(InstallerRegistry.MachineSid);
			if ((installation.Context & API.InstallContext.User)!=0 && installation.User!=null)
				sids.Add(installation.User.Value);
			return sids.Where(sid => ProductInstance.Installed(sid, installation.Product))
				.Select(sid => new ProductInstance(installation.Product, sid)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
