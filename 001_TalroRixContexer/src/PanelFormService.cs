/*
 * Serves add-ins as their host: property reads and writes from an add-in go to the project's
 * currently selected Context through that context's cached AddinView. Reads return null when there
 * is no context, view or selected record. Writes first move onto the view's UI thread, then go to
 * the designer panel if one exists, otherwise to the selected record.
 */
using TalroRix.Contexer;
using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// MainForm から 見た Addin のプラットフォームの実装
	/// </summary>
	public class PanelFormService : IAddinHost, IAddinBase
	{
		private MainForm mainForm;

		internal PanelFormService(MainForm mainForm)
		{
			this.mainForm = mainForm;
		}

		#region IAddinHost メンバ

		/// <summary>
		/// プラグインのメソッドを実行する
		/// </summary>
		/// <param name="addin">用いているプラグイン</param>
		/// <param name="methodName">呼び出すメソッドの名前</param>
		/// <param name="values">引数</param>
		/// <returns>常に null</returns>
		public object InvokeMethod(IContexerAddin addin, string methodName, object[] values)
		{
			return null;
		}

		/// <summary>
		/// (外部) プラグインから見たコールバック（値を読む）
		/// </summary>
		/// <param name="addin">呼出し元のプラグイン</param>
		/// <param name="name">プロパティ名</param>
		/// <returns>値</returns>
		public object GetProperty(IContexerAddin addin, string name)
		{
			Context context = this.mainForm.Project.SelectedContext;
			if (context == null)
			{
				return null;
			}
			AddinView extendPanel = context.GetCachedSource();
			if (extendPanel == null)
			{
				return null;
			}

			if (context.IsNotSelected)
			{
				return null;
			}

			Context.Property property = context.GetProperty(name);
			return context.SelectedRecord[property];
		}

		/// <summary>
		/// (外部) プラグインから見たコールバック（値を書く）
		/// Invoke() とすべき場合はこの中でやっている
		/// </summary>
		/// <param name="addin">呼出し元のプラグイン</param>
		/// <param name="name">プロパティ名</param>
		/// <param name="value">値</param>
		public void SetProperty(IContexerAddin addin, string name, object value)
		{
			Context context = this.mainForm.Project.SelectedContext;
			if (context == null)
			{
				return;
			}
			AddinView mp = context.GetCachedSource();
			if (mp == null)
			{
				return;
			}

			if (mp.InvokeRequired)
			{
				// Invoke runs this same method again on the view's thread and waits for it, so
				// everything below always runs on the UI thread.
				mp.Invoke(
					(Action)(
						() =>
						{
							this.SetProperty(addin, name, value);
						}
					)
				);
				return;
			}
			FormDesignerPanel extendPanel = mp.DesignerPanel;

			Context.Property property = context.GetProperty(name);

			// The designer panel takes priority even when no record is selected; the record is
			// written only when there is no panel.
			if (extendPanel != null)
			{
				extendPanel.SetFieldValue(property, value);
				return;
			}

			if (context.IsNotSelected)
			{
				return;
			}

			context.SelectedRecord.SetPropertyValue(property, value, true);
		}
		#endregion
	}
}
