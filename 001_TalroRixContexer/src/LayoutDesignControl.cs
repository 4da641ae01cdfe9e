/*
 * Shows a LayoutTree of rectangular areas and lets the user edit it. A context menu splits,
 * collapses, flips or swaps areas. A mouse-up selects a leaf or, in numbering mode, assigns it a
 * slot number, and arrow keys move the selection between slot numbers. Every hit test uses the
 * point stored by the latest mouse-up, so menu commands act on the leaf under the last click. The
 * root is sized to the client area minus one pixel before the tree is reset, restored or arranged,
 * and each edit is shown by invalidating the control so it repaints the leaves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace TalroRix.Contexer
{
    /// <summary>
    /// ユーザーレイアウトデザイン用のコントロールクラス
    /// </summary>
    internal class LayoutDesignControl : UserControl
    {
        /// <summary>
        /// Client coordinates of the last mouse-up, which GetTargetArea tests against.
        /// </summary>
        private int mouseX;
        private int mouseY;
        private LayoutTree layout = new LayoutTree();
        /// <summary>
        /// Leaf highlighted by OnPaint and the starting point for arrow-key moves; cleared when
        /// focus leaves.
        /// </summary>
        private LayoutTree.LayoutNode selectedArea;

        private Brush brNormalChar = new SolidBrush(Color.Black);
        private Brush brNormalBack = new SolidBrush(Color.LightBlue);
        private Pen penNormalBorder = new Pen(Color.Black);
        private Font fontNumber = new Font("Meiryo UI", 10);

        // 区画番号設定用カウンタ
        internal int NextNumber = 0;

        private IContainer components;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem cm_DivideVertical;
        private ToolStripMenuItem cm_DivideHolizontal;
        private ToolStripMenuItem cm_DeleteDivision;
        private ToolStripMenuItem cm_ChangeDirection;
        private ToolStripSeparator cm_Spliter2;
        private ToolStripMenuItem cm_SwapArea;
        private ToolStripSeparator cm_Spliter1;

        public LayoutDesignControl()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            UpdateLayoutSize();
        }


        /// <summary>
        /// Sizes the root first, then rebuilds the tree from text and applies the saved offsets.
        /// OnClickSwapArea also uses this to re-lay out after reordering nodes.
        /// </summary>
        internal void RestoreLayout(string layoutText, string offsets)
        {
            UpdateLayoutSize();
            layout.Deserialize(layoutText);
            layout.LoadOffsets(offsets);
        }

        internal void UpdateLayoutSize()
        {
            // One pixel less than the client size, so the right and bottom border lines drawn by
            // DrawRectangle fall inside the control.
            layout.Root.Extent = new Size(this.ClientSize.Width - 1, this.ClientSize.Height - 1);
            layout.Reset();
        }

        /// <summary>
        /// The root is re-sized before arranging, so the tree works from the current client size.
        /// </summary>
        internal void FocusArea(int id)
        {
            UpdateLayoutSize();
            layout.Arrange(id);
        }

        /// <summary>
        /// Only leaves count, and the bounds are inclusive. A point on a border shared by two
        /// leaves matches whichever comes first in Nodes; for example, leaves spanning x 0–100 and
        /// 100–200 both contain x = 100.
        /// </summary>
        private bool TargetArea(LayoutTree.LayoutNode area)
        {
            if (area.IsLeaf
                && mouseX >= area.Origin.X
                && mouseX <= area.Origin.X + area.Extent.Width
                && mouseY >= area.Origin.Y
                && mouseY <= area.Origin.Y + area.Extent.Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when no leaf is under the point, and repaints only when SplitNode reports
        /// success.
        /// </summary>
        private void DevideArea(LayoutTree.NodeKind direction)
        {
            LayoutTree.LayoutNode area = GetTargetArea();
            if (area == null)
            {
                return;
            }

            if (layout.SplitNode(area, direction))
            {
                this.Invalidate();
            }
        }

        private LayoutTree.LayoutNode GetTargetArea()
        {
            foreach (LayoutTree.LayoutNode area in layout.Nodes)
            {
                if (TargetArea(area))
                {
                    return area;
                }
            }
            return null;
        }

        private void OnClickDivideHorizontal(object sender, EventArgs e)
        {
            this.DevideArea(LayoutTree.NodeKind.Horizontal);
        }

        private void OnClickDivideVertical(object sender, EventArgs e)
        {
            this.DevideArea(LayoutTree.NodeKind.Vertical);
        }

        /// <summary>
        /// An area with no parent, the root, is not collapsed.
        /// </summary>
        private void OnClickDeleteDivision(object sender, EventArgs e)
        {
            LayoutTree.LayoutNode area = GetTargetArea();
            if (area == null || area.Parent == null)
            {
                return;
            }

            layout.Collapse(area);
            this.Invalidate();
        }

        /// <summary>
        /// Flips the parent's split direction, which moves the clicked area and its siblings
        /// together.
        /// </summary>
        private void OnClickChangeDirection(object sender, EventArgs e)
        {
            LayoutTree.LayoutNode area = GetTargetArea();
            if (area == null || area.Parent == null)
            {
                return;
            }
            LayoutTree.LayoutNode parent = area.Parent;
            if (parent.Kind == LayoutTree.NodeKind.Horizontal)
            {
                parent.Kind = LayoutTree.NodeKind.Vertical;
            }
            else
            {
                parent.Kind = LayoutTree.NodeKind.Horizontal;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Finds the clicked area and another child of the same parent in Nodes, exchanges their
        /// positions, then serializes and restores the tree so the geometry follows the new order.
        /// With several siblings, the last one other than the area is used.
        /// </summary>
        private void OnClickSwapArea(object sender, EventArgs e)
        {
            LayoutTree.LayoutNode area = GetTargetArea();
            if (area == null || area.Parent == null)
            {
                return;
            }
            LayoutTree.LayoutNode parent = area.Parent;
            List<LayoutTree.LayoutNode> list = layout.Nodes;
            int pindex = -1;
            int cindex = -1;
            for (int i = 0; i < list.Count; i++)
            {
                LayoutTree.LayoutNode a = list[i];
                if (a.Parent == parent)
                {
                    if (a == area)
                    {
                        pindex = i;
                    }
                    else
                    {
                        cindex = i;
                    }
                }
            }
            // Without both positions the list is left as it is, but the layout is still rebuilt.
            if ((pindex != -1) && (cindex != -1))
            {
                list[pindex] = list[cindex];
                list[cindex] = area;
            }
            RestoreLayout(layout.Serialize(), layout.SaveOffsets());
            this.Invalidate();
        }

        /// <summary>
        /// The background is lighter while numbering mode is on. Only leaves are drawn: the
        /// selected one is filled, and each is outlined with its slot number at its top-left
        /// corner.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NextNumber > 0)
            {
                this.BackColor = SystemColors.ControlLightLight;
            }
            else
            {
                this.BackColor = SystemColors.Control;
            }
            Graphics graphics = e.Graphics;
            foreach (LayoutTree.LayoutNode area in layout.Nodes)
            {
                if (area.IsLeaf)
                {
                    Rectangle rectangle = new Rectangle(area.Origin, area.Extent);
                    if (area == selectedArea)
                    {
                        graphics.FillRectangle(brNormalBack, rectangle);
                    }
                    graphics.DrawRectangle(penNormalBorder, rectangle);
                    string noStr = area.Slot.ToString();
                    graphics.DrawString(noStr, fontNumber, brNormalChar, (PointF)area.Origin);
                }
            }
        }

        /// <summary>
        /// In numbering mode, each click on a leaf gives it NextNumber and advances the counter;
        /// once the counter passes the leaf count, the mode ends. Example with 3 leaves: clicks
        /// assign 1, 2, 3, then NextNumber becomes 4 and resets to 0. Outside numbering mode a
        /// click only selects, and a click on no leaf keeps the current selection.
        /// </summary>
        private void OnMouseUpEvent(object sender, MouseEventArgs e)
        {
            mouseX = e.X;
            mouseY = e.Y;
            int modelId = layout.CountLeaves();

            if (NextNumber > 0)
            {
                LayoutTree.LayoutNode targetArea = GetTargetArea();
                if (targetArea != null)
                {
                    targetArea.Slot = NextNumber++;
                }
                if (NextNumber > modelId)
                {
                    NextNumber = 0;
                }
            }
            else
            {
                LayoutTree.LayoutNode targetArea = GetTargetArea();
                if (targetArea != null)
                {
                    selectedArea = targetArea;
                }
            }
            this.Invalidate();
        }

        internal LayoutTree LayoutModel
        {
            get
            {
                return layout;
            }
        }

        /// <summary>
        /// Losing focus clears the highlight.
        /// </summary>
        private void OnLeaveEvent(object sender, EventArgs e)
        {
            selectedArea = null;
            this.Invalidate();
        }

        /// <summary>
        /// With no leaf under the point, the menu opens with the item visibility from its previous
        /// opening. Items other than the two split commands show only when the tree has more than
        /// one node.
        /// </summary>
        private void OnContextMenuStripOpenEvent(object sender, CancelEventArgs e)
        {
            if (GetTargetArea() == null)
            {
                return;
            }

            cm_SwapArea.Visible
            = cm_ChangeDirection.Visible
            = cm_Spliter1.Visible
            = cm_Spliter2.Visible
            = cm_DeleteDivision.Visible
            = layout.Nodes.Count > 1;
        }

        /// <summary>
        /// Down and Left select the next slot, and Up and Right the previous one, wrapping at the
        /// leaf count. Example with 4 leaves: Down from slot 4 goes to 1, and Up from slot 1 goes
        /// to 4. Handled arrows are consumed even when no leaf carries the computed slot; other
        /// keys go to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = false;
            int nextId = 0;
            if (selectedArea != null && (keyData == Keys.Down || keyData == Keys.Left))
            {
                int modelCount = layout.CountLeaves();
                nextId = selectedArea.Slot + 1;
                if (modelCount < nextId)
                {
                    nextId = 1;
                }
                result = true;
            }
            else if (selectedArea != null && (keyData == Keys.Up || keyData == Keys.Right))
            {
                int modelCount = layout.CountLeaves();
                nextId = selectedArea.Slot - 1;
                if (nextId == 0)
                {
                    nextId = modelCount;
                }
                result = true;
            }
            if (nextId > 0)
            {
                foreach (LayoutTree.LayoutNode area in layout.Nodes)
                {
                    // 有効区画のみ
                    if (area.IsLeaf && area.Slot == nextId)
                    {
                        selectedArea = area;
                        break;
                    }
                }
                this.Invalidate();
            }
            return result ? result : base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region デザイナが生成したコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cm_ChangeDirection = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_SwapArea = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_Spliter1 = new System.Windows.Forms.ToolStripSeparator();
            this.cm_DivideHolizontal = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_DivideVertical = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_Spliter2 = new System.Windows.Forms.ToolStripSeparator();
            this.cm_DeleteDivision = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cm_ChangeDirection,
            this.cm_SwapArea,
            this.cm_Spliter1,
            this.cm_DivideHolizontal,
            this.cm_DivideVertical,
            this.cm_Spliter2,
            this.cm_DeleteDivision});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(253, 199);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuStripOpenEvent);
            // 
            // cm_ChangeDirection
            // 
            this.cm_ChangeDirection.Image = global::TalroRix.Contexer.Properties.Resources.LineArrow_16x;
            this.cm_ChangeDirection.Name = "Cm_ChangeDirection";
            this.cm_ChangeDirection.Size = new System.Drawing.Size(252, 30);
            this.cm_ChangeDirection.Text = "分割方向の切り替え(&T)";
            this.cm_ChangeDirection.Click += new System.EventHandler(this.OnClickChangeDirection);
            // 
            // cm_SwapArea
            // 
            this.cm_SwapArea.Image = global::TalroRix.Contexer.Properties.Resources.SyncArrow_16x;
            this.cm_SwapArea.Name = "Cm_SwapArea";
            this.cm_SwapArea.Size = new System.Drawing.Size(252, 30);
            this.cm_SwapArea.Text = "区画の入れ替え(&A)";
            this.cm_SwapArea.Click += new System.EventHandler(this.OnClickSwapArea);
            // 
            // cm_Spliter1
            // 
            this.cm_Spliter1.Name = "Cm_Spliter1";
            this.cm_Spliter1.Size = new System.Drawing.Size(249, 6);
            // 
            // cm_DivideHolizontal
            // 
            this.cm_DivideHolizontal.Image = global::TalroRix.Contexer.Properties.Resources.SplitScreenHorizontally;
            this.cm_DivideHolizontal.Name = "Cm_DivideHolizontal";
            this.cm_DivideHolizontal.Size = new System.Drawing.Size(252, 30);
            this.cm_DivideHolizontal.Text = "上下に分割(&H)";
            this.cm_DivideHolizontal.Click += new System.EventHandler(this.OnClickDivideHorizontal);
            // 
            // cm_DivideVertical
            // 
            this.cm_DivideVertical.Image = global::TalroRix.Contexer.Properties.Resources.SplitScreenVertically_12973;
            this.cm_DivideVertical.Name = "Cm_DivideVertical";
            this.cm_DivideVertical.Size = new System.Drawing.Size(252, 30);
            this.cm_DivideVertical.Text = "左右に分割(&V)";
            this.cm_DivideVertical.Click += new System.EventHandler(this.OnClickDivideVertical);
            // 
            // cm_Spliter2
            // 
            this.cm_Spliter2.Name = "Cm_Spliter2";
            this.cm_Spliter2.Size = new System.Drawing.Size(249, 6);
            // 
            // cm_DeleteDivision
            // 
            this.cm_DeleteDivision.Name = "Cm_DeleteDivision";
            this.cm_DeleteDivision.Size = new System.Drawing.Size(252, 30);
            this.cm_DeleteDivision.Text = "削除(&D)";
            this.cm_DeleteDivision.Click += new System.EventHandler(this.OnClickDeleteDivision);
            // 
            // LayoutDesignControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.DoubleBuffered = true;
            this.Name = "LayoutDesignControl";
            this.Leave += new System.EventHandler(this.OnLeaveEvent);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUpEvent);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
