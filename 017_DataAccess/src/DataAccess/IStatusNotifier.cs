/*
 * Notifies a status code, with or without a description.
 */
namespace DataAccess {
  internal interface IStatusNotifier {
     void NotifyStatus(int code, string description);
     void NotifyCode(int code);
  }
}
