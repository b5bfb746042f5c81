// Stand-in for Revit's API (RevitAPI.dll, RevitAPIUI.dll), a CAD host program's assemblies that no
// registry serves. It holds the types and members that the project's files call, written from
// those calls, so the project's code runs outside Revit; the host side (a test) builds a model with
// its constructors and setters, and with the internal members marked as the host's.
namespace Autodesk.Revit.DB;

public class Document
{
    private readonly Dictionary<long, Element> elements = new();
    private readonly Units units = new();

    public string PathName { get; set; } = "";
    public ProjectInfo ProjectInformation { get; set; }
    /// <summary>
    /// Always true here, unlike Revit, where the object of a closed document is no longer valid.
    /// </summary>
    public bool IsValidObject => true;

    public Units GetUnits() => units;

    public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.Value, out var element) ? element : null;

    internal IEnumerable<Element> Elements => elements.Values;

    internal ElementId Add(Element element)
    {
        var id = new ElementId(elements.Count + 1L);
        elements.Add(id.Value, element);
        return id;
    }
}

public class ElementId
{
    public static ElementId InvalidElementId { get; } = new(-1L);

    public ElementId(long id) { Value = id; }
    public ElementId(BuiltInCategory category) : this((long)category) { }

    public long Value { get; }
    public int IntegerValue => (int)Value;

    public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value.ToString();
}

public class ElementSet { }

/// <summary>
/// These values are the stub's own sequence from -100, not Revit's BuiltInCategory values, so
/// category ids built from them differ from Revit's.
/// </summary>
public enum BuiltInCategory
{
    OST_Views = -100,
    OST_ProjectBasePoint,
    OST_RvtLinks,
    OST_Rooms,
    OST_MEPSpaces,
    OST_Areas,
    OST_Levels,
    OST_Walls,
}

public enum BuiltInParameter { LEVEL_IS_BUILDING_STORY }

public class Category
{
    public Category(BuiltInCategory category)
    {
        Id = new ElementId(category);
        // The name is the enum name without its prefix, such as RvtLinks, not Revit's localized
        // display name.
        Name = category.ToString().Substring("OST_".Length);
    }

    internal ElementId Id { get; }
    public string Name { get; }
}

public class Location { }

/// <summary>
/// Every element registers itself in its document, which gives it the next id.
/// </summary>
public class Element
{
    // The host side's model data: geometry placed with the instance transform, the bounding box,
    // the type and the materials with their areas and volumes.
    internal Transform InstanceTransform;
    internal readonly List<(ElementId MaterialId, PolymeshTopology Mesh)> Meshes = new();
    internal BoundingBoxXYZ BoundingBox;
    internal ElementId TypeId = ElementId.InvalidElementId;
    internal readonly List<(ElementId Id, bool Paint, double Area, double Volume)> Materials = new();

    public Element(Document document)
    {
        Document = document;
        Id = document.Add(this);
    }

    public ElementId Id { get; }
    public string Name { get; set; } = "";
    public Category Category { get; set; }
    public Document Document { get; }
    public ParameterSet Parameters { get; } = new();
    public Location Location { get; set; }
    public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
    public bool IsValidObject => true;

    public ElementId GetTypeId() => TypeId;

    public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.FirstOrDefault(p => Equals(p.Definition.BuiltIn, parameterId));

    public Parameter GetParameter(ForgeTypeId parameterTypeId) => Parameters.FirstOrDefault(p => Equals(p.Definition.BuiltIn, parameterTypeId));

    /// <summary>
    /// The view is ignored here, while Revit gives a box that depends on the view.
    /// </summary>
    public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;

    public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
        Materials.Where(m => m.Paint == returnPaintMaterials).Select(m => m.Id).Distinct().ToList();

    public double GetMaterialArea(ElementId materialId, bool usePaintMaterial) =>
        Materials.Where(m => m.Id.Equals(materialId) && m.Paint == usePaintMaterial).Sum(m => m.Area);

    public double GetMaterialVolume(ElementId materialId) =>
        Materials.Where(m => m.Id.Equals(materialId) && !m.Paint).Sum(m => m.Volume);
}

public class ElementType : Element
{
    public ElementType(Document document) : base(document) { }
}

public class Material : Element
{
    public Material(Document document) : base(document) { }

    public Color Color { get; set; }
    /// <summary>0 to 100.</summary>
    public int Transparency { get; set; }
}

public class Level : Element
{
    public Level(Document document) : base(document) { Category = new Category(BuiltInCategory.OST_Levels); }

    public double Elevation { get; set; }
}

public class ProjectInfo : Element
{
    public ProjectInfo(Document document) : base(document) { document.ProjectInformation = this; }

    public string Address { get; set; }
    public string Author { get; set; }
    public string BuildingName { get; set; }
    public string ClientName { get; set; }
    public string IssueDate { get; set; }
    public string Number { get; set; }
    public string OrganizationDescription { get; set; }
    public string OrganizationName { get; set; }
    public string Status { get; set; }
}

public class RevitLinkInstance : Element
{
    private readonly Document linkDocument;
    private readonly Transform transform;

    public RevitLinkInstance(Document document, Document linkDocument, Transform transform) : base(document)
    {
        this.linkDocument = linkDocument;
        this.transform = transform;
        Category = new Category(BuiltInCategory.OST_RvtLinks);
    }

    public Document GetLinkDocument() => linkDocument;
    public Transform GetTransform() => transform;
}

public class View : Element
{
    public View(Document document) : base(document) { Category = new Category(BuiltInCategory.OST_Views); }
}

public class View3D : View
{
    // The host side: the ids of the elements that the view shows.
    internal readonly List<ElementId> VisibleElementIds = new();
    private ViewOrientation3D orientation;

    public View3D(Document document) : base(document) { }

    public bool IsPerspective { get; set; }

    public ViewOrientation3D GetOrientation() => orientation;
    public void SetOrientation(ViewOrientation3D newViewOrientation3D) => orientation = newViewOrientation3D;
}

public class ViewOrientation3D
{
    public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
    {
        // upDirection is dropped here, while Revit keeps it as UpDirection.
        EyePosition = eyePosition;
        ForwardDirection = forwardDirection;
    }

    public XYZ EyePosition { get; }
    public XYZ ForwardDirection { get; }
}

public class ModelPath
{
    internal ModelPath(string path) { Path = path; }

    internal string Path { get; }
}

public static class ModelPathUtils
{
    public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
}

/// <summary>
/// Filters for real; each call narrows the elements that enumeration gives.
/// </summary>
public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> elements;

    /// <summary>
    /// Revit throws when a collector with no filter applied is enumerated or asked for its first
    /// element; this stub then gives every element of the document.
    /// </summary>
    public FilteredElementCollector(Document document) { elements = document.Elements; }

    public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));

    public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => categoryId.Equals(e.Category?.Id));

    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

    public FilteredElementCollector WherePasses(ElementMulticategoryFilter filter) =>
        Where(e => e.Category != null && filter.Categories.Any(c => new ElementId(c).Equals(e.Category.Id)));

    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);

    public Element FirstElement() => elements.FirstOrDefault();

    public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    private FilteredElementCollector Where(Func<Element, bool> predicate)
    {
        elements = elements.Where(predicate).ToList();
        return this;
    }
}

public class ElementMulticategoryFilter
{
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { Categories = categories; }

    internal ICollection<BuiltInCategory> Categories { get; }
}
