/*
 * Callback signature for touch events that carry TouchActionEventArgs.
 */
namespace Syvaza
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
