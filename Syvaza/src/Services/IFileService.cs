/*
 * File operations for shared code: resolving paths, zipping, saving streams and photos, writing
 * CSV content under an id and a name, and clearing the share root.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Syvaza.Services
{
    public interface IFileService
    {
        void CleanShareRoot();
        string GetFullPath(string path);
        string ZipFile(List<string> arrFiles);
        Task<string> SavePhotoAsync(byte[] data, string filename);
        string GetFilePath(string name, bool share);
        string Save(MemoryStream fileStream);

        string CreateCSV(int id, string content, string name);
    }
}
