/*
 * Builds a small press-brake model (machine, two back-gauge fingers, three tool assemblies, a part
 * and a four-operation bend sequence), puts its plans into a data scope and wires a session,
 * navigation, resources and a simulation view model around it. The constructor clears shared
 * static state and then calls BuildCell, which must run first because the following steps read the
 * objects it assigns. Services go into the global component registry, and the three factories are
 * resolved through a Unity container that holds only the data scope and view navigation. Drag then
 * drives a factory-made motion controller through start, stepped moves, and end or cancel.
 */
using System;
using System.Collections.Generic;
using Unity;
using Valdano.DradaRio.AppFW.BaseFramework;
using Valdano.DradaRio.AppFW.BaseFramework.ApplicationSettings;
using Valdano.DradaRio.AppFW.BaseFramework.Command;
using Valdano.DradaRio.AppFW.BaseFramework.ResourceService;
using Valdano.DradaRio.AppFW.BaseFramework.ResourceService.Interfaces;
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.DocumentManagement;
using Valdano.DradaRio.AppFW.MoveToolFramework.Confinements;
using Valdano.DradaRio.AppFW.MVVM.ViewModel;
using Valdano.DradaRio.AppFW.UIFramework;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.AppFW.ViewManagement.Modification;
using Valdano.DradaRio.BendInfrastructure;
using Valdano.DradaRio.BendMotionController;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.BendSimulation;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.CoreComponents.Interface.DesignHistory;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.CoreComponents.ObjectFramework;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.CustomObjects;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SpaceClaimInfra.ViewModel;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.SystemFW.Helper;
using Valdano.DradaRio.SystemFW.Units;
using Valdano.DradaRio.ValdanoTechInfraInterface;
using Valdano.DradaRio.ValdanoTechnologyInfra.Command;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions;
using Valdano.MathLib;
using Valdano.MathLib.UnitsOfMeasurement.Facilities;
using Valdano.MathLib.Utility;

