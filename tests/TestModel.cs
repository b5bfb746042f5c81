/*
 * Builds one small metric document for export and licence tests. The constructor wires elements
 * together by id: views list what they show through VisibleElementIds, meshes and materials refer
 * to material ids, and the room and area refer to a level id. Only the objects that tests assert
 * on are kept in fields; the materials, terrain, levels, base point and other views are reachable
 * only through Document. Quad, Square and NewLevel are also called by tests that build their own
 * documents.
 */
using Autodesk.Revit.DB;

/// <summary>
/// A building on the Revit stand-in, in metric units: a wall and a terrain, a link to a site with a
/// wall and a link to a chair, a room and an area, levels, a project base point, the context view,
/// the exported view and two camera views.
/// </summary>
internal class TestModel
{
    public readonly Document Document;
    public readonly View3D View;
    public readonly Element Wall;
    public readonly ElementType WallType;
    public readonly RevitLinkInstance Link;
    public readonly Element LinkedWall;
    public readonly RevitLinkInstance NestedLink;
    public readonly Element Chair;
    public readonly SpatialElement Room;
    public readonly Area Area;

    public TestModel(string folder)
    {
        // The host's path lies in the given folder, which LicenseTests scans for written files.
        Document = new Document { PathName = Path.Combine(folder, "Building.rvt") };
        // All three measured spec types are set to metric units.
        Document.GetUnits().SetFormatOptions(SpecTypeId.Length, new FormatOptions(UnitTypeId.Meters));
        Document.GetUnits().SetFormatOptions(SpecTypeId.Area, new FormatOptions(UnitTypeId.SquareMeters));
        Document.GetUnits().SetFormatOptions(SpecTypeId.Volume, new FormatOptions(UnitTypeId.CubicMeters));
        new ProjectInfo(Document) { Name = "Tower", Number = "42" };

        var concrete = new Material(Document) { Name = "Concrete", Color = new Color(128, 128, 128) };
        // Paint is red with a transparency of 25, unlike the opaque grey concrete, and the terrain
        // uses it too.
        var paint = new Material(Document) { Name = "Paint", Color = new Color(255, 0, 0), Transparency = 25 };
        WallType = new ElementType(Document) { Name = "Basic Wall", Category = Walls };
        Wall = new Element(Document) { Name = "Wall 1", Category = Walls, TypeId = WallType.Id };
        Wall.Parameters.Add(new Parameter(new Definition("Length", SpecTypeId.Length), 10.0));
        Wall.Parameters.Add(new Parameter(new Definition("Mark"), "W1"));
        // The wall is a 10 by 10 quad standing in the x-z plane at y 0.
        Wall.Meshes.Add((concrete.Id, Quad(new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 10), new XYZ(0, 0, 10))));
        // The two material entries differ in every field, so a mix-up between them would show in
        // the output.
        Wall.Materials.Add((concrete.Id, false, 100, 50));
        Wall.Materials.Add((paint.Id, true, 20, 0));
        var terrain = new Element(Document) { Name = "Terrain", Category = Walls };
        // A flat 100 by 100 quad at z 0, centred on the origin. It appears only in the context
        // view, not in the exported one.
        terrain.Meshes.Add((paint.Id, Quad(new XYZ(-50, -50, 0), new XYZ(50, -50, 0), new XYZ(50, 50, 0), new XYZ(-50, 50, 0))));

        var furniture = new Document { PathName = Path.Combine(folder, "Furniture.rvt") };
        Chair = new Element(furniture) { Name = "Chair", Category = Walls };
        Chair.Meshes.Add((ElementId.InvalidElementId, Quad(new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(1, 1, 0), new XYZ(0, 1, 0))));
        var site = new Document { PathName = Path.Combine(folder, "Site.rvt") };
        LinkedWall = new Element(site) { Name = "Site wall", Category = Walls };
        // The site wall is 5 by 5 and stands in the y-z plane at x 0.
        LinkedWall.Meshes.Add((ElementId.InvalidElementId, Quad(new XYZ(0, 0, 0), new XYZ(0, 5, 0), new XYZ(0, 5, 5), new XYZ(0, 0, 5))));
        // Furniture is linked into the site 50 along y, and the site is linked into the host 100
        // along x, so the chair is reached only through two links.
        NestedLink = new RevitLinkInstance(site, furniture, Transform.CreateTranslation(new XYZ(0, 50, 0)));
        Link = new RevitLinkInstance(Document, site, Transform.CreateTranslation(new XYZ(100, 0, 0)));

