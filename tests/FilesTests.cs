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
			SFiles.ReadConfigFile(file, (line, no) => { read.Add(line); return true; }, "#", "<!--", "-->");
			Assert.Equal(new[] { "a", "b", "c" }, read);

			Assert.False(SFiles.ReadConfigFile(file + ".missing", (line, no) => true));
		}

		[Fact]
		public void M6_CreateShortCut_NamedAfterProductName_ThenDeleted()
		{
			string dir = TestUtil.TempDir();
			string app = typeof(SFiles).Assembly.Location;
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
			var path = SPath.FromPath(dir + "/sub/../data.tar.gz");
			Assert.Equal("data.tar.gz", path.Name);
			Assert.Equal("data.tar", path.NameWithoutExtension);
			Assert.Equal("gz", path.Extension);
			Assert.Equal(dir + "/data.tar.gz", path.SlashedFullPath);
			Assert.Equal(dir, path.SlashedDirectory);
			Assert.False(path.IsRelative);
			Assert.Equal("x/y.txt", SPath.FromPath(dir).GetRelative(SPath.FromPath(dir + "/x/y.txt")).SlashedPath);
			Assert.Null(SPath.FromPath(dir + "/x").GetRelative(SPath.FromPath(dir + "/y")));

			var relative = SPath.FromPath("docs/readme.md");
			Assert.True(relative.IsRelative);
			relative.ChangeExtension("txt");
			relative.Combine("../notes.txt");
			Assert.Equal("docs/readme.txt/../notes.txt", relative.SlashedPath);
			relative.ChangeToFullPath();
			Assert.False(relative.IsRelative);
			Assert.Equal(Path.GetFullPath("docs/notes.txt").ToSlash(), relative.SlashedPath);
			Assert.True(relative.Equals(SPath.FromPath(Path.GetFullPath("docs/notes.txt"))));

			var wildcard = SPath.FromPath(dir + "/*.txt");
			Assert.True(wildcard.IsWildcard);
			Assert.Equal("", wildcard.Extension);
			Assert.True(wildcard.Clone().IsWildcard);
			Assert.True(wildcard.IsExists);

			Assert.Equal(Path.Combine(Path.GetTempPath(), "a.txt").ToSlash(), SPath.FromTempBase("a.txt").SlashedFullPath);
			Assert.Equal(dir + "/a#1.txt", SPath.FromUri(SPath.FromPath(dir + "/a#1.txt").URI).SlashedPath);
		}

		[Fact]
		public void M8_SMime_ByExtensionAndFileName()
		{
			Assert.Equal("image/png", SMime.Instance.GetMime(".PNG"));
			Assert.Equal("text/css", SMime.Instance.GetMime("css"));
			Assert.Equal("text/html", SMime.Instance.GetMimeFromFile("site/index.htm"));
			Assert.Equal("application/zip", SMime.Instance.GetMimeFromFile("a.b.zip"));
			Assert.Equal("application/octet-stream", SMime.Instance.GetMime("unknownext"));
			Assert.Equal("application/octet-stream", SMime.Instance.GetMimeFromFile("Makefile"));
		}
	}
}
