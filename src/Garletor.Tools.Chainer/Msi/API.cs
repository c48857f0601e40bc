namespace Garletor.Tools.Msi
{
	/// <summary>
	/// Values of the Windows Installer API.
	/// </summary>
	public static class API
	{
		/// <summary>
		/// Where a product is installed: for the machine, for a user, or either.
		/// </summary>
		public enum InstallContext
		{
			Machine=1,
			User=2,
			MachineAndUser=Machine|User
		}
	}
}
