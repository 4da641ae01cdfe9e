using System;
using System.Data.Common;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストと操作クラスをプロジェクトへ取り込む ContextVisitor 実装
	/// </summary>
	internal class ProjectItemAdder : ContextVisitor<object>
	{
		private Project project;
		private CopyOptions refer;

		/// <summary>
		/// インスタンスを構築します。
		/// </summary>
		/// <param name="userDataSource">取り込み先のプロジェクト</param>
		/// <param name="systemDataSource">走査するプロジェクト</param>
		/// <param name="visitReferencer">コピーの設定</param>
		internal ProjectItemAdder(Project userDataSource, Project systemDataSource, CopyOptions visitReferencer)
			: base(systemDataSource)
		{
			this.project = userDataSource;
			this.refer = visitReferencer;
		}


		/// <summary>
		/// 操作クラスをプロジェクトへ取り込みます。
		/// </summary>
		/// <param name="element"></param>
		/// <param name="arg"></param>
		protected override void ApplyToCommand(UserCommand element, Object arg)
		{
			UserCommand ucommand;
			// Commands already in the mask are skipped, so each one is imported once.
			if (element != null && !refer.commandMap.TryGetValue(element, out ucommand))
			{
				project.ImportCommand(element, refer);
			}
		}

		/// <summary>
		/// コンテキストをプロジェクトへ取り込みます。
		/// </summary>
		/// <param name="element"></param>
		/// <param name="arg"></param>
		protected override void ApplyToContext(Context element, Object arg)
		{
			Context context;
			// Contexts already in the copy options are skipped, so a context is not imported
			// twice.
			if (element != null && !refer.TryGetCopiedContext(element, out context))
			{
				project.ImportContext(element, refer);
			}
		}
	}
}
