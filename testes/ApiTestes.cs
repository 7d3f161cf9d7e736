/*
 * Runs the Api client against the API served by ApiFalsaNoAr, covering sign-in, the panel and
 * server list, device registration and configuration, how errors become text, the service's
 * connect step and the update manifest check. Each test that needs a session signs in a new
 * account through ApiFalsaNoAr.Entrar, so devices and plans never carry over between tests. Plans
 * are granted on the server side with DarPlano, not through the client. The class sits in the
 * ApiFalsa collection, so xUnit never runs it beside other classes of that collection, which share
 * the server's queued failure and served manifest.
 */
using System.Security.Cryptography;
using FenleLia.Servicos;
using FenleLia.Tunel;

namespace FenleLia.Testes;

[Collection("ApiFalsa")]
public class ApiTestes
{
    /// <summary>
    /// T is read on every access, so assertions compare against whatever table Idioma holds at that
    /// moment.
    /// </summary>
    private static Textos T => Idioma.Textos;
    /// <summary>
    /// Gives 32 random bytes as base64, a new value on each call, which is what lets
    /// re-registration below swap in a different key.
    /// </summary>
    private static string Chave() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    /// <summary>Sign-in by e-mailed code, then the account's panel (unpaid) and the server list.</summary>
    [Fact]
    public async Task EntraEVeOPainelEOsServidores()
    {
        // Entrar gives the new account's e-mail and token; the panel must echo that e-mail, and a
        // new account has no plan and cannot connect.
        var (email, token) = await ApiFalsaNoAr.Entrar();
        var painel = await Api.ConsultarPainel(token);
        Assert.Equal(email, painel.Email);
        Assert.Null(painel.Plano);
        Assert.False(painel.PodeConectar);
        var lista = await Api.Servidores(token);
        // Servers are grouped by country, and flattening the cities must give exactly Total
        // entries, so Total counts cities rather than countries.
        var todos = lista.Paises.SelectMany(p => p.Cidades).ToList();
        Assert.Equal(lista.Total, todos.Count);
        Assert.Contains(todos, s => s.Cidade == "Salvador" && s.Pais == "BR");
    }

    /// <summary>A device registered, re-keyed by its id, refused a configuration without a plan, given one with it, removed.</summary>
    [Fact]
    public async Task AparelhoNaRedePropria()
    {
        var (email, token) = await ApiFalsaNoAr.Entrar();
        var id = (await Api.CadastrarNaRedePropria(token, "Notebook", Chave())).Id;
        // Passing the id back as the last argument re-registers the same device with a new key;
        // the id is kept, and the Single check below confirms no second device was added.
        Assert.Equal(id, (await Api.CadastrarNaRedePropria(token, "Notebook", Chave(), id)).Id);
        var aparelho = Assert.Single((await Api.ConsultarPainel(token)).Aparelhos);
        // No platform is passed by the test, yet the device comes back as windows.
        Assert.Equal((id, "windows"), (aparelho.Id, aparelho.Plataforma));

        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => Api.ConfiguracaoRedePropria(token, id, "br-ssa"));
        // Without a plan the request fails with code sem_assinatura, and ErroDaApi carries the
        // translated text for that code as its Message.
        Assert.Equal(("sem_assinatura", T.ContaSemAssinatura), (erro.Codigo, erro.Message));
        ApiFalsaNoAr.DarPlano(email);
        var config = await Api.ConfiguracaoRedePropria(token, id, "br-ssa");
        Assert.Contains("[Peer]", config.Conteudo);
        // The server's configuration has a peer section but no private key; the key is written in
        // locally, as the connect test below shows.
        Assert.DoesNotContain("PrivateKey", config.Conteudo);

