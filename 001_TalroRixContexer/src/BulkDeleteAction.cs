using System;

namespace TalroRix.Contexer
{
    class BulkDeleteAction : MultiRowCommand
    {
        public BulkDeleteAction(Context context, ContextData[] records)
            : base(context, records)
        {
        }

        internal override void Apply()
        {
            // Apply restores deleted rows: the removed flag is cleared before re-adding each
            // record, then the entity is fixed once after all rows.
            Entity entity = this.context.EntityClass;
            foreach (var sl in dataRows)
            {
                // A deleted row has no position any more, so the recorded row itself is restored.
                var d = this.context.FindRecord(sl.Element) ?? sl;
                d.Element.IsFixed = false;
                this.context.AddData(d);
            }
            entity.Fix();
        }

        internal override void Revert()
        {
            foreach (var sl in dataRows)
            {
                // Revert removes the rows from the context again.
                this.context.FindRecord(sl.Element).RemoveFromContext();
            }
        }

        public override String Description
        {
            get
            {
                return "行一括削除";
            }
        }

        public override string ToString()
        {
            return this.Description + "(" + this.GetType().Name + ")";
        }
    }
}
