/*
 * Drive the home page through the headless app: each test is handed to Host.Run, which runs it on
 * the shared UI thread with a fresh AppDriver, seeds data, starts the app and acts by button
 * captions, typed field descriptions and taps. Results are checked both on screen (current page,
 * alerts, list rows) and in the repository resolved from the app, so each test covers the path
 * from a UI action down to storage.
 */
using Syvaza.Data;
using Syvaza.Headless;
using Syvaza.Services;
using Syvaza.UI.Pages;
using Xamarin.Forms;
using Xunit;

namespace Syvaza.Tests;

/// <summary>
/// Tests in the shared "App" collection use the one Host and run one after another instead of in
/// parallel.
/// </summary>
[Collection("App")]
public class HomeTests(Host host)
{
    [Fact]
    public void Start_shows_the_home_page_listing_projects_newest_first() => host.Run(app =>
    {
        // Saved straight through a new repository before Start, so the list is filled from storage
        // and not from the UI.
        var repository = new DatabaseRepository();
        repository.SaveProject(new Project { Name = "Old", Prefix = "S", Start = "1", Date = "31-01-24" });
        repository.SaveProject(new Project { Name = "New", Prefix = "S", Start = "1", Date = "01-02-24" });
        app.Start();

        Assert.IsType<NavigationPage>(app.App.MainPage);
        Assert.IsType<HomePage>(app.Page);
        // Each row's text is its labels' texts joined by a space: the name, then the Date value.
        var rows = app.Named<ListView>("projectsList").TemplatedItems
            .Select(cell => string.Join(" ", ((ViewCell)cell).View.Descendants().OfType<Label>().Select(l => l.Text)));
        // The project saved second is listed first even though its Date value is smaller as plain
        // text, so the order is not a string sort of that field.
        Assert.Equal(new[] { "New 01-02-24", "Old 31-01-24" }, rows);
    });

