/*
 * Offers every concrete DefEntity subclass in the same assembly that has a constructor taking only
 * a Project and is not yet in the project's entity list, then adds the one picked. A double-click
 * or Enter both end in a click on okButton, and OKButton_Click creates the entity, gives it a
 * unique id, adds it, loads its rows and marks the project dirty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// プログラムの定義情報を行として見せる定義エンティティ(DefEntity の派生クラス)を選んで、
	/// 業務アプリに加えるダイアログです。既に加えてある種類は一覧に出しません。
	/// </summary>
	internal class SpecEntityForm : Form
	{
		internal SpecEntityForm(Project project, MainForm mainForm)
		{
			this.project = project;
			this.mainForm = mainForm;
			this.InitializeComponent();
		}

		private void SpecEntityForm_Load(object sender, EventArgs e)
		{
			List<Type> added = new List<Type>();
			foreach (Entity entity in this.project.EntityList)
			{
				if (entity is DefEntity)
				{
					added.Add(entity.GetType());
				}
			}
			foreach (Type type in typeof(DefEntity).Assembly.GetTypes())
			{
				// The Project-only constructor check matters because OKButton_Click builds the
				// entity with Activator.CreateInstance(type, project).
				if (type.IsSubclassOf(typeof(DefEntity)) && !type.IsAbstract && !added.Contains(type) && type.GetConstructor(new Type[] { typeof(Project) }) != null)
				{
					this.types.Add(type);
					this.entityListBox.Items.Add(type.Name);
				}
			}
			// Starts disabled so OK cannot be clicked before a row is chosen.
			this.okButton.Enabled = false;
		}

		private void EntityListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.okButton.Enabled = this.entityListBox.SelectedIndex != -1;
		}

		private void EntityListBox_DoubleClick(object sender, EventArgs e)
		{
			if (this.entityListBox.SelectedIndex != -1)
			{
				this.okButton.PerformClick();
			}
		}

		/// <summary>
		/// 選んだ種類の定義エンティティを作り、重ならない名前で業務アプリに加えて行を読み込みます。
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			Type type = this.types[this.entityListBox.SelectedIndex];
			DefEntity entity = (DefEntity)Activator.CreateInstance(type, this.project);
			entity.Id = this.project.MakeUniqueEntityId(entity.Id);
			this.project.EntityList.Add(entity);
			entity.Refresh(this.mainForm);
			this.project.MarkDirty();
		}

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.entityListBox = new System.Windows.Forms.ListBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// messageLabel
			//
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(12, 9);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "追加する定義エンティティ";

			//
			// entityListBox
			//
			this.entityListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.entityListBox.IntegralHeight = false;
			this.entityListBox.Location = new System.Drawing.Point(12, 28);
			this.entityListBox.Name = "entityListBox";
			this.entityListBox.Size = new System.Drawing.Size(260, 160);
			this.entityListBox.TabIndex = 1;
			this.entityListBox.SelectedIndexChanged += new System.EventHandler(this.EntityListBox_SelectedIndexChanged);
			this.entityListBox.DoubleClick += new System.EventHandler(this.EntityListBox_DoubleClick);

			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(116, 196);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "追加";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(197, 196);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// SpecEntityForm
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(284, 231);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.entityListBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SpecEntityForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "定義エンティティの追加";
			this.Load += new System.EventHandler(this.SpecEntityForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Project project;
		private MainForm mainForm;
		/// <summary>
		/// Filled in the same order as entityListBox.Items, so the list box's SelectedIndex picks
		/// the matching type.
		/// </summary>
		private readonly List<Type> types = new List<Type>();
		private Label messageLabel;
		private ListBox entityListBox;
		private Button okButton;
		private Button cancelButton;
	}
}
