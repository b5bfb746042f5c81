/*
 * Declares a named exporter with a description, a file extension and option definitions, which
 * writes the given linked element id paths of a root document to a path.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core
{
    interface IDataExporter
    {
        string Name { get; }
        string Description { get; }
        string Extension { get; }
        List<IOptionDefinition> Options { get; }
        void Export(Document rootDocument, List<LinkedElementIdPath> exportedElementIdPaths, string path);
    }
}
