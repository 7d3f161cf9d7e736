using System.ServiceProcess;
using System.IO.Pipes;

namespace FenleLia.Tunel;

/// <summary>
/// O serviço do FenleLia: roda como SYSTEM e cuida do túnel. Ao subir, limpa o
/// que sobrou e roda o gestor em segundo plano; ao parar ou desligar a
/// máquina, derruba o túnel.
/// </summary>
public sealed class ServicoWindows : ServiceBase
{
  private readonly Func<string[], EstadoDoTunel> _conectar;
  private Thread? _laco;

  public ServicoWindows(Func<string[], EstadoDoTunel> conectar)
  {
    ServiceName = Gestor.Nome;
    CanStop = true;
    CanPauseAndContinue = false;
    CanShutdown = true;
    _conectar = conectar;
  }

  protected override void OnStart(string[] args)
  {
    // Leftover configuration is removed before the loop starts, so nothing from a previous run is
    // picked up.
    LimparResiduo();
    // Em segundo plano: o Windows cobra o prazo de inicialização, e o laço
    // de conexão não tem fim nenhum.
    _laco = new Thread(() => Gestor.Rodar(_conectar)) { IsBackground = true };
    _laco.Start();
  }

  /// <summary>
  /// Se o túnel não está no ar, apaga a configuração que ficou de antes.
  /// </summary>
  private static void LimparResiduo()
  {
    try
    {
      // The file is deleted only when the tunnel is down. Any error is ignored so that starting
      // the service never fails because of it.
      if (!Tunel.Estado().NoAr) Tunel.ApagarConfiguracao();
    }
    catch { }
  }

  protected override void OnStop() => DerrubarComSeguranca();

  protected override void OnShutdown() => DerrubarComSeguranca();

  private static void DerrubarComSeguranca()
  {
    // Stop and shutdown must not throw, so a failed teardown is ignored.
    try { Tunel.Derrubar(); } catch { /* nada a fazer aqui */ }
  }
}
