using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace Garletor.Tools.Chainer.Customisation
{
    /// <summary>
    /// Read-only registry queries by full path, with an optional switch to the other 32/64-bit
    /// view. Every public method rejects null paths and paths without a known hive root before it
    /// touches the registry.
    /// </summary>
    public class RegistrySpy
    {
        private static readonly IDictionary<string, RegistryKey> hiveNameMap;
        private static readonly IDictionary<string, RegistryHive> hiveNameEnumMap;

        private static readonly string ROOTPATTERN;

        /// <summary>
        /// Both maps are keyed by the framework's root key names. The normal view looks up a
        /// RegistryKey object, and the alternate view looks up the hive enum that the native open
        /// call needs.
        /// </summary>
        static RegistrySpy()
        {
            hiveNameEnumMap = new Dictionary<string, RegistryHive>();
            hiveNameMap = new Dictionary<string, RegistryKey>();
            hiveNameMap.Add(Registry.ClassesRoot.Name, Registry.ClassesRoot);
            hiveNameMap.Add(Registry.CurrentConfig.Name, Registry.CurrentConfig);
            hiveNameMap.Add(Registry.CurrentUser.Name, Registry.CurrentUser);
            hiveNameMap.Add(Registry.LocalMachine.Name, Registry.LocalMachine);
            hiveNameMap.Add(Registry.PerformanceData.Name, Registry.PerformanceData);
            hiveNameMap.Add(Registry.Users.Name, Registry.Users);
            hiveNameEnumMap.Add(Registry.ClassesRoot.Name, RegistryHive.ClassesRoot);
            hiveNameEnumMap.Add(Registry.CurrentConfig.Name, RegistryHive.CurrentConfig);
            hiveNameEnumMap.Add(Registry.CurrentUser.Name, RegistryHive.CurrentUser);
            hiveNameEnumMap.Add(Registry.LocalMachine.Name, RegistryHive.LocalMachine);
            hiveNameEnumMap.Add(Registry.PerformanceData.Name, RegistryHive.PerformanceData);
            hiveNameEnumMap.Add(Registry.Users.Name, RegistryHive.Users);
            // The pattern accepts a hive name only when it is followed by a backslash or the end
            // of the string, so a key name that merely starts with a hive name is rejected. The
            // names are the framework's own root key names, and every matching path can therefore
            // be found in the two maps above.
            ROOTPATTERN = string.Format(@"^({0}|{1}|{2}|{3}|{4}|{5})(\\|$)", Registry.ClassesRoot.Name,
                Registry.CurrentConfig.Name, Registry.CurrentUser.Name, Registry.LocalMachine.Name,
                Registry.PerformanceData.Name, Registry.Users.Name);
        }

        #region Provided own functionality

        /// <summary>
        /// Returns false rather than throwing, so callers can test a path before using it. Null is
        /// simply invalid.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (path == null)
            {
                return false;
            }
            // Short forms such as HKLM are expanded first, so "hklm\Software" and
            // "HKEY_LOCAL_MACHINE\Software" both validate. The match ignores case.
            if (!Regex.IsMatch(ExpandRootNames(path), ROOTPATTERN, RegexOptions.IgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false for a path that is valid but not present. Null and invalid paths throw
        /// instead.
        /// </summary>
        public bool KeyExists(string keyPath, View registryView)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath", NULLPATH);
            }
            if (!IsValidPath(keyPath))
            {
                throw new ArgumentException(string.Format(INVALIDPATH, keyPath), "keyPath");
            }

            if (registryView == View.Normal)
            {
                // Disposing a root key obtained directly from the hive map is a no-op in the
                // framework, so the using block is harmless for bare hive paths.
                using (RegistryKey subKey = GetRegistryKey(keyPath))
                {
                    return (subKey != null);
                }
            }
            else
            {
                using (AlternateRegistryKey subKey = GetAlternateRegistryKey(keyPath))
                {
                    return (subKey != null);
                }
            }
        }

        public bool KeyExists(string keyPath)
        {
            return KeyExists(keyPath, View.Normal);
        }

        /// <summary>
        /// A missing key and a missing value both give false. Only null and invalid paths throw.
        /// </summary>
        public bool ValueExists(string valuePath, View registryView)
        {
            if (valuePath == null)
            {
                throw new ArgumentNullException("valuePath", NULLPATH);
            }
            if (!IsValidPath(valuePath))
            {
                throw new ArgumentException(string.Format(INVALIDPATH, valuePath), "valuePath");
            }
            // A bare hive name holds no value name.
            if (!valuePath.Contains(@"\"))
            {
                return false;
            }

            // A path ending in a backslash names the key's default (unnamed) value, read here as
            // the empty name. Example: "HKLM\Software\X\" gives name "" and subPath
            // "HKLM\Software\X". "HKLM\Software\X\Ver" gives name "Ver".
            string name = valuePath.EndsWith(@"\") ? "" : valuePath.Substring(valuePath.LastIndexOf('\\') + 1);

            // The key part is everything before the last backslash, so the value name itself may
            // not contain a backslash.
            string subPath = valuePath.Substring(0, valuePath.LastIndexOf('\\'));

            if (registryView == View.Normal)
            {
                using (RegistryKey subKey = GetRegistryKey(subPath))
                {
                    if (subKey == null)
                    {
                        return false;
                    }
                    // A value that exists but holds null data cannot be told apart from a missing
                    // value here.
                    return subKey.GetValue(name) != null;
                }
            }
            else
            {
                using (AlternateRegistryKey subKey = GetAlternateRegistryKey(subPath))
                {
                    if (subKey == null)
                    {
                        return false;
                    }
                    return subKey.GetValue(name) != null;
                }
            }
        }

        public bool ValueExists(string valuePath)
        {
            return ValueExists(valuePath, View.Normal);
        }

        /// <summary>
        /// Unlike KeyExists, a missing key is an error here because a count cannot be given for it.
        /// </summary>
        public int SubkeyCount(string keyPath, View registryView)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath", NULLPATH);
            }
            if (!IsValidPath(keyPath))
            {
                throw new ArgumentException(string.Format(INVALIDPATH, keyPath), "keyPath");
            }

            if (registryView == View.Normal)
            {
                using (RegistryKey subKey = GetRegistryKey(keyPath))
                {
                    if (subKey == null)
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, keyPath), "keyPath");
                    }
                    return subKey.SubKeyCount;
                }
            }
            else
            {
                using (AlternateRegistryKey subKey = GetAlternateRegistryKey(keyPath))
                {
                    if (subKey == null)
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, keyPath), "keyPath");
                    }
                    return subKey.SubKeyCount;
                }
            }
        }

        public int SubkeyCount(string keyPath)
        {
            return SubkeyCount(keyPath, View.Normal);
        }

        /// <summary>
        /// Same contract as SubkeyCount: a missing key throws, and an empty key returns 0.
        /// </summary>
        public int ValueCount(string keyPath, View registryView)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath", NULLPATH);
            }
            if (!IsValidPath(keyPath))
            {
                throw new ArgumentException(string.Format(INVALIDPATH, keyPath), "keyPath");
            }

            if (registryView == View.Normal)
            {
                using (RegistryKey subKey = GetRegistryKey(keyPath))
                {
                    if (subKey == null)
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, keyPath), "keyPath");
                    }
                    return subKey.ValueCount;
                }
            }
            else
            {
                using (AlternateRegistryKey subKey = GetAlternateRegistryKey(keyPath))
                {
                    if (subKey == null)
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, keyPath), "keyPath");
                    }
                    return subKey.ValueCount;
                }
            }
        }

        public int ValueCount(string keyPath)
        {
            return ValueCount(keyPath, View.Normal);
        }

        /// <summary>
        /// Returns the data typed by registry kind: string, int for DWORD, long for QWORD, byte[] for
        /// binary and string[] for multi-string. A missing key or value throws instead of returning
        /// null.
        /// </summary>
        public object GetValue(string valuePath, View registryView)
        {
            if (valuePath == null)
            {
                throw new ArgumentNullException("valuePath", NULLPATH);
            }
            if (!IsValidPath(valuePath))
            {
                throw new ArgumentException(string.Format(INVALIDPATH, valuePath), "valuePath");
            }
            if (!valuePath.Contains(@"\"))
            {
                throw new ArgumentException(string.Format(NOSUCHPATH, valuePath), "valuePath");
            }

            string name = valuePath.EndsWith(@"\") ? "" : valuePath.Substring(valuePath.LastIndexOf('\\') + 1);

            string subPath = valuePath.Substring(0, valuePath.LastIndexOf('\\'));

            if (registryView == View.Normal)
            {
                // work around bug in framework where not found as value but parent exists is treated as empty string value.
                // ValueExists opens and closes the key itself, so it runs before the key is opened here: Mono's
                // registry shares one handle between both opens, and closing one empties the other.
                if (!ValueExists(valuePath, View.Normal))
                {
                    throw new ArgumentException(string.Format(NOSUCHPATH, valuePath), "valuePath");
                }
                using (RegistryKey subKey = GetRegistryKey(subPath))
                {
                    if (subKey == null)
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, valuePath), "valuePath");
                    }
                    return subKey.GetValue(name);
                }
            }
            else
            {
                using (AlternateRegistryKey subKey = GetAlternateRegistryKey(subPath))
                {
                    if (subKey == null)
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, valuePath), "valuePath");
                    }
                    // work around bug in framework where not found as value but parent exists is treated as empty string value.
                    if (!ValueExists(valuePath, View.Alternate))
                    {
                        throw new ArgumentException(string.Format(NOSUCHPATH, valuePath), "valuePath");
                    }
                    return subKey.GetValue(name);
                }
            }
        }

        public object GetValue(string valuePath)
        {
            return GetValue(valuePath, View.Normal);
        }

        #endregion Provided own functionality

        #region Helpers

        private const string NULLPATH = "Registry path cannot be null.";
        private const string INVALIDPATH = "Registry path '{0}' is not valid.";
        private const string NOSUCHPATH = "Registry path '{0}' does not exist.";

        /// <summary>
        /// Each replacement is anchored at the start of the path, so only a leading abbreviation is
        /// expanded. HKU is replaced last because HKU is not a prefix of any of the other short
        /// names, so the order of the other replacements does not matter.
        /// </summary>
        private static string ExpandRootNames(string path)
        {
            path = Regex.Replace(path, @"^HKCR", Registry.ClassesRoot.Name, RegexOptions.IgnoreCase);
            path = Regex.Replace(path, @"^HKCC", Registry.CurrentConfig.Name, RegexOptions.IgnoreCase);
            path = Regex.Replace(path, @"^HKCU", Registry.CurrentUser.Name, RegexOptions.IgnoreCase);
            path = Regex.Replace(path, @"^HKLM", Registry.LocalMachine.Name, RegexOptions.IgnoreCase);
            path = Regex.Replace(path, @"^HKPD", Registry.PerformanceData.Name, RegexOptions.IgnoreCase);
            // Example: "hku\S-1-5-18" becomes "HKEY_USERS\S-1-5-18".
            path = Regex.Replace(path, @"^HKU", Registry.Users.Name, RegexOptions.IgnoreCase);
            return path;
        }

        private RegistryKey GetRegistryKey(string path)
        {
            RegistryKey subKey = null;
            // Short root names are expanded and the whole path is upper-cased. The hive lookup
            // below then matches the upper-case names the framework reports for its root keys,
            // whatever case the caller used.
            path = ExpandRootNames(path)
                .ToUpper();
            // The hive name is the text before the first backslash, or the whole path when there
            // is no backslash. A bare hive name returns the shared root key object itself.
            var hiveName = path.Contains(@"\") ? path.Substring(0, path.IndexOf(@"\")) : path;
            // The path already passed IsValidPath, so the expanded root is one of the six mapped
            // names and this lookup does not miss.
            subKey = hiveNameMap[hiveName];
            if (path.Contains(@"\"))
            {
                // OpenSubKey returns null for a missing key, which the callers turn into false or
                // a NOSUCHPATH exception.
                subKey = subKey.OpenSubKey(path.Substring(path.IndexOf(@"\") + 1));
            }
            return subKey;
        }

        /// <summary>
        /// Opens the key in the view opposite to this process's bitness. Returns null when the key
        /// does not exist or has been deleted.
        /// </summary>
        private AlternateRegistryKey GetAlternateRegistryKey(string path)
        {
            path = ExpandRootNames(path)
                .ToUpper();
            var hiveName = path.Contains(@"\") ? path.Substring(0, path.IndexOf(@"\")) : path;
            var hive = hiveNameEnumMap[hiveName];
            // A missing or deleted key surfaces here as a Win32Exception from the constructor. It
            // is turned into null so callers handle the alternate view the same way as the normal
            // view, and all other errors still propagate.
            try
            {
                // The hive part is removed and the rest is opened relative to the predefined hive
                // handle.
                return new AlternateRegistryKey(hive, path.Substring(path.IndexOf(@"\") + 1));
            }
            catch (Win32Exception e)
            {
                // FILE_NOT_FOUND and DELETED both mean "not there" to callers. Any other failure,
                // such as access denied, is rethrown.
                if (e.NativeErrorCode == AlternateRegistryKey.FILE_NOT_FOUND ||
                    e.NativeErrorCode == AlternateRegistryKey.DELETED)
                {
                    return null;
                }
                throw;
            }
        }

        #endregion Helpers

        #region Alternate view

        /// <summary>
        ///     Provide access to registry key and value operations.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This class is based on Microsoft's Microsoft.Win32.RegistryKey. It adds support for access to 64-bit
        ///         views of HKEY_LOCAL_MACHINE and HKEY_CLASSES_ROOT in a 32-bit environment.
        ///     </para>
        ///     <para>
        ///         It should be used as a replacement for the System.Win32.RegistryKey class.
        ///     </para>
        ///     <para>
        ///         This class is not thread safe.
        ///     </para>
        /// </remarks>
        private class AlternateRegistryKey : IDisposable
        {
            /// <summary>
            ///     The maximum length of a registry key or value name, as per the Microsoft Platform SDK.
            /// </summary>
            private const int MaxNameLength = 256;

            private const string REPORT_NO_KEY = "Zero is not a valid HKEY.";
            private const string REPORT_BLANK_KEYNAME = "Registry key name cannot be blank.";
            private const string REPORT_CANT_OPEN_KEY = "Unable to open registry key {0}.";
            private const string REPORT_CANT_ENUM_SUBKEYS = "Unable to enumerate subkeys of registry key {0}.";
            private const string REPORT_CANT_ENUM_VALUES = "Unable to enumerate values of registry key {0}.";
            private const string REPORT_KEY_DELETED =
                "Tried to use a registry key or value, {0}, that has been marked for deletion.";
            private const string REPORT_NO_SUCH_VALUE = "The registry key or value, {0}, does not exist.";
            private const string REPORT_DISPOSED = "The registry key, {0}, is closed.";

            /// <summary>
            ///     Maps subsidiary view register hive names to key constants.
            /// </summary>
            private static readonly IDictionary<RegistryHive, uint> hiveHKeyMap;

            // in winerror.h
            /// <summary>
            ///     A Win32 error for "the system cannot find the file specified" which is used to signal that a key or
            ///     value cannot be found.
            /// </summary>
            internal const int FILE_NOT_FOUND = 2;

            // in winerror.h
            /// <summary>
            ///     A Win32 error for "the registry key has been deleted" which is used to signal that a key
            ///     or value that was open,  but has since been deleted, and cannot be found.
            /// </summary>
            internal const int DELETED = 1018;

            /// <summary>
            /// Win32 status codes returned directly by the registry functions, not via
            /// GetLastError.
            /// </summary>
            private const int ERROR_SUCCESS = 0;
            private const int ERROR_MORE_DATA = 234;
            private const int ERROR_NO_MORE_ITEMS = 259;

            /// <summary>
            /// Standard Win32 access masks, combined by OR with the WOW64 view flags in the
            /// constructor.
            /// </summary>
            private const uint KEY_READ = 0x20019;
            private const uint KEY_WRITE = 0x20006;

            /// <summary>
            /// Predefined hive handles as signed 32-bit values, stored unchecked because they
            /// exceed int.MaxValue.
            /// </summary>
            private const int HKEY_CLASSES_ROOT = unchecked((int) 0x80000000);
            private const int HKEY_CURRENT_USER = unchecked((int) 0x80000001);
            private const int HKEY_LOCAL_MACHINE = unchecked((int) 0x80000002);
            private const int HKEY_USERS = unchecked((int) 0x80000003);
            private const int HKEY_PERFORMANCE_DATA = unchecked((int) 0x80000004);
            private const int HKEY_CURRENT_CONFIG = unchecked((int) 0x80000005);

            /// <summary>
            ///     RegWow64Options enumerator.
            /// </summary>
            private enum RegWow64Options : uint
            {
                /// <summary>
                ///     No options.
                /// </summary>
                None = 0,

                /// <summary>
                ///     Access the 64-bit registry view.
                /// </summary>
                Access64BitRegistry = 0x0100,

                /// <summary>
                ///     Access the 32-bit registry view.
                /// </summary>
                Access32BitRegistry = 0x0200,
            }

            /// <summary>
            ///     Safe handle for an open native registry key, closed when released.
            /// </summary>
            private class RegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
            {
                /// <summary>
                ///     Closes a registry key.
                /// </summary>
                /// <param name="key">
                ///     Handle to the registry key to close.
                /// </param>
                /// <returns>
                ///     A native error code.
                /// </returns>
                [DllImport("advapi32.dll")]
                [SuppressUnmanagedCodeSecurity]
                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
                private static extern int RegCloseKey(IntPtr key);

                /// <summary>
                ///     Constructs a new instance of the <see cref="RegistryHandle" /> class.
                /// </summary>
                internal RegistryHandle() : base(true)
                {
                }

                /// <summary>
                ///     Constructs a new instance of the <see cref="RegistryHandle" /> class taking hKey and
                ///     ownership.
                /// </summary>
                /// <param name="preexistingHandle">
                ///     An <see cref="IntPtr" /> object that represents the pre-existing handle
                ///     to use.
                /// </param>
                /// <param name="ownsHandle">
                ///     True to reliably let <see cref="SafeHandleZeroOrMinusOneIsInvalid" />
                ///     release the handle during the finalization phase, otherwise (not
                ///     recommended) false.
                /// </param>
                internal RegistryHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
                {
                    // The handle is taken over as given. With ownsHandle true it is closed when
                    // this object is released.
                    SetHandle(preexistingHandle);
                }

                /// <summary>
                ///     When overridden in a derived class, executes the code required to
                ///     free the handle.
                /// </summary>
                /// <returns>
                ///     True if the handle is released successfully; otherwise, in the
                ///     event of a catastrophic failure, false. In this case, it generates
                ///     a ReleaseHandleFailed Managed Debugging Assistant.
                /// </returns>
                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
                protected override bool ReleaseHandle()
                {
                    // A zero handle was never opened, so there is nothing to close, and false is
                    // reported as a release failure.
                    if (handle == IntPtr.Zero)
                    {
                        return false;
                    }

                    int result = RegCloseKey(handle);

                    // RegCloseKey returns a Win32 error code where zero means success. The handle
                    // is cleared only on success.
                    if (result != ERROR_SUCCESS)
                    {
                        return false;
                    }
                    handle = IntPtr.Zero;
                    return true;
                }
            }

            /// <summary>
            /// Maps the framework hive enum to the native predefined key handle passed to
            /// RegOpenKeyEx.
            /// </summary>
            static AlternateRegistryKey()
            {
                hiveHKeyMap = new Dictionary<RegistryHive, uint>();
                hiveHKeyMap.Add(RegistryHive.ClassesRoot, unchecked((uint) HKEY_CLASSES_ROOT));
                hiveHKeyMap.Add(RegistryHive.CurrentConfig, unchecked((uint) HKEY_CURRENT_CONFIG));
                hiveHKeyMap.Add(RegistryHive.CurrentUser, unchecked((uint) HKEY_CURRENT_USER));
                hiveHKeyMap.Add(RegistryHive.LocalMachine, unchecked((uint) HKEY_LOCAL_MACHINE));
                hiveHKeyMap.Add(RegistryHive.PerformanceData, unchecked((uint) HKEY_PERFORMANCE_DATA));
                hiveHKeyMap.Add(RegistryHive.Users, unchecked((uint) HKEY_USERS));
            }

            /// <summary>
            ///     Constructs a new instance of the <see cref="AlternateRegistryKey" /> for the specified
            ///     registry hive with read-only state.
            /// </summary>
            /// <param name="root">
            ///     The root hive the <paramref name="keyName" /> is relative to.
            /// </param>
            /// <param name="keyName">
            ///     The name of the key to read.
            /// </param>
            /// <exception cref="ArgumentNullException">
            ///     <paramref name="keyName" /> is <see langword="null" />.
            /// </exception>
            /// <exception cref="ArgumentException">
            ///     <para>
            ///         <paramref name="keyName" /> is <see cref="string.Empty" />.
            ///     </para>
            ///     <para>
            ///         - or -
            ///     </para>
            ///     <para>
            ///         <paramref name="root" /> is not valid.
            ///     </para>
            /// </exception>
            /// <exception cref="System.IO.IOException">
            ///     <paramref name="keyName" /> is marked for deletion
            ///     from the registry.
            /// </exception>
            /// <exception cref="Win32Exception">
            ///     The keyname, root hive combination does not exist in the registry.
            /// </exception>
            internal AlternateRegistryKey(RegistryHive root, string keyName) : this(root, keyName, false)
            {
            }

            /// <summary>
            ///     Constructs a new instance of the <see cref="AlternateRegistryKey" /> for the specified
            ///     registry hive with specified state.
            /// </summary>
            /// <param name="root">
            ///     The root hive the <paramref name="keyName" /> is relative to.
            /// </param>
            /// <param name="keyName">
            ///     The name of the key to read.
            /// </param>
            /// <param name="writable">
            ///     <see langref="true" /> to specify read/write mode,
            ///     <see langref="false" /> to specify read-only mode.
            /// </param>
            /// <exception cref="ArgumentNullException">
            ///     <paramref name="keyName" /> is <see langword="null" />.
            /// </exception>
            /// <exception cref="ArgumentException">
            ///     <para>
            ///         <paramref name="keyName" /> is <see cref="string.Empty" />.
            ///     </para>
            ///     <para>
            ///         - or -
            ///     </para>
            ///     <para>
            ///         <paramref name="root" /> is not valid.
            ///     </para>
            /// </exception>
            /// <exception cref="System.IO.IOException">
            ///     <paramref name="keyName" /> is marked for deletion
            ///     from the registry.
            /// </exception>
            /// <exception cref="Win32Exception">
            ///     The keyname, root hive combination does not exist in the registry.
            /// </exception>
            internal AlternateRegistryKey(RegistryHive root, string keyName, bool writable)
                : this(hiveHKeyMap[root], keyName, writable)
            {
            }

            /// <summary>
            ///     Constructs a new instance of the <see cref="AlternateRegistryKey" /> for the specified
            ///     registry key, which can be an integral value, with specified state.
            /// </summary>
            /// <param name="baseKey">
            ///     The registry key the <paramref name="keyName" /> is relative to as an integral value.
            /// </param>
            /// <param name="keyName">
            ///     The name of the key to read.
            /// </param>
            /// <param name="writable">
            ///     <see langref="true" /> to specify read/write mode,
            ///     <see langref="false" /> to specify read-only mode.
            /// </param>
            /// <exception cref="ArgumentNullException">
            ///     <paramref name="keyName" /> is <see langword="null" />.
            /// </exception>
            /// <exception cref="ArgumentException">
            ///     <para>
            ///         <paramref name="keyName" /> is <see cref="string.Empty" />.
            ///     </para>
            ///     <para>
            ///         - or -
            ///     </para>
            ///     <para>
            ///         <paramref name="baseKey" /> is not valid.
            ///     </para>
            /// </exception>
            /// <exception cref="System.IO.IOException">
            ///     <paramref name="keyName" /> is marked for deletion
            ///     from the registry.
            /// </exception>
            /// <exception cref="Win32Exception">
            ///     The keyname, root hive combination does not exist in the registry.
            /// </exception>
            private AlternateRegistryKey(uint baseKey, string keyName, bool writable)
            {
                // These checks run before any native call, so bad arguments never reach
                // RegOpenKeyEx.
                if (keyName == null)
                {
                    throw new ArgumentNullException("keyName");
                }

                if (keyName == string.Empty)
                {
                    throw new ArgumentException(REPORT_BLANK_KEYNAME, "keyName");
                }

                // A zero base key is no hive and no open handle.
                if (baseKey == 0)
                {
                    throw new ArgumentException(REPORT_NO_KEY, "baseKey");
                }

                uint options = KEY_READ;
                if (writable)
                {
                    options |= KEY_WRITE;
                }
                // configure for access to alternate registry view
                if (IntPtr.Size*8 == 32)
                {
                    options |= (uint) RegWow64Options.Access64BitRegistry;
                }
                else
                {
                    options |= (uint) RegWow64Options.Access32BitRegistry;
                }
                IntPtr result;
                int errorCode = RegOpenKeyEx(baseKey, // root key name
                    keyName, // key name relative to root
                    0, // no options
                    options, // SAM rights
                    out result); // handle out param
                // Any nonzero code, including "not found", becomes a Win32Exception carrying the
                // native code. GetAlternateRegistryKey relies on that code to tell a missing key
                // from other failures.
                if (errorCode != ERROR_SUCCESS) // failure
                {
                    throw new Win32Exception(errorCode,
                        string.Format(REPORT_CANT_OPEN_KEY, baseKey.ToString() + "\\" + keyName));
                }

                // The handle is wrapped only after a successful open, so a failed constructor
                // leaves nothing to close.
                handle = new RegistryHandle(result, true);
                // The stored name shows the base key in hex for error messages. Example: HKLM with
                // "Software" gives "0x80000002\Software".
                registryKeyName = string.Format("0x{0:X}\\{1}", baseKey, keyName);
            }

            /// <summary>
            ///     Retrieves a <see cref="AlternateRegistryKey" /> subkey with read-only access.
            /// </summary>
            /// <param name="keyName">
            ///     The name or path of the child key to open.
            /// </param>
            /// <returns>
            ///     A <see cref="AlternateRegistryKey" /> for the child key or
            ///     <see langword="null" /> if a key with that path does not exist.
            /// </returns>
            /// <exception cref="Win32Exception">
            ///     Failed to open the child key.
            /// </exception>
            internal AlternateRegistryKey OpenSubKey(string keyName)
            {
                return OpenSubKey(keyName, false);
            }

            /// <summary>
            ///     Retrieves a <see cref="AlternateRegistryKey" /> subkey with specified access to the names
            ///     and contents of its values.
            /// </summary>
            /// <param name="keyName">
            ///     The name or path of the child key to open.
            /// </param>
            /// <param name="writable">
            ///     Allow editing of the contents of the child key's values.
            /// </param>
            /// <returns>
            ///     A <see cref="AlternateRegistryKey" /> for the child key or
            ///     <see langword="null" /> if a key with that path does not exist.
            /// </returns>
            /// <exception cref="Win32Exception">
            ///     Failed to open the child key.
            /// </exception>
            internal AlternateRegistryKey OpenSubKey(string keyName, bool writable)
            {
                // The child is opened relative to this key's native handle, so it uses the same
                // view flags as any key opened through this constructor.
                return new AlternateRegistryKey(unchecked((uint) handle.DangerousGetHandle().ToInt32()), keyName,
                    writable);
            }

            /// <summary>
            ///     Releases the native registry handle.
            /// </summary>
            internal void Close()
            {
                Dispose();
            }

            /// <summary>
            ///     Retrieves an array of strings that contains all the subkey names.
            /// </summary>
            /// <returns>
            ///     An array of strings that contains the names of the subkeys for
            ///     the current key.
            /// </returns>
            ///<exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal string[] GetSubKeyNames()
            {
                // The disposed check happens first, so a closed key throws ObjectDisposedException
                // instead of passing a dead handle to the native call.
                if (handle.IsClosed)
                {
                    throw new ObjectDisposedException(REPORT_DISPOSED);
                }
                var nameBuffer = new StringBuilder(MaxNameLength);
                var names = new List<string>();

                // Enumeration runs by index until ERROR_NO_MORE_ITEMS. Any other error stops it
                // with an exception, so a partial list is never returned.
                for (int index = 0;; index++)
                {
                    int error = RegEnumKey(handle.DangerousGetHandle(), // current key handle
                        index, // child key index to enumerate
                        nameBuffer, // string buffer
                        nameBuffer.Capacity); // buffer size
                    if (error == ERROR_SUCCESS)
                    {
                        names.Add(nameBuffer.ToString());
                        // The buffer is reused for each index, so it is cleared after each name is
                        // copied out.
                        nameBuffer.Length = 0;
                        continue;
                    }
                    if (error == ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }
                    throw new Win32Exception(error, string.Format(REPORT_CANT_ENUM_SUBKEYS, registryKeyName));
                }
                return names.ToArray();
            }

            /// <summary>
            ///     Retrieves an array of strings that contains all the value names.
            /// </summary>
            /// <returns>
            ///     An array of strings that contains the name of the values for
            ///     the current key.
            /// </returns>
            ///<exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal string[] GetValueNames()
            {
                if (handle.IsClosed)
                {
                    throw new ObjectDisposedException(REPORT_DISPOSED);
                }

                var names = new List<string>();
                for (int index = 0;; index++)
                {
                    // A fresh buffer and length are needed on each pass because RegEnumValue
                    // overwrites nameLength with the length it actually wrote.
                    var nameBuffer = new StringBuilder(MaxNameLength);
                    int nameLength = nameBuffer.Capacity;
                    var type = RegistryValueKind.Unknown;

                    int error = RegEnumValue(handle.DangerousGetHandle(), // current key handle
                        index, // child value index to enumerate
                        nameBuffer, // string buffer for the name
                        ref nameLength, // buffer size
                        IntPtr.Zero, // reserved
                        ref type, // the type of the value
                        IntPtr.Zero, // the value data (not fetched)
                        IntPtr.Zero); // buffer size (no value data returned)

                    // ERROR_MORE_DATA still yields a usable name here, because data is not
                    // requested and the name has already been written.
                    if (error == ERROR_SUCCESS || error == ERROR_MORE_DATA)
                    {
                        names.Add(nameBuffer.ToString());
                        continue;
                    }
                    if (error == ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }
                    // DELETED is reported as an IOException, matching the constructor's documented
                    // exception for a key marked for deletion.
                    if (error == DELETED)
                    {
                        throw new System.IO.IOException(string.Format(REPORT_KEY_DELETED, registryKeyName));
                    }
                    throw new Win32Exception(error, string.Format(REPORT_CANT_ENUM_VALUES, registryKeyName));
                }
                return names.ToArray();
            }

            /// <summary>
            ///     Creates a string representation of the current registry key's name.
            /// </summary>
            /// <returns>
            ///     String representation of the current <see cref="AlternateRegistryKey" />.
            /// </returns>
            public override string ToString()
            {
                return string.Format("{0} [0x{1:X}]", registryKeyName, handle.DangerousGetHandle().ToInt32());
            }


            /// <summary>
            ///     Retrieves the specified value of a key.
            /// </summary>
            /// <param name="valueName">
            ///     The name/path of the value that should be returned.
            ///     The default value for the key is retrieved when this parameter
            ///     is unspecified.
            /// </param>
            /// <returns>
            ///     The requested value, or <see langword="null" /> if not found.
            /// </returns>
            ///<exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal object GetValue(string valueName)
            {
                // Both short overloads leave expandable strings unexpanded, so %VAR% text is
                // returned as stored.
                return GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            }

            /// <summary>
            ///     Retrieves the specified value of a key.
            /// </summary>
            /// <param name="valueName">
            ///     The name/path of the value that should be returned.
            ///     The default value for the key is retrieved when this parameter
            ///     is unspecified.
            /// </param>
            /// <param name="defaultValue">
            ///     The value that should be return if <paramref name="valueName" />
            ///     does not exist.
            /// </param>
            /// <returns>
            ///     The requested value, or the value specified by
            ///     <paramref name="defaultValue" /> if not found.
            /// </returns>
            ///<exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal object GetValue(string valueName, object defaultValue)
            {
                return GetValue(valueName, defaultValue, RegistryValueOptions.DoNotExpandEnvironmentNames);
            }

            /// <summary>
            ///     Retrieves the specified value of a key.
            /// </summary>
            /// <param name="valueName">
            ///     The name/path of the value that should be returned.
            ///     The default value for the key is retrieved when this parameter
            ///     is unspecified.
            /// </param>
            /// <param name="defaultValue">
            ///     The value that should be return if <paramref name="valueName" />
            ///     does not exist or its key is marked for deletion.
            /// </param>
            /// <param name="options">
            ///     Options for controlling the operation.
            /// </param>
            /// <returns>
            ///     The requested value, or the value specified by
            ///     <paramref name="defaultValue" /> if not found.
            /// </returns>
            ///<exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal object GetValue(string valueName, object defaultValue, RegistryValueOptions options)
            {
                if (valueName == null)
                {
                    throw new ArgumentNullException("valueName");
                }
                if (handle.IsClosed)
                {
                    throw new ObjectDisposedException(REPORT_DISPOSED);
                }
                var type = RegistryValueKind.Unknown;
                int dataSize = 0;
                // The first query passes no buffer to learn the value's type and byte size. The
                // second query, by kind below, reads the data.
                int result = RegQueryValueEx(handle.DangerousGetHandle(), // current key handle
                    valueName, // value to read
                    IntPtr.Zero, // reserved
                    ref type, // the type of the value
                    IntPtr.Zero, // the value data (not fetched)
                    ref dataSize); // buffer size (no value data returned)

                // A missing value or a deleted key returns the default instead of throwing, so
                // GetValue(name) returns null for a missing value.
                if (result == FILE_NOT_FOUND || result == DELETED)
                {
                    return defaultValue;
                }
                // ERROR_MORE_DATA is expected when only the size is asked for, so both it and
                // success allow the read to continue.
                if (result != ERROR_MORE_DATA && result != ERROR_SUCCESS)
                {
                    throw new Win32Exception(result);
                }

                object value = null;
                // String kinds are read as raw bytes and decoded as UTF-16, because the byte size
                // from the first query includes the terminator.
                if (type == RegistryValueKind.String)
                {
                    byte[] blob;
                    result = GetBinaryValue(valueName, type, out blob, dataSize);
                    value = DecodeString(blob);
                }
                else if (type == RegistryValueKind.ExpandString)
                {
                    byte[] blob;
                    result = GetBinaryValue(valueName, type, out blob, dataSize);
                    string s = DecodeString(blob);
                    // Expansion happens only when the caller did not pass
                    // DoNotExpandEnvironmentNames.
                    if ((options & RegistryValueOptions.DoNotExpandEnvironmentNames) == 0)
                    {
                        s = Environment.ExpandEnvironmentVariables(s);
                    }
                    value = s;
                }
                else if (type == RegistryValueKind.DWord)
                {
                    // A DWORD is read straight into an int through the ref overload, which reuses
                    // the 4-byte size from the first query.
                    int blob = 0;
                    result = RegQueryValueEx(handle.DangerousGetHandle(), // current key handle
                        valueName, // value to read
                        IntPtr.Zero, // reserved
                        ref type, // the type of the value
                        ref blob, // pointer to the location to load
                        ref dataSize); // buffer size (not returned)
                    value = blob;
                }
                else if (type == RegistryValueKind.QWord)
                {
                    byte[] blob;
                    result = GetBinaryValue(valueName, type, out blob, dataSize);
                    value = BitConverter.ToInt64(blob, 0);
                }
                else if (type == RegistryValueKind.Binary || type == RegistryValueKind.Unknown)
                {
                    // REG_NONE (Unknown) data is returned as raw bytes, as for binary.
                    byte[] blob;
                    result = GetBinaryValue(valueName, type, out blob, dataSize);
                    value = blob;
                }
                else if (type == RegistryValueKind.MultiString)
                {
                    // For a multi-string, splitting on '\0' after DecodeString trims the trailing
                    // terminators gives one entry per string. Example: "a\0b\0\0" gives ["a",
                    // "b"].
                    value = null;
                    byte[] blob;
                    result = GetBinaryValue(valueName, type, out blob, dataSize);
                    if (result == ERROR_SUCCESS)
                    {
                        string s = DecodeString(blob);
                        value = s.Split('\0');
                    }
                }
                else
                {
                    // Kinds without a branch here, such as REG_LINK, raise a bare SystemException
                    // instead of returning data.
                    throw new SystemException();
                }

                // Any failure from the second read, for example a value that grew between the two
                // queries, throws with the native code.
                if (result != ERROR_SUCCESS)
                {
                    throw new Win32Exception(result);
                }

                return value;
            }

            /// <summary>
            ///     Retrieves the type of a value in a key.
            /// </summary>
            /// <param name="valueName">
            ///     The value to read.
            /// </param>
            /// <returns>
            ///     The type of the specified value in the key.
            /// </returns>
            /// <exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal RegistryValueKind GetValueKind(string valueName)
            {
                // Unlike GetValue, a missing value or deleted key throws an IOException here
                // instead of returning a default.
                if (valueName == null)
                {
                    throw new ArgumentNullException("valueName");
                }
                if (handle.IsClosed)
                {
                    throw new ObjectDisposedException(REPORT_DISPOSED);
                }
                var type = RegistryValueKind.Unknown;
                int dataSize = 0;
                int result = RegQueryValueEx(handle.DangerousGetHandle(), // current key handle
                    valueName, // value to read
                    IntPtr.Zero, // reserved
                    ref type, // the type of the value
                    IntPtr.Zero, // the value data (not fetched)
                    ref dataSize); // buffer size (no value data returned)

                if (result == FILE_NOT_FOUND)
                {
                    throw new System.IO.IOException(string.Format(REPORT_NO_SUCH_VALUE,
                        registryKeyName + "\\" + valueName));
                }
                if (result == DELETED)
                {
                    throw new System.IO.IOException(string.Format(REPORT_KEY_DELETED,
                        registryKeyName + "\\" + valueName));
                }
                if (result != ERROR_SUCCESS && result != ERROR_MORE_DATA)
                {
                    throw new Win32Exception(result);
                }
                return type;
            }


            /// <summary>
            ///     Retrieves the count of subkeys for the current key.
            /// </summary>
            /// <returns>
            ///     The number of subkeys that the current key contains.
            /// </returns>
            /// <exception cref="System.IO.IOException">
            ///     If the key is marked for deletion.
            /// </exception>
            /// <exception cref="Win32Exception">
            ///     - or - A system error occurred.
            /// </exception>
            /// <exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal int SubKeyCount
            {
                get
                {
                    if (handle.IsClosed)
                    {
                        throw new ObjectDisposedException(REPORT_DISPOSED);
                    }

                    int count;
                    // Names are fetched only to advance the index. The loop counts entries and
                    // returns the first index that gave ERROR_NO_MORE_ITEMS.
                    var nameBuffer = new StringBuilder(MaxNameLength);

                    // The count is obtained by walking the whole enumeration, so it takes time
                    // proportional to the number of subkeys.
                    for (count = 0;; count++)
                    {
                        int error = RegEnumKey(handle.DangerousGetHandle(), // current key handle
                            count, // child key index to enumerate
                            nameBuffer, // string buffer
                            nameBuffer.Capacity); // buffer size

                        // A deleted key is checked before success so it is reported as an
                        // IOException and not as a generic Win32Exception.
                        if (error == DELETED)
                        {
                            throw new System.IO.IOException(string.Format(REPORT_KEY_DELETED, registryKeyName));
                        }
                        if (error == ERROR_SUCCESS)
                        {
                            continue;
                        }
                        if (error == ERROR_NO_MORE_ITEMS)
                        {
                            break;
                        }
                        throw new Win32Exception(error, string.Format(REPORT_CANT_ENUM_SUBKEYS, registryKeyName));
                    }
                    return count;
                }
            }

            /// <summary>
            ///     Retrieves the count of values for the current key.
            /// </summary>
            /// <returns>
            ///     The number of values that the current key contains.
            /// </returns>
            /// <exception cref="System.IO.IOException">
            ///     If the key is marked for deletion.
            /// </exception>
            /// <exception cref="Win32Exception">
            ///     - or - A system error occurred.
            /// </exception>
            /// <exception cref="ObjectDisposedException">
            ///     The current key is closed.
            /// </exception>
            internal int ValueCount
            {
                get
                {
                    if (handle.IsClosed)
                    {
                        throw new ObjectDisposedException(REPORT_DISPOSED);
                    }

                    int count;
                    var nameBuffer = new StringBuilder(MaxNameLength);
                    // Counts values the same way as SubKeyCount does, by enumerating until
                    // ERROR_NO_MORE_ITEMS.
                    for (count = 0;; count++)
                    {
                        // The length is reset on each pass because RegEnumValue overwrites it.
                        int nameLength = nameBuffer.Capacity;
                        var type = RegistryValueKind.Unknown;
                        int error = RegEnumValue(handle.DangerousGetHandle(), // current key handle
                            count, // child value index to enumerate
                            nameBuffer, // string buffer for the name
                            ref nameLength, // buffer size
                            IntPtr.Zero, // reserved
                            ref type, // the type of the value
                            IntPtr.Zero, // the value data (not fetched)
                            IntPtr.Zero); // buffer size (no value data returned)

                        if (error == DELETED)
                        {
                            throw new System.IO.IOException(string.Format(REPORT_KEY_DELETED, registryKeyName));
                        }
                        // Data is not requested, so ERROR_MORE_DATA still means the entry exists
                        // and is counted.
                        if (error == ERROR_SUCCESS || error == ERROR_MORE_DATA)
                        {
                            continue;
                        }
                        if (error == ERROR_NO_MORE_ITEMS)
                        {
                            break;
                        }
                        throw new Win32Exception(error, string.Format(REPORT_CANT_ENUM_VALUES, registryKeyName));
                    }
                    return count;
                }
            }

            /// <summary>
            ///     Reads binary data of specified size from registry value.
            /// </summary>
            /// <param name="valueName">
            ///     Registry value name.
            /// </param>
            /// <param name="type">
            ///     Value type.
            /// </param>
            /// <param name="data">
            ///     Where to write the binary data to.
            /// </param>
            /// <param name="size">
            ///     The number of bytes to read.
            /// </param>
            /// <returns>
            ///     A Win32 error code.
            /// </returns>
            private int GetBinaryValue(string valueName, RegistryValueKind type, out byte[] data, int size)
            {
                // The buffer is sized from the first query. The returned code is left for the
                // caller to check, so a changed size becomes an error there.
                var blob = new byte[size];
                int result = RegQueryValueEx(handle.DangerousGetHandle(), // current key handle
                    valueName, // value to read
                    IntPtr.Zero, // reserved
                    ref type, // the type of the value
                    blob, // the value data
                    ref size); // buffer size
                data = blob;
                return result;
            }

            /// <summary>
            ///     Disposes the object and releases all resources allocated to it.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            ///     Disposes the resources.
            /// </summary>
            /// <param name="disposing">
            ///     Whether managed code is being disposed explicitly or as a result
            ///     of the finalization process.
            /// </param>
            protected virtual void Dispose(bool disposing)
            {
                // Only the safe handle holds a native resource. Disposing it closes the key, and a
                // second Dispose is harmless.
                handle.Dispose();
            }

            /// <summary>
            ///     Extracts the string from registry data read from a REG_SZ or REG_MULTI_SZ
            ///     (multi-part if the caller parses the '\0' delimited parts) registry value.
            /// </summary>
            /// <param name="data">
            ///     Registry value data.
            /// </param>
            /// <returns>
            ///     The data decoded to a string.
            /// </returns>
            private static string DecodeString(byte[] data)
            {
                // Registry strings are UTF-16LE. Trailing nulls from the stored terminator are
                // removed, and nulls inside the string are kept for the multi-string split.
                string s = Encoding.Unicode.GetString(data);
                if (s.IndexOf('\0') != -1)
                {
                    s = s.TrimEnd('\0');
                }
                return s;
            }

            /// <summary>
            ///     A string that contains the name of the current key.
            /// </summary>
            private string registryKeyName;

            /// <summary>
            ///     Handle to the key this object is accessing.
            /// </summary>
            private readonly RegistryHandle handle;

            #region Interface

            /// <summary>
            ///     Opens the specified key for read.
            /// </summary>
            /// <param name="key">
            ///     Registry key handle.
            /// </param>
            /// <param name="subkey">
            ///     Key path relative to the handle.
            /// </param>
            /// <param name="options">
            ///     Reserved, must be zero.
            /// </param>
            /// <param name="SAM">
            ///     Desired access rights.
            /// </param>
            /// <param name="result">
            ///     Returned registry key handle.
            /// </param>
            /// <returns>
            ///     A Win32 error code.
            /// </returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegOpenKeyEx(uint key, string subkey, uint options, uint SAM, out IntPtr result);

            // for string value
            /// <summary>
            ///     Retrieves the type and data for the specified value name associated
            ///     with an open registry key.
            /// </summary>
            /// <param name="key">
            ///     The handle of the key.
            /// </param>
            /// <param name="valueName">
            ///     The name of the value to query.
            /// </param>
            /// <param name="reserved">
            ///     Must be zero.
            /// </param>
            /// <param name="type">
            ///     Pointer to a variable that receives the type
            ///     of data stored in the specified value.
            /// </param>
            /// <param name="zero">
            ///     Pass in zero to get the size of the data to return via dataBytes.
            /// </param>
            /// <param name="dataBytes">
            ///     On entry, points to a variable that contains
            ///     the size of the buffer pointed to by the
            ///     data parameter, in bytes. On exit,
            ///     the variable pointed to by this parameter
            ///     contains the number of bytes returned. If the
            ///     data parameter is zero, dataBytes receives the
            ///     size, in bytes, of data the buffer must have to
            ///     receive the requested data. The number of bytes includes
            ///     the NULL terminator if the value is of NULL-terminated
            ///     string or string array type.
            /// </param>
            /// <returns>
            ///     ERROR_SUCCESS or an error code.
            /// </returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegQueryValueEx(IntPtr key, string valueName, IntPtr reserved,
                ref RegistryValueKind type, IntPtr zero, ref int dataBytes);

            // for non-string value
            /// <summary>
            ///     Retrieves the type and data for the specified value name associated
            ///     with an open registry key.
            /// </summary>
            /// <param name="key">
            ///     The handle of the key.
            /// </param>
            /// <param name="valueName">
            ///     The name of the value to query.
            /// </param>
            /// <param name="reserved">
            ///     Must be zero.
            /// </param>
            /// <param name="type">
            ///     Pointer to a variable that receives the type
            ///     of data stored in the specified value.
            /// </param>
            /// <param name="data">
            ///     Pointer to a buffer that receives the value's data.
            /// </param>
            /// <param name="dataBytes">
            ///     On entry, points to a variable that contains
            ///     the size of the buffer pointed to by the
            ///     data parameter, in bytes. On exit,
            ///     the variable pointed to by this parameter
            ///     contains the number of bytes returned. If the
            ///     data parameter is zero, dataBytes receives the
            ///     size, in bytes, of data the buffer must have to
            ///     receive the requested data. The number of bytes includes
            ///     the NULL terminator if the value is of NULL-terminated
            ///     string or string array type.
            /// </param>
            /// <returns>
            ///     ERROR_SUCCESS or an error code.
            /// </returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegQueryValueEx(IntPtr key, string valueName, IntPtr reserved,
                ref RegistryValueKind type, ref int data, ref int dataBytes);

            // for non-string value
            /// <summary>
            ///     Retrieves the type and data for the specified value name associated
            ///     with an open registry key.
            /// </summary>
            /// <param name="key">
            ///     The handle of the key.
            /// </param>
            /// <param name="valueName">
            ///     The name of the value to query.
            /// </param>
            /// <param name="reserved">
            ///     Must be zero.
            /// </param>
            /// <param name="type">
            ///     Pointer to a variable that receives the type
            ///     of data stored in the specified value.
            /// </param>
            /// <param name="data">
            ///     Pointer to a buffer that receives the value's data.
            /// </param>
            /// <param name="dataBytes">
            ///     On entry, points to a variable that contains
            ///     the size of the buffer pointed to by the
            ///     data parameter, in bytes. On exit,
            ///     the variable pointed to by this parameter
            ///     contains the number of bytes returned. If the
            ///     data parameter is zero, dataBytes receives the
            ///     size, in bytes, of data the buffer must have to
            ///     receive the requested data. The number of bytes includes
            ///     the NULL terminator if the value is of NULL-terminated
            ///     string or string array type.
            /// </param>
            /// <returns>
            ///     ERROR_SUCCESS or an error code.
            /// </returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegQueryValueEx(IntPtr key, string valueName, IntPtr reserved,
                ref RegistryValueKind type, byte[] data, ref int dataBytes);

            /// <summary>
            ///     Enumerates the subkeys of the specified open registry key.
            /// </summary>
            /// <param name="key">
            ///     Registry key.
            /// </param>
            /// <param name="index">
            ///     The index of the sub key to return.
            /// </param>
            /// <param name="nameBuffer">
            ///     The name buffer.
            /// </param>
            /// <param name="bufferLength">
            ///     Size of the name buffer.
            /// </param>
            /// <returns>
            ///     A win32 error code.
            /// </returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegEnumKey(IntPtr key, int index, StringBuilder nameBuffer, int bufferLength);

            /// <summary>
            ///     Enumerates the values for the specified open registry key.
            /// </summary>
            /// <param name="key">
            ///     Registry key.
            /// </param>
            /// <param name="index">
            ///     The index of the value to return.
            /// </param>
            /// <param name="nameBuffer">
            ///     The name buffer.
            /// </param>
            /// <param name="nameLength">
            ///     Size of the name buffer
            /// </param>
            /// <param name="reserved">
            ///     Reserved must be zero.
            /// </param>
            /// <param name="type">
            ///     The value type.
            /// </param>
            /// <param name="data">
            ///     Value data.
            /// </param>
            /// <param name="dataLength">
            ///     Size of the value data.
            /// </param>
            /// <returns>
            ///     A win32 error code.
            /// </returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegEnumValue(IntPtr key, int index, StringBuilder nameBuffer,
                ref int nameLength, IntPtr reserved, ref RegistryValueKind type, IntPtr data, IntPtr dataLength);

            #endregion Interface
        }

        #endregion Alternate view

        /// <summary>
        /// Normal is the view matching this process's bitness. Alternate is the other 32/64-bit
        /// view.
        /// </summary>
        public enum View
        {
            Normal,
            Alternate
        }
    }
}
