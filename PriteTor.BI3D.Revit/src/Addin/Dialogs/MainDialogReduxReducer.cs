/*
 * Turns each action from the main window's page into a partial state update. Reduce dispatches on
 * the action type to handlers that read or write the global store, ask the auth provider about the
 * licence, open a URL or folder, or start an export through the external event invoker. Each
 * handler reports back by calling Send with only the keys it changed, so the page merges updates
 * rather than replacing its state. Chosen option values are kept in the global store and merged
 * with the exporter's defaults whenever options are built or an export starts. The plain classes
 * below are the shapes placed under the "options" key.
 */
using System.Diagnostics;
using System.Reflection;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using PriteTor.BI3D.Revit.Addin.Auth;
using PriteTor.BI3D.Revit.Addin.Constants;
using PriteTor.BI3D.Revit.Addin.ExternalEvents;
using PriteTor.BI3D.Revit.Addin.Storage;
using PriteTor.BI3D.Revit.Core;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Addin.Dialogs
{
    /// <summary>
    /// The main window's logic. The page sends actions, {"type": ..., "payload": {...}}, and gets
    /// back, through OnStateChanged, the keys of the state that changed.
    /// </summary>
    internal class MainDialogReduxReducer : IReduxReducer
    {
        private const string ACTION_INIT = "INIT";
        /// <summary>
        /// payload: {"id": option id, "value": the chosen value}.
        /// </summary>
        private const string ACTION_SET_OPTION_VALUE = "SET_OPTION_VALUE";
        /// <summary>
        /// payload: {"key": licence key}.
        /// </summary>
        private const string ACTION_ACTIVATE_KEY = "ACTIVATE_KEY";
        private const string ACTION_START_TRIAL = "START_TRIAL";
        private const string ACTION_EXPORT = "EXPORT";
        private const string ACTION_OPEN_PURCHASE_PAGE = "OPEN_PURCHASE_PAGE";
        private const string ACTION_OPEN_VIEWER_AND_EXAMPLES = "OPEN_VIEWER_AND_EXAMPLES";

        private const string STATE_DESCRIPTION = "description";
        private const string STATE_OPTIONS = "options";
        /// <summary>
        /// Each with its name and description.
        /// </summary>
        private const string STATE_DATA_EXPORTERS = "dataExporters";
        /// <summary>
        /// {valid, trial, key, muid}.
        /// </summary>
        private const string STATE_LICENSE = "license";
        /// <summary>
        /// A refusal, an error or the path an export wrote.
        /// </summary>
        private const string STATE_MESSAGE = "message";

        private readonly IGlobalStore globalStore;
        private readonly IMuidProvider muidProvider;
        private readonly IConstantsProvider constantsProvider;
        private readonly IAuthProvider authProvider;
        private readonly ExporterV1ExternalEventInvoker exportEventInvoker;
        private readonly List<IDataExporter> dataExporters;

        public event EventHandler<Dictionary<string, object>> OnStateChanged;

        public MainDialogReduxReducer(IGlobalStore globalStore, IMuidProvider muidProvider, IConstantsProvider constantsProvider, IAuthProvider authProvider, ExporterV1ExternalEventInvoker exportEventInvoker, List<IDataExporter> dataExporters)
        {
            this.globalStore = globalStore;
            this.muidProvider = muidProvider;
            this.constantsProvider = constantsProvider;
            this.authProvider = authProvider;
            this.exportEventInvoker = exportEventInvoker;
            this.dataExporters = dataExporters;
        }

        public void Reduce(Dictionary<string, object> action)
        {
            // A missing payload, or one that is not a JObject, becomes null; only SET_OPTION_VALUE
            // and ACTIVATE_KEY read it.
            var payload = action.TryGetValue("payload", out object? payloadValue) ? payloadValue as JObject : null;
            // An action without a "type" key throws KeyNotFoundException. An unknown type matches
            // no case, so nothing is sent back.
            switch (action["type"]?.ToString())
            {
                // INIT is the only action that sends every state key except the message, so the
                // page needs it before other updates make sense.
                case ACTION_INIT:
                    Send(new()
                    {
                        [STATE_DESCRIPTION] = exportEventInvoker.Exporter.Description,
                        [STATE_OPTIONS] = BuildOptions(),
                        [STATE_DATA_EXPORTERS] = dataExporters.Select(d => new Dictionary<string, object> { ["name"] = d.Name, ["description"] = d.Description }).ToList(),
                        [STATE_LICENSE] = BuildLicense(),
                    });
                    break;
                case ACTION_SET_OPTION_VALUE:
                    // The payload must carry "id" and "value", otherwise this throws. The id is
                    // stored without checking it against the exporter's options; an unknown id is
                    // kept but ignored by GetChosenOptionValues.
                    var chosenValues = globalStore.GetDefaultExporterChosenOptionValues();
                    chosenValues[payload!["id"]!.ToString()] = payload["value"]!.ToObject<object>()!;
                    globalStore.SetDefaultExporterChosenOptionValues(chosenValues);
                    Send(new() { [STATE_OPTIONS] = BuildOptions() });
                    break;
                case ACTION_ACTIVATE_KEY:
                    // A payload without a key sends an empty string to the auth provider rather
                    // than skipping activation.
                    Activate(payload?["key"]?.ToString() ?? "");
                    break;
                case ACTION_START_TRIAL:
                    Activate(constantsProvider.TrialKey);
                    break;
                case ACTION_EXPORT:
                    Export();
                    break;
                case ACTION_OPEN_PURCHASE_PAGE:
                    Open(constantsProvider.PurchaseUrl);
                    break;
                case ACTION_OPEN_VIEWER_AND_EXAMPLES:
                    // The folder is resolved next to this assembly, so it must be installed beside
                    // the add-in DLL.
                    Open(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, constantsProvider.ViewerAndExamplesFolderName));
                    break;
            }
        }

        /// <summary>
        /// Each option's remembered value, else its default.
        /// </summary>
        private Dictionary<string, object> GetChosenOptionValues()
        {
            var remembered = globalStore.GetDefaultExporterChosenOptionValues();
            // Only the exporter's current option ids appear in the result. For example, with
            // options A (default 1) and B (default false) and remembered {A: 5, C: "x"}, the
            // result is {A: 5, B: false}. Duplicate option ids would make ToDictionary throw.
            return exportEventInvoker.Exporter.Options.ToDictionary(o => o.Id, o => remembered.TryGetValue(o.Id, out object? value) ? value : o.DefaultValue);
        }

        private List<MainDialogReduxStateOption> BuildOptions()
        {
            var chosenValues = GetChosenOptionValues();
            // Every option id is a key in chosenValues because both come from the same Options
            // list, so the indexer below cannot miss.
            return exportEventInvoker.Exporter.Options.Select(o => new MainDialogReduxStateOption
            {
                id = o.Id,
                label = o.Label,
                description = o.Description,
                type = MainDialogReduxStateOptionType.ByOptionValueType(o.OptionValueType),
                value = chosenValues[o.Id],
                options = o.PossibleValues.Select(v => new MainDialogReduxStateSelectOptionValue { value = v.Value, label = v.Label }).ToList(),
                min = o.Min,
                max = o.Max,
                step = o.Step,
            }).ToList();
        }

        private Dictionary<string, object> BuildLicense()
        {
            // The token is read fresh each time, so the licence state reflects the last successful
            // activation.
            string token = globalStore.GetToken();
            return new()
            {
                ["valid"] = authProvider.ValidateToken(token),
                ["trial"] = authProvider.IsTrial(token),
                ["key"] = globalStore.GetKey(),
                ["muid"] = muidProvider.GetMuid(),
            };
        }

        private void Activate(string key)
        {
            if (authProvider.TryUpdateToken(key))
            {
                // The licence state is rebuilt only on success; on failure the page keeps the
                // licence it already shows.
                Send(new() { [STATE_LICENSE] = BuildLicense(), [STATE_MESSAGE] = "The licence is active." });
            }
            else
            {
                Send(new() { [STATE_MESSAGE] = "The licence server refused the key, or could not be reached." });
            }
        }

        /// <summary>
        /// Runs only with a valid licence. The export runs in Revit's API context; then every data
        /// exporter writes its file beside the .3dbi file.
        /// </summary>
        private void Export()
        {
            // The licence is checked on every export, not only at INIT, so an expired token blocks
            // exporting even if the page still shows a valid licence.
            if (!authProvider.ValidateToken(globalStore.GetToken()))
            {
                Send(new() { [STATE_MESSAGE] = "There is no valid licence: activate a key or start a trial first." });
                return;
            }

            // The options used are the remembered values merged with defaults, the same values
            // BuildOptions last showed.
            exportEventInvoker.Export(GetChosenOptionValues(), (document, exportedElementIdPathsById, path) =>
            {
                // Only the id paths are passed on; the dictionary keys are dropped.
                var exportedElementIdPaths = exportedElementIdPathsById.Values.ToList();
                // Data exporters run in list order. If one throws, the later ones do not run and
                // the success message is not sent.
                foreach (var dataExporter in dataExporters)
                {
                    dataExporter.Export(document, exportedElementIdPaths, path);
                }
                Send(new() { [STATE_MESSAGE] = $"Exported to {path}" });
            });
        }

        private void Open(string target)
        {
            try
            {
                // Target is either a URL or a folder path; nothing is sent back when it opens.
                Process.Start(target);
            }
            catch (Exception e)
            {
                // Any failure to open is reported to the page as a message instead of propagating
                // out of Reduce.
                Send(new() { [STATE_MESSAGE] = $"Could not open {target}: {e.Message}" });
            }
        }

        private void Send(Dictionary<string, object> state)
        {
            // With no subscriber the update is dropped.
            OnStateChanged?.Invoke(this, state);
        }
    }

    /// <summary>
    /// Property names are lower case, likely so that they match the JSON fields the web page reads.
    /// </summary>
    internal class MainDialogReduxStateOption
    {
        public string? id { get; set; }
        public string? label { get; set; }
        public string? description { get; set; }
        public string? type { get; set; }
        public object? value { get; set; }
        /// <summary>
        /// Starts as an empty list so option types other than select still carry a list.
        /// </summary>
        public List<MainDialogReduxStateSelectOptionValue>? options { get; set; } = new List<MainDialogReduxStateSelectOptionValue>();
        /// <summary>
        /// The bounds and step of a number option.
        /// </summary>
        public double min { get; set; }
        public double max { get; set; }
        public double step { get; set; }
    }

    /// <summary>
    /// One choice of a select option: the value stored when picked and the label shown.
    /// </summary>
    internal class MainDialogReduxStateSelectOptionValue
    {
        public object? value { get; set; }
        public string? label { get; set; }
    }

    internal class MainDialogReduxStateOptionType
    {

        /// <summary>
        /// Maps an option value type to the type name the page uses; any unknown value gives the
        /// string "null", not a null reference.
        /// </summary>
        public static string ByOptionValueType(OptionValueType valueType)
        {
            switch (valueType)
            {
                case OptionValueType.BOOLEAN:   return "boolean";
                case OptionValueType.NUMBER:    return "number";
                case OptionValueType.STRING:    return "string";
                case OptionValueType.SELECT:    return "select";
                default:                        return "null";
            }
        }
    }
}
