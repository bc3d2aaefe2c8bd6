/*
 * Keeps the game's files in the per-user isolated storage store, using backslash-separated paths.
 * World saves live under WorldData as Deflate-compressed .dic and .data pairs. They are expanded
 * into a .temp file or a caller-supplied stream for use, and ConvertWorlds compresses any that are
 * still raw. Other folders hold plain files used as a cache, trimmed by count and measured by
 * total size. Each operation gets its store through UserStorage. Most failures are logged through
 * Game1.Instance.DebugLog and turned into false, null, -1 or an empty result instead of being
 * thrown.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Ionic.Zlib;
using SollaRio.container;
using Environment = System.Environment;

namespace Discovery {
	public class ApplicationStorage {

		/// <summary>
		/// Each read calls GetUserStoreForApplication again, so every method works on its own store
		/// handle; only the constructor disposes the one it gets.
		/// </summary>
		private IsolatedStorageFile UserStorage {
			get {
				return IsolatedStorageFile.GetUserStoreForApplication();
			}
		}

		

		public static string FileVersion {
			get {
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				object[] attributes = executingAssembly.GetCustomAttributes(false);

				string version = "undefined";

				// Every attribute is checked, so if several file-version attributes were present
				// the last one seen would win; with none the result stays "undefined".
				foreach (var attribute in attributes) {
					if (attribute is AssemblyFileVersionAttribute fileVersionAttribute) {
						version = fileVersionAttribute.Version;
					}
				}

				return version;
			}
		}

		private string SAVEFILENAME = "stonecraft_state";

		/// <summary>
		/// Makes sure at least 100 MB is free by raising the quota by that amount when needed, e.g.
		/// quota 50 MB with 10 MB free becomes 150 MB. A refused or failed request is ignored.
		/// </summary>
		public ApplicationStorage() {
			try {
				using (IsolatedStorageFile storage = UserStorage) {
					long MB = 1024L * 1024L;

					long AdditionalSpaceNeeded = 100 * MB;

					long free = storage.AvailableFreeSpace;

					if (free < AdditionalSpaceNeeded) {
						storage.IncreaseQuotaTo(storage.Quota + AdditionalSpaceNeeded);
					}
				}
			}
			catch (IsolatedStorageException) {

			}

		}

		/// <summary>
		/// Nothing is written between opening and closing, so the call only makes sure AppState and
		/// its file exist. CreateNew is used only when the directory was just created, so the file
		/// cannot already be there.
		/// </summary>
		private void SaveState() {
			try {
				var storage = UserStorage;

				StreamWriter sw;

				if (!storage.DirectoryExists("AppState")) {
					storage.CreateDirectory("AppState");

					sw = new StreamWriter(new IsolatedStorageFileStream("AppState\\SavedFile.txt", FileMode.CreateNew, storage));
				}
				else {
					sw = new StreamWriter(new IsolatedStorageFileStream("AppState\\SavedFile.txt", FileMode.Append, storage));
				}

				sw.Close();
			}
			catch (Exception ex) {
				Game1.Instance.DebugLog.LogError(ex.Message, ex);
			}
		}

		public static void CopyStream(Stream input, Stream output) {
			input.CopyTo(output);
		}

		/// <summary>
		/// Rewinds sourceStream, so it must be seekable. The compressor is created with leaveOpen
		/// set, so closing it ends the Deflate data but leaves streamToSave open for the caller to
		/// close.
		/// </summary>
		public bool CompressAndSaveStream(Stream streamToSave, Stream sourceStream) {
			try {
				sourceStream.Position = 0L;

				DeflateStream outFile = new DeflateStream(streamToSave, CompressionMode.Compress, true);

				CopyStream(sourceStream, outFile);

				outFile.Flush();
				outFile.Close();


				return true;
			}
			catch (Exception ex) {
				Game1.Instance.DebugLog.LogError(ex.Message, ex);
				return false;
			}
		}

		/// <summary>
		/// Creates every missing directory along the path before opening the file, e.g.
		/// "WorldData\\a\\b.dic" ensures "WorldData" and then "WorldData\\a". Empty parts from a
		/// leading or doubled backslash are skipped.
		/// </summary>
		public Stream GetFile(string fileNameWithPath, FileMode fmode, FileAccess faccess) {
			var dirparts = fileNameWithPath.Split("\\".ToCharArray());

			var storage = UserStorage;

			string dirname = "";
			for (int i = 0; i < dirparts.Length - 1; i++) {
				string part = dirparts[i];
				if (part.Length > 0) {
					dirname += part;
					if(!storage.DirectoryExists(dirname)) {
						storage.CreateDirectory(dirname);
					}
					dirname += "\\";
				}
			}

			return new IsolatedStorageFileStream(fileNameWithPath, fmode, faccess, storage);
		}

		/// <summary>
		/// FileMode.Create truncates any earlier save of the same name. The output is closed even
		/// when compression reports false.
		/// </summary>
		public bool CompressAndSaveWorldFile(string fileName, Stream stream) {

			try {
				string savedFile = "WorldData\\" + fileName;

				Stream outFileStream = GetFile(savedFile, FileMode.Create, FileAccess.Write);

				bool result = CompressAndSaveStream(outFileStream, stream);

				outFileStream.Flush();
				outFileStream.Close();

				return result;
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
			}

			return false;
		}

		public bool GetWorldDataFileStream(string fileName, out Stream stream) {

			Stream scratchpad = null;
			// With no scratchpad, the expanded data goes into a ".temp" file next to the save.
			return GetWorldDataFileStream(fileName, out stream, ref scratchpad);
		}

		/// <summary>
		/// Expands the whole stream into memory. Both streams are rewound on success, so
		/// zippedStream must be seekable. Returns null after logging if decompression throws.
		/// </summary>
		public static Stream DecompressZippedStream(Stream zippedStream) {
			MemoryStream tempFile = new MemoryStream();

			try {
				DeflateStream decompressStream = new DeflateStream(zippedStream, CompressionMode.Decompress);

				CopyStream(decompressStream, tempFile);

			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				return null;
			}

			tempFile.Position = 0L;
			zippedStream.Position = 0L;

			return tempFile;
		}

		/// <summary>
		/// Finds WorldData .dic and .data files that are not .temp files and tries to decompress
		/// each one. A file that decompresses is left unchanged. A file that throws is taken to be
		/// uncompressed: its raw bytes are compressed, the original is moved to WorldData\\Pre_1_4,
		/// and the compressed bytes are written under the original name. A failure on one file is
		/// logged and the loop moves on. A missing WorldData counts as success.
		/// </summary>
		public bool ConvertWorlds() {
			var storage = UserStorage;

			try {

				// Get the names of the files in the directory.
				string[] files = GetFileNamesIn(storage, "WorldData");
				var allFiles = new System.Collections.Generic.List<string>();

				foreach (var file in files) {
					if (!file.Contains(".temp")) {
						if (file.Contains(".dic")) {
							allFiles.Add(file);
						}
						if (file.Contains(".data")) {
							allFiles.Add(file);
						}
					}
				}

				foreach (var file in allFiles) {
					string filename = "WorldData\\" + file;
					Stream fileStream = new IsolatedStorageFileStream(filename, FileMode.Open, storage);

					try {

						MemoryStream tempFile = new MemoryStream();
						DeflateStream decompressStream = new DeflateStream(fileStream, CompressionMode.Decompress);

						CopyStream(decompressStream, tempFile);

						fileStream.Close();
					}
					catch (Exception ex) {
						Game1.Instance.DebugLog.Log(ex.Message);
						MemoryStream tempFile = new MemoryStream();
						// The failed decompression may have read part of the file, so it is
						// rewound before the raw bytes are read.
						fileStream.Position = 0;

						try {

							byte[] data = new byte[fileStream.Length];
							fileStream.Read(data, 0, data.Length);
							byte[] cdata = DeflateStream.CompressBuffer(data);
							tempFile.Write(cdata, 0, cdata.Length);

							fileStream.Close();

							tempFile.Position = 0;

							// Create Pre_1_4 archive directory
							if (!storage.DirectoryExists("WorldData\\Pre_1_4")) {
								storage.CreateDirectory("WorldData\\Pre_1_4");
							}

							// Move file to Pre_1_4
							storage.MoveFile(filename, "WorldData\\Pre_1_4\\" + file);

							// write out compressed data to file 
							Stream converted = new IsolatedStorageFileStream(filename, FileMode.Create, storage);
							CopyStream(tempFile, converted);
							converted.Close();
						}
						catch (Exception e) {
							Game1.Instance.DebugLog.LogError(e.Message, e);
						}
					}
				}

				// Success!
				return true;

			}
			catch (DirectoryNotFoundException e) {
				Game1.Instance.DebugLog.Log(e.Message);

				// Success!
				return true;

			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
			}

			// Failure!
			return false;
		}

		/// <summary>
		/// When no saved file exists, returns true with a new, empty .temp stream, so callers
		/// cannot tell a new world from a loaded one by the result. Otherwise the save is expanded
		/// into the scratchpad if one is given, or else into a truncated .temp file.
		/// </summary>
		public bool GetWorldDataFileStream(string fileName, out Stream stream, ref Stream scratchpad) {
			try {

				string savedFile = "WorldData\\" + fileName;
				string tempFile = "WorldData\\" + fileName + ".temp";

				if (!FileExists(savedFile)) {
					stream = GetFile(tempFile, FileMode.Create, FileAccess.ReadWrite);
				}
				else {
					Stream zippedStream = GetFile(savedFile, FileMode.Open, FileAccess.ReadWrite);

					if (scratchpad != null) {
						stream = scratchpad;
					}
					else {
						stream = GetFile(tempFile, FileMode.Create, FileAccess.ReadWrite);
					}

					try {
						DeflateStream decompressStream = new DeflateStream(zippedStream, CompressionMode.Decompress);
						// CopyTo writes from the scratchpad's current position; the returned
						// stream is then rewound to 0.
						CopyStream(decompressStream, stream);
					}
					catch (Exception e) {
						Game1.Instance.DebugLog.LogError(e.Message, e);
					}

					zippedStream.Flush();
					zippedStream.Close();

					stream.Position = 0L;
					
					return true;
				}
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				stream = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Lists the store root and keeps names with at most one backslash, so files at the root or
		/// one folder deep. The folder part is dropped: "WorldData\\castle.dic" gives "castle.dic",
		/// while "castle.dic.temp" and "a\\b\\c.dic" are left out.
		/// </summary>
		public string[] GetWorldFiles() {

			var files = new string[0];

			try {
				var storage = UserStorage;

				// Get the names of the files in the directory.
				files = storage.GetFileNames();
				var allFiles = new System.Collections.Generic.List<string>();
				char[] backslash = new char[]{ '\\' };

				foreach (var file in files) {
					string[] fileparts = file.Split(backslash);

					if(fileparts.Length==0 || fileparts.Length>2)
						continue;

					var fileName = fileparts[fileparts.Length-1];

					if (fileName.Contains(".dic") && !fileName.Contains(".temp")) {
						allFiles.Add(fileName);
					}
				}

				files = allFiles.ToArray();

				return files;

			}
			catch (DirectoryNotFoundException e) {
				Game1.Instance.DebugLog.Log(e.Message);
				return files;
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				return files;
			}
		}

		/// <summary>
		/// An exception while checking is logged and reported as false, the same as a missing file.
		/// </summary>
		public bool FileExists(string fileNameComplete) {
			try {
				var storage = UserStorage;
				if (storage.FileExists(fileNameComplete)) {
					return true;
				}

				

				return false;
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				return false;
			}
		}

		/// <summary>
		/// DeleteFile skips missing files, so deleting a world with only one of its two files still
		/// works.
		/// </summary>
		public void DeleteWorld(string fileName) {
			try {
				DeleteFile("WorldData", fileName + ".dic");
				DeleteFile("WorldData", fileName + ".data");
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
			}
		}

		public void DeleteWorldTemp(string fileName) {
			try {
				DeleteFile("WorldData", fileName + ".dic.temp");
				DeleteFile("WorldData", fileName + ".data.temp");
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
			}

		}

		/// <summary>
		/// Both files must exist or the catch returns "Invalid File ( name )". For example,
		/// 1,572,864 + 524,288 bytes gives " | 2.000Mb" after the date. The slashes in the date
		/// format are escaped so they stay literal, and "h" gives a 12-hour time with no AM/PM
		/// marker.
		/// </summary>
		public string GetWorldInfo(string fileName) {

			try {
				float totalFileSize = 0;

				var storage = UserStorage;

				string savedFile = "WorldData\\" + fileName;

				using (var fileStream = storage.OpenFile(savedFile + ".dic", FileMode.Open, FileAccess.Read)) {
					totalFileSize += fileStream.Length;
					fileStream.Close();
					fileStream.Dispose();
				}

				using (var fileStream = storage.OpenFile(savedFile + ".data", FileMode.Open, FileAccess.Read)) {
					totalFileSize += fileStream.Length;
					fileStream.Close();
					fileStream.Dispose();
				}

				string date = " | " + storage.GetLastWriteTime(savedFile + ".dic").ToString("MM\\/dd\\/yyyy-h:mm:ss");

				// F3 uses the current culture, so the decimal separator can differ between
				// machines.
				string size = " | " + (totalFileSize / (1024f * 1024f)).ToString("F3") + "Mb";

				return date + size;
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				return "Invalid File ( " + fileName + " )";
			}
		}

		public long GetFileSize(string filename) {

			try {
				// GetFile creates any missing directories on the path even here, where the file is
				// only read.
				var file = GetFile(filename, FileMode.Open, FileAccess.Read);
				var length = file.Length;

				file.Close();
				file.Dispose();
				return length;
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				// -1 marks a failure. GetUsedCacheSize leaves such files out of its total.
				return -1;
			}
		}

		/// <summary>
		/// Copies from the stream's current position without rewinding it, and FileMode.Create
		/// replaces an existing file. The StreamWriter is used only for its BaseStream, and
		/// disposing it closes the file.
		/// </summary>
		public bool SaveStreamToFile(string folder, string fileName, Stream stream) {
			try {
				var storage = UserStorage;

				if (!storage.DirectoryExists(folder)) {
					storage.CreateDirectory(folder);
				}

				using (var outFile = new StreamWriter(new IsolatedStorageFileStream(folder + "\\" + fileName, FileMode.Create, storage))) {

					CopyStream(stream, outFile.BaseStream);
				}
			}
			catch (Exception ex) {
				Game1.Instance.DebugLog.LogError(ex.Message, ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The bare names of the files saved directly in folder. Saved names keep their backslashes,
		/// which this host takes as part of one name at the store's root, so the root is listed.
		/// </summary>
		private static string[] GetFileNamesIn(IsolatedStorageFile storage, string folder) {
			string prefix = folder + "\\";
			var names = new System.Collections.Generic.List<string>();

			foreach (var file in storage.GetFileNames()) {
				// Names with a further backslash after the prefix are skipped, so
				// "WorldData\\Pre_1_4\\x.dic" is not listed under WorldData, but
				// "WorldData\\x.dic" gives "x.dic".
				if (file.StartsWith(prefix) && file.IndexOf('\\', prefix.Length) < 0) {
					names.Add(file.Substring(prefix.Length));
				}
			}

			return names.ToArray();
		}

		public string[] GetFiles(string folder) {

			return GetFileNamesIn(UserStorage, folder);
		}

		/// <summary>
		/// Returns false when the file is missing. Exceptions from the delete itself are not caught
		/// here.
		/// </summary>
		public bool DeleteFile(string folder, string fileName) {

			var fullpath = folder + "\\" + fileName;

			if (!FileExists(fullpath)) {
				return false;
			}

			var storage = UserStorage;
			storage.DeleteFile(fullpath);

			return true;
		}

		/// <summary>
		/// Keeps count files and deletes the rest. For example, with 10 files and count 7, the
		/// first 3 entries of ValueArray after Build are deleted, and the keys are the files'
		/// last-write times. A folder with count or fewer files is left as is.
		/// </summary>
		public bool DeleteCacheFilesSmart(string folder, int count) {
			try {
				var storage = UserStorage;

				var filenames = GetFileNamesIn(storage, folder);

				if (filenames.Length <= count)
					return true;

				var filesByWriteTime = new BinaryArray<long, string>();
				foreach (var s in filenames) {
					var fullname = folder + "\\" + s;

					var info = storage.GetLastWriteTime(fullname);

					var fileTime = info.ToFileTime();

					filesByWriteTime.Add(fileTime, fullname);
				}

				filesByWriteTime.Build();

				var filesToDelete = filenames.Length - count;

				for (int i = 0; i < filesToDelete; i++) {
					var del = filesByWriteTime.ValueArray[i];
					storage.DeleteFile(del);
				}
			}
			catch (DirectoryNotFoundException e) {
				Game1.Instance.DebugLog.Log(e.Message);
				return true;
			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only files directly in folder are counted, and any file whose size cannot be read adds
		/// nothing.
		/// </summary>
		public long GetUsedCacheSize(string folder) {

			var files = GetFiles(folder);

			long totalsize = 0;
			foreach (var s in files) {
				var fullname = folder + "\\" + s;

				long size = GetFileSize(fullname);
				if (size != -1)
					totalsize += size;
			}
			return totalsize;
		}

		/// <summary>
		/// Returns null when the folder or file is missing or opening fails. The caller owns the
		/// returned stream and must close it.
		/// </summary>
		public Stream LoadFile(string folder, string fileName) {

			IsolatedStorageFileStream fileStream = null;
			try {

				var storage = UserStorage;

				if (!storage.DirectoryExists(folder)) {
					return null;
				}

				string fullpath = folder + "\\" + fileName;

				if (!storage.FileExists(fullpath)) {
					return null;
				}

				fileStream = storage.OpenFile(fullpath, FileMode.Open, FileAccess.Read);

			}
			catch (Exception e) {
				Game1.Instance.DebugLog.LogError(e.Message, e);
				return null;
			}

			return fileStream;
		}

		public MemoryStream LoadFileToMemory(string folder, string fileName) {

			var inFile = new MemoryStream();

			var stream = LoadFile(folder, fileName);

			// CopyTo leaves inFile positioned at its end, so the caller has to rewind it before
			// reading.
			CopyStream(stream, inFile);
			stream.Close();
			return inFile;
		}
	}
}
