/*
 * Drives every back gauge finger of the machine together during a move. At construction it finds
 * the machine cell's first bend machine and that machine's first back gauge system, then builds
 * one back gauge motion controller per finger. The start, move and end calls are each forwarded to
 * all of those controllers, and every finger gets the same transform. When the machine cell,
 * machine or system is missing, or the system is of the RECTO or FRONT_GAUGE type, the dictionary
 * stays empty and all three calls do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.MVVM.ViewModel;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.BendProcessDataModel.Extensions;
using Valdano.DradaRio.Common.Infrastructure.Collections;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechInfraInterface;

namespace Valdano.DradaRio.BendMotionController
{
    internal class TcBackGaugeMotionUpdater
    {
        /// <summary>
        /// Keyed by finger so that each controller receives its own finger as the object to move.
        /// It is created empty before any lookup, so it is never null after construction.
        /// </summary>
        private IDictionary<TcBackGaugeFinger, TcBackGaugeMotionController> mFingerMotionControllers;

        public TcBackGaugeMotionUpdater(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager, TiTaskFactory taskFactory,
            TiCustomObjectRepository customObjectRepository)
        {
            Initialize(dataScope, viewNavigationManager, taskFactory, customObjectRepository);
        }

        public void MoveObjectAtStart()
        {
            mFingerMotionControllers.ForEach(p => p.Value.MoveObjectAtStart(p.Key));
        }

        public void MoveObject(TcTransform transform, bool isFinalTransformation)
        {
            // isFinalTransformation is passed through unchanged to every finger controller.
            mFingerMotionControllers.ForEach(p => p.Value.MoveObject(p.Key, transform, isFinalTransformation));
        }

        public void MoveObjectAtEnd()
        {
            mFingerMotionControllers.ForEach(p => p.Value.MoveObjectAtEnd());
        }


        private static TcBackGaugeSystem GetBackGaugeSystem(TiDataScope dataScope)
        {
            TcMachineCell machineCell = dataScope.GetPDMObject<TcMachineCell>();
            if (machineCell == null)
                return null;
            
            TcBendMachine bendMachine = machineCell.GetChildren<TcBendMachine>().FirstOrDefault();
            if (bendMachine == null)
                return null;

            return bendMachine.GetChildren<TcBackGaugeSystem>().FirstOrDefault();
        }


        private void Initialize(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager, TiTaskFactory taskFactory,
            TiCustomObjectRepository customObjectRepository)
        {
            mFingerMotionControllers = new Dictionary<TcBackGaugeFinger, TcBackGaugeMotionController>();
            TcBackGaugeSystem backGaugeSystem = GetBackGaugeSystem(dataScope);
            if (backGaugeSystem == null)
                return;
            // Fingers of these two system types are not given controllers.
            if (backGaugeSystem.BackGaugeSystemType != TeBackGaugeSystemType.RECTO &&
                backGaugeSystem.BackGaugeSystemType != TeBackGaugeSystemType.FRONT_GAUGE)
            {
                foreach (TcBackGaugeFinger finger in backGaugeSystem.BackGaugeFingers)
                {
                    // Each controller is built with the same scope, navigation manager, task
                    // factory and repository, and is set to ignore the Ctrl key state.
                    TcBackGaugeMotionController fingerMotionController = new TcBackGaugeMotionController(dataScope, viewNavigationManager, taskFactory, customObjectRepository)
                    {
                        IgnoreCtrlKeyPressed = true
                    };
                    // Add throws if the same finger appears twice in the list.
                    mFingerMotionControllers.Add(finger, fingerMotionController);
                }
            }
        }
        
    }
}
