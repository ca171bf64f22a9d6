/*
 * Check the services and helpers behind the screens directly: validation rules, scan and target
 * naming, the multi-level flag, map coordinate conversion, level deletion, the progress overlay,
 * the highlight behavior and zip export. Most tests start the app only to reach its repository and
 * services, then call them directly, so results rest on those services rather than on page wiring.
 */
using System.IO.Compression;
using Syvaza.Data;
using Syvaza.Headless;
using Syvaza.SaveFile;
using Syvaza.Services;
using Syvaza.UI;
using Syvaza.UI.Components;
using Syvaza.UI.Validation;
using Xamarin.Forms;
using Xunit;

namespace Syvaza.Tests;

[Collection("App")]
public class RuleTests(Host host)
{
    [Fact]
    public void Validation_rules_report_the_first_failure_and_let_an_item_keep_its_own_name() => host.Run(app =>
    {
        var hall = app.Seed("Hall", "Ground", "First");
        app.Start();
        var repository = app.Resolve<IRepository>();
        var projectService = app.Resolve<IProjectService>();
        // Rules run in list order and the first failing message is returned, so a blank " " fails
        // the empty rule before the number rule runs.
        var start = new ValidationItem { PropertyName = "Start", Rules = new List<ValidationRule> { new EmptyValidationRule(), new IsNumberValidationRule() } };

        Assert.Equal("Start is required", start.IsValid(" "));
        Assert.Equal("Start is not valid", start.IsValid("1.5"));
        // An eleven-digit value also fails the number rule, just like a decimal.
        Assert.Equal("Start is not valid", start.IsValid("99999999999"));
        // Null means valid; leading zeros pass.
        Assert.Null(start.IsValid("007"));

        // The second argument is the id of the item being edited: with null or another id, Hall
        // clashes; with Hall's own id it does not.
        Assert.Equal("A Project with the same name exists", new EqualProjectValidationRule(repository, null).IsValid("Hall", "Name"));
        Assert.Equal("A Project with the same name exists", new EqualProjectValidationRule(repository, hall.Id + 1).IsValid("Hall", "Name"));
        Assert.Null(new EqualProjectValidationRule(repository, hall.Id).IsValid("Hall", "Name"));
        // The comparison is case-sensitive, so "hall" is free.
        Assert.Null(new EqualProjectValidationRule(repository, null).IsValid("hall", "Name"));

        // With no open project there are no levels to clash with.
        Assert.Null(new EqualLevelValidationRule(projectService, null).IsValid("Ground", "Name"));
        // Init opens Hall, whose levels become the names checked against.
        projectService.Init(hall);
        var ground = repository.GetLevels(hall.Id.Value)[0];
        Assert.Equal("A Level with the same name exists", new EqualLevelValidationRule(projectService, null).IsValid("Ground", "Name"));
        Assert.Null(new EqualLevelValidationRule(projectService, ground.Id).IsValid("Ground", "Name"));
        // Excluding Ground's own id still leaves First to clash with.
        Assert.Equal("A Level with the same name exists", new EqualLevelValidationRule(projectService, ground.Id).IsValid("First", "Name"));
    });

    [Fact]
    public void New_names_take_the_first_free_number_padded_to_the_start_across_levels() => host.Run(app =>
    {
        var project = app.Seed("Hall", "Ground", "First");
        app.Start();
        var repository = app.Resolve<IRepository>();
        var levels = repository.GetLevels(project.Id.Value);
        var projectService = app.Resolve<IProjectService>();
        projectService.Init(project);
        // Saves a scan or target straight to the repository on the given level.
        void Add(string name, string type, Level level) => repository.SaveScan(new Scan { Name = name, Type = type, LevelId = level.Id.Value });

        // With no scans yet, the first number from Start is used.
        Assert.Equal("S001", projectService.CreateScanName());
        Add("S001", Scan.ScanTypeId, levels[0]);
        Add("S003", Scan.ScanTypeId, levels[1]);
        Add("T001", Scan.ScanTypeId, levels[0]);
        // S001 is on Ground and S003 on First, so the first gap, S002, is found across both
        // levels; T001 does not count as a scan name.
        Assert.Equal("S002", projectService.CreateScanName());
        Add("S002", Scan.ScanTypeId, levels[1]);
        // Numbers 1 to 3 are now taken, so the next is S004.
        Assert.Equal("S004", projectService.CreateScanName());
        // Targets are numbered apart from scans.
        Assert.Equal("T001", projectService.CreateTargetName());

        // Start is read from the object given to Init, so changing it takes effect without saving.
        project.Start = "998";
        Add("S998", Scan.ScanTypeId, levels[0]);
        Add("S999", Scan.ScanTypeId, levels[0]);
        // 998 and 999 are taken, so the next is 1000, which grows past three digits rather than
        // being cut.
        Assert.Equal("S1000", projectService.CreateScanName());
        project.Start = "5";
        // Numbering begins at Start, so the scans numbered 1 to 3 below it are ignored and a
        // one-digit Start gives S5.
        Assert.Equal("S5", projectService.CreateScanName());
    });

