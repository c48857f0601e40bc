using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;

using Garletor.Tools.Common;
using Garletor.Tools.Msi;

namespace Garletor.Tools.Chainer.Customisation
{
	/// <summary>
	/// Class threads together various services (which should be implemented before use).
	/// </summary>
	public static class ChainerServices
	{
		/// <summary>
		/// Null until DataStore is first set. The setter rejects null, so once assigned it can't be
		/// cleared.
		/// </summary>
		private static SymbolTable sharedData;

		/// <summary>
		/// The user interface mode which is used by the customisation libraries.
		/// </summary>
		public static UserInterfaceLevel UILevel {get;set;}

		/// <summary>
		/// A data store for the steps associated with a suite's chains. This
		/// should be accessed within the arguments list (any changes made to
		/// values stored within during a step's execution will not be saved).
		/// </summary>
		public static SymbolTable DataStore
		{
			get {return sharedData;}
			set
			{
				// Null is refused so steps reading DataStore after setup never get a null store.
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				sharedData = value;
			}
		}

		/// <summary>
		/// Packages that will be installed as part of a suite installation. This can be used
		/// to set the installation parameters for that package.
		/// 
		/// Keys should be the id of a package, as used in the SuiteContents.XML file. Values
		/// should implement one of the concrete, package specific interface.
		/// </summary>
		public static IDictionary<string, InstallerPackageInterface> Packages { get; set; }=new Dictionary<string, InstallerPackageInterface>();

		/// <summary>
		/// Provides methods for investigating the presence and state of installed products.
		/// </summary>
		public static ProductSpy ProductInfo {get;} = new ProductSpy();

		/// <summary>
		/// Provides methods for investigating the current state of the registry.
		/// </summary>
		public static RegistrySpy RegistryInfo {get;} = new RegistrySpy();

		/// <summary>
		/// Provides methods for investigating the current state of the file system.
		/// </summary>
		public static FileSpy FileInfo {get;} = new FileSpy();

		/// <summary>
		/// Gets XML info intrepreter for given file.
		/// </summary>
		/// <param name="path">Absolute path to XML file to be examined.</param>
		/// <returns>All-singing all-dancing interpreter of the XML file.</returns>
		public static XMLDocumentSpy CreateXMLInfo(PathString path)
		{
			return new XMLDocumentSpy(path);
		}

		/// <summary>
		/// Provides methods for investigating the current state of the system.
		/// </summary>
		public static SystemSpy SystemInfo {get;} = new SystemSpy();
	}

	public class ProductSpy
	{
		private const string REPORT_NO_PRODUCT="Product code cannot be empty.";

		/// <summary>
		/// Tests whether product is registered on machine.
		/// </summary>
		/// <param name="productCode">Guid which product is registered under.</param>
		/// <returns>True if registered, else false.</returns>
		/// <remarks>Product doesn't need to have write access to the registry.</remarks>
		public bool IsInstalled(Guid productCode)
		{
			return new ProductInstance(productCode).IsInstalled;
		}

		/// <summary>
		/// Tests whether product is registered in the given context on the machine.
		/// </summary>
		public bool IsInstalled(InstanceParameters installation)
		{
			return (Product(installation)!=null);
		}

		/// <summary>
		/// Tests whether a specific version of a product is registered under the machine.
		/// </summary>
		/// <param name="productCode">Guid which product is registered under.</param>
		/// <param name="ver">Version of product.</param>
		/// <returns>True if the product is found and of the exact version, false otherwise.</returns>
		/// <remarks>Product doesn't need to have write access to the registry.</remarks>
		public bool IsVersion(Guid productCode, Version ver)
		{
			if (productCode==Guid.Empty)
				throw new ArgumentException(REPORT_NO_PRODUCT, nameof(productCode));

			// A Version built from two or three parts reports -1 for the missing parts, so they
			// become 0. Revision is always dropped. For example, 2.1 becomes 2.1.0.0.
			ver=new Version(ver.Major, ver.Minor==-1 ? 0 : ver.Minor, ver.Build==-1 ? 0 : ver.Build, 0);

			var prod=new ProductInstance(productCode);

			// Versions are packed as major<<24 + minor<<16 + build to compare with VersionNumber.
			// For 2.1.0 that is 33554432 + 65536 + 0 = 33619968. The match must be exact.
			return prod.IsInstalled &&
				prod.VersionNumber==((ver.Major<<24)+(ver.Minor<<16)+ver.Build);
		}

