using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Gathers every distinct Context the visitor reaches into the passed list; user commands add
	/// nothing, and the Contains check keeps each context once even when it is reached repeatedly.
	/// </summary>
	class ContextCollector : ContextVisitor<List<Context>>
	{
		internal ContextCollector(Project proj): base(proj) { }

		protected override void ApplyToCommand(UserCommand uc, List<Context> queue){ }
		protected override void ApplyToContext(Context ctx, List<Context> queue) { if(!queue.Contains(ctx))queue.Add(ctx); }
	}

	class ProjectTaskWorld : ExpressionEvaluator
	{
		readonly Project proj;
		/// <summary>
		/// Stores the project so CurrentProject returns it, while the base class evaluates
		/// expressions over the given world.
		/// </summary>
		internal ProjectTaskWorld(Project proj,TaskWorld world) :base(world) { this.proj = proj; }
		public override Project CurrentProject { get { return proj; } }
	}

	class FormulaParameter : IUserActionParameter
	{
		private string text;					//このままではExpParserでこける文字コード
		internal string Formula;				//変換済みの文字コード

		public FormulaParameter(string text) { this.text = text; }
		public string Text { get { return text; } }

		/// <summary>
		/// Keeps the raw text and attaches the converted formula, which stays null when the text
		/// has no {expression} part.
		/// </summary>
		internal static FormulaParameter FromText(string txt)
		{
			string cvTxt = BuildFormula(txt);

			FormulaParameter cp=new FormulaParameter(txt);
			cp.Formula = cvTxt;
			return cp;
		}
		//変数展開するとき
		internal static string BuildFormula(string txt)
		{
			// Set once any {…} expression is found; without one the method returns null instead of
			// a plain quoted string.
			bool exps = false;

			System.Text.StringBuilder bld=new StringBuilder();
			bld.Append("\"");
			// Builds a concatenation expression: literal runs are quoted, each {expr} becomes
			// "&(expr)&", a doubled brace gives one literal brace, and a double quote is doubled.
			// For example, a{x}b gives "a"&(x)&"b", while a{{b returns null because no expression
			// appeared.
			for (int i = 0; i < txt.Length;)
			{
				//エスケープ文字を開始したら
				if (txt[i] == '{')
				{//ひとつ進める
					i++;
					//次の位置にもエスケープ文字があったら
					if (i < txt.Length && txt[i] == '{')
					{//二文字進めて
						bld.Append(txt[i]); i++;
					}
					else
					{
						exps = true;

						//エクスプレッション化
						bld.Append("\"&(");

						//そこに来てからのエスケープ文字列は式
						//終端エスケープ文字があるまで進める
						int j = i;
						// Copies the expression body verbatim up to a single closing brace; a
						// doubled }} inside stays as one literal brace, and quotes here are not
						// doubled.
						for (; j < txt.Length; )
						{
							//終端エスケープ文字が来たら
							if (txt[j] == '}')
							{//ひとつ進める
								j++;

								//次の位置にもエスケープ文字があったら
								if (j < txt.Length && txt[j] == '}')
								{//二文字進めて
									bld.Append(txt[j]); j++;
								}
								else
								{//ループ終了
									break;
								}
							}
							else
							{
								bld.Append(txt[j]);j++;
							}
						}
						// Resumes the outer scan just after the closing brace, or at the end of
						// the text if none was found.
						i = j;

						//文字列化
						bld.Append(")&\"");
					}
				}
				else
				{
					//エスケープ文字があったら
					if (txt[i] == '}')
					{//ひとつ進める
						// A lone closing brace outside an expression is consumed and left out of
						// the output.
						i++;

						//次の位置にもエスケープ文字があったら
						if (i < txt.Length && txt[i] == '}')
						{//二文字進めて
							bld.Append(txt[i]); i++;
						}
					}
					else if (txt[i] == '"')
					{
						i++;
						bld.Append("\"\"");
					}
					else
					{//それ以外はそのまま
						bld.Append(txt[i]); i++;
					}
				}
			}
			bld.Append("\"");

			if (exps)
			{
				string cv = bld.ToString();
				return cv;
			}
			return null;
		}
	}

	//複数コマンドの一括実行
	class CompositeCommand : Command
	{
		private Command[] command;

		public CompositeCommand(Command[] command) { this.command = command; }

		//取り消し
		internal override void Undo()
		{
			// Undoes in reverse order so each step is rolled back before the steps that were
			// applied ahead of it.
			for (int i = command.Length - 1; i > -1; i--)
			{
				command[i].Undo();
			}
		}

		//再実行
		internal override void Redo()
		{
			foreach (var v in command)
			{
				v.Redo();
			}
		}

		internal override void Save()
		{
			// Only the owner of the first ContextCommand in the batch is regenerated and
			// refreshed; if the batch holds none, Save does nothing.
			Context ctx = null;
			foreach (Command v in command)
			{
				if (v is ContextCommand) { ctx = (v as ContextCommand).Owner; break; }
			}
			if (ctx != null)
			{
				ctx.GenerateData();
				AddinView view = ctx.GetCachedSource();
				if (view != null)
				{
					view.RebuildLayout();
					view.RefreshPanel();
				}
			}
		}

		public override string DisplayName { get { return "一括操作"; } }

		public override string ToString()
		{
			return string.Format(DisplayName + "({0})", GetType().Name);
		}
	}

	//プロパティの一括変更
	class RowUpdateCommand : ContextDataCommand
	{
		Context.Property[] prop;
		object[] prev;
		object[] next;

		public RowUpdateCommand(ContextData record ,Dictionary<Context.Property, object> diffs) : base(record)
		{
			// Copies the changed properties and their new values into parallel arrays in
			// dictionary enumeration order, so index i pairs prop[i] with next[i] and prev[i].
			int i = 0;
			this.prop = new Context.Property[diffs.Count];
			this.next = new object[prop.Length];
			foreach (Context.Property prop in diffs.Keys)
			{
				this.prop[i] = prop;
				this.next[i] = diffs[prop];
				i++;
			}

			this.prev = new object[this.context.PropertyList.Count];
			i = 0;
			// Reads the record's current value for each changed property before anything is
			// applied; entries of prev beyond prop.Length stay unset.
			for (; i < this.prop.Length; i++)
			{
				Context.Property prop = this.prop[i];
				if (prop != null) this.prev[i] = record[prop];
			}
		}

		//取り消し
		internal override void Undo()
		{
			var rec = Data;

			// Null and key properties are skipped, a property's state is refreshed only when the
			// assignment reports Assigned, and the changes are committed once after the loop.
			for (int i = 0; i < prop.Length; i++)
			{
				var prop = this.prop[i];
				if (prop == null || prop.IsKey == true) continue;
				if (rec.SetPropertyValue(this.prop[i], next[i], true) == AssignResult.Assigned) rec.RefreshPropertyState(prop);
			}
			rec.ApplyChanges();
		}

		//再実行
		internal override void Redo()
		{
			// Same pass as Undo, but it writes the values held in prev.
			var rec = Data;

			for (int i = 0; i < prop.Length; i++)
			{
				var prop = this.prop[i];
				if (prop == null || prop.IsKey == true) continue;
				if (rec.SetPropertyValue(this.prop[i], prev[i],true) == AssignResult.Assigned)rec.RefreshPropertyState(prop);
			}
			rec.ApplyChanges();
		}

		public override string DisplayName { get { return string.Format("行修正:{0}", Model.CastString(Data.GetKeyValue())); } }

		public override string ToString()
		{
			return DisplayName + string.Format("({0})", GetType().Name);
		}
	}

	//行の追加
	class RowAddCommand : ContextDataCommand
	{
		ContextData prev;
		/// <summary>
		/// Remembers the selection at creation time. Undo finds that row again by its element in
		/// the current context, or sets null if there was none, and then removes the added row.
		/// </summary>
		public RowAddCommand(ContextData record) : base(record) { prev = context.SelectedRecord; }

		//取り消し
		internal override void Undo() { context.SelectedRecord = prev != null ? context.FindRecord(prev.Element) : null; Data.RemoveFromContext(); }

		//再実行
		internal override void Redo()
		{
			// Adds the row's underlying element back to the entity and then calls FlashAppendCash
			// on it.
			Entity ent = context.EntityClass;
			EntityData ed = Data.Element;
			ent.Add(ed); ent.FlashAppendCash();
		}

		public override string DisplayName { get { return "行追加"; } }

		public override string ToString()
		{
			return DisplayName + string.Format("({0})", GetType().Name);
		}
	}

	abstract class ContextCommand : Command
	{
		protected Context context;      //不変の時制
		internal abstract ContextData Data { get; }

		public ContextCommand(Context targ) { this.context = targ; }

		/// <summary>
		/// Navigates only when the context has a cached view: it opens the context, moves to Data
		/// and, when both the designer panel and ExtraProperty exist, focuses that property.
		/// </summary>
		internal override void Attach(MainFormService service)
		{
			AddinView view = context.GetCachedSource();
			if (view == null) return;
			service.TryOpenContext(context);
			view.NavigateTo(Data);
			if (view.DesignerPanel != null && ExtraProperty != null) view.DesignerPanel.FocusProperty(ExtraProperty);
		}

		internal override void Save()
		{
			// Regenerates the context's data first, then rebuilds and repaints the cached view if
			// one exists.
			context.GenerateData();
			AddinView view = context.GetCachedSource();
			if (view != null)
			{
				view.RebuildLayout();
				view.RefreshPanel();
			}
		}

		/// <summary>
		/// Null by default, so Attach focuses no property unless a subclass overrides it.
		/// </summary>
		internal virtual Context.Property ExtraProperty { get { return null; } }

		internal Context Owner { get { return context; } }
	}

	abstract class ContextDataCommand : ContextCommand
	{
		private ContextData record;

		public ContextDataCommand(ContextData record) : base(record.Context) { this.record = record; }

		//実行毎に評価される時制
		internal override ContextData Data
		{
			get
			{
				// Looks the row up again by its element; if the current context has no match, the
				// originally captured record is returned.
				ContextData rec = context.FindRecord(record.Element);
				if (rec == null) return record;
				return rec;
			}
		}
	}

	abstract class MultiRowCommand : ContextCommand
	{
		protected ContextData[] dataRows;

		public MultiRowCommand(Context targ, ContextData[] dataRows) : base(targ) { this.dataRows = dataRows; }

		//記録した行の状態を書き戻す
		internal abstract void Apply();

		//Applyで書き戻す前の状態に戻す
		internal abstract void Revert();

		//取り消し
		internal override void Undo() { Apply(); }

		//再実行
		internal override void Redo() { Revert(); }

		public abstract string Description { get; }

		public override string DisplayName { get { return Description; } }

		internal override ContextData Data
		{
			get
			{
				// An empty row set gives null; otherwise the first row is resolved the same way as
				// in ContextDataCommand, falling back to the stored row.
				if (dataRows.Length == 0) return null;
				ContextData rec = context.FindRecord(dataRows[0].Element);
				if (rec == null) return dataRows[0];
				return rec;
			}
		}
	}

	abstract class PartCommand : PartChangeCommand
	{
		protected ContextLayout.LayoutItem part;
		public PartCommand(ContextLayout.LayoutItem part) : base(part.Owner) { this.part = part; }

		internal override void Attach(MainFormService service)
		{
			// Opens the part's context and selects only this part in the designer panel.
			service.TryOpenContext(context);
			context.GetCachedSource().DesignerPanel.SelectOnly(part);
		}
	}

	abstract class MultiPartCommand : PartChangeCommand
	{
		protected ContextLayout.LayoutItem[] parts;
		public MultiPartCommand(Context targ, ContextLayout.LayoutItem[] parts) : base(targ) { this.parts = parts; }

		internal override void Attach(MainFormService service)
		{
			service.TryOpenContext(context);
			FormDesignerPanel panel = context.GetCachedSource().DesignerPanel;
			// Clears the current selection and then calls SelectOnly for each stored part in
			// order.
			panel.ClearSelection();
			foreach (var v in parts)
			{
				panel.SelectOnly(v);
			}
		}
	}

	class PartAddCommand : PartCommand
	{
		public PartAddCommand(ContextLayout.LayoutItem part) : base(part) { }

		/// <summary>
		/// Mirrors PartRemoveCommand: Undo removes the item through StoreState.RemoveItem, and Redo
		/// appends the same item instance to Items.
		/// </summary>
		internal override void Undo() { this.context.StoreState.RemoveItem(part); }
		internal override void Redo() { this.context.StoreState.Items.Add(part); }

		public override string DisplayName { get { return "部品追加"; } }

		public override string ToString()
		{
			return DisplayName + string.Format("({0})", GetType().Name);
		}
	}

	class PartRemoveCommand : PartCommand
	{
		public PartRemoveCommand(ContextLayout.LayoutItem part) : base(part) { }

		/// <summary>
		/// Undo appends the stored item instance back to Items, and Redo removes it again through
		/// RemoveItem.
		/// </summary>
		internal override void Undo() { this.context.StoreState.Items.Add(part); }
		internal override void Redo() { this.context.StoreState.RemoveItem(part); }

		public override string DisplayName { get { return "部品削除"; } }

		public override string ToString()
		{
			return DisplayName + string.Format("({0})", GetType().Name);
		}
	}
}
