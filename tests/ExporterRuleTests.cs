/*
 * Checks single rules of the exporter on small hand-built documents: which id context objects and
 * business rooms get, how the edge two triangles share is marked with and without a mirroring
 * transform, where the origin stays when the project base point is hidden, and how high an area
 * reaches. Each test builds a document, picks a view and option values, and runs them through
 * Export. Export writes into memory and reads the archive back with ThreeDbiFile, so the
 * assertions compare parsed lists.
 */
using Autodesk.Revit.DB;
using Microsoft.Extensions.DependencyInjection;
using PriteTor.BI3D.Revit.Core;
using Xunit;

public class ExporterRuleTests
{
    /// <summary>
    /// Resolves the exporter from a freshly built service collection on every call. ToArray copies
    /// the whole stream whatever its position, and ThreeDbiFile then unzips and parses it.
    /// </summary>
    private static ThreeDbiFile Export(View3D view, Dictionary<string, object> optionValues)
    {
        var stream = new MemoryStream();
        TestServices.Build().GetRequiredService<IExporter>().Export(view, optionValues, stream);
        return new ThreeDbiFile(stream.ToArray());
    }

    [Fact]
    public void ContextObjectsGetTheEmptyIdAndBusinessRoomsTheirOwn()
    {
        var document = new Document();
        var terrain = new Element(document) { Category = TestModel.Walls };
        terrain.Meshes.Add((ElementId.InvalidElementId, TestModel.Quad(new XYZ(0, 0, 0), new XYZ(9, 0, 0), new XYZ(9, 9, 0), new XYZ(0, 9, 0))));
        // The room has no level, a height of 3 and a 4 by 4 square boundary. With both room
        // options on, it is exported once as context and once under its own id.
        var room = new SpatialElement(document) { Category = new Category(BuiltInCategory.OST_Rooms), Location = new Location(), Height = 3 };
        room.Boundary.Add(TestModel.Square(0, 0, 4));
        // Only this view's name makes the terrain a context object. The view is not kept, and the
        // exported view below shows nothing, so the terrain arrives only through export_context.
        new View3D(document) { Name = "3DBI-Context" }.VisibleElementIds.Add(terrain.Id);

        var file = Export(new View3D(document), new() { ["export_context"] = true, ["include_context_rooms"] = true, ["include_business_rooms"] = true });

        // Ids[0] is the empty id that all context geometry shares, so an IdIndices entry of 0
        // points to it and an entry of 1 points to the room.
        Assert.Equal(["", $"{room.Id}"], file.Ids);
        // The terrain's 6 corners and the context room's 36, then the business room's 36.
        Assert.Equal(Enumerable.Repeat(0u, 42).Concat(Enumerable.Repeat(1u, 36)), file.IdIndices);
    }

    /// <summary>
    /// The quad's triangles (b, c, a) and (a, c, d) share the edge a-c; its entries are negated.
    /// A mirror writes each triangle's corners in reverse, (a, c, b) and (d, c, a), so that it
    /// keeps facing the same way; a's mark is lost, as index 0 cannot be negated.
    /// </summary>
    [Theory]
    [InlineData(false, new[] { 0, -1, 2, -2, 1, 3 })]
    [InlineData(true, new[] { 0, 1, 2, 3, -1, 0 })]
    public void TheEdgeThatTwoTrianglesShareIsMarkedAlsoUnderAMirror(bool mirrored, int[] expectedIndices)
    {
        var document = new Document();
        // In the mirrored case only BasisX is set, which flips the x axis; null means there is no
        // instance transform.
        var element = new Element(document) { Category = TestModel.Walls, InstanceTransform = mirrored ? new Transform { BasisX = new XYZ(-1, 0, 0) } : null };
        element.Meshes.Add((ElementId.InvalidElementId, TestModel.Quad(new XYZ(1, 1, 0), new XYZ(2, 1, 0), new XYZ(2, 2, 0), new XYZ(1, 2, 0))));
        var view = new View3D(document);
        view.VisibleElementIds.Add(element.Id);

        // Indices are read as signed ints, so a marked entry shows up negative. An empty
        // dictionary leaves every option at its default.
        Assert.Equal(expectedIndices, Export(view, []).Indices);
    }

    [Fact]
    public void AProjectBasePointHiddenInTheViewLeavesTheOriginInPlace()
    {
        var document = new Document();
        // The base point has no bounding box and is never added to the view's visible ids, which
        // is what makes it hidden here.
        new Element(document) { Category = new Category(BuiltInCategory.OST_ProjectBasePoint) };
        var element = new Element(document) { Category = TestModel.Walls };
        element.Meshes.Add((ElementId.InvalidElementId, TestModel.Quad(new XYZ(1, 1, 0), new XYZ(2, 1, 0), new XYZ(2, 2, 0), new XYZ(1, 2, 0))));
        var view = new View3D(document);
        view.VisibleElementIds.Add(element.Id);

        var file = Export(view, new() { ["origin_provider"] = "project_basepoint" });

        // Only the x components are compared. The quad's x of 1 and 2 give exactly these two
        // values, and a shift by the base point would change them.
        Assert.Equal([-24f, -12f], file.Positions.Select(p => p[0]).Distinct());
    }

    [Fact]
    public void AnAreaReachesUpToTheNextBuildingStory()
    {
        var document = new Document();
        var ground = TestModel.NewLevel(document, 0, true);
        TestModel.NewLevel(document, 5, false);
        // The level at 5 is not a building story, so the area on the ground level is expected to
        // skip it and reach the story at 12.
        TestModel.NewLevel(document, 12, true);
        var area = new Area(document) { Location = new Location(), LevelId = ground.Id };
        area.Boundary.Add(TestModel.Square(0, 0, 4));

        // The view shows nothing; the area is exported only because include_business_areas is on.
        var file = Export(new View3D(document), new() { ["include_business_areas"] = true });

        // Only two heights may remain, the floor at 0 and the top at 144. A top at the level at 5
        // would add a third value.
        Assert.Equal([0f, 144f], file.Positions.Select(p => p[1]).Distinct().OrderBy(y => y));
    }
}