        await Api.RemoverAparelho(token, id);
        Assert.Empty((await Api.ConsultarPainel(token)).Aparelhos);
    }

    /// <summary>Api.MensagemDe: known codes by name, a non-JSON 500 as "did not answer", another 4xx as the generic text.</summary>
    [Fact]
    public async Task ErrosViramOTextoCerto()
    {
        // Only makes sure the server is up; nobody signs in here, so the e-mail is new and its
        // real code is never read.
        ApiFalsaNoAr.Garantir();
        var email = $"errado-{Guid.NewGuid():N}@exemplo.test";
        await Api.PedirCodigo(email);
        Assert.Equal(T.CodigoNaoConfere, (await Assert.ThrowsAsync<ErroDaApi>(() => Api.Entrar(email, "errado"))).Message);
        Assert.Equal(T.SessaoTerminou, (await Assert.ThrowsAsync<ErroDaApi>(() => Api.ConsultarPainel("desconhecido"))).Message);
        // Only the next request answers 500 without JSON, which maps to ApiNaoRespondeu; the call
        // after it reaches the server normally, as the 400 below shows.
        ApiFalsaNoAr.FalharUmaVez(500);
        Assert.Equal(T.ApiNaoRespondeu, (await Assert.ThrowsAsync<ErroDaApi>(() => Api.PedirCodigo(email))).Message);
        var generico = await Assert.ThrowsAsync<ErroDaApi>(() => Api.PedirCodigo(""));
        // An empty e-mail is refused with 400 and no text of its own, so the message is
        // ApiErroGenerico with the status filled into its placeholder.
        Assert.Equal(string.Format(T.ApiErroGenerico, 400), generico.Message);
    }

    /// <summary>The service's CONECTAR: configuration fetched, written with the key, then no tunnel library here.</summary>
    [Fact]
    public async Task ConectarGravaAConfiguracaoEParaSemWireGuard()
    {
        // Three arguments instead of the four used below (token, device id, private key, location
        // id) make Conectar throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => ConexaoDoServico.Conectar(["a", "b", "c"]));
        var (email, token) = await ApiFalsaNoAr.Entrar();
        ApiFalsaNoAr.DarPlano(email);
        var id = (await Api.CadastrarNaRedePropria(token, "PC", Chave())).Id;
        var privada = Chave();

        // Conectar fetches the configuration and writes it with the given private key before it
        // needs the tunnel library, so the missing wireguard.dll fails the call yet leaves the
        // file in place.
        var falta = Assert.Throws<DependenciaDoTunelAusente>(() => ConexaoDoServico.Conectar([token, id, privada, "br-ssa"]));
        Assert.Equal("wireguard.dll", falta.Biblioteca);
        // The PrivateKey line is inserted directly after the Interface header, with \n line
        // endings.
        Assert.StartsWith("[Interface]\nPrivateKey = " + privada + "\n", File.ReadAllText(Tunel.Tunel.CaminhoDaConfiguracao));
    }

    /// <summary>Atualizacao.Procurar against the served manifest (this build is 1.0.0).</summary>
    [Theory]
    [InlineData("9.0.0", "https://www.fenlelia.example/windows/FenleLia-9.0.0.msi", 64, ResultadoDaBusca.HaVersaoNova)]
    [InlineData("1.0.0.0", "https://www.fenlelia.example/windows/FenleLia-1.0.0.msi", 64, ResultadoDaBusca.Atualizado)]
    [InlineData("0.9.0", "https://www.fenlelia.example/windows/FenleLia-0.9.0.msi", 64, ResultadoDaBusca.Atualizado)]
    [InlineData("9.0.0", "http://www.fenlelia.example/windows/FenleLia-9.0.0.msi", 64, ResultadoDaBusca.NaoConsegui)]
    [InlineData("9.0.0", "https://fenlelia.example.outro.example/FenleLia-9.0.0.msi", 64, ResultadoDaBusca.NaoConsegui)]
    [InlineData("9.0.0", "https://www.fenlelia.example/windows/FenleLia-9.0.0.msi", 63, ResultadoDaBusca.NaoConsegui)]
    public async Task ProcurarLeOManifesto(string versao, string arquivo, int tamanhoDoHash, ResultadoDaBusca esperado)
    {
        // In the $$ raw string, doubled braces mark the holes and single braces stay literal JSON;
        // the sha256 field is 64 or 63 copies of 'a', a full-length hex digest or one character
        // short.
        ApiFalsaNoAr.ServirManifesto($$"""{"versao":"{{versao}}","arquivo":"{{arquivo}}","sha256":"{{new string('a', tamanhoDoHash)}}"}""");
        Assert.Equal(esperado, (await Atualizacao.Procurar()).Resultado);
    }
}
