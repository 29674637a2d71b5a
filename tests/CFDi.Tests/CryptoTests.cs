/*
 * Exercises the signing and certificate checks of FenveRex.Crypto against the sample certificate
 * and key files in the test's data folder. The helpers find those files beside the test assembly
 * and read them as Base64. PKISigner takes the key password in the encrypted Base64 form that
 * Utils.Encrypt produces, while ValidateCertificate takes the plain password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using FenveRex.Crypto;
using Xunit;

namespace CFDi.Tests
{
    public class CryptoTests
    {
        internal const string KeyPassword = "12345678a";

        /// <summary>
        /// Paths are built from the AppDomain base directory rather than the current directory, so
        /// the data files are found wherever the runner starts the process.
        /// </summary>
        internal static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        internal static string B64(string name)
        {
            return Convert.ToBase64String(File.ReadAllBytes(Data(name)));
        }

        /// <summary>
        /// A wrong password in this form makes the PKISigner constructor throw a PKIException, as
        /// the refusing test checks.
        /// </summary>
        internal static string EncryptedPassword(string password)
        {
            return Convert.ToBase64String(new Utils().Encrypt(password));
        }

        [Fact]
        public void SignerSealsWithTheCsdAndTheSealVerifiesAgainstTheCertificate()
        {
            var signer = new PKISigner(B64("csd.cer"), B64("csd.key"), EncryptedPassword(KeyPassword), true);
            string seal = signer.GenerateSeal("||4.0|A|1|cadena||");

            // The seal is checked as an RSA signature with SHA-1 over the UTF-8 bytes of the
            // chain. It must verify for the signed chain and fail for any other chain.
            var rsa = (RSACryptoServiceProvider)new X509Certificate2(Data("csd.cer")).PublicKey.Key;
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("||4.0|A|1|cadena||"), new SHA1CryptoServiceProvider(), Convert.FromBase64String(seal)));
            Assert.False(rsa.VerifyData(Encoding.UTF8.GetBytes("||otra||"), new SHA1CryptoServiceProvider(), Convert.FromBase64String(seal)));
        }

        [Fact]
        public void SignerRefusesAWrongKeyPassword()
        {
            var error = Assert.Throws<PKIException>(() => new PKISigner(B64("csd.cer"), B64("csd.key"), EncryptedPassword("otra"), true));
            Assert.Equal(TypeErrorASN1.ERR_BAD_PASSWORD, error.TypeError);
        }

        [Fact]
        public void ValidateCertificateTellsAMatchingPairFromAMismatchedOne()
        {
            string error;
            // On success the out error is the empty string, not null.
            Assert.True(new Utils().ValidateCertificate(B64("csd.cer"), B64("csd.key"), KeyPassword, true, out error));
            Assert.Equal(string.Empty, error);

            Assert.False(new Utils().ValidateCertificate(B64("csd.cer"), B64("otra.key"), KeyPassword, true, out error));
            Assert.Equal("No se pueden verificar firmas las llave no son pares", error);
        }
    }
}
