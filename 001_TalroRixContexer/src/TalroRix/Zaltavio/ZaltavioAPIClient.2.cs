using System.Windows.Forms;

namespace TalroRix.Zaltavio
{
   /// <summary>
   /// Zaltavio.com アクセス
   /// </summary>
   public class ZaltavioAPIClient
   {

      #region // シマルへアクセスするためのコード（メンバー変数。）
      ZaltavioApiClient client;
      string userId;
      string password;
      #endregion // シマルへアクセスするためのコード

      #region 初期化
      /// <summary>
      /// ZaltavioApiClientオブジェクトを初期化します。
      /// </summary>
      public ZaltavioAPIClient()
      {
      }
      #endregion

      #region // シマルへアクセスするためのコード（client関連プロパティー。）
      /// <summary>
      /// 会員IDを設定します。
      /// </summary>
      public string UserId
      {
         set { userId = value; }
      }

      /// <summary>
      /// パスワードを設定します。
      /// </summary>
      public string Password
      {
         set { password = value; }
      }

      /// <summary>
      /// ログイン状態を取得します。
      /// </summary>
      public bool IsLoggedIn
      {
         get { return client != null && client.IsLoggedIn; }
      }
      #endregion // シマルへアクセスするためのコード

      #region // シマルへアクセスするためのコード（クライアントメソッド)
      /// <summary>
      /// サーバにログインします。
      /// </summary>
      /// <param name="handler">
      /// セッションイベントハンドラを指定します。
      /// </param>
      public void Login(SessionEventHandler handler)
      {
         client = new ZaltavioApiClient(password);
         client.Login(userId, password, 0, handler);
      }

      /// <summary>
      /// ログアウトします。
      /// </summary>
      /// <param name="handler">
      /// セッションイベントハンドラを指定します。
      /// </param>
      public void Logout(SessionEventHandler handler)
      {
         client.Logout(handler);
      }
      #endregion //

      #region SendMessage
      /// <summary>
      /// Messageを送信します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定してください。
      /// </param>
      /// <param name="message">送信メッセージを指定します。</param>
      public void SendMessage(
         int accessSiteId,
         string message,
         SendMessageEventHandler handler)
      {
         client.SendMessage(accessSiteId, message, handler);
      }
      #endregion

      #region GetAttachedFile
      /// <summary>
      /// 添付ファイルを取得します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定します。
      /// </param>
      /// <param name="accessMemberId">アクセスする会員IDを指定します。</param>
      /// <param name="handler">
      /// イベントハンドラを指定します。
      /// </param>
      public void GetAttachedFile(
         int accessSiteId,
         string accessMemberId,
         string attachedFileName,
         GetAttachedFileEventHandler handler)
      {
         client.GetAttachedFile(
            accessSiteId,
            accessMemberId,
            attachedFileName,
            handler);
      }
      #endregion

      #region SendSubjectMessage
      /// <summary>
      /// スレッドメッセージを送信します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定してください。
      /// </param>
      /// <param name="subjectContent">
      /// スレッドコンテンツを指定してください。
      /// </param>
      /// <param name="messageContent">送信メッセージを指定します。</param>
      public void SendSubjectMessage(
         int accessSiteId,
         string accessMemberId,
         int relationType,
         string subjectContent,
         string messageContent,
         SendSubjectMessageEventHandler handler)
      {
         client.SendSubjectMessage(
            accessSiteId,
            accessMemberId,
            relationType,
            subjectContent,
            messageContent,
            handler);
      }
      #endregion

      #region GetMessage
      /// <summary>
      /// グループメッセージを取得します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定します。
      /// </param>
      /// <param name="messageId">メッセージIDを指定します。</param>
      /// <param name="handler">
      /// GetMessageEventHandelを指定します。
      /// </param>
      public void GetMessage(
         int accessSiteId,
         int messageId,
         GetMessageEventHandler handler)
      {
         client.GetMessage(accessSiteId, messageId, handler);
      }
      #endregion

      #region GetSiteProfile
      /// <summary>
      /// サイトプロファイルを取得します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定します。
      /// </param>
      /// <param name="handler">
      /// イベントハンドラを指定します。
      /// </param>
      public void GetSiteProfile(
         int accessSiteId,
         GetSiteProfileEventHandler handler)
      {
         client.GetSiteProfile(accessSiteId, handler);
      }
      #endregion

      #region GetMemberProfile
      /// <summary>
      /// メンバープロファイルを取得します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定します。
      /// </param>
      /// <param name="accessMemberId">アクセスするメンバーIDを指定します。</param>
      /// <param name="handler">
      /// イベントハンドラを指定します。
      /// </param>
      public void GetMemberProfile(
         int accessSiteId,
         string accessMemberId,
         GetMemberProfileEventHandler handler)
      {
         client.GetMemberProfile(accessSiteId, accessMemberId, handler);
      }
      #endregion

      #region GetSubjectList
      /// <summary>
      /// スレッド一覧を取得します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定してください。
      /// </param>
      /// <param name="accessMemberId">アクセスするメンバーIDを指定してください。</param>
      /// <param name="sortType">ソート順を指定してください。</param>
      /// <param name="handler">
      /// GetSubjectListEventHandelを指定してください。
      /// </param>
      public void GetSubjectList(
         int accessSiteId,
         string accessMemberId,
         int startIndex,
         int pageSize,
         string keywords,
         SubjectMessageFilterType messageFilter,
         SubjectState allSubjectState,
         int allTypeNo,
         SortType sortType,
         GetSubjectListEventHandler handler)
      {
         client.GetSubjectList(
            accessSiteId,
            accessMemberId,
            startIndex,
            pageSize,
            keywords,
            messageFilter,
            allSubjectState,
            allTypeNo,
            sortType,
            handler);
      }
      #endregion

      #region GetSubjectMessage
      /// <summary>
      /// スレッドメッセージを取得します。
      /// </summary>
      /// <param name="accessSiteId">
      /// アクセスするサイトのIDを指定します。
      /// </param>
      /// <param name="accessMemberId">
      /// アクセスするメンバーのIDを指定します。
      /// </param>
      /// <param name="subjectId">スレッドIDを指定してください。</param>
      /// <param name="messageId">メッセージIDを指定してください。</param>
      /// <param name="handler">
      /// GetSubjectMessageEventHandelを指定します。
      /// </param>
      public void GetSubjectMessage(
         int accessSiteId,
         string accessMemberId,
         int subjectId,
         int messageId,
         GetSubjectMessageEventHandler handler)
      {
         client.GetSubjectMessage(
            accessSiteId,
            accessMemberId,
            subjectId,
            messageId,
            handler);
      }
      #endregion
   }

}
