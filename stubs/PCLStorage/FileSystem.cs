// Stand-in for the PCLStorage package, which NuGet does not serve here: the app's local storage
// over real files, with only the members that DataStorageService calls. The folder that serves as
// local storage is the setting PCLSTORAGE_LOCAL_FOLDER (an environment variable), else the user's
// local application data folder. A missing folder or file throws, as on the phone.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
    }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
    }

    public static class FileSystem
    {
        public const string LocalFolderSetting = "PCLSTORAGE_LOCAL_FOLDER";

        public static IFileSystem Current { get; } = new DiskFileSystem();

        class DiskFileSystem : IFileSystem
        {
            public IFolder LocalStorage
            {
                get
                {
                    string path = Environment.GetEnvironmentVariable(LocalFolderSetting);
                    if (string.IsNullOrEmpty(path))
                        path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    Directory.CreateDirectory(path);
                    return new DiskFolder(path);
                }
            }
        }
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var reader = new StreamReader(await file.OpenAsync(FileAccess.Read)))
                return await reader.ReadToEndAsync();
        }

        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            using (var writer = new StreamWriter(stream))
            {
                stream.SetLength(0);
                await writer.WriteAsync(contents);
            }
        }
    }

    class DiskFolder : IFolder
    {
        public DiskFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            // GenerateUniqueName and FailIfExists both overwrite an existing file with an empty
            // one here. PCLStorage instead adds a number to the name for the first and throws for
            // the second.
            if (option != CreationCollisionOption.OpenIfExists || !File.Exists(path))
                File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found: " + name, path);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            // FailIfExists and GenerateUniqueName open an existing folder here, where PCLStorage
            // throws for the first or picks a new numbered name for the second.
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("Folder not found: " + name);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }
    }

    class DiskFile : IFile
    {
        public DiskFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.None);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("File not found: " + Path, Path);
            File.Delete(Path);
            return Task.FromResult(true);
        }
    }
}
