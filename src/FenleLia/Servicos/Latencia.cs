using System.Collections.Concurrent;
using System.Net.NetworkInformation;

namespace FenleLia.Servicos;

/// <summary>
/// Quanto demora, de onde o aparelho está, até responder um ping a cada datacenter.
/// </summary>
public static class Latencia
{
    // Em blocos paralelos, para a página não esperar um datacenter de cada vez.
    private const int EmParalelo = 20;
    private const int PrazoMs = 1000;

    /// <summary>
    /// Concurrent because a block runs up to 20 pings at once, all writing here.
    /// </summary>
    private static readonly ConcurrentDictionary<string, long> _medidas = new();

    /// <summary>Datacenter id -> tempo medido, em ms.</summary>
    public static IReadOnlyDictionary<string, long> Medidas => _medidas;

    /// <summary>
    /// Quantos responderam, e por onde.
    /// </summary>
    public static bool MedidoPeloTunel { get; private set; }
    public static int Responderam { get; private set; }
    public static int Tentados { get; private set; }

    /// <summary>A frase da página. Null quando ainda não houve medida nenhuma.</summary>
    public static string? Recado
    {
        get
        {
            if (Tentados == 0) return null;
            if (Responderam == 0) return Idioma.Textos.NenhumLocalRespondeu;

            return MedidoPeloTunel
                ? string.Format(Idioma.Textos.MedidosPeloTunel, Responderam)
                : string.Format(Idioma.Textos.ResponderamDeTentados, Responderam, Tentados);
        }
    }

    /// <summary>
    /// Segue até o fim. `alvos` é datacenter id -> host.
    /// 
    /// Joga fora as medidas anteriores antes de medir de novo.
    /// </summary>
    public static async Task<int> Medir(IEnumerable<(string, string)> alvos, bool peloTunel)
    {
        // Blank hosts are dropped before counting, so they are never in Tentados. For example, 25
        // targets with 2 blank give 23, run as blocks of 20 and 3.
        var lista = alvos.Where(a => !string.IsNullOrWhiteSpace(a.Item2)).ToList();

        // During a run Medidas fills as replies arrive, while Responderam stays 0 until the end.
        _medidas.Clear();
        MedidoPeloTunel = peloTunel;
        Tentados = lista.Count;
        Responderam = 0;

        // Blocks run one after another, and each waits for its slowest ping, up to PrazoMs. So 45
        // hosts take at most about 3 s.
        for (int i = 0; i < lista.Count; i += EmParalelo)
        {
            var bloco = lista.Skip(i).Take(EmParalelo);

            await Task.WhenAll(bloco.Select(async alvo =>
            {
                var ms = await Uma(alvo.Item2);
                // A repeated id keeps the last reply, so Responderam counts distinct ids.
                if (ms is { } v) _medidas[alvo.Item1] = v;
            }));
        }

        Responderam = _medidas.Count;
        return Responderam;
    }

    private static async Task<long?> Uma(string host)
    {
        try
        {
            using var sonda = new Ping();
            var resposta = await sonda.SendPingAsync(host, PrazoMs);
            // Timeouts and other statuses count as no reply.
            return resposta.Status == IPStatus.Success ? resposta.RoundtripTime : null;
        }
        catch
        {
            return null; // nome que não resolve, rede que não alcança: fica de fora.
        }
    }

    /// <summary>O número do badge na lista de datacenters.</summary>
    public static string Texto(long ms) => ms < 1 ? "<1 ms" : $"{ms} ms";
}
