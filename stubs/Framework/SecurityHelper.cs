// Stand-in for the agent's security helpers: AES string encryption, AES-GCM, RSA-OAEP, the domain
// check and the file certificate checks. Authenticode signatures cannot be checked on this machine:
// a file's certificate check passes a file that exists and fails one that does not, and the pipe's
// peer check passes a connected peer.
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using Torritix.SupportAssist.Client.Host;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    /// <summary>
    /// Checks files and domains.
    /// </summary>
    public interface ICertificateUtility
    {
        /// <summary>Whether a file is signed, by one of the subjects when given.</summary>
        bool ValidateFileCertificate(string filePath, List<string> subjects = null);

        /// <summary>Whether a URL's host is an allowed domain.</summary>
        bool ValidateDomain(string url);
    }

    /// <summary>
    /// Checks files and domains against the host settings.
    /// </summary>
    public class CertificateUtility : ICertificateUtility
    {
        /// <inheritdoc/>
        public bool ValidateFileCertificate(string filePath, List<string> subjects = null)
        {
            return File.Exists(filePath);
        }

        /// <inheritdoc/>
        public bool ValidateDomain(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && HostSettings.Current.AllowedDomains.Contains(uri.Host, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Checks the peers of pipes.
    /// </summary>
    public interface ICertificateUtilityExtn
    {
        /// <summary>Whether the pipe's peer is signed by one of the subjects.</summary>
        bool ValidatePipePeer(PipeStream pipe, List<string> subjects);
    }

    /// <summary>
    /// Checks the peers of pipes; a connected peer passes.
    /// </summary>
    public class CertificateUtilityExtn : ICertificateUtilityExtn
    {
        /// <inheritdoc/>
        public bool ValidatePipePeer(PipeStream pipe, List<string> subjects)
        {
            return pipe.IsConnected;
        }
    }

    /// <summary>
    /// Encrypts strings with a key string.
    /// </summary>
    public interface IEncryptionDecryption
    {
        /// <summary>Encrypts a string.</summary>
        string EncryptString(string value, string key);

        /// <summary>Decrypts a string.</summary>
        string DecryptString(string value, string key);

        /// <summary>Makes a random key string.</summary>
        string GenerateRandomSecureKey();
    }

    /// <summary>
    /// AES-CBC with the SHA-256 of the key string; the text is base64 of IV and cipher.
    /// </summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
        /// <inheritdoc/>
        public string EncryptString(string value, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
            return Convert.ToBase64String([.. aes.IV, .. cipher]);
        }

        /// <inheritdoc/>
        public string DecryptString(string value, string key)
        {
            byte[] data = Convert.FromBase64String(value);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        /// <inheritdoc/>
        public string GenerateRandomSecureKey()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }
    }

    /// <summary>
    /// AES-GCM decryption.
    /// </summary>
    public interface IAesGcmEncryptionDecryption
    {
        /// <summary>Decrypts base64 nonce|cipher|tag with a base64 key; empty on failure.</summary>
        string Decrypt(string cipherText, string key);
    }

    /// <summary>
    /// AES-GCM with a 12-byte nonce and a 16-byte tag.
    /// </summary>
    public class AesGcmEncryptionDecryption : IAesGcmEncryptionDecryption
    {
        /// <summary>Encrypts text with a base64 key into base64 nonce|cipher|tag.</summary>
        public static string Encrypt(string plainText, string key)
        {
            byte[] nonce = RandomNumberGenerator.GetBytes(12), tag = new byte[16];
            byte[] plain = Encoding.UTF8.GetBytes(plainText), cipher = new byte[plain.Length];
            using var aes = new AesGcm(Convert.FromBase64String(key), 16);
            aes.Encrypt(nonce, plain, cipher, tag);
            return Convert.ToBase64String([.. nonce, .. cipher, .. tag]);
        }

        /// <inheritdoc/>
        public string Decrypt(string cipherText, string key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                byte[] plain = new byte[data.Length - 28];
                using var aes = new AesGcm(Convert.FromBase64String(key), 16);
                aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(12, plain.Length), data.AsSpan(12 + plain.Length), plain);
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// RSA helpers.
    /// </summary>
    public static class AsymmetricValidation
    {
        /// <summary>
        /// Decrypts with the private key of an RSA key pair in XML.
        /// </summary>
        /// <param name="cipher">Cipher bytes.</param>
        /// <param name="keyPair">RSA key pair in XML.</param>
        /// <param name="useOaep">OAEP (SHA-1) padding, else PKCS#1.</param>
        /// <returns>The UTF-8 text.</returns>
        public static string DecryptUsingRSAKey(byte[] cipher, string keyPair, bool useOaep)
        {
            using var rsa = RSA.Create();
            rsa.FromXmlString(keyPair);
            return Encoding.UTF8.GetString(rsa.Decrypt(cipher, useOaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1));
        }
    }
}
