/*
 * Defines the metadata attribute placed on action methods. The constructor fixes the category, the
 * stored name, the display name, the action type and the modifier kind and selection. Description
 * and OnUIThread stay settable, so attribute usages can give them as named arguments.
 */
namespace TalroRix.Contexer
{
	using System;

	/// <summary>
	/// アクションの実行メソッドに付与する動作属性です。
	/// </summary>
	/// <remarks>
	/// ユーザコマンドサービスの各実行メソッドに付与され、動作の分類、名前、表示名、種類、変数情報の種類を記録します。
	/// </remarks>
	/// <seealso cref="TalroRix.Contexer.UserAction.ActionTypes" />
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class CtActionAttribute : Attribute
	{
		/// <summary>
		/// 動作属性を初期化します。
		/// </summary>
		/// <param name="category">動作の分類。</param>
		/// <param name="name">保存に用いる動作の名前。</param>
		/// <param name="displayName">画面に表示する動作の名前。</param>
		/// <param name="type">動作の種類。</param>
		/// <param name="modifierType">変数情報の種類。省略時は文脈情報(コンテキスト)です。</param>
		/// <param name="modifierSelection">変数情報の選択肢の種類。</param>
		internal CtActionAttribute(string category, string name, string displayName, UserAction.ActionTypes type,
			UserAction.ModifierTypes modifierType = UserAction.ModifierTypes.Context,
			UserAction.ModifierSelections modifierSelection = UserAction.ModifierSelections.None)
		{
			// The constructor is internal, so only this assembly or its friend assemblies can
			// apply the attribute with it. When omitted, the modifier kind defaults to Context and
			// the selection to None.
			Category = category;
			Name = name;
			DisplayName = displayName;
			Type = type;
			ModifierType = modifierType;
			ModifierSelection = modifierSelection;
		}

		/// <summary>動作の分類を取得します。</summary>
		public string Category { get; private set; }

		/// <summary>保存に用いる動作の名前を取得します。</summary>
		public string Name { get; private set; }

		/// <summary>画面に表示する動作の名前を取得します。</summary>
		public string DisplayName { get; private set; }

		/// <summary>動作の種類を取得します。</summary>
		public UserAction.ActionTypes Type { get; private set; }

		/// <summary>変数情報の種類を取得します。アクションクラスの選択に用います。</summary>
		internal UserAction.ModifierTypes ModifierType { get; private set; }

		/// <summary>変数情報の選択肢の種類を取得します。</summary>
		internal UserAction.ModifierSelections ModifierSelection { get; private set; }

		/// <summary>動作の説明を取得、設定します。</summary>
		public string Description { get; set; }

		/// <summary>画面スレッドで実行する動作のときtrueです。</summary>
		public bool OnUIThread { get; set; }

		/// <summary>
		/// 動作の名前を返します。
		/// </summary>
		public override string ToString()
		{
			// Returning Name puts the stored name, not the display name, wherever the attribute is
			// turned into text.
			return Name;
		}
	}
}
