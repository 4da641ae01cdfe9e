/*
 * Describes one parsed action line of a command and keeps a static registry of action attributes
 * gathered from handler methods. LoadActionInfos fills the registry once. After that,
 * FindActionInfo, FindActionInfoByName and FindActionInfoByDisplayName resolve a type, name or
 * display name to an attribute, falling back to an Undefined attribute. Create picks a subclass
 * from the attribute's ModifierType and then stores the attribute, which SetParameters needs to
 * choose how each position is stored. Parameters are held as IUserActionParameter entries (text,
 * declaration or expression), indexed by position and padded with nulls. CopyParametersFrom remaps
 * declaration parameters through the maps of a CopyOptions.
 */
namespace TalroRix.Contexer
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// アクションクラスです。
	/// </summary>
	/// <remarks>
	/// <para>
	/// アクションは、ユーザ操作またはアプリケーション内部から呼び出され、アプリケーションの動作を定義します。<br />
	/// アクションは通常、コマンド内に定義されたコードとしてコマンドから呼び出されます。<br />
	/// その他、ユーザインタフェースに含まれる各オブジェクトの入力エディタの値、一覧動作トリガー、ユーザ要求で発生するアクションが存在します。<br />
	/// 例えば、代表的なアクションの「再表示」は、ユーザ操作が作る文脈情報とは独立した状態で、関連する全てのユーザインタフェースの表示を更新し、直近の実行結果を表示する動作を行います。<br />
	/// </para>
	/// </remarks>
	/// <seealso cref="TalroRix.Contexer.CtActionAttribute" />
	/// <seealso cref="TalroRix.Contexer.UserAction.ActionTypes" />
	/// <seealso cref="TalroRix.Contexer.UserAction.Create(UserCommand, CtActionAttribute)" />
	public class UserAction : IContexerDeclaration
	{
		/// <summary>
		/// 動作の種類を表す列挙型です。
		/// </summary>
		/// <remarks>
		/// <para>
		/// すべての動作の種類を説明します。コマンド、入力エディタ、コントロール、画面、一覧、グループ、入力フォームのイベントと動作の関係についてはクラスヘルプクラスヘルプを参照してください。
		/// </para>
		/// </remarks>
		/// <seealso cref="TalroRix.Contexer.CtActionAttribute.Type" />
		public enum ActionTypes
		{
			/// <summary>未定義を表します。</summary>
			Undefined = 0,

			/// <summary>再表示に用いる動作です。</summary>
			Redraw = 1,
			/// <summary>一覧の選択対象を一つ上に移動します。</summary>
			SelectPrevious = 2,
			/// <summary>一覧の選択対象を一つ下に移動します。</summary>
			SelectNext = 3,
			/// <summary>一覧の選択対象を先頭に移動します。</summary>
			SelectFirst = 4,
			/// <summary>一覧の選択対象を末端に移動します。</summary>
			SelectLast = 5,
			/// <summary>一覧の現在の選択対象がある位置の直近に行を追加し、選択対象を移動します。</summary>
			SelectLastAdd = 6,
			/// <summary>一覧の選択対象をクリアします。</summary>
			UnSelect = 7,
			/// <summary>一覧の選択対象がある位置に、スクロールバーの表示位置を移動します。</summary>
			VisibleSelection = 8,
			/// <summary>入力エディタにフォーカスを与えます。</summary>
			SetFoucs = 9,
			/// <summary>文脈情報を永続化します。</summary>
			Register = 10,
			/// <summary>現在の選択対象から文脈情報を作成し文脈フレームに追加します。</summary>
			Add = 11,
			/// <summary>複製選択時の文脈情報を作成し文脈フレームに追加します。</summary>
			Duplicate = 12,
			/// <summary>選択された文脈情報への入力値を更新します。</summary>
			Update = 13,
			/// <summary>選択された文脈情報を文脈フレームから削除します。</summary>
			Delete = 14,
			/// <summary>選択された文脈情報を複写します。</summary>
			StructureCopy = 15,
			/// <summary>選択された文脈情報を削除します。</summary>
			StructureDelete = 16,
			/// <summary>一覧に表示されている文脈情報リストに含まれる文脈情報への入力値を更新します。</summary>
			UpdateAll = 17,
			/// <summary>一覧に表示されている文脈情報リストに含まれる文脈情報を削除します。</summary>
			DeleteAll = 18,
			/// <summary>文脈情報の属性値をクリアします。</summary>
			ClearValues = 19,
			/// <summary>一覧にフィルタリング条件を適用します。</summary>
			ApplyFilter = 20,
			/// <summary>一覧にソート条件を適用します。</summary>
			ApplySort = 21,
			/// <summary>一覧のフィルタリング条件を解除します。</summary>
			FilterCancel = 22,
			/// <summary>文脈情報を管理するデータベースが扱う文脈情報の種類を変更します。</summary>
			SwitchSheet = 23,
			/// <summary>入力フォームの表示対象となるパネルを変更します。</summary>
			SwitchPanel = 24,
			/// <summary>遷移ボタンの動作を作成し実行します。</summary>
			ShowNavigation = 25,
			/// <summary>関係展開ボタンの表示ポップアップの表示と非表示を切り替えます。</summary>
			ToggleRelationPopup = 26,
			/// <summary>複数の動作を順序を指定して作成し実行します。</summary>
			Combine = 27,
			/// <summary>関係演算追加依頼を生成し処理を追加します。</summary>
			CallTranscription = 28,
			/// <summary>入力補助依頼を生成し処理を追加します。</summary>
			CallAssist = 29,
			/// <summary>連結表示依頼を生成し処理を追加します。</summary>
			CallSelection = 30,
			/// <summary>文脈情報リストをファイルまたは外部データベースから読み込みます。</summary>
			ReadConnection = 31,
			/// <summary>一覧の内容をファイルまたは外部データベースに出力します。</summary>
			WriteConnection = 32,
			/// <summary>現在の一覧の内容をファイルまたは外部データベースから読み込んだ文脈情報に置き換えます。</summary>
			UpdateConnection = 33,
			/// <summary>Excelの「ファイル-->印刷」の機能により、出力テキストをプリントします。</summary>
			ExcelPrintSheet = 34,
			/// <summary>Excelのクリップボードに格納されている内容を貼り付けます。</summary>
			ExcelImport = 35,
			/// <summary>コマンドボタンのコマンドを実行します。</summary>
			Command = 36,
			/// <summary>タイマーを起動します。</summary>
			TimerStart = 37,
			/// <summary>タイマーを終了し、経過時間をメッセージ出力します。</summary>
			TimerEnd = 38,
			/// <summary>繰り返し動作を作成し、トランザクションを開始します。</summary>
			Loop = 39,
			/// <summary>条件分岐隠蔽動作を作成し、トランザクションを開始します。</summary>
			CallIf = 40,
			/// <summary>サーバプロセスの実行を開始します。</summary>
			ExecuteProcess = 41,
			/// <summary>Microsoft Access データベースを操作するインタフェースを構築します。</summary>
			LoadApp = 42,
			/// <summary>Microsoft Access データベースを操作するインタフェースを破棄します。</summary>
			Dispose = 43,
			/// <summary>画面タイトルを文脈情報の値を参照して更新します。</summary>
			SetTitle = 44,
			/// <summary>新しい行を一覧に追加します。</summary>
			AddList = 45,
			/// <summary>一覧から選択行を削除します。</summary>
			RemoveList = 46,
			/// <summary>文脈情報に値を新たに追加します。</summary>
			AddValues = 47,
			/// <summary>アドインを実行します。</summary>
			AddIn = 48,
			/// <summary>メッセージを画面に表示します。</summary>
			Message = 49,
			/// <summary>確認メッセージを画面に表示します。</summary>
			Confirm = 50,
			/// <summary>トランザクションを終了します。</summary>
			End = 51,
			/// <summary>計算を行います。</summary>
			Calculate = 52,
			/// <summary>フォーカス変更時の入力検証を行います。</summary>
			Validate = 53,
			/// <summary>TestCompareを行います。</summary>
			TestCompare = 54,
			/// <summary>入力検証エラーを配列に記録し、エラー配列に一件以上のエラーが記録されていればアプリケーションを終了へ遷移させます。</summary>
			Logging = 55,
			/// <summary>行コメントです。</summary>
			Comment = 56,
			/// <summary>Ballon Tipsを表示します。</summary>
			BalloonTips = 57,
			/// <summary>パネルダイアログを表示します。</summary>
			ShowPanelDialog = 58,
			/// <summary>変更前の文脈情報を式で照会します。</summary>
			InquireOldData = 59,
			/// <summary>式の条件を満たす文脈情報が存在しないことを確認します。</summary>
			NotExists = 60,
		}




		/// <summary>
		/// 変数情報の種類を表す式内記述リテラルを扱う機能の限定選択型です。
		/// </summary>
		internal enum ModifierSelections
		{
			/// <summary>変数情報の指定がなく動作の変数情報を使用することを表します。</summary>
			None = 0,
			/// <summary>変数情報の種類が文脈情報であることを表します。</summary>
			Context = 1,
			/// <summary>変数情報の種類がパネルであることを表します。</summary>
			Panel = 2,
			/// <summary>変数情報の種類が文脈情報テンプレートであることを表します。</summary>
			Sheet = 3,
			/// <summary>変数情報の種類がデータベースファイルであることを表します。</summary>
			ChangeSheet = 4,
			/// <summary>変数情報の種類が遷移ボタンであることを表します。</summary>
			Navigation = 5,
			/// <summary>変数情報の種類がコマンドボタンであることを表します。</summary>
			Command = 6,
			/// <summary>変数情報の種類が複合動作であることを表します。</summary>
			Combine = 7,
			/// <summary>変数情報の種類が主従紐付け参照経路連結表示関係演算再利用参照経路であることを表します。</summary>
			ReadConnection = 8,
			/// <summary>変数情報の種類が主従紐付け更新経路連結表示関係演算再利用参照経路であることを表します。</summary>
			WriteConnection = 9,
			/// <summary>変数情報の種類が関係演算再利用参照経路であることを表します。</summary>
			CallTranscription = 10,
			/// <summary>変数情報の種類が入力補助再利用参照経路であることを表します。</summary>
			CallAssist = 11,
			/// <summary>変数情報の種類が連結表示再利用参照経路であることを表します。</summary>
			CallSelection = 12,
			/// <summary>変数情報の種類がアドインであることを表します。</summary>
			AddIn = 13,
		}

		/// <summary>
		/// 変数情報の種類を表す列挙型です。
		/// </summary>
		/// <seealso cref="TalroRix.Contexer.UserAction.ModifierSelections" />
		/// <seealso cref="TalroRix.Contexer.UserAction.Modifier" />
		/// <seealso cref="TalroRix.Contexer.UserAction.SetParameters(string[])" />
		/// <seealso cref="TalroRix.Contexer.UserAction.SetParameter(int, string)" />
		/// <seealso cref="TalroRix.Contexer.UserAction.SetParameter(int, IUserActionParameter)" />
		/// <seealso cref="TalroRix.Contexer.UserAction.SetParameter(int, string, ModifierTypes)" />
		internal enum ModifierTypes
		{
			/// <summary>変数情報の指定がなく動作の変数情報を使用することを表す限定選択型を表します。</summary>
			None = 0,
			/// <summary>限定選択型ModifierSelections.Contextの内容が文脈情報であることを表します。</summary>
			Context = 1,
			/// <summary>限定選択型ModifierSelections.Sheetの内容が文脈情報テンプレートであることを表します。</summary>
			Sheet = 2,
			/// <summary>限定選択型ModifierSelections.CallSelection連結表示再利用参照経路、限定選択型ModifierSelections.CallAssist入力補助再利用参照経路、限定選択型ModifierSelections.CallTranscription関係演算再利用参照経路のいずれかの内容が、関係演算再利用参照経路であることを表します。</summary>
			Relation = 3,
			/// <summary>限定選択型ModifierSelections.Navigationの内容が遷移ボタンであることを表します。</summary>
			Navigation = 4,
			/// <summary>限定選択型ModifierSelections.Commandの内容がコマンドボタンであることを表します。</summary>
			Command = 5,
			/// <summary>限定選択型ModifierSelections.Contextの内容が文脈情報であり、文脈情報の属性値の更新限定の表現方式であることを表します。</summary>
			ContextProperty = 6,
			/// <summary>限定選択型ModifierSelections.Panelの内容がパネルであり、パネルの属性値の更新限定の表現方式であることを表します。</summary>
			Property = 7,
		}
		internal const int ActionCodeLimit = 31;
		internal const int FlagOne = 1;
		internal const int FlagTwo = 2;
		internal const int FlagThree = 3;
		internal const int FlagFour = 4;
		internal const int FlagFive = 5;
		internal const int FlagSix = 6;
		internal const int FlagEight = 8;
		internal const int FlagNine = 9;
		/// <summary>アクション実行時に参照される、コマンドへの参照。</summary>
		protected UserCommand command;
		/// <summary>行番号の内部記憶領域。</summary>
		private int lineNo = 0;
		/// <summary>実行判定位置のスキップの場合にtrueを記録する。</summary>
		private bool skip;
		/// <summary>アクションに付加されている動作属性の参照。</summary>
		protected CtActionAttribute actionInfo;
		/// <summary>
		/// 変数情報のテキストへの参照
		/// </summary>
		protected string modifier;
		/// <summary>パラメータの参照を配列で保持する。</summary>
		/// <remarks>
		/// パラメータの中で文脈情報やユーザインタフェースオブジェクトは参照系で記憶される。
		/// TEXTのパラメータはString型として記憶される。
		/// </remarks>
		protected List<IUserActionParameter> parameterList = new List<IUserActionParameter>();
		/// <summary>行コメントの内部記憶領域。</summary>
		private string comment = null;




		/// <summary>
		/// アクションクラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="command">
		/// 記録や設定に用いる参照です。
		/// </param>
		protected UserAction(UserCommand command)
		{
			// Project, Location and the CallIf branch of SetParameters all read through this
			// reference, so it is expected to be set before those are used.
			this.command = command;
		}

		/// <summary>
		/// アクションのインスタンスを作成して初期化します。
		/// </summary>
		/// <param name="command">処理が指定されているコマンド。</param>
		/// <param name="type">アクションの動作の種類。</param>
		/// <returns>
		/// 処理を記録しているコマンドおよび動作の種類に対応するアクションクラスのインスタンスを返す。
		/// </returns>
		/// <seealso cref="TalroRix.Contexer.CtActionAttribute" />
		/// <seealso cref="TalroRix.Contexer.UserAction.ActionTypes" />
		public static UserAction Create(UserCommand command, ActionTypes type)
		{
			// If the type is not registered, the Undefined attribute is used instead, so the
			// subclass then depends on that attribute's ModifierType (None in the fallback that
			// FindActionInfoByName builds, giving a base UserAction).
			return UserAction.Create(command, FindActionInfo(type));
		}




		/// <summary>
		/// 動作の属性情報から指定された種類のアクションのインスタンスを作成して初期化します。
		/// </summary>
		/// <param name="command">コマンドインスタンスへの参照。</param>
		/// <param name="actionInfo">動作の属性。</param>
		/// <returns>
		/// 処理を記録しているコマンドおよび動作の属性情報に対応するアクションクラスのインスタンスを返します。
		/// </returns>
		public static UserAction Create(UserCommand command, CtActionAttribute actionInfo)
		{
			UserAction newAction;
			// The subclass is chosen only by the attribute's ModifierType, not by its action Type;
			// for example, an attribute with ModifierTypes.Sheet yields a FrameAction whatever its
			// Type is.
			switch (actionInfo.ModifierType) {
				case ModifierTypes.Context:
					newAction = new ContextUserAction(command);
					break;

				case ModifierTypes.ContextProperty:
					newAction = new ContextPropertyUserAction(command);
					break;

				case ModifierTypes.Property:
					newAction = new PropertyAction(command);
					break;

				case ModifierTypes.Sheet:
					newAction = new FrameAction(command);
					break;

				case ModifierTypes.Relation:
					newAction = new RelationUserAction(command);
					break;

				case ModifierTypes.Navigation:
					newAction = new NavigationUserAction(command);
					break;

				case ModifierTypes.Command:
					newAction = new CommandAction(command);
					break;

				// Any value outside the named members also falls back to the base class, so a new
				// ModifierTypes member needs its own case here to get a dedicated subclass.
				case ModifierTypes.None:
				default:
					newAction = new UserAction(command);
					break;
			}

			// 動作の属性情報を記録する
			newAction.actionInfo = actionInfo;

			// actionInfo is assigned only after construction, so constructors cannot read Info,
			// while SetParameters switches on Info.Type and relies on it being set.
			return newAction;
		}




		/// <summary>
		/// 動作を表す値から属性情報を参照して返します。
		/// </summary>
		/// <param name="type">動作を表す値。</param>
		/// <returns>
		/// 属性情報を返します。
		/// 該当する属性情報が見つからない場合には、未定義の属性情報を返します。
		/// </returns>
		internal static CtActionAttribute FindActionInfo(ActionTypes type)
		{
			// The default comes from a name lookup, so an unmatched type returns the registered
			// Undefined attribute or, if none is registered, a freshly built one.
			CtActionAttribute info = FindActionInfoByName("Undefined");

			// Linear scan in registration order; if two handlers carry attributes with the same
			// Type, the first one registered wins.
			int maxInfo = UserAction.registeredActionInfos.Count;
			for (int n = 0; n < maxInfo; n++) {
				if (type == UserAction.registeredActionInfos[n].Type) {
					info = UserAction.registeredActionInfos[n];
					break;
				}
			}
			return info;
		}




		/// <summary>
		/// 動作を表す文字列から属性情報を参照して返します。
		/// </summary>
		/// <param name="name">動作を表す文字列。</param>
		/// <returns>属性情報を返す。</returns>
		internal static CtActionAttribute FindActionInfoByDisplayName(string name)
		{
			// Five display names are mapped to internal names before the registry is searched;
			// some go through a second alias, e.g. 関係演算 becomes CallTranscription, which
			// FindActionInfoByName turns into Relate.
			CtActionAttribute info = FindActionInfoByName("Undefined");
			if (name == "再表示") {
				info = FindActionInfoByName("Redraw");
			} else if (name == "関係演算") {
				info = FindActionInfoByName("CallTranscription");
			} else if (name == "入力補助") {
				info = FindActionInfoByName("CallAssist");
			} else if (name == "連結表示") {
				info = FindActionInfoByName("CallSelection");
			} else if (name == "コマンドボタンクリック") {
				// ClickButton is itself an alias that FindActionInfoByName resolves to Command.
				info = FindActionInfoByName("ClickButton");
			} else {
				// Other names are compared exactly against DisplayName; the first match wins, and
				// no match keeps the Undefined attribute chosen above.
				int maxInfo = UserAction.registeredActionInfos.Count;
				for (int n = 0; n < maxInfo; n++) {
					if (name == UserAction.registeredActionInfos[n].DisplayName) {
						info = UserAction.registeredActionInfos[n];
						break;
					}
				}
			}
			return info;
		}




		/// <summary>
		/// 動作を表す文字列から属性情報を参照して返します。
		/// </summary>
		/// <param name="name">動作を表す文字列。</param>
		/// <returns>属性情報を返す。</returns>
		internal static CtActionAttribute FindActionInfoByName(string name)
		{
			CtActionAttribute info = null;
			// Alternative names are redirected by recursion before the scan: ReadRdb to ReadFile,
			// WriteRdb to WriteFile, CallTranscription to Relate, CallAssist to Assist,
			// CallSelection to Connect, ClickButton to Command; none of the targets is itself an
			// alias, so each recursion ends after one step.
			if (name == "ReadRdb") {
				info = FindActionInfoByName("ReadFile");
			} else if (name == "WriteRdb") {
				info = FindActionInfoByName("WriteFile");
			} else if (name == "CallTranscription") {
				info = FindActionInfoByName("Relate");
			} else if (name == "CallAssist") {
				info = FindActionInfoByName("Assist");
			} else if (name == "CallSelection") {
				info = FindActionInfoByName("Connect");
			} else if (name == "ClickButton") {
				info = FindActionInfoByName("Command");
			} else {
				// String == is an exact, case-sensitive comparison, so a name differing only in
				// case does not match and falls through to Undefined.
				int maxInfo = UserAction.registeredActionInfos.Count;
				for (int n = 0; n < maxInfo; n++) {
					if (name == UserAction.registeredActionInfos[n].Name) {
						info = UserAction.registeredActionInfos[n];
						break;
					}
				}
			}

			// 見つからなかった場合は未定義を返す
			if (info == null) {
				// A new instance is built on every miss, with ActionTypes.Undefined and
				// ModifierTypes.None, so repeated misses return distinct objects.
				info = new CtActionAttribute(null, "Undefined", "", ActionTypes.Undefined, ModifierTypes.None);
			}
			return info;
		}




		/// <summary>
		/// 登録されている属性情報の表示名の配列を返します。
		/// </summary>
		/// <returns>属性情報の表示名からなる配列の参照。</returns>
		internal static string[] GetDisplayNames()
		{
			// The array follows registry order, so index n here matches registeredActionInfos[n].
			int max = registeredActionInfos.Count;
			string[] infos = new string[max];
			for (int n = 0; n < max; n++) {
				infos[n] = UserAction.registeredActionInfos[n].DisplayName;
			}
			return infos;
		}




		/// <summary>
		/// アクションが参照するプロジェクト仕様情報を参照します。
		/// </summary>
		/// <value>このアクションのプロジェクト仕様情報。</value>
		public Project Project {
			// Delegates to the owning command on every read; nothing is cached on the action.
			get { return this.command.Project; }
		}




		/// <summary>
		/// アクションが定義されている行の番号。
		/// </summary>
		/// <value>
		/// コマンドによって解析された動作を構築する設定文のテキストの行番号。
		/// </value>
		public int LineNo {
			get { return lineNo; }
			set { lineNo = value; }
		}
		/// <summary>
		/// アクションに割り当てられている動作属性。
		/// </summary>
		/// <value>リフレクション参照したメソッドに付与されていた属性情報。</value>
		public CtActionAttribute Info {
			// Set only by Create in this class, so it stays null for an action built any other
			// way.
			get { return this.actionInfo; }
		}

		/// <summary>
		/// 変数情報を表すテキストを設定、または表示する。
		/// </summary>
		/// <value>
		/// 登録された変数情報テキスト
		/// </value>
		public virtual string Modifier {
			// Virtual; the base implementation stores and returns the text unchanged.
			get { return this.modifier; }
			set { this.modifier = value; }
		}
		/// <summary>アクションに設定されているパラメータリスト。</summary>
		/// <value>パラメータのテキスト表現の等価な参照配列。</value>
		/// <remarks>
		/// 文脈情報やユーザインタフェースオブジェクトの等価なテキスト表現はその識別情報を返す。
		/// </remarks>
		public List<string> ParameterList {
			// Builds a fresh list on each read, so edits to the returned list do not affect the
			// action; null slots stay null so indices stay aligned with parameterList.
			get {
				List<string> list = new List<string>();
				foreach (IUserActionParameter parameter in this.parameterList) {
					if (parameter != null) {
						list.Add(parameter.Text);
					} else {
						list.Add(null);
					}
				}
				return list;
			}
			// Replaces every parameter with a TextParameter, discarding any declaration or
			// expression parameters previously resolved by SetParameters.
			set {
				this.parameterList.Clear();
				for (int n = 0; n < value.Count; n++) {
					this.parameterList.Add(new TextParameter(value[n]));
				}
			}
		}
		/// <summary>動作の内部表現。</summary>
		/// <value>パラメータのリストを含む内部表現の仮想プロパティ。</value>
		internal List<IUserActionParameter> ActionParameters {
			// Returns the live list, unlike ParameterList, so internal callers see and change the
			// stored parameters directly.
			get { return this.parameterList; }
		}




		/// <summary>
		/// 動作の記述上のインデックスに対応する記述を参照します。
		/// </summary>
		/// <param name="index">記述の位置を特定するための記述上のインデックス。</param>
		/// <returns>
		/// 記述上のインデックスが0から、記述の数 -1 の範囲にある場合には、インデックス上の記述のテキストを返す。
		/// それ以外の場合、またはパラメータが設定されていないインデックスだった場合には nothing を返す。
		/// </returns>
		public string GetParameterString(int index)
		{
			// Null is returned both for an index past the end and for a gap left by the null
			// padding in SetParameter.
			IUserActionParameter parameter = this.GetParameter(index);
			if (parameter == null) {
				return null;
			}
			return parameter.Text;
		}




		/// <summary>
		/// 記述を含む配列の参照を返します。
		/// </summary>
		/// <param name="index">記述の位置を特定するための記述上のインデックス。</param>
		/// <returns>
		/// 対象となる記述に改行文字が含まれていない場合には、対象の記述要素を含む配列を返す。
		/// 対象となる記述に改行文字が含まれている場合には、改行文字でテキストを分割した要素を含む配列を返す。
		/// </returns>
		public string[] GetParameterArray(int index)
		{
			IUserActionParameter parameter = this.GetParameter(index);
			string str;
			if (parameter != null) {
				str = parameter.Text;
			} else {
				str = "";
			}
			// Splits on '\n' only, so with "\r\n" line ends each part except the last keeps a
			// trailing '\r'; a missing parameter gives a one-element array holding an empty
			// string.
			return str.Split('\n');
		}




		/// <summary>
		/// 動作の記述上のインデックスに対応する記述を参照します。
		/// </summary>
		/// <param name="n">記述の位置を特定するための記述上のインデックス。</param>
		/// <returns>
		/// 記述上のインデックスが0から、記述の数 -1 の範囲にある場合には、インデックス上の記述のテキストを返す。
		/// それ以外の場合、またはパラメータが設定されていないインデックスだった場合には nothing を返す。
		/// </returns>
		public virtual IUserActionParameter GetParameter(int n)
		{
			// Only the upper bound is checked; any index from Count upward returns null.
			if (n < parameterList.Count) {
				return parameterList[n];
			}
			return null;
		}
		/// <summary>
		/// 動作の記述のリストを設定する。
		/// </summary>
		/// <param name="values">記述の配列参照</param>
		public virtual void SetParameters(params string[] values)
		{
			// Some action types resolve particular positions into declaration or expression
			// parameters instead of text; this needs Info, so the action must come from Create.
			switch (this.Info.Type) {
				// AddValues reads values[0], values[1] and values[2] directly, so it expects at
				// least three values and ignores any beyond; position 1 becomes a context
				// reference when the project knows that name, and position 2 becomes that
				// context's property when found, otherwise each stays text.
				case ActionTypes.AddValues:
					this.SetParameter(0, values[0]);
					Context contextAddValues = this.Project.GetContext(values[1]);
					if (contextAddValues == null) {
						this.SetParameter(1, values[1]);
						this.SetParameter(2, values[2]);
					} else {
						this.SetParameter(1, new DeclarationParameter(contextAddValues));
						Context.Property propertyAddValues = contextAddValues.GetProperty(values[2]);
						if (propertyAddValues != null) {
							this.SetParameter(2, new DeclarationParameter(propertyAddValues));
						} else {
							this.SetParameter(2, values[2]);
						}
					}
					break;

				// Only position 1 is looked up as a context target; e.g. values {"A","B","C"} give
				// text A, a declaration for B if FindTarget finds it (text B otherwise), and text
				// C.
				case ActionTypes.ExcelPrintSheet:
					for (int n = 0; n < values.Length; n++) {
						if (n == 1) {
							this.SetParameter(n, values[n], ModifierTypes.Context);
						} else {
							this.SetParameter(n, values[n]);
						}
					}
					break;

				// TestCompare and Loop (below) both treat position 0 as a context target and every
				// later position as text.
				case ActionTypes.TestCompare:
					for (int n = 0; n < values.Length; n++) {
						if (n == 0) {
							this.SetParameter(n, values[n], ModifierTypes.Context);
						} else {
							this.SetParameter(n, values[n]);
						}
					}
					break;

				case ActionTypes.Loop:
					for (int n = 0; n < values.Length; n++) {
						if (n == 0) {
							this.SetParameter(n, values[n], ModifierTypes.Context);
						} else {
							this.SetParameter(n, values[n]);
						}
					}
					break;

				// Position 0 is parsed as a Boolean expression against the command's TargetContext
				// and resolved immediately; the remaining positions are text.
				case ActionTypes.CallIf:
					for (int n = 0; n < values.Length; n++) {
						if (n == 0) {
							SetExpressionParameter(n, values[n], Model.DataTypes.Boolean, command.TargetContext);
						} else {
							this.SetParameter(n, values[n]);
						}
					}
					break;

				// Same Boolean expression handling as CallIf, but the context comes from this
				// action viewed as a ContextUserAction rather than from the command.
				case ActionTypes.Validate:
					for (int n = 0; n < values.Length; n++) {
						if (n == 0) {
							ContextUserAction action = this as ContextUserAction;
							SetExpressionParameter(n, values[n], Model.DataTypes.Boolean, action.TargetContext);
						} else {
							this.SetParameter(n, values[n]);
						}
					}
					break;

				// Every other type stores all values as text, position by position.
				default:
					for (int n = 0; n < values.Length; n++) {
						this.SetParameter(n, values[n]);
					}
					break;
			}
		}
		/// <summary>
		/// Builds an expression from the text with the project, context and expected result type,
		/// resolves it at once, and stores it, so the stored ExpressionParameter already holds a
		/// resolved ExpressionSet.
		/// </summary>
		internal void SetExpressionParameter(int index, string text, Model.DataTypes dataType, Context context)
		{
			ExpressionSet expSet = new ExpressionSet(text, command.Project, context, dataType);
			expSet.Resolve();
			SetParameter(index, new ExpressionParameter(expSet));
		}




		/// <summary>
		/// この動作の文字列パラメータを設定します。
		/// </summary>
		/// <param name="n">記述上のインデックス。</param>
		/// <param name="value">設定する文字列パラメータ。</param>
		public void SetParameter(int n, string value)
		{
			// Wraps the string with no lookup; a null string is wrapped too, so the slot is filled
			// rather than left null.
			this.SetParameter(n, new TextParameter(value));
		}
		internal void SetParameter(int n, string value, ModifierTypes modifierType)
		{
			// Looks up a declaration of the given kind by its text; a match is stored as a
			// reference, otherwise the original text is kept, so an unresolved name is not an
			// error here.
			IContexerDeclaration ref_info = UserCommand.FindTarget(this.Project, modifierType, value);
			IUserActionParameter parameter;
			if (ref_info != null) {
				parameter = new DeclarationParameter(ref_info);
			} else {
				parameter = new TextParameter(value);
			}
			this.SetParameter(n, parameter);
		}




		/// <summary>
		/// この動作のパラメータを設定します。
		/// </summary>
		/// <param name="n">記述上のインデックス。</param>
		/// <param name="value">設定するパラメータ。</param>
		public virtual void SetParameter(int n, IUserActionParameter value)
		{
			// Pads with nulls up to index n so any index can be set; e.g. with one entry, setting
			// index 3 adds nulls at 1, 2 and 3 and then replaces index 3.
			if (n >= parameterList.Count) {
				for (int x = parameterList.Count; x < n + 1; x++) {
					parameterList.Add(null);
				}
			}
			// An existing entry at n is overwritten without any check of its kind.
			parameterList[n] = value;
		}




		/// <summary>
		/// この行のコメントを記憶または表示します。
		/// </summary>
		/// <value>文脈からのコメント。</value>
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}




		/// <summary>
		/// コマンドへの参照。
		/// </summary>
		/// <value>動作の記述を記録するコマンド。</value>
		public UserCommand Command {
			get { return this.command; }
		}
		/// <summary>
		/// 実行判定となる位置の命令がスキップされる場合にtrueを返す。
		/// </summary>
		/// <value>スキップの有無。</value>
		public bool Skip {
			// A plain flag with no logic in this class; it only records the value assigned.
			get { return skip; }
			set { skip = value; }
		}




		/// <summary>
		/// コマンドに含まれる動作であることと行番号を返す。
		/// </summary>
		/// <value>コマンド識別情報と行番号の文字列の連結。</value>
		/// <example>
		/// KOKAI_SET_0000:01行目
		/// </example>
		public string Location {
			// E.g. a command Id of X and lineNo 12 give "X:12行目".
			get { return this.command.Id + ":" + lineNo + "行目"; }
		}




		/// <summary>
		/// この動作に割り当てられている識別情報を参照、または記憶する。
		/// </summary>
		/// <value>動作を識別する文字列または空の参照。</value>
		public string Id {
			// Id is always derived from Location, and the setter discards its value, so an
			// action's Id changes only with its command's Id or its LineNo.
			get { return this.Location; }
			set { }
		}




		/// <summary>
		/// コマンドが参照する文脈情報、ユーザインタフェースの更新のために再割当する。
		/// </summary>
		/// <param name="baseAction">参照される元になるアクション。</param>
		/// <param name="modifier">これを含むコマンドの再割当情報の記録。</param>
		/// <remarks>
		/// 再割当情報には、現在の文脈情報配列の要素や、一覧、入力フォームなどに含まれるオブジェクトを再参照するための情報を含む。
		/// </remarks>
		internal void CopyParametersFrom(UserAction baseAction, CopyOptions modifier)
		{
			// Walks the source action's parameters by index, padding this list with null so each
			// index exists before it may be assigned.
			for (int n = 0; n < baseAction.parameterList.Count; n++) {
				IUserActionParameter parameter = baseAction.parameterList[n];
				if (parameterList.Count <= n) {
					parameterList.Add(null);
				}
				// Only declaration parameters are remapped; text and expression parameters, and
				// declarations whose target has no entry in the matching map, leave whatever this
				// action already holds at that index (null if it was just padded).
				if (parameter is DeclarationParameter) {
					IContexerDeclaration baseCommon = ((DeclarationParameter)parameter).Declaration;
					// Type checks run in the order Context, Frame, Navigation, UserCommand,
					// Context.Relation; a declaration of any other kind is not touched.
					if (baseCommon is Context) {
						Context baseContext;
						// Contexts go through TryGetCopiedContext on the options instead of a
						// direct dictionary lookup like the other kinds.
						if (modifier.TryGetCopiedContext((Context)baseCommon, out baseContext) == true) {
							parameterList[n] = new DeclarationParameter(baseContext);
						}
					} else if (baseCommon is Frame) {
						Frame baseFrame;
						if (modifier.frameMap.TryGetValue((Frame)baseCommon, out baseFrame) == true) {
							parameterList[n] = new DeclarationParameter(baseFrame);
						}
					} else if (baseCommon is Navigation) {
						Navigation baseNavigation;
						if (modifier.navigationMap.TryGetValue((Navigation)baseCommon, out baseNavigation) == true) {
							parameterList[n] = new DeclarationParameter(baseNavigation);
						}
					} else if (baseCommon is UserCommand) {
						UserCommand baseUserCommand;
						if (modifier.commandMap.TryGetValue((UserCommand)baseCommon, out baseUserCommand) == true) {
							parameterList[n] = new DeclarationParameter(baseUserCommand);
						}
					} else if (baseCommon is Context.Relation) {
						Context.Relation baseRelation;
						if (modifier.contextRelationMap.TryGetValue((Context.Relation)baseCommon, out baseRelation) == true) {
							parameterList[n] = new DeclarationParameter(baseRelation);
						}
					}
				}
			}
		}




		/// <summary>
		/// デバッグ目的でアクションの名前と動作の名前を出力のために文字列化して返す。
		/// </summary>
		/// <returns>出力のためにアクションの名前と動作の名前を文字列化したもの。</returns>
		public override string ToString()
		{
			// Combines the attribute's text with the runtime class name, e.g. a ContextUserAction
			// prints its attribute text followed by "(ContextUserAction)".
			return string.Format("{0}({1})", this.actionInfo.ToString(), this.GetType().Name);
		}




		/// <summary>
		/// アクションクラスの属性情報を初期化します。
		/// </summary>
		/// <param name="executeMethods">実行メソッドの参照情報。</param>
		/// <remarks>
		/// 実行メソッドに付与されている動作属性を収集し、属性情報の一覧として記録します。
		/// 既に初期化されている場合には何もしません。
		/// </remarks>
		internal static void LoadActionInfos(Dictionary<ActionTypes, UserCommandService.ExecuteActionHandler> executeMethods)
		{
			// 一度だけ初期化する
			if (UserAction.registeredActionInfos != null) {
				// The registry is built only once; later calls, even with a different handler map,
				// have no effect.
				return;
			}

			// アクション動作用の属性クラスの一覧を得る
			UserAction.registeredActionInfos = new List<CtActionAttribute>();
			// Registration order follows the dictionary's enumeration of handlers, and that order
			// decides which attribute wins in the linear lookups above.
			foreach (UserCommandService.ExecuteActionHandler method in executeMethods.Values) {
				// inherit is false, so only attributes declared directly on the handler's method
				// are read; a handler without one is not registered.
				object[] attributes = method.Method.GetCustomAttributes(typeof(CtActionAttribute), false);
				if (attributes.Length > 0) {
					// If a method carries several CtActionAttribute instances, only the first
					// returned is registered.
					CtActionAttribute action = attributes[0] as CtActionAttribute;
					UserAction.registeredActionInfos.Add(action);
				}
			}
		}




		/// <summary>すべてのアクションの属性情報の列挙型参照。</summary>
		internal static List<CtActionAttribute> registeredActionInfos = null;
	}
}
