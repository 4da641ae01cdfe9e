/*
 * Represents an add-in persistence that cannot be used. Read and Write each report a failure
 * through NotifyFail for the connection's context and return false, and DisplayName marks the
 * stored name as unavailable.
 */
namespace TalroRix.Contexer {    
    public class DummyDataPersistence : DataPersistence {
        private string name;
        public DummyDataPersistence(DataManager manager, string name) : base(manager) {
            this.name = name;
        }
        internal override Context.ConnectionClass.InputType InputKind { get { return Context.ConnectionClass.InputType.Addin; } }
        public override bool Read(Context.ConnectionClass connection) {
            // Read reports CTR-46X and Write reports CTR-47X with the same message, so only the
            // code tells the two operations apart.
            NotifyFail("CTR-46X", "アドイン(" + Name + ")が利用できません。", connection.Context);
            return false;
        }
        public override bool Write(Context.ConnectionClass connection) {
            NotifyFail("CTR-47X", "アドイン(" + Name + ")が利用できません。", connection.Context);
            return false;
        }

        public override string DisplayName { get { return this.name + " (利用不可)"; } }
        public override string Name { get { return this.name; } }
        public override string Extension { get { return this.name; } }
    }
}
