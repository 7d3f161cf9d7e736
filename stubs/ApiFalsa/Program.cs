// Stand-in for the FenleLia API (https://api.vpn-servico.example), which cannot be reached from here.
// It does the work of every endpoint Servicos/Api.cs calls, with its state in memory: the sign-in
// code goes to this console in place of the e-mail; the servers come from servidores.json beside it.
// Billing is not rebuilt: every account is unpaid (no plan); only Loja.DarPlano, called in-process
// by a test, gives one. Start: dotnet run --project stubs/ApiFalsa -- --urls http://127.0.0.1:5080
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiFalsa;

public static class Programa
{
    public static void Main(string[] args) => Construir(args, new Loja()).Run();

    /// <summary>The stand-in over the given store; args take --urls.</summary>
    public static WebApplication Construir(string[] args, Loja loja)
    {
        var construtor = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        construtor.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning); // the codes stay readable in the console
        var app = construtor.Build();
        var servidores = JsonSerializer.Deserialize<List<ServidorFalso>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "servidores.json")), JsonSerializerOptions.Web)!;

        app.MapPost("/v1/auth/codigo", (PedidoDeCodigo p) =>
        {
            if (string.IsNullOrWhiteSpace(p.Email)) return Erro(400, "email_invalido");
            Console.WriteLine($"[ApiFalsa] código de acesso para {p.Email}: {loja.NovoCodigo(p.Email)} (vale {Loja.Validade.TotalMinutes} min)");
            return Results.Json(new { });
        });
        app.MapPost("/v1/auth/sessao", (PedidoDeSessao p) => loja.Entrar(p.Email ?? "", p.Codigo ?? "") switch
        {
            { Length: > 0 } token => Results.Json(new { token }),
            var falhou => Erro(400, falhou == "" ? "codigo_invalido" : "codigo_expirado"),
        });
        app.MapGet("/v1/aparelhos", (HttpRequest r) => Autenticado(r, c => Results.Json(new
        {
            email = c.Email, plano = c.Plano, limiteAparelhos = c.Plano is null ? null : (int?)Loja.Limite, podeConectar = c.Plano is not null,
            aparelhos = c.Aparelhos.Select(a => new { id = a.Id, nome = a.Nome, plataforma = a.Plataforma, ultimoUsoEm = a.UltimoUsoEm }).ToList(),
        })));
        app.MapGet("/v1/servidores", (HttpRequest r) => Autenticado(r, _ => Results.Json(new
        {
            total = servidores.Count,
            paises = servidores.GroupBy(s => s.Pais).Select(g => new { pais = g.Key, cidades = g.Select(s => new { s.Id, s.Pais, s.Cidade, s.Rede, s.Endereco }) }),
        })));
        app.MapPost("/v1/aparelhos/rede-propria", (HttpRequest r, PedidoDeAparelho p) => Autenticado(r, c =>
        {
            if (!Convert.TryFromBase64String(p.ChavePublica ?? "", new byte[32], out var n) || n != 32) return Erro(400, "chave_invalida");
            var a = c.Aparelhos.FirstOrDefault(a => a.Id == p.IdAparelho);
            if (a is null)
            {
                if (c.Aparelhos.Count >= Loja.Limite) return Erro(403, "limite_aparelhos");
                c.Aparelhos.Add(a = new AparelhoFalso { Id = Guid.NewGuid().ToString("N"), Endereco = loja.NovoEndereco() });
            }
            (a.Nome, a.Plataforma, a.ChavePublica, a.UltimoUsoEm) = (p.Nome ?? "", p.Plataforma ?? "", p.ChavePublica!, DateTimeOffset.UtcNow.ToString("o"));
            return Results.Json(new { id = a.Id });
        }));
        app.MapGet("/v1/aparelhos/{id}/rede-propria/configuracao", (HttpRequest r, string id, string? servidor) => Autenticado(r, c =>
        {
            if (c.Plano is null) return Erro(402, "sem_assinatura");
            var a = c.Aparelhos.FirstOrDefault(a => a.Id == id);
            var s = servidores.FirstOrDefault(s => s.Id == servidor);
            if (a is null) return Erro(404, "aparelho_nao_encontrado");
            if (s is null) return Erro(404, "servidor_nao_encontrado");
            a.UltimoUsoEm = DateTimeOffset.UtcNow.ToString("o");
            return Results.Json(new
            {
                conteudo = $"[Interface]\nAddress = {a.Endereco}\n\n[Peer]\nPublicKey = {s.Chave}\nAllowedIPs = 0.0.0.0/0, ::/0\nEndpoint = {s.Endereco}:{s.Porta}\n",
                nome = "fenlelia-" + s.Id,
            });
        }));
        app.MapDelete("/v1/aparelhos/{id}", (HttpRequest r, string id) => Autenticado(r, c =>
            c.Aparelhos.RemoveAll(a => a.Id == id) > 0 ? Results.Json(new { }) : Erro(404, "aparelho_nao_encontrado")));
        return app;

        IResult Autenticado(HttpRequest r, Func<Conta, IResult> trabalho)
        {
            var cabecalho = r.Headers.Authorization.ToString();
            var conta = cabecalho.StartsWith("Bearer ") ? loja.ContaDoToken(cabecalho[7..]) : null;
            if (conta is null) return Erro(401, "nao_autenticado");
            lock (loja) return trabalho(conta); // one request at a time on the accounts
        }
    }

    static IResult Erro(int status, string codigo) => Results.Json(new { erro = codigo }, statusCode: status);
}

