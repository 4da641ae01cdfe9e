/*
 * Keeps the profile location in SettingManager under the ProfilePath key and raises ProfileChanged
 * only when a different value is stored.
 */
using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 起動時に開く業務アプリ(プロファイル)の場所を管理するサービスです。
	/// </summary>
	/// <remarks>
	/// 場所は設定の"ProfilePath"に保存され、変わるとProfileChangedで通知されます。
	/// </remarks>
	public class ProfileService : EmptyService
	{
		private const string SettingKey = "ProfilePath";

		private MainForm mainForm;

		/// <summary>
		/// プロファイルの場所が変わったときに発生します。
		/// </summary>
		internal event EventHandler ProfileChanged;

		internal ProfileService(MainForm form)
		{
			mainForm = form;
		}

		/// <summary>
		/// プロファイルの場所を取得、設定します。空文字列は指定なしです。
		/// </summary>
		internal string ProfilePath
		{
			get
			{
				return SettingManager.GetValue(SettingKey, "");
			}
			set
			{
				// Null is stored as an empty string, so setting null while the stored value is
				// empty raises no event.
				string path = value ?? "";
				// 同じ場所の設定では通知しない
				if (path == ProfilePath)
				{
					return;
				}
				// The value is saved before the event, so handlers that read ProfilePath see the
				// new value.
				SettingManager.SetValue(SettingKey, path);
				if (ProfileChanged != null)
				{
					ProfileChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
