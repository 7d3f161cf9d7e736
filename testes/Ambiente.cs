using System.Runtime.CompilerServices;

namespace FenleLia.Testes;

/// <summary>
/// Runs before any test: the profile folder (LocalApplicationData, read from XDG_DATA_HOME here)
/// goes to a temporary folder, so no test writes into the real profile.
/// </summary>
internal static class Ambiente
{
    public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "fenlelia-testes-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Preparar()
    {
        Directory.CreateDirectory(Pasta);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Pasta);
    }
}
