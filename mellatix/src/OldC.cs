/*
 * Formats text C-style. sprintf walks the format once, copying plain characters and parsing each
 * '%' directive into flags, width, precision and a conversion character, then takes the next
 * argument in order. Integer conversions get their digits from IntegerDigits, with ToUnsigned for
 * u, x, X and o. Floating ones go through RealDigits, which for %g chooses fixed or exponent form
 * from ExponentDigits' output and trims zeros with TrimFraction. Sign and digits are then
 * zero-filled or space-padded to the width.
 */
using System;
using System.Globalization;
using System.Text;

namespace mellatix
{
	////////////////////////////////////////////////////////////////
	//	C 言語風の書式化
	//	%[flags][width][.precision]conversion
	//		flags:			'-' 左詰め, '+' 符号, ' ' 空白の符号, '0' ゼロ埋め
	//		conversion:		d i u x X o c s f e g %
	//	数値は InvariantCulture で書式化する。
	////////////////////////////////////////////////////////////////
	public static class OldC
	{
		/// <summary>
		/// Each conversion except %% takes one entry of args, left to right, because argIndex only
		/// grows, so the directives must match the arguments in number and order.
		/// </summary>
		public static string sprintf(string format, params object[] args)
		{
			var ret = new StringBuilder();
			int argIndex = 0;
			int i = 0;
			while (i < format.Length)
			{
				char ch = format[i++];
				if (ch != '%')
				{
					ret.Append(ch);
					continue;
				}
				int start = i - 1;
				bool left = false, plus = false, space = false, zero = false;
				for (; i < format.Length && "-+ 0".IndexOf(format[i]) >= 0; i += 1)
				{
					left |= format[i] == '-';
					plus |= format[i] == '+';
					space |= format[i] == ' ';
					zero |= format[i] == '0';
				}
				// A missing width reads as 0, which pads nothing. A '.' with no digits gives
				// precision 0, unlike no '.' at all, which leaves -1.
				int width = ReadNumber(format, ref i);
				int precision = -1;
				if (i < format.Length && format[i] == '.')
				{
					i += 1;
					precision = ReadNumber(format, ref i);
				}
				if (i >= format.Length)
				{
					//	変換文字が無い場合はそのまま出力する。
					ret.Append(format.Substring(start));
					break;
				}
				char conv = format[i++];
				string sign = "";
				string body;
				// As in C, '-' cancels '0'. The cases below clear zero padding again for an
				// explicit integer precision, for %c and %s, and for nan and inf.
				bool zeroPadding = zero && !left;
				switch (conv)
				{
					// %% takes no argument and ignores any width, so "%5%" still prints one '%'.
					case '%':
						ret.Append('%');
						continue;
					case 'd':
					case 'i':
						{
							long v = Convert.ToInt64(args[argIndex++], CultureInfo.InvariantCulture);
							sign = (v < 0) ? "-" : plus ? "+" : space ? " " : "";
							// The negation sits inside unchecked, so long.MinValue negates to
							// itself and casts to 9223372036854775808, its true magnitude.
							body = IntegerDigits(unchecked((ulong)((v < 0) ? -v : v)), 10, precision);
							// An explicit precision fixes the digit count, so '0' is ignored:
							// "%08.3d" of 7 gives "     007".
							zeroPadding &= precision < 0;
							break;
						}
					case 'u':
					case 'x':
					case 'X':
					case 'o':
						{
							ulong v = ToUnsigned(args[argIndex++]);
							body = IntegerDigits(v, (conv == 'u') ? 10 : (conv == 'o') ? 8 : 16, precision);
							if (conv == 'X')
							{
								body = body.ToUpperInvariant();
							}
							zeroPadding &= precision < 0;
							break;
						}
					case 'c':
						{
							object arg = args[argIndex++];
							body = ((arg is char c) ? c : (char)Convert.ToInt32(arg, CultureInfo.InvariantCulture)).ToString();
							zeroPadding = false;
							break;
						}
					case 's':
						{
							body = args[argIndex++]?.ToString() ?? "(null)";
							if (precision >= 0 && precision < body.Length)
							{
								body = body.Substring(0, precision);
							}
							zeroPadding = false;
							break;
						}
					case 'f':
					case 'e':
					case 'g':
						{
							double v = Convert.ToDouble(args[argIndex++], CultureInfo.InvariantCulture);
							// double.IsNegative also sees -0.0, so it prints "-0.000000".
							sign = double.IsNegative(v) ? "-" : plus ? "+" : space ? " " : "";
							v = Math.Abs(v);
							if (double.IsNaN(v) || double.IsInfinity(v))
							{
								body = double.IsNaN(v) ? "nan" : "inf";
								zeroPadding = false;
							}
							else
							{
								body = RealDigits(v, conv, (precision < 0) ? 6 : precision);
							}
							break;
						}
					default:
						{
							//	未知の変換文字はそのまま出力する。
							ret.Append(format, start, i - start);
							continue;
						}
				}
				// Zeros go between sign and digits. For "%08.3f" of -3.14159, sign "-" and body
				// "3.142" are 6 wide, so body becomes "003.142" and the field "-003.142".
				if (zeroPadding && sign.Length + body.Length < width)
				{
					body = body.PadLeft(width - sign.Length, '0');
				}
				string field = sign + body;
				ret.Append(left ? field.PadRight(width) : field.PadLeft(width));
			}
			return ( ret.ToString() );
		}

