/*
 * Chooses which alignment condition governs moving one process data object relative to another.
 * The short overload looks only at the movable object. The full overload first swaps a selected
 * part for the bend operation currently shown in navigation and then matches the pair of object
 * types; combinations that match no case yield null. Every condition created receives the shared
 * data scope and whatever task factory the property holds at that moment.
 */
using Valdano.DradaRio.AppFW.BaseFramework;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;

namespace Valdano.DradaRio.BendMotionController
{
    public class TcAlignConditionFactory : TiAlignConditionFactory
    {
        private readonly TiDataScope mDataScope;
        private TaskFramework.TiTaskFactory mTaskFactory;

        public TcAlignConditionFactory(TiDataScope dataScope)
        {
            mDataScope = dataScope;
        }

        public TiAlignCondition CreateAlignCondition(TcPDMObject movableObject, TiCustomObjectRepository customObjectRepository)
        {
            TiAlignCondition alignConditionResult = null;

            // Operations and parts both get the operation-to-tool condition; any other movable
            // object gets null.
            if (movableObject is TcOperation || movableObject is TcPart)
            {
                alignConditionResult = new TcBendOperationToolAssemblyAlignCondition(mDataScope, TaskFactory);
            }

            return alignConditionResult;
        }

        public TiAlignCondition CreateAlignCondition(TcPDMObject movableObject, TcPDMObject fixedObject, TiCustomObjectRepository customObjectRepository, TiInteractionResourceManager interactionResourceManager)
        {
            TiAlignCondition alignConditionResult = null;

            
            // Returns null unless the movable object is a part, in which case the original movable
            // object is kept.
            TcPDMObject currentOperation = ExtractCurrentOperationIfPartSelected(interactionResourceManager, movableObject);
            if (currentOperation != null)
            {
                movableObject = currentOperation;
            }

            TcOperation movedOperation = movableObject as TcOperation;
            TcOperation fixedOperation = fixedObject as TcOperation;
            bool isReferenceToolObject = fixedObject is TcToolAssembly;
            bool isBendTool = fixedObject is TcBendTool;
            // Cases are tried in order: an operation against a tool assembly or bend tool, then an
            // operation against another operation, then a tool assembly or bend tool against
            // another one. The first two cases create the same condition type.
            if ((isReferenceToolObject || isBendTool) && movedOperation != null)
            {
                alignConditionResult = new TcBendOperationToolAssemblyAlignCondition(mDataScope, TaskFactory);
            }
            else if (movedOperation != null && fixedOperation != null)
            {
                alignConditionResult = new TcBendOperationToolAssemblyAlignCondition(mDataScope, TaskFactory);
            }
            else if ((isReferenceToolObject || isBendTool) && (movableObject is TcToolAssembly || movableObject is TcBendTool))
            {
                alignConditionResult = new TcToolAssemblyPairAlignCondition(mDataScope, TaskFactory);
            }

            return alignConditionResult;
        }


        private static TcPDMObject ExtractCurrentOperationIfPartSelected(TiInteractionResourceManager interactionResourceManager, TcPDMObject pdmObject)
        {
            if (!(pdmObject is TcPart)) return null;
            TcBendSequence rootSequence = interactionResourceManager.DataScope.GetPDMObject<TcBendSequence>();
            int currentIndex = interactionResourceManager.ViewNavigationManager.CurrentBendOperationIndex;
            // Uses the root bend sequence's indexer with the navigation manager's current bend
            // operation index.
            return rootSequence[currentIndex];
        }


        public TaskFramework.TiTaskFactory TaskFactory
        {
            get { return mTaskFactory; }
            set
            {
                // Only the first non-null value is stored and later assignments are silently
                // ignored; conditions created before any assignment receive null.
                if (mTaskFactory == null)
                {
                    mTaskFactory = value;
                }
            }
        }
    }
}
