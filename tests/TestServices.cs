using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using PriteTor.BI3D.Revit.Addin;
using PriteTor.BI3D.Revit.Addin.Dialogs;
using Xunit;

// The stand-in's external events and save dialog, and the add-in's settings folder, are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestServices
{
    static TestServices()
    {
        // The add-in keeps its settings under the local application data folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "bi3d-tests-" + Guid.NewGuid()));
    }

    /// <summary>
    /// The add-in's services, built by Addin as at start-up.
    /// </summary>
    public static IServiceProvider Build()
    {
        var buildServiceProvider = typeof(Addin).GetMethod("BuildServiceProvider", BindingFlags.NonPublic | BindingFlags.Instance)!;
        return (IServiceProvider)buildServiceProvider.Invoke(new Addin(), [new UIControlledApplication()])!;
    }

    /// <summary>
    /// Revit at idle: runs the raised external events with the view active, the user choosing
    /// savePath in the save dialog.
    /// </summary>
    public static void RunRaisedEvents(View3D activeView, string? savePath)
    {
        FileSaveDialog.ChosenPath = savePath;
        var application = new UIApplication(new Application())
        {
            ActiveUIDocument = new UIDocument(activeView.Document) { ActiveView = activeView },
        };
        ExternalEvent.RunRaised(application);
    }

    /// <summary>
    /// Hands the reducer a message from the page, as the main window does, and returns the states
    /// that it sends back.
    /// </summary>
    public static List<Dictionary<string, object>> Reduce(IReduxReducer reducer, string message)
    {
        var states = new List<Dictionary<string, object>>();
        EventHandler<Dictionary<string, object>> collect = (_, state) => states.Add(state);
        reducer.OnStateChanged += collect;
        reducer.Reduce(JsonConvert.DeserializeObject<Dictionary<string, object>>(message)!);
        reducer.OnStateChanged -= collect;
        return states;
    }

    public static string NewTempFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "bi3d-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        return folder;
    }
}
