// Part of the Revit stand-in (see Document.cs): parameters and units. Revit keeps lengths in feet,
// areas in square feet and volumes in cubic feet; a model's units say how they are shown.
namespace Autodesk.Revit.DB;

public enum StorageType { None, Integer, Double, String, ElementId }

public class ParameterSet : List<Parameter> { }

public class Parameter
{
    private readonly object value;

    /// <summary>
    /// The value's type gives the storage type: double, int, string or ElementId.
    /// </summary>
    public Parameter(Definition definition, object value)
    {
        Definition = definition;
        this.value = value;
    }

    public Definition Definition { get; }

    public StorageType StorageType => value switch
    {
        double => StorageType.Double,
        int => StorageType.Integer,
        string => StorageType.String,
        ElementId => StorageType.ElementId,
        _ => StorageType.None,
    };

    public double AsDouble() => value is double d ? d : 0;
    public int AsInteger() => value is int i ? i : 0;
    public string AsString() => value as string;
    public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
}

public class Definition
{
    private readonly ForgeTypeId dataType;

    /// <summary>
    /// builtIn names a built-in parameter, as a BuiltInParameter or a ParameterTypeId.
    /// </summary>
    public Definition(string name, ForgeTypeId dataType = null, object builtIn = null)
    {
        Name = name;
        this.dataType = dataType ?? new ForgeTypeId("");
        BuiltIn = builtIn;
    }

    public string Name { get; }
    internal object BuiltIn { get; }

    public ForgeTypeId GetDataType() => dataType;

    public UnitType UnitType => UnitUtils.Units.FirstOrDefault(u => u.Spec.Equals(dataType)).UnitType;
}

public class ForgeTypeId
{
    public ForgeTypeId(string typeId) { TypeId = typeId; }

    internal string TypeId { get; }
    public bool IsValidObject => true;

    public override bool Equals(object obj) => obj is ForgeTypeId other && other.TypeId == TypeId;
    public override int GetHashCode() => TypeId.GetHashCode();
}

public static class SpecTypeId
{
    public static ForgeTypeId Length { get; } = new("spec:length");
    public static ForgeTypeId Area { get; } = new("spec:area");
    public static ForgeTypeId Volume { get; } = new("spec:volume");
}

public static class ParameterTypeId
{
    public static ForgeTypeId RoomComputationHeight { get; } = new("parameter:roomComputationHeight");
}

public static class UnitTypeId
{
    public static ForgeTypeId Feet { get; } = new("unit:feet");
    public static ForgeTypeId Meters { get; } = new("unit:meters");
    public static ForgeTypeId SquareFeet { get; } = new("unit:squareFeet");
    public static ForgeTypeId SquareMeters { get; } = new("unit:squareMeters");
    public static ForgeTypeId CubicFeet { get; } = new("unit:cubicFeet");
    public static ForgeTypeId CubicMeters { get; } = new("unit:cubicMeters");
}

public enum UnitType { UT_Undefined, UT_Length, UT_Area, UT_Volume }

public enum DisplayUnitType { DUT_DECIMAL_FEET, DUT_METERS, DUT_SQUARE_FEET, DUT_SQUARE_METERS, DUT_CUBIC_FEET, DUT_CUBIC_METERS }

public class Units
{
    /// <summary>
    /// Every new model starts in feet, square feet and cubic feet here, while Revit takes a new
    /// model's units from its template.
    /// </summary>
    private readonly Dictionary<ForgeTypeId, FormatOptions> formatOptions = new()
    {
        [SpecTypeId.Length] = new FormatOptions(UnitTypeId.Feet),
        [SpecTypeId.Area] = new FormatOptions(UnitTypeId.SquareFeet),
        [SpecTypeId.Volume] = new FormatOptions(UnitTypeId.CubicFeet),
    };

    /// <summary>
    /// Throws for a spec that has no units, as Revit does.
    /// </summary>
    public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
        formatOptions.TryGetValue(specTypeId, out var options) ? options : throw new ArgumentException("The spec has no format options.");

    public FormatOptions GetFormatOptions(UnitType unitType) => GetFormatOptions(UnitUtils.Units.First(u => u.UnitType == unitType).Spec);

    public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => formatOptions[specTypeId] = options;
}

public class FormatOptions
{
    private readonly ForgeTypeId unitTypeId;

    public FormatOptions(ForgeTypeId unitTypeId) { this.unitTypeId = unitTypeId; }

    public ForgeTypeId GetUnitTypeId() => unitTypeId;

    public DisplayUnitType DisplayUnits => UnitUtils.Units.First(u => u.Unit.Equals(unitTypeId)).DisplayUnitType;
}

public static class UnitUtils
{
    /// <summary>
    /// Each unit with its spec, its older names, the factor from Revit's internal unit and its
    /// label.
    /// </summary>
    internal static readonly (ForgeTypeId Unit, ForgeTypeId Spec, UnitType UnitType, DisplayUnitType DisplayUnitType, double Factor, string Label)[] Units =
    [
        (UnitTypeId.Feet, SpecTypeId.Length, UnitType.UT_Length, DisplayUnitType.DUT_DECIMAL_FEET, 1, "Feet"),
        (UnitTypeId.Meters, SpecTypeId.Length, UnitType.UT_Length, DisplayUnitType.DUT_METERS, 0.3048, "Meters"),
        (UnitTypeId.SquareFeet, SpecTypeId.Area, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_FEET, 1, "Square feet"),
        (UnitTypeId.SquareMeters, SpecTypeId.Area, UnitType.UT_Area, DisplayUnitType.DUT_SQUARE_METERS, 0.3048 * 0.3048, "Square meters"),
        (UnitTypeId.CubicFeet, SpecTypeId.Volume, UnitType.UT_Volume, DisplayUnitType.DUT_CUBIC_FEET, 1, "Cubic feet"),
        (UnitTypeId.CubicMeters, SpecTypeId.Volume, UnitType.UT_Volume, DisplayUnitType.DUT_CUBIC_METERS, 0.3048 * 0.3048 * 0.3048, "Cubic meters"),
    ];

    /// <summary>
    /// Only the six units in Units are known; any other unit makes First throw, where Revit
    /// converts its whole set of units.
    /// </summary>
    public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Units.First(u => u.Unit.Equals(unitTypeId)).Factor;

    public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value * Units.First(u => u.DisplayUnitType == displayUnit).Factor;

    public static bool IsValidUnitType(UnitType unitType) => unitType != UnitType.UT_Undefined;
}

public static class LabelUtils
{
    /// <summary>
    /// Labels are fixed English text here, while Revit gives labels in its display language.
    /// </summary>
    public static string GetLabelForUnit(ForgeTypeId unitTypeId) => UnitUtils.Units.First(u => u.Unit.Equals(unitTypeId)).Label;
}
