using H.NotifyIcon;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.ComponentModel;
using Windows.System;

namespace FenleLia.Paginas
{
    /// <summary>
    /// A página principal: o escudo do FenleLia.
    /// </summary>
    /// <remarks>
    /// Ela não <b>muda</b> nada: escuta a <see cref="Servicos.Sessao"/>.<br/>
    /// Trocar de página não a desmonta: a página fica guardada.
    /// </remarks>
    public sealed partial class Conexao : Page
    {
        /// <summary>
        /// O texto das telas.
        /// </summary>
        public Servicos.Textos T => Servicos.Idioma.Textos;

        /// <summary>
        /// <i>Última troca de chaves: —</i>. <b>Antes</b> da primeira conexão não houve nenhuma.
        /// </summary>
        public string HandshakeInicial => string.Format(T.UltimaTrocaDeChaves, "—");

        /// <summary>
        /// O enviado e o recebido, e a <i>velocidade</i> de cada.
        /// </summary>
        private Servicos.Trafego? _trafego;
        /// <summary>
        /// A <b>sessão</b> que a tela escuta.
        /// </summary>
        private readonly Servicos.Sessao _sessao = Servicos.Sessao.Atual;

        public Conexao()
        {
            InitializeComponent();

            Loaded += (_, _) =>
            {
                _trafego = new Servicos.Trafego();
                // The traffic counter is created fresh on every Loaded and dropped on Unloaded, so
                // a cached page never keeps counting while it is off screen; its events are
                // marshalled to the UI thread the same way as the session's.
                _trafego.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(PintarTrafego);

                _sessao.PropertyChanged += AoMudarSessao;

                // A sessão pode ter mudado enquanto a página estava guardada: não pintar o que lembrava.
                _sessao.Conferir();
                Pintar();
            };

            Unloaded += (_, _) =>
            {
                // Unsubscribing here matters because the session outlives the page: without it, a
                // page that has been unloaded would still be repainted and keep its controls
                // alive.
                _sessao.PropertyChanged -= AoMudarSessao;
                _trafego?.Parar();
                _trafego = null;
            };
        }

        private void AoMudarSessao(object? _, PropertyChangedEventArgs e)
        {
            // O que mudou não aparece aqui: o túnel, que o Trafego conta.
            if (e.PropertyName == nameof(Servicos.Sessao.UltimoTunel))
                return;

            // Repainting goes through the dispatcher queue because the session can raise
            // PropertyChanged off the UI thread, and controls may only be touched on the UI
            // thread.
            DispatcherQueue.TryEnqueue(Pintar);
        }

        // Pintar ==========================================================================

        private void Pintar()
        {
            bool ligado = _sessao.Estado == Servicos.EstadoConexao.Protegido;
            bool mudando = _sessao.Estado == Servicos.EstadoConexao.Mudando;

            // O estado em palavras, também para o leitor de tela.
            Palavra.Text = _sessao.EstadoEmPalavras;
            // The hidden Locutor has an assertive live setting, so setting its text makes screen
            // readers announce each state change while Palavra stays visible.
            Locutor.Text = _sessao.EstadoEmPalavras;
            Detalhe.Text = _sessao.Estado switch
            {
                Servicos.EstadoConexao.Mudando => T.MudandoDetalhe,
                Servicos.EstadoConexao.Protegido => T.ProtegidoDetalhe,
                _ => T.DesprotegidoDetalhe,
            };

            // O ícone e o fundo do estado.
            IconeEstado.Glyph = ligado ? "\uE72E" : mudando ? "\uE823" : "\uE785";
            // With no matching theme resource, the icon keeps its previous brush, which after the
            // first paint may be the colour of an earlier state, not the XAML one.
            Pincel(ligado ? "SystemFillColorSuccessBrush" : mudando ? "SystemFillColorCautionBrush" : "TextFillColorTertiaryBrush",
                p => IconeEstado.Foreground = p);
            Pincel(ligado ? "SystemFillColorSuccessBackgroundBrush" : mudando ? "SystemFillColorCautionBackgroundBrush" : "ControlAltFillColorSecondaryBrush",
                p => FundoDoEstado.Fill = p);

            // O botão: a roda de espera enquanto o estado muda, o botão nos outros estados.
            Espera.Visibility = mudando ? Visibility.Visible : Visibility.Collapsed;
            BotaoLigar.Visibility = mudando ? Visibility.Collapsed : Visibility.Visible;
            // Connecting needs both a plan and a chosen location; with either missing the button
            // stays visible but disabled.
            BotaoLigar.IsEnabled = _sessao.TemPlano && _sessao.Local is not null;
            // A null tooltip removes it once the plan status is known.
            ToolTipService.SetToolTip(BotaoLigar, _sessao.SabeDoPlano ? null : T.AindaNaoFaleiComOServico);

            // Ligado, o botão volta ao <b>estilo padrão</b>; desligado, leva a <b>cor da marca</b>,
            // porque o que ele vai fazer é <b>conectar</b>.
            if (ligado)
            {
                // ClearValue, rather than setting a colour, returns the button to its theme style,
                // so it follows light and dark theme changes.
                BotaoLigar.ClearValue(Control.BackgroundProperty);
                BotaoLigar.ClearValue(Control.ForegroundProperty);
            }
            else
            {
                // A mesma marca do resto do app.
                if (Microsoft.UI.Xaml.Application.Current.Resources["MarcaAzul"] is Brush marca)
                    BotaoLigar.Background = marca;

                // White is fixed because the text sits on the brand colour, not on a theme
                // surface; if MarcaAzul is missing, the text is still white on the default
                // background.
                BotaoLigar.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White);
            }

