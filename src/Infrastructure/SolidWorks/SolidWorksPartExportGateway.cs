/*
 * Saves the active part, rebuilds it, writes it silently to the given path with SaveAs3, and then
 * saves it once more. Each failed precondition, and each non-zero error code, raises
 * InvalidOperationException with a localized message.
 */
using System;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed class SolidWorksPartExportGateway : IPartExportGateway
    {
        private readonly ISldWorks _solidWorks;

        public SolidWorksPartExportGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        public void ExportActiveModel(string outputFilePath)
        {
            if (string.IsNullOrWhiteSpace(outputFilePath))
            {
                throw new ArgumentException("Output file path cannot be null or empty.", "outputFilePath");
            }

            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                throw new InvalidOperationException(Strings.Get("Common.NoActiveDocument"));
            }

            if (((IModelDoc2)model).GetType() != (int)swDocumentTypes_e.swDocPART)
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBePart"));
            }

            // A failed first save, or one that reports errors, stops the export before anything is
            // written to the output path.
            if (!SaveActiveModel(model))
            {
                throw new InvalidOperationException(Strings.Get("PartExport.SaveFailed"));
            }

            model.ForceRebuild3(false);
            int errors = model.SaveAs3(outputFilePath, 0, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);
            if (errors != 0)
            {
                // The message includes the output path and the raw SaveAs3 error code.
                throw new InvalidOperationException(Strings.Format("PartExport.Failed", outputFilePath, errors));
            }

            // The result of this second save is not checked, so the method returns normally once
            // the export itself has succeeded.
            SaveActiveModel(model);
        }

        private static bool SaveActiveModel(ModelDoc2 model)
        {
            int errors = 0;
            int warnings = 0;
            bool saved = model.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
            return saved && errors == 0;
        }
    }
}
