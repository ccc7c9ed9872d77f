using System;
using System.Linq;
using System.Reflection;
using LORLETIA.ProjectAssistant.Application.UseCases.Application;
using LORLETIA.ProjectAssistant.Localization;
using LORLETIA.ProjectAssistant.Presentation;
using Microsoft.Win32;
using SldWorks;
using Xunit;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>The add-in as the host loads it: registration, connection, tabs, disconnection.</summary>
    public class AddinTests
    {
        private const string AddinKey = @"SOFTWARE\SolidWorks\Addins\{626dcfb0-0356-47b9-852e-bb21dc074a9e}";

        /// <summary>
        /// Reads only const fields (IsLiteral excludes static readonly ones) whose names end in
        /// "_Callback", and sorts their values so the comparison with TabCallbacks ignores
        /// declaration and button order.
        /// </summary>
        private static string[] CallbacksOf(Type definition)
        {
            return definition.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.Name.EndsWith("_Callback")).Select(f => (string)f.GetValue(null)).OrderBy(c => c).ToArray();
        }

        private static string[] TabCallbacks(CommandManager commands, int docType, string tabName)
        {
            // Single throws when the document type has no tab with this name or has two, so a
            // missing or duplicated tab fails the test here.
            CommandTab tab = commands.TabsFor(docType).Single(t => t.Name == tabName);
            // Flattens every box of the tab into command ids and maps each id back to its
            // registered command's callback name.
            return tab.Boxes.SelectMany(b => b.CommandIds).Select(id => commands.FindCommand(id).Callback).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void ConnectToSW_BuildsEveryTabWithTheButtonsItsDefinitionNames()
        {
            var app = new SldWorksApp();
            var addin = new SwAddin();

            // The numbers passed to TabsFor below follow swDocumentTypes_e in the stub: 0 none
            // (where the utilities tab lives), 1 part, 2 assembly, 3 drawing.
            Assert.True(addin.ConnectToSW(app, 7));

            Assert.Same(addin, app.CallbackTarget);
            Assert.Equal(CallbacksOf(typeof(PartCommandButtonDefinition)), TabCallbacks(app.Commands, 1, PartCommandButtonDefinition._Part_cmdGroup_Name));
            Assert.Equal(CallbacksOf(typeof(AssemblyCommandButtonDefinition)), TabCallbacks(app.Commands, 2, AssemblyCommandButtonDefinition._Assembly_cmdGroup_Name));
            Assert.Equal(CallbacksOf(typeof(DrawingCommandButtonDefinition)), TabCallbacks(app.Commands, 3, DrawingCommandButtonDefinition._Drawing_cmdGroup_Name));
            Assert.Equal(CallbacksOf(typeof(UtilitiesCommandButtonDefinition)), TabCallbacks(app.Commands, 0, UtilitiesCommandButtonDefinition._Utilities_cmdGroup_Name));
            // Type.GetMethod(string) returns null when no public method has that name, and throws
            // if the name is overloaded, so each part callback must name exactly one public
            // SwAddin method.
            Assert.All(CallbacksOf(typeof(PartCommandButtonDefinition)), c => Assert.NotNull(typeof(SwAddin).GetMethod(c)));
        }

        [Fact]
        public void DisconnectFromSW_RemovesEveryTabAndGroupConnectAdded()
        {
            var app = new SldWorksApp();
            var addin = new SwAddin();
            addin.ConnectToSW(app, 7);

            Assert.True(addin.DisconnectFromSW());

            // All four document types are checked, including 0, so a tab left behind on any of
            // them fails.
            Assert.All(new[] { 0, 1, 2, 3 }, docType => Assert.Empty(app.Commands.TabsFor(docType)));
            Assert.Empty(app.Commands.Groups);
        }

        [Fact]
        public void Registration_WritesTheAddinKeyWithItsTitle_AndUnregistrationRemovesIt()
        {
            // Writes to the machine's real registry under HKLM, which on Windows usually needs
            // elevated rights.
            SwAddin.RegisterFunction(typeof(SwAddin));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AddinKey))
            {
                Assert.NotNull(key);
                Assert.Equal("LORLETIA Software", key.GetValue("Title"));
            }

            SwAddin.UnregisterFunction(typeof(SwAddin));

            Assert.Null(Registry.LocalMachine.OpenSubKey(AddinKey));
        }

        [Fact]
        public void AddinInfo_ReportsVersionBuildNameAndLanguage()
        {
            var notifier = new RecordingNotifier();
            // Picks the language by the host's language name; the last assert expects the
            // resulting language code "en" in the message.
            Strings.UseSolidWorksLanguage("English");

            new UseCase_Application_ShowAddinInfo(notifier, "1.0.0", Strings.Get("AddinInfo.Build.Production")).Execute();

            string message = Assert.Single(notifier.Messages);
            Assert.Contains("1.0.0", message);
            Assert.Contains(Strings.Get("AddinInfo.Build.Production"), message);
            Assert.Contains("en", message);
        }
    }
}
