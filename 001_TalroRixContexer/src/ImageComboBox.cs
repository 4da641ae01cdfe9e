/*
 * A drop-down-only combo box that draws each entry itself, putting an optional image at the left
 * and the text one item-height to the right. Items that are ImageComboBoxItem get their Image and
 * Value drawn, and any other object is drawn with ToString(). Each draw also resets ItemHeight
 * from the font.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;

    // ////////////////////////////////////////////////////////////////////////////////
    // @ クラスの表示に対応したコンボボックスを表現します。

    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DrawMode = DrawMode.OwnerDrawFixed;
            // Uses the ItemHeight at construction time, so about ten rows fit; the later
            // ItemHeight changes in OnDrawItem do not resize the drop-down.
            this.DropDownHeight = this.ItemHeight * 10;
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            e.DrawBackground();

            var g = e.Graphics;

            // The index is -1 when there is no item to draw, such as an empty selection in the
            // edit area; only the background and focus rectangle are painted then.
            if (e.Index != -1 && e.Index < this.Items.Count)
            {
                var item = this.Items[e.Index];
                var brush = new System.Drawing.SolidBrush(e.ForeColor);

                var imageItem = item as ImageComboBoxItem;
                if (imageItem == null)
                {
                 // The text starts one ItemHeight to the right even without an image, so plain and
                 // image items keep their text aligned.
                 g.DrawString(item.ToString(), this.Font, brush, e.Bounds.X + this.ItemHeight, e.Bounds.Y + 3);
               }
                else
                {
                    g.DrawImage(imageItem.Image, e.Bounds.X + 1, e.Bounds.Y + 1);
                    g.DrawString(imageItem.Value.ToString(), this.Font, brush, e.Bounds.X + this.ItemHeight, e.Bounds.Y + 3);
                }
            }
            // Runs on every draw: the height of one space in the current font plus 6 pixels of
            // padding.
            this.ItemHeight = (int)g.MeasureString(" ", this.Font).Height + 6;

            e.DrawFocusRectangle();
        }

        internal void AddSortedItems(List<ContextComboItem> items)
        {
            // Sorts the caller's list in place with ContextComboItem's default comparison before
            // the items are appended in that order.
            items.Sort();

            foreach (var item in items)
            {
                this.Items.Add(item);
            }
        }
    }
}
