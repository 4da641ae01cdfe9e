
namespace TalroRix.Contexer
{
	/// <summary>
	/// 強調表示条件の基底クラス。条件に合ったときの書式を持つ。
	/// </summary>
	public abstract class EmphasizeCondition
	{
		private FilterCondition _condition;
		private int _backColorNumber = 0;
		private int _textColorNumber = -1;
		private bool _isBold;
		protected string icon;

		/// <summary>
		/// FilterCondition によって初期化する。
		/// </summary>
		/// <param name="condition"></param>
		protected EmphasizeCondition(FilterCondition condition)
		{
			this._condition = condition;
		}

		/// <summary>
		/// 強調表示する条件
		/// </summary>
		public FilterCondition Condition
		{
			get { return this._condition; }
			set { this._condition = value; }
		}

		/// <summary>
		/// 背景色の番号
		/// </summary>
		public int BackColorNumber
		{
			get { return this._backColorNumber; }
			set { this._backColorNumber = value; }
		}

		/// <summary>
		/// 文字色の番号。-1 なら文字色を変えない。
		/// </summary>
		public int TextColorNumber
		{
			get { return this._textColorNumber; }
			set { this._textColorNumber = value; }
		}

		/// <summary>
		/// 太字にするならtrue
		/// </summary>
		public bool IsBold
		{
			get { return this._isBold; }
			set { this._isBold = value; }
		}

		/// <summary>
		/// 表示するアイコン。添付リソースのパスも指定できる。
		/// </summary>
		public string Icon
		{
			get { return this.icon; }
			set { this.icon = value; }
		}

		/// <summary>
		/// 書式を複製する。条件そのものは呼出し側が複製して渡す。
		/// </summary>
		/// <param name="source"></param>
		/// <param name="context"></param>
		protected void InternalCopy(EmphasizeCondition source, Context context)
		{
			this._backColorNumber = source._backColorNumber;
			this._textColorNumber = source._textColorNumber;
			this._isBold = source._isBold;
			this.icon = source.icon;
		}
	}
}
