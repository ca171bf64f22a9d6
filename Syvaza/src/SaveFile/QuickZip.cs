/*
 * Builds a zip archive from a list of file paths, first removing any file already at the
 * destination. It returns the destination path, or null after printing the exception message if
 * any step fails.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Syvaza.SaveFile
{
    public class QuickZip
    {
        public static string Zip(List<string> filesToZip, string destinationZipFullPath)
        {
            try
            {
                // ZipFile.Open in Create mode fails when the file already exists, so any old
                // archive is deleted first.
                if (System.IO.File.Exists(destinationZipFullPath))
                {
                    System.IO.File.Delete(destinationZipFullPath);
                }

                using (ZipArchive archive = ZipFile.Open(destinationZipFullPath, ZipArchiveMode.Create))
                {
                    foreach (string item in filesToZip)
                    {
                        // Null paths are skipped. Each entry is named by the file name alone, so
                        // directory parts are dropped from the archive.
                        if (item != null)
                        {
                            archive.CreateEntryFromFile(item, Path.GetFileName(item), CompressionLevel.Fastest);
                        }
                    }
                }

                return destinationZipFullPath;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception: " + ex.Message);
                return null;
            }

        }
    }
}
