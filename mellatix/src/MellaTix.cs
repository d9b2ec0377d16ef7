/*
 * Wraps file and folder work in small helpers that report failure by returning false or null
 * instead of throwing. SFiles gives one-call text and binary reads and writes; the binary ones go
 * through an SFile, which holds a FileStream with a BinaryReader or a BinaryWriter, depending on
 * how it was opened. FileUtil walks folder trees through a callback and builds copy, move and
 * delete on that walk, using SPath to turn found paths into relative ones. SPath keeps a path as
 * given, with environment variables expanded, and works out its absolute, slashed and wildcard
 * forms each time they are read. SMime maps file extensions to MIME types from a text resource
 * that it loads once.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Xml.Serialization;

using K4os.Compression.LZ4;

namespace mellatix {
	////////////////////////////////////////////

	// ファイルストリームのラップクラス
	public static class SFiles
	{
		// 外部設定ファイルを読み込み CallBack 関数で処理するスタティック関数
		public static bool ReadConfigFile(String path, Func<String, int, bool> callback, String comment = "//", String multiCommentStart = "/*", String multiCommentEnd = "*/", String encoding = null)
		{
			// Strips line and block comments, trims each line and passes each non-empty line to
			// callback with its 1-based line number. A false from callback stops reading, but the
			// method still returns true; only an I/O error gives false.
			try {
				bool multiComment = false;
				int comPos, comPos2;

				// lineCounter advances on every physical line, blank and comment-only ones
				// included, so the numbers passed to callback match the file.
				int lineCounter = 1;
				using StreamReader reader = new StreamReader(path, StringUtil.GetEncoding(encoding));
				while (!reader.EndOfStream) {
					String line = reader.ReadLine();

					if (multiComment) {
						// While inside a block comment only the block end matters; a single-line
						// marker before or without it is part of the comment.
						comPos = line.IndexOf(multiCommentEnd);
						if (comPos < 0) {
							lineCounter++;
							continue;
						}
						// Skips past the closing marker, whatever its length.
						line = line.Substring(comPos + multiCommentEnd.Length);
						multiComment = false;
					}

					comPos = line.IndexOf(comment);
					comPos2 = line.IndexOf(multiCommentStart);
					if (comPos >= 0 && comPos2 >= 0) {
						if (comPos < comPos2) {
							line = line.Substring(0, comPos);
						} else {
							line = line.Substring(0, comPos2);
							// The rest of this line is dropped without looking for an end marker
							// on it, so the block closes only on a following line.
							multiComment = true;
						}
					} else if (comPos >= 0) {
						line = line.Substring(0, comPos);
					} else if (comPos2 >= 0) {
						line = line.Substring(0, comPos2);
						multiComment = true;
					}

					line = line.Trim();
					if (line.Length > 0 && !callback(line, lineCounter)) {
						break;
					}
					lineCounter++;
				}
				reader.Close();

			} catch (System.Exception) {
				return false;
			}

			return true;
		}

		// テキストファイル読み込み
		public static String ReadTextFile(String path, String encoding = null)
		{
			// Joins lines with "\n" whatever the file used, so CRLF becomes LF and the text ends
			// with "\n" whenever the file has a line; an empty file gives "" and an error gives
			// null.
			try {
				using StreamReader reader = new StreamReader(path, StringUtil.GetEncoding(encoding));
				StringBuilder builder = new StringBuilder();

				while (!reader.EndOfStream) {
					String line = reader.ReadLine() + "\n";
					builder.Append(line);
				}
				reader.Close();

				return builder.ToString();

			} catch (System.Exception) {
				return null;
			}
		}

		// テキストファイル読み込み
		public static String[] ReadTextFileLines(String path, Boolean excludeEmptyLine = false, String encoding = null)
		{
			try {
				using StreamReader reader = new StreamReader(path, StringUtil.GetEncoding(encoding));
				List<String> list = new List<String>();

				while (!reader.EndOfStream) {
					String line = reader.ReadLine();

					// With excludeEmptyLine, kept lines are also trimmed, so "  x " comes back as
					// "x"; without it, lines are returned unchanged.
					if (excludeEmptyLine) {
						line = line.Trim();
						if (line.Length > 0) {
							list.Add(line);
						}
					} else {
						list.Add(line);
					}
				}
				reader.Close();

				return list.ToArray();

			} catch (System.Exception) {
				return null;
			}
		}

		// テキストファイル書き込み
		public static bool WriteTextFile(String path, String text, bool append = false, String encoding = null)
		{
			// append false replaces any existing file; true adds the text at its end, creating the
			// file if it is absent.
			try {
				using StreamWriter writer = new StreamWriter(path, append, StringUtil.GetEncoding(encoding));
				writer.Write(text);
				writer.Close();

			} catch (System.Exception) {
				return false;
			}

			return true;
		}

		// テキストファイル書き込み
		public static bool WriteTextFileLines(String path, String[] lines, bool append = false, String encoding = null)
		{
			try {
				using StreamWriter writer = new StreamWriter(path, append, StringUtil.GetEncoding(encoding));
				// WriteLine ends every line, the last one included, with the writer's newline.
				foreach (String line in lines) {
					writer.WriteLine(line);
				}
				writer.Close();

			} catch (System.Exception) {
				return false;
			}

			return true;
		}


		// バイナリ一括読み込み
		public static byte[] ReadBinaryFile(String path, int size = -1)
		{
			// size -1 reads the whole file; null means the file could not be opened.
			var sf = new SFile();
			if (sf.Open(path, true)) {
				byte[] byteArray = sf.ReadBytes(size);
				sf.Close();
				return byteArray;
			}
			return null;
		}

		// バイナリ読み込み（サイズ指定）
		public static byte[] ReadBinaryFileOffset(String path, int offset, int size = -1)
		{
			var sf = new SFile();
			if (sf.Open(path, true)) {
				// With size -1, ReadBytes asks for the full file length and BinaryReader stops at
				// the end, so the result is everything from offset on: a 100-byte file with offset
				// 30 gives 70 bytes.
				sf.Seek(offset, SeekOrigin.Begin);
				byte[] byteArray = sf.ReadBytes(size);
				sf.Close();
				return byteArray;
			}
			return null;
		}

		// バイナリ書き込み（offset指定）
		public static bool WriteBinaryFile(String path, byte[] array, int startIndex = 0, int size = -1)
		{
			// Opening with false creates or truncates the file; false comes back only when that
			// open fails, while an ArgumentException from WriteBytes reaches the caller.
			var sf = new SFile();
			if (sf.Open(path, false)) {
				sf.WriteBytes(array, startIndex, size);
				sf.Close();

				return true;
			}
			return false;
		}
	}


	// ファイルストリームのラップクラス
	// Encodingは扱わないのでStringデータの読み書きには注意すること
	public class SFile : IDisposable
	{
		/// <summary>
		/// At most one of _reader and _writer is set, matching the mode passed to Open; both are
		/// null while nothing is open.
		/// </summary>
		private FileStream _stream;
		private BinaryReader _reader;
		private BinaryWriter _writer;

		public BinaryReader Reader {
			get {
				return _reader;
			}
		}
		public BinaryWriter Writer {
			get {
				return _writer;
			}
		}
		/// <summary>
		/// Asks for Length bytes from the current position, so fewer come back once the position
		/// has moved past the start.
		/// </summary>
		public ByteBuffer GetByteBuffer()
		{
			return new ByteBuffer(Reader.ReadBytes((int)Length));
		}
		public void SetByteBuffer(ByteBuffer bf)
		{
			Writer.Write(bf.ToArray());
		}
		
		// 部分的なデータ読み込み
		public byte[] ReadBytes(int size = -1)
		{
			// Returns null when the file was opened for writing or not opened at all.
			if (_reader != null) {
				if (size < 0) {
					size = (int)_reader.BaseStream.Length;
				}
				return _reader.ReadBytes(size);
			}
			return null;
		}

		// 部分的なデータ書き込み
		public void WriteBytes(byte[] array, int startIndex = 0, int size = -1)
		{
			// Does nothing unless opened for writing. A negative size means the rest of array:
			// length 10 with startIndex 4 gives size 6, while startIndex 12 gives -2 and throws.
			if (_writer != null) {
				if (size < 0) {
					size = array.Length - startIndex;
				}

				if (size < 0 || (startIndex + size) > array.Length) {
					throw new ArgumentException("Specified startIndex or size is illegal.");
				}

				_writer.Write(array, startIndex, size);
			}
		}

		public SFile()
		{
		}

		public bool Open(String path, bool readflag)
		{
			// A second Open on an instance that is already open returns false and leaves the first
			// file open; call Close before reusing the instance.
			if (_stream != null) {
				return false;
			}

			try {
				if (readflag) {
					_stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
					_reader = new BinaryReader(_stream);
				} else {
					// Write mode uses FileMode.Create, which truncates an existing file, and
					// FileShare.None, which keeps others from opening it until Close.
					_stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
					_writer = new BinaryWriter(_stream);
				}
				return true;

			} catch (System.Exception) {
				return false;
			}
		}

		public void Close()
		{
			// Calling Close again, or before Open, does nothing because _stream is null; Dispose
			// routes here so SFile works in a using block.
			if (_stream != null) {
				_stream.Close();
				_stream = null;

				if (_reader != null) {
					_reader.Close();
					_reader = null;
				}
				if (_writer != null) {
					_writer.Close();
					_writer = null;
				}
			}
		}

		public void Dispose()
		{
			Close();
		}

		public long Seek(long offset, SeekOrigin org)
		{
			// Seek, Length and Position all return 0 when no file is open.
			if (_stream != null) {
				return _stream.Seek(offset, org);
			}
			return 0;
		}

		public long Length {
			get {
				if (_stream != null) {
					return _stream.Length;
				}
				return 0;
			}
		}

		public long Position {
			get {
				if (_stream != null) {
					return _stream.Position;
				}
				return 0;
			}
		}

	}



	////////////////////////////////////////////

	// ディレクトリ走査のデリゲートの戻り値: Skip はそのディレクトリに入らない、Break は走査を中止する。
	public enum FindFirstFileReturn { Continue, Skip, Break }

	// 走査で見つかったものの種別: ReturnDir はサブディレクトリの走査を終えて戻ったとき。
	public enum FileKind { File, Dir, ReturnDir }

	public static class FileUtil
	{
		// ディレクトリ走査処理用のデリゲート定義
		// path に見つかったパスが入り、kind に種別(ファイル|ディレクトリ)が入る。
		// Breakを返すと走査が中止される。
		public delegate FindFirstFileReturn FindFirstAction(SPath path, FileKind kind);


		// ディレクトリ走査（プレフィックスマッチング）
		// procDir true:ディレクトリも処理する subDir:trueの場合再帰的に走査する
		public static int? FindFirstFile(String dir, bool procDir, bool subDir, FindFirstAction action)
		{
			return FindFirstFile(dir, procDir, subDir, action, false /*isSort*/, true/*first*/);
		}

		// FindFirstFileの結果にソートをかけて返す
		// Dirの返却はFindFirstFileと異なるので使う時は注意。
		public static int? FindFirstFileSorted(String dir, bool procDir, bool subDir, FindFirstAction action)
		{
			// Sorts the folders and the files of each folder by lower-cased full path, so the
			// visiting order does not depend on the file system's enumeration order.
			return FindFirstFile(dir, procDir, subDir, action, true /*isSort*/, true/*first*/);
		}


		public static int? FindFirstFile(String dir, bool procDir, bool subDir, FindFirstAction action, bool isSort, bool firstCall)
		{
			// 拡張子フィルター対応
			int result = 0;
			SPath pt = SPath.FromPath(dir);
			String filter = "*";
			if (pt.IsWildcard) {
				filter = pt.Name;
				pt = SPath.FromPath(pt.Directory);
			}

			// Folders are visited only when procDir is true, so subDir has no effect without it.
			// In each folder, every subfolder is reported and walked into before any file of that
			// folder.
			if (procDir) {
				// ディレクトリ列挙
				IEnumerable<String> dirs;
				try {
					dirs = Directory.EnumerateDirectories(pt, "*", SearchOption.TopDirectoryOnly);
				} catch (Exception) {
					return null;
				}
				if (isSort) {
					dirs = dirs.OrderBy(v => v.ToLower());
				}
				foreach (String s in dirs) {
					// Every callback counts toward result, Skip ones included; Skip only keeps the
					// walk out of that folder.
					FindFirstFileReturn r = action(SPath.FromPath(s), FileKind.Dir);
					result++;
					if (r == FindFirstFileReturn.Break) {
						return null;
					}
					if (r != FindFirstFileReturn.Skip) {
						if (subDir) {
							// The filter is appended again so the same file pattern applies at
							// every depth. A null from the nested walk, caused by Break or a
							// folder that cannot be listed, ends the whole walk with null.
							int? n = FindFirstFile(Path.Combine(s, filter), procDir, subDir, action, isSort, false/*first*/);
							if (n != null) {
								result += (int)n;
							} else {
								return null;
							}
						}
					}
				}
			}

			// ファイル列挙
			IEnumerable<String> files;
			files = Directory.EnumerateFiles(pt, filter, SearchOption.TopDirectoryOnly);
			if (isSort) {
				files = files.OrderBy(v => v.ToLower());
			}
			foreach (String s in files) {
				FindFirstFileReturn r = action(SPath.FromPath(s), FileKind.File);
				result++;
				if (r == FindFirstFileReturn.Break) {
					return null;
				}
			}

			// ディレクトリ呼び戻し
			if (procDir && subDir && !firstCall) {
				if (action(pt, FileKind.ReturnDir) == FindFirstFileReturn.Break) {
					return null;
				}
			}

			return result;
		}

		// ファイルの最終更新日時をチェックしてsrcFileの方が新しければtrue
		public static bool IsFileUpdate(String srcFile, String targetFile)
		{
			// A missing source gives false, a missing target gives true, and equal times give
			// false because the test is strictly newer.
			if (!File.Exists(srcFile)) {
				return false;
			}
			DateTime srcTime = File.GetLastWriteTime(srcFile);

			if (File.Exists(targetFile)) {
				DateTime targetTime = File.GetLastWriteTime(targetFile);
				return (srcTime > targetTime);
			}

			return true;
		}

		// ファイル/ディレクトリのコピー
		public static bool Copy(String srcPath, String destPath)
		{
			SPath srcPt = new SPath(srcPath);
			SPath destPt = new SPath(destPath);

			// A folder source is copied into destPath when that is absent or a folder; if it is an
			// existing file, the file branch below is tried instead.
			if (srcPt.IsDirectory) {
				if ((!destPt.IsExists) || (destPt.IsExists && destPt.IsDirectory)) {
					try {
						Directory.CreateDirectory(destPt.FullPath);
					} catch (IOException) {
						return false;
					} catch (UnauthorizedAccessException) {
						return false;
					}
					// A failed file or folder does not stop the walk; it only sets hasError, so as
					// much as possible is copied before false is returned.
					bool hasError = false;
					// Found paths are taken relative to the source root, the folder of a wildcard source.
					SPath srcRoot = srcPt.IsWildcard ? SPath.FromPath(srcPt.Directory) : srcPt;
					// A folder that cannot be listed makes the walk give null, which counts as an error.
					int? walked = FindFirstFile(srcPath, true/*proc dir*/, true/*subdir*/, (path, kind) =>
					{
						// With source "C:/a" and destination "D:/b", a found "C:/a/x/y.txt" has
						// relative path "x/y.txt" and goes to "D:/b/x/y.txt". Folders are reported
						// before their contents, so each target folder exists before files are
						// copied into it.
						var dest = SPath.FromPath(((String)destPt) + "/" + srcRoot.GetRelative(path).Path);
						if (kind == FileKind.File) {
							try {
								File.Copy(path, dest.FullPath, true);
							} catch (IOException) {
								hasError = true;
							} catch (UnauthorizedAccessException) {
								hasError = true;
							}
						} else if (kind == FileKind.Dir) {
							try {
								Directory.CreateDirectory(dest.FullPath);
							} catch (IOException) {
								hasError = true;
							} catch (UnauthorizedAccessException) {
								hasError = true;
							}
						}
						return FindFirstFileReturn.Continue;
					});

					return !hasError && walked != null;
				}
			}
			// A file overwrites an existing file at destPath; an existing folder there gives
			// false.
			if ((!destPt.IsExists) || (destPt.IsExists && destPt.IsFile)) {
				try {
					File.Copy(srcPath, destPath, true);
					return true;
				} catch (IOException) {
					return false;
				} catch (UnauthorizedAccessException) {
					return false;
				}
			}
			return false;
		}

		// ファイル/ディレクトリの移動
		public static bool Move(String srcPath, String destPath)
		{
			// The source is removed only after a successful copy, and the true returned reflects
			// the copy alone.
			if (Copy(srcPath, destPath)) {
				Delete(srcPath);
				return true;

			} else {
				return false;
			}
		}

		// ファイル/ディレクトリの削除
		public static bool Delete(string targetPath)
		{
			try {
				// Files are set to Normal first so read-only ones can be deleted, and folders are
				// emptied depth first before removal. A path that is neither a file nor a folder
				// gives false.
				if (Directory.Exists(targetPath)) {
					foreach (string file in Directory.GetFiles(targetPath)) {
						File.SetAttributes(file, FileAttributes.Normal);
						File.Delete(file);
					}
					foreach (string directory in Directory.GetDirectories(targetPath)) {
						if (!Delete(directory)) {
							return false;
						}
					}
					Directory.Delete(targetPath, false);
					return true;

				} else {
					if (File.Exists(targetPath)) {
						File.Delete(targetPath);
						return true;
					}
				}
				return false;

			} catch (IOException) {
				return false;
			} catch (UnauthorizedAccessException) {
				return false;
			}

		}

		// ストリームのコピー（メモリに展開する必要がないのでO(1)）
		public static int StreamCopy(Stream src, Stream dest, int bufferSize = 32768)
		{
			var buffer = new byte[bufferSize];

			int total = 0;
			while (true) {
				// Reads until Read returns 0, starting from each stream's current position; total
				// counts the bytes written.
				int len = src.Read(buffer, 0, bufferSize);
				if (len <= 0) {
					break;
				}

				dest.Write(buffer, 0, len);
				total += len;
			}

			return total;
		}

		// ショートカット(.lnk)ファイル作成
		public static bool CreateShortCut(String shortcutDir, String applicationPath, String arguments = null)
		{
			try {
				// The shortcut is named after the program's ProductName from its version info, and
				// DeleteShortCut finds it by the same rule. It uses icon 0 of the program, and
				// WindowStyle 1 opens a normal window.
				FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(applicationPath);
				var wsh = new IWshRuntimeLibrary.WshShell();
				String shortcutPath = Path.Combine(shortcutDir, fvinfo.ProductName + ".lnk");
				var shortcut = wsh.CreateShortcut(shortcutPath) as IWshRuntimeLibrary.IWshShortcut;
				shortcut.TargetPath = applicationPath;
				shortcut.IconLocation = applicationPath + ",0";
				shortcut.Arguments = arguments == null ? "" : arguments;
				shortcut.WorkingDirectory = Path.GetDirectoryName(applicationPath);
				shortcut.WindowStyle = 1;
				shortcut.Description = fvinfo.FileDescription;
				shortcut.Save();

				// Releases the Windows Script Host COM objects now rather than at garbage
				// collection.
				Marshal.FinalReleaseComObject(shortcut);
				Marshal.FinalReleaseComObject(wsh);

				return true;
			} catch (Exception) {
				return false;
			}
		}

		// ショートカット(.lnk)ファイル削除
		public static bool DeleteShortCut(String shortcutDir, String applicationPath)
		{
			FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(applicationPath);
			String shortcutPath = Path.Combine(shortcutDir, fvinfo.ProductName + ".lnk");

			try {
				// File.Delete does not throw for a missing file, so an absent shortcut still gives
				// true.
				File.Delete(shortcutPath);
				return true;
			} catch (Exception) {
				return false;
			}
		}
	}


	////////////////////////////////////////////

	// パスに対しての情報取得など追加した.Net pathインスタンスクラス
	// .Net標準のpathではVisualStudioでデバッグ実行する場合にディレクトリ指定に困る。
	// また相対パスで_pathを記録しておくと色々と操作がしやすくなるので
	// System.IO.Path をラップしたクラスを用意した。
	// また（通常はできないが）URI変換を可能にした。
	// Serializable対応しているので、設定ファイルなどにも使える
	[Serializable]
	public class SPath
	{
		/// <summary>
		/// Set from _path by the Path setter and copied by Copy; ChangeToFullPath also updates
		/// _relative.
		/// </summary>
		protected bool _relative;
		protected bool _wildcard;

		// よく利用するinner値などを読みやすい形でキャストできるようにしておく
		public static implicit operator String(SPath path)
		{
			// Converting to String gives the absolute path with forward slashes, which the copy
			// walk and Equals build on.
			return path.SlashedFullPath;
		}
		public String Name {
			get {
				if (_path.Length == 0) return "";

				return System.IO.Path.GetFileName(_path);
			}
		}
		public String NameWithoutExtension {
			get {
				if (_path.Length == 0) return "";

				if (!_wildcard) {
					return System.IO.Path.GetFileNameWithoutExtension(_path);
				}
				return "";
			}
		}
		/// <summary>
		/// The folder of the absolute path; a root such as "C:\" has none, so the root itself is
		/// returned.
		/// </summary>
		public virtual String Directory {
			get {
				if (_path.Length == 0) return "";

				String dir = System.IO.Path.GetDirectoryName(FullPath);
				if (dir == null) {
					return FullPath;
				} else if (dir.Length == 0) {
					return ".";
				} else {
					return dir;
				}
			}
		}
		public virtual String SlashedDirectory {
			get {
				return Directory.ToSlash();
			}
		}
		/// <summary>
		/// Returns the extension without its dot: "a.tar.gz" gives "gz", while wildcards and names
		/// without an extension give "".
		/// </summary>
		public String Extension {
			get {
				if (_path.Length == 0) return "";

				if (!_wildcard) {
					var ext = System.IO.Path.GetExtension(_path);
					if (ext != "") {
						return ext.Substring(1);
					}
				}
				return "";
			}
		}
		/// <summary>
		/// Returns -1 for folders, wildcards and missing files.
		/// </summary>
		public virtual long Size {
			get {
				if (IsFile) {
					return new FileInfo(_path).Length;
				}
				return -1;
			}
		}
		public virtual DateTime? LastModified {
			get {
				if (IsFile) {
					return File.GetLastWriteTime(_path);
				}
				return null;
			}
		}
		public bool HasExtension {
			get {
				if (_path.Length == 0) return false;

				return System.IO.Path.HasExtension(_path);
			}
		}
		public bool IsRelative {
			get {
				return _relative;
			}
		}
		public virtual bool IsRoot {
			get {
				if (_path.Length == 0) return false;

				// Compares after slashing and lower-casing, so "c:/" and "C:\" both count as a
				// root.
				return (System.IO.Path.GetPathRoot(FullPath).ToSlash().ToLower() == FullPath.ToSlash().ToLower());
			}
		}
		public bool IsWildcard {
			get {
				return _wildcard;
			}
		}
		/// <summary>
		/// Made absolute against the current directory at each read, so a relative SPath follows
		/// later changes of that directory. For a wildcard, only the folder part is made absolute
		/// and the pattern name is joined back on.
		/// </summary>
		public virtual String FullPath {
			get {
				if (_path.Length == 0) return "";

				if (!_wildcard) {
					return StringUtil.PathNormalize(System.IO.Path.GetFullPath(_path)).ToDirSeparator();
				} else {
					return StringUtil.PathNormalize(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_path)), Name)).ToDirSeparator();
				}
			}
		}
		protected String _path = "";
		public virtual String Path {
			get {
				return _path;
			}
			set {
				// %NAME% references are expanded once, when the path is set, and both flags are
				// worked out from the expanded text.
				_path = System.Environment.ExpandEnvironmentVariables(value);
				_relative = !IsFullPath(_path);
				_wildcard = IsPathWildcard(_path);
			}
		}
		public virtual String SlashedFullPath {
			get {
				return FullPath.ToSlash();
			}
		}
		public String SlashedPath {
			get {
				return Path.ToSlash();
			}
		}
		public virtual System.Uri URI {
			get {
				return Resource.Uri(this);
			}
		}
		public virtual bool IsExists {
			get {
				// A wildcard path counts as existing, and as a folder, when its folder exists.
				if (!_wildcard) {
					return (File.Exists(FullPath) || System.IO.Directory.Exists(FullPath));
				} else {
					return System.IO.Directory.Exists(Directory);
				}
			}
		}
		public virtual bool IsFile {
			get {
				if (!_wildcard) {
					return File.Exists(FullPath);
				}
				return false;
			}
		}
		public virtual bool IsDirectory {
			get {
				if (!_wildcard) {
					return System.IO.Directory.Exists(FullPath);
				} else {
					return System.IO.Directory.Exists(Directory);
				}
			}
		}
		public virtual SPath Clone()
		{
			return new SPath(this);
		}
		public virtual void Copy(SPath s)
		{
			_path = s._path;
			_relative = s._relative;
			_wildcard = s._wildcard;
		}
		/// <summary>
		/// Only _path changes here and in both Combine methods; _relative and _wildcard keep the
		/// values from the last Path set or Copy.
		/// </summary>
		public void ChangeExtension(String ext)
		{
			_path = System.IO.Path.ChangeExtension(_path, ext);
		}
		public void Combine(String path)
		{
			_path = System.IO.Path.Combine(_path, path);
		}
		public void Combine(SPath path)
		{
			_path = System.IO.Path.Combine(_path, path._path);
		}
		public void ChangeToFullPath()
		{
			_path = FullPath;
			_relative = !System.IO.Path.IsPathRooted(_path);
		}
		public SPath GetRelative(SPath path)
		{
			// Prefix test with case that ends at a separator: "C:/ab" is not under "C:/a", and a
			// difference in letter case gives null.
			if (path.SlashedFullPath.IndexOf(SlashedFullPath) == 0) {
				// With this "C:/a" and path "C:/a/b/c.txt", "/b/c.txt" is left and returned as
				// "b/c.txt"; the same path gives an empty SPath.
				String relative = path.SlashedFullPath.Substring(SlashedFullPath.Length);
				if (relative.StartsWith("/") || relative.StartsWith("\\")) {
					relative = relative.Substring(1);
				} else if (relative.Length > 0 && !SlashedFullPath.EndsWith("/")) {
					return null;
				}
				return new SPath(relative);
			} else {
				return null;
			}
		}

		public SPath(String path)
		{
			Path = path;
		}
		public SPath()
		{
		}
		public SPath(SPath s)
		{
			Copy(s);
		}

		public static SPath FromPath(String path)
		{
			return new SPath(path);
		}

		public static SPath FromApplicationDirectoryBase(String path = null)
		{
			// The folder of the entry assembly's file, with path joined under it when given.
			var pt = new SPath(Assembly.GetEntryAssembly().Location);
			pt = new SPath(pt.Directory);
			if (path != null) {
				pt.Combine(path);
			}
			return pt;
		}
		public static SPath FromApplicationDataDirectoryBase(String path = null)
		{
			// ACLによってアクセスが禁じられていたら、例外: Environment.GetFolderPathのドキュメントを参照
			var pt = new SPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
			if (path != null) {
				pt.Combine(path);
			}
			return pt;
		}
		public static SPath FromTempBase(String path = null)
		{
			var pt = new SPath(System.IO.Path.GetTempPath());
			if (path != null) {
				pt.Combine(path);
			}
			return pt;
		}
		public static SPath FromTempFileName()
		{
			// GetTempFileName creates an empty file on disk and returns its name.
			return new SPath(System.IO.Path.GetTempFileName());
		}
		public static SPath FromUri(Uri uri)
		{
			return FromPath(uri.LocalPath + System.Uri.UnescapeDataString(uri.Fragment));
		}


		// スラッシュかバックスラッシュで始まる場合、もしくは Windowsドライブ文字
		// が含まれている場合はフルパスと判断する。今のところ相対パスは想定しない。
		public static bool IsFullPath(String path)
		{
			// Any colon counts, so "C:foo" is treated as full; everything else is relative.
			return (path.StartsWith('/') || path.StartsWith('\\') || (path.IndexOf(":") >= 0));
		}

		/// <summary>
		/// Matches paths that hold "?" or "*" anywhere.
		/// </summary>
		static Regex s_wildcardRegex = new Regex(@"[?\*]");	// ワイルドカード正規表現
		public static bool IsPathWildcard(String path)
		{
			return (s_wildcardRegex.IsMatch(path));
		}

		// 対象が同一か調べる場合に用いる
		public override int GetHashCode()
		{
			// Hashes ignoring case, as Equals compares.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(SlashedFullPath);
		}

		// 対象が同一か調べる場合に用いる
		public override bool Equals(Object obj)
		{
			// Two SPath objects are equal when their absolute slashed paths match ignoring case,
			// so a relative and an absolute form of one file compare equal.
			SPath pt = obj as SPath;
			if (pt == null) {
				return false;
			}
			return pt.SlashedFullPath.Equals(this.SlashedFullPath, StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return FullPath;
		}

	}
}