    [Fact]
    public void Add_project_checks_the_fields_then_saves_it_with_its_first_level() => host.Run(app =>
    {
        app.Start();
        app.Press("Add project");
        Assert.IsType<NewProjectPage>(app.Page);

        // Next on the empty form stops at the missing project name.
        app.Press("Next");
        Assert.Equal("Project name is required", app.Alerts.Last().Message);
        app.Type("Project name", "Hall");
        app.Type("Scan name prefix", "S");
        // "x1" is not a number, so the start check fails and its field is left selected for
        // correction.
        app.Type("Scan number start", "x1");
        app.Press("Next");
        Assert.Equal("Scan number start is not valid", app.Alerts.Last().Message);
        Assert.True(app.OnScreen<Syvaza.UI.Components.EditableBlue>().Single(e => e.Description == "Scan number start").IsSelected);

        // Leading zeros are kept: the saved Start is "001", not 1.
        app.Type("Scan number start", "001");
        app.Press("Next");
        Assert.IsType<EditLevelPage>(app.Page);
        Assert.Contains(app.OnScreen<Label>(), l => l.Text == "Project set-up - default level");

        app.Press("Next");
        Assert.Equal("Level name is required", app.Alerts.Last().Message);
        // The photo's path is kept so its bytes can be compared with the image stored on the new
        // level.
        var photo = app.Photo();
        app.Press("Photo library");
        app.Type("Level name", "Ground");
        app.Press("Next");

        Assert.IsType<FloorPage>(app.Page);
        // The project and its level are written once the level step succeeds and the floor page
        // opens.
        var project = app.Resolve<IRepository>().GetProjects().Single();
        Assert.Equal(("Hall", "S", "001"), (project.Name, project.Prefix, project.Start));
        var level = app.Resolve<IRepository>().GetLevels(project.Id.Value).Single();
        Assert.Equal("Ground", level.Name);
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(level.Image));
    });

    [Fact]
    public void Help_opens_the_support_address() => host.Run(app =>
    {
        app.Start();
        app.Press("Help");
        Assert.Equal("https://support.example/kb/mobile/", HeadlessPlatform.Services.OpenedUris.Last().ToString());
    });

    [Fact]
    public void Delete_asks_first_then_removes_the_project_with_all_it_holds() => host.Run(app =>
    {
        // Seed creates project Hall with a single level, Ground.
        var project = app.Seed("Hall", "Ground");
        app.Start();
        var repository = app.Resolve<IRepository>();
        var level = repository.GetLevels(project.Id.Value).Single();
        var scan = new Scan { Name = "S001", Type = Scan.ScanTypeId, LevelId = level.Id.Value };
        var other = new Scan { Name = "S002", Type = Scan.ScanTypeId, LevelId = level.Id.Value };
        repository.SaveScan(scan);
        repository.SaveScan(other);
        // A link between the two scans, so the delete must also reach links.
        repository.SaveLink(new Link { StartScanId = scan.Id.Value, EndScanId = other.Id.Value });
        var list = app.Named<ListView>("projectsList");

        // The first tap only raises the Delete confirmation; the project is still stored
        // afterwards.
        app.Tap("delete_project.png", ((ViewCell)list.TemplatedItems[0]).View);
        Assert.Equal("Delete", app.Alerts.Last().Title);
        Assert.Single(repository.GetProjects());

        // With a yes answer set, the delete is tapped again and this time goes through.
        app.Answer(true);
        app.Tap("delete_project.png", ((ViewCell)list.TemplatedItems[0]).View);
        Assert.Empty(repository.GetProjects());
        Assert.Empty(repository.GetLevels(project.Id.Value));
        Assert.Null(repository.GetScan(scan.Id.Value));
        // Checking links from the end scan shows links are removed whichever scan they start at.
        Assert.Empty(repository.GetLinks(other.Id.Value));
        Assert.Empty(list.TemplatedItems);
    });

    [Fact]
    public void Selecting_a_project_opens_its_floor_page_on_the_first_level() => host.Run(app =>
    {
        app.Seed("Hall", "Ground", "First");
        app.Start();

        // Taps row 0 in code; Drain lets the queued navigation finish before the checks.
        app.Named<ListView>("projectsList").NotifyRowTapped(0, null);
        app.Drain();

        Assert.IsType<FloorPage>(app.Page);
        Assert.Equal("Hall", app.Resolve<IProjectService>().Project.Name);
        // Opening a project makes its first level active: Ground, not First.
        Assert.Equal("Ground", app.Resolve<IMapService>().ActiveLevel.Name);
    });

    [Fact]
    public void Back_on_the_home_page_closes_the_app() => host.Run(app =>
    {
        app.Start();
        // Back on the root page closes the platform UI instead of popping a page.
        app.Back();
        Assert.True(HeadlessPlatform.Ui.IsClosed);
    });

    [Fact]
    public void Leaving_the_wizard_asks_only_when_something_was_typed() => host.Run(app =>
    {
        app.Start();
        app.Press("Add project");
        // Cancel on an untouched form leaves without any warning.
        app.Press("Cancel");
        Assert.IsType<HomePage>(app.Page);
        Assert.Empty(app.Alerts);

        app.Press("Add project");
        app.Type("Project name", "Hall");
        app.Press("Cancel");
        Assert.Equal("Warning", app.Alerts.Last().Title);
        Assert.IsType<NewProjectPage>(app.Page);
        // With the warning accepted, Cancel is pressed again and now leaves the wizard.
        app.Answer(true);
        app.Press("Cancel");
        Assert.IsType<HomePage>(app.Page);

        app.Press("Add project");
        app.Type("Project name", "Hall");
        app.Type("Scan name prefix", "S");
        app.Type("Scan number start", "1");
        app.Press("Next");
        // Previous from the level step returns to the form without saving the project.
        app.Press("Previous");
        Assert.IsType<NewProjectPage>(app.Page);
        Assert.Empty(app.Resolve<IRepository>().GetProjects());
    });
}
