using Syvaza.Data;
using Syvaza.Headless;
using Syvaza.Services;
using Syvaza.UI.Pages;
using Xamarin.Forms;
using Xunit;

namespace Syvaza.Tests;

[Collection("App")]
public class HomeTests(Host host)
{
    [Fact]
    public void Start_shows_the_home_page_listing_projects_newest_first() => host.Run(app =>
    {
        var repository = new DatabaseRepository();
        repository.SaveProject(new Project { Name = "Old", Prefix = "S", Start = "1", Date = "31-01-24" });
        repository.SaveProject(new Project { Name = "New", Prefix = "S", Start = "1", Date = "01-02-24" });
        app.Start();

        Assert.IsType<NavigationPage>(app.App.MainPage);
        Assert.IsType<HomePage>(app.Page);
        var rows = app.Named<ListView>("projectsList").TemplatedItems
            .Select(cell => string.Join(" ", ((ViewCell)cell).View.Descendants().OfType<Label>().Select(l => l.Text)));
        Assert.Equal(new[] { "New 01-02-24", "Old 31-01-24" }, rows);
    });

    [Fact]
    public void Add_project_checks_the_fields_then_saves_it_with_its_first_level() => host.Run(app =>
    {
        app.Start();
        app.Press("Add project");
        Assert.IsType<NewProjectPage>(app.Page);

        app.Press("Next");
        Assert.Equal("Project name is required", app.Alerts.Last().Message);
        app.Type("Project name", "Hall");
        app.Type("Scan name prefix", "S");
        app.Type("Scan number start", "x1");
        app.Press("Next");
        Assert.Equal("Scan number start is not valid", app.Alerts.Last().Message);
        Assert.True(app.OnScreen<Syvaza.UI.Components.EditableBlue>().Single(e => e.Description == "Scan number start").IsSelected);

        app.Type("Scan number start", "001");
        app.Press("Next");
        Assert.IsType<EditLevelPage>(app.Page);
        Assert.Contains(app.OnScreen<Label>(), l => l.Text == "Project set-up - default level");

        app.Press("Next");
        Assert.Equal("Level name is required", app.Alerts.Last().Message);
        var photo = Path.Combine(app.DataDir, "plan.png");
        File.WriteAllBytes(photo, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "plan.png")));
        Environment.SetEnvironmentVariable("SYVAZA_PHOTO", photo);
        app.Press("Photo library");
        app.Type("Level name", "Ground");
        app.Press("Next");

        Assert.IsType<FloorPage>(app.Page);
        var project = app.Resolve<IRepository>().GetProjects().Single();
        Assert.Equal(("Hall", "S", "001"), (project.Name, project.Prefix, project.Start));
        var level = app.Resolve<IRepository>().GetLevels(project.Id.Value).Single();
        Assert.Equal("Ground", level.Name);
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(level.Image));
    });
}