		/// <summary>
		/// Tests whether a specific version or greater of a product is registered under the machine.
		/// </summary>
		/// <param name="productCode">Guid which product is registered under.</param>
		/// <param name="ver">Version of product.</param>
		/// <returns>True if the product is found and of the exact version or greater, false otherwise.</returns>
		/// <remarks>Product doesn't need to have write access to the registry.</remarks>
		public bool IsAtLeastVersion(Guid productCode, Version ver)
		{
			if (productCode==Guid.Empty)
				throw new ArgumentException(REPORT_NO_PRODUCT, nameof(productCode));

			ver=new Version(ver.Major, ver.Minor==-1 ? 0 : ver.Minor, ver.Build==-1 ? 0 : ver.Build, 0);
			var prod=new ProductInstance(productCode);

			// This uses the same packing as IsVersion but with >=. For example, 1.2.300 packs to
			// 16777216 + 131072 + 300 = 16908588, and any installed packed value at or above that
			// passes.
			return prod.IsInstalled &&
				prod.VersionNumber>=((ver.Major<<24)+(ver.Minor<<16)+ver.Build);
		}

		/// <summary>
		/// Fetches product with given product GUID, if registered under this machine.
		/// </summary>
		/// <param name="productCode">Guid which product is registered under.</param>
		/// <returns>Representation of product if found, else null.</returns>
		public ProductInstance Product(Guid productCode)
		{
			// Searches for the current user's SID in both the machine and user contexts.
			return Product(new InstanceParameters(productCode, WindowsIdentity.GetCurrent().User,
				Msi.API.InstallContext.MachineAndUser));
		}

		/// <summary>
		/// Fetches matching product from this machine.
		/// </summary>
		/// <param name="installation">Includes both product GUID and where to look.</param>
		public ProductInstance Product(InstanceParameters installation)
		{
			// An empty product code is rejected before any enumeration is started.
			if (installation.Product==Guid.Empty)
				throw new ArgumentException(REPORT_NO_PRODUCT, nameof(installation)+"."+ nameof(installation.Product));

			// Only the first match is returned, or null when nothing matches. Later instances in
			// other contexts are ignored.
			return Products(installation).FirstOrDefault();
		}

		/// <summary>
		/// Fetches every product registered against the machine.
		/// </summary>
		/// <returns>IEnumerable for ProductInstances.</returns>
		public IEnumerable<ProductInstance> Products()
		{
			return new ProductInstanceEnumerator();
		}

		/// <summary>
		/// Fetches all products matching the given specification, or none if nothing is found.
		/// </summary>
		/// <param name="installation">Product code and place to look.</param>
		/// <returns>IEnumerable for ProductInstances.</returns>
		public IEnumerable<ProductInstance> Products(InstanceParameters installation)
		{
			return new ProductInstanceEnumerator(installation);
		}

		/// <summary>
		/// Tests whether anythig in the product family identified by the given upgrade 
		/// code is installed under the local machine.
		/// </summary>
		public bool AnyInstalled(Guid upgradeCode)
		{
			// True as soon as one family member is enumerated. Enumeration stops after the first
			// one.
			return Family(upgradeCode).GetEnumerator().MoveNext();
		}

		/// <summary>
		/// Fetches all products that are related to the given upgrade code.
		/// </summary>
		/// <param name="upgradeCode">Guid identifyging product relationship.</param>
		public IEnumerable<ProductInstance> Family(Guid upgradeCode)
		{
			return new ProductFamily(upgradeCode).FamilyMembers();
		}

