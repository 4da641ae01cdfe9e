// Stand-in for RibbonLib.Ribbon (the Windows Ribbon framework hosted in a WinForms control).
// The Windows Ribbon framework exists only on Windows, so this control shows the ribbon as WinForms
// tool strips built from the ribbon markup that ResourceName names: a row of tab buttons (with the
// application menu first) and, under it, the selected tab's groups and commands. Each command
// control (RibbonButton, RibbonComboBox …) that the program creates for a command id puts its own
// tool strip item in the place that the markup gives that id.
//
// Markup (plain XML, any element name other than those below is a command):
//   <Ribbon>
//     <ApplicationMenu> commands… </ApplicationMenu>
//     <Tab Id="…" Label="…" [Modes="0 1"]> <Group Id="…" Label="…"> commands… </Group> </Tab>
//     <TabGroup Id="…" Label="…"> <Tab …> … </Tab> </TabGroup>
//   </Ribbon>
// A command is <Button|ToggleButton|CheckBox|ComboBox|Spinner|SplitButtonGallery|DropDownGallery|
// InRibbonGallery|DropDownColorPicker|FontControl|RecentItems Id="…" Label="…"/>, or a
// <DropDownButton Id="…" Label="…"> holding further commands. Modes (application modes, default 0)
// may be given on a tab, a group or a command; SetModes shows only the parts of the given modes.
// <ContextPopup Id="…" Label="…"> commands… </ContextPopup> lists commands (ids of the tabs or the
// application menu) that ShowContextPopup shows as a ContextMenuStrip; choosing one runs that command.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using RibbonLib.Controls;
using RibbonLib.Interop;

namespace RibbonLib
{
	/// <summary>リボン。</summary>
	public class Ribbon : Control
	{
		private readonly ToolStrip tabStrip;

		private readonly Panel tabPanel;

		private readonly ToolStripDropDownButton applicationMenuButton;

		private readonly List<TabPage> tabs = new List<TabPage>();

		private readonly Dictionary<uint, TabPage> tabsById = new Dictionary<uint, TabPage>();

		private readonly Dictionary<uint, List<TabPage>> tabGroups = new Dictionary<uint, List<TabPage>>();

		/// <summary>コンテキストポップアップ (ID → 並べるコマンドのID)。</summary>
		private readonly Dictionary<uint, List<uint>> contextPopups = new Dictionary<uint, List<uint>>();

		/// <summary>マークアップのコマンドの置き場所 (ID → 仮の項目)。</summary>
		private readonly Dictionary<uint, ToolStripItem> slots = new Dictionary<uint, ToolStripItem>();

		private readonly Dictionary<uint, string> labels = new Dictionary<uint, string>();

		private readonly Dictionary<ToolStripItem, int[]> itemModes = new Dictionary<ToolStripItem, int[]>();

		private readonly List<BaseRibbonControl> controls = new List<BaseRibbonControl>();

		private HashSet<int> modes = new HashSet<int> { 0 };

		private TabPage selectedTab;

		private string resourceName;

		private bool minimized;

		public Ribbon()
		{
			this.Dock = DockStyle.Top;
			this.tabStrip = new ToolStrip();
			this.tabStrip.GripStyle = ToolStripGripStyle.Hidden;
			this.tabStrip.Dock = DockStyle.Top;
			this.applicationMenuButton = new ToolStripDropDownButton("ファイル");
			this.tabStrip.Items.Add(this.applicationMenuButton);
			this.tabPanel = new Panel();
			this.tabPanel.Dock = DockStyle.Top;
			this.tabPanel.AutoSize = true;
			this.Controls.Add(this.tabPanel);
			this.Controls.Add(this.tabStrip);
		}

		/// <summary>リボンのマークアップを持つマニフェストリソースの名前。設定するとリボンを組み立てます。</summary>
		public string ResourceName
		{
			get
			{
				return this.resourceName;
			}
			set
			{
				this.resourceName = value;
				if (!string.IsNullOrEmpty(value))
				{
					this.LoadMarkup(value);
				}
			}
		}

		/// <summary>ショートカット表のリソース名 (代わりのリボンでは使いません)。</summary>
		public string ShortcutTableResourceName { get; set; }

