using System.Security.Cryptography;
using System.Text;

namespace FenleLia.Servicos;

/// <summary>
/// Guarda, no perfil do aparelho, o que o FenleLia precisa lembrar entre uma
/// abertura e outra e não pode ir parar pelado no disco: o token da sessão e a
/// chave privada do certificado.
///
/// Os valores são cifrados localmente com DPAPI, ligados ao usuário do Windows.
/// </summary>
public static class Cofre
{
    public const string Token = "sessao";
    public const string ChavePrivada = "chave-do-aparelho";
    public const string AparelhoId = "aparelho";

    private static readonly string Pasta =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleLia");

    /// <summary>
    /// DPAPI entropy: Unprotect needs these exact bytes, so changing this text makes every stored
    /// file unreadable, and Ler then deletes it.
    /// </summary>
    private static readonly byte[] Tempero =
        Encoding.UTF8.GetBytes("FenleLia VPN — cofre local");

    /// <summary>
    /// The key becomes the file name, so it must be valid in one. Callers share this folder, and
    /// reusing a key overwrites another's value.
    /// </summary>
    private static string Caminho(string chave) => Path.Combine(Pasta, chave + ".bin");

    /// <summary>Guarda um valor cifrado. Sobrescreve o que já houver.</summary>
    public static void Guardar(string chave, string valor)
    {
        Directory.CreateDirectory(Pasta);

        var bruto = Encoding.UTF8.GetBytes(valor);
        // CurrentUser scope: only the same Windows user can decrypt the file.
        var cifrado = ProtectedData.Protect(bruto, Tempero, DataProtectionScope.CurrentUser);

        File.WriteAllBytes(Caminho(chave), cifrado);
    }

    /// <summary>Lê e decifra. Se não houver, ou a cifra não bater, devolve null.</summary>
    public static string? Ler(string chave)
    {
        var arquivo = Caminho(chave);
        if (!File.Exists(arquivo)) return null;

        try
        {
            // Only CryptographicException is caught; read errors such as IOException reach the
            // caller.
            var cifrado = File.ReadAllBytes(arquivo);
            var bruto = ProtectedData.Unprotect(cifrado, Tempero, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bruto);
        }
        catch (CryptographicException)
        {
            // Cifra de outra máquina ou arquivo estragado: fica de fora.
            try { File.Delete(arquivo); } catch { /* nada a fazer */ }
            return null;
        }
    }

    /// <summary>Apaga. Usado no encerramento da sessão.</summary>
    public static void Apagar(string chave)
    {
        try { File.Delete(Caminho(chave)); } catch { /* nada a fazer */ }
    }
}
