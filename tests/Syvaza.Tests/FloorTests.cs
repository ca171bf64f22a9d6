/*
 * Tests the floor page's plan by acting as a user through AppDriver. Each test opens a stored
 * project from the home page and places scans and targets through the menu, or stores them
 * straight through IMapService or IRepository. It then taps markers, presses buttons, drags,
 * toggles and goes back, and checks the stored data, marker icons, the view model's mode and the
 * dialogs raised. Each test body is passed to host.Run, which hands it an AppDriver. Work started
 * by these actions runs on the headless UI loop, so every check follows a Drain, made directly or
 * by the driver's helpers.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.UI.Components;
using Syvaza.UI.Pages;
using Syvaza.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Syvaza.Tests;

/// <summary>
/// Puts the class in the xUnit collection "App", so its tests run one at a time with the others in
/// that collection.
/// </summary>
[Collection("App")]
public class FloorTests(Host host)
{
    [Fact]
    public void The_plan_shows_a_marker_per_scan_and_lines_for_links() => host.Run(app =>
    {
        // OpenProject seeds the levels Ground and First, so levels[1] below is First.
        var project = app.OpenProject("Ground", "First");
        var repository = app.Resolve<IRepository>();
        var levels = repository.GetLevels(project.Id.Value);
        // a and b carry no LevelId and go through the map service, while upstairs is stored
        // straight in the repository on level First. The second link therefore crosses levels.
        var a = new Scan { Name = "Room12", Type = Scan.ScanTypeId, X = 200, Y = 300 };
        var b = new Scan { Name = "S002", Type = Scan.ScanTypeId, X = 1400, Y = 300 };
        var upstairs = new Scan { Name = "S003", Type = Scan.ScanTypeId, LevelId = levels[1].Id.Value };
        repository.SaveScan(upstairs);
        var mapService = app.Resolve<IMapService>();
        mapService.SaveScan(a);
        mapService.SaveScan(b);
        mapService.SaveLink(new Link { StartScanId = a.Id.Value, EndScanId = b.Id.Value });
        mapService.SaveLink(new Link { StartScanId = b.Id.Value, EndScanId = upstairs.Id.Value });
        // Runs the UI work queued by the saves before the map is read.
        app.Drain();

        var plan = app.Map.Descendants().OfType<CustomImage>().Single();
        // The levels were seeded with Image "$defaultBackground$", yet the plan shows
        // mapBackground.png.
        Assert.Equal("mapBackground.png", ((FileImageSource)plan.Source).File);
        var room = app.Marker("Room12");
        Assert.Equal(new[] { "Room", "12" }, room.Descendants().OfType<Label>().Select(l => l.Text));
        Assert.Equal("scan", app.Icon("Room12"));
        // Room12 has a single link, on this level. S002 has two links, one of them to a scan on
        // another level, and it takes a different icon.
        Assert.Equal("scanMulti", app.Icon("S002"));
        // The marker's icon stands on the scan's point.
        Assert.Equal(app.Map.ConvertDBCoordinateToMarker(new Point(200, 300)), new Point(room.TranslationX, room.TranslationY));

        // (800, 300) lies midway between the scans at (200, 300) and (1400, 300), so a pixel
        // sampled there should fall on their drawn line. A transparent pixel means no line was
        // painted.
        var midway = app.Map.ConvertDBCoordinateToMarker(new Point(800, 300));
        var color = PixelOnLines(app, midway.X + ScanMarker.ButtonWidth / 2.0, midway.Y + ScanMarker.ImageHeight / 2.0);
        Assert.NotEqual(SKColors.Transparent, color);
    });

    [Fact]
    public void Add_scan_mode_stores_a_scan_at_the_tapped_point_with_the_next_free_name() => host.Run(app =>
    {
        app.OpenProject("Ground");

        // Place presses the mode button and touches the plan at these plan pixels. The ranges
        // allow one pixel either way for the round trip from plan pixels to dp and back.
        var first = app.Place("Add scan", 800, 600);
        Assert.Equal(("S001", Scan.ScanTypeId), (first.Name, first.Type));
        Assert.InRange(first.X, 799, 801);
        Assert.InRange(first.Y, 599, 601);
        // Placing a scan returns the page to Default mode.
        Assert.Equal(MapMode.Default, app.ViewModel<FloorPageViewModel>().CurrentMode);

        // A touch in default mode places nothing.
        app.TouchPlan(100, 100);
        // The touch at (100, 100) in Default mode stored nothing, so S001 is still the only scan.
        Assert.Single(app.Resolve<IMapService>().ScanList);

        // The next free name follows S001, even though it is placed at the point that was touched
        // before.
        Assert.Equal("S002", app.Place("Add scan", 100, 100).Name);
        Assert.Equal(2, app.Markers.Count);
    });

    [Fact]
    public void Add_target_mode_stores_a_target_named_from_the_target_numbering() => host.Run(app =>
    {
        app.OpenProject("Ground");

        var target = app.Place("Add target", 400, 400);

        // Targets draw on their own numbering, so the first one is T001 and not a scan name.
        Assert.Equal(("T001", Scan.TargetTypeId), (target.Name, target.Type));
        Assert.Equal("target", app.Icon("T001"));
    });

    [Fact]
    public void Tapping_a_marker_selects_it_and_its_links_and_a_second_tap_deselects() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var a = app.Place("Add scan", 200, 200);
        var b = app.Place("Add scan", 1200, 200);
        app.Place("Add target", 600, 900);
        // The link is stored directly, so the tap below is the only user action.
        app.Resolve<IMapService>().AddLink(a, b);
        var vm = app.ViewModel<FloorPageViewModel>();

        // The first tap selects the scan: EditScan mode, the selected icon, its link highlighted
        // and a Link button on screen.
        app.TapMarker("S001");
        Assert.Equal(MapMode.EditScan, vm.CurrentMode);
        Assert.Equal("scanSelected", app.Icon("S001"));
        Assert.True(app.Map.LinkList.Single().IsSelected);
        Assert.Contains(app.OnScreen<Button>(), button => button.Text == "Link");

        // A second tap on the same marker clears the selection, the mode and the link highlight.
        app.TapMarker("S001");
        Assert.Null(vm.SelectedScan);
        Assert.Equal(MapMode.Default, vm.CurrentMode);
        Assert.False(app.Map.LinkList.Single().IsSelected);

        app.TapMarker("T001");
        Assert.Equal(MapMode.EditTarget, vm.CurrentMode);
        // A selected target gets EditTarget mode and no Link button.
        Assert.DoesNotContain(app.OnScreen<Button>(), button => button.Text == "Link");
    });

    [Fact]
    public void Dragging_a_marker_stores_its_new_point() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var scan = app.Place("Add scan", 400, 400);
        var marker = app.Marker("S001");
        var start = new Point(marker.TranslationX, marker.TranslationY);
        // step is 90 plan pixels in dp, taking the plan as 1600 pixels across the map's width. A
        // pan of (step, step/2) should move the scan from (400, 400) to about (490, 445).
        var step = 90 * app.Map.Width / 1600;

        // Replays the Started, Running and Completed statuses that a renderer sends for one drag.
        marker.OnPanUpdated(marker, new PanUpdatedEventArgs(GestureStatus.Started, 1));
        marker.OnPanUpdated(marker, new PanUpdatedEventArgs(GestureStatus.Running, 1, step, step / 2));
        marker.OnPanUpdated(marker, new PanUpdatedEventArgs(GestureStatus.Completed, 1));
        app.Drain();

        var stored = app.Resolve<IRepository>().GetScan(scan.Id.Value);
        Assert.InRange(stored.X, 488, 492);
        Assert.InRange(stored.Y, 443, 447);
        Assert.NotEqual(start, new Point(app.Marker("S001").TranslationX, app.Marker("S001").TranslationY));
    });

    [Fact]
    public void Rename_refuses_an_empty_name_and_stores_an_accepted_one() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var scan = app.Place("Add scan", 400, 400);
        app.Place("Add target", 600, 600);
        app.TapMarker("S001");

        app.Press("Rename");
        Assert.Equal("Scan name", app.OnScreen<EditableBlue>().Single().Description);
        // An empty name raises the alert and stores nothing.
        app.Type("Scan name", "");
        app.Press("Accept");
        Assert.Equal("Scan name is required", app.Alerts.Last().Message);

        app.Type("Scan name", "Hall7");
        app.Press("Accept");
        Assert.Equal("Hall7", app.Resolve<IRepository>().GetScan(scan.Id.Value).Name);
        Assert.Empty(app.OnScreen<EditScanPopup>());
        // After an accepted rename the popup closes but the scan stays selected.
        Assert.Equal(MapMode.EditScan, app.ViewModel<FloorPageViewModel>().CurrentMode);

        app.Press("Rename");
        // Cancel closes the popup as well.
        app.Press("Cancel");
        Assert.Empty(app.OnScreen<EditScanPopup>());

        app.TapMarker("T001");
        app.Press("Rename");
        // A single space counts as empty too, here for a target.
        app.Type("Target name", " ");
        app.Press("Accept");
        Assert.Equal("Target name is required", app.Alerts.Last().Message);
    });

    [Fact]
    public void Delete_removes_the_selected_scan_with_its_links() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var a = app.Place("Add scan", 200, 200);
        var b = app.Place("Add scan", 600, 200);
        app.Resolve<IMapService>().AddLink(a, b);

        app.TapMarker("S001");
        app.Press("Delete");

        var repository = app.Resolve<IRepository>();
        Assert.Null(repository.GetScan(a.Id.Value));
        // The link is also gone when looked up from b, its other end.
        Assert.Empty(repository.GetLinks(b.Id.Value));
        Assert.Equal(new[] { "S002" }, app.Markers.Select(m => m.ScanData.Name));
        Assert.Equal(MapMode.Default, app.ViewModel<FloorPageViewModel>().CurrentMode);
    });

    [Fact]
    public void Link_mode_links_two_scans_also_across_levels_but_not_targets() => host.Run(app =>
    {
        var project = app.OpenProject("Ground", "First");
        var a = app.Place("Add scan", 200, 200);
        var b = app.Place("Add scan", 600, 200);
        app.Place("Add target", 900, 900);
        var repository = app.Resolve<IRepository>();
        var mapService = app.Resolve<IMapService>();
        var upstairs = new Scan { Name = "S010", Type = Scan.ScanTypeId, X = 500, Y = 500, LevelId = repository.GetLevels(project.Id.Value)[1].Id.Value };
        repository.SaveScan(upstairs);

        app.TapMarker("S001");
        app.Press("Link");
        // In link mode, target markers are taken off the map, so only scans can be picked.
        Assert.DoesNotContain(app.Markers, m => m.ScanData.IsTarget);
        app.TapMarker("S002");
        Assert.Equal(b.Id, repository.GetLinks(a.Id.Value).Single().EndScanId);
        // Linking ends link mode and keeps S001 selected.
        Assert.Equal(MapMode.EditScan, app.ViewModel<FloorPageViewModel>().CurrentMode);

        app.Press("Link");
        app.Press("Levels");
        var levels = app.OnScreen<LevelListPopup>().Single();
        // While linking, the levels list shows no visible edit button.
        Assert.DoesNotContain(levels.Descendants().OfType<FitImageButton>(), button => button.Image?.File == "edit.png" && button.IsVisible);
        // Row 1 is the level First. Tapping S010 there stores the link and brings the map back to
        // Ground, the level of the selected scan.
        levels.FindByName<ListView>("floorsList").NotifyRowTapped(1, null);
        app.Drain();
        Assert.Equal("First", mapService.ActiveLevel.Name);
        app.TapMarker("S010");
        Assert.Equal(upstairs.Id, repository.GetLinks(a.Id.Value).Last().EndScanId);
        Assert.Equal("Ground", mapService.ActiveLevel.Name);
        // S001 now has a link to another level and is still selected.
        Assert.Equal("scanMultiSelected", app.Icon("S001"));
    });

    [Fact]
    public void Unlink_removes_every_link_of_the_selected_scan() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var a = app.Place("Add scan", 200, 200);
        var b = app.Place("Add scan", 600, 200);
        var c = app.Place("Add scan", 600, 600);
        var mapService = app.Resolve<IMapService>();
        mapService.AddLink(a, b);
        mapService.AddLink(c, a);
        // These links form a triangle with a at the start of one and the end of another. Unlinking
        // a removes both, which leaves b with only b–c.
        mapService.AddLink(b, c);

        app.TapMarker("S001");
        app.Press("Unlink");

        var repository = app.Resolve<IRepository>();
        Assert.Empty(repository.GetLinks(a.Id.Value));
        Assert.Single(repository.GetLinks(b.Id.Value));
    });

    [Fact]
    public void The_labels_toggle_hides_and_shows_the_marker_names() => host.Run(app =>
    {
        app.OpenProject("Ground");
        app.Place("Add scan", 200, 200);
        Assert.All(app.Marker("S001").Descendants().OfType<Label>(), label => Assert.True(label.IsVisible));

        // The toggle shows toggle_on.png while the labels are visible, and toggle_off.png once
        // they are hidden.
        app.Tap("toggle_on.png");
        Assert.All(app.Marker("S001").Descendants().OfType<Label>(), label => Assert.False(label.IsVisible));

        app.Tap("toggle_off.png");
        Assert.All(app.Marker("S001").Descendants().OfType<Label>(), label => Assert.True(label.IsVisible));
    });

    [Fact]
    public void Back_closes_the_popup_then_the_selection_then_the_mode_then_asks_to_exit() => host.Run(app =>
    {
        app.OpenProject("Ground");
        app.Place("Add scan", 200, 200);
        var vm = app.ViewModel<FloorPageViewModel>();
        app.TapMarker("S001");
        app.Press("Rename");

        // Each Back undoes one layer: the popup, then the selection, then the add mode. Only after
        // that does it ask to exit.
        app.Back();
        Assert.Empty(app.OnScreen<EditScanPopup>());
        Assert.NotNull(vm.SelectedScan);
        app.Back();
        Assert.Null(vm.SelectedScan);
        app.Press("Add target");
        app.Back();
        Assert.Equal(MapMode.Default, vm.CurrentMode);
        Assert.Empty(app.Alerts);

        app.Back();
        Assert.Equal("Confirm Exit", app.Alerts.Single().Title);
        // No answer was queued, so the dialog answers false and the page stays.
        Assert.IsType<FloorPage>(app.Page);
    });

    [Fact]
    public void Exit_returns_home_and_clears_the_open_project() => host.Run(app =>
    {
        app.OpenProject("Ground");

        app.Tap("home.png");
        // The first tap asks to exit. With the answer queue empty the alert returns false, so the
        // app stays on the floor page.
        Assert.IsType<FloorPage>(app.Page);
        app.Answer(true);
        app.Tap("home.png");

        Assert.IsType<HomePage>(app.Page);
        // Leaving clears both the open project and the active level.
        Assert.Null(app.Resolve<IProjectService>().Project);
        Assert.Null(app.Resolve<IMapService>().ActiveLevel);
    });

    /// <summary>
    /// Forces one repaint of the links canvas and returns the colour at (x, y), given in the view's
    /// dp.
    /// </summary>
    static SKColor PixelOnLines(AppDriver app, double x, double y)
    {
        var lines = app.Map.Descendants().OfType<SKCanvasView>().Single();
        // Stays transparent if no paint happens, for example while the canvas has no size, so the
        // caller's check then fails.
        var color = SKColors.Transparent;
        void Read(object sender, SKPaintSurfaceEventArgs e)
        {
            using var image = e.Surface.Snapshot();
            using var bitmap = SKBitmap.FromImage(image);
            // Scales dp to surface pixels. Here the surface is the view's size cut to whole
            // pixels, so the factor is close to 1.
            color = bitmap.GetPixel((int)(x * e.Info.Width / lines.Width), (int)(y * e.Info.Height / lines.Height));
        }

        lines.PaintSurface += Read;
        // InvalidateSurface only queues the paint on the UI loop, and the Drain runs it while Read
        // is still subscribed.
        lines.InvalidateSurface();
        app.Drain();
        // Unsubscribes so that later repaints cannot overwrite the captured colour.
        lines.PaintSurface -= Read;
        return color;
    }
}
