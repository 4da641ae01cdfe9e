/*
 * Holds a vendor ID, vendor product ID, version and display name for a product. Four static
 * instances describe option features: each has vendor TalroRix, its own product ID and an empty
 * version. Version is the only property with a public setter, so it alone can change after
 * construction.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// サブライセンスの対象となる製品（アドイン、テンプレート、オプション機能）の提供元情報です。
	/// </summary>
	class ProductVendorInfo
	{
		/// <summary>オプション機能：リモートサーバー（RDB）利用</summary>
		internal static readonly ProductVendorInfo otd = new ProductVendorInfo("TalroRix", "Contexer.RemoteServer", "", "リモートサーバー");

		/// <summary>オプション機能：サイトライセンス（クラウドDB）利用</summary>
		internal static readonly ProductVendorInfo ote = new ProductVendorInfo("TalroRix", "Contexer.SiteLicense", "", "サイトライセンス");

		/// <summary>オプション機能：サーバーのリモート使用</summary>
		internal static readonly ProductVendorInfo otf = new ProductVendorInfo("TalroRix", "Contexer.ServerEdition", "", "サーバー");

		/// <summary>オプション機能：クラウドライセンス</summary>
		internal static readonly ProductVendorInfo otg = new ProductVendorInfo("TalroRix", "Contexer.CloudLicense", "", "クラウドライセンス");

		/// <summary>
		/// 提供元情報を作ります。
		/// </summary>
		/// <param name="vendorId">提供元ID</param>
		/// <param name="vendorProductId">提供元での製品ID</param>
		/// <param name="version">バージョン</param>
		/// <param name="name">表示名</param>
		internal ProductVendorInfo(string vendorId, string vendorProductId, string version, string name)
		{
			this.VendorId = vendorId;
			this.VendorProductId = vendorProductId;
			this.Version = version;
			this.Name = name;
		}

		/// <summary>提供元ID</summary>
		public string VendorId { get; private set; }

		/// <summary>提供元での製品ID</summary>
		public string VendorProductId { get; private set; }

		/// <summary>バージョン（本体のオプション機能では起動時に製品バージョンが入ります）</summary>
		public string Version { get; set; }

		/// <summary>表示名</summary>
		public string Name { get; private set; }

		/// <summary>
		/// 提供元も製品IDも指定されていない（サブライセンスの対象でない）とき true
		/// </summary>
		internal bool rvi
		{
			// True only when both IDs are null or empty. Each of the four static instances sets
			// both IDs, so this is false for them; an empty VendorId with product ID X also gives
			// false.
			get { return string.IsNullOrEmpty(this.VendorId) && string.IsNullOrEmpty(this.VendorProductId); }
		}
	}
}
