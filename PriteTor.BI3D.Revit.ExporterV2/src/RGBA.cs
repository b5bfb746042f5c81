/*
 * Byte color with alpha; equal colors share one palette index.
 */
namespace PriteTor.BI3D.Revit.ExporterV2
{
    internal struct RGBA
    {
        public byte R;

        public byte G;

        public byte B;

        public byte A;
    }
}
