using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace FenleLia.Tunel;

/// <summary>
/// A ponte entre a tela do FenleLia (que roda como o usuário) e o serviço
/// desta caixa (que roda como SYSTEM, com o WireGuard em cima).
///
/// É um canal nomeado do Windows: o serviço cria, a tela se conecta. Vai uma
/// linha de texto para cada lado — o pedido de uma vez, a resposta de uma vez —
/// e nada mais.
/// </summary>
public static class Ponte
{
  /// <summary>
  /// Both ends open the channel by this name, so the service and the app must agree on it.
  /// </summary>
  public const string Nome = "fenlelia-tunel";
  public const string Versao = "1";

  /// <summary>
  /// A tab inside any field would split it into two fields on the other side.
  /// </summary>
  private const char Sep = '\t';

  public static string Montar(params string[] partes) =>
    string.Join(Sep, partes);

  /// <summary>
  /// An empty line still yields one empty field, never an empty array.
  /// </summary>
  public static string[] Separar(string linha) =>
    linha.Split(Sep);

  public static readonly TimeSpan PrazoRapido = TimeSpan.FromSeconds(10);
  public static readonly TimeSpan PrazoDeConexao = TimeSpan.FromSeconds(60);
  public static readonly TimeSpan PrazoDeDesconexao = TimeSpan.FromSeconds(60);

  /// <summary>
  /// Quem pode abrir este canal: o próprio serviço (SYSTEM) e os
  /// administradores da máquina com controle total, e o usuário interativo
  /// com leitura e escrita — é por ele que a tela chega.
  /// </summary>
  public static PipeSecurity Permissoes()
  {
    // Only SYSTEM and administrators get full control. The interactive user can only read and
    // write, so the app can talk over the channel but cannot change who has access to it.
    var seguranca = new PipeSecurity();
    seguranca.AddAccessRule(new PipeAccessRule(
      new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
      PipeAccessRights.FullControl, AccessControlType.Allow));
    seguranca.AddAccessRule(new PipeAccessRule(
      new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
      PipeAccessRights.FullControl, AccessControlType.Allow));
    seguranca.AddAccessRule(new PipeAccessRule(
      new SecurityIdentifier(WellKnownSidType.InteractiveSid, null),
      PipeAccessRights.ReadWrite, AccessControlType.Allow));
    return seguranca;
  }

  /// <summary>
  /// Manda um comando e espera a resposta.
  /// </summary>
  public static RespostaDoServico Pedir(
    TimeSpan prazo, string comando, params string[] argumentos)
  {
    try
    {
      // Connect(5000) throws TimeoutException after five seconds with no server, and that is
      // turned into a "not responding" answer below.
      using var canal = new NamedPipeClientStream(
        ".", Nome, PipeDirection.InOut);

      // Estoura se o serviço não estiver lá — cai no `catch` abaixo
      // e o chamador recebe uma resposta dizendo isso.
      canal.Connect(5000);

      // The streams leave the channel open, so only the `using` on the channel closes it.
      // AutoFlush sends the request line before the read starts waiting.
      using var gravar = new StreamWriter(canal, new UTF8Encoding(false), -1, true) { AutoFlush = true };
      using var ler = new StreamReader(canal, new UTF8Encoding(false), true, -1, true);

      // Wire format: the first field is "1", then the command, then each argument, all separated
      // by tabs.
      gravar.WriteLine(Montar(
        new[] { Versao, comando }.Concat(argumentos).ToArray()));

      // Only the wait for the reply is bounded by `prazo`; connecting has its own five-second
      // limit.
      using var limite = new CancellationTokenSource(prazo);
      string? linha;
      try
      {
        linha = ler.ReadLineAsync(limite.Token).AsTask().GetAwaiter().GetResult();
      }
      catch (OperationCanceledException)
      {
        return new RespostaDoServico(false,
          "O serviço do FenleLia demorou demais para responder.", null);
      }

      // A null line means the service closed the channel without answering.
      if (linha is null)
        return new RespostaDoServico(false,
          "O serviço não respondeu.", null);

      var partes = Separar(linha);
      // Anything other than "OK" in the first field is an error, and the second field, if present,
      // is shown as its message.
      if (partes.Length > 0 && partes[0] == "OK")
        return new RespostaDoServico(true, null, LerEstado(partes));

      return new RespostaDoServico(false,
        partes.Length > 1 ? partes[1] : "Erro no serviço.", null);
    }
    catch (TimeoutException)
    {
      return new RespostaDoServico(false,
        "O serviço do FenleLia não está respondendo.", null);
    }
    catch (Exception excecao)
    {
      return new RespostaDoServico(false, excecao.Message, null);
    }
  }

  /// <summary>
  /// Reads "OK, up, received, sent, handshake". Fewer than five fields gives null, and counts that
  /// do not parse become 0. For example "OK\t1\t1024\t2048\t" means up, 1024 bytes received, 2048
  /// sent and no handshake.
  /// </summary>
  public static EstadoDoTunel? LerEstado(string[] partes)
  {
    if (partes.Length < 5) return null;
    var noAr = partes[1] == "1";
    long.TryParse(partes[2], out var recebido);
    long.TryParse(partes[3], out var enviado);
    DateTimeOffset? handshake = DateTimeOffset.TryParse(partes[4], out var h)
      ? h : null;
    return new EstadoDoTunel(noAr,
      noAr ? Tunel.Nome : null, recebido, enviado, handshake);
  }

  /// <summary>
  /// The "o" format round-trips, so DateTimeOffset.TryParse in LerEstado gets back the same
  /// instant. An empty field means there was no handshake.
  /// </summary>
  public static string EscreverEstado(EstadoDoTunel estado) => Montar(
    "OK",
    estado.NoAr ? "1" : "0",
    estado.Recebido.ToString(),
    estado.Enviado.ToString(),
    estado.UltimoHandshake?.ToString("o") ?? "");
}
