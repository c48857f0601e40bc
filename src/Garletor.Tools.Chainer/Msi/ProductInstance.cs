using System;

namespace Garletor.Tools.Msi
{
	/// <summary>
	/// A product as Windows Installer has registered it on this machine.
	/// </summary>
	public class ProductInstance
	{
		private readonly Guid productCode;
		private readonly string sid;

		/// <summary>
		/// The product with the given code, in whichever context it is installed.
		/// </summary>
		public ProductInstance(Guid productCode) : this(productCode, null) {}

		internal ProductInstance(Guid productCode, string sid)
		{
			this.productCode=productCode;
			this.sid=sid ?? Array.Find(InstallerRegistry.Sids(), s => Installed(s, productCode));
		}

		internal static bool Installed(string sid, Guid productCode)
		{
			using (var key=InstallerRegistry.OpenInstallProperties(sid, productCode))
				return key!=null;
		}

		/// <summary>
		/// The product code.
		/// </summary>
		public Guid ProductCode => productCode;

		/// <summary>
		/// True when the product is installed.
		/// </summary>
		public bool IsInstalled => sid!=null;

		/// <summary>
		/// The installed version, packed as major&lt;&lt;24 + minor&lt;&lt;16 + build; 0 when not installed.
		/// </summary>
		public int VersionNumber
		{
			get
			{
				if (sid==null)
					return 0;
				using (var key=InstallerRegistry.OpenInstallProperties(sid, productCode))
					return Convert.ToInt32(key.GetValue("Version", 0));
			}
		}

		public override string ToString()
		{
			return productCode.ToString("B").ToUpperInvariant();
		}
	}
}
