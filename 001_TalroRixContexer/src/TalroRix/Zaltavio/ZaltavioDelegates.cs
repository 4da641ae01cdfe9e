/*
 * Declares the callback signatures that the Zaltavio client methods take, each receiving a sender
 * and a result object. It also declares three enums that the subject-list request passes for sort
 * order, message filter and thread state.
 */
namespace TalroRix.Zaltavio
{
   public delegate void GetAttachedFileEventHandler(object sender, GetAttachedFileEventArgs args);

   public delegate void GetMemberProfileEventHandler(object sender, GetMemberEventArgs args);

   public delegate void GetMessageEventHandler(object sender, GetMessageEventArgs args);

   public delegate void GetSiteProfileEventHandler(object sender, GetSiteEventArgs args);

   public delegate void GetSubjectListEventHandler(object sender, GetSubjectListEventArgs args);

   public delegate void GetSubjectMessageEventHandler(object sender, GetSubjectMessageEventArgs args);

   public delegate void SendMessageEventHandler(object sender, SendMessageEventArgs args);

   public delegate void SendSubjectMessageEventHandler(object sender, SendSubjectMessageEventArgs args);

   public delegate void SessionEventHandler(object sender, SessionEventArgs args);

   /// <summary>
   /// Each member has an explicit integer value, so a cast to int gives the same number even if the
   /// members are reordered.
   /// </summary>
   public enum SortType
   {
      Name = 0,
      Date = 1
   }

   public enum SubjectMessageFilterType
   {
      All = 0,
      Receive = 1,
      Send = 2,
      New = 3
   }

   public enum SubjectState
   {
      All = 0,
      Active = 1,
      Closed = 2
   }
}
