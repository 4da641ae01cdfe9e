/*
 * Exposes a read-only text value for a user action parameter.
 */
namespace TalroRix.Contexer {
 public interface IUserActionParameter {

  string Text {
   get;
  }
 }
}
