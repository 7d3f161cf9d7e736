/*
 * Shows Windows app notifications for a dropped connection, with a Reconnect button, and turns
 * clicks on that button back into a connection attempt. Ligar registers the process with the
 * notification manager and can be called repeatedly. Desligar unregisters it, and Mostrar shows
 * nothing unless registration succeeded. Two flags cooperate: _registrado follows the
 * registration, and _ouvindo makes sure the click handler is attached only once across repeated
 * Ligar/Desligar cycles.
 */
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace FenleLia.Servicos;

public static class Avisos
{
    /// <summary>
    /// True only while Register has succeeded and Desligar has not run since.
    /// </summary>
    private static bool _registrado;
    /// <summary>
    /// Stays true once the handler is attached, because Desligar does not detach it.
    /// </summary>
    private static bool _ouvindo;
    public static bool Ligar()
    {
        if (_registrado)
            return true;
        try
        {
            // The handler goes on before Register, as the Windows App SDK requires for clicks to
            // reach this process, and only once, since Ligar may run again after Desligar.
            if (!_ouvindo)
            {
                AppNotificationManager.Default.NotificationInvoked += async (_, args) =>
                {
                    // Only the argument Mostrar attaches to the button reaches the reconnect path.
                    // Activations without it, such as a click on the notification body, are
                    // ignored.
                    if (!args.Arguments.TryGetValue("acao", out var acao) || acao != "reconectar")
                        return;
                    try
                    {
                        // Nothing awaits this handler, so errors are caught and logged here
                        // instead of escaping.
                        await Sessao.Atual.Conectar();
                    }
                    catch (Exception erro)
                    {
                        Panes.Registrar("aviso-reconectar", erro);
                    }
                };
                _ouvindo = true;
            }
            AppNotificationManager.Default.Register();
            _registrado = true;
        }
        catch
        {
            // A failed Register leaves the flag false, so Mostrar refuses and the caller sees
            // false.
            _registrado = false;
        }
        return _registrado;
    }
    public static void Desligar()
    {
        if (!_registrado)
            return;
        try
        {
            AppNotificationManager.Default.Unregister();
        }
        catch
        {
        }
        // Cleared even if Unregister threw, so a later Ligar tries to register again.
        _registrado = false;
    }
    public static bool ProtecaoCaiu(string? cidade)
    {
        // A missing city leaves its slot in the message empty instead of printing a blank place
        // name.
        var local = string.IsNullOrWhiteSpace(cidade) ? "" : string.Format(Idioma.Textos.EmCidade, cidade);
        return Mostrar("FenleLia VPN", string.Format(Idioma.Textos.ProtecaoCaiu, local), Idioma.Textos.Reconectar);
    }
    private static bool Mostrar(string titulo, string texto, string? botao)
    {
        // Without registration, Show would not be attempted; returning false tells the caller
        // nothing was displayed.
        if (!_registrado)
            return false;
        try
        {
            var aviso = new AppNotificationBuilder().AddText(titulo).AddText(texto);
            if (botao != null)
                aviso.AddButton(new AppNotificationButton(botao).AddArgument("acao", "reconectar"));
            AppNotificationManager.Default.Show(aviso.BuildNotification());
            return true;
        }
        catch
        {
            return false;
        }
    }
}
