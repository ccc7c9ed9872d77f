/*
 * Shows user messages as Windows Forms message boxes, or a self-closing form for timed notices,
 * parented to the SolidWorks main window when its handle is found. The message-box methods all go
 * through one private Show, which picks the owner, the localized title and the default button; the
 * plain and success variants behave the same.
 */
using System;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    // Notifies the user through message boxes owned by the SolidWorks main window.
    public class SolidWorksUserNotifier : IUserNotifier
    {
        /// <summary>Title shown in every message dialog.</summary>
        public static string MessageTitle
        {
            // Read from localization on each access, so every dialog shows the title in the
            // current language.
            get { return Strings.Get("Message.Title"); }
        }

        private readonly ISldWorks _swApp;

        public SolidWorksUserNotifier(ISldWorks swApp)
        {
            _swApp = swApp;
        }

        public void ShowMessage(string message)
        {
            Show(message, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowSuccessMessage(string message)
        {
            Show(message, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowWarningMessage(string message)
        {
            Show(message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void ShowTimedSuccessMessage(string message, int secondsUntilAutoClose)
        {
            // A self-closing notice, owned by the SolidWorks window so it stays on top of it.
            AutoDismissMessageForm.Show(
                message,
                secondsUntilAutoClose,
                SolidWorksMainWindow.GetHandle(_swApp));
        }

        public bool Confirm(string message)
        {
            // Any result other than Yes, including No, returns false.
            return Show(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private DialogResult Show(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            IntPtr ownerHandle = SolidWorksMainWindow.GetHandle(_swApp);
            // A yes/no question defaults to No, as IUserNotifier.Confirm promises.
            MessageBoxDefaultButton defaultButton = buttons == MessageBoxButtons.YesNo
                ? MessageBoxDefaultButton.Button2
                : MessageBoxDefaultButton.Button1;
            // With no owner handle (zero) the box is shown unowned instead of being parented to an
            // invalid window.
            if (ownerHandle == IntPtr.Zero)
            {
                return MessageBox.Show(message, MessageTitle, buttons, icon, defaultButton);
            }

            return MessageBox.Show(new OwnerWindow(ownerHandle), message, MessageTitle, buttons, icon, defaultButton);
        }

        /// <summary>
        /// Wraps a raw window handle in IWin32Window, the type MessageBox.Show accepts as its
        /// owner.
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