namespace BendMotionExample
{
    /// <summary>
    /// The host's part: builds the example's machine cell, registers the host stand-in's services and
    /// creates the plug-in's factories as the host does.
    /// </summary>
    public sealed class TcExampleHost
    {
        /// <summary>
        /// Builds the cell with the given bend as the current one.
        /// </summary>
        /// <param name="bendIndex">The current bend operation index.</param>
        /// <param name="withSimulation">Whether the session has its simulation view model.</param>
        public TcExampleHost(int bendIndex = 0, bool withSimulation = true)
        {
            // These static singletons outlive any one host, so they are cleared first; otherwise
            // registrations, messages, kernel handler state or pressed keys from an earlier host
            // would remain, and the registrations below go into the same registry instance.
            TcComponentRegistry.Instance.Reset();
            TcMessageUtility.Clear();
            TcKernelInteractionHandler.Reset();
            TcKeyboard.PressedKeys.Clear();

            // Assigns Cell, Part, Sequence, ToolingPlan, PartPositionPlan and MotionPlan; the
            // loops below would read nulls if this ran later.
            BuildCell();
            DataScope = new TcDataScope(new Uri("file:///example/part.drp"));
            var orientationPlan = new TcPartOrientationPlan();
            // One orientation per operation, including the form operation "Fold 3", so the map
            // gets four entries.
            foreach (TcOperation operation in Sequence.Operations)
            {
                orientationPlan.BendOperationPartOrientationMap[operation] = new TcPartOrientation();
            }
            // The storyboard metadata and the orientation plan are added as roots but not kept in
            // any property of the host.
            foreach (TcPDMObject root in new TcPDMObject[] { Cell, Part, Sequence, ToolingPlan, PartPositionPlan, orientationPlan, new TcBendSimulationStoryBoardMetaData(), MotionPlan })
            {
                DataScope.Roots.Add(root);
            }

            ViewNavigation = new TcViewNavigationManager { CurrentBendOperationIndex = bendIndex };
            ResourceManager = new TcInteractionResourceManager(DataScope, ViewNavigation);
            // Simulation is always created and exposed; with withSimulation false the session gets
            // a null ViewModelRepository, so it is only reachable through this property.
            Simulation = new TcSimulationViewModel(DataScope);
            var viewModels = new TcViewModelRepository();
            viewModels.ViewModels.Add(Simulation);
            // TaskFactory, Commands and PropertyPages use property initializers, which run before
            // the constructor body, so they are already set here.
            Session = new TcBendDataSession { DataScope = DataScope, TaskFactory = TaskFactory, InteractionResourceManager = ResourceManager, ViewModelRepository = withSimulation ? viewModels : null };

            var settings = new TcApplicationSettingsManager();
            settings.Values["Snap Distance"] = 20.0;
            settings.Values["Bend.ToolingPlan.DefaultExtent"] = 0.01;
            Commands.Commands.Add(new TcCommand("MoveCmd", true));
            Commands.Commands.Add(new TcCommand("TurnPositionCmd"));
            Commands.Commands.Add(new TcCommand("MoveBGFinger"));
            var documents = new TcDocumentManager();
            // The document is keyed by the data scope's RootPartUri, so lookups by that URI find
            // this data scope.
            documents.Documents[DataScope.RootPartUri] = new TcDocument(DataScope);

            TcComponentRegistry registry = TcComponentRegistry.Instance;
            registry.Register<TiDataSessionManager>(new TcDataSessionManager { CurrentDataSession = Session });
            registry.Register<TiApplicationSettingsManager>(settings);
            registry.Register<TiCommandManager>(Commands);
            registry.Register<TiTaskBulletin>(new TcTaskBulletin());
            registry.Register<TiPropertyPageManager>(PropertyPages);
            registry.Register<TiDocumentManager>(documents);
            registry.Register<TiBendToolProvider>(new TcBendToolProvider());

            // The container holds only the data scope and view navigation; Unity builds the
            // unregistered concrete factory types by injecting those into their constructors.
            var container = new UnityContainer();
            container.RegisterInstance<TiDataScope>(DataScope);
            container.RegisterInstance<TiViewNavigationManager>(ViewNavigation);
            MotionControllerFactory = container.Resolve<TcMotionControllerFactory>();
            // The task factory is not in the container, so it is set as a property after
            // resolution; the rotate task generator factory gets none.
            MotionControllerFactory.TaskFactory = TaskFactory;
            AlignConditionFactory = container.Resolve<TcAlignConditionFactory>();
            AlignConditionFactory.TaskFactory = TaskFactory;
            RotateTaskGeneratorFactory = container.Resolve<TcBendRotateTaskGeneratorFactory>();
        }

        public TcDataScope DataScope { get; }
        public TcBendDataSession Session { get; }
        public TcViewNavigationManager ViewNavigation { get; }
        public TcInteractionResourceManager ResourceManager { get; }
        public TcSimulationViewModel Simulation { get; }
        public TcTaskFactory TaskFactory { get; } = new TcTaskFactory();
        public TcCommandManager Commands { get; } = new TcCommandManager();
        public TcPropertyPageManager PropertyPages { get; } = new TcPropertyPageManager();
        public TcCustomObjectRepository Repository { get; } = new TcCustomObjectRepository();
        public TcMotionControllerFactory MotionControllerFactory { get; }
        public TcAlignConditionFactory AlignConditionFactory { get; }
        public TcBendRotateTaskGeneratorFactory RotateTaskGeneratorFactory { get; }

        /// <summary>
        /// Assigned only inside BuildCell.
        /// </summary>
        public TcMachineCell Cell { get; private set; }
        public TcPart Part { get; private set; }
        public TcBendSequence Sequence { get; private set; }
        public TcToolingPlan ToolingPlan { get; private set; }
        public TcToolSetup ToolSetup { get; private set; }
        public TcPartPositionPlan PartPositionPlan { get; private set; }
        /// <summary>
        /// Keys are the assembly names "L1", "L2" and "U1"; Fingers uses the mounting position's
        /// ToString, giving "Left" and "Right".
        /// </summary>
        public IDictionary<string, TcToolAssembly> ToolAssemblies { get; } = new Dictionary<string, TcToolAssembly>();
        public IDictionary<string, TcBackGaugeFinger> Fingers { get; } = new Dictionary<string, TcBackGaugeFinger>();
        public TcBendTable BendTable { get; private set; }
        public TcPressBeam PressBeam { get; private set; }
        public TcMotionPlan MotionPlan { get; private set; }

