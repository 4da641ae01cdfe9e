/*
 * Walks from a command to the contexts it reaches: the command's own target context, each
 * ContextUserAction's target, and both ends of each RelationUserAction's relation. Subclasses do
 * the actual work in ApplyToCommand and ApplyToContext. One visited set serves every call on the
 * same instance, so each command and context is handled at most once per visitor. Contexts of
 * other projects are skipped.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 操作クラス（コマンド）から、それとアクションが対象とするコンテキスト（関連の両端を含む）へたどって処理するクラスの基底です。
	/// 同じ要素は一度だけ処理します。
	/// </summary>
	/// <typeparam name="T">処理に渡す引数の型。</typeparam>
	internal abstract class ContextVisitor<T>
	{
		private readonly Project sourceProject;
		private readonly HashSet<object> visited = new HashSet<object>();

		/// <summary>
		/// 走査するプロジェクトを指定して作成します。
		/// </summary>
		protected ContextVisitor(Project project)
		{
			this.sourceProject = project;
		}

		/// <summary>
		/// コマンドと、そのコマンドおよびアクションが対象とするコンテキストを処理します。
		/// </summary>
		internal void PropagateCommand(UserCommand command, T arg)
		{
			// HashSet.Add returns false for a command already seen, so repeated or shared commands
			// are processed once.
			if (command == null || !visited.Add(command))
			{
				return;
			}
			// The command is applied before any of its contexts.
			ApplyToCommand(command, arg);
			PropagateContext(command.TargetContext, arg);
			foreach (UserAction action in command.ActionList)
			{
				// The two type tests are independent; actions of neither type add nothing.
				ContextUserAction contextAction = action as ContextUserAction;
				if (contextAction != null)
				{
					PropagateContext(contextAction.TargetContext, arg);
				}
				RelationUserAction relationAction = action as RelationUserAction;
				if (relationAction != null && relationAction.Relation != null)
				{
					PropagateContext(relationAction.Relation.HomeContext, arg);
					PropagateContext(relationAction.Relation.AwayContext, arg);
				}
			}
		}

		/// <summary>
		/// 走査するプロジェクトのコンテキストを処理します。
		/// </summary>
		internal void PropagateContext(Context context, T arg)
		{
			// The project test comes before Add, so a context from another project is never marked
			// visited and is skipped on every call.
			if (context == null || context.Project != sourceProject || !visited.Add(context))
			{
				return;
			}
			ApplyToContext(context, arg);
		}

		/// <summary>
		/// コマンドを処理します。
		/// </summary>
		protected abstract void ApplyToCommand(UserCommand command, T arg);

		/// <summary>
		/// コンテキストを処理します。
		/// </summary>
		protected abstract void ApplyToContext(Context context, T arg);
	}
}
