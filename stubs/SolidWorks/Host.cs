// Stand-in (part of the CAD system's stand-in): the host program.
//   mono SolidWorksStub.exe <add-in dll> [document] [--run Callback] [--close]
// Registers the add-in through its [ComRegisterFunction], reads the Title from the key written,
// creates the class by the GUID the key names and calls ConnectToSW. Its main window is the Frame:
// File > Open/Save/Close, Window (switch the active document), the command tabs the add-in
// registered for the active document type as buttons (a press calls the callback by name), and a
// tree of the active document's model in which bodies, components and drawing views can be checked
// to select them. --run presses a button once the window shows (--close then closes the window).
// Closing calls DisconnectFromSW and the [ComUnregisterFunction]. Every step is printed as one line
// through StubLog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using SolidWorks.Interop.swpublished;

namespace SldWorks
{
    public static class HostProgram
    {
        private const string AddinsKey = @"SOFTWARE\SolidWorks\Addins\";

        [STAThread]
        public static int Main(string[] args)
        {
            string dll = null, document = null, run = null;
            bool close = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--run" && i + 1 < args.Length) run = args[++i];
                else if (args[i] == "--close") close = true;
                else if (dll == null) dll = args[i];
                else if (document == null) document = args[i];
            }
            if (dll == null)
            {
                Console.Error.WriteLine("usage: mono SolidWorksStub.exe <add-in dll> [document] [--run Callback] [--close]");
                return 2;
            }

            Application.EnableVisualStyles();

            // Register the add-in as COM registration would: call its [ComRegisterFunction] with its type.
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(dll));
            Type[] types = assembly.GetTypes();
            Type registered = types.FirstOrDefault(t => t.IsClass && t.IsPublic && FindMarked(t, typeof(ComRegisterFunctionAttribute)) != null);
            if (registered == null)
            {
                StubLog.Write($"host: no class with a [ComRegisterFunction] method in {dll}");
                return 1;
            }
            string keyName = AddinsKey + registered.GUID.ToString("B");
            FindMarked(registered, typeof(ComRegisterFunctionAttribute)).Invoke(null, new object[] { registered });

            string title;
            Guid guid;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                if (key == null)
                {
                    StubLog.Write($"host: registration wrote no key {keyName}");
                    return 1;
                }
                title = key.GetValue("Title") as string ?? "";
                string name = key.Name.TrimEnd('\\', '/');
                guid = new Guid(name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            }
            StubLog.Write($"host: add-in registered with title '{title}' (key {keyName})");

            // Create the class the key names.
            Type addinType = types.FirstOrDefault(t => t.IsClass && t.GUID == guid);
            if (addinType == null || !(Activator.CreateInstance(addinType) is ISwAddin addin))
            {
                StubLog.Write($"host: no add-in class with GUID {guid:B}");
                return 1;
            }
            StubLog.Write($"host: add-in {addinType.FullName} created");

            var app = new SldWorksApp();
            var window = new HostWindow(app, title);
            app.FrameObject.Handle = window.Handle;

            // The cookie is always 1 here; the CAD system gives each add-in it loads its own
            // cookie value.
            const int cookie = 1;
            try
            {
                bool ok = addin.ConnectToSW(app, cookie);
                StubLog.Write($"host: add-in connected (ConnectToSW returned {ok.ToString().ToLowerInvariant()})");
            }
            catch (Exception ex)
            {
                StubLog.Write($"host: ConnectToSW failed: {ex}");
            }

            if (document != null) window.Open(Path.GetFullPath(document));
            window.RefreshView();
            window.Shown += (s, e) =>
            {
                if (run == null) return;
                window.BeginInvoke(new Action(() =>
                {
                    window.Press(run);
                    if (close) window.Close();
                }));
            };

            Application.Run(window);

            try
            {
                bool ok = addin.DisconnectFromSW();
                StubLog.Write($"host: add-in disconnected (DisconnectFromSW returned {ok.ToString().ToLowerInvariant()})");
            }
            catch (Exception ex)
            {
                StubLog.Write($"host: DisconnectFromSW failed: {ex}");
            }

