/*
 * Lets the user browse, register and delete the numbered pages of a diagram held by the design
 * panel, and choose what the panel draws by frame and by category check boxes. mCurrent tracks
 * which page is shown, and the register, new, delete and next handlers keep it in step with the
 * diagram's Count, refreshing the buttons and window title afterwards. On load the diagram is read
 * from a .ctpdiagram file beside the project's application path, and it is saved when the form
 * closes. Panel events feed a detail text box that collects text only while its check box is on.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Schema;

namespace TalroRix.Contexer
{
  public partial class ProfileDesigner : Form
  {
    private Project mProject;
    /// <summary>
    /// One-based number of the shown page, kept between 0 and the diagram Count; 0 means a new page
    /// that has not been registered yet.
    /// </summary>
    private int mCurrent = 0;
    /// <summary>
    /// Accumulated detail text; null after a clear, so the next message gets no leading line break.
    /// </summary>
    private string mMessage;
    public ProfileDesigner( Project project )
    {
      mProject = project;
      InitializeComponent();
      // InitializeComponent creates mDesignPanel, so it must run before the panel is wired up
      // here.
      mDesignPanel.mProject = project;
      mDesignPanel.DebugMessage += this.mDesignPanel_DebugMessage;
      mDesignPanel.Reloaded += this.mDesignPanel_Reloaded;
    }

    private void ProfileDesigner_Load( object sender, EventArgs e )
    {
      //位置とサイズを復元する
      SettingManager.RestoreObject<Form>( "ProfileDesigner.Region", this );

      // Syncs the check boxes from the panel's flags; the combo box is still empty at this point,
      // so this call sets no combo selection.
      mDesignPanel_UpdateKeyUI();
      mAddComboBoxContent();

      // For example, an application path of C:\work\app.xml gives C:\work\app.ctpdiagram.
      string xmlFile3 = Path.Combine( Path.GetDirectoryName( mProject.AppFullPath ), Path.GetFileNameWithoutExtension( mProject.AppFullPath ) + ".ctpdiagram" );
      mDesignPanel.mDiagram.Load( xmlFile3, mProject );

      // With no stored pages, mCurrent stays 0 and the form opens in new-page mode.
      if( mDesignPanel.mDiagram.Count > 0 ) {
        mCurrent = 1;
        mDesignPanel.mSetCurrentPage( 1 );
      }

      mDesignPanel_UpdateButtonEnablity();
    }

    private void mDesignPanel_UpdateButtonEnablity()
    {
      mNextButton.Enabled = mDesignPanel.mDiagram.Count != 0;
      if( mCurrent == 0 ) {
        mNewButton.Enabled = false;
        mDeleteButton.Enabled = false;
      }
      else {
        mNewButton.Enabled = true;
        mDeleteButton.Enabled = true;
      }
      // The title ends in "新規" for a new page, or in the position, such as "2/5" for page 2 of 5.
      string _ExtraMessage = ( mCurrent == 0 ) ? ( "新規" ) : ( mCurrent + "/" + mDesignPanel.mDiagram.Count );
      this.Text = "プロファイルビューア（試作版）" + _ExtraMessage;
    }

    private void ProfileDesigner_FormClosing( object sender, FormClosingEventArgs e )
    {
      //位置とサイズを保存する
      SettingManager.SaveObject<Form>( "ProfileDesigner.Region", this );

      // Saves without a file name, unlike the save button, which passes a chosen path.
      mDesignPanel.mDiagram.Save();
    }
    private void mRedrawButton_Click( object sender, EventArgs e )
    {
      mDesignPanel.mAfterLoadProcess();
      mDesignPanel.Focus();
      this.Focus();
    }

    private void mDesignPanel_KeyDown( object sender, KeyEventArgs e )
    {
      if( e.KeyCode == Keys.Delete ) {
        // Plain Delete passes true to mChangeBox and Ctrl+Delete passes false; the test is an
        // exact match, so Ctrl+Shift+Delete takes the plain path.
        mDesignPanel.mDeleteSelectedBox();

        // Ctr+Deleteだったら、入れ替える
        if( e.Modifiers == Keys.Control ) {
          mDesignPanel.mChangeBox( false );
        }
        else {
          mDesignPanel.mChangeBox( true );
        }

        mDesignPanel.Invalidate();
      }
      else if( e.KeyCode == Keys.A && e.Modifiers == Keys.Control ) {
        mDesignPanel.mSelectAll();
      }
    }

    // 復元ボタンをクリックしたときの処理
    // 削除した項目をすべて戻す
    private void mShowAllButton_Click( object sender, EventArgs e )
    {
      // The selection is deleted first and then every box is made visible again.
      mDesignPanel.mDeleteSelectedBox();
      mDesignPanel.mSetVisibleAll();
      mDesignPanel.Invalidate();
      mDesignPanel.Focus();
    }

    private void mUndoButton_Click( object sender, EventArgs e )
    {
      mDesignPanel.mRollBack();
      mDesignPanel.Invalidate();
      mDesignPanel.Focus();
    }

    private void mDesignPanel_UpdateKeyUI()
    {
      if( mSheetComboBox.Items.Count > 0 ) {
        // No selected frame maps to item 0, "すべて"; otherwise the item equal to the frame's Id is
        // selected.
        if( mDesignPanel.mSelectedFrame == null ) {
          mSheetComboBox.SelectedIndex = 0;
        }
        else {
          mSheetComboBox.SelectedItem = mDesignPanel.mSelectedFrame.Id;
        }
      }

      mPanelCheckBox.Checked = mDesignPanel.mIsPanel;
      mConnectionContextCheckBox.Checked = mDesignPanel.mIsConnection;
      mLogicContextCheckBox.Checked = mDesignPanel.mIsLogic;
      mEntityCheckBox.Checked = mDesignPanel.mIsEntity;
      mMessageCheckBox.Checked = mDesignPanel.mIsMessage;
      mDetailTextBox.Visible = mDesignPanel.mIsMessage;
    }

    // すべて表示状態にする
    private void mClearAll()
    {

      // Setting the check boxes in mDesignPanel_UpdateKeyUI raises their CheckedChanged handlers,
      // which write the same flags back and invalidate the panel. mIsMessage is not reset, so the
      // detail box keeps its state.
      mDesignPanel.mSelectedFrame = null;
      mDesignPanel.mIsPanel = true;
      mDesignPanel.mIsConnection = true;
      mDesignPanel.mIsLogic = true;
      mDesignPanel.mIsEntity = true;

      mDesignPanel_UpdateKeyUI();
    }

    //"すべて", "パネル用", "入出力", "作業用", "エンティティ" 
    private void mPanelCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      mDesignPanel.mIsPanel = mPanelCheckBox.Checked;
      mDesignPanel.Invalidate();
    }

    private void mConnectionContextCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      mDesignPanel.mIsConnection = mConnectionContextCheckBox.Checked;
      mDesignPanel.Invalidate();
    }

    private void mLogicContextCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      mDesignPanel.mIsLogic = mLogicContextCheckBox.Checked;
      mDesignPanel.Invalidate();
    }

    private void mEntityCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      mDesignPanel.mIsEntity = mEntityCheckBox.Checked;
      mDesignPanel.Invalidate();
    }

    private void mAddComboBoxContent()
    {
      mSheetComboBox.BeginUpdate();
      mSheetComboBox.Items.Clear();
      mSheetComboBox.Items.Add( "すべて" );
      // Frames that fail IsValid are skipped; item 0 is reserved for "すべて", so every later item is
      // a frame Id.
      foreach( Frame _Sheet in mProject.FrameList ) {
        if( _Sheet.IsValid() == false ) {
          continue;
        }

        mSheetComboBox.Items.Add( _Sheet.Id );
      }
      mSheetComboBox.EndUpdate();
    }

    // 次へボタンを押したときの処理
    // 次のフレームを表示する
    // フレームを一周したらすべてを再表示する
    private void mNextButton_Click( object sender, EventArgs e )
    {
      if( mDesignPanel.mDiagram.Count == 0 ) {
        return;
      }
      // Wraps to the first page: with Count 3, page 3 goes to 1; from a new page (0) it goes to 1.
      mCurrent++;
      if( mCurrent > mDesignPanel.mDiagram.Count ) {
        mCurrent = 1;
      }
      mDesignPanel.mSetCurrentPage( mCurrent );
      mDesignPanel.Invalidate();
      mDesignPanel_UpdateButtonEnablity();
      // Changing page resets the frame and category filters to show everything.
      mClearAll();
    }

    // コンボボックスを選択したときの処理
    // 「すべて」を選んだら、すべてを再表示する（チェックボックスの状態を維持）
    // フレームキーを選んだら、チェック状態を常に維持しつつ、そのフレームのみ表示する
    private void mSheetComboBox_SelectedIndexChanged( object sender, EventArgs e )
    {
      if( mSheetComboBox.SelectedIndex == 0 ) {
        mDesignPanel.mSelectedFrame = null;
      }
      else {
        // Items after the first are frame Id strings, so the cast holds and the frame is looked up
        // by Id.
        mDesignPanel.mSelectedFrame = mProject.GetFrame( (string)mSheetComboBox.SelectedItem );
      }
      mDesignPanel.Invalidate();
    }

    // テキストを表示する
    private void mMessageCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      mDesignPanel.mIsMessage = mMessageCheckBox.Checked;
      mDetailTextBox.Visible = mDesignPanel.mIsMessage;
    }

    // テキストを追加する
    private void mDesignPanel_AddMessage( string vMessage )
    {
      // While the detail box is off, messages are dropped rather than stored for later.
      if( mDesignPanel.mIsMessage == false ) {
        return;
      }

      if( mMessage != null ) {
        mMessage += "\r\n";
      }

      mMessage += vMessage;
      mDetailTextBox.Text = mMessage;
    }

    // テキストをクリアする
    private void mDesignPanel_ClearMessage()
    {
      if( mDesignPanel.mIsMessage == false ) {
        return;
      }

      mMessage = null;
      mDetailTextBox.Text = mMessage;
    }

    // リロード
    private void mDesignPanel_Reloaded( object sender, EventArgs e )
    {
      mDesignPanel_ClearMessage();
    }

    // メッセージを追加する
    private void mDesignPanel_DebugMessage( object sender, DesignPanel.DsArgs e )
    {
      mDesignPanel_AddMessage( e.mMessage );
    }

    // 登録する
    private void mRegisterButton_Click( object sender, EventArgs e )
    {
      // For a new page the Count grows first and becomes the page number: with Count 4 the new
      // page is 5.
      if( mCurrent == 0 ) {
        mDesignPanel.mDiagram.Count = mDesignPanel.mDiagram.Count + 1;
        mCurrent = mDesignPanel.mDiagram.Count;
        mDesignPanel.mRegister( mDesignPanel.mDiagram.Count );
      }
      else {
        // An existing page is first passed to mReregister at its own number, then mRegister is
        // called with the Count.
        mDesignPanel.mReregister( mCurrent );
        mDesignPanel.mRegister( mDesignPanel.mDiagram.Count );
      }

      mDesignPanel_UpdateButtonEnablity();
    }

    // 新規作成
    private void mNewButton_Click( object sender, EventArgs e )
    {
      mCurrent = 0;
      mDesignPanel_UpdateButtonEnablity();
    }

    // 削除
    private void mDeleteButton_Click( object sender, EventArgs e )
    {
      // Nothing to delete in new-page mode or on an empty diagram.
      if( mDesignPanel.mDiagram.Count == 0 || mCurrent == 0 ) {
        return;
      }
      mDesignPanel.mReregister( mCurrent );
      mDesignPanel.mUnregister( mCurrent );
      // If the last page was deleted, the view moves to page 1: with Count 3 and page 3, Count
      // becomes 2 and mCurrent becomes 1. Deleting the only page returns to new-page mode.
      mDesignPanel.mDiagram.Count--;
      if( mDesignPanel.mDiagram.Count == 0 ) {
        mCurrent = 0;
      }
      else if( mCurrent > mDesignPanel.mDiagram.Count ) {
        mCurrent = 1;
      }
      mDesignPanel.mSetCurrentPage( mCurrent );
      mDesignPanel.Invalidate();
      mDesignPanel_UpdateButtonEnablity();
      mClearAll();
    }

    private void button1_Click( object sender, EventArgs e )
    {
      // Adds four connection steps in turn: RIGHT, 10, BOTTOM, 10.
      mDesignPanel.mAddConnection( DesignPanel.InputBin.RIGHT );
      mDesignPanel.mAddConnection( 10 );
      mDesignPanel.mAddConnection( DesignPanel.InputBin.BOTTOM );
      mDesignPanel.mAddConnection( 10 );

      mDesignPanel.Invalidate();
    }

    private void mSaveButton_Click( object sender, EventArgs e )
    {
      SaveFileDialog _SaveFileDialog = new SaveFileDialog();
      if( _SaveFileDialog.ShowDialog() == DialogResult.OK ) {
        // ファイルが選択されていなかったらそのまま帰る
        if( String.IsNullOrEmpty( _SaveFileDialog.FileName ) ) {
          return;
        }
        // 保存する処理
        mDesignPanel.mDiagram.Save( _SaveFileDialog.FileName );
      }
    }

  }
}
