/*
 * Queues a part rotation task for the current bend when a part or a partial bend state is
 * selected. If the current operation is a form bend, an information message is shown and logged
 * instead, and nothing is queued. The current bend index comes from the view navigation manager of
 * the active data session. The method returns true whenever a session and a selected object both
 * exist, even if no task was queued, and returns false only when either one is missing.
 */
using Valdano.DradaRio.AppFW.MVVM.ViewModel;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ReactorTaskData;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.SystemFW.Helper;
using Valdano.DradaRio.SystemFW;
using TiPropertyPageManager = Valdano.DradaRio.AppFW.UIFramework.TiPropertyPageManager;
using Valdano.DradaRio.BendProcessDataModel;
using TeBendingType = Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface.TeBendingType;

namespace Valdano.DradaRio.BendMotionController
{
    /// <summary>
    /// This implements the rotation actions for Part and Partial bend state
    /// </summary>
    /// <seealso cref="Valdano.DradaRio.AppFW.ViewManagement.TiRotateTaskGenerator" />
    public class TcPartRotateTaskGenerator : TiRotateTaskGenerator
    {
        /// <summary>
        /// Create and execute rotate task
        /// </summary>
        /// <param name="selectedObject">The selected object to rotate</param>
        public bool CreateAndExecuteRotateTask(TcPDMObject selectedObject)
        {
            bool ret = false;

            var currentDataSession = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession;
            if(currentDataSession != null && selectedObject != null)
            {
                TiTaskFactory taskFactory = currentDataSession.TaskFactory;
                // Other object types skip this block and queue nothing, but the method still
                // returns true.
                if (selectedObject is TcPart || selectedObject is TcPartialBendState)
                {
                    var taskTypeId = new TcTaskTypeIdentification("PartOrientation_RotatePart");
                    if (currentDataSession.InteractionResourceManager != null && currentDataSession.InteractionResourceManager.ViewNavigationManager != null)
                    {
                        var currentBendIndex = currentDataSession.InteractionResourceManager.ViewNavigationManager.CurrentBendOperationIndex;
                        // If the operation at this index is not a TcBendOperation, the cast gives
                        // null and the rotation is still queued. Only a bend operation of Form
                        // type stops it.
                        var bendCurrentOperation = currentDataSession.InteractionResourceManager.DataScope.GetPDMObject<TcBendSequence>().Operations[currentBendIndex] as TcBendOperation;
                        if (bendCurrentOperation != null && bendCurrentOperation.BendingType == TeBendingType.Form)
                        {
                            TcMessageUtility.ReportStatus(23315017, TeMessageType.Information);
                            TcMessageUtility.LogMessageInEnglish(23315017, TeLoggingLevel.Info);
                        }
                        else
                        {
                            // The same index fills both BendIndex and the BendIndicies list. For
                            // example, index 3 gives BendIndex 3 and the list [3].
                            var param = new TcBendTaskParam() { BendIndex = currentBendIndex };
                            param.BendIndicies.Add(currentBendIndex);

                            if (taskFactory != null)
                            {
                                taskFactory.CreateAndQueueTask(taskTypeId, param);
                                // The property page is refreshed only after a task has actually
                                // been queued.
                                TcComponentRegistry.Instance.GetRegisteredComponent<TiPropertyPageManager>().RefreshPropertyPage();
                            }
                        }
                    }
                }

                // This is set on every path inside the session and object check, whether or not a
                // task was queued.
                ret = true;
            }
            return ret;
        }
    }
}
