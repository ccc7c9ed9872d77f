// Stand-in for the CAD system's property manager pages (not the CAD system's own panel): a page made by
// CreatePropertyManagerPage holds group boxes of controls (labels, check boxes, option buttons, text boxes,
// list boxes, combo boxes, buttons). Show2 shows them, by type and in the order added, as a modal Windows
// Forms dialog with OK/Cancel; every control event and then the close reason go to the page's handler.
// The controls keep their state without a dialog, so a page can also be driven through its handler alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SolidWorks.Interop.swpublished;
using SwConst;

namespace SolidWorks.Interop.swpublished
{
    /// <summary>The callbacks a property manager page makes to the add-in that created it.</summary>
    public interface IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Only these callbacks are declared here. The library's handler interface also has
        /// callbacks for number boxes, selection boxes, focus, help, preview and more, so a handler
        /// written against it has members this host never calls.
        /// </summary>
        void OnCheckboxCheck(int id, bool isChecked);

        /// <summary>Called for the option button that became checked.</summary>
        void OnOptionCheck(int id);

        void OnButtonPress(int id);

        void OnTextboxChanged(int id, string text);

        void OnListboxSelectionChanged(int id, int item);

        void OnComboboxSelectionChanged(int id, int item);

        /// <summary>Called while the page is closing, with a swPropertyManagerPageCloseReasons_e value.</summary>
        void OnClose(int reason);

        /// <summary>Called once the page has closed.</summary>
        void AfterClose();
    }
}

namespace SldWorks
{
    public partial interface ISldWorks
    {
        object CreatePropertyManagerPage(string title, int options, object handler, ref int errors);
    }

    public partial class SldWorksApp
    {
        /// <summary>
        /// Returns a new PropertyManagerPage2; null, with errors set to 1, when the handler does not
        /// implement IPropertyManagerPage2Handler9.
        /// </summary>
        public object CreatePropertyManagerPage(string title, int options, object handler, ref int errors)
        {
            var pageHandler = handler as IPropertyManagerPage2Handler9;
            if (pageHandler == null)
            {
                errors = 1;
                return null;
            }

            errors = 0;
            return new PropertyManagerPage2(this, title, options, pageHandler);
        }
    }

    public interface IPropertyManagerPageGroup
    {
        /// <summary>
        /// Adds a control of a swPropertyManagerPageControlType_e type; null for a type the stand-in
        /// does not have.
        /// </summary>
        object AddControl2(int id, short controlType, string caption, short leftAlign, int options, string tip);
    }

    public interface IPropertyManagerPageControl
    {
        /// <summary>A 0x00BBGGRR colour.</summary>
        int BackgroundColor { get; set; }

        /// <summary>A 0x00BBGGRR colour.</summary>
        int TextColor { get; set; }

        bool Enabled { get; set; }
    }

    public interface IPropertyManagerPageLabel
    {
        /// <summary>Height in dialog units (eighths of the font's height).</summary>
        short Height { get; set; }
    }

    /// <summary>A page: its title, OK/Cancel options, group boxes and handler.</summary>
    public class PropertyManagerPage2
    {
        private readonly SldWorksApp _app;
        private readonly List<PropertyManagerPageGroup> _groups = new List<PropertyManagerPageGroup>();

        internal PropertyManagerPage2(SldWorksApp app, string title, int options, IPropertyManagerPage2Handler9 handler)
        {
            _app = app;
            Title = title ?? string.Empty;
            Options = options;
            Handler = handler;
        }

        internal string Title { get; }

        internal int Options { get; }

        internal IPropertyManagerPage2Handler9 Handler { get; }

        internal IReadOnlyList<PropertyManagerPageGroup> Groups => _groups;

        /// <summary>True while the stand-in itself changes a shown control, so that change sends no event.</summary>
        internal bool UpdatingView { get; set; }

        /// <summary>Adds a group box; options are swAddGroupBoxOptions_e flags.</summary>
        public object AddGroupBox(int id, string caption, int options)
        {
            var group = new PropertyManagerPageGroup(this, id, caption, options);
            _groups.Add(group);
            return group;
        }

