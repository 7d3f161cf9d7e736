using System;
using System.Threading.Tasks;

namespace FenleLia.Servicos;

/// <summary>
/// Endereços do site e a abertura deles no navegador padrão. A vitrine dos
/// planos e a conta vivem nele.
/// </summary>
public static class Site
{
    /// <summary>Raiz das páginas em português do Brasil do site.</summary>
    private const string Raiz = "https://www.vitrine.example/pt-br/";

    /// <summary>A vitrine dos planos.</summary>
    public static Uri Planos { get; } = new(Raiz + "planos/");

    /// <summary>A conta no site.</summary>
    public static Uri Conta { get; } = new(Raiz + "conta/");

    /// <summary>Abre um endereço no navegador. Uma falha fica registrada e não derruba quem chamou.</summary>
    public static async Task Abrir(Uri destino)
    {
        // Every exception is caught so a browser failure never reaches the caller.
        try
        {
            // A refused launch comes back as a false result, which is ignored here; only thrown
            // exceptions reach the catch below.
            await Windows.System.Launcher.LaunchUriAsync(destino);
        }
        catch (Exception ex)
        {
            // The "abrir-site" tag marks where the failure came from.
            Panes.Registrar("abrir-site", ex);
        }
    }
}
