/*
 * Shows the near-expiry message box with the deadline and the machine code, and returns true when
 * the user answers Yes, meaning they want to activate a new license now. Deciding when to show it
 * and recording that it appeared are left to the caller.
 */
using System;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Domain.Services;

namespace LORLETIA.ProjectAssistant.Presentation.Forms
{
    // Aviso mostrado 1x por dia quando a licenca do computador esta perto de vencer.
    internal static class LicenseExpiryWarning
    {
        public static bool Show(string addinTitle, string machineCode, DateTime validUntil, IntPtr ownerHandle)
        {
            string message =
                "A licença do LORLETIA ProjectAssistant " + DescribeDeadline(validUntil) + "." +
                Environment.NewLine + Environment.NewLine +
                "Peça uma licença nova à LORLETIA informando o código deste computador: " + machineCode +
                Environment.NewLine + Environment.NewLine +
                "Já recebeu a licença nova e quer ativar agora?";

            // A zero handle shows an unowned box; any other handle is wrapped as the owner.
            DialogResult result = ownerHandle == IntPtr.Zero
                ? MessageBox.Show(message, addinTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                : MessageBox.Show(new OwnerWindow(ownerHandle), message, addinTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Zero or fewer days reads as today, one as tomorrow, otherwise the count, e.g. 5 gives
        /// "vence em 5 dias" followed by the date.
        /// </summary>
        private static string DescribeDeadline(DateTime validUntil)
        {
            int daysLeft = LicensePolicy.GetDaysLeft(validUntil, DateTime.Today);
            string date = validUntil.ToString("dd/MM/yyyy");
            if (daysLeft <= 0) return "vence hoje (" + date + ")";
            if (daysLeft == 1) return "vence amanhã (" + date + ")";
            return "vence em " + daysLeft + " dias (" + date + ")";
        }

        /// <summary>
        /// Same raw-handle owner wrapper as in the activation form.
        /// </summary>
        private sealed class OwnerWindow : IWin32Window
        {
            private readonly IntPtr _handle;

            public OwnerWindow(IntPtr handle)
            {
                _handle = handle;
            }

            public IntPtr Handle
            {
                get { return _handle; }
            }
        }
    }
}
