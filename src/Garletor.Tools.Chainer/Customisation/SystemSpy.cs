/*
 * Answers questions about the local Windows machine: OS version and service pack, whether the OS
 * is 64-bit, running processes, product type, domain, workgroup and privileges. Most members read
 * framework properties directly. OSProduct and ServicePackMajor fill an OSVERSIONINFOEX through
 * GetVersionEx, and WorkGroup calls NetGetJoinInformation and frees the buffer it returns. No
 * state is kept, so each read queries the system again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Garletor.Tools.Chainer.Customisation
{
    public class SystemSpy
    {
        #region Provided framework functionality

        public Version VersionNumber
        {
            get { return Environment.OSVersion.Version; }
        }

        public string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        public bool Is64BitOS
        {
            get
            {
                // A 64-bit process can only run on a 64-bit OS, so an 8-byte pointer (8*8 = 64)
                // settles the question without a native call.
                if ((IntPtr.Size*8) == 64)
                {
                    return true;
                }
                bool isWow64Process;
                // A 32-bit process is on a 64-bit OS exactly when it runs under WOW64. On failure,
                // Win32Exception picks up the last error, which SetLastError = true on the import
                // keeps.
                if (!IsWow64Process(Process.GetCurrentProcess().
                    Handle, out isWow64Process))
                {
                    throw new Win32Exception();
                }
                if (isWow64Process)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsProcessRunning(string processName)
        {
            // Matching is case-insensitive against ProcessName, which carries no ".exe" extension,
            // so "notepad" matches but "notepad.exe" does not.
            return
                Array.Exists(Process.GetProcesses(),
                    delegate(Process p) { return String.Equals(p.ProcessName, processName, StringComparison.OrdinalIgnoreCase); });
        }

        public OSProductTypes OSProduct
        {
            get
            {
                var osVersionInfo = new OSVERSIONINFOEX();
                // GetVersionEx reads this size field to learn which structure it was given, so it
                // must be set before the call.
                osVersionInfo.OSVersionInfoSize = Marshal.SizeOf(typeof (OSVERSIONINFOEX));
                if (!GetVersionEx(ref osVersionInfo))
                {
                    throw new Win32Exception();
                }

                return osVersionInfo.ProductType;
            }
        }

        public short ServicePackMajor
        {
            get
            {
                    // This repeats the query made in OSProduct instead of sharing a result.
                    var osVersionInfo = new OSVERSIONINFOEX();
                    osVersionInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                    if (!GetVersionEx(ref osVersionInfo))
                    {
                        throw new Win32Exception();
                    }
                    return osVersionInfo.ServicePackMajor;
            }
        }

        public string MachineDomain
        {

            get
            {
                return IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
        }

        public string WorkGroup
        {
            get
            {
                // The empty string comes back when the call fails, and also when the machine is
                // joined to a domain or not joined at all, because only NetSetupWorkgroupName
                // yields a name.
                string workgroupName = string.Empty;
                IntPtr domPtr = IntPtr.Zero;
                try
                {
                    NetJoinStatus status;
                    int result = NetGetJoinInformation(null, out domPtr, out status);
                    if (result == 0)
                    {
                        if (status == NetJoinStatus.NetSetupWorkgroupName)
                        {
                            workgroupName = Marshal.PtrToStringAuto(domPtr);
                        }
                    }
                }
                finally
                {
                    // The buffer is freed in finally whatever the status, so a domain name
                    // returned here is released too.
                    if (domPtr != IntPtr.Zero)
                    {
                        NetApiBufferFree(domPtr);
                    }
                }
                return workgroupName;
            }
        }

        #endregion Provided framework functionality

        #region Helper objects

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr processHandle, out bool isWow64Process);

        /// <summary>
        /// These are the product-type byte values that GetVersionEx writes into
        /// OSVERSIONINFOEX.ProductType.
        /// </summary>
        public enum OSProductTypes : byte
        {
            WorkStation = 0x0000001,
            DomainController = 0x0000002,
            Server = 0x0000003
        }

        /// <summary>
        /// GetVersionEx writes fields by offset, so their order and sizes must match the native
        /// structure exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int OSVersionInfoSize;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] //Maintenance string for PSS usage
            public string CSDVersion;
            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public OSProductTypes ProductType;
            public byte Reserved;
        }

        [DllImport("Netapi32.dll", EntryPoint = "NetGetJoinInformation", SetLastError = true,
            CharSet = CharSet.Unicode)]
        private static extern int NetGetJoinInformation(
            string server, out IntPtr domain, out NetJoinStatus status);

        [DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree", SetLastError = true)]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Implicit numbering starts at 0, so NetSetupWorkgroupName is 2, matching the status code
        /// the native call returns.
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        #endregion Helper objects

        /// <summary>
        /// Granted and enabled are separate checks: a privilege can be held by the token yet still
        /// be disabled.
        /// </summary>
        public bool PrivilegeIsGranted(Privilege privilege)
        {
            return PrivilegeAPI.IsGranted(privilege);
        }

        public bool PrivilegeIsEnabled(Privilege privilege)
        {
            return PrivilegeAPI.IsEnabled(privilege);
        }
    }
}
