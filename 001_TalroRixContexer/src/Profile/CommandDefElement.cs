/*
 * Wraps one UserCommand of an Entity as a read-only record of its Id, project name, trigger
 * display name, target sheet Id, target context Id and button text. Tag returns the command
 * itself.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer.Profile
{
    public class CommandDefElement : SpecEntityData
    {
        UserCommand uc;
        public CommandDefElement(Entity entity, UserCommand uc)
            : base(entity)
        {
            this.uc = uc;
        }
        internal override object Tag { get { return uc; } }


        public string ID { get { return uc.Id; } }

        public string 業務アプリ { get { return uc.Project.Name; } }

        public string 実行方法 { get { return uc.TriggerDisplayName; } }

        public String シート
        {
            get
            {
                // A missing target sheet or context gives null instead of an Id.
                if (uc.TargetSheet == null) return null;
                return uc.TargetSheet.Id;
            }
        }
        public String コンテキスト
        {
            get
            {
                if (uc.TargetContext == null) return null;
                return uc.TargetContext.Id;
            }
        }
        public string 表示名 { get { return uc.ButtonText; } }
    }
}
