/*
 * String keys for app-wide messages. Senders and subscribers match on these values, not on the
 * constant names, so both sides must use the same constant.
 */
namespace Syvaza.Services
{
    public static class MessageId
    {
        public const string PopupChanged = "PopupChanged";
        public const string ActiveLevelChanged = "ActiveFloorChanged";
        public const string ScanListChanged = "ScanListChanged";
        public const string MapModeChanged = "MapModeChanged";
        public const string LevelUpdated = "LevelUpdated";
        public const string LevelListChanged = "LavelListChanged";
        public const string ImageClicked = "ImageClicked";
        public const string LinkListChanged = "LinkListChanged";
    }
}
