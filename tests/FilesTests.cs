// Tests of the file jobs of mellatix: config files, text and binary files, folder walks, copies,
// shortcuts, paths and MIME types (M1-M8).
using System;
using System.Collections.Generic;
using System.IO;
using mellatix;
using Xunit;

namespace Tests
{
	public class FilesTests
	{
		[Fact]
		public void M1_ReadConfigFile_DropsCommentsAndStopsOnFalse()
		{
			string file = Path.Combine(TestUtil.TempDir(), "app.conf");
			File.WriteAllLines(file, new[] {
				"// header", "alpha = 1 // trailing", "/* block", "still */ beta = 2", "", "gamma = 3", "delta = 4" });
			var read = new List<string>();
			Assert.True(SFiles.ReadConfigFile(file, (line, no) => { read.Add(no + ":" + line); return !line.StartsWith("gamma"); }));
			Assert.Equal(new[] { "2:alpha = 1", "4:beta = 2", "6:gamma = 3" }, read);

			// A block end of another length than two is skipped whole.
			File.WriteAllLines(file, new[] { "a <!-- x", "y --> b", "c # note" });
			read.Clear();
			// The three extra arguments replace the default line comment and the block start and
			// end markers.
			SFiles.ReadConfigFile(file, (line, no) => { read.Add(line); return true; }, "#", "<!--", "-->");
			Assert.Equal(new[] { "a", "b", "c" }, read);

			// Inside a block only its end counts: a "//" line is dropped, a "//" before the end is not used.
			File.WriteAllLines(file, new[] { "a = 1", "/* old", "b = 2 // was 3", "*/", "c = 3", "/* header", "note // x */ k = v", "m = 1" });
			read.Clear();
			SFiles.ReadConfigFile(file, (line, no) => { read.Add(no + ":" + line); return true; });
			// The no argument counts file lines from 1, so dropped lines leave gaps. The second to
			// fourth and the sixth lines lie in blocks.
			Assert.Equal(new[] { "1:a = 1", "5:c = 3", "7:k = v", "8:m = 1" }, read);

			// A file that can't be opened gives false rather than an exception.
			Assert.False(SFiles.ReadConfigFile(file + ".missing", (line, no) => true));
		}

		[Fact]
		public void M2_TextFilesAndLines_InNamedEncoding()
		{
			string dir = TestUtil.TempDir();
			string file = Path.Combine(dir, "text.txt");
			// "utf-16" writes UTF-16 with its byte-order mark. The appending write that follows
			// adds no second mark, as the read shows.
			Assert.True(SFiles.WriteTextFile(file, "日本語\r\nline 2", false, "utf-16"));
			Assert.True(SFiles.WriteTextFile(file, "\nappended", true, "utf-16"));
			Assert.Equal(System.Text.Encoding.Unicode.GetPreamble(), File.ReadAllBytes(file)[..2]);
			// Reading ends every line with "\n", including the last, so "\r\n" and the missing
			// final break both come back changed.
			Assert.Equal("日本語\nline 2\nappended\n", SFiles.ReadTextFile(file, "utf-16"));

			Assert.True(SFiles.WriteTextFileLines(file, new[] { " one ", "", "two" }));
			// Without an encoding name, no byte-order mark is written, and the file starts with
			// the text itself.
			Assert.Equal(new byte[] { (byte)' ', (byte)'o' }, File.ReadAllBytes(file)[..2]);
			Assert.Equal(new[] { " one ", "", "two" }, SFiles.ReadTextFileLines(file));
			// Passing true trims each line and drops empty ones. "UTF-8N" is accepted as an
			// encoding name.
			Assert.Equal(new[] { "one", "two" }, SFiles.ReadTextFileLines(file, true, "UTF-8N"));

			// A missing file, a missing folder or an unknown encoding name comes back as null or
			// false, not as an exception.
			Assert.Null(SFiles.ReadTextFile(Path.Combine(dir, "missing.txt")));
			Assert.Null(SFiles.ReadTextFileLines(Path.Combine(dir, "missing.txt")));
			Assert.False(SFiles.WriteTextFile(Path.Combine(dir, "no", "such.txt"), "x"));
			Assert.False(SFiles.WriteTextFile(file, "x", false, "no-such-encoding"));
		}

