using System.IO;
using LORLETIA.ProjectAssistant.Domain.Enums;
using LORLETIA.ProjectAssistant.Domain.Models;
using LORLETIA.ProjectAssistant.Domain.Ports;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    /// <summary>
    /// Describes the document active in SolidWorks at the moment of the call.
    /// </summary>
    public sealed class SolidWorksActiveDocumentGateway : IActiveDocumentGateway
    {
        private readonly ISldWorks _solidWorks;

        public SolidWorksActiveDocumentGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        /// <summary>
        /// Returns null when no document is open. A document that was never saved has an empty
        /// path, folder and file name and counts as unsaved.
        /// </summary>
        public ActiveDocumentInfo GetActiveDocument()
        {
            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                return null;
            }

            string filePath = model.GetPathName() ?? string.Empty;
            bool isSaved = filePath.Length > 0;

            return new ActiveDocumentInfo(
                MapDocumentType(model.GetType()),
                filePath,
                isSaved ? Path.GetDirectoryName(filePath) : string.Empty,
                isSaved ? Path.GetFileNameWithoutExtension(filePath) : string.Empty,
                isSaved,
                model.GetActiveSketch2() != null);
        }

        private static DocumentType MapDocumentType(int documentType)
        {
            switch (documentType)
            {
                case (int)swDocumentTypes_e.swDocPART:
                    return DocumentType.Part;
                case (int)swDocumentTypes_e.swDocASSEMBLY:
                    return DocumentType.Assembly;
                case (int)swDocumentTypes_e.swDocDRAWING:
                    return DocumentType.Drawing;
                default:
                    return DocumentType.Unknown;
            }
        }
    }
}
