/*
 * Lists the external file references of the active document whose read state is one of three
 * attention states, returning each matching path once. With no active document, or no file or
 * state data, the list is empty.
 */
using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Domain.Ports;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed class SolidWorksInsertedPartsGateway : IInsertedPartsGateway
    {
        /// <summary>
        /// Read-state codes that mark a reference as needing attention; every other state is
        /// ignored.
        /// </summary>
        private const int OpenedOutOfDateState = 0;
        private const int MissingOpenState = 4;
        private const int FailedOpenState = 5;

        private readonly ISldWorks _solidWorks;

        public SolidWorksInsertedPartsGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        public IReadOnlyList<string> GetOutOfDateInsertedPartNames()
        {
            List<string> names = new List<string>();
            ModelDoc2 activeDoc = _solidWorks.ActiveDoc as ModelDoc2;
            if (activeDoc == null)
            {
                return names;
            }

            ModelDocExtension ext = activeDoc.Extension;
            object retData, status, filenames, readStates, saveFlags, configNames, saveNames, loadedConfigs, docTypes;
            ext.ListExternalFileReferences2(out retData, out status, out filenames, out saveFlags, out readStates, out configNames, out saveNames, out loadedConfigs, out docTypes);
            if (filenames == null || readStates == null)
            {
                return names;
            }

            Array fileArray = (Array)filenames;
            Array stateArray = (Array)readStates;
            // The file and state arrays are read in parallel, and only up to the shorter length,
            // so file entry i pairs with state entry i.
            for (int i = 0; i < fileArray.Length && i < stateArray.Length; i++)
            {
                int state = Convert.ToInt32(stateArray.GetValue(i));
                if (state == OpenedOutOfDateState ||
                    state == MissingOpenState ||
                    state == FailedOpenState)
                {
                    string filePath = fileArray.GetValue(i)?.ToString();
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // Duplicates are dropped with a case-sensitive string comparison, so a
                        // path listed twice is returned once.
                        if (!names.Contains(filePath))
                        {
                            names.Add(filePath);
                        }
                    }
                }
            }
            return names;
        }

        public void UpdateAllExternalFileReferences()
        {
            throw new NotImplementedException("The right call to update external references without breaking them has not been identified yet.");
        }
    }
}
