/*
 * Picks a motion controller by the exact runtime type of a selected custom object, and passes the
 * shared data scope, view navigation manager and task factory to those controllers that take them.
 * Unity supplies the data scope and navigation manager through the constructor. The task factory
 * is assigned afterwards through its property, so a controller built before that assignment
 * receives a null task factory. A null object, or one whose type matches none of the handled
 * types, yields null.
 */
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.TaskFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Unity;
using TcControlPointMotionController = Valdano.DradaRio.TrajectoryController.TcControlPointMotionController;


namespace Valdano.DradaRio.BendMotionController
{
    /// <summary>
    /// Class defining the motion controller factory
    /// </summary>
    public sealed class TcMotionControllerFactory : TiMotionControllerFactory
    {
        private readonly TiDataScope mDataScope;
        private readonly TiViewNavigationManager mViewNavigationManager;
        private TiTaskFactory mTaskFactory;

        /// <summary>
        /// Gets or sets the TaskFactory.
        /// </summary>
        /// <value>
        /// The task factory.
        /// </value>
        public TiTaskFactory TaskFactory
        {
            get => mTaskFactory;
            // The setter keeps only the first non-null value. Once a factory is stored, any later
            // assignment, including null, is ignored without notice.
            set
            {
                if (mTaskFactory == null)
                {
                    mTaskFactory = value;
                }
            }
        }
        /// <summary>
        /// Marks this as the constructor Unity calls when it resolves the factory, so both services
        /// come from the container.
        /// </summary>
        [InjectionConstructor]
        public TcMotionControllerFactory(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager)
        {
            mDataScope = dataScope;
            mViewNavigationManager = viewNavigationManager;
        }

        /// <summary>
        /// Creates the motion controller.
        /// </summary>
        /// <typeparam name="T">The custom object type</typeparam>
        /// <param name="selectedCustomObject">The custom object, for which move command is triggered</param>
        /// <param name="customObjectRepository">The repository containing all the custom objects</param>
        /// <returns>The motion controller specific to the custom object</returns>
        public TiMotionController CreateMotionController<T>(T selectedCustomObject, TiCustomObjectRepository customObjectRepository) where T : class
        {
            TiMotionController motionController = null;
            if (selectedCustomObject != null)
            {
                // The comparison uses GetType() with ==, so only the exact type matches. A
                // subclass of TcPart, for example, falls through every branch and gets a null
                // controller.
                if (selectedCustomObject.GetType() == typeof(TcBackGaugeFinger))
                {
                    motionController = new TcBackGaugeMotionController(mDataScope, mViewNavigationManager, TaskFactory, customObjectRepository);
                }
                else if (selectedCustomObject.GetType() == typeof(TcPart))
                {
                    motionController = new TcPartMotionController(mDataScope, mViewNavigationManager, TaskFactory, customObjectRepository);
                }
                else if (selectedCustomObject.GetType() == typeof(TcToolAssembly))
                {
                    motionController = new TcToolMotionController(mDataScope, mViewNavigationManager, TaskFactory, customObjectRepository);
                }
                else if (selectedCustomObject.GetType() == typeof(TcMotionPlan))
                {
                    motionController = new TcControlPointMotionController(mDataScope, mViewNavigationManager, TaskFactory, customObjectRepository);
                }
                else if (selectedCustomObject.GetType() == typeof(TcBendTable))
                {
                    // The bend table controller gets only the selected object itself, cast to
                    // TcPDMObject, and none of the shared services.
                    motionController = new TcAuxiliaryCompMotionController(selectedCustomObject as TcPDMObject);
                }
                else if (selectedCustomObject.GetType() == typeof(TcPressBeam))
                {
                    // The press beam controller gets the data scope and navigation manager but
                    // neither the task factory nor the repository.
                    motionController = new TcPressBeamMotionController(mDataScope, mViewNavigationManager);
                }
            }
            return motionController;
        }
    }
}
