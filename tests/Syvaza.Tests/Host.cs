using System.Collections.Concurrent;
using Syvaza.Headless;
using Xunit;

namespace Syvaza.Tests;

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<Host>
{
}

/// <summary>
/// Forms' platform is static, so it is set up once, on one thread that stays the UI thread; each
/// test runs on that thread with an App of its own.
/// </summary>
public sealed class Host
{
    readonly BlockingCollection<Action> work = new();

    public Host()
    {
        var ready = new ManualResetEventSlim();
        new Thread(() =>
        {
            HeadlessPlatform.Init(typeof(App).Assembly, typeof(HeadlessSQLite).Assembly);
            ready.Set();
            foreach (var action in work.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true }.Start();
        ready.Wait();
    }

    public void Run(Action<AppDriver> test)
    {
        var done = new TaskCompletionSource();
        work.Add(() =>
        {
            try
            {
                test(new AppDriver());
                done.SetResult();
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        });
        done.Task.GetAwaiter().GetResult();
    }
}
