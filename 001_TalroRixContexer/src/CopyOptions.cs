/*
 * Holds the state of one copy operation: dictionaries that pair each source object with its copy,
 * plus option flags. UpdateUserCodeReferences copies again those enumerations whose source has an
 * EnumContext, passing this instance so their references can be found in the maps. IsCopyTarget
 * checks a user command's target against the maps.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// プロジェクトの複製用情報クラスです。
	/// </summary>
	internal class CopyOptions
	{
		internal readonly Dictionary<Context, Context> contextMap = new();
		internal readonly Dictionary<Entity, Entity> entityMap = new();
		internal readonly Dictionary<UserCommand, UserCommand> commandMap = new();
		internal readonly Dictionary<Frame, Frame> frameMap = new();
		internal readonly Dictionary<Navigation, Navigation> navigationMap = new();
		internal readonly Dictionary<Enumeration, Enumeration> enumerationMap = new();
		internal readonly Dictionary<Entity.Relation, Entity.Relation> entityRelationMap = new();
		internal readonly Dictionary<Context.Relation, Context.Relation> contextRelationMap = new();
		internal bool overwrite;
		internal bool importDepends;
		internal string prefix;

		/// <summary>
		/// ユーザコード付き参照が含まれるオブジェクトの情報更新処理を行います。
		/// </summary>
		internal void UpdateUserCodeReferences()
		{
			// Enumerations whose source has no EnumContext are skipped and keep their current
			// copy.
			foreach (KeyValuePair<Enumeration, Enumeration> pair in enumerationMap) {
				if (pair.Key.EnumContext != null) {
					pair.Value.CopyFrom( pair.Key, this );
				}
			}
		}

		/// <summary>
		/// 指定された<see cref="Context"/>インスタンスの複製<see cref="Context"/>インスタンスを取得します。
		/// </summary>
		/// <param name="context">対象<see cref="Context"/>オブジェクト</param>
		/// <param name="ret">複製<see cref="Context"/>インスタンス</param>
		/// <returns>指定したインスタンスの複製<see cref="Context"/>インスタンスがあれば<c>True</c>、なければ<c>False</c></returns>
		internal bool TryGetCopiedContext( Context context, out Context ret )
		{
			return contextMap.TryGetValue( context, out ret );
		}

		/// <summary>
		/// 指定ユーザコマンドがコピー対象なら<c>True</c>を返します。
		/// </summary>
		/// <param name="command">対象ユーザコマンド</param>
		/// <returns>指定ユーザコマンドはコピー対象なら<c>True</c>、なければ<c>False</c></returns>
		internal bool IsCopyTarget( UserCommand command )
		{
			// Frame commands need a TargetSheet that is a key of frameMap; other commands need a
			// TargetContext in contextMap. In either case a null target means the command is not
			// copied.
			if (command.ForFrame) {
				if (command.TargetSheet == null) {
					return false;
				}
				if (!frameMap.ContainsKey( command.TargetSheet )) {
					return false;
				}
			} else {
				if (command.TargetContext == null) {
					return false;
				}
				if (!TryGetCopiedContext( command.TargetContext, out _ )) {
					return false;
				}
			}
			return true;
		}
	}
}
