/*
 * Loads a user-chosen .ctp definition file into a separate Project and copies its definitions into
 * the editing grids of the main project. ImportDefFile shows a file dialog, builds a fresh Project
 * on the main form's DataManager and opens the file into it through MainForm.FileOpen. GetData
 * then clears each named "ct_" context of the main project and fills it with one row per sheet,
 * context, property, fixed filter, entity, attribute, relation, correspondence, command and
 * action. GetData reads the project built by ImportDefFile, so the import must run first. The two
 * exception classes only pass a message to ApplicationException.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms.VisualStyles;
using System.IO;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 定義ファイル編集
    /// </summary>
    public class DefEdit
    {
        /// <summary>
        /// Destination project whose "ct_" contexts receive the rows in GetData; set once by the
        /// constructor.
        /// </summary>
        private Project mainpj;     // プロジェクト管理クラス　
        /// <summary>
        /// Source project loaded from the .ctp file; it stays null until ImportDefFile accepts a
        /// .ctp path, so GetData would throw a NullReferenceException before that.
        /// </summary>
        private Project edtpj;      // プロジェクト管理クラス　
        /// <summary>
        /// Main form that supplies the DataManager for the new project and performs the actual file
        /// loading.
        /// </summary>
        private MainForm backme;    // メインフォーム

        /// <summary>
        /// .ctpファイルの取り出し
        /// </summary>
        public bool ImportDefFile()
        {
            // No filter is set on the dialog, so the extension is checked by hand below.
            System.Windows.Forms.OpenFileDialog dlg =
                 new System.Windows.Forms.OpenFileDialog();
            if ((dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) &&
                !string.IsNullOrEmpty(dlg.FileName))
            {
                string ext = System.IO.Path.GetExtension(dlg.FileName);
                // The lower-cased comparison accepts any casing, e.g. "Sample.CTP" passes, while
                // "sample.ctpx" or a name with no extension returns false and leaves edtpj
                // unchanged.
                if (!string.IsNullOrEmpty(ext) && (ext.ToLower() == ".ctp"))
                {
                    // A new Project is made on every accepted pick, dropping the one loaded
                    // before; it is assigned before FileOpen runs, so edtpj is replaced even when
                    // FileOpen reports failure.
                    edtpj = new Project(backme.DataManager);
                    return backme.FileOpen(dlg.FileName, edtpj);
                }
            }
            // Reached on cancel, an empty file name or a non-.ctp extension.
            return false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DefEdit(MainForm main, Project project)
        {
            backme = main;
            mainpj = project;
        }

        /// <summary>
        /// データ取得
        /// </summary>
        public void GetData()
        {
            // One variable is reused for each destination table in turn.
            Context grid;
            //-----------------------------------------------------------------
            // シート
            grid = mainpj.GetContext("ct_シート");
            // Every table is cleared before filling, so calling GetData again replaces the rows
            // instead of appending to them.
            grid.ClearAllData();
            foreach (Frame frame in edtpj.FrameList)
            {
                ContextData data = grid.AddData();
                // Rows are keyed by the source object's Id; the filter, relation-detail, command
                // and action rows below set no key.
                data.SetKeyValue(frame.Id);
                data["名称"] = frame.Title;
                data["メニュー"] = frame.GroupName;
                data["説明"] = frame.NaviMessage;
                data["タブ"] = frame.SortOrder;
                // The initial flag marks the loaded project's own first sheet.
                data["初期"] = (frame == edtpj.HomeFrame);
                data["レイアウト固定"] = frame.IsLocked;
            }
            //-----------------------------------------------------------------
            // コンテキスト
            grid = mainpj.GetContext("ct_コンテキスト");
            grid.ClearAllData();
            foreach (Context context in edtpj.ContextClassList)
            {
                ContextData data = grid.AddData();
                data.SetKeyValue(context.Id);
                data["名称"] = context.DisplayName;
                data["エンティティ"] = context.EntityClass.Id;
                // Contexts without a sheet get a null sheet column.
                data["シート"] = (context.Frame != null) ? context.Frame.Id : null;
                // Enum values are stored as their names via ToString, e.g. the view mode and
                // context type.
                data["画面構成"] = context.StoreState.ViewMode.ToString();
                data["種別"] = context.ContextType.ToString();
                data["展開"] = context.IsExtended;
                // True only when the context carries period information.
                data["時系列"] = (context.PeriodInfo != null);
            }
            //-----------------------------------------------------------------
            // 項目
            grid = mainpj.GetContext("ct_項目");
            grid.ClearAllData();
            foreach (Context context in edtpj.ContextClassList)
            {
                foreach (Context.Property property in context.PropertyList)
                {
                    ContextData data = grid.AddData();
                    data.SetKeyValue(property.Id);
                    data["名称"] = property.DisplayName;
                    // Each property row points back to its owning context by Id, flattening the
                    // nested lists into one table.
                    data["コンテキスト"] = context.Id;
                    data["属性"] = (property.AttributeLink != null) ?
                        property.AttributeLink.Id : null;
                    data["表示"] = property.ShowColumn;
                    data["編集"] = property.IsEditable;
                    data["区分"] = (property.Enumeration != null) ?
                        property.Enumeration.Id : null;
                }
            }
            //-----------------------------------------------------------------
            // フィルタ
            grid = mainpj.GetContext("ct_フィルタ");
            grid.ClearAllData();
            foreach (Context context in edtpj.ContextClassList)
            {
                foreach (DataCondition condition in context.ConditionList)
                {
                    // Only conditions of the Fixed occasion are copied; all other conditions are
                    // skipped.
                    if (condition.Occation == DataCondition.Occasion.Fixed)
                    {
                        ContextData data = grid.AddData();
                        data["コンテキスト"] = context.Id;
                        data["項目"] = condition.TargetProperty.Id;
                        data["制約"] = condition.Flag.ToString();
                        data["制約値"] = condition.ConstraintString;
                    }
                }
            }
            //-----------------------------------------------------------------
            // エンティティ
            grid = mainpj.GetContext("ct_エンティティ");
            grid.ClearAllData();
            foreach (Entity entity in edtpj.EntityList)
            {
                ContextData data = grid.AddData();
                data.SetKeyValue(entity.Id);
                // The name column repeats the Id because entities are given no separate display
                // name here.
                data["名称"] = entity.Id;
                data["主キー"] = entity.PrimaryKey.Id;
                // The counter is stored as text rather than as a number.
                data["カウンタ"] = entity.AutoNumberValue.ToString();
                data["フォーマット"] = entity.AutoNumberFormat;
            }
            //-----------------------------------------------------------------
            // 属性
            grid = mainpj.GetContext("ct_属性");
            grid.ClearAllData();
            foreach (Entity entity in edtpj.EntityList)
            {
                foreach (Entity.Attribute attribute in entity.AttributeList)
                {
                    ContextData data = grid.AddData();
                    data.SetKeyValue(attribute.Id);
                    data["名称"] = attribute.Id;
                    data["エンティティ"] = attribute.EntityClass.Id;
                    data["データ型"] = attribute.DataType.ToString();
                    data["必須"] = attribute.IsNotNull;
                }
            }
            //-----------------------------------------------------------------
            // 連携
            Context grid3;
            // The relation table and its two detail tables are all cleared before any relation is
            // written.
            Context grid4;
            grid = mainpj.GetContext("ct_連携");
            grid3 = mainpj.GetContext("ct_連携制約");
            grid4 = mainpj.GetContext("ct_連携内容");
            grid.ClearAllData();
            grid3.ClearAllData();
            grid4.ClearAllData();
            foreach (Context.Relation relation in edtpj.contextRelations)
            {
                ContextData data = grid.AddData();
                data.SetKeyValue(relation.Id);
                data["名称"] = relation.Id;
                data["種別"] = relation.RelationType.ToString();
                data["コンテキスト"] = relation.HomeContext.Id;
                data["連携先"] = relation.AwayContext.Id;
                // Key correspondences go to the constraint table, linked to their relation by Id;
                // either side may be null and is then written as null.
                foreach (Context.Relation.Correspondence cond in relation.KeyCorrespondences)
                {
                    ContextData data3 = grid3.AddData();
                    data3["連携"] = relation.Id;
                    data3["項目"] = (cond.Home != null) ? cond.Home.Id : null;
                    data3["連携先"] = (cond.Away != null) ? cond.Away.Id : null;
                    data3["制約"] = cond.Flag.ToString();
                }
                // Value correspondences go to the content table with the same parent link, plus
                // the constant flag, expression and tracking flag.
                foreach (Context.Relation.Correspondence content in relation.ValueCorrespondences)
                {
                    ContextData data4 = grid4.AddData();
                    data4["連携"] = relation.Id;
                    data4["項目"] = (content.Home != null) ? content.Home.Id : null;
                    data4["連携先"] = (content.Away != null) ? content.Away.Id : null;
                    data4["定数"] = content.IsConst;
                    data4["定数値"] = content.ValueExpr;
                    data4["逆向"] = content.Tracking;
                }
            }
            //-----------------------------------------------------------------
            // コマンド
            Context grid5;
            grid = mainpj.GetContext("ct_コマンド");
            grid5 = mainpj.GetContext("ct_アクション");
            grid.ClearAllData();
            grid5.ClearAllData();
            foreach (UserCommand command in edtpj.userCommands)
            {
                // System commands are left out, and with them all of their actions.
                if (!command.IsSystemCommand)
                {
                    ContextData data = grid.AddData();
                    data["名称"] = command.Id;
                    data["実行方法"] = command.TriggerDisplayName;
                    data["シート"] = (command.TargetSheet != null) ? command.TargetSheet.Id : null;
                    data["コンテキスト"] = (command.TargetContext != null) ? command.TargetContext.Id : null;
                    data["表示名"] = command.ButtonText;
                    // Actions of a kept command are flattened into the action table, each
                    // referring back to its command by Id.
                    foreach (UserAction action in command.ActionList)
                    {
                        ContextData data5 = grid5.AddData();
                        data5["実行"] = action.Comment;
                        data5["コマンド"] = action.Command.Id;
                        data5["種別"] = action.Info.DisplayName;
                        data5["指定内容"] = action.Modifier;
                        // Fixed indexes 0 to 2 are read, so every action's ParameterList needs at
                        // least three entries or indexing throws.
                        data5["引数１"] = action.ParameterList[0];
                        data5["引数２"] = action.ParameterList[1];
                        data5["引数３"] = action.ParameterList[2];
                    }
                }
            }
        }
    }

    //-------------------------------------------------------------------------

    public class ApsTypeMissmuchException : System.ApplicationException
    {
        /// <summary>
        /// Only forwards the message to ApplicationException; no other data is kept.
        /// </summary>
        public ApsTypeMissmuchException(string message) : base(message) { }
    }

    //-------------------------------------------------------------------------

    public class ApsOverflowException : System.ApplicationException
    {
        /// <summary>
        /// Like the exception above, it stores nothing beyond the message passed to
        /// ApplicationException.
        /// </summary>
        public ApsOverflowException(string message) : base(message) { }
    }

}
