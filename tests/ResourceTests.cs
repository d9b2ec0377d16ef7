// Tests of the resource jobs of mellatix: JSON, embedded resources, resource and file URIs, SUri
// (M19-M22).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using mellatix;
using Xunit;

namespace Tests
{
	public class ResourceTests
	{
		/// <summary>
		/// This is the MIME list embedded beside SMime, so each lookup passes typeof(SMime).
		/// </summary>
		const string MimeResource = "resources/mimeTypes.txt";

		[Fact]
		public void M19_JsonToDictionary()
		{
			// A trailing comma is accepted, and numbers come back as decimal, so 1 is 1m and 2.5
			// is 2.5m. Arrays become List<object>, and objects become nested dictionaries.
			var json = JsonToDictionary.ParseJson("{\"a\": 1, \"b\": [true, null, \"x\", 2.5], \"c\": {\"d\": false},}");
			Assert.Equal(1m, json["a"]);
			Assert.Equal(new object[] { true, null, "x", 2.5m }, (List<object>)json["b"]);
			Assert.Equal(false, ((Dictionary<string, object>)json["c"])["d"]);

			string file = Path.Combine(TestUtil.TempDir(), "data.json");
			File.WriteAllText(file, "{\"name\": \"日本\"}", System.Text.Encoding.Unicode);
			Assert.Equal("日本", JsonToDictionary.ParseJsonFile(file, "utf-16")["name"]);
			// Only an object at the top level is accepted. An array, cut-off text or a missing
			// file gives null.
			Assert.Null(JsonToDictionary.ParseJson("[1, 2]"));
			Assert.Null(JsonToDictionary.ParseJson("{\"a\": "));
			Assert.Null(JsonToDictionary.ParseJsonFile(file + ".missing"));
		}

		[Fact]
		public void M20_ReadResources_AndSaveOneToTemporaryFile()
		{
			// A leading '/' is accepted, and null leaves the encoding to the default. The list
			// gives a line of extensions, then their MIME type.
			string text = Resource.ReadTextResource("/" + MimeResource, null, typeof(SMime));
			Assert.StartsWith("html htm shtml\ntext/html\n", text);
			byte[] bytes = Resource.ReadBinaryResource(MimeResource, typeof(SMime));
			Assert.Equal(text, System.Text.Encoding.UTF8.GetString(bytes));
			using (Stream stream = Resource.GetResourceStream(MimeResource, typeof(SMime))) {
				Assert.Equal(bytes.Length, stream.Length);
			}
			// A missing resource gives null from both readers.
			Assert.Null(Resource.ReadTextResource("resources/none.txt", null, typeof(SMime)));
			Assert.Null(Resource.ReadBinaryResource("resources/none.txt", typeof(SMime)));

			string dirName = "mellatix_res_" + Guid.NewGuid().ToString("N");
			// The resource is written to a subfolder of the temp folder with the given name,
			// keeping its file name. A missing resource gives null.
			string saved = Resource.WriteResourceToTmpFile(MimeResource, dirName, typeof(SMime));
			Assert.EndsWith("mimeTypes.txt", saved);
			Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), dirName, "mimeTypes.txt")));
			Assert.Equal(bytes, File.ReadAllBytes(saved));
			Assert.Null(Resource.WriteResourceToTmpFile("resources/none.txt", dirName + "x", typeof(SMime)));
			File.Delete(saved);
		}

		[Fact]
		public void M21_ResourceAndFileUris_ListResources()
		{
			TestUtil.RegisterPackScheme();
			var tests = SAssembly.GetTypeAssembly(typeof(ResourceTests));
			string dll = tests.RefAssembly.Location;
			// Without an assembly, the URI has no component part. An SAssembly or an assembly name
			// adds "Name;component".
			Assert.Equal("pack://application:,,,/img/a.png", Resource.Uri("img/a.png").ToString());
			Assert.Equal("pack://application:,,,/Tests;component/img/a.png", Resource.Uri(tests, "img/a.png").ToString());
			Assert.Equal("pack://application:,,,/Lib;component/img/a.png", Resource.Uri("Lib", "img/a.png").ToString());
			// '#' is escaped as %23, and a relative path is made full against the current folder.
			Assert.Equal("file:///tmp/a%23b.txt", Resource.UriFile("/tmp/a#b.txt").AbsoluteUri);
			Assert.Equal(Path.GetFullPath("a b.txt"), Resource.UriFile("a b.txt").LocalPath);

			// The pattern matches without regard to case, so "^IMAGES/" finds images/. An
			// SAssembly yields paths, a DLL path yields pack URIs, and a missing DLL yields none.
			Assert.Equal(new[] { "images/icon.png", "images/logo.png" },
				Resource.EnumerateResourceFiles(tests, "^IMAGES/").Select(p => p.Path).OrderBy(p => p));
			Assert.Equal(new[] { "pack://application:,,,/Tests;component/views/main.xaml" },
				Resource.EnumerateResourceFiles(dll, "xaml$").Select(u => u.ToString()));
			Assert.Empty(Resource.EnumerateResourceFiles(typeof(SMime).Assembly.Location + ".missing", ".*"));
		}

		[Fact]
		public void M22_SUri_FilePathResourceAndSearch()
		{
			TestUtil.RegisterPackScheme();
			// A plain path converts to a file SUri.
			var file = (SUri)TypeDescriptor.GetConverter(typeof(SUri)).ConvertFrom("/tmp/a b.txt");
			Assert.Equal("/tmp/a b.txt", file.Path.Path);
			Assert.Equal("/tmp/a b.txt", file.Uri.LocalPath);

			// '@' names one resource, optionally after "Assembly:". '#' with a DLL and a pattern
			// lists every match. '@' with a DLL finds views/main.xaml by its file name alone.
			Assert.Equal("pack://application:,,,/images/icon.png", new SUri("@images/icon.png").Uri.ToString());
			Assert.Equal("pack://application:,,,/Lib;component/images/icon.png", new SUri("@Lib:images/icon.png").Uri.ToString());

			string dll = typeof(ResourceTests).Assembly.Location;
			var search = new SUri("#" + dll + ":images/.*");
			Assert.Equal(new[] { "pack://application:,,,/Tests;component/images/icon.png", "pack://application:,,,/Tests;component/images/logo.png" },
				search.Uris.Select(u => u.ToString()).OrderBy(u => u));
			Assert.Equal("pack://application:,,,/Tests;component/views/main.xaml", new SUri("@" + dll + ":main.xaml").Uri.ToString());
			// An unfound '@' name gives IsAvarable false, and the next two forms throw
			// InvalidOperationException.
			Assert.False(new SUri("@" + dll + ":none.png").IsAvarable);
			Assert.Throws<InvalidOperationException>(() => new SUri("@" + dll + ":.*png"));
			Assert.Throws<InvalidOperationException>(() => new SUri("#:x"));
		}
	}
}
