using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SolidWorks.Interop.swpublished;
using SwConst;

namespace LORLETIA.ProjectAssistant.Presentation.PropertyPages
{
    /// <summary>
    /// Property manager page that renames the active part's cut-list items from a prefix: a prefix
    /// box, the list of items and a rename button. Cancel after a rename hands the renamed and the
    /// original items to the restore action; OK keeps the new names.
    /// </summary>
    /// <remarks>
    /// The page is its own handler. Its callbacks are public and keep the page's state themselves,
    /// so the page can be driven without being shown; the controls only exist while it is shown.
    /// </remarks>
    public sealed class RenameCutListPropertyPage : IPropertyManagerPage2Handler9
    {
        public const int PrefixTextboxId = 3;
        public const int RenameButtonId = 4;
        public const int ItemsListboxId = 6;
        public const int SubscribeButtonId = PropertyPageControls.SubscribeButtonId;

        private const int RenameGroupId = 1;
        private const int PrefixLabelId = 2;
        private const int ItemsLabelId = 5;

        private readonly ISldWorks _swApp;
        private readonly IReadOnlyList<CutListItemInfo> _originalItems;
        private readonly Func<string, IReadOnlyList<CutListItemInfo>?> _renameItems;
        private readonly Action<IReadOnlyList<CutListItemInfo>, IReadOnlyList<CutListItemInfo>> _restoreItems;

        private string _customNamePrefix;
        private IReadOnlyList<CutListItemInfo> _currentItems;
        // Set by a rename that returned items; only then does Cancel restore the original names.
        private bool _renamed;
        private int _closeReason;

        private PropertyManagerPageListbox? _itemsListbox;

        /// <param name="renameItems">
        /// Renames the items with the prefix and returns them as they now are; null leaves the
        /// list as it was.
        /// </param>
        /// <param name="restoreItems">
        /// Called with (current items, original items) when the page is cancelled after a rename.
        /// </param>
        public RenameCutListPropertyPage(
            ISldWorks swApp,
            string defaultCustomNamePrefix,
            IReadOnlyList<CutListItemInfo> initialItems,
            Func<string, IReadOnlyList<CutListItemInfo>?> renameItems,
            Action<IReadOnlyList<CutListItemInfo>, IReadOnlyList<CutListItemInfo>> restoreItems)
        {
            if (renameItems == null)
                throw new ArgumentNullException(nameof(renameItems));
            if (restoreItems == null)
                throw new ArgumentNullException(nameof(restoreItems));

            _swApp = swApp;
            _customNamePrefix = defaultCustomNamePrefix ?? string.Empty;
            _originalItems = initialItems ?? new List<CutListItemInfo>();
            _currentItems = _originalItems;
            _renameItems = renameItems;
            _restoreItems = restoreItems;
        }

        /// <summary>
        /// Builds the page and shows it; throws InvalidOperationException with a localized message
        /// when the host cannot create it.
        /// </summary>
        public void Show()
        {
            PropertyManagerPage2 page = PropertyPageControls.CreatePage(_swApp, Strings.Get("RenameCutListPage.Title"), this);

            IPropertyManagerPageGroup renameGroup = PropertyPageControls.AddGroup(
                page, RenameGroupId, Strings.Get("RenameCutListPage.Group"));
            PropertyPageControls.AddControl(renameGroup, PrefixLabelId, swPropertyManagerPageControlType_e.swControlType_Label,
                Strings.Get("RenameCutListPage.Prefix"), string.Empty);
            var prefixTextbox = (PropertyManagerPageTextbox)PropertyPageControls.AddControl(renameGroup, PrefixTextboxId,
                swPropertyManagerPageControlType_e.swControlType_Textbox,
                Strings.Get("RenameCutListPage.Prefix"), Strings.Get("RenameCutListPage.Prefix.Tip"));
            prefixTextbox.Text = _customNamePrefix;
            PropertyPageControls.AddControl(renameGroup, RenameButtonId, swPropertyManagerPageControlType_e.swControlType_Button,
                Strings.Get("RenameCutListPage.Rename"), Strings.Get("RenameCutListPage.Rename.Tip"));
            PropertyPageControls.AddControl(renameGroup, ItemsLabelId, swPropertyManagerPageControlType_e.swControlType_Label,
                Strings.Get("RenameCutListPage.Items"), string.Empty);
            _itemsListbox = (PropertyManagerPageListbox)PropertyPageControls.AddControl(renameGroup, ItemsListboxId,
                swPropertyManagerPageControlType_e.swControlType_Listbox,
                Strings.Get("RenameCutListPage.Items"), string.Empty);
            ShowItems();

            PropertyPageControls.AddSubscribeGroup(page);

            try
            {
                page.Show2(0);
            }
            finally
            {
                _itemsListbox = null;
            }
        }

        public void OnTextboxChanged(int id, string text)
        {
            if (id == PrefixTextboxId)
            {
                _customNamePrefix = text ?? string.Empty;
            }
        }

        public void OnButtonPress(int id)
        {
            if (id == RenameButtonId)
            {
                Rename();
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
        /// Anything but OK after a rename restores the original names, once; the model is changed
        /// only after the page has gone.
        /// </summary>
        public void AfterClose()
        {
            if (_closeReason == (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay || !_renamed)
            {
                return;
            }

            _renamed = false;
            _restoreItems(_currentItems, _originalItems);
        }

        public void OnCheckboxCheck(int id, bool isChecked)
        {
        }

        public void OnOptionCheck(int id)
        {
        }

        public void OnListboxSelectionChanged(int id, int item)
        {
        }

        public void OnComboboxSelectionChanged(int id, int item)
        {
        }

        private void Rename()
        {
            IReadOnlyList<CutListItemInfo>? renamedItems = _renameItems(_customNamePrefix);
            if (renamedItems == null)
            {
                return;
            }

            _currentItems = renamedItems;
            _renamed = true;
            ShowItems();
        }

        private void ShowItems()
        {
            if (_itemsListbox == null)
            {
                return;
            }

            var names = new string[_currentItems.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = _currentItems[i].CurrentName;
            }

            _itemsListbox.Clear();
            _itemsListbox.AddItems(names);
        }

    }
}
