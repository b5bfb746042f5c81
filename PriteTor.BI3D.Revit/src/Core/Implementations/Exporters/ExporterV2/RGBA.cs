/*
 * Holds a color as four bytes, red, green, blue and alpha, each ranging from 0 to 255.
 */
namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2
{
    struct RGBA
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;
    }
}
