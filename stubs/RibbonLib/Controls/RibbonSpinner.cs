// Stand-in for RibbonLib.Controls.RibbonSpinner: a labelled numeric up-down; DecimalValue is its
// value and a change by the user raises ExecuteEvent.
using System;
using System.Windows.Forms;

namespace RibbonLib.Controls
{
	/// <summary>リボンのスピナー。</summary>
	public class RibbonSpinner : BaseRibbonControl
	{
		private readonly NumericUpDown upDown = new NumericUpDown();

		private LabeledHost host;

		private string representativeString;

		private bool updating;

		public RibbonSpinner(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
			// The range is fixed to the int range and there is no Increment. RibbonLib's spinner
			// takes MinValue, MaxValue and Increment from the program.
			this.upDown.Minimum = int.MinValue;
			this.upDown.Maximum = int.MaxValue;
			this.upDown.ValueChanged += (sender, e) =>
			{
				if (!this.updating)
				{
					this.Execute(null);
				}
			};
		}

		/// <summary>値。</summary>
		public decimal DecimalValue
		{
			get
			{
				return this.upDown.Value;
			}
			set
			{
				this.updating = true;
				try
				{
					this.upDown.Value = Math.Max(this.upDown.Minimum, Math.Min(this.upDown.Maximum, value));
				}
				finally
				{
					this.updating = false;
				}
			}
		}

		/// <summary>小数点以下の桁数。</summary>
		public int DecimalPlaces
		{
			get { return this.upDown.DecimalPlaces; }
			set { this.upDown.DecimalPlaces = value; }
		}

		/// <summary>入力欄の幅を決める代表文字列。</summary>
		public string RepresentativeString
		{
			get
			{
				return this.representativeString;
			}
			set
			{
				this.representativeString = value;
				if (this.host != null)
				{
					this.host.SetRepresentativeString(value);
				}
			}
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			this.host = new LabeledHost(this.upDown);
			this.InitializeItem(this.host);
			if (this.representativeString != null)
			{
				this.host.SetRepresentativeString(this.representativeString);
			}
			return this.host;
		}
	}
}
