/*
 * Holds the buffers that both retrievers append to. Positions keeps the unique points. Indices,
 * ColorIndices and IdIndices each get one entry per triangle corner, pointing into Positions,
 * Colors and Ids.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;

internal class GeometryRetrieverResult
{
    public List<Position> Positions { get; } = new();
    public List<int> Indices { get; } = new();
    public List<RGBA> Colors { get; } = new();
    public List<uint> ColorIndices { get; } = new();
    /// <summary>
    /// Ids starts with one entry, so id index 0 belongs to geometry exported without assignId.
    /// </summary>
    public List<string> Ids { get; } = new List<string>() { "" };
    public Dictionary<string,LinkedElementIdPath> ExportedElementIdPathById { get; } = new();
    public List<uint> IdIndices { get;} = new();
}
