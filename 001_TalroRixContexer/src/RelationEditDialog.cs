/*
 * Dialog for creating, editing, renaming and deleting the relations whose home entity is the given
 * entity. On Load it collects those relations into _montoj, fills the combo boxes, and shows the
 * relation held in _relation, where null means a new one. Changing the home attribute text sets
 * isTouched. Switching relations or closing the dialog goes through EvokeApplyIfNeeded, which asks
 * whether to save. EvokeApply validates the choices, creates and registers a relation when needed,
 * copies the values into it, and marks the project dirty. SetRelation called before showing the
 * dialog chooses which relation opens first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer {

	internal partial class RelationEditDialog : ContexerDialog {

		/// <summary>
		/// InitializeComponent runs before Text is read, so _startText keeps the designer caption
		/// that " [新規]" is later appended to.
		/// </summary>
		public RelationEditDialog(Project project, Entity entity) : base(project) {
			_entity = entity;
			InitializeComponent();
			_startText = Text;
		}

		#region 状態

		// 表示しているエンティティ
		private Entity _entity;

		// 表示している エンティティ連結
		private Entity.Relation _relation;

		// 連結ヘッダパネルで、エンティティ連結識別コンボボックス以外の制御が占める横幅の合計
		private int _itemWidhtSum;

		// このフォーム表示時の制御の表題文字
		private readonly string _startText;

		// 表示しているエンティティを連結元とするエンティティ連結のリスト
		private List<Entity.Relation> _montoj = new List<Entity.Relation>();

		#endregion

		#region フォームイベント

		/// <summary>
		/// The order matters: the list is built before the combo that shows it, and combo items are
		/// filled before AdjustCommonControl sets their texts. ResizeWidth runs last, so it
		/// measures the final control widths.
		/// </summary>
		private void EntityRelationForm_Load(object sender, EventArgs e) {
			MakeRelationList();
			SetRelationCombobox();
			SetComboBoxesAndEditBoxes();
			AdjustCommonControl();
			ResizeWidth();
		}

		// リサイズ時にエンティティ連結識別コンボボックスの横幅を調整する
		private void EntityRelationForm_Resize(object sender, System.EventArgs e) {
			// Uses the sum computed by ResizeWidth; before Load that sum is 0 and the combo takes
			// the whole panel width.
			RelationIdComboBox.Width = RelationHeaderPanel.ClientSize.Width - _itemWidhtSum;
		}

		#endregion

		#region メソッド

		// 動的にエンティティ連結のリストを作成する
		private void MakeRelationList() {
			_montoj.Clear();
			// Relations are matched by reference to the entity shown.
			foreach (Entity.Relation entity2u_ in project.EntityRelationList) {
				if (entity2u_.HomeEntity == _entity) {
					_montoj.Add(entity2u_);
				}
			}
		}

		// エンティティ連結識別コンボボックスとそのリストをセットする
		// _relationに現在の連結が入っていればセットし、なければ0番を選択状態とする
		private void SetRelationCombobox() {
			// Index 0 is always "(新規)", so the relation at _montoj[i] sits at combo index i+1.
			RelationIdComboBox.BeginUpdate();
			RelationIdComboBox.Items.Clear();
			RelationIdComboBox.Items.Add("(新規)");

			foreach (Entity.Relation entity2u_ in _montoj) {
				RelationIdComboBox.Items.Add(entity2u_.Id);
			}
			RelationIdComboBox.EndUpdate();

			if (_relation != null) {
				RelationIdComboBox.SelectedItem = _relation.Id;
			} else if (_relation == null && _montoj.Count > 0) {
				// With relations present and none preset, the first existing relation is chosen
				// rather than the new entry.
				RelationIdComboBox.SelectedIndex = 1;
			} else {
				RelationIdComboBox.SelectedIndex = 0;
			}
		}

		// 新規要素を準備する
		private void SetupNewInstance() {
			// An empty Id marks a relation that is not yet registered; EvokeApply names and
			// registers it. New relations start with AffectEdit on.
			_relation = new Entity.Relation("");
			_relation.AffectEdit = true;
		}

		// 新規エンティティ連結用IDを生成する
		private string CreateNewRelationId() {
			string s;
			// For entity "A" and away entity "B" the proposal is "A_B", which
			// MakeUniqueRelationName then turns into a unique name.
			if (_relation != null && _relation.AwayEntity != null) {
				s = _entity.Id + "_" + _relation.AwayEntity.Id;
			} else {
				s = _entity.Id + "_連結";
			}

			return project.MakeUniqueRelationName(s);
		}

		// テキストボックスやコンボボックスの内容クリアや現在値の表示
		private void SetComboBoxesAndEditBoxes() {
			// 現在のエンティティまたはエンティティ連結の定義内容を反映する
			HomeEntityTextBox.Text = _entity.Id;

			HomeAttributeComboBox.BeginUpdate();
			HomeAttributeComboBox.Items.Clear();
			foreach (Entity.Attribute a in _entity.AttributeList) {
				HomeAttributeComboBox.Items.Add(a.Id);
			}
			HomeAttributeComboBox.EndUpdate();


			AwayEntityComboBox.BeginUpdate();
			AwayEntityComboBox.Items.Clear();
			foreach (Entity e in project.EntityList) {
				AwayEntityComboBox.Items.Add(e.Id);
			}
			AwayEntityComboBox.EndUpdate();
		}

		internal void SetRelation(Entity.Relation relation) {
			_relation = relation;
		}

		// エンティティ連結の情報を編集するための、制御の表示状態を更新する
		private void AdjustCommonControl() {
			// Texts are cleared first so values from the previously shown relation don't remain
			// when the new one lacks those attributes.
			HomeAttributeComboBox.Text = "";
			AwayEntityComboBox.Text = "";
			AwayAttributeComboBox.Text = "";

			if (_relation == null) {
				Text = _startText + " [新規]";

				AffectEditCheckBox.Checked = false;
				RestrictDeleteCheckBox.Checked = false;
				// A new relation defaults to KeepChain on and the other two options off.
				KeepChainCheckBox.Checked = true;
			} else {
				Text = _startText;

				RelationIdComboBox.Text = _relation.Id;

				if (_relation.HomeAttribute != null) {
					HomeAttributeComboBox.Text = _relation.HomeAttribute.Id;
				}
				if (_relation.AwayAttribute != null) {
					AwayEntityComboBox.Text = _relation.AwayEntity.Id;
					AwayAttributeComboBox.Text = _relation.AwayAttribute.Id;
				}

				AffectEditCheckBox.Checked = _relation.AffectEdit;
				RestrictDeleteCheckBox.Checked = _relation.RestrictDelete;
				KeepChainCheckBox.Checked = _relation.KeepChain;
			}

			// テンプレートの連結は削除と名前変更を許さないので、削除ボタンと名前変更ボタンを無効にする。
			DeleteButton.Enabled = _relation != null && !_relation.IsTemplate;
			ChangeNameButton.Enabled = _relation != null && !_relation.IsTemplate;

			// isTouched is reset last because setting the combo texts above raises
			// HomeAttributeComboBox_TextChanged, which sets it to true.
			AdjustAwayRelationGroup();
			isTouched = false;
		}

		// 適用ボタンによって、現在表示している情報を適用するか否か判断する。
		private bool EvokeApplyIfNeeded() {
			// Returns true when the caller may go on: nothing was edited, the user saved or
			// discarded, or the shown relation is null.
			if (!isTouched) {
				return true;
			}

			if (_relation == null) {
				return true;
			}

			// Yes saves and No discards. Cancel, or a Yes whose save fails validation, leaves
			// isTouched true, so the method returns false.
			var msg = Startup.AskYesNoCancel((LocalizedMessage)"次の定義内容が修正されています。\n登録しますか?", _relation.Id, Text, "登録");

			switch (msg) {
				case DialogResult.Yes:
					EvokeApply();
					break;
				case DialogResult.No:
					isTouched = false;
					break;
			}

			return !isTouched;
		}

		#endregion

		#region 処理

		// 「登録」ボタンの処理

		private void RegisterButton_Click(object sender, System.EventArgs e) {
			// DialogResult None keeps the dialog open after a failed save, so the user can correct
			// the input.
			if (EvokeApply()) {
				DialogResult = DialogResult.OK;
				Close();
			} else {
				DialogResult = DialogResult.None;
			}
		}

		// エンティティ連結登録ボタン押下時処理
		private void ApplyButton_click(object sender, System.EventArgs e) {
			// The combo is rebuilt so a newly registered relation appears in it.
			if (EvokeApply()) {
				SetRelationCombobox();
				AdjustCommonControl();
			}
		}

		// 現在表示内容を保存する
		private bool EvokeApply() {
			// Checks run in this order, and each failure warns and returns false before anything
			// is changed.
			var a = HomeAttributeComboBox.Text;
			if (a.Length == 0) {
				Startup.ShowWarning((LocalizedMessage)"連結元属性を選択してください。", this);
				return false;
			}
			var ha = _entity.GetAttribute(a);
			if (ha == null) {
				Startup.ShowWarning((LocalizedMessage)"連結元属性が正しくありません。", this);
				return false;
			}

			var e = AwayEntityComboBox.Text;
			if (e.Length == 0) {
				Startup.ShowWarning((LocalizedMessage)"連結先エンティティを選択してください。", this);
				return false;
			}

			var ae = project.GetEntity(e);
			if (ae == null) {
				Startup.ShowWarning((LocalizedMessage)"連結先エンティティが正しくありません。", this);
				return false;
			}

			var aa = AwayAttributeComboBox.Text;
			if (aa.Length == 0) {
				Startup.ShowWarning((LocalizedMessage)"連結先属性を選択してください。", this);
				return false;
			}

			var attrAa = ae.GetAttribute(aa);
			if (attrAa == null) {
				Startup.ShowWarning((LocalizedMessage)"連結先属性が正しくありません。", this);
				return false;
			}

			// Both sides can be the same attribute object when the away entity is the entity being
			// edited.
			if (ha == attrAa) {
				Startup.ShowWarning((LocalizedMessage)"同一の属性は連結できません。", this);
				return false;
			}

			if (ha.DataType != attrAa.DataType) {
				Startup.ShowWarning((LocalizedMessage)"連結属性間でデータ型が異なっています。", this);
				return false;
			}

			if (_relation == null || _relation.Id == "") {
				if (_relation == null) {
					SetupNewInstance();
				}
				_relation.Id = CreateNewRelationId();
				// If the name prompt is cancelled, the unsaved instance is dropped and nothing is
				// added to the project.
				if (!EditRelationId()) {
					_relation = null;
					return false;
				}

				// The relation is added to both lists so the project and this dialog's combo stay
				// in step.
				project.EntityRelationList.Add(_relation);
				_montoj.Add(_relation);
			}

			// Values are copied only after every check has passed.
			_relation.HomeAttribute = ha;
			_relation.AwayAttribute = attrAa;

			_relation.AffectEdit = AffectEditCheckBox.Checked;
			_relation.RestrictDelete = RestrictDeleteCheckBox.Checked;
			_relation.KeepChain = KeepChainCheckBox.Checked;

			isTouched = false;
			project.MarkDirty();
			return true;
		}

		// 「リセット」ボタンの処理
		private void ResetButton_Click(object sender, System.EventArgs e) {
			// Instead of clearing to null, an unregistered blank relation is set up, so the next
			// apply names and registers it.
			SetupNewInstance();
			AdjustCommonControl();
		}

		// 「削除」ボタンの処理
		private void DeleteButton_click(object sender, System.EventArgs e) {
			if (_relation == null) {
				return;
			}

			if (!project.CanRemove(_relation, true)) {
				return;
			}

			if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次の連結キーを削除しますか?", _relation.Id, Text, true, "削除")) {
				return;
			}

			project.EntityRelationList.Remove(_relation);
			_montoj.Remove(_relation);

			// Loops over a copied array of the attributes, and clears only attributes of this
			// entity that point at the removed relation.
			foreach (Entity.Attribute attr in _entity.AttributeList.ToArray()) {
				if (attr.Relation == _relation) {
					attr.ClearRelation();
				}
			}

			_relation = null;
			SetRelationCombobox();
			AdjustCommonControl();
		}

		private void AwayEntityComboBox_TextChanged(object sender, System.EventArgs e) {
			// Uses SelectedItem, not the typed text, so the attribute list changes only when an
			// entity is actually chosen from the list.
			var ae = project.GetEntity((string)AwayEntityComboBox.SelectedItem);
			AwayAttributeComboBox.Enabled = ae != null;

			if (ae == null) {
				return;
			}

			AwayAttributeComboBox.BeginUpdate();
			AwayAttributeComboBox.Items.Clear();
			foreach (Entity.Attribute attr in ae.AttributeList) {
				AwayAttributeComboBox.Items.Add(attr.Id);
			}

			// The away entity's primary key is preselected as the target attribute.
			if (ae.PrimaryKey != null) {
				AwayAttributeComboBox.SelectedItem = ae.PrimaryKey.Id;
			}

			AwayAttributeComboBox.EndUpdate();

			AdjustAwayRelationGroup();
		}

		private void RelationIdComboBox_TextChanged(object sender, System.EventArgs e) {
			// SelectedIndex is -1 while the text doesn't match any item, so typing does not switch
			// relations.
			if (RelationIdComboBox.SelectedIndex == -1) {
				return;
			}

			// 登録ボタンで登録されていない状態でコンボボックスを切り替えたときの処理

			if (!EvokeApplyIfNeeded()) {
				// When the save prompt is cancelled or the save fails, _relation stays the
				// relation shown before.
				return;
			}

			if (RelationIdComboBox.SelectedIndex == 0) {
				_relation = null;
			} else {
				// Matches by Id against this entity's relations, the same strings the combo items
				// were built from.
				foreach (Entity.Relation entity2u_ in _montoj) {
					if (entity2u_.Id == (string)RelationIdComboBox.SelectedItem) {
						_relation = entity2u_;
						break;
					}
				}
			}

			AdjustCommonControl();
		}

		private void ChangeNameButton_click(object sender, System.EventArgs e) {
			if (EditRelationId()) {
				SetRelationCombobox();
			}
		}

		/// <summary>
		/// Proposes a generated name for an unnamed relation. The validator rejects empty names and
		/// names held by another relation, but lets the relation keep its own name. Cancelling
		/// returns false and leaves the Id unchanged.
		/// </summary>
		private bool EditRelationId() {
			var id = _relation.Id;
			if (id == "") {
				id = CreateNewRelationId();
			}
			var editor = new InputDialog("エンティティ連結名の入力");
			editor.ValidateName += (s) => {
				if (string.IsNullOrEmpty(s)) {
					Startup.ShowWarning((LocalizedMessage)"内部連結名を入力してください。", this);
				} else {
					var e2 = project.FindEntityRelation(s);
					if (e2 != null && e2 != _relation) {
						Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}という内部連結名は、既に業務アプリで定義されています。", new object[] { s }), this);
					} else {
						return true;
					}
				}
				return false;
			};

			if (!editor.ShowInput(ref id, this)) {
				return false;
			}

			_relation.Id = id;
			return true;
		}

		private void EntityRelationForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Closing is cancelled when the save prompt is cancelled or saving fails, keeping the
			// unsaved edits on screen.
			if (!EvokeApplyIfNeeded()) {
				// キャンセルで画面を閉じる際にエンティティ連結定義が修正されている状態だったら一旦処理を中止する
				e.Cancel = true;
				return;
			}
		}

		#endregion

		#region 補助メソッド

		// 最大幅を設定する
		private void ResizeWidth() {
			// Adds the widths and margins of the visible controls other than the id combo, plus
			// the combo's own margin, and gives the combo the rest. With a 400-pixel panel and two
			// 80-pixel controls each with a 6-pixel margin, the sum is 172+6=178 and the combo
			// gets 222.
			_itemWidhtSum = 0;
			foreach (Control control in RelationHeaderPanel.Controls) {
				if (control != RelationIdComboBox && control.Visible) {
					_itemWidhtSum += control.Width + control.Margin.Horizontal;
				}
			}
			_itemWidhtSum += RelationIdComboBox.Margin.Horizontal;
			RelationIdComboBox.Width = RelationHeaderPanel.ClientSize.Width - _itemWidhtSum;
		}

		// 連結定義の、連結リレーションセクションの調整をする

		private void AdjustAwayRelationGroup() {
			// Apply and Register become available only when both the home and away attributes
			// resolve; data types are compared only at apply time.
			var attrHome = _entity.GetAttribute(HomeAttributeComboBox.Text);
			var entityAway = project.GetEntity(AwayEntityComboBox.Text);
			Entity.Attribute attrAway = null;
			if (entityAway != null) {
				attrAway = entityAway.GetAttribute(AwayAttributeComboBox.Text);
			}

			AwayAttributeComboBox.Enabled = entityAway != null;

			var validAttr = attrHome != null && attrAway != null;

			ApplyButton.Enabled = validAttr;
			RegisterButton.Enabled = validAttr;
		}

		// 入力内容が変更された時
		private void HomeAttributeComboBox_TextChanged(object sender, System.EventArgs e) {
			// Marks the form as edited, so switching relations or closing asks about saving.
			isTouched = true;

			AdjustAwayRelationGroup();
		}

		#endregion

		protected override bool ProcessDialogKey(Keys keyData) {
			if (keyData == Keys.Escape) // ESCキーが押されたとき
			{
				// Close raises FormClosing, so Escape also goes through the save prompt.
				Close();
				return true;
			} else {
				// これをしないと上下左右のキー、Tabキー、Enterキーのイベントが発生しない
				return base.ProcessDialogKey(keyData);
			}
		}

		private void EntityRelationForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e) {
			Startup.OpenManualPage("EntityConnectionForm");
			// Cancelling the event stops the form's default help-cursor mode once the manual page
			// is opened.
			e.Cancel = true;
		}
	}
}
