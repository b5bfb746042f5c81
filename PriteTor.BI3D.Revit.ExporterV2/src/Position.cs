/*
 * Single-precision vertex coordinates; equal values collapse to one dictionary entry.
 */
namespace PriteTor.BI3D.Revit.ExporterV2
{
    internal struct Position
    {
        public float X;

        public float Y;

        public float Z;
    }
}
