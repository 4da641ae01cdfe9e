/*
 * Shows a hidden, top-docked tool strip holding four image buttons, 読込 and 書出, then a separator,
 * then シ再 and デ構, and re-raises each click as its own internal event. InitializeComponent creates
 * the empty toolStrip5 and hooks OperationsBar_Load, and the buttons are built and added only when
 * Load fires. No license check applies here, so each time Load runs it appends the same five
 * items.
 */
using System;
using System.Windows.Forms;
using 画像保管 = TalroRix.Contexer.Properties.Resources;

namespace TalroRix.Contexer
{
    public partial class OperationsBar2 : UserControl
    {
        /// <summary>
        /// These fields are null until OperationsBar_Load assigns them.
        /// </summary>
        private ToolStripButton 読込;
        private ToolStripButton 書出;
        private ToolStripButton シ再;
        private ToolStripButton デ構;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip5;

        /// <summary>
        /// InitializeComponent runs before the property settings because it creates toolStrip5 and
        /// hooks Load. The bar then starts hidden until its host sets Visible to true.
        /// </summary>
        public OperationsBar2()
        {
            InitializeComponent();
            this.Dock = DockStyle.Top;
            this.Visible = false;
            this.TabStop = false;
        }

        /// <summary>
        /// There is one internal event per button, raised with this control as sender and the
        /// click's EventArgs.
        /// </summary>
        internal event 操作ハンドラ 読込要求;
        internal event 操作ハンドラ 書出要求;
        internal event 操作ハンドラ シート再描画要求;
        internal event 操作ハンドラ データ再構築要求;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose. base.Dispose still runs
            // either way and releases toolStrip5 as a child control.
            if (disposing && (components != null))
            {
               components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.SuspendLayout();
            // 
            // toolStrip5
            // 
            this.toolStrip5.Location = new System.Drawing.Point(0, 0);
            this.toolStrip5.Name = "toolStrip5";
            this.toolStrip5.Size = new System.Drawing.Size(200, 25);
            this.toolStrip5.TabIndex = 1;
            this.toolStrip5.Text = "toolStrip5";
            // 
            // OperationsBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip5);
            this.Name = "OperationsBar";
            this.Size = new System.Drawing.Size(200, 26);
            this.Load += new System.EventHandler(this.OperationsBar_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Each button gets the same setup as in the larger bar: image only, Magenta transparency
        /// key, 23 by 22, and a tooltip matching Text. Note that 書出 is wired to 書出し_ボタン.
        /// </summary>
        private void OperationsBar_Load(object sender, EventArgs e)
        {
            読込 = new ToolStripButton();
            読込.DisplayStyle = ToolStripItemDisplayStyle.Image;
            読込.Image = 画像保管.読込み;
            読込.ImageTransparentColor = System.Drawing.Color.Magenta;
            読込.Size = new System.Drawing.Size(23, 22);
            読込.ToolTipText = "読み込み";
            読込.Text = "読み込み";
            読込.Click += new System.EventHandler(this.読込_ボタン);

            書出 = new ToolStripButton();
            書出.DisplayStyle = ToolStripItemDisplayStyle.Image;
            書出.Image = 画像保管.書き出し;
            書出.ImageTransparentColor = System.Drawing.Color.Magenta;
            書出.Size = new System.Drawing.Size(23, 22);
            書出.ToolTipText = "書き出し";
            書出.Text = "書き出し";
            書出.Click += new System.EventHandler(this.書出し_ボタン);

            シ再 = new ToolStripButton();
            シ再.DisplayStyle = ToolStripItemDisplayStyle.Image;
            シ再.Image = 画像保管.画面再描画;
            シ再.ImageTransparentColor = System.Drawing.Color.Magenta;
            シ再.Size = new System.Drawing.Size(23, 22);
            シ再.ToolTipText = "シート再描画";
            シ再.Text = "シート再描画";
            シ再.Click += new System.EventHandler(this.シ再_ボタン);

            デ構 = new ToolStripButton();
            デ構.DisplayStyle = ToolStripItemDisplayStyle.Image;
            デ構.Image = 画像保管.データ再構築;
            デ構.ImageTransparentColor = System.Drawing.Color.Magenta;
            デ構.Size = new System.Drawing.Size(23, 22);
            デ構.ToolTipText = "全データ表示";
            デ構.Text = "全データ表示";
            デ構.Click += new System.EventHandler(this.デ構_ボタン);

            // A single AddRange call appends everything, so left-to-right order is exactly this
            // array's order.
            toolStrip5.Items.AddRange(new ToolStripItem[] {
            読込, 書出, new ToolStripSeparator(), シ再, デ構});
        }

        // 各ボタンのクリックを、対応する要求イベントとして通知します。購読者がいなければ何もしません。
        private void 読込_ボタン(object sender, EventArgs e)
        {
            // The button sender is dropped and this bar is passed instead. Subscribers therefore
            // learn which action was requested only from which event fired, not from sender.
            if (読込要求 != null)
            {
                読込要求(this, e);
            }
        }
        private void 書出し_ボタン(object sender, EventArgs e)
        {
            if (書出要求 != null)
            {
                書出要求(this, e);
            }
        }
        private void シ再_ボタン(object sender, EventArgs e)
        {
            if (シート再描画要求 != null)
            {
                シート再描画要求(this, e);
            }
        }
        private void デ構_ボタン(object sender, EventArgs e)
        {
            if (データ再構築要求 != null)
            {
                データ再構築要求(this, e);
            }
        }
    }
}