		/// <summary>
		/// Tests whether given component is installed.
		/// </summary>
		/// <param name="component">Component to test for.</param>
		/// <returns>True if a path exists between the product and a feature in which the given component is found.</returns>
		/// <remarks>Product doesn't need to have write access to the registry.</remarks>
		public bool IsComponentInstalled(Guid component)
		{
			// Relies on the component lookup alone. No product code is involved.
			return new Msi.Component(component).IsInstalled;
		}
	}

	/// <summary>
	/// Provides methods for finding the details of files known to chainer.
	/// </summary>
	public class FileSpy
	{
		private const string ERRORNULLPATH = "The path cannot be null.";
		private const string ERRORINVALIDPATH = "The path '{0}' is not valid.";
		private const string ERRORNOPATH = "The path does not exist.";
		private const string ERRORNOTABSOLUTE = "The path '{0}' must be absolute.";
		private const string ERRORABSOLUTEPATH = "The path '{0}' must be relative.";
		private const string ERRORINVALIDDEPTH = "'{0}' is not a valid value for SearchDepth. Valid values are SEARCHALL or 0 or greater.";
		private const string ERRORINVALIDENUM = "The argument to FileSpy.SpecialFolder() must be a member of "+
			"the Environment.SpecialFolder enum or a member of the FileSpy.SpecialFolder enum.";
		private const string ERRORPATHISDIRECTORY = "'{0}' is a directory, not a file.";

		/// <summary>
		/// Used to direct system scan to search all folders.
		/// </summary>
		public const short SEARCHALL = -1;

		private static readonly PathString GARLETORCOMMONDIR;
		private static readonly PathString DEFAULTLOGFOLDER;
		private static readonly PathString TEMPFOLDER;
		private static readonly PathString SYSNATIVEFOLDER;
		private static readonly PathString PACKAGECACHE;

		/// <summary>
		/// suiteDirectory and logDirectory stay null until their setters run, and SpecialFolderPath
		/// returns null for them until then.
		/// </summary>
		private static PathString suiteDirectory;
		private static PathString logDirectory;

		private short depth; //Amount of folders down to search from the given directory when doing compound file operations.

		/// <summary>
		/// Sets FileSpy up with some useful paths.
		/// </summary>
		static FileSpy()
		{
			//System.
			GARLETORCOMMONDIR=new PathString(Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "GARLETOR"));
			DEFAULTLOGFOLDER=new PathString(Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"GARLETOR\Chainer\Logs"));
			TEMPFOLDER=new PathString(Path.GetTempPath());
			// On a 64-bit OS this points to %windir%\Sysnative, otherwise to the System folder.
			SYSNATIVEFOLDER=new SystemSpy().Is64BitOS ? new PathString(Environment.GetEnvironmentVariable("windir"))
				/new PathString("Sysnative") : new PathString(Environment.GetFolderPath(Environment.SpecialFolder.System));
			// Built from the ALLUSERSPROFILE environment variable plus "Package Cache".
			PACKAGECACHE=new PathString(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"))
				/new PathString(@"Package Cache");
		}

		/// <summary>
		/// The suite we are interested in. Should be set up as part of initialization or before using functionality
		/// that needs to know about it.
		/// </summary>
		public static PathString SuiteFolder
		{
			set
			{
				if (value==null)
					throw new ArgumentNullException(nameof(value));

				// Relative paths are refused, so SuiteFolder always holds an absolute path.
				if (!value.IsAbsolute)
					throw new ArgumentException(string.Format(ERRORNOTABSOLUTE, value));

				suiteDirectory=value;
			}
		}

