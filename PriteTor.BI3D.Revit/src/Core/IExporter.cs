/*
 * Declares an exporter that writes the objects of a 3D view to a stream using the given option
 * values. It returns string keys mapped to linked element id paths.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;
using System.Collections.Generic;
using System.IO;

namespace PriteTor.BI3D.Revit.Core
{
    interface IExporter
    {
        string Description { get; }
        List<IOptionDefinition> Options { get; }

        Dictionary<string, LinkedElementIdPath> Export(
            View3D objectsView,
            Dictionary<string, object> optionValues,
            Stream resultStream);
    }
}
