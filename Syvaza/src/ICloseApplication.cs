/*
 * Lets shared code ask the platform to close the application.
 */
namespace Syvaza
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
