// Stand-ins for the device services that the Android part gives the app (SQLite_Android,
// FileService_Android, CloseApplication), on this machine: everything lives in the data folder
// named by the setting SYVAZA_DATA (default ~/.syvaza), and the share sheet says which file is
// shared.
using Syvaza.Data;
using Syvaza.Headless;
using Syvaza.SaveFile;
using Xamarin.Forms;

[assembly: Dependency(typeof(HeadlessSQLite))]
[assembly: Dependency(typeof(HeadlessFileService))]
[assembly: Dependency(typeof(HeadlessCloseApplication))]

namespace Syvaza.Headless;

public class HeadlessSQLite : ISQLite
{
    public static string DataDir
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("SYVAZA_DATA");
            return Directory.CreateDirectory(string.IsNullOrEmpty(dir) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".syvaza") : dir).FullName;
        }
    }

    public string GetDatabasePath(string filename) => Path.Combine(DataDir, filename);
}

public class HeadlessFileService : IFileServicePlatform
{
    /// <summary>The last file handed to the share sheet.</summary>
    public static string SharedFile { get; private set; }

    public string RootDir => Path.Combine(HeadlessSQLite.DataDir, "Syvaza") + "/";

    public string ZipFile(List<string> arrFiles, string path) => QuickZip.Zip(arrFiles, path);

    public Task Show(string title, string message, string filePath, ContentPage pg, Action completionHandler)
    {
        SharedFile = filePath;
        Console.WriteLine($"{title}: {message}: {filePath}");
        return Task.CompletedTask;
    }

    public async Task<string> SavePhotoAsync(byte[] data, string path)
    {
        await File.WriteAllBytesAsync(path, data);
        return path;
    }

    public string Save(MemoryStream stream, string path)
    {
        File.WriteAllBytes(path, stream.ToArray());
        return path;
    }
}

public class HeadlessCloseApplication : ICloseApplication
{
    public void closeApplication() => HeadlessPlatform.Ui.Close();
}