        /// <summary>
        /// The move tool: selects the object, asks the factory for its controller and drags it by the
        /// translation in the given number of steps, then ends or cancels the move.
        /// </summary>
        /// <returns>The controller, or null when the factory has none.</returns>
        public TiMotionController Drag(TcPDMObject movedObject, TcVector translation, bool cancel = false, int steps = 1, Action<int> afterStep = null)
        {
            // Selection happens before the factory is asked, so it remains in place even when no
            // controller is returned.
            ResourceManager.SelectionManager.Select(movedObject);
            TiMotionController controller = MotionControllerFactory.CreateMotionController(movedObject, Repository);
            if (controller == null)
            {
                return null;
            }

            controller.MoveObjectAtStart(movedObject);
            // Each step moves by a cumulative fraction of the full translation from the start, not
            // by an increment: with steps 4 and translation (0.2, 0, 0), step 1 moves 0.05 and
            // step 4 moves 0.2. With steps 0 or less the loop is skipped and only start and end or
            // cancel run.
            for (int step = 1; step <= steps; step++)
            {
                controller.MoveObject(movedObject, TcTransform.CreateTranslation(translation * ((double)step / steps)), true);
                // The callback receives the one-based step number after that step's move.
                afterStep?.Invoke(step);
            }

            // Exactly one of cancel or end is called, so each drag closes its operation.
            if (cancel)
            {
                controller.CancelOperation();
            }
            else
            {
                controller.MoveObjectAtEnd();
            }

            return controller;
        }

