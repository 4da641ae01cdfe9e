/*
 * Holds one copied layout item for the clipboard: plain descriptive properties plus two
 * number-keyed tables of settings kept as strings. Values go in through SetPropertyValue or
 * SetStyleValue, converted by Model.CastString, and come back through the string getters or the
 * typed getters, which parse the stored string again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// フォームの配置項目をクリップボードで受け渡すための内容
	/// 項目の設定値は番号ごとに文字列で持つ（番号はプロジェクトファイルの項目番号と同じ）。
	/// </summary>
	[Serializable]
	internal class FormClipboardData
	{
		/// <summary>
		/// Keyed by item number; setting the same number again overwrites the earlier string.
		/// </summary>
		private readonly Dictionary<int, string> propertyValues = new Dictionary<int, string>();
		private readonly Dictionary<int, string> styleValues = new Dictionary<int, string>();

		/// <summary>項目の種類（"Property"、"Command"、"Shape"）</summary>
		internal string Type { get; set; }

		/// <summary>プロパティ名またはコマンド名</summary>
		internal string Name { get; set; }

		/// <summary>プロパティのデータ型</summary>
		internal Model.DataTypes DataType { get; set; }

		/// <summary>プロパティの元のエンティティ名</summary>
		internal string EntityId { get; set; }

		/// <summary>プロパティの元の属性名</summary>
		internal string AttributeId { get; set; }

		/// <summary>配置項目の種類</summary>
		internal ContextLayout.LayoutItem.ItemKind Kind { get; set; }

		/// <summary>大きさ</summary>
		internal Size Size { get; set; }

		/// <summary>位置</summary>
		internal Point Location { get; set; }

		/// <summary>コピー元のコンテキストのハッシュ値（同じ場所への貼り付けを見分ける）</summary>
		internal int SourceHash { get; set; }

		/// <summary>
		/// プロパティの設定値を文字列で覚える
		/// </summary>
		internal void SetPropertyValue(int number, object value)
		{
			propertyValues[number] = Model.CastString(value);
		}

		internal string GetPropertyString(int number)
		{
			string value;
			// A number that was never set returns null rather than throwing.
			return propertyValues.TryGetValue(number, out value) ? value : null;
		}

		internal bool GetPropertyBool(int number)
		{
			bool value;
			// The success result of TryCastBoolean is ignored, so the caller cannot tell a missing
			// or unparsable entry from a stored value; it gets whatever the out parameter holds.
			Model.TryCastBoolean(GetPropertyString(number), out value);
			return value;
		}

		/// <summary>
		/// 見た目の設定値を文字列で覚える
		/// </summary>
		internal void SetStyleValue(int number, object value)
		{
			styleValues[number] = Model.CastString(value);
		}

		internal string GetStyleString(int number)
		{
			string value;
			return styleValues.TryGetValue(number, out value) ? value : null;
		}

		internal int GetStyleInt(int number)
		{
			int value;
			// As with GetPropertyBool, the parse result is dropped and the out parameter's value
			// is returned as is.
			Model.TryCastInt(GetStyleString(number), out value);
			return value;
		}
	}
}
