using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PriteTor.BI3D.Revit.Addin.ExternalEvents;
using PriteTor.BI3D.Revit.Core;
using Xunit;

/// <summary>
/// One export of the test model, as the main window starts it once the licence is checked: the
/// external event runs the exporter on the active view and the data exporters on what it exported.
/// </summary>
public class ExportFixture
{
    internal readonly TestModel Model;
    internal string WrittenPath = "";

    public ExportFixture()
    {
        string folder = TestServices.NewTempFolder();
        Model = new TestModel(folder);
        var services = TestServices.Build();
        var exportEventInvoker = new ExporterV1ExternalEventInvoker(services.GetRequiredService<IExporter>());
        var dataExporters = services.GetServices<IDataExporter>();
        var optionValues = new Dictionary<string, object>
        {
            ["export_context"] = true,
            ["include_business_rooms"] = true,
            ["include_business_areas"] = true,
            ["include_scenes"] = true,
            ["origin_provider"] = "project_basepoint",
        };
        exportEventInvoker.Export(optionValues, (document, exportedElementIdPathsById, path) =>
        {
            WrittenPath = path;
            foreach (var dataExporter in dataExporters)
            {
                dataExporter.Export(document, exportedElementIdPathsById.Values.ToList(), path);
            }
        });
        TestServices.RunRaisedEvents(Model.View, Path.Combine(folder, "Building.txt"));
        // Execute shows what went wrong in a task dialog.
        if (WrittenPath == "") throw new Exception(string.Join("\n", TaskDialog.Shown));
    }
}

public class ExportTests : IClassFixture<ExportFixture>
{
    private readonly ExportFixture export;

    public ExportTests(ExportFixture export)
    {
        this.export = export;
    }

    [Fact]
    public void ExportWritesTheSceneFile()
    {
        Assert.EndsWith("Building.3dbi", export.WrittenPath);
        var file = new ThreeDbiFile(File.ReadAllBytes(export.WrittenPath));
        var model = export.Model;

        Assert.Equal(("3dbi", 2u, 0u), (file.Header, file.Version, file.LicenseType));
        Assert.InRange(file.Timestamp, (uint)DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeSeconds(), (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        Assert.Equal(["", $"{model.Wall.Id}", $"{model.Link.Id}-{model.LinkedWall.Id}", $"{model.Link.Id}-{model.NestedLink.Id}-{model.Chair.Id}", $"{model.Room.Id}", $"{model.Area.Id}"], file.Ids);

        // The hasher signs the hex SHA-512 of the Base64 of the bytes up to the ids, keyed with
        // the stored token: none here.
        string hash = BitConverter.ToString(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(Convert.ToBase64String(file.SignedBytes)))).Replace("-", "");
        Assert.Equal(BitConverter.ToString(new HMACSHA512([]).ComputeHash(Encoding.UTF8.GetBytes(hash))).Replace("-", ""), file.Signature);

        // Terrain with the translucent paint, the wall's concrete, the links' elements without a
        // material in invalid red, the room and the area in translucent white.
        Assert.Equal([[255, 0, 0, 191], [128, 128, 128, 255], [255, 0, 0, 255], [255, 255, 255, 100]], file.Colors);

        // Inches, Y up, X negated, from the project base point at (5, 5, 0) feet: the wall's
        // corner (10, 0, 10) and the chair's corner at (100, 50, 0) through both links.
        Assert.Contains([-60f, 120f, -60f], file.Positions);
        Assert.Contains([-1140f, 0f, 540f], file.Positions);

        Assert.Equal(file.Indices.Count, file.ColorIndices.Count);
        Assert.Equal(file.Indices.Count, file.IdIndices.Count);
        Assert.All(file.Indices, index => Assert.InRange(Math.Abs(index), 0, file.Positions.Count - 1));
        // The room's prism: 2 + 2 triangles for bottom and top, 2 for each of its 4 sides.
        Assert.Equal(36, file.IdIndices.Count(i => i == file.Ids.IndexOf($"{model.Room.Id}")));

        // The perspective "3DBI_" view; its target lies 82 feet ahead of its eye at (1, 2, 3).
        var scene = Assert.Single(file.Scenes);
        Assert.Equal("Lobby", scene.Name);
        Assert.Equal([48f, 36f, -36f, 48f, 36f, 948f], scene.Camera);
    }

    [Fact]
    public void DataExportWritesTheTableBesideTheSceneFile()
    {
        var data = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(export.WrittenPath)!, "Building_data.json")));
        var model = export.Model;

        var objects = data["Objects"]!.ToDictionary(o => (string)o["Id"]!);
        Assert.Equal([$"{model.Wall.Id}", $"{model.Link.Id}-{model.LinkedWall.Id}", $"{model.Link.Id}-{model.NestedLink.Id}-{model.Chair.Id}", $"{model.Room.Id}", $"{model.Area.Id}"], objects.Keys);
        var wall = objects[$"{model.Wall.Id}"];
        Assert.Equal(("Building", "Walls", $"{model.WallType.Id}", "W1"), ((string)wall["DocumentName"]!, (string)wall["CategoryName"]!, (string)wall["TypeId"]!, (string)wall["Parameter.Mark"]!));
        Assert.Equal(10.0, (double)wall["Parameter.Length"]!);
        Assert.Equal(3.048, (double)wall["Parameter.Length.Meters"]!, 9);
        // The element inside the link inside the link resolves in its own document.
        var chair = objects[$"{model.Link.Id}-{model.NestedLink.Id}-{model.Chair.Id}"];
        Assert.Equal(("Furniture", "Chair"), ((string)chair["DocumentName"]!, (string)chair["Property.Name"]!));

        var type = Assert.Single(data["Types"]!);
        Assert.Equal(($"{model.WallType.Id}", "Basic Wall"), ((string)type["Id"]!, (string)type["Property.Name"]!));

        Assert.Equal(["Building.Concrete", "Building.Paint"], data["Materials"]!.Select(m => (string)m["Id"]!));
        var concrete = data["ObjectMaterialUsages"]!.First(u => (string)u["MaterialId"]! == "Building.Concrete");
        Assert.Equal(($"{model.Wall.Id}", 100.0, "Square meters", 50.0, "Cubic meters"),
            ((string)concrete["ObjectId"]!, (double)concrete["AreaSqft"]!, (string)concrete["AreaCalculatedUnit"]!, (double)concrete["VolumeCft"]!, (string)concrete["VolumeCalculatedUnit"]!));
        Assert.Equal(9.290304, (double)concrete["AreaCalculated"]!, 9);
        Assert.Equal(1.4158423296, (double)concrete["VolumeCalculated"]!, 9);
        var paint = data["ObjectMaterialUsages"]!.Single(u => (string)u["MaterialId"]! == "Building.Paint");
        Assert.Equal(20.0, (double)paint["AreaSqft"]!);

        Assert.Equal(("Tower", "42", model.Document.PathName), ((string)data["DocumentInfo"]!["Name"]!, (string)data["DocumentInfo"]!["Number"]!, (string)data["DocumentInfo"]!["Path"]!));
    }
}
