using System.ComponentModel;
using FenleLia.Servicos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleLia.Paginas;

/// <summary>
/// O que cada linha da lista de locais mostra.
/// </summary>
public sealed class LinhaDeLocal
{
    public required Servidor Servidor { get; init; }
    public required string Cidade { get; init; }
    public required string Onde { get; init; }
    public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource? Bandeira { get; init; }
    public bool RedePropria { get; init; }
    public bool EhOEscolhido { get; init; }
    public required string Procuravel { get; init; }
    public required string Tempo { get; init; }

    /// <summary>
    /// TemBandeira and SemBandeira are always opposite, so exactly one of the flag and its fallback
    /// is visible.
    /// </summary>
    public Visibility TemBandeira => Bandeira is null ? Visibility.Collapsed : Visibility.Visible;
    public Visibility SemBandeira => Bandeira is null ? Visibility.Visible : Visibility.Collapsed;
    public Visibility Escolhido => EhOEscolhido ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>
/// A lista de locais: buscar, medir o tempo até cada um e escolher.
/// </summary>
public sealed partial class Locais : Page
{
    public Textos T => Idioma.Textos;

    private readonly Sessao _sessao = Sessao.Atual;

    /// <summary>Todas as linhas; a busca mostra as que cabem.</summary>
    private List<LinhaDeLocal> _todas = new();

    public Locais()
    {
        InitializeComponent();

        Loaded += (_, _) =>
        {
            _sessao.PropertyChanged += AoMudarSessao;
            RecadoDaMedida.Text = Latencia.Recado ?? "";
            Montar();
        };
        // A sessão vive mais que a página: sem isto, a página fora da tela seguiria sendo montada.
        Unloaded += (_, _) => _sessao.PropertyChanged -= AoMudarSessao;
    }

    private void AoMudarSessao(object? _, PropertyChangedEventArgs e)
    {
        // A lista chegou, ou se sabe que não vai chegar agora.
        if (e.PropertyName is nameof(Sessao.Paises) or nameof(Sessao.Painel) or nameof(Sessao.Recado))
            DispatcherQueue.TryEnqueue(Montar);
    }

    private void Montar()
    {
        bool medido = Latencia.Tentados > 0;
        _todas = _sessao.Paises.SelectMany(p => p.Cidades).Select(s =>
        {
            string pais = Paises.Nome(s.Pais);
            return new LinhaDeLocal
            {
                Servidor = s,
                Cidade = s.Cidade,
                Onde = s.Rede == "propria" ? string.Format(T.RedePropriaDoFenleLia, pais) : pais,
                Bandeira = Paises.Bandeira(s.Pais) is { } b ? new SvgImageSource(b) : null,
                RedePropria = s.Rede == "propria",
                EhOEscolhido = s.Id == _sessao.Local?.Id,
                Procuravel = Paises.TermosDeBusca(s.Pais) + " " + Paises.SemAcento(s.Cidade),
                Tempo = Latencia.Medidas.TryGetValue(s.Id, out var ms) ? Latencia.Texto(ms) : medido ? T.NaoMedido : "",
            };
        }).ToList();
        Filtrar();
    }

    private void Filtrar()
    {
        string digitado = CaixaDeBusca.Text.Trim();
        string busca = Paises.SemAcento(digitado);
        var visiveis = _todas.Where(l => l.Procuravel.Contains(busca, StringComparison.Ordinal)).ToList();

        Lista.ItemsSource = visiveis;
        Quantos.Text = string.Format(T.NLocais, visiveis.Count);
        // Sem linha nenhuma: a lista a caminho, a que não veio ou a que veio vazia. O painel e a
        // lista chegam juntos; sem painel, um recado quer dizer que a tentativa falhou.
        Vazio.Text = _todas.Count == 0
            ? _sessao.Painel is not null ? T.NenhumLocalPorAqui
                : _sessao.Recado is not null ? T.LocaisNaoChegaram
                : T.BuscandoOsLocais
            : visiveis.Count == 0 ? string.Format(T.NenhumLocalCom, digitado) : "";
        Vazio.Visibility = Vazio.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AoBuscar(object sender, TextChangedEventArgs e) => Filtrar();

    private async void AoMedir(object sender, RoutedEventArgs e)
    {
        BotaoMedir.IsEnabled = false;
        try
        {
            var alvos = _sessao.Paises.SelectMany(p => p.Cidades).Select(s => (s.Id, s.Endereco)).ToList();
            // Protegido, o ping sai pelo túnel.
            await Latencia.Medir(alvos, _sessao.Estado == EstadoConexao.Protegido);
            RecadoDaMedida.Text = Latencia.Recado ?? "";
        }
        catch (Exception ex)
        {
            Panes.Registrar("medir", ex);
            RecadoDaMedida.Text = T.NaoConseguiMedir;
        }
        finally { BotaoMedir.IsEnabled = true; }
        // As linhas mostram os tempos novos.
        Montar();
    }

    private void AoEscolher(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not LinhaDeLocal linha) return;
        _sessao.EscolherLocal(linha.Servidor);
        (App.Janela as JanelaPrincipal)?.IrPara("conexao");
    }
}
