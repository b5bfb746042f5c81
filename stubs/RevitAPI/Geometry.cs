// Part of the Revit stand-in (see Document.cs): points, transforms, curves, solids, meshes, and the
// rooms and areas whose solids are extruded from their boundaries.
namespace Autodesk.Revit.DB;

public class XYZ
{
    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static XYZ BasisX { get; } = new(1, 0, 0);
    public static XYZ BasisY { get; } = new(0, 1, 0);
    public static XYZ BasisZ { get; } = new(0, 0, 1);

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public XYZ Multiply(double value) => new(X * value, Y * value, Z * value);

    public static XYZ operator +(XYZ left, XYZ right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
    public static XYZ operator *(XYZ left, double value) => left.Multiply(value);

    internal double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
    internal XYZ CrossProduct(XYZ other) => new(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
}

public class BoundingBoxXYZ
{
    /// <summary>
    /// Only Min is kept here; Revit's box also has Max and a Transform.
    /// </summary>
    public XYZ Min { get; set; }
}

public class Transform
{
    public static Transform Identity => new();

    public XYZ Origin { get; set; } = new(0, 0, 0);
    public XYZ BasisX { get; set; } = XYZ.BasisX;
    public XYZ BasisY { get; set; } = XYZ.BasisY;
    public XYZ BasisZ { get; set; } = XYZ.BasisZ;

    public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));

    public static Transform CreateTranslation(XYZ vector) => new() { Origin = vector };

    /// <summary>
    /// The transform that applies right first, then this one.
    /// </summary>
    public Transform Multiply(Transform right) => new()
    {
        Origin = OfPoint(right.Origin),
        BasisX = OfVector(right.BasisX),
        BasisY = OfVector(right.BasisY),
        BasisZ = OfVector(right.BasisZ),
    };

    public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

    internal XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;
}

public abstract class Curve
{
    public abstract IList<XYZ> Tessellate();
}

public class Line : Curve
{
    private readonly XYZ start;
    private readonly XYZ end;

    private Line(XYZ start, XYZ end)
    {
        this.start = start;
        this.end = end;
    }

    /// <summary>
    /// No length check is made here, while Revit throws for endpoints closer than its short-curve
    /// tolerance.
    /// </summary>
    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new(endpoint1, endpoint2);

    public override IList<XYZ> Tessellate() => new List<XYZ> { start, end };
}

public class CurveLoop
{
    internal List<Curve> Curves { get; } = new();

    /// <summary>
    /// The curve is added without Revit's check that it continues from the end of the previous one.
    /// </summary>
    public void Append(Curve curve) => Curves.Add(curve);
}

public class MeshTriangle
{
    private readonly XYZ[] vertices;

    internal MeshTriangle(XYZ a, XYZ b, XYZ c) { vertices = [a, b, c]; }

    public XYZ get_Vertex(int idx) => vertices[idx];
}

public class Mesh
{
    internal List<MeshTriangle> Triangles { get; } = new();

    public int NumTriangles => Triangles.Count;

    public MeshTriangle get_Triangle(int idx) => Triangles[idx];
}

public class Face
{
    private readonly Mesh mesh = new();

    internal Face(IEnumerable<MeshTriangle> triangles) { mesh.Triangles.AddRange(triangles); }

    public Mesh Triangulate() => mesh;
}

public class FaceArray : List<Face> { }

public class Solid
{
    public FaceArray Faces { get; } = new();
}

public static class GeometryCreationUtilities
{
    /// <summary>
    /// A prism for each loop: a bottom face facing against the direction, a top face facing along
    /// it and a side face of two triangles for each edge. The loops are read in plan (X, Y).
    /// </summary>
    public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
    {
        var solid = new Solid();
        var offset = extrusionDir * extrusionDist;
        // Each loop becomes its own prism here, so an inner loop adds a solid instead of cutting a
        // hole as in Revit. Only each curve's first point is read, so arcs become straight edges.
        foreach (var loop in profileLoops)
        {
            var points = loop.Curves.Select(c => c.Tessellate()[0]).ToList();
            if (SignedArea(points) < 0) points.Reverse();
            var triangles = TriangulatePolygon(points);
            solid.Faces.Add(new Face(triangles.Select(t => new MeshTriangle(t[0], t[2], t[1]))));
            solid.Faces.Add(new Face(triangles.Select(t => new MeshTriangle(t[0] + offset, t[1] + offset, t[2] + offset))));
            for (int i = 0; i < points.Count; i++)
            {
                XYZ a = points[i], b = points[(i + 1) % points.Count];
                solid.Faces.Add(new Face([new MeshTriangle(a, b, b + offset), new MeshTriangle(a, b + offset, a + offset)]));
            }
        }
        return solid;
    }

