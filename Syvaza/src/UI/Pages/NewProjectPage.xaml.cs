/*
 * Page built on BasePage whose constructor only loads its XAML-declared content.
 */
using Syvaza.UI.Components;
using Syvaza.UI.Pages;

namespace Syvaza.UI.Pages
{
    public partial class NewProjectPage : BasePage
    {
        public NewProjectPage()
        {
            InitializeComponent();
        }
    }
}
