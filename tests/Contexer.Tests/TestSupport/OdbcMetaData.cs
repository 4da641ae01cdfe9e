using System;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// Mono の System.Data には OdbcConnection.GetSchema が読む "System.Data.Odbc.OdbcMetaData.xml" が
	/// 入っていないため、GetSchema("DataSourceInformation") や GetSchema("Tables") が ArgumentNullException
	/// (xmlStream) になります(.NET Framework では入っています)。プログラムのエンジンが使う集合
	/// (DataSourceInformation, Tables, Views)だけを書いたこのテスト用の XML を、AppDomain.ResourceResolve で
	/// 渡します。値はドライバから OdbcMetaDataFactory が埋めます。
	/// </summary>
	internal static class OdbcMetaData
	{
		const string ResourceName = "System.Data.Odbc.OdbcMetaData.xml";
		static bool registered;

		internal static void Register()
		{
			lock (typeof(OdbcMetaData))
			{
				if (registered)
					return;
				registered = true;
				if (typeof(System.Data.Odbc.OdbcConnection).Assembly.GetManifestResourceInfo(ResourceName) != null)
					return;
				AppDomain.CurrentDomain.ResourceResolve += (s, e) =>
					e.Name == ResourceName ? typeof(OdbcMetaData).Assembly : null;
			}
		}
	}
}
