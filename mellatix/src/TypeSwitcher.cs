/*
 * Runs the Action paired with the runtime type of an object, taken from a flat array that
 * alternates Type and Action entries, and reports whether an action ran. The types must match
 * exactly, so base classes and interfaces never match, and the first matching pair wins.
 */
using System;

namespace mellatix
{
	/// <summary>
	/// switch文の型変形です。
	/// </summary>
	public static class TypeSwitcher
	{
		/// <summary>
		/// 事前に指定した型によってアクションを実行します。
		/// </summary>
		/// <param name="source">switch対象オブジェクトです。</param>
		/// <param name="list">型リストです。
		/// 偶数番目の要素を型オブジェクトにする必要があり、
		/// 奇数番目の要素はAction型オブジェクトにしなければならない。
		/// </param>
		/// <returns>
		/// 指定型のアクションを実行したかを返します。
		/// 型は完全に一致する場合のみ選ばれます。</returns>
		public static bool Swicther(object source, object[] list)
		{
			if ((list.Length & 1) != 0)
				throw new InvalidOperationException("ケースリストの要素数が２の倍数ではありません。");

			// A null source throws here, before the list is scanned.
			var sourceType = source.GetType();
			// 最初から見る
			for (int i=0; i < list.Length; i+=2)
			{
				// 指定リストの型を取得する
				if (list[i] is Type n)
				{
					// Entries after the first match are never checked, so a malformed pair later
					// in the list only throws when no earlier pair matches.
					if (n == sourceType)
					{
						if (!(list[i + 1] is Action act))
						{
							throw new InvalidOperationException("ケースリストの格納型が不正です。");
						}
						act.Invoke();
						return true;
					}
				}
				else
				{
					throw new InvalidOperationException("ケースリストの格納型が不正です。");
				}
			}
			return false;
		}
	}
}
