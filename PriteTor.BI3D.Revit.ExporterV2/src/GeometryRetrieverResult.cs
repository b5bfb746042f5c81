/*
 * Shared output buffers for exported geometry: vertex positions, per-vertex indices into
 * Positions, Ids and Colors, and the linked element path behind each exported id. Only the path
 * dictionary is created here, so the caller must set every list before passing the container to
 * RoomGeometryRetriever.Start.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Common.Models;

namespace PriteTor.BI3D.Revit.ExporterV2
{
    internal class GeometryRetrieverResult
    {
        public List<Position> Positions { get; set; }
        public List<int> Indices { get; set; }
        public List<string> Ids { get; set; }
        public List<uint> IdIndices { get; set; }
        public List<RGBA> Colors { get; set; }
        public List<uint> ColorIndices { get; set; }
        public Dictionary<string, LinkedElementIdPath> ExportedElementIdPathById { get; private set; } = new Dictionary<string, LinkedElementIdPath>();
    }
}
