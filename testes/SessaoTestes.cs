/*
 * Drives the program's single Sessao.Atual against the API served by ApiFalsaNoAr: failed and good
 * sign-in, resuming from a stored token, removing devices, sign-out, connecting and following the
 * tunnel service. The session keeps its state in Cofre under keys such as sessao, aparelho,
 * chave-do-aparelho and local, and Entrar signs out first so no earlier test's session leaks in.
 * Where the tunnel service is needed, the test plays it by opening the pipe Ponte.Nome and
 * answering one request line with a state line. The pipe answer and the session call must run
 * together: one is started as a task, the other awaited, then the first.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Cryptography;
using FenleLia.Servicos;
using FenleLia.Tunel;

namespace FenleLia.Testes;

/// <summary>The account and connection jobs through the program's own session, Sessao.Atual.</summary>
[Collection("ApiFalsa")]
public class SessaoTestes
{
    /// <summary>
    /// One instance is shared by the whole program, which is why this class sits in the ApiFalsa
    /// collection and undoes what it changes.
    /// </summary>
    private static Sessao S => Sessao.Atual;

    private static IEnumerable<Servidor> Cidades(Sessao s) => s.Paises.SelectMany(p => p.Cidades);

    /// <summary>Starts signed out, then signs in a new e-mail through the session.</summary>
    private static async Task<string> Entrar()
    {
        ApiFalsaNoAr.Garantir();
        // Asserting that Sair returns true makes sure the session really starts signed out.
        Assert.True(await S.Sair());
        var email = $"sessao-{Guid.NewGuid():N}@exemplo.test";
        await S.PedirCodigo(email);
        // UltimoCodigo reads the latest code the server issued for this address.
        await S.Entrar(email, ApiFalsaNoAr.UltimoCodigo(email)!);
        return email;
    }

    [Fact]
    public async Task EntrarGuardaOTokenECarregaTudo()
    {
        ApiFalsaNoAr.Garantir();
        Assert.True(await S.Sair());
        var email = $"errado-{Guid.NewGuid():N}@exemplo.test";
        await S.PedirCodigo(email);
        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => S.Entrar(email, "codigo"));
        Assert.Equal(Idioma.Textos.CodigoNaoConfere, erro.Message);
        // A failed sign-in stores no token and leaves the session signed out.
        Assert.Null(Cofre.Ler("sessao"));
        Assert.False(S.Entrou);

        await S.Entrar(email, ApiFalsaNoAr.UltimoCodigo(email)!);
        Assert.True(S.Entrou);
        Assert.NotNull(Cofre.Ler("sessao"));
        Assert.Equal(email, S.Painel?.Email);
        Assert.False(S.TemPlano);
        // Sign-in has already loaded the panel and server list and chosen a location, whose city
        // here contains Salvador.
        Assert.Contains("Salvador", S.Local?.Cidade);
    }

    [Fact]
    public async Task OLocalEscolhidoFicaEOTokenVencidoSai()
    {
        await Entrar();
        var escolhido = Cidades(S).First(s => !s.Cidade.Contains("Salvador"));
        // EscolherLocal persists the choice, so a fresh Sessao resuming from the stored token
        // comes back with this id and not the Salvador default.
        S.EscolherLocal(escolhido);

        var proximaAbertura = new Sessao();
        Assert.True(await proximaAbertura.Retomar());
        Assert.Equal(escolhido.Id, proximaAbertura.Local?.Id);

        // A token the API rejects makes Retomar return false, leave the session signed out and
        // delete the token from Cofre.
        Cofre.Guardar("sessao", "token-que-a-api-nao-conhece");
        Assert.False(await proximaAbertura.Retomar());
        Assert.False(proximaAbertura.Entrou);
        Assert.Null(Cofre.Ler("sessao"));
    }

    [Fact]
    public async Task RemoveOutroAparelhoMasNaoEste()
    {
        var email = await Entrar();
        var token = Cofre.Ler("sessao")!;
        var chave = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        // The first device is registered under the machine's name; below, the session refuses to
        // remove that one with ErroDaApi but removes the other.
        var este = await Api.CadastrarNaRedePropria(token, Environment.MachineName, chave);
        var outro = await Api.CadastrarNaRedePropria(token, "outro-aparelho", chave);
        // Devices added straight through Api are unknown to the session until Recarregar, and the
        // same holds for the plan granted later.
        await S.Recarregar();
        Assert.Equal(2, S.Painel!.Aparelhos.Count);

        await Assert.ThrowsAsync<ErroDaApi>(() => S.RemoverAparelho(este.Id));
        await S.RemoverAparelho(outro.Id);
        // RemoverAparelho updates the session's panel by itself; no Recarregar is needed to see
        // the other device gone.
        Assert.Equal([este.Id], S.Painel!.Aparelhos.Select(a => a.Id));

        ApiFalsaNoAr.DarPlano(email);
        await S.Recarregar();
        Assert.True(S.TemPlano);
    }

    [Fact]
    public async Task SairApagaTudoQueGuardou()
    {
        await Entrar();
        S.EscolherLocal(Cidades(S).Last());
        // Device id and key are stored by hand so that sign-out is seen to clear them too, along
        // with token, location, servers and plan.
        Cofre.Guardar("aparelho", "id");
        Cofre.Guardar("chave-do-aparelho", "chave");

        Assert.True(await S.Sair());
        foreach (var chave in new[] { "sessao", "chave-do-aparelho", "aparelho", "local", "servidores", "plano" })
            Assert.Null(Cofre.Ler(chave));
        Assert.False(S.Entrou);
        // Sign-out clears the in-memory location and country list as well as Cofre.
        Assert.Null(S.Local);
        Assert.Empty(S.Paises);
    }

    [Fact]
    public async Task ConectarSemWireGuardFicaDesprotegido()
    {
        await Entrar();
        // With no service answering on the pipe, Conectar ends Desprotegido and its Recado is the
        // text a DependenciaDoTunelAusente for wireguard.dll carries.
        await S.Conectar();
        Assert.Equal(EstadoConexao.Desprotegido, S.Estado);
        Assert.Equal(new DependenciaDoTunelAusente("wireguard.dll").Message, S.Recado);
    }

    [Fact]
    public async Task ConectarComAChaveGuardadaCadastraAMetadePublicaDela()
    {
        var email = await Entrar();
        // RFC 7748's first X25519 pair.
        var privada = Convert.ToBase64String(Convert.FromHexString("77076d0a7318a57d3c16c17251b26645df4c2f87ebc0992ab177fba51db92c2a"));
        // Storing a known key first makes Conectar reuse it, so what the server receives can be
        // checked against a fixed value.
        Cofre.Guardar("chave-do-aparelho", privada);

        // Conectar is started but not awaited, since it blocks on the two pipe answers set up
        // next.
        var conectar = S.Conectar();
        Assert.Equal(Ponte.Montar("1", "ESTADO"), await ResponderComoOServico(new EstadoDoTunel(false, null, 0, 0, null)));
        // The second answer reports the tunnel up and is started before awaiting Conectar, which
        // waits for it.
        var pedido = ResponderComoOServico(new EstadoDoTunel(true, "fenlelia", 0, 0, DateTimeOffset.UtcNow));
        await conectar;
        Assert.Equal(EstadoConexao.Protegido, S.Estado);
        // CONECTAR carries token, device id, private key and location id in that order.
        Assert.Equal(Ponte.Montar("1", "CONECTAR", Cofre.Ler("sessao")!, Cofre.Ler("aparelho")!, privada, S.Local!.Id), await pedido);
        // Exactly one key is registered for the account, the value given in hex, which the test's
        // name calls the public half of the stored key.
        Assert.Equal([Convert.ToBase64String(Convert.FromHexString("8520f0098930a754748b7ddcb43ef75a0dbf3a0d26381af4eba4a98eaa9b4e6a"))], ApiFalsaNoAr.ChavesPublicas(email));
        // A last Conferir answered as down leaves the shared session disconnected for later tests.
        await ConferirComOServico(new EstadoDoTunel(false, null, 0, 0, null));
    }

    /// <summary>Answers one request on the pipe as Gestor does, and gives the request line.</summary>
    private static async Task<string?> ResponderComoOServico(EstadoDoTunel estado)
    {
        // With at most one instance, opening a second server on the same name fails while this one
        // lives, so each call serves one connection and then closes.
        using var canal = new NamedPipeServerStream(Ponte.Nome, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        await canal.WaitForConnectionAsync();
        // leaveOpen keeps the pipe open when the reader and writer are disposed, and AutoFlush
        // sends the answer line at once.
        using var ler = new StreamReader(canal, leaveOpen: true);
        var pedido = await ler.ReadLineAsync();
        using (var escrever = new StreamWriter(canal, leaveOpen: true) { AutoFlush = true })
            await escrever.WriteLineAsync(Ponte.EscreverEstado(estado));
        return pedido;
    }

    /// <summary>Answers one Conferir on the pipe as Gestor does, and gives the request line.</summary>
    private static async Task<string?> ConferirComOServico(EstadoDoTunel estado)
    {
        // The pipe server starts first so that Conferir has something to connect to; awaiting it
        // afterwards gives the line Conferir sent.
        var responder = ResponderComoOServico(estado);
        await S.Conferir();
        return await responder;
    }

    [Fact]
    public async Task ConferirSegueOServico()
    {
        int quedas = 0;
        Action contar = () => quedas++;
        // The handler is removed in finally, or the shared session would keep counting drops from
        // later tests.
        S.ProtecaoCaiu += contar;
        var trafego = new Trafego();
        try
        {
            var relogio = Stopwatch.StartNew();
            Assert.Equal(Ponte.Montar("1", "ESTADO"), await ConferirComOServico(new EstadoDoTunel(true, "fenlelia", 1_000, 2_000, DateTimeOffset.UtcNow)));
            Assert.Equal(EstadoConexao.Protegido, S.Estado);
            // Trafego is started after the first up state, so only later Conferir calls feed its
            // figures.
            trafego.Comecar();
            await Task.Delay(300);
            await ConferirComOServico(new EstadoDoTunel(true, "fenlelia", 1_251_000, 2_000, DateTimeOffset.UtcNow));
            var passou = relogio.Elapsed.TotalSeconds;
            Assert.Equal(1_251_000, trafego.Recebido);
            // The received counter rose by 1_250_000 bytes, or 10 megabits; the rate must lie
            // between 10 over the whole elapsed time and 10 over 0.2 s, which is looser than the
            // 300 ms delay. Upload stayed at 2_000 bytes, so its rate is 0.
            Assert.InRange(trafego.MbpsDownload, 10 / passou, 10 / 0.2);
            Assert.Equal(0, trafego.MbpsUpload);
            Assert.Equal(0, quedas);

            await ConferirComOServico(new EstadoDoTunel(false, null, 0, 0, null));
            Assert.Equal(EstadoConexao.Desprotegido, S.Estado);
            // Going down sets Desprotegido, raises ProtecaoCaiu once and resets the received count
            // to 0.
            Assert.Equal(1, quedas);
            Assert.Equal(0, trafego.Recebido);
            // The tunnel coming back up is read again.
            await ConferirComOServico(new EstadoDoTunel(true, "fenlelia", 5_000, 0, DateTimeOffset.UtcNow));
            // Back up, the count is the new total of 5_000 rather than an addition to the old one.
            Assert.Equal(5_000, trafego.Recebido);
            await ConferirComOServico(new EstadoDoTunel(false, null, 0, 0, null));

            // With no service on the pipe the message goes up once.
            S.Recado = null;
            await S.Conferir();
            Assert.NotNull(S.Recado);
            S.Recado = null;
            // Clearing Recado before the second failure in a row shows it is not set again while
            // the service stays absent.
            await S.Conferir();
            Assert.Null(S.Recado);
        }
        finally
        {
            S.ProtecaoCaiu -= contar;
            trafego.Parar();
        }
    }

    [Fact]
    public void OIdiomaEscolhidoFicaNoCofre()
    {
        Idioma.Escolher(Lingua.Espanhol);
        Assert.Equal("es", Cofre.Ler("idioma"));
        // Escolher stores the code es; deleting the entry keeps later tests from finding a stored
        // language.
        Cofre.Apagar("idioma");
    }

    [Fact]
    public void OCofreApagaOQueNaoConsegueAbrir()
    {
        var arquivo = Path.Combine(Ambiente.Pasta, "FenleLia", "alheio.bin");
        Directory.CreateDirectory(Path.GetDirectoryName(arquivo)!);
        // A file named alheio.bin under Ambiente.Pasta/FenleLia, protected with entropy the test
        // chooses, is what Cofre.Ler("alheio") finds; Cofre cannot open it, so it returns null and
        // deletes the file.
        File.WriteAllBytes(arquivo, ProtectedData.Protect("valor"u8.ToArray(), "outra entropia"u8.ToArray(), DataProtectionScope.CurrentUser));
        Assert.Null(Cofre.Ler("alheio"));
        Assert.False(File.Exists(arquivo));
    }
}
