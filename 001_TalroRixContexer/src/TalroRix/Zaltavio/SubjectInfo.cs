using System;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまる案件情報を格納するクラスです。
    /// </summary>
    public class SubjectInfo
    {
        /// <summary>
        /// 案件IDを取得または設定します。
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 案件名を取得または設定します。
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 案件の概要を取得または設定します。
        /// </summary>
        public string About { get; set; }
        /// <summary>
        /// 案件の注記を取得または設定します。
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 参照URLを取得または設定します。
        /// </summary>
        public string ReferURL { get; set; }
        /// <summary>
        /// 部品分類IDを取得または設定します。
        /// </summary>
        public int SubjectCategoryID { get; set; }
        /// <summary>
        /// 部品分類を取得または設定します。
        /// </summary>
        public string SubjectCategory { get; set; }
        /// <summary>
        /// 新製品分類IDを取得または設定します。
        /// </summary>
        public int ProductCategoryID { get; set; }
        /// <summary>
        /// 製品分類を取得または設定します。
        /// </summary>
        public string ProductCategory { get; set; }
        /// <summary>
        /// 案件の形態に対応する価格を取得または設定します。
        /// </summary>
        public int Price { get; set; }
        /// <summary>
        /// 予定個数を取得または設定します。
        /// </summary>
        public int EstimatedCount { get; set; }
        /// <summary>
        /// 案件者特有の開示情報の有無を取得または設定します。
        /// </summary>
        public string Imprint { get; set; }
        /// <summary>
        /// 新製品の納期を取得または設定します。
        /// </summary>
        public DateTime DeliveryTime { get; set; }
        /// <summary>
        /// 案件の作成日を取得または設定します。
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// 案件の締め切り日を取得または設定します。
        /// </summary>
        public DateTime DeadLine { get; set; }
        /// <summary>
        /// 案件を作成したサイトの情報を取得または設定します。
        /// </summary>
        public SiteProfile Planner { get; set; }
        /// <summary>
        /// 案件者ＩＤを限定しているかどうかのブール値を取得または設定します。
        /// </summary>
        public bool OnlyMember { get; set; }
        /// <summary>
        /// 案件の状態を取得または設定します。
        /// </summary>
        public SubjectState State { get; set; }
        /// <summary>
        /// このインスタンスの完全修飾名を文字列で取得します。
        /// </summary>
        /// <returns>このインスタンスの完全修飾名</returns>
        public override string ToString()
        {
            // Gives "Id:Title (SubjectInfo)". Id is an int here, while SendResult.SubjectId is a
            // long.
            return string.Format("{0}:{1} ({2})", Id, this.Title, this.GetType().Name);
        }
    }
}
