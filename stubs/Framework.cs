// Stand-in for the host program (DradaRio's application framework: component registry, messages,
// data sessions, selection, view navigation, settings, commands, tasks, documents, custom objects).
// Its services record what they are asked and print it; nothing here is the real framework.
using System;
using System.Collections.Generic;
using System.Linq;
using Valdano.DradaRio.AppFW.BaseFramework;
using Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation;
using Valdano.DradaRio.AppFW.MVVM.ViewModel;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.Common.Infrastructure.Logging;
using Valdano.DradaRio.CoreComponents.Interface;
using Valdano.DradaRio.CoreComponents.Interface.CustomObjects;
using Valdano.DradaRio.CoreComponents.Interface.DataScope;
using Valdano.DradaRio.CoreComponents.Interface.TaskFramework;
using Valdano.DradaRio.Interface.AppFW.AppFWInterface;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.SpaceClaimInfra.GeometryFramework;
using Valdano.DradaRio.SpaceClaimInfra.SpaceClaimInfraInterface;
using Valdano.DradaRio.SystemFW;
using Valdano.DradaRio.TaskFramework;

namespace Valdano.DradaRio.SystemFW
{
    /// <summary>The registry of the host's services.</summary>
    public sealed class TcComponentRegistry
    {
        private readonly Dictionary<Type, object> mComponents = new Dictionary<Type, object>();

        public static TcComponentRegistry Instance { get; } = new TcComponentRegistry();

        public void Register<T>(T component) => mComponents[typeof(T)] = component;
        public T GetRegisteredComponent<T>() => mComponents.TryGetValue(typeof(T), out object component) ? (T)component : default(T);

        /// <summary>Starts empty.</summary>
        public void Reset() => mComponents.Clear();
    }
}

namespace Valdano.DradaRio.SystemFW.Helper
{
    public enum TeMessageType
    {
        Information,
        Warning,
        Error,
        INFORMATION = Information,
        ERROR = Error
    }

    /// <summary>A status message reported to the user.</summary>
    public class TcReportedMessage
    {
        public int Id { get; set; }
        public TeMessageType Type { get; set; }
        public object[] Arguments { get; set; }
    }

    /// <summary>Records and prints the message ids (there is no message catalogue).</summary>
    public static class TcMessageUtility
    {
        public static IList<TcReportedMessage> Reported { get; } = new List<TcReportedMessage>();
        public static IList<int> Logged { get; } = new List<int>();

        public static void ReportStatus(int messageId, TeMessageType type, params object[] arguments)
        {
            Reported.Add(new TcReportedMessage { Id = messageId, Type = type, Arguments = arguments });
            Console.WriteLine($"status {messageId} ({type.ToString().ToLowerInvariant()}){(arguments.Length > 0 ? ": " + string.Join(", ", arguments) : "")}");
        }

        public static void LogMessageInEnglish(int messageId, TeLoggingLevel level)
        {
            Logged.Add(messageId);
            Console.WriteLine($"log {messageId} ({level})");
        }

        public static void Clear()
        {
            Reported.Clear();
            Logged.Clear();
        }
    }

    public static class TcExceptionUtility
    {
        public static void CheckObjectArgumentIsNotNull(object argument, string name)
        {
            if (argument == null) throw new ArgumentNullException(name);
        }
    }
}

namespace Valdano.DradaRio.Common.Infrastructure.Logging
{
    public enum TeLoggingLevel
    {
        Trace,
        Info,
        ERROR
    }
}

namespace Valdano.DradaRio.Common.Infrastructure.Collections
{
    public static class TcEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items.ToList()) action(item);
        }
    }
}

