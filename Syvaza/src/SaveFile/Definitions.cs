/*
 * Platform hooks for file work: zipping files, saving streams and photos, showing a file on a
 * page, and reading the device name. Show returns a Task and also takes a completion callback.
 */
using System;
using System.Collections.Generic;

namespace Syvaza.SaveFile
{
    public interface IFileServicePlatform
    {
        string RootDir { get; }

        string ZipFile(List<string> arrFiles, string path);
        System.Threading.Tasks.Task Show(string title, string message, string filePath, Xamarin.Forms.ContentPage pg, Action completionHandler);

        System.Threading.Tasks.Task<string> SavePhotoAsync(byte[] data, string path);
        string Save(System.IO.MemoryStream stream, string path);
    }
    public interface IDevice
    {
        string DeviceName();
    }
}
