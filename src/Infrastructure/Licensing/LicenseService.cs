/*
 * Check strips whitespace, decodes against the embedded keys, then rejects a different machine
 * code, a clock set back from the last-seen date or a day past ValidUntil, in that order.
 * CheckStoredLicense checks the saved file and Activate saves pasted text only once it checks
 * valid; both then advance the last-seen date. ShouldWarnAboutExpiry and MarkExpiryWarningShown
 * share a per-user file holding the day the warning last appeared, so callers ask, show, then
 * mark. Date files are read and written best-effort, ignoring I/O and access errors.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Services;

namespace LORLETIA.ProjectAssistant.Infrastructure.Licensing
{
    // Arquivos de estado no escopo da maquina (ProgramData\LORLETIA\ProjectAssistant\), assim todos os
    // usuarios do computador compartilham a mesma licenca. O arquivo de aviso de vencimento fica
    // por usuario em LocalAppData para que cada usuario receba o seu aviso.
    internal sealed class LicenseService
    {
        private const string DateFormat = "yyyy-MM-dd";

        private static readonly string MachineFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LORLETIA", "ProjectAssistant");
        private static readonly string LicenseFilePath = Path.Combine(MachineFolder, "license.txt");
        private static readonly string LastSeenFilePath = Path.Combine(MachineFolder, "license.lastseen");
        private static readonly string ExpiryWarningFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORLETIA", "ProjectAssistant",
            "license-warning.txt");

        /// <summary>
        /// Set once; the constructor throws when MachineIdentity cannot read the machine GUID.
        /// </summary>
        public string MachineCode { get; }

        public LicenseService()
        {
            MachineCode = MachineIdentity.GetMachineCode();
        }

        public LicenseCheckResult CheckStoredLicense()
        {
            // No file reports Missing, the same status Decode gives empty text.
            if (!File.Exists(LicenseFilePath))
            {
                return new LicenseCheckResult(LicenseStatus.Missing, null);
            }

            // Read errors on an existing file are not caught here and reach the caller.
            LicenseCheckResult result = Check(File.ReadAllText(LicenseFilePath, Encoding.UTF8));
            if (result.IsValid)
            {
                RecordLastSeen();
            }

            return result;
        }

        public LicenseCheckResult Activate(string licenseText)
        {
            LicenseCheckResult result = Check(licenseText);
            if (result.IsValid)
            {
                Directory.CreateDirectory(MachineFolder);
                // The stored copy has whitespace removed and no BOM, and the last-seen date only
                // moves after the save succeeds.
                File.WriteAllText(LicenseFilePath, RemoveWhitespace(licenseText), new UTF8Encoding(false));
                RecordLastSeen();
            }

            return result;
        }

        // Aviso antecipado de vencimento: valid_until nos ultimos 15 dias.
        // No maximo 1x por dia por usuario.
        public bool ShouldWarnAboutExpiry(LicenseCheckResult storedLicense)
        {
            if (!storedLicense.IsValid)
            {
                return false;
            }

            // A valid result always carries License, so it cannot be null here.
            DateTime validUntil = storedLicense.License.ValidUntil;
            if (!LicensePolicy.ShouldWarnAboutExpiry(validUntil, DateTime.Today))
            {
                return false;
            }

            DateTime? lastWarningShownOn = ReadDate(ExpiryWarningFilePath);
            // Due when not yet shown today; a missing or unreadable file counts as never shown.
            return !lastWarningShownOn.HasValue || lastWarningShownOn.Value.Date != DateTime.Today;
        }

        public void MarkExpiryWarningShown()
        {
            WriteDate(ExpiryWarningFilePath, DateTime.Today);
        }

        private LicenseCheckResult Check(string licenseText)
        {
            LicenseCheckResult result = LicenseCodec.Decode(
                RemoveWhitespace(licenseText), LicensePublicKeys.All);
            if (!result.IsValid)
            {
                return result;
            }

            LicenseInfo license = result.License;

            // Ignores case, so a lowercase code still matches the uppercase hex from
            // MachineIdentity.
            if (!string.Equals(license.MachineCode, MachineCode, StringComparison.OrdinalIgnoreCase))
            {
                return new LicenseCheckResult(LicenseStatus.OtherMachine, license);
            }

            DateTime? lastSeenOn = ReadDate(LastSeenFilePath);
            // Skipped without a last-seen date. Example: last seen on day 10, today day 7 fails
            // since 7 is before 10 - 2 = 8; today day 8 passes.
            if (lastSeenOn.HasValue && LicensePolicy.IsClockTurnedBack(lastSeenOn.Value, DateTime.Today))
            {
                return new LicenseCheckResult(LicenseStatus.ClockTurnedBack, license);
            }

            // With ValidUntil as a plain date the license still works on that day; Expired starts
            // the day after.
            if (DateTime.Today > license.ValidUntil)
            {
                return new LicenseCheckResult(LicenseStatus.Expired, license);
            }

            return result;
        }

        // last-seen registra o dia em que o add-in foi usado pela ultima vez; usado para
        // detectar que o relogio da maquina foi atrasado. Maior data vista ganha:
        // usar o add-in de dias errados nao move a marca.
        private static void RecordLastSeen()
        {
            DateTime? recorded = ReadDate(LastSeenFilePath);
            // A missing or unreadable file is rewritten with today.
            if (!recorded.HasValue || DateTime.Today > recorded.Value.Date)
            {
                WriteDate(LastSeenFilePath, DateTime.Today);
            }
        }

        private static DateTime? ReadDate(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                DateTime date;
                // Surrounding whitespace is ignored; anything else that is not exactly the format
                // yields null.
                if (DateTime.TryParseExact(
                    File.ReadAllText(path).Trim(), DateFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return date;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return null;
        }

        /// <summary>
        /// Errors are swallowed, so a read-only folder leaves the stored date as it was.
        /// </summary>
        private static void WriteDate(string path, DateTime date)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, date.ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Removes every whitespace character, including line breaks from a wrapped paste, and
        /// turns null into empty, which Decode reports as Missing.
        /// </summary>
        private static string RemoveWhitespace(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(text.Length);
            foreach (char character in text)
            {
                if (!char.IsWhiteSpace(character))
                {
                    builder.Append(character);
                }
            }

            return builder.ToString();
        }
    }
}