		[Fact]
		public void M3_BinaryFiles_WholeAndFromOffset()
		{
			string dir = TestUtil.TempDir();
			string file = Path.Combine(dir, "data.bin");
			byte[] data = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			// Writing from offset 3 stores bytes 3 to 9, a 7-byte file. Offsets below count from
			// the file's start: offset 1 for 2 bytes is 4 and 5, and offset 2 to the end is 5 to
			// 9.
			Assert.True(SFiles.WriteBinaryFile(file, data, 3));
			Assert.Equal(data[3..], SFiles.ReadBinaryFile(file));
			Assert.Equal(new byte[] { 4, 5 }, SFiles.ReadBinaryFileOffset(file, 1, 2));
			Assert.Equal(data[5..], SFiles.ReadBinaryFileOffset(file, 2));

			using (var sf = new SFile()) {
				Assert.True(sf.Open(file, false));
				// A second Open on an SFile that is already open fails with false.
				Assert.False(sf.Open(file, false));
				// The file now holds 2, 3 and 4, then the int's four bytes, 7 in all, which Length
				// shows after reopening.
				sf.WriteBytes(data, 2, 3);
				var buffer = new ByteBuffer(16);
				buffer.PutInt(0x01020304);
				sf.SetByteBuffer(buffer);
				// Offset 8 plus count 3 runs past the 10-byte array, so this throws.
				Assert.Throws<ArgumentException>(() => sf.WriteBytes(data, 8, 3));
				sf.Close();
				Assert.True(sf.Open(file, true));
				Assert.Equal(7, sf.Length);
				sf.Seek(3, SeekOrigin.Begin);
				// The int read back at offset 3 equals the one written, so ByteBuffer's byte order
				// round-trips through the file.
				Assert.Equal(0x01020304, sf.GetByteBuffer().GetInt());
				sf.Seek(1, SeekOrigin.Begin);
				Assert.Equal(new byte[] { 3, 4 }, sf.ReadBytes(2));
				Assert.Equal(3, sf.Position);
			}
			Assert.Null(SFiles.ReadBinaryFile(Path.Combine(dir, "missing.bin")));
			Assert.False(SFiles.WriteBinaryFile(Path.Combine(dir, "no", "such.bin"), data));
		}

		/// <summary>
		/// Creates five files, each holding its own relative path as text. Only a.log fails the
		/// *.txt pattern, and Sub1 and sub2 differ in case.
		/// </summary>
		static string MakeTree()
		{
			string root = TestUtil.TempDir();
			foreach (string file in new[] { "b.txt", "a.log", "Sub1/c.txt", "Sub1/deep/d.txt", "sub2/e.txt" }) {
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
				File.WriteAllText(Path.Combine(root, file), file);
			}
			return root;
		}

		/// <summary>
		/// The result counts Dir and File calls but not ReturnDir. A full walk has three folders
		/// and four .txt files, giving 7. Skipping Sub1 still counts its Dir call but hides its
		/// contents and its ReturnDir, giving 4. Break makes the result null. At each level,
		/// folders come before files.
		/// </summary>
		[Theory]
		[InlineData("", "", "Dir Sub1, Dir deep, File d.txt, ReturnDir deep, File c.txt, ReturnDir Sub1, Dir sub2, File e.txt, ReturnDir sub2, File b.txt", 7)]
		[InlineData("Sub1", "", "Dir Sub1, Dir sub2, File e.txt, ReturnDir sub2, File b.txt", 4)]
		[InlineData("", "c.txt", "Dir Sub1, Dir deep, File d.txt, ReturnDir deep, File c.txt", null)]
		[InlineData("", "deep", "Dir Sub1, Dir deep, File d.txt, ReturnDir deep", null)]
		public void M4_FindFirstFileSorted_SkipBreakReturnDir(string skip, string breakAt, string expected, int? count)
		{
			string root = MakeTree();
			var seen = new List<string>();
			int? result = FileUtil.FindFirstFileSorted(Path.Combine(root, "*.txt"), true, true, (path, kind) => {
				seen.Add(kind + " " + path.Name);
				// Break is tested only for non-Dir kinds, so "deep" breaks on its ReturnDir, after
				// d.txt.
				if (path.Name == breakAt && (kind != FileKind.Dir)) {
					return FindFirstFileReturn.Break;
				}
				return (path.Name == skip) ? FindFirstFileReturn.Skip : FindFirstFileReturn.Continue;
			});
			Assert.Equal(expected, string.Join(", ", seen));
			Assert.Equal(count, result);
		}

