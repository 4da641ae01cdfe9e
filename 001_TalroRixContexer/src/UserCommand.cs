/*
 * Models a user-defined command: its trigger, where its button is placed, an optional preset kind,
 * its target context and sheet, and an ordered list of UserAction objects. Trigger values convert
 * to and from stored names and user-facing labels through CommandTriggerTable. The TargetContext
 * and BelongsContext setters keep each Context's command list in step by unregistering from the
 * old context and registering with the new one. CopyFrom copies settings and then rebuilds the
 * actions, re-pointing actions that aimed at the source's own target to this command's target.
 * CompareTo puts button-triggered commands first, ordered by sortOrder, and orders the rest by id.
 */
namespace TalroRix.Contexer
{
	using System;
	using System.Threading;
	using System.Collections.Generic;

	/// <summary>
	/// ユーザー定義のアクションを管理するクラスです。
	/// </summary>
	public class UserCommand : IComparable, IContexerDeclaration
	{

		// ボタンの配置方法です。
		internal enum CommandButtonPlaceType
		{
			/// <summary>
			/// PlaceTypeName maps these to the stored strings "Sheet", "Table", "Panel", "All" and
			/// "Default". AllSheet and Sheet are the placements that make a Button command
			/// sheet-bound in ForFrame, IsOnSheet and TargetContext.
			/// </summary>
			Sheet,		// 編集シートにボタンを配置します。
			Table,		// 編集子画面の表にボタンを配置します。
			Panel,		// パネル画面にボタンを配置します。
			AllSheet,	// 全シートに共通のボタンを配置します。
			Preset,		// 規定のボタが配置されます。
		}

		// ボタンの動作種類です。
		internal enum PresetButtonType
		{
			/// <summary>
			/// Any value other than None makes IsSystemCommand true. PresetButtonToString and
			/// StringToPresetButton convert these to the names that UpdatePresetId puts into ids.
			/// </summary>
			Register,		// 登録[F2]
			Cancel,			// 取消[F3]
			New,			// 作成[F4]
			Delete,			// 削除[F6]
			None,			// ユーザー定義
			FuncButton,		// 機能ボタン
		}

		internal const int Slot30 = 30;

		internal const int Slot1 = 1;
		internal const int Slot2 = 2;
		internal const int Slot3 = 3;
		internal const int Slot4 = 4;
		internal const int Slot5 = 5;
		internal const int Slot6 = 6;
		internal const int Slot7 = 7;
		internal const int Slot8 = 8;
		internal const int Slot9 = 9;
		internal const int Slot10 = 10;
		internal const int Slot11 = 11;
		internal const int Slot12 = 12;
		internal const int Slot13 = 13;
		internal const int Slot14 = 14;
		internal const int Slot15 = 15;
		internal const int Slot16 = 16;
		internal const int Slot17 = 17;
		internal const int Slot18 = 18;
		internal const int Slot19 = 19;
		internal const int Slot20 = 20;
		internal const int Slot21 = 21;
		internal const int Slot22 = 22;
		internal const int Slot23 = 23;

		/// <summary>
		/// The same spellings that PresetButtonToString returns for the matching preset kinds.
		/// </summary>
		internal const string RegisterLabel = "Register";
		internal const string CancelLabel = "Cancel";
		internal const string DeleteLabel = "Delete";
		internal const string NewLabel = "New";

		/// <summary>
		/// Also serves as the sort key between non-button commands, and as the fallback for
		/// DisplayText and Location.
		/// </summary>
		private string id;
		private AppTemplate template;
		private string originId;
		private string remark;
		private string description;
		/// <summary>
		/// The raw stored target. The TargetContext getter hides it for some triggers and
		/// placements, so code that needs the stored value reads this field directly.
		/// </summary>
		private Context targetContext;
		/// <summary>
		/// TargetSheet returns this for Sheet- or Table-placed buttons, and for other triggers only
		/// when no target context is set.
		/// </summary>
		private Frame targetSheet;
		/// <summary>
		/// GetEffectiveContext prefers this over TargetContext.
		/// </summary>
		private Context belongsContext;
		private string buttonText;
		private int buttonWidth;
		private bool isMarked;
		private ActivationType activationMode;
		private TriggerType trigger;
		private CommandButtonPlaceType placeType;
		private bool showButton;
		/// <summary>
		/// None marks an ordinary user-defined command rather than a system or function button.
		/// </summary>
		private PresetButtonType presetType = PresetButtonType.None;
		private FuncButtonType funcType;
		private IContexerDeclaration funcTarget;
		/// <summary>
		/// Ordered list of actions. Index 0 is what IsRelationButton and StartsWithSwitchSheet
		/// inspect.
		/// </summary>
		private List<UserAction> actionList = new List<UserAction>();
		private Project project;

