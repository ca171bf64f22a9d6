/*
 * String ids that name pages, views and popups for navigation. Lookups match on the values, and
 * some values differ from their constant names, so callers should go through these constants
 * rather than literal strings.
 */
namespace Syvaza.Services
{
    public static class NavigationId
    {
        public const string MainPageId = "MainPage";
        public const string NewProjectId = "NewProjectPage";
        public const string EditProjectId = "EditProjectPage";
        public const string FloorPageId = "FloorPageId";
        public const string EditLevelPageId = "EditLevelPage";
        public const string EditLevelViewId = "EditLevelView";
        public const string EditLevelPopupId = "EditLevelPopup";
        public const string LevelListViewId = "LevelListView";
        public const string EditScanPopup = "EditScanPopup";
    }
}
