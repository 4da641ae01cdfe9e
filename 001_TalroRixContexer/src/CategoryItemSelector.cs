/*
 * Shows a combo box's items as a tree in its dropdown, grouping items that have a category under
 * one node per category. The tree is rebuilt from the combo box's current Items each time the
 * hosting popup becomes visible, so items added or removed since the last opening appear. A left
 * click or Enter on an item node sets the combo box's SelectedItem and closes the dropdown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンボボックスの項目を分類ごとのツリーで選ばせるドロップダウン用コントロール。
	/// CustomComboBox.DropDownControl に設定して使います。
	/// </summary>
	public class CategoryItemSelector : UserControl
	{
		public CategoryItemSelector()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// ドロップダウンが開くたびに、コンボボックスの項目からツリーを作り直します。
		/// </summary>
		protected override void OnParentVisibleChanged(EventArgs e)
		{
			base.OnParentVisibleChanged(e);

			// The parent's visibility also changes when the popup hides, and only the showing case
			// rebuilds the tree; under any other parent, comboControl is left unset.
			var dropPanel = Parent as CustomPopupDropDown;
			if (dropPanel == null || !dropPanel.Visible)
			{
				return;
			}
			// The combo box is looked up again on each opening because it is reached only through
			// the popup that currently hosts this control.
			this.comboControl = (CustomComboBox)dropPanel.PopupControl.PopupControlHost;
			this.SetTreeNodes();
		}

		/// <summary>
		/// 分類のある項目は分類ノードの下に、分類のない項目は最上位に並べます。
		/// </summary>
		private void SetTreeNodes()
		{
			// Maps each category name to its node, so items of one category share a parent even
			// when they are not adjacent; for example, items A(x), B(none), C(x) give the top
			// level x{A, C} followed by B.
			Dictionary<string, TreeNode> categoryNodes = new Dictionary<string, TreeNode>();
			TreeNode selectedNode = null;
			this.itemTreeView.BeginUpdate();
			this.itemTreeView.Nodes.Clear();
			foreach (object item in this.comboControl.Items)
			{
				CategoryComboBoxItem categoryItem = item as CategoryComboBoxItem;
				// Plain items, and items whose category is null or empty, stay at the top level.
				string category = categoryItem != null ? categoryItem.Category : null;
				TreeNodeCollection nodes = this.itemTreeView.Nodes;
				if (!string.IsNullOrEmpty(category))
				{
					TreeNode categoryNode;
					if (!categoryNodes.TryGetValue(category, out categoryNode))
					{
						categoryNode = new TreeNode(category);
						categoryNode.ForeColor = Color.Gray;
						categoryNodes.Add(category, categoryNode);
						this.itemTreeView.Nodes.Add(categoryNode);
					}
					nodes = categoryNode.Nodes;
				}
				TreeNode node = new TreeNode(item.ToString());
				node.Tag = item;
				nodes.Add(node);
				// This is a reference comparison with the combo box's current selection.
				if (item == this.comboControl.SelectedItem)
				{
					selectedNode = node;
				}
			}
			this.itemTreeView.ExpandAll();
			this.itemTreeView.EndUpdate();
			if (selectedNode != null)
			{
				this.itemTreeView.SelectedNode = selectedNode;
			}
			else if (this.itemTreeView.Nodes.Count > 0)
			{
				// With no matching selection, the tree scrolls to its first node.
				this.itemTreeView.Nodes[0].EnsureVisible();
			}
		}

		/// <summary>
		/// 項目ノードを選んだら、その項目をコンボボックスで選択してドロップダウンを閉じます。
		/// 分類ノードは何もしません。
		/// </summary>
		private void SelectNode(TreeNode node)
		{
			// Category nodes are built without a Tag, so clicking one or pressing Enter on it does
			// nothing.
			if (node == null || node.Tag == null)
			{
				return;
			}
			this.comboControl.SelectedItem = node.Tag;
			this.comboControl.CloseDropDown();
		}

		private void ItemTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.SelectNode(e.Node);
			}
		}

		private void ItemTreeView_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				this.SelectNode(this.itemTreeView.SelectedNode);
				e.Handled = true;
			}
		}

		private void InitializeComponent()
		{
			this.itemTreeView = new System.Windows.Forms.TreeView();
			this.SuspendLayout();

			//
			// itemTreeView
			//
			this.itemTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemTreeView.HideSelection = false;
			this.itemTreeView.Name = "itemTreeView";
			this.itemTreeView.ShowLines = false;
			this.itemTreeView.TabIndex = 0;
			this.itemTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.ItemTreeView_NodeMouseClick);
			this.itemTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ItemTreeView_KeyDown);

			//
			// CategoryItemSelector
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.itemTreeView);
			this.Name = "CategoryItemSelector";
			this.Size = new System.Drawing.Size(240, 250);
			this.ResumeLayout(false);
		}

		private CustomComboBox comboControl;
		private TreeView itemTreeView;
	}
}
