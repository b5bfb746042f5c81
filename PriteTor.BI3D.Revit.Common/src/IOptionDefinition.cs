/*
 * Describes configurable options: each definition carries an id, label, description, value type
 * and default value, plus numeric Min, Max and Step, and a list of label and value pairs used by
 * the SELECT type.
 */
using System.Collections.Generic;

namespace PriteTor.BI3D.Revit.Common
{
    public interface IOptionDefinition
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

    public enum OptionValueType
    {
        STRING,
        BOOLEAN,
        NUMBER,
        SELECT
    }

    public interface ISelectOptionDefinitionValue
    {
        string Label { get; set; }
        object Value { get; set; }
    }
}
