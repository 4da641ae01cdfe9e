/*
 * Base for persistences whose input kind is Addin, so they appear among panel persistences only
 * when MainForm.SupportsInputType accepts Addin.
 */
using System.Data.OleDb;
using System.Windows.Forms;
using TalroRix.Contexer;

namespace TalroRix.Contexer
{
    public abstract class AddinDataPersistence : DataPersistence
    {
        public AddinDataPersistence(DataManager manager) : base(manager)
        {
        }

        internal override Context.ConnectionClass.InputType InputKind
        {
            get
            {
                return Context.ConnectionClass.InputType.Addin;
            }
        }
    }
}
