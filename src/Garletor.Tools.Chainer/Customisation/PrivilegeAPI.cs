using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Garletor.Tools.Chainer.Customisation
{
	/// <summary>
	/// Privileges a process token can hold; each stands for the Windows name "Se" + member + "Privilege".
	/// </summary>
	public enum Privilege
	{
		AssignPrimaryToken,
		Audit,
		Backup,
		ChangeNotify,
		CreateGlobal,
		Debug,
		Impersonate,
		IncreaseQuota,
		LoadDriver,
		ManageVolume,
		Restore,
		Security,
		Shutdown,
		SystemEnvironment,
		SystemTime,
		TakeOwnership,
		Tcb
	}

	/// <summary>
	/// Reads the privileges of the current process's token.
	/// </summary>
	public static class PrivilegeAPI
	{
		private const uint TOKEN_QUERY=0x0008;
		private const int TOKEN_PRIVILEGES_CLASS=3;
		private const uint SE_PRIVILEGE_ENABLED=0x00000002;

		/// <summary>
		/// True when the token holds the privilege, enabled or not.
		/// </summary>
		public static bool IsGranted(Privilege privilege)
		{
			return Attributes(privilege).HasValue;
		}

		/// <summary>
		/// True when the token holds the privilege and it is enabled.
		/// </summary>
		public static bool IsEnabled(Privilege privilege)
		{
			var attributes=Attributes(privilege);
			return attributes.HasValue && (attributes.Value & SE_PRIVILEGE_ENABLED)!=0;
		}

		/// <summary>
		/// The attributes of the privilege in the token, or null when the token does not hold it.
		/// </summary>
		private static uint? Attributes(Privilege privilege)
		{
			long luid;
			if (!LookupPrivilegeValue(null, "Se"+privilege+"Privilege", out luid))
				throw new Win32Exception();

			IntPtr token;
			if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, out token))
				throw new Win32Exception();
			try
			{
				int length;
				GetTokenInformation(token, TOKEN_PRIVILEGES_CLASS, IntPtr.Zero, 0, out length);
				var buffer=Marshal.AllocHGlobal(length);
				try
				{
					if (!GetTokenInformation(token, TOKEN_PRIVILEGES_CLASS, buffer, length, out length))
						throw new Win32Exception();

					// TOKEN_PRIVILEGES: a count, then LUID_AND_ATTRIBUTES entries of a 64-bit LUID and 32-bit attributes.
					var count=Marshal.ReadInt32(buffer);
					for (var i=0; i<count; i++)
					{
						var entry=buffer+4+i*12;
						if (Marshal.ReadInt64(entry)==luid)
							return (uint)Marshal.ReadInt32(entry+8);
					}
					return null;
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
			finally
			{
				CloseHandle(token);
			}
		}

		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

		[DllImport("advapi32.dll", SetLastError=true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool OpenProcessToken(IntPtr process, uint desiredAccess, out IntPtr token);

		[DllImport("advapi32.dll", SetLastError=true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetTokenInformation(IntPtr token, int informationClass, IntPtr information, int length, out int returnLength);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll", SetLastError=true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CloseHandle(IntPtr handle);
	}
}
