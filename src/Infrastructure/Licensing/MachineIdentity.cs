using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LORLETIA.ProjectAssistant.Infrastructure.Licensing
{
    // Codigo deste computador: SHA256 do MachineGuid do Windows, formatado em hex em grupos.
    // MachineGuid e 64-bit nativo, por isso o acesso forca RegistryView.Registry64.
    // Formato: pela politica AnyCPU o add-in roda em WOW64 e o SolidWorks pode estar no
    // hive Wow6432Node, onde MachineGuid apareceria diferente e o codigo nunca bateria
    // com o emitido. O prefixo "v1|" e fixo para o codigo nao mudar mais.
    // O que entra aqui depois nunca pode mudar: toda licenca ja emitida depende deste
    // codigo. Nao trocar o algoritmo sem migracao planejada.
    internal static class MachineIdentity
    {
        /// <summary>
        /// This prefix and the normalisation below are part of the hashed input. Changing any byte
        /// changes every machine code.
        /// </summary>
        private const string HashPrefix = "LORLETIA.ProjectAssistant/v1|";
        private const int CodeBytes = 10; // 10 bytes -> 20 chars hex

        public static string GetMachineCode()
        {
            string machineGuid = ReadMachineGuid();
            // Trim and lower-casing make the code independent of case and stray spaces in the
            // registry value.
            string normalized = HashPrefix + machineGuid.Trim().ToLowerInvariant();

            byte[] hash;
            using (var sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(normalized));
            }

            var builder = new StringBuilder();
            // Uses the first 10 hash bytes with a dash every 2 bytes: 5 groups of 4 hex, 24
            // characters, as "1A2B-3C4D-5E6F-7A8B-9C0D".
            for (int i = 0; i < CodeBytes; i++)
            {
                if (i > 0 && i % 2 == 0)
                {
                    builder.Append('-');
                }

                builder.Append(hash[i].ToString("X2"));
            }

            return builder.ToString();
        }

        private static string ReadMachineGuid()
        {
            // The 64-bit view is read even from a 32-bit process. On 32-bit Windows, .NET falls
            // back to the normal view.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey cryptographyKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                string machineGuid = cryptographyKey == null
                    ? null
                    : cryptographyKey.GetValue("MachineGuid") as string;

                // Throws rather than hashing an empty value, which would give every such computer
                // the same code.
                if (string.IsNullOrWhiteSpace(machineGuid))
                {
                    throw new InvalidOperationException(
                        "Não foi possível identificar este computador (MachineGuid ausente no registro do Windows).");
                }

                return machineGuid;
            }
        }
    }
}
