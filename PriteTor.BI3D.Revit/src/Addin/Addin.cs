/*
 * Registers the add-in with Revit. On startup it builds one dependency-injection container of
 * singletons, adds a single ribbon button, and subscribes to the Idling event. The container wires
 * the main dialog to a reducer that combines the store, auth, constants, exporter and data
 * exporters. The exporter is reached through an external-event invoker so exports run in Revit's
 * API context. The Idling handler uses the static provider built at startup to close the main
 * window whenever no document is open.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Windows.Media.Imaging;
using PriteTor.BI3D.Revit.Core;
using PriteTor.BI3D.Revit.Addin.ExternalEvents;
using PriteTor.BI3D.Revit.Addin.Auth;
using PriteTor.BI3D.Revit.Addin.Constants;
using PriteTor.BI3D.Revit.Addin.Dialogs;
using PriteTor.BI3D.Revit.Addin.Implementations;
using PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;
using PriteTor.BI3D.Revit.Core.DataExporters.JsonTable;
using PriteTor.BI3D.Revit.Core.Hasher;
using PriteTor.BI3D.Revit.Addin.Licensing;
using PriteTor.BI3D.Revit.Core.Implementations;
using PriteTor.BI3D.Revit.Addin.Storage;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Addin
{
    public class Addin : IExternalApplication
    {
        private const string RIBBON_PANEL_NAME = "Quavimex";
        /// <summary>
        /// Set once in OnStartup and static so the Idling handler can resolve services from it. It
        /// is null until startup has built it, which is why that handler checks it.
        /// </summary>
        internal static IServiceProvider ServiceProvider { get; private set; }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// The container is built before the Idling listener is attached, so in normal startup the
        /// handler finds a provider.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            ServiceProvider = BuildServiceProvider(application);
            BuildUI(application);
            AttachEventListeners(application);
            return Result.Succeeded;
        }

        private void BuildUI(UIControlledApplication application)
        {
            string AddInPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // The button is bound by assembly path and the command class's full type name, which
            // Revit uses to create the command when the button is pressed.
            PushButtonData openCloseMainDialogCommandButton = new PushButtonData(
                "3DBI",
                "3DBI",
                AddInPath,
                typeof(Commands.OpenCloseMainDialogCommand).FullName
            ) {
                ToolTip = "Show/Hide Main Window."
            };
            openCloseMainDialogCommandButton.SetContextualHelp(new ContextualHelp(
                ContextualHelpType.Url,
                "https://northbridge.example/project/3dbi-for-revit"
            ));
            openCloseMainDialogCommandButton.LargeImage = GetIcon("3dbi");

            // Looks for an Add-Ins panel with this name first and creates it only when absent. The
            // button then joins an existing panel of that name instead of adding a second one.
            RibbonPanel? panel = application.GetRibbonPanels(Tab.AddIns).FirstOrDefault(x => x.Name == RIBBON_PANEL_NAME);
            if (panel == null)
            {
                panel = application.CreateRibbonPanel(Tab.AddIns, RIBBON_PANEL_NAME);
            }
            panel.AddItem(openCloseMainDialogCommandButton);
        }

        private IServiceProvider BuildServiceProvider(UIControlledApplication application)
        {
            var services = new ServiceCollection();

            // The factory runs lazily on first resolution of the reducer, so the registration
            // order below does not matter. The exporter singleton is wrapped in an external-event
            // invoker here. Every registered IDataExporter, only the JSON table one below, is
            // handed over as a list.
            services.AddSingleton<IReduxReducer>(provider => {
                var muidProvider = provider.GetRequiredService<IMuidProvider>();
                var globalStore = provider.GetRequiredService<IGlobalStore>();
                var authProvider = provider.GetRequiredService<IAuthProvider>();
                var constantsProvider = provider.GetRequiredService<IConstantsProvider>();
                var exporter = provider.GetRequiredService<IExporter>();
                var exportEventInvoker = new ExporterV1ExternalEventInvoker(exporter);
                var dataExporters = provider.GetServices<IDataExporter>();

                return new MainDialogReduxReducer(
                    globalStore,
                    muidProvider,
                    constantsProvider,
                    authProvider,
                    exportEventInvoker,
                    dataExporters.ToList()
                );
            });
            // Resolving the window constructs it with the reducer, and its constructor subscribes
            // to the reducer's state changes.
            services.AddSingleton<IMainWindow, MainDialog>();

            services.AddSingleton<IBI3DViewsProvider, DefaultBI3DViewsProvider>();
            services.AddSingleton<IElementIdProvider, DefaultElementIdProvider>();
            services.AddSingleton<ILinkedDocumentsUtilities, DefaultLinkedDocumentUtilities>();

            // Token and temp directory are passed as delegates, so the hasher reads the current
            // stored values each time rather than those at construction. The executable is
            // expected at Hasher\PriteTor.BI3D.Hasher.V1.exe beside the add-in assembly.
            services.AddSingleton<IHasher>(provider => {
                var globalStore = provider.GetRequiredService<IGlobalStore>();    
                Func<string?> tokenGetter = () => {
                    return globalStore.GetToken();
                };

                Func<string?> directoryPathGetter = () => {
                    return globalStore.GetAppTempDirectoryPath();
                };

                string? directoryPath = Path.GetFullPath(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!);
                string hasherPath = Path.Combine(directoryPath, "Hasher", "PriteTor.BI3D.Hasher.V1.exe");
                return new ExternalExeHasher(
                    hasherPath,
                    tokenGetter,
                    directoryPathGetter
                );
            });

            services.AddSingleton<ILicenseTypeProvider, LicenseBasedLicenseTypeProvider>();
            services.AddSingleton<IExporter, Core.Implementations.Exporters.ExporterV2.Exporter>();
            services.AddSingleton<IDataExporter, JsonTableDataExporter>();
            services.AddSingleton<IGlobalStore, DefaultGlobalStore>();
            // Machine identifiers come from the PowerShell-based provider.
            services.AddSingleton<IMuidProvider, PowerShellMuidProvider>();
            // The auth provider receives the product id from the constants provider, together with
            // the machine-id provider and the store.
            services.AddSingleton<IAuthProvider>(provider =>
            {
                var muidProvider = provider.GetRequiredService<IMuidProvider>();
                var constantsProvider = provider.GetRequiredService<IConstantsProvider>();
                var globalStore = provider.GetRequiredService<IGlobalStore>();
                return new DefaultAuthProvider(constantsProvider.ProductId, muidProvider, globalStore);
            });
            services.AddSingleton<IConstantsProvider, DefaultConstantsProvider>();

            var serviceProvider = services.BuildServiceProvider();
            return serviceProvider;
        }

        private void AttachEventListeners(UIControlledApplication application)
        {
            application.Idling += Application_Idling;
        }

        /// <summary>
        /// Runs repeatedly while Revit is idle, and when no documents remain open it closes the
        /// main window if it is showing. GetService returns null for a missing registration instead
        /// of throwing. The first call made with no documents open also constructs the window
        /// singleton and its whole dependency chain.
        /// </summary>
        private void Application_Idling(object sender, IdlingEventArgs e)
        {
            UIApplication application = sender as UIApplication;
            if(application == null) return;

            Autodesk.Revit.ApplicationServices.Application app = application.Application;
            if(app != null)
            {
                var docs = app.Documents;
                if(docs.Size == 0)
                {
                    if(ServiceProvider != null)
                    {
                        var mainWindow = ServiceProvider.GetService<IMainWindow>();
                        if(mainWindow != null && mainWindow.IsVisible)
                        {
                            mainWindow.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads Resources\&lt;name&gt;.ico from beside the assembly. CodeBase is a URI string, so
        /// the combined value is parsed as a Uri and its LocalPath taken to get a file system path
        /// before the image is built.
        /// </summary>
        private BitmapImage GetIcon(string name)
        {
            var dirName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string uri = Path.Combine(dirName, "Resources", $"{name}.ico");
            var localPath = new Uri(uri).LocalPath;
            var image = new BitmapImage(new Uri(localPath));
            return image;
        }
    }
}
