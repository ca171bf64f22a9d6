/*
 * Drives a page holding a map, a bottom menu and two popup hosts from three bindable properties
 * bound in the constructor to same-named view model properties. Changes to any of them, from the
 * setters or from binding updates, pass through the OnPropertyChanged override. That override sets
 * the menu's mode, toggles whether the menu takes input, or rebuilds the popup hosts.
 */
using System.Runtime.CompilerServices;
using Syvaza.Services;
using Syvaza.UI.Components;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syvaza.UI.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FloorPage : BasePage
  {
    /// <summary>
    /// bound to the view model
    /// will enable / disable input on the menu accordingly
    /// </summary>
    public bool IsMenuEnabled
    {
      get { return (bool) GetValue(IsMenuEnabledProperty); }
      set
      {
        if (IsMenuEnabled == value)
          return;
        SetValue(IsMenuEnabledProperty, value);
        OnPropertyChanged();
      }
    }

    public static readonly BindableProperty IsMenuEnabledProperty =
      BindableProperty.Create ("IsMenuEnabled", typeof (bool), typeof (FloorPage), null);

    public object PopupView
    {
      get { return GetValue(PopupViewProperty); }
      set
      {
        if (Equals(PopupView, value))
          return;
        SetValue(PopupViewProperty, value);
        OnPropertyChanged();
      }
    }

    public static readonly BindableProperty PopupViewProperty = BindableProperty.Create("PopupView", typeof(object), typeof(FloorPage), null);

    public MapMode CurrentMode
    {
      get { return (MapMode) GetValue(CurrentModeProperty); }
      set
      {
        if (CurrentMode == value)
          return;
        SetValue(CurrentModeProperty, value);
        OnCurrentModeChanged();
        OnPropertyChanged();
      }
    }

    public static readonly BindableProperty CurrentModeProperty = BindableProperty.Create("CurrentMode", typeof(MapMode), typeof(FloorPage), MapMode.Default);


    public FloorPage()
    {
      InitializeComponent();

      // These paths resolve against the page's BindingContext, so the view model must expose
      // PopupView, CurrentMode and IsMenuEnabled under these names.
      SetBinding(PopupViewProperty, "PopupView");
      SetBinding(CurrentModeProperty, "CurrentMode");
      SetBinding(IsMenuEnabledProperty, "IsMenuEnabled");

      // Applying the current values once here brings the menu and popup hosts in line with the
      // defaults before any binding update arrives.
      ShowPopup();
      OnCurrentModeChanged();
      UpdateIsMenuEnabled();
    }

    void OnCurrentModeChanged()
    {
      scansBottomMenu.SetMode(CurrentMode);
    }

    protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
    {
      // Binding updates reach the properties through SetValue rather than the CLR setters, so this
      // override is where the page reacts to them.
      base.OnPropertyChanged(propertyName);
      if (propertyName == nameof(PopupView))
        ShowPopup();
      if (propertyName == nameof(CurrentMode))
        OnCurrentModeChanged();
      if (propertyName == nameof(IsMenuEnabled))
      {
        UpdateIsMenuEnabled();
      }
    }

    void UpdateIsMenuEnabled()
    {
      // A disabled menu stays visible but lets touches pass through it.
      scansBottomMenu.InputTransparent = !IsMenuEnabled;
    }

    public void ShowPopup()
    {
      var popup = PopupView as View;

      // Both hosts are emptied and hidden first, so at most one popup shows, and a null or
      // non-View value leaves nothing displayed.
      popupRoot.Children.Clear();
      popupRootGrid.Children.Clear();
      popupRootGrid.IsVisible = false;
      popupRoot.IsVisible = false;

      if (popup != null)
      {
        if (popup is EditScanPopup)
        {
            // Places the edit popup in column 0, row 1 of the grid host.
            popupRootGrid.Children.Add(popup, 0, 1);
            popupRootGrid.IsVisible = true;
        }
        else
        {
            popupRoot.Children.Add(popup);
            popupRoot.IsVisible = true;
        }
      }
      popupRoot.IsVisible = popup != null;
      map.OnAppeared();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // The map is notified on each appearance as well as after every popup rebuild.
      map.OnAppeared();
    }
  }
}
