using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace FenleLia.Tunel;

/// <summary>
/// Uma dependência do túnel não está onde o programa vai procurar.
/// </summary>
public sealed class DependenciaDoTunelAusente(string biblioteca)
  : Exception(
      "O FenleLia está incompleto: falta o arquivo " + biblioteca +
      " na pasta do programa. Reinstale o aplicativo.")
{
  public string Biblioteca { get; } = biblioteca;
}

public static class Tunel
{
  public const string Nome = "fenlelia";

  private static readonly string[] Nativas = ["wireguard.dll", "tunnel.dll"];

  /// <summary>
  /// O nome da dependência nativa que falta — ou null, se todas carregam.
  /// </summary>
  public static string? DependenciaNativaAusente()
  {
    // Checks the libraries in order and reports the first one that fails to load.
    foreach (var biblioteca in Nativas)
      if (!NativeLibrary.TryLoad(biblioteca, typeof(Tunel).Assembly,
            null, out _))
        return biblioteca;
    return null;
  }

  private static void ExigirNativas()
  {
    var faltando = DependenciaNativaAusente();
    if (faltando is not null) throw new DependenciaDoTunelAusente(faltando);
  }

  // Em %LOCALAPPDATA%\FenleLia. A pasta do programa, em "Program Files",
  // não aceitaria a escrita.
  private static string Pasta => Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
    "FenleLia");
  public static string CaminhoDaConfiguracao => Path.Combine(Pasta, "fenlelia.conf");

  // A versão antiga gravava ao lado do programa. ApagarConfiguracao limpa
  // os dois.
  private static string CaminhoAntigo => Path.Combine(
    AppContext.BaseDirectory, "fenlelia.conf");

  /// <summary>
  /// Grava a configuração do túnel, com a chave privada inserida logo abaixo
  /// de [Interface] quando ainda não tem uma — assim a chave não passa por
  /// linha de comando.
  /// </summary>
  public static void GravarConfiguracao(string conteudoSemChave, string chavePrivada)
  {
    // Sem BOM.
    var conteudo = conteudoSemChave.Replace("\uFEFF", "");
    // The key is inserted only when no "PrivateKey" appears anywhere, and only after a literal
    // "[Interface]". Without that section the text is written unchanged and has no key. Replace
    // acts on every occurrence.
    if (!conteudo.Contains("PrivateKey", StringComparison.Ordinal))
      conteudo = conteudo.Replace(
        "[Interface]", "[Interface]\nPrivateKey = " + chavePrivada.Trim());

    Directory.CreateDirectory(Pasta);
    // Written without a BOM, since ConfiguracaoValida rejects a file that starts with one.
    File.WriteAllText(CaminhoDaConfiguracao, conteudo, new UTF8Encoding(false));
  }

  /// <summary>
  /// A configuração existe, não começa com BOM e tem a seção "[Interface]".
  /// Tem que ser conferido ANTES de mandar subir.
  /// </summary>
  public static bool ConfiguracaoValida()
  {
    if (!File.Exists(CaminhoDaConfiguracao)) return false;
    var bytes = File.ReadAllBytes(CaminhoDaConfiguracao);
    // A file shorter than three bytes cannot hold "[Interface]" and is rejected before the BOM
    // check.
    if (bytes.Length < 3) return false;
    if (bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF) return false;
    var conteudo = File.ReadAllText(CaminhoDaConfiguracao);
    return conteudo.Contains("[Interface]");
  }

  public static void Subir()
  {
    ExigirNativas();
    Tunnel.Service.Add(CaminhoDaConfiguracao, false);
  }

  public static void Derrubar()
  {
    ExigirNativas();
    var cronometro = Stopwatch.StartNew();
    Anotar("derrubar: pedindo a remocao do servico do tunel");
    // The tunnel service is removed before the file is deleted, because Remove is given this same
    // path.
    Tunnel.Service.Remove(CaminhoDaConfiguracao, true);
    Anotar($"derrubar: servico do tunel parou em {cronometro.ElapsedMilliseconds}ms");
    ApagarConfiguracao();
    Anotar($"derrubar: fim em {cronometro.ElapsedMilliseconds}ms");
  }

  /// <summary>
  /// Apaga o arquivo de configuração, no lugar atual e no antigo. Devolve se
  /// apagou alguma coisa.
  /// </summary>
  public static bool ApagarConfiguracao()
  {
    var apagou = false;
    foreach (var caminho in new[] { CaminhoDaConfiguracao, CaminhoAntigo })
    {
      try
      {
        if (!File.Exists(caminho)) continue;
        File.Delete(caminho);
        apagou = true;
      }
      catch { /* sem poder apagar, a próxima passagem tenta de novo */ }
    }
    return apagou;
  }

  public static void RodarComoServico(string arquivoDeConfiguracao)
  {
    ExigirNativas();
    Tunnel.Service.Run(arquivoDeConfiguracao);
  }

  public static EstadoDoTunel Estado()
  {
    // A missing native library is reported as a tunnel that is down, rather than as an exception.
    if (DependenciaNativaAusente() is not null)
      return new EstadoDoTunel(false, null, 0, 0, null);

    try
    {
      var adaptador = Tunnel.Service.GetAdapter(CaminhoDaConfiguracao);
      var configuracao = adaptador.GetConfiguration();
      long recebido = 0, enviado = 0;
      DateTimeOffset? handshake = null;
      foreach (var par in configuracao.Peers)
      {
        // Byte counts are summed over all peers. The handshake kept is that of the last peer that
        // has one.
        recebido += (long)par.RxBytes;
        enviado += (long)par.TxBytes;
        // DateTime.MinValue is treated as "never had a handshake".
        if (par.LastHandshake != DateTime.MinValue)
          handshake = new DateTimeOffset(par.LastHandshake, TimeSpan.Zero);
      }
      return new EstadoDoTunel(true, Nome, recebido, enviado, handshake);
    }
    catch
    {
      return new EstadoDoTunel(false, null, 0, 0, null);
    }
  }

  /// <summary>
  /// Espera o túnel ficar no ar e, se pedido, a troca de chaves terminar.
  /// </summary>
  public static bool EsperarNoAr(TimeSpan limite, bool exigirHandshake = true)
  {
    var inicio = DateTime.UtcNow;
    var limiteRelogio = inicio + limite;
    var voltas = 0;
    while (DateTime.UtcNow < limiteRelogio)
    {
      var estado = Estado();
      voltas++;
      // Logs the first three rounds and then every tenth, so a long wait does not flood the log.
      if (voltas <= 3 || voltas % 10 == 0)
        Anotar($"esperar: volta {voltas} em {(DateTime.UtcNow - inicio).TotalMilliseconds:N0}ms " +
               $"noAr={estado.NoAr} handshake={estado.UltimoHandshake?.ToString("HH:mm:ss") ?? "nenhum"} " +
               $"rx={estado.Recebido} tx={estado.Enviado}");
      if (estado.NoAr && (!exigirHandshake || estado.UltimoHandshake is not null))
      {
        Anotar($"esperar: NO AR em {(DateTime.UtcNow - inicio).TotalMilliseconds:N0}ms ({voltas} voltas)");
        return true;
      }
      // Polls every 300 ms, so a 60-second limit is roughly 200 rounds, minus the time each
      // Estado() call takes.
      Thread.Sleep(300);
    }
    Anotar($"esperar: DESISTIU em {(DateTime.UtcNow - inicio).TotalMilliseconds:N0}ms ({voltas} voltas)");
    return false;
  }

  /// <summary>Bloco de notas do diagnóstico (%LOCALAPPDATA%\FenleLia\conexao.txt).</summary>
  public static void Anotar(string linha)
  {
    try
    {
      Directory.CreateDirectory(Pasta);
      var caminho = Path.Combine(Pasta, "conexao.txt");
      try
      {
        // ~256 KB: recomeça o arquivo.
        if (new FileInfo(caminho).Length > 262_144) File.Delete(caminho);
      }
      catch { /* continua anexando */ }
      File.AppendAllText(caminho,
        $"{DateTime.Now:HH:mm:ss.fff} {linha}{Environment.NewLine}");
    }
    catch { /* diagnóstico nunca causa exceção */ }
  }

  /// <summary>
  /// Tenta ler o adaptador do túnel e diz o que aconteceu, para o diagnóstico.
  /// </summary>
  public static string DiagnosticoDoAdaptador()
  {
    var faltando = DependenciaNativaAusente();
    if (faltando is not null) return "biblioteca ausente: " + faltando;
    try
    {
      var adaptador = Tunnel.Service.GetAdapter(CaminhoDaConfiguracao);
      var configuracao = adaptador.GetConfiguration();
      return $"LI o adaptador ({configuracao.Peers.Length} par(es))";
    }
    catch (System.ComponentModel.Win32Exception excecao)
    {
      return $"recusado: erro {excecao.NativeErrorCode} — {excecao.Message}";
    }
    catch (Exception excecao)
    {
      return $"falhou: {excecao.GetType().Name} {excecao.Message}";
    }
  }

  /// <summary>
  /// Needs the native libraries and throws DependenciaDoTunelAusente when one is missing.
  /// </summary>
  public static (string chavePrivada, string chavePublica) NovoPar()
  {
    ExigirNativas();
    var par = Tunnel.Keypair.Generate();
    return (par.Private, par.Public);
  }

  /// <summary>
  /// A metade pública de uma chave privada guardada (X25519), sem as bibliotecas nativas.
  /// </summary>
  public static string ChavePublica(string chavePrivada) => Convert.ToBase64String(
    new Org.BouncyCastle.Crypto.Parameters.X25519PrivateKeyParameters(
      Convert.FromBase64String(chavePrivada)).GeneratePublicKey().GetEncoded());
}
