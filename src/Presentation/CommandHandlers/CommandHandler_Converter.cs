using System;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Localization;

namespace LORLETIA.ProjectAssistant.Presentation.CommandHandlers
{
    public class CommandHandler_Converter
    {
        public void OnOpenConverter()
        {
            try
            {
                // The form is modal and blocks until closed, then is disposed; open errors are
                // shown with the shared title.
                using (var form = new LORLETIA.ProjectAssistant.ConverterModule.Presentation.ConverterForm())
                {
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    Strings.Format("Converter.OpenError", ex.Message),
                    SolidWorksUserNotifier.MessageTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
