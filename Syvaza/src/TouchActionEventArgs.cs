using System;
using Xamarin.Forms;

namespace Syvaza
{
    /// <summary>
    /// The phase of a touch and where it is.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(TouchActionType type, Point location)
        {
            Type = type;
            Location = location;
        }

        public TouchActionType Type { get; }
        public Point Location { get; }
    }
}
