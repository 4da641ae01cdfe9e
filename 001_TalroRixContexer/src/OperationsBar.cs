/*
 * Hosts one tool strip of seventeen image buttons and turns each button click into its own
 * internal event, so code holding the bar subscribes to events rather than to the buttons. The
 * constructor runs InitializeComponent, which creates an empty toolStrip5 and hooks
 * OperationsBar_Load. The buttons are created, wired and placed on the strip only when Load fires.
 * Whether コスト, エンテ and 区分リ are placed depends on what MainForm.HasLicenseAtLeast returns at that
 * moment. Each private click handler only forwards to one event, so the bar keeps no state beyond
 * the button references.
 */
using System;
using System.Windows.Forms;
using 画像保管 = TalroRix.Contexer.Properties.Resources;

namespace TalroRix.Contexer
{
    public partial class OperationsBar : UserControl
    {
        /// <summary>
        /// Each button field is null from construction until OperationsBar_Load assigns it, so
        /// anything that reads these fields before Load fires sees null.
        /// </summary>
        private ToolStripButton 読込;
        private ToolStripButton 書出;
        private ToolStripButton シ再;
        private ToolStripButton デ構;
        private ToolStripButton コスト;
        private ToolStripButton エンテ;
        private ToolStripButton 区分リ;
        private ToolStripButton シ_ト;
        private ToolStripButton コマンド;
        private ToolStripButton メニュー;
        private ToolStripButton ナビゲ;
        private ToolStripButton 項目一;
        private ToolStripButton 詳定義;
        private ToolStripButton ウィザ;
        private ToolStripButton 連携限;
        private ToolStripButton 連携補;
        private ToolStripButton 連携転;

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The only child control. InitializeComponent adds it to Controls, which is what lets
        /// base.Dispose release it along with this control.
        /// </summary>
        private System.Windows.Forms.ToolStrip toolStrip5;

        /// <summary>
        /// InitializeComponent has to run first because it creates toolStrip5 and hooks
        /// OperationsBar_Load, and the button setup in Load depends on both.
        /// </summary>
        public OperationsBar()
        {
            InitializeComponent();
            this.Dock = DockStyle.Top;
            // The bar starts hidden, so it shows only after its host sets Visible to true. TabStop
            // false keeps Tab from stopping on the bar itself.
            this.Visible = false;
            this.TabStop = false;
        }

