using System;
using LORLETIA.ProjectAssistant.Infrastructure.SolidWorks;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Presentation.PropertyPages
{
    /// <summary>
    /// What the add-in's property manager pages build alike: an OK/Cancel page, visible group
    /// boxes and enabled controls, and the subscribe group with its button.
    /// </summary>
    internal static class PropertyPageControls
    {
        /// <summary>
        /// The subscribe button's id on every page; the group and its lines take 20 to 23.
        /// </summary>
        public const int SubscribeButtonId = 24;

        private const int SubscribeGroupId = 20;
        private const int SubscribeLine1Id = 21;
        private const int SubscribeLine2Id = 22;
        private const int SubscribeLine3Id = 23;

        private const int PageOptions = (int)(swPropertyManagerPageOptions_e.swPropertyManagerOptions_OkayButton
            | swPropertyManagerPageOptions_e.swPropertyManagerOptions_CancelButton);
        private const int GroupOptions = (int)swAddGroupBoxOptions_e.swGroupBoxOptions_Visible;
        private const int ControlOptions = (int)(swAddControlOptions_e.swControlOptions_Visible
            | swAddControlOptions_e.swControlOptions_Enabled);

        /// <summary>
        /// Creates the page with the handler that gets its events; throws
        /// InvalidOperationException with a localized message when the host cannot create it.
        /// </summary>
        public static PropertyManagerPage2 CreatePage(ISldWorks swApp, string title, object handler)
        {
            int errors = 0;
            var page = swApp.CreatePropertyManagerPage(title, PageOptions, handler, ref errors) as PropertyManagerPage2;
            if (page == null)
            {
                throw new InvalidOperationException(Strings.Get("PropertyPage.CreateFailed"));
            }

            return page;
        }

        public static IPropertyManagerPageGroup AddGroup(PropertyManagerPage2 page, int id, string caption)
        {
            return (IPropertyManagerPageGroup)page.AddGroupBox(id, caption, GroupOptions);
        }

        public static object AddControl(
            IPropertyManagerPageGroup group,
            int id,
            swPropertyManagerPageControlType_e type,
            string caption,
            string tip,
            bool indent = false)
        {
            short leftAlign = indent
                ? (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_Indent
                : (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            return group.AddControl2(id, (short)type, caption, leftAlign, ControlOptions, tip);
        }

        /// <summary>
        /// Adds the subscribe group last on the page, made with <see cref="SubscribeCallToActionHelper"/>.
        /// </summary>
        public static void AddSubscribeGroup(PropertyManagerPage2 page)
        {
            IPropertyManagerPageGroup group = AddGroup(page, SubscribeGroupId, SubscribeCallToActionHelper.GroupTitle);
            object button = SubscribeCallToActionHelper.AddContent(group,
                SubscribeLine1Id, SubscribeLine2Id, SubscribeLine3Id, SubscribeButtonId, ControlOptions);
            SubscribeCallToActionHelper.Style(button);
        }

        /// <summary>
        /// The subscribe button's action. The page stays open when no browser starts; the user is
        /// told why.
        /// </summary>
        public static void OpenChannel(ISldWorks swApp)
        {
            try
            {
                SubscribeCallToActionHelper.OpenChannel();
            }
            catch (Exception ex)
            {
                ShowUnexpectedError(swApp, ex);
            }
        }

        public static void ShowUnexpectedError(ISldWorks swApp, Exception ex)
        {
            new SolidWorksUserNotifier(swApp).ShowMessage(Strings.Format("Common.UnexpectedError", ex.Message));
        }
    }
}
