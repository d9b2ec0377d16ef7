// Tests of the text jobs of mellatix: codes, colours, encodings, numbers, paths, signatures,
// dates, URL parameters and line-break escapes (M9-M18), and OldC.sprintf's rules.
using System;
using System.IO;
using mellatix;
using Xunit;

namespace Tests
{
	public class StringUtilTests
	{
		[Fact]
		public void M9_HexBase256Base41_BothWays()
		{
			// The second argument is characters per byte. "1FF002" in threes is 0x1FF and 0x002,
			// and each keeps its low byte, giving 0xFF and 0x02. ToHexString of 0x1AB likewise
			// prints only "AB".
			Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, StringUtil.HexStringToBytes("0A1bFF", 2));
			Assert.Equal(new byte[] { 0xFF, 0x02 }, StringUtil.HexStringToBytes("1FF002", 3));
			Assert.Equal("AB", StringUtil.ToHexString(0x1AB));
			// true asks for lower case, and the separator goes only between bytes.
			Assert.Equal("0a:1b:ff", StringUtil.ToHexStrings(new byte[] { 0x0A, 0x1B, 0xFF }, ":", true));
			// Text whose length isn't a multiple of the group size throws.
			Assert.ThrowsAny<Exception>(() => StringUtil.HexStringToBytes("ABC", 2));

			byte[] all = new byte[256];
			for (int i = 0; i < all.Length; i++) {
				all[i] = (byte)i;
			}
			Assert.Equal("A^B~B&/", StringUtil.Base256Encode(new byte[] { 0x00, 0x41, 0x81, 0xFF }));
			// Every byte value round-trips, and each bad input below gives null rather than
			// throwing.
			Assert.Equal(all, StringUtil.Base256Decode(StringUtil.Base256Encode(all)));
			Assert.Null(StringUtil.Base256Decode("AB!"));
			Assert.Null(StringUtil.Base256Decode("^!"));

			// Two bytes become three characters, because 41 cubed, 68,921, exceeds 65,536.
			Assert.Equal("VMA", StringUtil.Base41Encode(new byte[] { 0x01, 0x02 }));
			Assert.Equal(all, StringUtil.Base41Decode(StringUtil.Base41Encode(all)));
			// Base41Decode throws on a bad character, unlike Base256Decode, and
			// CodeEncryptor.DecodePassword turns that throw into null.
			Assert.Throws<ArgumentException>(() => StringUtil.Base41Decode("VM!"));
		}

		/// <summary>
		/// A lone last byte takes four characters, so one byte gives four and three bytes give 3 +
		/// 4 = 7.
		/// </summary>
		[Theory]
		[InlineData(new byte[0], "")]
		[InlineData(new byte[] { 0xFF }, "JGAg")]
		[InlineData(new byte[] { 0xFF, 0xFF, 0x10 }, "RecQAAg")]
		public void M9_Base41_OddAndEvenLengths(byte[] bytes, string text)
		{
			Assert.Equal(text, StringUtil.Base41Encode(bytes));
			Assert.Equal(bytes, StringUtil.Base41Decode(text));
		}

		[Fact]
		public void M10_ColourCodes_ToRGBAAndBack()
		{
			// Three or four digits repeat each digit, so 1 becomes 0x11. Alpha is 255 when absent,
			// and six or eight digits read as pairs.
			Assert.Equal(new[] { 0x11, 0xFF, 0x88, 255 }, StringUtil.GetRGBAFromHex("1f8"));
			Assert.Equal(new[] { 0x11, 0xFF, 0x88, 0x00 }, StringUtil.GetRGBAFromHex("1F80"));
			Assert.Equal(new[] { 0x10, 0x2A, 0xB0, 255 }, StringUtil.GetRGBAFromHex("102ab0"));
			Assert.Equal(new[] { 0x10, 0x20, 0x30, 0xC4 }, StringUtil.GetRGBAFromHex("102030c4"));
			// Alpha is left out of the text when not passed.
			Assert.Equal("102AB0", StringUtil.GetHexFromRGBA(0x10, 0x2A, 0xB0));
			Assert.Equal("102030C4", StringUtil.GetHexFromRGBA(0x10, 0x20, 0x30, 0xC4));
			// Five digits, or any non-hex digit, throw ArgumentException.
			Assert.Throws<ArgumentException>(() => StringUtil.GetRGBAFromHex("12345"));
			Assert.Throws<ArgumentException>(() => StringUtil.GetRGBAFromHex("12g"));
		}

