using Newtonsoft.Json;
using PriteTor.BI3D.Revit.Addin.Auth;
using System.Text.Json;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Addin.Dialogs;
using PriteTor.BI3D.Revit.Core;
using System.Net.Http;
using Quavimex.Common.IpcBrowser.Webview2.Controller;
using Microsoft.Extensions.DependencyInjection;
using static PriteTor.BI3D.Revit.Addin.AppExtensions.ServiceExtensions;
using PriteTor.BI3D.Revit.Addin.Services;
using PriteTor.BI3D.Revit.Core.Utilities;
using PriteTor.BI3D.Revit.Addin.Storage;

namespace PriteTor.BI3D.Revit.Addin
{
    /// <summary>
    /// Contract for the plug-in's main window; callers check IsVisible before calling Show so a
    /// second window is not opened.
    /// </summary>
    interface IMainWindow
    {
        void Show();
        void Close();
        public bool IsVisible { get; }

    }
}
