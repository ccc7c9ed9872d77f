/*
 * Gets the main frame window handle from the SOLIDWORKS application object through its 64-bit
 * handle getter. It returns IntPtr.Zero instead of failing when the object or frame is null or any
 * call throws.
 */
using System;
using System.Windows.Forms;
using SldWorks;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    public static class SolidWorksMainWindow
    {
        public static IntPtr GetHandle(ISldWorks solidWorks)
        {
            if (solidWorks == null)
            {
                return IntPtr.Zero;
            }

            try
            {
                Frame frame = (Frame)solidWorks.IFrameObject();
                return frame == null ? IntPtr.Zero : new IntPtr(frame.GetHWndx64());
            }
            catch
            {
                return IntPtr.Zero;
            }
        }
    }
}
