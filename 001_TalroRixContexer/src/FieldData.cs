/*
 * Defines the cells of a table layout. The abstract base holds the text, row, level and owning
 * context, and gives defaults that subclasses override. PropertyField sends column index, width,
 * height and edit rules through to its Context.Property, and ButtonField sends them to its
 * UserCommand. ExtendField keeps its own column index and binds a source record for extended rows.
 * The table builder creates these objects and then sets Text, RowIndex, ColumnIndex and Level on
 * them.
 */
using System.Windows.Forms;


namespace TalroRix.Contexer
{
	/// <summary>
	/// フィールドのデータクラス
	/// </summary>
	public abstract class FieldData
	{
		private string _text;
		/// <summary>
		/// フィールドのデータに対応するPanelContext
		/// </summary>
		protected readonly Context panelContext;

		/// <summary>
		/// Only code inside this assembly can create fields, and each one is bound to the context
		/// it belongs to.
		/// </summary>
		internal FieldData(Context context)
		{
			this.panelContext = context;
		}

		/// <summary>
		/// 自分が属する PanelContext を取得する。
		/// </summary>
		public Context PanelContext
		{
			get { return this.panelContext; }
		}

		public virtual FieldTypes FieldType
		{
			get { return FieldTypes.Normal; }
		}

		/// <summary>
		/// The table builder compares this type when it reuses a field slot. A different type
		/// causes a new field object to be created for that slot.
		/// </summary>
		public enum FieldTypes
		{
			Normal,
			Header,
			Extend,
			Button,
			/// <summary>
			/// TreeViewのノード
			/// </summary>
			TreeNode
		}
		/// <summary>
		/// データのテキスト
		/// </summary>
		public string Text
		{
			get { return this._text; }
			set { this._text = value;}
		}
		/// <summary>
		/// -1 means the field is not placed in the table. The builder resets trimmed fields to -1
		/// before removing them.
		/// </summary>
		private int _rowIndex = -1;
		internal int RowIndex
		{
			get { return _rowIndex; }
			set { _rowIndex = value; }
		}
		/// <summary>
		/// The base setter discards the value, so ColumnIndex stays 0 unless a subclass stores it
		/// somewhere.
		/// </summary>
		internal virtual int ColumnIndex
		{
			get { return 0; }
			set { }
		}
		private int _level;

		internal int Level
		{
			get { return _level; }
			set { _level = value; }
		}

		/// <summary>
		/// Only ExtendField can report false, which it does when no source row is assigned.
		/// </summary>
		internal virtual bool IsAssigned
		{
			get { return true; }
		}

		internal virtual int ColumnWidth
		{
			get { return 0; }
			set { }
		}

		/// <summary>
		/// 行の高さ(0ならContextDeclarationの定義によるデフォルト値)
		/// <para>セルの高さはセルの値が折り返し表示できる場合はその行で最大のものが自動的に設定されます。
		/// したがって、折り返し表示のセルを表示する行では本プロパティには常に0を設定してください</para>
		/// </summary>
		public virtual int RowHeight
		{
			get { return 0; }
			set { }
		}

		internal virtual ContextLayout.ControlKind CellType
		{
			get { return ContextLayout.ControlKind.Text; }
		}

		internal virtual bool IsEditable
		{
			get { return false; }
		}

