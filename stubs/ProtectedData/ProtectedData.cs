// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), a host service that
// exists on Windows only. Compiled into FenleLia.Servicos only when it is built off Windows; the
// Windows build uses the real package. The key comes from the entropy, the scope and the user
// (and machine) name, so bytes made with other entropy fail to open with CryptographicException,
// as DPAPI's do. It protects nothing against someone who reads this file: a plain stand-in.
namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine,
    }

    public static class ProtectedData
    {
        private const int TamanhoDoNonce = 12, TamanhoDaEtiqueta = 16;

        private static byte[] Chave(byte[]? entropia, DataProtectionScope escopo) =>
            SHA256.HashData(Text.Encoding.UTF8.GetBytes(
                $"{escopo}|{Environment.MachineName}|{(escopo == DataProtectionScope.CurrentUser ? Environment.UserName : "")}|"
                + Convert.ToBase64String(entropia ?? [])));

        public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            var saida = new byte[TamanhoDoNonce + TamanhoDaEtiqueta + userData.Length];
            var nonce = saida.AsSpan(0, TamanhoDoNonce);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(Chave(optionalEntropy, scope), TamanhoDaEtiqueta);
            aes.Encrypt(nonce, userData, saida.AsSpan(TamanhoDoNonce + TamanhoDaEtiqueta), saida.AsSpan(TamanhoDoNonce, TamanhoDaEtiqueta));
            return saida;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            if (encryptedData.Length < TamanhoDoNonce + TamanhoDaEtiqueta)
                throw new CryptographicException("The data is invalid.");
            var saida = new byte[encryptedData.Length - TamanhoDoNonce - TamanhoDaEtiqueta];
            using var aes = new AesGcm(Chave(optionalEntropy, scope), TamanhoDaEtiqueta);
            // A wrong key fails the tag check: AuthenticationTagMismatchException is a CryptographicException.
            aes.Decrypt(encryptedData.AsSpan(0, TamanhoDoNonce), encryptedData.AsSpan(TamanhoDoNonce + TamanhoDaEtiqueta),
                encryptedData.AsSpan(TamanhoDoNonce, TamanhoDaEtiqueta), saida);
            return saida;
        }
    }
}