        /// <summary>The control added with this id to any group of the page; null when there is none.</summary>
        public object GetControl(int id)
        {
            foreach (PropertyManagerPageGroup group in _groups)
            {
                foreach (PropertyManagerPageControl control in group.Controls)
                {
                    if (control.Id == id)
                    {
                        return control;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Shows the page as a modal dialog owned by the application's frame, and returns 0 once it has
        /// closed and the handler's OnClose and AfterClose have run.
        /// </summary>
        public int Show2(int options)
        {
            StubLog.Write("property page '" + Title + "' shown");
            swPropertyManagerPageCloseReasons_e reason;
            // ShowDialog blocks until the user closes the dialog, so Show2 returns only after
            // OnClose has run. In the CAD system Show2 returns at once, and the page stays open
            // beside the model while the user works.
            using (var dialog = new PropertyManagerPageDialog(this))
            {
                IntPtr ownerHandle = new IntPtr(_app.FrameObject.GetHWndx64());
                Control owner = ownerHandle == IntPtr.Zero ? null : Control.FromHandle(ownerHandle);
                if (owner == null)
                {
                    dialog.StartPosition = FormStartPosition.CenterScreen;
                    dialog.ShowDialog();
                }
                else
                {
                    dialog.ShowDialog(owner);
                }

                reason = dialog.CloseReasonSent;
            }

            StubLog.Write("property page '" + Title + "' closed: "
                + (reason == swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay ? "OK" : "Cancel"));
            Send("AfterClose", () => Handler.AfterClose());
            return 0;
        }

        /// <summary>Runs one handler callback; a failure is printed and the page goes on, as the host does.</summary>
        internal void Send(string callbackName, Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                StubLog.Write("property page '" + Title + "': " + callbackName + " failed: " + ex.Message);
            }
        }
    }

    public class PropertyManagerPageGroup : IPropertyManagerPageGroup
    {
        private readonly List<PropertyManagerPageControl> _controls = new List<PropertyManagerPageControl>();

        internal PropertyManagerPageGroup(PropertyManagerPage2 page, int id, string caption, int options)
        {
            Page = page;
            Id = id;
            Caption = caption ?? string.Empty;
            // Only the visible flag is read; other group box options, such as expanded or a check
            // box in the title, have no effect here.
            Visible = (options & (int)swAddGroupBoxOptions_e.swGroupBoxOptions_Visible) != 0;
        }

        internal PropertyManagerPage2 Page { get; }

        internal int Id { get; }

        internal string Caption { get; }

        internal bool Visible { get; }

        internal IReadOnlyList<PropertyManagerPageControl> Controls => _controls;

        public object AddControl2(int id, short controlType, string caption, short leftAlign, int options, string tip)
        {
            PropertyManagerPageControl control;
            switch ((swPropertyManagerPageControlType_e)controlType)
            {
                case swPropertyManagerPageControlType_e.swControlType_Label:
                    control = new PropertyManagerPageLabel();
                    break;
                case swPropertyManagerPageControlType_e.swControlType_Checkbox:
                    control = new PropertyManagerPageCheckbox();
                    break;
                case swPropertyManagerPageControlType_e.swControlType_Button:
                    control = new PropertyManagerPageButton();
                    break;
                case swPropertyManagerPageControlType_e.swControlType_Option:
                    control = new PropertyManagerPageOption();
                    break;
                case swPropertyManagerPageControlType_e.swControlType_Textbox:
                    control = new PropertyManagerPageTextbox();
                    break;
                case swPropertyManagerPageControlType_e.swControlType_Listbox:
                    control = new PropertyManagerPageListbox();
                    break;
                case swPropertyManagerPageControlType_e.swControlType_Combobox:
                    control = new PropertyManagerPageCombobox();
                    break;
                default:
                    return null;
            }

            control.Attach(this, id, caption, leftAlign, options, tip);
            _controls.Add(control);
            return control;
        }
    }

    /// <summary>
    /// What every control has. While the page is shown, <see cref="View"/> is the Windows Forms control
    /// standing for it; a change made through the API is copied to it without sending an event.
    /// </summary>
    public abstract class PropertyManagerPageControl : IPropertyManagerPageControl
    {
        private int? _backgroundColor;
        private int? _textColor;
        private bool _enabled;

        internal PropertyManagerPageGroup Group { get; private set; }

        internal int Id { get; private set; }

        internal string Caption { get; private set; }

        internal string Tip { get; private set; }

        internal bool Indented { get; private set; }

        internal bool Visible { get; private set; }

        internal Control View { get; private set; }

        public int BackgroundColor
        {
            get { return _backgroundColor ?? 0; }
            set { _backgroundColor = value; UpdateView(); }
        }

        public int TextColor
        {
            get { return _textColor ?? 0; }
            set { _textColor = value; UpdateView(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; UpdateView(); }
        }

        internal void Attach(PropertyManagerPageGroup group, int id, string caption, short leftAlign, int options, string tip)
        {
            Group = group;
            Id = id;
            Caption = caption ?? string.Empty;
            Tip = tip ?? string.Empty;
            Indented = leftAlign == (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_Indent;
            Visible = (options & (int)swAddControlOptions_e.swControlOptions_Visible) != 0;
            _enabled = (options & (int)swAddControlOptions_e.swControlOptions_Enabled) != 0;
        }

        /// <summary>Makes the Windows Forms control, showing the current state, with its events wired to the handler.</summary>
        internal Control CreateView(int width)
        {
            Control view = NewView(width);
            View = view;
            ShowStateInView();
            WireView();
            return view;
        }

        internal void DetachView()
        {
            View = null;
        }

        /// <summary>The Windows Forms control, sized for the width given.</summary>
        protected abstract Control NewView(int width);

        /// <summary>Copies the type's own state to <see cref="View"/>.</summary>
        protected virtual void ShowState()
        {
        }

        /// <summary>Subscribes to <see cref="View"/>'s events.</summary>
        protected virtual void WireView()
        {
        }

        protected void UpdateView()
        {
            if (View == null)
            {
                return;
            }

            ShowStateInView();
        }

        /// <summary>True when a change in <see cref="View"/> came from the user rather than from the API.</summary>
        protected bool IsUserChange => !Group.Page.UpdatingView;

        protected void Send(string callbackName, Action<IPropertyManagerPage2Handler9> callback)
        {
            PropertyManagerPage2 page = Group.Page;
            page.Send(callbackName, () => callback(page.Handler));
        }

        private void ShowStateInView()
        {
            PropertyManagerPage2 page = Group.Page;
            bool wasUpdating = page.UpdatingView;
            page.UpdatingView = true;
            try
            {
                View.Enabled = _enabled;
                if (_backgroundColor.HasValue)
                {
                    View.BackColor = ToColor(_backgroundColor.Value);
                    var button = View as System.Windows.Forms.Button;
                    if (button != null)
                    {
                        button.UseVisualStyleBackColor = false;
                        button.FlatStyle = FlatStyle.Flat;
                    }
                }

                if (_textColor.HasValue)
                {
                    View.ForeColor = ToColor(_textColor.Value);
                }

                ShowState();
            }
            finally
            {
                page.UpdatingView = wasUpdating;
            }
        }

        private static Color ToColor(int bgr)
        {
            return Color.FromArgb(bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
        }

        /// <summary>Texts from an array (or any sequence) passed as an object, each item as text.</summary>
        protected static IEnumerable<string> ToTexts(object texts)
        {
            if (texts is string single)
            {
                yield return single;
                yield break;
            }

            if (texts is IEnumerable sequence)
            {
                foreach (object item in sequence)
                {
                    yield return item == null ? string.Empty : item.ToString();
                }
            }
        }
    }

    public class PropertyManagerPageLabel : PropertyManagerPageControl, IPropertyManagerPageLabel
    {
        private short _height;

        public short Height
        {
            get { return _height; }
            set { _height = value; UpdateView(); }
        }

        protected override Control NewView(int width)
        {
            var label = new System.Windows.Forms.Label { Text = Caption, AutoSize = false, Width = width };
            Size textSize = TextRenderer.MeasureText(Caption, label.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak);
            label.Height = Math.Max(textSize.Height + 4, _height * label.Font.Height / 8);
            return label;
        }
    }

    public class PropertyManagerPageCheckbox : PropertyManagerPageControl
    {
        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; UpdateView(); }
        }

        protected override Control NewView(int width)
        {
            return new CheckBox { Text = Caption, Width = width, Height = 24 };
        }

        protected override void ShowState()
        {
            ((CheckBox)View).Checked = _checked;
        }

        protected override void WireView()
        {
            var box = (CheckBox)View;
            box.CheckedChanged += (sender, e) =>
            {
                _checked = box.Checked;
                if (IsUserChange)
                {
                    Send("OnCheckboxCheck", handler => handler.OnCheckboxCheck(Id, _checked));
                }
            };
        }
    }

    /// <summary>An option button; the checked one unchecks the other option buttons of its group.</summary>
    public class PropertyManagerPageOption : PropertyManagerPageControl
    {
        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (value)
                {
                    foreach (PropertyManagerPageControl control in Group.Controls)
                    {
                        var other = control as PropertyManagerPageOption;
                        if (other != null && other != this)
                        {
                            other._checked = false;
                        }
                    }
                }

                _checked = value;
                UpdateView();
            }
        }

        protected override Control NewView(int width)
        {
            return new RadioButton { Text = Caption, Width = width, Height = 24 };
        }

        protected override void ShowState()
        {
            ((RadioButton)View).Checked = _checked;
        }

        protected override void WireView()
        {
            var button = (RadioButton)View;
            button.CheckedChanged += (sender, e) =>
            {
                _checked = button.Checked;
                if (_checked && IsUserChange)
                {
                    Send("OnOptionCheck", handler => handler.OnOptionCheck(Id));
                }
            };
        }
    }

