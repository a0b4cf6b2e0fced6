/*
 * Service calls made for the signed-in user; ObdaDorProxy implements them. Most return tasks,
 * while AddMeeting, StartMeeting and SendMeetingInvite block and return the raw reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObdaDor.OutlookAddin.Appointment.ApiHelpers;
using ObdaDor.OutlookAddin.Entities.Proto;

namespace ObdaDor.OutlookAddin.Proxy
{
    public interface IObdaDorProxy
    {
        Task<bool> PingAsync();
        Task<IEnumerable<Company>> GetCompaniesAsync(string searchText);
        Task<IEnumerable<Presentation>> GetPresentationsAsync(string searchText);
        Task<string> GetFileUploadHostAsync();
        Task<IEnumerable<NameValuePair>> GetLeadFormOptionsAsync();
        Task<CategorizedTemplates> GetEmailTemplatesAsync();
        Task<TemplatePreview> GetEmailTemplateDetailsAsync(string templateId, Layout layout);
        Task<TemplatePreview> GenerateQuickPreviewAsync(string templateId, Layout layout, bool animate);
        Task<TemplatePreview> GenerateFullTemplateMessageAsync(AdvancedOptions advancedOptions, string templateId, string subject, string html, string entryId, Layout layout, bool animate, string[] presentationIds);
        Task<PreviewLink> CreatePitchAsync(AdvancedOptions advancedOptions, string entryId, string companies, string[] presentationIds);
        Task<int> GetUnreadNotificationsCountAsync();
        Task<IEnumerable<Notification>> GetNotificationsAsync(int page);
        /// <summary>
        /// Unlike the other task methods, this one yields the unparsed reply.
        /// </summary>
        Task<string> CheckForPlugInUpdate();
        string AddMeeting();
        string StartMeeting(List<string> recipientMails);
        string SendMeetingInvite(InviteUsersInfo inviteUsersInfo);
        /// <summary>
        /// BaseObdaDorProxy implements this. The error check calls it through
        /// Globals.ThisAddIn.ObdaDorProxy after a token refresh, and it resends with the body
        /// stored on the calling thread.
        /// </summary>
        string ReTryLastRequest(string resource, List<KeyValuePair<string, string>> parameters, BaseObdaDorProxy.HttpVerb verb);
    }
}
