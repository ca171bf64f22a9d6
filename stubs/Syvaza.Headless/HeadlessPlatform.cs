// Stand-in for Xamarin.Forms' Android platform (Forms.Init and the renderers' part that the app
// relies on), with no device: a UI loop on the starting thread, the platform services, dialogs
// answered from a queue that only a test fills (cancel when it is empty), Appearing and
// Disappearing on page changes, and every page laid out on a phone's screen.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syvaza.Headless;

/// <summary>The "UI thread": a queue that the host pumps on its own thread (also installed as SynchronizationContext).</summary>
public sealed class UiLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> _queue = new();
    public int ThreadId { get; } = Environment.CurrentManagedThreadId;
    public bool IsUiThread => Environment.CurrentManagedThreadId == ThreadId;
    public bool IsClosed { get; internal set; }
    public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object state) { if (IsUiThread) d(state); else throw new NotSupportedException(); }
    public void Post(Action a) => _queue.Add(a);
    /// <summary>Ends the loop: what is still queued is dropped.</summary>
    public void Close() { IsClosed = true; while (_queue.TryTake(out _)) { } }
    /// <summary>Run queued work until it is empty.</summary>
    public void Drain() { while (!IsClosed && _queue.TryTake(out var a)) a(); }
    /// <summary>Pump the queue until the task completes (or timeout).</summary>
    public void Run(Task task, int timeoutMs = 10000)
    {
        var deadline = Environment.TickCount64 + timeoutMs;
        while (!task.IsCompleted)
        {
            if (Environment.TickCount64 > deadline) throw new TimeoutException("UI task did not complete");
            if (_queue.TryTake(out var a, 10)) a();
        }
        Drain();
        task.GetAwaiter().GetResult();
    }
}

public sealed class HeadlessPlatformServices : IPlatformServices
{
    readonly UiLoop _ui;
    readonly Assembly[] _appAssemblies;
    public HeadlessPlatformServices(UiLoop ui, params Assembly[] appAssemblies) { _ui = ui; _appAssemblies = appAssemblies; }
    public List<Uri> OpenedUris { get; } = new();
    public string RuntimePlatform { get; set; } = Device.Android;
    public bool IsInvokeRequired => !_ui.IsUiThread;
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public void BeginInvokeOnMainThread(Action action) => _ui.Post(action);
    public void StartTimer(TimeSpan interval, Func<bool> callback) =>
        Task.Delay(interval).ContinueWith(_ => _ui.Post(() => { if (callback()) StartTimer(interval, callback); }));
    public void OpenUriAction(Uri uri) => OpenedUris.Add(uri);
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Union(_appAssemblies).ToArray();
    public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    public Color GetNamedColor(string name) => Color.Default;
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
        NamedSize.Title => 24, NamedSize.Header => 28, NamedSize.Subtitle => 18, NamedSize.Caption => 12, _ => 14,
    };
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(100, 20));
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
    public IIsolatedStorageFile GetUserStoreForApplication() => new TempDirStore();
    public Ticker CreateTicker() => new HeadlessTicker(_ui);
    public void QuitApplication() { }

    sealed class HeadlessTicker(UiLoop ui) : Ticker
    {
        Timer _timer;
        protected override void EnableTimer() => _timer = new Timer(_ => ui.Post(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }
}

/// <summary>Needed as soon as a UriImageSource is created (its static ctor creates a cache directory).</summary>
public sealed class TempDirStore : IIsolatedStorageFile
{
    readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xf-headless-store")).FullName;
    string P(string path) => Path.Combine(_root, path);
    public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(P(path)));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(P(path), mode, access));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(P(path), mode, access, share));
}

public sealed class HeadlessDeviceInfo : DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 1920);
    public override Size ScaledScreenSize => new(360, 640);
    public override double ScalingFactor => 3;
}

public sealed class HeadlessSystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>Backs Application.Properties for one run of the host.</summary>
public sealed class InMemoryDeserializer : IDeserializer
{
    public static Dictionary<string, object> Store = new();
    public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(Store));
    public Task SerializePropertiesAsync(IDictionary<string, object> properties) { Store = new(properties); return Task.CompletedTask; }
}

/// <summary>Answers Page.DisplayAlert / DisplayActionSheet from queues that only a test fills; empty means cancel.</summary>
public sealed class HeadlessDialogs
{
    public readonly List<AlertArguments> Alerts = new();
    public readonly List<ActionSheetArguments> Sheets = new();
    public readonly Queue<bool> AlertAnswers = new();
    public readonly Queue<string> SheetAnswers = new();
    public HeadlessDialogs()
    {
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) =>
        { Alerts.Add(a); a.SetResult(AlertAnswers.Count > 0 && AlertAnswers.Dequeue()); });
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) =>
        { Sheets.Add(a); a.SetResult(SheetAnswers.Count > 0 ? SheetAnswers.Dequeue() : a.Cancel); });
    }
}

public static class HeadlessPlatform
{
    public static readonly Rectangle Screen = new(0, 0, 360, 640);
    public static UiLoop Ui { get; private set; }
    public static HeadlessPlatformServices Services { get; private set; }
    public static HeadlessDialogs Dialogs { get; private set; }

    /// <summary>Stands in for Forms.Init(): call on the thread that will be the UI thread, before constructing the Application.</summary>
    public static void Init(params Assembly[] appAssemblies)
    {
        Ui = new UiLoop();
        SynchronizationContext.SetSynchronizationContext(Ui);
        Device.PlatformServices = Services = new HeadlessPlatformServices(Ui, appAssemblies);
        Device.Info = new HeadlessDeviceInfo();
        Device.SetIdiom(TargetIdiom.Phone);
        DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
        DependencyService.Register<IDeserializer, InMemoryDeserializer>();
        Dialogs = new HeadlessDialogs();
    }

    /// <summary>Stands in for LoadApplication: the app sets its MainPage when it starts, and every element entering the tree is "rendered".</summary>
    public static void Start(Application app)
    {
        Ui.IsClosed = false;
        var hooked = new HashSet<NavigationPage>();
        // Raised for every element of an added subtree, so each is rendered on its own.
        app.DescendantAdded += (_, e) => RenderElement(e.Element, hooked);
        app.PropertyChanging += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) app.MainPage?.SendDisappearing(); };
        app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) { Render(app.MainPage, hooked); app.MainPage.SendAppearing(); } };
        app.SendStart();
        Ui.Drain();
    }

    /// <summary>IsPlatformEnabled lets pages show their queued alerts; pages get the screen's bounds; navigation raises Appearing and Disappearing as renderers do.</summary>
    static void Render(Element root, HashSet<NavigationPage> hooked)
    {
        foreach (var e in new[] { root }.Concat(root.Descendants()))
        {
            RenderElement(e, hooked);
        }
    }

    static void RenderElement(Element e, HashSet<NavigationPage> hooked)
    {
        if (e is VisualElement v) v.IsPlatformEnabled = true;
        if (e is Page page && e is not NavigationPage) page.Layout(Screen);
        if (e is Syvaza.UI.Components.CustomImage image) Renderers.Attach(image);
        if (e is NavigationPage np && hooked.Add(np))
        {
            np.Pushed += (_, a) => { np.Navigation.NavigationStack[^2].SendDisappearing(); a.Page.SendAppearing(); };
            np.Popped += (_, a) => { a.Page.SendDisappearing(); np.CurrentPage.SendAppearing(); };
            np.PoppedToRoot += (_, a) => { foreach (var p in ((PoppedToRootEventArgs)a).PoppedPages) p.SendDisappearing(); np.CurrentPage.SendAppearing(); };
        }
    }
}
