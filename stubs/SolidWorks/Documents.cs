// Stand-in for the CAD system's document API: a document is a plain XML model file whose root is
// <part>, <assembly> or <drawing>. Saving in the document's own type writes the model file; saving or
// exporting to another format (.igs, .pdf, .dwg, .dxf) writes a small plain file naming what was
// exported (the stand-in renders nothing). Every change is printed as one line on stdout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SwConst;

namespace SldWorks
{
    public interface IModelDoc2
    {
        int GetType();
        bool ShowNamedView2(string vName, int viewId);
        void ViewZoomtofit2();
        void GraphicsRedraw2();
    }

    public partial class ModelDoc2 : IModelDoc2
    {
        private static readonly string[] NativeExtensions = { ".sldprt", ".sldasm", ".slddrw", ".prtdot", ".asmdot", ".drwdot" };
        private bool _addToDb;

        internal ModelDoc2(SldWorksApp app, XElement root, string path)
        {
            App = app;
            Root = root;
            PathName = path;
            SelectionManager = new SelectionMgr(this);
            Extension = new ModelDocExtension(this);
            FeatureManager = new FeatureManager(this);
            Selection.AddRange(root.Descendants().Where(e => (bool?)e.Attribute("selected") == true));
        }

        internal static ModelDoc2 Create(SldWorksApp app, XElement root, string path)
        {
            switch (root.Name.LocalName)
            {
                case "part":
                    return new PartDoc(app, root, path);
                case "assembly":
                    return new AssemblyDoc(app, root, path);
                case "drawing":
                    return new DrawingDoc(app, root, path);
                default:
                    return null;
            }
        }

        internal SldWorksApp App { get; }
        /// <summary>The model as XML; the host shows it and selects its elements.</summary>
        public XElement Root { get; }
        /// <summary>Selected elements (bodies, components, drawing views, features), in selection order.</summary>
        public List<XElement> Selection { get; } = new List<XElement>();
        internal string PathName { get; private set; }
        internal string UntitledName { get; set; }
        internal bool ReadOnly { get; set; }
        internal string Folder => PathName == null ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(PathName);

        public SelectionMgr SelectionManager { get; }
        public SelectionMgr ISelectionManager => SelectionManager;
        public ModelDocExtension Extension { get; }
        public FeatureManager FeatureManager { get; }
        public ConfigurationManager ConfigurationManager { get; } = new ConfigurationManager();
        public object ActiveView { get; } = new ModelView();

        public new int GetType()
        {
            return this is PartDoc ? (int)swDocumentTypes_e.swDocPART
                : this is AssemblyDoc ? (int)swDocumentTypes_e.swDocASSEMBLY
                : (int)swDocumentTypes_e.swDocDRAWING;
        }

        public string GetPathName()
        {
            return PathName ?? string.Empty;
        }

        public string GetTitle()
        {
            return PathName == null ? UntitledName : Path.GetFileName(PathName);
        }

        public bool IsOpenedReadOnly()
        {
            return ReadOnly;
        }

        /// <summary>The sketch being edited: a model whose root names one in activeSketch.</summary>
        public object GetActiveSketch2()
        {
            return (string)Root.Attribute("activeSketch");
        }

        internal string Name => Path.GetFileNameWithoutExtension(GetTitle());

        internal IEnumerable<XElement> Features => Root.Elements("feature");

        internal object Wrap(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "feature":
                    return new Feature(this, element);
                case "body":
                    return new Body2(this, element);
                case "component":
                    return new Component2(this, element);
                case "view":
                    return new View(this, element);
                default:
                    return null;
            }
        }

        public Feature FirstFeature()
        {
            XElement first = Features.FirstOrDefault();
            return first == null ? null : new Feature(this, first);
        }