		[Fact]
		public void M4_FindFirstFile_FilesOnlyAndMissingFolder()
		{
			string root = MakeTree();
			var seen = new List<string>();
			// With the second argument false, only the two root files are reported, and no
			// folders. The order isn't relied on, hence the sort.
			Assert.Equal(2, FileUtil.FindFirstFile(root, false, true, (path, kind) => { seen.Add(path.Name); return FindFirstFileReturn.Continue; }));
			seen.Sort();
			Assert.Equal(new[] { "a.log", "b.txt" }, seen);
			// For a missing folder, a true second argument gives null and a false one throws.
			Assert.Null(FileUtil.FindFirstFile(Path.Combine(root, "missing"), true, false, (path, kind) => FindFirstFileReturn.Continue));
			Assert.Throws<DirectoryNotFoundException>(() => FileUtil.FindFirstFile(Path.Combine(root, "missing"), false, false, (path, kind) => FindFirstFileReturn.Continue));
		}

		[Fact]
		public void M5_CopyMoveDelete_NewerAndStreamCopy()
		{
			string root = MakeTree();
			string target = Path.Combine(TestUtil.TempDir(), "copy");
			// Copying a folder copies its tree. Copying a wildcard path copies matching files with
			// their subfolders, so d.txt arrives and a.log doesn't.
			Assert.True(FileUtil.Copy(root, target));
			Assert.Equal("Sub1/deep/d.txt", File.ReadAllText(Path.Combine(target, "Sub1", "deep", "d.txt")));
			Assert.Equal("sub2/e.txt", File.ReadAllText(Path.Combine(target, "sub2", "e.txt")));
			Assert.True(FileUtil.Copy(Path.Combine(root, "*.txt"), target + "2"));
			Assert.Equal("Sub1/deep/d.txt", File.ReadAllText(Path.Combine(target + "2", "Sub1", "deep", "d.txt")));
			Assert.False(File.Exists(Path.Combine(target + "2", "a.log")));

			string file = Path.Combine(target, "b.txt");
			string copy = Path.Combine(target, "b2.txt");
			Assert.True(FileUtil.Copy(file, copy));
			// Ageing the copy by an hour makes the original newer. IsFileUpdate is true when the
			// first file is newer or the second is missing, and false when the first is missing.
			File.SetLastWriteTime(copy, DateTime.Now.AddHours(-1));
			Assert.True(FileUtil.IsFileUpdate(file, copy));
			Assert.False(FileUtil.IsFileUpdate(copy, file));
			Assert.True(FileUtil.IsFileUpdate(file, copy + ".none"));
			Assert.False(FileUtil.IsFileUpdate(copy + ".none", file));
			// A folder can't be copied onto an existing file.
			Assert.False(FileUtil.Copy(root, file));

			Assert.True(FileUtil.Move(copy, Path.Combine(target, "moved.txt")));
			Assert.False(File.Exists(copy));
			Assert.Equal("b.txt", File.ReadAllText(Path.Combine(target, "moved.txt")));
			// Moving a file that is already gone gives false.
			Assert.False(FileUtil.Move(copy, Path.Combine(target, "again.txt")));

			// Delete removes the tree even with a read-only file in it. A second Delete of the
			// gone folder gives false.
			File.SetAttributes(Path.Combine(target, "Sub1", "c.txt"), FileAttributes.ReadOnly);
			Assert.True(FileUtil.Delete(target));
			Assert.False(Directory.Exists(target));
			Assert.False(FileUtil.Delete(target));

			var source = new MemoryStream(new byte[100_000]);
			var dest = new MemoryStream();
			// StreamCopy returns the total bytes copied, here 100,000 through a 4096-byte buffer.
			Assert.Equal(100_000, FileUtil.StreamCopy(source, dest, 4096));
			Assert.Equal(100_000, dest.Length);
		}

