/*
 * Test the floor page's level handling and project editing: each test opens a seeded project
 * through the driver, works the Levels popup, the level editor and the settings page by their
 * captions, and checks what is on screen, the active level in the map service and the rows in the
 * repository. The active level and markers come from IMapService while levels and scans come from
 * IRepository, so the checks show both stay in step after each change.
 */
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.UI.Components;
using Syvaza.UI.Pages;
using Syvaza.UI.Popup;
using Xamarin.Forms;
using Xunit;

namespace Syvaza.Tests;

[Collection("App")]
public class LevelTests(Host host)
{
    [Fact]
    public void The_levels_list_shows_the_levels_and_selecting_one_makes_it_active() => host.Run(app =>
    {
        // Opens a project whose levels are Ground then First.
        app.OpenProject("Ground", "First");

        app.Press("Levels");
        var list = app.OnScreen<LevelListPopup>().Single().FindByName<ListView>("floorsList");
        // Each row holds a single label with the level name, and rows follow the levels' order.
        var names = list.TemplatedItems.Select(cell => ((ViewCell)cell).View.Descendants().OfType<Label>().Single().Text);
        Assert.Equal(new[] { "Ground", "First" }, names);

        // Tapping row 1 makes First active and closes the popup.
        list.NotifyRowTapped(1, null);
        app.Drain();
        Assert.Equal("First", app.Resolve<IMapService>().ActiveLevel.Name);
        Assert.Empty(app.OnScreen<LevelListPopup>());
        // A cleared selection changes nothing.
        list.SelectedItem = null;
        app.Drain();
        Assert.Equal("First", app.Resolve<IMapService>().ActiveLevel.Name);

        app.Press("Levels");
        app.Press("Close");
        Assert.Empty(app.OnScreen<LevelListPopup>());
    });

    [Fact]
    public void Add_level_checks_the_name_and_makes_the_new_level_active() => host.Run(app =>
    {
        var project = app.OpenProject("Ground");
        app.Press("Levels");
        app.Press("Add level");
        Assert.Contains(app.OnScreen<Label>(), l => l.Text == "Level settings");

        app.Press("Save");
        Assert.Equal("Level name is required", app.Alerts.Last().Message);
        app.Type("Level name", "Ground");
        app.Press("Save");
        // Ground already exists in the project, so the duplicate-name rule fires.
        Assert.Equal("A Level with the same name exists", app.Alerts.Last().Message);

        app.Photo();
        app.Press("Take photo");
        app.Type("Level name", "First");
        app.Press("Save");

        Assert.Empty(app.OnScreen<EditLevelPopup>());
        Assert.Equal("First", app.Resolve<IMapService>().ActiveLevel.Name);
        Assert.Equal(2, app.Resolve<IRepository>().GetLevels(project.Id.Value).Count);
        // The new level's plan is shown on the map at 800 by 400.
        var plan = app.Map.Descendants().OfType<CustomImage>().Single();
        Assert.Equal(new Size(800, 400), plan.ImageSize);

        app.Press("Levels");
        app.Press("Add level");
        app.Press("Cancel");
        Assert.Empty(app.OnScreen<EditLevelPopup>());
    });

    [Fact]
    public void Edit_level_renames_it_and_changes_the_background_only_while_it_has_no_scans() => host.Run(app =>
    {
        var project = app.OpenProject("Ground", "First");
        app.Press("Levels");
        // EditLevel(0) opens the editor for the first row, Ground.
        app.EditLevel(0);

        Assert.True(app.OnScreen<GradientButton>().First(b => b.Text == "Photo library").IsEnabled);
        app.Photo();
        app.Press("Photo library");
        app.Type("Level name", "Basement");
        app.Press("Save");

        // Saving from the editor returns to the levels list, which stays open.
        Assert.NotEmpty(app.OnScreen<LevelListPopup>());
        var level = app.Resolve<IRepository>().GetLevels(project.Id.Value)[0];
        Assert.Equal("Basement", level.Name);
        // The map's plan now shows the background file stored on the renamed level.
        Assert.Equal(level.Image, ((FileImageSource)app.Map.Descendants().OfType<CustomImage>().Single().Source).File);

        app.Press("Close");
        // Once a scan is placed on Ground, both picture buttons are disabled so its background can
        // no longer change.
        app.Place("Add scan", 100, 100);
        app.Press("Levels");
        app.EditLevel(0);
        Assert.False(app.OnScreen<GradientButton>().First(b => b.Text == "Photo library").IsEnabled);
        Assert.False(app.OnScreen<GradientButton>().First(b => b.Text == "Take photo").IsEnabled);
    });

