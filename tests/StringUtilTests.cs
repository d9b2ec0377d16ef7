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
		public void M12_NumbersFromText_AndSizesAsText()
		{
			Assert.Equal(42, StringUtil.ToInt("42"));
			Assert.Equal(255, StringUtil.ToInt("ff", true));
			Assert.Equal(1234567, StringUtil.ToIntThousands("1,234,567"));
			Assert.Equal(2.5f, StringUtil.ToFloat("2.5"));
			Assert.Equal("512", StringUtil.ByteSizeString(512));
			Assert.Equal("1.5KB", StringUtil.ByteSizeString(1536));
			Assert.Equal("3.2MB", StringUtil.ByteSizeString(3 * 1024 * 1024 + 220 * 1024));
			Assert.Equal("1,200.0GB", StringUtil.ByteSizeString(1200L * 1024 * 1024 * 1024));
			Assert.Throws<FormatException>(() => StringUtil.ToInt("4x"));
		}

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
			int count = format.Replace("%%", "").Split('%').Length - 1;
			var args = new object[count];
			Array.Fill(args, arg);
			Assert.Equal(expected, OldC.sprintf(format, args));
		}
	}
}
