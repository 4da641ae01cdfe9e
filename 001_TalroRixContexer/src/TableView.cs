/*
 * Builds and maintains the ordered display fields of one context's table layout. BuildFields
 * merges the visible properties and the table-placed command buttons into one sorted sequence. It
 * gives each field a RowIndex (list position), a ColumnIndex (cell) and a Level (line within the
 * cell). For extended contexts it then appends a header field plus one run of extend fields for
 * each record of the axis context. Field objects are reused by index through GetFieldData, and
 * surplus entries are removed at the end. MoveField reorders the list, then RenumberFields
 * recomputes the positions and the context's property order is updated.
 */
using System;
using System.Collections.Generic;


namespace TalroRix.Contexer
{
	public class TableView
	{
		private Context _context;
		private List<FieldData> _fields;

		private int _cellLines;
		/// <summary>
		/// Set by BuildFields: extra property count + 1 for extended contexts, otherwise -1 during
		/// the build and then the tallest cell's line count.
		/// </summary>
		private int _headerLines;

		/// <summary>
		/// For plain contexts this is the number of fields. For extended ones it is a row counter
		/// that advances once for the header and once per record, not once per extend field.
		/// </summary>
		private int _viewFieldCount;

		/// <summary>
		/// The list starts empty; positions exist only after BuildFields runs.
		/// </summary>
		internal TableView(Context context)
		{
			_context = context;
			_fields = new List<FieldData>();
		}

		public List<FieldData> FieldList
		{
			get { return _fields; }
		}

		/// <summary>
		/// 表示するレコード数。
		/// <para>Wordsテーブルのように明細を持つ場合、一つのレコード(データセットに格納されているレコード)について複数のレコードを表示することがあります。
		/// この場合、RowCountでは、表示する全てのレコード数を返します。</para>
		/// </summary>
		public int RowCount
		{
			get { return _context.ViewRecordList.Count; }
		}

		/// <summary>
		/// セルの行数
		/// </summary>
		public int CellLines
		{
			get
			{
				return this._cellLines;
			}
		}

		/// <summary>
		/// ヘッダーの行数
		/// </summary>
		public int HeaderLines
		{
			get
			{
				return this._headerLines;
			}
		}

		/// <summary>
		/// このTableview がTreeView表示フォーマットならTrueを戻す。
		/// </summary>
		public bool IsTreeView
		{
			// Tree format is detected from LabelProperty alone, the same property
			// TreeParentProperty returns.
			get { return _context.LabelProperty != null; }
		}

		/// <summary>
		/// 親IDプロパティ
		/// </summary>
		public Context.Property TreeParentProperty
		{
			get { return _context.LabelProperty; }
		}

		/// <summary>
		/// テーブルフォーマットが表示する文字列フィールド数
		/// 拡張表示項目を含む
		/// </summary>
		public int ViewFieldCount
		{
			get { return this._viewFieldCount; }
		}

		/// <summary>
		/// プロパティからフィールドを取得
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		internal FieldData FieldOf(Context.Property property)
		{
			int index = IndexOfProperty(property);
			if (0 > index)
			{
				return null;
			}

			return _fields[index];
		}

		/// <summary>
		/// プロパティから列index
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		internal int IndexOfProperty(Context.Property property)
		{
			// Compares properties by reference and considers PropertyField entries only, so
			// buttons and extend fields never match. The result is -1 for null or for an absent
			// property.
			if (null == property)
			{
				return -1;
			}

			for (int i = 0; i < _fields.Count; ++i)
			{
				PropertyField field = _fields[i] as PropertyField;
				if (null == field)
				{
					continue;
				}
				if (property == field.ColumnProperty)
				{
					return i;
				}
			}
			return -1;
		}

		internal FieldData FindRowField(int rowIndex)
		{
			if (0 > rowIndex)
			{
				return null;
			}

			// Finds the first field with this RowIndex, then walks forward while RowIndex stays
			// equal and returns the last field of that run. For example, RowIndex values 0,1,1,2
			// with rowIndex 1 give the entry at position 2.
			for (int i = 0; i < _fields.Count; ++i)
			{
				if (_fields[i].RowIndex == rowIndex)
				{
					FieldData field = _fields[i];
					for (; i < _fields.Count && _fields[i].RowIndex == rowIndex; ++i)
					{
						field = _fields[i];
					}
					return field;
				}
			}
			return null;
		}

