/*
 * Runs text search and replace on the selected context of MainForm's project. Each command asks
 * for input through InputDialog and remembers the last entered strings as defaults for the next
 * prompt. Each command raises Finished when it ends, whether it found, replaced, was cancelled or
 * returned early. Search selects the next matching row and refreshes the view's selection. Replace
 * rewrites one column across the visible rows.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 選択中のパネルの行を文字列で検索し、選択中の項目の文字列を置換します。
	/// 検索は選択行の次の行から始め、最後まで行くと先頭へ戻ります。
	/// </summary>
	internal class IncrementalSearch
	{
		private readonly MainForm mainForm;

		/// <summary>前回検索した文字列</summary>
		private string lastText = "";

		/// <summary>前回置換後にした文字列</summary>
		private string lastReplacement = "";

		/// <summary>
		/// 検索が終わったとき(検索・置換ボタンを戻すため)に呼ばれます。
		/// </summary>
		internal event EventHandler Finished;

		internal IncrementalSearch(MainForm mainForm)
		{
			this.mainForm = mainForm;
		}

		/// <summary>
		/// 検索する文字列を入力して、一致する次の行を選択します。
		/// </summary>
		internal void StartTextSearch()
		{
			try
			{
				Context context = mainForm.Project.SelectedContext;
				if (context == null)
					return;
				// The previous text is shown as the default; it is saved only once the dialog is
				// confirmed.
				string text = lastText;
				if (!new InputDialog("検索する文字列").ShowInput(ref text, mainForm))
					return;
				lastText = text;
				ContextData found = FindNext(context, text);
				if (found == null)
				{
					Startup.ShowInformation((LocalizedMessage)("「" + text + "」は見つかりませんでした。"), "検索");
					return;
				}
				context.SelectedRecord = found;
				AddinView view = context.GetCachedSource();
				if (view != null)
					view.RefreshSelection();
			}
			finally
			{
				// Runs in finally, so Finished fires even on cancel or when no context is
				// selected.
				OnFinished();
			}
		}

		/// <summary>
		/// 選択中の項目について、表示されている行の文字列を置換します。
		/// </summary>
		internal void StartTextReplace()
		{
			try
			{
				Context context = mainForm.Project.SelectedContext;
				if (context == null)
					return;
				AddinView view = context.GetCachedSource();
				TableChartView table = view == null ? null : view.TableView;
				// Replacement needs a current cell in the table view whose data is a
				// PropertyField; otherwise the user is warned and nothing changes.
				PropertyField field = table != null && table.HasCurrentField ? table.CurrentFieldData as PropertyField : null;
				if (field == null)
				{
					Startup.ShowWarning((LocalizedMessage)"置換する項目を選択してください。", mainForm);
					return;
				}
				Context.Property property = field.ColumnProperty;
				string text = lastText;
				if (!new InputDialog("置換する文字列").ShowInput(ref text, mainForm))
					return;
				string replacement = lastReplacement;
				InputDialog replaceDialog = new InputDialog("置換後の文字列");
				// An empty replacement is allowed so matches can be deleted; the search text
				// dialog keeps AllowEmpty false.
				replaceDialog.AllowEmpty = true;
				if (!replaceDialog.ShowInput(ref replacement, mainForm))
					return;
				// Both strings are remembered only after both prompts are confirmed.
				lastText = text;
				lastReplacement = replacement;
				int count = 0;
				// Walks a copy of the list, so the loop is unaffected if assigning a value changes
				// ViewRecordList.
				foreach (ContextData record in context.ViewRecordList.ToArray())
				{
					string value = Convert.ToString(record[property]);
					// Matching here is ordinal and case-sensitive, unlike FindNext.
					if (value.IndexOf(text, StringComparison.Ordinal) < 0)
						continue;
					object newValue;
					// Rows whose replaced text cannot be converted to the property's type are
					// skipped and not counted.
					if (!Model.TryCastObject(property, value.Replace(text, replacement), out newValue))
						continue;
					record[property] = newValue;
					record.RefreshPropertyState(property);
					count++;
				}
				if (count > 0)
				{
					context.Touch();
					view.Refresh();
				}
				Startup.ShowInformation((LocalizedMessage)(count + "行を置換しました。"), "置換");
			}
			finally
			{
				OnFinished();
			}
		}

		/// <summary>
		/// 選択行の次の行から、いずれかの項目に文字列を含む行を探します。
		/// </summary>
		private static ContextData FindNext(Context context, string text)
		{
			List<ContextData> records = context.ViewRecordList;
			int count = records.Count;
			// Example: with five rows and the selected row at index 3, start is 4, so rows 4, 0,
			// 1, 2, 3 are checked and the selected row comes last. With no selection, or one not
			// in the list (IndexOf gives -1), the search starts at 0. An empty list returns null
			// without entering the loop.
			int start = context.SelectedRecord == null ? 0 : records.IndexOf(context.SelectedRecord) + 1;
			for (int i = 0; i < count; i++)
			{
				ContextData record = records[(start + i) % count];
				foreach (Context.Property property in context.PropertyList)
				{
					// Any property of the row may match, compared case-insensitively in the
					// current culture.
					if (Convert.ToString(record[property]).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
						return record;
				}
			}
			return null;
		}

		private void OnFinished()
		{
			if (Finished != null)
				Finished(this, EventArgs.Empty);
		}
	}
}
