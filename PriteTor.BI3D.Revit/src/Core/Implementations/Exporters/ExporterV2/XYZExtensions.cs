/*
 * Converts a Revit point to a Position: coordinates are multiplied by 12 (Revit's internal feet to
 * inches), Revit Z becomes Y, Y becomes Z, and X is negated.
 */
using Autodesk.Revit.DB;

namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;

internal static class XYZExtensions
{
    public static Position To3DBIPosition(this XYZ revitXYZ)
    {
        return new Position()
        {
            X = (float) (-revitXYZ.X * 12),
            Y = (float) (revitXYZ.Z * 12),
            Z = (float) (revitXYZ.Y * 12)
        };
    }
}
