// Stand-in for the CAD system's drawing API on the XML model: <sheet name width height> holding
// <view name model x y width height angle flatPattern bendNotes bodies> with <balloon> elements. Exporting a
// drawing to .dwg or .dxf writes the current sheet, to .pdf every sheet (plain files, nothing rendered).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SwConst;

namespace SldWorks
{
    public class Sheet
    {
        private readonly XElement _element;

        internal Sheet(XElement element)
        {
            _element = element;
        }

        /// <summary>Paper size, type, scale, then width [5] and height [6] in metres.</summary>
        public object GetProperties2()
        {
            // Only width and height come from the sheet; paper size, template, the 1:1 scale and
            // the projection entries are fixed in this stub, whereas the API reports the sheet's
            // own values.
            return new[] { 0, 0, 1, 1, 0, ModelDoc2.Number(_element, "width", 0.42), ModelDoc2.Number(_element, "height", 0.297), 0 };
        }
    }

    public class Entity
    {
        private readonly DrawingDoc _drawing;
        private readonly XElement _view;

        internal Entity(DrawingDoc drawing, XElement view)
        {
            _drawing = drawing;
            _view = view;
        }

        /// <summary>Selects this edge of the drawing view that SelectData names.</summary>
        public bool Select4(bool append, SelectData data)
        {
            // The model's selection list is left unchanged in this stub and only the view for a
            // later balloon is recorded, whereas the API adds the edge to the selection.
            _drawing.SelectedEdgeView = (data?.View as View)?.Element ?? _view;
            return true;
        }
    }

    public class View
    {
        private readonly ModelDoc2 _drawing;

        internal View(ModelDoc2 drawing, XElement element)
        {
            _drawing = drawing;
            Element = element;
        }

        internal XElement Element { get; }

        public string Name => (string)Element.Attribute("name");

        public object ReferencedDocument => _drawing.App.GetOrLoad(Paths.Full((string)Element.Attribute("model"), _drawing.Folder));

        /// <summary>The centre of the view on the sheet.</summary>
        public object Position
        {
            get { return new[] { ModelDoc2.Number(Element, "x", 0), ModelDoc2.Number(Element, "y", 0) }; }
            set
            {
                double[] position = (double[])value;
                Element.SetAttributeValue("x", ModelDoc2.Format(position[0]));
                Element.SetAttributeValue("y", ModelDoc2.Format(position[1]));
                StubLog.Write(_drawing.GetTitle() + ": view " + Name + " moved to " + ModelDoc2.Format(position[0]) + " " + ModelDoc2.Format(position[1]));
            }
        }

        /// <summary>Left, bottom, right, top; a quarter turn swaps width and height.</summary>
        public object GetOutline()
        {
            double width = ModelDoc2.Number(Element, "width", 0.1);
            double height = ModelDoc2.Number(Element, "height", 0.06);
            if (Math.Abs(Math.Sin(Angle)) > 0.5)
            {
                double swap = width;
                width = height;
                height = swap;
            }

            double[] position = (double[])Position;
            return new[] { position[0] - width / 2, position[1] - height / 2, position[0] + width / 2, position[1] + height / 2 };
        }

        public bool IsFlatPatternView()
        {
            return (bool?)Element.Attribute("flatPattern") ?? false;
        }

        public bool ShowSheetMetalBendNotes
        {
            get { return (bool?)Element.Attribute("bendNotes") ?? false; }
            set
            {
                Element.SetAttributeValue("bendNotes", value ? "true" : "false");
                StubLog.Write(_drawing.GetTitle() + ": view " + Name + " bend notes " + (value ? "shown" : "hidden"));
            }
        }

        /// <summary>The view's rotation in radians, anticlockwise.</summary>
        public double Angle
        {
            get { return ModelDoc2.Number(Element, "angle", 0); }
            set
            {
                Element.SetAttributeValue("angle", ModelDoc2.Format(value));
                StubLog.Write(_drawing.GetTitle() + ": view " + Name + " rotated to " + ModelDoc2.Format(value * 180 / Math.PI) + " degrees");
            }
        }

        /// <summary>The bodies the view shows; null when it shows the whole model. Only bodies of the model the view shows are kept.</summary>
        public object Bodies
        {
            get
            {
                string names = (string)Element.Attribute("bodies");
                var model = ReferencedDocument as ModelDoc2;
                return string.IsNullOrEmpty(names) || model == null ? null
                    : names.Split(',').Select(n => model.Root.Descendants("body").FirstOrDefault(b => (string)b.Attribute("name") == n))
                        .Where(b => b != null).Select(b => (object)new Body2(model, b)).ToArray();
            }
            set
            {
                var model = ReferencedDocument as ModelDoc2;
                string names = string.Join(",", ((object[])value).OfType<Body2>().Where(b => b.Document == model).Select(b => b.Name));
                Element.SetAttributeValue("bodies", names);
                StubLog.Write(_drawing.GetTitle() + ": view " + Name + " shows " + names);
            }
        }

