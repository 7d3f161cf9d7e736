/*
 * Checks a JSON manifest for a newer release, downloads its MSI installer to the temp folder,
 * verifies the file's SHA-256 and hands it to msiexec. Callers chain the steps: Procurar yields a
 * Busca whose VersaoNova feeds Baixar, and the path Baixar returns (or null) feeds Instalar.
 * EhNosso gates both the manifest's file address and the address the download actually ended at.
 * One shared HttpClient serves both requests, and the manifest query has its own shorter deadline.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;

namespace FenleLia.Servicos;

public static class Atualizacao
{
    /// <summary>
    /// The manifest address can be overridden through the FENLELIA_ATUALIZACAO environment
    /// variable; otherwise the built-in address is used.
    /// </summary>
    private static readonly Uri EnderecoDoManifesto = new(Environment.GetEnvironmentVariable("FENLELIA_ATUALIZACAO") ?? "https://www.fenlelia.example/windows/versao.json");
    /// <summary>
    /// Falls back to 0.0.0 when the assembly has no version, so any valid manifest version counts
    /// as newer.
    /// </summary>
    public static Version Atual { get; } = typeof(Atualizacao).Assembly.GetName().Version ?? new Version(0, 0, 0);

    private const string DominioPermitido = "fenlelia.example";
    /// <summary>
    /// The ten-minute timeout bounds the whole installer download, since Baixar passes no token of
    /// its own.
    /// </summary>
    private static readonly HttpClient _rede = new() { Timeout = TimeSpan.FromMinutes(10) };
    private static readonly TimeSpan PrazoDaPergunta = TimeSpan.FromSeconds(10);
    public static async Task<Busca> Procurar()
    {
        try
        {
            // Cancels the manifest fetch after ten seconds, well before the client's own timeout
            // would.
            using var prazo = new CancellationTokenSource(PrazoDaPergunta);
            var visto = await _rede.GetFromJsonAsync<Manifesto>(EnderecoDoManifesto, prazo.Token);
            if (visto == null || !Version.TryParse(visto.Versao, out var numero))
                return new Busca(ResultadoDaBusca.NaoConsegui);
            if (numero <= Atual)
                return new Busca(ResultadoDaBusca.Atualizado);
            // A malformed or relative address throws here, and the catch below turns that into
            // NaoConsegui.
            var onde = new Uri(visto.Arquivo);
            // Requires HTTPS on the allowed domain and a hash of 64 characters, the hex length of
            // a SHA-256 digest.
            if (!EhNosso(onde) || visto.Sha256 is not { Length: 64 })
                return new Busca(ResultadoDaBusca.NaoConsegui);
            return new Busca(ResultadoDaBusca.HaVersaoNova, new VersaoNova(numero, onde, visto.Sha256));
        }
        catch
        {
            // Timeouts, network errors and bad JSON all end up here.
            return new Busca(ResultadoDaBusca.NaoConsegui);
        }
    }
    public static async Task<string?> Baixar(VersaoNova versao)
    {
        var pasta = Path.Combine(Path.GetTempPath(), "FenleLia-atualizacao");
        // The version in the file name keeps different releases apart, while File.Create
        // overwrites a leftover file of the same release.
        var destino = Path.Combine(pasta, $"FenleLia-{versao.Numero}.msi");
        try
        {
            Directory.CreateDirectory(pasta);
            // ResponseHeadersRead streams the body to disk instead of buffering the whole
            // installer in memory.
            using var resposta = await _rede.GetAsync(versao.Arquivo, HttpCompletionOption.ResponseHeadersRead);
            resposta.EnsureSuccessStatusCode();
            // After automatic redirects, RequestUri holds the final address, so a redirect off the
            // allowed domain is refused here.
            var ondeChegou = resposta.RequestMessage?.RequestUri;
            if (ondeChegou == null || !EhNosso(ondeChegou))
                return null;
            using (var entrada = await resposta.Content.ReadAsStreamAsync())
            using (var saida = File.Create(destino))
                await entrada.CopyToAsync(saida);
            // Runs after the using block has closed the output file, so the hash covers every byte
            // written.
            if (!await Confere(destino, versao.Sha256))
            {
                Apagar(destino);
                return null;
            }
            return destino;
        }
        catch (Exception erro)
        {
            // Logs the error and removes any partial file, so a half-written installer is not left
            // behind.
            Panes.Registrar("baixar-atualizacao", erro);
            Apagar(destino);
            return null;
        }
    }
    public static bool Instalar(string caminhoDoMsi)
    {
        try
        {
            // The path is quoted so spaces in the temp folder survive. true means msiexec started,
            // not that installation finished.
            Process.Start(new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/i \"{caminhoDoMsi}\"",
                UseShellExecute = true
            });
            return true;
        }
        catch (Exception erro)
        {
            Panes.Registrar("instalar-atualizacao", erro);
            return false;
        }
    }
    /// <summary>
    /// The leading dot means a host that only ends in the same letters, without being a subdomain,
    /// is rejected.
    /// </summary>
    private static bool EhNosso(Uri u)
        => u.Scheme == Uri.UriSchemeHttps
           && (u.Host.Equals(DominioPermitido, StringComparison.OrdinalIgnoreCase)
               || u.Host.EndsWith("." + DominioPermitido, StringComparison.OrdinalIgnoreCase));

    private static async Task<bool> Confere(string caminho, string esperado)
    {
        using var arquivo = File.OpenRead(caminho);
        var resumo = await SHA256.HashDataAsync(arquivo);
        // ToHexString produces uppercase, so comparing without case lets a lowercase manifest hash
        // match.
        return Convert.ToHexString(resumo).Equals(esperado, StringComparison.OrdinalIgnoreCase);
    }

    private static void Apagar(string caminho)
    {
        // Errors are swallowed so that cleanup never replaces the result the caller is already
        // returning.
        try { if (File.Exists(caminho)) File.Delete(caminho); } catch { }
    }
}