		[Fact]
		public void M11_ConvertEncoding()
		{
			// Characters the target encoding lacks become '?'. Latin-1 has é, but ASCII doesn't.
			Assert.Equal("h?llo ?", StringUtil.ToEncoding("héllo 日", System.Text.Encoding.ASCII));
			Assert.Equal("héllo", StringUtil.ConvertEncoding("héllo", System.Text.Encoding.UTF8, System.Text.Encoding.Latin1));
			Assert.Equal("h?llo", StringUtil.ConvertEncoding("héllo", System.Text.Encoding.UTF8, System.Text.Encoding.ASCII));
			Assert.Equal("日本語", StringUtil.FromEncoding("日本語", System.Text.Encoding.UTF32));
			Assert.Equal("日本語", StringUtil.FromUTF8(StringUtil.ToUTF8("日本語")));
		}

		[Fact]
		public void M12_NumbersFromText_AndSizesAsText()
		{
			Assert.Equal(42, StringUtil.ToInt("42"));
			// true reads hexadecimal, and ToIntThousands drops the comma separators.
			Assert.Equal(255, StringUtil.ToInt("ff", true));
			Assert.Equal(1234567, StringUtil.ToIntThousands("1,234,567"));
			Assert.Equal(2.5f, StringUtil.ToFloat("2.5"));
			Assert.Equal("512", StringUtil.ByteSizeString(512));
			// Sizes below 1024 print as plain numbers. Larger ones get one decimal of their unit:
			// 1536 / 1024 is 1.5KB, and 3,371,008 bytes is 3.21MB. GB is the top unit and takes
			// thousands separators.
			Assert.Equal("1.5KB", StringUtil.ByteSizeString(1536));
			Assert.Equal("3.2MB", StringUtil.ByteSizeString(3 * 1024 * 1024 + 220 * 1024));
			Assert.Equal("1,200.0GB", StringUtil.ByteSizeString(1200L * 1024 * 1024 * 1024));
			// The rounding carries into the whole part: 1.96 MB and 3.97 GB.
			Assert.Equal(new[] { "2.0MB", "4.0GB" }, Array.ConvertAll(new[] { 2055209L, 4262755041L }, StringUtil.ByteSizeString));
			// A trailing non-digit throws FormatException.
			Assert.Throws<FormatException>(() => StringUtil.ToInt("4x"));
		}

		[Fact]
		public void M13_PathNormalize_AndRelativePath()
		{
			// Backslashes become '/', and "." parts, empty parts and trailing slashes go. Each
			// ".." cancels a part, and going above the root gives null.
			Assert.Equal("C:/b", StringUtil.PathNormalize("C:\\a\\..\\b"));
			Assert.Equal("/x/y", StringUtil.PathNormalize("\\x\\.\\y//"));
			Assert.Equal("a/c", StringUtil.PathNormalize("a/b/../c"));
			Assert.Null(StringUtil.PathNormalize("/a/../.."));
			// Comparison ignores case and slash kind, and a trailing slash doesn't count.
			// Different drives, or paths without a drive, give null.
			Assert.Equal("../c/d", StringUtil.GetRelativePath("C:/a/b", "c:\\A\\c\\d"));
			Assert.Equal("b/c", StringUtil.GetRelativePath("C:/a", "C:/a/b/c"));
			Assert.Equal("../..", StringUtil.GetRelativePath("C:/a/b/c", "C:/a"));
			Assert.Equal("", StringUtil.GetRelativePath("C:/a", "C:/a/"));
			Assert.Null(StringUtil.GetRelativePath("C:/a", "D:/a"));
			Assert.Null(StringUtil.GetRelativePath("/a", "/a/b"));
		}

		[Fact]
		public void M14_TemporaryFilesAndModulePath()
		{
			string name = "mellatix_tmp_" + Guid.NewGuid().ToString("N");
			// The folder is created under the temp path, and the same name gives the same path.
			// With no name, the result is the temp path itself, and files default to the prefix
			// "temp".
			string dir = StringUtil.GetTemporaryDir(name);
			Assert.True(Directory.Exists(dir));
			Assert.Equal(Path.Combine(Path.GetTempPath(), name), dir);
			Assert.Equal(dir, StringUtil.GetTemporaryDir(name));
			Assert.Equal(Path.GetTempPath(), StringUtil.GetTemporaryDir());
			string file = StringUtil.GetTemporaryFile(name, "pre");
			Assert.Equal(dir, Path.GetDirectoryName(file));
			Assert.StartsWith("pre", Path.GetFileName(file));
			Assert.StartsWith("temp", Path.GetFileName(StringUtil.GetTemporaryFile()));
			Assert.True(File.Exists(StringUtil.GetModulePath()));
			Assert.True(File.Exists(Path.Combine(StringUtil.GetModuleDir(), "mellatix.dll")));
		}

		[Fact]
		public void M15_FourByteSignatures()
		{
			byte[] header = System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEfmt ");
			// A signature is exactly four characters, and any other length throws.
			Assert.Equal(header[..4], StringUtil.GetSigniture4("RIFF"));
			Assert.True(StringUtil.CheckSigniture4(header, 0, "RIFF"));
			Assert.True(StringUtil.CheckSigniture4(header, 8, "WAVE"));
			Assert.False(StringUtil.CheckSigniture4(header, 8, "AVI "));
			Assert.Equal("The signiture is illegal.", Assert.ThrowsAny<Exception>(() => StringUtil.GetSigniture4("ABC")).Message);
			Assert.ThrowsAny<Exception>(() => StringUtil.CheckSigniture4(header, 0, "RIFFS"));
		}

