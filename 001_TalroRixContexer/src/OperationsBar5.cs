/*
 * Shows a hidden, top-docked tool strip with 項目一, 詳定義 and ウィザ as image buttons, and raises 項目一覧要求,
 * 詳細定義要求 or ウィザード要求 when one is clicked. The buttons are made in OperationsBar_Load, which
 * InitializeComponent hooks. They are appended after a leading separator, giving four items.
 */
using System;
using System.Windows.Forms;
using 画像保管 = TalroRix.Contexer.Properties.Resources;

namespace TalroRix.Contexer
{
    public partial class OperationsBar5 : UserControl
    {
        /// <summary>
        /// These fields are null until Load assigns them.
        /// </summary>
        private ToolStripButton 項目一;
        private ToolStripButton 詳定義;
        private ToolStripButton ウィザ;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip5;

        /// <summary>
        /// Order matters here: InitializeComponent creates toolStrip5 and subscribes to Load before
        /// the bar is hidden and docked.
        /// </summary>
        public OperationsBar5()
        {
            InitializeComponent();
            this.Dock = DockStyle.Top;
            this.Visible = false;
            this.TabStop = false;
        }

        /// <summary>
        /// Each internal event is raised only by its handler below, with this bar as sender.
        /// </summary>
        internal event 操作ハンドラ 項目一覧要求;
        internal event 操作ハンドラ 詳細定義要求;
        internal event 操作ハンドラ ウィザード要求;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup happens only when disposing is true. base.Dispose runs regardless
            // and releases toolStrip5.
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
        /// The buttons share the usual setup: image only, Magenta transparent, 23 by 22. 詳定義 shows
        /// "パネル編集" as its tooltip although its event is 詳細定義要求.
        /// </summary>
        private void OperationsBar_Load(object sender, EventArgs e)
        {
            項目一 = new ToolStripButton();
            項目一.DisplayStyle = ToolStripItemDisplayStyle.Image;
            項目一.Image = 画像保管.項目一覧;
            項目一.ImageTransparentColor = System.Drawing.Color.Magenta;
            項目一.Size = new System.Drawing.Size(23, 22);
            項目一.ToolTipText = "項目一覧";
            項目一.Text = "項目一覧";
            項目一.Click += new System.EventHandler(this.項目一_ボタン);

            詳定義 = new ToolStripButton();
            詳定義.DisplayStyle = ToolStripItemDisplayStyle.Image;
            詳定義.Image = 画像保管.詳細定義;
            詳定義.ImageTransparentColor = System.Drawing.Color.Magenta;
            詳定義.Size = new System.Drawing.Size(23, 22);
            詳定義.ToolTipText = "パネル編集";
            詳定義.Text = "パネル編集";
            詳定義.Click += new System.EventHandler(this.詳定義_ボタン);
            
            ウィザ = new ToolStripButton();
            ウィザ.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ウィザ.Image = 画像保管.ウィザード;
            ウィザ.ImageTransparentColor = System.Drawing.Color.Magenta;
            ウィザ.Size = new System.Drawing.Size(23, 22);
            ウィザ.ToolTipText = "ウィザード";
            ウィザ.Text = "ウィザード";
            ウィザ.Click += new System.EventHandler(this.ウィザ_ボタン);

            // The strip begins with a separator, so its first item is a separator placed before
            // 項目一.
            toolStrip5.Items.AddRange(new ToolStripItem[] {
                new ToolStripSeparator(), 項目一, 詳定義, ウィザ});
        }

        // 各ボタンのクリックを、対応する要求イベントとして通知します。購読者がいなければ何もしません。
        private void 項目一_ボタン(object sender, EventArgs e)
        {
            // This bar, not the button, is passed as sender.
            if (項目一覧要求 != null)
            {
                項目一覧要求(this, e);
            }
        }
        private void 詳定義_ボタン(object sender, EventArgs e)
        {
            if (詳細定義要求 != null)
            {
                詳細定義要求(this, e);
            }
        }
        private void ウィザ_ボタン(object sender, EventArgs e)
        {
            if (ウィザード要求 != null)
            {
                ウィザード要求(this, e);
            }
        }
    }
}
