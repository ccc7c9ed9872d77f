/*
 * Implements the SolidWorks add-in entry point. COM registration writes or deletes the add-in's
 * registry key. ConnectToSW stores the application and command manager, sets the string language,
 * creates one command handler per area, and builds the part, assembly, drawing and utilities tabs;
 * DisconnectFromSW removes those tabs and groups and releases the COM objects. Buttons in the
 * Presentation definition classes name public methods on this class as callbacks, and each of
 * those methods forwards to a handler created in ConfigureDependencies. _swApp and _cmdMgr are
 * shared by all of these steps and are usable only between connect and disconnect.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SldWorks;
using SWPublished = SolidWorks.Interop.swpublished;

using LORLETIA.ProjectAssistant.Localization;
using LORLETIA.ProjectAssistant.Presentation;
using LORLETIA.ProjectAssistant.Presentation.CommandHandlers;
using LORLETIA.ProjectAssistant.Presentation.CommandTabs;
using LORLETIA.ProjectAssistant.Presentation.CommandTabs.Part;
using LORLETIA.ProjectAssistant.Presentation.CommandTabs.Utilities;

namespace LORLETIA.ProjectAssistant
{
    /// <summary>
    /// The fixed GUID, formatted with braces via ToString("B"), names the registry key that is
    /// written at registration and deleted at unregistration.
    /// </summary>
    [ComVisible(true), Guid("626DCFB0-0356-47B9-852E-BB21DC074A9E")]
    public class SwAddin : SWPublished.ISwAddin
    {
        #region Addin Description
        private const string AddinTitle = "LORLETIA Software";
        private const string AddinDescription = "Production Build";
        #endregion

        private ISldWorks _swApp;
        private ICommandManager _cmdMgr;
        /// <summary>
        /// Cookie from SolidWorks that identifies this add-in; it is passed to GetCommandManager
        /// and SetAddinCallbackInfo2.
        /// </summary>
        private int _addinCookie;

        #region COM Registration
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            //Delete the default toolbar folder from local app data
            try
            {
                // Recursively deletes the CommandManager folder under local application data; any
                // error here is ignored so that the registry step below still runs.
                string tbFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolidWorks\\UI_Shell\\CommandManager");
                if (System.IO.Directory.Exists(tbFolder)) { System.IO.Directory.Delete(tbFolder, true); }
            }
            catch { }

            // Writes under HKEY_LOCAL_MACHINE, which needs administrator rights; unlike the folder
            // deletion, a failure here is not caught and propagates out of registration.
            using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SolidWorks\Addins\" + t.GUID.ToString("B")))
            {
                rKey.SetValue(null, 0);  // Load at startup
                rKey.SetValue("Title", SwAddin.AddinTitle);
                rKey.SetValue("Description", SwAddin.AddinDescription);
            }
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            // Passing false makes the call return quietly when the key is already absent.
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\SolidWorks\Addins\" + t.GUID.ToString("B"), false);
        }
        #endregion

        #region IAddInCoreOnly Methods

        public bool ConnectToSW(object ThisSW, int Cookie)
        {
            _swApp = (ISldWorks)ThisSW;
            _addinCookie = Cookie;
            _cmdMgr = _swApp.GetCommandManager(_addinCookie);
            // Registers this instance as the callback target, so the nameof-built callback names
            // in the definition classes resolve to the public methods below.
            _swApp.SetAddinCallbackInfo2(0, this, _addinCookie);
            // Set before the handlers and tabs are created, so any Strings.Get call made in the
            // steps below uses this language.
            Strings.UseSolidWorksLanguage(_swApp.GetCurrentLanguage());
            ConfigureDependencies();
            // Handlers are created first, so every field that a callback forwards to is set before
            // the buttons exist.
            CommandTabBuilder();
            return true;
        }

        /// <summary>
        /// Tab removal and COM release happen in CommandTabRemover, which hides any exception, so
        /// this always reports success.
        /// </summary>
        public bool DisconnectFromSW()
        {
            CommandTabRemover();
            return true;
        }
        #endregion

        #region Dependencies

        LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_AddIn _addinCommandHandler;
        LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Part _partCommandHandler;
        LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Assembly _assemblyCommandHandler;
        LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Drawing _drawingCommandHandler;
        LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Converter _converterCommandHandler;

        private void ConfigureDependencies()
        {
            _addinCommandHandler = new LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_AddIn(_swApp);
            _partCommandHandler = new LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Part(_swApp);
            _assemblyCommandHandler = new LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Assembly(_swApp);
            _drawingCommandHandler = new LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Drawing(_swApp);
            // The converter handler is the only one built without the SolidWorks application
            // object.
            _converterCommandHandler = new LORLETIA.ProjectAssistant.Presentation.CommandHandlers.CommandHandler_Converter();
        }

        private void RemoveOrphanTabs()
        {
            // The numbers 1, 2 and 3 are the SolidWorks document types for part, assembly and
            // drawing; no orphan pass is made for the utilities group.
            LORLETIA.ProjectAssistant.Presentation.CommandTabs.CommandGroupRegistryHelper.RemoveOrphanAddinTabs(_cmdMgr, 1, new[] { PartCommandButtonDefinition._Part_cmdGroup_Name });
            LORLETIA.ProjectAssistant.Presentation.CommandTabs.CommandGroupRegistryHelper.RemoveOrphanAddinTabs(_cmdMgr, 2, new[] { AssemblyCommandButtonDefinition._Assembly_cmdGroup_Name });
            LORLETIA.ProjectAssistant.Presentation.CommandTabs.CommandGroupRegistryHelper.RemoveOrphanAddinTabs(_cmdMgr, 3, new[] { DrawingCommandButtonDefinition._Drawing_cmdGroup_Name });
        }

        #endregion

        #region CommandTabBuilder

        private void CommandTabBuilder()
        {
            RemoveOrphanTabs();

            PartCommandTabBuilder                partTabBuilder      = new PartCommandTabBuilder(_cmdMgr);
            partTabBuilder.Build();
            AssemblyCommandTabBuilder            assemblyTabBuilder  = new AssemblyCommandTabBuilder(_cmdMgr);
            assemblyTabBuilder.Build();
            DrawingCommandTabBuilder             drawingTabBuilder   = new DrawingCommandTabBuilder(_cmdMgr);
            drawingTabBuilder.Build();
            UtilitiesCommandTabBuilder           utilitiesTabBuilder = new UtilitiesCommandTabBuilder(_cmdMgr);
            utilitiesTabBuilder.Build();
        }

        /// <summary>
        /// Copies of the group IDs 1004, 2006, 3006 and 3001 from the definition classes.
        /// CommandTabRemover passes these, not the constants, to RemoveCommandGroup, so the two
        /// sets must stay equal.
        /// </summary>
        private int Part_cmdGroup_ID = 1004;
        private int Assembly_cmdGroup_ID = 2006;
        private int Drawing_cmdGroup_ID = 3006;
        private int Utilities_cmdGroup_ID = 3001;

        private void CommandTabRemover()
        {
            // One try block covers all four removals and both releases, so an exception in an
            // earlier removal skips the later removals and the COM releases.
            try
            {
                RemoveCommandTabAndGroup(1, PartCommandButtonDefinition._Part_cmdGroup_Name, Part_cmdGroup_ID);
                RemoveCommandTabAndGroup(2, AssemblyCommandButtonDefinition._Assembly_cmdGroup_Name, Assembly_cmdGroup_ID);
                RemoveCommandTabAndGroup(3, DrawingCommandButtonDefinition._Drawing_cmdGroup_Name, Drawing_cmdGroup_ID);
                // The utilities tab is built for no document (0).
                RemoveCommandTabAndGroup(0, UtilitiesCommandButtonDefinition._Utilities_cmdGroup_Name, Utilities_cmdGroup_ID);

                // The release comes after the removals because they still call through _cmdMgr;
                // the fields are not nulled, so they must not be used after this point.
                if (_cmdMgr != null) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_cmdMgr);
                if (_swApp != null) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_swApp);
            }
            catch (Exception) { }


        }

        private void RemoveCommandTabAndGroup(int docType, string cmdGroupName, int cmdGroupID)
        {
            // Tabs are removed before their group; a null _cmdMgr makes RemoveCommandGroup throw,
            // and CommandTabRemover catches that exception.
            LORLETIA.ProjectAssistant.Presentation.CommandTabs.CommandGroupRegistryHelper.RemoveAllCommandTabs(_cmdMgr, docType, cmdGroupName);
            _cmdMgr.RemoveCommandGroup(cmdGroupID);
        }

        #endregion

        #region Callback Methods
        // The methods in this section will be called when the user selects the menu items. 
        // For most of these methods to be visible in the callback drop down, they must be 
        // public methods on the add-in class. Most important is to make sure the callback 
        // method name matches the callback name created when the menu is defined. 

        public void OnShowAddinInfo() { _addinCommandHandler.OnShowAddinInfo(); }

        /// <summary>
        /// Each callback here is named by a _Callback constant through nameof and forwards straight
        /// to one handler.
        /// </summary>
        public void OnSetIsometricView() { _partCommandHandler.OnSetIsometricView(); }

        public void OnRenameCutList() { _partCommandHandler.OnRenameCutList(); }

        public void OnInsertCutListInfo() { _partCommandHandler.OnInsertCutListInfo(); }

        public void OnExportFlatPatterns() { _partCommandHandler.OnExportFlatPatterns(); }

        /// <summary>
        /// Bound to the OpenFileLocation buttons of the part, assembly and drawing groups, yet
        /// always uses the part handler.
        /// </summary>
        public void OnOpenFileLocation() { _partCommandHandler.OnOpenFileLocation(); }

        public void OnShowFileInfo() { _partCommandHandler.OnShowFileInfo(); }

        public void OnExportToIges() { _partCommandHandler.OnExportToIges(); }

        public void OnMoveComponentToOrigin() { _assemblyCommandHandler.OnMoveComponentToOrigin(); }

        public void OnStandardizeParts() { _assemblyCommandHandler.OnStandardizeParts(); }

        public void OnFixComponentToOrigin() { _assemblyCommandHandler.OnFixComponentToOrigin(); }

        public void OnSaveBodies() { _assemblyCommandHandler.OnSaveBodies(); }

        /// <summary>
        /// The drawing callbacks carry a Drawing infix that the handler methods drop; for example,
        /// OnExportDrawingToPdf calls OnExportToPdf.
        /// </summary>
        public void OnExportDrawingToPdf() { _drawingCommandHandler.OnExportToPdf(); }

        public void OnExportDrawingToDwg() { _drawingCommandHandler.OnExportToDwg(); }

        public void OnExportDrawingToDxf() { _drawingCommandHandler.OnExportToDxf(); }

        public void OnCreateBodyViews() { _drawingCommandHandler.OnCreateBodyViews(); }

        public void OnCreateFlatPatternViews() { _drawingCommandHandler.OnCreateFlatPatternViews(); }

        public void OnOpenConverter() { _converterCommandHandler.OnOpenConverter(); }

        public void OnClearAllCustomProperties()
        {

        }

        #endregion
    }
}
