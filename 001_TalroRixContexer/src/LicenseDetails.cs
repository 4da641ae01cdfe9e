namespace TalroRix.Contexer
{
	/// <summary>
	/// ライセンス１件の対象（製品、エディション、提供元、バージョン）です。
	/// </summary>
	class LicenseDetails
	{
		/// <summary>
		/// 対象を指定して作ります。
		/// </summary>
		/// <param name="product">製品</param>
		/// <param name="edition">エディション</param>
		/// <param name="vendorId">提供元（本体の製品では空文字）</param>
		/// <param name="version">バージョン（本体の製品では空文字）</param>
		internal LicenseDetails(string product, string edition, string vendorId, string version)
		{
			this.Product = product;
			this.Edition = edition;
			this.VendorId = vendorId;
			this.Version = version;
		}

		/// <summary>製品</summary>
		internal string Product { get; private set; }

		/// <summary>エディション</summary>
		internal string Edition { get; private set; }

		/// <summary>提供元</summary>
		internal string VendorId { get; private set; }

		/// <summary>バージョン</summary>
		internal string Version { get; private set; }
	}
}
