/*
 * Checks the first state the main dialog gets after INIT: the exporter's description, its options
 * with types, defaults and earlier choices, the data exporters and the licence block. A value set
 * through one service collection is expected in the state of a second, separately built one, so
 * chosen option values must outlive the services that set them.
 */
using Microsoft.Extensions.DependencyInjection;
using PriteTor.BI3D.Revit.Addin.Dialogs;
using PriteTor.BI3D.Revit.Core;
using Xunit;

public class MainWindowStateTests
{
    [Fact]
    public void TheFirstStateListsTheOptionsWithTheValuesChosenBefore()
    {
        // This reducer is used only to choose include_scenes = true; the states it returns are
        // ignored.
        var earlier = TestServices.Build().GetRequiredService<IReduxReducer>();
        TestServices.Reduce(earlier, """{"type": "SET_OPTION_VALUE", "payload": {"id": "include_scenes", "value": true}}""");

        var services = TestServices.Build();
        var state = Assert.Single(TestServices.Reduce(services.GetRequiredService<IReduxReducer>(), """{"type": "INIT"}"""));

        var exporter = services.GetRequiredService<IExporter>();
        Assert.Equal(exporter.Description, state["description"]);
        var options = ((List<MainDialogReduxStateOption>)state["options"]).ToDictionary(o => o.id!);
        // ToDictionary would throw on a duplicate id, and the keys must follow the exporter's
        // options one for one, in order.
        Assert.Equal(exporter.Options.Select(o => o.Id), options.Keys);
        Assert.Equal("boolean", options["include_scenes"].type);
        Assert.Equal(true, options["include_scenes"].value);
        // An option that was never set falls back to its default, false here, while include_scenes
        // keeps the earlier true.
        Assert.Equal(false, options["include_business_rooms"].value);
        var origin = options["origin_provider"];
        // The select option defaults to default_origin and offers exactly the two origin choices,
        // in this order.
        Assert.Equal(("select", "default_origin"), (origin.type, origin.value));
        Assert.Equal(["default_origin", "project_basepoint"], origin.options!.Select(o => o.value));

        var dataExporter = Assert.Single((List<Dictionary<string, object>>)state["dataExporters"]);
        Assert.Equal(".json single elements array", dataExporter["name"]);
        var license = (Dictionary<string, object>)state["license"];
        // With nothing activated, the licence is invalid, not a trial and has no key. The muid
        // must be uppercase hex in 8-4-4-4-12 groups.
        Assert.Equal((false, false, null), (license["valid"], license["trial"], license["key"]));
        Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}$", (string)license["muid"]);
    }
}
