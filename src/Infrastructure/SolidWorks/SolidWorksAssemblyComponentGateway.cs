using System;
using LORLETIA.ProjectAssistant.Domain.Ports;
using LORLETIA.ProjectAssistant.Localization;
using SldWorks;
using SwConst;

namespace LORLETIA.ProjectAssistant.Infrastructure.SolidWorks
{
    /// <summary>
    /// Places the one component selected in the active assembly at the assembly origin.
    /// </summary>
    public sealed class SolidWorksAssemblyComponentGateway : IAssemblyComponentGateway
    {
        /// <summary>
        /// Rotation rows, translation, scale and the unused last value of an identity transform.
        /// </summary>
        private static readonly double[] OriginTransform = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };

        private readonly ISldWorks _solidWorks;

        public SolidWorksAssemblyComponentGateway(ISldWorks solidWorks)
        {
            _solidWorks = solidWorks;
        }

        public void MoveSelectedComponentToOrigin()
        {
            MoveToOrigin();
        }

        /// <summary>
        /// Moves the component first, then fixes it with only that component selected.
        /// </summary>
        public void FixSelectedComponentToOrigin()
        {
            ModelDoc2 model = MoveToOrigin();
            Component2 component = model.ISelectionManager.GetSelectedObjectsComponent4(1, -1) as Component2;
            component.Select4(false, null, false);
            ((AssemblyDoc)model).FixComponent();
            model.EditRebuild3();
        }

        /// <summary>
        /// Throws InvalidOperationException when no component is selected; with several selected,
        /// the first one is moved.
        /// </summary>
        private ModelDoc2 MoveToOrigin()
        {
            ModelDoc2 model = _solidWorks.ActiveDoc as ModelDoc2;
            if (!(model is AssemblyDoc))
            {
                throw new InvalidOperationException(Strings.Get("Common.MustBeAssembly"));
            }

            SelectionMgr selectionManager = model.ISelectionManager;
            Component2 component = selectionManager.GetSelectedObjectsComponent4(1, -1) as Component2;
            if (component == null)
            {
                throw new InvalidOperationException(Strings.Get("Assembly.NoComponentSelected"));
            }

            MathTransform transform = component.Transform2;
            transform.ArrayData = (double[])OriginTransform.Clone();
            component.Transform2 = transform;
            model.EditRebuild3();
            model.GraphicsRedraw2();
            return model;
        }
    }
}