		/// <summary>
		/// The directory where log files for this suite should be written. Should be set up as part of initialization or before using functionality
		/// that needs to know about it.
		/// </summary>
		public static PathString LogFolder
		{
			set
			{
				if (value==null)
					throw new ArgumentNullException(nameof(value));

				// Relative paths are refused, so LogFolder always holds an absolute path.
				if (!value.IsAbsolute)
					throw new ArgumentException(string.Format(ERRORNOTABSOLUTE, value));

				logDirectory=value;
			}
		}

		/// <summary>
		/// When set to SEARCHALL, all sub directories will be investigated. When set to 0 
		/// the top level directory only will be checked. When set to a value greater than 0 that many levels of
		/// subdirectory will be investigated.
		/// </summary>
		public short SearchDepth
		{
			get {return depth;}
			set
			{
				// SEARCHALL (-1) is the only negative value accepted. For example, 3 means three
				// levels below the start folder.
				if (value<0 && value!=SEARCHALL)
					throw new ArgumentOutOfRangeException(nameof(value), string.Format(ERRORINVALIDDEPTH, value));

				depth=value;
			}
		}

		/// <summary>
		/// Useful system paths.
		/// </summary>
		public enum SpecialFolder {GARLETORCommon=1000,DefaultLogFolder,SuiteFolder,
			TempFolder,SysNativeFolder,LogFolder,PackageCache};