		internal FieldData FindRowField(int columnIndex, int level)
		{
			if (0 > columnIndex)
			{
				return null;
			}

			for (int i = 0; i < _fields.Count; ++i)
			{
				if (_fields[i].ColumnIndex == columnIndex)
				{
					FieldData field = _fields[i];
					// Starting at the first field in the column, keeps advancing while fields stay
					// in that column with Level at or below level. Levels 0,1,2 with level 1 give
					// the level-1 field. If the first match already exceeds level, it is still
					// returned.
					for (; i < _fields.Count && _fields[i].ColumnIndex == columnIndex && _fields[i].Level <= level; ++i)
					{
						field = _fields[i];
					}
					return field;
				}
			}
			return null;
		}

		internal FieldData FindRecordField(ContextData data)
		{
			if (null == data)
			{
				return null;
			}

			// Returns the first ExtendField bound to this record by reference. BuildFields adds a
			// record's day fields before its date field, so this is the first day field, or the
			// date field when there are no extra properties.
			for (int i = 0; i < _fields.Count; ++i)
			{
				ExtendField field = _fields[i] as ExtendField;
				if (null == field)
				{
					continue;
				}

				if (data == field.SourceRecord)
				{
					return _fields[i];
				}
			}
			return null;
		}

		/// <summary>
		/// フィールドリスト作成
		/// </summary>
		internal void BuildFields()
		{
			Context.ExtendClass ex;

			int fieldIndex;
			List<IContexerDeclaration> inDetail;
			int rowIndex;
			int cellLine;
			int recordIndex;

			if (_context.IsExtended)
			{
				ex = _context.ExtendInfo;
				if (null == ex.ExtraPropertyList)
				{
					_headerLines = 1;
				}
				else
				{
					_headerLines = ex.ExtraPropertyList.Count + 1;
				}
			}
			else
			{
				_headerLines = -1;
			}


			_cellLines = 1;

			inDetail = new List<IContexerDeclaration>(_fields.Count);
			int realIndexIni = -1;
			int columnCount = 0;
			// Loaded contexts take every property; otherwise only those with ShowColumn. A
			// ColumnIndex of -1, or one that is neither equal to nor one past the previous index
			// after the shift so far, gets the next sequential index and raises columnCount. Other
			// indexes are shifted by columnCount. For example, 0,-1,1 become 0,1,2.
			foreach (Context.Property property in _context.PropertyList)
			{
				if (_context.IsLoaded || property.ShowColumn)
				{
					inDetail.Add(property);

					int realIndex = property.ColumnIndex;
					int indexcheck = realIndex + columnCount;
					if (realIndex == -1 || indexcheck != realIndexIni && indexcheck != realIndexIni + 1)
					{
						realIndexIni++;
						property.ColumnIndex = realIndexIni;
						columnCount++;
					}
					else
					{
						if (columnCount > 0)
						{
							property.ColumnIndex += columnCount;
						}
						realIndexIni = property.ColumnIndex;
					}
				}
			}

			//Buttonも追加
			List<UserCommand> outSide = new List<UserCommand>();
			// Only table-placed buttons take part. A SortOrder below 1 means no position yet:
			// those buttons are appended later, each with SortOrder set to the combined list's
			// count after adding it. Positioned buttons are shifted by columnCount like the
			// properties.
			foreach (UserCommand button in _context.UserCommands)
			{
				if (button.PlaceType == UserCommand.CommandButtonPlaceType.Table)
				{
					if (button.SortOrder < 1)
					{
						outSide.Add(button);
					}
					else
					{
						if (columnCount > 0)
						{
							button.SortOrder += columnCount;
						}
						inDetail.Add(button);
					}
				}
			}

			foreach (UserCommand button in outSide)
			{
				inDetail.Add(button);
				button.SortOrder = inDetail.Count;
			}

			inDetail.Sort(DeclarationComparer.Default);

			// Only panel contexts stack several fields in one cell; every other type puts each
			// field in its own cell at Level 0.
			bool linear = _context.ContextType == Context.UseType.Panel;

			rowIndex = 1;
			int realRelativeIndex = -1;
			cellLine = -1;
			fieldIndex = 0;
			int relativePosition = 0;

			foreach (IContexerDeclaration dec in inDetail)
			{
				int realIndex;
				FieldData fieldData;
				if (dec is Context.Property)
				{
					Context.Property property = dec as Context.Property;
					fieldData = GetFieldData(fieldIndex, FieldData.FieldTypes.Normal);
					(fieldData as PropertyField).ColumnProperty = property;
					(fieldData as PropertyField).Text = property.DisplayName;
					realIndex = property.ColumnIndex;

				}
				else if (dec is UserCommand)
				{
					UserCommand button = dec as UserCommand;
					fieldData = GetFieldData(fieldIndex, FieldData.FieldTypes.Button);
					(fieldData as ButtonField).Command = button;
					realIndex = button.SortOrder;
				}
				else
				{
					continue;
				}

				// A reused field still holding a negative ColumnIndex, such as the one MoveField
				// resets to -1, raises the offset used to compare later fields.
				if (fieldData.ColumnIndex < 0)
				{
					relativePosition++;
				}

				// A field whose index plus offset equals the reference cell stacks one line lower
				// in the current cell. When rowIndex passes _headerLines (if set), it wraps to a
				// new cell. Otherwise a new cell starts and becomes the reference. For example, at
				// cell 0 a field with index 0 and offset 0 stacks at rowIndex 2.
				if (linear)
				{
					if (realIndex + relativePosition == realRelativeIndex)
					{
						rowIndex++;
						if (_headerLines != -1 && rowIndex > _headerLines)
						{
							rowIndex = 1;
							cellLine++;
						}
					}
					else
					{
						rowIndex = 1;
						cellLine++;
						realRelativeIndex = cellLine;
					}
				}
				else
				{
					rowIndex = 1;
					cellLine++;
					realRelativeIndex = cellLine;
				}

				// Tracks the tallest cell as the line count of every cell.
				if (_cellLines < rowIndex)
				{
					_cellLines = rowIndex;
				}

				// Level is the zero-based line within the cell, RowIndex is the list position and
				// ColumnIndex is the cell number.
				fieldData.Level = rowIndex - 1;
				fieldData.RowIndex = fieldIndex;
				fieldData.ColumnIndex = cellLine;

				fieldIndex++;
			}

			// Each visible record of the axis context becomes one cell after a header cell. A
			// record holds its extra-property fields at Levels 0..n-1 and a date field at Level n,
			// all sharing one RowIndex and one ColumnIndex.
			if (_context.IsExtended)
			{
				Context.ExtendClass exClass = _context.ExtendInfo;
				exClass.RefreshContentProperties();
				Context extendSheet = exClass.AxisContext;
				extendSheet.SetTargetRecords();

				DateTime currentTime = Model.CurrentTime;
				int extendFieldIndex = fieldIndex;
				if (exClass.PropertyList2.Count > 0
					&& exClass.IsVisibleInView)
				{
					Context.Property dateFieldProperty = exClass.FirstVisibleColumn;

					FieldData tempFieldData = GetFieldData(fieldIndex++, FieldData.FieldTypes.Header);
					tempFieldData.Text = "";
					tempFieldData.RowIndex = extendFieldIndex++;
					// cellLine advances twice: once past the last property cell and once after the
					// header takes its cell, so the first record lands one cell beyond the header.
					cellLine++;
					tempFieldData.ColumnIndex = cellLine++;

					Context.PeriodClass period = extendSheet.PeriodInfo;
					Context.Property holidayProperty = period != null ? period.HolidayProperty : null;
					// Holiday data comes from the period's holiday property, otherwise from a
					// property named "holiday" on the axis context.
					if (null == holidayProperty)
					{
						holidayProperty = extendSheet.GetProperty("holiday");
					}
					Context.Property weekProperty = exClass.TimeKey;
					List<Context.Property> dayFields = exClass.ExtraPropertyList;
					ContextData[] recordsArray = extendSheet.ViewRecordList.ToArray();
					for (recordIndex = 0; recordIndex < recordsArray.Length; ++recordIndex)
					{
						ContextData record = recordsArray[recordIndex];
						bool isHoliday;
						bool isToday;
						int field;

						//休日か
						if (null != holidayProperty)
						{
							isHoliday = Model.CastBoolean(record[holidayProperty]);
							isToday = false;
						}
						else if (null != period)
						{
							if (period.IsShortUnit)
							{
								DateTime current = period.GetStartTime(record.Element);
								isHoliday = period.IsHoliday(current);
							}
							else
							{
								isHoliday = false;
							}
							isToday = period.IsInPeriod(record.Element, currentTime);
						}
						else
						{
							isHoliday = false;
							isToday = false;
						}

						field = 0;
						if (null != dayFields)
						{
							for (; field < dayFields.Count; ++field)
							{
								Context.Property dayField = dayFields[field];
								string fieldString = Model.CastStringForDisplay(record[dayField], dayField);
								ExtendField extendField = (ExtendField)GetFieldData(fieldIndex++, FieldData.FieldTypes.Extend);
								extendField.ColumnProperty = dayField;

								extendField.RowIndex = extendFieldIndex;
								extendField.ColumnIndex = cellLine;
								extendField.Level = field;
								extendField.SourceRowIndex = recordIndex;
								extendField.SourceRecord = record;
								extendField.IsHoliday = isHoliday;
								extendField.IsPeriodMarked = isToday;
								extendField.Text = fieldString;
							}
						}

						{
							ExtendField dateField = (ExtendField)GetFieldData(fieldIndex++, FieldData.FieldTypes.Extend);
							// Shows the time key value unless it is missing or SkipColumns is set.
							// In that case it shows a 1-based record number, so the third record
							// shows 3.
							if (null != weekProperty && !(exClass.SkipColumns))
							{
								dateField.ColumnProperty = weekProperty;
								object value = record[weekProperty];
								dateField.Text = Model.CastStringForDisplay(value, weekProperty);
							}
							else
							{
								dateField.ColumnProperty = dateFieldProperty;
								dateField.Text = (recordIndex + 1).ToString();
							}

							dateField.RowIndex = extendFieldIndex;
							dateField.ColumnIndex = cellLine;
							dateField.Level = field;
							dateField.SourceRowIndex = recordIndex;
							dateField.SourceRecord = record;
							dateField.IsHoliday = isHoliday;
							dateField.IsPeriodMarked = isToday;
							// The date column's property width follows the axis context's stored
							// minimum width.
							if (extendSheet.StoreState != null)
							{
								dateField.ColumnProperty.Width = extendSheet.StoreState.MinimumWidth;
							}
						}

						extendFieldIndex++;
						cellLine++;
					}
				}

				_viewFieldCount = extendFieldIndex;
			}
			else
			{
				_viewFieldCount = fieldIndex;
			}
			// Entries past the last field written are detached (positions set to -1) and removed
			// at the same index until the count matches, so a smaller rebuild shrinks the list.
			while (fieldIndex < _fields.Count)
			{
				_fields[fieldIndex].RowIndex = -1;
				_fields[fieldIndex].ColumnIndex = -1;
				_fields.RemoveAt(fieldIndex);
			}

			// Non-extended contexts use the tallest cell's line count as their header line count.
			if (!_context.IsExtended)
			{
				_headerLines = _cellLines;
			}
		}

