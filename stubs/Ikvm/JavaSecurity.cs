// Stand-in for IKVM's java.security, java.security.spec and javax.crypto: RSA keys from modulus and
// exponent, and Cipher "RSA/ECB/PKCS1Padding" doing real modular arithmetic with PKCS#1 v1.5 padding
// (type 1 for private-key encryption / public-key decryption, type 2 the other way).
using System;
using System.Security.Cryptography;

namespace java.security.spec
{
    public interface KeySpec
    {
    }

    public class RSAPublicKeySpec : KeySpec
    {
        public RSAPublicKeySpec(java.math.BigInteger modulus, java.math.BigInteger publicExponent)
        {
            Modulus = modulus;
            Exponent = publicExponent;
        }

        internal java.math.BigInteger Modulus { get; }
        internal java.math.BigInteger Exponent { get; }
    }

    public class RSAPrivateKeySpec : KeySpec
    {
        public RSAPrivateKeySpec(java.math.BigInteger modulus, java.math.BigInteger privateExponent)
        {
            Modulus = modulus;
            Exponent = privateExponent;
        }

        internal java.math.BigInteger Modulus { get; }
        internal java.math.BigInteger Exponent { get; }
    }
}

namespace java.security
{
    using java.security.spec;

    public interface Key
    {
    }

    public interface PublicKey : Key
    {
    }

    public interface PrivateKey : Key
    {
    }

    public class InvalidKeySpecException : Exception
    {
        public InvalidKeySpecException(string message) : base(message) { }
    }

    public class NoSuchAlgorithmException : Exception
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    /// <summary>An RSA key: modulus n and exponent (e for a public key, d for a private one).</summary>
    internal class RsaKey : PublicKey, PrivateKey
    {
        internal RsaKey(java.math.BigInteger n, java.math.BigInteger exp, bool isPrivate)
        {
            N = n.value;
            Exp = exp.value;
            IsPrivate = isPrivate;
        }

        internal System.Numerics.BigInteger N { get; }
        internal System.Numerics.BigInteger Exp { get; }
        internal bool IsPrivate { get; }
    }

    public class KeyFactory
    {
        public static KeyFactory getInstance(string algorithm)
        {
            if (!"RSA".Equals(algorithm, StringComparison.OrdinalIgnoreCase))
                throw new NoSuchAlgorithmException(algorithm + " KeyFactory not available");
            return new KeyFactory();
        }

        public PublicKey generatePublic(KeySpec keySpec)
        {
            RSAPublicKeySpec spec = keySpec as RSAPublicKeySpec;
            if (spec == null) throw new InvalidKeySpecException("Only RSAPublicKeySpec is supported");
            return new RsaKey(spec.Modulus, spec.Exponent, false);
        }

        public PrivateKey generatePrivate(KeySpec keySpec)
        {
            RSAPrivateKeySpec spec = keySpec as RSAPrivateKeySpec;
            if (spec == null) throw new InvalidKeySpecException("Only RSAPrivateKeySpec is supported");
            return new RsaKey(spec.Modulus, spec.Exponent, true);
        }
    }

    public class Provider
    {
        /// <summary>
        /// Gives one fixed text, unlike Java, where getInfo describes the provider that supplied
        /// the cipher.
        /// </summary>
        public string getInfo() { return "RSA (PKCS#1 v1.5) provider, IKVM stand-in"; }
    }
}

namespace javax.crypto
{
    using java.security;
    using BigInt = System.Numerics.BigInteger;

    public class BadPaddingException : Exception
    {
        public BadPaddingException(string message) : base(message) { }
    }

    public class Cipher
    {
        public const int ENCRYPT_MODE = 1;
        public const int DECRYPT_MODE = 2;

        private int mode;
        private RsaKey key;

