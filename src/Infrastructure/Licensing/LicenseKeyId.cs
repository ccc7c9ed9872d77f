using System.Security.Cryptography;
using System.Text;

namespace LORLETIA.ProjectAssistant.Infrastructure.Licensing
{
    // Identificador curto de uma chave RSA: 12 caracteres hex da SHA256 do modulus.
    // Aparece no texto da licenca (key=).
    internal static class LicenseKeyId
    {
        /// <summary>
        /// 6 bytes give 12 uppercase hex characters.
        /// </summary>
        private const int IdBytes = 6;

        public static string FromKeyXml(string rsaKeyXml)
        {
            byte[] modulus;
            using (var rsa = new RSACng())
            {
                rsa.FromXmlString(rsaKeyXml);
                // Only the public modulus is hashed, so the private XML used by Encode and the
                // public XML used by Decode yield the same id.
                modulus = rsa.ExportParameters(false).Modulus;
            }

            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(modulus);

            var builder = new StringBuilder();
            for (int i = 0; i < IdBytes; i++)
                builder.Append(hash[i].ToString("X2"));
            return builder.ToString();
        }
    }
}
