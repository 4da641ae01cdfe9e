using System.Collections.Generic;

namespace TalroRix.Contexer
{
	internal class MultiPartChange : MultiPartCommand
	{
		private ContextLayout.LayoutItem[] targetStates;

		private ContextLayout.LayoutItem[] previousStates;

		public override string DisplayName => "部品一括変更";

		/// <summary>
		/// Targets are cloned now, so later edits to the items do not change what Apply writes.
		/// </summary>
		protected MultiPartChange(Context context, ContextLayout.LayoutItem[] items)
			: base(context, items)
		{
			targetStates = new ContextLayout.LayoutItem[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				targetStates[i] = items[i].CloneToContext(context);
			}
		}

		internal override void Apply()
		{
			// The array is kept across redo, but the contents are cloned again each time so Revert
			// restores the state just before this apply.
			if (previousStates == null)
			{
				previousStates = new ContextLayout.LayoutItem[parts.Length];
			}
			for (int i = 0; i < parts.Length; i++)
			{
				previousStates[i] = parts[i].CloneToContext(this.context);
			}
			// All old states are captured before any part changes, in case parts share settings.
			for (int j = 0; j < parts.Length; j++)
			{
				parts[j].CopyProperties(targetStates[j]);
			}
		}

		/// <summary>
		/// Requires Apply to have run first; previousStates is null until then.
		/// </summary>
		internal override void Revert()
		{
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i].CopyProperties(previousStates[i]);
			}
		}

		public override string ToString()
		{
			return $"{DisplayName}({GetType().Name})";
		}

		internal static PartChangeCommand Create(Context context, List<ContextLayout.LayoutItem> items)
		{
			PartChangeCommand command;
			// One item uses the lighter single-part command; any other count, including zero, uses
			// the multi-part form.
			if (items.Count == 1)
			{
				command = new SinglePartChange(items[0]);
			}
			else
			{
				command = new MultiPartChange(context, items.ToArray());
			}
			return command;
		}
	}
}
