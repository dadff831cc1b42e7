/*
 * Handles a request to rotate a selected tool assembly. It reads the tooling plan from the current
 * data session, blocks the rotation with an error status and an English log entry when the
 * assembly is assigned to a folding operation but none of its tools is for flat processing, and
 * otherwise runs the command registered as "TurnPositionCmd".
 */
namespace Valdano.DradaRio.BendMotionController
{
    using System.Linq;

    using Valdano.DradaRio.AppFW.BaseFramework;
    using Valdano.DradaRio.AppFW.BaseFramework.Command;
    using Valdano.DradaRio.AppFW.BaseFramework.ResourceService;
    using Valdano.DradaRio.AppFW.BaseFramework.ResourceService.Interfaces;
    using Valdano.DradaRio.AppFW.MVVM.ViewModel;
    using Valdano.DradaRio.AppFW.ViewManagement;
    using Valdano.DradaRio.BendProcessDataModel;
    using Valdano.DradaRio.BendProcessDataModel.Extensions;
    using Valdano.DradaRio.Common.Infrastructure.Logging;
    using Valdano.DradaRio.CoreComponents.Interface.DataScope;
    using Valdano.DradaRio.ProcessDataModel;
    using Valdano.DradaRio.ReactorTaskData;
    using Valdano.DradaRio.ResourceInfoProviders;
    using Valdano.DradaRio.SystemFW;
    using Valdano.DradaRio.SystemFW.Helper;
    using Valdano.DradaRio.TaskFramework;
    using Valdano.DradaRio.ValdanoTechnologyInfra.Command;
    using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
    using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;

    /// <summary>
    /// This class will be responsible for the Rotate task for Tool assembly.
    /// </summary>
    public class TcToolAssemblyRotateTaskGenerator : TiRotateTaskGenerator
    {
        /// <summary>
        /// Status message shown when a tool assembly of a folding operation cannot be rotated.
        /// </summary>
        private const int SequenceLinkingNotPossibleFoldingMessageId = 23313025;

        #region InterfaceImplementationMethods
        /// <summary>
        /// Called from Invocation commands to Create and Queue turn plane task.
        /// </summary>
        /// <param name="selectedObject">current selected object.</param>
        /// <returns>Return false if the task is not handled.</returns>
        public bool CreateAndExecuteRotateTask(TcPDMObject selectedObject)
        {
            bool returnValue = false;
            TiDataSession dataSession = TcComponentRegistry.Instance.GetRegisteredComponent<TiDataSessionManager>().CurrentDataSession;

            // With no data session or no selected object nothing happens and the method returns
            // false.
            if (dataSession != null && selectedObject != null)
            {
                var toolingPlan = dataSession.InteractionResourceManager.DataScope.GetPDMObject<TcToolingPlan>();
                TcToolAssembly toolAssembly = selectedObject as TcToolAssembly;
                if (toolAssembly != null)
                {
                    // Any stops at the first flat-processing tool, so an assembly with no tools
                    // counts as having none.
                    bool hasFoldingTool = toolAssembly.GetTools().Any(tool => TcRIPServiceLocator.GetRIPService<TiBendToolProvider>().IsToolForFlatProcessing(tool.BendToolProperty.Description));

                    // A missing tooling plan skips this check, so the rotation goes ahead.
                    if (toolingPlan != null && toolingPlan.IsToolAssemblyAssignedForFoldingOperation(toolAssembly) && !hasFoldingTool)
                    {
                        TcMessageUtility.ReportStatus(SequenceLinkingNotPossibleFoldingMessageId, TeMessageType.ERROR);
                        TcMessageUtility.LogMessageInEnglish(SequenceLinkingNotPossibleFoldingMessageId, Valdano.DradaRio.Common.Infrastructure.Logging.TeLoggingLevel.ERROR);
                    }
                    else
                    {
                        // Execute rotate command
                        TiCommand cmdRotate = TcComponentRegistry.Instance.GetRegisteredComponent<TiCommandManager>().GetCommandByName("TurnPositionCmd");
                        // If no command is registered under that name, the null-conditional call
                        // does nothing.
                        cmdRotate?.Execute();
                    }
                }

                // This is set even when the object is not a tool assembly or the rotation was
                // refused. The caller therefore sees the request as handled whenever a session and
                // an object exist.
                returnValue = true;
            }

            return returnValue;
        }

        #endregion InterfaceImplementationMethods
    }
}