		/// <summary>
		/// Reuses the entry at index when its kind matches. An entry of another kind is replaced in
		/// place, and an index at or past the end appends a new field.
		/// </summary>
		private FieldData GetFieldData(int index, FieldData.FieldTypes newFieldType)
		{
			FieldData fieldData;
			if (index < _fields.Count)
			{
				fieldData = _fields[index];
				if (fieldData.FieldType != newFieldType)
				{
					fieldData = CreateFieldData(newFieldType);
					_fields[index] = fieldData;
				}
			}
			else
			{
				fieldData = CreateFieldData(newFieldType);
				_fields.Add(fieldData);
			}
			return fieldData;

		}

		private FieldData CreateFieldData(FieldData.FieldTypes newFieldType)
		{
			FieldData fieldData;
			// Normal, and any kind not listed here, produces a PropertyField.
			switch (newFieldType)
			{
				case FieldData.FieldTypes.Header:
					fieldData = new HeaderField(this._context);
					break;
				case FieldData.FieldTypes.Extend:
					fieldData = new ExtendField(this._context);
					break;
				case FieldData.FieldTypes.Button:
					fieldData = new ButtonField(this._context);
					break;
				default:
					fieldData = new PropertyField(this._context);
					break;
			}
			return fieldData;
		}

		/// <summary>
		/// 表示するフィールドを左右に移動する。
		/// </summary>
		/// <param name="field">移動するフィールド</param>
		/// <param name="offset">移動する方向。マイナスなら左、プラスなら右</param>
		/// <returns>正常に移動できたならTrueを返す。</returns>
		internal bool MoveField(FieldData field, int offset)
		{
			// mv stays -1 if field is not in the list.
			int mv = -1;
			for (int i = 0; i < _fields.Count; i++)
			{
				if (_fields[i] == field)
				{
					mv = i;
					break;
				}
			}

			Context.Property targ = null;
			FieldData fd;

			// The extra +1 for rightward moves offsets the removal from the old slot: moving index
			// 2 by +1 gives to=4, so the field is inserted before old entry 4 and ends at index 3.
			int to = mv + offset;
			if (0 < offset)
			{
				to++;
			}


			if (0 > offset)
			{
				//前に移動
				if (to < 0) to = 0;
				// targ ends as the property nearest the target slot among the fields passed over,
				// and fd's property wins if it has one.
				for (int i = mv; to < i; i--)
				{
					FieldData fd2 = _fields[i];
					if (fd2 is PropertyField)
					{
						targ = (fd2 as PropertyField).ColumnProperty;
					}
				}

				fd = _fields[to];
				if (fd is PropertyField)
				{
					targ = (fd as PropertyField).ColumnProperty;
				}
			}
			else
			{
				//後に移動 
				if (_fields.Count == to)
				{
					fd = null;
				}
				else if (0 < offset && to < _fields.Count)
				{
					// targ is the nearest property field at or before the insertion point.
					for (int i = to; -1 < i; i--)
					{
						FieldData fdt = _fields[i];
						if (fdt is PropertyField)
						{
							targ = (fdt as PropertyField).ColumnProperty;
							break;
						}
					}
					fd = _fields[to];
				}
				else
				{
					return false;
				}
			}
			// Checked before the list is rebuilt, so a refused move leaves the order unchanged.
			if (fd is ExtendField)
			{
				//選択項目の入替は無効
				return false;
			}

			//並び変え
			FieldData[] fieldArray = _fields.ToArray();
			_fields.Clear();

			// Rebuilds the list, dropping field from its old slot and inserting it just before fd;
			// with fd null it goes at the end.
			for (int i = 0; i < fieldArray.Length; i++)
			{
				FieldData item = fieldArray[i];
				if (item == field)
				{
					continue;
				}
				if (item == fd)
				{
					_fields.Add(field);
				}
				_fields.Add(item);
			}
			if (fd == null)
			{
				//後ろの時
				_fields.Add(field);
			}


			// A ColumnIndex of -1 makes RenumberFields give the moved field its own cell instead
			// of merging it with a neighbour that shares its old number.
			field.ColumnIndex = -1;
			RenumberFields();

			if (field is PropertyField)
			{
				// The context's property order is updated through ReplaceProperty with the
				// property found above, which may be null; Touch runs for button moves as well.
				_context.ReplaceProperty((field as PropertyField).ColumnProperty, targ);
			}
			_context.Touch();

			return true;
		}
		/// <summary>
		/// 表示フィールドの位置インデックスを更新する。
		/// </summary>
		internal void RenumberFields()
		{
			// RowIndex becomes the list position. Consecutive fields sharing one old ColumnIndex
			// share one new cell, while a change or a -1 opens the next cell, so cells become
			// 0-based with no gaps. For example, 3,3,-1,5 become 0,0,1,2.
			int lastColumn = -1;
			int cellIndex = -1;
			for (int i = 0; i < _fields.Count; i++)
			{
				FieldData fd = _fields[i];

				fd.RowIndex = i;
				int columnIndex = fd.ColumnIndex;
				if (columnIndex == -1 || columnIndex != lastColumn)
				{
					lastColumn = columnIndex;
					cellIndex++;
				}
				fd.ColumnIndex = cellIndex;
			}
		}
	}

	/// <summary>
	/// ヘッダーフィールド。
	/// </summary>
	internal class HeaderField : FieldData
	{
		private int _columnIndex;

		internal HeaderField(Context context)
			:base (context)
		{ }

		internal override int ColumnWidth
		{
			get
			{
				// A negative stored minimum width is treated as unset: the getter writes 50 into
				// the shared layout before returning it.
				ContextLayout layout = this.panelContext.StoreState;
				if (layout.MinimumWidth < 0)
				{
					layout.MinimumWidth = 50;
				}
				return layout.MinimumWidth;
			}
			set { this.panelContext.StoreState.MinimumWidth = value; }
		}

		internal override ContextLayout.ControlKind CellType
		{
			get { return ContextLayout.ControlKind.Header; }
		}
		internal override bool IsEditable
		{
			get
			{
				return false;
			}
		}
		internal override int ColumnIndex
		{
			get
			{
				return this._columnIndex;
			}

			set
			{
				this._columnIndex = value;
			}
		}
		public override FieldTypes FieldType
		{
			get
			{
				return FieldTypes.Header;
			}
		}
	}
}
