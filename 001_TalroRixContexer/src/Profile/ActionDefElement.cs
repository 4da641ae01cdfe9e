/*
 * Wraps one UserAction of an Entity as a read-only record whose Japanese-named properties give the
 * command Id, comment, kind, modifier and first three parameters as strings. Tag returns the
 * wrapped action.
 */
using System;
using TalroRix.Contexer.Profile;

namespace TalroRix.Contexer.Profile
{
    public class ActionDefElement : SpecEntityData
    {
        UserAction ac;
        public ActionDefElement(Entity entity, UserAction ac)
            : base(entity)
        {
            this.ac = ac;
        }
        internal override object Tag { get { return ac; } }


        public String コマンド { get { return ac.Command.Id; } }

        public string 実行 { get { return ac.Comment; } }

        public string 種別 { get { return ac.Info.DisplayName; } }

        public string 指定内容 { get { return ac.Modifier; } }

        /// <summary>
        /// Indices 0 to 2 of GetParameterString back 引数1 to 引数3.
        /// </summary>
        public string 引数1 { get { return ac.GetParameterString(0); } }

        public string 引数2 { get { return ac.GetParameterString(1); } }

        public string 引数3 { get { return ac.GetParameterString(2); } }
        
    }
}
