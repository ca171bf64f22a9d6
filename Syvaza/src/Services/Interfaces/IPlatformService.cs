/*
 * Converts between pixels and density-independent units and measures text size for layout.
 */
namespace Syvaza.Services.Interfaces
{
    public interface IPlatformService
    {
        int ToDp(int px);
        int ToPx(int dp);
        double MeasureTextWidth(string text, int fontSize, string fontName = null);
        double MeasureTextHeight(string text, int size, string fontName = null);
    }
}