/// <summary>The stand-in's memory: codes, accounts, tokens.</summary>
public sealed class Loja
{
    public const int Limite = 5;
    public static readonly TimeSpan Validade = TimeSpan.FromMinutes(10);
    private readonly Dictionary<string, (string Codigo, DateTimeOffset Ate)> _codigos = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Conta> _contas = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Conta> _tokens = new();
    private int _enderecos;

    public string NovoCodigo(string email)
    {
        var codigo = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        lock (this) _codigos[email] = (codigo, DateTimeOffset.UtcNow + Validade);
        return codigo;
    }

    /// <summary>The last code sent to this e-mail and not yet used, or null.</summary>
    public string? UltimoCodigo(string email) { lock (this) return _codigos.TryGetValue(email, out var c) ? c.Codigo : null; }

    /// <summary>A new token; "" when the code does not match, null when it expired.</summary>
    public string? Entrar(string email, string codigo)
    {
        lock (this)
        {
            if (!_codigos.TryGetValue(email, out var c) || c.Codigo != codigo) return "";
            _codigos.Remove(email);
            if (c.Ate < DateTimeOffset.UtcNow) return null;
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
            _tokens[token] = DaConta(email);
            return token;
        }
    }

    /// <summary>Billing's part, for tests only: the account (made if new) gets a plan.</summary>
    public void DarPlano(string email, string codigo = "anual") { lock (this) DaConta(email).Plano = new(codigo, DateTimeOffset.UtcNow.AddYears(1).ToString("o"), "teste"); }

    /// <summary>For tests: the public keys that the account's devices registered.</summary>
    public string[] ChavesPublicas(string email) { lock (this) return _contas.TryGetValue(email, out var c) ? [.. c.Aparelhos.Select(a => a.ChavePublica)] : []; }

    internal Conta? ContaDoToken(string token) { lock (this) return _tokens.GetValueOrDefault(token); }
    internal string NovoEndereco() { var n = ++_enderecos; return $"10.66.{n / 254}.{n % 254 + 1}/32"; }
    private Conta DaConta(string email) => _contas.TryGetValue(email, out var c) ? c : _contas[email] = new Conta { Email = email };
}

internal sealed class Conta
{
    public required string Email;
    public PlanoFalso? Plano;
    public readonly List<AparelhoFalso> Aparelhos = [];
}

internal sealed record PlanoFalso(string Codigo, string? Fim, string? Canal);

internal sealed class AparelhoFalso
{
    public required string Id, Endereco;
    public string Nome = "", Plataforma = "", ChavePublica = "";
    public string? UltimoUsoEm;
}

internal sealed record ServidorFalso(string Id, string Pais, string Cidade, string Rede, string Endereco, int Porta, string Chave);
internal sealed record PedidoDeCodigo(string? Email);
internal sealed record PedidoDeSessao(string? Email, string? Codigo);
internal sealed record PedidoDeAparelho(string? Nome, string? Plataforma,
    [property: JsonPropertyName("chave_publica")] string? ChavePublica, [property: JsonPropertyName("id_aparelho")] string? IdAparelho);
