/*
 * Page navigation and dialogs addressed by string view ids. Push, SetMainPage and ResolveView take
 * an optional parameter object, and SetMainPage wraps the page in a NavigationPage unless told not
 * to.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syvaza.Services
{
    public interface INavigationService
    {
        Page CurrentPage { get; }

        void SetMainPage(string id, object parameter = null, bool wrapInNavigationPage = true);
        void Push(string id, object parameter = null);
        Task Pop();
        Task PopToRoot();
        object ResolveView(string id, object parameter = null);
        Task DisplayAlert(string title, string message, string cancel = "OK");
        Task<bool> DisplayPromt(string title, string message, string accept = null, string cancel = null);
        void ShowProgressDialog();
        void HideProgressDialog();
        Task<string> DisplayActionSheet(string title, string message, params string[] buttons);
        object Popup { get; set; }
    }
}
