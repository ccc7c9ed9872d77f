/*
 * Shows a modal information dialog with the system information icon and a wrapped message, which
 * closes itself after a given number of seconds or earlier on a click or on Escape, Enter or
 * Space. The static Show builds the form, sizes it to both the text and the title bar caption, and
 * runs it modally, owned by a raw window handle when one is given. The timer is created in the
 * constructor but started only in OnShown, so the countdown begins once the dialog is visible.
 * Disposing the form detaches and disposes that timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    internal sealed class AutoDismissMessageForm : Form
    {
        private const int MaxTextWidth = 320;
        private const int MinContentWidth = 190;
        private const int ContentMargin = 16;
        private const int TitleBarReserve = 72;
        private const int VerticalMargin = 20;
        private const int IconSize = 32;
        private const int MillisecondsPerSecond = 1000;

        private readonly Timer _autoCloseTimer;

        private AutoDismissMessageForm(string message, int secondsUntilAutoClose)
        {
            Text = SolidWorksUserNotifier.MessageTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Lets the form's KeyDown see key presses before the child controls get them, so the
            // dismiss keys work whichever control has focus.
            KeyPreview = true;
            BackColor = SystemColors.Window;

            var icon = new PictureBox();
            Bitmap iconImage = SystemIcons.Information.ToBitmap();
            icon.Image = iconImage;
            // Disposing the picture box leaves its image alone, so the bitmap goes with it here.
            icon.Disposed += (sender, e) => iconImage.Dispose();
            icon.SizeMode = PictureBoxSizeMode.StretchImage;
            icon.Size = new Size(IconSize, IconSize);

            var label = new Label();
            label.AutoSize = true;
            label.MaximumSize = new Size(MaxTextWidth, 0);
            label.Font = SystemFonts.MessageBoxFont;
            label.Text = message;

            Controls.Add(icon);
            Controls.Add(label);

            // Width covers margin, icon and wrapped text, with MinContentWidth as the floor; e.g.
            // a 100-pixel label gives 16+32+100=148, which is raised to 190.
            int contentWidth = Math.Max(MinContentWidth, ContentMargin + IconSize + label.PreferredWidth);
            int titleBarWidth = TextRenderer.MeasureText(Text, SystemFonts.CaptionFont).Width + TitleBarReserve;
            // IconSize is subtracted here because ClientSize adds it back, so the title text plus
            // TitleBarReserve alone sets the width when it is the widest part.
            contentWidth = Math.Max(contentWidth, titleBarWidth - IconSize);

            int contentHeight = Math.Max(IconSize, label.PreferredHeight);
            // Icon and label are each centred in the taller of the two; e.g. a 50-pixel label puts
            // the icon at 20+(50-32)/2=29.
            icon.Location = new Point(ContentMargin, VerticalMargin + (contentHeight - icon.Height) / 2);
            label.Location = new Point(
                ContentMargin + IconSize + ContentMargin,
                VerticalMargin + (contentHeight - label.PreferredHeight) / 2);
            // The label starts at 64 and ends at 64+w, while the client width is at least 80+w,
            // leaving at least 16 pixels to its right.
            ClientSize = new Size(contentWidth + IconSize, contentHeight + VerticalMargin * 2);

            Click += OnDismissClick;
            icon.Click += OnDismissClick;
            label.Click += OnDismissClick;
            KeyDown += OnKeyDown;

            _autoCloseTimer = new Timer();
            // Interval is in milliseconds, so 3 seconds gives 3000; a WinForms timer rejects an
            // interval below 1, so at least one second is needed.
            _autoCloseTimer.Interval = secondsUntilAutoClose * MillisecondsPerSecond;
            _autoCloseTimer.Tick += OnAutoCloseTick;
        }

        public static void Show(string message, int secondsUntilAutoClose, nint ownerHandle)
        {
            using (var form = new AutoDismissMessageForm(message, secondsUntilAutoClose))
            {
                // With no owner handle the dialog is centred on the screen and has no owner.
                if (ownerHandle == IntPtr.Zero)
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                    form.ShowDialog();
                    return;
                }

                form.StartPosition = FormStartPosition.CenterParent;
                // The wrapper lets ShowDialog take a native window as owner and centre the dialog
                // over it.
                form.ShowDialog(new OwnerWindow(ownerHandle));
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _autoCloseTimer.Start();
        }

        private void OnAutoCloseTick(object sender, EventArgs e)
        {
            // Stopping first keeps the tick from firing again while the form closes.
            _autoCloseTimer.Stop();
            Close();
        }

        private void OnDismissClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _autoCloseTimer != null)
            {
                _autoCloseTimer.Tick -= OnAutoCloseTick;
                _autoCloseTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Wraps a native handle as IWin32Window so it can be passed as a dialog owner.
        /// </summary>
        private sealed class OwnerWindow : IWin32Window
        {
            private readonly nint _handle;

            public OwnerWindow(nint handle)
            {
                _handle = handle;
            }

            public nint Handle => _handle;
        }
    }
}
