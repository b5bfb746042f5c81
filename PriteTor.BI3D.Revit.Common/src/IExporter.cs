/*
 * Declares an export of a 3D view's objects to a path, driven by option values keyed by string,
 * that returns a map from string keys to element paths.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Common.Models;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IExporter
    {
        string Description { get; }
        List<IOptionDefinition> Options { get; }
        Dictionary<string, LinkedElementIdPath> Export(View3D objectsView, string path, Dictionary<string, object> optionValues);
    }
}
