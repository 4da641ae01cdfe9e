/*
 * Edits a frame's relations in a two-column grid. On load the combo column is filled with the Id
 * of every other frame, and each relation whose target is in that list becomes a row with the
 * relation object kept in Tag. OK rebuilds the relation list from the rows in order and assigns it
 * to the frame; Cancel leaves the frame untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// シートの移動ボタン(他のシートへの関連)を編集するダイアログです。
	/// 一行が一つのボタンで、移動先のシートと表示名を指定します。
	/// </summary>
	internal class FrameSettingsForm : Form
	{
		internal FrameSettingsForm(Frame frame)
		{
			this.frame = frame;
			this.InitializeComponent();
		}

		private void FrameSettingsForm_Load(object sender, EventArgs e)
		{
			this.Text = "シートの移動ボタン [" + this.frame.Id + "]";
			foreach (Frame target in this.frame.Project.FrameList)
			{
				if (target != this.frame)
				{
					this.targetColumn.Items.Add(target.Id);
				}
			}
			foreach (Frame.Relation relation in this.frame.Relations)
			{
				// Relations with no target, or pointing at this frame or at a frame missing from
				// the list, get no row, so OK drops them when it writes the list back.
				if (relation.Target == null || !this.targetColumn.Items.Contains(relation.Target.Id))
				{
					continue;
				}
				int index = this.relationGridView.Rows.Add(relation.Target.Id, relation.Label);
				this.relationGridView.Rows[index].Tag = relation;
			}
		}

		/// <summary>
		/// 移動先のある行だけを、表示順のまま関連として書き戻します。
		/// 既存の関連は同じインスタンスを使い続けます。
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			// Commits a cell still being edited so its value is read below.
			this.relationGridView.EndEdit();
			List<Frame.Relation> relations = new List<Frame.Relation>();
			foreach (DataGridViewRow row in this.relationGridView.Rows)
			{
				if (row.IsNewRow)
				{
					continue;
				}
				// Rows whose target cell is empty or names no frame that GetFrame finds are left
				// out.
				Frame target = this.frame.Project.GetFrame(row.Cells[0].Value as string);
				if (target == null)
				{
					continue;
				}
				Frame.Relation relation = row.Tag as Frame.Relation ?? new Frame.Relation(this.frame);
				relation.Target = target;
				relation.Label = row.Cells[1].Value as string;
				relations.Add(relation);
			}
			this.frame.Relations = relations;
		}

		private void InitializeComponent()
		{
			this.relationGridView = new System.Windows.Forms.DataGridView();
			this.targetColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.labelColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.relationGridView)).BeginInit();
			this.SuspendLayout();

			//
			// relationGridView
			//
			this.relationGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.relationGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.relationGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.targetColumn, this.labelColumn });
			this.relationGridView.Location = new System.Drawing.Point(12, 12);
			this.relationGridView.Name = "relationGridView";
			this.relationGridView.RowHeadersWidth = 24;
			this.relationGridView.Size = new System.Drawing.Size(360, 200);
			this.relationGridView.TabIndex = 0;

			//
			// targetColumn
			//
			this.targetColumn.HeaderText = "移動先シート";
			this.targetColumn.Name = "targetColumn";

			//
			// labelColumn
			//
			this.labelColumn.HeaderText = "表示名";
			this.labelColumn.Name = "labelColumn";

			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(216, 222);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(297, 222);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// FrameSettingsForm
			//
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(384, 257);
			this.Controls.Add(this.relationGridView);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrameSettingsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.FrameSettingsForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.relationGridView)).EndInit();
			this.ResumeLayout(false);
		}

		private Frame frame;
		private DataGridView relationGridView;
		private DataGridViewComboBoxColumn targetColumn;
		private DataGridViewTextBoxColumn labelColumn;
		private Button okButton;
		private Button cancelButton;
	}
}