            TextoBotao.Text = ligado ? T.Desconectar : T.Conectar;
            IconeBotao.Glyph = ligado ? "\uE785" : "\uE72E";
            IconeBotao.Visibility = ligado ? Visibility.Collapsed : Visibility.Visible;

            // O cartão <b>sem plano</b> aparece só <b>depois de falar com o serviço</b> e sem plano.
            // Antes, é enganoso: na primeira abertura o <b>plano é desconhecido</b>.
            CartaoSemPlano.Visibility =
                _sessao.Entrou && _sessao.SabeDoPlano && !_sessao.TemPlano ? Visibility.Visible : Visibility.Collapsed;

            PintarLocal();
            PintarTrafego();

            // An empty message counts as no message, so the bar closes instead of opening blank.
            if (_sessao.Recado is { Length: > 0 } recado)
            {
                Aviso.Message = recado;
                Aviso.IsOpen = true;
            }
            else
            {
                Aviso.IsOpen = false;
            }

            // Starting and stopping the counter from Pintar keeps it tied to the Protegido state;
            // Comecar and Parar are called on every repaint, so they are expected to tolerate
            // repeated calls.
            if (ligado) _trafego?.Comecar();
            else _trafego?.Parar();
        }

        /// <summary>
        /// Aplica o pincel do tema com essa chave, se ele for um pincel; senão, fica o pincel que
        /// o <c>Conexao.xaml</c> <b>declara como inicial</b>.
        /// </summary>
        private static void Pincel(string chave, Action<Brush> aplicar)
        {
            if (Microsoft.UI.Xaml.Application.Current.Resources[chave] is Brush pincel)
                aplicar(pincel);
        }

        private void PintarLocal()
        {
            var local = _sessao.Local;

            if (local is null)
            {
                TextoLocalEscolhido.Text = T.EscolherUmLocal;
                DetalheLocal.Text = "";
                LatenciaLocal.Text = "";
                BandeiraLocal.Visibility = Visibility.Collapsed;
                GloboLocal.Visibility = Visibility.Visible;
                return;
            }

            TextoLocalEscolhido.Text = local.Cidade;
            // Locations on the "propria" network show the FenleLia network label instead of their
            // country name.
            DetalheLocal.Text = local.Rede == "propria"
                ? T.RedeFenleLia
                : Servicos.Paises.Nome(local.Pais);

            // Quando a latência é medida pelo túnel, a medida avulsa do servidor não aparece.
            LatenciaLocal.Text = !Servicos.Latencia.MedidoPeloTunel &&
                                 Servicos.Latencia.Medidas.TryGetValue(local.Id, out var medida)
                ? Servicos.Latencia.Texto(medida)
                : "";

            // A null flag falls back to the globe icon, so the Image never shows a missing source.
            var bandeira = Servicos.Paises.Bandeira(local.Pais);
            if (bandeira is null)
            {
                BandeiraLocal.Visibility = Visibility.Collapsed;
                GloboLocal.Visibility = Visibility.Visible;
                return;
            }

            BandeiraLocal.Source = new SvgImageSource(bandeira);
            BandeiraLocal.Visibility = Visibility.Visible;
            GloboLocal.Visibility = Visibility.Collapsed;
        }

        private void PintarTrafego()
        {
            var t = _trafego;
            bool mostrar = _sessao.Estado == Servicos.EstadoConexao.Protegido && t is not null;

            CartaoTrafego.Visibility = mostrar ? Visibility.Visible : Visibility.Collapsed;
            // The null test on t repeats what mostrar already checked, so that the compiler knows
            // t is not null below.
            if (!mostrar || t is null) return;

            Baixou.Text = t.RecebidoTexto;
            Enviou.Text = t.EnviadoTexto;
            VelocidadeBaixou.Text = t.DownloadTexto;
            VelocidadeEnviou.Text = t.UploadTexto;
            Handshake.Text = string.Format(T.UltimaTrocaDeChaves, t.HandshakeTexto);
        }

        // Ações ===========================================================================

        private async void AoLigarOuDesligar(object sender, RoutedEventArgs e)
        {
            // Não pode ser <c>async void</c> sem <c>try</c>: uma exceção <b>derrubaria</b> o app, e <b>sem registro</b>.
            // <b>Ligar e desligar</b> a partir da bandeja tem o mesmo tratamento, na <c>Bandeja</c>.
            try
            {
                // The state is read when the click arrives; the button is hidden while Mudando, so
                // a click here means either Protegido or one of the other states.
                if (_sessao.Estado == Servicos.EstadoConexao.Protegido) await _sessao.Desconectar();
                else await _sessao.Conectar();
            }
            catch (Exception ex)
            {
                // Any failure is recorded under "botao-conectar" and swallowed; the screen
                // reflects the outcome only through the session's own notifications.
                Servicos.Panes.Registrar("botao-conectar", ex);
            }
        }

        private void AoTrocarLocal(object sender, RoutedEventArgs e)
        {
            (App.Janela as JanelaPrincipal)?.IrPara("locais");
        }

        private async void AoVerPlanos(object sender, RoutedEventArgs e)
        {
            await Servicos.Site.Abrir(Servicos.Site.Planos);
        }
    }
}
