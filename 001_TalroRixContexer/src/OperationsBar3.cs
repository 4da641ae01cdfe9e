/*
 * Provides a hidden, top-docked tool strip for three image buttons, コスト, エンテ and 区分リ, whose clicks
 * are re-raised as コンテキスト要求, エンティティ要求 and 区分リスト要求. The buttons are built in OperationsBar_Load,
 * which InitializeComponent hooks, and are placed on the strip only when the license check there
 * passes. With the check true, the strip has four items: a leading separator, then the three
 * buttons. With it false, the strip has none.
 */
using System;
using System.Windows.Forms;
using 画像保管 = TalroRix.Contexer.Properties.Resources;

namespace TalroRix.Contexer
{
    public partial class OperationsBar3 : UserControl
    {
        /// <summary>
        /// These are assigned in OperationsBar_Load whatever the license result, so they are
        /// non-null after Load even when the strip is empty.
        /// </summary>
        private ToolStripButton コスト;
        private ToolStripButton エンテ;
        private ToolStripButton 区分リ;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip5;

        /// <summary>
        /// toolStrip5 must exist before Load runs, hence InitializeComponent first. The bar starts
        /// hidden and is skipped by Tab.
        /// </summary>
        public OperationsBar3()
        {
            InitializeComponent();
            this.Dock = DockStyle.Top;
            this.Visible = false;
            this.TabStop = false;
        }

        /// <summary>
        /// These are raised only by the handlers below, each with this bar as sender. A subscriber
        /// can attach before Load, since the events do not depend on the buttons existing.
        /// </summary>
        internal event 操作ハンドラ コンテキスト要求;
        internal event 操作ハンドラ エンティティ要求;
        internal event 操作ハンドラ 区分リスト要求;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose. base.Dispose releases
            // toolStrip5 in either case.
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
        /// This runs when Load fires. Each button gets the shared setup (image only, Magenta key,
        /// 23 by 22) and a Click handler before the license check decides whether the buttons are
        /// placed.
        /// </summary>
        private void OperationsBar_Load(object sender, EventArgs e)
        {

            コスト = new ToolStripButton();
            コスト.DisplayStyle = ToolStripItemDisplayStyle.Image;
            コスト.Image = 画像保管.コンテキスト;
            コスト.ImageTransparentColor = System.Drawing.Color.Magenta;
            コスト.Size = new System.Drawing.Size(23, 22);
            コスト.ToolTipText = "コンテキスト";
            コスト.Text = "コンテキスト";
            コスト.Click += new System.EventHandler(this.コスト_ボタン);

            エンテ = new ToolStripButton();
            エンテ.DisplayStyle = ToolStripItemDisplayStyle.Image;
            エンテ.Image = 画像保管.エンティティ;
            エンテ.ImageTransparentColor = System.Drawing.Color.Magenta;
            エンテ.Size = new System.Drawing.Size(23, 22);
            エンテ.ToolTipText = "エンティティ";
            エンテ.Text = "エンティティ";
            エンテ.Click += new System.EventHandler(this.エンテ_ボタン);

            区分リ = new ToolStripButton();
            区分リ.DisplayStyle = ToolStripItemDisplayStyle.Image;
            区分リ.Image = 画像保管.区分リスト;
            区分リ.ImageTransparentColor = System.Drawing.Color.Magenta;
            区分リ.Size = new System.Drawing.Size(23, 22);
            区分リ.ToolTipText = "区分リスト";
            区分リ.Text = "区分リスト";
            区分リ.Click += new System.EventHandler(this.区分リ_ボタン);

            // When MainForm.HasLicenseAtLeast(LicenseLevel.Standard) is false, nothing is added and the strip stays empty. The
            // result is read once, so a later change does not show the buttons.
            if (MainForm.HasLicenseAtLeast(LicenseLevel.Standard))
            {
                toolStrip5.Items.AddRange(new ToolStripItem[] {
                    new ToolStripSeparator(), コスト, エンテ, 区分リ});
            }
        }

        // 各ボタンのクリックを、対応する要求イベントとして通知します。購読者がいなければ何もしません。
        private void コスト_ボタン(object sender, EventArgs e)
        {
            // This cannot be reached by a click while the strip is empty, because コスト is then not
            // displayed.
            if (コンテキスト要求 != null)
            {
                コンテキスト要求(this, e);
            }
        }
        private void エンテ_ボタン(object sender, EventArgs e)
        {
            if (エンティティ要求 != null)
            {
                エンティティ要求(this, e);
            }
        }
        private void 区分リ_ボタン(object sender, EventArgs e)
        {
            if (区分リスト要求 != null)
            {
                区分リスト要求(this, e);
            }
        }
    }
}
