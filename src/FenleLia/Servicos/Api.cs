/*
 * Wraps the app's HTTP API. Each public method targets one endpoint and passes through Chamar,
 * which sends the body as JSON, adds a Bearer token when one is given and deserializes the reply.
 * On a non-success status, Chamar reads the "erro" code from the body, turns it into localized
 * text with MensagemDe and throws ErroDaApi. Entrar returns the session token that the later calls
 * take. All requests share one static HttpClient and one set of serializer options.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenleLia.Tunel;

namespace FenleLia.Servicos;

/// <summary>Qualquer erro que a API devolva: um código estável pra ser traduzido e a mensagem na mão, caso o app não conheça o código.</summary>
public sealed class ErroDaApi(string codigo, string mensagem) : Exception(mensagem)
{
    public string Codigo { get; } = codigo;
}

/// <summary>O aparelho falando com a API.</summary>
public static class Api
{
    private const string Plataforma = "windows";

    /// <summary>
    /// Re-read on every access, so messages follow whatever language Idioma holds at the time of
    /// the error.
    /// </summary>
    private static Textos Textos => Idioma.Textos;

    /// <summary>
    /// The FENLELIA_API environment variable overrides the default base address, and relative paths
    /// below resolve against it.
    /// </summary>
    private static readonly HttpClient Http = new() { BaseAddress = new Uri(Environment.GetEnvironmentVariable("FENLELIA_API") ?? "https://api.vpn-servico.example"), Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// Null properties are dropped when writing, so an absent id_aparelho is not sent at all.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Faz o pedido e, se a API recusar, lê o código do envelope de erro ("erro") e lança um
    /// <see cref="ErroDaApi"/> com a mensagem traduzida.
    /// </summary>
    private static async Task<T> Chamar<T>(string caminho, HttpMethod metodo, object? corpo = null, string? token = null)
    {
        using HttpRequestMessage pedido = new(metodo, caminho);

        if (corpo is not null)
            pedido.Content = JsonContent.Create(corpo, mediaType: null, Json);
        if (token is not null)
            pedido.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using HttpResponseMessage resposta = await Http.SendAsync(pedido);
        // The body is read before the status check, so error parsing and deserialization use the
        // same text.
        string texto = await resposta.Content.ReadAsStringAsync();

        if (!resposta.IsSuccessStatusCode)
        {
            // This default stays when the body is not JSON or has no "erro". MensagemDe then falls
            // through to the HTTP-status branches.
            string codigo = "erro_desconhecido";

            try
            {
                using JsonDocument raiz = JsonDocument.Parse(texto);
                // A root that is not an object, or an "erro" that is not a string, throws here and
                // is swallowed by the catch, so the default code remains.
                if (raiz.RootElement.TryGetProperty("erro", out JsonElement codigoBruto))
                    codigo = codigoBruto.GetString() ?? codigo;
            }
            catch
            {
                /* corpo que não é JSON (500 do proxy, por exemplo) cai no "erro genérico" pelo código HTTP, logo abaixo */
            }

            throw new ErroDaApi(codigo, MensagemDe(codigo, (int)resposta.StatusCode));
        }

        // A literal JSON null deserialized into a reference type ends up as resposta_vazia.
        return JsonSerializer.Deserialize<T>(texto, Json)
          ?? throw new ErroDaApi("resposta_vazia", Textos.ApiRespostaEstranha);
    }

    /// <summary>
    /// Known codes win over the status. For example, an unknown code with 502 gives
    /// ApiNaoRespondeu, and with 404 gives ApiErroGenerico formatted with 404.
    /// </summary>
    private static string MensagemDe(string codigo, int http) => codigo switch
    {
        "codigo_invalido" => Textos.CodigoNaoConfere,
        "codigo_expirado" => Textos.CodigoVenceu,
        "nao_autenticado" => Textos.SessaoTerminou,
        "sem_assinatura" => Textos.ContaSemAssinatura,
        "limite_aparelhos" => Textos.LimiteDeAparelhos,
        _ when http >= 500 => Textos.ApiNaoRespondeu,
        _ => string.Format(Textos.ApiErroGenerico, http),
    };

    /// <summary>
    /// Only success matters here; the reply is read as a JsonElement and discarded.
    /// </summary>
    public static Task PedirCodigo(string email) =>
        Chamar<JsonElement>("/v1/auth/codigo", HttpMethod.Post, new { email });

    public static async Task<string> Entrar(string email, string codigo)
    {
        JsonElement sessao = await Chamar<JsonElement>("/v1/auth/sessao", HttpMethod.Post, new { email, codigo, plataforma = Plataforma });
        // A missing "token" property makes GetProperty throw KeyNotFoundException. A JSON null
        // value becomes sem_token instead.
        return sessao.GetProperty("token").GetString() ?? throw new ErroDaApi("sem_token", Textos.ApiSemSessao);
    }

    public static Task<Painel> ConsultarPainel(string token) =>
        Chamar<Painel>("/v1/aparelhos", HttpMethod.Get, token: token);

    public static Task<ListaDeServidores> Servidores(string token) =>
        Chamar<ListaDeServidores>("/v1/servidores", HttpMethod.Get, token: token);

    /// <summary>
    /// The snake_case names are written out explicitly because the options set no naming policy.
    /// </summary>
    public static Task<AparelhoCriadoRedePropria> CadastrarNaRedePropria(string token, string nome, string chavePublica, string? aparelhoId = null) =>
        Chamar<AparelhoCriadoRedePropria>("/v1/aparelhos/rede-propria", HttpMethod.Post, new { nome, plataforma = Plataforma, chave_publica = chavePublica, id_aparelho = aparelhoId }, token);

    public static Task<ConfiguracaoDoTunel> ConfiguracaoRedePropria(string token, string aparelho, string servidor) =>
        Chamar<ConfiguracaoDoTunel>("/v1/aparelhos/" + aparelho + "/rede-propria/configuracao?servidor=" + servidor, HttpMethod.Get, token: token);

    public static Task RemoverAparelho(string token, string id) =>
        Chamar<JsonElement>("/v1/aparelhos/" + id, HttpMethod.Delete, token: token);
}
