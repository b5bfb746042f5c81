// Part of the Revit stand-in (see Document.cs): the add-in's side of Revit's user interface. The
// ribbon only keeps what it is given; external events run when the host side lets them, as Revit
// runs them when idle.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public DocumentSet Documents { get; } = new();
    }
}

namespace Autodesk.Revit.DB
{
    public class DocumentSet : List<Document>
    {
        public int Size => Count;
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public enum Tab { AddIns }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData { }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> panels = new();

        /// <summary>
        /// Nothing in this stub raises Idling, which Revit raises whenever it is idle.
        /// </summary>
        public event EventHandler<IdlingEventArgs> Idling;

        public List<RibbonPanel> GetRibbonPanels(Tab tab) => panels;

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItemData> items = new();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            items.Add(itemData);
            return new RibbonItem();
        }
    }

    public class RibbonItem { }

    public abstract class RibbonItemData { }

    public class PushButtonData : RibbonItemData
    {
        private ContextualHelp contextualHelp;

        /// <summary>
        /// All four arguments are dropped here, while Revit keeps the button's name, text, assembly
        /// and class.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) { }

        public string ToolTip { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => this.contextualHelp = contextualHelp;
    }

    public enum ContextualHelpType { Url }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { }
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        /// <summary>
        /// The document is dropped, so this UIDocument offers no Document, unlike Revit's.
        /// </summary>
        public UIDocument(Document document) { }

        public View ActiveView { get; set; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending }

    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> raised = new();
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

        /// <summary>
        /// Only marks the event; its handler runs when the host side next runs raised events.
        /// </summary>
        public ExternalEventRequest Raise()
        {
            lock (raised)
            {
                if (raised.Contains(this)) return ExternalEventRequest.Pending;
                raised.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        /// <summary>
        /// The host side: runs the handlers of the events raised since the last run.
        /// </summary>
        internal static void RunRaised(UIApplication application)
        {
            ExternalEvent[] pending;
            lock (raised)
            {
                pending = raised.ToArray();
                raised.Clear();
            }
            foreach (var externalEvent in pending) externalEvent.handler.Execute(application);
        }
    }

    public enum ItemSelectionDialogResult { Confirmed, Cancelled }

    public class FileSaveDialog
    {
        /// <summary>
        /// The host side: the path the user chooses, or null when the user cancels.
        /// </summary>
        internal static string ChosenPath;

        public FileSaveDialog(string filter) { }

        public ItemSelectionDialogResult Show() => ChosenPath == null ? ItemSelectionDialogResult.Cancelled : ItemSelectionDialogResult.Confirmed;

        public ModelPath GetSelectedModelPath() => new(ChosenPath);
    }

    public enum TaskDialogResult { Close }

    public static class TaskDialog
    {
        /// <summary>
        /// The host side reads the messages shown here.
        /// </summary>
        internal static List<string> Shown { get; } = new();

        /// <summary>
        /// No dialog appears here: the instruction is recorded and Close is returned. Revit shows a
        /// modal dialog and returns the button the user closes it with.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Shown.Add(mainInstruction);
            return TaskDialogResult.Close;
        }
    }
}
