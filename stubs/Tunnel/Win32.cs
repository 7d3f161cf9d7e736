// Stand-in for the Win32 part of the WireGuard tunnel's managed wrapper, which cannot be had:
// the Service Control Manager functions of advapi32 and the types that Gestor names, written
// from Gestor's calls. Windows only; off Windows nothing reaches these calls.
using System.Runtime.InteropServices;

namespace Tunnel
{
    public static class Win32
    {
        [Flags]
        public enum ScmAccessRights : uint
        {
            Connect = 0x0001,
            AllAccess = 0xF003F,
        }

        [Flags]
        public enum ServiceAccessRights : uint
        {
            QueryStatus = 0x0004,
            AllAccess = 0xF01FF,
        }

        public enum ServiceType : uint
        {
            Win32OwnProcess = 0x10,
        }

        public enum ServiceStartType : uint
        {
            Auto = 2,
            Demand = 3,
        }

        public enum ServiceError : uint
        {
            Normal = 1,
        }

        public enum ServiceConfigType : uint
        {
            Description = 1,
            ServiceSidInfo = 5,
        }

        public enum ServiceControl : uint
        {
            Stop = 1,
        }

        public enum ServiceState : uint
        {
            Stopped = 1,
        }

        /// <summary>SERVICE_STATUS, passed by reference as an object.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class ServiceStatus
        {
            public uint dwServiceType;
            public ServiceState dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        /// <summary>SERVICE_DESCRIPTIONW.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ServiceDescription
        {
            public string lpDescription;
        }

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern nint OpenSCManager(string? machineName, string? databaseName, ScmAccessRights desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern nint OpenService(nint scManager, string serviceName, ServiceAccessRights desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern nint CreateService(nint scManager, string serviceName, string displayName,
            ServiceAccessRights desiredAccess, ServiceType serviceType, ServiceStartType startType,
            ServiceError errorControl, string binaryPathName, string? loadOrderGroup, nint tagId,
            string? dependencies, string? serviceStartName, string? password);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(nint service, ServiceConfigType infoLevel, ref ServiceDescription info);

        /// <summary>SERVICE_SID_INFO; 1 is SERVICE_SID_TYPE_UNRESTRICTED.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ServiceSidInfo
        {
            public uint dwServiceSidType;
        }

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(nint service, ServiceConfigType infoLevel, ref ServiceSidInfo info);

        [DllImport("advapi32.dll", EntryPoint = "StartServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool StartService(nint service, int argumentCount, string[]? arguments);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ControlService(nint service, ServiceControl control, [In, Out] ServiceStatus status);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryServiceStatus(nint service, [In, Out] ServiceStatus status);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteService(nint service);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(nint handle);
    }
}
