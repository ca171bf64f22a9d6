/*
 * Tests the share button through a headless app host: buying the share feature with the in-app
 * billing plugin, restoring a purchase, and the zip that sharing produces. Each test presets an
 * action sheet answer, taps the share icon, then checks alerts, the "IsBought" app property and
 * the shared file path, and checks that no activity indicator is left on screen.
 */
using System.IO.Compression;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using SkiaSharp;
using Syvaza.Data;
using Syvaza.Headless;
using Syvaza.Services;
using Xamarin.Forms;
using Xunit;

namespace Syvaza.Tests;

[Collection("App")]
public class ShareTests(Host host)
{
    const string ProductId = "com.fensavo.syvaza.inapp";

    /// <summary>
    /// Returns false when the property was never set.
    /// </summary>
    static bool IsBought(AppDriver app) => app.App.Properties.TryGetValue("IsBought", out var bought) && (bool)bought;

    [Fact]
    public void Share_when_bought_zips_the_maps_and_csv_files_for_the_share_sheet() => host.Run(app =>
    {
        app.OpenProject("Ground");
        var a = app.Place("Add scan", 200, 300);
        var b = app.Place("Add scan", 900, 300);
        app.Place("Add target", 400, 800);
        app.Resolve<IMapService>().AddLink(a, b);
        // With the product already owned, answering YES succeeds, so the second tap below shares
        // instead of offering a purchase.
        CrossInAppBilling.Current.OwnedProducts.Add(ProductId);
        app.AnswerSheet("YES");
        app.Tap("share.png");
        Assert.Equal("Item purchased", app.Alerts.Last().Message);
        Assert.True(IsBought(app));

        var zipPath = Path.Combine(app.DataDir, "Syvaza", "Share", "SyvazaShare.zip");
        app.Tap("share.png");
        app.WaitFor(() => HeadlessFileService.SharedFile == zipPath);
        Assert.Empty(app.OnScreen<ActivityIndicator>());

        using var zip = ZipFile.OpenRead(zipPath);
        // Entries are sorted ordinally so the check does not depend on the order of entries in the
        // zip.
        Assert.Equal(new[] { "Background_Ground.png", "Scans.csv", "Scans_Map-Ground.png", "Targets.csv", "Targets_Map-Ground.png" },
                     zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
        string Text(string name) => new StreamReader(zip.GetEntry(name).Open()).ReadToEnd();
        // The link from AddLink(a, b) shows in both rows: S001 lists (S002) and S002 lists (S001).
        Assert.Contains($"{a.Id},S001,(S002),200,300,Ground,", Text("Scans.csv"));
        Assert.Contains($"{b.Id},S002,(S001),900,300,Ground,", Text("Scans.csv"));
        Assert.Contains(",T001,400,800,Ground,", Text("Targets.csv"));
        using var map = SKBitmap.Decode(zip.GetEntry("Scans_Map-Ground.png").Open());
        Assert.Equal((1600, 1200), (map.Width, map.Height));
    });

    [Fact]
    public void Share_when_not_bought_runs_the_purchase_flow_unpaid_or_failing() => host.Run(app =>
    {
        app.OpenProject("Ground");
        // The path is kept so the test can later show that no unpaid or failing purchase shared a
        // file.
        var shared = HeadlessFileService.SharedFile;

        app.Tap("share.png");
        Assert.Equal("Purchase the share project function for " + InAppBillingImplementation.Price + "?", HeadlessPlatform.Dialogs.Sheets.Last().Title);
        Assert.Empty(app.Alerts);

        // Answering YES while the store owns nothing gives "Did not purchase".
        app.AnswerSheet("YES");
        app.Tap("share.png");
        Assert.Equal("Did not purchase", app.Alerts.Last().Message);

        // The next purchase fails, and the alert shows the error's enum name.
        CrossInAppBilling.Current.NextError = PurchaseError.ItemUnavailable;
        app.Tap("share.png");
        Assert.Equal("ItemUnavailable", app.Alerts.Last().Message);

        Assert.False(IsBought(app));
        Assert.Equal(shared, HeadlessFileService.SharedFile);
        Assert.Empty(app.OnScreen<ActivityIndicator>());
    });

    [Fact]
    public void Restore_marks_the_app_bought_only_when_the_store_has_the_purchase() => host.Run(app =>
    {
        app.OpenProject("Ground");

        app.AnswerSheet("Restore");
        app.Tap("share.png");
        // Restore fails while the store has no owned product.
        Assert.Equal("Restoring failed", app.Alerts.Last().Message);
        Assert.False(IsBought(app));

        CrossInAppBilling.Current.OwnedProducts.Add(ProductId);
        app.AnswerSheet("Restore");
        app.Tap("share.png");
        Assert.True(IsBought(app));
        Assert.Empty(app.OnScreen<ActivityIndicator>());
    });
}
