// Stand-in for RibbonLib.Controls.RibbonComboBox: a ribbon combo box shown as a labelled WinForms
// combo box whose choices are ItemsSource (GalleryItemPropertySet labels). StringValue is the text,
// SelectedItem the chosen index (uint.MaxValue for none); choosing an item or pressing Enter after
// typing raises ExecuteEvent.
using System;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>リボンのコンボボックス。</summary>
	public class RibbonComboBox : BaseRibbonControl
	{
		private readonly UICollection itemsSource = new UICollection();

		private readonly ComboBox comboBox = new ComboBox();

		private LabeledHost host;

		private string representativeString;

		private bool updating;

		public RibbonComboBox(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
			this.comboBox.DropDownStyle = ComboBoxStyle.DropDown;
			this.comboBox.SelectionChangeCommitted += (sender, e) =>
			{
				if (!this.updating)
				{
					this.Execute(this.GetGalleryItem(this.SelectedItem));
				}
			};
			this.comboBox.KeyDown += (sender, e) =>
			{
				if (e.KeyCode == Keys.Enter)
				{
					this.Execute(this.GetGalleryItem(this.SelectedItem));
				}
			};
			this.itemsSource.Changed += (sender, e) => this.FillItems();
		}

		/// <summary>項目の一覧を求めるときに発生します。</summary>
		public event EventHandler ItemsSourceReady;

		/// <summary>選択肢 (GalleryItemPropertySet)。</summary>
		public IUICollection ItemsSource
		{
			get { return this.itemsSource; }
		}

		/// <summary>入力欄の文字列。選択肢と同じ文字列ならその項目を選びます。</summary>
		public string StringValue
		{
			get
			{
				return this.comboBox.Text;
			}
			set
			{
				this.updating = true;
				try
				{
					int index = this.FindIndex(value);
					this.comboBox.SelectedIndex = index;
					if (index < 0)
					{
						this.comboBox.Text = value;
					}
				}
				finally
				{
					this.updating = false;
				}
			}
		}

		/// <summary>選ばれている項目の番号 (なければ uint.MaxValue)。</summary>
		public uint SelectedItem
		{
			get
			{
				return this.comboBox.SelectedIndex < 0 ? uint.MaxValue : (uint)this.comboBox.SelectedIndex;
			}
			set
			{
				this.updating = true;
				try
				{
					this.comboBox.SelectedIndex = value == uint.MaxValue || value >= this.comboBox.Items.Count ? -1 : (int)value;
				}
				finally
				{
					this.updating = false;
				}
			}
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

		/// <summary>番号の項目 (なければnull)。</summary>
		public GalleryItemPropertySet GetGalleryItem(uint index)
		{
			if (index == uint.MaxValue || index >= this.itemsSource.Items.Count)
			{
				return null;
			}
			return this.itemsSource.Items[(int)index] as GalleryItemPropertySet;
		}

		/// <summary>ラベルの項目を選びます。なければ選択を外して文字列だけを入れます。</summary>
		public void SelectItem(string label)
		{
			this.StringValue = label;
		}

		/// <summary>表示文字列の項目を選びます。</summary>
		public void SelectByText(string text)
		{
			this.StringValue = text;
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			this.host = new LabeledHost(this.comboBox);
			this.InitializeItem(this.host);
			if (this.representativeString != null)
			{
				this.host.SetRepresentativeString(this.representativeString);
			}
			return this.host;
		}

		protected override void OnReady()
		{
			EventHandler handler = this.ItemsSourceReady;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private int FindIndex(string label)
		{
			for (int i = 0; i < this.itemsSource.Items.Count; i++)
			{
				GalleryItemPropertySet set = this.itemsSource.Items[i] as GalleryItemPropertySet;
				if (set != null && set.Label == label)
				{
					return i;
				}
			}
			return -1;
		}

		private void FillItems()
		{
			this.updating = true;
			try
			{
				string text = this.comboBox.Text;
				this.comboBox.BeginUpdate();
				this.comboBox.Items.Clear();
				foreach (object item in this.itemsSource.Items)
				{
					// 表示は項目のラベル (ItemsSource と同じ並び)
					GalleryItemPropertySet set = item as GalleryItemPropertySet;
					// CategoryID is ignored, so every item is listed flat. The Windows Ribbon
					// combo box is a gallery and can group its items under categories.
					this.comboBox.Items.Add(set == null || set.Label == null ? "" : set.Label);
				}
				this.comboBox.EndUpdate();
				int index = this.FindIndex(text);
				if (index >= 0)
				{
					this.comboBox.SelectedIndex = index;
				}
				else
				{
					this.comboBox.Text = text;
				}
			}
			finally
			{
				this.updating = false;
			}
		}
	}
}
