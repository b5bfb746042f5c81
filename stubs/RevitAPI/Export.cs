// Part of the Revit stand-in (see Document.cs): the custom export that walks a view's visible
// elements and hands their geometry to an export context.
namespace Autodesk.Revit.DB;

public enum RenderNodeAction { Proceed, Skip }

public interface IExportContext
{
    bool Start();
    void Finish();
    bool IsCanceled();
    RenderNodeAction OnViewBegin(ViewNode node);
    void OnViewEnd(ElementId elementId);
    RenderNodeAction OnElementBegin(ElementId elementId);
    void OnElementEnd(ElementId elementId);
    RenderNodeAction OnInstanceBegin(InstanceNode node);
    void OnInstanceEnd(InstanceNode node);
    RenderNodeAction OnLinkBegin(LinkNode node);
    void OnLinkEnd(LinkNode node);
    RenderNodeAction OnFaceBegin(FaceNode node);
    void OnFaceEnd(FaceNode node);
    void OnMaterial(MaterialNode node);
    void OnPolymesh(PolymeshTopology node);
    void OnLight(LightNode node);
    void OnRPC(RPCNode node);
}

public class ViewNode { }
public class FaceNode { }
public class LightNode { }
public class RPCNode { }

public class InstanceNode
{
    private readonly Transform transform;

    internal InstanceNode(Transform transform) { this.transform = transform; }

    public Transform GetTransform() => transform;
}

public class LinkNode
{
    private readonly Transform transform;

    internal LinkNode(Transform transform) { this.transform = transform; }

    public Transform GetTransform() => transform;
}

public class Color
{
    public Color(byte red, byte green, byte blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }

    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
    public bool IsValid { get; private set; } = true;

    internal static Color Invalid { get; } = new(0, 0, 0) { IsValid = false };
}

/// <summary>
/// The material of the meshes that follow; without a material the colour is invalid.
/// </summary>
public class MaterialNode
{
    internal MaterialNode(Material material)
    {
        Color = material?.Color ?? Color.Invalid;
        Transparency = (material?.Transparency ?? 0) / 100.0;
    }

    public Color Color { get; }
    public double Transparency { get; }
}

public class PolymeshFacet
{
    public PolymeshFacet(int v1, int v2, int v3)
    {
        V1 = v1;
        V2 = v2;
        V3 = v3;
    }

    public int V1 { get; }
    public int V2 { get; }
    public int V3 { get; }
}

public class PolymeshTopology
{
    private readonly IList<XYZ> points;
    private readonly IList<PolymeshFacet> facets;

    public PolymeshTopology(IList<XYZ> points, IList<PolymeshFacet> facets)
    {
        this.points = points;
        this.facets = facets;
    }

    public IList<XYZ> GetPoints() => points;
    public IList<PolymeshFacet> GetFacets() => facets;
}

/// <summary>
/// This exporter never calls OnFaceBegin, OnFaceEnd, OnLight or OnRPC, which Revit can call for
/// faces, lights and RPC content.
/// </summary>
public class CustomExporter
{
    private readonly Document document;
    private readonly IExportContext context;

    public CustomExporter(Document document, IExportContext context)
    {
        this.document = document;
        this.context = context;
    }

    public bool ShouldStopOnError { get; set; } = true;

    public void Export(IList<ElementId> viewIds)
    {
        if (!context.Start()) return;
        foreach (var viewId in viewIds)
        {
            // The ViewNode passed here is empty, while Revit's carries the view and its camera.
            if (context.OnViewBegin(new ViewNode()) == RenderNodeAction.Proceed)
            {
                ExportElements(document, ((View3D)document.GetElement(viewId)).VisibleElementIds);
            }
            context.OnViewEnd(viewId);
        }
        context.Finish();
    }

    private void ExportElements(Document elementsDocument, IEnumerable<ElementId> elementIds)
    {
        foreach (var elementId in elementIds)
        {
            if (context.IsCanceled()) return;
            try
            {
                ExportElement(elementsDocument.GetElement(elementId));
            }
            catch when (!ShouldStopOnError)
            {
                // The element is skipped.
            }
        }
    }

    /// <summary>
    /// A link shows every element of its document that has geometry, links inside it included.
    /// </summary>
    private void ExportElement(Element element)
    {
        if (context.OnElementBegin(element.Id) == RenderNodeAction.Skip) return;
        if (element is RevitLinkInstance link)
        {
            var linkNode = new LinkNode(link.GetTransform());
            if (context.OnLinkBegin(linkNode) == RenderNodeAction.Proceed)
            {
                var linkDocument = link.GetLinkDocument();
                ExportElements(linkDocument, linkDocument.Elements.Where(e => e.Meshes.Count > 0 || e is RevitLinkInstance).Select(e => e.Id).ToList());
            }
            context.OnLinkEnd(linkNode);
        }
        else
        {
            var instanceNode = element.InstanceTransform == null ? null : new InstanceNode(element.InstanceTransform);
            if (instanceNode == null || context.OnInstanceBegin(instanceNode) == RenderNodeAction.Proceed)
            {
                foreach (var (materialId, mesh) in element.Meshes)
                {
                    context.OnMaterial(new MaterialNode(element.Document.GetElement(materialId) as Material));
                    context.OnPolymesh(mesh);
                }
            }
            if (instanceNode != null) context.OnInstanceEnd(instanceNode);
        }
        context.OnElementEnd(element.Id);
    }
}
