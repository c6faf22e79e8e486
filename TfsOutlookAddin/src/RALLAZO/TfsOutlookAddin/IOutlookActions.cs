/*
 * Declares Outlook operations for sending mail, switching between mapped projects and updating a
 * mail item.
 */
namespace RALLAZO.TfsOutlookAddin
{
    public interface IOutlookActions
    {
        void SendMail(string subject, string body);
        void ChangeProject(MappedItem prevProject, MappedItem newProject);
        void UpdateMailItem(string wiKey, string wiId);
    }
}
