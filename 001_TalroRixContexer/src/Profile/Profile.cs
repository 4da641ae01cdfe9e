/*
 * Wraps model objects as rows derived from SpecEntityData: contexts, context properties, frames,
 * filter conditions, entity attributes, context relations and the key pairs of a relation. Each
 * class passes the Entity to its base constructor, keeps the object it shows, returns that object
 * from Tag, and exposes public properties that read straight through to it, so values reflect the
 * model at the time they are read. Where a referenced object can be null, the property returns
 * null instead of dereferencing it. Only PropertyDefElement has setters, for 名称, 表示 and 幅, and
 * they write back into the wrapped property.
 */
using System;
using TalroRix.Contexer;
using TalroRix.Contexer.Profile;

namespace TalroRix.Contexer.Profile
{
    /// <summary>
    /// Row for one Context, and the same Context object is what Tag returns.
    /// </summary>
    public class ContextDefElement : SpecEntityData
    {
        internal override object Tag
        {
            get
            {
                return Context;
            }
        }

        public ContextDefElement(Entity entity, Context context) : base(entity)
        {
            this.Context = context;
        }

        public string ID
        {
            get
            {
                return Context.Id;
            }
        }

        public string 業務アプリ
        {
            get
            {
                return Context.Project.Name;
            }
        }

        public string 名称
        {
            get
            {
                return Context.DisplayName;
            }
        }

        public string エンティティ
        {
            get
            {
                return Context.EntityClass.Id;
            }
        }

        public string シート
        {
            get
            {
                // A context without a Frame gives a null シート.
                if (Context.Frame == null)
                {
                    return null;
                }
                return Context.Frame.Id;
            }
        }

        public string 画面構成
        {
            get
            {
                // ViewMode is read only when StoreState exists; otherwise the column is null.
                if (Context.StoreState == null)
                {
                    return null;
                }
                return Context.StoreState.ViewMode.ToString();
            }
        }

        public string 種別
        {
            get
            {
                // Inside this class the name Context means the field, so the static ToDisplayName
                // has to be reached through the full namespace.
                return TalroRix.Contexer.Context.ToDisplayName(Context.ContextType);
            }
        }

        public bool 展開
        {
            get
            {
                return Context.IsExtended;
            }
        }

        public bool 時系列
        {
            get
            {
                // True whenever PeriodInfo is set; its contents are not inspected.
                return Context.PeriodInfo != null;
            }
        }

        /// <summary>
        /// Internal, unlike the private fields of the other row classes; set by the constructor.
        /// </summary>
        internal Context Context;
    }


    /// <summary>
    /// Row for one Context.Property. The setters for 名称, 表示 and 幅 change the wrapped property
    /// directly, so editing a row edits the model.
    /// </summary>
    public class PropertyDefElement : SpecEntityData
    {
        public PropertyDefElement(Entity entity, Context.Property item) : base(entity)
        {
            this.property = item;
        }

        internal override object Tag
        {
            get
            {
                return this.property;
            }
        }

        public string ID
        {
            get
            {
                return this.property.Id;
            }
        }

        public string 名称
        {
            get
            {
                return this.property.DisplayName;
            }
            set
            {
                this.property.DisplayName = value;
            }
        }

        public string コンテキスト
        {
            get
            {
                // Read from the property's own Context link, not from the entity passed to the
                // base.
                return this.property.Context.Id;
            }
        }

        public string 属性
        {
            get
            {
                // Null when the property has no Attribute.
                if (this.property.Attribute == null)
                {
                    return null;
                }
                return this.property.Attribute.Id;
            }
        }

        public bool 表示
        {
            get
            {
                return this.property.ShowColumn;
            }
            set
            {
                this.property.ShowColumn = value;
            }
        }

        public bool 編集
        {
            get
            {
                return this.property.AllowEdit;
            }
        }

        public int 幅
        {
            get
            {
                return this.property.Width;
            }
            set
            {
                this.property.Width = value;
            }
        }

        public string 計算式
        {
            get
            {
                return this.property.FormulaText;
            }
        }

        public string 初期値
        {
            get
            {
                return this.property.ConditionText;
            }
        }

        public string 区分
        {
            get
            {
                // Null when the property has no Enumeration.
                if (this.property.Enumeration == null)
                {
                    return null;
                }
                return this.property.Enumeration.Id;
            }
        }

        private Context.Property property;
    }


    /// <summary>
    /// Read-only row for one Frame.
    /// </summary>
    public class FrameDefElement : SpecEntityData
    {
        public FrameDefElement(Entity entity, Frame frame) : base(entity)
        {
            this.frame = frame;
        }

