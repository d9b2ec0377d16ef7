/*
 * Stores year, month, day, hour, minute and second as plain integers, so one instance can stand
 * for either an absolute date (year 1970 or later, see IsFullDate) or a span of time (any smaller
 * year, such as a parsed time-only string whose year stays 0). The static location setting and the
 * two format strings are shared by every instance. That location chooses the field order when
 * strings are parsed and the template used by ToString. The arithmetic operators branch on whether
 * each side is a date or a span, while the comparison operators convert both sides to DateTime.
 */
using System;
using System.Text.RegularExpressions;

namespace mellatix
{
	/// <summary>
	/// 日付を保持するためのクラスです。
	/// </summary>
	public class SDate
	{
		/// <summary>
		/// Format templates for each location; ToString also uses them for spans, replacing the
		/// tokens yyyy, MM, dd, HH, mm and ss as literal text.
		/// </summary>
		static string s_dateFormatJp = "yyyy/MM/dd HH:mm:ss";
		static string s_dateFormatUs = "MM/dd/yyyy HH:mm:ss";
		/// <summary>
		/// Matches three numbers of one to four digits separated by "/" or "-", then one or more
		/// underscores, spaces or tabs, then three colon-separated numbers. The two date separators
		/// need not be the same character, and no value range is checked here.
		/// </summary>
		static Regex s_datePattern = new Regex("^([0-9]{1,4})[/\\-]([0-9]{1,4})[/\\-]([0-9]{1,4})[_ \t]+([0-9]{1,5}):([0-9]{1,5}):([0-9]{1,5})$");
		static Regex s_dayPattern = new Regex("^([0-9]{1,4})[/\\-]([0-9]{1,4})[/\\-]([0-9]{1,4})$");
		/// <summary>
		/// Time-only form; a match leaves year, month and day at 0.
		/// </summary>
		static Regex s_timePattern = new Regex("^([0-9]{1,5}):([0-9]{1,5}):([0-9]{1,5})$");
		/// <summary>
		/// Evaluated once, when the type is first initialized, from the culture of the thread that
		/// triggers it; later culture changes have no effect unless Location is set.
		/// </summary>
		static LocationType s_location = SCulture.GetRegionCode() == "jp" ? LocationType.JP : LocationType.US;

		/// <summary>
		/// None of the fields is range-checked. Spans may hold zero, negative or overlarge values,
		/// which only fail when Date builds a DateTime.
		/// </summary>
		private int _year;
		private int _month;
		private int _day;
		private int _hour;
		private int _minute;
		private int _second;

		/// <summary>
		///	地域設定の定数を表す列挙型です。
		/// </summary>
		public enum LocationType
		{
			JP,
			US
		}

		/// <summary>
		/// 地域設定を取得または設定します。
		/// </summary>
		public static LocationType Location
		{
			get { return s_location; }
			set { s_location = value; }
		}
		
		/// <summary>
		/// 地域設定の文字列を取得または設定します (jp/en)。
		/// </summary>
		public static string LocationString
		{
			get
			{
				switch (s_location)
				{
					case LocationType.JP:
						return "jp";
					case LocationType.US:
						return "en";
					default:
						// Reached only if s_location holds a value that is not a declared member,
						// for example through a cast.
						throw new InvalidOperationException();
				}
			}
			set
			{
				// Matching ignores case, so "JP" and "En" are accepted. A null value throws
				// NullReferenceException at this call.
				if (value.Equals("jp", StringComparison.CurrentCultureIgnoreCase))
				{
					s_location = LocationType.JP;
				}
				else if (value.Equals("en", StringComparison.CurrentCultureIgnoreCase))
				{
					s_location = LocationType.US;
				}
				else
				{
					throw new ArgumentException("The argument location '" + value + "' is illegal.");
				}
			}
		}

