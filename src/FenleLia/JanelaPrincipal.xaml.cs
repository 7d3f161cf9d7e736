using FenleLia.Paginas;
using FenleLia.Servicos;
using Microsoft.UI.Xaml;

namespace FenleLia;

/// <summary>
/// A janela do app: o cabeçalho com a marca e a página da vez.
/// </summary>
/// <remarks>
/// Fechar só esconde: o app segue na bandeja, e quem sai é o "Sair" dela (<see cref="App.Encerrar"/>).
/// </remarks>
public sealed partial class JanelaPrincipal : Window
{
    public Textos T => Idioma.Textos;

    /// <summary>
    /// A página principal é uma só, guardada: voltar a ela não a monta de novo.
    /// </summary>
    private readonly Conexao _conexao = new();

    public JanelaPrincipal()
    {
        InitializeComponent();
        Title = "FenleLia VPN";
        BotaoVoltar.Content = T.Voltar;
        BotaoConta.Content = T.SuaConta;

        AppWindow.Closing += (janela, e) =>
        {
            if (App.Encerrando) return;
            e.Cancel = true;
            janela.Hide();
        };

        // A sessão que sai sozinha (token vencido) volta para o login. Os avisos podem vir fora
        // da thread da tela.
        Sessao.Atual.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Sessao.Entrou) && !Sessao.Atual.Entrou)
                DispatcherQueue.TryEnqueue(VoltarParaEntrar);
        };

        if (Sessao.TemSessaoGuardada)
        {
            Mostrar(_conexao);
            Retomar();
        }
        else
        {
            Mostrar(new Entrar());
        }
    }

    private async void Retomar()
    {
        try
        {
            if (!await Sessao.Atual.Retomar())
                VoltarParaEntrar();
        }
        catch (Exception ex)
        {
            Panes.Registrar("retomar", ex);
        }
    }

    public void DepoisDeEntrar() => Mostrar(_conexao);

    public void VoltarParaEntrar()
    {
        // A página de entrar que já está na tela fica como está.
        if (Lugar.Child is not Entrar)
            Mostrar(new Entrar());
    }

    /// <summary>"locais" ou "conta"; qualquer outro nome volta para a página principal.</summary>
    public void IrPara(string pagina) => Mostrar(pagina switch
    {
        "locais" => new Locais(),
        "conta" => new Conta(),
        _ => _conexao,
    });

    private void Mostrar(UIElement pagina)
    {
        Lugar.Child = pagina;
        BotaoVoltar.Visibility = pagina is Locais or Conta ? Visibility.Visible : Visibility.Collapsed;
        BotaoConta.Visibility = pagina is Conexao or Locais ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AoVoltar(object sender, RoutedEventArgs e) => Mostrar(_conexao);

    private void AoAbrirConta(object sender, RoutedEventArgs e) => IrPara("conta");
}