		//----------------------------------------------------------------
		//	書式中の 10 進数を読み取る。数字が無ければ 0 を返す。
		//----------------------------------------------------------------
		private static int ReadNumber(string format, ref int i)
		{
			int n = 0;
			for (; i < format.Length && format[i] >= '0' && format[i] <= '9'; i += 1)
			{
				n = n * 10 + (format[i] - '0');
			}
			return ( n );
		}

		//----------------------------------------------------------------
		//	符号無しの値として取り出す。負の値は C と同じく、その型の幅で折り返す。
		//----------------------------------------------------------------
		private static ulong ToUnsigned(object arg)
		{
			switch (arg)
			{
				case sbyte v:
					return ( unchecked((byte)v) );
				case short v:
					return ( unchecked((ushort)v) );
				case int v:
					return ( unchecked((uint)v) );
				case long v:
					return ( unchecked((ulong)v) );
				default:
					return ( Convert.ToUInt64(arg, CultureInfo.InvariantCulture) );
			}
		}

		//----------------------------------------------------------------
		//	整数の桁。precision は最小桁数で、精度 0 の 0 は空になる。
		//----------------------------------------------------------------
		private static string IntegerDigits(ulong v, int radix, int precision)
		{
			if (precision == 0 && v == 0)
			{
				return ( "" );
			}
			// For octal, the unchecked cast keeps the bits, and Convert.ToString writes a negative
			// long as two's-complement octal, which equals the unsigned value's digits.
			string digits = (radix == 10) ? v.ToString(CultureInfo.InvariantCulture)
						  : (radix == 16) ? v.ToString("x", CultureInfo.InvariantCulture)
						  : Convert.ToString(unchecked((long)v), 8);
			return ( digits.PadLeft(Math.Max(precision, 0), '0') );
		}

		//----------------------------------------------------------------
		//	非負の実数の桁 (%f, %e, %g)。
		//----------------------------------------------------------------
		private static string RealDigits(double v, char conv, int precision)
		{
			if (conv == 'f')
			{
				return ( v.ToString("F" + precision, CultureInfo.InvariantCulture) );
			}
			if (conv == 'e')
			{
				return ( ExponentDigits(v, precision) );
			}
			//	%g: 有効桁数 precision で、指数が -4 以上 precision 未満なら %f、それ以外は %e。末尾の 0 は削る。
			if (precision == 0)
			{
				precision = 1;
			}
			// Exponent form with precision-1 decimals rounds before the exponent is read, so a
			// carry picks the right form: %g of 999999.7 gives "1.00000e+06", exponent 6, printed
			// "1e+06".
			string e = ExponentDigits(v, precision - 1);
			int ep = e.IndexOf('e');
			int exponent = int.Parse(e.Substring(ep + 1), CultureInfo.InvariantCulture);
			if (exponent >= -4 && exponent < precision)
			{
				// Using precision-1-exponent decimals keeps precision significant digits. For
				// 0.0001, the exponent is -4, so F9 gives "0.000100000", trimmed to "0.0001".
				return ( TrimFraction(v.ToString("F" + (precision - 1 - exponent), CultureInfo.InvariantCulture)) );
			}
			return ( TrimFraction(e.Substring(0, ep)) + e.Substring(ep) );
		}

		//	d.ddde+XX の形 (指数は最低 2 桁)。
		private static string ExponentDigits(double v, int precision)
		{
			string mantissa = (precision > 0) ? "0." + new string('0', precision) : "0";
			return ( v.ToString(mantissa + "e+00", CultureInfo.InvariantCulture) );
		}

		private static string TrimFraction(string digits)
		{
			// Zeros are trimmed only after a '.', so "100" keeps them and "1.000" becomes "1".
			return ( (digits.IndexOf('.') >= 0) ? digits.TrimEnd('0').TrimEnd('.') : digits );
		}
	}
}
