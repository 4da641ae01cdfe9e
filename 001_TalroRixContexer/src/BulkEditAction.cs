/*
 * Undoable command that sets one property to one value across many rows, keeping each row's
 * earlier value so the change can be undone.
 */
using System;

namespace TalroRix.Contexer
{
    class BulkEditAction : MultiRowCommand
    {
        Context.Property property;
        private object[] previousValues;
        private object newValue;

        internal BulkEditAction(Context context, ContextData[] dataSet,
            Context.Property column, object postValue)
            : base(context, dataSet)
        {
            this.property = column;

            // previousValues[i] holds dataSet[i]'s value before the edit; Apply pairs it with
            // dataRows[i] by index, so the order must match.
            this.previousValues = new object[dataSet.Length];
            for(int i = 0; i < dataSet.Length; i ++)
            {
                var cd = dataSet[i];
                previousValues[i] = cd[column];
            }

            this.newValue = postValue;
        }

        internal override void Apply()
        {
            // Apply writes the captured previous values back row by row (undo), and Revert writes
            // the new value to the field again (redo).
            for (int i = 0; i < dataRows.Length; i++)
            {
                // The row is found again by its Element, so the record instance current now is the
                // one written to.
                var cd = this.context.FindRecord(dataRows[i].Element);
                cd.SetPropertyValueSafe(this.property, previousValues[i]);
                cd.RefreshPropertyState(this.property);
                cd.ApplyChanges();
            }
        }

        internal override void Revert()
        {
            // Redo writes the single new value through the context instead of row by row.
            this.context.UpdateFieldValue(this.property, newValue);
        }

        internal override Context.Property ExtraProperty
        {
            get { return this.property; }
        }

        public override String Description
        {
            get
            {
                // For example, 行一括修正:Price=→100.
                return "行一括修正:" + this.property.Id + "=→" + Model.CastString(newValue);
            }
        }

        public override string ToString()
        {
            return this.Description + "(" + this.GetType().Name + ")";
        }
    }
}
