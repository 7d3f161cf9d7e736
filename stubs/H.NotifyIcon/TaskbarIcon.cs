// Stand-in for H.NotifyIcon.WinUI's TaskbarIcon, whose package cannot be had: only the members
// Servicos/Bandeja.cs uses, handing on to the core TrayIcon of H.NotifyIcon 2.4.1. The right-click
// menu is the core's native popup menu, built from the MenuFlyout's items each time it opens.
using System.Drawing;
using System.Windows.Input;
using H.NotifyIcon.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace H.NotifyIcon;

public enum ContextMenuMode
{
    ActiveWindow
}

public sealed class TaskbarIcon : IDisposable
{
    private readonly TrayIcon _bandeja = new();
    // Built on the UI thread (Bandeja is), so the flyout's items can be read from this queue.
    private readonly DispatcherQueue _fila = DispatcherQueue.GetForCurrentThread();
    private Icon? _icone;

    public TaskbarIcon()
    {
        _bandeja.MessageWindow.MouseEventReceived += AoClicar;
    }

    /// <summary>Kept for Bandeja; every mode shows the core's popup menu here.</summary>
    public ContextMenuMode ContextMenuMode { get; set; }

    /// <summary>Kept for Bandeja; a left click here always runs at once.</summary>
    public bool NoLeftClickDelay { get; set; }

    public ICommand? LeftClickCommand { get; set; }

    public MenuFlyout? ContextFlyout { get; set; }

    public Icon? Icon
    {
        get => _icone;
        set
        {
            // The Icon is kept so its handle stays valid while the tray shows it.
            _icone = value;
            _bandeja.UpdateIcon(value?.Handle ?? 0);
        }
    }

    public string ToolTipText
    {
        get => _bandeja.ToolTip;
        set => _bandeja.UpdateToolTip(value ?? "");
    }

    public void ForceCreate() => _bandeja.Create();

    public void Dispose() => _bandeja.Dispose();

    private void AoClicar(object? _, MessageWindow.MouseEventReceivedEventArgs e)
    {
        if (e.MouseEvent == MouseEvent.IconLeftMouseUp)
            _fila.TryEnqueue(() =>
            {
                if (LeftClickCommand?.CanExecute(null) == true)
                    LeftClickCommand.Execute(null);
            });
        else if (e.MouseEvent == MouseEvent.IconRightMouseUp)
        {
            var ponto = e.Point;
            _fila.TryEnqueue(() => MostrarMenu(ponto));
        }
    }

    private void MostrarMenu(Point ponto)
    {
        if (ContextFlyout == null)
            return;
        var menu = new PopupMenu();
        foreach (var item in ContextFlyout.Items)
        {
            if (item is MenuFlyoutSeparator)
                menu.Items.Add(new PopupMenuSeparator());
            else if (item is MenuFlyoutItem opcao)
            {
                var linha = new PopupMenuItem { Text = opcao.Text, Enabled = opcao.IsEnabled };
                // Checked again on pick: the item may have been disabled while the menu was open.
                linha.Click += (_, _) =>
                {
                    if (opcao.IsEnabled)
                        new MenuFlyoutItemAutomationPeer(opcao).Invoke();
                };
                menu.Items.Add(linha);
            }
        }
        // The menu closes on a click elsewhere only if its owner window is in the foreground.
        WindowUtilities.SetForegroundWindow(_bandeja.WindowHandle);
        // The core passes the point as two unsigned 16-bit halves; short restores coordinates
        // left of or above the main screen.
        menu.Show(_bandeja.WindowHandle, (short)ponto.X, (short)ponto.Y);
    }
}