    internal static double SignedArea(IList<XYZ> points) =>
        points.Select((p, i) => p.X * points[(i + 1) % points.Count].Y - points[(i + 1) % points.Count].X * p.Y).Sum() / 2;

    /// <summary>
    /// Ear clipping of a counter-clockwise polygon.
    /// </summary>
    private static List<XYZ[]> TriangulatePolygon(List<XYZ> polygon)
    {
        var triangles = new List<XYZ[]>();
        var remaining = new List<XYZ>(polygon);
        while (remaining.Count > 3)
        {
            int count = remaining.Count;
            int ear = Enumerable.Range(0, count).First(i =>
            {
                XYZ a = remaining[(i + count - 1) % count], b = remaining[i], c = remaining[(i + 1) % count];
                return Cross(a, b, c) > 0 && !remaining.Any(p => p != a && p != b && p != c && Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0);
            });
            triangles.Add([remaining[(ear + count - 1) % count], remaining[ear], remaining[(ear + 1) % count]]);
            remaining.RemoveAt(ear);
        }
        triangles.Add(remaining.ToArray());
        return triangles;
    }

    private static double Cross(XYZ a, XYZ b, XYZ c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
}

public class TessellatedShapeBuilder { }

public enum SpatialElementBoundaryLocation { Finish, Center }

public class SpatialElementBoundaryOptions
{
    public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    public bool StoreFreeBoundaryFaces { get; set; }
}

public class BoundarySegment
{
    private readonly Curve curve;

    public BoundarySegment(Curve curve) { this.curve = curve; }

    public Curve GetCurve() => curve;
}

/// <summary>
/// A room, space or area, by its category; its area comes from its boundary.
/// </summary>
public class SpatialElement : Element
{
    // The host side: the boundary loops and, for rooms and spaces, the height up to which the
    // solid reaches.
    internal readonly List<IList<BoundarySegment>> Boundary = new();
    internal double Height;

    public SpatialElement(Document document) : base(document) { }

    public double Area => Math.Abs(Boundary.Sum(loop => GeometryCreationUtilities.SignedArea(loop.Select(s => s.GetCurve().Tessellate()[0]).ToList())));

    /// <summary>
    /// options is ignored and the stored loops are given as they are, while Revit computes them
    /// from the boundary location it asks for.
    /// </summary>
    public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => Boundary;
}

public class Area : SpatialElement
{
    public Area(Document document) : base(document) { Category = new Category(BuiltInCategory.OST_Areas); }
}

public class SpatialElementGeometryCalculator
{
    /// <summary>
    /// Both arguments are ignored here, so the boundary location in options has no effect, unlike
    /// Revit.
    /// </summary>
    public SpatialElementGeometryCalculator(Document document, SpatialElementBoundaryOptions options) { }

    /// <summary>
    /// The solid of a room or space: its boundary extruded up by its height.
    /// </summary>
    public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
    {
        var loops = spatialElement.Boundary.Select(segments =>
        {
            var loop = new CurveLoop();
            foreach (var segment in segments) loop.Append(segment.GetCurve());
            return loop;
        }).ToList();
        return new SpatialElementGeometryResults(GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, spatialElement.Height));
    }
}

public class SpatialElementGeometryResults
{
    private readonly Solid solid;

    internal SpatialElementGeometryResults(Solid solid) { this.solid = solid; }

    public Solid GetGeometry() => solid;

    /// <summary>
    /// Each face is one subface, bounded by nothing else.
    /// </summary>
    public IList<SpatialElementBoundarySubface> GetBoundaryFaceInfo(Face face) => [new SpatialElementBoundarySubface(face)];
}

public class SpatialElementBoundarySubface
{
    private readonly Face face;

    internal SpatialElementBoundarySubface(Face face) { this.face = face; }

    public Face GetSubface() => face;
}
