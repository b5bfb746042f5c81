/*
 * Settable data classes describing an exporter option: its id, label, description, value type,
 * default value, numeric min, max and step, and the labelled values it offers. PossibleValues
 * starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;

internal class SelectOptionDefinitionValue : ISelectOptionDefinitionValue
{
    public string Label { get; set; }
    public object Value { get; set; }
}

internal class OptionDefinition: IOptionDefinition
{
    public string Id { get; set; }
    public string Label { get; set; }
    public string Description { get; set; }
    public OptionValueType OptionValueType { get; set; }
    public List<ISelectOptionDefinitionValue> PossibleValues { get; set; } = new List<ISelectOptionDefinitionValue>();
    public object DefaultValue { get; set; }
    public double Min { get; set; }
    public double Max { get; set; }
    public double Step { get; set; }
}
