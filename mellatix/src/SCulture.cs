/*
 * Maps the current thread's culture language to a region code, returning "jp" when the language is
 * Japanese and "en" for every other language.
 */
using System.Threading;

namespace mellatix
{
	/// <summary>
	/// カルチャー処理のクラスです。
	/// </summary>
	public static class SCulture
	{
		/// <summary>
		/// 言語コードを取得します。
		/// </summary>
		/// <returns>言語コードです。現状では日本の場合に"jp"、その他の場合に"en"を返します。</returns>
		public static string GetRegionCode()
		{
			var ret = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			if (ret == "ja")
				ret = "jp";
			else
				ret = "en";
			return ret;
		}
	}
}
