using System;
using System.Diagnostics;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Presentation.PropertyPages
{
    /// <summary>
    /// Builds the shared "see more tutorials" content of a property manager page group: three
    /// benefit lines and a subscription button that opens the channel in the default browser.
    /// </summary>
    internal static class SubscribeCallToActionHelper
    {
        /// <summary>
        /// A Process.Start on this URL is the button's only effect.
        /// </summary>
        private const string ChannelUrl = "https://www.youtube.com/channel/YOUR_CHANNEL_ID";

        private const short BenefitLineHeight = 11;
        // Width, in characters, that the button caption is centred within.
        private const int CenteredCaptionWidth = 31;
        // Red background and white text, as 0x00BBGGRR colour values.
        private const int BackgroundColor = 255;
        private const int TextColor = 16777215;

        public static string GroupTitle
        {
            get { return Strings.Get("Subscribe.Title"); }
        }

        private static string BenefitLine1
        {
            get { return Strings.Get("Subscribe.Line1"); }
        }

        private static string BenefitLine2
        {
            get { return Strings.Get("Subscribe.Line2"); }
        }

        private static string BenefitLine3
        {
            get { return Strings.Get("Subscribe.Line3"); }
        }

        private static string ButtonCaption
        {
            get { return CenterCaption(Strings.Get("Subscribe.Button")); }
        }

        private static string ButtonTip
        {
            get { return Strings.Get("Subscribe.Button.Tip"); }
        }

        /// <summary>
        /// Pads a caption with leading spaces so the text reads close to centred on the button.
        /// </summary>
        internal static string CenterCaption(string caption)
        {
            // Integer division rounds the padding down and a caption of 31 characters or more gets
            // none. For example, an 11-character caption gets (31 - 11) / 2 = 10 leading spaces.
            int pad = Math.Max(0, (CenteredCaptionWidth - caption.Length) / 2);
            return new string(' ', pad) + caption;
        }

        /// <summary>
        /// Adds the three benefit lines and the subscription button to <paramref name="group"/>
        /// and returns the button control.
        /// </summary>
        public static object AddContent(
            IPropertyManagerPageGroup group,
            int benefitLine1Id,
            int benefitLine2Id,
            int benefitLine3Id,
            int buttonId,
            int controlOptions)
        {
            AddLabel(group, benefitLine1Id, BenefitLine1, controlOptions);
            AddLabel(group, benefitLine2Id, BenefitLine2, controlOptions);
            AddLabel(group, benefitLine3Id, BenefitLine3, controlOptions);

            return group.AddControl2(buttonId,
                (short)swPropertyManagerPageControlType_e.swControlType_Button,
                ButtonCaption,
                (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge,
                controlOptions,
                ButtonTip);
        }

        private static void AddLabel(IPropertyManagerPageGroup group, int id, string caption, int controlOptions)
        {
            var label = group.AddControl2(id,
                (short)swPropertyManagerPageControlType_e.swControlType_Label,
                caption,
                (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge,
                controlOptions,
                string.Empty) as IPropertyManagerPageLabel;

            // AddControl2 can return something that is not a label. In that case the line keeps
            // its default height instead of throwing.
            if (label != null)
            {
                label.Height = BenefitLineHeight;
            }
        }

        /// <summary>Paints the subscription button red with white text.</summary>
        public static void Style(object button)
        {
            var control = button as IPropertyManagerPageControl;
            // Anything other than a page control is left unstyled, so passing null or the wrong
            // object is harmless.
            if (control == null)
            {
                return;
            }

            control.BackgroundColor = BackgroundColor;
            control.TextColor = TextColor;
        }

        public static void OpenChannel()
        {
            // The URL is handed to the shell, which opens it in the default browser. Any failure
            // to start one propagates to the caller.
            Process.Start(ChannelUrl);
        }
    }
}