namespace Valdano.DradaRio.Interface.AppFW.AppFWInterface
{
    public enum TeTechnologyContext
    {
        MOTION
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface
{
    /// <summary>Something the renderer can show.</summary>
    public interface TiGraphic
    {
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.Geometry
{
    /// <summary>Stand-in graphic: only a description of what would be drawn.</summary>
    public class TcGraphic : TiGraphic
    {
        public TcGraphic(string description) { Description = description; }
        public string Description { get; }
        public override string ToString() => Description;
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.CustomObjects
{
    public interface TiCustomObject
    {
        TiGraphic Graphic { get; set; }
    }

    public interface TiCustomObjectRepository
    {
        TiCustomObject Resolve(object element);
    }
}

namespace Valdano.DradaRio.SpaceClaimInfra.CustomObjects
{
    public class TcCustomObject : TiCustomObject
    {
        public TiGraphic Graphic { get; set; }
    }

    /// <summary>Gives each element its custom object, made when first asked for.</summary>
    public class TcCustomObjectRepository : TiCustomObjectRepository
    {
        private readonly Dictionary<object, TcCustomObject> mObjects = new Dictionary<object, TcCustomObject>();

        public TiCustomObject Resolve(object element)
        {
            if (element == null) return null;
            if (!mObjects.TryGetValue(element, out TcCustomObject customObject)) mObjects[element] = customObject = new TcCustomObject();
            return customObject;
        }
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.DataScope
{
    public interface TiDataScope
    {
        Uri RootPartUri { get; }
        T GetPDMObject<T>() where T : class;
    }
}

namespace Valdano.DradaRio.CoreComponents.ObjectFramework
{
    /// <summary>The data scope of a part: its data model trees.</summary>
    public class TcDataScope : TiDataScope
    {
        public TcDataScope(Uri rootPartUri) { RootPartUri = rootPartUri; }
        public Uri RootPartUri { get; }
        public IList<TcPDMObject> Roots { get; } = new List<TcPDMObject>();

        public T GetPDMObject<T>() where T : class => Roots.Select(r => Find<T>(r)).FirstOrDefault(found => found != null);

        private static T Find<T>(TcPDMObject node) where T : class => node as T ?? node.Children.Select(Find<T>).FirstOrDefault(found => found != null);
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.TaskFramework
{
    public class TcTaskTypeIdentification
    {
        public TcTaskTypeIdentification(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public interface TiTask
    {
        object TaskStatusToken { get; }
    }

    public interface TiTaskBulletin
    {
        void RegisterCallbackOnCompletion(object taskStatusToken, Action callback);
    }
}

namespace Valdano.DradaRio.CoreComponents.Interface.DesignHistory
{
    /// <summary>Calls back when a task is complete.</summary>
    public class TcTaskBulletin : TiTaskBulletin
    {
        public void RegisterCallbackOnCompletion(object taskStatusToken, Action callback)
        {
            if (taskStatusToken is ValdanoTechnologyInfra.ProcessDataModel.Extensions.TcTask task && task.IsComplete) callback();
        }
    }
}

namespace Valdano.DradaRio.TaskFramework
{
    public interface TiTaskFactory
    {
        void CreateAndQueueTask(TcTaskTypeIdentification taskType, object parameter);
        void CreateAndQueueTask(TcTaskTypeIdentification taskType, object parameter, bool executeImmediately);
        TiTask CreateAndStartTask(TcTaskTypeIdentification taskType, object parameter);
    }
}

namespace Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel.Extensions
{
    /// <summary>A task the stand-in recorded; a started task counts as complete.</summary>
    public class TcTask : TiTask
    {
        public TcTaskTypeIdentification TaskType { get; set; }
        public object Parameter { get; set; }
        public bool IsComplete { get; set; }
        public object TaskStatusToken => this;
    }

    /// <summary>Records each task with its type and parameter and prints it.</summary>
    public class TcTaskFactory : TiTaskFactory
    {
        public IList<TcTask> Tasks { get; } = new List<TcTask>();

        public void CreateAndQueueTask(TcTaskTypeIdentification taskType, object parameter) => Record(taskType, parameter, "queued");
        public void CreateAndQueueTask(TcTaskTypeIdentification taskType, object parameter, bool executeImmediately) => Record(taskType, parameter, "queued");
        public TiTask CreateAndStartTask(TcTaskTypeIdentification taskType, object parameter) => Record(taskType, parameter, "started");

        private TcTask Record(TcTaskTypeIdentification taskType, object parameter, string how)
        {
            var task = new TcTask { TaskType = taskType, Parameter = parameter, IsComplete = how == "started" };
            Tasks.Add(task);
            Console.WriteLine($"task {how}: {taskType} {parameter}");
            return task;
        }
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.AppFWInterface
{
    public enum TeKey
    {
        Shift,
        LeftControl
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.ViewNavigation
{
    public interface TiViewNavigationManager
    {
        int CurrentBendOperationIndex { get; }
        bool IsRequiredToCheckCollision { get; set; }
        void SetCurrentIndex(int index, bool forceUpdate = false);
    }

    public class TcViewNavigationManager : TiViewNavigationManager
    {
        public int CurrentBendOperationIndex { get; set; }
        public bool IsRequiredToCheckCollision { get; set; } = true;

        public void SetCurrentIndex(int index, bool forceUpdate = false)
        {
            CurrentBendOperationIndex = index;
            Console.WriteLine($"current bend index set to {index}");
        }
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.InteractionControl
{
    public class TcSelectionManager
    {
        public IList<object> SelectedObjects { get; } = new List<object>();

        public void Select(params object[] objects)
        {
            ClearSelection();
            foreach (object o in objects) SelectedObjects.Add(o);
        }

        public void ClearSelection() => SelectedObjects.Clear();
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework
{
    using Valdano.DradaRio.AppFW.BaseFramework.InteractionControl;

    public interface TiInteractionResourceManager
    {
        TiDataScope DataScope { get; }
        TiViewNavigationManager ViewNavigationManager { get; }
        TcSelectionManager SelectionManager { get; }
        IEnumerable<object> GetSelectedObjects();
    }

    public class TcInteractionResourceManager : TiInteractionResourceManager
    {
        public TcInteractionResourceManager(TiDataScope dataScope, TiViewNavigationManager viewNavigationManager)
        {
            DataScope = dataScope;
            ViewNavigationManager = viewNavigationManager;
        }

        public TiDataScope DataScope { get; }
        public TiViewNavigationManager ViewNavigationManager { get; }
        public TcSelectionManager SelectionManager { get; } = new TcSelectionManager();
        public IEnumerable<object> GetSelectedObjects() => SelectionManager.SelectedObjects;
    }
}

namespace Valdano.DradaRio.AppFW.MVVM.ViewModel
{
    using Valdano.DradaRio.SpaceClaimInfra.ViewModel;

    public interface TiDataSession
    {
        TiDataScope DataScope { get; }
        TiTaskFactory TaskFactory { get; }
        TiInteractionResourceManager InteractionResourceManager { get; }
    }

    public interface TiDataSessionManager
    {
        TiDataSession CurrentDataSession { get; }
        TiDataSession GetDataSession(Uri rootPartUri, TeTechnologyContext context);
    }

    public class TcBendDataSession : TiDataSession
    {
        public TiDataScope DataScope { get; set; }
        public TiTaskFactory TaskFactory { get; set; }
        public TiInteractionResourceManager InteractionResourceManager { get; set; }
        public TcViewModelRepository ViewModelRepository { get; set; }
    }
}

namespace Valdano.DradaRio.SpaceClaimInfra.ViewModel
{
    public class TcViewModelRepository
    {
        public IList<object> ViewModels { get; } = new List<object>();
        public T GetViewModel<T>() where T : class => ViewModels.OfType<T>().FirstOrDefault();
    }
}

namespace Valdano.DradaRio.AppFW.ViewManagement.Modification
{
    /// <summary>Holds the current data session; it is the session of its root part in every context.</summary>
    public class TcDataSessionManager : TiDataSessionManager
    {
        public TiDataSession CurrentDataSession { get; set; }
        public TiDataSession GetDataSession(Uri rootPartUri, TeTechnologyContext context) => CurrentDataSession?.DataScope.RootPartUri == rootPartUri ? CurrentDataSession : null;
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.ApplicationSettings
{
    public interface TiApplicationSettingsManager
    {
        T GetValue<T>(string name);
    }
}

namespace Valdano.MathLib.Utility
{
    using Valdano.DradaRio.AppFW.BaseFramework.ApplicationSettings;

    public class TcApplicationSettingsManager : TiApplicationSettingsManager
    {
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public T GetValue<T>(string name) => (T)Convert.ChangeType(Values[name], typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.Command
{
    public interface TiCommand
    {
        bool Checked { get; }
        void Execute();
    }

    public interface TiCommandManager
    {
        TiCommand GetCommandByName(string name);
        void ExecuteTask(string name, Action action);
    }
}

namespace Valdano.DradaRio.ValdanoTechnologyInfra.Command
{
    using Valdano.DradaRio.AppFW.BaseFramework.Command;

    public class TcCommand : TiCommand
    {
        public TcCommand(string name, bool isChecked = false)
        {
            Name = name;
            Checked = isChecked;
        }

        public string Name { get; }
        public bool Checked { get; set; }
        public int ExecutionCount { get; private set; }

        public void Execute()
        {
            ExecutionCount++;
            Console.WriteLine($"command executed: {Name}");
        }
    }

    public class TcCommandManager : TiCommandManager
    {
        public IList<TcCommand> Commands { get; } = new List<TcCommand>();
        public IList<string> ExecutedTasks { get; } = new List<string>();
        public TiCommand GetCommandByName(string name) => Commands.FirstOrDefault(c => c.Name == name);

        public void ExecuteTask(string name, Action action)
        {
            ExecutedTasks.Add(name);
            Console.WriteLine($"command task executed: {name}");
            action();
        }
    }
}

namespace Valdano.DradaRio.AppFW.UIFramework
{
    public interface TiPropertyPageManager
    {
        void RefreshPropertyPage();
    }
}

namespace Valdano.MathLib
{
    using Valdano.DradaRio.AppFW.UIFramework;

    public class TcPropertyPageManager : TiPropertyPageManager
    {
        public int RefreshCount { get; private set; }

        public void RefreshPropertyPage()
        {
            RefreshCount++;
            Console.WriteLine("property page refreshed");
        }
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.UnitConversion
{
    using Valdano.MathLib.UnitsOfMeasurement;

    public static class TcUnitConversionExtensions
    {
        /// <summary>The length in the user's unit, millimetres.</summary>
        public static string ToUserUnitString(this Measurement<Length> length) => FormattableString.Invariant($"{length.Value * TcAccuracy.MeterToMMconversionFactor:0.###} mm");
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.ResourceService.Interfaces
{
    public interface TiBendToolProvider
    {
        bool IsToolForFlatProcessing(string toolDescription);
    }
}

namespace Valdano.DradaRio.AppFW.BaseFramework.ResourceService
{
    using Valdano.DradaRio.AppFW.BaseFramework.ResourceService.Interfaces;

    /// <summary>A tool is for flat processing when its description says "flat".</summary>
    public class TcBendToolProvider : TiBendToolProvider
    {
        public bool IsToolForFlatProcessing(string toolDescription) => toolDescription?.IndexOf("flat", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

namespace Valdano.DradaRio.ResourceInfoProviders
{
    /// <summary>Finds the resource info services among the registered components.</summary>
    public static class TcRIPServiceLocator
    {
        public static T GetRIPService<T>() => TcComponentRegistry.Instance.GetRegisteredComponent<T>();
    }
}

namespace Valdano.DradaRio.AppFW.ViewManagement
{
    using Valdano.DradaRio.AppFW.BaseFramework;

    public interface TiMotionController
    {
        void MoveObjectAtStart(TcPDMObject pdmObject);
        void MoveObject(TcPDMObject pdmObject, TcTransform transform, bool isFinalTransformation);
        void MoveObjectAtEnd();

        /// <summary>The host cancels the move.</summary>
        void CancelOperation();
    }

    public interface TiMotionControllerFactory
    {
        TiMotionController CreateMotionController<T>(T selectedCustomObject, TiCustomObjectRepository customObjectRepository) where T : class;
    }

    public interface TiAlignCondition
    {
        void AlignObjects(TcPDMObject movableObj, TcPDMObject fixedObj, TeAlignmentPosition alignPosition);
        bool IsBothUpperOrLower(TcPDMObject movableObj, TcPDMObject fixedObj);
        bool IsValidToolSetUp(TcPDMObject movableObj, TcPDMObject fixedObj);
        TcBox GetBoundingBox(TcPDMObject fixedObject);
    }

    public interface TiAlignConditionFactory
    {
        TiAlignCondition CreateAlignCondition(TcPDMObject movableObject, TiCustomObjectRepository customObjectRepository);
        TiAlignCondition CreateAlignCondition(TcPDMObject movableObject, TcPDMObject fixedObject, TiCustomObjectRepository customObjectRepository, TiInteractionResourceManager interactionResourceManager);
    }

    public interface TiRotateTaskGenerator
    {
        bool CreateAndExecuteRotateTask(TcPDMObject selectedObject);
    }

    public interface TiRotateTaskGeneratorFactory
    {
        TiRotateTaskGenerator CreateRotateTaskGenerator(TcPDMObject selectedObject);
    }
}
