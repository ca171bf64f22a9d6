// The start on this machine: what MainActivity does on Android (platform init, then
// LoadApplication(new App(modules))) on the headless host; it prints the home page and ends.
using Autofac.Core;
using Syvaza;
using Syvaza.Headless;
using Xamarin.Forms;

HeadlessPlatform.Init(typeof(App).Assembly, typeof(HeadlessSQLite).Assembly);
var app = new App(new IModule[0]);
HeadlessPlatform.Start(app);

var page = ((NavigationPage)app.MainPage).CurrentPage;
Console.WriteLine(page.GetType().Name + ": Projects");
var projects = page.FindByName<ListView>("projectsList");
if (projects.TemplatedItems.Count == 0)
{
    Console.WriteLine("  (none)");
}


for (var i = 0; i < projects.TemplatedItems.Count; i++)
{
    var labels = ((ViewCell)projects.TemplatedItems[i]).View.Descendants().OfType<Label>();
    Console.WriteLine("  " + string.Join("  ", labels.Select(l => l.Text)));
}