        // The levels at 0 and 12 are building stories and the one at 5 is not; the room and the
        // area sit on the ground level.
        var ground = NewLevel(Document, 0, true);
        NewLevel(Document, 5, false);
        NewLevel(Document, 12, true);
        // The room carries its own height of 10, while the area has no height set.
        Room = new SpatialElement(Document) { Name = "Lobby", Category = new Category(BuiltInCategory.OST_Rooms), Location = new Location(), LevelId = ground.Id, Height = 10 };
        Room.Boundary.Add(Square(0, 0, 10));
        Area = new Area(Document) { Name = "Zone", Location = new Location(), LevelId = ground.Id };
        // The area's square spans x 20 to 30, beside the room's 0 to 10, so the two do not
        // overlap.
        Area.Boundary.Add(Square(20, 0, 10));

        new Element(Document)
        {
            Category = new Category(BuiltInCategory.OST_ProjectBasePoint),
            BoundingBox = new BoundingBoxXYZ { Min = new XYZ(5, 5, 0) },
        };

        var contextView = new View3D(Document) { Name = "3DBI-Context" };
        contextView.VisibleElementIds.Add(terrain.Id);
        View = new View3D(Document) { Name = "Export" };
        // The exported view shows only the wall and the link. The terrain, room and area come only
        // through the context view and the export options.
        View.VisibleElementIds.AddRange([Wall.Id, Link.Id]);
        var lobbyCamera = new View3D(Document) { Name = "3DBI_Lobby", IsPerspective = true };
        // ViewOrientation3D takes eye, up and forward in that order, so the eye is at (1, 2, 3),
        // up is along Z and forward is along Y.
        lobbyCamera.SetOrientation(new ViewOrientation3D(new XYZ(1, 2, 3), XYZ.BasisZ, XYZ.BasisY));
        // A second view, not perspective and with no orientation set, held only by the document.
        new View3D(Document) { Name = "3DBI_Plan" };
    }

    /// <summary>
    /// Returns a new Category on each call, so callers never share an instance.
    /// </summary>
    public static Category Walls => new(BuiltInCategory.OST_Walls);

    /// <summary>
    /// Two triangles that share the edge a-c.
    /// </summary>
    public static PolymeshTopology Quad(XYZ a, XYZ b, XYZ c, XYZ d) =>
        new([a, b, c, d], [new PolymeshFacet(1, 2, 0), new PolymeshFacet(0, 2, 3)]);

    /// <summary>
    /// Returns the four sides of an axis-aligned square at z 0, going counterclockwise from (x, y).
    /// For example, Square(0, 0, 4) runs (0,0), (4,0), (4,4), (0,4).
    /// </summary>
    public static List<BoundarySegment> Square(double x, double y, double size)
    {
        XYZ[] corners = [new(x, y, 0), new(x + size, y, 0), new(x + size, y + size, 0), new(x, y + size, 0)];
        // (i + 1) % 4 joins the last corner back to the first, which closes the loop.
        return corners.Select((corner, i) => new BoundarySegment(Line.CreateBound(corner, corners[(i + 1) % 4]))).ToList();
    }

    public static Level NewLevel(Document document, double elevation, bool isBuildingStory)
    {
        // The name follows the elevation, for example "Level 5". LEVEL_IS_BUILDING_STORY is set to
        // 1 for a building story and 0 otherwise.
        var level = new Level(document) { Name = $"Level {elevation}", Elevation = elevation };
        level.Parameters.Add(new Parameter(new Definition("Building Story", null, BuiltInParameter.LEVEL_IS_BUILDING_STORY), isBuildingStory ? 1 : 0));
        return level;
    }
}
