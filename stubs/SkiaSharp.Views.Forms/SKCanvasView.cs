// Stand-in for SkiaSharp.Views.Forms (not served here): SKCanvasView and its renderer's part.
// InvalidateSurface asks for a redraw on the UI thread, as a renderer does, and the redraw raises
// PaintSurface with a real raster SKSurface of the view's size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        private bool redrawRequested;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            if (redrawRequested)
            {
                return;
            }

            redrawRequested = true;
            Device.BeginInvokeOnMainThread(Paint);
        }

        private void Paint()
        {
            redrawRequested = false;
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            var info = new SKImageInfo((int)Width, (int)Height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }
}