		/// <summary>
		/// 文字列が日付文字列であるかを判定します。
		/// </summary>
		/// <param name="str">日付文字列です。</param>
		/// <returns>判定結果です。</returns>
		public static bool IsDate(string str)
		{
			// The trim lets surrounding whitespace pass here, but SDate(string) does not trim, so
			// padded input can pass this test and still be rejected by the constructor. A null
			// argument throws.
			str = str.Trim();
			// Only the shape is checked, so a string such as "99:99:99" passes even though Date
			// would later fail on it.
			if (s_datePattern.IsMatch(str)) {
				return true;
			}
			if (s_dayPattern.IsMatch(str)) {
				return true;
			}
			if (s_timePattern.IsMatch(str)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 日付の書式を取得または設定します。
		/// </summary>
		public static string DateFormat
		{
			get
			{
				switch (s_location) {
					case LocationType.JP:
						return s_dateFormatJp;
					case LocationType.US:
						return s_dateFormatUs;
					default:
						throw new InvalidOperationException();
				}
			}
			set
			{
				// Replaces only the template of the current location; the other location's
				// template is unchanged. The value is not validated.
				switch (s_location) {
					case LocationType.JP:
						s_dateFormatJp = value;
						break;
					case LocationType.US:
						s_dateFormatUs = value;
						break;
				}
			}
		}

		/// <summary>
		/// 現在日時を指定して初期化します。
		/// </summary>
		public SDate()
			: this(DateTime.Now)
		{
		}

		/// <summary>
		/// 日付文字列を指定して初期化します。
		/// </summary>
		/// <param name="date">指定日付です。</param>
		public SDate(string date)
		{
			// full date様式
			Match match = s_datePattern.Match(date);
			// The three patterns are tried from most to least complete, and the first match wins.
			// Fields that the matched pattern lacks stay 0. Under JP the groups are read as year,
			// month, day; under US as month, day, year, so "a/b/c" gives month a, day b and year
			// c.
			if (match.Success) {
				switch (s_location) {
					case LocationType.JP:
						// int.Parse cannot overflow here because every group has at most five
						// digits.
						_year = int.Parse(match.Groups[1].Value);
						_month = int.Parse(match.Groups[2].Value);
						_day = int.Parse(match.Groups[3].Value);
						break;
					case LocationType.US:
						_month = int.Parse(match.Groups[1].Value);
						_day = int.Parse(match.Groups[2].Value);
						_year = int.Parse(match.Groups[3].Value);
						break;
				}
				_hour = int.Parse(match.Groups[4].Value);
				_minute = int.Parse(match.Groups[5].Value);
				_second = int.Parse(match.Groups[6].Value);
				return;
			}
			
			// date様式
			match = s_dayPattern.Match(date);
			// A date-only string whose year is below 1970 produces an instance that IsFullDate
			// treats as a span, not a date.
			if (match.Success) {
				switch (s_location) {
					case LocationType.JP:
						_year = int.Parse(match.Groups[1].Value);
						_month = int.Parse(match.Groups[2].Value);
						_day = int.Parse(match.Groups[3].Value);
						break;
					case LocationType.US:
						_month = int.Parse(match.Groups[1].Value);
						_day = int.Parse(match.Groups[2].Value);
						_year = int.Parse(match.Groups[3].Value);
						break;
				}
				return;
			}
			
			// time様式
			match = s_timePattern.Match(date);
			// With year left at 0, the result is a span of hours, minutes and seconds that can be
			// added to or subtracted from a date.
			if (match.Success) {
				_hour = int.Parse(match.Groups[1].Value);
				_minute = int.Parse(match.Groups[2].Value);
				_second = int.Parse(match.Groups[3].Value);
				return;
			}

			// 例外
			throw new ArgumentException("The date format '" + date + "' is illegal.");
		}

		/// <summary>
		/// <see cref="DateTime"/>構造体の瞬間を指定して初期化します。
		/// </summary>
		/// <param name="date">指定日付です。</param>
		public SDate(DateTime date)
		{
			// Only whole seconds are kept; milliseconds and the DateTimeKind are dropped.
			_year = date.Year;
			_month = date.Month;
			_day = date.Day;
			_hour = date.Hour;
			_minute = date.Minute;
			_second = date.Second;
		}

		/// <summary>
		/// 日時を指定して初期化します。
		/// </summary>
		/// <param name="year">年です。</param>
		/// <param name="month">月です。</param>
		/// <param name="day">日です。</param>
		/// <param name="hour">時です。</param>
		/// <param name="minute">分です。</param>
		/// <param name="second">秒です。</param>
		public SDate(int year, int month, int day, int hour, int minute, int second)
		{
			this._year = year;
			this._month = month;
			this._day = day;
			this._hour = hour;
			this._minute = minute;
			this._second = second;
		}

		/// <summary>
		/// 日時を指定して初期化します。
		/// </summary>
		/// <param name="year">年です。</param>
		/// <param name="month">月です。</param>
		/// <param name="day">日です。</param>
		public SDate(int year, int month, int day)
		{
			this._year = year;
			this._month = month;
			this._day = day;
			this._hour = this._minute = this._second = 0;
		}

		/// <summary>
		/// タイマー刻み数で初期化します。
		/// </summary>
		/// <param name="ticks">指定タイマー刻み数です。</param>
		public SDate(long ticks)
			: this(new DateTime(ticks))
		{
		}

		/// <summary>
		/// 年を返します。
		/// </summary>
		public int Year
		{
			get { return this._year; }
			set { this._year = value; }
		}

		/// <summary>
		/// 月を返します。
		/// </summary>
		public int Month
		{
			get { return this._month; }
			set { this._month = value; }
		}

		/// <summary>
		/// 日を返します。
		/// </summary>
		public int Day
		{
			get { return this._day; }
			set { this._day = value; }
		}

		/// <summary>
		/// 時を返します。
		/// </summary>
		public int Hour
		{
			get { return this._hour; }
			set { this._hour = value; }
		}

		/// <summary>
		/// 分を返します。
		/// </summary>
		public int Minute
		{
			get { return this._minute; }
			set { this._minute = value; }
		}

		/// <summary>
		/// 秒を返します。
		/// </summary>
		public int Second
		{
			get { return this._second; }
			set { this._second = value; }
		}

		/// <summary>
		/// 日付であるかを返します。
		/// </summary>
		public bool IsFullDate
		{
			get {
				// This threshold is the only thing that separates dates from spans. A real date
				// before 1970 counts as a span, and a span whose year is 1970 or more counts as a
				// date.
				return this._year >= 1970;
			}
		}

		/// <summary>
		/// <see cref="DateTime"/>構造体に変換した値を返します。
		/// </summary>
		public DateTime Date
		{
			// Throws ArgumentOutOfRangeException if any field lies outside DateTime's ranges, for
			// example a month or day of 0. Spans therefore usually cannot be converted, and Ticks,
			// CompareTo, the implicit conversion and the ordering operators all depend on this
			// call.
			get { return new DateTime(this._year, this._month, this._day, this._hour, this._minute, this._second); }
		}

		/// <summary>
		/// タイマー刻み数を返します。
		/// </summary>
		public long Ticks
		{
			get { return this.Date.Ticks; }
		}

		/// <summary>
		/// 比較した結果を返します。
		/// </summary>
		/// <param name="d">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public int CompareTo(SDate d)
		{
			// Compares instants, not fields. A null argument throws at d.Date.
			DateTime src = this.Date;
			DateTime date = d.Date;
			if (src == date)
			{
				return 0;
			}
			else if (src < date)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// 暗黙的にDateTime構造体に変換します。
		/// </summary>
		/// <param name="src">変換対象です。</param>
		/// <returns>変換後の値です。</returns>
		public static implicit operator DateTime(SDate src)
		{
			return src.Date;
		}

		/// <summary>
		/// 加算を行います。
		/// </summary>
		/// <param name="src">加算元です。</param>
		/// <param name="date">加算対象です。</param>
		/// <returns>加算して求めた値です。</returns>
		/// <remarks>第1引数が日付である場合には、第2引数は日付であってはならない。</remarks>
		public static SDate operator +(SDate src, SDate date)
		{
			// There are three valid cases: date plus span, span plus span, and span plus date.
			// Date plus date throws.
			if (src.IsFullDate)
			{
				if (!date.IsFullDate)
				{
					// 左辺が日付、右辺が日付でない場合
					DateTime st = new DateTime(src._year, src._month, src._day, src._hour, src._minute, src._second);
					// Components are applied in this fixed order, and the order changes results.
					// Adding a month to day 31 clamps to the last day of a shorter month before
					// the days are added, so it differs from adding the days first.
					st = st.AddYears(date._year);
					st = st.AddMonths(date._month);
					st = st.AddDays(date._day);
					st = st.AddHours(date._hour);
					st = st.AddMinutes(date._minute);
					st = st.AddSeconds(date._second);
					return new SDate(st);
				}
				else
				{
					throw new ArgumentException("The tow argument date sholud not be full date.");
				}
			}
			else
			{
				// Span plus span adds field by field with no carrying: 50 seconds plus 20 seconds
				// gives a second field of 70, not 1 minute 10 seconds.
				if (!date.IsFullDate)
				{
					// 左辺が日付でない場合
					return new SDate(src._year + date._year, src._month + date._month, src._day + date._day, src._hour + date._hour, src._minute + date._minute, src._second + date._second);
				}
				else
				{
					// 右辺が日付
					DateTime dt = new DateTime(date._year, date._month, date._day, date._hour, date._minute, date._second);
					// Applies the span to the date in the same order as the date-plus-span branch,
					// so both operand orders give the same result.
					dt = dt.AddYears(src._year);
					dt = dt.AddMonths(src._month);
					dt = dt.AddDays(src._day);
					dt = dt.AddHours(src._hour);
					dt = dt.AddMinutes(src._minute);
					dt = dt.AddSeconds(src._second);
					return new SDate(dt);
				}
			}
		}

		/// <summary>
		/// 減算を行います。
		/// </summary>
		/// <param name="src">減算元です。</param>
		/// <param name="date">減算要素です。</param>
		/// <returns>減算した値を返します。両引数が日付である場合には、年と月の要素は"0"となります。</returns>
		public static SDate operator -(SDate src, SDate date) 
		{
			// 第1引数が日付である場合
			if (src.IsFullDate)
			{
				if (!date.IsFullDate)
				{
					// 第2引数が日付でない場合
					DateTime st = new DateTime(src._year, src._month, src._day, src._hour, src._minute, src._second);
					// Subtracts each span component in the same order as addition, so month
					// clamping affects the result here as well.
					st = st.AddYears(-date._year);
					st = st.AddMonths(-date._month);
					st = st.AddDays(-date._day);
					st = st.AddHours(-date._hour);
					st = st.AddMinutes(-date._minute);
					st = st.AddSeconds(-date._second);
					return new SDate(st);
				}
				else
				{
					// 第2引数が日付の場合
					DateTime st = new DateTime(src._year, src._month, src._day, src._hour, src._minute, src._second);
					DateTime dt = new DateTime(date._year, date._month, date._day, date._hour, date._minute, date._second);
					// The difference is truncated to whole seconds. It is split into days, hours,
					// minutes and seconds with year and month set to 0, so the result is always a
					// span.
					long seconds = (long)(st - dt).TotalSeconds;
					// For example, 90061 seconds gives 90061/86400 = 1 day, 90061/3600 = 25 % 24 =
					// 1 hour, 90061/60 = 1501 % 60 = 1 minute and 90061 % 60 = 1 second. Integer
					// division truncates toward zero, so a negative difference of -90061 gives -1
					// for every component.
					return new SDate(0, 0, (int)(seconds / (24 * 60 * 60)), (int)((seconds / (60 * 60)) % 24), (int)((seconds / 60) % 60), (int)(seconds % 60));
				}
			}
			else
			{
				// 第1引数が日付でない場合
				if (!date.IsFullDate)
				{
					// Field-by-field difference with no normalization, so components can become
					// negative independently.
					return new SDate(src._year - date._year, src._month - date._month, src._day - date._day, src._hour - date._hour, src._minute - date._minute, src._second - date._second);
				}
				else
				{
					// Subtracting a date from a span has no meaning here and is rejected.
					throw new ArgumentException("The source argument date sholud be full date.");
				}
			}
		}

		/// <summary>
		/// 反転を行います。
		/// </summary>
		/// <param name="src">反転元です。</param>
		/// <returns>反転結果です。</returns>
		public static SDate operator -(SDate src)
		{
			// Only spans can be negated; every field is negated separately.
			if (src.IsFullDate)
			{
				throw new ArgumentException("The source argument date sholud not be full date.");
			}
			return new SDate(-src._year, -src._month, -src._day, -src._hour, -src._minute, -src._second);
		}

		/// <summary>
		/// 指定日付より前であるかを返します。
		/// </summary>
		/// <param name="src">比較元です。</param>
		/// <param name="date">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public static bool operator <(SDate src, SDate date)
		{
			// The ordering operators compare instants through Date, so spans that are not valid
			// DateTimes throw, and a null operand throws NullReferenceException.
			return src.Date < date.Date;
		}

		/// <summary>
		/// 指定日付より後であるかを返します。
		/// </summary>
		/// <param name="src">比較元です。</param>
		/// <param name="date">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public static bool operator >(SDate src, SDate date)
		{
			return src.Date > date.Date;
		}

		/// <summary>
		/// 指定日付以前であるかを返します。
		/// </summary>
		/// <param name="src">比較元です。</param>
		/// <param name="date">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public static bool operator <=(SDate src, SDate date)
		{
			return src.Date <= date.Date;
		}

		/// <summary>
		/// 指定日付以降であるかを返します。
		/// </summary>
		/// <param name="src">比較元です。</param>
		/// <param name="date">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public static bool operator >=(SDate src, SDate date)
		{
			return src.Date >= date.Date;
		}

		/// <summary>
		/// 指定日付が等しいかを返します。
		/// </summary>
		/// <param name="src">比較元です。</param>
		/// <param name="date">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public static bool operator ==(SDate src, SDate date)
		{
			// Equality compares fields, not instants, so a span and a date never match. Two nulls
			// are equal, and a null and an SDate are not.
			return Equals(src, date);
		}

		/// <summary>
		/// 指定日付が異なるかを返します。
		/// </summary>
		/// <param name="src">比較元です。</param>
		/// <param name="date">比較対象です。</param>
		/// <returns>比較結果です。</returns>
		public static bool operator !=(SDate src, SDate date)
		{
			return !Equals(src, date);
		}

		/// <summary>
		/// ハッシュ値を取得します。
		/// </summary>
		/// <returns>ハッシュ値です。</returns>
		public override int GetHashCode()
		{
			// In the default unchecked context the products wrap on overflow. They are combined
			// with XOR, so equal field sets always give equal hashes, which keeps this consistent
			// with Equals.
			return this._year * 60 * 60 * 60 * 24 * 365
				^ this._month * 60 * 60 * 60 * 24 * 30
				^ this._day * 60 * 60 * 60 * 24
				^ this._hour * 60 * 60
				^ this._minute * 60
				^ this._second;
		}

		/// <summary>
		/// 指定されたオブジェクトが等号であるかを判定します。
		/// </summary>
		/// <param name="obj">比較対象です。</param>
		/// <returns>判定結果です。</returns>
		public override bool Equals(object obj)
		{
			SDate date = obj as SDate;
			// The cast to object makes this a reference null check instead of a call to the
			// overloaded ==, which would call Equals again.
			if ((object)date == null)
			{
				return false;
			}
			// Compares raw fields, so two instances that describe the same instant with different
			// fields, such as un-normalized spans, are not equal.
			return
				this._year == date._year &&
				this._month == date._month &&
				this._day == date._day && 
				this._hour == date._hour &&
				this._minute == date._minute &&
				this._second == date._second;
		}

		/// <summary>
		/// 文字列に変換します。
		/// </summary>
		/// <returns>変換後の文字列です。</returns>
		public override string ToString()
		{
			// DateTime.ToString treats "/" and ":" in custom formats as the culture's date and
			// time separators, so the output depends on the current culture as well as on the
			// template.
			if (this.IsFullDate)
			{
				// 正常な日付の場合
				switch (s_location)
				{
					case LocationType.JP:
						return this.Date.ToString(s_dateFormatJp);
					case LocationType.US:
						return this.Date.ToString(s_dateFormatUs);
					default:
						throw new InvalidOperationException();
				}
			}
			else
			{
				// 日付を表さない場合文字列に変換
				string format;
				// Spans are printed by textual substitution into the location's template, using
				// absolute values. Zero components are removed, and the separators they leave are
				// trimmed.
				switch (s_location)
				{
					case LocationType.JP:
						format = s_dateFormatJp;
						break;
					case LocationType.US:
						format = s_dateFormatUs;
						break;
					default:
						throw new InvalidOperationException();
				}

				// 年
				if (this._year != 0)
				{
					// Years are printed without padding. The date fields are not zero-padded,
					// while the time fields below are padded to two digits.
					format = format.Replace("yyyy", Math.Abs(this._year).ToString());
				}
				else
				{
					// 年が不要な場合
					format = format.Replace("yyyy", string.Empty);
				}

				// 月
				if (this._month != 0)
				{
					format = format.Replace("MM", Math.Abs(this._month).ToString());
				}
				else
				{
					// 月が不要な場合
					format = format.Replace("MM", string.Empty);
				}

				// 日
				if (this._day != 0)
				{
					format = format.Replace("dd", Math.Abs(this._day).ToString());
				}
				else
				{
					format = format.Replace("dd", string.Empty);
				}

				// 年月日不要な場合
				if (format.StartsWith("// ") || format.StartsWith("-- "))
				{
					format = format.Substring(3);
				}
				else if (format.StartsWith("//") || format.StartsWith("--"))
				{
					format = format.Substring(2);
				}
				else if (format.StartsWith("/") || format.StartsWith("-"))
				{
					format = format.Substring(1);
				}
				else if (format.EndsWith("/") || format.EndsWith("-"))
				{
					// Covers a template with no time part, where removing the last date component
					// leaves a trailing separator.
					format = format.Substring(0, format.Length - 1);
				}

				// 年または月または日の値が０で、他の値が０でない場合は空白を削除
				int ix;
				// Removes the separator character of the first "/ " or "- " pair and keeps the
				// space. Under US with year 0, month 3 and day 4, "3/4/ HH:mm:ss" becomes "3/4
				// HH:mm:ss". Only the first occurrence is removed.
				if ((ix = format.IndexOf("/ ")) >= 0 || (ix = format.IndexOf("- ")) >= 0)
				{
					format = format.Substring(0, ix) + format.Substring(ix + 1);
				}

				// 秒の不要な場合
				if (this._hour != 0 || this._minute != 0)
				{
					// When seconds are 0 and hours or minutes are not, "ss" is left in place so
					// the ":ss" tail is cut at the end label. For 1 hour 30 minutes, "HH:mm:ss"
					// becomes "01:30:ss" and then "01:30".
					if (this._second == 0)
					{
						format = format.Replace("HH", Math.Abs(this._hour).ToString("D2")).Replace("mm", Math.Abs(this._minute).ToString("D2"));
						goto end;
					}
				}

				// 時分秒の必要な場合
				if (this._hour != 0 || this._minute != 0 || this._second != 0)
				{
					// If any time field is nonzero, all three are filled in as two-digit absolute
					// values.
					format = format.Replace("HH", Math.Abs(this._hour).ToString("D2")).Replace("mm", Math.Abs(this._minute).ToString("D2")).Replace("ss", Math.Abs(this._second).ToString("D2"));
				}

				// 時分秒不要な場合
			end:
				if (format.EndsWith(" HH:mm:ss"))
				{
					format = format.Substring(0, format.Length - 9);
				}
				else if (format.EndsWith(":ss"))
				{
					format = format.Substring(0, format.Length - 3);
				}

				// One leading minus is added if any field is negative, even when the other fields
				// are positive. The negation of a 5-second span prints as "-00:00:05".
				if (this._year < 0 || this._month < 0 || this._day < 0 || this._hour < 0 || this._minute < 0 || this._second < 0)
				{
					format = "-" + format;
				}
				return format;
			}
		}
	}
}