		[Fact]
		public void M6_CreateShortCut_NamedAfterProductName_ThenDeleted()
		{
			string dir = TestUtil.TempDir();
			string app = typeof(SFiles).Assembly.Location;
			// The shortcut is named after the product name, mellatix.lnk. In this program, the
			// IWshRuntimeLibrary shortcut saves its fields as "Name=value" text lines, so the test
			// reads lines.
			FileUtil.CreateShortCut(dir, app, "-v");
			string shortcut = Path.Combine(dir, "mellatix.lnk");
			Assert.Contains("TargetPath=" + app, File.ReadAllLines(shortcut));
			Assert.Contains("Arguments=-v", File.ReadAllLines(shortcut));
			Assert.True(FileUtil.DeleteShortCut(dir, app));
			Assert.False(File.Exists(shortcut));
		}

		[Fact]
		public void M7_SPath_FactsAndEdits()
		{
			string dir = TestUtil.TempDir().ToSlash();
			// ".." is resolved on construction. Extension has no dot and takes only the last part,
			// so data.tar.gz splits into data.tar and gz.
			var path = SPath.FromPath(dir + "/sub/../data.tar.gz");
			Assert.Equal("data.tar.gz", path.Name);
			Assert.Equal("data.tar", path.NameWithoutExtension);
			Assert.Equal("gz", path.Extension);
			Assert.Equal(dir + "/data.tar.gz", path.SlashedFullPath);
			Assert.Equal(dir, path.SlashedDirectory);
			Assert.False(path.IsRelative);
			Assert.Equal("x/y.txt", SPath.FromPath(dir).GetRelative(SPath.FromPath(dir + "/x/y.txt")).SlashedPath);
			// Paths where neither contains the other give null.
			Assert.Null(SPath.FromPath(dir + "/x").GetRelative(SPath.FromPath(dir + "/y")));

			var relative = SPath.FromPath("docs/readme.md");
			Assert.True(relative.IsRelative);
			relative.ChangeExtension("txt");
			relative.Combine("../notes.txt");
			// ChangeExtension and Combine keep ".." as text, and only ChangeToFullPath resolves
			// it.
			Assert.Equal("docs/readme.txt/../notes.txt", relative.SlashedPath);
			relative.ChangeToFullPath();
			Assert.False(relative.IsRelative);
			Assert.Equal(Path.GetFullPath("docs/notes.txt").ToSlash(), relative.SlashedPath);
			Assert.True(relative.Equals(SPath.FromPath(Path.GetFullPath("docs/notes.txt"))));
			// Equality and hashing ignore case, so A.txt and a.txt make one set entry.
			Assert.Single(new HashSet<SPath> { SPath.FromPath(dir + "/A.txt"), SPath.FromPath(dir + "/a.txt") });

			var wildcard = SPath.FromPath(dir + "/*.txt");
			Assert.True(wildcard.IsWildcard);
			// A wildcard name reports no extension, and Clone keeps the wildcard.
			Assert.Equal("", wildcard.Extension);
			Assert.True(wildcard.Clone().IsWildcard);
			Assert.True(wildcard.IsExists);

			Assert.Equal(Path.Combine(Path.GetTempPath(), "a.txt").ToSlash(), SPath.FromTempBase("a.txt").SlashedFullPath);
			// A '#' in a file name survives the trip to a URI and back.
			Assert.Equal(dir + "/a#1.txt", SPath.FromUri(SPath.FromPath(dir + "/a#1.txt").URI).SlashedPath);
		}

		[Fact]
		public void M8_SMime_ByExtensionAndFileName()
		{
			// Lookup ignores case and a leading dot. A file name uses its last extension, and
			// unknown or missing extensions give application/octet-stream.
			Assert.Equal("image/png", SMime.Instance.GetMime(".PNG"));
			Assert.Equal("text/css", SMime.Instance.GetMime("css"));
			Assert.Equal("text/html", SMime.Instance.GetMimeFromFile("site/index.htm"));
			Assert.Equal("application/zip", SMime.Instance.GetMimeFromFile("a.b.zip"));
			Assert.Equal("application/octet-stream", SMime.Instance.GetMime("unknownext"));
			Assert.Equal("application/octet-stream", SMime.Instance.GetMimeFromFile("Makefile"));
		}
	}
}
