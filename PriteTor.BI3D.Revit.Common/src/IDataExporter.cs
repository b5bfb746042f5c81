/*
 * Declares an exporter that writes data for a list of element paths from a root document to a
 * path, and describes itself by name, description, extension and option definitions.
 */
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Common.Models;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IDataExporter
    {
        string Name { get; }
        string Description { get; }
        string Extension { get; }
        List<IOptionDefinition> Options { get; }
        void Export(Document rootDocument, List<LinkedElementIdPath> exportedElementIdPaths, string path);
    }
}
