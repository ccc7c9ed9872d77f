// Stand-in for the CAD system's feature API on the XML model: features in order (<feature name type>),
// cut-list folders (type CutListFolder, attribute cutListType) holding <body> and <property> elements,
// and the part's own members (bodies, inserted parts, flat-pattern export). Changes print one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SldWorks
{
    public class Feature
    {
        private readonly ModelDoc2 _doc;

        internal Feature(ModelDoc2 doc, XElement element)
        {
            _doc = doc;
            Element = element;
        }

        internal XElement Element { get; }

        /// <summary>Renaming to a name another feature has, or to a blank name, throws.</summary>
        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set
            {
                if (string.IsNullOrWhiteSpace(value) || _doc.Features.Any(f => f != Element && (string)f.Attribute("name") == value))
                {
                    throw new InvalidOperationException("The name '" + value + "' is blank or already used.");
                }

                StubLog.Write(_doc.GetTitle() + ": renamed " + Name + " to " + value);
                Element.SetAttributeValue("name", value);
            }
        }

        public CustomPropertyManager CustomPropertyManager => new CustomPropertyManager(_doc, Element);

        public string GetTypeName2()
        {
            return (string)Element.Attribute("type") ?? string.Empty;
        }

        public Feature GetNextFeature()
        {
            XElement next = Element.ElementsAfterSelf("feature").FirstOrDefault();
            return next == null ? null : new Feature(_doc, next);
        }

        public object GetSpecificFeature2()
        {
            string type = GetTypeName2();
            return type == "CutListFolder" || type == "SolidBodyFolder" ? new BodyFolder(_doc, Element) : (object)this;
        }

        /// <summary>
        /// The mark argument is ignored and true is always returned; in the CAD API the mark tags
        /// the selected item for later calls, and false reports a selection that failed.
        /// </summary>
        public bool Select2(bool append, int mark)
        {
            _doc.Select(Element, append);
            return true;
        }
    }

    public class BodyFolder
    {
        private readonly ModelDoc2 _doc;
        private readonly XElement _element;

        internal BodyFolder(ModelDoc2 doc, XElement element)
        {
            _doc = doc;
            _element = element;
        }

        public int GetCutListType()
        {
            return (int?)_element.Attribute("cutListType") ?? 0;
        }

        /// <summary>The folder's bodies, or null when it holds none.</summary>
        public object GetBodies()
        {
            object[] bodies = _element.Elements("body").Select(b => (object)new Body2(_doc, b)).ToArray();
            return bodies.Length == 0 ? null : bodies;
        }

        public int GetBodyCount()
        {
            return _element.Elements("body").Count();
        }

        public bool GetAutomaticCutList()
        {
            return (bool?)_element.Attribute("automaticCutList") ?? true;
        }

        public bool SetAutomaticCutList(bool value)
        {
            _element.SetAttributeValue("automaticCutList", value ? "true" : "false");
            return true;
        }

        public bool GetAutomaticUpdate()
        {
            return (bool?)_element.Attribute("automaticUpdate") ?? true;
        }

        public bool SetAutomaticUpdate(bool value)
        {
            _element.SetAttributeValue("automaticUpdate", value ? "true" : "false");
            return true;
        }

        /// <summary>
        /// Only prints a line, and the folder's bodies and properties stay as they are, whereas the
        /// CAD system rebuilds the cut list.
        /// </summary>
        public bool UpdateCutList()
        {
            StubLog.Write(_doc.GetTitle() + ": cut list updated");
            return true;
        }
    }

    public class Body2
    {
        private readonly ModelDoc2 _doc;

        internal Body2(ModelDoc2 doc, XElement element)
        {
            _doc = doc;
            Element = element;
        }

        internal XElement Element { get; }
        internal ModelDoc2 Document => _doc;

        public string Name => (string)Element.Attribute("name");

        public bool Select2(bool append, SelectData data)
        {
            _doc.Select(Element, append);
            return true;
        }

        /// <summary>The features that made the body, named in its features attribute.</summary>
        public object GetFeatures()
        {
            string[] names = ((string)Element.Attribute("features") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return _doc.Features.Where(f => names.Contains((string)f.Attribute("name"))).Select(f => (object)new Feature(_doc, f)).ToArray();
        }
    }

    public partial class PartDoc : ModelDoc2
    {
        internal PartDoc(SldWorksApp app, XElement root, string path) : base(app, root, path)
        {
        }

        /// <summary>
        /// Both arguments are ignored, so every body element in the document comes back, including
        /// those in copied cut-list folders; the CAD system filters by body type and, when asked,
        /// by visibility.
        /// </summary>
        public object GetBodies2(int bodyType, bool visibleOnly)
        {
            return Root.Descendants("body").Select(b => (object)new Body2(this, b)).ToArray();
        }

        /// <summary>Inserts another part: a feature that refers to it, followed by copies of its cut-list folders.</summary>
        public Feature InsertPart3(string fileName, int options, string configurationName)
        {
            // The options and configurationName arguments are ignored here; the CAD system uses
            // them to choose what is brought in and from which configuration.
            string path = Paths.Full(fileName, Folder);
            if (!File.Exists(path))
            {
                return null;
            }

            XElement source = XDocument.Load(path).Root;
            Feature inserted = AddFeature(Path.GetFileNameWithoutExtension(path) + "-", "Stock");
            inserted.Element.SetAttributeValue("ref", path);
            inserted.Element.SetAttributeValue("stamp", File.GetLastWriteTimeUtc(path).Ticks);
            foreach (XElement folder in source.Elements("feature").Where(f => (string)f.Attribute("type") == "CutListFolder"))
            {
                Root.Add(new XElement(folder));
            }

            return inserted;
        }

        /// <summary>Writes the flat pattern of the selected body's sheet-metal folder as a plain file.</summary>
        public bool ExportToDWG2(string filePath, string modelName, int action, bool exportToSingleFile, object alignment, bool isXDirFlipped, bool isYDirFlipped, int sheetMetalOptions, object views)
        {
            // Of the arguments only filePath is read, and the file written is plain text rather
            // than the DWG or DXF drawing the CAD system writes; model name, action, alignment,
            // flips, sheet-metal options and views change nothing.
            XElement selected = Selection.FirstOrDefault();
            XElement folder = Root.Elements("feature").FirstOrDefault(f => f.Elements("body")
                .Any(b => ((string)b.Attribute("features") ?? string.Empty).Split(',').Contains((string)selected?.Attribute("name"))));
            if (folder == null)
            {
                return false;
            }

            _exportedFolder = folder;
            bool written = SaveTo(filePath) == 0;
            _exportedFolder = null;
            return written;
        }

        private XElement _exportedFolder;

        internal override string ExportContent(string extension)
        {
            return _exportedFolder == null
                ? "bodies: " + string.Join(", ", Root.Descendants("body").Select(b => (string)b.Attribute("name"))) + "\n"
                : "flat pattern of " + (string)_exportedFolder.Attribute("name") + ": "
                    + string.Join(", ", _exportedFolder.Elements("body").Select(b => (string)b.Attribute("name"))) + "\n";
        }
    }
}
