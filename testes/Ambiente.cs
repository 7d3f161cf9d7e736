using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

// Tests share the profile folder, the tunnel's configuration file and Sessao.Atual: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenleLia.Testes;

/// <summary>
/// Runs before any test: the profile folder (LocalApplicationData, read from XDG_DATA_HOME here)
/// goes to a temporary folder, so no test writes into the real profile. FENLELIA_API and
/// FENLELIA_ATUALIZACAO point at free loopback ports for the whole run (Api and Atualizacao read
/// them once), where ApiFalsaNoAr serves.
/// </summary>
internal static class Ambiente
{
    public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "fenlelia-testes-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Preparar()
    {
        Directory.CreateDirectory(Pasta);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Pasta);
        TcpListener api = new(IPAddress.Loopback, 0), site = new(IPAddress.Loopback, 0);
        api.Start(); site.Start();
        Environment.SetEnvironmentVariable("FENLELIA_API", $"http://127.0.0.1:{((IPEndPoint)api.LocalEndpoint).Port}");
        Environment.SetEnvironmentVariable("FENLELIA_ATUALIZACAO", $"http://127.0.0.1:{((IPEndPoint)site.LocalEndpoint).Port}/windows/versao.json");
        api.Stop(); site.Stop();
    }
}
