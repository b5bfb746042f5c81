/*
 * Holds an edge as two integer indices, one marked largest and one smallest.
 */
namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2
{
    struct Edge
    {
        public int LargestIndex;
        public int SmallestIndex;
    }
}
