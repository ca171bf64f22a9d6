using Android.Bluetooth;
using Syvaza.Droid.SaveFile;
using Syvaza.SaveFile;

[assembly: Xamarin.Forms.Dependency(typeof(Device_Droid))]
namespace Syvaza.Droid.SaveFile
{
    public class Device_Droid : IDevice
    {
        public string DeviceName()
        {
            // DefaultAdapter is null on devices without Bluetooth; they have no name to give.
            BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
            return adapter?.Name;
        }
    }
}
