/*
 * Exports rooms, MEP spaces and areas of a document as translucent solids into the same
 * GeometryRetrieverResult the export-context retriever fills. It uses the same deduplication and
 * edge negation as that retriever. Rooms and spaces get their solids from Revit's
 * SpatialElementGeometryCalculator. Areas have no 3D volume, so GetAreaSolid extrudes their
 * boundary up to the next building-story level. Each face is triangulated, moved by the single
 * baseTransform and written corner by corner with one shared color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;

internal class SpatialElementGeometryRetriever
{
    Dictionary<Position, int> indexForPosition;
    Dictionary<string, uint> indexForId;
    Dictionary<RGBA, uint> indexForColor;
    /// <summary>
    /// White at alpha 100 out of 255, used for every spatial element face.
    /// </summary>
    readonly RGBA ROOM_COLOR = new RGBA() { R = 255, G = 255, B = 255, A = 100 };


    /// <summary>
    /// The id path for each element is linkedParentElementIds followed by the element's own id.
    /// This stands in for the link stack that the export-context retriever builds itself. The
    /// method returns true in every path.
    /// </summary>
    public bool Start(
        Document document,
        bool assignId,
        Transform baseTransform,
        GeometryRetrieverResult resultContainer,
        IElementIdProvider elementIdProvider,
        List<ElementId> linkedParentElementIds,
        bool exportRooms,
        bool exportSpaces,
        bool exportAreas)
    {
        // The lookups are rebuilt from the current result contents, so indices written here
        // continue after anything already exported.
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
        
        var categories = new List<BuiltInCategory>();
        if (exportRooms) categories.Add(BuiltInCategory.OST_Rooms);
        if (exportSpaces) categories.Add(BuiltInCategory.OST_MEPSpaces);
        if(exportAreas) categories.Add(BuiltInCategory.OST_Areas);

        // When no category is selected, the method returns before the document is read at all.
        if (categories.Count <= 0)
            return true;
        
        var filter = new ElementMulticategoryFilter(categories);
        var collector = new FilteredElementCollector(document);
        var spatialElements = collector.WherePasses(filter).WhereElementIsNotElementType().Cast<SpatialElement>().ToList();

        var calculator = new SpatialElementGeometryCalculator(document, new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
            StoreFreeBoundaryFaces = true
        });

        foreach (SpatialElement spatialElement in spatialElements)
        {
            if (spatialElement is null)
            {
                continue;
            }

            if (spatialElement.Location is null)
            {
                continue;
            }
            
            // Elements with no location or a non-positive area are skipped before any geometry is
            // computed.
            if(spatialElement.Area <= 0)
                continue;

            Solid spatialSolid = null;
            TessellatedShapeBuilder shapeBuilder = new TessellatedShapeBuilder();

            // Any exception from the geometry calculation is swallowed. The solid then stays null
            // and the element is skipped.
            try
            {
                // Areas go through GetAreaSolid, and rooms and spaces go through the calculator.
                if (spatialElement is Area area)
                {
                    spatialSolid = GetAreaSolid(area);
                }
                else
                {
                    spatialSolid = calculator.CalculateSpatialElementGeometry(spatialElement).GetGeometry();
                }
            }
            catch (Exception )
            {
                // ignored
            }

            if (null == spatialSolid)
            {
                continue;
            }
            
            var idString = "";
            if (assignId)
            {
                List<ElementId> ids = new List<ElementId>(linkedParentElementIds);
                ids.Add(spatialElement.Id);
                LinkedElementIdPath path = new LinkedElementIdPath(ids);
                idString = elementIdProvider.GetElementId(path);
                resultContainer.ExportedElementIdPathById.Add(idString, path);
            }
            
            FaceArray faces = spatialSolid.Faces;
            foreach (Face face in faces)
            {
                // Edges are grouped per face rather than per element. An edge shared by two faces
                // of the same solid is therefore not negated, only one shared between triangles of
                // a single face's mesh.
                Dictionary<Edge, List<int>> edgeIndices = new Dictionary<Edge, List<int>>();
                Mesh faceMesh = face.Triangulate();
                if (null == faceMesh)
                {
                    continue;
                }

                for (int i = 0; i < faceMesh.NumTriangles; i++)
                {
                    MeshTriangle triangle = faceMesh.get_Triangle(i);
                    for (int j = 0; j < 3; j++)
                    {
                        // Only baseTransform is applied here; there is no instance or link stack
                        // in this path.
                        Position position = baseTransform.OfPoint(triangle.get_Vertex(j)).To3DBIPosition();
                        if (!indexForPosition.ContainsKey(position))
                        {
                            resultContainer.Positions.Add(position);
                            indexForPosition.Add(position, resultContainer.Positions.Count - 1);
                        }

                        int indexInFloat3 = indexForPosition[position];
                        resultContainer.Indices.Add(indexInFloat3);

                        // The next vertex wraps around: 0→1, 1→2 and 2→0.
                        int secondVertex = j == 2 ? 0 : j + 1;
                        Position secondPosition = baseTransform.OfPoint(triangle.get_Vertex(secondVertex)).To3DBIPosition();
                        if (!indexForPosition.ContainsKey(secondPosition))
                        {
                            resultContainer.Positions.Add(secondPosition);
                            indexForPosition.Add(secondPosition, resultContainer.Positions.Count - 1);
                        }

                        int secondIndexInFloat3 = indexForPosition[secondPosition];

                        List<int> edgeData = new List<int>() { indexInFloat3, secondIndexInFloat3 };
                        edgeData.Sort();
                        Edge edge = new Edge()
                        {
                            LargestIndex = edgeData[1],
                            SmallestIndex = edgeData[0]
                        };

                        if (!edgeIndices.ContainsKey(edge))
                        {
                            edgeIndices.Add(edge, new List<int>());
                        }

                        edgeIndices[edge].Add(resultContainer.Indices.Count - 1);
                        
                        if (!indexForId.ContainsKey(idString))
                        {
                            resultContainer.Ids.Add(idString);
                            indexForId.Add(idString, (uint)(resultContainer.Ids.Count - 1));
                        }

                        uint indexForIdValue = indexForId[idString];
                        resultContainer.IdIndices.Add(indexForIdValue);
                        
                        if (!indexForColor.ContainsKey(ROOM_COLOR))
                        {
                            resultContainer.Colors.Add(ROOM_COLOR);
                            indexForColor.Add(ROOM_COLOR, (uint)(resultContainer.Colors.Count - 1));
                        }

                        uint indexForColorValue = indexForColor[ROOM_COLOR];
                        resultContainer.ColorIndices.Add(indexForColorValue);
                    }
                }

                // Corners whose edge is used by more than one triangle of this face get their
                // Indices entry negated.
                foreach (Edge edge in edgeIndices.Keys)
                {
                    List<int> indices = edgeIndices[edge];
                    if (indices.Count > 1)
                    {
                        foreach (int i in indices)
                        {
                            resultContainer.Indices[i] = resultContainer.Indices[i] * -1;
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Builds a vertical extrusion from the area's boundary loops. Each boundary curve is replaced
    /// by straight segments between its tessellated points, so arcs become polylines before
    /// extrusion.
    /// </summary>
    private Solid GetAreaSolid(Area area)
    {
        var segments = area.GetBoundarySegments(new SpatialElementBoundaryOptions()
        {
            StoreFreeBoundaryFaces = true
        });

        var curveLoopList = segments.Select(l =>
        {
            var curves = l.Select(x => x.GetCurve()).ToList();
            var curvedLoop = new CurveLoop();

            var allPoints = curves
                .SelectMany(x =>
                {
                    // The last tessellated point of each curve is dropped, because the next curve
                    // starts there. The closing segment from the last point back to the first is
                    // added in the loop below.
                    var tessellatedPoints = x.Tessellate();
                    tessellatedPoints.RemoveAt(tessellatedPoints.Count - 1);
                    return tessellatedPoints;
                })
                .ToList();
            for (int i = 0; i < allPoints.Count; i++)
            {
                XYZ currentPoint = allPoints[i];
                int nextIndex = i == allPoints.Count - 1 ? 0 : i + 1;
                XYZ nextPoint = allPoints[nextIndex];
                Line currentLine = Line.CreateBound(currentPoint, nextPoint);
                curvedLoop.Append(currentLine);
            }

            return curvedLoop;
        }).ToList();
        
        
        // The height is the distance to the next building-story level above. If that is not
        // positive, the area's computation height is used, and if that is still not positive, the
        // height is 1. For example, an area on a level at elevation 10 with the next story at 22
        // is extruded by 12.
        double distanceToTopLevel = CalculateDistanceToNextLevel(area.Document, area.LevelId);
        if (distanceToTopLevel <= 0)
        {
            distanceToTopLevel = area.GetParameter(ParameterTypeId.RoomComputationHeight)?.AsDouble() ?? 0;
        }
        
        return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoopList, XYZ.BasisZ,  distanceToTopLevel > 0 ? distanceToTopLevel : 1);
    }

    /// <summary>
    /// Returns the gap between the given level and the lowest building-story level above it. It
    /// returns 0 when the id is not a Level or no story lies above.
    /// </summary>
    private double CalculateDistanceToNextLevel(Document doc, ElementId levelId)
    {
        double distanceToOverLevel = 0;
        if (doc.GetElement(levelId) is Level thisLevel)
        {
            double thisElevation = thisLevel.Elevation;

            IEnumerable<double> elevations = new FilteredElementCollector(doc)
                .OfCategoryId(new ElementId(BuiltInCategory.OST_Levels))
                .WhereElementIsNotElementType()
                .Cast<Level>()
                .Where(l => IsBuildingStory(l))
                .Select(x => x.Elevation);
            
            
            var heightsOverTheLevel = elevations
                .Where(e => e > thisElevation)
                .ToList();
            
            heightsOverTheLevel.Sort();
            if (heightsOverTheLevel.Count > 0)
                return heightsOverTheLevel[0] - thisElevation;
        }

        return distanceToOverLevel;
    }
    
    /// <summary>
    /// A level with no building-story parameter counts as a story. Otherwise the parameter's
    /// integer value must be non-zero.
    /// </summary>
    bool IsBuildingStory(Level level)
    {
        if (level is null) return false;
        Parameter parameter = level.get_Parameter(BuiltInParameter.LEVEL_IS_BUILDING_STORY);
        if (parameter is null) return true;
        return parameter.AsInteger() != 0;
    }
}
