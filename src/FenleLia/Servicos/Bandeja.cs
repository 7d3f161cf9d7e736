/*
 * Keeps a system tray icon in step with the VPN session. Its image, tooltip and Connect/Disconnect
 * menu item follow Sessao.Atual's state and location, and the icon also follows the Windows theme.
 * Session events and system colour changes are marshalled onto the dispatcher queue captured at
 * construction, where Pintar redraws, so the constructor must run on a UI thread. A left click or
 * the Open item brings up the main window, and a dropped connection raises a notification through
 * Avisos.
 */
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Input;
using H.NotifyIcon;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Win32;
using Windows.UI.ViewManagement;

namespace FenleLia.Servicos;

public sealed class Bandeja : IDisposable
{
    private readonly TaskbarIcon _icone = new();
    private readonly DispatcherQueue _fila = DispatcherQueue.GetForCurrentThread();
    private readonly UISettings _sistema = new();
    private MenuFlyoutItem _itemLigar = null!;
    /// <summary>
    /// Name of the icon currently shown, used to skip reloading an unchanged image.
    /// </summary>
    private string? _arquivoNoAr;
    /// <summary>
    /// Kept so the previous icon can be disposed when it is replaced, and on Dispose.
    /// </summary>
    private Icon? _desenhoNoAr;
    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int indice);
    public Bandeja()
    {
        MontarMenu();
        _icone.ContextMenuMode = ContextMenuMode.ActiveWindow;
        _icone.NoLeftClickDelay = true;
        _icone.LeftClickCommand = new Acao(MostrarJanela);

        // UltimoTunel changes are skipped because Pintar shows nothing derived from them.
        Sessao.Atual.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Sessao.UltimoTunel))
                return;
            // Session events may arrive off the UI thread, and TryEnqueue runs Pintar on the
            // captured queue.
            _fila.TryEnqueue(Pintar);
        };
        Sessao.Atual.ProtecaoCaiu += () => _fila.TryEnqueue(() => Avisos.ProtecaoCaiu(Sessao.Atual.Local?.Cidade));
        _sistema.ColorValuesChanged += (_, __) => _fila.TryEnqueue(Pintar);
        // Painting before ForceCreate means the icon has its image and tooltip the moment it
        // appears.
        Pintar();
        _icone.ForceCreate();
    }
    private void MontarMenu()
    {
        _itemLigar = new MenuFlyoutItem { Text = Idioma.Textos.Conectar };
        // Nothing awaits this click handler, so failures are logged rather than left unobserved.
        _itemLigar.Click += async (_, __) =>
        {
            try
            {
                var sessao = Sessao.Atual;
                // Protegido disconnects and any other state connects. Mudando never reaches this
                // point, because Pintar disables the item while in that state.
                if (sessao.Estado == EstadoConexao.Protegido)
                    await sessao.Desconectar();
                else
                    await sessao.Conectar();
            }
            catch (Exception erro)
            {
                Panes.Registrar("bandeja-ligar", erro);
            }
        };
        var abrir = new MenuFlyoutItem { Text = Idioma.Textos.AbrirOFenleLia };
        abrir.Click += (_, __) => MostrarJanela();
        var sair = new MenuFlyoutItem { Text = Idioma.Textos.Sair };
        sair.Click += (_, __) => App.Encerrar();
        var cardapio = new MenuFlyout();
        cardapio.Items.Add(abrir);
        cardapio.Items.Add(_itemLigar);
        cardapio.Items.Add(new MenuFlyoutSeparator());
        cardapio.Items.Add(sair);
        _icone.ContextFlyout = cardapio;
    }
    private void Pintar()
    {
        var sessao = Sessao.Atual;
        // For example, Protegido with a dark taskbar gives "protegido-claro", loaded from
        // Assets/bandeja/protegido-claro.ico.
        var nome = (sessao.Estado switch
        {
            EstadoConexao.Protegido => "protegido",
            EstadoConexao.Mudando => "mudando",
            _ => "desprotegido"
        }) + "-" + CorDoIcone();
        if (nome != _arquivoNoAr)
        {
            var desenho = Carregar(nome);
            // A failed load keeps the old icon and leaves _arquivoNoAr unchanged, so the next
            // Pintar retries.
            if (desenho != null)
            {
                _icone.Icon = desenho;
                // The new icon is assigned before the old one is disposed, so the tray never holds
                // a disposed icon.
                _desenhoNoAr?.Dispose();
                _desenhoNoAr = desenho;
                _arquivoNoAr = nome;
            }
        }
        _icone.ToolTipText = sessao.Local == null
            ? string.Format(Idioma.Textos.DicaDaBandeja, sessao.EstadoEmPalavras.ToLowerInvariant())
            : string.Format(Idioma.Textos.DicaDaBandejaComLocal, sessao.EstadoEmPalavras.ToLowerInvariant(), sessao.Local.Cidade);
        _itemLigar.Text = sessao.Estado == EstadoConexao.Protegido ? Idioma.Textos.Desconectar : Idioma.Textos.Conectar;
        // Enabled only when signed in, with a plan, and not in the middle of a change.
        _itemLigar.IsEnabled = sessao.Entrou && sessao.TemPlano && sessao.Estado != EstadoConexao.Mudando;
    }

    private static string CorDoIcone()
    {
        try
        {
            using var chave = Registry.CurrentUser
                .OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            // SystemUsesLightTheme 0 means a dark taskbar, so it picks the light icon. A value of
            // 1, a missing key or a non-integer value picks "escuro".
            return (chave?.GetValue("SystemUsesLightTheme") is int e && e == 0) ? "claro" : "escuro";
        }
        catch
        {
            return "escuro";
        }
    }
    private static Icon? Carregar(string nome)
    {
        try
        {
            // The requested size makes Icon choose the image in the .ico closest to the small
            // system icon size.
            return new Icon(Path.Combine(AppContext.BaseDirectory, "Assets", "bandeja", nome + ".ico"), TamanhoPequeno());
        }
        catch
        {
            return null;
        }
    }
    private static Size TamanhoPequeno()
    {
        var largura = GetSystemMetrics(49);
        var altura = GetSystemMetrics(50);
        // Any metric that reports zero or less falls back to 16 pixels.
        return new Size(largura > 0 ? largura : 16, altura > 0 ? altura : 16);
    }
    private static void MostrarJanela()
    {
        var janela = App.Janela;
        // Before the main window exists, clicks do nothing.
        if (janela == null)
            return;
        janela.AppWindow.Show();
        janela.Activate();
    }
    public void Dispose()
    {
        // Notifications are unregistered first, because their reconnect path depends on this
        // tray's session.
        Avisos.Desligar();
        _icone.Dispose();
        _desenhoNoAr?.Dispose();
    }
    /// <summary>
    /// Adapts an Action to the ICommand the tray's left click expects. It is always executable, so
    /// CanExecuteChanged never needs to fire.
    /// </summary>
    private sealed class Acao(Action fazer) : ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parametro) => true;
        public void Execute(object? parametro) => fazer();
    }
}
