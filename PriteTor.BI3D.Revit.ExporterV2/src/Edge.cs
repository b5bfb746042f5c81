/*
 * Two vertex indices that name one mesh edge, used as dictionary keys.
 */
namespace PriteTor.BI3D.Revit.ExporterV2
{
    internal struct Edge
    {
        public int LargestIndex;

        public int SmallestIndex;
    }
}