		/// <summary>
		/// Provides access to a selected list of useful directories.
		/// </summary>
		/// <param name="specialDirectory">Must either be a member of the Environment.SpecialFolder enum or the FileSpy.SpecialFolder enum.</param>
		/// <returns>Path to the special directory.</returns>
		public PathString SpecialFolderPath(Enum specialDirectory)
		{
			// Dispatches on the boxed enum's type. A null argument, or an enum of any other type,
			// reaches the ArgumentException branch.
			if (specialDirectory is Environment.SpecialFolder)
				return new PathString(Environment.GetFolderPath((Environment.SpecialFolder)specialDirectory));
			else if (specialDirectory is SpecialFolder)
			{
				if ((SpecialFolder)specialDirectory==SpecialFolder.GARLETORCommon)
					return GARLETORCOMMONDIR;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.DefaultLogFolder)
					return DEFAULTLOGFOLDER;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.SuiteFolder)
					return suiteDirectory;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.TempFolder)
					return TEMPFOLDER;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.SysNativeFolder)
					return SYSNATIVEFOLDER;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.LogFolder)
					return logDirectory;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.PackageCache)
					return PACKAGECACHE;
				else if ((SpecialFolder)specialDirectory==SpecialFolder.GARLETORCommon)
					return GARLETORCOMMONDIR;
				else
					throw new NotImplementedException("Programmer error. "+
						"FileSpy.SpecialFolder enum contains a value not implemented in SpecialDirectory function.");
			}
			else
				throw new ArgumentException(ERRORINVALIDENUM, nameof(specialDirectory));
		}

		/// <summary>
		/// Checks whether a file is present on the file system.
		/// </summary>
		/// <param name="path">Path to the file to be checked.</param>
		/// <returns>True if file exists.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is deemed invalid.</exception>
		public bool FileExists(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			return File.Exists(path.ToString());
		}

		/// <summary>
		/// Checks whether a directory is present on the file system.
		/// </summary>
		/// <param name="path">Path to the file to be checked.</param>
		/// <returns>True if file exists.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public bool DirectoryExists(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			return Directory.Exists(path.ToString());
		}

		/// <summary>
		/// The number of files in a directory.
		/// </summary>
		/// <param name="path">An existing directory.</param>
		/// <returns>Number of files in directory.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public int FileCount(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			return Directory.GetFiles(path.ToString()).Length;
		}

		/// <summary>
		/// The number of sub-directories in a directory.
		/// </summary>
		/// <param name="path">An existing directory.</param>
		/// <returns>Number of sub-directories in the given directory.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public int SubdirectoryCount(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			return Directory.GetDirectories(path.ToString()).Length;
		}

		/// <summary>
		/// Tests whether the given path is read only.
		/// </summary>
		/// <param name="path">Path to check.</param>
		/// <returns>True if the path is read only, false if not. </returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.IO.FileNotFoundException">Thrown when path is not valid.</exception>
		public bool IsPathReadOnly(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			if (FileExists(path))
				return (File.GetAttributes(path.ToString()) & FileAttributes.ReadOnly)!=0;
			else if (DirectoryExists(path))
				return (new DirectoryInfo(path.ToString()).Attributes & FileAttributes.ReadOnly)!=0;
			else
				throw new FileNotFoundException(ERRORNOPATH, path.ToString());
		}

		/// <summary>
		/// Checks whether the given path is located on the local machine. Does not locate
		/// drives mapped locally (if mapped remotely it will return false). So if Z: is mapped
		/// to \\SERVER\Share on this machine a test on Z:\myFile.txt would return false.
		/// </summary>
		/// <param name="path">Path to existing file folder.</param>
		/// <returns>True if drive is local. False otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public bool IsPathLocal(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			var remote=false;

			// A UNC path (starting with \\) is always reported as remote.
			if (path.ToString().StartsWith(@"\\"))
				remote=true;
			else
			{
				// The drive is matched by prefix on its root name, such as "C:\". If no drive
				// matches, the path counts as local.
				var drive=DriveInfo.GetDrives().Where(d => path.ToString().StartsWith(d.Name)).FirstOrDefault();

				if (drive!=null)
					remote=drive.DriveType==DriveType.Network;
			}

			return !remote;
		}

		/// <summary>
		/// Finds out if a given identity (Administrator, currently logged in user, person with given NTAccount logon name) can
		/// carry out a specific function on a path.
		/// </summary>
		/// <param name="path">Path to investigate.</param>
		/// <param name="permission">Specific function to check for.</param>
		/// <returns>True if the identity has the required permission, false otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public bool HasPermission(PathString path, FileSystemRights permission)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			// The file check comes first, so a path that exists as a file is never inspected as a
			// directory.
			var isFile=FileExists(path);

			if (!isFile && !DirectoryExists(path))
				throw new FileNotFoundException(ERRORNOPATH, path.ToString());

			AuthorizationRuleCollection acl;

			if (isFile) // Get a FileInfo associated with the file.
			{
				var fInfo=new FileInfo(path.ToString()); //Wrap in finfo to get at access control tools. 
				// Explicit and inherited rules are both read, with identities as SIDs so they can
				// be translated below.
				acl=fInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
			}
			else // Get a DirectoryInfo associated with the path.
			{
				var dInfo=new DirectoryInfo(path.ToString()); //Wrap in finfo to get at access control tools. 
				acl=dInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
			}

			//Check the ACL to see if user can update file or directory.
			return ACLGrantsPermission(acl, permission, new WindowsPrincipal(WindowsIdentity.GetCurrent()));
		}

		/// <summary>
		/// Fetches the version number for a file.
		/// </summary>
		/// <param name="path">Path to an existing file.</param>
		/// <returns>Version number stored within file, if this is in the Major.Minor.Build.Private form.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public Version FileVersion(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			// Directories are rejected here. A missing file is left to GetVersionInfo to report.
			if (DirectoryExists(path))
				throw new ArgumentException(string.Format(ERRORPATHISDIRECTORY, path), nameof(path));

			var fvi=FileVersionInfo.GetVersionInfo(path.ToString());

			return new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
		}

		/// <summary>
		/// Finds a file in a directory, within SearchDepth sub-directorie(s) of that directory.
		/// </summary>
		/// <param name="path">Directory to examine..</param>
		/// <param name="fileName">File to look for.</param>
		/// <returns>Path to first-found instance of the file, if found, else null.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public PathString FindFile(PathString path, PathString fileName)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			if (fileName==null)
				throw new ArgumentNullException(nameof(fileName), ERRORNULLPATH);

			// fileName is used as a search pattern inside each folder, so it must be relative.
			// Wildcards such as *.msi return the first hit.
			if (fileName.IsAbsolute)
				throw new ArgumentException(string.Format(ERRORABSOLUTEPATH, fileName), nameof(fileName));

			// The current SearchDepth is passed as the starting budget.
			var result=DoFindFile(path.ToString(), fileName.ToString(), depth);

			if (result!=null)
				return new PathString(result);

			return null;
		}

		/// <summary>
		/// Finds a directory in a directory, within SearchDepth sub-directorie(s) of that directory.
		/// </summary>
		/// <param name="path">Directory to examine..</param>
		/// <param name="directoryName">File to look for.</param>
		/// <returns>Path to first-found instance of the directory, if found, else null.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when path is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when path is not valid.</exception>
		public PathString FindDirectory(PathString path, PathString directoryName)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLPATH);

			if (directoryName==null)
				throw new ArgumentNullException(nameof(directoryName), ERRORNULLPATH);

			// Unlike FindFile, directoryName is not checked for being relative.
			var result=DoFindDirectory(path.ToString(), directoryName.ToString(), depth);

			if (result!=null)
				return new PathString(result);

			return null;
		}

		/// <summary>
		/// Gets drive details for drive with most available space that can have files installed
		/// on it (so will not be locked blocked or read only etc.), if any found.
		/// </summary>
		/// <returns>'Best' drive, if any found.</returns>
		public DriveInfo MostAvailableSpace()
		{
			var drives=new List<DriveInfo>(DriveInfo.GetDrives());

			// Drops drives with no free space and types other than fixed, removable or network.
			drives.RemoveAll(CantInstallOnDrive);

			// Sorts ascending by preference, so the best drive ends up last.
			drives.Sort(new DriveSorter());

			// An empty list after filtering yields null.
			if (drives.Count>0)
				return drives[drives.Count-1];

			return null;
		}

		/// <summary>
		/// Describes this object and its search depth.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}. Search depth = {1}.", GetType().Name,
				depth==SEARCHALL ? "SEARCHALL" : depth.ToString());
		}

		/// <summary>
		/// Tests to see if any acls which relate to the the given user contain a deny or allow rule for the user.
		/// </summary>
		/// <param name="acl">Access control list to examine.</param>
		/// <param name="permission">Permission to test against.</param>
		/// <param name="user">Identity (person or group) to check permissions against.</param>
		/// <returns>True if ACL includes allow rule for permission and no rule to deny it. False otherwise.</returns>
		private bool ACLGrantsPermission(AuthorizationRuleCollection acl, FileSystemRights permission, WindowsPrincipal user)
		{
			bool denied=false;
			bool allowed=false;

			// A rule counts only when it covers every bit in permission. Any matching deny ends
			// the loop and wins over any allow.
			foreach (FileSystemAccessRule userRule in acl)
			{
				var principal=(NTAccount)userRule.IdentityReference.Translate(typeof(NTAccount));

				// Group membership counts, so rules for groups the user belongs to apply too.
				if (user.IsInRole(principal.Value))
				{
					if (AccessControlType.Deny.Equals(userRule.AccessControlType) && ((userRule.FileSystemRights & permission)==permission))
						denied=true;

					if (AccessControlType.Allow.Equals(userRule.AccessControlType) && ((userRule.FileSystemRights & permission)==permission))
						allowed=true;
				}

				if (denied)
					break;
			}

			return !denied && allowed;
		}

		/// <summary>
		/// Finds a file with given name, starting in given directory, checking down for depthLeft subdirectory levels.
		/// </summary>
		private string DoFindFile(string path, string fileName, int depthLeft)
		{
			// The current folder is checked before any subfolder. The search is depth first,
			// taking the first subfolder that yields a hit.
			var files=Directory.GetFiles(path, fileName, SearchOption.TopDirectoryOnly);

			string result=null;

			if (files.Length>0)
				result=files[0];
			else if (depth==SEARCHALL || depthLeft>0)
			{
				depthLeft--;

				foreach (var directory in Directory.GetDirectories(path))
				{
					result=DoFindFile(directory, fileName, depthLeft);

					if (result!=null)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Finds a directory with given name, starting in given directory, checking down for depthLeft subdirectory levels.
		/// </summary>
		private string DoFindDirectory(string path, string directoryName, int depthLeft)
		{
			var directories=Directory.GetDirectories(path, directoryName);

			string result=null;

			if (directories.Length>0)
				result=directories[0];
			else if (depth==SEARCHALL || depthLeft>0)
			{
				depthLeft--;

				foreach (var directory in Directory.GetDirectories(path))
				{
					result=DoFindDirectory(directory, directoryName, depthLeft);

					if (result!=null)
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Checks for drives which are of types we can't install to, and which are empty.
		/// </summary>
		/// <param name="drive">Drive to check.</param>
		/// <returns>True if drive is deemed unable to have stuff installed on it.</returns>
		private bool CantInstallOnDrive(DriveInfo drive)
		{
			long availableSpace;

			// A drive whose free space can't be read is treated as having none, so it is excluded.
			try {availableSpace=drive.AvailableFreeSpace;}
			catch (IOException) {availableSpace=0;} //Catches drives which the process doesn't have the authority to scan.

			return availableSpace==0 || (drive.DriveType!=DriveType.Fixed && drive.DriveType!=DriveType.Removable &&
				drive.DriveType!=DriveType.Network);
		}

		/// <summary>
		/// Orders drives so that the more suitable drive compares greater.
		/// </summary>
		private class DriveSorter : IComparer<DriveInfo>
		{
			public int Compare(DriveInfo x, DriveInfo y)
			{
				// Drive type ranks first: Fixed > Removable > Network > others. Free space is
				// compared only within the same type.
				int driveTypeResult=CompareDriveType(x.DriveType, y.DriveType);

				if (driveTypeResult!=0)
					return driveTypeResult;

				long xSpace;

				try {xSpace=x.AvailableFreeSpace;}
				catch (IOException) {xSpace=0;}

				long ySpace;

				try {ySpace=y.AvailableFreeSpace;}
				catch (IOException) {ySpace=0;}

				// More free space compares greater, so it sorts later and is preferred.
				if (xSpace>ySpace)
					return 1;
				else if (xSpace<ySpace)
					return -1;

				// Ties are broken by reversed name order, so the earlier letter wins. For example,
				// C:\ vs D:\ gives -(-1) = 1, so C:\ sorts after D:\ and is picked.
				return -(string.Compare(x.Name, y.Name));
			}

			private int CompareDriveType(DriveType x, DriveType y)
			{
				switch (x)
				{
					case DriveType.Fixed: //Top priority for installation.
						return (y==DriveType.Fixed) ? 0 : 1;
					case DriveType.Removable: //then removable.
						if (y==DriveType.Fixed)
							return -1;
						if (y==DriveType.Removable)
							return 0;
						else
							return 1;
					case DriveType.Network: //then network.
						if (y==DriveType.Fixed || y==DriveType.Removable)
							return -1;
						if (y==DriveType.Network)
							return 0;
						else
							return 1;
					// Every other type ranks equal with the others and below the three named
					// types.
					default: //Finally the rest of the stuff (exclude CD ROM and RAM).
						return (y==DriveType.Fixed || y==DriveType.Removable || y==DriveType.Network) ? -1 : 0;
				}
			}
		}
	}

	/// <summary>
	/// Provides methods for finding details of XML files associated with a suite.
	/// </summary>
	public class XMLDocumentSpy
	{
		private const string ERRORNOMATCHES = "There are no matches for XPath '{0}' in file '{1}'.";
		private const string ERRORNULLXPATH = "Match expression cannot be null.";
		private const string ERRORNULLFILE = "File name cannot be null.";

		private readonly PathString fileName; //Full path to configuration file.
		private XPathNavigator navigator; //For navigating the document.
		private XPathDocument document; /* An XPath document, or a .XML file to put it in layman terms. Obviously
					this has to be a persistant object for long term use with XPath queries. */

		/// <summary>
		/// Creates a new class for XML file investigation.
		/// </summary>
		/// <param name="path">Path to XML file to investigate.</param>
		public XMLDocumentSpy(PathString path)
		{
			if (path==null)
				throw new ArgumentNullException(nameof(path), ERRORNULLFILE);

			fileName=path;

			//Load XPath document representation of the file, without resolving external resources.
			using (var reader=XmlReader.Create(fileName.ToString(),
				new XmlReaderSettings {DtdProcessing=DtdProcessing.Parse, XmlResolver=null}))
				document=new XPathDocument(reader);
			// One navigator is kept for the object's lifetime and is shared by every query.
			navigator=document.CreateNavigator(); //Create an XPath navigator on the document for dealing with it.
		}

		/// <summary>
		/// Checks whether an XPath indicates an element that exists within the document.
		/// </summary>
		/// <param name="XPath">XPath version of a node name which will tell us if a node exists.</param>
		/// <returns>True if node exists in file.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when parameter is null.</exception>
		public bool NodeExists(string XPath)
		{
			if (XPath==null)
				throw new ArgumentNullException(nameof(XPath), ERRORNULLXPATH);

			return navigator.SelectSingleNode(XPath)!=null;
		}

		/// <summary>
		/// Gets the number of elements (immediate descendents).
		/// </summary>
		/// <param name="XPath">XPath to element whose children you want to test for.</param>
		/// <returns>The number of immediate children the node has.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when parameter is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when parameter selects nothing..</exception>
		public int SubelementCount(string XPath)
		{
			if (XPath==null)
				throw new ArgumentNullException(nameof(XPath), ERRORNULLXPATH);

			// Selecting nothing is an error here rather than a count of 0.
			if (!NodeExists(XPath))
				throw new ArgumentException(string.Format(ERRORNOMATCHES, XPath, fileName), nameof(XPath));

			XPathNodeIterator iterator=navigator.Select(XPath);

			var elementCount=0;

			// When the XPath matches several nodes, their element-child counts are summed. For
			// example, two matches with 3 and 2 children give 5.
			while (iterator.MoveNext())
				elementCount+=iterator.Current.SelectChildren(XPathNodeType.Element).Count;

			return elementCount;
		}

		/// <summary>
		/// Gets the value for a given node in the document.
		/// </summary>
		/// <param name="XPath">XPath describing node to fetch value from.</param>
		/// <returns>First matching value, if XPath describes a element, else the node's value.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when parameter is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown when parameter selects nothing.</exception>
		public string GetValue(string XPath)
		{
			if (XPath==null)
				throw new ArgumentNullException(nameof(XPath), ERRORNULLXPATH);

			if (!NodeExists(XPath))
				throw new ArgumentException(string.Format(ERRORNOMATCHES, XPath, fileName), nameof(XPath));

			// For an element, Value is the concatenated text of all its descendants. For an
			// attribute or text node, it is the node's own value.
			return navigator.SelectSingleNode(XPath).Value;
		}

		/// <summary>
		/// Returns results from applying an XPath expression.
		/// </summary>
		/// <param name="XPath">Expression to be applied.</param>
		/// <returns>System.Xml.XPath.XPathNodeIterator which provides access to selected nodes.</returns>
		/// <exception cref="System.ArgumentNullException">Script error to thrown when parameter is null.</exception>
		public XPathNodeIterator Select(string XPath)
		{
			if (XPath==null)
				throw new ArgumentNullException(nameof(XPath), ERRORNULLXPATH);

			// No match check is made here. An empty iterator is returned when nothing matches.
			return navigator.Select(XPath);
		}
	}
}
