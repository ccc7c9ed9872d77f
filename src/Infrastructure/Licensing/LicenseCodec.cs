/*
 * Encode writes key=value content lines, signs their UTF-8 bytes with RSA, SHA-256 and PKCS#1
 * padding, and joins the prefix, the key id and two Base64 parts with dots. Decode undoes this in
 * a fixed order and returns the first failing status: empty text, wrong shape or Base64, a key id
 * absent from the trusted keys, a bad signature, then unparsable content. Only a fully parsed
 * license comes back Valid with its details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;

namespace LORLETIA.ProjectAssistant.Infrastructure.Licensing
{
    // Formato da licenca:
    //   LORLETIA2.<chave12hex>.<conteudo-base64>.<assinatura-base64>
    //   conteudo: "v=2\nkey=<chave12hex>\nmachine=<codigoM>\nto=<nome>\nissued=yyyy-MM-dd\nexpires=yyyy-MM-dd|vazio"
    //   assinatura: cobre os bytes UTF-8 do conteudo; <chave12hex> aponta a chave publica.
    internal static class LicenseCodec
    {
        private const string Prefix = "LORLETIA2";
        private const string FormatVersion = "2";
        private const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// The XML must carry private parameters; its key id comes from the modulus, so the
        /// matching public key yields the same id on decode.
        /// </summary>
        public static string Encode(
            string privateKeyXml,
            string machineCode,
            string licensedTo,
            DateTime issuedOn,
            DateTime? expiresOn)
        {
            string keyId = LicenseKeyId.FromKeyXml(privateKeyXml);

            var content = new StringBuilder();
            content.Append("v=").Append(FormatVersion).Append('\n');
            content.Append("key=").Append(keyId).Append('\n');
            content.Append("machine=").Append(machineCode).Append('\n');
            content.Append("to=").Append(licensedTo).Append('\n');
            content.Append("issued=").Append(FormatDate(issuedOn)).Append('\n');
            // The expires line is always present, left empty when there is no expiry, which
            // ParseContent reads back as null; no newline follows it.
            content.Append("expires=").Append(expiresOn.HasValue ? FormatDate(expiresOn.Value) : string.Empty);

            // These exact bytes are both signed and embedded, so the verifier checks the same
            // bytes it later parses.
            byte[] contentBytes = Encoding.UTF8.GetBytes(content.ToString());

            byte[] signature;
            using (var rsa = new RSACng())
            {
                rsa.FromXmlString(privateKeyXml);
                signature = rsa.SignData(contentBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

            // Base64 and hex contain no dot, so the result splits into exactly four parts.
            return Prefix
                + "." + keyId
                + "." + Convert.ToBase64String(contentBytes)
                + "." + Convert.ToBase64String(signature);
        }

        public static LicenseCheckResult Decode(string licenseText, IEnumerable<string> trustedPublicKeysXml)
        {
            if (string.IsNullOrWhiteSpace(licenseText))
            {
                return new LicenseCheckResult(LicenseStatus.Missing, null);
            }

            string[] parts = licenseText.Split('.');
            if (parts.Length != 4 || parts[0] != Prefix)
            {
                return new LicenseCheckResult(LicenseStatus.Malformed, null);
            }

            string keyId = parts[1];
            byte[] contentBytes;
            byte[] signature;
            // Invalid Base64 in either part becomes Malformed instead of an exception.
            try
            {
                contentBytes = Convert.FromBase64String(parts[2]);
                signature = Convert.FromBase64String(parts[3]);
            }
            catch (FormatException)
            {
                return new LicenseCheckResult(LicenseStatus.Malformed, null);
            }

            // The key is chosen by id before any verification, so a license from a key not in the
            // list reports UnknownKey rather than InvalidSignature.
            string publicKeyXml = FindTrustedKey(keyId, trustedPublicKeysXml);
            if (publicKeyXml == null)
            {
                return new LicenseCheckResult(LicenseStatus.UnknownKey, null);
            }

            if (!IsSignatureValid(contentBytes, signature, publicKeyXml))
            {
                return new LicenseCheckResult(LicenseStatus.InvalidSignature, null);
            }

            // Content is parsed only after the signature checks out; the header id is passed so
            // the embedded key line must match it.
            LicenseInfo info = ParseContent(Encoding.UTF8.GetString(contentBytes), keyId);
            if (info == null)
            {
                return new LicenseCheckResult(LicenseStatus.Malformed, null);
            }

            return new LicenseCheckResult(LicenseStatus.Valid, info);
        }

        /// <summary>
        /// Recomputes each trusted key's id on every call and compares it ordinally with the
        /// header, so a lowercase id never matches the uppercase X2 form; returns null when nothing
        /// matches.
        /// </summary>
        private static string FindTrustedKey(string keyId, IEnumerable<string> trustedPublicKeysXml)
        {
            foreach (string publicKeyXml in trustedPublicKeysXml)
            {
                if (string.Equals(LicenseKeyId.FromKeyXml(publicKeyXml), keyId, StringComparison.Ordinal))
                {
                    return publicKeyXml;
                }
            }

            return null;
        }

        /// <summary>
        /// Any CryptographicException during verification is reported as an invalid signature.
        /// </summary>
        private static bool IsSignatureValid(byte[] content, byte[] signature, string publicKeyXml)
        {
            using (var rsa = new RSACng())
            {
                rsa.FromXmlString(publicKeyXml);
                try
                {
                    return rsa.VerifyData(
                        content,
                        signature,
                        HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1);
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }
        }

        private static LicenseInfo ParseContent(string content, string headerKeyId)
        {
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            // Lines without '=' or starting with it are skipped; a repeated key keeps its last
            // value, and a value may itself contain '='.
            foreach (string line in content.Split('\n'))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    fields[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }

            string version;
            string keyId;
            string machineCode;
            string issuedText;
            // Version, key, machine and issued are required, the key must equal the header id and
            // the machine code cannot be blank; the 'to' line is optional.
            if (!fields.TryGetValue("v", out version) || version != FormatVersion
                || !fields.TryGetValue("key", out keyId) || keyId != headerKeyId
                || !fields.TryGetValue("machine", out machineCode) || string.IsNullOrWhiteSpace(machineCode)
                || !fields.TryGetValue("issued", out issuedText))
            {
                return null;
            }

            DateTime issuedOn;
            if (!TryParseDate(issuedText, out issuedOn))
            {
                return null;
            }

            DateTime? expiresOn = null;
            string expiresText;
            // A missing or empty expires value means no expiry; a present but unparsable one
            // rejects the whole license.
            if (fields.TryGetValue("expires", out expiresText) && !string.IsNullOrEmpty(expiresText))
            {
                DateTime parsedExpiresOn;
                if (!TryParseDate(expiresText, out parsedExpiresOn))
                {
                    return null;
                }

                expiresOn = parsedExpiresOn;
            }

            string licensedTo;
            fields.TryGetValue("to", out licensedTo);

            return new LicenseInfo(machineCode, licensedTo, issuedOn, expiresOn);
        }

        private static string FormatDate(DateTime date)
        {
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        private static bool TryParseDate(string text, out DateTime date)
        {
            // Exact match only, so single-digit months or an appended time fail.
            return DateTime.TryParseExact(
                text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }
}
