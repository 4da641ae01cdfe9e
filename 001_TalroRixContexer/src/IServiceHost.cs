namespace TalroRix.Contexer
{
	/// <summary>
	/// 登録されたサービスを型で取り出せるホストのインターフェースです。
	/// </summary>
	public interface IServiceHost
	{
		/// <summary>
		/// サービスを取得します。登録されていなければ null を返します。
		/// </summary>
		/// <typeparam name="T">サービスの型</typeparam>
		T GetService<T>() where T : IAddinHost;
	}
}