		internal struct CommandTriggerInfo
		{
			/// <summary>
			/// Name is the stored identifier used by TriggerName; DisplayName is the user-facing
			/// label used by TriggerDisplayName.
			/// </summary>
			internal string Name;
			internal string DisplayName;
			internal TriggerType Type;

			public CommandTriggerInfo( string name, string displayName, TriggerType type )
			{
				Name = name;
				DisplayName = displayName;
				Type = type;
				return;
			}

			/// <summary>
			/// Scans CommandTriggerTable linearly for the first exact label match. A null, empty or
			/// unknown label falls back to Button; for example, "ボタン" yields Button.
			/// </summary>
			internal static TriggerType FindTriggerByDisplayName( string triggerName )
			{
				TriggerType result = TriggerType.Button;
				if( !String.IsNullOrEmpty( triggerName ) )
				{
					CommandTriggerInfo[] infos = CommandTriggerTable;
					int num = infos.Length;
					for( int i = 0; i < num; i++ )
					{
						if( infos[i].DisplayName == triggerName )
						{
							result = infos[i].Type;
							break;
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The stored names do not always match the enum member names: "Input" maps to Registered,
		/// "Initialize" to EnterSheet and "Finalize" to LeaveSheet.
		/// </summary>
		internal static class CommandTriggers
		{
			internal static CommandTriggerInfo NoneTrigger = new CommandTriggerInfo( "None", "なし", TriggerType.None );
			internal static CommandTriggerInfo ButtonTrigger = new CommandTriggerInfo( "Button", "ボタン", TriggerType.Button );
			internal static CommandTriggerInfo ValidateTrigger = new CommandTriggerInfo( "Validate", "確定前", TriggerType.Validate );
			internal static CommandTriggerInfo InputTrigger = new CommandTriggerInfo( "Input", "確定後", TriggerType.Registered );
			internal static CommandTriggerInfo AddTrigger = new CommandTriggerInfo( "Add", "行追加後", TriggerType.Added );
			internal static CommandTriggerInfo TouchedRecordsTrigger = new CommandTriggerInfo( "TouchedRecords", "行増減時", TriggerType.TouchedRecords );
			internal static CommandTriggerInfo SelectedRecordTrigger = new CommandTriggerInfo( "SelectedRecord", "行選択時", TriggerType.SelectedRecord );
			internal static CommandTriggerInfo InitializeTrigger = new CommandTriggerInfo( "Initialize", "切替後", TriggerType.EnterSheet );
			internal static CommandTriggerInfo FinalizeTrigger = new CommandTriggerInfo( "Finalize", "切替前", TriggerType.LeaveSheet );
			internal static CommandTriggerInfo ReadTrigger = new CommandTriggerInfo( "Read", "読込後", TriggerType.Read );
			internal static CommandTriggerInfo WriteTrigger = new CommandTriggerInfo( "Write", "書出前", TriggerType.Write );
			internal static CommandTriggerInfo AppStartTrigger = new CommandTriggerInfo( "AppStart", "起動時", TriggerType.AppStart );
			internal static CommandTriggerInfo AppEndTrigger = new CommandTriggerInfo( "AppEnd", "終了時", TriggerType.AppEnd );
			internal static CommandTriggerInfo TestTrigger = new CommandTriggerInfo( "Test", "テスト", TriggerType.Test );
		}

		/// <summary>
		/// コマンドが有効になる条件です。
		/// </summary>
		internal enum ActivationType
		{
			None,		// 指定なし
			Selection,	// 選択行が存在する場合のみ
			Editing,	// 編集中の場合のみ
			ExistRows,	// 行が存在している場合のみ
			Insertable,	// 新規行が編集中、または追加可能な場合のみ
		}

		// TimerInfo 構造体
		//    タイマーで進行中のアクション実行用データを保持します。
		internal struct TimerInfo
		{
			internal UserCommand Command;
			internal Timer Timer;

			internal TimerInfo( UserCommand command, Timer timer )
			{
				Command = command;
				Timer = timer;
			}

		}

		/// <summary>
		/// 機能ボタン種類です。
		/// <seealso cref="UserCommand.FuncButtonType"/>
		/// <seealso cref="TargetSheet"/>
		/// </summary>
		[EnumNames(new string[] { "Sheet", "Navigation", "AssistForm", "Panel", "PanelForm", "PanelDialog", "LoadApp", "HomeMenu", "ExitApp", "CloseDialog" }) ]
		internal enum FuncButtonType
		{
			// The EnumNames attribute lists the names in member order, and SetFuncButton(string,
			// string) resolves a stored name through it.
			Sheet,
			Navigation,
			AssistForm,
			Panel,
			PanelForm,
			PanelDialog,
			LoadApp,
			HomeMenu,
			ExitApp,
			CloseDialog,
		}

		/// <summary>
		/// コマンド起動のトリガーです。
		/// </summary>
		internal enum TriggerType
		{
			None,				// 手動実行
			Button,				// ボタン操作
			Validate,			// 確定時（確定前）
			Registered,			// 確定時（確定後）
			Added,				// 行追加時
			TouchedRecords,		// レコードタッチ時
			SelectedRecord,		// 行選択時
			EnterSheet,			// 応用編前景化
			LeaveSheet,			// 応用編背景化
			Read,				// 応用編読込後
			Write,				// 応用編書出し前
			AppStart,			// アプリ起動直後
			AppEnd,				// アプリ終了
			Test,				// 応用編読込後（ユーザ編集）
		}

		/// <summary>
		/// リストボックスに登録するときなどの整列順に使用します。
		/// </summary>
		/// <param name="obj">比較対象のオブジェクト</param>
		/// <returns>比較結果</returns>
		public int CompareTo( Object obj )
		{
			// obj must be a non-null UserCommand; otherwise the cast or the field reads throw.
			int result;
			var target = ( UserCommand )obj;
			if( trigger == TriggerType.Button && target.trigger == TriggerType.Button )
			{
				// Two buttons compare by sortOrder difference: 2 versus 5 gives -3. Two buttons
				// that both keep the default -1 compare equal.
				result = sortOrder - target.sortOrder;
			}
			else if( trigger == TriggerType.Button || target.trigger == TriggerType.Button )
			{
				// Buttons sort ahead of commands with other triggers.
				result = trigger == TriggerType.Button ? -1 : 1;
			}
			else
			{
				// Neither side is a button, so the order falls back to String.CompareTo on the
				// ids.
				result = id.CompareTo( target.id );
			}
			return result;
		}

		public override string ToString()
		{
			// An id of "Save" gives "Save(UserCommand)". GetType reports the runtime type name.
			return String.Format( "{0}({1})", id, GetType().Name );
		}

		/// <summary>
		/// -1 until assigned. CompareTo uses it only when both commands are Button-triggered.
		/// </summary>
		private int sortOrder = -1;

		private bool isVisible = true;

		private bool isEditable = true;

		/// <summary>
		/// コマンドのIDを取得、設定します。
		/// </summary>
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		internal AppTemplate Template
		{
			get
			{
				return template;
			}
			set
			{
				template = value;
			}
		}

		public string OriginId
		{
			get
			{
				return originId;
			}
			set
			{
				originId = value;
			}
		}

		public string Remark
		{
			get
			{
				return remark;
			}
			set
			{
				remark = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		internal bool IsVisible
		{
			get
			{
				return isVisible;
			}
			set
			{
				isVisible = value;
			}
		}

		internal bool IsMarked
		{
			get
			{
				return isMarked;
			}
			set
			{
				isMarked = value;
			}
		}

		internal ActivationType ActivationMode
		{
			get
			{
				return activationMode;
			}
			set
			{
				activationMode = value;
			}
		}

		public Project Project
		{
			get
			{
				return project;
			}
		}

		/// <summary>
		/// システムコマンドか
		/// </summary>
		public bool IsSystemCommand
		{
			get
			{
				// FuncButton presets count as system commands too.
				return presetType != PresetButtonType.None;
			}
		}

		/// <summary>
		/// 機能ボタンか
		/// </summary>
		public bool IsFuncButton
		{
			get
			{
				return presetType == PresetButtonType.FuncButton;
			}
		}

		/// <summary>
		/// 編集画面固有か
		/// </summary>
		public bool ForFrame
		{
			get
			{

				// True for Button commands placed on a sheet or on all sheets, and for the
				// EnterSheet and LeaveSheet triggers. Every other trigger, None included, gives
				// false.
				switch( trigger )
				{
					case TriggerType.Button:
						return ( placeType == CommandButtonPlaceType.AllSheet ) || ( placeType == CommandButtonPlaceType.Sheet );

					case TriggerType.EnterSheet:
					case TriggerType.LeaveSheet:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// リレーション呼出しだけを行うボタンかどうかを取得します。
		/// </summary>
		internal bool IsRelationButton
		{
			get
			{
				// True only when the command is Button-triggered and has exactly one
				// RelationUserAction with a non-null relation whose kind matches the action type:
				// Transcription with CallTranscription, Assist with CallAssist, or Selection with
				// CallSelection.
				if( actionList.Count != 1 )
				{
					return false;
				}
				if( Trigger != TriggerType.Button )
				{
					return false;
				}
				var action = actionList[0] as RelationUserAction;
				if( action == null )
				{
					return false;
				}
				Context.Relation relation = action.Relation;
				if( relation == null )
				{
					return false;
				}
				if( relation.RelationType == Context.Relation.RelationTypes.Transcription && action.Info.Type == UserAction.ActionTypes.CallTranscription )
				{
					return true;
				}
				if( relation.RelationType == Context.Relation.RelationTypes.Assist && action.Info.Type == UserAction.ActionTypes.CallAssist )
				{
					return true;
				}
				if( relation.RelationType != Context.Relation.RelationTypes.Selection || action.Info.Type != UserAction.ActionTypes.CallSelection )
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// ボタン名を決定します。
		/// </summary>
		internal string DisplayText
		{
			get
			{
				// A null or empty button text falls back to the command id.
				if( !String.IsNullOrEmpty( buttonText ) )
				{
					return buttonText;
				}
				else
				{
					return Id;
				}
			}
		}

		internal void ReplaceTargetContext( Context newTargetContext )
		{
			// Actions are re-pointed while the old field value is still at hand. The field is then
			// assigned directly, so unlike the TargetContext setter this does not touch either
			// context's command list.
			ReplaceContextInActions( targetContext, newTargetContext );
			targetContext = newTargetContext;
		}

		internal void ReplaceContextInActions( Context oldTargetContext, Context newTargetContext )
		{
			foreach( UserAction action in actionList )
			{
				// Only ContextUserAction entries that refer to the same old context instance are
				// changed.
				if( action is ContextUserAction )
				{
					var relativeContextAction = action as ContextUserAction;
					if( relativeContextAction.TargetContext == oldTargetContext )
					{
						relativeContextAction.TargetContext = newTargetContext;
					}
				}
			}
		}

		internal void UpdatePresetId()
		{
			// Only Preset-placed commands with a preset kind rebuild their id. For example, target
			// id "Order" with Register gives "Order_Register". targetContext must be set by this
			// point.
			if( placeType != CommandButtonPlaceType.Preset )
			{
				return;
			}
			if( presetType == PresetButtonType.None )
			{
				return;
			}
			id = targetContext.Id + "_" + PresetButtonToString( presetType );
		}

		internal bool IsOnSheet( Frame frame )
		{
			Frame tatgetFrame = TargetSheet;
			// && binds tighter than ||, so AllSheet is on every frame, while Sheet placement
			// requires TargetSheet to be this same non-null frame.
			return placeType == CommandButtonPlaceType.AllSheet || placeType == CommandButtonPlaceType.Sheet && ( tatgetFrame != null && tatgetFrame == frame );
		}

		internal void SetFuncButton( string funcTypeName, string contextId )
		{
			// The stored name is turned into an enum value through the EnumNames attribute, and
			// the overload then resolves the target.
			funcType = EnumNamesAttribute.GetValueByName<FuncButtonType>( funcTypeName );
			SetFuncButton( funcType, contextId );
		}

		internal void SetFuncButton( FuncButtonType type, string contextId )
		{
			funcType = type;
			funcTarget = ResolveFuncTarget( type, contextId );
		}

		private IContexerDeclaration ResolveFuncTarget( FuncButtonType type, string contextId )
		{
			// Resolves the target by kind: a frame, a navigation, a context relation, a context
			// for the three Panel kinds, or, for LoadApp, the SiteContext project entry with a
			// matching id. HomeMenu, ExitApp, CloseDialog and an unmatched LoadApp all return
			// null.
			switch( type )
			{
				case FuncButtonType.Sheet:
					return project.GetFrame( contextId );
				case FuncButtonType.Navigation:
					return project.FindNavigation( contextId );
				case FuncButtonType.AssistForm:
					return project.FindContextRelation( contextId );
				case FuncButtonType.Panel:
				case FuncButtonType.PanelForm:
				case FuncButtonType.PanelDialog:
					return project.GetContext( contextId );
				case FuncButtonType.LoadApp:
					ProjectEntry[] list = SiteContext.GetProjects();
					if( list != null )
					{
						var num = list.Length;
						for( var num2 = 0; num2 < num; num2++ )
						{
							if( list[num2].id == contextId )
							{
								return list[num2];
							}
						}
					}
					break;
				case FuncButtonType.HomeMenu:
				case FuncButtonType.ExitApp:
				case FuncButtonType.CloseDialog:
					break;
			}
			return null;
		}

		/// <summary>
		/// Looks up an action modifier's target by name in the given project. Any other modifier
		/// kind gives null.
		/// </summary>
		internal static IContexerDeclaration FindTarget( Project project, UserAction.ModifierTypes modifierType, string name )
		{
			IContexerDeclaration result;
			switch( modifierType )
			{
				case UserAction.ModifierTypes.Context:
					result = project.GetContext( name );
					break;
				case UserAction.ModifierTypes.Sheet:
					result = project.GetFrame( name );
					break;
				case UserAction.ModifierTypes.Relation:
					result = project.FindContextRelation( name );
					break;
				case UserAction.ModifierTypes.Command:
					result = project.FindCommand( name );
					break;
				default:
					result = null;
					break;
			}
			return result;
		}

		/// <summary>
		/// Each TriggerType appears exactly once. Every lookup scans in this order and takes the
		/// first match; a trigger missing from the table would make TriggerName and
		/// TriggerDisplayName return "".
		/// </summary>
		internal static CommandTriggerInfo[] CommandTriggerTable = {
			CommandTriggers.NoneTrigger,
			CommandTriggers.ButtonTrigger,
			CommandTriggers.ValidateTrigger,
			CommandTriggers.InputTrigger,
			CommandTriggers.AddTrigger,
			CommandTriggers.SelectedRecordTrigger,
			CommandTriggers.TouchedRecordsTrigger,
			CommandTriggers.InitializeTrigger,
			CommandTriggers.FinalizeTrigger,
			CommandTriggers.ReadTrigger,
			CommandTriggers.WriteTrigger,
			CommandTriggers.AppStartTrigger,
			CommandTriggers.AppEndTrigger,
			CommandTriggers.TestTrigger
		};

		// UserCommand クラスのインスタンスを生成します。
		internal UserCommand( Project project, string commandName )
		{
			// Only the project and id are set here. The other fields keep their defaults: trigger
			// None, placement Sheet, preset None, sortOrder -1, and visible and editable true.
			this.project = project;
			id = commandName;
		}

		internal void CopyFrom( UserCommand source )
		{
			// Neither step copies id, sortOrder, targetContext, targetSheet or belongsContext, so
			// this command keeps its own values and the copied actions are re-pointed to them.
			CopyProperties( source );
			CopyActions( source );
		}

		internal void CopyProperties( UserCommand source )
		{
			// originId is copied only when this project has a template for the source's project;
			// otherwise the current originId stays. remark, isMarked, funcType, funcTarget and
			// isEditable are not copied.
			template = project.FindTemplate( source.Project );
			if( template != null )
			{
				originId = source.originId;
			}
			buttonText = source.buttonText;
			showButton = source.showButton;
			buttonWidth = source.buttonWidth;
			trigger = source.trigger;
			placeType = source.placeType;
			presetType = source.presetType;
			description = source.description;
			isVisible = source.isVisible;
			activationMode = source.activationMode;
		}

		internal void CopyActions( UserCommand source )
		{
			// Existing actions are dropped. Each copy is created with this command as owner, and
			// its first three parameter strings, modifier, comment and skip flag are carried over.
			actionList.Clear();
			foreach( UserAction action in source.ActionList )
			{
				UserAction copy = UserAction.Create( this, action.Info );
				copy.Modifier = action.Modifier;
				copy.SetParameters( new string[] { action.GetParameterString( 0 ), action.GetParameterString( 1 ), action.GetParameterString( 2 ) } );
				copy.Comment = action.Comment;
				copy.Skip = action.Skip;
				if( copy is ContextUserAction )
				{
					var copyContextAction = copy as ContextUserAction;
					// Only actions aimed at the source's own stored target context are moved to
					// this command's targetContext. Actions aimed at any other context keep their
					// target.
					if( copyContextAction.TargetContext == source.targetContext )
					{
						copyContextAction.TargetContext = targetContext;
					}
				}
				else if( copy is FrameAction )
				{
					var copySheetAction = copy as FrameAction;
					// Compares against the source's TargetSheet getter, which depends on the
					// source's trigger and placement, then assigns this command's raw targetSheet
					// field.
					if( copySheetAction.TargetFrame == source.TargetSheet )
					{
						copySheetAction.TargetFrame = targetSheet;
					}
				}
				else if( copy is RelationUserAction )
				{
					var copyRelationAction = copy as RelationUserAction;
					var sourceRelationAction = action as RelationUserAction;
					// The copy refers to the same Relation instance as the source action.
					copyRelationAction.Relation = sourceRelationAction.Relation;
				}
				actionList.Add( copy );
			}
		}

		/// <summary>
		/// コマンドの対象コンテキストです。
		/// </summary>
		internal Context GetEffectiveContext()
		{
			// Falls back to the TargetContext getter, which can return null for sheet-bound
			// buttons and several triggers.
			if( belongsContext != null )
			{
				return belongsContext;
			}
			return TargetContext;
		}

		/// <summary>
		/// コマンドの所属コンテキストです。
		/// </summary>
		public Context BelongsContext
		{
			get
			{
				return belongsContext;
			}
			set
			{
				// An equal value returns early, so the context is not removed and re-added.
				// Otherwise the command unregisters from the old context and then registers with
				// the new one.
				if( belongsContext == value )
				{
					return;
				}
				if( belongsContext != null )
				{
					belongsContext.RemoveUserCommand( this );
				}
				belongsContext = value;
				if( belongsContext != null )
				{
					belongsContext.AddUserCommand( this );
				}
			}
		}

		/// <summary>
		/// コマンドの対象コンテキストです。
		/// </summary>
		public Context TargetContext
		{
			get
			{
				// The stored context is returned for None or Button commands not placed on Sheet
				// or AllSheet, and for the Validate, Registered, Added, TouchedRecords,
				// SelectedRecord, Read and Write triggers. Sheet-bound buttons, EnterSheet,
				// LeaveSheet, AppStart, AppEnd and Test all get null.
				switch( trigger )
				{
					case TriggerType.None:
					case TriggerType.Button:
						if( placeType != CommandButtonPlaceType.AllSheet && placeType != CommandButtonPlaceType.Sheet )
						{
							return targetContext;
						}
						break;

					case TriggerType.Validate:
					case TriggerType.Registered:
					case TriggerType.Added:
					case TriggerType.TouchedRecords:
					case TriggerType.SelectedRecord:
					case TriggerType.Read:
					case TriggerType.Write:
						return targetContext;

					case TriggerType.AppEnd:
						break;

					default:
						break;
				}
				return null;
			}
			set
			{
				// Same unregister-then-register pattern as BelongsContext, so the command appears
				// in the target context's command list.
				if( targetContext == value )
				{
					return;
				}
				if( targetContext != null )
				{
					targetContext.RemoveUserCommand( this );
				}
				targetContext = value;
				if( targetContext != null )
				{
					targetContext.AddUserCommand( this );
				}
			}
		}

		/// <summary>
		/// コマンドの対象シートです。
		/// </summary>
		public Frame TargetSheet
		{
			get
			{
				// For Button commands, AllSheet gives null, Panel and Preset give the target
				// context's frame, and Sheet and Table (through default) give the stored sheet.
				// Other triggers prefer the target context's frame and fall back to the stored
				// sheet.
				if( trigger == TriggerType.Button )
				{
					switch( placeType )
					{
						case CommandButtonPlaceType.AllSheet:
							return null;

						case CommandButtonPlaceType.Panel:
						case CommandButtonPlaceType.Preset:
							if( targetContext == null )
							{
								return null;
							}
							return targetContext.Frame;

						case CommandButtonPlaceType.Sheet:
						default:
							return targetSheet;
					}
				}
				if( targetContext != null )
				{
					return targetContext.Frame;
				}
				return targetSheet;
			}
			set
			{
				// Stores the raw value, which the getter ignores for AllSheet, Panel and Preset
				// buttons, and for other triggers once a target context exists.
				targetSheet = value;
			}
		}

		/// <summary>
		/// ボタンに表示される文字列を取得、設定します。
		/// </summary>
		public string ButtonText
		{
			get
			{
				return buttonText;
			}
			set
			{
				buttonText = value;
			}
		}

		/// <summary>
		/// ボタンの幅を取得、設定します。
		/// </summary>
		public int ButtonWidth
		{
			get
			{
				return buttonWidth;
			}
			set
			{
				buttonWidth = value;
			}
		}

		internal int SortOrder
		{
			get
			{
				return sortOrder;
			}
			set
			{
				sortOrder = value;
			}
		}

		internal bool ShowButton
		{
			get
			{
				return showButton;
			}
			set
			{
				showButton = value;
			}
		}

		internal bool StartsWithSwitchSheet
		{
			get
			{
				// False for an empty action list.
				return actionList.Count > 0 && actionList[0].Info.Type == UserAction.ActionTypes.SwitchSheet;
			}
		}

		internal CommandButtonPlaceType PlaceType
		{
			get
			{
				return placeType;
			}
			set
			{
				placeType = value;
			}
		}

		internal string PlaceTypeName
		{
			get
			{
				// Note the stored names "All" for AllSheet and "Default" for Preset.
				switch( placeType )
				{
					case CommandButtonPlaceType.Sheet:
						return "Sheet";
					case CommandButtonPlaceType.Table:
						return "Table";

					case CommandButtonPlaceType.Panel:
						return "Panel";

					case CommandButtonPlaceType.AllSheet:
						return "All";

					case CommandButtonPlaceType.Preset:
						return "Default";
				}
				return "";
			}
			set
			{
				// Matching is case-sensitive. Null or unrecognised strings fall back to Sheet.
				if( value == null )
				{
					placeType = CommandButtonPlaceType.Sheet;
					return;
				}
				if( value.Equals( "Sheet" ) )
				{
					placeType = CommandButtonPlaceType.Sheet;
					return;
				}
				if( value.Equals( "Table" ) )
				{
					placeType = CommandButtonPlaceType.Table;
					return;
				}
				if( value.Equals( "Panel" ) )
				{
					placeType = CommandButtonPlaceType.Panel;
					return;
				}
				if( value.Equals( "All" ) )
				{
					placeType = CommandButtonPlaceType.AllSheet;
					return;
				}
				if( value.Equals( "Default" ) )
				{
					placeType = CommandButtonPlaceType.Preset;
					return;
				}
				placeType = CommandButtonPlaceType.Sheet;
			}
		}

		internal PresetButtonType PresetType
		{
			get
			{
				return presetType;
			}
			set
			{
				presetType = value;
			}
		}

		internal string PresetName
		{
			get
			{
				// Round-trips through the same names used by UpdatePresetId.
				return PresetButtonToString( presetType );
			}
			set
			{
				presetType = StringToPresetButton( value );
			}
		}


		// --------------------------------------------------
		/// <summary>
		/// ボタンに割付けられたコマンドの名前をプロパティです。
		/// </summary>

		public string Location
		{
			get
			{
				// Returns the command id, just as Id does.
				return this.id;
			}
		}

		internal static string PresetButtonToString( PresetButtonType b )
		{
			// Returns "" only for a value outside the declared members.
			switch( b )
			{
				case PresetButtonType.Register:
					return "Register";
				case PresetButtonType.Cancel:
					return "Cancel";

				case PresetButtonType.New:
					return "New";

				case PresetButtonType.Delete:
					return "Delete";

				case PresetButtonType.FuncButton:
					return "FuncButton";

				case PresetButtonType.None:
					return "None";
			}
			return "";
		}

		internal static PresetButtonType StringToPresetButton( string b )
		{
			// Matching is case-sensitive. Null and unknown strings reach the default branch and
			// give None.
			switch( b )
			{
				case "Register":
					return PresetButtonType.Register;
				case "Cancel":
					return PresetButtonType.Cancel;
				case "Delete":
					return PresetButtonType.Delete;
				case "New":
					return PresetButtonType.New;
				case "FuncButton":
					return PresetButtonType.FuncButton;
				case "None":
				default:
					return PresetButtonType.None;
			}
		}

		// アクションの起動トリガー
		internal TriggerType Trigger
		{
			get
			{
				return trigger;
			}
			set
			{
				trigger = value;
			}
		}

		internal string TriggerName
		{
			get
			{
				// For example, Registered returns "Input", the stored name rather than the enum
				// member name.
				CommandTriggerInfo[] infos = CommandTriggerTable;
				int num = infos.Length;
				for( int i = 0; i < num; i++ )
				{
					if( infos[i].Type == trigger )
					{
						return infos[i].Name;
					}
				}
				return "";
			}
			set
			{
				// Null, empty or unknown names set Button, not the None that a newly constructed
				// command starts with.
				if( !String.IsNullOrEmpty( value ) )
				{
					CommandTriggerInfo[] infos = CommandTriggerTable;
					int num = infos.Length;
					for( int i = 0; i < num; i++ )
					{
						if( infos[i].Name == value )
						{
							trigger = infos[i].Type;
							return;
						}
					}
				}
				trigger = TriggerType.Button;
			}
		}

		internal string TriggerDisplayName
		{
			get
			{
				// Returns the user-facing label for the current trigger, or "" if the trigger is
				// not in the table.
				CommandTriggerInfo[] infos = CommandTriggerTable;
				int num = infos.Length;
				for( int i = 0; i < num; i++ )
				{
					if( infos[i].Type == trigger )
					{
						return infos[i].DisplayName;
					}
				}
				return "";
			}
			set
			{
				trigger = CommandTriggerInfo.FindTriggerByDisplayName( value );
			}
		}

		internal FuncButtonType FuncType
		{
			get
			{
				return funcType;
			}
			set
			{
				funcType = value;
			}
		}

		internal IContexerDeclaration FuncTarget
		{
			get
			{
				return funcTarget;
			}
			set
			{
				funcTarget = value;
			}
		}


		/// <summary>
		/// ユーザー定義したアクションのリストを取得、設定します。
		/// </summary>
		public List<UserAction> ActionList
		{
			get
			{
				return actionList;
			}
			// Replaces the list reference itself, so this command and the caller then share one
			// list.
			set
			{
				actionList = value;
			}
		}

		internal bool IsEditable
		{
			get
			{
				return isEditable;
			}
			set
			{
				isEditable = value;
			}
		}
	}
}
