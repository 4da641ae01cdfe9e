namespace TalroRix.Contexer
{
  partial class ProfileDesigner
  {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.FlowLayoutPanel mFlowLayoutPanel;
    private DesignPanel mDesignPanel;
    private System.Windows.Forms.Button mUndoButton;
    private System.Windows.Forms.Button mRedrawButton;
    private System.Windows.Forms.Button mShowAllButton;
    private System.Windows.Forms.CheckBox mPanelCheckBox;
    private System.Windows.Forms.CheckBox mConnectionContextCheckBox;
    private System.Windows.Forms.CheckBox mLogicContextCheckBox;
    private System.Windows.Forms.CheckBox mEntityCheckBox;
    private System.Windows.Forms.ComboBox mSheetComboBox;
    private System.Windows.Forms.Button mDeleteButton;
    private System.Windows.Forms.Button mNextButton;
    private System.Windows.Forms.Button mRegisterButton;
    private System.Windows.Forms.Button mNewButton;
    private System.Windows.Forms.CheckBox mMessageCheckBox;
    private System.Windows.Forms.TextBox mDetailTextBox;
    private System.Windows.Forms.Button mTestButton;
    private System.Windows.Forms.Button mSaveButton;

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ProfileDesigner ) );
      this.mFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.mRegisterButton = new System.Windows.Forms.Button();
      this.mNewButton = new System.Windows.Forms.Button();
      this.mDeleteButton = new System.Windows.Forms.Button();
      this.mNextButton = new System.Windows.Forms.Button();
      this.mRedrawButton = new System.Windows.Forms.Button();
      this.mShowAllButton = new System.Windows.Forms.Button();
      this.mSheetComboBox = new System.Windows.Forms.ComboBox();
      this.mPanelCheckBox = new System.Windows.Forms.CheckBox();
      this.mConnectionContextCheckBox = new System.Windows.Forms.CheckBox();
      this.mLogicContextCheckBox = new System.Windows.Forms.CheckBox();
      this.mEntityCheckBox = new System.Windows.Forms.CheckBox();
      this.mMessageCheckBox = new System.Windows.Forms.CheckBox();
      this.mUndoButton = new System.Windows.Forms.Button();
      this.mTestButton = new System.Windows.Forms.Button();
      this.mSaveButton = new System.Windows.Forms.Button();
      this.mDetailTextBox = new System.Windows.Forms.TextBox();
      this.mDesignPanel = new DesignPanel();
      this.mFlowLayoutPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // mFlowLayoutPanel
      // 
      this.mFlowLayoutPanel.Controls.Add( this.mRegisterButton );
      this.mFlowLayoutPanel.Controls.Add( this.mNewButton );
      this.mFlowLayoutPanel.Controls.Add( this.mDeleteButton );
      this.mFlowLayoutPanel.Controls.Add( this.mNextButton );
      this.mFlowLayoutPanel.Controls.Add( this.mRedrawButton );
      this.mFlowLayoutPanel.Controls.Add( this.mShowAllButton );
      this.mFlowLayoutPanel.Controls.Add( this.mSheetComboBox );
      this.mFlowLayoutPanel.Controls.Add( this.mPanelCheckBox );
      this.mFlowLayoutPanel.Controls.Add( this.mConnectionContextCheckBox );
      this.mFlowLayoutPanel.Controls.Add( this.mLogicContextCheckBox );
      this.mFlowLayoutPanel.Controls.Add( this.mEntityCheckBox );
      this.mFlowLayoutPanel.Controls.Add( this.mMessageCheckBox );
      this.mFlowLayoutPanel.Controls.Add( this.mUndoButton );
      this.mFlowLayoutPanel.Controls.Add( this.mTestButton );
      this.mFlowLayoutPanel.Controls.Add( this.mSaveButton );
      this.mFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.mFlowLayoutPanel.Location = new System.Drawing.Point( 0, 0 );
      this.mFlowLayoutPanel.Name = "flowLayoutPanel1";
      this.mFlowLayoutPanel.Size = new System.Drawing.Size( 1020, 29 );
      this.mFlowLayoutPanel.TabIndex = 2;
      // 
      // mRegisterButton
      // 
      this.mRegisterButton.Location = new System.Drawing.Point( 3, 3 );
      this.mRegisterButton.Name = "registerButton";
      this.mRegisterButton.Size = new System.Drawing.Size( 75, 23 );
      this.mRegisterButton.TabIndex = 0;
      this.mRegisterButton.Text = "登録";
      this.mRegisterButton.UseVisualStyleBackColor = true;
      this.mRegisterButton.Click += new System.EventHandler( this.mRegisterButton_Click );
      // 
      // mNewButton
      // 
      this.mNewButton.Location = new System.Drawing.Point( 84, 3 );
      this.mNewButton.Name = "newButton";
      this.mNewButton.Size = new System.Drawing.Size( 60, 23 );
      this.mNewButton.TabIndex = 1;
      this.mNewButton.Text = "新規";
      this.mNewButton.UseVisualStyleBackColor = true;
      this.mNewButton.Click += new System.EventHandler( this.mNewButton_Click );
      // 
      // mDeleteButton
      // 
      this.mDeleteButton.Location = new System.Drawing.Point( 150, 3 );
      this.mDeleteButton.Name = "deleteButton";
      this.mDeleteButton.Size = new System.Drawing.Size( 60, 23 );
      this.mDeleteButton.TabIndex = 2;
      this.mDeleteButton.Text = "削除";
      this.mDeleteButton.UseVisualStyleBackColor = true;
      this.mDeleteButton.Click += new System.EventHandler( this.mDeleteButton_Click );
      // 
      // mNextButton
      // 
      this.mNextButton.Location = new System.Drawing.Point( 216, 3 );
      this.mNextButton.Name = "nextButton";
      this.mNextButton.Size = new System.Drawing.Size( 60, 23 );
      this.mNextButton.TabIndex = 3;
      this.mNextButton.Text = "次へ";
      this.mNextButton.UseVisualStyleBackColor = true;
      this.mNextButton.Click += new System.EventHandler( this.mNextButton_Click );
      // 
      // mRedrawButton
      // 
      this.mRedrawButton.Location = new System.Drawing.Point( 282, 3 );
      this.mRedrawButton.Name = "redrawButton";
      this.mRedrawButton.Size = new System.Drawing.Size( 60, 23 );
      this.mRedrawButton.TabIndex = 4;
      this.mRedrawButton.TabStop = false;
      this.mRedrawButton.Text = "再配置";
      this.mRedrawButton.UseVisualStyleBackColor = true;
      this.mRedrawButton.Click += new System.EventHandler( this.mRedrawButton_Click );
      // 
      // mShowAllButton
      // 
      this.mShowAllButton.Location = new System.Drawing.Point( 348, 3 );
      this.mShowAllButton.Name = "showAllButton";
      this.mShowAllButton.Size = new System.Drawing.Size( 60, 23 );
      this.mShowAllButton.TabIndex = 5;
      this.mShowAllButton.TabStop = false;
      this.mShowAllButton.Text = "復元";
      this.mShowAllButton.UseVisualStyleBackColor = true;
      this.mShowAllButton.Click += new System.EventHandler( this.mShowAllButton_Click );
      // 
      // mSheetComboBox
      // 
      this.mSheetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.mSheetComboBox.FormattingEnabled = true;
      this.mSheetComboBox.Location = new System.Drawing.Point( 414, 5 );
      this.mSheetComboBox.Margin = new System.Windows.Forms.Padding( 3, 5, 3, 3 );
      this.mSheetComboBox.Name = "sheetComboBox";
      this.mSheetComboBox.Size = new System.Drawing.Size( 121, 20 );
      this.mSheetComboBox.TabIndex = 6;
      this.mSheetComboBox.SelectedIndexChanged += new System.EventHandler( this.mSheetComboBox_SelectedIndexChanged );
      // 
      // mPanelCheckBox
      // 
      this.mPanelCheckBox.AutoSize = true;
      this.mPanelCheckBox.Location = new System.Drawing.Point( 541, 7 );
      this.mPanelCheckBox.Margin = new System.Windows.Forms.Padding( 3, 7, 3, 3 );
      this.mPanelCheckBox.Name = "PanelCheckBox";
      this.mPanelCheckBox.Size = new System.Drawing.Size( 66, 16 );
      this.mPanelCheckBox.TabIndex = 7;
      this.mPanelCheckBox.Text = "パネル用";
      this.mPanelCheckBox.UseVisualStyleBackColor = true;
      this.mPanelCheckBox.CheckedChanged += new System.EventHandler( this.mPanelCheckBox_CheckedChanged );
      // 
      // mConnectionContextCheckBox
      // 
      this.mConnectionContextCheckBox.AutoSize = true;
      this.mConnectionContextCheckBox.Location = new System.Drawing.Point( 613, 7 );
      this.mConnectionContextCheckBox.Margin = new System.Windows.Forms.Padding( 3, 7, 3, 3 );
      this.mConnectionContextCheckBox.Name = "connectionContextCheckBox";
      this.mConnectionContextCheckBox.Size = new System.Drawing.Size( 72, 16 );
      this.mConnectionContextCheckBox.TabIndex = 8;
      this.mConnectionContextCheckBox.Text = "入出力用";
      this.mConnectionContextCheckBox.UseVisualStyleBackColor = true;
      this.mConnectionContextCheckBox.CheckedChanged += new System.EventHandler( this.mConnectionContextCheckBox_CheckedChanged );
      // 
      // mLogicContextCheckBox
      // 
      this.mLogicContextCheckBox.AutoSize = true;
      this.mLogicContextCheckBox.Location = new System.Drawing.Point( 691, 7 );
      this.mLogicContextCheckBox.Margin = new System.Windows.Forms.Padding( 3, 7, 3, 3 );
      this.mLogicContextCheckBox.Name = "logicContextCheckBox";
      this.mLogicContextCheckBox.Size = new System.Drawing.Size( 60, 16 );
      this.mLogicContextCheckBox.TabIndex = 9;
      this.mLogicContextCheckBox.Text = "作業用";
      this.mLogicContextCheckBox.UseVisualStyleBackColor = true;
      this.mLogicContextCheckBox.CheckedChanged += new System.EventHandler( this.mLogicContextCheckBox_CheckedChanged );
      // 
      // mEntityCheckBox
      // 
      this.mEntityCheckBox.AutoSize = true;
      this.mEntityCheckBox.Location = new System.Drawing.Point( 757, 7 );
      this.mEntityCheckBox.Margin = new System.Windows.Forms.Padding( 3, 7, 3, 3 );
      this.mEntityCheckBox.Name = "entityCheckBox";
      this.mEntityCheckBox.Size = new System.Drawing.Size( 74, 16 );
      this.mEntityCheckBox.TabIndex = 10;
      this.mEntityCheckBox.Text = "エンティティ";
      this.mEntityCheckBox.UseVisualStyleBackColor = true;
      this.mEntityCheckBox.CheckedChanged += new System.EventHandler( this.mEntityCheckBox_CheckedChanged );
      // 
      // mMessageCheckBox
      // 
      this.mMessageCheckBox.AutoSize = true;
      this.mMessageCheckBox.Location = new System.Drawing.Point( 837, 7 );
      this.mMessageCheckBox.Margin = new System.Windows.Forms.Padding( 3, 7, 3, 3 );
      this.mMessageCheckBox.Name = "messageCheckBox";
      this.mMessageCheckBox.Size = new System.Drawing.Size( 72, 16 );
      this.mMessageCheckBox.TabIndex = 11;
      this.mMessageCheckBox.Text = "詳細表示";
      this.mMessageCheckBox.UseVisualStyleBackColor = true;
      this.mMessageCheckBox.CheckedChanged += new System.EventHandler( this.mMessageCheckBox_CheckedChanged );
      // 
      // mUndoButton
      // 
      this.mUndoButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
      this.mUndoButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.mUndoButton.Image = global::TalroRix.Contexer.Properties.Resources.Edit_UndoHS;
      this.mUndoButton.Location = new System.Drawing.Point( 915, 3 );
      this.mUndoButton.Name = "undoButton";
      this.mUndoButton.Size = new System.Drawing.Size( 24, 23 );
      this.mUndoButton.TabIndex = 12;
      this.mUndoButton.TabStop = false;
      this.mUndoButton.UseVisualStyleBackColor = true;
      this.mUndoButton.Click += new System.EventHandler( this.mUndoButton_Click );
      // 
      // mTestButton
      // 
      this.mTestButton.Location = new System.Drawing.Point( 945, 3 );
      this.mTestButton.Name = "button1";
      this.mTestButton.Size = new System.Drawing.Size( 39, 23 );
      this.mTestButton.TabIndex = 13;
      this.mTestButton.Text = "test";
      this.mTestButton.UseVisualStyleBackColor = true;
      this.mTestButton.Click += new System.EventHandler( this.button1_Click );
      // 
      // mSaveButton
      // 
      this.mSaveButton.Location = new System.Drawing.Point( 3, 32 );
      this.mSaveButton.Name = "saveButton";
      this.mSaveButton.Size = new System.Drawing.Size( 46, 23 );
      this.mSaveButton.TabIndex = 14;
      this.mSaveButton.Text = "保存";
      this.mSaveButton.UseVisualStyleBackColor = true;
      this.mSaveButton.Click += new System.EventHandler( this.mSaveButton_Click );
      // 
      // mDetailTextBox
      // 
      this.mDetailTextBox.Dock = System.Windows.Forms.DockStyle.Right;
      this.mDetailTextBox.Location = new System.Drawing.Point( 820, 29 );
      this.mDetailTextBox.Multiline = true;
      this.mDetailTextBox.Name = "detailTextBox";
      this.mDetailTextBox.Size = new System.Drawing.Size( 200, 519 );
      this.mDetailTextBox.TabIndex = 1;
      // 
      // mDesignPanel
      // 
      this.mDesignPanel.AutoScroll = true;
      this.mDesignPanel.BackColor = System.Drawing.SystemColors.Window;
      this.mDesignPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mDesignPanel.Location = new System.Drawing.Point( 0, 29 );
      this.mDesignPanel.Name = "designPanel";
      this.mDesignPanel.Size = new System.Drawing.Size( 820, 519 );
      this.mDesignPanel.TabIndex = 0;
      // 
      // ProfileDesigner
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size( 1020, 548 );
      this.Controls.Add( this.mDesignPanel );
      this.Controls.Add( this.mDetailTextBox );
      this.Controls.Add( this.mFlowLayoutPanel );
      this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
      this.KeyPreview = true;
      this.Name = "ProfileDesigner";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "プロファイルビューア（試作版）";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.ProfileDesigner_FormClosing );
      this.Load += new System.EventHandler( this.ProfileDesigner_Load );
      this.KeyDown += new System.Windows.Forms.KeyEventHandler( this.mDesignPanel_KeyDown );
      this.mFlowLayoutPanel.ResumeLayout( false );
      this.mFlowLayoutPanel.PerformLayout();
      this.ResumeLayout( false );
      this.PerformLayout();
    }
  }
}