namespace mellatix {

	// MIMEタイプを調べるクラス
	public class SMime
	{
		// シングルトンクラス
		private static SMime s_self;
		/// <summary>
		/// The instance is created on first use, and the MIME table is built once at that point.
		/// </summary>
		public static SMime Instance {
			get {
				if (s_self == null) {
					s_self = new SMime();
				}
				return s_self;
			}
		}
		private Dictionary<string, string> _mimeTypes = new Dictionary<string, string>();

		private SMime()
		{
			// ファイル拡張子/MIME-Typeの組み合わせデータ作成
			SetMimeTypes();
		}
		/// <summary>
		/// Path.GetExtension gives "" for a name without an extension, which falls through to the
		/// default type.
		/// </summary>
		public String GetMimeFromFile(String filename)
		{
			return GetMime(Path.GetExtension(filename));
		}
		/// <summary>
		/// A leading dot is removed and the rest lower-cased, so ".PNG" looks up "png"; an unknown
		/// or empty extension gives "application/octet-stream".
		/// </summary>
		public String GetMime(String extension)
		{
			if (extension.StartsWith(".")) {
				extension = extension.Substring(1);
			}
			extension = extension.ToLower();
			if (_mimeTypes.ContainsKey(extension)) {
				return _mimeTypes[extension];
			} else {
				return "application/octet-stream";
			}
		}
		private void SetMimeTypes()
		{
			// リソースからファイル拡張子/MIMEType情報の読み込みと設定
			string text = Resource.ReadTextResource("resources/mimeTypes.txt", null, typeof(SMime));
			// The resource holds pairs of lines: space-separated extensions, then the MIME type
			// for them. A lone last line is ignored because the loop counts whole pairs, and an
			// extension seen before keeps its first type.
			var list = text.Split('\n');
			for (int i = 0; i < (list.Length / 2); i++) {
				var exts = list[i * 2].Split(' ');
				var mimetype = list[i * 2 + 1].Trim();
				foreach (var ext in exts) {
					var extension = ext.Trim().ToLower();
					if (extension.Length > 0 && !_mimeTypes.ContainsKey(extension)) {
						_mimeTypes.Add(extension, mimetype);
					}
				}
			}
		}
	}

}
