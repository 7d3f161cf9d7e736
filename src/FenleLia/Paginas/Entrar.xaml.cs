/*
 * Runs a two-step sign-in: the user types an email, asks the session for a code, then types that
 * code to enter. The two steps are panels whose visibility is swapped, and Enter triggers the
 * action of whichever step is showing. While a request runs, both buttons are disabled and a
 * spinner shows; API errors show their own message, other failures show a generic text. On success
 * the main window is told to move on.
 */
using FenleLia.Servicos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace FenleLia.Paginas;

/// <summary>
/// Entrar de novo, com um código enviado por e-mail.
/// </summary>
public sealed partial class Entrar : Page
{
    public Textos T => Idioma.Textos;

    public Entrar()
    {
        InitializeComponent();
        Loaded += delegate { CampoEmail.Focus(FocusState.Programmatic); };
    }

    // Enter confirma a etapa em que estamos: primeiro o e-mail, depois o código.
    private void AoTeclar(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.Enter) return;
        e.Handled = true;
        if (PassoCodigo.Visibility == Visibility.Visible)
        {
            // Checking IsEnabled stops a repeated Enter from starting a second request, since
            // Ocupado disables both buttons while one runs.
            if (BotaoEntrar.IsEnabled) AoEntrar(sender, new RoutedEventArgs());
        }
        else if (BotaoCodigo.IsEnabled)
        {
            AoPedirCodigo(sender, new RoutedEventArgs());
        }
    }

    private void Ocupado(bool sim)
    {
        Espera.Visibility = sim ? Visibility.Visible : Visibility.Collapsed;
        BotaoCodigo.IsEnabled = !sim;
        BotaoEntrar.IsEnabled = !sim;
    }

    private void Mostrar(string mensagem)
    {
        Aviso.Message = mensagem;
        Aviso.IsOpen = true;
    }

    private async void AoPedirCodigo(object sender, RoutedEventArgs args)
    {
        string email = CampoEmail.Text.Trim();
        if (!email.Contains('@') || !email.Contains('.'))
        {
            Mostrar(T.DigiteUmEmailValido);
            return;
        }

        Aviso.IsOpen = false;
        Ocupado(true);
        try
        {
            // If this throws, the page stays on the email step.
            await Sessao.Atual.PedirCodigo(email);
            PassoEmail.Visibility = Visibility.Collapsed;
            PassoCodigo.Visibility = Visibility.Visible;
            Titulo.Text = T.DigiteOCodigo;
            Explicacao.Text = string.Format(T.MandamosParaEmail, email);
            CampoCodigo.Focus(FocusState.Programmatic);
        }
        catch (Exception e) { Mostrar(e is ErroDaApi ? e.Message : T.NaoConseguiPedirCodigo); }
        finally { Ocupado(false); }
    }

    private async void AoEntrar(object sender, RoutedEventArgs args)
    {
        string codigo = CampoCodigo.Text.Trim();
        // Only the length is checked; "12345" is rejected here, while "abcdef" goes to the server.
        if (codigo.Length != 6) { Mostrar(T.OCodigoTem6Digitos); return; }

        Aviso.IsOpen = false;
        Ocupado(true);
        try
        {
            // The hidden email field still holds the address from the first step.
            await Sessao.Atual.Entrar(CampoEmail.Text.Trim(), codigo);
            (App.Janela as JanelaPrincipal)?.DepoisDeEntrar();
        }
        catch (Exception e) { Mostrar(e is ErroDaApi ? e.Message : T.NaoConseguiEntrar); }
        finally { Ocupado(false); }
    }

    private void AoVoltar(object sender, RoutedEventArgs args)
    {
        PassoCodigo.Visibility = Visibility.Collapsed;
        PassoEmail.Visibility = Visibility.Visible;
        Titulo.Text = T.Entrar;
        Explicacao.Text = T.NovoPorAqui;
        Aviso.IsOpen = false;
        // The email is kept, so going back lets the user fix it or ask again.
        CampoCodigo.Text = "";
    }
}
