using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;
using Win32OwnerWindow = System.Windows.Forms.IWin32Window;

namespace LORLETIA.ProjectAssistant.Presentation.Forms
{
    /// <summary>
    /// Builds the localized details dialog for the active file: a header with an icon, the
    /// file's name and a kind/size line, one row per fact (read-only text boxes so the value
    /// stays selectable and copyable), and a footer with open-folder, copy-path and close actions.
    /// </summary>
    internal sealed class FileInfoForm : Form
    {
        // Cell of the icon strip shown in the header.
        private const int FileInfoIconStripIndex = 5;

        private const int HeaderIconSize = 48;

        // Side padding around dialog content.
        private const int SideMargin = 20;

        private static readonly Color HeaderBackColor = SystemColors.Window;
        private static readonly Color CaptionColor = Color.FromArgb(0x69, 0x69, 0x69);
        private static readonly Color SeparatorColor = Color.FromArgb(0xDE, 0xDE, 0xDE);

        // How long the copy-path button shows its copied confirmation.
        private const int CopiedFeedbackMilliseconds = 1500;

        private readonly ActiveDocumentInfo _document;
        private readonly Action<string> _openFolder;

        private Button _copyPathButton;
        private Timer _copiedFeedbackTimer;

        private FileInfoForm(ActiveDocumentInfo document, Action<string> openFolder)
        {
            _document = document;
            _openFolder = openFolder;
            BuildLayout();
        }

        /// <summary>
        /// Shows the dialog modally, parented to <paramref name="ownerHandle"/> when one is
        /// available; otherwise falls back to a plain screen-centered dialog.
        /// </summary>
        public static void Show(ActiveDocumentInfo document, Action<string> openFolder, IntPtr ownerHandle)
        {
            using (var form = new FileInfoForm(document, openFolder))
            {
                // With no host handle there is no parent to centre on, so the dialog centres on
                // the screen.
                if (ownerHandle == IntPtr.Zero)
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                    form.ShowDialog();
                    return;
                }

                form.StartPosition = FormStartPosition.CenterParent;
                // The host window owns the dialog, so it stays above the host and centres on it.
                form.ShowDialog(new OwnerWindow(ownerHandle));
            }
        }

        private void BuildLayout()
        {
            Font commonFont = SystemFonts.MessageBoxFont;

            Text = SolidWorksUserNotifier.MessageTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = commonFont;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = SystemColors.Control;
            ClientSize = new Size(640, 290);

            // This is null when the file is missing or unreadable. The size, modified and created
            // details are then left out, not shown as blanks.
            FileInfo fileInfo = ReadFileInfo(_document.FilePath);

            // Dock order matters: the control added last docks first, so the header lands at the
            // very top with its separator beneath it, the button row takes the bottom, and the
            // details fill what remains.
            Panel header = BuildHeader(commonFont, fileInfo);
            var separator = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = SeparatorColor };
            TableLayoutPanel details = BuildDetails(commonFont, fileInfo);
            FlowLayoutPanel buttonRow = BuildButtons(commonFont);

