
/*
 * Holds a highlight condition tied to one property of a context, plus a flag for styling the whole
 * line. Copy fills this instance from another one that may belong to a different context and
 * project.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// プロパティ単位の強調表示条件
	/// </summary>
	public class EmphasizePropertyCondition : EmphasizeCondition
	{
		private Context.Property _property;
		private bool _fullLine;

		/// <summary>
		/// FilterCondition によって初期化する。
		/// </summary>
		/// <param name="condition"></param>
		public EmphasizePropertyCondition(FilterCondition condition)
			:base (condition)
		{ }

		/// <summary>
		/// 書式を設定する対象プロパティ
		/// </summary>
		public Context.Property EmphasizeProperty
		{
			get { return this._property; }
			set { this._property = value; }
		}

		/// <summary>
		/// 行全体に書式を設定するならtrue
		/// </summary>
		public bool FullLine
		{
			get { return this._fullLine; }
			set { this._fullLine = value; }
		}

		/// <summary>
		/// 複製メソッド。
		/// </summary>
		/// <param name="source"></param>
		/// <param name="context"></param>
		/// <param name="srcProject"></param>
		public void Copy(EmphasizePropertyCondition source, Context context, Project srcProject)
		{
			// The base state is copied first. The icon check below reads this.icon after that
			// copy.
			this.InternalCopy(source, context);
			if (null != source._property)
			{
				// The property is looked up by Id in the target context, so the copy points at
				// that context's own property object. A null source property leaves _property as
				// it was.
				this._property = context.GetProperty(source._property.Id);
			}
			_fullLine = source._fullLine;
			if (AttachedResource.IsCtpPath(this.icon))
			{
				// Everything after the first four characters of the icon is used as the resource
				// name, which is imported from srcProject into the target context's project.
				string resName = this.icon.Substring(4);
				context.Project.ImportAttachedResource(srcProject, resName);
			}
		}
	}
}
