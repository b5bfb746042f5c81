/*
 * One exported material: fixed identity fields followed by its parameter and property entries,
 * which JsonExtensionData writes as sibling top-level fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core.DataExporters.JsonTable;

internal class Material
{
    public string Id { get; set; }
    public string ElementId { get; set; }
    public string DocumentName { get; set; }
    public string Name { get; set; }
    [JsonExtensionData]
    public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
}
