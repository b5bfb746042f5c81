/*
 * Holds a 3D position as three single-precision floats, X, Y and Z.
 */
namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2
{
    struct Position
    {
        public float X;
        public float Y;
        public float Z;
    }
}
