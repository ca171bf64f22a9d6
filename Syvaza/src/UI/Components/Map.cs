/*
 * A layered floor plan in one AbsoluteLayout: the aspect-fitted plan image at the bottom, a
 * SkiaSharp canvas drawing link lines over it, and a ScanMarker per scan on top. Scans are stored
 * in plan pixel coordinates, and PlanScale and Offset map them into view units. Markers and lines
 * are placed again when the map resizes, when the plan's pixel size becomes known, and when the
 * scan list, selection or label setting changes. Taps come in through the markers' gesture
 * recognizers and the ImageClicked message, and go out through the bound commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syvaza.Data;
using Syvaza.Services;
using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// The floor plan: the level's picture fitted to the map's bounds, a ScanMarker per scan with
    /// the icon's bottom centre on the scan's point, and the links drawn as lines between the
    /// markers. It binds itself to the page's view model.
    /// </summary>
    public class Map : ContentView
    {
        /// <summary>
        /// A path change swaps the plan source at once. The new picture's size arrives later
        /// through ImageSize.
        /// </summary>
        public static readonly BindableProperty ImagePathProperty = BindableProperty.Create(nameof(ImagePath), typeof(string), typeof(Map),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).UpdateImage());
        /// <summary>
        /// Only a new list instance runs the callback. Changing items inside the same List leaves
        /// the markers as they are.
        /// </summary>
        public static readonly BindableProperty ScanListProperty = BindableProperty.Create(nameof(ScanList), typeof(List<Scan>), typeof(Map),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).UpdateMarkers());
        /// <summary>
        /// A change of links only repaints the canvas; the markers are left alone.
        /// </summary>
        public static readonly BindableProperty LinkListProperty = BindableProperty.Create(nameof(LinkList), typeof(List<Link>), typeof(Map),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).linesView.InvalidateSurface());
        public static readonly BindableProperty SelectedScanProperty = BindableProperty.Create(nameof(SelectedScan), typeof(Scan), typeof(Map),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).UpdateMarkers());
        public static readonly BindableProperty IsLabelsEnabledProperty = BindableProperty.Create(nameof(IsLabelsEnabled), typeof(bool), typeof(Map), true,
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).UpdateMarkers());
        public static readonly BindableProperty PositionSelectedCommandProperty = BindableProperty.Create(nameof(PositionSelectedCommand), typeof(ICommand), typeof(Map));
        public static readonly BindableProperty ScanSelectedCommandProperty = BindableProperty.Create(nameof(ScanSelectedCommand), typeof(ICommand), typeof(Map));
        public static readonly BindableProperty ScanUpdatedCommandProperty = BindableProperty.Create(nameof(ScanUpdatedCommand), typeof(ICommand), typeof(Map));

        private static readonly SKColor LinkColor = new SKColor(171, 93, 158);
        private static readonly SKColor SelectedLinkColor = new SKColor(102, 0, 255);

        private readonly AbsoluteLayout layout = new AbsoluteLayout();
        private readonly CustomImage plan = new CustomImage { Aspect = Aspect.AspectFit };
        /// <summary>
        /// InputTransparent lets touches on the line layer pass through to the plan below it.
        /// </summary>
        private readonly SKCanvasView linesView = new SKCanvasView { InputTransparent = true };
        /// <summary>
        /// Kept in the same order as ScanList: marker i shows scan i.
        /// </summary>
        private readonly List<ScanMarker> markers = new List<ScanMarker>();

        public string ImagePath
        {
            get => (string)GetValue(ImagePathProperty);
            set => SetValue(ImagePathProperty, value);
        }

        public List<Scan> ScanList
        {
            get => (List<Scan>)GetValue(ScanListProperty);
            set => SetValue(ScanListProperty, value);
        }

        public List<Link> LinkList
        {
            get => (List<Link>)GetValue(LinkListProperty);
            set => SetValue(LinkListProperty, value);
        }

        public Scan SelectedScan
        {
            get => (Scan)GetValue(SelectedScanProperty);
            set => SetValue(SelectedScanProperty, value);
        }

        public bool IsLabelsEnabled
        {
            get => (bool)GetValue(IsLabelsEnabledProperty);
            set => SetValue(IsLabelsEnabledProperty, value);
        }

        public ICommand PositionSelectedCommand
        {
            get => (ICommand)GetValue(PositionSelectedCommandProperty);
            set => SetValue(PositionSelectedCommandProperty, value);
        }

        public ICommand ScanSelectedCommand
        {
            get => (ICommand)GetValue(ScanSelectedCommandProperty);
            set => SetValue(ScanSelectedCommandProperty, value);
        }

        public ICommand ScanUpdatedCommand
        {
            get => (ICommand)GetValue(ScanUpdatedCommandProperty);
            set => SetValue(ScanUpdatedCommandProperty, value);
        }

        public Map()
        {
            // Both layers fill the layout proportionally. The lines are added after the plan so
            // they draw above it, and markers added later draw above both.
            foreach (var view in new View[] { plan, linesView })
            {
                AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                layout.Children.Add(view);
            }

            Content = layout;
            // Needed because the property callback does not run for the default null path. This
            // call makes the fallback picture show before any binding arrives.
            UpdateImage();
            linesView.PaintSurface += OnPaintLines;
            // ImageSize is set only once the picture has loaded, and PlanScale depends on it, so
            // the markers are placed again at that point.
            plan.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == CustomImage.ImageSizeProperty.PropertyName)
                {
                    OnMapBoundsChanged();
                }
            };
            SizeChanged += (sender, e) => OnMapBoundsChanged();

            // These paths resolve against the inherited BindingContext, which is the page's view
            // model. A path that does not resolve leaves the property at its default.
            this.SetBinding(ImagePathProperty, "ImagePath");
            this.SetBinding(ScanListProperty, "ScanList");
            this.SetBinding(LinkListProperty, "LinkList");
            this.SetBinding(SelectedScanProperty, "SelectedScan");
            this.SetBinding(IsLabelsEnabledProperty, "IsLabelsEnabled");
            this.SetBinding(PositionSelectedCommandProperty, "PositionSelectedCommand");
            this.SetBinding(ScanSelectedCommandProperty, "ScanSelectedCommand");
            this.SetBinding(ScanUpdatedCommandProperty, "ScanUpdatedCommand");

            // The message's sender is ignored, and its payload must be a Point because
            // OnImageClicked casts it.
            MessagingCenter.Subscribe<object, object>(this, MessageId.ImageClicked, OnImageClicked);
        }

        public void OnAppeared()
        {
            OnMapBoundsChanged();
        }

        /// <summary>
        /// Places every marker and redraws the links for the map's current bounds.
        /// </summary>
        public void OnMapBoundsChanged()
        {
            foreach (var marker in markers)
            {
                var position = ConvertDBCoordinateToMarker(new Point(marker.ScanData.X, marker.ScanData.Y));
                marker.TranslationX = position.X;
                marker.TranslationY = position.Y;
            }

            linesView.InvalidateSurface();
        }

        /// <summary>
        /// A marker stands at its translation; the scan's point is the icon's bottom centre.
        /// </summary>
        public Point ConvertDBCoordinateToMarker(Point point)
        {
            var view = PlanToView(point);
            return new Point(view.X - ScanMarker.ButtonWidth / 2.0, view.Y - ScanMarker.ImageHeight);
        }

        public Point ConvertMarkerCoordinateToDB(Point point)
        {
            return ViewToPlan(new Point(point.X + ScanMarker.ButtonWidth / 2.0, point.Y + ScanMarker.ImageHeight));
        }

        /// <summary>
        /// Returns false when no command takes the update, so the marker can roll back.
        /// </summary>
        public bool ScanUpdated(Scan scan)
        {
            if (ScanUpdatedCommand?.CanExecute(scan) != true)
            {
                return false;
            }

            ScanUpdatedCommand.Execute(scan);
            return true;
        }

        /// <summary>
        /// Aspect-fit scale from plan pixels to view units, taken as the smaller of the two axis
        /// ratios. For a 400x300 map and an 800x400 plan, the ratios are 0.5 and 0.75, so the scale
        /// is 0.5.
        /// </summary>
        private double PlanScale => Math.Min(Width / plan.ImageSize.Width, Height / plan.ImageSize.Height);

        /// <summary>
        /// Centres the fitted picture. In the example above it is drawn at 400x200, giving an
        /// offset of (0, 50), so plan point (200, 100) lands at view point (100, 100).
        /// </summary>
        private Point Offset => new Point((Width - plan.ImageSize.Width * PlanScale) / 2, (Height - plan.ImageSize.Height * PlanScale) / 2);

        private Point PlanToView(Point point)
        {
            return new Point(Offset.X + point.X * PlanScale, Offset.Y + point.Y * PlanScale);
        }

        /// <summary>
        /// The exact inverse of PlanToView. A result outside 0 to ImageSize means the point lies
        /// off the picture.
        /// </summary>
        private Point ViewToPlan(Point point)
        {
            return new Point((point.X - Offset.X) / PlanScale, (point.Y - Offset.Y) / PlanScale);
        }

        private void UpdateImage()
        {
            var path = ImagePath;
            // Falls back to the bundled background for a null or empty path, the literal
            // "$defaultBackground$", or a file that no longer exists.
            plan.Source = string.IsNullOrEmpty(path) || path == "$defaultBackground$" || !File.Exists(path)
                              ? (ImageSource)"mapBackground.png"
                              : ImageSource.FromFile(path);
        }

        /// <summary>
        /// Keeps one marker per scan, reusing the markers already shown.
        /// </summary>
        private void UpdateMarkers()
        {
            var scans = ScanList ?? new List<Scan>();
            for (int i = 0; i < scans.Count; i++)
            {
                // Matched by Id rather than by reference, so a SelectedScan loaded separately
                // still highlights its marker.
                var isSelected = SelectedScan != null && SelectedScan.Id == scans[i].Id;
                if (i < markers.Count)
                {
                    // An existing marker at this index is reused and given the new scan, selection
                    // and label setting.
                    markers[i].UpdateScan(scans[i], isSelected, IsLabelsEnabled);
                    continue;
                }

                var marker = new ScanMarker(scans[i], isSelected, this, IsLabelsEnabled);
                var tap = new TapGestureRecognizer();
                // Reads the scan from the tapped marker at tap time instead of capturing scans[i],
                // so the handler follows whatever ScanData the marker holds then.
                tap.Tapped += (sender, e) => ScanSelectedCommand?.Execute(((ScanMarker)sender).ScanData);
                marker.GestureRecognizers.Add(tap);
                // Only the width is fixed here. The position comes from TranslationX and
                // TranslationY, which OnMapBoundsChanged sets.
                AbsoluteLayout.SetLayoutBounds(marker, new Rectangle(0, 0, ScanMarker.ButtonWidth, AbsoluteLayout.AutoSize));
                markers.Add(marker);
                layout.Children.Add(marker);
            }

            // Surplus markers are removed from the end. For example, with 5 markers and 3 scans,
            // the last two go.
            while (markers.Count > scans.Count)
            {
                layout.Children.Remove(markers[markers.Count - 1]);
                markers.RemoveAt(markers.Count - 1);
            }

            // Gives new and reused markers their positions for the current scale.
            OnMapBoundsChanged();
        }

        /// <summary>
        /// A touch on the plan, in dp relative to the image, becomes a point in plan pixels. Maps
        /// of pages no longer shown ignore it.
        /// </summary>
        private void OnImageClicked(object sender, object args)
        {
            // Only a map whose parent chain reaches the Application is on a page in the app's
            // tree. Other subscribers to the same message ignore it.
            Element root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            var point = ViewToPlan((Point)args);
            // Points in the letterbox margins are dropped. In the example above, a view y below 50
            // maps to a negative plan y.
            if (root is Application && point.X >= 0 && point.Y >= 0 && point.X <= plan.ImageSize.Width && point.Y <= plan.ImageSize.Height)
            {
                PositionSelectedCommand?.Execute(point);
            }
        }

        private void OnPaintLines(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            // A Width of 0 or less means there is no layout yet, and the density below would
            // divide by it.
            if (LinkList == null || ScanList == null || Width <= 0)
            {
                return;
            }

            // The number of surface pixels per view unit. A 1080-pixel surface on a 360-unit-wide
            // map gives 3, so strokes are 9 pixels, or 15 when selected.
            var density = (float)(e.Info.Width / Width);
            using (var paint = new SKPaint { IsAntialias = true, StrokeCap = SKStrokeCap.Round })
            {
                foreach (var link in LinkList)
                {
                    // Endpoints are looked up by Id in the current scan list.
                    var start = ScanList.FirstOrDefault(s => s.Id == link.StartScanId);
                    var end = ScanList.FirstOrDefault(s => s.Id == link.EndScanId);
                    // A link to a scan on another level has no line on this one.
                    if (start == null || end == null)
                    {
                        continue;
                    }

                    paint.Color = link.IsSelected ? SelectedLinkColor : LinkColor;
                    paint.StrokeWidth = (link.IsSelected ? 5 : 3) * density;
                    var from = PlanToView(new Point(start.X, start.Y));
                    var to = PlanToView(new Point(end.X, end.Y));
                    // Lines run between the icons' centres.
                    canvas.DrawLine((float)from.X * density, (float)(from.Y - ScanMarker.ImageHeight / 2.0) * density,
                                    (float)to.X * density, (float)(to.Y - ScanMarker.ImageHeight / 2.0) * density, paint);
                }
            }
        }
    }
}
