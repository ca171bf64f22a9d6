/*
 * Exports a project for sharing. For each level it draws scan and target markers, with names and
 * link lines, onto two copies of the level image, then saves those maps and the plain background
 * as PNG files. It also writes a scans CSV and a targets CSV, zips every file and opens the
 * platform share dialog. Share runs the per-level map work and both CSV builds in parallel, then
 * collects the paths in level order followed by the two CSVs. The zip path is kept in resultPath,
 * which Show reads, so Show only has something to share after Share has set it.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Syvaza.Data;
using Syvaza.Services;
using Syvaza.Services.Interfaces;
using Xamarin.Forms;

namespace Syvaza.SaveFile
{
    public class ShareManager : IShareManager
    {
        /// <summary>
        /// Path of the zip from the last Share, or null before any Share. Show passes it to the
        /// share dialog.
        /// </summary>
        string resultPath;

        readonly SKBitmap saveBitmap;
        public IRepository repository;

        readonly INavigationService navigationService;

        public ShareManager(IRepository repository, INavigationService navigationService)
        {
            this.repository = repository;
            this.navigationService = navigationService;
        }

        public async Task Share(Project p, Action completionHandler)
        {
            var fileService = DependencyService.Get<IFileService>();
            fileService.CleanShareRoot();
            var scans = new List<Scan>();
            var targets = new List<Scan>();

            List<string> arr = new List<string>();
            var mapTasks = new List<Task<List<string>>>();
            // Project and level Ids are nullable, and .Value throws when one is unset, so only
            // stored records can be exported.
            foreach (var level in repository.GetLevels(p.Id.Value))
            {
                // Each level's maps are drawn on the thread pool at once, while the scan and
                // target lists are read here on the calling thread.
                mapTasks.Add(Task.Run(() => CreateMapAsync(level)));
                scans.AddRange(repository.GetScans(level.Id.Value, Scan.ScanTypeId));
                targets.AddRange(repository.GetScans(level.Id.Value, Scan.TargetTypeId));
            }
            var scansCsvTask = Task.Run(() => DependencyService.Get<IFileService>().CreateCSV(arr.Count, GetInfo(scans, true), "Scans"));
            var targetsCsvTask = Task.Run(() => DependencyService.Get<IFileService>().CreateCSV(arr.Count, GetInfo(targets), "Targets"));

            await Task.WhenAll(new List<Task>(mapTasks) { scansCsvTask, targetsCsvTask });

            // The tasks are awaited in list order, so for each level the paths run scans map,
            // targets map, background, and the two CSVs come last.
            foreach (var task in mapTasks)
            {
                arr.AddRange(await task);
            }
            arr.Add(await scansCsvTask);
            arr.Add(await targetsCsvTask);

            // The zip is built off the calling thread, and its path is kept for Show.
            resultPath = await Task.Run(() => DependencyService.Get<IFileService>().ZipFile(arr));
            // The handler runs once here after zipping, before the share sheet opens; Show gets
            // none, so it cannot run again.
            completionHandler();

            await Show(null);
        }

        (SKBitmap, SKCanvas) GetBitmap(string path)
        {
            // Returns an upright bitmap and a canvas that draws on it. If the file does not exist,
            // the embedded background image is used instead.
            if (!System.IO.File.Exists(path))
            {
                var bitmap = GetAssemblyBitmap("Syvaza.mapBackground.png");
                return (bitmap, new SKCanvas(bitmap));
            }

            // The orientation is read from the codec and then applied by hand below to the
            // separately decoded bitmap.
            SKEncodedOrigin orientation;
            using (var codec = SKCodec.Create(path))
            {
                orientation = codec.EncodedOrigin;
            }
            var bm = SKBitmap.Decode(path);

            switch (orientation)
            {
                // A 180 degree turn keeps the size. A copy is drawn rotated about the centre over
                // the original, and the rotation is then undone so the returned canvas uses plain
                // coordinates.
                case SKEncodedOrigin.BottomRight:
                    var canvas = new SKCanvas(bm);
                    canvas.RotateDegrees(180, bm.Width / 2, bm.Height / 2);
                    canvas.DrawBitmap(bm.Copy(), 0, 0);
                    canvas.RotateDegrees(180, bm.Width / 2, bm.Height / 2);
                    return (bm, canvas);
                case SKEncodedOrigin.RightTop:
                    // Width and height swap, so a 4000x3000 photo gives a 3000x4000 bitmap. With
                    // the translate and the clockwise turn, source (0,0) lands at (3000,0) and
                    // (4000,3000) lands at (0,4000). Both steps are then undone.
                    var rotated90 = new SKBitmap(bm.Height, bm.Width);
                    var canvas90 = new SKCanvas(rotated90);
                    canvas90.Translate(rotated90.Width, 0);
                    canvas90.RotateDegrees(90);
                    canvas90.DrawBitmap(bm, 0, 0);
                    canvas90.RotateDegrees(-90);
                    canvas90.Translate(-rotated90.Width, 0);
                    return (rotated90, canvas90);
                case SKEncodedOrigin.LeftBottom:
                    var rotated270 = new SKBitmap(bm.Height, bm.Width);
                    var canvas270 = new SKCanvas(rotated270);
                    // A 270 degree turn maps (x,y) to (y, newHeight - x), so source (0,0) lands at
                    // the bottom-left corner. The transform is undone afterwards.
                    canvas270.Translate(0, rotated270.Height);
                    canvas270.RotateDegrees(270);
                    canvas270.DrawBitmap(bm, 0, 0);
                    canvas270.RotateDegrees(-270);
                    canvas270.Translate(0, -rotated270.Height);
                    return (rotated270, canvas270);
            }
            // Every other orientation, including the normal one, is returned as decoded.
            return (bm, new SKCanvas(bm));
        }

        /// <summary>
        /// Returns an empty list for a level with no image. Otherwise it returns the paths of the
        /// saved scans map, targets map and background, in that order.
        /// </summary>
        async Task<List<string>> CreateMapAsync(Level level)
        {
            var res = new List<string>();
            if (level.Image == null)
            {
                return res;
            }
            var imageSource = DependencyService.Get<IFileService>().GetFullPath(level.Image);
            (SKBitmap bitmapScans, SKCanvas canvasScans) = GetBitmap(imageSource);
            (SKBitmap bitmapTargets, SKCanvas canvasTargets) = GetBitmap(imageSource);

            // Markers are 1/25 of the map width, with the icon's aspect kept, using integer
            // division. For example, a 2500 px map gives 100 px wide markers, and a 64x80 icon
            // then becomes 125 px high.
            var icon = GetAssemblyBitmap("Syvaza.scan.png");
            var markerWidth = bitmapScans.Width / 25;
            var scanMarkerHeight = markerWidth * icon.Height / icon.Width;
            var scanIcon = icon.Resize(new SKImageInfo(markerWidth, scanMarkerHeight, icon.Info.ColorType, icon.Info.AlphaType, icon.Info.ColorSpace), SKFilterQuality.High);

            icon = GetAssemblyBitmap("Syvaza.scanMulti.png");
            markerWidth = bitmapScans.Width / 25;
            // The multi icon reuses the scan icon height, so it is scaled to the same box even
            // if its own aspect differs.
            var scanMultiIcon = icon.Resize(new SKImageInfo(markerWidth, scanMarkerHeight, icon.Info.ColorType, icon.Info.AlphaType, icon.Info.ColorSpace), SKFilterQuality.High);

            icon = GetAssemblyBitmap("Syvaza.target.png");
            markerWidth = bitmapTargets.Width / 25;
            var targetMarkerHeight = markerWidth * icon.Height / icon.Width;
            var targetIcon = icon.Resize(new SKImageInfo(markerWidth, targetMarkerHeight, icon.Info.ColorType, icon.Info.AlphaType, icon.Info.ColorSpace), SKFilterQuality.High);

            // Each returned item is drawn on the scans canvas if IsScan is true, and on the
            // targets canvas otherwise.
            var scans = repository.GetScans(level.Id.Value, null);
            foreach (var item in scans)
            {
                SKCanvas canvas = item.IsScan ? canvasScans : canvasTargets;
                var markerHeight = item.IsScan ? scanMarkerHeight : targetMarkerHeight;
                using (var textPaint = new SKPaint())
                {
                    // The text size is 1/30 of the map height. The name is centred on X with its
                    // baseline one text size below Y, under the point, while the icon sits above
                    // the point.
                    textPaint.TextSize = (bitmapScans.Height / 30);
                    textPaint.IsAntialias = true;
                    textPaint.IsStroke = false;
                    textPaint.TextAlign = SKTextAlign.Center;
                    if (item.Name!=null)
                    {
                        canvas.DrawText(item.Name, item.X, item.Y + textPaint.TextSize, textPaint);
                    }
                }
                // linkedIds stops the same link from being handled twice for this item if GetLinks
                // repeats it.
                var linkedIds = new List<int>();
                bool multi = false;
                foreach (var link in repository.GetLinks(item.Id.Value))
                {
                    if (!linkedIds.Contains(link.Id.Value))
                    {
                        linkedIds.Add(link.Id.Value);
                        Scan start = scans.FirstOrDefault(m => m.Id == link.StartScanId);
                        Scan end = scans.FirstOrDefault(m => m.Id == link.EndScanId);
                        // A link whose other end is not among this level's scans draws no line. If
                        // the current item is one of its ends, the item gets the multi icon;
                        // otherwise the link is ignored.
                        if (start == null || end == null)
                        {
                            if (start?.Id != item.Id && end?.Id != item.Id)
                            {
                                continue;
                            }

                            multi = true;
                            continue;
                        }

                        // Line ends sit at icon mid-height, because icons are drawn above the
                        // point at (X - markerWidth/2, Y - markerHeight).
                        var startPoint = new Point(start.X, start.Y - markerHeight / 2);
                        var endPoint = new Point(end.X, end.Y - markerHeight / 2);
                        double distance = Math.Sqrt(Math.Pow(startPoint.X - endPoint.X, 2) + Math.Pow(startPoint.Y - endPoint.Y, 2));
                        // Each end is trimmed by 0.6 of the icon height. Two points at the same
                        // place have no line between them.
                        if (distance == 0)
                            continue;
                        // The trim always uses the scan marker height, even on the targets canvas.
                        // With a distance of 300 and a height of 100, coef is 0.2, so the line
                        // starts 60 px after the start and stops 60 px before the end.
                        double coef = scanMarkerHeight * 0.6 / distance;
                        var p1 = new Point(((endPoint.X - startPoint.X) * coef) + startPoint.X, ((endPoint.Y - startPoint.Y) * coef) + startPoint.Y);
                        var p2 = new Point(((startPoint.X - endPoint.X) * coef) + endPoint.X, ((startPoint.Y - endPoint.Y) * coef) + endPoint.Y);
                        // The end points are cut to whole pixels.
                        var sp1 = new SKPoint((int)p1.X, (int)p1.Y);
                        var sp2 = new SKPoint((int)p2.X, (int)p2.Y);
                        canvas.DrawLine(sp1, sp2, new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(171, 93, 158), StrokeWidth = 8, StrokeCap = SKStrokeCap.Round });
                    }
                }
                // The icon is drawn after the name and the lines, so it covers their ends.
                // markerWidth here holds the last value computed, which comes from the targets
                // bitmap; both bitmaps come from the same image.
                var markerIcon = item.IsScan ? (multi ? scanMultiIcon : scanIcon) : targetIcon;
                canvas.DrawBitmap(markerIcon, new SKPoint(item.X - (markerWidth / 2), item.Y - markerHeight));

            }

            // The two maps and the background are encoded and saved in parallel.
            var scansMapTask = Task.Run(async () =>
            {
                using (var image = SKImage.FromBitmap(bitmapScans))
                {
                    var data = image.Encode();

                    // The file is named by the level alone, so levels with equal names overwrite
                    // each other's files.
                    string name = string.Format("Scans_Map-{0}.png", level.Name);
                    return await DependencyService.Get<IFileService>().SavePhotoAsync(data.ToArray(), name);
                }
            }
            );
            var targetsMapTask = Task.Run(async () =>
            {
                using (var image = SKImage.FromBitmap(bitmapTargets))
                {
                    var data = image.Encode();
                    string name = string.Format("Targets_Map-{0}.png", level.Name);
                    return await DependencyService.Get<IFileService>().SavePhotoAsync(data.ToArray(), name);
                }
            }
            );
            var backgroundTask = Task.Run(async () =>
            {
                // The background decodes the level image again, so it carries no markers.
                using (var image = SKImage.FromBitmap(GetBitmap(imageSource).Item1))
                {
                    var data = image.Encode();
                    string name = string.Format("Background_{0}.png", level.Name);
                    return await DependencyService.Get<IFileService>().SavePhotoAsync(data.ToArray(), name);
                }
            }
            );
            await Task.WhenAll(scansMapTask, targetsMapTask, backgroundTask);

            // The order of the list is fixed: scans map, targets map, background.
            res.Add(await scansMapTask);
            res.Add(await targetsMapTask);
            res.Add(await backgroundTask);
            return res;
        }

        /// <summary>
        /// Decodes an embedded resource, looked up by its full manifest name in this class's
        /// assembly. The stream is disposed once decoding is done.
        /// </summary>
        SKBitmap GetAssemblyBitmap(string id)
        {
            using (var stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(id))
            {
                return SKBitmap.Decode(stream);
            }
        }

        /// <summary>
        /// Linear search for the first scan whose Id equals id. It returns null when none matches,
        /// and a scan with a null Id never matches.
        /// </summary>
        public Scan GetMarkerById(int id, List<Scan> scans)
        {
            foreach (var item in scans)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Shares the zip from the last Share. The current page is passed as a ContentPage, or as
        /// null if it is another kind of page.
        /// </summary>
        public async Task Show(Action completionHandler)
        {
            await DependencyService.Get<IFileServicePlatform>().Show("Share", "Share project data", resultPath, navigationService.CurrentPage as ContentPage, completionHandler);
        }

        /// <summary>
        /// Builds CSV text with one row per scan. Scan rows add a linkedTo column, and every row
        /// gets its level's name from the repository.
        /// </summary>
        internal string GetInfo(List<Scan> scans, bool isScan = false)
        {
            var csv = new StringBuilder();
            if (isScan)
            {
                csv.AppendLine("id, name, linkedTo, x, y, scan level");
            }
            else
            {
                csv.AppendLine("id, name, x, y, target level");
            }
            foreach (var item in scans)
            {
                var level = repository.GetLevel(item.LevelId);
                // For each link, the end that is not this item is looked up. If that scan is
                // missing, its null name becomes an empty slot in the join.
                var links = repository.GetLinks(item.Id.Value).Select(ss => repository.GetScan(!object.Equals(item.Id, ss.StartScanId) ? ss.StartScanId : ss.EndScanId)).Select(m => m?.Name).ToList();
                // Names are joined with semicolons inside parentheses, for example "(A;B)", so the
                // list adds no commas to the row.
                var linkedTo = "(" + string.Join(";", links) + ")";
                if (isScan)
                {
                    csv.AppendLine($"{item.Id},{item.Name},{linkedTo},{item.X},{item.Y},{level.Name},");
                }
                else
                {
                    csv.AppendLine($"{item.Id},{item.Name},{item.X},{item.Y},{level.Name},");
                }
            }
            return csv.ToString();
        }
    }
}
