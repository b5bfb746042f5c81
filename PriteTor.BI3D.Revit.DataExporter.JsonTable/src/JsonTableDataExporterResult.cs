/*
 * Top-level object written to the JSON file: document info, one row per exported element in
 * Objects, and one row per distinct element type in Types.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.DataExporter.JsonTable
{
    internal class JsonTableDataExporterResult
    {
        public JsonTableDataExporterDocumentInfo DocumentInfo { get; set; }
        
        public List<Dictionary<string, object>> Objects { get; } = new List<Dictionary<string, object>>();

        public List<Dictionary<string, object>> Types { get; } = new List<Dictionary<string, object>>();
    }
}
