using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 編集画面で選択した対象の履歴です。戻る・進むで履歴を移動します。
	/// </summary>
	/// <typeparam name="T">履歴に積む対象の型</typeparam>
	internal class HistoryStack<T> where T : class
	{
		private readonly List<T> items = new List<T>();

		/// <summary>
		/// 現在位置です。履歴が空のときは-1です。
		/// </summary>
		private int index = -1;

		/// <summary>
		/// 対象を履歴に積みます。現在位置より先の履歴は捨てられます。
		/// </summary>
		/// <param name="item">新しく選択した対象</param>
		internal void Push(T item)
		{
			// 現在と同じ対象は積まない
			if (index >= 0 && items[index] == item)
			{
				return;
			}
			if (index < items.Count - 1)
			{
				items.RemoveRange(index + 1, items.Count - index - 1);
			}
			items.Add(item);
			index = items.Count - 1;
		}

		/// <summary>
		/// 一つ前の対象に戻ります。
		/// </summary>
		/// <returns>前の対象。先頭にいるときはnull</returns>
		internal T Back()
		{
			if (index < 1)
			{
				return null;
			}
			index--;
			return items[index];
		}

		/// <summary>
		/// 一つ後の対象に進みます。
		/// </summary>
		/// <returns>後の対象。末尾にいるときはnull</returns>
		internal T Forward()
		{
			if (index >= items.Count - 1)
			{
				return null;
			}
			index++;
			return items[index];
		}
	}
}
