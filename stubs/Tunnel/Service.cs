// Stand-in for the tunnel part of the WireGuard tunnel's managed wrapper, which cannot be had:
// the tunnel's own Windows service (installed by Add, removed by Remove, run by Run through
// tunnel.dll's service entry point) and the adapter that wireguard.dll opens by name, written
// from Tunel.cs's calls and the native libraries' documented exports. Windows only: off Windows
// Tunel.DependenciaNativaAusente reports the libraries missing before any of this runs.
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Tunnel
{
    public static class Service
    {
        private const string Prefixo = "WireGuardTunnel$";

        [DllImport("tunnel.dll", EntryPoint = "WireGuardTunnelService", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool WireGuardTunnelService([MarshalAs(UnmanagedType.LPWStr)] string configFile);

        /// <summary>The tunnel's name is its configuration file's name without the extension.</summary>
        private static string NomeDoTunel(string configFile) => Path.GetFileNameWithoutExtension(configFile);

        /// <summary>
        /// Installs and starts the tunnel's own service: this executable with /service "configFile",
        /// and this process's id after it when ephemeral.
        /// </summary>
        public static void Add(string configFile, bool ephemeral)
        {
            string executavel = Process.GetCurrentProcess().MainModule?.FileName
                ?? throw new InvalidOperationException("Executable path unknown.");
            string comando = $"\"{executavel}\" /service \"{configFile}\"" + (ephemeral ? $" {Environment.ProcessId}" : "");
            string nome = NomeDoTunel(configFile);

            Remove(configFile, true);
            nint scm = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
            if (scm == nint.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                nint s = Win32.CreateService(scm, Prefixo + nome, "FenleLia: " + nome,
                    Win32.ServiceAccessRights.AllAccess, Win32.ServiceType.Win32OwnProcess,
                    Win32.ServiceStartType.Demand, Win32.ServiceError.Normal, comando,
                    null, nint.Zero, "Nsi\0TcpIp\0", null, null);
                if (s == nint.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    // tunnel.dll requires an unrestricted service SID.
                    var sid = new Win32.ServiceSidInfo { dwServiceSidType = 1 };
                    Win32.ChangeServiceConfig2(s, Win32.ServiceConfigType.ServiceSidInfo, ref sid);
                    if (!Win32.StartService(s, 0, null))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally { Win32.CloseServiceHandle(s); }
            }
            finally { Win32.CloseServiceHandle(scm); }
        }

        /// <summary>Stops the tunnel's service, waiting for it when asked, and deletes it.</summary>
        public static void Remove(string configFile, bool waitForStop)
        {
            nint scm = Win32.OpenSCManager(null, null, Win32.ScmAccessRights.AllAccess);
            if (scm == nint.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                nint s = Win32.OpenService(scm, Prefixo + NomeDoTunel(configFile), Win32.ServiceAccessRights.AllAccess);
                if (s == nint.Zero) return;
                try
                {
                    var estado = new Win32.ServiceStatus();
                    Win32.ControlService(s, Win32.ServiceControl.Stop, estado);
                    for (int i = 0; waitForStop && i < 60 && Win32.QueryServiceStatus(s, estado)
                                    && estado.dwCurrentState != Win32.ServiceState.Stopped; i++)
                        Thread.Sleep(250);
                    if (!Win32.DeleteService(s) && Marshal.GetLastWin32Error() != 1072 /*ERROR_SERVICE_MARKED_FOR_DELETE*/)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally { Win32.CloseServiceHandle(s); }
            }
            finally { Win32.CloseServiceHandle(scm); }
        }

        /// <summary>Runs the tunnel inside this service process until the service stops.</summary>
        public static bool Run(string configFile) => WireGuardTunnelService(configFile);

        /// <summary>Opens the WireGuard adapter named after the configuration file.</summary>
        public static Adapter GetAdapter(string configFile) => new(NomeDoTunel(configFile));
    }

    /// <summary>A WireGuard adapter opened through wireguard.dll.</summary>
    public sealed class Adapter
    {
        [DllImport("wireguard.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern AlcaDoAdaptador WireGuardOpenAdapter(string name);

        [DllImport("wireguard.dll", SetLastError = true)]
        private static extern void WireGuardCloseAdapter(nint adapter);

        [DllImport("wireguard.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool WireGuardGetConfiguration(AlcaDoAdaptador adapter, byte[] config, ref uint bytes);

        private sealed class AlcaDoAdaptador() : SafeHandleZeroOrMinusOneIsInvalid(true)
        {
            protected override bool ReleaseHandle() { WireGuardCloseAdapter(handle); return true; }
        }

        private readonly AlcaDoAdaptador _alca;

        internal Adapter(string nome)
        {
            _alca = WireGuardOpenAdapter(nome);
            if (_alca.IsInvalid) throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        // Sizes and offsets of WIREGUARD_INTERFACE, WIREGUARD_PEER and WIREGUARD_ALLOWED_IP, each
        // aligned to 8 bytes; the peers follow the interface, each peer followed by its allowed IPs.
        private const int TamanhoDaInterface = 80, TamanhoDoPar = 136, TamanhoDoIpPermitido = 24;

        /// <summary>Reads the interface and its peers.</summary>
        public Interface GetConfiguration()
        {
            uint tamanho = 512;
            byte[] dados;
            while (true)
            {
                dados = new byte[tamanho];
                if (WireGuardGetConfiguration(_alca, dados, ref tamanho)) break;
                int erro = Marshal.GetLastWin32Error();
                if (erro != 234 /*ERROR_MORE_DATA*/) throw new Win32Exception(erro);
            }

            int quantos = BitConverter.ToInt32(dados, 72);
            var pares = new Peer[quantos];
            int onde = TamanhoDaInterface;
            for (int i = 0; i < quantos; i++)
            {
                long troca = BitConverter.ToInt64(dados, onde + 120);
                pares[i] = new Peer
                {
                    TxBytes = BitConverter.ToUInt64(dados, onde + 104),
                    RxBytes = BitConverter.ToUInt64(dados, onde + 112),
                    // 100-ns intervals since 1601 (FILETIME); 0 means no handshake yet.
                    LastHandshake = troca == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(troca),
                };
                onde += TamanhoDoPar + BitConverter.ToInt32(dados, onde + 128) * TamanhoDoIpPermitido;
            }
            return new Interface { Peers = pares };
        }
    }

    /// <summary>The adapter's interface, with only what the app reads.</summary>
    public sealed class Interface
    {
        public Peer[] Peers { get; init; } = [];
    }

    public sealed class Peer
    {
        public ulong RxBytes { get; init; }
        public ulong TxBytes { get; init; }
        /// <summary>UTC; DateTime.MinValue when there has been none.</summary>
        public DateTime LastHandshake { get; init; }
    }
}
