using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 起動モードと、ライセンスで許可される機能の種類です。
	/// ログインユーザーの許可(MainForm.LoginUserLevel)は複数の値の組合せで持ちます。
	/// </summary>
	[Flags]
	public enum ContextKind
	{
		/// <summary>なし</summary>
		None = 0,
		/// <summary>利用者(実行のみ)</summary>
		User = 0x1,
		/// <summary>管理者</summary>
		Admin = 0x2,
		/// <summary>設計</summary>
		Design = 0x4,
		/// <summary>デバッグ</summary>
		Debug = 0x8,
		/// <summary>ローカル開発</summary>
		LocalDevelop = 0x10,
		/// <summary>データソースへの書込み</summary>
		Write = 0x20,
		/// <summary>業務アプリ(サイトの業務アプリ)</summary>
		Project = 0x40,
		/// <summary>マスタ検索</summary>
		Master = 0x80,
		/// <summary>サーバー連携</summary>
		Server = 0x100,
		/// <summary>追加機能</summary>
		Plus = 0x200,
		/// <summary>OEM版</summary>
		PlayForTheater = 0x400,
		/// <summary>販売管理者</summary>
		Talrorix = 0x800,
		/// <summary>販売店</summary>
		TalrorixBase = 0x1000,
		/// <summary>このPCでは起動できない</summary>
		CONTEXER_PC_ERROR = 0x4000,
	}
}
