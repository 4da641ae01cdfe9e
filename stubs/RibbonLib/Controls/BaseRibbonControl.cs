// Stand-in for RibbonLib.Controls.BaseRibbonControl: the common part of the ribbon command controls.
// A control stands for one command id of the ribbon markup; its tool strip item (made by the derived
// control) shows Label, Enabled and the tooltips, and ExecuteEvent is raised when the user runs it.
using System;
using System.Windows.Forms;
using RibbonLib.Controls.Events;

namespace RibbonLib.Controls
{
	/// <summary>リボンのコマンドの基底。</summary>
	public abstract class BaseRibbonControl
	{
		private readonly Ribbon ribbon;

		private readonly uint commandId;

		private string label;

		private bool enabled = true;

		private string labelDescription;

		private string tooltipTitle;

		private string tooltipDescription;

		private bool readyRaised;

		protected BaseRibbonControl(Ribbon ribbon, uint commandId)
		{
			this.ribbon = ribbon;
			this.commandId = commandId;
			ribbon.Register(this);
		}

		/// <summary>コマンドを実行したときに発生します。</summary>
		public event EventHandler<ExecuteEventArgs> ExecuteEvent;

		/// <summary>コマンドID。</summary>
		public uint CommandID
		{
			get { return this.commandId; }
		}

		public string Label
		{
			get
			{
				return this.label;
			}
			set
			{
				this.label = value;
				this.ApplyLabel();
			}
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
				if (this.Item != null)
				{
					this.Item.Enabled = value;
				}
			}
		}

		/// <summary>メニュー項目の説明文。</summary>
		public string LabelDescription
		{
			get
			{
				return this.labelDescription;
			}
			set
			{
				this.labelDescription = value;
				this.ApplyTooltip();
			}
		}

		public string TooltipTitle
		{
			get
			{
				return this.tooltipTitle;
			}
			set
			{
				this.tooltipTitle = value;
				this.ApplyTooltip();
			}
		}

		public string TooltipDescription
		{
			get
			{
				return this.tooltipDescription;
			}
			set
			{
				this.tooltipDescription = value;
				this.ApplyTooltip();
			}
		}

		/// <summary>このコマンドを表示するツールストリップ項目。</summary>
		internal ToolStripItem Item { get; set; }

		internal Ribbon Ribbon
		{
			get { return this.ribbon; }
		}

		/// <summary>マークアップにあるラベル (まだラベルがなければ使う)。</summary>
		internal void SetMarkupLabel(string markupLabel)
		{
			if (this.label == null)
			{
				this.label = markupLabel;
			}
		}

		/// <summary>ツールストリップ項目を作ります。inMenu ならドロップダウンの中に置く項目。</summary>
		internal virtual ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			return null;
		}

		/// <summary>ギャラリーなどが項目を求めるイベントを (一度だけ) 発生させます。</summary>
		internal void RaiseReady()
		{
			if (this.readyRaised)
			{
				return;
			}
			this.readyRaised = true;
			this.OnReady();
		}

		protected virtual void OnReady()
		{
		}

		/// <summary>作った項目にラベル・有効状態・ツールチップを反映します。</summary>
		protected void InitializeItem(ToolStripItem item)
		{
			this.Item = item;
			item.Enabled = this.enabled;
			this.ApplyLabel();
			this.ApplyTooltip();
		}

		protected virtual void ApplyLabel()
		{
			if (this.Item != null)
			{
				this.Item.Text = this.label;
			}
		}

		private void ApplyTooltip()
		{
			if (this.Item == null)
			{
				return;
			}
			// Title and description become one ToolStrip tooltip text joined by a line break,
			// falling back to Label and LabelDescription; the Windows ribbon draws a tooltip's
			// title and description as separate parts.
			string text = this.tooltipTitle ?? this.label;
			string description = this.tooltipDescription ?? this.labelDescription;
			if (!string.IsNullOrEmpty(description))
			{
				text = string.IsNullOrEmpty(text) ? description : text + Environment.NewLine + description;
			}
			this.Item.ToolTipText = text;
		}

		/// <summary>コマンドを実行します (ExecuteEvent を発生させます)。</summary>
		internal void Execute(object commandExecutionProperties)
		{
			EventHandler<ExecuteEventArgs> handler = this.ExecuteEvent;
			if (handler != null)
			{
				handler(this, new ExecuteEventArgs(commandExecutionProperties));
			}
		}
	}
}
