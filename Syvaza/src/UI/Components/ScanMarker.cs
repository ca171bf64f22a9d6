/*
 * Draws a draggable map marker for one scan or target: an icon stacked above two labels that split
 * the scan's name into its text and its trailing number. Dragging moves the marker by translation.
 * When the drag ends, the position is converted to database coordinates and passed to the map; if
 * the map rejects it, the old coordinates come back and the map's bounds handling runs. Callers
 * refresh the marker through UpdateScan, SetSelected, SetShowName and SetFontColor, and each of
 * them re-applies the icon or the labels.
 */
using System;

using Xamarin.Forms;

using Syvaza.Data;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Syvaza.UI.Components
{
    public class ScanMarker : ContentView
    {
        private readonly Map map;

        /// <summary>
        /// Drives label opacity in UpdateTitle, so hidden names still keep their layout space; the
        /// setter raises a change only when the value differs.
        /// </summary>
        public bool IsShowingNames
        {
            get => isShowingNames;
            private set
            {
                if (isShowingNames == value)
                    return;
                isShowingNames = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            private set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                OnPropertyChanged();
            }
        }

        public Scan ScanData
        {
            get => scanData;
            private set
            {
                if (Equals(scanData, value))
                    return;
                scanData = value;
                OnPropertyChanged();
            }
        }

        public const int ImageHeight = 40;
        public const int ButtonWidth = 80;

        private Label lbl;
        private Label lblNumber;
        private Image btn;
        private bool isShowingNames = true;
        /// <summary>
        /// Sets IsVisible on both labels; unlike IsShowingNames, a hidden label takes no space.
        /// </summary>
        private bool isLabelShowing;
        private bool isSelected;
        private Scan scanData;

        /// <summary>
        /// Pan offset already applied during the current drag; Started resets both to 0.
        /// </summary>
        private double startedX;
        private double startedY;

        public ScanMarker(Scan scan, bool isSelected, Map map, bool showLabel)
        {
            isLabelShowing = showLabel;
            this.map = map;
            // Fixed width; the name label tail-truncates to fit it.
            WidthRequest = ButtonWidth;
            ScanData = scan;
            this.IsSelected = isSelected;

            var stack = new StackLayout()
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };

            lbl = new Label()
            {
                FontSize = 12,
                Margin = new Thickness(0, 6, 0, 2),
                MaxLines = 1,
                VerticalTextAlignment = TextAlignment.Center
            };

            lblNumber = new Label()
            {
                FontSize = 12,
                MaxLines = 1,
                VerticalTextAlignment = TextAlignment.Center
            };

            btn = new Image()
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                IsEnabled = false,
                HeightRequest = ImageHeight,
            };

            btn.HorizontalOptions = LayoutOptions.Center;
            btn.VerticalOptions = LayoutOptions.End;
            lbl.HorizontalOptions = LayoutOptions.Center;
            lbl.VerticalOptions = LayoutOptions.End;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            lbl.Effects.Add(new ShadowEffect()
            {
                Color = Color.White,
                Radius = 6
            });
            lbl.LineBreakMode = LineBreakMode.TailTruncation;

            lblNumber.HorizontalOptions = LayoutOptions.Center;
            lblNumber.VerticalOptions = LayoutOptions.End;
            lblNumber.HorizontalTextAlignment = TextAlignment.Center;
            lblNumber.Effects.Add(new ShadowEffect()
            {
                Color = Color.White,
                Radius = 6
            });

            stack.Children.Add(btn);
            stack.Children.Add(lbl);
            stack.Children.Add(lblNumber);

            Content = stack;
            var pgr = new PanGestureRecognizer();
            pgr.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pgr);

            // Both calls use lbl, lblNumber and btn, so they must come after those controls are
            // created.
            UpdateSkin();
            UpdateTitle();
        }

        /// <summary>
        /// Reuses this marker for new data and state; IsShowingNames and the current translation
        /// are left as they are.
        /// </summary>
        public void UpdateScan(Scan scan, bool isSelected, bool showLabels)
        {
            isLabelShowing = showLabels;
            ScanData = scan;
            this.IsSelected = isSelected;
            UpdateTitle();
            UpdateSkin();
        }

        private void UpdateTitle()
        {
            // Newlines are removed first. The loop scans backwards for the last non-digit:
            // "Room12" gives "Room" and "12", and "Lab" gives "Lab" with no digits. An all-digit
            // or empty name never hits a non-digit, so both labels end up empty.
            string title = ScanData.Name.Replace("\n", string.Empty);
            var withoutDigits = string.Empty;
            var digits = string.Empty;
            for (int i = title.Length - 1; i >= 0; --i)
            {
                if (!Char.IsDigit(title[i]))
                {
                    withoutDigits = title.Substring(0, i + 1);
                    if (i + 1 >= title.Length)
                        break;
                    digits = title.Substring(i + 1, title.Length - i - 1);
                    break;
                }
            }
            lbl.IsVisible = isLabelShowing;
            lbl.Text = withoutDigits;
            lbl.Opacity = IsShowingNames ? 1 : 0;
            lblNumber.IsVisible = isLabelShowing;
            lblNumber.Text = digits;
            lblNumber.Opacity = IsShowingNames ? 1 : 0;
        }

        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (e.StatusType == GestureStatus.Started)
            {
                startedX = 0;
                startedY = 0;
                return;
            }

            // TotalX and TotalY are cumulative for the gesture. On iOS the started values follow
            // them, so each event adds only the new part: totals 5 then 12 add 5 then 7. On other
            // platforms the started values stay 0, so each event adds the full running total.
            if (e.StatusType == GestureStatus.Running)
            {
                TranslationX += e.TotalX - startedX;
                TranslationY += e.TotalY - startedY;
                if (Device.OS == TargetPlatform.iOS)
                {
                    startedX = e.TotalX;
                    startedY = e.TotalY;
                }
            }
            else if (e.StatusType == GestureStatus.Completed)
            {
                // The final translation becomes the marker's stored position.
                SetCoords(this.TranslationX, this.TranslationY);
            }
        }

        internal void SetCoords(double x, double y)
        {
            int oldX = ScanData.X;
            int oldY = ScanData.Y;
            // The converted point is truncated to int. If ScanUpdated returns false, the previous
            // X and Y are restored on the shared Scan object.
            var newCoords = map.ConvertMarkerCoordinateToDB(new Point(x, y));
            ScanData.X = (int)newCoords.X;
            ScanData.Y = (int)newCoords.Y;
            if (!map.ScanUpdated(ScanData))
            {
                ScanData.X = oldX;
                ScanData.Y = oldY;
                map.OnMapBoundsChanged();
            }
        }

        private void UpdateSkin()
        {
            string source = "";
            // IsScan is checked before IsTarget. Selection and MultiLevelScan then choose the
            // image name. A Scan that is neither throws, so the constructor cannot build a marker
            // for it.
            if (ScanData.IsScan)
                source = IsSelected
                    ? (ScanData.MultiLevelScan ? "scanMultiSelected" : "scanSelected")
                    : (ScanData.MultiLevelScan ? "scanMulti" : "scan");
            else if (ScanData.IsTarget)
                source = IsSelected ? "targetSelected" : "target";
            else
                throw new Exception();

            btn.Source = source;
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            UpdateSkin();
        }

        internal void SetShowName(bool showNames)
        {
            IsShowingNames = showNames;
            UpdateTitle();
        }

        internal void SetFontColor(Color color)
        {
            lbl.TextColor = color;
            // Only the name label is recoloured; lblNumber keeps its own colour. UpdateTitle then
            // re-applies text, visibility and opacity.
            UpdateTitle();
        }
    }
}