		/// <summary>タブの中身を隠してタブ見出しだけにするならtrue。</summary>
		public bool Minimized
		{
			get
			{
				return this.minimized;
			}
			set
			{
				this.minimized = value;
				this.tabPanel.Visible = !value;
				this.UpdateHeight();
			}
		}

		/// <summary>表示するアプリケーションモードを指定します。</summary>
		public void SetModes(params byte[] modes)
		{
			this.modes = new HashSet<int>(modes.Select(m => (int)m));
			this.UpdateVisibility();
		}

		/// <summary>ビットマップをリボン用の画像にします。</summary>
		public IUIImage ConvertToUIImage(Bitmap bitmap)
		{
			return new UIImage(bitmap);
		}

		/// <summary>リボンを描き直します。</summary>
		public void Flash()
		{
			this.tabStrip.Invalidate();
			foreach (TabPage tab in this.tabs)
			{
				tab.Strip.Invalidate();
			}
		}

		/// <summary>リボンの状態 (最小化と選択中のタブ) を書き出します。</summary>
		public void SaveSettingsToStream(Stream stream)
		{
			// Writes only the minimized flag and the selected tab's id, which
			// LoadSettingsFromStream reads back. The Windows Ribbon framework's own settings
			// stream also keeps the Quick Access Toolbar, which this stub does not have.
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(this.minimized);
			writer.Write(this.selectedTab == null ? 0u : this.selectedTab.Id);
			writer.Flush();
		}

