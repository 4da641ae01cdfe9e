/*
 * Edits a relation's key correspondences in a dialog with three rows. Each row pairs a
 * home-context property with an away-context property or typed text, plus a condition operator.
 * The constructor builds the controls, groups each column's combo boxes into lists indexed by row,
 * and fills them from the relation. Register rebuilds the relation's correspondence list from the
 * rows. Auto only preselects rows and writes nothing until Register is clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer {

 public class RelationKeyReverseForm : Form {

  private Context.Relation relation;
  private IContainer components;
  private GroupBox outerGroupBox;
  private ComboBox outerKey3ComboBox;
  private ComboBox outerKey2ComboBox;
  private ComboBox outerKey1ComboBox;
  private GroupBox baseGroupBox;
  private ComboBox baseKey3ComboBox;
  private ComboBox baseKey1ComboBox;
  private ComboBox baseKey2ComboBox;
  private Button registerButton;
  private ComboBox type3ComboBox;
  private ComboBox type2ComboBox;
  private ComboBox type1ComboBox;
  private FlowLayoutPanel flowLayoutPanel1;
  private Button autoButton;
  /// <summary>
  /// The same index in all three lists addresses one row, i.e. one correspondence.
  /// </summary>
  private List<ComboBox> baseKeyComboBoxes = new List<ComboBox>();
  private List<ComboBox> outerKeyComboBoxes = new List<ComboBox>();
  private List<ComboBox> typeComboBoxes = new List<ComboBox>();
  /// <summary>
  /// keyCount bounds the rows filled and read; autoKeyCount caps how many rows Auto fills.
  /// </summary>
  private int keyCount = 3;
  private int autoKeyCount = 3;

  public RelationKeyReverseForm(Context.Relation relation) {
   this.relation = relation;
   InitializeComponent();
   // This runs after InitializeComponent, because the boxes are null before it. The Add order sets
   // the row order, so row 0 is the key 1 box of each column.
   baseKeyComboBoxes.Add(baseKey1ComboBox);
   baseKeyComboBoxes.Add(baseKey2ComboBox);
   baseKeyComboBoxes.Add(baseKey3ComboBox);
   outerKeyComboBoxes.Add(outerKey1ComboBox);
   outerKeyComboBoxes.Add(outerKey2ComboBox);
   outerKeyComboBoxes.Add(outerKey3ComboBox);
   typeComboBoxes.Add(type1ComboBox);
   typeComboBoxes.Add(type2ComboBox);
   typeComboBoxes.Add(type3ComboBox);
   LoadCorrespondences();
  }

  private void LoadCorrespondences() {
   // With either context missing, the boxes stay empty and no correspondence is shown.
   if (relation.HomeContext == null || relation.AwayContext == null) {
    return;
   }
   for (int d = 0; d < keyCount; d++) {
    baseKeyComboBoxes[d].Items.Clear();
    outerKeyComboBoxes[d].Items.Clear();
    typeComboBoxes[d].Items.Clear();
    // The leading empty entry lets a row be cleared, and Register skips any row whose base
    // selection or away text is empty.
    baseKeyComboBoxes[d].Items.Add("");
    outerKeyComboBoxes[d].Items.Add("");
    typeComboBoxes[d].Items.AddRange(FilterCondition.ConditionTypeList);
   }
   foreach (Context.Property context in relation.HomeContext.PropertyList) {
    for (int i = 0; i < keyCount; i++) {
     baseKeyComboBoxes[i].Items.Add(context.Id);
    }
   }
   foreach (Context.Property context2 in relation.AwayContext.PropertyList) {
    for (int j = 0; j < keyCount; j++) {
     outerKeyComboBoxes[j].Items.Add(context2.Id);
    }
   }
   // Correspondence k is shown in row k. Setting SelectedItem by Id selects only when that Id is
   // among the loaded items.
   for (int k = 0; k < relation.KeyCorrespondences.Count; k++) {
    Context.Relation.Correspondence correspondence = relation.KeyCorrespondences[k];
    if (correspondence.Home != null) {
     baseKeyComboBoxes[k].SelectedItem = correspondence.Home.Id;
    }
    if (correspondence.Away != null) {
     outerKeyComboBoxes[k].SelectedItem = correspondence.Away.Id;
    } else if (correspondence.ValueExpr != null) {
     outerKeyComboBoxes[k].Text = correspondence.ValueExpr;
    }
    typeComboBoxes[k].SelectedItem = FilterCondition.GetConditionOperString(correspondence.OperatorTurned);
   }
  }

  private void RegisterButton_Click(object obj, EventArgs eventArgs_0) {
   // Clearing first means a row left blank drops its earlier correspondence.
   relation.KeyCorrespondences.Clear();
   for (int i = 0; i < keyCount; i++) {
    if (!Model.IsNullOrEmpty(baseKeyComboBoxes[i].SelectedItem) && !Model.IsNullOrEmpty(outerKeyComboBoxes[i].Text)) {
     Context.Relation.Correspondence correspondence = new Context.Relation.Correspondence();
     correspondence.Home = relation.HomeContext.GetProperty((string)baseKeyComboBoxes[i].SelectedItem);
     String text = outerKeyComboBoxes[i].Text;
     // The text is tried as an away property Id, and when none matches it is kept as ValueExpr
     // instead.
     correspondence.Away = relation.AwayContext.GetProperty(text);
     if (correspondence.Away == null) {
      correspondence.ValueExpr = outerKeyComboBoxes[i].Text;
     } else {
      correspondence.ValueExpr = null;
     }
     if (outerKeyComboBoxes[i].SelectedItem != null || typeComboBoxes[i].SelectedItem != null) {
      correspondence.OperatorTurned = FilterCondition.ParseConditionOper((string)typeComboBoxes[i].SelectedItem);
     }
     relation.KeyCorrespondences.Add(correspondence);
    }
   }
  }

  private void AutoButton_Click(object obj, EventArgs eventArgs_0) {
   if (relation.HomeContext == null || relation.AwayContext == null) {
    return;
   }
   int i = 0;
   // Pairs home and away properties with equal Ids in home-list order. With home [A,B,C,D] and
   // away [B,D], row 0 gets B, row 1 gets D, and row 2 keeps its current selection.
   foreach (Context.Property context in relation.HomeContext.PropertyList) {
    foreach (Context.Property context3 in relation.AwayContext.PropertyList) {
     if (context.Id == context3.Id) {
      baseKeyComboBoxes[i].SelectedItem = context.Id;
      outerKeyComboBoxes[i].SelectedItem = context3.Id;
      i++;
      break;
     }
    }
    // Checked after each home property, so the scan stops once three rows are filled.
    if (i >= autoKeyCount) {
     break;
    }
   }
  }

  /// <summary>
  /// Escape closes the dialog without running Register, leaving the relation unchanged.
  /// </summary>
  protected override bool ProcessDialogKey(Keys keyData) {
   if (keyData != Keys.Escape) {
    return base.ProcessDialogKey(keyData);
   }
   Close();
   return true;
  }

  private void Form_HelpButtonClicked(object obj, CancelEventArgs cancelEventArgs_0) {
   Startup.OpenManualPage("RelationKeyReverseForm");
   // Setting Cancel stops the form from entering its help-cursor mode after the manual page opens.
   cancelEventArgs_0.Cancel = true;
  }

  protected override void Dispose(bool disposing) {
   if (disposing && components != null) {
    components.Dispose();
   }
   base.Dispose(disposing);
  }

  /// <summary>
  /// registerButton has DialogResult.OK, so when the form is shown modally, clicking it closes the
  /// form with OK after RegisterButton_Click has run.
  /// </summary>
  private void InitializeComponent() {
   this.outerGroupBox = new GroupBox();
   this.outerKey3ComboBox = new ComboBox();
   this.outerKey2ComboBox = new ComboBox();
   this.outerKey1ComboBox = new ComboBox();
   this.type3ComboBox = new ComboBox();
   this.type2ComboBox = new ComboBox();
   this.type1ComboBox = new ComboBox();
   this.baseGroupBox = new GroupBox();
   this.baseKey3ComboBox = new ComboBox();
   this.baseKey1ComboBox = new ComboBox();
   this.baseKey2ComboBox = new ComboBox();
   this.registerButton = new Button();
   this.flowLayoutPanel1 = new FlowLayoutPanel();
   this.autoButton = new Button();
   this.outerGroupBox.SuspendLayout();
   this.baseGroupBox.SuspendLayout();
   this.flowLayoutPanel1.SuspendLayout();
   base.SuspendLayout();
   this.outerGroupBox.Controls.Add(this.outerKey3ComboBox);
   this.outerGroupBox.Controls.Add(this.outerKey2ComboBox);
   this.outerGroupBox.Controls.Add(this.outerKey1ComboBox);
   this.outerGroupBox.Location = new Point(12, 8);
   this.outerGroupBox.Name = "groupBox2";
   this.outerGroupBox.Size = new Size(152, 99);
   this.outerGroupBox.TabIndex = 1;
   this.outerGroupBox.TabStop = false;
   this.outerGroupBox.Text = "連携先コンテキスト";
   this.outerKey3ComboBox.FormattingEnabled = true;
   this.outerKey3ComboBox.Location = new Point(11, 69);
   this.outerKey3ComboBox.Name = "OuterKey3ComboBox";
   this.outerKey3ComboBox.Size = new Size(127, 20);
   this.outerKey3ComboBox.TabIndex = 1;
   this.outerKey2ComboBox.FormattingEnabled = true;
   this.outerKey2ComboBox.Location = new Point(11, 43);
   this.outerKey2ComboBox.Name = "OuterKey2ComboBox";
   this.outerKey2ComboBox.Size = new Size(127, 20);
   this.outerKey2ComboBox.TabIndex = 12;
   this.outerKey1ComboBox.FormattingEnabled = true;
   this.outerKey1ComboBox.Location = new Point(11, 17);
   this.outerKey1ComboBox.Name = "OuterKey1ComboBox";
   this.outerKey1ComboBox.Size = new Size(127, 20);
   this.outerKey1ComboBox.TabIndex = 0;
   this.type3ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
   this.type3ComboBox.FormattingEnabled = true;
   this.type3ComboBox.Location = new Point(331, 77);
   this.type3ComboBox.Name = "Type3ComboBox";
   this.type3ComboBox.Size = new Size(75, 20);
   this.type3ComboBox.TabIndex = 5;
   this.type2ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
   this.type2ComboBox.FormattingEnabled = true;
   this.type2ComboBox.Location = new Point(331, 51);
   this.type2ComboBox.Name = "Type2ComboBox";
   this.type2ComboBox.Size = new Size(75, 20);
   this.type2ComboBox.TabIndex = 3;
   this.type1ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
   this.type1ComboBox.FormattingEnabled = true;
   this.type1ComboBox.Location = new Point(331, 25);
   this.type1ComboBox.Name = "Type1ComboBox";
   this.type1ComboBox.Size = new Size(75, 20);
   this.type1ComboBox.TabIndex = 1;
   this.baseGroupBox.Controls.Add(this.baseKey3ComboBox);
   this.baseGroupBox.Controls.Add(this.baseKey1ComboBox);
   this.baseGroupBox.Controls.Add(this.baseKey2ComboBox);
   this.baseGroupBox.Location = new Point(170, 8);
   this.baseGroupBox.Name = "groupBox1";
   this.baseGroupBox.Size = new Size(155, 99);
   this.baseGroupBox.TabIndex = 2;
   this.baseGroupBox.TabStop = false;
   this.baseGroupBox.Text = "対象コンテキスト";
   this.baseKey3ComboBox.FormattingEnabled = true;
   this.baseKey3ComboBox.Location = new Point(8, 69);
   this.baseKey3ComboBox.Name = "BaseKey3ComboBox";
   this.baseKey3ComboBox.Size = new Size(135, 20);
   this.baseKey3ComboBox.TabIndex = 4;
   this.baseKey1ComboBox.FormattingEnabled = true;
   this.baseKey1ComboBox.Location = new Point(8, 17);
   this.baseKey1ComboBox.Name = "BaseKey1ComboBox";
   this.baseKey1ComboBox.Size = new Size(135, 20);
   this.baseKey1ComboBox.TabIndex = 0;
   this.baseKey2ComboBox.FormattingEnabled = true;
   this.baseKey2ComboBox.Location = new Point(8, 43);
   this.baseKey2ComboBox.Name = "BaseKey2ComboBox";
   this.baseKey2ComboBox.Size = new Size(135, 20);
   this.baseKey2ComboBox.TabIndex = 2;
   this.registerButton.DialogResult = DialogResult.OK;
   this.registerButton.Location = new Point(339, 3);
   this.registerButton.Name = "RegisterButton";
   this.registerButton.Size = new Size(75, 23);
   this.registerButton.TabIndex = 0;
   this.registerButton.Text = "登録";
   this.registerButton.UseVisualStyleBackColor = true;
   this.registerButton.Click += RegisterButton_Click;
   this.flowLayoutPanel1.Controls.Add(this.registerButton);
   this.flowLayoutPanel1.Controls.Add(this.autoButton);
   this.flowLayoutPanel1.Dock = DockStyle.Bottom;
   this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
   this.flowLayoutPanel1.Location = new Point(0, 120);
   this.flowLayoutPanel1.Name = "flowLayoutPanel1";
   this.flowLayoutPanel1.Size = new Size(417, 29);
   this.flowLayoutPanel1.TabIndex = 0;
   this.autoButton.Location = new Point(258, 3);
   this.autoButton.Name = "AutoButton";
   this.autoButton.Size = new Size(75, 23);
   this.autoButton.TabIndex = 1;
   this.autoButton.Text = "自動設定";
   this.autoButton.UseVisualStyleBackColor = true;
   this.autoButton.Click += AutoButton_Click;
   base.AcceptButton = this.registerButton;
   base.AutoScaleDimensions = new SizeF(96f, 96f);
   base.AutoScaleMode = AutoScaleMode.Dpi;
   base.ClientSize = new Size(417, 149);
   base.Controls.Add(this.type3ComboBox);
   base.Controls.Add(this.flowLayoutPanel1);
   base.Controls.Add(this.outerGroupBox);
   base.Controls.Add(this.type2ComboBox);
   base.Controls.Add(this.baseGroupBox);
   base.Controls.Add(this.type1ComboBox);
   base.FormBorderStyle = FormBorderStyle.FixedDialog;
   base.HelpButton = true;
   base.MaximizeBox = false;
   base.MinimizeBox = false;
   base.Name = "RelationKeyReverseForm";
   base.StartPosition = FormStartPosition.CenterParent;
   this.Text = "展開制約条件の設定";
   base.HelpButtonClicked += Form_HelpButtonClicked;
   this.outerGroupBox.ResumeLayout(false);
   this.baseGroupBox.ResumeLayout(false);
   this.flowLayoutPanel1.ResumeLayout(false);
   base.ResumeLayout(false);
  }
 }
}