        public bool ShowNamedView2(string vName, int viewId)
        {
            Root.SetAttributeValue("view", vName);
            StubLog.Write(GetTitle() + ": view " + vName);
            return true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike the API, which zooms the model to fit the window.
        /// </summary>
        public void ViewZoomtofit2()
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas the API redraws the graphics area.
        /// </summary>
        public void GraphicsRedraw2()
        {
        }

        /// <summary>
        /// Rebuilds nothing and always reports success in this stub, whereas the API rebuilds the
        /// model.
        /// </summary>
        public bool EditRebuild3()
        {
            return true;
        }

        /// <summary>
        /// topOnly is ignored and nothing is rebuilt in this stub, whereas the API forces a rebuild
        /// of the model's features.
        /// </summary>
        public bool ForceRebuild3(bool topOnly)
        {
            return true;
        }

        public void ClearSelection2(bool all)
        {
            Selection.Clear();
        }

        public bool GetAddToDB()
        {
            return _addToDb;
        }

        public void SetAddToDB(bool setting)
        {
            _addToDb = setting;
        }

        /// <summary>
        /// Ignored in this stub, whereas the API uses it to set whether new sketch entities are
        /// displayed as they are added.
        /// </summary>
        public void SetDisplayWhenAdded(bool setting)
        {
        }

        public object GetActiveConfiguration()
        {
            return new Configuration(this);
        }

        internal void Select(XElement element, bool append)
        {
            if (!append)
            {
                Selection.Clear();
            }

            if (!Selection.Contains(element))
            {
                Selection.Add(element);
            }
        }

        public bool Save3(int options, ref int errors, ref int warnings)
        {
            if (PathName == null)
            {
                errors = 1;
                return false;
            }

            errors = SaveTo(PathName);
            return errors == 0;
        }

        public int SaveAs3(string newName, int saveAsVersion, int options)
        {
            return SaveTo(newName);
        }

        /// <summary>Writes the model file for the document's own types, else a plain export file; returns the error code.</summary>
        internal int SaveTo(string target)
        {
            string path = Paths.Full(target, Folder);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            try
            {
                if (NativeExtensions.Contains(extension))
                {
                    Root.Save(path);
                    PathName = path;
                    StubLog.Write("saved " + path);
                }
                else
                {
                    File.WriteAllText(path, "Stand-in export (nothing rendered)\nformat: " + extension.TrimStart('.')
                        + "\nsource: " + GetTitle() + "\n" + ExportContent(extension));
                    StubLog.Write("file written " + path);
                }

                return 0;
            }
            catch (Exception ex)
            {
                StubLog.Write("cannot write " + path + ": " + ex.Message);
                return 1;
            }
        }

        internal virtual string ExportContent(string extension)
        {
            return string.Empty;
        }

        internal static string Format(double value)
        {
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        internal static double Number(XElement element, string attribute, double fallback)
        {
            string text = (string)element.Attribute(attribute);
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }

    public class ModelDocExtension
    {
        private readonly ModelDoc2 _doc;

        internal ModelDocExtension(ModelDoc2 doc)
        {
            _doc = doc;
            CustomPropertyManager = new ConfigurationPropertyManagers(doc);
        }

        /// <summary>Document properties by configuration name; the stand-in has one set per document.</summary>
        public ConfigurationPropertyManagers CustomPropertyManager { get; }

        public bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings)
        {
            errors = _doc.SaveTo(name);
            return errors == 0;
        }

        public bool SetUserPreferenceInteger(int userPreferenceValue, int userPreferenceOption, int value)
        {
            SetPreference("preference", userPreferenceValue, value.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public bool SetUserPreferenceToggle(int userPreferenceValue, int userPreferenceOption, bool onFlag)
        {
            SetPreference("toggle", userPreferenceValue, onFlag ? "true" : "false");
            return true;
        }

        /// <summary>Integer preferences and toggles are kept apart (<preference id> and <toggle id>), as their ids overlap.</summary>
        private void SetPreference(string kind, int id, string value)
        {
            XElement preference = _doc.Root.Elements(kind).FirstOrDefault(p => (int?)p.Attribute("id") == id);
            if (preference == null)
            {
                preference = new XElement(kind, new XAttribute("id", id));
                _doc.Root.AddFirst(preference);
            }

            preference.SetAttributeValue("value", value);
            StubLog.Write(_doc.GetTitle() + ": " + kind + " " + id + " = " + value);
        }

        /// <summary>Deletes the selected features (with what they hold).</summary>
        public bool DeleteSelection2(int options)
        {
            List<XElement> selected = _doc.Selection.Where(e => e.Name.LocalName == "feature").ToList();
            foreach (XElement element in selected)
            {
                element.Remove();
                StubLog.Write(_doc.GetTitle() + ": feature deleted " + (string)element.Attribute("name"));
            }

            _doc.Selection.Clear();
            return selected.Count > 0;
        }

        /// <summary>Files the model refers to (inserted parts): path and read state, 0 when the file changed after insertion, 4 when it is missing, 1 when current.</summary>
        public int ListExternalFileReferences2(out object modelPathName, out object componentPathName, out object fileNames, out object saveFlags, out object readStates, out object configNames, out object saveNames, out object loadedConfigs, out object docTypes)
        {
            List<XElement> references = _doc.Features.Where(f => f.Attribute("ref") != null).ToList();
            modelPathName = _doc.GetPathName();
            componentPathName = string.Empty;
            fileNames = references.Select(f => Paths.Full((string)f.Attribute("ref"), _doc.Folder)).ToArray();
            readStates = references.Select(f => ReadState(f)).ToArray();
            saveFlags = configNames = saveNames = loadedConfigs = docTypes = null;
            return references.Count;
        }

        private int ReadState(XElement feature)
        {
            string path = Paths.Full((string)feature.Attribute("ref"), _doc.Folder);
            if (!File.Exists(path))
            {
                return 4;
            }

            long stamp = (long?)feature.Attribute("stamp") ?? 0;
            return File.GetLastWriteTimeUtc(path).Ticks > stamp ? 0 : 1;
        }

        public BalloonOptions CreateBalloonOptions()
        {
            return new BalloonOptions();
        }

        /// <summary>Adds a balloon to the drawing view whose edge is selected.</summary>
        public object InsertBOMBalloon2(BalloonOptions options)
        {
            XElement view = _doc.SelectedEdgeView;
            if (view == null)
            {
                return null;
            }

            int item = _doc.Root.Descendants("balloon").Count() + 1;
            var balloon = new XElement("balloon", new XAttribute("item", item), new XAttribute("style", options.Style));
            view.Add(balloon);
            StubLog.Write(_doc.GetTitle() + ": balloon " + item + " added to " + (string)view.Attribute("name"));
            return balloon;
        }
    }

    public class ConfigurationPropertyManagers
    {
        private readonly ModelDoc2 _doc;

        internal ConfigurationPropertyManagers(ModelDoc2 doc)
        {
            _doc = doc;
        }

        public CustomPropertyManager this[string configuration] => new CustomPropertyManager(_doc, _doc.Root);
    }

    public class FeatureManager
    {
        private readonly ModelDoc2 _doc;

        internal FeatureManager(ModelDoc2 doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Only stored in this stub, whereas in the API turning it off stops the FeatureManager
        /// design tree from updating until it is turned back on.
        /// </summary>
        public bool EnableFeatureTree { get; set; } = true;
        public bool EnableFeatureTreeWindow { get; set; } = true;

        /// <summary>
        /// Does nothing in this stub, whereas the API refreshes the FeatureManager design tree.
        /// </summary>
        public void UpdateFeatureTree()
        {
        }

        public object CreateDefinition(int type)
        {
            return type == (int)swFeatureNameID_e.swFmBoundingBox ? new BoundingBoxFeatureData() : null;
        }

        public Feature CreateFeature(object data)
        {
            if (!(data is BoundingBoxFeatureData))
            {
                return null;
            }

            return _doc.AddFeature("Bounding Box", "BoundingBox");
        }

        /// <summary>Keeps (true) or deletes (false) the selected bodies; the others are deleted (or kept).</summary>
        public Feature InsertDeleteBody2(bool keepBodies)
        {
            List<XElement> selected = _doc.Selection.Where(e => e.Name.LocalName == "body").ToList();
            if (selected.Count == 0)
            {
                return null;
            }

            foreach (XElement body in _doc.Root.Descendants("body").ToList())
            {
                if (selected.Contains(body) != keepBodies)
                {
                    body.Remove();
                    StubLog.Write(_doc.GetTitle() + ": body deleted " + (string)body.Attribute("name"));
                }
            }

            // A cut-list folder left without bodies leaves the cut list.
            foreach (XElement folder in _doc.Features.Where(f => (string)f.Attribute("type") == "CutListFolder" && !f.Elements("body").Any()).ToList())
            {
                folder.Remove();
                StubLog.Write(_doc.GetTitle() + ": empty cut-list folder removed " + (string)folder.Attribute("name"));
            }

            _doc.Selection.Clear();
            return _doc.AddFeature(keepBodies ? "Body-Delete/Keep" : "Body-Delete", "BodyDelete");
        }
    }

    public partial class ModelDoc2
    {
        internal XElement SelectedEdgeView { get; set; }

        internal Feature AddFeature(string baseName, string typeName)
        {
            int number = 1;
            while (Features.Any(f => (string)f.Attribute("name") == baseName + number))
            {
                number++;
            }

            var element = new XElement("feature", new XAttribute("name", baseName + number), new XAttribute("type", typeName));
            Root.Add(element);
            StubLog.Write(GetTitle() + ": feature added " + baseName + number + " (" + typeName + ")");
            return new Feature(this, element);
        }
    }

    public class ConfigurationManager
    {
        public bool EnableConfigurationTree { get; set; } = true;
    }

    public class Configuration
    {
        private readonly ModelDoc2 _doc;

        internal Configuration(ModelDoc2 doc)
        {
            _doc = doc;
        }

        /// <summary>The root of the component tree: its children are the assembly's components.</summary>
        public Component2 GetRootComponent3(bool resolve)
        {
            return _doc is AssemblyDoc ? new Component2(_doc, _doc.Root) : null;
        }
    }

    public class ModelView
    {
        /// <summary>
        /// Only stored in this stub, whereas in the API turning it off suspends graphics updates in
        /// the view.
        /// </summary>
        public bool EnableGraphicsUpdate { get; set; } = true;

        /// <summary>
        /// Does nothing in this stub, whereas the API zooms the view by the given factor.
        /// </summary>
        public void ZoomByFactor(double factor)
        {
        }
    }

    public class SelectData
    {
        public object View { get; set; }
    }

    public class SelectionMgr
    {
        private readonly ModelDoc2 _doc;

        internal SelectionMgr(ModelDoc2 doc)
        {
            _doc = doc;
        }

        public SelectData CreateSelectData()
        {
            return new SelectData();
        }

        /// <summary>
        /// mark is ignored and every selected element is counted; the API counts only selections
        /// with that mark unless mark is -1.
        /// </summary>
        public int GetSelectedObjectCount2(int mark)
        {
            return _doc.Selection.Count;
        }

        private XElement At(int index)
        {
            return index >= 1 && index <= _doc.Selection.Count ? _doc.Selection[index - 1] : null;
        }

        public int GetSelectedObjectType3(int index, int mark)
        {
            XElement element = At(index);
            switch (element?.Name.LocalName)
            {
                case "component":
                    return (int)swSelectType_e.swSelCOMPONENTS;
                case "view":
                    return (int)swSelectType_e.swSelDRAWINGVIEWS;
                case "body":
                    return (int)swSelectType_e.swSelSOLIDBODIES;
                case null:
                    return -1;
                default:
                    return 0;
            }
        }

        public object GetSelectedObject6(int index, int mark)
        {
            XElement element = At(index);
            return element == null ? null : _doc.Wrap(element);
        }

        public object GetSelectedObjectsComponent4(int index, int mark)
        {
            XElement element = At(index);
            return element != null && element.Name.LocalName == "component" ? new Component2(_doc, element) : null;
        }
    }

    /// <summary>Custom properties of a document or a cut-list folder. A value in double quotes is a link, resolved when read.</summary>
    public class CustomPropertyManager
    {
        private const string CutListItemNameLink = "SW-CutListItemName";
        private readonly ModelDoc2 _doc;
        private readonly XElement _owner;

        internal CustomPropertyManager(ModelDoc2 doc, XElement owner)
        {
            _doc = doc;
            _owner = owner;
        }

        private XElement Find(string name)
        {
            return _owner.Elements("property").FirstOrDefault(p => (string)p.Attribute("name") == name);
        }

        private string OwnerName => _owner.Name.LocalName == "feature" ? (string)_owner.Attribute("name") : _doc.Name;

        public string Get(string fieldName)
        {
            return (string)Find(fieldName)?.Attribute("value") ?? string.Empty;
        }

        public int Get6(string fieldName, bool useCached, out string valOut, out string resolvedValOut, out bool wasResolved, out bool linkToProperty)
        {
            XElement property = Find(fieldName);
            valOut = (string)property?.Attribute("value") ?? string.Empty;
            resolvedValOut = Resolve(valOut, 0);
            wasResolved = property != null;
            linkToProperty = valOut.Contains("\"");
            return property == null ? 1 : 0;
        }

        /// <summary>Each quoted name is replaced: the item name link by the folder's name, another property's name by its value, else by the name itself.</summary>
        private string Resolve(string value, int depth)
        {
            string[] parts = value.Split('"');
            for (int i = 1; i < parts.Length; i += 2)
            {
                string linked = parts[i];
                XElement target = Find(linked);
                parts[i] = linked == CutListItemNameLink ? OwnerName
                    : target != null && depth < 5 ? Resolve((string)target.Attribute("value") ?? string.Empty, depth + 1)
                    : linked;
            }

            return string.Concat(parts);
        }

        public int Add3(string fieldName, int fieldType, string fieldValue, int overwriteExisting)
        {
            XElement property = Find(fieldName);
            if (property != null && overwriteExisting == (int)swCustomPropertyAddOption_e.swCustomPropertyOnlyIfNew)
            {
                return 1;
            }

            property?.Remove();
            _owner.Add(new XElement("property", new XAttribute("name", fieldName), new XAttribute("value", fieldValue ?? string.Empty)));
            StubLog.Write(_doc.GetTitle() + ": " + OwnerName + " property " + fieldName + " = " + fieldValue);
            return 0;
        }

        public int Set2(string fieldName, string fieldValue)
        {
            XElement property = Find(fieldName);
            if (property == null)
            {
                return 1;
            }

            property.SetAttributeValue("value", fieldValue);
            StubLog.Write(_doc.GetTitle() + ": " + OwnerName + " property " + fieldName + " = " + fieldValue);
            return 0;
        }

        public int Delete2(string fieldName)
        {
            XElement property = Find(fieldName);
            if (property == null)
            {
                return 1;
            }

            property.Remove();
            StubLog.Write(_doc.GetTitle() + ": " + OwnerName + " property " + fieldName + " deleted");
            return 0;
        }
    }
}
