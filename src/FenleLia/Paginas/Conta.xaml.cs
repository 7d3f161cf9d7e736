/*
 * Builds the account page, showing the plan, the devices linked to the account, the
 * start-with-Windows switch, the language choice and the app version, all painted from the shared
 * session. Pintar rebuilds the plan and device section from _sessao.Painel, and runs again after
 * each refresh or device removal, whether or not the call succeeded. The update button is a
 * three-step state machine driven by _versaoNova and _pacoteBaixado, and PintarVersao repaints
 * from those two fields. The toggle and combo box detach their handlers while being set in code,
 * so only user input reaches the service calls.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleLia.Paginas
{
    public sealed partial class Conta : Page
    {
        /// <summary>
        /// Set once a search finds a newer version; from then on the button offers to download it.
        /// </summary>
        private FenleLia.Servicos.VersaoNova _versaoNova;
        /// <summary>
        /// Path of the downloaded package; when non-null it takes priority over _versaoNova and the
        /// button offers to install.
        /// </summary>
        private string _pacoteBaixado;

        public FenleLia.Servicos.Textos T => FenleLia.Servicos.Idioma.Textos;

        /// <summary>
        /// The session is read once when the page is built and reused by every handler.
        /// </summary>
        private readonly FenleLia.Servicos.Sessao _sessao = FenleLia.Servicos.Sessao.Atual;

        public Conta()
        {
            InitializeComponent();
            // Runs on every Loaded, so returning to the page repaints from the current session,
            // update state and language.
            Loaded += (_, _) => { Pintar(); PintarVersao(); PintarIdioma(); };
        }

        /// <summary>Expõe o que veio da central, do jeito em que vai ser mostrado.</summary>
        private void Pintar()
        {
            PintarArranque();

            var painel = _sessao.Painel;
            Email.Text = painel?.Email ?? "—";

            var plano = painel?.Plano;
            if (plano is not null)
            {
                Plano.Text = NomeDoPlano(plano.Codigo);
                // If Fim does not parse, ate is empty, and the Where filter on the next line drops
                // it, so no lone separator is left.
                string ate = DateTimeOffset.TryParse(plano.Fim, out var fim) ? string.Format(T.ValeAte, fim.ToLocalTime().ToString("D", FenleLia.Servicos.Idioma.Cultura)) : "";
                string canal = plano.Canal switch { "apple" => T.AssinadoPelaAppStore, "google" => T.AssinadoPeloGooglePlay, "site" => T.AssinadoNoSite, _ => "" };
                PlanoDetalhe.Text = string.Join("  ·  ", new[] { ate, canal }.Where(s => s.Length > 0));
                BotaoPlanos.Content = T.GerenciarNoSite;
            }
            else
            {
                Plano.Text = T.SemAssinaturaAtiva;
                PlanoDetalhe.Text = T.AssinaturaValeTodos;
                BotaoPlanos.Content = T.VerOsPlanosNoSite;
            }

            // EsteAparelho yields the id matched against each device to flag the current machine;
            // with no Painel an empty list is shown.
            var este = _sessao.EsteAparelho(painel?.Aparelhos);
            var linhas = (painel?.Aparelhos ?? new()).Select(a => new LinhaDeAparelho
            {
                Id = a.Id,
                Nome = a.Nome,
                Detalhe = Quando(a),
                Icone = a.Plataforma is "ios" or "android" ? "\uE8EA" : a.Plataforma is "firetv" or "androidtv" or "tvos" ? "\uE7F4" : "\uE7F8",
                Este = a.Id == este,
            }).ToList();

            Aparelhos.ItemsSource = linhas;
            SemAparelhos.Visibility = linhas.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            SemAparelhos.Text = _sessao.TemPlano ? T.NenhumAparelhoAinda : T.NenhumAparelhoSemPlano;
            // Only a count of exactly one uses the singular text, so zero devices goes through
            // NAparelhos with 0.
            TituloAparelhos.Text = linhas.Count == 1 ? T.UmAparelho : string.Format(T.NAparelhos, linhas.Count);
            // Shows nothing when the limit is missing, zero or negative; a limit of 3 formats
            // DeNDoSeuPlano with 3.
            Vagas.Text = painel?.LimiteAparelhos is int n and > 0 ? string.Format(T.DeNDoSeuPlano, n) : "";
        }

        /// <summary>
        /// Checks substrings in a fixed order, so "anual-mensal" gives PlanoAnual, "pro-month"
        /// gives PlanoMensal, and a code matching none of them falls back to AssinaturaAtiva.
        /// </summary>
        private static string NomeDoPlano(string codigo)
        {
            return codigo.Contains("anual", StringComparison.OrdinalIgnoreCase) ? FenleLia.Servicos.Idioma.Textos.PlanoAnual :
                codigo.Contains("mensal", StringComparison.OrdinalIgnoreCase) ? FenleLia.Servicos.Idioma.Textos.PlanoMensal :
                codigo.Contains("year", StringComparison.OrdinalIgnoreCase) ? FenleLia.Servicos.Idioma.Textos.PlanoAnual :
                codigo.Contains("month", StringComparison.OrdinalIgnoreCase) ? FenleLia.Servicos.Idioma.Textos.PlanoMensal :
                    FenleLia.Servicos.Idioma.Textos.AssinaturaAtiva;
        }

        private static string Quando(FenleLia.Servicos.Aparelho a)
        {
            // An unparsable or missing last-use time gives SemRegistroDeUso rather than an error.
            if (!DateTimeOffset.TryParse(a.UltimoUsoEm, out var d)) return FenleLia.Servicos.Idioma.Textos.SemRegistroDeUso;
            var dias = (DateTimeOffset.UtcNow - d).TotalDays;
            // Fractional days are compared against thresholds: 0.4 days gives UsadoHoje, 1.5 gives
            // UsadoOntem, 12.7 is truncated to 12 for UsadoHaNDias, and 30 or more shows the local
            // date.
            return dias < 1 ? FenleLia.Servicos.Idioma.Textos.UsadoHoje : dias < 2 ? FenleLia.Servicos.Idioma.Textos.UsadoOntem : dias < 30 ? 
                string.Format(FenleLia.Servicos.Idioma.Textos.UsadoHaNDias, (int)dias) : string.Format(FenleLia.Servicos.Idioma.Textos.UltimoUsoEm, d.ToLocalTime().ToString("d", FenleLia.Servicos.Idioma.Cultura));
        }

        private async void AoAtualizar(object sender, RoutedEventArgs e)
        {
            // A successful reload closes any earlier warning; an API error shows its own message,
            // and any other failure shows a generic one.
            try { await _sessao.Recarregar(); Aviso.IsOpen = false; }
            catch (Exception erro) { Aviso.Message = erro is FenleLia.Servicos.ErroDaApi a ? a.Message : T.NaoConseguiAtualizar; Aviso.IsOpen = true; }
            Pintar();
        }

        private async void AoRemover(object sender, RoutedEventArgs e)
        {
            // The device id comes from the clicked button's Tag; a sender without a string Tag is
            // ignored.
            if (sender is not Button { Tag: string id }) return;

            var escolha = await new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = T.RemoverEsteAparelho,
                Content = T.RemoverAparelhoTexto,
                PrimaryButtonText = T.Remover,
                CloseButtonText = T.Cancelar,
                DefaultButton = ContentDialogButton.Close,
            }.ShowAsync();
            // Anything but the primary button, including closing the dialog, cancels removal.
            if (escolha != ContentDialogResult.Primary) return;

            try
            {
                await _sessao.RemoverAparelho(id);
                Aviso.IsOpen = false;
            }
            catch (Exception erro) { Aviso.Message = erro is FenleLia.Servicos.ErroDaApi a ? a.Message : T.NaoConseguiRemover; Aviso.IsOpen = true; }
            Pintar();
        }

        /// <summary>
        /// With no message the text shows the current version; the button label follows the state,
        /// with a downloaded package winning over a known new version.
        /// </summary>
        private void PintarVersao(string recado = null)
        {
            TextoVersao.Text = recado ?? "FenleLia VPN " + FenleLia.Servicos.Atualizacao.Atual.ToString(3);
            AvisoDaQueda.Visibility = _versaoNova == null ? Visibility.Collapsed : Visibility.Visible;
            BotaoVersao.Content = _pacoteBaixado != null ? T.InstalarAgora :
                _versaoNova != null ? T.BaixarVersaoNova : T.ProcurarAtualizacao;
        }

        /// <summary>Procurar → Baixar → Instalar. O segundo só aparece
        /// quando a primeira busca achou algo; o terceiro quando o
        /// pacote baixado confere com o código da central.</summary>
        private async void AoMexerNaVersao(object sender, RoutedEventArgs e)
        {
            // Disabling the button keeps a second click from starting another search or download
            // while this one is awaited; finally re-enables it on every path.
            BotaoVersao.IsEnabled = false;
            try
            {
                if (_pacoteBaixado != null)
                {
                    // If the installer cannot be opened, _pacoteBaixado is kept, so the next click
                    // tries to install again.
                    if (!FenleLia.Servicos.Atualizacao.Instalar(_pacoteBaixado))
                        PintarVersao(T.NaoConseguiAbrirInstalador);
                    return;
                }

                if (_versaoNova is { } nova)
                {
                    PintarVersao(string.Format(T.BaixandoVersao, nova.Numero.ToString(3)));
                    // A null result means the package did not match, and the button stays on the
                    // download step for another try.
                    _pacoteBaixado = await FenleLia.Servicos.Atualizacao.Baixar(nova);
                    PintarVersao(_pacoteBaixado == null
                        ? T.PacoteNaoConfere
                        : string.Format(T.VersaoProntaParaInstalar, nova.Numero.ToString(3)));
                    return;
                }

                PintarVersao(T.Procurando);
                var busca = await FenleLia.Servicos.Atualizacao.Procurar();
                if (busca.Resultado == FenleLia.Servicos.ResultadoDaBusca.Atualizado)
                    PintarVersao(string.Format(T.EmDia,FenleLia.Servicos.Atualizacao.Atual.ToString(3)));
                else if (busca.Resultado == FenleLia.Servicos.ResultadoDaBusca.HaVersaoNova)
                {
                    // Only this branch stores the new version, so the next click downloads instead
                    // of searching.
                    _versaoNova = busca.Nova;
                    PintarVersao(string.Format(T.VersaoDisponivel, busca.Nova.Numero.ToString(3)));
                }
                else PintarVersao(T.NaoConseguiVerificar);
            }
            catch (Exception erro) { FenleLia.Servicos.Panes.Registrar("atualizar-app", erro); PintarVersao(T.NaoConseguiVerificar);}
            finally { BotaoVersao.IsEnabled = true; }
        }

        private async void AoSair(object sender, RoutedEventArgs e)
        {
            var confirmar = await new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = T.SairDaContaTitulo,
                Content = _sessao.Estado == FenleLia.Servicos.EstadoConexao.Protegido ? T.SairComConexao : T.SairSemConexao,
                PrimaryButtonText = T.Sair,
                CloseButtonText = T.Ficar,
                DefaultButton = ContentDialogButton.Close,
            }.ShowAsync();
            if (confirmar != ContentDialogResult.Primary) return;

            bool saiu;
            // An exception during sign-out is treated the same as Sair returning false.
            try { saiu = await _sessao.Sair(); }
            catch (Exception erro) { FenleLia.Servicos.Panes.Registrar("sair-da-conta", erro); saiu = false; }

            if (!saiu)
            {
                // The session's own message is preferred; otherwise the user is told they were not
                // signed out because disconnecting failed.
                Aviso.Message = _sessao.Recado ?? T.NaoConseguiDesligarEntaoNaoSai;
                Aviso.IsOpen = true;
                return;
            }

            (App.Janela as JanelaPrincipal)?.VoltarParaEntrar();
        }

        /// <summary>
        /// Opens the account page of the site.
        /// </summary>
        private async void AoAbrirSite(object sender, RoutedEventArgs e) => await FenleLia.Servicos.Site.Abrir(FenleLia.Servicos.Site.Conta);

        /// <summary>Espelha a chave com o que o Windows está fazendo de
        /// verdade — quem já tivesse ligado o FenleLia antes da chave
        /// existir aparece como "sim", sem reescrever o Run dele.</summary>
        private void PintarArranque()
        {
            // Setting IsOn in code would fire Toggled; detaching first keeps a repaint from
            // calling Arranque.Ligar.
            ChaveArranque.Toggled -= AoTrocarArranque;
            ChaveArranque.IsOn = FenleLia.Servicos.Arranque.EstaLigado();
            ChaveArranque.Toggled += AoTrocarArranque;
        }

        private void PintarIdioma()
        {
            // Detached for the same reason as the toggle, so setting SelectedIndex does not switch
            // the language.
            EscolhaDoIdioma.SelectionChanged -= AoTrocarIdioma;
            EscolhaDoIdioma.SelectedIndex = FenleLia.Servicos.Idioma.Atual switch
            {
                FenleLia.Servicos.Lingua.Portugues => 0,
                FenleLia.Servicos.Lingua.Espanhol => 1,
                _ => 2,
            };
            EscolhaDoIdioma.SelectionChanged += AoTrocarIdioma;
        }

        private void AoTrocarIdioma(object sender, SelectionChangedEventArgs e)
        {
            // This index order must match the one in PintarIdioma; any index other than 0 or 1
            // maps to English.
            var escolhida = EscolhaDoIdioma.SelectedIndex switch
            {
                0 => FenleLia.Servicos.Lingua.Portugues,
                1 => FenleLia.Servicos.Lingua.Espanhol,
                _ => FenleLia.Servicos.Lingua.Ingles,
            };
            // Choosing the language already active does nothing and shows no notice.
            if (escolhida == FenleLia.Servicos.Idioma.Atual) return;

            FenleLia.Servicos.Idioma.Escolher(escolhida);
            // Textos is read after Escolher, so the notice comes from whatever Textos holds once
            // the choice is made.
            Aviso.Message = FenleLia.Servicos.Idioma.Textos.IdiomaDetalhe;
            Aviso.IsOpen = true;
        }

        private void AoTrocarArranque(object sender, RoutedEventArgs e)
        {
            // Reads the switch's new position, which the user has already flipped.
            var ligar = ChaveArranque.IsOn;
            FenleLia.Servicos.Arranque.Ligar(ligar);
            // Se o Windows não aceitou (restrição de Política de Grupo) a
            // chave volta para a verdade em vez de mentir.
            PintarArranque();
        }
    }
}
