/*
 * Static helpers used across the program: hex, Base41 and a custom base256 text form of bytes,
 * encoding conversion, number and date parsing, path normalising and relative paths, URL query and
 * hex color parsing, JSON-to-dictionary conversion, assembly resource access and a shared random
 * generator. Most helpers stand alone. PathNormalize feeds GetRelativePath, and each encoder has a
 * decoder that shares its character table. The Resource readers all build manifest resource names
 * the same way, as the assembly name plus the path with '/' turned into '.'. Some methods signal
 * failure by returning null and others by throwing, so callers must check which rule the method
 * they use follows.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Linq;

namespace mellatix
{
	////////////////////////////////////////////////////////////////
	//	文字列操作関連
	////////////////////////////////////////////////////////////////
	public static class StringUtil
	{
		//----------------------------------------------------------------
		//	定数
		//----------------------------------------------------------------
		public const string BASE41CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdef";

		//	Base64 相当の文字セット。
		private static string Base64Chrs = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

		//	0x40 以上の値の先頭に付ける文字。
		private static string Base256Head = "^~&";

		//----------------------------------------------------------------
		//	HEX 文字列をバイナリにして返す。
		//----------------------------------------------------------------
		public static byte[] HexStringToBytes(string str, int length)
		{
			// Each item is length hex digits, so "0A1B" with length 2 gives {0x0A, 0x1B}. A length
			// that does not divide the string throws a bare Exception before any parsing.
			int len = str.Length;
			if (len % length != 0)
			{
				throw (new System.Exception());
			}
			int num = len / length;
			int si = 0;
			byte[] ret = new byte[num];
			for (int i = 0; i < num; i += 1)
			{
				// Convert.ToInt32 with base 16 throws FormatException on a non-hex digit, and the
				// parsed value is cast straight to byte.
				int x = System.Convert.ToInt32(str.Substring(si, length), 16);
				ret[i] = (byte)x;
				si += length;
			}
			return (ret);
		}

		//----------------------------------------------------------------
		//	バイナリ 8bit の数値を２桁の HEX にした文字列で返す。
		//	isLowerCase: 小文字にする。
		//----------------------------------------------------------------
		public static string ToHexString(int byteCode, bool isLowerCase = false)
		{
			var ret = new StringBuilder();
			// Only the low 8 bits of byteCode are used, with the high nibble from bits 4–7 and the
			// low nibble from bits 0–3. So 0x1AB gives "AB", or "ab" when isLowerCase is set.
			char ch = ("0123456789ABCDEF")[(byteCode >> 4) & 0x0f];
			ret.Append(isLowerCase ? char.ToLower(ch) : ch);
			ch = ("0123456789ABCDEF")[(byteCode) & 0x0f];
			ret.Append(isLowerCase ? char.ToLower(ch) : ch);
			return (ret.ToString());
		}

		//----------------------------------------------------------------
		//	バイナリ列の HEX 文字列を separator 区切りで返す。
		//----------------------------------------------------------------
		public static string ToHexStrings(byte[] bytes, string separator, bool isLowerCase = false)
		{
			var ret = new System.Text.StringBuilder();
			// first suppresses the separator before the first byte, so {0x01, 0xFF} with ":" gives
			// "01:FF" and an empty array gives an empty string.
			bool first = true;
			foreach (var b in bytes)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					ret.Append(separator);
				}
				ret.Append(ToHexString(b, isLowerCase));
			}

			return (ret.ToString());
		}

		////////////////////////////////////////////////////////////////
		//	文字エンコーディング関連
		////////////////////////////////////////////////////////////////
		public static string ConvertEncoding(string str, Encoding src, Encoding dest)
		{
			// The string is encoded with src, the bytes are converted from src to dest, and the
			// result is decoded with dest. Characters that dest cannot represent are handled by
			// dest's fallback during Encoding.Convert.
			byte[] sb = src.GetBytes(str);
			byte[] db = System.Text.Encoding.Convert(src, dest, sb);
			return (dest.GetString(db));
		}

		//----------------------------------------------------------------
		//	文字列を指定の encoding に変換して返す。
		//----------------------------------------------------------------
		public static string ToEncoding(string str, Encoding to)
		{
			// Encoding.Unicode is UTF-16 little-endian, the form .NET strings use in memory.
			return (ConvertEncoding(str, System.Text.Encoding.Unicode, to));
		}

		//----------------------------------------------------------------
		//	文字列を指定の encoding から変換して返す。
		//----------------------------------------------------------------
		public static string FromEncoding(string str, Encoding from)
		{
			return (ConvertEncoding(str, from, System.Text.Encoding.Unicode));
		}

		//----------------------------------------------------------------
		//	UTF-8 版
		//----------------------------------------------------------------
		public static string ToUTF8(string str)
		{
			// Same as ToEncoding(str, Encoding.UTF8).
			return (ConvertEncoding(str, System.Text.Encoding.Unicode, System.Text.Encoding.UTF8));
		}

		public static string FromUTF8(string str)
		{
			// Same as FromEncoding(str, Encoding.UTF8).
			return (ConvertEncoding(str, System.Text.Encoding.UTF8, System.Text.Encoding.Unicode));
		}

		//----------------------------------------------------------------
		//	文字列を整数に変換して返す。
		//----------------------------------------------------------------
		public static int ToInt(string str, bool hex = false)
		{
			// With hex the text is plain hex digits such as "ff" (255), and a "0x" prefix is
			// rejected under AllowHexSpecifier. Without hex, parsing follows the current culture.
			// Both paths throw FormatException on bad text.
			if (hex)
			{
				return (int.Parse(str, System.Globalization.NumberStyles.AllowHexSpecifier));
			}
			else
			{
				return (int.Parse(str));
			}
		}

		public static int ToIntThousands(string str)
		{
			// AllowThousands alone accepts group separators such as "1,234" but no sign and no
			// surrounding white space.
			return (int.Parse(str, System.Globalization.NumberStyles.AllowThousands));
		}

		//----------------------------------------------------------------
		//	文字列を小数に変換して返す。
		//----------------------------------------------------------------
		public static float ToFloat(string str)
		{
			// float.Parse uses the current culture, so the decimal separator it expects depends on
			// the machine settings.
			return (float.Parse(str));
		}

		////////////////////////////////////////////////////////////////
		//	特殊 base256 エンコード
		//		0x00-0x3f:		Base64 文字 1 字
		//		0x40-0x7f:		'^' + Base64 文字
		//		0x80-0xbf:		'~' + Base64 文字
		//		0xc0-0xff:		'&' + Base64 文字
		////////////////////////////////////////////////////////////////
		public static string Base256Encode(byte[] bytes)
		{
			// A byte below 0x40 becomes one Base64Chrs character. Any other byte is split into b1
			// = b / 64, which is 1 to 3 and selects '^', '~' or '&', and b2 = b % 64. So 0x41
			// becomes "^B" and 0xFF becomes "&/".
			var ret = new System.Text.StringBuilder();
			foreach (byte b in bytes)
			{
				if (b < 0x40)
				{
					ret.Append(Base64Chrs[b]);
				}
				else
				{
					int b1 = b / (0x40);
					int b2 = b % (0x40);
					ret.Append(Base256Head[b1 - 1]);
					ret.Append(Base64Chrs[b2]);
				}
			}
			return (ret.ToString());
		}

		/// <summary>
		/// Reverses Base256Encode: a head character adds (its index + 1) * 64 to the value of the
		/// following character, so "^B" gives 64 + 1 = 65. A character outside the tables, or a
		/// head at the very end, makes the whole result null.
		/// </summary>
		public static byte[] Base256Decode(string base256)
		{
			var buf = new ByteBuffer(8192);
			int len = base256.Length;
			for (int i = 0; i < len; i += 1)
			{
				int head = Base256Head.IndexOf(base256[i]);
				if (head >= 0)
				{
					// ++i consumes the second character of the pair here, so the loop's own
					// increment then moves past the pair.
					int ch2 = ++i < len ? Base64Chrs.IndexOf(base256[i]) : -1;
					if (ch2 < 0)
					{
						return (null);
					}
					ch2 += (head + 1) * (0x40);
					buf.PutByte((byte)ch2);
				}
				else
				{
					int ch = Base64Chrs.IndexOf(base256[i]);
					if (ch < 0)
					{
						return (null);  // 変換エラー。
					}
					buf.PutByte((byte)ch);
				}
			}

			return (buf.ToArray());
		}


		//----------------------------------------------------------------
		//	改行文字列のエスケープ処理
		//----------------------------------------------------------------
		public static string EscapeReturn(string str)
		{
			// Each CR and LF becomes a visible bracketed marker, so "a\r\nb" turns into the
			// literal one-line text a[\r][\n]b.
			return (str.Replace("\r", "[\\r]").Replace("\n", "[\\n]"));
		}
		/// <summary>
		/// Reverses EscapeReturn. Text that already contained the literal markers is also turned
		/// into line breaks, so the pair round-trips only when the original had none.
		/// </summary>
		public static string ReleaseEscapeReturn(string str)
		{
			return (str.Replace("[\\r]", "\r").Replace("[\\n]", "\n"));
		}

		////////////////////////////////////////////////////////////////
		//	バイトサイズ文字列変換
		////////////////////////////////////////////////////////////////
		public static string ByteSizeString(long byteSize)
		{
			// The unit is the largest one whose whole count is nonzero. These are truncating
			// integer divisions, so 1023 bytes fall through to the plain byte count.
			long gb = byteSize / (1024 * 1024 * 1024);
			long mb = byteSize / (1024 * 1024);
			long kb = byteSize / 1024;

			if (gb > 0)
			{
				long g = (long)(byteSize * 10.0 / (1024.0 * 1024.0 * 1024.0) + 0.5);
				// The size is rounded to tenths before it is split, so 1.96 MB gives "2.0MB"; the
				// whole part is formatted with thousands separators.
				return (string.Format("{0:#,0}", g / 10) + "." + OldC.sprintf("%dGB", g % 10));
			}
			if (mb > 0)
			{
				long m = (long)(byteSize * 10.0 / (1024.0 * 1024.0) + 0.5);
				return (string.Format("{0:#,0}", m / 10) + "." + OldC.sprintf("%dMB", m % 10));
			}
			else if (kb > 0)
			{
				// Example: 1536 bytes gives k = 15360 / 1024 + 0.5 = 15.5, truncated to 15, and
				// printed as "1" + "." + "5KB".
				long k = (long)(byteSize * 10.0 / 1024.0 + 0.5);
				return (string.Format("{0:#,0}", k / 10) + "." + OldC.sprintf("%dKB", k % 10));
			}
			else
			{
				// Below 1 KB no unit and no decimal are added, so 1000 gives "1,000" using the
				// current culture's group separator.
				return (string.Format("{0:#,0}", byteSize));
			}
		}

		////////////////////////////////////////////////////////////////
		//	module path
		////////////////////////////////////////////////////////////////
		public static string GetModulePath()
		{
			// Environment.ProcessPath is the full path of the running executable and can be null
			// when it cannot be determined.
			return ( Environment.ProcessPath );
		}

		public static string GetModuleDir()
		{
			// AppContext.BaseDirectory is the directory the application's assemblies are resolved
			// from.
			return ( AppContext.BaseDirectory );
		}

		public static string GetTemporaryFile(string directoryName = null, string filePrefix = null)
		{
			string dir = GetTemporaryDir(directoryName);
			// The name is the prefix (default "temp") plus Environment.TickCount, such as
			// "temp123456". Only the path is returned; no file is created.
			string filename = (filePrefix == null ? "temp" : filePrefix) + Environment.TickCount.ToString();
			return ( System.IO.Path.Combine(dir, filename) );
		}

		public static string GetTemporaryDir(string directoryName = null)
		{
			// Without a name, the shared temp directory is returned as is. With a name, the
			// subdirectory is created if missing; CreateDirectory does nothing when it already
			// exists.
			if ( directoryName == null )
			{
				return ( System.IO.Path.GetTempPath() );
			}
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), directoryName);
			System.IO.Directory.CreateDirectory(dir);
			return ( dir );
		}

		//----------------------------------------------------------------
		//	絶対パスを正規化して返す。
		//----------------------------------------------------------------

		//	絶対パス（ドライブ名，システム絶対パス）について渡すと、\ を / に変換し、相対表記を解消する。
		//	root("/") の相対位置を指定された場合は null が返る。
		//	戻り値の書式は、
		//			D:/xxx/aaa/bbb
		//		-or-
		//			/xxx/aaa/bbb
		//	環境により入力の書式と戻りの書式に違いがあることに注意する。

		public static string PathNormalize(string fullpath)
		{
			// rootpath records whether the input was absolute: a leading slash or backslash, or
			// any ':'. The split below loses the leading slash, so it is restored at the end for
			// paths without a drive.
			bool rootpath = (fullpath.StartsWith("/") || fullpath.StartsWith("\\") || (fullpath.IndexOf(':') >= 0));
			string[] pathSpan = fullpath.ToSlash().Split('/');
			var ret = new List<string>();
			// Empty segments (from "//" or a leading slash) and "." are dropped, and ".." pops the
			// last kept segment. So "C:\a\.\b\..\c" gives "C:/a/c" and "/x/../y" gives "/y".
			foreach (string s in pathSpan)
			{
				if (s.Length == 0 || s == ".")
				{
					continue;
				}
				if (s == "..")
				{
					if (ret.Count <= 0 || (ret.Count == 1 && ret[0].IndexOf(':') >= 0))
					{
						// ".." above the root returns null; a drive is the root, so "C:/a/.." gives
						// "C:" but "C:/.." gives null.
						return ( null );
					}
					ret.RemoveAt(ret.Count - 1);
				}
				else
				{
					ret.Add(s);
				}
			}
			string path = string.Join('/', ret);
			// A drive path keeps the drive as its first segment and gets no leading slash. A
			// relative input such as "a/b" is also returned without one.
			if (rootpath && path.IndexOf(':') < 0)
			{
				return ( "/" + path );
			}
			return ( path );
		}

		//	絶対パス（ドライブ名付き）の baseFullpath から fullpath への相対パスを探して返す。
		//	書式違反の場合は null が返る。相対パスも許さない。

		public static string GetRelativePath(string baseFullpath, string fullpath)
		{
			//	書式に違反があったら null が返る。
			string[] fp = PathNormalize(fullpath)?.Split('/');
			// Both paths go through PathNormalize first, so backslashes, "." and ".." are resolved
			// and the first segment is the drive, such as "C:".
			string[] bfp = PathNormalize(baseFullpath)?.Split('/');
			//	欠損が存在したら null が返る。
			//	双方の root が違う場合は null が返る。
			if (fp == null || bfp == null ||
				fp.Length == 0 || bfp.Length == 0 || fp[0].IndexOf(':') < 0 || bfp[0].IndexOf(':') < 0 ||
				!(fp[0].Equals(bfp[0], StringComparison.CurrentCultureIgnoreCase)))
			{
				return ( null );
			}
			var relative = new List<string>();

			// Index 0, the drive, has already matched (ignoring case under the current culture),
			// so the comparison starts at 1.
			int i = 1;
			int len = Math.Min(fp.Length, bfp.Length);

			//	root（index == 0）が一致した場合以降でないと、それなしの base は root からの相対と解釈できない。
			for (; i < len; i += 1)
			{
				// Example: base "C:/a/b" and target "C:/a/c/d". Index 1 matches and index 2
				// differs, so one ".." is added for the base's "b", then "c" and "d" are appended,
				// giving "../c/d".
				if (!(fp[i].Equals(bfp[i], StringComparison.CurrentCultureIgnoreCase)))
				{
					//	茎が違ったら base のそれ以降からは ".." をつけて、fp の残りを加える。
					for (int j = i; j < bfp.Length; j += 1)
					{
						relative.Add("..");
					}
					break;
				}
			}
			// When no segment differed within the shorter length, one path lies under the other.
			// Base "C:/a/b/c" with target "C:/a" adds ".." twice and gives "../..", and identical
			// paths give an empty string.
			if (i == len)
			{
				for (int j = i; j < bfp.Length; j += 1)
				{
					relative.Add("..");
				}
			}
			// The rest of the target after the common prefix is appended, so base "C:/a" with
			// target "C:/a/b" gives "b".
			while (i < fp.Length)
			{
				relative.Add(fp[i++]);
			}
			return (string.Join('/', relative));
		}

		////////////////////////////////////////////////////////////////
		//	4 バイト識別子のパック
		//	GetBytes したものを格納する。
		////////////////////////////////////////////////////////////////
		public static byte[] GetSigniture4(string signiture)
		{
			// Any failure from the ASCII encoding, such as a null argument, is rethrown as a plain
			// Exception. The result must be exactly four bytes, such as the bytes of "ABCD".
			byte[] b;
			try
			{
				b = Encoding.ASCII.GetBytes(signiture);
			}
			catch ( Exception )
			{
				throw(new System.Exception("The signiture is illegal."));
			}
			if (b.Length != 4)
			{
				throw (new System.Exception("The signiture is illegal."));
			}
			return ( b );
		}

		public static bool CheckSigniture4(byte[] bytes, int offset, string signiture)
		{
			// Copies the four bytes at offset and compares them with the ASCII bytes of signiture.
			// Buffer.BlockCopy throws when fewer than four bytes remain after offset.
			var tmp = new byte[4];
			Buffer.BlockCopy(bytes, offset, tmp, 0, 4);
			byte[] ts = StringUtil.GetSigniture4(signiture);
			return ( tmp.SequenceEqual(ts) );
		}

		////////////////////////////////////////////////////////////////
		//	日付と文字列の変換
		////////////////////////////////////////////////////////////////
		public static DateTime? DateFromString(string value, string format = null)
		{
			// A null input gives null rather than an exception.
			if (value == null)
			{
				return ( null );
			}
			// null or "jp" selects the year-first format, "us" selects month-first, and any other
			// value is used as a custom format string. Because the provider passed below is null,
			// "/" and ":" in these formats stand for the current culture's date and time
			// separators.
			if (format == null || format.Equals("jp", StringComparison.OrdinalIgnoreCase))
			{
				format = "yyyy/MM/dd HH:mm:ss";
			}
			else if (format.Equals("us", StringComparison.OrdinalIgnoreCase))
			{
				format = "MM/dd/yyyy HH:mm:ss";
			}
			try
			{
				// ParseExact needs the whole text to match the format exactly, and any mismatch is
				// caught and turned into null.
				return ( DateTime.ParseExact(value, format, null) );
			}
			catch (Exception)
			{
				return ( null );
			}
		}
		/// <summary>
		/// Accepts the same format keywords as DateFromString, so a value written with a keyword
		/// can be read back with that keyword, losing anything below a second. An invalid custom
		/// format returns null.
		/// </summary>
		public static string StringFromDate(DateTime datetime, string format = null)
		{
			if (format == null || format.Equals("jp", StringComparison.OrdinalIgnoreCase))
			{
				format = "yyyy/MM/dd HH:mm:ss";
			}
			else if (format.Equals("us", StringComparison.OrdinalIgnoreCase))
			{
				format = "MM/dd/yyyy HH:mm:ss";
			}
			try
			{
				return ( datetime.ToString(format) );
			}
			catch ( Exception )
			{
				return ( null );
			}
		}

		////////////////////////////////////////////////////////////////
		//	Base41 エンコード：バイナリ→文字列
		//		２バイトを 16 bit の数値１つにして、41 進数の３文字にする。
		//			41*41*41 = 68921 >= 0x10000
		//		奇数長の場合は、最後の１バイトを３文字にして、末尾に 'g' を付ける。
		////////////////////////////////////////////////////////////////

		//----------------------------------------------------------------
		//	Base41 エンコード
		//----------------------------------------------------------------
		public static string Base41Encode(byte[] bytes)
		{
			// b is 1 for odd lengths. The loop takes the bytes in pairs, low byte first, as one
			// 16-bit value written as three base-41 digits, least significant first. Example:
			// {0x01, 0x02} gives n = 0x0201 = 513, digits 21, 12 and 0, which is "VMA".
			int len = bytes.Length;
			int b = len & 1;
			var ret = new System.Text.StringBuilder();
			int i = 0;
			for (; i < len - b; i += 2)
			{
				int n = (bytes[i] & 0xff) | ((bytes[i + 1] & 0xff) << 8);
				int x = n % 41;
				ret.Append(BASE41CHARS[x]);
				n /= 41;
				x = n % 41;
				ret.Append(BASE41CHARS[x]);
				x = (n / 41) % 41;
				ret.Append(BASE41CHARS[x]);
			}
			// The odd last byte also takes three digits, and its third digit is always 0 since 255
			// < 41 * 41. The marker 'g' follows; it lies outside BASE41CHARS.
			if (b > 0)
			{
				int n = bytes[i] & 0xff;
				int x = n % 41;
				ret.Append(BASE41CHARS[x]);
				n /= 41;
				x = n % 41;
				ret.Append(BASE41CHARS[x]);
				x = (n / 41) % 41;
				ret.Append(BASE41CHARS[x]);
				ret.Append('g');
			}

			return ( ret.ToString() );
		}

		//----------------------------------------------------------------
		//	Base41 デコード
		//----------------------------------------------------------------
		public static byte[] Base41Decode(string base41)
		{
			// outSize counts two bytes per three characters, minus one when 'g' marks an odd
			// length. So 3 characters give 2 bytes, "xyzg" gives 3 * 2 / 3 - 1 = 1, and 7
			// characters ending in 'g' give 3.
			int size = base41.Length;
			int b = (base41.EndsWith("g") ? 1 : 0);
			int outSize = ((size - b) * 2 / 3) - b;
			byte[] result = new byte[outSize];
			int i = 0, j = 0;
			while (i < size - b)
			{
				// Each group of three characters is rebuilt as d0 + 41*d1 + 41*41*d2, and any
				// character not in BASE41CHARS throws ArgumentException.
				int x = StringUtil.BASE41CHARS.IndexOf(base41[i]);
				if (x < 0)
				{
					throw new System.ArgumentException("Illegal String character argument.");
				}
				int n = x;
				x = StringUtil.BASE41CHARS.IndexOf(base41[i + 1]);
				if (x < 0)
				{
					throw new System.ArgumentException("Illegal String character argument.");
				}
				n += 41 * x;
				x = StringUtil.BASE41CHARS.IndexOf(base41[i + 2]);
				if (x < 0)
				{
					throw new System.ArgumentException("Illegal String character argument.");
				}
				n += 41 * 41 * x;
				// The low byte is always stored. The high byte is skipped for the final group of
				// an odd-length input, where j + 1 reaches outSize.
				result[j] = (byte)n;
				if (j + 1 < outSize)
				{
					result[j + 1] = (byte)(n >> 8);
				}
				i += 3;
				j += 2;
			}
			return ( result );
		}

		//----------------------------------------------------------------
		//	URL のパラメータ解析
		//----------------------------------------------------------------
		//	URL のパラメータを解析して、ディクショナリで返す。
		//	'?' と '#' のうち、後にある方より後ろを解析する。
		//	例：
		//		http://www.example/index.php?aaa=123&bb=34555
		//			-or-
		//		http://www.example:8080/?aaa=123&bb=34555
		//			のような URL を与えると、
		//		{
		//			{ "aaa", "123" },
		//			{ "bb", "34555" },
		//		}
		//			のような連想リストが得られる。
		//----------------------------------------------------------------
		public static System.Collections.Generic.IDictionary<string, string> ParseUrlParameters(string url)
		{
			// Parameters start after whichever of the last '?' and the last '#' comes later, so
			// "p?a=1#b=2" yields only b. An empty or missing tail gives an empty dictionary.
			var ret = new Dictionary<string, string>();
			int ip = url.LastIndexOf('?');
			int ix = url.LastIndexOf('#');
			if (ip < 0 && ix < 0)
			{
				return ( ret );
			}
			string parstring;
			if (ip > ix)
			{
				parstring = url.Substring(ip + 1);
			}
			else
			{
				parstring = url.Substring(ix + 1);
			}
			if (string.IsNullOrEmpty(parstring))
			{
				return ( ret );
			}
			// Pairs are split on '&' and then on '='. A piece without exactly one '=', such as
			// "flag" or "a=b=c", is dropped.
			string[] preres = parstring.Split('&');
			foreach (var pr in preres)
			{
				string[] res = pr.Split('=');
				if ( res.Length == 2  )
				{
					// Only the value is unescaped, and a repeated key keeps its last value.
					ret[res[0]] = Uri.UnescapeDataString(res[1]);
				}
			}
			return ( ret );
		}


		////////////////////////////////////////////////////////////////
		//	HTML Colors/Hexadecimal Color Codes/HTML #000-#fff .


		//	3桁・6桁のカラーコードをR、G、Bに分解してintで返す。


		//	末尾に自動でアルファが付加されるので、戻り配列の長さは４。
		////////////////////////////////////////////////////////////////
		private static byte SGetColorFromHex(char ch)
		{
			// Maps one hex digit of either case to 0–15; any other character throws
			// ArgumentException.
			if (ch >= '0' && ch <= '9')
			{
				return ( (byte)(ch - '0') );
			}
			else if (ch >= 'a' && ch <= 'f')
			{
				return ( (byte)(ch - 'a' + 10) );
			}
			else if (ch >= 'A' && ch <= 'F')
			{
				return ( (byte)(ch - 'A' + 10) );
			}
			else
			{
				throw(new System.ArgumentException($"Invalid color character '{ch}'."));
			}
		}

		private static char SGetHexFromColor(int color)
		{
			// Maps 0–15 to an uppercase hex digit. '7' + 10 is 'A' because '7' is 0x37 and 'A' is
			// 0x41. Out-of-range values give '?'.
			if (color >= 0 && color <= 9)
			{
				return ( (char)('0' + color) );
			}
			if (color >= 10 && color <= 15)
			{
				return ( (char)('7' + color) );
			}
			return ( '?' );
		}

		//----------------------------------------------------------------
		//	#rgb, #rgba, #rrggbb, #rrggbbaa 色コードを RGBA int 4 で返す。
		//----------------------------------------------------------------
		public static int[] GetRGBAFromHex(string hexColor)
		{
			// The string holds only hex digits with no '#'. Lengths 3 and 6 set alpha to 255,
			// lengths 4 and 8 read alpha from the string, and any other length throws.
			var ret = new int[4];
			int ccount = hexColor.Length;
			switch (ccount)
			{
				case 3:
				case 4:
					{
						if (ccount == 3)
						{
							ret[3] = 255;
						}
						//	3 or 4 bytes
						for (int p = 0; p < ccount; p += 1)
						{
							// Example: "f80" gives {255, 136, 0, 255}, because the digit 8 becomes
							// 0x88 = 136.
							int v = SGetColorFromHex(hexColor[p]);
							//	1 桁を上位・下位の 2 桁に複製する。
							ret[p] = v | (v << 4);
						}
						break;
					}
				case 6:
				case 8:
					{
						if (ccount == 6)
						{
							ret[3] = 255;
						}
						//	6 or 8 bytes
						for (int p = 0; p < ccount; p += 2)
						{
							int v1 = SGetColorFromHex(hexColor[p]);
							int v2 = SGetColorFromHex(hexColor[p + 1]);
							// The first digit of each pair is the high nibble, so "ff8000" gives
							// {255, 128, 0, 255}. p >> 1 turns digit positions 0, 2, 4 and 6 into
							// channel indexes 0 to 3.
							ret[p >> 1] = v2 | (v1 << 4);
						}
						break;
					}
				default:
					{
						throw(new System.ArgumentException("Illegal color string length."));
					}
			}
			return ( ret );
		}

		//----------------------------------------------------------------
		//	r, g, b, a を 16 進 2 桁ずつ並べた rrggbb(aa) の文字列で返す。
		//	引数 a に負の値を指定したら、a を付加しない。
		//----------------------------------------------------------------
		public static string GetHexFromRGBA(int r, int g, int b, int a = -1)
		{
			char[] ch;
			// Only the low 8 bits of each channel are written, in uppercase. (255, 128, 0) gives
			// "FF8000", and with a = 64 it gives "FF800040". No '#' is added, so the result can go
			// straight into GetRGBAFromHex.
			if (a < 0)
			{
				ch = new[]
				{
					SGetHexFromColor( ( r >> 4 ) & 0x0f ),
					SGetHexFromColor( ( r >> 0 ) & 0x0f ),
					SGetHexFromColor( ( g >> 4 ) & 0x0f ),
					SGetHexFromColor( ( g >> 0 ) & 0x0f ),
					SGetHexFromColor( ( b >> 4 ) & 0x0f ),
					SGetHexFromColor( ( b >> 0 ) & 0x0f ),
				};
			}
			else
			{
				ch = new[]
				{
					SGetHexFromColor( ( r >> 4 ) & 0x0f ),
					SGetHexFromColor( ( r >> 0 ) & 0x0f ),
					SGetHexFromColor( ( g >> 4 ) & 0x0f ),
					SGetHexFromColor( ( g >> 0 ) & 0x0f ),
					SGetHexFromColor( ( b >> 4 ) & 0x0f ),
					SGetHexFromColor( ( b >> 0 ) & 0x0f ),
					SGetHexFromColor( ( a >> 4 ) & 0x0f ),
					SGetHexFromColor( ( a >> 0 ) & 0x0f ),
				};
			}
			return ( new string( ch ) );
		}

		//----------------------------------------------------------------
		//	エンコーディング
		//----------------------------------------------------------------
		//	name が "utf-8n" かnullだったら、UTF-8N を返す。
		public static System.Text.Encoding GetEncoding(string encoding)
		{
			// The "utf-8n" check ignores case, and UTF8Encoding(false) writes no byte order mark.
			// Other names go to Encoding.GetEncoding, which throws for an unknown name.
			if ( encoding?.ToLower() == "utf-8n" )
			{
				encoding = null;
			}
			if ( encoding == null )
			{
				return ( new UTF8Encoding( false ) );
			}
			return ( Encoding.GetEncoding( encoding ) );
		}

		//----------------------------------------------------------------
		//	パス区切りの変換
		//----------------------------------------------------------------
		//	'\' を '/' にして返す。
		public static string ToSlash(this string path)
		{
			// Only backslashes change and forward slashes stay, so mixed separators end up
			// uniform.
			return ( path.Replace('\\', '/') );
		}

		//	'\' と '/' を、この環境のディレクトリ区切り文字にして返す。
		public static string ToDirSeparator(this string path)
		{
			// Both separators map to Path.DirectorySeparatorChar, so on Windows "a/b" becomes
			// "a\b" and on other systems "a\b" becomes "a/b".
			return ( path.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar) );
		}

		//----------------------------------------------------------------
		//	文字列 separator で分割する。removeEmptyEntries で空の要素を除く。
		//----------------------------------------------------------------
		public static string[] Split(this string str, string separator, bool removeEmptyEntries)
		{
			// The whole separator string is matched as one unit, not as a set of single
			// characters.
			return ( str.Split(separator, removeEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None) );
		}
	}

	//-------- -------- -------- -------- -------- --------
	//	string to value class
	//-------- -------- -------- -------- -------- --------
	public class JsonToDictionary
	{
		public static System.Collections.Generic.Dictionary<string, object> ParseJsonFile(string path, string encoding = null)
		{
			// A null from SFiles.ReadTextFile is passed on as null.
			string json = SFiles.ReadTextFile(path, encoding);
			if ( json == null )
			{
				return ( null );
			}
			return ( ParseJson(json) );
		}

		/// <summary>
		/// Parses a JSON object into a dictionary whose values are converted by ParseJsonElement. A
		/// top-level array or scalar cannot deserialize as a dictionary and ends as null.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, object> ParseJson(string json)
		{
			try
			{
				var options = new System.Text.Json.JsonSerializerOptions();
				//	コメントは、Exception で落ちるか、読み飛ばして、コメント無しと同じこと。
				options.AllowTrailingCommas = true;
				// ToDictionary converts every element inside the try block, so errors raised while
				// converting values are caught here too.
				return (System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(json, options)
							.Select(d => new { d.Key, Value = ParseJsonElement(d.Value) })
							.ToDictionary(a => a.Key, a => a.Value));
			}
			catch (System.Text.Json.JsonException)
			{
				return ( null );
			}
			catch ( System.NotSupportedException )
			{
				return ( null );
			}
		}

		private static object ParseJsonElement(System.Text.Json.JsonElement elem)
		{
			// Strings map to string, numbers to decimal, booleans to bool, arrays to List<object>
			// and null to null. Objects become nested dictionaries by reparsing their raw text
			// through ParseJson.
			switch (elem.ValueKind)
			{
				case System.Text.Json.JsonValueKind.String:
					return (elem.GetString());
				case System.Text.Json.JsonValueKind.Number:
					return (elem.GetDecimal());
				case System.Text.Json.JsonValueKind.False:
					return (false);
				case System.Text.Json.JsonValueKind.True:
					return (true);
				case System.Text.Json.JsonValueKind.Array:
					return elem.EnumerateArray()
					           .Select(e => { return ( ParseJsonElement(e) ); })
								.ToList();
				case System.Text.Json.JsonValueKind.Null:
					return ( null );
				case System.Text.Json.JsonValueKind.Object:
					return ( ParseJson(elem.GetRawText()) );
				default:
					// Any other kind, such as Undefined, throws NotSupportedException, which
					// ParseJson catches and returns as null.
					throw new System.NotSupportedException();
			}
		}
	}

	////////////////////////////////////////////////////////////////
	//	WPF のリソース取得
	////////////////////////////////////////////////////////////////
	public static class Resource
	{
		/// <summary>
		/// Pack URI prefix for the application's own resources; the Uri overloads below join it
		/// with the file prefix or the ";component/" marker.
		/// </summary>
		public const string URI_RESOURCE_PATH = "pack://application:,,,/";
		public const string UIR_FILE_PATH = "file:///";
		public const string COMPONENT_STRING = ";component/";

		public static System.Uri Uri(string uri)
		{
			return ( new System.Uri( URI_RESOURCE_PATH + uri) );
		}

		public static System.Uri Uri(SAssembly asm, string uri)
		{
			return (new System.Uri(URI_RESOURCE_PATH + asm.RefAssembly.GetName().Name + COMPONENT_STRING + uri));
		}

		public static System.Uri Uri(string dllName, string uri)
		{
			return ( new System.Uri( URI_RESOURCE_PATH + dllName + COMPONENT_STRING + uri ) );
		}

		public static System.Uri UriFile(string path)
		{
			return ( Uri( SPath.FromPath(path) ) );
		}

		public static System.Uri Uri(SPath path)
		{
			// Relative paths use SlashedFullPath and others use SlashedPath. '#' is escaped as
			// "%23" so that System.Uri does not read the rest as a fragment.
			string p = null;
			if ( path.IsRelative )
			{
				p = path.SlashedFullPath.Replace( "#", "%23" );
			}
			else
			{
				p = path.SlashedPath.Replace( "#", "%23" );
			}
			// A rooted path here ("/tmp/a") brings its own slash, which "file:///" already ends with.
			return ( new System.Uri( UIR_FILE_PATH + (p.StartsWith("/") ? p.Substring(1) : p) ) );
		}
		//----------------------------------------------------------------
		//	リソースファイルを assembly のリソースから、
		//	正規表現 filterRegex によるフィルターを掛けて、相対パスで返す。
		//----------------------------------------------------------------
		public static IEnumerable<SPath> EnumerateResourceFiles(SAssembly assembly, string filterRegex)
		{
			// This is an iterator, so nothing is opened until the result is enumerated. The stream
			// and reader are disposed when enumeration ends or stops early. A null assembly, or
			// one with no RefAssembly, yields nothing.
			if (assembly != null)
			{
				System.Reflection.Assembly asm = assembly.RefAssembly;
				if (asm != null)
				{
					// The compiled resources are read from the manifest resource named "<assembly
					// name>.g.resources".
					string stmName = asm.GetName().Name + ".g.resources";
					if (asm.GetManifestResourceInfo(stmName) == null)
					{
						// No compiled resources: nothing to list.
						yield break;
					}
					//	リソースを取得。
					using (System.IO.Stream stm = asm.GetManifestResourceStream(stmName))
					using (var reader = new System.Resources.ResourceReader(stm))
					{
						foreach (System.Collections.DictionaryEntry n in reader)
						{
							string resourcePath = (string)n.Key;
							// IsMatch finds the pattern anywhere in the key, ignoring case, unless
							// filterRegex is anchored.
							if (System.Text.RegularExpressions.Regex.IsMatch(resourcePath, filterRegex, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
							{
								yield return (SPath.FromPath(resourcePath));
							}
						}
					}
				}
			}
		}
		//----------------------------------------------------------------
		//	リソースファイルを SAssembly.GetEntry() のリソースから、
		//	正規表現 filterRegex によるフィルターを掛けて、Uri で返す。
		//----------------------------------------------------------------
		public static IEnumerable<System.Uri> EnumerateResourceFiles(string filterRegex)
		{
			// Resources from the entry assembly become application pack URIs.
			return ( EnumerateResourceFiles(SAssembly.GetEntry(), filterRegex).Select(x => Uri(x.Path)) );
		}

		public static IEnumerable<System.Uri> EnumerateResourceFiles(string dllFile, string filterRegex)
		{
			// Resources from a loaded DLL become component pack URIs, using the DLL file name
			// without its extension as the assembly name.
			return ( EnumerateResourceFiles(SAssembly.LoadFromDLL(dllFile), filterRegex)
						.Select(x => Uri(SPath.FromPath(dllFile).NameWithoutExtension, x.Path))
					);
		}

		//----------------------------------------------------------------
		//	リソースファイル（テキスト形式）を読み込み、文字列で返す。
		//	読み込みに失敗したら、null を返す。
		//	省略時、テキストファイルは UTF-8 であるとして読み込む。
		//----------------------------------------------------------------
		public static string ReadTextResource(string resourcePath, string encoding = null, System.Type type = null)
		{
			// Reads through GetResourceStream line by line and ends every line with "\n". So
			// "\r\n" endings are normalized and non-empty text always ends with "\n". Only
			// IOException becomes null; other errors, such as an unknown encoding name, propagate.
			if (resourcePath != null)
			{
				var ret = new System.Text.StringBuilder();
				System.IO.StreamReader sr = null;
				try
				{
					System.IO.Stream stm = GetResourceStream(resourcePath, type);
					if (stm == null)
					{
						return ( null );
					}
					sr = new System.IO.StreamReader(stm, (encoding != null) ? System.Text.Encoding.GetEncoding(encoding) : System.Text.Encoding.UTF8);
					while (!sr.EndOfStream)
					{
						string line = sr.ReadLine();
						ret.Append(line + "\n");
					}
				}
				catch ( System.IO.IOException )
				{
					return ( null );
				}
				finally	// exit で finally は実行される
				{
					if (sr != null)
					{
						// Closing the reader also closes the resource stream it wraps.
						sr.Close();
					}
				}
				return ( ret.ToString() );
			}
			return ( null);
		}

		//	リソースファイル（バイナリ）を読み込み、バイト配列で返す。
		//	読み込みに失敗したら、null を返す。
		public static byte[] ReadBinaryResource(string resourcePath, System.Type type = null)
		{
			if (resourcePath != null)
			{
				System.IO.Stream s = null;
				byte[] b = null;
				try
				{
					s = GetResourceStream(resourcePath, type);
					if (s == null)
					{
						return ( null );
					}
					// The whole resource is read with a single Read sized by s.Length; a shorter
					// read returns null instead of partial data.
					b = new byte[s.Length];
					if (s.Read(b, 0, b.Length) != b.Length)
					{
						return ( null );
					}
				}
				catch ( System.IO.IOException )
				{
					return ( null );
				}
				finally
				{
					if (s != null)
					{
						s.Close();
					}
				}
				return ( b );
			}
			return ( null );
		}

		//----------------------------------------------------------------
		//	リソースのストリームを返す。
		//	type=null の場合は、default assembly のリソースから。
		//	type!=null の場合は、型 type のいるアセンブリのリソースから。
		//	リソースは先頭の '/' を消して、'/' をドットに、アセンブリ名を前に付けて読み込みが可能な形に変更する。
		//----------------------------------------------------------------
		public static System.IO.Stream GetResourceStream(string resourcePath, System.Type type = null)
		{
			if (resourcePath != null)
			{
				// Example: "/img/a.png" in an assembly named App becomes "App.img.a.png".
				// GetManifestResourceStream returns null when no resource has that name.
				if (resourcePath.StartsWith("/"))
				{
					resourcePath = resourcePath.Substring(1);
				}
				SAssembly asm = ((type == null) ? SAssembly.GetEntry() : SAssembly.GetTypeAssembly(type));
				resourcePath = asm.RefAssembly.GetName().Name + "." + resourcePath.Replace('/', '.');
				try
				{
					return ( asm.RefAssembly.GetManifestResourceStream(resourcePath) );
				}
				catch ( System.IO.IOException )
				{
					return ( null );
				}
			}
			else
			{
				return ( null );
			}
		}

		//----------------------------------------------------------------
		//	リソースを一時ディレクトリに保存して、保存先のフルパスを返す。
		//----------------------------------------------------------------
		//	一時ディレクトリ下の temporaryDirName に、resourcePath のファイル名で保存する。
		//	既に存在する場合は保存せずに、そのパスを返す。
		//	resourcePath == null の場合は、一時ディレクトリ下の temporaryDirName を削除する。

		public static string WriteResourceToTmpFile(string resourcePath, string temporaryDirName, System.Type type = null)
		{
			// GetTempPath ends with a directory separator, so plain concatenation gives a
			// subdirectory path.
			string tmp = System.IO.Path.GetTempPath() + temporaryDirName;
			if (resourcePath != null)
			{
				string[] sp = resourcePath.Split("/", true);
				// The file name is the last segment of resourcePath, inside the temporary directory.
				string filepath = System.IO.Path.Combine(tmp, sp[sp.Length - 1]);
				// An existing file of that name is returned as is, without comparing it to the
				// resource.
				if (SPath.FromPath(filepath).IsExists)
				{
					return ( filepath );
				}

				// The resource name is built the same way as in GetResourceStream.
				if (resourcePath.StartsWith("/"))
				{
					resourcePath = resourcePath.Substring(1);
				}
				SAssembly asm = ( (type == null) ? SAssembly.GetEntry() : SAssembly.GetTypeAssembly(type) );
				resourcePath = asm.RefAssembly.GetName().Name + "." + resourcePath.Replace('/', '.');
				System.IO.Stream stm = null;
				System.IO.Stream fs = null;
				try
				{
					System.IO.Directory.CreateDirectory(tmp);
					stm = asm.RefAssembly.GetManifestResourceStream(resourcePath);
					if (stm == null)
					{
						return ( null );
					}
					var buf = new byte[8192];
					fs = new System.IO.FileStream(filepath, System.IO.FileMode.OpenOrCreate);
					while (true)
					{
						// Copies in 8 KB chunks until Read returns 0.
						int n = stm.Read(buf, 0, buf.Length);
						if (n <= 0)
						{
							break;
						}
						fs.Write(buf, 0, n);
					}
				}
				catch ( System.IO.IOException )
				{
					return ( null );
				}
				finally	// exit で finally 節は実行される。
				{
					if (stm != null)
					{
						stm.Close();
					}
					if (fs != null)
					{
						fs.Close();
					}
				}
				return ( filepath );
			}
			FileUtil.Delete(tmp);	// ディレクトリを削除する。
			return ( null );
		}
	}

	////////////////////////////////////////////////////////////////
	//	random 関連
	////////////////////////////////////////////////////////////////
	public static class SRand
	{
		/// <summary>
		/// One generator shared by every method below, created once when the class is first used.
		/// </summary>
		private static System.Random s_random = new System.Random();

		////////////////////////////////////////////////////////////////
		//	int 系
		////////////////////////////////////////////////////////////////
		//----------------------------------------------------------------
		//	０～int.MaxValue -1 の intの乱数を返す。
		//----------------------------------------------------------------
		public static int Next()
		{
			// Returns a value from 0 up to, but not including, int.MaxValue.
			return ( s_random.Next() );
		}

		//----------------------------------------------------------------
		//	０～max -1 の int の乱数を返す。
		//----------------------------------------------------------------
		public static int Next(int max)
		{
			// max is exclusive and must not be negative, and Next(0) returns 0.
			return ( s_random.Next(max) );
		}

		//----------------------------------------------------------------
		//	min 以上、max -1 以下の int の乱数を返す。
		//----------------------------------------------------------------
		public static int Next(int min, int max)
		{
			// min is inclusive and max exclusive. min greater than max throws
			// ArgumentOutOfRangeException, and min equal to max returns min.
			return ( s_random.Next(min, max) );
		}

		//----------------------------------------------------------------
		//	0～ 1.0 の倍精度浮動小数点で返す。
		//----------------------------------------------------------------
		public static double NextDouble()
		{
			// The result lies in [0, 1) and never equals 1.0.
			return ( s_random.NextDouble() );
		}

		//----------------------------------------------------------------
		//	0～max の倍精度浮動小数点で返す。
		//----------------------------------------------------------------
		public static double NextDouble(double max)
		{
			// Scales [0, 1) to [0, max); a negative max gives values in (max, 0].
			return ( s_random.NextDouble() * max );
		}

		//----------------------------------------------------------------
		//	min～max の double の乱数を返す。
		//----------------------------------------------------------------
		public static double NextDouble(double min, double max)
		{
			//	値の補正
			if (min > max)
			{
				// Example: min 5 and max 2 are swapped to 2 and 5, giving values in [2, 5).
				double tmp = min;
				min = max;
				max = tmp;
			}
			double mx = max - min;
			return ( s_random.NextDouble() * mx + min );
		}
	}
}
