using ApiFalsa;
using FenleLia.Servicos;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FenleLia.Testes;

/// <summary>
/// One in-process ApiFalsa at FENLELIA_API and one manifest server at FENLELIA_ATUALIZACAO for the
/// whole run, started on first use. Tests using them go in the "ApiFalsa" collection.
/// </summary>
public static class ApiFalsaNoAr
{
    private static readonly Loja Loja = new();
    private static int _falha;
    private static string _manifesto = "";

    private static readonly Lazy<WebApplication> Servidor = new(() =>
    {
        var app = Programa.Construir(["--urls", Environment.GetEnvironmentVariable("FENLELIA_API")!], Loja);
        // A proxy in front of the API failing once: that status with a body that is not JSON.
        app.Use(async (contexto, seguir) =>
        {
            if (Interlocked.Exchange(ref _falha, 0) is > 0 and var status) { contexto.Response.StatusCode = status; await contexto.Response.WriteAsync("falha do proxy"); }
            else await seguir();
        });
        return Subir(app);
    });

    private static readonly Lazy<WebApplication> Site = new(() =>
    {
        var endereco = new Uri(Environment.GetEnvironmentVariable("FENLELIA_ATUALIZACAO")!);
        var app = WebApplication.Create(["--urls", endereco.GetLeftPart(UriPartial.Authority)]);
        app.MapGet(endereco.AbsolutePath, () => Results.Text(_manifesto, "application/json"));
        return Subir(app);
    });

    public static void Garantir() => _ = Servidor.Value;

    /// <summary>The code the stand-in "e-mailed" last to this address (until it is used).</summary>
    public static string? UltimoCodigo(string email) => Loja.UltimoCodigo(email);

    /// <summary>Billing's part: the account gets a plan.</summary>
    public static void DarPlano(string email) => Loja.DarPlano(email);

    /// <summary>The public keys that this account's devices registered.</summary>
    public static string[] ChavesPublicas(string email) => Loja.ChavesPublicas(email);

    /// <summary>The next request to the API gets this status, as from a failing proxy.</summary>
    public static void FalharUmaVez(int status) { Garantir(); _falha = status; }

    /// <summary>From now on the manifest address serves this body.</summary>
    public static void ServirManifesto(string corpo) { _manifesto = corpo; _ = Site.Value; }

    /// <summary>Gets a code for a new e-mail and signs in through Api; gives the e-mail and token.</summary>
    public static async Task<(string Email, string Token)> Entrar()
    {
        Garantir();
        var email = $"teste-{Guid.NewGuid():N}@exemplo.test";
        await Api.PedirCodigo(email);
        return (email, await Api.Entrar(email, UltimoCodigo(email)!));
    }

    private static WebApplication Subir(WebApplication app)
    {
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }
}

[CollectionDefinition("ApiFalsa", DisableParallelization = true)]
public class ColecaoApiFalsa;
