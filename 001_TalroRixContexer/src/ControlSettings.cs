/*
 * Saves and restores the layout of Windows Forms controls as attributes on an XML node. Each class
 * pairs a Save, which writes the control's current state into the node, with a Restore, which
 * reads that state back and applies it. Save creates an attribute the first time it is needed and
 * overwrites it afterwards, so the same node can be saved any number of times. Form bounds are
 * rescaled by the ratio of the current display scale to the saved one. Splitter positions can be
 * measured from the fixed panel, and column widths are kept either by position or by column name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TalroRix.Contexer
{
    /// <summary>
    /// フォームの位置・大きさ・状態を保存、復元します。
    /// </summary>
    public class FormSetting : SettingBase<Form>, ISetting
    {
        /// <summary>
        /// Writes the scale every time, the bounds only when the form is in normal state, and the
        /// window state last, so a maximized form keeps the bounds saved from its last normal
        /// layout.
        /// </summary>
        public override void Save(XmlNode node, Form form)
        {
            XmlDocument doc = node.OwnerDocument;
            XmlAttributeCollection attributes = node.Attributes;
            XmlAttribute scale = attributes["scale"];
            if (scale == null)
            {
                scale = attributes.Append(doc.CreateAttribute("scale"));
            }
            // The scale is AutoScaleDimensions.Width divided by 96, so a width of 120 stores 1.25;
            // Restore divides the current scale by this value to resize the saved pixel values.
            scale.Value = (form.AutoScaleDimensions.Width / 96f).ToString();

            // 通常表示の時だけ位置と大きさを保存
            if (form.WindowState == FormWindowState.Normal)
            {
                XmlAttribute left = attributes["left"];
                if (left == null)
                {
                    left = attributes.Append(doc.CreateAttribute("left"));
                }
                left.Value = form.Left.ToString();
                XmlAttribute top = attributes["top"];
                if (top == null)
                {
                    top = attributes.Append(doc.CreateAttribute("top"));
                }
                top.Value = form.Top.ToString();
                XmlAttribute width = attributes["width"];
                if (width == null)
                {
                    width = attributes.Append(doc.CreateAttribute("width"));
                }
                width.Value = form.Width.ToString();
                XmlAttribute height = attributes["height"];
                if (height == null)
                {
                    height = attributes.Append(doc.CreateAttribute("height"));
                }
                height.Value = form.Height.ToString();
            }

            XmlAttribute state = attributes["state"];
            if (state == null)
            {
                state = attributes.Append(doc.CreateAttribute("state"));
            }
            // 最小化は通常として保存
            if (form.WindowState != FormWindowState.Minimized)
            {
                // The enum's integer value is stored, so Normal writes 0 and Maximized writes 2;
                // Enum.Parse in Restore accepts this numeric text.
                state.Value = ((int)form.WindowState).ToString();
                return;
            }
            state.Value = "0";
        }

        /// <summary>
        /// Reads the scale first because each saved pixel value is multiplied by the ratio; bounds
        /// are applied only for a normal state, and the window state is set after them.
        /// </summary>
        public override void Restore(XmlNode node, Form form)
        {
            XmlAttributeCollection attributes = node.Attributes;
            float currentScale = form.AutoScaleDimensions.Width / 96f;
            // Without a scale attribute the saved scale equals the current one, giving a ratio of
            // 1. Example: a saved 1.0 and a current 1.25 give a ratio of 1.25, so a saved left of
            // 400 becomes 500.
            float savedScale = currentScale;
            XmlAttribute scale = attributes["scale"];
            if (scale != null)
            {
                float.TryParse(scale.Value, out savedScale);
            }
            float ratio = currentScale / savedScale;

            // A missing state attribute restores as Normal.
            FormWindowState windowState = FormWindowState.Normal;
            XmlAttribute state = attributes["state"];
            if (state != null)
            {
                windowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), state.Value);
            }

            if (windowState == FormWindowState.Normal)
            {
                int value;
                XmlAttribute left = attributes["left"];
                if (left != null && int.TryParse(left.Value, out value))
                {
                    form.Left = (int)(ratio * value);
                }
                XmlAttribute top = attributes["top"];
                if (top != null && int.TryParse(top.Value, out value))
                {
                    form.Top = (int)(ratio * value);
                }
                XmlAttribute width = attributes["width"];
                if (width != null && int.TryParse(width.Value, out value))
                {
                    form.Width = (int)(ratio * value);
                }
                XmlAttribute height = attributes["height"];
                if (height != null && int.TryParse(height.Value, out value))
                {
                    form.Height = (int)(ratio * value);
                }

                // 画面外に出ていれば画面内に戻す
                Screen screen = Screen.FromControl(form);
                // Only a form whose bounds miss the working area entirely is moved. Negative
                // coordinates become 0 and larger ones wrap by the screen size, so a left of 2500
                // on a screen 1920 wide becomes 580.
                if (!screen.WorkingArea.IntersectsWith(form.Bounds))
                {
                    if (form.Left < 0)
                    {
                        form.Left = 0;
                    }
                    if (form.Top < 0)
                    {
                        form.Top = 0;
                    }
                    form.Left = form.Left % screen.Bounds.Width;
                    form.Top = form.Top % screen.Bounds.Height;
                }
            }
            // Set last so that the normal bounds are in place before the form is maximized, and
            // only when the state actually differs.
            if (form.WindowState != windowState)
            {
                form.WindowState = windowState;
            }
        }
    }

    /// <summary>
    /// スプリッターの位置を保存、復元します。
    /// </summary>
    public class SplitterSetting : SettingBase<SplitContainer>, ISetting
    {
        /// <summary>
        /// The value is read from 値, falling back to value. When the fallback is used, its
        /// attribute is taken off the node but its text is still parsed below, so the next Save
        /// writes only 値.
        /// </summary>
        public override void Restore(XmlNode node, SplitContainer splitter)
        {
            XmlAttribute attribute = node.Attributes["値"];
            if (attribute == null)
            {
                // 旧形式の属性は読み込んで削除
                attribute = node.Attributes["value"];
                if (attribute != null)
                {
                    node.Attributes.Remove(attribute);
                }
            }
            int distance;
            if (attribute != null && int.TryParse(attribute.Value, out distance))
            {
                int size;
                if (splitter.Orientation == Orientation.Vertical)
                {
                    size = splitter.Width;
                }
                else
                {
                    size = splitter.Height;
                }
                // With Panel2 fixed, the stored number is the distance from the far edge. A width
                // of 800 and a stored 200 give a SplitterDistance of 600, which keeps Panel2's
                // size when the container size has changed.
                if (splitter.FixedPanel == FixedPanel.Panel2)
                {
                    distance = size - distance;
                }
                // SplitContainer throws when the distance is outside the range its panel minimum
                // sizes allow; the exception is swallowed and the splitter keeps its current
                // position.
                try
                {
                    splitter.SplitterDistance = distance;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Mirrors Restore: with Panel2 fixed it stores the size minus SplitterDistance, otherwise
        /// the distance itself, measured along Width for a vertical splitter and along Height
        /// otherwise.
        /// </summary>
        public override void Save(XmlNode node, SplitContainer splitter)
        {
            XmlDocument doc = node.OwnerDocument;
            XmlAttribute attribute = node.Attributes["値"];
            if (attribute == null)
            {
                attribute = node.Attributes.Append(doc.CreateAttribute("値"));
            }
            int size;
            if (splitter.Orientation == Orientation.Vertical)
            {
                size = splitter.Width;
            }
            else
            {
                size = splitter.Height;
            }
            if (splitter.FixedPanel == FixedPanel.Panel2)
            {
                attribute.Value = (size - splitter.SplitterDistance).ToString();
                return;
            }
            attribute.Value = splitter.SplitterDistance.ToString();
        }
    }

    /// <summary>
    /// リストビューの列幅を保存、復元します。
    /// </summary>
    internal class ListViewSetting : SettingBase<ListView>, ISetting
    {
        internal ListViewSetting()
        {
        }

        /// <summary>
        /// Widths are applied by position from a comma-separated list. A non-numeric entry leaves
        /// its column unchanged, and an entry past the last column throws inside the try and is
        /// ignored, so "80,x,120" on two columns sets only the first column.
        /// </summary>
        public override void Restore(XmlNode node, ListView listview)
        {
            XmlAttribute attribute = node.Attributes["値"];
            if (attribute == null)
            {
                return;
            }
            string[] widths = attribute.Value.Split(new char[] { ',' });
            for (int i = 0; i < widths.Length; i++)
            {
                int width;
                if (int.TryParse(widths[i], out width))
                {
                    try
                    {
                        listview.Columns[i].Width = width;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes one width per column in column order, joined by commas, to match the positional
        /// reading in Restore.
        /// </summary>
        public override void Save(XmlNode node, ListView listview)
        {
            XmlDocument doc = node.OwnerDocument;
            XmlAttribute attribute = node.Attributes["値"];
            if (attribute == null)
            {
                attribute = node.Attributes.Append(doc.CreateAttribute("値"));
            }
            string[] widths = new string[listview.Columns.Count];
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = listview.Columns[i].Width.ToString();
            }
            attribute.Value = string.Join(",", widths);
        }
    }

    /// <summary>
    /// リボンの設定を保存、復元します。
    /// </summary>
    internal class RibbonSetting : SettingBase<RibbonLib.Ribbon>, ISetting
    {
        internal RibbonSetting()
        {
        }

        /// <summary>
        /// The attribute holds the ribbon's saved settings as Base64. Text that is not valid Base64
        /// makes Convert.FromBase64String throw, and nothing here catches it.
        /// </summary>
        public override void Restore(XmlNode node, RibbonLib.Ribbon _ribbon)
        {
            XmlAttribute attribute = node.Attributes["値"];
            if (attribute == null)
            {
                return;
            }
            MemoryStream stream = new MemoryStream(Convert.FromBase64String(attribute.Value));
            _ribbon.LoadSettingsFromStream(stream);
        }

        /// <summary>
        /// The ribbon writes its settings into a memory stream, whose bytes are stored as Base64
        /// text in 値.
        /// </summary>
        public override void Save(XmlNode node, RibbonLib.Ribbon _ribbon)
        {
            XmlDocument doc = node.OwnerDocument;
            XmlAttribute attribute = node.Attributes["値"];
            if (attribute == null)
            {
                attribute = node.Attributes.Append(doc.CreateAttribute("値"));
            }
            MemoryStream stream = new MemoryStream();
            _ribbon.SaveSettingsToStream(stream);
            attribute.Value = Convert.ToBase64String(stream.ToArray());
        }
    }

    /// <summary>
    /// テーブルグリッドの列幅を列名とともに保存、復元します。
    /// </summary>
    internal class TableGridSetting : SettingBase<TableGrid>, ISetting
    {
        internal TableGridSetting()
        {
        }

        /// <summary>
        /// Needs both 値 and 名前. The two comma-separated lists are paired by index up to the length
        /// of the shorter one, and each width goes to the column found by that name, so reordered
        /// columns still get their width and unknown names are skipped.
        /// </summary>
        public override void Restore(XmlNode node, TableGrid tableGrid)
        {
            XmlAttribute valueAttribute = node.Attributes["値"];
            if (valueAttribute == null)
            {
                return;
            }
            XmlAttribute nameAttribute = node.Attributes["名前"];
            if (nameAttribute == null)
            {
                return;
            }
            string[] widths = valueAttribute.Value.Split(new char[] { ',' });
            string[] names = nameAttribute.Value.Split(new char[] { ',' });
            for (int i = 0; i < widths.Length && i < names.Length; i++)
            {
                int width;
                if (int.TryParse(widths[i], out width))
                {
                    TableGrid.GridColumn column = tableGrid.GetColumn(names[i]);
                    if (column != null)
                    {
                        column.Width = width;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the widths and names as parallel comma-separated lists in the grid's current
        /// column order, which Restore pairs by index.
        /// </summary>
        public override void Save(XmlNode node, TableGrid tableGrid)
        {
            List<GridBase.GridColumnBase> columns = tableGrid.Columns;
            string[] widths = new string[columns.Count];
            string[] names = new string[columns.Count];
            for (int i = 0; i < widths.Length; i++)
            {
                TableGrid.GridColumn column = columns[i] as TableGrid.GridColumn;
                widths[i] = column.Width.ToString();
                names[i] = column.ColumnName;
            }
            XmlDocument doc = node.OwnerDocument;
            XmlAttribute valueAttribute = node.Attributes["値"];
            if (valueAttribute == null)
            {
                valueAttribute = node.Attributes.Append(doc.CreateAttribute("値"));
            }
            valueAttribute.Value = string.Join(",", widths);
            XmlAttribute nameAttribute = node.Attributes["名前"];
            if (nameAttribute == null)
            {
                nameAttribute = node.Attributes.Append(doc.CreateAttribute("名前"));
            }
            nameAttribute.Value = string.Join(",", names);
        }
    }
}
