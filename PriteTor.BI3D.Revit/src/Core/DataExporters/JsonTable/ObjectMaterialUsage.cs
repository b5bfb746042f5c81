/*
 * Amount of one material on one exported element: raw internal area and volume, plus both scaled
 * into the root document's display units with unit labels.
 */
namespace PriteTor.BI3D.Revit.Core.DataExporters.JsonTable;

internal class ObjectMaterialUsage
{
    public string ObjectId { get; set; }
    public string MaterialId { get; set; }
    public double AreaSqft { get; set; }
    public double AreaCalculated { get; set; }
    public string AreaCalculatedUnit { get; set; }
    public double VolumeCft { get; set; }
    public double VolumeCalculated { get; set; }
    public string VolumeCalculatedUnit { get; set; }
}
