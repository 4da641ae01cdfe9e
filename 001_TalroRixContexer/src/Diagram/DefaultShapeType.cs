/*
 * Defines the preset shape types for the diagram canvas and one custom shape type built from
 * stored records. Each preset type is a ShapeType subclass that supplies a fixed Name, a toolbar
 * Image, and a CreateShapeObject factory that sets the initial colour, position or size of the new
 * shape. Some types also override AfterParse, which links a parsed shape to other shapes through
 * canvas.ResolveLineEnd, or SetLineEnd, which picks arrow caps from the direction property, or
 * CheckShapeId, which decides which stored names map to the type. Presets are reached through
 * static fields. CustomShapeType builds a container shape whose children are created from its
 * records by looking up preset types by name.
 */
using TalroRix.Contexer.Canvas;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
    #region プリセット図形定義
    // 図形基底クラス
    // 基底クラスを作成した場合は、キャンバスの初期化メソッド(InitializeShapeTypeList)に
    // 追加することを忘れずに
    #region 吹き出し図形
    /// <summary>
    /// 吹き出し図形
    /// </summary>
    public class 吹き出しShapeType : ShapeType
    {
        /// <summary>
        /// The constructor is protected, so outside code uses the static Instance field.
        /// </summary>
        protected 吹き出しShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "吹き出し"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CallOutButton; }
        }

        // 構成部品の設定
        internal override void AfterParse(キャンバス図形 shape, CanvasChart canvas)
        {
            var s = shape as 吹き出し図形;

            // 指示部品
            キャンバス図形 obj;
            // The shape is linked only when ResolveLineEnd returns true for the diagramLinkedStart
            // key; on false, 指示部品 keeps its current value.
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedStart, out obj) == true)
                s.指示部品 = obj;
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new 吹き出し図形(this, container);
        }

        static internal 吹き出しShapeType Instance = new 吹き出しShapeType();
    }
    #endregion

    #region 角丸矩形図形
    /// <summary>
    /// 角丸矩形図形
    /// </summary>
    public class 角丸矩形ShapeType : ShapeType
    {
        protected 角丸矩形ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "角丸矩形"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.RoundBoxButton; }
        }

        /// <summary>
        /// Returning true marks this type as a box shape, unlike the line and label types in this
        /// file.
        /// </summary>
        public override bool IsBox
        {
            get { return true; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // Only the background is set here; position and size keep the shape class defaults.
            return new 角丸矩形(this, container)
            {
                背景色 = Color.White,
            };
        }

        static internal 角丸矩形ShapeType Instance = new 角丸矩形ShapeType();
    }
    #endregion

    #region 円形図形
    /// <summary>
    /// 円形図形
    /// </summary>
    public class 円ShapeType : ShapeType
    {
        protected 円ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "円"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CircleButton; }
        }

        public override bool IsBox
        {
            get { return true; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // New circles start at X 40, Y 50 with a white background.
            return new 円図形(this, container)
            {
                背景色 = Color.White,
                X = 40,
                Y = 50
            };
        }

        static internal 円ShapeType Instance = new 円ShapeType();
    }
    #endregion

    #region 円弧図形
    /// <summary>
    /// 円弧図形
    /// </summary>
    public class 円弧ShapeType : ShapeType
    {
        protected 円弧ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "円弧"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.ArcSegment_16x; }
        }

        public override bool IsBox
        {
            get { return true; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new 円弧図形(this, container)
            {
                背景色 = Color.White,
            };
        }

        static internal 円弧ShapeType Instance = new 円弧ShapeType();
    }
    #endregion

    #region 四角形図形
    /// <summary>
    /// 四角形図形
    /// </summary>
    public class 四角形ShapeType : ShapeType
    {
        protected 四角形ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "四角形"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.RectButton; }
        }

        public override bool IsBox
        {
            get { return true; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new 四角形図形(this, container)
            {
                背景色 = Color.White,
                X = 40,
                Y = 50
            };
        }

        static internal 四角形ShapeType Instance = new 四角形ShapeType();
    }
    #endregion

    #region ラベル図形
    /// <summary>
    /// ラベル図形
    /// </summary>
    public class ラベルShapeType : ShapeType
    {
        /// <summary>
        /// Unlike the other presets, the name is held per instance, so the two static instances
        /// below share one class but differ in name and visibility.
        /// </summary>
        string name;

        protected ラベルShapeType(string name, bool visible)
        {
            this.name = name;
            // Sets the visibility flag held by the base class; 見出し is created with false.
            base.visible = visible;
        }

        // 図形名
        public override string Name
        {
            get { return name; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.LabelButton; }
        }

        internal override bool CheckShapeId(string shapeName)
        {
            // Only an exact match is accepted, so "ラベル" and "見出し" each resolve to their own
            // instance.
            return shapeName == this.Name;
        }

        // 構成部品の設定
        internal override void AfterParse(キャンバス図形 shape, CanvasChart canvas)
        {
            var textShape = shape as キャンバス文字;

            // 従属部品
            キャンバス図形 obj;
            // When a linked shape is found, the label's 内容 is copied from that shape's value under
            // diagramLinkedPropertyName. If ResolveLineEnd returns true with a null shape, 従属部品
            // becomes null and 内容 is left unchanged.
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedCharacter, out obj) == true)
            {
                textShape.従属部品 = obj;

                // 内容に従属部品の内容をセットする
                if (obj != null)
                {
                    textShape.内容 = obj.GetStringValue(canvas.ModelBuilder.diagramLinkedPropertyName);
                }
            }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // Starts with empty text and with 大きさ調整 turned off.
            return new キャンバス文字(this, container, "")
            {
                内容 = "",
                大きさ調整 = false,
            };
        }

        static internal ラベルShapeType ラベル = new ラベルShapeType("ラベル", true);
        static internal ラベルShapeType 見出し = new ラベルShapeType("見出し", false);
    }
    #endregion

    #region 役者図形
    /// <summary>
    /// 役者図形
    /// </summary>
    public class 役者ShapeType : ShapeType
    {
        protected 役者ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "役者"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.ActorButton; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // New 役者 shapes are 50 by 60.
            return new 役者図形(this, container)
            {
                大きさ = new Size(50, 60)
            };
        }

        static internal 役者ShapeType Instance = new 役者ShapeType();
    }
    #endregion

    #region IVIモノ図形
    /// <summary>
    /// IVIモノ図形
    /// </summary>
    public class IVIモノShapeType : ShapeType
    {
        protected IVIモノShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "モノ"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CalvarixMonoButton; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // The three IVI types モノ, 情報 and 機能 all start at 80 by 50, and 場所 at 100 by 100.
            return new IVIモノ図形(this, container)
            {
                大きさ = new Size(80, 50)
            };
        }

        static internal IVIモノShapeType Instance = new IVIモノShapeType();
    }
    #endregion

    #region IVI情報図形
    /// <summary>
    /// IVI情報図形
    /// </summary>
    public class IVI情報ShapeType : ShapeType
    {
        protected IVI情報ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "情報"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CalvarixInfoButton; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new IVI情報図形(this, container)
            {
                大きさ = new Size(80, 50)
            };
        }

        static internal IVI情報ShapeType Instance = new IVI情報ShapeType();
    }
    #endregion

    #region IVI機能図形
    /// <summary>
    /// IVI機能図形
    /// </summary>
    public class IVI機能ShapeType : ShapeType
    {
        /// <summary>
        /// This constructor is private, so the class cannot be subclassed and Instance is its only
        /// object.
        /// </summary>
        private IVI機能ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "機能"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CalvarixFunctionButton; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new IVI機能図形(this, container)
            {
                大きさ = new Size(80, 50)
            };
        }

        static internal IVI機能ShapeType Instance = new IVI機能ShapeType();
    }
    #endregion

    #region IVI場所図形
    /// <summary>
    /// IVI場所図形
    /// </summary>
    public class IVI場所ShapeType : ShapeType
    {
        /// <summary>
        /// This constructor is public, so other code can make more instances besides the static
        /// one.
        /// </summary>
        public IVI場所ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "場所"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CalvarixPlaceButton; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new IVI場所図形(this, container)
            {
                大きさ = new Size(100, 100)
            };
        }

        static internal IVI場所ShapeType Instance = new IVI場所ShapeType();
    }
    #endregion

    #region データベース図形
    /// <summary>
    /// データベース図形
    /// </summary>
    public class データベースShapeType : ShapeType
    {
        protected データベースShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "データベース"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.DatabaseButton; }
        }

        // 構成部品の設定
        internal override void AfterParse(キャンバス図形 shape, CanvasChart canvas)
        {
            var s = shape as ドラム図形;

            // 従属部品
            キャンバス図形 obj;
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedStart, out obj) == true)
                s.従属部品 = obj;
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new ドラム図形(this, container);
        }

        static internal データベースShapeType Instance = new データベースShapeType();
    }
    #endregion

    #region 関係線図形
    /// <summary>
    /// 関係線図形
    /// </summary>
    public class 関係線ShapeType : ArrowShapeType
    {
        public 関係線ShapeType(ArrowDirection direction) : base(direction) { }

        // 図形名
        public override string Name
        {
            get
            {
                // Any direction other than the two arrow values, including なし, is named 直線.
                switch (direction)
                {
                    case ArrowDirection.矢印:
                        return "矢印";
                    case ArrowDirection.矢印両方:
                        return "矢印両方";
                    default:
                    case ArrowDirection.なし:
                        return "直線";
                }
            }
        }

        // 画像
        public override Bitmap Image
        {
            get
            {
                switch (direction)
                {
                    case ArrowDirection.矢印:
                        return ImageResource.ArrowButton;
                    case ArrowDirection.矢印両方:
                        return ImageResource.ArrowBothButton;
                    default:
                    case ArrowDirection.なし:
                        return ImageResource.LineButton;
                }
            }
        }

        // 線の終点設定
        internal override void SetLineEnd(キャンバス図形 shape, ICanvasContainer container)
        {
            var s = shape as 関係線図形;

            // The direction is read from the shape's own property under diagramRelationDirection,
            // reached through the shape's parent canvas. For 矢印 only the end cap becomes an arrow,
            // and for 矢印両方 both caps do. Any other direction leaves the caps as they are.
            var propValue = shape.GetStringValue(shape.親.GetCanvas().Chart.ModelBuilder.diagramRelationDirection);
            switch (GetArrowDirection(propValue))
            {
                case ShapeType.ArrowDirection.矢印:
                    s.始点形状 = LineCapType.なし;
                    s.終点形状 = LineCapType.矢印;
                    break;
                case ShapeType.ArrowDirection.矢印両方:
                    s.始点形状 = LineCapType.矢印;
                    s.終点形状 = LineCapType.矢印;
                    break;
            }
        }

        // 構成部品の設定
        internal override void AfterParse(キャンバス図形 shape, CanvasChart canvas)
        {
            // Shapes that are not a 関係線図形 are returned without linking.
            var s = shape as 関係線図形;
            if (s == null)
                return;

            キャンバス図形 obj;
            // The start and end are resolved independently, so one link can be set while the other
            // keeps its earlier value.
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedStart, out obj) == true)
                s.開始部品 = obj;
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedEnd, out obj) == true)
                s.終了部品 = obj;
        }

        // 図形キーチェック
        internal override bool CheckShapeId(string shapeName)
        {
            // Accepts the exact name, or a name that starts with it and ends with 矢印 or 矢印両方. For
            // the 直線 instance, "直線矢印" matches. For the 矢印 instance, "矢印両方" also matches, because
            // it both starts with 矢印 and ends with 矢印両方.
            return shapeName == this.Name ||
                   (shapeName.StartsWith(this.Name) &&
                    (
                        shapeName.EndsWith("矢印") ||
                        shapeName.EndsWith("矢印両方")
                    )
                   );
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new 関係線図形(this, container)
            {
                大きさ = new Size(100, 100)
            };
        }

        /// <summary>
        /// The three instances differ only in direction, which drives their Name, Image and
        /// CheckShapeId.
        /// </summary>
        static internal 関係線ShapeType 直線 = new 関係線ShapeType(ShapeType.ArrowDirection.なし);
        static internal 関係線ShapeType 矢印 = new 関係線ShapeType(ShapeType.ArrowDirection.矢印);
        static internal 関係線ShapeType 矢印両方 = new 関係線ShapeType(ShapeType.ArrowDirection.矢印両方);
    }
    #endregion

    #region 画像図形
    /// <summary>
    /// 画像図形
    /// </summary>
    public class 画像ShapeType : ShapeType
    {
        protected 画像ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "画像"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.Image_16x; }
        }

        public override bool IsBox
        {
            get { return true; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new 画像図形(this, container)
            {
                背景色 = Color.White,
            };
        }

        static internal 画像ShapeType Instance = new 画像ShapeType();
    }
    #endregion

    #region 接続線図形
    /// <summary>
    /// 接続線図形
    /// </summary>
    public class 接続関係線ShapeType : ArrowShapeType
    {
        public 接続関係線ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "接続線"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.AssociationRelationship_16x; }
        }

        // 図形キーチェック
        internal override bool CheckShapeId(string shapeName)
        {
            // Three fixed names map to this type: 接続線, 接続矢印 and 接続矢印両方.
            return shapeName == this.Name ||
                   shapeName == "接続矢印両方" ||
                   shapeName == "接続矢印";
        }

        // 線の終点設定
        internal override void SetLineEnd(キャンバス図形 shape, ICanvasContainer container)
        {
            var v = shape.親.GetCanvas().Chart.ModelBuilder.diagramRelationDirection;
            var direction = shape.GetStringValue(v);

            var s = shape as 接続関係線図形;
            // The cap mapping is the same as in 関係線ShapeType.SetLineEnd; directions other than the
            // two arrow values leave the caps unchanged.
            switch (GetArrowDirection(direction))
            {
                case ShapeType.ArrowDirection.矢印:
                    s.始点形状 = LineCapType.なし;
                    s.終点形状 = LineCapType.矢印;
                    break;
                case ShapeType.ArrowDirection.矢印両方:
                    s.始点形状 = LineCapType.矢印;
                    s.終点形状 = LineCapType.矢印;
                    break;
            }
        }

        // 構成部品の設定
        internal override void AfterParse(キャンバス図形 shape, CanvasChart canvas)
        {
            // The cast is to 関係線図形, so a shape that is not one returns here without links.
            var s = shape as 関係線図形;
            if (s == null)
                return;

            キャンバス図形 obj;
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedStart, out obj) == true)
                s.開始部品 = obj;
            if (canvas.ResolveLineEnd(shape, canvas.ModelBuilder.diagramLinkedEnd, out obj) == true)
                s.終了部品 = obj;
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new 接続関係線図形(this, container)
            {
                大きさ = new Size(100, 100)
            };
        }

        static internal 接続関係線ShapeType Instance = new 接続関係線ShapeType();
    }
    #endregion

    #region 曲線図形
    /// <summary>
    /// 曲線図形
    /// </summary>
    public class 曲線ShapeType : 多点図形ShapeType
    {
        public 曲線ShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "曲線"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.CurveLineButton; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // New curves start at 100 by 100; the class derives from 多点図形ShapeType rather than
            // ShapeType.
            return new 曲線図形(this, container)
            {
                大きさ = new Size(100, 100)
            };
        }

        static internal 曲線ShapeType Instance = new 曲線ShapeType();
    }
    #endregion

    #region フリーフォーム図形
    /// <summary>
    /// フリーフォーム図形
    /// </summary>
    public class フリーフォームShapeType : 多点図形ShapeType
    {
        public フリーフォームShapeType() { }

        // 図形名
        public override string Name
        {
            // No Image override here, so the toolbar picture comes from the base class.
            get { return "フリーフォーム"; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            return new フリーフォーム図形(this, container)
            {
                大きさ = new Size(100, 100)
            };
        }

        static internal フリーフォームShapeType Instance = new フリーフォームShapeType();
    }
    #endregion

    #region クラス図形
    /// <summary>
    /// クラス図形
    /// </summary>
    public class クラスShapeType : ShapeType
    {
        protected クラスShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "クラス"; }
        }

        public override bool IsBox
        {
            get { return true; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // No Image override here either. New class shapes start at X 40, Y 50.
            return new クラス図形(this, container)
            {
                X = 40,
                Y = 50
            };
        }

        static internal クラスShapeType Instance = new クラスShapeType();
    }
    #endregion

    #region グループ図形
    /// <summary>
    /// グループ図形
    /// </summary>
    public class グループShapeType : ShapeType
    {
        protected グループShapeType() { }

        // 図形名
        public override string Name
        {
            get { return "グループ"; }
        }

        // 画像
        public override Bitmap Image
        {
            get { return ImageResource.Group_16x; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // New groups have a transparent outline, a WhiteSmoke fill, and start at X 40, Y 50.
            return new グループ図形(this, container)
            {
                線色 = Color.Transparent,
                背景色 = Color.WhiteSmoke,
                X = 40,
                Y = 50
            };
        }

        static internal グループShapeType Instance = new グループShapeType();
    }
    #endregion

    #endregion

    #region カスタム図形定義
    /// <summary>
    /// カスタム図形
    /// </summary>
    public class CustomShapeType : ShapeType
    {
        // カスタム図形の場合には、定義を書き換える可能性があるのでインスタンスを都度生成する必要がある

        Context diagramContext;
        string name;
        /// <summary>
        /// One record per child shape; each record supplies type, X, Y, W and H. The list starts
        /// empty, and callers fill it through ShapeRecordList.
        /// </summary>
        List<ContextData> records = new List<ContextData>();
        /// <summary>
        /// Copied to each created カスタム図形 as its BaseSize.
        /// </summary>
        Size size;
        string displayName;
        Bitmap image;

        // コンストラクタ
        public CustomShapeType(Context diagramContext, string name)
        {
            this.diagramContext = diagramContext;
            this.name = name;
        }

        // 図形名
        public override string Name
        {
            get { return name; }
        }

        // 図形のコンテキストを返す
        public List<ContextData> ShapeRecordList
        {
            get { return records; }
        }

        // 図形のデフォルトの大きさ
        public Size BaseSize
        {
            get { return size; }
            set { size = value; }
        }

        // 図形生成
        internal override キャンバス図形 CreateShapeObject(ICanvasContainer container)
        {
            // The container gets black lines, a white fill and position 40, 50. With no records,
            // an empty container with these values is returned.
            var dv = new カスタム図形(this, container)
            {
                // 指定がない属性を初期化
                線色 = Color.Black,
                背景色 = Color.White,
                X = 40,
                Y = 50,
            };

            // 構成データから生成する
            dv.BaseSize = size;
            // A single ModelBuilder over the diagram context is shared by every child's AfterParse
            // call.
            ModelBuilder builder = new ModelBuilder(diagramContext);

            foreach (ContextData record in records)
            {
                // 図形の生成
                string type = Model.CastString(record["type"]);

                // The child's type is found by name on the canvas, and the container dv, not the
                // canvas, is passed as the child's container.
                ShapeType target = container.GetCanvas().FindByName(type);
                var shape = target.CreateShapeObject(dv);

                // レコードの設定
                shape.Record = record;

                // 大きさ位置の設定
                int w = Model.CastInt(record["W"]);
                int h = Model.CastInt(record["H"]);
                int x = Model.CastInt(record["X"]);
                int y = Model.CastInt(record["Y"]);
                // Stored coordinates replace the preset defaults. For example, a record with type
                // 四角形 and X 10, Y 20, W 30, H 40 gives the rectangle (10, 20, 30, 40) in place of
                // the 40, 50 that 四角形ShapeType sets.
                shape.位置と大きさ = new Rectangle(x, y, w, h);

                // プロパティ定義の設定
                shape.AfterParse(builder);

                // レコードの再作成対象から外す
                shape.Record = null;

                // 内部リストに追加
                dv.AddShape(shape);

                // 線の終点設定
                target.SetLineEnd(shape, dv);
            }

            // SetLineEnd runs only after AddShape; the SetLineEnd overrides in this file reach the
            // canvas through shape.親.
            return dv;
        }

        // 表示名
        public override string DisplayName
        {
            // The toolbar form shows this text in place of Name for custom shapes.
            get { return displayName; }
            set { displayName = value; }
        }

        // スプレッドの画像取得
        public override Bitmap Image
        {
            get
            {
                // When no image has been set, the round-box button picture is used.
                if (image == null)
                {
                    // 角丸図形をイメージにさせる
                    return ImageResource.RoundBoxButton;
                }

                return image;
            }
        }

        // スプレッドの画像設定
        internal void SetImage(Bitmap value)
        {
            // Passing null brings back the round-box fallback.
            image = value;
        }
    }
    #endregion
}
