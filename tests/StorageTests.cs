using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Threading;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// Storage errors are logged through the running game's DebugLog.
    /// </summary>
    [Collection("Game")]
    public class StorageTests : IDisposable
    {
        ApplicationStorage mStorage = new ApplicationStorage();
        /// <summary>
        /// 4000 repeated bytes compress well enough for the one-tenth size limit below.
        /// </summary>
        byte[] mWorld = Encoding.ASCII.GetBytes(new string('x', 4000) + "end of world");

        public StorageTests(GameFixture fixture)
        {
        }

        public void Dispose()
        {
            // Removing the store after each test stops files from carrying over into the next one.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
        }

        static byte[] ReadAll(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        byte[] Load(string folder, string name)
        {
            return mStorage.LoadFileToMemory(folder, name).ToArray();
        }

        /// <summary>
        /// Saves name.dic and name.data, then loads name.dic, which leaves name.dic.temp.
        /// </summary>
        void SaveWorldWithTemp(string name)
        {
            mStorage.CompressAndSaveWorldFile(name + ".dic", new MemoryStream(mWorld));
            mStorage.CompressAndSaveWorldFile(name + ".data", new MemoryStream(mWorld));
            // Loading without a scratchpad decompresses into a .temp file next to the world file.
            mStorage.GetWorldDataFileStream(name + ".dic", out Stream temp);
            temp.Dispose();
        }

        [Fact]
        public void WorldIsSavedCompressedAndLoadsBack()
        {
            Assert.True(mStorage.CompressAndSaveWorldFile("w.dic", new MemoryStream(mWorld)));
            // The limit here is 1 to 401 bytes, one tenth of the 4012 raw bytes.
            Assert.InRange(mStorage.GetFileSize("WorldData\\w.dic"), 1, mWorld.Length / 10);

            Stream scratchpad = new MemoryStream();
            // With a scratchpad the data is decompressed into it, and no .temp file is written.
            Assert.True(mStorage.GetWorldDataFileStream("w.dic", out Stream stream, ref scratchpad));
            Assert.Same(scratchpad, stream);
            Assert.Equal(mWorld, ReadAll(stream));
            Assert.False(mStorage.FileExists("WorldData\\w.dic.temp"));

            Assert.True(mStorage.GetWorldDataFileStream("w.dic", out stream));
            using (stream)
                Assert.Equal(mWorld, ReadAll(stream));

            // A missing world still returns true with an empty stream, and it leaves a .temp file
            // behind.
            Assert.True(mStorage.GetWorldDataFileStream("none.dic", out stream));
            using (stream)
                Assert.Equal(0, stream.Length);
            Assert.True(mStorage.FileExists("WorldData\\none.dic.temp"));

            MemoryStream zipped = new MemoryStream();
            Assert.True(mStorage.CompressAndSaveStream(zipped, new MemoryStream(mWorld)));
            zipped.Position = 0;
            Assert.Equal(mWorld, ReadAll(ApplicationStorage.DecompressZippedStream(zipped)));
        }

        [Fact]
        public void SavedWorldsAreListedWithDateAndSize()
        {
            SaveWorldWithTemp("a");

            // Only .dic files are listed, not .data or .temp files.
            Assert.Equal(new[] { "a.dic" }, mStorage.GetWorldFiles());
            float size = mStorage.GetFileSize("WorldData\\a.dic") + mStorage.GetFileSize("WorldData\\a.data");
            Assert.StartsWith(" | " + DateTime.Now.ToString("MM\\/dd\\/yyyy-"), mStorage.GetWorldInfo("a"));
            // The size is both files together in MB with three decimals; 2048 bytes, for example,
            // shows as 0.002Mb.
            Assert.EndsWith(" | " + (size / (1024f * 1024f)).ToString("F3") + "Mb", mStorage.GetWorldInfo("a"));

            StringWriter errors = new StringWriter();
            TextWriter old = Console.Error;
            Console.SetError(errors);
            try
            {
                // An unknown world returns this text and writes a message naming b.dic to standard
                // error.
                Assert.Equal("Invalid File ( b )", mStorage.GetWorldInfo("b"));
            }
            finally
            {
                Console.SetError(old);
            }
            Assert.Contains("b.dic", errors.ToString());
        }

        [Fact]
        public void DeletingAWorldRemovesItsFilesAndTemporaries()
        {
            SaveWorldWithTemp("a");
            mStorage.GetWorldDataFileStream("a.data", out Stream temp);
            temp.Dispose();

            mStorage.DeleteWorld("a");
            Assert.Empty(mStorage.GetWorldFiles());
            Assert.False(mStorage.FileExists("WorldData\\a.data"));
            // DeleteWorld leaves the .temp files in place; DeleteWorldTemp removes them.
            Assert.True(mStorage.FileExists("WorldData\\a.dic.temp"));

            mStorage.DeleteWorldTemp("a");
            Assert.False(mStorage.FileExists("WorldData\\a.dic.temp"));
            Assert.False(mStorage.FileExists("WorldData\\a.data.temp"));
            // Deleting a file that does not exist returns false.
            Assert.False(mStorage.DeleteFile("WorldData", "a.dic"));
        }

        [Fact]
        public void ConvertWorldsCompressesOldFilesAndKeepsTheOriginals()
        {
            using (Stream old = mStorage.GetFile("WorldData\\old.dic", FileMode.Create, FileAccess.Write))
                old.Write(mWorld, 0, mWorld.Length);
            mStorage.CompressAndSaveWorldFile("new.dic", new MemoryStream(mWorld));
            byte[] compressed = Load("WorldData", "new.dic");

            // A second run must change nothing: compressed files stay as they are, and the raw
            // originals are kept under Pre_1_4.
            for (int run = 0; run < 2; run++)
            {
                Assert.True(mStorage.ConvertWorlds());

                Assert.Equal(mWorld, Load("WorldData\\Pre_1_4", "old.dic"));
                Assert.Equal(compressed, Load("WorldData", "new.dic"));
                Stream scratchpad = new MemoryStream();
                mStorage.GetWorldDataFileStream("old.dic", out Stream stream, ref scratchpad);
                Assert.Equal(mWorld, ReadAll(stream));
            }
        }

        [Fact]
        public void CacheIsTrimmedToTheNewestFiles()
        {
            for (int i = 1; i <= 3; i++)
            {
                Assert.True(mStorage.SaveStreamToFile("Cache", "c" + i, new MemoryStream(new byte[i * 10])));
                // The pause gives each file a later timestamp, so newest-first trimming has a
                // clear order.
                Thread.Sleep(20);
            }

            string[] files = mStorage.GetFiles("Cache");
            Array.Sort(files);
            Assert.Equal(new[] { "c1", "c2", "c3" }, files);
            // The three files hold 10 + 20 + 30 bytes, which is 60.
            Assert.Equal(60, mStorage.GetUsedCacheSize("Cache"));

            Assert.True(mStorage.DeleteCacheFilesSmart("Cache", 1));
            Assert.Equal(new[] { "c3" }, mStorage.GetFiles("Cache"));
            // A trimmed file loads as null.
            Assert.Null(mStorage.LoadFile("Cache", "c1"));
            Assert.Equal(new byte[30], mStorage.LoadFileToMemory("Cache", "c3").ToArray());
        }
    }
}
