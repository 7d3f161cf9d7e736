/*
 * Holds a WireGuard key pair as Base64 strings and can generate one through the native tunnel
 * library.
 */
using System;

namespace Tunnel
{
    public class Keypair
    {
        public readonly string Public;
        public readonly string Private;

        [System.Runtime.InteropServices.DllImport("tunnel.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern bool WireGuardGenerateKeypair(byte[] publicKey, byte[] privateKey);

        public Keypair(string pub, string priv)
        {
            Public = pub;
            Private = priv;
        }

        public static Keypair Generate()
        {
            // Each key is 32 bytes, which Base64 encodes as 44 characters; the native call fills
            // both buffers.
            byte[] pub = new byte[32], priv = new byte[32];
            WireGuardGenerateKeypair(pub, priv);
            return new Keypair(Convert.ToBase64String(pub), Convert.ToBase64String(priv));
        }
    }
}