        public static Cipher getInstance(string transformation)
        {
            // Only these two transformations are accepted, where Java's default providers also
            // offer other RSA paddings such as OAEP.
            if (!"RSA/ECB/PKCS1Padding".Equals(transformation, StringComparison.OrdinalIgnoreCase) && !"RSA".Equals(transformation, StringComparison.OrdinalIgnoreCase))
                throw new NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
            return new Cipher();
        }

        public Provider getProvider() { return new Provider(); }

        public void init(int opmode, Key key)
        {
            if (opmode != ENCRYPT_MODE && opmode != DECRYPT_MODE) throw new ArgumentException("opmode");
            // A key that is not RSA throws ArgumentException here, unlike Java, which throws
            // InvalidKeyException.
            this.key = key as RsaKey ?? throw new ArgumentException("Not an RSA key");
            mode = opmode;
        }

        public byte[] doFinal(byte[] input)
        {
            if (key == null) throw new InvalidOperationException("Cipher not initialized");
            int k = (int)((ToBytes(key.N, 0).Length));
            if (mode == ENCRYPT_MODE)
            {
                // Too-long input throws ArgumentException here; Java's RSA cipher throws
                // IllegalBlockSizeException.
                if (input.Length > k - 11) throw new ArgumentException("Data must not be longer than " + (k - 11) + " bytes");
                // EM = 00 || BT || PS || 00 || M; BT 01 with PS = FF.. for a private key, BT 02 with random non-zero PS for a public key.
                byte[] em = new byte[k];
                em[1] = (byte)(key.IsPrivate ? 1 : 2);
                byte[] ps = new byte[k - 3 - input.Length];
                if (key.IsPrivate)
                    for (int i = 0; i < ps.Length; i++) ps[i] = 0xFF;
                else
                    using (var rng = RandomNumberGenerator.Create())
                        for (int i = 0; i < ps.Length; i++) { byte[] one = new byte[1]; do rng.GetBytes(one); while (one[0] == 0); ps[i] = one[0]; }
                Array.Copy(ps, 0, em, 2, ps.Length);
                Array.Copy(input, 0, em, 3 + ps.Length, input.Length);
                return ToBytes(BigInt.ModPow(FromBytes(em), key.Exp, key.N), k);
            }
            else
            {
                // Java's RSA cipher throws IllegalBlockSizeException for input longer than the
                // modulus; this stub throws BadPaddingException.
                if (input.Length > k) throw new BadPaddingException("Data must not be longer than " + k + " bytes");
                BigInt c = FromBytes(input);
                if (c >= key.N) throw new BadPaddingException("Message is larger than modulus");
                byte[] em = ToBytes(BigInt.ModPow(c, key.Exp, key.N), k);
                // A public key unwraps type 1 (signature-style), a private key type 2.
                byte bt = (byte)(key.IsPrivate ? 2 : 1);
                if (em[0] != 0 || em[1] != bt) throw new BadPaddingException("Decryption error");
                int sep = 2;
                while (sep < k && em[sep] != 0)
                {
                    if (bt == 1 && em[sep] != 0xFF) throw new BadPaddingException("Decryption error");
                    sep++;
                }
                if (sep == k || sep < 10) throw new BadPaddingException("Decryption error");
                byte[] output = new byte[k - sep - 1];
                Array.Copy(em, sep + 1, output, 0, output.Length);
                return output;
            }
        }

        /// <summary>Unsigned big-endian bytes to a non-negative integer.</summary>
        private static BigInt FromBytes(byte[] bigEndian)
        {
            byte[] le = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++) le[i] = bigEndian[bigEndian.Length - 1 - i];
            return new BigInt(le);
        }

        /// <summary>A non-negative integer as unsigned big-endian bytes, left-padded to length (0 = minimal).</summary>
        private static byte[] ToBytes(BigInt value, int length)
        {
            byte[] le = value.ToByteArray();
            int n = le.Length;
            while (n > 1 && le[n - 1] == 0) n--;
            if (length == 0) length = n;
            byte[] be = new byte[length];
            for (int i = 0; i < n && i < length; i++) be[length - 1 - i] = le[i];
            return be;
        }
    }
}
