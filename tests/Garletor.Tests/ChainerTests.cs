/*
 * Tests the chainer's spies for products, files, XML, registry and system, and its step-outcome
 * types, on a machine that ChainerMachine builds once for the class. The fixture points Mono's
 * registry and the variables FileSpy reads into Host's folders. It then writes Windows Installer
 * keys, a file-based alternate registry view and plain CurrentUser values. The tests read these
 * back through ChainerServices, FileSpy and RegistrySpy and assert exact values and the exceptions
 * for bad arguments. Some tests set static state (DataStore, UILevel, FileSpy.SuiteFolder) that
 * stays set for the tests after them.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Garletor.Tools.Chainer;
using Garletor.Tools.Chainer.Customisation;
using Garletor.Tools.Chainer.DataCollection;
using Garletor.Tools.Common;
using Garletor.Tools.Msi;
using Microsoft.Win32;
using Xunit;

namespace Garletor.Tests
{
	/// <summary>
	/// The chain's machine, made once before any registry or FileSpy use: Mono's LocalMachine registry and the
	/// environment variables FileSpy reads point into a temporary folder. Mono reads HOME once at start, so the
	/// CurrentUser values go to a key of the tests' own, deleted at the end.
	/// </summary>
	public sealed class ChainerMachine : IDisposable
	{
		/// <summary>
		/// The constructor writes this code packed as 87654321DCBA10FE32547698BADCFE10: the first
		/// three groups are reversed digit by digit, and the two digits of each later byte are
		/// swapped.
		/// </summary>
		public const string Product = "{12345678-ABCD-EF01-2345-6789ABCDEF01}";
		/// <summary>
		/// Packed the same way, this becomes C0D0E0F0A0B080907060504030201000, the key name under
		/// UpgradeCodes.
		/// </summary>
		public const string UpgradeCode = "{0F0E0D0C-0B0A-0908-0706-050403020100}";
		/// <summary>
		/// Every group here repeats one digit, so the packed form only drops the braces and dashes.
		/// </summary>
		public const string ComponentCode = "{11111111-2222-3333-4444-555555555555}";
		/// <summary>
		/// The Products and Components keys go under this SID only, so a lookup in Machine context
		/// finds nothing.
		/// </summary>
		public const string UserSid = "S-1-5-21-1-2-3-1001";
		public Hosted Host { get; } = new Hosted();

		public ChainerMachine()
		{
			// Both variables must be set before the first Registry access, so that the
			// LocalMachine keys written below land under Host's folders.
			Environment.SetEnvironmentVariable("HOME", Host.Home);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Host.Registry);
			// FileSpy takes the package cache from ALLUSERSPROFILE, giving Root/all/Package Cache
			// in the file test.
			Environment.SetEnvironmentVariable("windir", Path.Combine(Host.Root, "windows"));
			Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Host.Root, "all"));
			// SystemSpy reports this value as the workgroup.
			Environment.SetEnvironmentVariable("GARLETOR_WORKGROUP", "TRANSLATORS");
			// The alternate registry view of the WinApi stand-in: a folder a key, a file a value.
			var alternate = Directory.CreateDirectory(Path.Combine(Host.Root, "alternate", "HKEY_LOCAL_MACHINE", "Software", "Demo", "Sub")).Parent.FullName;
			// The local alternate is the Demo folder, the parent of the Sub folder just created;
			// the view's root is the folder holding HKEY_LOCAL_MACHINE.
			Environment.SetEnvironmentVariable("GARLETOR_ALTERNATE_REGISTRY", Path.Combine(Host.Root, "alternate"));
			// Each value file has its type on the first line and its data after it; the
			// alternate-view test expects a string, the int 1523 and a two-item string array.
			File.WriteAllText(Path.Combine(alternate, "Edition"), "REG_SZ\nSixty-four\n");
			File.WriteAllText(Path.Combine(alternate, "Build"), "REG_DWORD\n1523\n");
			File.WriteAllText(Path.Combine(alternate, "Languages"), "REG_MULTI_SZ\nen-US\nde-DE\n");
			// The file named @ is the key's default value, read back through a path that ends in a
			// backslash.
			File.WriteAllText(Path.Combine(alternate, "@"), "REG_SZ\ndefault\n");
			// 5000000000 is above the int range, so the test expects it back as a long.
			File.WriteAllText(Path.Combine(alternate, "Sub", "Size"), "REG_QWORD\n5000000000\n");
			File.WriteAllText(Path.Combine(alternate, "Sub", "Marker"), "REG_NONE\n01 02\n");
			// Version is (2 << 24) + (1 << 16) + 5 = 33619973: major, minor and build packed into
			// one number, which ProductSpy reads as 2.1.5.
			const string userData = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\";
			// Packed GUIDs, as Windows Installer writes them.
			using (var key = Registry.LocalMachine.CreateSubKey(userData + UserSid + @"\Products\87654321DCBA10FE32547698BADCFE10\InstallProperties"))
				key.SetValue("Version", (2 << 24) + (1 << 16) + 5);
			// The upgrade-code key lists the packed product code as a value name, which links the
			// upgrade code to the product for AnyInstalled.
			using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\C0D0E0F0A0B080907060504030201000"))
				key.SetValue("87654321DCBA10FE32547698BADCFE10", "");
			// The component key maps the packed product code to a path, which IsComponentInstalled
			// looks for.
			using (var key = Registry.LocalMachine.CreateSubKey(userData + UserSid + @"\Components\11111111222233334444555555555555"))
				key.SetValue("87654321DCBA10FE32547698BADCFE10", "/opt/demo/demo.dll");
			// An empty value name sets the key's default value.
			using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Garletor.Tests\Sub"))
				key.SetValue("", "default");
			// The key holds two values (Name, Count) and one subkey (Sub): the counts the registry
			// test expects.
			using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Garletor.Tests"))
			{
				key.SetValue("Name", "Demo");
				key.SetValue("Count", 3);
			}
		}

		public void Dispose()
		{
			// The false argument makes a missing key no error; this key lies outside Host's
			// folders, so it must be deleted here.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Garletor.Tests", false);
			Host.Dispose();
		}
	}

	/// <summary>
	/// xUnit creates one ChainerMachine before the first test of the class, shares it, and disposes
	/// it after the last.
	/// </summary>
	public class ChainerTests : IClassFixture<ChainerMachine>
	{
		private readonly ChainerMachine machine;

		public ChainerTests(ChainerMachine machine)
		{
			this.machine = machine;
		}

		[Fact]
		public void ProductSpyReadsWhatWindowsInstallerRegistered()
		{
			var products = ChainerServices.ProductInfo;
			var product = new Guid(ChainerMachine.Product);
			Assert.True(products.IsInstalled(product));
			Assert.False(products.IsInstalled(Guid.NewGuid()));
			Assert.True(products.IsVersion(product, new Version(2, 1, 5)));
			// IsVersion needs an exact match, so 2.1 does not equal the registered 2.1.5, while
			// IsAtLeastVersion accepts 2.1 and rejects 2.2.
			Assert.False(products.IsVersion(product, new Version(2, 1)));
			Assert.True(products.IsAtLeastVersion(product, new Version(2, 1)));
			Assert.False(products.IsAtLeastVersion(product, new Version(2, 2)));
			Assert.Equal(new[] { product }, products.Products().Select(p => p.ProductCode));
			// The product is registered only under UserSid, so MachineAndUser finds it and Machine
			// alone does not.
			Assert.True(products.IsInstalled(new InstanceParameters(product, new SecurityIdentifier(ChainerMachine.UserSid), API.InstallContext.MachineAndUser)));
			Assert.False(products.IsInstalled(new InstanceParameters(product, new SecurityIdentifier(ChainerMachine.UserSid), API.InstallContext.Machine)));
			Assert.True(products.AnyInstalled(new Guid(ChainerMachine.UpgradeCode)));
			Assert.False(products.AnyInstalled(Guid.NewGuid()));
			Assert.True(products.IsComponentInstalled(new Guid(ChainerMachine.ComponentCode)));
			Assert.False(products.IsComponentInstalled(Guid.NewGuid()));

			// An empty GUID is rejected as an argument, not answered with false.
			Assert.Throws<ArgumentException>(() => products.IsVersion(Guid.Empty, new Version(1, 0)));
			Assert.Throws<ArgumentException>(() => products.IsAtLeastVersion(Guid.Empty, new Version(1, 0)));
			Assert.Throws<ArgumentException>(() => products.Product(new InstanceParameters(Guid.Empty, null, API.InstallContext.Machine)));
		}

		[Fact]
		public void FileSpyAnswersForATreeAndChecksItsArguments()
		{
			// Layout: tree/readme.txt (read-only) and tree/a/b/setup.msi, with folder c inside
			// a/b.
			var tree = Directory.CreateDirectory(Path.Combine(machine.Host.Root, "tree")).FullName;
			Directory.CreateDirectory(Path.Combine(tree, "a", "b", "c"));
			File.WriteAllText(Path.Combine(tree, "a", "b", "setup.msi"), "");
			File.WriteAllText(Path.Combine(tree, "readme.txt"), "");
			File.SetAttributes(Path.Combine(tree, "readme.txt"), FileAttributes.ReadOnly);
			var files = new FileSpy();
			var root = new PathString(tree);

			Assert.Equal(Path.Combine(machine.Host.Root, "all", "Package Cache"), files.SpecialFolderPath(FileSpy.SpecialFolder.PackageCache).ToString());
			Assert.Equal(Path.GetTempPath(), files.SpecialFolderPath(FileSpy.SpecialFolder.TempFolder).ToString());
			// SuiteFolder is static and must be rooted; it is returned as the same instance.
			FileSpy.SuiteFolder = root;
			Assert.Same(root, files.SpecialFolderPath(FileSpy.SpecialFolder.SuiteFolder));
			Assert.Throws<ArgumentException>(() => files.SpecialFolderPath(DayOfWeek.Monday));
			Assert.Throws<ArgumentException>(() => FileSpy.SuiteFolder = new PathString("relative"));
			Assert.Throws<ArgumentNullException>(() => FileSpy.LogFolder = null);

			Assert.True(files.FileExists(root / new PathString("readme.txt")));
			Assert.True(files.DirectoryExists(root / new PathString("a")));
			// The root holds only readme.txt and folder a, and the counts do not include deeper
			// levels.
			Assert.Equal(1, files.FileCount(root));
			Assert.Equal(1, files.SubdirectoryCount(root));
			Assert.True(files.IsPathReadOnly(root / new PathString("readme.txt")));
			Assert.False(files.IsPathReadOnly(root));
			Assert.Throws<FileNotFoundException>(() => files.IsPathReadOnly(root / new PathString("none")));
			Assert.True(files.IsPathLocal(root));
			Assert.False(files.IsPathLocal(new PathString(@"\\server\share")));
			Assert.Equal(typeof(FileSpy).Assembly.GetName().Version, files.FileVersion(new PathString(typeof(FileSpy).Assembly.Location)));
			Assert.Throws<ArgumentException>(() => files.FileVersion(root));
			Assert.NotNull(files.MostAvailableSpace());

			// Both setup.msi and folder c sit two folders down (a, then b), so depths 0 and 1 miss
			// them and depth 2 finds them.
			files.SearchDepth = 0;
			Assert.Null(files.FindFile(root, new PathString("setup.msi")));
			files.SearchDepth = 1;
			Assert.Null(files.FindFile(root, new PathString("setup.msi")));
			Assert.Null(files.FindDirectory(root, new PathString("c")));
			files.SearchDepth = 2;
			Assert.Equal(Path.Combine(tree, "a", "b", "setup.msi"), files.FindFile(root, new PathString("*.msi")).ToString());
			Assert.Equal(Path.Combine(tree, "a", "b", "c"), files.FindDirectory(root, new PathString("c")).ToString());
			files.SearchDepth = FileSpy.SEARCHALL;
			Assert.NotNull(files.FindFile(root, new PathString("setup.msi")));
			// Depths below SEARCHALL are out of range.
			Assert.Throws<ArgumentOutOfRangeException>(() => files.SearchDepth = -2);
			// A rooted path is refused as the name to look for.
			Assert.Throws<ArgumentException>(() => files.FindFile(root, root));
			Assert.Throws<ArgumentNullException>(() => files.FileExists(null));
			Assert.Throws<ArgumentNullException>(() => files.FindDirectory(root, null));
		}

		[Fact]
		public void XmlDocumentSpyQueriesAFile()
		{
			var file = Path.Combine(machine.Host.Root, "suite.xml");
			// Two package elements, holding two file elements and one file element, plus a name
			// element.
			File.WriteAllText(file, "<suite><package id='a'><file/><file/></package><package id='b'><file/></package><name>Demo</name></suite>");
			var xml = ChainerServices.CreateXMLInfo(new PathString(file));

			Assert.True(xml.NodeExists("/suite/package[@id='b']"));
			Assert.False(xml.NodeExists("/suite/missing"));
			Assert.Equal(3, xml.SubelementCount("/suite/package"));
			Assert.Equal("Demo", xml.GetValue("/suite/name"));
			// XPath positions count from 1, so package[2] is the one with id b.
			Assert.Equal("b", xml.GetValue("/suite/package[2]/@id"));
			Assert.Equal(2, xml.Select("//package").Count);
			// A missing node makes GetValue and SubelementCount throw, while NodeExists only
			// answers false.
			Assert.Throws<ArgumentException>(() => xml.GetValue("/suite/missing"));
			Assert.Throws<ArgumentException>(() => xml.SubelementCount("/suite/missing"));
			Assert.Throws<ArgumentNullException>(() => xml.NodeExists(null));
			Assert.Throws<ArgumentNullException>(() => ChainerServices.CreateXMLInfo(null));
		}

		[Fact]
		public void RegistrySpyReadsTheNormalViewAndRejectsBadPaths()
		{
			var registry = ChainerServices.RegistryInfo;
			// Hive names are accepted in short or long form and in any case, and a bare hive is
			// valid; a near miss such as HKEY_LOCAL_MACHINEX is not.
			Assert.True(RegistrySpy.IsValidPath(@"hklm\Software"));
			Assert.True(RegistrySpy.IsValidPath("HKEY_CURRENT_USER"));
			Assert.False(RegistrySpy.IsValidPath(@"HKEY_LOCAL_MACHINEX\Software"));
			Assert.False(RegistrySpy.IsValidPath(null));

			Assert.True(registry.KeyExists(@"HKCU\Software\Garletor.Tests"));
			Assert.False(registry.KeyExists(@"HKCU\Software\None"));
			Assert.True(registry.ValueExists(@"HKCU\Software\Garletor.Tests\Name"));
			Assert.False(registry.ValueExists(@"HKCU\Software\Garletor.Tests\None"));
			Assert.False(registry.ValueExists(@"HKCU\Software\None\Name"));
			Assert.Equal(1, registry.SubkeyCount(@"HKCU\Software\Garletor.Tests"));
			Assert.Equal(2, registry.ValueCount(@"HKCU\Software\Garletor.Tests"));
			Assert.Equal("Demo", registry.GetValue(@"HKEY_CURRENT_USER\Software\Garletor.Tests\Name"));
			Assert.Equal(3, registry.GetValue(@"HKCU\Software\Garletor.Tests\Count"));
			// A trailing backslash names the key's default value, set to default by the fixture.
			Assert.Equal("default", registry.GetValue(@"HKCU\Software\Garletor.Tests\Sub\"));

			Assert.Throws<ArgumentNullException>(() => registry.KeyExists(null));
			Assert.Throws<ArgumentException>(() => registry.KeyExists(@"HKXX\Software"));
			Assert.Throws<ArgumentException>(() => registry.SubkeyCount(@"HKCU\Software\None"));
			Assert.Throws<ArgumentException>(() => registry.ValueCount(@"HKCU\Software\None"));
			Assert.Throws<ArgumentException>(() => registry.GetValue(@"HKCU\Software\Garletor.Tests\None"));
		}

		[Fact]
		public void SystemSpyAnswersFromTheRunningSystem()
		{
			var system = ChainerServices.SystemInfo;
			Assert.Equal(Environment.Is64BitOperatingSystem, system.Is64BitOS);
			var self = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
			// The match ignores case, and the name must not carry the .exe extension.
			Assert.True(system.IsProcessRunning(self.ToUpperInvariant()));
			Assert.False(system.IsProcessRunning(self + ".exe"));
		}

		[Fact]
		public void SystemSpyAsksWindowsThroughTheStandIn()
		{
			var system = ChainerServices.SystemInfo;
			Assert.Equal(SystemSpy.OSProductTypes.WorkStation, system.OSProduct);
			Assert.Equal(0, system.ServicePackMajor);
			// This value comes from GARLETOR_WORKGROUP, which the fixture set.
			Assert.Equal("TRANSLATORS", system.WorkGroup);
			Assert.True(system.PrivilegeIsGranted(Privilege.ChangeNotify));
			Assert.True(system.PrivilegeIsEnabled(Privilege.ChangeNotify));
			// SeShutdownPrivilege stands for the capability CAP_SYS_BOOT (22).
			var effective = File.ReadAllLines("/proc/self/status").Single(line => line.StartsWith("CapEff:")).Substring(7).Trim();
			// CapEff is the hex mask of effective capabilities; Substring(7) drops the
			// seven-character label, and bit 22 decides whether Shutdown counts as enabled.
			Assert.Equal((Convert.ToUInt64(effective, 16) >> 22 & 1) == 1, system.PrivilegeIsEnabled(Privilege.Shutdown));
		}

		[Fact]
		public void RegistrySpyReadsTheAlternateViewAndReportsWhatIsMissing()
		{
			var registry = ChainerServices.RegistryInfo;
			var alternate = RegistrySpy.View.Alternate;
			Assert.True(registry.KeyExists(@"HKLM\Software\Demo", alternate));
			Assert.False(registry.KeyExists(@"HKLM\Software\None", alternate));
			Assert.True(registry.ValueExists(@"HKLM\Software\Demo\Edition", alternate));
			Assert.False(registry.ValueExists(@"HKLM\Software\Demo\None", alternate));
			Assert.False(registry.ValueExists(@"HKLM\Software\None\Edition", alternate));
			Assert.Equal(1, registry.SubkeyCount(@"HKLM\Software\Demo", alternate));
			// The values are Edition, Build, Languages and @, so four; Sub is the only subkey.
			Assert.Equal(4, registry.ValueCount(@"HKLM\Software\Demo", alternate));
			Assert.Equal("Sixty-four", registry.GetValue(@"HKLM\Software\Demo\Edition", alternate));
			Assert.Equal(1523, registry.GetValue(@"HKLM\Software\Demo\Build", alternate));
			Assert.Equal(new[] { "en-US", "de-DE" }, registry.GetValue(@"HKLM\Software\Demo\Languages", alternate));
			Assert.Equal("default", registry.GetValue(@"HKLM\Software\Demo\", alternate));
			Assert.True(registry.ValueExists(@"HKLM\Software\Demo\Sub\Size", alternate));
			Assert.Equal(5000000000L, registry.GetValue(@"HKLM\Software\Demo\Sub\Size", alternate));
			// REG_NONE data written as hex pairs comes back as the bytes 1 and 2.
			Assert.Equal(new byte[] { 1, 2 }, registry.GetValue(@"HKLM\Software\Demo\Sub\Marker", alternate));

			Assert.Throws<ArgumentException>(() => registry.GetValue(@"HKLM\Software\Demo\None", alternate));
			Assert.Throws<ArgumentException>(() => registry.GetValue(@"HKLM\Software\None\Edition", alternate));
			Assert.Throws<ArgumentException>(() => registry.SubkeyCount(@"HKLM\Software\None", alternate));
			// A bare hive path opens no key in the alternate view.
			Assert.False(registry.KeyExists("HKLM", alternate));
			// A bare hive opens no key in this view, so counting its values throws.
			Assert.Throws<ArgumentException>(() => registry.ValueCount("HKEY_LOCAL_MACHINE", alternate));
		}

		[Fact]
		public void ChainStateAndStepOutcomesKeepTheirRules()
		{
			// DataStore is static and refuses null.
			Assert.Throws<ArgumentNullException>(() => ChainerServices.DataStore = null);
			var store = new SymbolTable { ["InstallDir"] = "/opt/demo" };
			ChainerServices.DataStore = store;
			Assert.Same(store, ChainerServices.DataStore);

			var failure = new TaskResult(TaskResultTypes.Failure, true);
			Assert.Equal(WorkflowDirection.Backwards, new StepEndingEventArgs(WorkflowDirection.Backwards).Direction);
			Assert.Equal(WorkflowDirection.Backwards, new StepEndingEventArgs(WorkflowDirection.Backwards, new TaskResult(TaskResultTypes.Skipped, false)).Direction);
			// A failure result turns the direction to Forwards even when Backwards was asked; a
			// skipped result keeps Backwards.
			Assert.Equal(WorkflowDirection.Forwards, new StepEndingEventArgs(WorkflowDirection.Backwards, failure).Direction);
			Assert.Same(failure, new StepEndingEventArgs(failure).Result);
			Assert.Throws<ArgumentNullException>(() => new StepEndingEventArgs(WorkflowDirection.Forwards, null));
			var text = new StepEndingEventArgs(failure).ToString();
			// With a result alone the direction is Forwards; the lines are separated by \r\n and
			// no newline ends the text.
			Assert.StartsWith("Garletor.Tools.Chainer.StepEndingEventArgs: direction = Forwards\r\nResult: ", text);
			Assert.Contains("Failure", text);
			Assert.False(text.EndsWith("\n"));
		}

		[Fact]
		public void CollectorControlFinishesAtOnceUnlessTheInterfaceIsNormal()
		{
			var finished = new System.Collections.Generic.List<FinishedEventArgs>();
			using (var collector = new CollectorControl())
			{
				collector.Finished += (sender, e) => finished.Add(e);
				// At Normal level Run raises no Finished; at Silent it raises Finished at once,
				// successful, with the run's direction, so only the second run is recorded.
				ChainerServices.UILevel = UserInterfaceLevel.Normal;
				collector.Run(1, WorkflowDirection.Forwards);
				Assert.Empty(finished);
				ChainerServices.UILevel = UserInterfaceLevel.Silent;
				collector.Run(2, WorkflowDirection.Backwards);
			}
			Assert.Equal(WorkflowDirection.Backwards, Assert.Single(finished).Direction);
			Assert.True(finished[0].Result.Succeeded);
			// Built from a result alone, FinishedEventArgs takes the direction NextStep.
			Assert.Equal(WorkflowDirection.NextStep, new FinishedEventArgs(new TaskResult(TaskResultTypes.Failure, false)).Direction);
			Assert.Throws<ArgumentNullException>(() => new FinishedEventArgs((TaskResult)null));
		}
	}
}
