using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;

namespace Garletor.Tools.Msi
{
	/// <summary>
	/// Reads what Windows Installer registers under HKLM: products, upgrade codes and components,
	/// each keyed by its packed GUID.
	/// </summary>
	internal static class InstallerRegistry
	{
		internal const string MachineSid="S-1-5-18";
		private const string USERDATA=@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData";
		private const string UPGRADECODES=@"SOFTWARE\Classes\Installer\UpgradeCodes";

		/// <summary>
		/// Packs a GUID as Windows Installer writes it in the registry: the first three groups
		/// reversed, then each byte of the rest with its two digits swapped.
		/// </summary>
		internal static string Pack(Guid guid)
		{
			var text=guid.ToString("N").ToUpperInvariant();
			var packed=new StringBuilder();
			foreach (var group in new[] {text.Substring(0, 8), text.Substring(8, 4), text.Substring(12, 4)})
			{
				var chars=group.ToCharArray();
				Array.Reverse(chars);
				packed.Append(chars);
			}
			for (var i=16; i<32; i+=2)
				packed.Append(text[i+1]).Append(text[i]);
			return packed.ToString();
		}

		/// <summary>
		/// The GUID that a packed GUID stands for (packing is its own inverse).
		/// </summary>
		internal static Guid Unpack(string packed)
		{
			return new Guid(Pack(new Guid(packed)));
		}

		/// <summary>
		/// The security identifiers that installed products or components are registered under.
		/// </summary>
		internal static string[] Sids()
		{
			using (var key=Registry.LocalMachine.OpenSubKey(USERDATA))
				return key==null ? new string[0] : key.GetSubKeyNames();
		}

		/// <summary>
		/// The InstallProperties key of a product installed under the given SID, or null.
		/// </summary>
		internal static RegistryKey OpenInstallProperties(string sid, Guid product)
		{
			return Registry.LocalMachine.OpenSubKey(USERDATA+@"\"+sid+@"\Products\"+Pack(product)+@"\InstallProperties");
		}

		/// <summary>
		/// The products installed under the given SID.
		/// </summary>
		internal static IEnumerable<Guid> Products(string sid)
		{
			using (var key=Registry.LocalMachine.OpenSubKey(USERDATA+@"\"+sid+@"\Products"))
				foreach (var packed in key==null ? new string[0] : key.GetSubKeyNames())
					yield return Unpack(packed);
		}

		/// <summary>
		/// The products registered against an upgrade code.
		/// </summary>
		internal static IEnumerable<Guid> UpgradeCodeProducts(Guid upgradeCode)
		{
			using (var key=Registry.LocalMachine.OpenSubKey(UPGRADECODES+@"\"+Pack(upgradeCode)))
				foreach (var packed in key==null ? new string[0] : key.GetValueNames())
					yield return Unpack(packed);
		}

		/// <summary>
		/// The component's key under the given SID: one value a product, holding the component's path.
		/// </summary>
		internal static RegistryKey OpenComponent(string sid, Guid component)
		{
			return Registry.LocalMachine.OpenSubKey(USERDATA+@"\"+sid+@"\Components\"+Pack(component));
		}
	}
}
