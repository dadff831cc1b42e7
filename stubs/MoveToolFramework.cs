// Stand-in for the host program (DradaRio's move tool framework and the trajectory module's
// controller for motion plans): the base of the motion controllers, and a keyboard the host's part sets.
using System;
using System.Collections.Generic;
using Valdano.DradaRio.AppFW.BaseFramework.AppFWInterface;
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.MoveToolFramework;
using Valdano.DradaRio.AppFW.MoveToolFramework.Confinements;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.CoreComponents.Interface;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.CoreComponents.Interface.Geometry;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.TaskFramework;

namespace Valdano.DradaRio.AppFW.MoveToolFramework.Confinements
{
    /// <summary>The keys held down, as the host's part sets them.</summary>
    public static class TcKeyboard
    {
        public static ISet<TeKey> PressedKeys { get; } = new HashSet<TeKey>();
    }
}

namespace Valdano.DradaRio.AppFW.MoveToolFramework
{
    public abstract class TcMotionControllerBase : TiMotionController, IDisposable
    {
        public abstract void MoveObjectAtStart(TcPDMObject pdmObject);
        public abstract void MoveObject(TcPDMObject pdmObject, TcTransform transform, bool isFinalTransformation);
        public abstract void MoveObjectAtEnd();

        /// <summary>The host cancels the move.</summary>
        public void CancelOperation() => OperationCanceled();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OperationCanceled()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected bool IsKeyPressed(TeKey key) => TcKeyboard.PressedKeys.Contains(key);

        /// <summary>The stand-in has no renderer: the scene is read from the components.</summary>
        protected void Render()
        {
        }

        protected TiGraphic ShowScale(TcPosition center, double length, double size) => new TcGraphic(FormattableString.Invariant($"scale of {length} m at {center}, size {size}"));
    }
}

namespace Valdano.DradaRio.TrajectoryController
{
    /// <summary>The trajectory module's controller: moves the motion plan by the drag.</summary>
    public class TcControlPointMotionController : TcMotionControllerBase
    {
        private TcTransform mStart;

        public TcControlPointMotionController(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager, TiTaskFactory taskFactory, TiCustomObjectRepository customObjectRepository)
        {
        }

        public override void MoveObjectAtStart(TcPDMObject pdmObject) => mStart = pdmObject.GetAbsoluteTransform();
        public override void MoveObject(TcPDMObject pdmObject, TcTransform transform, bool isFinalTransformation) => pdmObject.SetTransform(transform * mStart);

        public override void MoveObjectAtEnd()
        {
        }
    }
}
