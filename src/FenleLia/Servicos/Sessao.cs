using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenleLia.Tunel;
using UI = Microsoft.UI.Dispatching;

namespace FenleLia.Servicos;

/// O que o Principal e a Ligação contam um ao outro: a conta, o painel, o
/// servidor escolhido e se a proteção está ligada.
public sealed class Sessao : INotifyPropertyChanged
{
    public static Sessao Atual { get; } = new();

    private string? _token;
    private Painel? _painel;
    private EstadoConexao _estado = EstadoConexao.Desprotegido;
    private Servidor? _local;
    private string? _recado;
    private UI.DispatcherQueueTimer? _vigia;

    public event PropertyChangedEventHandler? PropertyChanged;
    void Avisar([CallerMemberName] string? nome = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));

    public bool Entrou => _token != null;

    public static bool TemSessaoGuardada => Cofre.Ler(Cofre.Token) != null;
    public Painel? Painel
    {
        get => _painel;
        // The plan flag is written only for a non-null panel, so clearing Painel leaves it in the
        // cofre; Sair deletes that key itself. TemPlano and SabeDoPlano are raised too, since both
        // derive from _painel.
        private set { _painel = value; if (value != null) Cofre.Guardar(ChavePlano, value.PodeConectar ? "1" : "0"); Avisar(); Avisar(nameof(TemPlano)); Avisar(nameof(SabeDoPlano)); }
    }

    // ── Plano ────────────────────────────────────────────────────────────
    // Sem painel, vale o que ficou guardado no cofre da última vez: uma conta
    // que já pagou não vira Gratuita enquanto a API não responde.
    private bool _planoConhecido;
    private const string ChavePlano = "plano";

    /// <summary>
    /// Once a panel is loaded, its PodeConectar wins over the stored flag.
    /// </summary>
    public bool TemPlano => _painel?.PodeConectar ?? _planoConhecido;
    public bool SabeDoPlano => _painel != null;

    public EstadoConexao Estado
    {
        get => _estado;
        private set { _estado = value; Avisar(); Avisar(nameof(EstadoEmPalavras)); }
    }

    public Servidor? Local
    {
        get => _local;
        private set { _local = value; Avisar(); }
    }

    private const string ChaveLocal = "local";
    private const string ChaveServidores = "servidores";

    public string EstadoEmPalavras => Estado switch
    {
        EstadoConexao.Mudando => Idioma.Textos.Mudando,
        EstadoConexao.Protegido => Idioma.Textos.Protegido,
        _ => Idioma.Textos.Desprotegido,
    };

    /// O que o Principal explica quando a tentativa não dá certo.
    public string? Recado
    {
        get => _recado;
        set { _recado = value; Avisar(); }
    }

    // ── Conta ────────────────────────────────────────────────────────────

    /// Reabre a conta guardada no cofre. Devolve false se não há conta ou se o
    /// token venceu — e, vencido, apaga o que sobrou: não tenta de novo.
    public async Task<bool> Retomar()
    {
        // _token is set before any API call, so the account counts as signed in even when the
        // calls below fail.
        _token = Cofre.Ler(Cofre.Token);
        if (_token is null)
            return false;

        // Cached list and location fill the screen before the network answers.
        LembrarDoCofre();

        try
        {
            // Os dois de uma vez.
            Task<Painel> painel = Api.ConsultarPainel(_token);
            Task<ListaDeServidores> lista = Api.Servidores(_token);
            // WhenAll rethrows the first failure. After it, Result does not block, since both
            // tasks have finished.
            await Task.WhenAll(painel, lista);

            Painel = painel.Result;
            AplicarServidores(lista.Result);
            await Conferir();
            return true;
        }
        catch (ErroDaApi ex) when (ex.Codigo == "nao_autenticado")
        {
            await Sair();
            return false;
        }
        catch (Exception ex)
        {
            // Painel ou servidores fora do ar não derrubam a conta guardada —
            // o Principal avisa que não consegue se conectar.
            Recado = ex is ErroDaApi api ? api.Message : RecadoSemPainel;
            // Tunnel state comes from the service, not the API, so it is still read.
            await Conferir();
            return true;
        }
    }

    public Task PedirCodigo(string email) => Api.PedirCodigo(email);

    public async Task Entrar(string email, string codigo)
    {
        _token = await Api.Entrar(email, codigo);
        // Stored right away so the next launch can reopen this account through Retomar.
        Cofre.Guardar(Cofre.Token, _token);
        Painel = await Api.ConsultarPainel(_token);
        await CarregarServidores();
        Avisar(nameof(Entrou));
    }

    /// Sai da conta. Com a proteção ligada, desliga antes; se ela não
    /// desligar, continua na conta.
    public async Task<bool> Sair()
    {
        if (Estado == EstadoConexao.Protegido)
        {
            // Desconectar puts Estado back to what it was when it fails, which is what the check
            // below relies on.
            await Desconectar();
            if (Estado == EstadoConexao.Protegido)
                return false;   // não parou: continua na conta, túnel e token juntos
        }

        // Every stored key goes, the plan flag included, so the next account does not inherit a
        // paid state.
        Cofre.Apagar(Cofre.Token);
        Cofre.Apagar(Cofre.ChavePrivada);
        Cofre.Apagar(Cofre.AparelhoId);
        Cofre.Apagar(ChaveLocal);
        Cofre.Apagar(ChaveServidores);
        Cofre.Apagar(ChavePlano);
        _planoConhecido = false;
        Local = null;
        Paises = new();
        Avisar(nameof(Paises));
        _token = null;
        Painel = null;
        Avisar(nameof(Entrou));
        return true;
    }

    /// Reconsulta o painel e os servidores.
    public async Task Recarregar()
    {
        if (_token is null)
            return;

        Painel = await Api.ConsultarPainel(_token);
        await CarregarServidores();
    }

    /// O Aparelho desta lista que é este computador: o que ficou combinado com
    /// a API, ou o primeiro com o nome desta máquina (uma instalação que não
    /// escolheu ainda).
    public string? EsteAparelho(IEnumerable<Aparelho>? aparelhos)
    {
        // The stored id wins even when it is not in the list passed in.
        if (Cofre.Ler(Cofre.AparelhoId) is string combinado)
            return combinado;

        string nome = Environment.MachineName;
        Aparelho? aquele = aparelhos?.FirstOrDefault(
            a => string.Equals(a.Nome, nome, StringComparison.OrdinalIgnoreCase));

        if (aquele is null)
            return null;

        Cofre.Guardar(Cofre.AparelhoId, aquele.Id);
        return aquele.Id;
    }

    /// Tira um Aparelho da conta e confere de novo o que sobrou. O do
    /// computador em que se está não sai aqui: o gesto certo é sair da conta.
    public async Task RemoverAparelho(string id)
    {
        if (_token is null)
            return;

        // EsteAparelho may store a machine-name match as this computer's id while answering.
        if (id == EsteAparelho(Painel?.Aparelhos))
            throw new ErroDaApi("aparelho_em_uso", "Este é o computador em que você está. Use “Sair desta conta”.");

        await Api.RemoverAparelho(_token, id);
        Painel = await Api.ConsultarPainel(_token);
    }

    private async Task CarregarServidores()
    {
        if (_token is null)
            return;

        AplicarServidores(await Api.Servidores(_token));
    }

    private void AplicarServidores(ListaDeServidores lista)
    {
        // Paises is replaced first so the lookup below searches the fresh list.
        Paises = lista.Paises;
        Avisar(nameof(Paises));
        Cofre.Guardar(ChaveServidores, JsonSerializer.Serialize(lista));

        // O escolhido guarda só o id; o objeto vem da lista fresca.
        if (Local != null)
        {
            // If the chosen id is gone from the fresh list, the old Local object stays as it was.
            Servidor? atualizado = Paises.SelectMany(p => p.Cidades).FirstOrDefault(x => x.Id == Local.Id);
            if (atualizado != null) Local = atualizado;
        }
        else
        {
            EscolherPadrao();
        }
    }

    /// Salvador de primeiro, e o primeiro da lista se não houver.
    private void EscolherPadrao()
    {
        // Example: with no city containing "Salvador", the first city of the first country. With
        // an empty list, Local is null.
        Servidor? s = Paises.SelectMany(p => p.Cidades)
                            .FirstOrDefault(s => s.Cidade.Contains("Salvador", StringComparison.OrdinalIgnoreCase))
                        ?? Paises.SelectMany(p => p.Cidades).FirstOrDefault();
        Local = s;
    }

    /// A lista e o último local ficam no cofre: o programa abre já na tela
    /// principal, sem espera. A lista vem fresca logo em seguida.
    private void LembrarDoCofre()
    {
        try
        {
            if (Cofre.Ler(ChaveServidores) is string guardada &&
                JsonSerializer.Deserialize<ListaDeServidores>(guardada) is { } lista)
            {
                Paises = lista.Paises;
                Avisar(nameof(Paises));
            }

            if (Cofre.Ler(ChaveLocal) is string local &&
                JsonSerializer.Deserialize<Servidor>(local) is { } servidor)
                Local = servidor;
            else
                EscolherPadrao();

            // Anything but "1", a missing key included, reads as no plan.
            _planoConhecido = Cofre.Ler(ChavePlano) == "1";
            Avisar(nameof(TemPlano));
        }
        catch
        {
            // Cofre ilegível (outro usuário, formato antigo): começa limpo.
        }
    }

    public void EscolherLocal(Servidor s)
    {
        Local = s;
        // A failed save does not undo the choice; the choice just will not survive a restart.
        try { Cofre.Guardar(ChaveLocal, JsonSerializer.Serialize(s)); } catch { /* foi escolhido */ }
    }

    public List<PaisComCidades> Paises { get; private set; } = new();

    // ── Ligação ──────────────────────────────────────────────────────────
    // O túnel vive no serviço do sistema. O programa só pede.

    /// A proteção estava ligada e caiu sem que ninguém a desligasse.
    public event Action ProtecaoCaiu;

    /// O último estado do túnel que o serviço informou.
    public EstadoDoTunel UltimoTunel { get; private set; }

    public static string RecadoSemPainel => Idioma.Textos.RecadoSemPainel;
    private bool _conferindo;

    /// O serviço deixou de responder: avisa uma vez, e o aviso sai quando ele
    /// voltar.
    private bool _servicoMudo;
    private const string RecadoServicoMudo =
        "O serviço do FenleLia não está respondendo, então não consigo ligar nem desligar a proteção. Reinicie o computador; se continuar, reinstale o aplicativo.";

    /// Uma conta retomada sem painel tenta de novo sozinha a cada tantas
    /// batidas do vigia: plano de volta vira conta ligável; conta vencida cai
    /// em login.
    private int _batidasSemPainel;
    /// <summary>
    /// At 4-second beats without protection, 30 beats are about two minutes.
    /// </summary>
    private const int BatidasEntreTentativas = 30;

    /// Liga a vigia ao relógio do programa. A janela tem que chamar isto ao
    /// nascer: sem a vigia, uma proteção que já estava ligada passa despercebida
    /// para sempre.
    public void ComecarAVigiar(UI.DispatcherQueue fila)
    {
        // Later calls do nothing, even with another queue: only one timer ever runs.
        if (_vigia != null)
            return;

        _vigia = fila.CreateTimer();
        _vigia.Interval = IntervaloDoVigia();
        _vigia.Tick += async (_, _) =>
        {
            await Conferir();
            await TentarPainelDeNovo();
            if (_vigia != null)
                _vigia.Interval = IntervaloDoVigia();
        };
        _vigia.Start();
    }

    /// Com a proteção ligada, confere a cada segundo; sem ela, a cada quatro.
    private TimeSpan IntervaloDoVigia() =>
        TimeSpan.FromSeconds(Estado == EstadoConexao.Protegido ? 1 : 4);

    /// Pergunta ao serviço como está o túnel e ajusta o estado.
    public async Task Conferir()
    {
        // Durante uma ação, quem manda é a ação: deixar o vigia mexer no
        // Estado no meio corta a transição pela metade.
        if (_conferindo || Estado == EstadoConexao.Mudando)
            return;

        // Stops a timer tick from overlapping a Conferir that is still awaiting the service.
        _conferindo = true;
        try
        {
            Aplicar(await Servico.Estado());
        }
        finally
        {
            _conferindo = false;
        }
    }

    private async Task TentarPainelDeNovo()
    {
        if (_token is null || _painel != null)
            return;
        // Counts only beats without a panel. The reset puts the next attempt another 30 beats
        // away.
        if (++_batidasSemPainel < BatidasEntreTentativas)
            return;
        _batidasSemPainel = 0;

        try
        {
            Painel = await Api.ConsultarPainel(_token);
            await CarregarServidores();
            if (Recado == RecadoSemPainel)
                Recado = null;
        }
        catch (ErroDaApi ex) when (ex.Codigo == "nao_autenticado")
        {
            await Sair();   // conta vencida: login, como no retomar
        }
        catch
        {
            // A API continua fora: tenta de novo mais tarde.
        }
    }

    /// Recebe a resposta do serviço. Se ele não responder, o Estado fica onde
    /// estava.
    private void Aplicar(RespostaDoServico r)
    {
        if (!r.Ok || r.Estado is null)
        {
            if (!_servicoMudo)
            {
                _servicoMudo = true;
                // ??= leaves any message already on screen in place.
                Recado ??= RecadoServicoMudo;   // uma vez
            }
            return;
        }

        if (_servicoMudo)   // o serviço voltou: o aviso não é mais verdade
        {
            _servicoMudo = false;
            // Cleared only if it is still this message. Any other message stays.
            if (Recado == RecadoServicoMudo)
                Recado = null;
        }

        UltimoTunel = r.Estado;
        Avisar(nameof(UltimoTunel));

        // Checked again because an action may have started while the reply was awaited.
        if (Estado == EstadoConexao.Mudando)   // outra ação em curso: ela manda
            return;

        var novo = r.Estado.NoAr ? EstadoConexao.Protegido : EstadoConexao.Desprotegido;
        if (Estado == novo)
            return;

        // A proteção caiu sozinha. Quem desliga pelo botão passa por
        // Desconectar, que já põe Desprotegida antes de chegar aqui.
        bool caiuSozinha = Estado == EstadoConexao.Protegido && novo == EstadoConexao.Desprotegido;

        Estado = novo;
        if (caiuSozinha)
            ProtecaoCaiu?.Invoke();
    }

    /// Garante que este computador tem um Aparelho na rede do usuário. O
    /// nome é o do computador.
    private async Task<string> GarantirAparelho()
    {
        if (_token is null)
            throw new ErroDaApi("nao_autenticado", "Entre na sua conta primeiro.");

        string? chave = Cofre.Ler(Cofre.ChavePrivada);
        string? idSalvo = Cofre.Ler(Cofre.AparelhoId);
        // With no panel loaded, the stored id is taken as still valid.
        bool aindaExiste = Painel?.Aparelhos?.Any(a => a.Id == idSalvo) ?? true;

        if (chave != null && idSalvo != null && aindaExiste)
            return idSalvo;

        // O aparelho guardado já não está na conta: cadastra de novo.
        if (!aindaExiste)
            idSalvo = null;

        string publica;
        if (chave == null)
        {
            (chave, publica) = Tunel.Tunel.NovoPar();
            Cofre.Guardar(Cofre.ChavePrivada, chave);
        }
        else
        {
            publica = Tunel.Tunel.ChavePublica(chave);
            Cofre.Guardar(Cofre.ChavePrivada, chave);
        }

        string nome = Environment.MachineName;
        AparelhoCriadoRedePropria aparelho =
            await Api.CadastrarNaRedePropria(_token, nome, publica, idSalvo);
        // The new id replaces the stored one, so the next call returns early.
        Cofre.Guardar(Cofre.AparelhoId, aparelho.Id);
        return aparelho.Id;
    }

    /// Liga a Protegida: o serviço sobe o túnel, e a tela só acende com ele
    /// no ar.
    public async Task Conectar()
    {
        if (_token is null || Local is null)
            return;

        // O serviço já está no ar: chamar outra vez seria uma segunda conexão
        // sobre a primeira. Confere antes de tudo.
        var atual = await Servico.Estado();
        // Only a reply with NoAr true skips the connect. A failed query falls through to a fresh
        // attempt.
        if (atual.Ok && atual.Estado is { NoAr: true })
        {
            Aplicar(atual);
            Recado = null;
            return;
        }

        // From here on, Mudando keeps Conferir and Aplicar off Estado until this method sets it.
        Estado = EstadoConexao.Mudando;
        Recado = null;

        try
        {
            string aparelho = await GarantirAparelho();
            string chave = Cofre.Ler(Cofre.ChavePrivada)
                ?? throw new ErroDaApi("sem_chave", "A chave deste computador não foi encontrada.");

            RespostaDoServico r = await Servico.Conectar(_token, aparelho, chave, Local.Id);

            if (!r.Ok)
            {
                Estado = EstadoConexao.Desprotegido;
                Recado = Servico.MensagemDeFalha(r.Erro);
                return;
            }

            UltimoTunel = r.Estado;
            Avisar(nameof(UltimoTunel));
            // Ok with a missing Estado counts as not connected.
            bool noAr = r.Estado?.NoAr ?? false;
            Estado = noAr ? EstadoConexao.Protegido : EstadoConexao.Desprotegido;
            if (!noAr)
            {
                Recado = Idioma.Textos.ConexaoNaoSeCompletou;
            }
        }
        catch (Exception ex)
        {
            Estado = EstadoConexao.Desprotegido;
            Recado = ex switch
            {
                DependenciaDoTunelAusente falta => falta.Message,
                ErroDaApi api => api.Message,
                _ => "Não consegui conectar agora. Tente de novo em instantes.",
            };
        }
    }

    /// Desliga a Protegida. Guarda o estado que a tela mostrava antes de
    /// virar "Mudando…" e volta a ele se o serviço não respondeu ou recusou:
    /// uma proteção que continua ligada não pode aparecer como desligada.
    public async Task Desconectar()
    {
        // Taken before Mudando so a failure can restore it.
        var antes = Estado;
        Estado = EstadoConexao.Mudando;

        RespostaDoServico r;
        try
        {
            r = await Servico.Desconectar();
        }
        catch (Exception ex)
        {
            Panes.Registrar("desconectar", ex);
            Estado = antes;   // o serviço não respondeu: fica como estava
            Recado = Idioma.Textos.NaoConseguiDesligar;
            return;
        }

        if (!r.Ok)
        {
            Estado = antes;
            Recado = string.Format(Idioma.Textos.NaoConseguiDesligarPorque, Servico.MensagemDeFalha(r.Erro));
            return;
        }

        UltimoTunel = r.Estado;
        Avisar(nameof(UltimoTunel));
        Recado = null;
        // Follows what the service reports, so a reply with NoAr true keeps Protegido, which Sair
        // checks.
        Estado = r.Estado?.NoAr ?? false ? EstadoConexao.Protegido : EstadoConexao.Desprotegido;
    }
}