		/// <summary>SaveSettingsToStream で書き出した状態を読み込みます。</summary>
		public void LoadSettingsFromStream(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			bool minimized = reader.ReadBoolean();
			uint tabId = reader.ReadUInt32();
			TabPage tab;
			if (this.tabsById.TryGetValue(tabId, out tab) && tab.Button.Available)
			{
				this.SelectTab(tab);
			}
			this.Minimized = minimized;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			foreach (BaseRibbonControl control in this.controls)
			{
				control.RaiseReady();
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			this.UpdateHeight();
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			this.UpdateHeight();
		}

		/// <summary>マークアップのコンテキストポップアップをコンテキストメニューとして画面上の (x, y) に表示します。</summary>
		public void ShowContextPopup(uint contextPopupId, int x, int y)
		{
			List<uint> commandIds;
			if (!this.contextPopups.TryGetValue(contextPopupId, out commandIds))
			{
				return;
			}
			// Only a context menu is built, with each entry copying the enabled, checked and image
			// state of the command's ribbon item. The Windows Ribbon framework's context popup can
			// also show a mini-toolbar above its menu.
			ContextMenuStrip menu = new ContextMenuStrip();
			foreach (uint id in commandIds)
			{
				BaseRibbonControl control = this.GetControl(id);
				ToolStripItem ribbonItem = control == null ? null : control.Item;
				string label;
				this.labels.TryGetValue(id, out label);
				ToolStripMenuItem item = new ToolStripMenuItem(control != null && control.Label != null ? control.Label : label);
				// リボンの項目と同じ状態で見せ、選ばれたらリボンの項目を押したのと同じにする
				item.Enabled = ribbonItem != null && ribbonItem.Enabled && ribbonItem.Available;
				item.Checked = ribbonItem is ToolStripButton && ((ToolStripButton)ribbonItem).Checked
					|| ribbonItem is ToolStripMenuItem && ((ToolStripMenuItem)ribbonItem).Checked;
				if (ribbonItem != null)
				{
					item.Image = ribbonItem.Image;
					item.Click += (sender, e) => ribbonItem.PerformClick();
				}
				menu.Items.Add(item);
			}
			menu.Closed += (sender, e) => this.BeginInvoke(new MethodInvoker(menu.Dispose));
			menu.Show(x, y);
		}

		/// <summary>コマンドのコントロールを登録し、マークアップの置き場所に項目を置きます。</summary>
		internal void Register(BaseRibbonControl control)
		{
			this.controls.Add(control);
			string label;
			if (this.labels.TryGetValue(control.CommandID, out label))
			{
				control.SetMarkupLabel(label);
			}
			RibbonTab tabControl = control as RibbonTab;
			if (tabControl != null)
			{
				TabPage tab;
				if (this.tabsById.TryGetValue(control.CommandID, out tab))
				{
					tabControl.Attach(tab.Button);
				}
			}
			else if (!(control is RibbonTabGroup))
			{
				ToolStripItem slot;
				this.slots.TryGetValue(control.CommandID, out slot);
				ToolStrip owner = slot == null ? null : slot.Owner;
				ToolStripItem item = control.CreateItem(slot, slot != null && slot.IsOnDropDown);
				if (owner != null && item != null && item != slot)
				{
					int index = owner.Items.IndexOf(slot);
					owner.Items.RemoveAt(index);
					owner.Items.Insert(index, item);
					this.slots[control.CommandID] = item;
					int[] itemModes;
					if (this.itemModes.TryGetValue(slot, out itemModes))
					{
						this.itemModes.Remove(slot);
						this.itemModes[item] = itemModes;
						item.Available = this.IsShown(itemModes);
					}
				}
			}
			if (this.IsHandleCreated)
			{
				this.BeginInvoke(new MethodInvoker(control.RaiseReady));
			}
		}

		/// <summary>コマンドIDのコントロール (なければnull)。</summary>
		internal BaseRibbonControl GetControl(uint id)
		{
			return this.controls.LastOrDefault(c => c.CommandID == id);
		}

		/// <summary>コンテキストタブグループの表示状態を反映します。</summary>
		internal void SetTabGroupAvailability(uint id, ContextAvailability availability)
		{
			List<TabPage> groupTabs;
			if (!this.tabGroups.TryGetValue(id, out groupTabs))
			{
				return;
			}
			foreach (TabPage tab in groupTabs)
			{
				tab.Available = availability != ContextAvailability.NotAvailable;
			}
			this.UpdateVisibility();
			if (availability == ContextAvailability.Active && groupTabs.Count > 0 && groupTabs[0].Button.Available)
			{
				this.SelectTab(groupTabs[0]);
			}
		}

		private void LoadMarkup(string name)
		{
			Stream stream = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}
				stream = assembly.GetManifestResourceStream(name);
				if (stream != null)
				{
					break;
				}
			}
			if (stream == null)
			{
				throw new ArgumentException("リボンのマークアップ '" + name + "' が見つかりません。", "value");
			}
			XElement root;
			using (stream)
			{
				// Reads the markup as plain XML from a manifest resource found in any loaded
				// assembly. The Windows Ribbon framework loads markup that has first been compiled
				// into its binary form.
				root = XElement.Load(stream);
			}
			this.SuspendLayout();
			foreach (XElement element in root.Elements())
			{
				switch (element.Name.LocalName)
				{
					case "ApplicationMenu":
						this.AddCommands(this.applicationMenuButton.DropDownItems, element, new int[] { 0 }, true);
						break;
					case "Tab":
						this.AddTab(element, 0, new int[] { 0 });
						break;
					case "TabGroup":
						uint groupId = ReadId(element);
						List<TabPage> groupTabs = new List<TabPage>();
						this.tabGroups[groupId] = groupTabs;
						this.labels[groupId] = (string)element.Attribute("Label");
						foreach (XElement tabElement in element.Elements("Tab"))
						{
							TabPage tab = this.AddTab(tabElement, groupId, ReadModes(element, new int[] { 0 }));
							tab.Available = false;
							groupTabs.Add(tab);
						}
						break;
					case "ContextPopup":
						uint popupId = ReadId(element);
						this.labels[popupId] = (string)element.Attribute("Label");
						List<uint> commandIds = new List<uint>();
						foreach (XElement command in element.Elements())
						{
							uint commandId = ReadId(command);
							commandIds.Add(commandId);
							if (!this.labels.ContainsKey(commandId))
							{
								this.labels[commandId] = (string)command.Attribute("Label");
							}
						}
						this.contextPopups[popupId] = commandIds;
						break;
				}
			}
			this.UpdateVisibility();
			this.ResumeLayout();
		}

