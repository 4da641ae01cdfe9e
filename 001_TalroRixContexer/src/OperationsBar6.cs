/*
 * Provides a hidden, top-docked tool strip with three image buttons, 連携限, 連携補 and 連携転, whose
 * clicks are forwarded as 連携限定要求, 連携補助要求 or 連携転記要求. InitializeComponent creates toolStrip5 and
 * hooks OperationsBar_Load, where the buttons are built and appended with no separator.
 */
using System;
using System.Windows.Forms;
using 画像保管 = TalroRix.Contexer.Properties.Resources;

namespace TalroRix.Contexer
{
    public partial class OperationsBar6 : UserControl
    {
        /// <summary>
        /// Each field is null until Load, and the three are set up identically apart from image,
        /// label and handler.
        /// </summary>
        private ToolStripButton 連携限;
        private ToolStripButton 連携補;
        private ToolStripButton 連携転;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip5;

        /// <summary>
        /// InitializeComponent runs first so that toolStrip5 exists and Load is hooked. The bar
        /// then starts hidden and outside the Tab order.
        /// </summary>
        public OperationsBar6()
        {
            InitializeComponent();
            this.Dock = DockStyle.Top;
            this.Visible = false;
            this.TabStop = false;
        }

        /// <summary>
        /// These events are internal, so only same-assembly code can subscribe, and each is raised
        /// with this bar as sender.
        /// </summary>
        internal event 操作ハンドラ 連携限定要求;
        internal event 操作ハンドラ 連携補助要求;
        internal event 操作ハンドラ 連携転記要求;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // components is released only on an explicit Dispose. base.Dispose always follows and
            // disposes toolStrip5.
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
        /// The labels use full-width parentheses, e.g. "連携（限定）", and the same string goes to both
        /// ToolTipText and Text.
        /// </summary>
        private void OperationsBar_Load(object sender, EventArgs e)
        {

            連携限 = new ToolStripButton();
            連携限.DisplayStyle = ToolStripItemDisplayStyle.Image;
            連携限.Image = 画像保管.連携_限定;
            連携限.ImageTransparentColor = System.Drawing.Color.Magenta;
            連携限.Size = new System.Drawing.Size(23, 22);
            連携限.ToolTipText = "連携（限定）";
            連携限.Text = "連携（限定）";
            連携限.Click += new System.EventHandler(this.連携限_ボタン);

            連携補 = new ToolStripButton();
            連携補.DisplayStyle = ToolStripItemDisplayStyle.Image;
            連携補.Image = 画像保管.連携_補助;
            連携補.ImageTransparentColor = System.Drawing.Color.Magenta;
            連携補.Size = new System.Drawing.Size(23, 22);
            連携補.ToolTipText = "連携（補助）";
            連携補.Text = "連携（補助）";
            連携補.Click += new System.EventHandler(this.連携補_ボタン);

            連携転 = new ToolStripButton();
            連携転.DisplayStyle = ToolStripItemDisplayStyle.Image;
            連携転.Image = 画像保管.連携_転記;
            連携転.ImageTransparentColor = System.Drawing.Color.Magenta;
            連携転.Size = new System.Drawing.Size(23, 22);
            連携転.ToolTipText = "連携（転記）";
            連携転.Text = "連携（転記）";
            連携転.Click += new System.EventHandler(this.連携転_ボタン);

            // Three items are added in this array's order, with no separator before or after them.
            toolStrip5.Items.AddRange(new ToolStripItem[] {連携限 ,連携補 ,連携転 });
        }

        // 各ボタンのクリックを、対応する要求イベントとして通知します。購読者がいなければ何もしません。
        private void 連携限_ボタン(object sender, EventArgs e)
        {
            // The click's sender is replaced by this bar, and EventArgs is forwarded unchanged.
            if (連携限定要求 != null)
            {
                連携限定要求(this, e);
            }
        }
        private void 連携補_ボタン(object sender, EventArgs e)
        {
            if (連携補助要求 != null)
            {
                連携補助要求(this, e);
            }
        }
        private void 連携転_ボタン(object sender, EventArgs e)
        {
            if (連携転記要求 != null)
            {
                連携転記要求(this, e);
            }
        }
    }
}
