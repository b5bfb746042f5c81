/*
 * Collects triangle geometry from Revit's custom export walk into a shared
 * GeometryRetrieverResult. Revit calls these IExportContext methods as it walks the view, starting
 * with Start. The element, link and instance callbacks keep three stacks in step: the current
 * element, the chain of link elements, and the combined transform. OnMaterial stores the current
 * color for the meshes that follow. Each OnPolymesh writes corners with reused position, color and
 * id indices, and negates the indices of corners whose edge is shared inside that mesh.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using PriteTor.BI3D.Revit.Core.LinkedDocuments;

namespace PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;

internal class GeometryRetriever : IExportContext
{
    private readonly Document document;
    private readonly bool assignId;
    private readonly Transform baseTransform;
    private readonly IElementIdProvider elementIdProvider;
    private GeometryRetrieverResult resultContainer;
    /// <summary>
    /// Opaque red, used for any material whose color Revit reports as invalid.
    /// </summary>
    private readonly RGBA INVALID_COLOR = new RGBA
    {
        A = 255,
        R = 255,
        G = 0,
        B = 0,
    };
    /// <summary>
    /// The top of elementIdStack is the element whose geometry is arriving. linkIdStack holds the
    /// element that was current when each link opened. transformationStack starts at baseTransform,
    /// and each link or instance pushes one more composed level onto it.
    /// </summary>
    Stack<ElementId> elementIdStack = null;
    Stack<Transform> transformationStack = null;
    Stack<ElementId> linkIdStack = null;
    Transform CurrentTransform => transformationStack.Peek();
    /// <summary>
    /// These lookups give the list index of each position, id and color already in the result. They
    /// let equal values reuse one entry instead of being appended again.
    /// </summary>
    Dictionary<Position, int> indexForPosition;
    Dictionary<string, uint> indexForId;
    Dictionary<RGBA, uint> indexForColor;

    public GeometryRetriever(Document document, bool assignId, Transform baseTransform, GeometryRetrieverResult resultContainer,
        IElementIdProvider elementIdProvider)
    {
        this.document = document;
        this.assignId = assignId;
        this.baseTransform = baseTransform;
        this.resultContainer = resultContainer;
        this.elementIdProvider = elementIdProvider;
    }

    public bool IsCanceled()
    {
        // The export is never cancelled from this context.
        return false;
    }

    /// <summary>
    /// Start must run before any other callback, since the stacks and lookups are null until it
    /// does. The lookups are seeded from whatever the result already holds, so this pass can append
    /// to a result that another pass has filled. New entries then continue after the existing
    /// indices.
    /// </summary>
    public bool Start()
    {
        elementIdStack = new Stack<ElementId>();
        linkIdStack = new Stack<ElementId>();

        transformationStack = new Stack<Transform>();
        transformationStack.Push(baseTransform);

        indexForPosition = new Dictionary<Position, int>();
        for (int i = 0; i < resultContainer.Positions.Count; i++)
        {
            Position position = resultContainer.Positions[i];
            indexForPosition.Add(position, i);
        }
        
        indexForId = new Dictionary<string, uint>();
        for (uint i = 0; i < resultContainer.Ids.Count; i++)
        {
            string id = resultContainer.Ids[(int) i];
            indexForId.Add(id, i);
        }
        
        indexForColor = new Dictionary<RGBA, uint>();
        for (uint i = 0; i < resultContainer.Colors.Count; i++)
        {
            RGBA color = resultContainer.Colors[(int) i];
            indexForColor.Add(color, i);
        }

        return true;
    }

    public void Finish()
    {
    }

    public RenderNodeAction OnViewBegin(ViewNode node)
    {
        return RenderNodeAction.Proceed;
    }

    public void OnViewEnd(ElementId elementId)
    {
    }

    public RenderNodeAction OnElementBegin(ElementId elementId)
    {
        elementIdStack.Push(elementId);
        return RenderNodeAction.Proceed;
    }

    public void OnElementEnd(ElementId elementId)
    {
        elementIdStack.Pop();
    }

    public RenderNodeAction OnLinkBegin(LinkNode node)
    {
        // The parent transform is multiplied by the link's transform, so nested links add up. The
        // element on top of elementIdStack at this point is the link element, and it is recorded
        // for the id path.
        transformationStack.Push(transformationStack.Peek().Multiply(node.GetTransform()));
        linkIdStack.Push(elementIdStack.Peek());
        return RenderNodeAction.Proceed;
    }

    public void OnLinkEnd(LinkNode node)
    {
        transformationStack.Pop();
        linkIdStack.Pop();
    }

    public RenderNodeAction OnInstanceBegin(InstanceNode node)
    {
        // Instance transforms stack the same way and are popped in OnInstanceEnd.
        transformationStack.Push(transformationStack.Peek().Multiply(node.GetTransform()));
        return RenderNodeAction.Proceed;
    }

    public void OnInstanceEnd(InstanceNode node)
    {
        transformationStack.Pop();
    }

    RGBA lastColor = default;

    /// <summary>
    /// The color set here applies to every polymesh until the next material arrives. Alpha is the
    /// inverse of transparency scaled to a byte: a transparency of 0.25 gives round(0.75 × 255) =
    /// 191.
    /// </summary>
    public void OnMaterial(MaterialNode node)
    {
        if (node.Color.IsValid)
        {
            lastColor = new RGBA
            {
                R = node.Color.Red,
                G = node.Color.Green,
                B = node.Color.Blue,
                A = (byte) System.Math.Round((1.0 - node.Transparency) * 255.0)
            };
        }
        else
        {
            lastColor = INVALID_COLOR;
        }
    }

    public RenderNodeAction OnFaceBegin(FaceNode node)
    {
        return RenderNodeAction.Proceed;
    }

    public void OnFaceEnd(FaceNode node)
    {
    }

    /// <summary>
    /// Each corner of each facet adds one entry to Indices, ColorIndices and IdIndices, so the
    /// three lists keep the same length. The ids use the element id path only when assignId is set,
    /// and a path is stored only the first time its id string is seen.
    /// </summary>
    public void OnPolymesh(PolymeshTopology node)
    {
        ElementId id = elementIdStack.Peek();
        string idString = "";
        if (assignId)
        {
            LinkedElementIdPath path = GetCurrentElementIdPath();
            idString = elementIdProvider.GetElementId(path);
            
            if (!resultContainer.ExportedElementIdPathById.ContainsKey(idString))
            {
                resultContainer.ExportedElementIdPathById.Add(idString, path);
            }
        }

        var currentTransformation = transformationStack.Peek();
        List<Position> points = node.GetPoints().Select(p => currentTransformation.OfPoint(p)).Select(x => x.To3DBIPosition())
            .ToList();
        List<List<uint>> facets = node.GetFacets().Select(f => new List<uint>() {(uint) f.V1, (uint) f.V2, (uint) f.V3})
            .ToList();

        Dictionary<Edge, List<int>> edgeIndices = new Dictionary<Edge, List<int>>();

        for (int i = 0; i < facets.Count; i++)
        {
            var facet = facets[i];
            for (int j = 0; j < facet.Count; j++)
            {
                // A negative determinant means the transform mirrors the geometry, so each facet
                // is read backwards to keep its winding. For facet (a, b, c), j = 0 reads c, j = 1
                // reads b, and j = 2 reads a.
                int facetIndex = currentTransformation.Determinant < 0 ? facet.Count - (j + 1) : j;
                uint index = facet[facetIndex];
                Position position = points[(int) index];
                if (!indexForPosition.ContainsKey(position))
                {
                    resultContainer.Positions.Add(position);
                    indexForPosition.Add(position, resultContainer.Positions.Count - 1);
                }

                int indexInFloat3 = indexForPosition[position];
                resultContainer.Indices.Add(indexInFloat3);

                // With mirroring, j = 0 maps to next index 3 − (1 + 1) = 1, so the edge runs c→b
                // in the written order.
                int nextVertexInFacet = j == facet.Count - 1 ? 0 : j + 1;
                // The next corner in the order the corners are written.
                if (currentTransformation.Determinant < 0) nextVertexInFacet = facet.Count - (nextVertexInFacet + 1);
                uint secondIndex = facet[nextVertexInFacet];
                Position secondPosition = points[(int) secondIndex];

                if (!indexForPosition.ContainsKey(secondPosition))
                {
                    resultContainer.Positions.Add(secondPosition);
                    indexForPosition.Add(secondPosition, resultContainer.Positions.Count - 1);
                }

                int secondIndexInFloat3 = indexForPosition[secondPosition];

                // The two position indices are sorted, so the edge a→b and the edge b→a give the
                // same dictionary key.
                List<int> edgeData = new List<int>() {indexInFloat3, secondIndexInFloat3};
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

                // This stores the slot in Indices of the corner that starts this edge, so each
                // corner belongs to exactly one edge list.
                edgeIndices[edge].Add(resultContainer.Indices.Count - 1);

                if (!indexForColor.ContainsKey(lastColor))
                {
                    resultContainer.Colors.Add(lastColor);
                    indexForColor.Add(lastColor, (uint) (resultContainer.Colors.Count - 1));
                }
                
                uint indexForColorValue = indexForColor[lastColor];
                resultContainer.ColorIndices.Add(indexForColorValue);

                if (!indexForId.ContainsKey(idString))
                {
                    resultContainer.Ids.Add(idString);
                    indexForId.Add(idString, (uint) (resultContainer.Ids.Count - 1));
                }
                
                uint indexForIdValue = indexForId[idString];
                resultContainer.IdIndices.Add(indexForIdValue);
            }
        }

        // Any edge used by more than one corner in this polymesh has those corners' indices
        // negated. Because edgeIndices is rebuilt on each call, edges shared only across different
        // polymeshes are not marked.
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

    public void OnLight(LightNode node)
    {
    }

    public void OnRPC(RPCNode node)
    {
    }

    /// <summary>
    /// Outermost link first, then the current element; a Stack enumerates from its top, the
    /// innermost link, so its ids are reversed.
    /// </summary>
    LinkedElementIdPath GetCurrentElementIdPath()
    {
        var ids = new List<ElementId>(linkIdStack.Reverse());
        ids.Add(elementIdStack.Peek());
        return new LinkedElementIdPath(ids);
    }
}
