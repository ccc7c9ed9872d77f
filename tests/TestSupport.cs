using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.Domain.Ports;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>Stands for the message boxes: records every message and answers confirmations as told.</summary>
    public sealed class RecordingNotifier : IUserNotifier
    {
        public List<string> Messages { get; } = new List<string>();
        public bool ConfirmAnswer { get; set; } = true;

        public void ShowMessage(string message) { Messages.Add(message); }
        public void ShowSuccessMessage(string message) { Messages.Add(message); }
        public void ShowWarningMessage(string message) { Messages.Add(message); }
        public void ShowTimedSuccessMessage(string message, int secondsUntilAutoClose) { Messages.Add(message); }

        public bool Confirm(string message)
        {
            Messages.Add(message);
            return ConfirmAnswer;
        }
    }

    /// <summary>Stands for the user before the message boxes a job shows: reads each and closes it.</summary>
    public static class MessageBoxes
    {
        public static List<string> Answer(Action job)
        {
            var shown = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Mono's message box draws its text itself and keeps it in this field.
                        shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                job();
            }

            return shown;
        }
    }

    /// <summary>A copy of the stand-in's sample models in a new folder, opened in a new stand-in application.</summary>
    public sealed class SampleWorkspace : IDisposable
    {
        public SampleWorkspace()
        {
            Folder = Path.Combine(Path.GetTempPath(), "lorletia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");
            foreach (string file in Directory.GetFiles(samples))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }

            Environment.SetEnvironmentVariable("SW_TEMPLATES", Folder);
        }

        public string Folder { get; }
        public SldWorksApp App { get; } = new SldWorksApp();

        public string PathOf(string fileName)
        {
            return Path.Combine(Folder, fileName);
        }

        public ModelDoc2 Open(string fileName)
        {
            return App.OpenDocument(PathOf(fileName));
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