        internal override object Tag
        {
            get
            {
                return this.frame;
            }
        }

        public string ID
        {
            get
            {
                return this.frame.Id;
            }
        }

        public string 業務アプリ
        {
            get
            {
                return this.frame.Project.Name;
            }
        }

        public string 名称
        {
            get
            {
                return this.frame.Title;
            }
        }

        public string メニュー
        {
            get
            {
                return this.frame.GroupName;
            }
        }

        public string 説明
        {
            get
            {
                return this.frame.NaviMessage;
            }
        }

        public bool タブ
        {
            get
            {
                return this.frame.IsActive;
            }
        }

        public bool レイアウト固定
        {
            get
            {
                return this.frame.IsLocked;
            }
        }

        private Frame frame;
    }


    /// <summary>
    /// Row for one FilterCondition. コンテキスト reads the context passed to the constructor, while 項目,
    /// 制約 and 制約値 come from the condition.
    /// </summary>
    public class ConditionDefElement : SpecEntityData
    {
        public ConditionDefElement(Entity entity, Context context, FilterCondition item) : base(entity)
        {
            this.condition = item;
            this.context = context;
        }

        internal override object Tag
        {
            get
            {
                return this.condition;
            }
        }

        public string コンテキスト
        {
            get
            {
                return this.context.Id;
            }
        }

        public string 項目
        {
            get
            {
                return this.condition.TargetProperty.Id;
            }
        }

        public string 制約
        {
            get
            {
                return this.condition.Operator.ToString();
            }
        }

        public string 制約値
        {
            get
            {
                return this.condition.ConstraintString;
            }
        }

        private FilterCondition condition;

        private Context context;
    }

    /// <summary>
    /// Row for one Entity.Attribute. エンティティ comes from the attribute's own EntityClass, not from
    /// the entity given to the base.
    /// </summary>
    public class AttributeDefElement : SpecEntityData
    {
        public AttributeDefElement(Entity entity, Entity.Attribute attr) : base(entity)
        {
            this.attr = attr;
        }

        internal override object Tag
        {
            get
            {
                return this.attr;
            }
        }

        public string エンティティ
        {
            get
            {
                return this.attr.EntityClass.Id;
            }
        }

        public string ID
        {
            get
            {
                return this.attr.Id;
            }
        }

        public string データ型
        {
            get
            {
                return this.attr.DataType.ToString();
            }
        }

        public bool 必須
        {
            get
            {
                return this.attr.IsNotNull;
            }
        }

        private Entity.Attribute attr;
    }


    /// <summary>
    /// Row for one Context.Relation: コンテキスト is its HomeContext and 連携先 its AwayContext.
    /// </summary>
    public class ContextRelationDefElement : SpecEntityData
    {
        public ContextRelationDefElement(Entity entity, Context.Relation rel) : base(entity)
        {
            this.rel = rel;
        }

        internal override object Tag
        {
            get
            {
                return this.rel;
            }
        }

        public string ID
        {
            get
            {
                return this.rel.Id;
            }
        }

        public string 種別
        {
            get
            {
                return this.rel.RelationType.ToString();
            }
        }

        public string コンテキスト
        {
            get
            {
                return this.rel.HomeContext.Id;
            }
        }

        public string 連携先
        {
            get
            {
                return this.rel.AwayContext.Id;
            }
        }

        private Context.Relation rel;
    }


    /// <summary>
    /// Row for one Correspondence within a relation. Tag returns the pair, while 連携 shows the
    /// relation's Id.
    /// </summary>
    internal class ContextRelationKeyDefElement : SpecEntityData
    {
        internal ContextRelationKeyDefElement(Entity entity, Context.Relation rel, Context.Relation.Correspondence pair) : base(entity)
        {
            this.rel = rel;
            this.pair = pair;
        }

        internal override object Tag
        {
            get
            {
                return this.pair;
            }
        }

        public string 連携
        {
            get
            {
                return this.rel.Id;
            }
        }

        public string 項目
        {
            get
            {
                // The Home side of a pair may be null, and 項目 is then null.
                if (this.pair.Home == null)
                {
                    return null;
                }
                return this.pair.Home.Id;
            }
        }

        public string 連携先
        {
            get
            {
                // Likewise, a null Away side gives a null 連携先.
                if (this.pair.Away == null)
                {
                    return null;
                }
                return this.pair.Away.Id;
            }
        }

        public string 制約
        {
            get
            {
                return this.pair.Operator.ToString();
            }
        }

        private Context.Relation rel;

        private Context.Relation.Correspondence pair;
    }
}