    [Fact]
    public void A_scan_is_multi_level_when_a_link_leaves_its_level() => host.Run(app =>
    {
        var project = app.Seed("Hall", "Ground", "First");
        app.Start();
        var repository = app.Resolve<IRepository>();
        var levels = repository.GetLevels(project.Id.Value);
        Scan Add(string name, Level level)
        {
            var scan = new Scan { Name = name, Type = Scan.ScanTypeId, LevelId = level.Id.Value };
            repository.SaveScan(scan);
            return scan;
        }

        var a = Add("S001", levels[0]);
        var b = Add("S002", levels[0]);
        var c = Add("S003", levels[0]);
        var up = Add("S004", levels[1]);
        repository.SaveLink(new Link { StartScanId = a.Id.Value, EndScanId = b.Id.Value });
        // up on First links to c on Ground, while the a-b link stays within Ground.
        repository.SaveLink(new Link { StartScanId = up.Id.Value, EndScanId = c.Id.Value });

        var flags = repository.GetScans(levels[0].Id.Value).ToDictionary(s => s.Name, s => s.MultiLevelScan);
        // Only c is flagged on Ground; the up-c link flags both its start and its end, so
        // direction does not matter.
        Assert.Equal(new Dictionary<string, bool> { ["S001"] = false, ["S002"] = false, ["S003"] = true }, flags);
        Assert.True(repository.GetScans(levels[1].Id.Value).Single().MultiLevelScan);
    });

    [Fact]
    public void Map_converts_plan_pixels_to_marker_positions_and_back() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var map = app.Map;
        // The 1600x1200 default plan is fitted to the map's width and centred in its height.
        var scale = map.Width / 1600;
        var top = (map.Height - 1200 * scale) / 2;

        // The marker point is the plan point scaled to the map, then moved left by half the button
        // width and up by the image height; with an 800-wide map the scale is 0.5 and X is 400
        // minus half the button width.
        var marker = map.ConvertDBCoordinateToMarker(new Point(800, 400));
        Assert.Equal(800 * scale - ScanMarker.ButtonWidth / 2.0, marker.X, 6);
        Assert.Equal(top + 400 * scale - ScanMarker.ImageHeight, marker.Y, 6);

        // Converting back undoes both the shift and the scale.
        var back = map.ConvertMarkerCoordinateToDB(marker);
        Assert.Equal(800, back.X, 6);
        Assert.Equal(400, back.Y, 6);

        // A touch beside the plan places nothing.
        app.Press("Add scan");
        // The touch is halfway into the margin above the plan, so no scan is added.
        Renderers.Touch(map.Descendants().OfType<CustomImage>().Single(), new Point(map.Width / 2, top / 2));
        app.Drain();
        Assert.Empty(app.Resolve<IMapService>().ScanList);
    });

    [Fact]
    public void Deleting_a_level_keeps_the_active_level_unless_it_was_the_one_deleted() => host.Run(app =>
    {
        var project = app.OpenProject("Ground", "First", "Second");
        var levels = app.Resolve<IRepository>().GetLevels(project.Id.Value);
        var projectService = app.Resolve<IProjectService>();
        var mapService = app.Resolve<IMapService>();
        // First is made active before any level is deleted.
        mapService.SetActiveLevel(levels[1].Id);

        // Deleting Second, which is not active, keeps First active.
        projectService.DeleteLevel(levels[2].Id.Value);
        Assert.Equal("First", mapService.ActiveLevel.Name);

        // Deleting the active level falls back to Ground, the only level left.
        projectService.DeleteLevel(levels[1].Id.Value);
        Assert.Equal("Ground", mapService.ActiveLevel.Name);

        // With no level left there is no active level.
        projectService.DeleteLevel(levels[0].Id.Value);
        Assert.Null(mapService.ActiveLevel);
    });

    [Fact]
    public void The_progress_overlay_hides_from_a_page_whose_content_is_no_layout() => host.Run(app =>
    {
        app.Start();
        // This page's Content is a ScrollView rather than a layout.
        app.App.MainPage.Navigation.PushAsync(new ContentPage { Content = new ScrollView() });
        app.Drain();
        var navigation = app.Resolve<INavigationService>();

        // Showing and hiding on that page must leave no indicator behind: after going back, one
        // show gives exactly one indicator and a hide removes it.
        navigation.ShowProgressDialog();
        navigation.HideProgressDialog();
        app.Back();
        navigation.ShowProgressDialog();
        Assert.Single(app.OnScreen<ActivityIndicator>());
        navigation.HideProgressDialog();
        Assert.Empty(app.OnScreen<ActivityIndicator>());
    });

    [Fact]
    public void A_highlight_set_before_its_view_is_attached_applies_once_the_view_has_a_context() => host.Run(app =>
    {
        app.Start();
        var frame = new Frame { Style = (Style)app.App.Resources["cellFrame"] };
        // The highlight is set while the frame has no binding context.
        frame.Behaviors.Add(new HighlightBehavior { IsHighlighted = true });

        // Setting the context is what applies the highlighted style.
        frame.BindingContext = new object();
        Assert.Same(app.App.Resources["cellFrameHighlighted"], frame.Style);
    });

    [Fact]
    public void QuickZip_replaces_an_existing_archive_and_skips_missing_paths() => host.Run(app =>
    {
        var dir = Directory.CreateTempSubdirectory("syvaza-zip").FullName;
        var first = Path.Combine(dir, "a.csv");
        var second = Path.Combine(dir, "b.csv");
        File.WriteAllText(first, "a");
        File.WriteAllText(second, "b");
        var zipPath = Path.Combine(dir, "out.zip");

        // Zipping again to the same path replaces the archive, and the null entry is skipped, so
        // b.csv is its only entry.
        Assert.Equal(zipPath, QuickZip.Zip(new List<string> { first, second }, zipPath));
        Assert.Equal(zipPath, QuickZip.Zip(new List<string> { null, second }, zipPath));

        using var zip = ZipFile.OpenRead(zipPath);
        Assert.Equal(new[] { "b.csv" }, zip.Entries.Select(e => e.Name));
        // When none of the given paths exist, Zip returns null instead of the archive path.
        Assert.Null(QuickZip.Zip(new List<string> { Path.Combine(dir, "missing.csv") }, Path.Combine(dir, "none.zip")));
    });
}
