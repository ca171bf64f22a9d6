using Autofac;
using Autofac.Core;
using Plugin.InAppBilling;
using Syvaza.Data;
using Syvaza.Headless;
using Syvaza.Services;
using Syvaza.UI.Components;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Syvaza.Tests;

/// <summary>
/// Starts the real App on the headless host in a data folder of its own and acts on it as a user
/// does: presses the buttons on screen, answers dialogs and goes back.
/// </summary>
public sealed class AppDriver
{
    public App App { get; private set; }
    public string DataDir { get; }

    public AppDriver()
    {
        DataDir = Directory.CreateTempSubdirectory("syvaza-test").FullName;
        Environment.SetEnvironmentVariable("SYVAZA_DATA", DataDir);
        Environment.SetEnvironmentVariable("SYVAZA_PHOTO", null);
        CrossInAppBilling.Current.OwnedProducts.Clear();
        CrossInAppBilling.Current.NextError = null;
        HeadlessPlatform.Dialogs.Alerts.Clear();
        HeadlessPlatform.Dialogs.Sheets.Clear();
        HeadlessPlatform.Dialogs.AlertAnswers.Clear();
        HeadlessPlatform.Dialogs.SheetAnswers.Clear();
    }

    /// <summary>What the start does: the App with no platform module, on the headless host.</summary>
    public AppDriver Start()
    {
        App = new App(new IModule[0]);
        // The apps of earlier tests, no longer current, are only weakly subscribed to the
        // messages; collect them.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        HeadlessPlatform.Start(App);
        return this;
    }

    public Page Page => ((NavigationPage)App.MainPage).CurrentPage;

    public T ViewModel<T>() => (T)Page.BindingContext;

    public T Resolve<T>() => App.Container.Resolve<T>();

    public IEnumerable<T> OnScreen<T>() where T : Element => Page.Descendants().OfType<T>().Where(e => e is not VisualElement v || IsShown(v));

    public T Named<T>(string name) where T : Element => Page.FindByName<T>(name);

    public List<AlertArguments> Alerts => HeadlessPlatform.Dialogs.Alerts;

    public void Drain() => HeadlessPlatform.Ui.Drain();

    /// <summary>Pumps the UI loop until work running off it has brought the condition about.</summary>
    public void WaitFor(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(10);
            Drain();
        }
    }

    /// <summary>Presses the text button with that text.</summary>
    public void Press(string text)
    {
        var button = OnScreen<Button>().First(b => b.Text == text);
        ((IButtonController)button).SendClicked();
        Drain();
    }

    /// <summary>Taps the image button showing that picture.</summary>
    public void Tap(string image, Element within = null)
    {
        var buttons = within == null ? OnScreen<FitImageButton>() : within.Descendants().OfType<FitImageButton>();
        Renderers.Tap(buttons.First(b => b.Image?.File == image));
        Drain();
    }

    /// <summary>Queues the answers to the next alerts: true accepts.</summary>
    public void Answer(params bool[] answers)
    {
        foreach (var answer in answers)
        {
            HeadlessPlatform.Dialogs.AlertAnswers.Enqueue(answer);
        }
    }

    public void AnswerSheet(string button) => HeadlessPlatform.Dialogs.SheetAnswers.Enqueue(button);

    public void Back()
    {
        App.MainPage.SendBackButtonPressed();
        Drain();
    }

    /// <summary>Types into the captioned entry with that description.</summary>
    public void Type(string description, string text)
    {
        OnScreen<EditableBlue>().First(e => e.Description == description).Caption = text;
        Drain();
    }

    /// <summary>Stores a project with its levels, as an earlier run of the app would have.</summary>
    public Project Seed(string name, params string[] levels)
    {
        var repository = App == null ? new DatabaseRepository() : Resolve<IRepository>();
        var project = new Project { Name = name, Prefix = "S", Start = "001", Date = "01-02-24" };
        repository.SaveProject(project);
        foreach (var level in levels)
        {
            repository.SaveLevel(new Level { Name = level, ProjectId = project.Id.Value, Image = "$defaultBackground$" });
        }

        return project;
    }

    /// <summary>Starts with a stored project of those levels and opens it from the home page.</summary>
    public Project OpenProject(params string[] levels)
    {
        var project = Seed("Hall", levels);
        Start();
        var list = Named<ListView>("projectsList");
        list.NotifyRowTapped(list.ItemsSource.Cast<ProjectListItem>().ToList().FindIndex(item => item.Project.Id == project.Id), null);
        Drain();
        return project;
    }

    public Map Map => Named<Map>("map");

    public List<ScanMarker> Markers => Map.Descendants().OfType<ScanMarker>().ToList();

    public ScanMarker Marker(string name) => Markers.Single(m => m.ScanData.Name == name);

    /// <summary>A touch on the plan at a point in plan pixels.</summary>
    public void TouchPlan(double x, double y)
    {
        var marker = Map.ConvertDBCoordinateToMarker(new Point(x, y));
        Renderers.Touch(Map.Descendants().OfType<CustomImage>().Single(), new Point(marker.X + ScanMarker.ButtonWidth / 2.0, marker.Y + ScanMarker.ImageHeight));
        Drain();
    }

    /// <summary>The picture the marker of that scan shows.</summary>
    public string Icon(string name) => ((FileImageSource)Marker(name).Descendants().OfType<Image>().First().Source).File;

    /// <summary>Makes the camera and photo library return a copy of plan.png, an 800x400 picture.</summary>
    public string Photo()
    {
        var photo = Path.Combine(DataDir, "plan.png");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "plan.png"), photo, true);
        Environment.SetEnvironmentVariable("SYVAZA_PHOTO", photo);
        return photo;
    }

    /// <summary>Taps the edit button of a row of the open levels list.</summary>
    public void EditLevel(int row)
    {
        var list = OnScreen<LevelListPopup>().Single().FindByName<ListView>("floorsList");
        Tap("edit.png", ((ViewCell)list.TemplatedItems[row]).View);
    }

    public void TapMarker(string name)
    {
        var marker = Marker(name);
        ((TapGestureRecognizer)marker.GestureRecognizers.Single(g => g is TapGestureRecognizer)).SendTapped(marker);
        Drain();
    }

    /// <summary>Places a scan or target through the menu, as the user does.</summary>
    public Scan Place(string mode, double x, double y)
    {
        Press(mode);
        TouchPlan(x, y);
        return Resolve<IMapService>().ScanList.OrderBy(s => s.Id).Last();
    }

    static bool IsShown(VisualElement element)
    {
        for (Element e = element; e != null; e = e.Parent)
        {
            if (e is VisualElement v && !v.IsVisible)
            {
                return false;
            }
        }

        return true;
    }
}
