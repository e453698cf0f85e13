/*
 * Stores and reads text and binary files in a Cache folder under the app's local storage through
 * PCLStorage. The writers create the folder when needed and replace any existing file. GetData,
 * FileExists and Remove swallow every exception, so a missing folder or file shows up as an empty
 * string, false or no effect rather than an error. FileExists is built on GetData, and
 * GetImagePath exposes the same folder's path for code that opens saved files directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PCLStorage;
using System.IO;

namespace SyroLio.Embedded.Shared.Pcl
{
    public static class DataStorageService
    {
        private const string CacheDir = "Cache";

        public static async Task SaveData(string filename, string data)
        {
            // OpenIfExists creates Cache on the first save and reuses it after that.
            // ReplaceExisting overwrites any earlier file with the same name.
            IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync(CacheDir, CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);

            await file.WriteAllTextAsync(data);
        }

        public static async Task<string> GetData(string filename)
        {
            try
            {
                IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(CacheDir);

                IFile file = await folder.GetFileAsync(filename);

                string data = await file.ReadAllTextAsync();
                return data;
            }
            catch (System.Exception)
            {
                // Any failure, including a missing folder or file, returns an empty string.
                // DataManager.GetLocalVersionAsync treats that as version 0.
                return "";
            }
        }

        public static async Task SaveFile(string filename, Stream filestream)
        {
            var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync(CacheDir, CreationCollisionOption.OpenIfExists);
            var file = await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);

            // Copies from the input stream's current position to its end. The input stream is not
            // closed here, so the caller still owns it.
            using (Stream outputStream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                filestream.CopyTo(outputStream);
            }
        }
        public static string GetImagePath()
        {
            return System.IO.Path.Combine(FileSystem.Current.LocalStorage.Path, CacheDir);
        }

        /// <summary>
        /// Reads the whole file as text, so a file that exists but is empty counts as absent, the
        /// same as a missing one.
        /// </summary>
        public static async Task<bool> FileExists(string filename)
        {
            try
            {
                string data = await DataStorageService.GetData(filename);

                return !String.IsNullOrEmpty(data);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removing a file that does not exist, or calling this before Cache exists, does nothing.
        /// </summary>
        public static async Task Remove(string filename)
        {
            try
            {
                var folder = await FileSystem.Current.LocalStorage.GetFolderAsync(CacheDir);
                var file = await folder.GetFileAsync(filename);

                await file.DeleteAsync();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
