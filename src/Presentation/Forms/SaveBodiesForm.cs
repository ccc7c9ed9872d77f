/*
 * Shows a modal grid with one row per planned body: an editable part name beside its read-only
 * cut-list folder and body name, plus the target folder underneath. The constructor builds the
 * layout and then fills the grid, and only then does the host's row-selection callback begin
 * following the current row. Create commits any pending edit and validates the names row by row,
 * stopping at the first bad one to show its message and reopen that cell. When every name passes,
 * the dialog stores the renamed plan and closes with OK. Show returns that plan, or null for any
 * other result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Domain.Models;
using Strings = LORLETIA.ProjectAssistant.Localization.Strings;
using Win32OwnerWindow = System.Windows.Forms.IWin32Window;

namespace LORLETIA.ProjectAssistant.Presentation.Forms
{
    /// <summary>
    /// Lets the user edit every new part file name before any file is saved, showing each
    /// body's cut-list folder and body name alongside, plus the target folder. Modal.
    /// </summary>
    internal sealed class SaveBodiesForm : Form
    {
        /// <summary>
        /// Appended to each trimmed name only for the existing-file check and its message; the
        /// confirmed plan keeps the bare name, so "Bracket" is checked as "Bracket.SLDPRT".
        /// </summary>
        private const string PartExtension = ".SLDPRT";

        private readonly IReadOnlyList<SaveBodiesPlanItem> _items;
        /// <summary>
        /// Receives a file name with extension and answers whether it already exists; it is called
        /// only for names that pass the earlier checks.
        /// </summary>
        private readonly Func<string, bool> _partNameAlreadyExists;
        private DataGridView _grid;
        private Label _errorLabel;
        /// <summary>
        /// Stays null until OnConfirm succeeds; Show reads it only when the dialog result is OK.
        /// </summary>
        private IReadOnlyList<SaveBodiesPlanItem> _confirmedItems;
        // Raised with the current row index each time the grid selection moves, and once the
        // dialog closes, respectively.
        private readonly Action<int> _onRowSelected;
        private readonly Action _onClosed;
        // Set once the grid has been filled; selection changes before that are ignored.
        private bool _gridReady;

        private SaveBodiesForm(
            string componentName,
            string targetFolderPath,
            IReadOnlyList<SaveBodiesPlanItem> items,
            Func<string, bool> partNameAlreadyExists,
            Action<int> onRowSelected,
            Action onClosed)
        {
            _items = items;
            _partNameAlreadyExists = partNameAlreadyExists;
            _onRowSelected = onRowSelected;
            _onClosed = onClosed;
            // BuildLayout must run first because it creates _grid, which FillGrid fills and wires
            // up.
            BuildLayout(componentName, targetFolderPath);
            FillGrid();
        }

        /// <summary>
        /// Shows the dialog modally, parented to <paramref name="ownerHandle"/> when one is
        /// available; otherwise falls back to a plain screen-centered dialog. Returns the user's
        /// confirmed plan, or null if they cancelled.
        /// </summary>
        public static IReadOnlyList<SaveBodiesPlanItem> Show(
            string componentName,
            string targetFolderPath,
            IReadOnlyList<SaveBodiesPlanItem> items,
            Func<string, bool> partNameAlreadyExists,
            Action<int> onRowSelected,
            Action onClosed,
            IntPtr ownerHandle)
        {
            using (var form = new SaveBodiesForm(
                componentName, targetFolderPath, items, partNameAlreadyExists, onRowSelected, onClosed))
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


                // Cancel, Escape and the window's close box all end here, because only a fully
                // valid OnConfirm sets OK.
                if (result != DialogResult.OK)
                {
                    return null;
                }

                return form._confirmedItems;
            }
        }

        private void BuildLayout(string componentName, string targetFolderPath)
        {
            Font commonFont = SystemFonts.MessageBoxFont;

            Text = Strings.Get("SaveBodiesForm.Title");
            // A missing or unreadable icon leaves the form's default icon in place.
            Icon featureIcon = LoadFeatureIcon();
            if (featureIcon != null)
            {
                Icon = featureIcon;
            }

            // Resizable, with a minimum size, so longer paths and names can be seen by enlarging
            // the window.
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            Font = commonFont;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(700, 440);
            MinimumSize = new Size(560, 340);
            BackColor = SystemColors.Control;

            var sourcePartLabel = new Label
            {
                AutoSize = false,
                AutoEllipsis = true,
                Dock = DockStyle.Fill,
                Font = commonFont,
                TextAlign = ContentAlignment.MiddleLeft,
                Text = Strings.Format("SaveBodiesForm.SourcePart", componentName),
            };

            var sourcePartRow = new Panel
            {
                Dock = DockStyle.Top,
                Height = 36,
                Padding = new Padding(12, 8, 12, 4),
            };
            sourcePartRow.Controls.Add(sourcePartLabel);

            BuildGrid(commonFont);

            var gridHost = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12, 0, 12, 0),
            };
            gridHost.Controls.Add(_grid);

            // Added to its row before targetFolderLabel, so the label docks to the top and the
            // box fills the rest.
            var targetFolderBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Font = commonFont,
                ReadOnly = true,
                BackColor = SystemColors.Control,
                Text = targetFolderPath,
            };

            // The tooltip repeats the full folder path for when the box is too narrow to show it;
            // it is not a child control, so the form's Disposed event disposes it.
            var targetFolderTooltip = new ToolTip();
            targetFolderTooltip.SetToolTip(targetFolderBox, targetFolderPath);
            Disposed += (sender, e) => targetFolderTooltip.Dispose();

            var targetFolderLabel = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Top,
                Font = commonFont,
                Height = 20,
                Text = Strings.Get("SaveBodiesForm.TargetFolder"),
            };

            var targetFolderRow = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 56,
                Padding = new Padding(12, 8, 12, 4),
            };
            targetFolderRow.Controls.Add(targetFolderBox);
            targetFolderRow.Controls.Add(targetFolderLabel);

            _errorLabel = new Label
            {
                Dock = DockStyle.Bottom,
                Font = commonFont,
                Height = 32,
                Padding = new Padding(12, 6, 12, 0),
                ForeColor = Color.FromArgb(0xB0, 0x00, 0x20),
                Text = string.Empty,
            };

            var confirmButton = new Button
            {
                Font = commonFont,
                Text = Strings.Get("SaveBodiesForm.Create"),
                AutoSize = true,
                Padding = new Padding(10, 2, 10, 2),
            };
            confirmButton.Click += OnConfirm;

            var cancelButton = new Button
            {
                Font = commonFont,
                Text = Strings.Get("SaveBodiesForm.Cancel"),
                AutoSize = true,
                Padding = new Padding(10, 2, 10, 2),
                DialogResult = DialogResult.Cancel,
            };

            var buttonRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 46,
                Padding = new Padding(12, 8, 12, 8),
            };
            // Right-to-left flow: the first added button is the rightmost.
            buttonRow.Controls.Add(cancelButton);
            buttonRow.Controls.Add(confirmButton);

            // The control added last docks first: the source row takes the top, the buttons the
            // very bottom, then the error label above them and the target-folder row above that,
            // and the grid fills what remains.
            Controls.Add(gridHost);
            Controls.Add(targetFolderRow);
            Controls.Add(_errorLabel);
            Controls.Add(buttonRow);
            Controls.Add(sourcePartRow);

            // Only Cancel is bound to Escape; Create carries no DialogResult, so the dialog closes
            // with OK only through OnConfirm.
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Loads icon_assembly_save_bodies.ico from the Resources\Icons folder beside the
        /// assembly. Falls back to no icon at all if the file is missing or unreadable - never
        /// blocks the dialog itself from opening.
        /// </summary>
        private static Icon LoadFeatureIcon()
        {
            try
            {
                string iconPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Icons", "icon_assembly_save_bodies.ico");
                if (File.Exists(iconPath))
                {
                    // Returned to BuildLayout, which keeps the form's default icon when this gives
                    // null.
                    return new Icon(iconPath);
                }
            }
            catch (Exception)
            {
                // Cannot meaningfully fail the dialog over its own window icon; fall through to
                // no icon at all.
            }

            return null;
        }

        private void BuildGrid(Font commonFont)
        {
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                // Editing starts as soon as a cell receives focus.
                EditMode = DataGridViewEditMode.EditOnEnter,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.FixedSingle,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
            };

            _grid.DefaultCellStyle.Font = commonFont;
            _grid.ColumnHeadersDefaultCellStyle.Font = commonFont;

            var partNameColumn = new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.Get("SaveBodiesForm.PartNameColumn"),
                FillWeight = 40,
                // Plenty for any real part name.
                MaxInputLength = 200,
            };

            var folderColumn = new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.Get("SaveBodiesForm.FolderColumn"),
                FillWeight = 35,
                ReadOnly = true,
            };

            var bodyColumn = new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.Get("SaveBodiesForm.BodyColumn"),
                FillWeight = 25,
                ReadOnly = true,
            };

            _grid.Columns.Add(partNameColumn);
            _grid.Columns.Add(folderColumn);
            _grid.Columns.Add(bodyColumn);

            // The read-only columns are shaded like the dialog, so only the name column looks
            // editable.
            folderColumn.DefaultCellStyle.BackColor = SystemColors.Control;
            bodyColumn.DefaultCellStyle.BackColor = SystemColors.Control;
        }

        private void FillGrid()
        {
            foreach (SaveBodiesPlanItem item in _items)
            {
                // Cell order matches the column order, so OnConfirm finds the part name in
                // Cells[0].
                _grid.Rows.Add(item.PartName, item.CutListFolderName, item.BodyName);
            }

            // The flag is set and the handler attached only after all rows exist, so adding rows
            // raises no callbacks; the starting row is then reported once explicitly.
            _gridReady = true;
            _grid.SelectionChanged += OnGridSelectionChanged;
            RaiseRowSelected();
        }

        private void OnGridSelectionChanged(object sender, EventArgs e)
        {
            RaiseRowSelected();
        }

        private void RaiseRowSelected()
        {
            // Nothing is reported when no callback was given or no row is current, for example
            // when the plan is empty.
            if (!_gridReady || _onRowSelected == null || _grid.CurrentRow == null)
            {
                return;
            }

            // Passes the grid's row index of the current cell's row.
            _onRowSelected(_grid.CurrentRow.Index);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Runs on every close, confirmed or cancelled, after the base handlers.
            base.OnFormClosed(e);
            if (_onClosed != null)
            {
                _onClosed();
            }
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            // Commit any cell still mid-edit before reading its value.
            _grid.EndEdit();

            var confirmed = new List<SaveBodiesPlanItem>();
            // Repeats are found case-insensitively, so "Bracket" followed by "BRACKET" is rejected
            // as a repeat.
            var seenNames = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < _items.Count; i++)
            {
                DataGridViewRow row = _grid.Rows[i];
                // An empty cell's null value becomes an empty string, and trimming means "
                // Bracket " is both validated and saved as "Bracket".
                string partName = Convert.ToString(row.Cells[0].Value) ?? string.Empty;
                partName = partName.Trim();

                // Stops at the first failing row; nothing is stored, so the dialog stays open with
                // no plan recorded.
                string error = ValidatePartName(partName, seenNames);
                if (error != null)
                {
                    ShowError(i, error);
                    return;
                }

                // Only accepted names are recorded, so a repeat is reported at its second
                // occurrence, not its first.
                seenNames.Add(partName);
                // Item i is paired with grid row i and gets a copy carrying the edited name.
                confirmed.Add(_items[i].WithPartName(partName));
            }

            _confirmedItems = confirmed;
            // DialogResult is set before Close so that Show sees OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Checks run in a fixed order (blank, invalid characters, repeated within the dialog,
        /// already existing as a file) and the first failure's localized message is returned; null
        /// means the name is accepted.
        /// </summary>
        private string ValidatePartName(string partName, System.Collections.Generic.HashSet<string> seenNames)
        {
            if (string.IsNullOrWhiteSpace(partName))
            {
                return Strings.Get("SaveBodiesForm.NameBlank");
            }

            // Rejects any character the platform forbids in a file name, such as the slash in
            // "A/B".
            if (partName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return Strings.Get("SaveBodiesForm.NameInvalid");
            }

            if (seenNames.Contains(partName))
            {
                return Strings.Format("SaveBodiesForm.NameRepeated", partName);
            }

            // For "Bracket" this asks about "Bracket.SLDPRT" and, if it exists, names that full
            // file in the message.
            if (_partNameAlreadyExists(partName + PartExtension))
            {
                return Strings.Format("SaveBodiesForm.NameExists", partName + PartExtension);
            }

            return null;
        }

        private void ShowError(int rowIndex, string message)
        {
            _errorLabel.Text = message;
            // Moves to the failing row's name cell and opens it for editing with its text
            // selected, ready to retype.
            _grid.CurrentCell = _grid.Rows[rowIndex].Cells[0];
            // The message in the error label is not cleared by a later successful edit; it is
            // replaced only by the next error.
            _grid.BeginEdit(true);
        }

        /// <summary>
        /// Wraps the host's raw window handle so it can own the dialog.
        /// </summary>
        private sealed class OwnerWindow : Win32OwnerWindow
        {
            private readonly IntPtr _handle;

            /// <summary>
            /// Only the raw handle is kept, so ShowDialog can use the host window as owner without
            /// a managed form for it.
            /// </summary>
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