		private TabPage AddTab(XElement element, uint groupId, int[] parentModes)
		{
			TabPage tab = new TabPage();
			tab.Id = ReadId(element);
			tab.GroupId = groupId;
			tab.Modes = ReadModes(element, parentModes);
			tab.Button = new ToolStripButton((string)element.Attribute("Label"));
			tab.Button.Click += (sender, e) => this.SelectTab(tab);
			if (groupId != 0)
			{
				tab.Button.ForeColor = Color.DarkGoldenrod;
			}
			this.labels[tab.Id] = tab.Button.Text;
			tab.Strip = new ToolStrip();
			tab.Strip.GripStyle = ToolStripGripStyle.Hidden;
			tab.Strip.Dock = DockStyle.Top;
			// グループとコマンドが幅に収まらなければ折り返して全部を見せる
			tab.Strip.LayoutStyle = ToolStripLayoutStyle.Flow;
			tab.Strip.Visible = false;
			tab.Strip.SizeChanged += (sender, e) => this.UpdateHeight();
			foreach (XElement group in element.Elements("Group"))
			{
				int[] groupModes = ReadModes(group, tab.Modes);
				if (tab.Strip.Items.Count > 0)
				{
					ToolStripSeparator separator = new ToolStripSeparator();
					this.itemModes[separator] = groupModes;
					tab.Strip.Items.Add(separator);
				}
				ToolStripLabel groupLabel = new ToolStripLabel((string)group.Attribute("Label"));
				groupLabel.ForeColor = SystemColors.GrayText;
				this.itemModes[groupLabel] = groupModes;
				tab.Strip.Items.Add(groupLabel);
				this.AddCommands(tab.Strip.Items, group, groupModes, false);
			}
			this.tabStrip.Items.Add(tab.Button);
			this.tabPanel.Controls.Add(tab.Strip);
			this.tabs.Add(tab);
			this.tabsById[tab.Id] = tab;
			return tab;
		}

		private void AddCommands(ToolStripItemCollection items, XElement parent, int[] parentModes, bool inMenu)
		{
			foreach (XElement element in parent.Elements())
			{
				uint id = ReadId(element);
				string label = (string)element.Attribute("Label");
				this.labels[id] = label;
				ToolStripItem slot;
				if (element.Name.LocalName == "DropDownButton")
				{
					ToolStripDropDownButton dropDown = new ToolStripDropDownButton(label);
					this.AddCommands(dropDown.DropDownItems, element, ReadModes(element, parentModes), true);
					slot = dropDown;
				}
				else if (inMenu)
				{
					slot = new ToolStripMenuItem(label);
				}
				else
				{
					slot = new ToolStripButton(label);
				}
				this.slots[id] = slot;
				this.itemModes[slot] = ReadModes(element, parentModes);
				items.Add(slot);
			}
		}

		private void SelectTab(TabPage tab)
		{
			this.selectedTab = tab;
			foreach (TabPage each in this.tabs)
			{
				each.Button.Checked = each == tab;
				each.Strip.Visible = each == tab;
			}
			// Selecting a tab while minimized un-minimizes the ribbon for good here. The Windows
			// Ribbon framework instead shows the tab as a pop-up and stays minimized.
			if (this.minimized)
			{
				this.Minimized = false;
			}
			this.UpdateHeight();
		}

		private void UpdateVisibility()
		{
			foreach (KeyValuePair<ToolStripItem, int[]> pair in this.itemModes)
			{
				pair.Key.Available = this.IsShown(pair.Value);
			}
			foreach (TabPage tab in this.tabs)
			{
				tab.Button.Available = tab.Available && this.IsShown(tab.Modes);
			}
			if (this.selectedTab == null || !this.selectedTab.Button.Available)
			{
				TabPage first = this.tabs.FirstOrDefault(t => t.Button.Available);
				if (first != null)
				{
					this.SelectTab(first);
				}
			}
			this.UpdateHeight();
		}

		private bool IsShown(int[] itemModes)
		{
			return itemModes.Any(m => this.modes.Contains(m));
		}

		private void UpdateHeight()
		{
			int height = this.tabStrip.Height;
			if (!this.minimized && this.selectedTab != null)
			{
				height += this.selectedTab.Strip.Height;
			}
			if (this.Height != height)
			{
				this.Height = height;
			}
		}

		private static uint ReadId(XElement element)
		{
			string text = (string)element.Attribute("Id");
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}
			return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text);
		}

		private static int[] ReadModes(XElement element, int[] parentModes)
		{
			string text = (string)element.Attribute("Modes");
			if (string.IsNullOrEmpty(text))
			{
				return parentModes;
			}
			return text.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
		}

		/// <summary>タブ1つ分 (見出しボタンとグループの帯)。</summary>
		private class TabPage
		{
			internal uint Id;

			internal uint GroupId;

			internal int[] Modes;

			internal bool Available = true;

			internal ToolStripButton Button;

			internal ToolStrip Strip;
		}
	}
}
