/*
 * Presents a hidden, top-docked tool strip of four image buttons, シ_ト, コマンド, メニュー and ナビゲ, and
 * forwards each click as its own internal event. InitializeComponent creates toolStrip5 and hooks
 * OperationsBar_Load, where the buttons are built and appended. The strip holds these four buttons
 * with no separator and no license check.
 */
using System;
using System.Windows.Forms;
using 画像保管 = TalroRix.Contexer.Properties.Resources;

namespace TalroRix.Contexer
{
    public partial class OperationsBar4 : UserControl
    {
        /// <summary>
        /// Each field is null until Load assigns it. In one case the name differs from its handler:
        /// シ_ト is wired to シ_ボタン.
        /// </summary>
        private ToolStripButton シ_ト;
        private ToolStripButton コマンド;
        private ToolStripButton メニュー;
        private ToolStripButton ナビゲ;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip5;

        /// <summary>
        /// InitializeComponent runs first because Load's setup needs toolStrip5. The bar is then
        /// docked to the top and hidden until its host sets Visible to true.
        /// </summary>
        public OperationsBar4()
        {
            InitializeComponent();
            this.Dock = DockStyle.Top;
            this.Visible = false;
            this.TabStop = false;
        }

        /// <summary>
        /// These internal events are raised with this bar as sender, and the four map one-to-one to
        /// the four buttons.
        /// </summary>
        internal event 操作ハンドラ シート要求;
        internal event 操作ハンドラ コマンド要求;
        internal event 操作ハンドラ メニュー要求;
        internal event 操作ハンドラ ナビゲーション要求;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true. base.Dispose always
            // runs and disposes toolStrip5 as a child.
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
        /// Each button is set to image only, with Magenta treated as transparent, a size of 23 by
        /// 22, and tooltip text equal to Text, which is not drawn while DisplayStyle is Image.
        /// </summary>
        private void OperationsBar_Load(object sender, EventArgs e)
        {
            シ_ト = new ToolStripButton();
            シ_ト.DisplayStyle = ToolStripItemDisplayStyle.Image;
            シ_ト.Image = 画像保管.シート;
            シ_ト.ImageTransparentColor = System.Drawing.Color.Magenta;
            シ_ト.Size = new System.Drawing.Size(23, 22);
            シ_ト.ToolTipText = "シート";
            シ_ト.Text = "シート";
            シ_ト.Click += new System.EventHandler(this.シ_ボタン);

            コマンド = new ToolStripButton();
            コマンド.DisplayStyle = ToolStripItemDisplayStyle.Image;
            コマンド.Image = 画像保管.コマンド;
            コマンド.ImageTransparentColor = System.Drawing.Color.Magenta;
            コマンド.Size = new System.Drawing.Size(23, 22);
            コマンド.ToolTipText = "コマンド";
            コマンド.Text = "コマンド";
            コマンド.Click += new System.EventHandler(this.コマンド_ボタン);

            メニュー = new ToolStripButton();
            メニュー.DisplayStyle = ToolStripItemDisplayStyle.Image;
            メニュー.Image = 画像保管.メニュー;
            メニュー.ImageTransparentColor = System.Drawing.Color.Magenta;
            メニュー.Size = new System.Drawing.Size(23, 22);
            メニュー.ToolTipText = "メニュー";
            メニュー.Text = "メニュー";
            メニュー.Click += new System.EventHandler(this.メニュー_ボタン);

            ナビゲ = new ToolStripButton();
            ナビゲ.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ナビゲ.Image = 画像保管.ナビゲーション;
            ナビゲ.ImageTransparentColor = System.Drawing.Color.Magenta;
            ナビゲ.Size = new System.Drawing.Size(23, 22);
            ナビゲ.ToolTipText = "ナビゲーション";
            ナビゲ.Text = "ナビゲーション";
            ナビゲ.Click += new System.EventHandler(this.ナビゲ_ボタン);

            // Unlike the bars that open with a separator, nothing precedes シ_ト, so it is the
            // strip's first item.
            toolStrip5.Items.AddRange(new ToolStripItem[] {
            シ_ト, コマンド, メニュー, ナビゲ
            });

        }

        // 各ボタンのクリックを、対応する要求イベントとして通知します。購読者がいなければ何もしません。
        private void シ_ボタン(object sender, EventArgs e)
        {
            // The clicked ToolStripButton is not passed on. Subscribers receive this bar as sender
            // along with the original EventArgs.
            if (シート要求 != null)
            {
                シート要求(this, e);
            }
        }
        private void コマンド_ボタン(object sender, EventArgs e)
        {
            if (コマンド要求 != null)
            {
                コマンド要求(this, e);
            }
        }
        private void メニュー_ボタン(object sender, EventArgs e)
        {
            if (メニュー要求 != null)
            {
                メニュー要求(this, e);
            }
        }
        private void ナビゲ_ボタン(object sender, EventArgs e)
        {
            if (ナビゲーション要求 != null)
            {
                ナビゲーション要求(this, e);
            }
        }
    }
}
