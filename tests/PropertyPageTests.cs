/*
 * Drives each property page the way the host does: it calls the control handlers, then OnClose
 * with the reason, then AfterClose. It checks what the page passes to the callbacks it was built
 * with. No host is involved, since the first constructor argument is null and the callbacks only
 * record their inputs. The assertions therefore see exactly what each page would hand on to the
 * use cases.
 */
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Presentation.PropertyPages;
using Xunit;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>The pages as the host drives them: control events, then the close reason (1 OK, 2 Cancel).</summary>
    public class PropertyPageTests
    {
        private static void Close(SolidWorks.Interop.swpublished.IPropertyManagerPage2Handler9 page, int reason)
        {
            page.OnClose(reason);
            page.AfterClose();
        }

        [Fact]
        public void RenamePage_RestoresTheOriginalNamesOnlyWhenCancelledAfterARename()
        {
            var original = new List<CutListItemInfo> { new CutListItemInfo("A", "A", CutListItemType.Sheet) };
            var renamed = new List<CutListItemInfo> { new CutListItemInfo("P-1", "P-1", CutListItemType.Sheet) };
            var prefixes = new List<string>();
            var restores = new List<(IReadOnlyList<CutListItemInfo> Current, IReadOnlyList<CutListItemInfo> Original)>();
            // Each page gets two callbacks. The rename callback records the prefix and returns the
            // fixed renamed list, and the restore callback records the pair of lists it receives.
            RenameCutListPropertyPage NewPage() => new RenameCutListPropertyPage(null, "Bracket", original,
                prefix => { prefixes.Add(prefix); return renamed; }, (current, old) => restores.Add((current, old)));

            var cancelledWithoutRename = NewPage();
            // Cancelling before any rename must not restore.
            Close(cancelledWithoutRename, 2);
            var keptAfterRename = NewPage();
            // Renaming without typing a prefix uses the file name Bracket as the default prefix.
            keptAfterRename.OnButtonPress(RenameCutListPropertyPage.RenameButtonId);
            // OK after a rename keeps the new names, so nothing is restored.
            Close(keptAfterRename, 1);
            var cancelledAfterRename = NewPage();
            cancelledAfterRename.OnTextboxChanged(RenameCutListPropertyPage.PrefixTextboxId, "P");
            cancelledAfterRename.OnButtonPress(RenameCutListPropertyPage.RenameButtonId);
            Close(cancelledAfterRename, 2);

            // Only the second and third pages renamed, first with the default prefix and then with
            // the typed one.
            Assert.Equal(new[] { "Bracket", "P" }, prefixes);
            var restore = Assert.Single(restores);
            // Assert.Same shows the restore receives the exact list the rename returned and the
            // exact original list the page was given.
            Assert.Same(renamed, restore.Current);
            Assert.Same(original, restore.Original);
        }

        [Fact]
        public void ExportPage_PassesTheChoicesOnOk_AndNothingOnCancel()
        {
            var exports = new List<ExportFlatPatternsOptions>();
            var page = new ExportFlatPatternsPropertyPage(null, new List<FlatPatternExportPreviewItem>(), "/parts",
                () => new List<FlatPatternExportPreviewItem>(), exports.Add);
            page.OnCheckboxCheck(ExportFlatPatternsPropertyPage.DwgCheckboxId, false);
            page.OnCheckboxCheck(ExportFlatPatternsPropertyPage.DxfCheckboxId, true);
            page.OnCheckboxCheck(ExportFlatPatternsPropertyPage.QuantityCheckboxId, true);
            page.OnOptionCheck(ExportFlatPatternsPropertyPage.CustomFolderOptionId);
            page.OnTextboxChanged(ExportFlatPatternsPropertyPage.CustomFolderTextboxId, "/out");

            // Cancel and then OK on the same page: the cancel sends nothing, and only the OK
            // passes the options on.
            Close(page, 2);
            Assert.Empty(exports);
            Close(page, 1);

            ExportFlatPatternsOptions options = Assert.Single(exports);
            Assert.False(options.ExportAsDwg);
            // Choosing the custom folder option sets ExportToCustomFolder and leaves
            // ExportToSeparateFolder off.
            Assert.True(options.ExportAsDxf && options.IncludeQuantityInFileName && options.ExportToCustomFolder);
            Assert.False(options.ExportToSeparateFolder);
            Assert.Equal("/out", options.CustomFolderPath);
        }

        [Fact]
        public void StandardizePage_BuildsTheOptionsFromItsControlsOnOk()
        {
            var runs = new List<PartStandardizationOptions>();
            var page = new StandardizePartsPropertyPage(null, runs.Add);
            page.OnCheckboxCheck(StandardizePartsPropertyPage.VolumeUnitsCheckboxId, true);
            // Index 3 of the volume combobox maps to Liters, and index 1 of the filter mode
            // combobox maps to StartsWith, as the assertions below show.
            page.OnComboboxSelectionChanged(StandardizePartsPropertyPage.VolumeUnitComboboxId, 3);
            page.OnComboboxSelectionChanged(StandardizePartsPropertyPage.NameFilterModeComboboxId, 1);
            page.OnTextboxChanged(StandardizePartsPropertyPage.NameFilterTextboxId, "Br");

            Close(page, 1);

            PartStandardizationOptions options = Assert.Single(runs);
            Assert.True(options.StandardizeUnitsVolume);
            Assert.Equal(VolumeUnit.Liters, options.VolumeUnit);
            Assert.Equal(NameFilterMode.StartsWith, options.NameFilterMode);
            Assert.Equal("Br", options.NameFilterText);
        }
    }
}