        private void BuildCell()
        {
            Cell = new TcMachineCell { Name = "Cell" };
            TcBendMachine machine = Cell.AddChild(new TcBendMachine { Name = "Press brake" });
            machine.AddChild(new TcRetainer { Name = "Retainer", Length = 3.0 });
            TcBackGaugeSystem backGauge = machine.AddChild(new TcBackGaugeSystem { Name = "Back gauge", BackGaugeSystemType = TeBackGaugeSystemType.Standard, DistanceBetweenFingers = 0.1, MaxPositionAlongX2 = 0.5 });
            // Two fingers, Left at x 0.8 and Right at x 2.2, both placed at y 0.3 and limited to
            // the box from (0, 0.05, 0) to (3.0, 0.6, 0.2).
            foreach (var (side, x) in new[] { (TeBackGaugeMountingPosition.Left, 0.8), (TeBackGaugeMountingPosition.Right, 2.2) })
            {
                TcBackGaugeFinger finger = backGauge.AddChild(new TcBackGaugeFinger { Name = side + " finger", MountingPosition = side, AggregateLength = LengthFacilities.m(0.05), MovementBounds = new TcBox(new TcPosition(0, 0.05, 0), new TcPosition(3.0, 0.6, 0.2)) });
                // Each finger gets one named body, for example "Left finger body".
                finger.GetComponentForElement().Bodies.Add(new TcBody(side + " finger body"));
                finger.SetTransform(TcTransform.CreateTranslation(new TcVector(x, 0.3, 0)));
                Fingers[side.ToString()] = finger;
            }
            BendTable = machine.AddChild(new TcBendTable { Name = "Bend table" });
            PressBeam = machine.AddChild(new TcPressBeam { Name = "Press beam" });
            MotionPlan = new TcMotionPlan { Name = "Motion plan" };
            Part = new TcPart { Name = "Part", MaterialThickness = 0.002 };

            Sequence = new TcBendSequence { Name = "Bend sequence" };
            // Bend 0 runs from x 0.55 to 1.25 at y 0.25, which matches its 0.7 bend line length.
            Sequence.Operations.Add(new TcBendOperation { Name = "Bend 0", BendLineLength = LengthFacilities.m(0.7), AssemblyTolerance = LengthFacilities.m(0.001), StartPoint = new TcPosition(0.55, 0.25, 0), EndPoint = new TcPosition(1.25, 0.25, 0) });
            // The joggle's downward line lies 0.01 below its main line in y, over the same x range
            // of 1.65 to 2.15.
            Sequence.Operations.Add(new TcJoggleBendOperation { Name = "Bend 1", BendLineLength = LengthFacilities.m(0.5), AssemblyTolerance = LengthFacilities.m(0.001), StartPoint = new TcPosition(1.65, 0.2, 0), EndPoint = new TcPosition(2.15, 0.2, 0), DownwardStartPoint = new TcPosition(1.65, 0.19, 0), DownwardEndPoint = new TcPosition(2.15, 0.19, 0) });
            Sequence.Operations.Add(new TcBendOperation { Name = "Bend 2", BendingType = TeBendingType.Form, BendLineLength = LengthFacilities.m(0.5), AssemblyTolerance = LengthFacilities.m(0.001), StartPoint = new TcPosition(1.65, 0.15, 0), EndPoint = new TcPosition(2.15, 0.15, 0) });
            // The form operation has no bend line or points, unlike the three bend operations.
            Sequence.Operations.Add(new TcFormOperation { Name = "Fold 3" });

            ToolingPlan = new TcToolingPlan { Name = "Tooling plan" };
            ToolSetup = ToolingPlan.AddChild(new TcToolSetup { Name = "Tool setup 1" });
            // L1 holds two 0.4 tools laid end to end, 0.8 in total, added at offset 0.5; L2 is one
            // 0.6 tool at 1.6 and U1 the only upper assembly.
            AddToolAssembly("L1", true, 0.5, "Die V12", 0.4, 0.4);
            AddToolAssembly("L2", true, 1.6, "Die V16", 0.6);
            AddToolAssembly("U1", false, 0.45, "Punch 88", 0.9);

            PartPositionPlan = new TcPartPositionPlan { Name = "Part position plan" };
            // Operation 0 uses L1 and every later one L2; U1 is never referenced. The datum x is
            // read back from ToolAssemblyPositions, so it depends on AddToolAssembly having placed
            // the reference assembly beforehand.
            for (int i = 0; i < Sequence.Operations.Count; i++)
            {
                TcToolAssembly reference = ToolAssemblies[i == 0 ? "L1" : "L2"];
                ToolSetup.OperationAssemblies[Sequence.Operations[i]] = reference;
                PartPositionPlan.PartPositions[Sequence.Operations[i]] = new TcPartPosition { ReferenceToolAssembly = reference, DatumPosition = new TcPosition(ToolSetup.ToolAssemblyPositions[reference], 0.25, 0) };
            }
        }

        private void AddToolAssembly(string name, bool isLower, double offset, string toolDescription, params double[] toolLengths)
        {
            // Every assembly gets the same overhang of 0.05.
            var assembly = new TcToolAssembly { Name = name, IsLowerToolAssembly = isLower, Overhang = 0.05 };
            double x = 0;
            // Tools are laid end to end from x 0, so after the loop x is the total length; for L1
            // the tools sit at 0 and 0.4 and x ends at 0.8.
            foreach (double length in toolLengths)
            {
                assembly.AddChild(new TcBendTool { Name = name + " tool", X = x, Length = length, BendToolProperty = { Description = toolDescription } });
                x += length;
            }

            TcComponent component = assembly.GetComponentForElement();
            // Both boxes span x from 0 to the total length and y from -0.02 to 0.02; lower
            // assemblies reach from z -0.1 up to 0, upper ones from z 0.01 up to 0.12.
            component.LocalBox = isLower ? new TcBox(new TcPosition(0, -0.02, -0.1), new TcPosition(x, 0.02, 0)) : new TcBox(new TcPosition(0, -0.02, 0.01), new TcPosition(x, 0.02, 0.12));
            component.SetColor(TcToolLoader.ToolColor);
            // Requires ToolSetup to be assigned first, as BuildCell does before its first call.
            ToolSetup.AddToolAssembly(assembly, offset);
            ToolAssemblies[name] = assembly;
        }
    }
}
