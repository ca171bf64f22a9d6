/*
 * Editing modes of the map, with each numeric value set explicitly.
 */
namespace Syvaza.Services
{
    public enum MapMode
    {
        Default = 0,
        AddScan = 1,
        AddTarget = 2,
        EditScan = 3,
        EditTarget = 4,
        EditScanName = 5,
        Move = 6,
        Link = 7
    }
}
