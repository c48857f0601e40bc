namespace Garletor.Tools.Common
{
	/// <summary>
	/// Marker shared by the package-specific interfaces through which a chain sets a package's
	/// installation parameters.
	/// </summary>
	public interface InstallerPackageInterface
	{
	}
}
