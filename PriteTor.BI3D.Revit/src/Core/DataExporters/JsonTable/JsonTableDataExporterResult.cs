/*
 * Top-level shape of the exported JSON: document info and four lists. These hold element rows,
 * type rows, material records and one usage row per element, material and paint-flag pass.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core.DataExporters.JsonTable;

internal class JsonTableDataExporterResult
{
    public JsonTableDataExporterDocumentInfo DocumentInfo { get; set; }
    public List<Dictionary<string, object>> Objects { get; } = new List<Dictionary<string, object>> { };
    public List<Dictionary<string, object>> Types { get; } = new List<Dictionary<string, object>> { };
    public List<Material> Materials { get; } = new List<Material> { };
    public List<ObjectMaterialUsage> ObjectMaterialUsages { get; } = new List<ObjectMaterialUsage> { };
}
