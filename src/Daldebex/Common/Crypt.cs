/*
 * Accepts data only when it carries a valid RSA signature over its SHA-1 digest, checked against
 * the public key of a certificate embedded in the class, and separately hashes files with SHA-1.
 * extract decodes both base64 arguments and calls verify. verify rebuilds the certificate text
 * through getKey, parses it with Bouncy Castle and checks the signature. A failed check makes
 * extract throw instead of returning text.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;

namespace Daldebex.Common
{
    class Crypt
    {
        /// <summary>
        /// Joins the thirteen slots in index order 0 to 12, whatever order they are assigned in,
        /// and ends each with a newline byte (10), producing line-based PEM text for the
        /// certificate parser.
        /// </summary>
        private byte[] getKey()
        {
            string[] dat = new string[13];
            dat[2] =  "a25vd24xEDAOBgNVBAcTB1Vua25vd24xETAPBgNVBAoTCHN5c3RlbWljMRAwDgYDVQQLEwd2b2x0";
            dat[5] = "CHN5c3RlbWljMRAwDgYDVQQLEwd2b2x0YWljMRAwDgYDVQQDEwdVbmtub3duMIGfMA0GCSqGSIb3";
            dat[6] = "DQEBAQUAA4GNADCBiQKBgQCHXaoZajI8uIQvatWpe1xncJiQjSv0tddIKV/qHc8rdhsM8Q2nzN0M";
            dat[12] = "-----END CERTIFICATE-----";
            dat[7] = "N8fF6PkIjIa7qYd9kTHf7RF8nGb6WvvYkK5S4lkNbf+GWELJsNmpcoSRWdEZE7q8kEvDfWOmruWt";
            dat[8] = "WEJnL09ietBAtq/dGZKJVHT6RpAyUE4TKxMD84zdiwIDAQABMA0GCSqGSIb3DQEBBAUAA4GBABt/";
            dat[1] = "MIICQjCCAasCBEdWCtAwDQYJKoZIhvcNAQEEBQAwaDELMAkGA1UEBhMCYXUxEDAOBgNVBAgTB1Vu";
            dat[0] = "-----BEGIN CERTIFICATE-----";
            dat[9] = "rSz7wshaGUsRjfRfQyqroaPwAaPFLHO4b/HcJn7pCPtESKM8FI+gqhlpu3OdAm5ATBeYeScICA9f";
            dat[3] =  "YWljMRAwDgYDVQQDEwdVbmtub3duMB4XDTA3MTIwNTAyMjAwMFoXDTEwMDgzMTAyMjAwMFowaDEL";
            dat[4] =  "MAkGA1UEBhMCYXUxEDAOBgNVBAgTB1Vua25vd24xEDAOBgNVBAcTB1Vua25vd24xETAPBgNVBAoT";
            dat[11] = "vgSqvREpNozxd/pP";
            dat[10] = "s32biNK46sG0iloJiQpC/UIBTM+soYtvv907pnDTRmRQIBJ1KhPDY4Fd9OGgHtYPXzPl5xt7Dqoj";
            
            int size = 0;
            for(int i=0; i<dat.Length; i++)
            {
               // Each string contributes its length plus one byte for its newline, so the buffer
               // fits exactly.
               size += dat[i].Length+1;
            }

            byte[] bytes = new byte[size];
            int ptr = 0;
            for(int i=0; i<dat.Length; i++)
            {
                for (int j = 0; j < dat[i].Length; j++)
                {
                    // The cast keeps only the low byte of each char, which for these ASCII
                    // characters is the character code itself.
                    bytes[ptr++] = (byte)dat[i][j];
                }

                bytes[ptr++] = 10;
            }

            return bytes;
        }
        public string extract(string encSignature, string encData)
        {
            // Malformed base64 throws FormatException here, before any signature check.
            byte[] signature = Convert.FromBase64String(encSignature);
            byte[] data = Convert.FromBase64String(encData);

            if (verify(signature, data) == false)
                throw new Exception("Illegal Data");

            // Each byte becomes the char with the same code (0 to 255), one to one, so no UTF-8
            // decoding takes place.
            char[] responseChars = new char[data.Length];
            for(int i=0; i<data.Length; i++)
            {
                responseChars[i] = (char)data[i];
            }

            return new string(responseChars);
        }
        public bool verify(byte[] signature, byte[] data)
        {
            try
            {
                RsaDigestSigner verifier = new RsaDigestSigner(new Sha1Digest());

                X509CertificateParser parser = new Org.BouncyCastle.X509.X509CertificateParser();
                Stream str = new MemoryStream(getKey());
                X509Certificate cert = parser.ReadCertificate(str);
                str.Close();

                // Passing false sets the signer up for verification with the certificate's public
                // key.
                verifier.Init(false, cert.GetPublicKey());
                verifier.BlockUpdate(data, 0, data.Length);

                // Hashes the supplied data with SHA-1 and compares it with the digest recovered
                // from the signature.
                return verifier.VerifySignature(signature);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the 20-byte SHA-1 digest as base64, a 28-character string; FileMode.Open throws
        /// if the file does not exist.
        /// </summary>
        public string hashFile(string filename)
        {
            SHA1Managed sha1 = new SHA1Managed();
            sha1.Initialize();

            Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] bytes = sha1.ComputeHash(stream);
            stream.Close();

            string s = Convert.ToBase64String(bytes);
            return s;
        }
    }
}
