// Stand-in for the certificate authority of Revenu Québec's MEV-WEB (WEB-SRM): issues the device
// certificate from the PKCS#10 request sent at enrolment and the service's own RSA certificate
// (certifPSI) whose public key encrypts the QR data. Plain DER, so it also runs on Mono.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MevWebService
{
    class Certificats
    {
        private static readonly byte[] Sha256WithRsa = Der(0x30, Oid("1.2.840.113549.1.1.11"), new byte[] { 0x05, 0x00 });
        private readonly RSACryptoServiceProvider m_Cle;
        private readonly byte[] m_Nom = Nom("MEV-WEB stand-in");
        private readonly RandomNumberGenerator m_Hasard = RandomNumberGenerator.Create();

        /// <summary>Service certificate, self-signed RSA 3072 (the QR text is over 245 bytes).</summary>
        internal byte[] CertificatService { get; }

        internal Certificats()
        {
            // The signing key is generated anew each time this object is built, and it is built
            // once per run. Certificates issued before a restart therefore no longer verify
            // against the service certificate handed out after it. A real certificate authority
            // signs with a key that outlives any one process.
            m_Cle = new RSACryptoServiceProvider(3072);
            RSAParameters p = m_Cle.ExportParameters(false);
            byte[] spki = Der(0x30, Der(0x30, Oid("1.2.840.113549.1.1.1"), new byte[] { 0x05, 0x00 }),
                              BitString(Der(0x30, Entier(p.Modulus), Entier(p.Exponent))));
            CertificatService = Emettre(m_Nom, spki, out _, true);
        }

        /// <summary>
        /// Device certificate for the subject and public key of a PKCS#10 request (DER).
        /// </summary>
        internal byte[] EmettreDepuisCsr(byte[] csr, out string serie)
        {
            int pos = 0;
            Entrer(csr, ref pos);               // CertificationRequest
            Entrer(csr, ref pos);               // CertificationRequestInfo
            Sauter(csr, ref pos);               // version
            byte[] sujet = Lire(csr, ref pos);  // subject
            byte[] spki = Lire(csr, ref pos);   // subjectPKInfo
            if (sujet[0] != 0x30 || spki[0] != 0x30)
                throw new FormatException("csr");
            return Emettre(sujet, spki, out serie, false);
        }

        internal static string Pem(byte[] der)
        {
            return "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n") + "\n-----END CERTIFICATE-----";
        }

        private byte[] Emettre(byte[] sujet, byte[] spki, out string serie, bool autorite)
        {
            var octets = new byte[16];
            m_Hasard.GetBytes(octets);
            octets[0] = (byte)((octets[0] & 0x7F) | 0x10);
            serie = string.Concat(octets.Select(o => o.ToString("X2")));
            DateTime debut = DateTime.UtcNow.AddMinutes(-5);
            byte[] tbs = Der(0x30, Der(0xA0, Entier(new byte[] { 2 })), Entier(octets), Sha256WithRsa, m_Nom,
                             Der(0x30, Temps(debut), Temps(debut.AddYears(2))), sujet, spki,
                             // basicConstraints (critical): CA for the service certificate, end entity for devices.
                             Der(0xA3, Der(0x30, Der(0x30, Oid("2.5.29.19"), new byte[] { 0x01, 0x01, 0xFF },
                                 Der(0x04, autorite ? Der(0x30, new byte[] { 0x01, 0x01, 0xFF }) : Der(0x30))))));
            byte[] signature = m_Cle.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Der(0x30, tbs, Sha256WithRsa, BitString(signature));
        }

        private static byte[] Nom(string cn)
        {
            return Der(0x30, Der(0x31, Der(0x30, Oid("2.5.4.3"), Der(0x0C, Encoding.UTF8.GetBytes(cn)))));
        }

        private static byte[] Temps(DateTime utc)
        {
            return Der(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss") + "Z"));
        }

        private static byte[] Entier(byte[] grand)
        {
            return Der(0x02, grand[0] >= 0x80 ? new byte[] { 0 }.Concat(grand).ToArray() : grand);
        }

        private static byte[] BitString(byte[] contenu)
        {
            return Der(0x03, new byte[] { 0 }.Concat(contenu).ToArray());
        }

        private static byte[] Oid(string oid)
        {
            int[] arcs = oid.Split('.').Select(int.Parse).ToArray();
            var octets = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
            foreach (int arc in arcs.Skip(2))
            {
                var groupe = new Stack<byte>();
                groupe.Push((byte)(arc & 0x7F));
                for (int v = arc >> 7; v > 0; v >>= 7)
                    groupe.Push((byte)(0x80 | (v & 0x7F)));
                octets.AddRange(groupe);
            }
            return Der(0x06, octets.ToArray());
        }

        private static byte[] Der(byte tag, params byte[][] parties)
        {
            byte[] contenu = parties.SelectMany(p => p).ToArray();
            var octets = new List<byte> { tag };
            if (contenu.Length < 0x80)
                octets.Add((byte)contenu.Length);
            else
            {
                byte[] longueur = BitConverter.GetBytes(contenu.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                octets.Add((byte)(0x80 | longueur.Length));
                octets.AddRange(longueur);
            }
            octets.AddRange(contenu);
            return octets.ToArray();
        }

        // DER reading: header of the element at pos; Entrer steps inside it, Lire/Sauter over it.
        private static int Entete(byte[] der, int pos, out int longueur)
        {
            int premier = der[pos + 1];
            if (premier < 0x80)
            {
                longueur = premier;
                return 2;
            }
            longueur = 0;
            for (int i = 0; i < (premier & 0x7F); i++)
                longueur = (longueur << 8) | der[pos + 2 + i];
            return 2 + (premier & 0x7F);
        }

        private static void Entrer(byte[] der, ref int pos)
        {
            pos += Entete(der, pos, out _);
        }

        private static byte[] Lire(byte[] der, ref int pos)
        {
            int total = Entete(der, pos, out int longueur) + longueur;
            byte[] element = der.Skip(pos).Take(total).ToArray();
            pos += total;
            return element;
        }

        private static void Sauter(byte[] der, ref int pos)
        {
            Lire(der, ref pos);
        }
    }
}
