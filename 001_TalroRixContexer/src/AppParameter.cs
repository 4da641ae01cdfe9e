namespace TalroRix.Contexer
{
	/// <summary>
	/// アプリケーション（またはコンテキスト）のパラメータを表します。キーと文字列の値の組です。
	/// </summary>
	internal class AppParameter
	{
		/// <summary>
		/// パラメータの種類です。
		/// </summary>
		internal enum ParamType
		{
			/// <summary>
			/// アプリケーション全体のパラメータ。
			/// </summary>
			Application,
			/// <summary>
			/// コンテキストごとのパラメータ。
			/// </summary>
			Context,
		}

		/// <summary>
		/// キー。
		/// </summary>
		protected readonly string key;

		private string value;

		private ParamType type = ParamType.Application;

		/// <summary>
		/// キーを指定して作成します。
		/// </summary>
		internal AppParameter(string key)
		{
			this.key = key;
		}

		/// <summary>
		/// キーを取得します。
		/// </summary>
		public string Key
		{
			get { return key; }
		}

		/// <summary>
		/// 値を取得・設定します。
		/// </summary>
		public virtual string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// 種類を取得・設定します。
		/// </summary>
		internal ParamType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// 種類を保存用の文字列にします。アプリケーションのパラメータは種類を保存しないため null を返します。
		/// </summary>
		internal static string FormatType(ParamType type)
		{
			return type == ParamType.Context ? "Context" : null;
		}

		/// <summary>
		/// 保存用の文字列から種類を読み取ります。
		/// </summary>
		internal static ParamType ParseType(string text)
		{
			return text == "Context" ? ParamType.Context : ParamType.Application;
		}

		public override string ToString()
		{
			return key + "=" + value;
		}
	}
}
