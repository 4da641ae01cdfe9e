/*
 * Wraps one value Correspondence of a Context.Relation as a read-only record: the relation Id, the
 * Home and Away item Ids, the const flag, the value expression and the Tracking flag. Tag returns
 * the correspondence, not the relation, so two rows of one relation carry different tags.
 */
using System;
using TalroRix.Contexer.Profile;

namespace TalroRix.Contexer.Profile
{
    class ContextRelationValueDefElement : SpecEntityData
    {
        Context.Relation rel;
        Context.Relation.Correspondence valuePair;
        internal ContextRelationValueDefElement(Entity entity, Context.Relation rel, Context.Relation.Correspondence pair)
            : base(entity)
        {
            this.rel = rel;
            valuePair = pair;
        }
        internal override object Tag { get { return valuePair; } }
        public String 連携
        {
            get { return rel.Id; }
        }
        public String 項目
        {
            get
            {
                // A null Home or Away gives null rather than an Id.
                if (valuePair.Home == null) return null;
                return valuePair.Home.Id;
            }
        }
        public String 連携先
        {
            get
            {
                if (valuePair.Away == null) return null;
                return valuePair.Away.Id;
            }
        }
        public bool 定数
        {
            get { return valuePair.IsConst; }
        }
        public String 式
        {
            get { return valuePair.ValueExpr; }
        }
        public bool 逆向
        {
            get { return valuePair.Tracking; }
        }
    }
}