    public class PropertyManagerPageButton : PropertyManagerPageControl
    {
        protected override Control NewView(int width)
        {
            // Left-aligned, so a caption padded with spaces reads as the add-in laid it out.
            return new System.Windows.Forms.Button
            {
                Text = Caption,
                Width = width,
                Height = 28,
                TextAlign = ContentAlignment.MiddleLeft,
            };
        }

        protected override void WireView()
        {
            View.Click += (sender, e) => Send("OnButtonPress", handler => handler.OnButtonPress(Id));
        }
    }

    public class PropertyManagerPageTextbox : PropertyManagerPageControl
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; UpdateView(); }
        }

        protected override Control NewView(int width)
        {
            return new TextBox { Width = width, AccessibleName = Caption };
        }

        protected override void ShowState()
        {
            View.Text = _text;
        }

        protected override void WireView()
        {
            View.TextChanged += (sender, e) =>
            {
                _text = View.Text;
                if (IsUserChange)
                {
                    Send("OnTextboxChanged", handler => handler.OnTextboxChanged(Id, _text));
                }
            };
        }
    }

    public class PropertyManagerPageListbox : PropertyManagerPageControl
    {
        private const int VisibleLines = 8;

        private readonly List<string> _items = new List<string>();

        /// <summary>
        /// The list box here keeps no selection of its own, so the current item can be neither read
        /// nor set; the only index is the one passed to OnListboxSelectionChanged. The library's
        /// list box has a current-selection property.
        /// </summary>
        public void AddItems(object texts)
        {
            _items.AddRange(ToTexts(texts));
            UpdateView();
        }

        public void Clear()
        {
            _items.Clear();
            UpdateView();
        }

        protected override Control NewView(int width)
        {
            var list = new ListBox { Width = width, IntegralHeight = false, AccessibleName = Caption };
            list.Height = list.ItemHeight * VisibleLines + 4;
            return list;
        }

        protected override void ShowState()
        {
            var list = (ListBox)View;
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(_items.ToArray());
            list.EndUpdate();
        }

        protected override void WireView()
        {
            var list = (ListBox)View;
            list.SelectedIndexChanged += (sender, e) =>
            {
                if (IsUserChange)
                {
                    int item = list.SelectedIndex;
                    Send("OnListboxSelectionChanged", handler => handler.OnListboxSelectionChanged(Id, item));
                }
            };
        }
    }

    public class PropertyManagerPageCombobox : PropertyManagerPageControl
    {
        private readonly List<string> _items = new List<string>();
        private short _currentSelection = -1;

        /// <summary>Index of the selected item; -1 for none.</summary>
        public short CurrentSelection
        {
            get { return _currentSelection; }
            set { _currentSelection = value; UpdateView(); }
        }

        public void AddItems(object texts)
        {
            _items.AddRange(ToTexts(texts));
            UpdateView();
        }

        protected override Control NewView(int width)
        {
            return new ComboBox { Width = width, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = Caption };
        }

        protected override void ShowState()
        {
            var combo = (ComboBox)View;
            combo.BeginUpdate();
            combo.Items.Clear();
            combo.Items.AddRange(_items.ToArray());
            combo.EndUpdate();
            combo.SelectedIndex = _currentSelection >= 0 && _currentSelection < _items.Count ? _currentSelection : -1;
        }

        protected override void WireView()
        {
            var combo = (ComboBox)View;
            combo.SelectedIndexChanged += (sender, e) =>
            {
                if (IsUserChange)
                {
                    _currentSelection = (short)combo.SelectedIndex;
                    Send("OnComboboxSelectionChanged", handler => handler.OnComboboxSelectionChanged(Id, _currentSelection));
                }
            };
        }
    }

    /// <summary>The modal dialog a shown page is: its group boxes one under the other, then OK and Cancel.</summary>
    internal sealed class PropertyManagerPageDialog : Form
    {
        private const int GroupWidth = 320;
        private const int GroupPadding = 10;
        private const int GroupTop = 22;
        private const int ControlGap = 4;
        private const int IndentWidth = 16;
        private const int Spacing = 10;
        // Room left on the screen for the dialog's frame and its OK/Cancel row.
        private const int ScreenReserve = 140;

        private readonly PropertyManagerPage2 _page;
        private readonly ToolTip _toolTip = new ToolTip();

        public PropertyManagerPageDialog(PropertyManagerPage2 page)
        {
            _page = page;
            CloseReasonSent = swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Cancel;
            Text = page.Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Build();
        }

        /// <summary>The reason handed to the handler's OnClose.</summary>
        public swPropertyManagerPageCloseReasons_e CloseReasonSent { get; private set; }

        private void Build()
        {
            var content = new Panel { Location = new Point(0, 0), AutoScroll = true };
            int y = Spacing;
            foreach (PropertyManagerPageGroup group in _page.Groups)
            {
                if (!group.Visible)
                {
                    continue;
                }

                var box = new GroupBox { Text = group.Caption, Location = new Point(Spacing, y), Width = GroupWidth };
                int innerY = GroupTop;
                foreach (PropertyManagerPageControl control in group.Controls)
                {
                    int indent = control.Indented ? IndentWidth : 0;
                    Control view = control.CreateView(GroupWidth - 2 * GroupPadding - indent);
                    view.Location = new Point(GroupPadding + indent, innerY);
                    view.Visible = control.Visible;
                    if (control.Tip.Length > 0)
                    {
                        _toolTip.SetToolTip(view, control.Tip);
                    }

                    box.Controls.Add(view);
                    if (control.Visible)
                    {
                        innerY += view.Height + ControlGap;
                    }
                }

                box.Height = innerY + GroupPadding;
                content.Controls.Add(box);
                y += box.Height + Spacing;
            }

            int contentWidth = GroupWidth + 2 * Spacing + SystemInformation.VerticalScrollBarWidth;
            int maxContentHeight = Math.Max(200, Screen.PrimaryScreen.WorkingArea.Height - ScreenReserve);
            content.Size = new Size(contentWidth, Math.Min(y, maxContentHeight));
            Controls.Add(content);

            int buttonsTop = content.Bottom + Spacing;
            int right = contentWidth - Spacing;
            // Only the OK and Cancel flags of the page options are read; the CAD system's other
            // page options, such as a pushpin or preview button, have no effect here.
            if ((_page.Options & (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_CancelButton) != 0)
            {
                var cancel = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
                cancel.Location = new Point(right - cancel.Width, buttonsTop);
                Controls.Add(cancel);
                CancelButton = cancel;
                right = cancel.Left - 6;
            }

            if ((_page.Options & (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_OkayButton) != 0)
            {
                var ok = new System.Windows.Forms.Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
                ok.Location = new Point(right - ok.Width, buttonsTop);
                Controls.Add(ok);
            }

            ClientSize = new Size(contentWidth, buttonsTop + 28 + Spacing);
        }

        /// <summary>Keeps a dialog centred on a small owner from reaching past the screen's top or left edge.</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Rectangle area = Screen.FromControl(this).WorkingArea;
            if (Top < area.Top || Left < area.Left)
            {
                Location = new Point(Math.Max(area.Left, Left), Math.Max(area.Top, Top));
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            CloseReasonSent = DialogResult == DialogResult.OK
                ? swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay
                : swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Cancel;
            int reason = (int)CloseReasonSent;
            _page.Send("OnClose", () => _page.Handler.OnClose(reason));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (PropertyManagerPageGroup group in _page.Groups)
                {
                    foreach (PropertyManagerPageControl control in group.Controls)
                    {
                        control.DetachView();
                    }
                }

                _toolTip.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