            MethodInfo unregister = FindMarked(registered, typeof(ComUnregisterFunctionAttribute));
            if (unregister == null)
            {
                StubLog.Write("host: no [ComUnregisterFunction] method, add-in not unregistered");
                return 0;
            }
            try
            {
                unregister.Invoke(null, new object[] { registered });
            }
            catch (TargetInvocationException ex)
            {
                StubLog.Write($"host: unregister function failed: {ex.InnerException}");
            }
            bool removed;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName)) removed = key == null;
            StubLog.Write($"host: add-in unregistered, key removed: {removed.ToString().ToLowerInvariant()}");
            return 0;
        }

        private static MethodInfo FindMarked(Type type, Type attribute)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                       .FirstOrDefault(m => m.IsDefined(attribute, false));
        }
    }

    /// <summary>The host's main window: menu, command tabs of the active document type, model tree.</summary>
    public class HostWindow : Form
    {
        private static readonly string[] Selectable = { "body", "component", "view" };

        private readonly SldWorksApp _app;
        private readonly string _addinTitle;
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Top, Height = 96 };
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = false };
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private readonly ToolTip _tips = new ToolTip();
        private string _shownTabs;
        private bool _building;

        public HostWindow(SldWorksApp app, string addinTitle)
        {
            _app = app;
            _addinTitle = addinTitle;
            Text = addinTitle + " - CAD stand-in";
            Size = new Size(900, 640);

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (s, e) => OpenWithDialog());
            file.DropDownItems.Add("&Save", null, (s, e) => SaveActive());
            file.DropDownItems.Add("&Close", null, (s, e) => CloseActive());
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            menu.Items.Add(file);
            var windows = new ToolStripMenuItem("&Window");
            windows.DropDownOpening += (s, e) =>
            {
                windows.DropDownItems.Clear();
                foreach (ModelDoc2 doc in _app.Documents)
                {
                    string docTitle = doc.GetTitle();
                    var entry = new ToolStripMenuItem(docTitle, null, (s2, e2) => Activate(docTitle)) { Checked = ReferenceEquals(doc, ActiveModel) };
                    windows.DropDownItems.Add(entry);
                }
                if (windows.DropDownItems.Count == 0) windows.DropDownItems.Add(new ToolStripMenuItem("(no documents)") { Enabled = false });
            };
            windows.DropDownItems.Add(new ToolStripMenuItem("(no documents)") { Enabled = false });
            menu.Items.Add(windows);

            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);

            _tree.BeforeCheck += (s, e) =>
            {
                if (!_building && !IsSelectable(e.Node.Tag as XElement)) e.Cancel = true;
            };
            _tree.AfterCheck += (s, e) => { if (!_building) SelectionChanged(e.Node); };

            Controls.Add(_tree);
            Controls.Add(_tabs);
            Controls.Add(menu);
            Controls.Add(statusStrip);
            MainMenuStrip = menu;
        }

        private ModelDoc2 ActiveModel => _app.ActiveDoc as ModelDoc2;

        public void Open(string path)
        {
            ModelDoc2 doc = _app.OpenDocument(path);
            StubLog.Write(doc == null ? $"host: could not open {path}" : $"host: opened {doc.GetPathName()}");
        }

        private void OpenWithDialog()
        {
            using (var dialog = new OpenFileDialog { Filter = "CAD documents (*.SLDPRT;*.SLDASM;*.SLDDRW)|*.SLDPRT;*.SLDASM;*.SLDDRW;*.sldprt;*.sldasm;*.slddrw|All files (*.*)|*.*" })
            {
                string path = ActiveModel?.GetPathName();
                if (!string.IsNullOrEmpty(path)) dialog.InitialDirectory = Path.GetDirectoryName(path);
                if (dialog.ShowDialog(this) == DialogResult.OK) Open(dialog.FileName);
            }
            RefreshView();
        }

        private void Activate(string docTitle)
        {
            int errors = 0;
            _app.ActivateDoc2(docTitle, true, ref errors);
            StubLog.Write($"host: activated {docTitle}");
            RefreshView();
        }

        private void SaveActive()
        {
            ModelDoc2 doc = ActiveModel;
            if (doc != null)
            {
                int errors = 0, warnings = 0;
                bool ok = doc.Save3(1, ref errors, ref warnings);
                StubLog.Write($"host: save {doc.GetTitle()}: {(ok ? "saved" : "failed")} (errors {errors}, warnings {warnings})");
            }
            RefreshView();
        }

        private void CloseActive()
        {
            ModelDoc2 doc = ActiveModel;
            if (doc != null)
            {
                _app.CloseDoc(doc.GetTitle());
                StubLog.Write($"host: closed {doc.GetTitle()}");
            }
            RefreshView();
        }

        /// <summary>Calls the callback by name on the object the add-in gave SetAddinCallbackInfo2.</summary>
        public void Press(string callback)
        {
            StubLog.Write($"host: button pressed {callback}");
            object target = _app.CallbackTarget;
            MethodInfo method = target?.GetType().GetMethod(callback, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
            {
                StubLog.Write($"host: no public callback {callback}() on {(target == null ? "(no callback target)" : target.GetType().FullName)}");
            }
            else
            {
                try
                {
                    method.Invoke(target, null);
                    StubLog.Write($"host: callback {callback} returned");
                }
                catch (TargetInvocationException ex)
                {
                    StubLog.Write($"host: callback {callback} threw {ex.InnerException}");
                }
                catch (Exception ex)
                {
                    StubLog.Write($"host: callback {callback} failed: {ex}");
                }
            }
            if (!IsDisposed) RefreshView();
        }

        public void RefreshView()
        {
            ModelDoc2 doc = ActiveModel;
            int docType = doc == null ? 0 : doc.GetType();
            Text = doc == null ? _addinTitle + " - CAD stand-in" : doc.GetTitle() + " - " + _addinTitle + " - CAD stand-in";
            _status.Text = doc == null ? "No document" : $"{doc.GetPathName()}   (document type {docType}, {_app.Documents.Count} open, {doc.Selection.Count} selected)";
            BuildTabs(docType);
            BuildTree(doc);
        }

        private void BuildTabs(int docType)
        {
            IReadOnlyList<CommandTab> tabs = _app.Commands.TabsFor(docType);
            _tabs.SuspendLayout();
            _tabs.TabPages.Clear();
            var shown = new List<string>();
            foreach (CommandTab tab in tabs)
            {
                var page = new TabPage(tab.Name);
                var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true, AutoScroll = true };
                int count = 0;
                foreach (int id in tab.Boxes.SelectMany(b => b.CommandIds))
                {
                    CommandItem item = _app.Commands.FindCommand(id);
                    if (item == null) continue;
                    // These buttons stay enabled whatever the document's state, whereas the CAD
                    // system asks each command's enable method, when one is given, to set whether
                    // the item is available.
                    var button = new Button { Text = item.Name, AutoSize = true, Tag = item.Callback };
                    button.Click += (s, e) => Press((string)((Button)s).Tag);
                    _tips.SetToolTip(button, item.Hint);
                    panel.Controls.Add(button);
                    count++;
                }
                page.Controls.Add(panel);
                _tabs.TabPages.Add(page);
                shown.Add($"'{tab.Name}' ({count} buttons)");
            }
            _tabs.ResumeLayout();
            string line = $"host: tabs shown for document type {docType}: " + (shown.Count == 0 ? "none" : string.Join(", ", shown));
            if (line != _shownTabs) StubLog.Write(line);
            _shownTabs = line;
        }

        private void BuildTree(ModelDoc2 doc)
        {
            _building = true;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            if (doc?.Root != null)
            {
                var selected = new HashSet<XElement>(doc.Selection);
                _tree.Nodes.Add(MakeNode(doc.Root, selected));
                _tree.ExpandAll();
                if (_tree.Nodes.Count > 0) _tree.Nodes[0].EnsureVisible();
            }
            _tree.EndUpdate();
            _building = false;
        }

        private static TreeNode MakeNode(XElement element, HashSet<XElement> selected)
        {
            string text = element.Name.LocalName;
            string name = (string)element.Attribute("name");
            string type = (string)element.Attribute("type");
            if (!string.IsNullOrEmpty(name)) text += " " + name;
            string value = (string)element.Attribute("value");
            if (!string.IsNullOrEmpty(type)) text += " (" + type + ")";
            if (value != null) text += " = " + value;
            bool selectable = IsSelectable(element);
            if (selectable) text += "  [select]";
            var node = new TreeNode(text) { Tag = element, Checked = selected.Contains(element) };
            if (!selectable) node.ForeColor = SystemColors.GrayText;
            foreach (XElement child in element.Elements()) node.Nodes.Add(MakeNode(child, selected));
            return node;
        }

        private static bool IsSelectable(XElement element)
        {
            return element != null && Selectable.Contains(element.Name.LocalName);
        }

        // Checking adds the element at the end of the selection, unchecking removes it.
        private void SelectionChanged(TreeNode node)
        {
            ModelDoc2 doc = ActiveModel;
            var element = node.Tag as XElement;
            if (doc == null || element == null) return;
            var selection = doc.Selection.Where(e => e != element).ToList();
            if (node.Checked) selection.Add(element);
            doc.Selection.Clear();
            doc.Selection.AddRange(selection);
            StubLog.Write($"host: selection of {doc.GetTitle()}: " +
                (selection.Count == 0 ? "none" : string.Join(", ", selection.Select(e => $"{e.Name.LocalName} '{(string)e.Attribute("name")}'"))));
            _status.Text = $"{doc.GetPathName()}   (document type {doc.GetType()}, {_app.Documents.Count} open, {doc.Selection.Count} selected)";
        }
    }
}
