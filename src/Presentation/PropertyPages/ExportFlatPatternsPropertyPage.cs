/*
 * Collects the flat-pattern export choices in a SolidWorks property manager page and hands them to
 * a caller-supplied export delegate when the page closes with OK. The fields hold every choice.
 * Show builds the controls from those fields through PropertyPageControls, and the host's
 * callbacks write changes back into the fields and refresh the preview or the custom-folder box.
 * OnClose only records the reason; AfterClose reads it later, so OnClose must run first for an
 * export to happen. The page only keeps choices and renders names: the recalculate and export
 * delegates do the real work.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Application.UseCases.Parts;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SolidWorks.Interop.swpublished;
using SwConst;

namespace LORLETIA.ProjectAssistant.Presentation.PropertyPages
{
    /// <summary>
    /// Property manager page for exporting flat patterns: DWG and DXF, quantity in the file name,
    /// the target folder (next to the part, the separate subfolder or a custom folder), and a
    /// preview of the export names with a recalculate button. OK hands the choices to the export
    /// action; Cancel exports nothing.
    /// </summary>
    /// <remarks>
    /// The page is its own handler. Its callbacks are public and keep the page's state themselves,
    /// so the page can be driven without being shown; the controls only exist while it is shown.
    /// </remarks>
    public sealed class ExportFlatPatternsPropertyPage : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Control ids are public so code can call the callbacks without showing the page. They
        /// share one id space with the private group ids below and with the subscribe ids 20 to 24
        /// from PropertyPageControls, so a new id must not reuse any of these.
        /// </summary>
        public const int DwgCheckboxId = 2;
        public const int DxfCheckboxId = 3;
        public const int QuantityCheckboxId = 5;
        public const int PartFolderOptionId = 7;
        public const int SeparateFolderOptionId = 8;
        public const int CustomFolderOptionId = 9;
        public const int CustomFolderTextboxId = 10;
        public const int PreviewListboxId = 12;
        public const int RecalculateButtonId = 13;
        /// <summary>
        /// Reusing the shared id lets OnButtonPress recognise the subscribe button that
        /// AddSubscribeGroup puts on every page.
        /// </summary>
        public const int SubscribeButtonId = PropertyPageControls.SubscribeButtonId;

        private const int FormatGroupId = 1;
        private const int FileNameGroupId = 4;
        private const int FolderGroupId = 6;
        private const int PreviewGroupId = 11;

        private readonly ISldWorks _swApp;
        private readonly Func<IReadOnlyList<FlatPatternExportPreviewItem>> _recalculateItems;
        private readonly Action<ExportFlatPatternsOptions> _export;

        /// <summary>
        /// Never null: the constructor defaults it to an empty list, and Recalculate replaces it
        /// only with a non-null result.
        /// </summary>
        private IReadOnlyList<FlatPatternExportPreviewItem> _items;
        private bool _exportAsDwg = true;
        private bool _exportAsDxf;
        private bool _includeQuantityInFileName;
        // One of the three folder option ids.
        private int _folderOptionId = SeparateFolderOptionId;
        private string _customFolderPath;
        /// <summary>
        /// Stays 0 until OnClose. AfterClose sets it back to 0 after exporting, so a second
        /// AfterClose with no new OnClose exports nothing.
        /// </summary>
        private int _closeReason;

        /// <summary>
        /// These are set only while Show runs. ShowPreview and EnableCustomFolderPath check them
        /// for null, so callbacks made outside Show change only the fields.
        /// </summary>
        private PropertyManagerPageTextbox? _customFolderTextbox;
        private PropertyManagerPageListbox? _previewListbox;

        /// <param name="defaultFolderPath">The custom folder the page starts with.</param>
        /// <param name="recalculateItems">Refreshes the cut-list information and returns the new preview.</param>
        /// <param name="export">Called with the choices when the page is closed with OK.</param>
        public ExportFlatPatternsPropertyPage(
            ISldWorks swApp,
            IReadOnlyList<FlatPatternExportPreviewItem> initialItems,
            string defaultFolderPath,
            Func<IReadOnlyList<FlatPatternExportPreviewItem>> recalculateItems,
            Action<ExportFlatPatternsOptions> export)
        {
            if (recalculateItems == null)
                throw new ArgumentNullException(nameof(recalculateItems));
            if (export == null)
                throw new ArgumentNullException(nameof(export));

            _swApp = swApp;
            // A null list becomes empty, so the preview shows the NoItems line instead of failing.
            _items = initialItems ?? new List<FlatPatternExportPreviewItem>();
            _customFolderPath = defaultFolderPath ?? string.Empty;
            _recalculateItems = recalculateItems;
            _export = export;
        }

        /// <summary>
        /// Builds the page and shows it; throws InvalidOperationException with a localized message
        /// when the host cannot create it.
        /// </summary>
        public void Show()
        {
            // If the host refuses the page, CreatePage throws before any control is built.
            PropertyManagerPage2 page = PropertyPageControls.CreatePage(_swApp, Strings.Get("FlatPatternsPage.Title"), this);

            var formatGroup = PropertyPageControls.AddGroup(
                page, FormatGroupId, Strings.Get("FlatPatternsPage.FormatGroup"));
            var dwgCheckbox = (PropertyManagerPageCheckbox)PropertyPageControls.AddControl(formatGroup, DwgCheckboxId,
                swPropertyManagerPageControlType_e.swControlType_Checkbox,
                Strings.Get("FlatPatternsPage.Dwg"), Strings.Get("FlatPatternsPage.Dwg.Tip"));
            // Controls start from the fields rather than fixed defaults, so showing the page again
            // brings back the earlier choices.
            dwgCheckbox.Checked = _exportAsDwg;
            var dxfCheckbox = (PropertyManagerPageCheckbox)PropertyPageControls.AddControl(formatGroup, DxfCheckboxId,
                swPropertyManagerPageControlType_e.swControlType_Checkbox,
                Strings.Get("FlatPatternsPage.Dxf"), Strings.Get("FlatPatternsPage.Dxf.Tip"));
            dxfCheckbox.Checked = _exportAsDxf;

            var fileNameGroup = PropertyPageControls.AddGroup(
                page, FileNameGroupId, Strings.Get("FlatPatternsPage.FileNameGroup"));
            var quantityCheckbox = (PropertyManagerPageCheckbox)PropertyPageControls.AddControl(fileNameGroup, QuantityCheckboxId,
                swPropertyManagerPageControlType_e.swControlType_Checkbox,
                Strings.Get("FlatPatternsPage.Quantity"), Strings.Get("FlatPatternsPage.Quantity.Tip"));
            quantityCheckbox.Checked = _includeQuantityInFileName;

            var folderGroup = PropertyPageControls.AddGroup(
                page, FolderGroupId, Strings.Get("FlatPatternsPage.FolderGroup"));
            // AddFolderOption checks only the option whose id equals _folderOptionId, so exactly
            // one of the three starts selected (the separate folder by default).
            AddFolderOption(folderGroup, PartFolderOptionId, Strings.Get("FlatPatternsPage.PartFolder"));
            AddFolderOption(folderGroup, SeparateFolderOptionId, Strings.Format(
                "FlatPatternsPage.SeparateFolder", UseCase_Part_ExportFlatPatterns.ExportSubFolderName));
            AddFolderOption(folderGroup, CustomFolderOptionId, Strings.Get("FlatPatternsPage.CustomFolder"));
            // The trailing true indents the textbox under the custom-folder option.
            _customFolderTextbox = (PropertyManagerPageTextbox)PropertyPageControls.AddControl(folderGroup,
                CustomFolderTextboxId, swPropertyManagerPageControlType_e.swControlType_Textbox,
                Strings.Get("FlatPatternsPage.CustomFolder"), Strings.Get("FlatPatternsPage.CustomFolder.Tip"), true);
            _customFolderTextbox.Text = _customFolderPath;
            // This must come after the textbox is assigned, or the box would keep its default
            // enabled state. The box is enabled only when the custom option is selected.
            EnableCustomFolderPath();

            var previewGroup = PropertyPageControls.AddGroup(
                page, PreviewGroupId, Strings.Get("FlatPatternsPage.PreviewGroup"));
            _previewListbox = (PropertyManagerPageListbox)PropertyPageControls.AddControl(previewGroup, PreviewListboxId,
                swPropertyManagerPageControlType_e.swControlType_Listbox,
                Strings.Get("FlatPatternsPage.PreviewGroup"), string.Empty);
            // This must follow the listbox assignment; ShowPreview returns early while the listbox
            // is null.
            ShowPreview();
            PropertyPageControls.AddControl(previewGroup, RecalculateButtonId, swPropertyManagerPageControlType_e.swControlType_Button,
                Strings.Get("FlatPatternsPage.Recalculate"), Strings.Get("FlatPatternsPage.Recalculate.Tip"));

            PropertyPageControls.AddSubscribeGroup(page);

            try
            {
                // When Show2 returns, whether normally or by throwing, the finally block drops the
                // control references. Later callbacks then stop touching controls of a page that
                // has gone.
                page.Show2(0);
            }
            finally
            {
                _customFolderTextbox = null;
                _previewListbox = null;
            }
        }

        public void OnCheckboxCheck(int id, bool isChecked)
        {
            switch (id)
            {
                case DwgCheckboxId:
                    _exportAsDwg = isChecked;
                    break;
                case DxfCheckboxId:
                    _exportAsDxf = isChecked;
                    break;
                case QuantityCheckboxId:
                    // Each preview item holds both names, so the list switches without a refresh.
                    _includeQuantityInFileName = isChecked;
                    ShowPreview();
                    break;
            }
        }

        public void OnOptionCheck(int id)
        {
            // Any other id is ignored, so _folderOptionId always holds one of the three option
            // ids.
            if (id == PartFolderOptionId || id == SeparateFolderOptionId || id == CustomFolderOptionId)
            {
                _folderOptionId = id;
                EnableCustomFolderPath();
            }
        }

        public void OnTextboxChanged(int id, string text)
        {
            if (id == CustomFolderTextboxId)
            {
                // The text is kept even while the box is disabled, and it may be blank. It is only
                // used when the custom option is selected at OK.
                _customFolderPath = text ?? string.Empty;
            }
        }

        public void OnButtonPress(int id)
        {
            if (id == RecalculateButtonId)
            {
                Recalculate();
            }
            else if (id == SubscribeButtonId)
            {
                PropertyPageControls.OpenChannel(_swApp);
            }
        }

        public void OnClose(int reason)
        {
            _closeReason = reason;
        }

        /// <summary>
        /// Exports only after OK, once the page has gone, so the export's messages are not hidden
        /// behind it. A blank custom folder is left for the export to report.
        /// </summary>
        public void AfterClose()
        {
            // Cancel or any other close reason exports nothing and leaves _closeReason as it is.
            if (_closeReason != (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay)
            {
                return;
            }

            _closeReason = 0;
            // The folder choice becomes two flags. Custom folder gives (false, true), separate
            // folder gives (true, false), and the part's own folder gives (false, false). The
            // custom path is passed every time, even when it is unused.
            _export(new ExportFlatPatternsOptions(
                _exportAsDwg,
                _exportAsDxf,
                _includeQuantityInFileName,
                _folderOptionId == SeparateFolderOptionId,
                _folderOptionId == CustomFolderOptionId,
                _customFolderPath));
        }

        public void OnListboxSelectionChanged(int id, int item)
        {
        }

        public void OnComboboxSelectionChanged(int id, int item)
        {
        }

        private void Recalculate()
        {
            // A failure leaves the previous preview in place and tells the user.
            try
            {
                // If the delegate returns null, the current list and preview stay as they were.
                IReadOnlyList<FlatPatternExportPreviewItem> items = _recalculateItems();
                if (items != null)
                {
                    _items = items;
                    ShowPreview();
                }
            }
            catch (Exception ex)
            {
                PropertyPageControls.ShowUnexpectedError(_swApp, ex);
            }
        }

        private void ShowPreview()
        {
            if (_previewListbox == null)
            {
                return;
            }

            var names = new List<string>();
            foreach (FlatPatternExportPreviewItem item in _items)
            {
                // Each item gives the name for the current quantity setting. The same items
                // therefore render both ways, and only the flag decides which name appears.
                names.Add(item.GetExportName(_includeQuantityInFileName));
            }

            // An empty list still shows one line, the localized NoItems text, so the preview is
            // never blank.
            if (names.Count == 0)
            {
                names.Add(Strings.Get("FlatPatternsPage.NoItems"));
            }

            // Clearing first stops new names from being appended after the old ones.
            _previewListbox.Clear();
            _previewListbox.AddItems(names.ToArray());
        }

        private void EnableCustomFolderPath()
        {
            if (_customFolderTextbox != null)
            {
                // The box can only be edited while the custom option is selected. Picking part or
                // separate folder disables it but keeps its text.
                _customFolderTextbox.Enabled = _folderOptionId == CustomFolderOptionId;
            }
        }

        private void AddFolderOption(IPropertyManagerPageGroup group, int id, string caption)
        {
            var option = (PropertyManagerPageOption)PropertyPageControls.AddControl(group, id,
                swPropertyManagerPageControlType_e.swControlType_Option, caption, string.Empty);
            // The option is checked only if its id matches the current choice.
            option.Checked = id == _folderOptionId;
        }

    }
}