    [Fact]
    public void Delete_level_removes_it_with_its_scans_refusing_the_last_one() => host.Run(app =>
    {
        var project = app.OpenProject("Ground", "First");
        // Two scans on Ground; a is then linked to a scan saved on First.
        var a = app.Place("Add scan", 100, 100);
        var b = app.Place("Add scan", 300, 100);
        var repository = app.Resolve<IRepository>();
        var first = repository.GetLevels(project.Id.Value)[1];
        var upstairs = new Scan { Name = "S010", Type = Scan.ScanTypeId, LevelId = first.Id.Value };
        repository.SaveScan(upstairs);
        // The link crosses levels, so deleting Ground must also remove a link stored with a scan
        // on First.
        app.Resolve<IMapService>().AddLink(a, upstairs);

        app.Press("Levels");
        app.EditLevel(0);
        app.Press("Delete");

        Assert.NotEmpty(app.OnScreen<LevelListPopup>());
        // Deleting Ground removes its scans and their links, moves the active level to First and
        // leaves that level's scan as the only marker.
        Assert.Equal(new[] { "First" }, repository.GetLevels(project.Id.Value).Select(l => l.Name));
        Assert.Null(repository.GetScan(b.Id.Value));
        Assert.Empty(repository.GetLinks(upstairs.Id.Value));
        Assert.Equal("First", app.Resolve<IMapService>().ActiveLevel.Name);
        Assert.Equal(new[] { "S010" }, app.Markers.Select(m => m.ScanData.Name));

        // First is now the only level, so its delete is refused with a message and nothing is
        // removed.
        app.EditLevel(0);
        app.Press("Delete");
        Assert.Equal("You cannot delete the last level in project.", app.Alerts.Last().Message);
        Assert.Single(repository.GetLevels(project.Id.Value));
    });

    [Fact]
    public void Edit_project_checks_the_fields_and_saves_back_to_the_floor_page() => host.Run(app =>
    {
        // A second project, Annex, is seeded so that renaming to it clashes.
        app.Seed("Annex");
        var project = app.OpenProject("Ground");

        app.Tap("settings.png");
        Assert.IsType<EditProjectPage>(app.Page);
        // Cancel without edits returns straight away with no warning.
        app.Press("Cancel");
        Assert.IsType<FloorPage>(app.Page);
        Assert.Empty(app.Alerts);

        app.Tap("settings.png");
        app.Type("Project name", "Annex");
        app.Press("Save");
        Assert.Equal("A Project with the same name exists", app.Alerts.Last().Message);
        // After an edit, Cancel warns and stays on the settings page.
        app.Press("Cancel");
        Assert.Equal("Warning", app.Alerts.Last().Title);
        Assert.IsType<EditProjectPage>(app.Page);

        app.Type("Project name", "Hall");
        app.Type("Scan name prefix", "R");
        app.Press("Save");
        Assert.IsType<FloorPage>(app.Page);
        Assert.Equal("R", app.Resolve<IRepository>().GetProject(project.Id.Value).Prefix);
        // The new prefix takes effect at once: the next placed scan is named R001.
        Assert.Equal("R001", app.Place("Add scan", 100, 100).Name);
    });
}
