using System;
using System.Linq;

namespace Garletor.Tools.Msi
{
	/// <summary>
	/// A Windows Installer component.
	/// </summary>
	public class Component
	{
		private readonly Guid componentCode;

		public Component(Guid componentCode)
		{
			this.componentCode=componentCode;
		}

		/// <summary>
		/// True when an installed product has registered a path for the component.
		/// </summary>
		public bool IsInstalled => InstallerRegistry.Sids().Any(sid =>
		{
			using (var key=InstallerRegistry.OpenComponent(sid, componentCode))
				return key!=null && key.GetValueNames().Any(product =>
					!string.IsNullOrEmpty(key.GetValue(product) as string) && new ProductInstance(InstallerRegistry.Unpack(product)).IsInstalled);
		});
	}
}