		/// <summary>
		/// デバッグ情報用トレース
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("{0}({1})", _text, this.GetType().Name);
		}
	}


	internal class ButtonField : FieldData
	{
		private UserCommand _userCommand;

		internal ButtonField(Context context)
			:base (context)
		{ }

		public UserCommand Command
		{
			get { return this._userCommand; }
			set { this._userCommand = value; }
		}

		/// <summary>
		/// Width is read from and written to the command itself, so Command must be set before
		/// layout code touches this.
		/// </summary>
		internal override int ColumnWidth
		{
			get
			{
				return this._userCommand.ButtonWidth;
			}

			set
			{
				this._userCommand.ButtonWidth = value;
			}
		}

		internal override ContextLayout.ControlKind CellType
		{
			get { return ContextLayout.ControlKind.Button; }
		}

		internal override bool IsEditable
		{
			get
			{
				return false;
			}
		}

		public override FieldTypes FieldType
		{
			get
			{
				return FieldTypes.Button;
			}
		}

		/// <summary>
		/// The column position is the command's SortOrder, so renumbering the table writes back
		/// into the command.
		/// </summary>
		internal override int ColumnIndex
		{
			get
			{
				return _userCommand.SortOrder;
			}

			set
			{
				_userCommand.SortOrder = value;
			}
		}

		/// <summary>
		/// デバッグ情報用トレース
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Shows Command.Id rather than the base class's Text.
			return string.Format("{0}({1})", Command.Id, this.GetType().Name);
		}

	}

	internal class PropertyField : FieldData
	{
		/// <summary>
		/// Every overridden member reads this, so ColumnProperty must be set before any layout
		/// value is used.
		/// </summary>
		protected Context.Property property;

		internal PropertyField(Context context)
			: base(context)
		{ }

		public Context.Property ColumnProperty
		{
			get { return this.property; }
			set { this.property = value; }
		}

		internal override int ColumnIndex
		{
			get { return this.property.ColumnIndex; }
			set { this.property.ColumnIndex = value; }
		}

		internal override int ColumnWidth
		{
			get { return this.property.Width; }
			set { this.property.Width = value; }
		}

		/// <summary>
		/// 行の高さ
		/// </summary>
		public override int RowHeight
		{
			// Row height is stored in the property's Sequence value, not in a separate height
			// field.
			get { return this.property.Sequence; }
			set { this.property.Sequence = value; }
		}

		internal override ContextLayout.ControlKind CellType
		{
			get { return this.property.CellEditor; }
		}

		internal override bool IsEditable
		{
			get
			{
				return this.property.AllowEdit;
			}
		}
	}

	internal class ExtendField : PropertyField
	{
		private ContextData _contextData;
		private bool _periodMarked;
		private bool _holiday;
		private int _columnIndex;
		/// <summary>
		/// -1 means no source row is assigned. IsAssigned tests this value.
		/// </summary>
		private int _sourceRowIndex = -1;

		internal ExtendField(Context context)
			:base (context)
		{ }

		public override FieldTypes FieldType
		{
			get
			{
				return FieldTypes.Extend;
			}
		}

		public bool IsPeriodMarked
		{
			get
			{
				return this._periodMarked;
			}

			set
			{
				this._periodMarked = value;
			}
		}

		public bool IsHoliday
		{
			get
			{
				return this._holiday;
			}

			set
			{
				this._holiday = value;
			}
		}

		internal override bool IsAssigned
		{
			get
			{
				return (this._sourceRowIndex != -1);
			}
		}

		/// <summary>
		/// Only the getter is overridden. An unassigned cell reports zero width, while writes still
		/// go through PropertyField to the property's Width.
		/// </summary>
		internal override int ColumnWidth
		{
			get
			{
				if (!IsAssigned)
				{
					return 0;
				}
				else
				{
					return this.property.Width;
				}
			}
		}

		internal override bool IsEditable
		{
			get
			{
				// Editability follows the whole panel context, not the property's AllowEdit flag.
				return this.panelContext.Editable;
			}
		}

		internal override int ColumnIndex
		{
			get
			{
				// The column index is stored locally because many extended cells share one
				// property yet sit in different columns.
				return this._columnIndex;
			}

			set
			{
				this._columnIndex = value;
			}
		}


		internal int SourceRowIndex
		{
			get
			{
				return this._sourceRowIndex;
			}

			set
			{
				this._sourceRowIndex = value;
			}
		}

		/// <summary>
		/// 対応するレコード
		/// </summary>
		internal ContextData SourceRecord
		{
			get
			{
				return this._contextData;
			}

			set
			{
				this._contextData = value;
			}
		}
	}
}
