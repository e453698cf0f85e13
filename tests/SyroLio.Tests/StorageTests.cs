/*
 * Exercises DataStorageService and DataManager's tuple converter directly, with no device or
 * server. The storage test redirects the local folder through the environment variable named by
 * PCLStorage.FileSystem.LocalFolderSetting, so every file lands in a unique temporary folder. The
 * finally block clears the variable and deletes that folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SyroLio.Embedded.Shared.Pcl;
using Xunit;

namespace SyroLio.Tests
{
    public class StorageTests
    {
        [Fact]
        public async Task CacheFilesAreSavedReadCheckedAndRemoved()
        {
            string folder = Path.Combine(Path.GetTempPath(), "syrolio-storage-" + Guid.NewGuid());
            // Must be set before the first storage call and cleared afterwards, because
            // environment variables are shared by the whole test process.
            Environment.SetEnvironmentVariable(PCLStorage.FileSystem.LocalFolderSetting, folder);
            try
            {
                // A missing file reads as an empty string instead of throwing.
                Assert.Equal("", await DataStorageService.GetData("poi.json"));
                Assert.False(await DataStorageService.FileExists("poi.json"));

                await DataStorageService.SaveData("poi.json", "[1,2]");
                // The second save overwrites the file rather than appending to it, so only [3]
                // remains.
                await DataStorageService.SaveData("poi.json", "[3]");
                Assert.Equal("[3]", await DataStorageService.GetData("poi.json"));
                Assert.True(await DataStorageService.FileExists("poi.json"));

                await DataStorageService.SaveFile("L12.png", new MemoryStream(new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(DataStorageService.GetImagePath(), "L12.png")));

                await DataStorageService.Remove("poi.json");
                // Removing twice must not fail, even though the second call finds no file.
                await DataStorageService.Remove("poi.json");
                Assert.Equal("", await DataStorageService.GetData("poi.json"));
                Assert.False(await DataStorageService.FileExists("poi.json"));
            }
            finally
            {
                Environment.SetEnvironmentVariable(PCLStorage.FileSystem.LocalFolderSetting, null);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TupleConverterReadsTheTuplesBackingFields()
        {
            var settings = new JsonSerializerSettings();
            // The generic converter is instantiated for string pairs, the element type used in the
            // payload below.
            settings.Converters.Add(new DataManager.TupleConverter<string, string>());

            // The JSON names m_Item1 and m_Item2, the private fields of System.Tuple, and the null
            // element must come back as null.
            var cities = JsonConvert.DeserializeObject<Tuple<string, string>[]>(
                "[{\"m_Item1\":\"selrirex\",\"m_Item2\":\"Selrirex\"},null]", settings);

            Assert.Equal(Tuple.Create("selrirex", "Selrirex"), cities[0]);
            Assert.Null(cities[1]);
        }
    }
}
