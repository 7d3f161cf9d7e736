using FenleLia.Tunel;

namespace FenleLia.Servicos;

/// O serviço do túnel como ele aparece de dentro do programa: perguntar
/// se está no ar e pedir para levantar ou derrubar o túnel.
public static class Servico
{
    /// <summary>
    /// Run on a pool thread so a slow service never blocks the UI thread. Each request carries its
    /// own timeout.
    /// </summary>
    public static Task<RespostaDoServico> Estado() =>
        Task.Run(() => Ponte.Pedir(Ponte.PrazoRapido, "ESTADO"));

    public static Task<RespostaDoServico> Conectar(string token, string aparelho,
                                                   string chavePrivada, string servidor) =>
        Task.Run(() => Ponte.Pedir(Ponte.PrazoDeConexao, "CONECTAR", token, aparelho, chavePrivada, servidor));

    public static Task<RespostaDoServico> Desconectar() =>
        Task.Run(() => Ponte.Pedir(Ponte.PrazoDeDesconexao, "DESCONECTAR"));

    public static bool Instalado()
    {
        // Any failure while checking counts as not installed.
        try { return Gestor.Instalado(); }
        catch { return false; }
    }

    /// <summary>
    /// O texto para a falha: serviço não instalado, o erro que o serviço
    /// deu, ou que ele não respondeu.
    /// </summary>
    public static string MensagemDeFalha(string erro)
    {
        // Not being installed takes precedence over whatever error text came back.
        if (!Instalado())
        {
            return Idioma.Textos.ServicoNaoInstalado;
        }

        return !string.IsNullOrEmpty(erro) ? erro : Idioma.Textos.ServicoNaoRespondeu;
    }
}
