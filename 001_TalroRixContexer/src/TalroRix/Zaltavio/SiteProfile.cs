using System;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるサイトデータを格納するクラスです。
    /// </summary>
    public class SiteProfile
    {
        /// <summary>
        /// サイトIDを取得または設定します。
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 社名を取得または設定します。
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 電話番号を取得または設定します。
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// FAX番号を取得または設定します。
        /// </summary>
        public string Fax { get; set; }
        /// <summary>
        /// 国籍を取得または設定します。
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// 事業分類IDを取得または設定します。
        /// </summary>
        public int CategoryId { get; set; }
        /// <summary>
        /// 事業分類を取得または設定します。
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 年商を取得または設定します。
        /// </summary>
        public long AnnualRevenue { get; set; }
        /// <summary>
        /// 担当者を取得または設定します。
        /// </summary>
        public string PersonInCharge { get; set; }
        /// <summary>
        /// 住所を取得または設定します。
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 都道府県IDを取得または設定します。
        /// </summary>
        public int PrefectureId { get; set; }
        /// <summary>
        /// 都道府県を取得または設定します。
        /// </summary>
        public string Prefecture { get; set; }
        /// <summary>
        /// 資本金を取得または設定します。
        /// </summary>
        public long Capital { get; set; }
        /// <summary>
        /// 従業員数を取得または設定します。
        /// </summary>
        public long Employees { get; set; }
        /// <summary>
        /// 取引先を取得または設定します。
        /// </summary>
        public string MainCustomer { get; set; }
        /// <summary>
        /// 登録日を取得または設定します。
        /// </summary>
        public DateTime Signup { get; set; }
        /// <summary>
        /// 代表mailを取得または設定します。
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// その他を取得または設定します。
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// このインスタンスの完全修飾名を文字列で取得します。
        /// </summary>
        /// <returns>このインスタンスの完全修飾名</returns>
        public override string ToString()
        {
            // Gives "Id:Name (SiteProfile)", for example "12:Acme (SiteProfile)". A null Name
            // gives "12: (SiteProfile)".
            return string.Format("{0}:{1} ({2})", Id, this.Name, this.GetType().Name);
        }
    }
}
