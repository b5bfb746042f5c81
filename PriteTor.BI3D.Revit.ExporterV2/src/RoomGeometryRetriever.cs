/*
 * Triangulates the boundary faces of every placed room and MEP space in a document and appends the
 * result to a shared GeometryRetrieverResult. Start first rebuilds lookup dictionaries from what
 * the container already holds, so later calls on the same container reuse existing positions, ids
 * and colors instead of adding copies. Each triangle corner appends one entry to Indices,
 * IdIndices and ColorIndices, keeping the three lists the same length. After each solid face is
 * processed, the Indices entries of edges shared inside that face are negated, so entries that
 * stay positive start an edge on the face outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Common;

namespace PriteTor.BI3D.Revit.ExporterV2
{
    internal class RoomGeometryRetriever
    {
        /// <summary>
        /// Position to its slot in resultContainer.Positions; rebuilt on every Start call and grown
        /// as new vertices are appended.
        /// </summary>
        private Dictionary<Position, int> indexForPosition;
        private Dictionary<string, uint> indexForId;
        private Dictionary<RGBA, uint> indexForColor;

        /// <summary>
        /// Every vertex of every room or space gets this single color, so at most one palette entry
        /// is ever added for it.
        /// </summary>
        private RGBA ROOM_COLOR = new RGBA { A = 100, B = 255, G = 255, R = 255};

        public RoomGeometryRetriever()
        {
        }

        /// <summary>
        /// this method exports the input document by filling the corresponding 3D BI output. 
        /// It uses indexForPosition and indexForId to make sure that vertices are not duplicated. 
        /// </summary>
        /// <param name="document">The document to export into Bim Interface</param>
        /// <param name="assignId">Export id into Bim Interface</param>
        /// <param name="baseTransform">Base for transformation between 3DBI and Revit</param>
        /// <param name="resultContainer">result container that contains positions, indices and much more</param>
        public bool Start(Document document, bool assignId, Transform baseTransform, GeometryRetrieverResult resultContainer, IElementIdProvider elementIdProvider, List<ElementId> linkedParentElementIds)
        {
            // Seeding uses Dictionary.Add, so Start throws if the container already holds a
            // duplicate position, id or color.
            indexForPosition = new Dictionary<Position, int>();
            for (int i = 0; i < resultContainer.Positions.Count; i++)
            {
                Position position = resultContainer.Positions[i];
                indexForPosition.Add(position, i);
            }

            indexForId = new Dictionary<string, uint>();
            for (uint i = 0; i < resultContainer.Ids.Count; i++)
            {
                string id = resultContainer.Ids[(int)i];
                indexForId.Add(id, i);
            }

            indexForColor = new Dictionary<RGBA, uint>();
            for (uint i = 0; i < resultContainer.Colors.Count; i++)
            {
                RGBA color = resultContainer.Colors[(int)i];
                indexForColor.Add(color, i);
            }

            // Only element instances in the Rooms and MEP Spaces categories are collected; element
            // types are excluded.
            ElementMulticategoryFilter spatialElementFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_MEPSpaces, BuiltInCategory.OST_Rooms });
            List<Element> elements = new FilteredElementCollector(document).WherePasses(spatialElementFilter).WhereElementIsNotElementType().ToList();
            // Boundaries are taken at the finish face, and free boundary faces are kept so that
            // GetBoundaryFaceInfo can report them.
            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(document, new SpatialElementBoundaryOptions() { SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish, StoreFreeBoundaryFaces = true });

            foreach (Element element in elements)
            {
                SpatialElement spatialElement = element as SpatialElement;
                if (spatialElement == null)
                {
                    continue;
                }

                if (spatialElement.Location == null)
                {
                    continue;
                }

                // Zero or negative area marks a room or space that is not enclosed or not placed,
                // which has no geometry to compute.
                if (spatialElement.Area <= 0)
                {
                    continue; // skip unplaced rooms or spaces
                }

                SpatialElementGeometryResults results;
                // A failed geometry calculation skips only this element; the export goes on with
                // the rest.
                try
                {
                    results = calculator.CalculateSpatialElementGeometry(spatialElement);
                }
                catch (Exception)
                {
                    continue;
                }

                if (results == null)
                {
                    continue;
                }

                // Without assignId, every triangle refers to one shared Ids entry holding this
                // value.
                string id = string.Empty;
                if (assignId)
                {
                    // The id path is the chain of parent link ids followed by this element's own
                    // id; Add throws if the provider returns an id that is already recorded.
                    List<ElementId> pathElementIds = new List<ElementId>(linkedParentElementIds);
                    pathElementIds.Add(element.Id);
                    Common.Models.LinkedElementIdPath path = new Common.Models.LinkedElementIdPath(pathElementIds);
                    id = elementIdProvider.GetElementId(path);
                    resultContainer.ExportedElementIdPathById.Add(id, path);
                }

                Solid solid = results.GetGeometry();
                {
                    FaceArray faces = solid.Faces;
                    foreach (Face f in faces)
                    {
                        // Per-face map from an undirected edge to the Indices positions of the
                        // triangle corners that start that edge; it is reset for each face, so
                        // only edges shared within one face are detected.
                        Dictionary<Edge, List<int>> edges = new Dictionary<Edge, List<int>>();
                        IList<SpatialElementBoundarySubface> subfaces = results.GetBoundaryFaceInfo(f);
                        foreach (SpatialElementBoundarySubface boundaryFace in subfaces)
                        {
                            Autodesk.Revit.DB.Face boundarySubface = boundaryFace.GetSubface();
                            if (null == boundarySubface)
                            {
                                continue;
                            }

                            // Each boundary subface is triangulated on its own; their triangles
                            // all count toward this face's edge map.
                            Autodesk.Revit.DB.Mesh mesh = boundarySubface.Triangulate();
                            if (null == mesh)
                            {
                                continue;
                            }

                            for (int i = 0; i < mesh.NumTriangles; ++i)
                            {
                                MeshTriangle triangle = mesh.get_Triangle(i);

                                for (int j = 0; j < 3; j++)
                                {
                                    // The vertex is moved by baseTransform before conversion, so
                                    // deduplication compares final exported coordinates exactly,
                                    // with no tolerance.
                                    Position p1 = baseTransform.OfPoint(triangle.get_Vertex(j)).To3DBIPosition();
                                    if (!indexForPosition.ContainsKey(p1))
                                    {
                                        resultContainer.Positions.Add(p1);
                                        indexForPosition.Add(p1, resultContainer.Positions.Count - 1);
                                    }

                                    int index1 = indexForPosition[p1];
                                    resultContainer.Indices.Add(index1);

                                    // k wraps around the triangle, giving the edges 0→1, 1→2 and
                                    // 2→0, one per corner.
                                    int k = j == 2 ? 0 : j + 1;
                                    Position p2 = baseTransform.OfPoint(triangle.get_Vertex(k)).To3DBIPosition();
                                    if (!indexForPosition.ContainsKey(p2))
                                    {
                                        resultContainer.Positions.Add(p2);
                                        indexForPosition.Add(p2, resultContainer.Positions.Count - 1);
                                    }

                                    int index2 = indexForPosition[p2];

                                    // Sorting makes the key independent of direction: indices 9
                                    // and 5 and indices 5 and 9 both give SmallestIndex 5,
                                    // LargestIndex 9.
                                    List<int> tempIndices = new List<int>() { index1, index2 };
                                    tempIndices.Sort();
                                    Edge edge = new Edge() { LargestIndex = tempIndices[1], SmallestIndex = tempIndices[0] };
                                    if (!edges.ContainsKey(edge))
                                    {
                                        edges.Add(edge, new List<int>());
                                    }

                                    // Records the Indices entry just added for p1, so each entry
                                    // belongs to exactly one edge and is negated at most once.
                                    edges[edge].Add(resultContainer.Indices.Count - 1);

                                    // Id and color indices are added once per corner, so
                                    // IdIndices[n] and ColorIndices[n] describe the same vertex as
                                    // Indices[n].
                                    if (!indexForId.ContainsKey(id))
                                    {
                                        resultContainer.Ids.Add(id);
                                        indexForId.Add(id, (uint)(resultContainer.Ids.Count - 1));
                                    }

                                    uint idIndex = indexForId[id];
                                    resultContainer.IdIndices.Add(idIndex);

                                    if (!indexForColor.ContainsKey(ROOM_COLOR))
                                    {
                                        resultContainer.Colors.Add(ROOM_COLOR);
                                        indexForColor.Add(ROOM_COLOR, (uint)(resultContainer.Colors.Count - 1));
                                    }

                                    uint colorIndex = indexForColor[ROOM_COLOR];
                                    resultContainer.ColorIndices.Add(colorIndex);
                                }
                            }
                        }

                        // Example: triangles (0,1,2) and (2,1,3) share the edge between 1 and 2,
                        // so the entry for vertex 1 in the first triangle and for vertex 2 in the
                        // second become -1 and -2, while the outline edges keep positive starts.
                        foreach (Edge edge in edges.Keys)
                        {
                            List<int> edgeIndices = edges[edge];
                            if (edgeIndices.Count > 1)
                            {
                                foreach (int index in edgeIndices)
                                {
                                    resultContainer.Indices[index] = resultContainer.Indices[index] * -1; // Faces to hide
                                }
                            }
                        }
                    }
                }
            }

            // Returns true even when elements were skipped; skipped elements are not reported.
            return true;
        }
    }
}
