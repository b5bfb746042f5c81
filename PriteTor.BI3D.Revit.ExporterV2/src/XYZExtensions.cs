/*
 * Maps a Revit point to a Position by scaling by 12, negating X and swapping Y and Z: (1,2,3)
 * becomes (-12,36,24).
 */
using Autodesk.Revit.DB;

namespace PriteTor.BI3D.Revit.ExporterV2
{
    internal static class XYZExtensions
    {
        public static Position To3DBIPosition(this XYZ revitXYZ)
        {
            return new Position { X = (float)(-revitXYZ.X * 12.0), Y = (float)(revitXYZ.Z * 12.0), Z = (float)(revitXYZ.Y * 12.0) };
        }
    }
}
