// Stand-in for the host program (DradaRio's bend simulation): a story board of frames over the
// bend sequence and a frame counter that places the press beam's component by the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.SimulationFramework;
using Valdano.DradaRio.ValdanoTechnologyInfra.SimulationFramework.Framework;

namespace Valdano.DradaRio.ValdanoTechnologyInfra.SimulationFramework
{
    public enum TeSimulationContext
    {
        TSC_INSPECTION,
        TSC_SIMULATION
    }

    public enum TeProcessStep
    {
        START,
        BEND
    }

    public interface TiSimulationStoryBoard
    {
        int FrameCount { get; }
    }

    public struct TsSimulationTimeInput
    {
        public TsSimulationTimeInput(int frame, bool isRelative, int renderTime, bool isLooping, TeSimulationContext context, bool isPaused)
        {
            Frame = frame;
            Context = context;
        }

        public int Frame { get; }
        public TeSimulationContext Context { get; }
    }
}

namespace Valdano.DradaRio.ValdanoTechnologyInfra.SimulationFramework.Framework
{
    /// <summary>A frame counter over the sequence's frames.</summary>
    public class TcSimulationManagerState
    {
        public int Frame { get; set; }
        public int BendFrame { get; set; }
        public TcSimulationManagerState Copy() => (TcSimulationManagerState)MemberwiseClone();

        /// <summary>Steps one frame by the render time's sign; true when the bend frame is reached.</summary>
        public bool Step(double renderTime, int frameCount)
        {
            Frame = Math.Max(0, Math.Min(frameCount - 1, Frame + Math.Sign(renderTime)));
            return Frame == BendFrame;
        }
    }

    /// <summary>Knows the frames of the operations and places the actors by the frame.</summary>
    public class TcSimulationDirector
    {
        public const int FramesPerOperation = 10;
        public const double StrokePerFrame = 0.01;
        private readonly TiDataScope mDataScope;
        private readonly TcSimulationManager mManager;

        public TcSimulationDirector(TiDataScope dataScope, TcSimulationManager manager)
        {
            mDataScope = dataScope;
            mManager = manager;
        }

        public int GetIndex(int operationIndex, TeProcessStep step) => operationIndex * FramesPerOperation + (step == TeProcessStep.BEND ? FramesPerOperation / 2 : 0);

        public void PostionActors(TsSimulationTimeInput input)
        {
            mManager.State.Frame = input.Frame;
            PlaceActors();
        }

        /// <summary>Lowers the press beam towards each operation's bend frame and raises it after.</summary>
        public void PlaceActors()
        {
            int step = mManager.State.Frame % FramesPerOperation;
            double z = -StrokePerFrame * Math.Min(step, FramesPerOperation - step);
            mDataScope.GetPDMObject<TcPressBeam>()?.GetComponentForElement().SetPlacement(TcTransform.CreateTranslation(new TcVector(0, 0, z)));
            Console.WriteLine(FormattableString.Invariant($"simulation frame {mManager.State.Frame}: press beam at z {z:0.####}"));
        }
    }

    public class TcSimulationManager
    {
        public TcSimulationManager(TiDataScope dataScope) { Director = new TcSimulationDirector(dataScope, this); }
        public TcSimulationDirector Director { get; }
        public TcSimulationManagerState State { get; set; } = new TcSimulationManagerState();
    }
}

namespace Valdano.DradaRio.BendSimulation
{
    /// <summary>The story board: frames for each operation of the sequence.</summary>
    public class TcBendSimulationStoryBoard : TiSimulationStoryBoard
    {
        public TcBendSimulationStoryBoard(int frameCount) { FrameCount = frameCount; }
        public int FrameCount { get; }
        public IEnumerable<object> GetToolAssemblyColliders(IEnumerable<TcToolAssembly> toolAssemblies) => toolAssemblies.Select(a => (object)a.GetAssemblyBoundedBox()).ToList();
    }

    public class TcBendSimulationStoryBoardMetaData : TcPDMObject
    {
        public TcBendSimulationStoryBoard GetStoryBoard(TiDataScope dataScope) =>
            new TcBendSimulationStoryBoard((dataScope.GetPDMObject<TcBendSequence>()?.Operations.Count ?? 0) * TcSimulationDirector.FramesPerOperation);
    }

    public class TcSimulationInfoProvider
    {
        public bool Initialize(TiDataScope dataScope) => dataScope.GetPDMObject<TcBendSequence>() != null;
    }

    public class TcSimulationStoryBoardFactory
    {
        public TcSimulationStoryBoardFactory(TcSimulationInfoProvider infoProvider) { }

        /// <summary>Every context plays the sequence's story board.</summary>
        public TiSimulationStoryBoard CreateSimulationStoryBoard(TeSimulationContext context, TiSimulationStoryBoard storyBoard) => storyBoard;
    }

    public class TcSimulationViewModel
    {
        private readonly TiDataScope mDataScope;
        private double mRenderTime;

        public TcSimulationViewModel(TiDataScope dataScope)
        {
            mDataScope = dataScope;
            SimulationManager = new TcSimulationManager(dataScope);
        }

        public TcSimulationStoryBoardFactory SimulationStoryBoardFactory { get; private set; }
        public TcSimulationManager SimulationManager { get; }
        public TcSimulationManagerState State => SimulationManager.State.Copy();

        public void SetSequenceSimulationStoryBoardFactory(TcSimulationStoryBoardFactory factory) => SimulationStoryBoardFactory = factory;
        public void SetPressBeamSimulationStoryBoard() => Console.WriteLine("simulation: press beam story board set");
        public void PrepareForPressBeamExecuting() => Console.WriteLine("simulation: prepared for press beam");
        public void SetRenderTime(double renderTime) => mRenderTime = renderTime;

        public void SetState(TcSimulationManagerState state)
        {
            SimulationManager.State = state;
            SimulationManager.Director.PlaceActors();
        }

        public void SetFrameForOperation(int operationIndex, bool updateViews = true)
        {
            SimulationManager.State.BendFrame = SimulationManager.Director.GetIndex(operationIndex, TeProcessStep.BEND);
            SimulationManager.State.Frame = SimulationManager.Director.GetIndex(operationIndex, TeProcessStep.START);
            SimulationManager.Director.PlaceActors();
        }

        public bool PerformFrameExecution()
        {
            bool reached = SimulationManager.State.Step(mRenderTime, mDataScope.GetPDMObject<TcBendSimulationStoryBoardMetaData>().GetStoryBoard(mDataScope).FrameCount);
            SimulationManager.Director.PlaceActors();
            return reached;
        }
    }
}
