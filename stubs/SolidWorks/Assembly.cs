// Stand-in for the CAD system's assembly API on the XML model: <component name path suppression hidden
// fixed transform>, where a sub-assembly's children come from its own model file. Changes print one line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SwConst;

namespace SldWorks
{
    /// <summary>A 4x4 placement as the 16 numbers of ArrayData (rotation 3x3, translation, scale, unused).</summary>
    public class MathTransform
    {
        public object ArrayData { get; set; }
    }

    public class Component2
    {
        private static readonly double[] Identity = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
        internal readonly ModelDoc2 _owner;
        private readonly XElement _element;

        internal Component2(ModelDoc2 owner, XElement element)
        {
            _owner = owner;
            _element = element;
        }

        public string Name2 => (string)_element.Attribute("name") ?? string.Empty;

        private bool IsRoot => _element == _owner.Root;

        public string GetPathName()
        {
            return IsRoot ? _owner.GetPathName() : Paths.Full((string)_element.Attribute("path"), _owner.Folder);
        }

        public int GetSuppression()
        {
            return (int?)_element.Attribute("suppression") ?? (int)swComponentSuppressionState_e.swComponentFullyResolved;
        }

        public int GetSuppression2()
        {
            return GetSuppression();
        }

        public bool IsHidden(bool considerSuppressed)
        {
            return ((bool?)_element.Attribute("hidden") ?? false) || (considerSuppressed && GetSuppression() == 0);
        }

        /// <summary>The top-level components for the root; a sub-assembly's components from its model file.</summary>
        public object GetChildren()
        {
            ModelDoc2 doc = IsRoot ? _owner : GetPathName().EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase) ? _owner.App.GetOrLoad(GetPathName()) : null;
            return doc == null ? new object[0] : doc.Root.Elements("component").Select(c => (object)new Component2(doc, c)).ToArray();
        }

        /// <summary>The component's model, or null while it is suppressed or lightweight.</summary>
        public object GetModelDoc2()
        {
            int state = GetSuppression();
            return state == (int)swComponentSuppressionState_e.swComponentFullyResolved ? _owner.App.GetOrLoad(GetPathName()) : null;
        }

        /// <summary>The part's bodies as seen in the assembly: selecting one selects it in the assembly.</summary>
        public object GetBodies2(int bodyType)
        {
            // bodyType is ignored and every body of the part is returned, whereas the host returns
            // only the bodies of the requested type.
            var part = GetModelDoc2() as PartDoc;
            return part?.Root.Descendants("body").Select(b => (object)new Body2(_owner, b)).ToArray();
        }

        /// <summary>
        /// data and showPopup are ignored, and the call always reports success.
        /// </summary>
        public bool Select4(bool append, SelectData data, bool showPopup)
        {
            _owner.Select(_element, append);
            return true;
        }

        internal bool Fixed
        {
            get { return (bool?)_element.Attribute("fixed") ?? false; }
            set { _element.SetAttributeValue("fixed", value ? "true" : "false"); }
        }

        internal void SetSuppression(int state)
        {
            _element.SetAttributeValue("suppression", state);
        }

        public MathTransform Transform2
        {
            get
            {
                string text = (string)_element.Attribute("transform");
                double[] data = text == null ? (double[])Identity.Clone()
                    : text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return new MathTransform { ArrayData = data };
            }
            set
            {
                double[] data = (double[])value.ArrayData;
                string text = string.Join(" ", data.Select(ModelDoc2.Format));
                _element.SetAttributeValue("transform", text);
                StubLog.Write(_owner.GetTitle() + ": component " + Name2 + " moved to " + string.Join(" ", data.Skip(9).Take(3).Select(ModelDoc2.Format)));
            }
        }
    }

    public partial class AssemblyDoc : ModelDoc2
    {
        internal AssemblyDoc(SldWorksApp app, XElement root, string path) : base(app, root, path)
        {
        }

        /// <summary>Fixes the selected components where they stand.</summary>
        public void FixComponent()
        {
            foreach (XElement element in Selection.Where(e => e.Name.LocalName == "component"))
            {
                new Component2(this, element).Fixed = true;
                StubLog.Write(GetTitle() + ": component " + (string)element.Attribute("name") + " fixed");
            }
        }

        public bool EditRebuild()
        {
            // Returns true without rebuilding anything, whereas the host rebuilds the assembly.
            return true;
        }

        /// <summary>Resolves every lightweight component, in sub-assemblies too.</summary>
        public int ResolveAllLightWeightComponents(bool warnUser)
        {
            // warnUser is ignored, and 0 is always returned.
            ResolveAll(this);
            return 0;
        }

        private static void ResolveAll(ModelDoc2 doc)
        {
            foreach (Component2 component in new Component2(doc, doc.Root).GetChildren() as object[])
            {
                int state = component.GetSuppression();
                if (state == (int)swComponentSuppressionState_e.swComponentLightweight || state == (int)swComponentSuppressionState_e.swComponentFullyLightweight)
                {
                    component.SetSuppression((int)swComponentSuppressionState_e.swComponentFullyResolved);
                    StubLog.Write(doc.GetTitle() + ": component " + component.Name2 + " resolved");
                }

                if (component.GetPathName().EndsWith(".sldasm", StringComparison.OrdinalIgnoreCase) && component.GetChildren() is object[] children && children.Length > 0)
                {
                    ResolveAll(((Component2)children[0])._owner);
                }
            }
        }

        /// <summary>
        /// configOption, configName, useConfigForPartReferences and exportName are ignored; a file
        /// that does not exist gives null here.
        /// </summary>
        public Component2 AddComponent5(string compName, int configOption, string configName, bool useConfigForPartReferences, string exportName, double x, double y, double z)
        {
            string path = Paths.Full(compName, Folder);
            if (!File.Exists(path))
            {
                return null;
            }

            string baseName = Path.GetFileNameWithoutExtension(path);
            int number = 1;
            while (Root.Elements("component").Any(c => (string)c.Attribute("name") == baseName + "-" + number))
            {
                number++;
            }

            var element = new XElement("component", new XAttribute("name", baseName + "-" + number), new XAttribute("path", path),
                new XAttribute("transform", string.Join(" ", new[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, x, y, z, 1, 0, 0, 0 }.Select(ModelDoc2.Format))));
            Root.Add(element);
            StubLog.Write(GetTitle() + ": component added " + baseName + "-" + number + " (" + path + ")");
            return new Component2(this, element);
        }
    }
}
