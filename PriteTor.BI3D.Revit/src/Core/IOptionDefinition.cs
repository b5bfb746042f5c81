/*
 * Describes a configurable option by its id, label, description and value type, with its select
 * choices, a default value, and a numeric minimum, maximum and step. Each select choice pairs a
 * label with a value.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Core
{
    interface IOptionDefinition
    {
        string Id { get; }
        string Label { get; }
        string Description { get; }
        OptionValueType OptionValueType { get; }
        List<ISelectOptionDefinitionValue> PossibleValues { get; }
        object DefaultValue { get; }
        double Min { get; }
        double Max { get; }
        double Step { get; }
    }

    interface ISelectOptionDefinitionValue
    {
        string Label { get; set; }
        object Value { get; set; }
    }
}
