/*
 * Android file service that builds the app's storage root, shares a file through the system
 * chooser, writes photo bytes and memory streams to disk, and zips a list of files. Show picks a
 * MIME type from the file extension and sends a content URI from the app's file provider with read
 * permission attached. Both save methods return the path they wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Usb;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using Syvaza;
using Syvaza.Droid.SaveFile;
using Syvaza.SaveFile;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(FileService_Android))]
namespace Syvaza.Droid.SaveFile
{
    public class FileService_Android : IFileServicePlatform
    {
        /// <summary>
        /// This is the application context, not an activity, so activities started from it need the
        /// NewTask flag.
        /// </summary>
        private readonly Context _context;

        public FileService_Android()
        {
            _context = global::Android.App.Application.Context;
        }

        /// <summary>
        /// Without emulated external storage the prefix stays empty and the result is the bare
        /// "/Syvaza/".
        /// </summary>
        public string RootDir
        {
            get
            {
                string rootDir = String.Empty;
                if (Android.OS.Environment.IsExternalStorageEmulated)
                {
                    rootDir = Android.OS.Environment.ExternalStorageDirectory.ToString();
                }
                return rootDir + "/Syvaza/";
            }
        }

        public Task Show(string title, string message, string filePath, ContentPage pg, Action completionHandler)
        {
            // Takes the text after the last dot and lower-cases it, so "report.PDF" gives "pdf". A
            // path with no dot yields the whole path, which falls to the default type.
            var ext = filePath.Substring(filePath.LastIndexOf(".") + 1).ToLower();
            string mimeType = string.Empty;
            switch (ext)
            {
                case "pdf":
                    mimeType = "application/pdf";
                    break;
                case "jpg":
                    mimeType = "image/jpg";
                    break;
                default:
                    mimeType = "application/octet-stream";
                    break;
            }

            var sharingIntent = new Intent(Intent.ActionSend);
            sharingIntent.SetType(mimeType);
            // A content URI from the app's file provider (see the manifest); the read grant below
            // lets the chosen app open it.
            sharingIntent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(_context, _context.PackageName + ".fileprovider", new Java.IO.File(filePath)));
            sharingIntent.PutExtra(Intent.ExtraText, string.Empty);
            sharingIntent.PutExtra(Intent.ExtraSubject, message ?? string.Empty);
            sharingIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            var chooserIntent = Intent.CreateChooser(sharingIntent, title ?? string.Empty);
            chooserIntent.SetFlags(ActivityFlags.ClearTop);
            // NewTask is required to start an activity from the application context.
            chooserIntent.SetFlags(ActivityFlags.NewTask);
            _context.StartActivity(chooserIntent);

            // Returns at once, before the user picks a target.
            return Task.FromResult(true);
        }

        #region Phat

        public async Task<string> SavePhotoAsync(byte[] data, string path)
        {
            try
            {
                using (Java.IO.File bitmapFile = new Java.IO.File(path))
                {
                    // CreateNewFile does nothing if the file already exists. The stream below then
                    // overwrites the file from its start.
                    bitmapFile.CreateNewFile();
                    // write the bytes in file
                    using (Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(bitmapFile))
                    {
                        await outputStream.WriteAsync(data);
                    }

                    // The path is returned in the form Java.IO.File gives it, and the file is
                    // handed to the media scanner so the gallery lists it.
                    path = bitmapFile.Path;
                    //refresh gallery
                    Android.Media.MediaScannerConnection.ScanFile(
                        MainActivity.Instance,
                        new String[] { bitmapFile.Path },
                        new String[] { "image/png", "image/jpeg" },
                        null);
                }
            }
            catch
            {
                // A failure to create, write or scan the file returns an empty string instead of a
                // path.
                return "";
            }

            return path;
        }


        public string Save(MemoryStream stream, string path)
        {
            var localFile = new Java.IO.File(path);
            // An existing file is deleted first, so the stream's contents fully replace it.
            if (localFile.Exists())
                localFile.Delete();
            var outputStream = new Java.IO.FileOutputStream(localFile);
            // ToArray copies all of the stream's bytes, whatever its current Position is.
            outputStream.Write(stream.ToArray());

            outputStream.Flush();
            outputStream.Close();

            return path;
        }
        #endregion

        public string ZipFile(List<string> arrFiles, string path)
        {
            // QuickZip's result is passed straight through.
            return QuickZip.Zip(arrFiles, path);
        }
    }
}
