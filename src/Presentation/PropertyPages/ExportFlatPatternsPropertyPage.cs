using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Application.UseCases.Parts;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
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
        public const int DwgCheckboxId = 2;
        public const int DxfCheckboxId = 3;
        public const int QuantityCheckboxId = 5;
        public const int PartFolderOptionId = 7;
        public const int SeparateFolderOptionId = 8;
        public const int CustomFolderOptionId = 9;
        public const int CustomFolderTextboxId = 10;
        public const int PreviewListboxId = 12;
        public const int RecalculateButtonId = 13;
        public const int SubscribeButtonId = 24;

        private const int FormatGroupId = 1;
        private const int FileNameGroupId = 4;
        private const int FolderGroupId = 6;
        private const int PreviewGroupId = 11;
        private const int SubscribeGroupId = 20;
        private const int SubscribeLine1Id = 21;
        private const int SubscribeLine2Id = 22;
        private const int SubscribeLine3Id = 23;

        private const int PageOptions = (int)(swPropertyManagerPageOptions_e.swPropertyManagerOptions_OkayButton
            | swPropertyManagerPageOptions_e.swPropertyManagerOptions_CancelButton);
        private const int GroupOptions = (int)swAddGroupBoxOptions_e.swGroupBoxOptions_Visible;
        private const int ControlOptions = (int)(swAddControlOptions_e.swControlOptions_Visible
            | swAddControlOptions_e.swControlOptions_Enabled);

        private readonly ISldWorks _swApp;
        private readonly Func<IReadOnlyList<FlatPatternExportPreviewItem>> _recalculateItems;
        private readonly Action<ExportFlatPatternsOptions> _export;

        private IReadOnlyList<FlatPatternExportPreviewItem> _items;
        private bool _exportAsDwg = true;
        private bool _exportAsDxf;
        private bool _includeQuantityInFileName;
        // One of the three folder option ids.
        private int _folderOptionId = SeparateFolderOptionId;
        private string _customFolderPath;
        private int _closeReason;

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
            int errors = 0;
            var page = _swApp.CreatePropertyManagerPage(
                Strings.Get("FlatPatternsPage.Title"), PageOptions, this, ref errors) as PropertyManagerPage2;
            if (page == null)
            {
                throw new InvalidOperationException(Strings.Get("PropertyPage.CreateFailed"));
            }

            var formatGroup = (IPropertyManagerPageGroup)page.AddGroupBox(
                FormatGroupId, Strings.Get("FlatPatternsPage.FormatGroup"), GroupOptions);
            var dwgCheckbox = (PropertyManagerPageCheckbox)AddControl(formatGroup, DwgCheckboxId,
                swPropertyManagerPageControlType_e.swControlType_Checkbox,
                Strings.Get("FlatPatternsPage.Dwg"), Strings.Get("FlatPatternsPage.Dwg.Tip"));
            dwgCheckbox.Checked = _exportAsDwg;
            var dxfCheckbox = (PropertyManagerPageCheckbox)AddControl(formatGroup, DxfCheckboxId,
                swPropertyManagerPageControlType_e.swControlType_Checkbox,
                Strings.Get("FlatPatternsPage.Dxf"), Strings.Get("FlatPatternsPage.Dxf.Tip"));
            dxfCheckbox.Checked = _exportAsDxf;

            var fileNameGroup = (IPropertyManagerPageGroup)page.AddGroupBox(
                FileNameGroupId, Strings.Get("FlatPatternsPage.FileNameGroup"), GroupOptions);
            var quantityCheckbox = (PropertyManagerPageCheckbox)AddControl(fileNameGroup, QuantityCheckboxId,
                swPropertyManagerPageControlType_e.swControlType_Checkbox,
                Strings.Get("FlatPatternsPage.Quantity"), Strings.Get("FlatPatternsPage.Quantity.Tip"));
            quantityCheckbox.Checked = _includeQuantityInFileName;

            var folderGroup = (IPropertyManagerPageGroup)page.AddGroupBox(
                FolderGroupId, Strings.Get("FlatPatternsPage.FolderGroup"), GroupOptions);
            AddFolderOption(folderGroup, PartFolderOptionId, Strings.Get("FlatPatternsPage.PartFolder"));
            AddFolderOption(folderGroup, SeparateFolderOptionId, Strings.Format(
                "FlatPatternsPage.SeparateFolder", UseCase_Part_ExportFlatPatterns.ExportSubFolderName));
            AddFolderOption(folderGroup, CustomFolderOptionId, Strings.Get("FlatPatternsPage.CustomFolder"));
            _customFolderTextbox = (PropertyManagerPageTextbox)folderGroup.AddControl2(CustomFolderTextboxId,
                (short)swPropertyManagerPageControlType_e.swControlType_Textbox,
                Strings.Get("FlatPatternsPage.CustomFolder"),
                (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_Indent,
                ControlOptions,
                Strings.Get("FlatPatternsPage.CustomFolder.Tip"));
            _customFolderTextbox.Text = _customFolderPath;
            EnableCustomFolderPath();

            var previewGroup = (IPropertyManagerPageGroup)page.AddGroupBox(
                PreviewGroupId, Strings.Get("FlatPatternsPage.PreviewGroup"), GroupOptions);
            _previewListbox = (PropertyManagerPageListbox)AddControl(previewGroup, PreviewListboxId,
                swPropertyManagerPageControlType_e.swControlType_Listbox,
                Strings.Get("FlatPatternsPage.PreviewGroup"), string.Empty);
            ShowPreview();
            AddControl(previewGroup, RecalculateButtonId, swPropertyManagerPageControlType_e.swControlType_Button,
                Strings.Get("FlatPatternsPage.Recalculate"), Strings.Get("FlatPatternsPage.Recalculate.Tip"));

            var subscribeGroup = (IPropertyManagerPageGroup)page.AddGroupBox(
                SubscribeGroupId, SubscribeCallToActionHelper.GroupTitle, GroupOptions);
            object subscribeButton = SubscribeCallToActionHelper.AddContent(subscribeGroup,
                SubscribeLine1Id, SubscribeLine2Id, SubscribeLine3Id, SubscribeButtonId, ControlOptions);
            SubscribeCallToActionHelper.Style(subscribeButton);

            try
            {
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
                OpenChannel();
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
            if (_closeReason != (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay)
            {
                return;
            }

            _closeReason = 0;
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
                IReadOnlyList<FlatPatternExportPreviewItem> items = _recalculateItems();
                if (items != null)
                {
                    _items = items;
                    ShowPreview();
                }
            }
            catch (Exception ex)
            {
                ShowUnexpectedError(ex);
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
                names.Add(item.GetExportName(_includeQuantityInFileName));
            }

            if (names.Count == 0)
            {
                names.Add(Strings.Get("FlatPatternsPage.NoItems"));
            }

            _previewListbox.Clear();
            _previewListbox.AddItems(names.ToArray());
        }

        private void EnableCustomFolderPath()
        {
            if (_customFolderTextbox != null)
            {
                _customFolderTextbox.Enabled = _folderOptionId == CustomFolderOptionId;
            }
        }

        private void AddFolderOption(IPropertyManagerPageGroup group, int id, string caption)
        {
            var option = (PropertyManagerPageOption)AddControl(group, id,
                swPropertyManagerPageControlType_e.swControlType_Option, caption, string.Empty);
            option.Checked = id == _folderOptionId;
        }

        private void OpenChannel()
        {
            // The page stays open when no browser starts; the user is told why.
            try
            {
                SubscribeCallToActionHelper.OpenChannel();
            }
            catch (Exception ex)
            {
                ShowUnexpectedError(ex);
            }
        }

        private void ShowUnexpectedError(Exception ex)
        {
            new SolidWorksUserNotifier(_swApp).ShowMessage(Strings.Format("Common.UnexpectedError", ex.Message));
        }

        private static object AddControl(
            IPropertyManagerPageGroup group,
            int id,
            swPropertyManagerPageControlType_e type,
            string caption,
            string tip)
        {
            return group.AddControl2(id, (short)type, caption,
                (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge, ControlOptions, tip);
        }
    }
}
