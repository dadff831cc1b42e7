/*
 * Runs one command given on the command line against a TcExampleHost and prints what it finds or
 * changes. Main first strips the flags and the --bend and --steps options out of the word list, so
 * the command and its arguments can be read by position whatever order the options came in. It
 * then builds the host from the bend index and the simulation flag and hands it to one command
 * method. Each command either asks one of the host's factories for a motion controller, align
 * condition or rotate generator, or drags an object through host.Drag, printing values before and
 * after. Main returns 0 once a command has run and 2 after a parse failure or an unknown command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Valdano.DradaRio.AppFW.MoveToolFramework.Confinements;
using Valdano.DradaRio.AppFW.BaseFramework.AppFWInterface;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendMotionController;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;

namespace BendMotionExample
{
    /// <summary>
    /// Runs one job of the plug-in on the example's cell, as the host would.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed on standard error whenever no command ran. Bracketed options may stand anywhere
        /// among the words, because Main removes them before any positional word is read.
        /// </summary>
        private const string Usage = "usage: BendMotionExample.exe <command> [options] [--bend N]\n" +
            "  controllers\n" +
            "  move <L1|L2|U1|part> <dx> [--cancel]\n" +
            "  move table <dx> <dy> <dz>\n" +
            "  move beam <dz> [--steps N] [--no-simulation]\n" +
            "  move plan <dx> <dy> <dz>\n" +
            "  move finger <Left|Right> <dx> <dy> <dz> [--ctrl] [--cancel]\n" +
            "  align <part|bend|L1|L2|U1> <L1|L2|U1> <START|CENTER|END|Top|Middle|Bottom>\n" +
            "  rotate <L1|L2|U1|part>\n" +
            "  operations";

        /// <summary>
        /// Returns 0 only when a command branch has run; any caught exception, an empty argument
        /// list or an unknown command returns 2.
        /// </summary>
        public static int Main(string[] args)
        {
            var words = new List<string>(args);
            // List.Remove takes out only the first occurrence and reports whether it found one, so
            // a flag counts wherever it stands. A repeated flag leaves its second copy among the
            // positional words.
            bool cancel = words.Remove("--cancel");
            bool ctrl = words.Remove("--ctrl");
            // Simulation is on unless --no-simulation is given.
            bool withSimulation = !words.Remove("--no-simulation");
            try
            {
                // The options are taken before the switch reads positions: "align --bend 1 L1 L2
                // CENTER" becomes [align, L1, L2, CENTER]. The cast truncates, so "--bend 2.7"
                // gives 2.
                int bendIndex = (int)TakeOption(words, "--bend", 0);
                int steps = (int)TakeOption(words, "--steps", 5);
                // The host is built before the command word is checked, so an unknown command
                // still constructs it before the usage text is printed.
                var host = new TcExampleHost(bendIndex, withSimulation);
                if (ctrl)
                {
                    // Nothing here removes the key, so it stays registered as pressed for the rest
                    // of the process.
                    TcKeyboard.PressedKeys.Add(TeKey.LeftControl);
                }

                // FirstOrDefault gives null for an empty argument list; null matches no case and
                // falls through to the usage text.
                switch (words.FirstOrDefault())
                {
                    case "controllers":
                        Controllers(host);
                        return 0;
                    case "move":
                        Move(host, words.Skip(1).ToList(), cancel, steps);
                        return 0;
                    case "align":
                        // A missing word makes the List indexer throw ArgumentOutOfRangeException.
                        // An unknown position name makes Enum.Parse throw ArgumentException, and
                        // the match is case-sensitive. Both derive from ArgumentException, so Main
                        // reports them and prints the usage.
                        Align(host, words[1], words[2], (TeAlignmentPosition)Enum.Parse(typeof(TeAlignmentPosition), words[3]));
                        return 0;
                    case "rotate":
                        Rotate(host, words[1]);
                        return 0;
                    case "operations":
                        Operations(host);
                        return 0;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is KeyNotFoundException)
            {
                // The filter catches only these three kinds, which include
                // ArgumentOutOfRangeException and ArgumentNullException as subclasses of
                // ArgumentException. Any other exception propagates out of Main.
                Console.Error.WriteLine(e.Message);
            }

            // Reached both after a caught exception and when the switch matched no command.
            Console.Error.WriteLine(Usage);
            return 2;
        }

        /// <summary>
        /// Lists, for each object the factory is asked about, the controller type it returns or
        /// "none" when it returns null.
        /// </summary>
        private static void Controllers(TcExampleHost host)
        {
            // The constructor copies the fingers first and the initializer then appends the part,
            // so the fingers are printed ahead of the part.
            var objects = new List<TcPDMObject>(host.Fingers.Values) { host.Part };
            objects.AddRange(host.ToolAssemblies.Values);
            // The sequence indexer gives null for an index out of range, so an empty sequence
            // passes null as the last object.
            objects.AddRange(new TcPDMObject[] { host.MotionPlan, host.BendTable, host.PressBeam, host.Sequence[0] });
            foreach (TcPDMObject pdmObject in objects)
            {
                TiMotionController controller = host.MotionControllerFactory.CreateMotionController(pdmObject, host.Repository);
                Console.WriteLine($"{pdmObject}: {controller?.GetType().Name ?? "none"}");
            }
        }

        /// <summary>
        /// Tool assembly names are checked before the fixed words, so an assembly keyed "part" or
        /// "table" would be dragged as an assembly. A missing coordinate or a non-number ends in
        /// Main's catch.
        /// </summary>
        private static void Move(TcExampleHost host, IList<string> words, bool cancel, int steps)
        {
            string what = words[0];
            if (host.ToolAssemblies.TryGetValue(what, out TcToolAssembly assembly))
            {
                Console.WriteLine($"{what} x before: {Format(X(assembly))}");
                // Assemblies and the part move along x only; y and z stay 0.
                host.Drag(assembly, new TcVector(Number(words[1]), 0, 0), cancel);
                Console.WriteLine($"{what} x after: {Format(X(assembly))}, colour {assembly.GetComponentForElement().Color.Name}");
            }
            else if (what == "part")
            {
                host.Drag(host.Part, new TcVector(Number(words[1]), 0, 0), cancel);
            }
            else if (what == "table")
            {
                host.Drag(host.BendTable, Vector(words, 1), cancel);
                Console.WriteLine($"bend table at {host.BendTable.GetAbsoluteTransform().Translation}");
            }
            else if (what == "beam")
            {
                // Only the beam uses the step count and the per-step callback. Each step prints
                // the beam's placement next to U1's, so the two can be compared after every step.
                host.Drag(host.PressBeam, new TcVector(0, 0, Number(words[1])), cancel, steps,
                    step => Console.WriteLine($"step {step}: press beam at {host.PressBeam.GetComponentForElement().GetPlacementMatrix().Translation}, U1 at {host.ToolAssemblies["U1"].GetComponentForElement().GetPlacementMatrix().Translation}"));
                Console.WriteLine($"after the move: press beam at {host.PressBeam.GetComponentForElement().GetPlacementMatrix().Translation}, U1 at {host.ToolAssemblies["U1"].GetComponentForElement().GetPlacementMatrix().Translation}, selection {host.ResourceManager.GetSelectedObjects().Count()} objects");
            }
            else if (what == "plan")
            {
                Console.WriteLine($"{host.MotionPlan}: {host.MotionPlan.GetAbsoluteTransform().Translation}");
                host.Drag(host.MotionPlan, Vector(words, 1), cancel);
                Console.WriteLine($"{host.MotionPlan} after: {host.MotionPlan.GetAbsoluteTransform().Translation}");
            }
            else if (what == "finger")
            {
                // The key must match exactly, for example "Left" or "Right"; any other key throws
                // KeyNotFoundException, which Main reports.
                TcBackGaugeFinger finger = host.Fingers[words[1]];
                Console.WriteLine($"{finger} before: {finger.CurrentFingerOrigin}");
                // The vector starts at words[2] because words[1] is the finger name.
                host.Drag(finger, Vector(words, 2), cancel);
                Console.WriteLine($"{finger} after: {finger.CurrentFingerOrigin}, snap graphic: {host.Repository.Resolve(finger).Graphic?.ToString() ?? "none"}");
            }
            else
            {
                // Main's filter catches this ArgumentException, prints its message and the usage,
                // and returns 2.
                throw new ArgumentException("nothing to move: " + what);
            }
        }

        private static void Align(TcExampleHost host, string movableName, string fixedName, TeAlignmentPosition position)
        {
            // "bend" takes the operation at the view's current bend index, and "part" takes the
            // part; any other name must be an assembly key.
            TcPDMObject movable = movableName == "part" ? host.Part : movableName == "bend" ? host.Sequence[host.ViewNavigation.CurrentBendOperationIndex] : host.ToolAssemblies[movableName];
            TcToolAssembly fixedAssembly = host.ToolAssemblies[fixedName];
            // The movable object becomes the selection before the factory receives the resource
            // manager.
            host.ResourceManager.SelectionManager.Select(movable);
            TiAlignCondition condition = host.AlignConditionFactory.CreateAlignCondition(movable, fixedAssembly, host.Repository, host.ResourceManager);
            Console.WriteLine($"condition: {condition?.GetType().Name ?? "none"}");
            // With no condition, nothing is aligned and only "none" has been printed.
            if (condition == null)
            {
                return;
            }

            Console.WriteLine($"both upper or lower: {condition.IsBothUpperOrLower(movable, fixedAssembly)}, valid tool setup: {condition.IsValidToolSetUp(movable, fixedAssembly)}, {fixedName} bounding box: {condition.GetBoundingBox(fixedAssembly)}");
            // Only assemblies get an x printout; a part or an operation skips both prints.
            var movableAssembly = movable as TcToolAssembly;
            if (movableAssembly != null)
            {
                Console.WriteLine($"{movableName} x before: {Format(X(movableAssembly))}");
            }

            condition.AlignObjects(movable, fixedAssembly, position);
            if (movableAssembly != null)
            {
                Console.WriteLine($"{movableName} x after: {Format(X(movableAssembly))}");
            }
        }

        private static void Rotate(TcExampleHost host, string name)
        {
            TcPDMObject selected = name == "part" ? host.Part : host.ToolAssemblies[name];
            TiRotateTaskGenerator generator = host.RotateTaskGeneratorFactory.CreateRotateTaskGenerator(selected);
            Console.WriteLine($"generator: {generator?.GetType().Name ?? "none"}");
            if (generator != null)
            {
                // Prints the boolean the generator returns from creating and executing the rotate
                // task.
                Console.WriteLine($"handled: {generator.CreateAndExecuteRotateTask(selected)}");
            }
        }

        private static void Operations(TcExampleHost host)
        {
            foreach (var operation in host.Sequence.Operations)
            {
                // A wrapper is built for every operation, whatever its type.
                var wrapper = new TcOperationWrapper(operation);
                Console.WriteLine($"{operation} ({operation.GetType().Name}): bend line {Format(wrapper.BendLineLength)}, tolerance {Format(wrapper.AssemblyTolerance)}, start {wrapper.StartPoint}, end {wrapper.EndPoint}");
            }
        }

        /// <summary>
        /// Reads row 0, column 3 of the absolute transform, which this code treats as the x of its
        /// translation.
        /// </summary>
        private static double X(TcPDMObject pdmObject) => pdmObject.GetAbsoluteTransform().GetElement(0, 3);

        /// <summary>
        /// Prints at most four decimals, drops trailing zeros and always uses a point: 12.30000
        /// gives "12.3", 1.234567 gives "1.2346" and 0 gives "0".
        /// </summary>
        private static string Format(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);

        /// <summary>
        /// The invariant culture makes "." the decimal separator on every machine; text that is not
        /// a number throws FormatException, which Main catches.
        /// </summary>
        private static double Number(string word) => double.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads three consecutive words: for "move table 1 2 3", Move gets [table, 1, 2, 3] and
        /// Vector(words, 1) gives (1, 2, 3).
        /// </summary>
        private static TcVector Vector(IList<string> words, int first) => new TcVector(Number(words[first]), Number(words[first + 1]), Number(words[first + 2]));

        /// <summary>
        /// Only the first occurrence counts. For [move, beam, 5, --steps, 10] it returns 10 and
        /// leaves [move, beam, 5]. A value that is not a number throws before anything is removed.
        /// </summary>
        private static double TakeOption(IList<string> words, string name, double defaultValue)
        {
            int index = words.IndexOf(name);
            // When the name is the last word it has no value, so the default is returned and the
            // name stays in the list.
            if (index < 0 || index + 1 >= words.Count)
            {
                return defaultValue;
            }

            double value = Number(words[index + 1]);
            words.RemoveAt(index);
            // The first RemoveAt shifts the value down into the same index, so removing at index
            // again drops the value.
            words.RemoveAt(index);
            return value;
        }
    }
}
