/*
 * Undoable edit of one layout item: the target is cloned at construction, Apply snapshots the
 * current state before copying the target in, and Revert copies that snapshot back.
 */
namespace TalroRix.Contexer
{
	internal class SinglePartChange : PartCommand
	{
		private ContextLayout.LayoutItem targetState;

		private ContextLayout.LayoutItem previousState;

		public SinglePartChange(ContextLayout.LayoutItem item)
			: base(item)
		{
			targetState = item.CloneToContext(context);
		}

		internal override void Apply()
		{
			previousState = part.CloneToContext(context);
			part.CopyProperties(targetState);
		}

		internal override void Revert()
		{
			part.CopyProperties(previousState);
		}

		public override string ToString()
		{
			return $"{DisplayName}({GetType().Name})";
		}
	}
}
