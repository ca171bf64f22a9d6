/*
 * Builds file paths under a platform-supplied root and hands the actual writing of photos, streams
 * and zips to the platform IFileServicePlatform; the assembly attribute registers this class with
 * DependencyService. Files meant for sharing go to a Share subfolder, which CleanShareRoot
 * empties, and other saves go to the root. Both root properties create their directory when read,
 * so every path built from them has an existing parent folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Syvaza.SaveFile;
using Xamarin.Forms;

[assembly: Dependency(typeof(Syvaza.Services.FileService))]
namespace Syvaza.Services
{
    public class FileService : IFileService
    {
        public FileService()
        {
        }
        public async Task<string> SavePhotoAsync(byte[] data, string filename)
        {
            return await DependencyService.Get<IFileServicePlatform>().SavePhotoAsync(data, GetFilePath(filename, true));
        }

		public void CleanShareRoot()
		{
			DirectoryInfo dirInfo = new DirectoryInfo(RootDirShare);
			//Cleanup
			if (dirInfo.Exists)
			{
				// Only files are removed; subdirectories under the share folder stay.
				foreach (var file in dirInfo.GetFiles())
				{
					file.Delete();
				}
			}
		}

        public string Save(MemoryStream stream)
        {
			// The millisecond timestamp keeps names distinct between saves, e.g.
			// 20240102030405678Syvaza.jpg; two saves in the same millisecond would get the same
			// name.
			string fileName = GetFilePath(DateTime.Now.ToString("yyyyMMddHHmmssfff")+"Syvaza.jpg",false);
			return DependencyService.Get<IFileServicePlatform>().Save(stream, fileName);
        }

        public string GetFullPath(string path)
        {
			// On iOS the stored value is a file name resolved against RootDir, while on other
			// platforms it is already a full path.
			if(Device.RuntimePlatform == Device.iOS){
				return GetFilePath(path , false );
			}
			return path;
        }

        public string GetFilePath(string name,bool share )
        {
            if (name == null)
            {
                return null;
            }

            return Path.Combine(share ? RootDirShare : RootDir, name);
        }

        public string RootDir
        {
            get
            {
                var path = DependencyService.Get<IFileServicePlatform>().RootDir +  ( (Device.RuntimePlatform==Device.iOS)? "/" :string.Empty) ;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

		public string RootDirShare
		{
			get
			{
				var path = DependencyService.Get<IFileServicePlatform>().RootDir + "Share/";

				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				return path;
			}
		}

		public string CreateCSV( int id , string content , string name ){
			string fileName = name + ".csv";
			string path = GetFilePath(fileName, true);
			// WriteAllText replaces any existing file of the same name in the share folder.
			File.WriteAllText(path, content);
			return path;
		}

		public string ZipFile( List<string> arrFiles ){
			// The archive always goes to the same SyvazaShare.zip path in the share folder.
			return DependencyService.Get<IFileServicePlatform>().ZipFile(arrFiles, GetFilePath("SyvazaShare.zip", true));
		}
    }
}
