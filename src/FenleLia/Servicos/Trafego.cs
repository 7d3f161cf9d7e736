using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FenleLia.Tunel;

namespace FenleLia.Servicos;

/// <summary>
/// A cara da tela: quanto já passou, se está rodando e a que velocidade.
/// Todo número que a janela mostra de tráfego sai daqui.
/// </summary>
public sealed class Trafego : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private void Avisar([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

    /// <summary>A leitura da leitura passada — para saber quanto passou no intervalo.</summary>
    private (DateTimeOffset Quando, long Recebido, long Enviado)? _anterior;

    private bool _ligado;

    public long Recebido { get; private set; }
    public long Enviado { get; private set; }
    public double MbpsDownload { get; private set; }
    public double MbpsUpload { get; private set; }

    /// <summary>Quando aconteceu a última troca de chaves — o sinal de que o túnel está vivo.</summary>
    public DateTimeOffset? UltimoHandshake { get; private set; }

    // O que a tela escreve de verdade — tudo pronto.

    public string RecebidoTexto => Tamanho(Recebido);
    public string EnviadoTexto => Tamanho(Enviado);
    public string DownloadTexto => $"{MbpsDownload:N1} Mbps";
    public string UploadTexto => $"{MbpsUpload:N1} Mbps";

    public string HandshakeTexto
    {
        get
        {
            if (UltimoHandshake is null) return "ainda não houve troca de chaves";
            var faz = (DateTimeOffset.UtcNow - UltimoHandshake.Value).TotalSeconds;
            // A handshake time ahead of the local clock would give negative seconds.
            if (faz < 0) faz = 0;
            return faz < 5 ? "agora mesmo"
                : faz < 60 ? $"há {(int)faz} segundos"
                : faz < 120 ? "há 1 minuto"
                : $"há {(int)(faz / 60)} minutos";
        }
    }

    /// <summary>Começa a somar. A tela chama quando abre e nunca mais precisa pensar.</summary>
    public void Comecar()
    {
        // Guards against subscribing twice, which would read every tunnel change twice.
        if (_ligado) return;
        _ligado = true;
        // Clears what a previous run left before the first reading comes in.
        Zerar();
        Sessao.Atual.PropertyChanged += AoMudarSessao;
        Ler(Sessao.Atual.UltimoTunel);
    }

    /// <summary>Para — zera os números, porque não há mais o que mostrar.</summary>
    public void Parar()
    {
        if (!_ligado) return;
        _ligado = false;
        Sessao.Atual.PropertyChanged -= AoMudarSessao;
        Zerar();
    }

    private void AoMudarSessao(object? _, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Sessao.UltimoTunel))
            Ler(Sessao.Atual.UltimoTunel);
    }

    private void Zerar()
    {
        _anterior = null;
        Recebido = Enviado = 0;
        MbpsDownload = MbpsUpload = 0;
        UltimoHandshake = null;
        Tudo();
    }

    /// <summary>
    /// Uma leitura nova. A velocidade sai daqui: quanto aumentou desde a
    /// leitura passada, dividido pelo tempo entre uma e outra.
    /// </summary>
    private void Ler(EstadoDoTunel? e)
    {
        // A missing or downed tunnel zeroes the numbers; the subscription stays, so the tunnel
        // coming up later is read again.
        if (e is null || !e.NoAr) { Zerar(); return; }

        var agora = DateTimeOffset.UtcNow;
        Recebido = e.Recebido;
        Enviado = e.Enviado;
        UltimoHandshake = e.UltimoHandshake;

        if (_anterior is { } a)
        {
            var passou = (agora - a.Quando).TotalSeconds;

            // Leitura colada na outra ou com o contador andando pra trás (o
            // túnel acabou de subir de novo, por exemplo) não serve de base
            // pra velocidade — a próxima acerta o valor.
            if (passou > 0.2 && e.Recebido >= a.Recebido && e.Enviado >= a.Enviado)
            {
                // Decimal megabits: 1,250,000 bytes over 1 s gives 10.0 Mbps.
                MbpsDownload = (e.Recebido - a.Recebido) * 8.0 / passou / 1_000_000;
                MbpsUpload = (e.Enviado - a.Enviado) * 8.0 / passou / 1_000_000;
            }
            else if (e.Recebido < a.Recebido || e.Enviado < a.Enviado)
            {
                // Only a counter going backwards zeroes the speed; a reading within 0.2 s keeps
                // the previous speed.
                MbpsDownload = MbpsUpload = 0;
            }
        }
        // Stored even when the speed was skipped, so the next reading measures from this one.
        _anterior = (agora, e.Recebido, e.Enviado);
        Tudo();
    }

    /// <summary>
    /// The text properties have no setters, so their changes must be announced here too.
    /// </summary>
    private void Tudo()
    {
        foreach (var n in new[] {
            nameof(Recebido), nameof(Enviado), nameof(MbpsDownload), nameof(MbpsUpload),
            nameof(UltimoHandshake), nameof(RecebidoTexto), nameof(EnviadoTexto),
            nameof(DownloadTexto), nameof(UploadTexto), nameof(HandshakeTexto) })
            Avisar(n);
    }

    /// <summary>Bytes em palavra de gente — B, KB, MB, GB.</summary>
    private static string Tamanho(long bytes) => bytes switch
    {
        < 1_000 => $"{bytes} B",
        < 1_000_000 => $"{bytes / 1000.0:N1} KB",
        < 1_000_000_000 => $"{bytes / 1_000_000.0:N1} MB",
        _ => $"{bytes / 1_000_000_000.0:N2} GB",
    };
}
