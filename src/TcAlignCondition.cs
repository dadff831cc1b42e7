/*
 * Provides the shared base for alignment conditions between a movable and a fixed process data
 * object. Subclasses implement the alignment itself and the validity checks, while this base
 * offers type tests, tool assembly lookup, a bounding box and a lookup of the current bend
 * operation. GetToolAssembly resolves either a tool assembly or a bend tool to its owning
 * assembly, and both GetBoundingBox and IsLowerToolAssembly go through it. The data scope and task
 * factory fields are not set here, so a subclass must assign mDataScope before GetCurrentOperation
 * is called.
 */
using System;
using System.Windows.Forms;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.BendProcessDataModel.Extensions;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions;

namespace Valdano.DradaRio.BendMotionController
{
    public abstract class TcAlignCondition : TiAlignCondition
    {
        /// <summary>
        /// Overwritten by every GetBoundingBox call with the assembly found for its argument, or
        /// with null when none is found.
        /// </summary>
        protected TcToolAssembly mToolAssembly;
        protected TiDataScope mDataScope;
        protected TiTaskFactory mTaskFactory;
        
        public abstract void AlignObjects(TcPDMObject movableObj, TcPDMObject fixedObj, TeAlignmentPosition alignPosition);
        public abstract bool IsBothUpperOrLower(TcPDMObject movableObj, TcPDMObject fixedObj);
        public abstract bool IsValidToolSetUp(TcPDMObject movableObj, TcPDMObject fixedObj);

        public TcBox GetBoundingBox(TcPDMObject fixedObject)
        {
            mToolAssembly = GetToolAssembly(fixedObject);
            if (mToolAssembly != null)
            {
                // The box starts from the assembly component's bounds under an identity transform
                // and is then widened along X to cover the bending tools. The minimum bending tool
                // X is passed to Extend with false, and the maximum bending tool X minus the
                // assembly length is passed with true; for example, a maximum of 3200 and a length
                // of 3000 give an X offset of 200.
                TcBox assemblyBox = mToolAssembly.GetComponentForElement().GetBoundingBox(new TcTransform());
                double minXOfBendingTools = mToolAssembly.GetMinXPositionOfBendingTools().Value;
                assemblyBox = assemblyBox.Extend(false, new TcVector(minXOfBendingTools, 0, 0));
                double maxXOfBendingTools = mToolAssembly.GetMaxXPositionOfBendingTools().Value;
                double length = mToolAssembly.GetAssemblyLength().Value;
                assemblyBox = assemblyBox.Extend(true, new TcVector((maxXOfBendingTools - length), 0, 0));
                return assemblyBox;
            }
            // Objects that are neither a tool assembly nor a bend tool inside one get a default
            // box.
            return new TcBox();
        }

        public bool IsToolAssembly(TcPDMObject fixedObject)
        {
            // A subclass of TcToolAssembly counts, but a bend tool must be exactly TcBendTool, so
            // types derived from it return false.
            return fixedObject is TcToolAssembly || fixedObject.GetType() == typeof(TcBendTool);
        }

        public bool IsLowerToolAssembly(TcPDMObject pdmObject)
        {
            TcToolAssembly toolAssembly = GetToolAssembly(pdmObject);
            return (toolAssembly != null && toolAssembly.IsLowerToolAssembly);
        }

        public bool IsBendOperation(TcPDMObject movableObject)
        {
            return (movableObject is TcOperation);
        }

        public bool IsPart(TcPDMObject movableObject)
        {
            return (movableObject is TcPart);
        }

        public TcPDMObject GetCurrentOperation()
        {
            TcOperation currentBendOperation = null;
            Uri rootPartUri = mDataScope.RootPartUri;
            // The session is looked up for the root part in the MOTION context, and the current
            // bend operation index comes from that session's view navigation manager.
            var dataSession = TcComponentRegistry.Instance.GetRegisteredComponent<Valdano.DradaRio.AppFW.MVVM.ViewModel.TiDataSessionManager>()
                .GetDataSession(rootPartUri, Valdano.DradaRio.Interface.AppFW.AppFWInterface.TeTechnologyContext.MOTION);
            if (dataSession != null)
            {
                int currentBendOperationIndex = dataSession.InteractionResourceManager.ViewNavigationManager.CurrentBendOperationIndex;
                TcBendSequence rootBendSequence = mDataScope.GetPDMObject<TcBendSequence>();
                if (rootBendSequence != null)
                {
                    currentBendOperation = rootBendSequence.GetOperation(currentBendOperationIndex);
                }
            }
            
            // Null when no session or no root bend sequence exists.
            return currentBendOperation;
        }

        protected static TcToolAssembly GetToolAssembly(TcPDMObject pdmObject)
        {
            TcBendTool bendTool = pdmObject as TcBendTool;
            // A bend tool yields its parent only if that parent is a tool assembly; any other
            // object is returned when it is itself an assembly, and otherwise the result is null.
            return bendTool != null ? bendTool.Parent as TcToolAssembly : pdmObject as TcToolAssembly;
        }
        
    }
}
