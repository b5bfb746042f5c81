/*
 * Declares a minimal window contract that callers can show or close, and whose IsVisible property
 * reports whether the window is currently shown.
 */
using Newtonsoft.Json;
using PriteTor.BI3D.Revit.Addin.Auth;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Addin.Dialogs;
using PriteTor.BI3D.Revit.Core;
using System.Net.Http;
using Quavimex.Common.IpcBrowser.Webview2.Controller;
using Microsoft.Extensions.DependencyInjection;
using PriteTor.BI3D.Revit.Addin.Storage;

namespace PriteTor.BI3D.Revit.Addin
{
    interface IMainWindow
    {
        void Show();
        void Close();
        public bool IsVisible { get; }

    }
}