            Controls.Add(details);
            Controls.Add(buttonRow);
            Controls.Add(separator);
            Controls.Add(header);
        }

        private Panel BuildHeader(Font commonFont, FileInfo fileInfo)
        {
            var header = new Panel
            {
                Dock = DockStyle.Top,
                Height = 84,
                BackColor = HeaderBackColor,
            };

            Image headerIcon = LoadFileInfoIcon();
            var icon = new PictureBox
            {
                Size = new Size(HeaderIconSize, HeaderIconSize),
                Location = new Point(SideMargin, (header.Height - HeaderIconSize) / 2),
                SizeMode = PictureBoxSizeMode.Zoom,
                Image = headerIcon,
            };
            // The header bitmap is the dialog's own, so it is disposed with the picture box.
            icon.Disposed += (sender, e) => headerIcon?.Dispose();

            // Text starts 14 pixels right of the icon: 20 + 48 + 14 = 82.
            int textLeft = SideMargin + HeaderIconSize + 14;

            var nameLabel = new Label
            {
                AutoSize = false,
                AutoEllipsis = true,
                Font = new Font(commonFont.FontFamily, commonFont.Size + 4F, FontStyle.Bold),
                Text = Path.GetFileName(_document.FilePath),
                Location = new Point(textLeft, 18),
                Size = new Size(ClientSize.Width - textLeft - SideMargin, 28),
            };

            var kindLabel = new Label
            {
                AutoSize = false,
                AutoEllipsis = true,
                Font = commonFont,
                ForeColor = CaptionColor,
                Text = fileInfo == null
                    ? Localization.Strings.Get("FileInfo.Kind")
                    : Localization.Strings.Get("FileInfo.Kind") + "  \u00B7  " + FormatSize(fileInfo.Length),
                Location = new Point(textLeft, 48),
                Size = new Size(ClientSize.Width - textLeft - SideMargin, 20),
            };

            header.Controls.Add(icon);
            header.Controls.Add(nameLabel);
            header.Controls.Add(kindLabel);
            return header;
        }

        private TableLayoutPanel BuildDetails(Font commonFont, FileInfo fileInfo)
        {
            var table = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(17, 14, SideMargin, 6),
                ColumnCount = 2,
            };

            // A fixed caption column, then a value column taking the remaining width.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 124));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            var rows = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            rows.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                Localization.Strings.Get("FileInfo.Name"), _document.FileNameWithoutExtension));
            rows.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                Localization.Strings.Get("FileInfo.Folder"), _document.FolderPath));
            rows.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                Localization.Strings.Get("FileInfo.FullPath"), _document.FilePath));
            if (fileInfo != null)
            {
                rows.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                    Localization.Strings.Get("FileInfo.Modified"), FormatDate(fileInfo.LastWriteTime)));
                rows.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                    Localization.Strings.Get("FileInfo.Created"), FormatDate(fileInfo.CreationTime)));
            }

            // There is one extra row for the trailing filler row added after the loop.
            table.RowCount = rows.Count + 1;
            // Fixed-height detail rows, then a final Percent row absorbing the leftover height.
            for (int i = 0; i < rows.Count; i++)
            {
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26));
                AddDetailRow(table, commonFont, i, rows[i].Key, rows[i].Value);
            }

            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            return table;
        }

        private static void AddDetailRow(
            TableLayoutPanel table, Font commonFont, int rowIndex, string caption, string value)
        {
            var captionLabel = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = commonFont,
                ForeColor = CaptionColor,
                Text = caption,
            };

            // Read-only, borderless and tinted like the dialog, so the value stays selectable and
            // copyable without looking like an input box; TabStop off keeps TAB on the buttons.
            var valueBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(3, 6, 3, 3),
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                BackColor = SystemColors.Control,
                TabStop = false,
                Font = commonFont,
                Text = value,
            };

            table.Controls.Add(captionLabel, 0, rowIndex);
            table.Controls.Add(valueBox, 1, rowIndex);
        }

        private FlowLayoutPanel BuildButtons(Font commonFont)
        {
            var close = CreateButton(commonFont, Localization.Strings.Get("FileInfo.Close"));
            close.DialogResult = DialogResult.Cancel;

            _copyPathButton = CreateButton(commonFont, Localization.Strings.Get("FileInfo.CopyPath"));
            _copyPathButton.Click += OnCopyPath;

            var openFolder = CreateButton(commonFont, Localization.Strings.Get("FileInfo.OpenFolder"));
            openFolder.Click += OnOpenFolder;

            var row = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 50,
                Padding = new Padding(SideMargin - 3, 8, SideMargin - 3, 8),
            };
            // The panel flows right to left, so Close ends up rightmost and Open Folder leftmost.
            row.Controls.Add(close);
            row.Controls.Add(_copyPathButton);
            row.Controls.Add(openFolder);

            // Close is both Accept and Cancel, so Enter and Esc both just dismiss the dialog.
            AcceptButton = close;
            CancelButton = close;

            return row;
        }

        private static Button CreateButton(Font commonFont, string caption)
        {
            return new Button
            {
                Font = commonFont,
                Text = caption,
                MinimumSize = new Size(96, 28),
                AutoSize = true,
                Padding = new Padding(8, 0, 8, 0),
            };
        }

        private void OnOpenFolder(object sender, EventArgs e)
        {
            try
            {
                if (_openFolder != null)
                {
                    _openFolder(_document.FolderPath);
                }
            }
            catch (Exception)
            {
                // Cannot alert meaningfully from within this dialog; it stays open so the user
                // can still copy the file's path instead.
            }
        }

        private void OnCopyPath(object sender, EventArgs e)
        {
            try
            {
                Clipboard.SetText(_document.FilePath);
            }
            catch (Exception)
            {
                // Clipboard access can be transiently locked by other processes; failing to copy
                // is not worth blocking the dialog itself.
                return;
            }

            _copyPathButton.Text = Localization.Strings.Get("FileInfo.Copied");
            // A single timer is created lazily and reused for every copy.
            if (_copiedFeedbackTimer == null)
            {
                _copiedFeedbackTimer = new Timer { Interval = CopiedFeedbackMilliseconds };
                _copiedFeedbackTimer.Tick += OnCopiedFeedbackTick;
            }

            // Restarting the timer on each copy makes the full 1.5 seconds count from the latest
            // click.
            _copiedFeedbackTimer.Stop();
            _copiedFeedbackTimer.Start();
        }

        private void OnCopiedFeedbackTick(object sender, EventArgs e)
        {
            _copiedFeedbackTimer.Stop();
            _copyPathButton.Text = Localization.Strings.Get("FileInfo.CopyPath");
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is not in the Controls collection, so the form must dispose of it itself.
            if (disposing && _copiedFeedbackTimer != null)
            {
                _copiedFeedbackTimer.Tick -= OnCopiedFeedbackTick;
                _copiedFeedbackTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        private static FileInfo ReadFileInfo(string filePath)
        {
            try
            {
                var info = new FileInfo(filePath);
                // A path that does not exist yields null, the same as a read failure.
                return info.Exists ? info : null;
            }
            catch (Exception)
            {
                // Failing to read the extra detail should not block the dialog from showing the rest.
                return null;
            }
        }

        private static string FormatSize(long bytes)
        {
            // Below 1024 the size is shown as exact bytes. Above that it is shown to one decimal
            // with an invariant '.' separator, e.g. 1536 gives "1.5 KB".
            if (bytes < 1024L)
            {
                return bytes + " bytes";
            }

            if (bytes < 1024L * 1024L)
            {
                return (bytes / 1024.0).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " KB";
            }

            return (bytes / (1024.0 * 1024.0)).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)
                + " MB";
        }

        private static System.Globalization.CultureInfo LanguageCulture()
        {
            // An unrecognized language code falls back to the invariant culture rather than
            // throwing, so it cannot crash the details dialog.
            try
            {
                return System.Globalization.CultureInfo.GetCultureInfo(Strings.CurrentLanguageCode);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        private static string FormatDate(DateTime date)
        {
            return date.ToString(Strings.Get("FileInfo.DateFormat"), LanguageCulture());
        }

        /// <summary>
        /// Loads the icon_96 strip cell at <see cref="FileInfoIconStripIndex"/>, scaled to
        /// <see cref="HeaderIconSize"/>. Returns null (icon left blank, dialog still usable) if
        /// the strip is missing, unreadable, or the cell lies outside the strip's bounds.
        /// </summary>
        private static Image LoadFileInfoIcon()
        {
            try
            {
                string iconsDirectory = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Icons");
                string stripPath = Path.Combine(iconsDirectory, "icon_96.png");
                if (!File.Exists(stripPath))
                {
                    return null;
                }

                // The strip file is released once the cell has been copied into its own bitmap,
                // which the caller then owns.
                using (Image strip = Image.FromFile(stripPath))
                {
                    // The strip is taken as a row of square cells as tall as the strip itself. The
                    // cell at index 5 starts at x = 5 × height.
                    int sourceSize = strip.Height;
                    var source = new Rectangle(FileInfoIconStripIndex * sourceSize, 0, sourceSize, sourceSize);
                    // This returns null rather than drawing a cell that falls partly outside the
                    // strip.
                    if (source.Right > strip.Width)
                    {
                        return null;
                    }

                    var upscaled = new Bitmap(HeaderIconSize, HeaderIconSize);
                    using (Graphics graphics = Graphics.FromImage(upscaled))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.DrawImage(
                            strip,
                            new Rectangle(0, 0, HeaderIconSize, HeaderIconSize),
                            source,
                            GraphicsUnit.Pixel);
                    }

                    return upscaled;
                }
            }
            catch (Exception)
            {
                // An image that exists but cannot be read leaves the icon blank; the dialog is
                // still fully usable without it.
                return null;
            }
        }

        /// <summary>
        /// Wraps the host's raw window handle so it can own the dialog.
        /// </summary>
        private sealed class OwnerWindow : Win32OwnerWindow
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
