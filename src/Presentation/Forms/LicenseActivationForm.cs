/*
 * Modal dialog that shows this machine's code with a copy button, takes pasted license text and
 * hands it to the activate callback, which does the checking and saving. Show builds the form
 * around the stored license's status, runs it over an optional native owner and returns true only
 * after a pasted license came back valid. A rejected paste keeps the dialog open and shows a
 * status-specific message in red below the text box; Cancel, Escape or the close box return false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Services;

namespace LORLETIA.ProjectAssistant.Presentation.Forms
{
    // Tela de ativacao da licenca: mostra o codigo deste computador (para onde vai pedir a
    // licenca) e recebe o codigo assinado que a LORLETIA devolve. Sem licenca valida no
    // computador, o add-in nao libera o uso.
    internal sealed class LicenseActivationForm : Form
    {
        /// <summary>
        /// Shared by both status descriptions, since a set-back clock blocks the stored and the
        /// pasted license alike.
        /// </summary>
        private const string ClockTurnedBackMessage =
            "A data do Windows está atrasada em relação à última vez que o add-in foi usado neste computador. Corrija a data e abra o SolidWorks de novo.";

        private readonly string _machineCode;
        /// <summary>
        /// Called with the raw box text; the dialog closes only when it returns a valid result.
        /// </summary>
        private readonly Func<string, LicenseCheckResult> _activate;

        /// <summary>
        /// Created in BuildLayout; OnActivate reads the box and writes the label.
        /// </summary>
        private TextBox _licenseTextBox;
        private Label _errorLabel;

        /// <summary>
        /// Private, so callers go through Show, which creates and disposes the instance.
        /// </summary>
        private LicenseActivationForm(
            string machineCode,
            LicenseCheckResult storedLicense,
            Func<string, LicenseCheckResult> activate)
        {
            _machineCode = machineCode;
            _activate = activate;

            // A valid stored license means the dialog was opened to renew, so the wording drops
            // the note that the add-in stays unavailable.
            string explanation = storedLicense.IsValid
                ? "Envie o código abaixo para a LORLETIA e cole a licença nova que você receber."
                : "Sem licença, as abas do LORLETIA não aparecem no SolidWorks." +
                  " Envie o código abaixo para a LORLETIA e cole a licença que você receber.";

            BuildLayout(DescribeStoredLicense(storedLicense), explanation);
        }

        /// <summary>
        /// A zero ownerHandle centers the dialog on screen; any other handle is wrapped so the
        /// dialog is modal to and centered over that window.
        /// </summary>
        public static bool Show(
            string machineCode,
            LicenseCheckResult storedLicense,
            Func<string, LicenseCheckResult> activate,
            IntPtr ownerHandle)
        {
            using (var form = new LicenseActivationForm(machineCode, storedLicense, activate))
            {
                DialogResult result;
                if (ownerHandle == IntPtr.Zero)
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                    result = form.ShowDialog();
                }
                else
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    result = form.ShowDialog(new OwnerWindow(ownerHandle));
                }

                // Only OnActivate sets OK, after a valid result.
                return result == DialogResult.OK;
            }
        }

        private void BuildLayout(string statusMessage, string explanation)
        {
            Font messageFont = SystemFonts.MessageBoxFont;
            // Monospaced, one point above the message font, used for both the machine code and the
            // pasted license.
            var codeFont = new Font("Consolas", messageFont.Size + 1f);

            Text = "LORLETIA ProjectAssistant - Ativação da licença";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            Font = messageFont;
            // Scaling is off, so the client size and widths below are plain pixels.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(560, 390);
            BackColor = SystemColors.Control;

            Label statusLabel = CreateLabel(statusMessage, new Font(messageFont, FontStyle.Bold));
            Label explanationLabel = CreateLabel(explanation, messageFont);

            Label machineLabel = CreateLabel("Código deste computador:", messageFont);
            var machineCodeBox = new TextBox();
            // Read-only yet selectable; the Window back color keeps it looking like a normal input
            // box.
            machineCodeBox.ReadOnly = true;
            machineCodeBox.BackColor = SystemColors.Window;
            machineCodeBox.Font = codeFont;
            machineCodeBox.Text = _machineCode;
            machineCodeBox.Width = 260;

            var copyButton = new Button();
            copyButton.Text = "Copiar";
            copyButton.AutoSize = true;
            copyButton.Click += OnCopyMachineCode;

            // Keeps the code box and its copy button on one line without wrapping.
            var machineCodeRow = new FlowLayoutPanel();
            machineCodeRow.AutoSize = true;
            machineCodeRow.Dock = DockStyle.Fill;
            machineCodeRow.WrapContents = false;
            machineCodeRow.Margin = new Padding(0, 0, 0, 10);
            machineCodeRow.Controls.Add(machineCodeBox);
            machineCodeRow.Controls.Add(copyButton);

            Label licenseLabel = CreateLabel("Licença recebida:", messageFont);

            _licenseTextBox = new TextBox();
            _licenseTextBox.Multiline = true;
            _licenseTextBox.WordWrap = true;
            _licenseTextBox.ScrollBars = ScrollBars.Vertical;
            _licenseTextBox.Font = codeFont;
            _licenseTextBox.Dock = DockStyle.Fill;

            _errorLabel = CreateLabel(string.Empty, messageFont);
            _errorLabel.ForeColor = Color.FromArgb(176, 0, 32);

            var activateButton = new Button();
            activateButton.Text = "Ativar";
            activateButton.AutoSize = true;
            activateButton.Padding = new Padding(10, 2, 10, 2);
            activateButton.Click += OnActivate;

            var cancelButton = new Button();
            cancelButton.Text = "Cancelar";
            cancelButton.AutoSize = true;
            cancelButton.Padding = new Padding(10, 2, 10, 2);
            // This DialogResult closes the modal form with Cancel without any handler.
            cancelButton.DialogResult = DialogResult.Cancel;

            var buttonRow = new FlowLayoutPanel();
            buttonRow.AutoSize = true;
            buttonRow.Dock = DockStyle.Fill;
            // Right-to-left, so Cancel, added first, sits at the right edge and Ativar to its
            // left.
            buttonRow.FlowDirection = FlowDirection.RightToLeft;
            buttonRow.Controls.Add(cancelButton);
            buttonRow.Controls.Add(activateButton);

            // Single full-width column; each AddRow appends one row, so rows follow call order.
            var layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.Padding = new Padding(14, 12, 14, 10);
            layout.ColumnCount = 1;
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            AddRow(layout, statusLabel, SizeType.AutoSize);
            AddRow(layout, explanationLabel, SizeType.AutoSize);
            AddRow(layout, machineLabel, SizeType.AutoSize);
            AddRow(layout, machineCodeRow, SizeType.AutoSize);
            AddRow(layout, licenseLabel, SizeType.AutoSize);
            // The only percent row, so the license box takes all height left after the auto-sized
            // rows.
            AddRow(layout, _licenseTextBox, SizeType.Percent);
            AddRow(layout, _errorLabel, SizeType.AutoSize);
            AddRow(layout, buttonRow, SizeType.AutoSize);
            Controls.Add(layout);

            // Enter in the multiline box triggers Ativar since the box does not accept Return;
            // Escape cancels; the cursor starts in the license box.
            AcceptButton = activateButton;
            CancelButton = cancelButton;
            ActiveControl = _licenseTextBox;
        }

        private static Label CreateLabel(string text, Font font)
        {
            // The 530-pixel cap fits inside the 560-pixel client width minus the 14-pixel side
            // padding, so long text wraps instead of widening the label.
            return new Label
            {
                AutoSize = true,
                MaximumSize = new Size(530, 0),
                Font = font,
                Text = text,
                Margin = new Padding(0, 0, 0, 8)
            };
        }

        private static void AddRow(TableLayoutPanel layout, Control control, SizeType sizeType)
        {
            // RowCount grows first so the new row index is RowCount - 1; a Percent row takes 100
            // percent of the remaining height.
            layout.RowCount++;
            layout.RowStyles.Add(sizeType == SizeType.Percent
                ? new RowStyle(SizeType.Percent, 100f)
                : new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(control, 0, layout.RowCount - 1);
        }

        private void OnCopyMachineCode(object sender, EventArgs e)
        {
            // Copies the exact code shown, so the user can send it without retyping.
            Clipboard.SetText(_machineCode);
        }

        private void OnActivate(object sender, EventArgs e)
        {
            // The text goes through as typed, line breaks included.
            LicenseCheckResult result = _activate(_licenseTextBox.Text);
            if (result.IsValid)
            {
                // Setting DialogResult before Close makes ShowDialog return OK to Show.
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            // On failure the dialog stays open; the label is replaced on each attempt.
            _errorLabel.Text = DescribePastedLicense(result);
        }

        /// <summary>
        /// Bold status line for the license already stored; Missing and any other status fall
        /// through to the no-license-yet text.
        /// </summary>
        private static string DescribeStoredLicense(LicenseCheckResult result)
        {
            switch (result.Status)
            {
                case LicenseStatus.Valid:
                    // Valid and Expired results carry License, so ValidUntil can be read here.
                    return "A licença deste computador vale até " + FormatDate(result.License.ValidUntil) +
                           ". Cole abaixo a licença nova para renovar.";
                case LicenseStatus.Expired:
                    return "A licença deste computador venceu em " + FormatDate(result.License.ValidUntil) +
                           ". As licenças valem " + LicensePolicy.MaxValidityMonths + " meses; peça uma nova.";
                case LicenseStatus.ClockTurnedBack:
                    return ClockTurnedBackMessage;
                case LicenseStatus.OtherMachine:
                    return "A licença salva neste computador foi emitida para outro computador.";
                case LicenseStatus.UnknownKey:
                    return "A licença deste computador foi emitida com uma chave que não é mais aceita. Peça uma licença nova.";
                case LicenseStatus.Malformed:
                case LicenseStatus.InvalidSignature:
                    return "A licença salva neste computador não é válida.";
                default:
                    return "Este computador ainda não tem uma licença do LORLETIA ProjectAssistant.";
            }
        }

        /// <summary>
        /// Message for a rejected paste; OtherMachine shows the license's own code for comparison
        /// with the one above.
        /// </summary>
        private static string DescribePastedLicense(LicenseCheckResult result)
        {
            switch (result.Status)
            {
                case LicenseStatus.Missing:
                    return "Cole a licença no campo acima antes de ativar.";
                case LicenseStatus.Malformed:
                    return "Esse texto não é uma licença completa. Confira se copiou tudo, do \"LORLETIA2.\" do início até o fim.";
                case LicenseStatus.InvalidSignature:
                    return "Essa licença não é válida: foi alterada ou não foi emitida pela LORLETIA.";
                case LicenseStatus.OtherMachine:
                    return "Essa licença é de outro computador (código " + result.License.MachineCode +
                           "). Peça uma licença para o código acima.";
                case LicenseStatus.Expired:
                    return "Essa licença venceu em " + FormatDate(result.License.ValidUntil) + ".";
                case LicenseStatus.UnknownKey:
                    return "Essa licença foi emitida com uma chave que não é mais aceita. Peça uma licença nova.";
                case LicenseStatus.ClockTurnedBack:
                    return ClockTurnedBackMessage;
                default:
                    return "Não foi possível ativar essa licença.";
            }
        }

        /// <summary>
        /// Current culture with a day-month-year pattern; '/' becomes that culture's date
        /// separator.
        /// </summary>
        private static string FormatDate(DateTime date)
        {
            return date.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Wraps a raw native handle as IWin32Window so ShowDialog can take it as owner.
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