		/// <summary>
		/// null means "yyyy/MM/dd HH:mm:ss", "us" means month first, and any other value is a
		/// custom pattern. Text that doesn't fit the format, or null, parses to null.
		/// </summary>
		[Theory]
		[InlineData(null, "2020/12/25 10:11:12")]
		[InlineData("us", "12/25/2020 10:11:12")]
		[InlineData("yyyyMMdd-HHmmss", "20201225-101112")]
		public void M16_DatesToAndFromText(string format, string text)
		{
			var date = new DateTime(2020, 12, 25, 10, 11, 12);
			Assert.Equal(text, StringUtil.StringFromDate(date, format));
			Assert.Equal(date, StringUtil.DateFromString(text, format));
			Assert.Null(StringUtil.DateFromString("25.12.2020", format));
			Assert.Null(StringUtil.DateFromString(null, format));
		}

		[Fact]
		public void M17_ParseUrlParameters()
		{
			// Only name=value pairs count. "flag" has no '=', "x=1=2" has two, and the trailing
			// '&' is empty, which leaves aaa and bb. Values are percent-decoded.
			var parameters = StringUtil.ParseUrlParameters("http://www.example:8080/index.php?aaa=123&bb=a%20b&flag&x=1=2&");
			Assert.Equal(2, parameters.Count);
			Assert.Equal("123", parameters["aaa"]);
			Assert.Equal("a b", parameters["bb"]);
			// Pairs after '#' are read too, whichever of '?' and '#' comes first.
			Assert.Equal("v", StringUtil.ParseUrlParameters("http://x/?a=1#k=v")["k"]);
			Assert.Equal("1", StringUtil.ParseUrlParameters("http://x/#k=v?a=1")["a"]);
			Assert.Empty(StringUtil.ParseUrlParameters("http://x/index.html"));
			Assert.Empty(StringUtil.ParseUrlParameters("http://x/?"));
		}

		[Fact]
		public void M18_EscapeAndRestoreLineBreaks()
		{
			string text = "one\r\ntwo\nthree\r";
			string escaped = StringUtil.EscapeReturn(text);
			// Each CR and LF becomes bracketed text, so the result is one line and restores
			// exactly.
			Assert.Equal("one[\\r][\\n]two[\\n]three[\\r]", escaped);
			Assert.DoesNotContain("\n", escaped);
			Assert.Equal(text, StringUtil.ReleaseEscapeReturn(escaped));
		}

		/// <summary>
		/// Each row passes one argument to every conversion. "%x %X %o" of 255 reads ff, FF and
		/// 377, and "%u" of int -1 wraps at 32 bits.
		/// </summary>
		[Theory]
		[InlineData("%d|%i", 42, "42|42")]
		[InlineData("[%5d][%-5d]", 42, "[   42][42   ]")]
		[InlineData("%05d", -42, "-0042")]
		[InlineData("%+d % d", 5, "+5  5")]
		[InlineData("%.3d %8.3d", 7, "007      007")]
		[InlineData("%x %X %o", 255, "ff FF 377")]
		[InlineData("%u", -1, "4294967295")]
		[InlineData("%c", 'A', "A")]
		[InlineData("%c", 66, "B")]
		[InlineData("[%s][%.2s][%-4s][%4s]", "abc", "[abc][ab][abc ][ abc]")]
		[InlineData("%f %.2f", 3.14159, "3.141590 3.14")]
		[InlineData("%08.3f|%-8.1f|", -3.14159, "-003.142|-3.1    |")]
		[InlineData("%e %.2e", 12345.678, "1.234568e+04 1.23e+04")]
		[InlineData("%.2e", 0.000123, "1.23e-04")]
		[InlineData("%g %g %g", 0.0001, "0.0001 0.0001 0.0001")]
		[InlineData("%g %.3g", 1234567.0, "1.23457e+06 1.23e+06")]
		[InlineData("%g %.1g", 100.0, "100 1e+02")]
		[InlineData("%5.1f%% of %%d", 99.5, " 99.5% of %d")]
		public void OldC_sprintf_FlagsWidthPrecisionConversions(string format, object arg, string expected)
		{
			// To count conversions, "%%" is removed first, then the pieces after each '%' are
			// counted. "%5.1f%% of %%d" becomes "%5.1f of d", one argument.
			int count = format.Replace("%%", "").Split('%').Length - 1;
			var args = new object[count];
			Array.Fill(args, arg);
			Assert.Equal(expected, OldC.sprintf(format, args));
		}
	}
}
