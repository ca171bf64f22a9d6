/*
 * Touch phases, from entering and pressing through moving to release, exit or cancel.
 */
namespace Syvaza
{
    public enum TouchActionType
    {
        Entered = 0,
        Pressed = 1,
        Moved = 2,
        Released = 3,
        Exited = 4,
        Cancelled = 5
    }
}
