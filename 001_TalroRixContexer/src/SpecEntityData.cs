/*
 * Row data whose SpecAttribute values live in the row object's own properties. The indexer reads
 * them by reflection and turns null into DBNull.Value. Writes go through AssignValue, which
 * converts to the attribute's data type and turns DBNull back into null. It writes only when the
 * value differs, and it increments the version when it writes. Attributes without a property fall
 * through to the base storage.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// 仕様エンティティ（<see cref="SpecEntity"/>）の行データです。
	/// <see cref="SpecAttribute"/> の値は、この行のクラスの同名のプロパティから読み書きします。
	/// </summary>
	public abstract class SpecEntityData : EntityData
	{
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		protected SpecEntityData(Entity entity)
			: base(entity)
		{
		}

		/// <summary>
		/// 行の元になったオブジェクトを取得します。
		/// </summary>
		internal abstract object Tag { get; }

		/// <summary>
		/// 属性の値を取得・設定します。仕様属性はプロパティを通します。
		/// </summary>
		public override object this[Entity.Attribute attribute]
		{
			get
			{
				SpecAttribute specAttribute = attribute as SpecAttribute;
				if (specAttribute != null && specAttribute.Property != null)
				{
					object value = specAttribute.Property.GetValue(this, null);
					// Null becomes DBNull.Value. AssignValue turns DBNull.Value back into null
					// when writing.
					return value ?? System.DBNull.Value;
				}
				return base[attribute];
			}
			set
			{
				// The AssignResult is discarded here. Callers that need to know about Fail or
				// NotChanged call AssignValue directly.
				AssignValue(attribute, value);
			}
		}

		/// <summary>
		/// 値を設定します。仕様属性は書き込めるプロパティにのみ設定します。
		/// </summary>
		internal override AssignResult AssignValue(Entity.Attribute attribute, object value)
		{
			SpecAttribute specAttribute = attribute as SpecAttribute;
			if (specAttribute == null || specAttribute.Property == null)
			{
				return base.AssignValue(attribute, value);
			}
			if (!specAttribute.Property.CanWrite)
			{
				// A read-only property gives Fail, and neither the value nor the version changes.
				return AssignResult.Fail;
			}
			object converted = value;
			// Values already of the attribute's type are used as they are. Other values go through
			// TryCastObject first.
			if (!Model.IsValueOfType(value, attribute.DataType))
			{
				Model.TryCastObject(attribute.DataType, value, out converted);
			}
			if (converted == System.DBNull.Value)
			{
				converted = null;
			}
			// object.Equals handles nulls on both sides. Example: writing 5 to a property that
			// already holds 5 returns NotChanged, and the version stays the same.
			if (Equals(specAttribute.Property.GetValue(this, null), converted))
			{
				return AssignResult.NotChanged;
			}
			specAttribute.Property.SetValue(this, converted, null);
			// The version is bumped only after an actual write.
			IncrementVersion();
			return AssignResult.Assigned;
		}
	}
}
