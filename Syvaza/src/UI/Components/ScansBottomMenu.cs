/*
 * A horizontal row of text buttons, rebuilt from scratch on each SetMode call. Each button's
 * Command is bound by name to a command on the inherited view model. Buttons that switch mode pass
 * the target MapMode as their parameter. A mode with no case leaves the row empty.
 */
using Syvaza.Services;
using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// The floor page's bottom menu: the buttons of the current map mode, bound to the page's
    /// view model commands.
    /// </summary>
    public class ScansBottomMenu : ContentView
    {
        private readonly StackLayout buttons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };

        public ScansBottomMenu()
        {
            Content = buttons;
        }

        public void SetMode(MapMode mode)
        {
            // Clearing first means no button from the previous mode is left behind.
            buttons.Children.Clear();
            switch (mode)
            {
                case MapMode.Default:
                    AddButton("Add scan", "SetModeCommand", MapMode.AddScan);
                    AddButton("Add target", "SetModeCommand", MapMode.AddTarget);
                    AddButton("Levels", "LevelListCommand");
                    break;
                // Both adding modes offer only the way back to Default.
                case MapMode.AddScan:
                case MapMode.AddTarget:
                    AddButton("Cancel", "SetModeCommand", MapMode.Default);
                    break;
                case MapMode.EditScan:
                    AddButton("Rename", "EditScanNameCommand");
                    AddButton("Link", "SetModeCommand", MapMode.Link);
                    AddButton("Unlink", "UnlinkCommand");
                    AddButton("Delete", "DeleteScanCommand");
                    break;
                case MapMode.EditTarget:
                    AddButton("Rename", "EditScanNameCommand");
                    AddButton("Delete", "DeleteScanCommand");
                    break;
                case MapMode.Link:
                    AddButton("Levels", "LevelListCommand");
                    // Done returns to EditScan rather than Default, because Link is entered from
                    // the EditScan buttons.
                    AddButton("Done", "SetModeCommand", MapMode.EditScan);
                    break;
            }
        }

        private void AddButton(string text, string command, object parameter = null)
        {
            var button = new CustomTextButton { Text = text, CommandParameter = parameter, Padding = new Thickness(5, 0), VerticalOptions = LayoutOptions.Center };
            button.SetDynamicResource(StyleProperty, "barLabel");
            // A path binding against the inherited BindingContext. If the view model has no
            // command by that name, the button has no command.
            button.SetBinding(Button.CommandProperty, command);
            buttons.Children.Add(button);
        }
    }
}