        /// <summary>
        /// There is one event per button, and each is raised by exactly one click handler below.
        /// Because they are internal, only code in this assembly can subscribe. 操作ハンドラ is invoked
        /// with a sender and the EventArgs, matching how the handlers call it.
        /// </summary>
        internal event 操作ハンドラ 読込要求;
        internal event 操作ハンドラ 書出要求;
        internal event 操作ハンドラ シート再描画要求;
        internal event 操作ハンドラ データ再構築要求;
        internal event 操作ハンドラ コンテキスト要求;
        internal event 操作ハンドラ エンティティ要求;
        internal event 操作ハンドラ 区分リスト要求;
        internal event 操作ハンドラ シート要求;
        internal event 操作ハンドラ コマンド要求;
        internal event 操作ハンドラ メニュー要求;
        internal event 操作ハンドラ ナビゲーション要求;
        internal event 操作ハンドラ 項目一覧要求;
        internal event 操作ハンドラ 詳細定義要求;
        internal event 操作ハンドラ ウィザード要求;
        internal event 操作ハンドラ 連携限定要求;
        internal event 操作ハンドラ 連携補助要求;
        internal event 操作ハンドラ 連携転記要求;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // disposing is true only on an explicit Dispose call. On the finalizer path (false),
            // managed objects such as components are left alone.
            if (disposing && (components != null))
            {
               components.Dispose();
            }
            // This runs in both cases, and the base Control disposal releases child controls,
            // toolStrip5 among them.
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
        /// Button creation lives in the Load handler rather than the constructor, so the license
        /// check below reads MainForm.HasLicenseAtLeast when Load fires. All seventeen buttons
        /// share one setup: image-only display, Magenta as the transparent key, a 23 by 22 size,
        /// and matching ToolTipText and Text. With DisplayStyle set to Image the Text is not drawn,
        /// and the tooltip shows ToolTipText on hover.
        /// </summary>
        private void OperationsBar_Load(object sender, EventArgs e)
        {
            読込 = new ToolStripButton();
            読込.DisplayStyle = ToolStripItemDisplayStyle.Image;
            読込.Image = 画像保管.読込み;
            // Pixels of exactly Magenta in the resource image are painted transparent, and every
            // button uses the same key.
            読込.ImageTransparentColor = System.Drawing.Color.Magenta;
            読込.Size = new System.Drawing.Size(23, 22);
            読込.ToolTipText = "読み込み";
            読込.Text = "読み込み";
            // Each Click goes to a private handler that re-raises it as the matching event.
            // Handler names do not always follow field names: 書出 is wired to 書出し_ボタン and シ_ト to
            // シ_ボタン, so trace a button by the handler named here.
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
            // Tooltip and Text are set independently of the image resource and the event, so
            // changing the label here changes nothing else. デ構 and 詳定義 carry labels that differ
            // from their resource names.
            デ構.ToolTipText = "全データ表示";
            デ構.Text = "全データ表示";
            デ構.Click += new System.EventHandler(this.デ構_ボタン);

            コスト = new ToolStripButton();
            コスト.DisplayStyle = ToolStripItemDisplayStyle.Image;
            コスト.Image = 画像保管.コンテキスト;
            コスト.ImageTransparentColor = System.Drawing.Color.Magenta;
            コスト.Size = new System.Drawing.Size(23, 22);
            コスト.ToolTipText = "コンテキスト";
            コスト.Text = "コンテキスト";
            // コスト is wired to コスト_ボタン even when the license check later keeps it off the strip. In
            // that case the button is never shown, so no click reaches the handler.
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

            // Items show left to right in the order they are appended, so the sequence of AddRange
            // calls is the layout. Worked count: with the license check true, the strip ends with
            // 17 buttons and 6 separators, 23 items in all; when it is false, it has 14 buttons
            // and 5 separators, 19 items.
            toolStrip5.Items.AddRange(new ToolStripItem[] {
            読込, 書出, new ToolStripSeparator(), シ再, デ構});

            // コスト, エンテ and 区分リ are always created and wired, but they go onto the strip only when
            // MainForm.HasLicenseAtLeast(LicenseLevel.Standard) returns true. It is checked once here, so a later change in its
            // result does not add or remove them.
            if (MainForm.HasLicenseAtLeast(LicenseLevel.Standard))
            {
                toolStrip5.Items.AddRange(new ToolStripItem[] {
                new ToolStripSeparator(), コスト, エンテ, 区分リ});
            }

            // Strip order differs from field order. 項目一 and 詳定義 come first here, then シ_ト through
            // ナビゲ, and ウィザ is placed later on its own.
            toolStrip5.Items.AddRange(new ToolStripItem[] {
            new ToolStripSeparator(), 項目一, 詳定義,
            new ToolStripSeparator(), シ_ト, コマンド, メニュー, ナビゲ
            });

            // ウィザ stands alone between two separators, and the three 連携 buttons close the strip.
            toolStrip5.Items.AddRange(new ToolStripItem[]{ new ToolStripSeparator(),ウィザ,new ToolStripSeparator(),連携限,連携補,連携転} );

        }

        // 各ボタンのクリックを、対応する要求イベントとして通知します。購読者がいなければ何もしません。
        private void 読込_ボタン(object sender, EventArgs e)
        {
            // The ToolStripButton that arrived as sender is dropped. Subscribers receive this
            // OperationsBar as sender, with the click's EventArgs passed through unchanged.
            if (読込要求 != null)
            {
                読込要求(this, e);
            }
        }
        private void 書出し_ボタン(object sender, EventArgs e)
        {
            // Registered for 書出 in Load; raises 書出要求.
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
        private void コスト_ボタン(object sender, EventArgs e)
        {
            // This is reached by a click only when コスト is on the strip, which requires the license
            // check in Load to have returned true. The same holds for the エンテ and 区分リ handlers
            // below.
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
        private void シ_ボタン(object sender, EventArgs e)
        {
            // Registered for シ_ト; raises シート要求.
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
        private void 項目一_ボタン(object sender, EventArgs e)
        {
            if (項目一覧要求 != null)
            {
                項目一覧要求(this, e);
            }
        }
        private void 詳定義_ボタン(object sender, EventArgs e)
        {
            // 詳定義 shows the label "パネル編集", yet its click raises 詳細定義要求.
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
        private void 連携限_ボタン(object sender, EventArgs e)
        {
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
            // 連携転 is the final item on the strip, and its click raises 連携転記要求 with this bar as
            // sender.
            if (連携転記要求 != null)
            {
                連携転記要求(this, e);
            }
        }
    }
}
