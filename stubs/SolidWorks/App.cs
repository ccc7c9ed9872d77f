// Stand-in for the CAD system's application object (not the CAD system itself): it opens the plain XML
// model files of the stand-in (.SLDPRT, .SLDASM, .SLDDRW, .prtdot), keeps the open documents and the
// active one, and holds the application's preferences. Every change is printed as one line on stdout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SwConst;

namespace SldWorks
{
    /// <summary>Prints one line per change made through the stand-in's API, so a run can be read.</summary>
    public static class StubLog
    {
        public static void Write(string line)
        {
            Console.WriteLine("[cad] " + line);
        }
    }

    public partial interface ISldWorks
    {
        object ActiveDoc { get; }
        bool CommandInProgress { get; set; }
        bool UserControl { get; set; }
        ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings);
        object ActivateDoc2(string name, bool silent, ref int errors);
        object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors);
        void CloseDoc(string name);
        object NewDocument(string templateName, int paperSize, double width, double height);
        string GetDocumentTemplate(int mode, string templateName, int paperSize, double width, double height);
        int GetUserPreferenceIntegerValue(int userPreferenceValue);
        bool SetUserPreferenceIntegerValue(int userPreferenceValue, int value);
        string GetUserPreferenceStringValue(int userPreference);
        ICommandManager GetCommandManager(int cookie);
        bool SetAddinCallbackInfo2(int moduleHandle, object callbackTarget, int cookie);
        string GetCurrentLanguage();
        object IFrameObject();
    }

    /// <summary>The host's main window as the add-in sees it: only its handle.</summary>
    public class Frame
    {
        public IntPtr Handle { get; set; }

        public long GetHWndx64()
        {
            return Handle.ToInt64();
        }
    }

    public partial class SldWorksApp : ISldWorks
    {
        private readonly List<ModelDoc2> _documents = new List<ModelDoc2>();
        private readonly Dictionary<int, int> _integerPreferences = new Dictionary<int, int>();
        /// <summary>Models read only as components or references: loaded, but no window of their own to fall back to.</summary>
        private readonly HashSet<ModelDoc2> _referenceOnly = new HashSet<ModelDoc2>();
        private int _untitledCount;

        public CommandManager Commands { get; } = new CommandManager();
        public Frame FrameObject { get; } = new Frame();
        public object CallbackTarget { get; private set; }
        public IReadOnlyList<ModelDoc2> Documents => _documents;
        public object ActiveDoc { get; private set; }
        public bool CommandInProgress { get; set; }
        public bool UserControl { get; set; } = true;

        /// <summary>Opens a model file (or finds it open) and makes it the active document; null when it cannot be read.</summary>
        public ModelDoc2 OpenDocument(string path)
        {
            int errors = 0;
            int warnings = 0;
            return OpenDoc6(path, 0, 0, string.Empty, ref errors, ref warnings);
        }

        /// <summary>
        /// type, options and configuration are ignored and warnings is never set, whereas the host
        /// opens the file according to the given document type and configuration.
        /// </summary>
        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            string path = Paths.Full(fileName);
            ModelDoc2 doc = FindOpen(path);
            if (doc == null)
            {
                doc = LoadDocument(path, ref errors);
                if (doc == null)
                {
                    return null;
                }

                _documents.Add(doc);
                StubLog.Write("opened " + path);
            }

            _referenceOnly.Remove(doc);
            SetActive(doc);
            return doc;
        }

        /// <summary>Reads a model file without making it active; used for components and referenced models.</summary>
        internal ModelDoc2 GetOrLoad(string path)
        {
            path = Paths.Full(path);
            ModelDoc2 doc = FindOpen(path);
            if (doc != null)
            {
                return doc;
            }

            int errors = 0;
            doc = LoadDocument(path, ref errors);
            if (doc != null)
            {
                _documents.Add(doc);
                _referenceOnly.Add(doc);
            }

            return doc;
        }

        private ModelDoc2 LoadDocument(string path, ref int errors)
        {
            if (!File.Exists(path))
            {
                errors |= (int)swFileLoadError_e.swFileNotFoundError;
                return null;
            }

            XDocument xml;
            try
            {
                xml = XDocument.Load(path);
            }
            catch (Exception)
            {
                errors |= (int)swFileLoadError_e.swInvalidFileTypeError;
                return null;
            }

            ModelDoc2 doc = ModelDoc2.Create(this, xml.Root, path);
            if (doc == null)
            {
                errors |= (int)swFileLoadError_e.swInvalidFileTypeError;
                return null;
            }

            doc.ReadOnly = (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
            return doc;
        }

        private ModelDoc2 FindOpen(string nameOrPath)
        {
            return _documents.FirstOrDefault(d =>
                string.Equals(d.GetPathName(), Paths.Full(nameOrPath), StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.GetTitle(), nameOrPath, StringComparison.OrdinalIgnoreCase));
        }

        private void SetActive(ModelDoc2 doc)
        {
            if (!ReferenceEquals(ActiveDoc, doc))
            {
                ActiveDoc = doc;
                StubLog.Write("active document: " + (doc == null ? "none" : doc.GetTitle()));
            }
        }

        public object ActivateDoc2(string name, bool silent, ref int errors)
        {
            ModelDoc2 doc = FindOpen(name);
            if (doc == null)
            {
                errors = 1;
                return null;
            }

            SetActive(doc);
            return doc;
        }

        public object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors)
        {
            // useUserPreferences and option are ignored; in the host, option chooses whether the
            // document is rebuilt on activation.
            return ActivateDoc2(name, true, ref errors);
        }

        public void CloseDoc(string name)
        {
            ModelDoc2 doc = FindOpen(name);
            if (doc == null)
            {
                return;
            }

            _documents.Remove(doc);
            _referenceOnly.Remove(doc);
            StubLog.Write("closed " + doc.GetTitle());
            if (ReferenceEquals(ActiveDoc, doc))
            {
                SetActive(_documents.LastOrDefault(d => !_referenceOnly.Contains(d)));
            }
        }

        /// <summary>A new untitled document made from a template model file; it becomes active.</summary>
        public object NewDocument(string templateName, int paperSize, double width, double height)
        {
            if (!File.Exists(templateName))
            {
                return null;
            }

            XElement root = XDocument.Load(templateName).Root;
            ModelDoc2 doc = ModelDoc2.Create(this, root, null);
            if (doc == null)
            {
                return null;
            }

            _untitledCount++;
            doc.UntitledName = root.Name.LocalName == "part" ? "Part" + _untitledCount : "Document" + _untitledCount;
            _documents.Add(doc);
            StubLog.Write("new document " + doc.GetTitle() + " from " + templateName);
            SetActive(doc);
            return doc;
        }

        /// <summary>The default template of a document type: the first one in the templates folder.</summary>
        public string GetDocumentTemplate(int mode, string templateName, int paperSize, double width, double height)
        {
            // templateName, paperSize, width and height are ignored, and the result is simply the
            // first matching file by name in the templates folder.
            string folder = GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates);
            string extension = mode == (int)swDocumentTypes_e.swDocPART ? "*.prtdot" : mode == (int)swDocumentTypes_e.swDocASSEMBLY ? "*.asmdot" : "*.drwdot";
            return Directory.Exists(folder) ? Directory.GetFiles(folder, extension).OrderBy(f => f).FirstOrDefault() ?? string.Empty : string.Empty;
        }

        public int GetUserPreferenceIntegerValue(int userPreferenceValue)
        {
            int value;
            return _integerPreferences.TryGetValue(userPreferenceValue, out value) ? value : 0;
        }

        public bool SetUserPreferenceIntegerValue(int userPreferenceValue, int value)
        {
            _integerPreferences[userPreferenceValue] = value;
            StubLog.Write("preference " + userPreferenceValue + " = " + value);
            return true;
        }

        /// <summary>Template preferences come from the settings SW_PART_TEMPLATE and SW_TEMPLATES, else the stand-in's templates folder.</summary>
        public string GetUserPreferenceStringValue(int userPreference)
        {
            if (userPreference == (int)swUserPreferenceStringValue_e.swDefaultTemplatePart)
            {
                return Environment.GetEnvironmentVariable("SW_PART_TEMPLATE") ?? string.Empty;
            }

            if (userPreference == (int)swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates)
            {
                return Environment.GetEnvironmentVariable("SW_TEMPLATES")
                    ?? Path.Combine(Path.GetDirectoryName(typeof(SldWorksApp).Assembly.Location), "templates");
            }

            return string.Empty;
        }

        /// <summary>
        /// The cookie is ignored, and every call returns the same CommandManager.
        /// </summary>
        public ICommandManager GetCommandManager(int cookie)
        {
            return Commands;
        }

        public bool SetAddinCallbackInfo2(int moduleHandle, object callbackTarget, int cookie)
        {
            CallbackTarget = callbackTarget;
            return true;
        }

        /// <summary>The setting SW_LANGUAGE, English by default.</summary>
        public string GetCurrentLanguage()
        {
            string language = Environment.GetEnvironmentVariable("SW_LANGUAGE");
            return string.IsNullOrWhiteSpace(language) ? "English" : language;
        }

        public object IFrameObject()
        {
            return FrameObject;
        }
    }

    /// <summary>Paths in model files and from the add-in may use backslashes and be relative to a folder.</summary>
    internal static class Paths
    {
        public static string Full(string path, string baseFolder = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            path = path.Replace('\\', '/');
            if (!Path.IsPathRooted(path) && baseFolder != null)
            {
                path = Path.Combine(baseFolder, path);
            }

            return Path.GetFullPath(path);
        }
    }
}
