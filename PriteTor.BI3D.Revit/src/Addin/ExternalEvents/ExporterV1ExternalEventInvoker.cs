/*
 * Lets code outside Revit's API context request an export. Export stores the options and callback
 * on a handler and raises an external event, and Revit later calls the handler's Execute on its
 * main thread. Execute checks for an active 3D view, asks for a target file, runs the exporter
 * into it, and hands the document, element mappings and path to the callback. Values are stored
 * rather than queued, so raising again before Execute runs means only the latest options and
 * callback are used.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PriteTor.BI3D.Revit.Core;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Addin.ExternalEvents
{
    internal class ExporterV1ExternalEventInvoker
    {
        private readonly ExporterV1ExternalEventHandler externalEventHandler;
        private readonly ExternalEvent externalEvent;

        public IExporter Exporter { get; private set; }

        public ExporterV1ExternalEventInvoker(IExporter exporter)
        {
            Exporter = exporter;

            externalEventHandler = new ExporterV1ExternalEventHandler(exporter);
            // The handler and event are created once per invoker and reused for every export.
            externalEvent = ExternalEvent.Create(externalEventHandler);
        }

        public void Export(Dictionary<string, object> exporterOptionValues, Action<Document, Dictionary<string, LinkedElementIdPath>, string>? callback)
        {
            externalEventHandler.ExporterOptionValues = exporterOptionValues;
            externalEventHandler.Callback = callback;
            externalEvent.Raise();
        }

        private class ExporterV1ExternalEventHandler : IExternalEventHandler
        {
            private readonly IExporter exporter;
            private Dictionary<string, object>? exporterOptionValues;
            private Action<Document, Dictionary<string, LinkedElementIdPath>, string>? callback;
            /// <summary>
            /// Guards the two stored values, which Export sets and Execute reads.
            /// </summary>
            private object _lock = new object();

            public Dictionary<string, object> ExporterOptionValues
            {
                get { lock(_lock) { return exporterOptionValues!; } }
                set { lock(_lock) { exporterOptionValues = value; } }
            }

            public Action<Document, Dictionary<string, LinkedElementIdPath>, string>? Callback
            {
                get { lock(_lock) { return callback; } }
                set { lock(_lock) { callback = value; } }
            }

            public ExporterV1ExternalEventHandler(IExporter exporter)
            {
                this.exporter = exporter;
            }

            /// <summary>
            /// Every failure, including the two checks below, ends in an error dialog showing its
            /// message, and nothing propagates to Revit. Cancelling the save dialog does nothing,
            /// and the callback is not called.
            /// </summary>
            public void Execute(UIApplication app)
            {
                try
                {
                    UIDocument uiDocument = app.ActiveUIDocument;
                    if (uiDocument == null)
                        throw new Exception("There is no Document open in Revit, please open a document and select a 3D view prior to performing this action.");

                    if (uiDocument.ActiveView is not View3D view)
                        throw new Exception("3DBI can only export 3d views. Please select a 3D view before exporting.");

                    FileSaveDialog saveDialog = new FileSaveDialog("3DBI Files (*.3dbi)|*.3dbi");

                    ItemSelectionDialogResult saveResult = saveDialog.Show();
                    if (saveResult == ItemSelectionDialogResult.Confirmed)
                    {
                        ModelPath modelPath = saveDialog.GetSelectedModelPath();
                        string userVisiblePath = ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath);
                        // The chosen path keeps its folder and base name, but its extension is
                        // forced: for example C:\out\model.rvt becomes C:\out\model.3dbi.
                        // FileMode.Create overwrites any existing file.
                        userVisiblePath = Path.Combine(Path.GetDirectoryName(userVisiblePath)!, Path.GetFileNameWithoutExtension(userVisiblePath) + ".3dbi");
                        using FileStream outputStream = new FileStream(userVisiblePath, FileMode.Create);

                        Dictionary<string, LinkedElementIdPath> viewElementMappings = exporter.Export(view, exporterOptionValues, outputStream);

                        // The using declaration disposes the stream only at the end of this block,
                        // so the callback runs while the file is still open.
                        if(callback != null) callback(view.Document, viewElementMappings, userVisiblePath);
                    }
                }
                catch(Exception e)
                {
                    TaskDialog.Show("Error", e.Message ?? "");
                }
            }

            public string GetName()
            {
                return GetType().Name;
            }
        }
    }
}
