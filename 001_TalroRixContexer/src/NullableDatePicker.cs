/*
 * Extends the date picker with an empty state, in which the text shows only a fixed literal and
 * the value reads as null or DateTime.MinValue. Format stays Custom, and UpdateFormat turns
 * PickerFormat or CustomPattern into the CustomFormat string. SetToNullValue overrides that string
 * and SetToDateValue restores it, while the key and drop-down handlers switch between the two
 * states.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	internal class NullableDatePicker : DateTimePicker
	{
		public struct PaintStruct
		{
			public nint Hdc;

			public bool Erase;

			public Rectangle PaintRect;

			public bool Restore;

			public bool IncUpdate;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] Reserved;
		}

		/// <summary>
		/// True while the control is empty; Value still holds a date then, but the getters hide it.
		/// </summary>
		private bool isNull;

		private string customFormatLiteral;

		private DateTimePickerFormat pickerFormat = DateTimePickerFormat.Long;

		private string customPattern;

		private string actualFormat;

		private const int WmPaint = 15;

		public string CustomFormatLiteral
		{
			get
			{
				return customFormatLiteral;
			}
			set
			{
				customFormatLiteral = value;
			}
		}

		private string ActualFormat
		{
			get
			{
				return actualFormat;
			}
			set
			{
				actualFormat = value;
				// Writing CustomFormat here makes the chosen pattern show at once, because Format
				// is fixed to Custom.
				CustomFormat = value;
			}
		}

		public string CustomPattern
		{
			get
			{
				return customPattern;
			}
			set
			{
				customPattern = value;
				UpdateFormat();
				OnFormatChanged(EventArgs.Empty);
			}
		}

		public DateTimePickerFormat PickerFormat
		{
			get
			{
				return pickerFormat;
			}
			set
			{
				pickerFormat = value;
				UpdateFormat();
				OnFormatChanged(EventArgs.Empty);
			}
		}

		public bool IsNullValue => isNull;

		public DateTime DateValue
		{
			get
			{
				if (isNull)
				{
					return DateTime.MinValue;
				}
				return Value;
			}
			set
			{
				NullableValue = value;
			}
		}

		public object NullableValue
		{
			get
			{
				if (isNull)
				{
					return null;
				}
				return Value;
			}
			set
			{
				// Null and DBNull both clear the control, and any other value must be a DateTime
				// or the cast throws. SetToDateValue runs first so that the date pattern is back
				// before Value changes.
				if (value != null && !(value == DBNull.Value))
				{
					SetToDateValue();
					Value = (DateTime)value;
				}
				else
				{
					SetToNullValue();
				}
			}
		}

		public NullableDatePicker()
		{
			// Format must be Custom first; setting PickerFormat then runs UpdateFormat, so the
			// control starts out showing the culture's long date pattern.
			Format = DateTimePickerFormat.Custom;
			CustomFormatLiteral = " ";
			PickerFormat = DateTimePickerFormat.Long;
		}

		protected override void OnCloseUp(EventArgs e)
		{
			// Closing the drop-down with no mouse button held turns an empty control back into a
			// dated one.
			if (MouseButtons == MouseButtons.None && isNull)
			{
				SetToDateValue();
				isNull = false;
			}
			base.OnCloseUp(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				NullableValue = null;
				OnValueChanged(EventArgs.Empty);
			}
			else
			{
				// Ctrl with plus replaces only the date part from Model.Now, so a time of 14:30
				// stays 14:30; Ctrl with semicolon replaces only the time of day. An empty control
				// takes just the date of Model.Now in the first case and the whole value in the
				// second.
				if (e.KeyCode == Keys.Oemplus && e.Control)
				{
					if (NullableValue == null)
					{
						DateValue = Model.Now.Date;
					}
					else
					{
						DateValue = Model.Now.Date.Add(DateValue.TimeOfDay);
					}
					Select();
				}
				else if (e.KeyCode == Keys.OemSemicolon && e.Control)
				{
					if (NullableValue == null)
					{
						DateValue = Model.Now;
					}
					else
					{
						DateValue = DateValue.Date.Add(Model.Now.TimeOfDay);
					}
					Select();
				}
			}
			base.OnKeyUp(e);
		}

		private void UpdateFormat()
		{
			// Patterns come from the current thread's culture, so the same PickerFormat looks
			// different under other cultures.
			DateTimeFormatInfo dateTimeFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
			switch (pickerFormat)
			{
				case DateTimePickerFormat.Long:
					ActualFormat = dateTimeFormat.LongDatePattern;
					break;
				case DateTimePickerFormat.Short:
					ActualFormat = dateTimeFormat.ShortDatePattern;
					break;
				case DateTimePickerFormat.Time:
					ActualFormat = dateTimeFormat.ShortTimePattern;
					break;
				case DateTimePickerFormat.Custom:
					ActualFormat = CustomPattern;
					break;
			}
		}

		private void SetToDateValue()
		{
			if (isNull)
			{
				UpdateFormat();
				isNull = false;
				base.OnValueChanged(new EventArgs());
			}
		}

		private void SetToNullValue()
		{
			isNull = true;
			Value = DateTime.Now;
			// Quoting the literal makes each of its characters show as text rather than as a
			// pattern letter; an empty literal falls back to a single space.
			CustomFormat = (string.IsNullOrEmpty(customFormatLiteral) ? " " : ("'" + CustomFormatLiteral + "'"));
		}

		[DllImport("user32.dll")]
		public static extern IntPtr BeginPaint(System.Runtime.InteropServices.HandleRef hWnd, ref PaintStruct paintStruct);

		[DllImport("user32.dll")]
		public static extern bool EndPaint(System.Runtime.InteropServices.HandleRef hWnd, ref PaintStruct paintStruct);

		protected override void WndProc(ref Message m)
		{
			// The control is drawn into a bitmap with Window-coloured pixels made transparent and
			// laid over BackColor, then painted shifted by the 3D border size plus two pixels,
			// before the base handler runs.
			if (m.Msg == WmPaint)
			{
				using Bitmap bitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
				using Bitmap bitmap2 = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					DrawToBitmap(bitmap2, new Rectangle(0, 0, Width, Height));
					bitmap2.MakeTransparent(SystemColors.Window);
					graphics.Clear(BackColor);
					graphics.DrawImage(bitmap2, new Rectangle(0, 0, bitmap2.Width, bitmap2.Height), 0, 0, bitmap2.Width, bitmap2.Height, GraphicsUnit.Pixel);
					System.Runtime.InteropServices.HandleRef hWnd = new System.Runtime.InteropServices.HandleRef(this, m.HWnd);
					PaintStruct p = default(PaintStruct);
					using (Graphics graphics2 = Graphics.FromHdc(BeginPaint(hWnd, ref p)))
					{
						Size border3DSize = SystemInformation.Border3DSize;
						graphics2.DrawImage(bitmap, -border3DSize.Width + 2, -border3DSize.Height + 2);
					}
					EndPaint(hWnd, ref p);
				}
			}
			base.WndProc(ref m);
		}
	}
}
