using H.NotifyIcon;
using Microsoft.UI.Xaml;

namespace FenleLia;

public partial class App : Application
{
    public static Window Janela { get; private set; }
    public static bool Encerrando { get; private set; }

    public static bool ComecouNaBandeja { get; set; }

    private static Servicos.Bandeja _bandeja;

    public App()
    {
        // Runs before InitializeComponent, so it is in place before the XAML resources load.
        Servicos.Panes.Vigiar(this);
        InitializeComponent();
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Servicos.Avisos.Ligar();
        Janela = new JanelaPrincipal();
        _bandeja = new Servicos.Bandeja();
        // The queue is taken on the thread running OnLaunched, so the session watcher is tied to
        // the UI thread.
        Servicos.Sessao.Atual.ComecarAVigiar(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
        // ComecouNaBandeja must be set before launch to start with the window hidden.
        if (ComecouNaBandeja) Janela.AppWindow.Hide();
        else Janela.Activate();
    }

    public static void Encerrar()
    {
        Encerrando = true;
        _bandeja?.Dispose();
        // Clearing the field makes a second Encerrar call skip Dispose.
        _bandeja = null;
        Current.Exit();
    }
}
