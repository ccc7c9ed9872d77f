using System;
using System.Collections.Generic;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public sealed partial class SolidWorksDrawingViewGateway
    {
        /// <summary>
        /// A quarter turn, in radians; view angles grow anticlockwise.
        /// </summary>
        private const double QuarterTurnAnticlockwise = Math.PI / 2;

        /// <summary>
        /// Makes each view show only its own body, then turns it 90° anticlockwise. A view whose
        /// body cannot be set is reported by body name and left out of the returned list.
        /// </summary>
        private static List<BodyView> IsolateBodies(List<BodyView> views, List<string> failedBodyNames)
        {
            var isolated = new List<BodyView>();
            foreach (BodyView bodyView in views)
            {
                try
                {
                    bodyView.View.Bodies = new object[] { bodyView.Body };
                    object[] shownBodies = bodyView.View.Bodies as object[];
                    if (shownBodies == null || shownBodies.Length != 1)
                    {
                        failedBodyNames.Add(Strings.Format("BodyViews.NotIsolated", bodyView.Body.Name));
                        continue;
                    }

                    bodyView.View.Angle += QuarterTurnAnticlockwise;
                    isolated.Add(bodyView);
                }
                catch (Exception)
                {
                    failedBodyNames.Add(Strings.Format("BodyViews.NotIsolated", bodyView.Body.Name));
                }
            }

            return isolated;
        }
    }
}