        /// <summary>The visible edges: one entity for each view that shows a model.</summary>
        public object GetVisibleEntities2(object component, int entityType)
        {
            return ReferencedDocument == null || entityType != (int)swViewEntityType_e.swViewEntityType_Edge
                ? new object[0] : new object[] { new Entity((DrawingDoc)_drawing, Element) };
        }
    }

    public class BalloonOptions
    {
        public int Style { get; set; }
        public int Size { get; set; }
        public int UpperTextContent { get; set; }
        public string UpperText { get; set; }
        public int LowerTextContent { get; set; }
        public string LowerText { get; set; }
        public bool ShowQuantity { get; set; }
    }

    public class BoundingBoxFeatureData
    {
        public int ReferenceFaceOrPlane { get; set; }
        public bool IncludeSurfaces { get; set; }
        public bool IncludeHiddenBodies { get; set; }
    }

    public partial class DrawingDoc : ModelDoc2
    {
        internal DrawingDoc(SldWorksApp app, XElement root, string path) : base(app, root, path)
        {
        }

        private XElement CurrentSheet => Root.Elements("sheet").FirstOrDefault(s => (string)s.Attribute("name") == (string)Root.Attribute("currentSheet"))
            ?? Root.Elements("sheet").FirstOrDefault();

        public object GetSheetNames()
        {
            return Root.Elements("sheet").Select(s => (string)s.Attribute("name")).ToArray();
        }

        public bool ActivateSheet(string name)
        {
            if (!Root.Elements("sheet").Any(s => (string)s.Attribute("name") == name))
            {
                return false;
            }

            Root.SetAttributeValue("currentSheet", name);
            StubLog.Write(GetTitle() + ": sheet " + name + " active");
            return true;
        }

        public Sheet GetCurrentSheet()
        {
            return CurrentSheet == null ? null : new Sheet(CurrentSheet);
        }

        public View CreateDrawViewFromModelView3(string modelName, string viewName, double x, double y, double z)
        {
            // viewName and z are ignored, so every view gets the same orientation, whereas the API
            // orients the new view by the named model view.
            return AddView(modelName, x, y, null, false);
        }

        /// <summary>
        /// A flat-pattern view of the sheet-metal body selected in the part; null when none is, or when
        /// that body has no flat-pattern feature (type FlatPattern among its features).
        /// </summary>
        public View CreateFlatPatternViewFromModelView3(string modelName, string configName, double x, double y, double z, bool hideBendLines, bool flipView)
        {
            // configName, hideBendLines and flipView are ignored in this stub.
            var part = App.GetOrLoad(modelName) as PartDoc;
            XElement body = part?.Selection.FirstOrDefault(e => e.Name.LocalName == "body" && (int?)e.Parent.Attribute("cutListType") == (int)swCutListType_e.swSheetmetalCutlist);
            bool flattens = body != null && ((object[])new Body2(part, body).GetFeatures()).OfType<Feature>().Any(f => f.GetTypeName2() == "FlatPattern");
            return flattens ? AddView(modelName, x, y, (string)body.Attribute("name"), true) : null;
        }

        private View AddView(string modelName, double x, double y, string body, bool flatPattern)
        {
            var model = App.GetOrLoad(modelName);
            if (model == null || CurrentSheet == null)
            {
                return null;
            }

            int number = Root.Descendants("view").Count() + 1;
            var element = new XElement("view", new XAttribute("name", "Drawing View" + number), new XAttribute("model", model.GetPathName()),
                new XAttribute("x", ModelDoc2.Format(x)), new XAttribute("y", ModelDoc2.Format(y)),
                new XAttribute("width", ModelDoc2.Format(ModelDoc2.Number(model.Root, "width", 0.1))),
                new XAttribute("height", ModelDoc2.Format(ModelDoc2.Number(model.Root, "height", 0.06))));
            if (flatPattern)
            {
                element.Add(new XAttribute("flatPattern", "true"), new XAttribute("bodies", body));
            }

            CurrentSheet.Add(element);
            StubLog.Write(GetTitle() + ": view Drawing View" + number + " created of " + model.GetTitle() + (flatPattern ? " (flat pattern of " + body + ")" : string.Empty));
            return new View(this, element);
        }

        internal override string ExportContent(string extension)
        {
            var sheets = extension == ".pdf" ? Root.Elements("sheet") : new[] { CurrentSheet };
            return string.Concat(sheets.Where(s => s != null).Select(s => "sheet: " + (string)s.Attribute("name") + ", views: "
                + string.Join(", ", s.Elements("view").Select(v => (string)v.Attribute("name"))) + "\n"));
        }
    }
}
