using Microsoft.Win32;

namespace FenleLia.Servicos;

/// <summary>Liga e desliga o início com o Windows pela chave Run do usuário (HKCU\Software\Microsoft\Windows\CurrentVersion\Run).</summary>
public static class Arranque
{
    private const string Chave = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    private const string ChaveAprovacao = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
    private const string Nome = "FenleLia VPN";

    public static bool EstaLigado()
    {
        try
        {
            using RegistryKey? chave = Registry.CurrentUser.OpenSubKey(Chave);
            // A value that exists but is not a string counts as off.
            if (chave?.GetValue(Nome) is not string)
                return false;

            // An entry in Run alone is not enough, because Task Manager may have vetoed it.
            return AprovadoPeloWindows();
        }
        catch
        {
            // Any registry failure reads as off instead of reaching the UI.
            return false;
        }
    }

    /// <summary>Ligar grava o caminho do executável com <c>/bandeja</c>; desligar apaga a entrada.</summary>
    public static void Ligar(bool ligado)
    {
        try
        {
            using RegistryKey? chave = Registry.CurrentUser.OpenSubKey(Chave, writable: true)
                ?? Registry.CurrentUser.CreateSubKey(Chave);
            if (chave is null)
                return;

            if (ligado)
            {
                chave.SetValue(Nome, $"\"{CaminhoDoExecutavel()}\" /bandeja");
                // This runs after writing Run, so turning it on here also lifts an earlier veto
                // from Task Manager.
                DesfazerVetoDoWindows();
            }
            else
            {
                // Turning it off leaves the StartupApproved entry untouched.
                chave.DeleteValue(Nome, throwOnMissingValue: false);
            }
        }
        catch
        {
            /* sem permissão no registro: fica como está */
        }
    }

    /// <summary>
    /// O Gerenciador de Tarefas tem os dois registros em jogo: "Run" só diz que o programa está na lista,
    /// "StartupApproved\Run" é que diz se o Windows deixou ligado.
    /// </summary>
    private static bool AprovadoPeloWindows()
    {
        using RegistryKey? chave = Registry.CurrentUser.OpenSubKey(ChaveAprovacao);
        // A missing or empty approval entry means Windows never vetoed it, so the app counts as
        // approved.
        if (chave?.GetValue(Nome) is not byte[] estado || estado.Length == 0)
            return true;

        /* primeiro byte: par = aprovado, ímpar = vetado */
        return estado[0] % 2 == 0;
    }

    /// <summary>
    /// Primeiro byte ímpar (03) é o veto do usuário no Gerenciador de Tarefas. Sem apagar essa entrada,
    /// o app continuaria desligado no início mesmo depois de religado aqui.
    /// </summary>
    private static void DesfazerVetoDoWindows()
    {
        try
        {
            using RegistryKey? chave = Registry.CurrentUser.OpenSubKey(ChaveAprovacao, writable: true);
            // Only an odd first byte is deleted. Entries that are already approved stay as they
            // are.
            if (chave?.GetValue(Nome) is byte[] estado && estado.Length > 0 && estado[0] % 2 != 0)
                chave.DeleteValue(Nome, throwOnMissingValue: false);
        }
        catch
        {
            /* mesma tolerância do método acima */
        }
    }

    /// <summary>
    /// When ProcessPath is null, the path is built from the app folder.
    /// </summary>
    private static string CaminhoDoExecutavel() =>
        Environment.ProcessPath ?? (AppContext.BaseDirectory + "FenleLia.exe");
}
