using System.Diagnostics;
using FenleLia.Tunel;

namespace FenleLia.Servicos;

/// <summary>
/// O trabalho de subir o túnel, separado da janela que dispara.
/// </summary>
public static class ConexaoDoServico
{
    /// <summary>
    /// Pede a configuração à API e sobe o túnel. Se o túnel não confirmar que
    /// está no ar dentro do prazo, é derrubado.
    ///
    /// Devolve o estado do túnel ao fim.
    /// </summary>
    public static EstadoDoTunel Conectar(string[] argumentos)
    {
        if (argumentos.Length < 4)
            throw new InvalidOperationException("Pedido de conexão incompleto.");

        var token     = argumentos[0];
        var id        = argumentos[1];
        var chave     = argumentos[2];
        var servidor  = argumentos[3];

        // One stopwatch covers the whole call, so each log line shows cumulative ms since the
        // request arrived, not that step's own length.
        var watch = Stopwatch.StartNew();
        Tunel.Tunel.Anotar("conectar: pedido recebido, servidor=" + servidor);

        // EscapeDataString: um '&' ou '=' num dos valores quebraria a string da query.
        var config = Api.ConfiguracaoRedePropria(
                token, Uri.EscapeDataString(id), Uri.EscapeDataString(servidor))
            .GetAwaiter().GetResult();
        Tunel.Tunel.Anotar($"conectar: configuracao da API em {watch.ElapsedMilliseconds}ms");

        // The config is written first because the validity check reads what was written.
        Tunel.Tunel.GravarConfiguracao(config.Conteudo, chave);
        if (!Tunel.Tunel.ConfiguracaoValida())
            throw new InvalidOperationException("A configuração do túnel saiu inválida.");

        Tunel.Tunel.Anotar($"conectar: subindo em {watch.ElapsedMilliseconds}ms");
        Tunel.Tunel.Subir();
        Tunel.Tunel.Anotar($"conectar: Subir() voltou em {watch.ElapsedMilliseconds}ms");

        // Sem confirmar no ar dentro do prazo, o túnel é derrubado.
        if (!Tunel.Tunel.EsperarNoAr(TimeSpan.FromSeconds(25), true))
        {
            Tunel.Tunel.Anotar($"conectar: DERRUBANDO por nao confirmar, {watch.ElapsedMilliseconds}ms");
            // A teardown error is swallowed so the state below is still read and returned.
            try { Tunel.Tunel.Derrubar(); } catch { /* nada a fazer */ }
        }

        // Read after any teardown, so a timeout comes back as NoAr false instead of an exception.
        var estado = Tunel.Tunel.Estado();
        Tunel.Tunel.Anotar($"conectar: fim em {watch.ElapsedMilliseconds}ms noAr={estado.NoAr}");

        return estado;
    }
}
