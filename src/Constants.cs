/*
 * Gathers the add-in's fixed UI sizes, user-facing message text, ribbon tooltip text, icon and
 * color names, and string keys for Outlook and mail-item properties into one static class, so
 * every caller reads the same values. Nested classes keep the property names apart from the
 * display text.
 */
namespace ObdaDor.OutlookAddin
{
    public static class Constants
    {
        /// <summary>
        /// These heights are static readonly rather than const, so they are read at run time. The
        /// const sizes below are copied into callers at compile time, and changing one requires
        /// those callers to be rebuilt.
        /// </summary>
        public static readonly int CreateLinkInitialHeight = 390;
        public static readonly int AddTemplateInitialHeight = 390;
        public static readonly int SelectCompanyInitialHeight = 250;
        /// <summary>
        /// Each collapsed height pairs with an initial height above: create link goes from 390 to
        /// 130, add template from 390 to 160, and select company from 250 to 130.
        /// </summary>
        public const int CreateLinkCollapsedHeight = 130;
        public const int AddTemplateCollapsedHeight = 160;
        public const int SelectCompanyCollapsedHeight = 130;
        public const int PREVIEW_WINDOW_HEIGHT = 500;
        public const int PREVIEW_WINDOW_WIDTH = 700;
        public const int USER_SETTINGS_HEIGHT = 586;
        public const int USER_SETTINGS_WIDTH = 432;
        public static readonly int NotificationInitialHeight = 500;
        public static readonly int NotificationMinWidth = 350;
        /// <summary>
        /// Title and body text for the credential prompt.
        /// </summary>
        public const string AUTH_MESSAGEBOX_MESSAGE = "Please provide ObdaDor credentials";
        public const string AUTH_MESSAGEBOX_TITLE = "Authenticate with ObdaDor";

        /// <summary>
        /// Kept as a plain count; no message in this class repeats the number.
        /// </summary>
        public const int INVALID_PASSWORD_ATTEMPTS = 3;

        /// <summary>
        /// The error prefixes end with a space so that any detail appended to them stays separated.
        /// ERROR_AUTHENTICATE ends with a full stop and no space.
        /// </summary>
        public const string ERROR_SEARCH_PRESENTATIONS = "An error occured while searching assets. ";
        public const string ERROR_QUERY_LEADFORM = "An error occured while retrieving lead forms. ";
        public const string ERROR_QUERY_COMPANIES = "An error occured while retrieving companies. ";
        public const string ERROR_CREATE_LINK = "An error occured while creating link. ";
        public const string ERROR_AUTHENTICATE = "Could not authenticate with ObdaDor.";
        public const string SEARCH_TAG = "ObdaDor Search";
        /// <summary>
        /// The limit of 100 is written into the text itself, so a different limit means editing
        /// this string by hand.
        /// </summary>
        public const string ERROR_COMPANY_NAME_TOO_LONG = "This value is too long. The maximum number of characters is: 100";

        public const string NOTIFICATION_EMAIL_OPEN = "Your message was opened";
        public const string NOTIFICATION_VIEW_ALERT = "View Alert";
        /// <summary>
        /// Icon names come in blue and gray pairs, one pair for each alert kind.
        /// </summary>
        public const string NOTIFICATION_EMAIL_OPEN_ICON_BLUE = "emailOpenBlue";
        public const string NOTIFICATION_EMAIL_OPEN_ICON_GRAY = "emailOpenGray";
        public const string NOTIFICATION_VIEW_ALERT_ICON_BLUE = "pitchViewedBlue";
        public const string NOTIFICATION_VIEW_ALERT_ICON_GRAY = "pitchViewedGray";
        /// <summary>
        /// Colors are HTML-style hex RGB strings, one for read and one for unread notifications.
        /// </summary>
        public const string NOTIFICATION_COLOR_READ = "#F5F5F5";
        public const string NOTIFICATION_COLOR_UNREAD = "#FFFFFF";

        public static class OutlookProperties
        {
            /// <summary>
            /// The value is an exact path in the MAPI property namespace; changing any character
            /// makes it a different property name.
            /// </summary>
            public const string USE_TNEF = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B";
        }

        public static class MailItemUserProperties
        {
            /// <summary>
            /// If a value has been saved under one of these names, renaming the constant leaves
            /// that value unmatched.
            /// </summary>
            public const string INITIATED_CREATE_LINK = "InitiatedCreateLinkObdaDor";
            public const string INITIATED_ADDTEMPLATE = "InitiatedAddTemplateObdaDor";
            public const string INITIATED_SELECTCOMPANY = "InitiatedSelectCompanyObdaDor";
            public const string PREVIEW_LINKS = "ObdaDorPreviewLinks";
            public const string SHOULD_TRACK = "ObdaDorShouldTrack";
            public const string SHOULD_LOG_TO_CRM = "ObdaDorLogToCRM";
            public const string SEND_COMPANY_INFO = "ObdaDorSendCompanyInfo";
            public const string COMPANY_INFO = "ObdaDorCompanyInfo";
            public const string COMPANY_NAME = "ObdaDorCompanyName";
            public const string COMPANY_ID = "ObdaDorCompanyId";
            public const string TEMPLATE_SETTINGS = "ObdaDorTemplateSettings";
        }
        /// <summary>
        /// OFFLINE_SUPERTIP and OFFLINE_SEND carry the same text; the Office 2007 variant keeps
        /// only the first sentence.
        /// </summary>
        public const string OFFLINE_SUPERTIP = "Outlook is unable to connect to ObdaDor. This may be due to your computer's internet proxy server settings, firewall settings in Windows or on your company's network, or Windows Group Policy settings that limit how your computer can connect to the internet. Please contact your IT administrator for more information.";
        public const string OFFLINE_SUPERTIP_OFFICE2007 = "Outlook is unable to connect to ObdaDor.";
        public const string OFFLINE_SEND = "Outlook is unable to connect to ObdaDor. This may be due to your computer's internet proxy server settings, firewall settings in Windows or on your company's network, or Windows Group Policy settings that limit how your computer can connect to the internet. Please contact your IT administrator for more information.";
        public const string NEW_CREATE_LINK_SUPERTIP = "Send an email with a Trackable Link & Use ObdaDor Email Templates.";
        public const string START_LIVE_PITCH_SUPERTIP = "Start a new ObdaDor Meeting.";
        public const string SETTINGS_SUPERTIP = "Edit ObdaDor settings.";
        public const string NOTIFICATIONS_SUPERTIP = "Display/Hide Notification Center.";
        public const string SELECT_COMPANY = "Enter Company name or select CRM Account, Opportunity or Lead associated with this email.";
        public const string CREATE_LINK_SUPERTIP = "Add assets link to your ObdaDor email.";
        public const string USE_TEMPLATE_SUPERTIP = "Add a template to your ObdaDor email.";
        public const string TRACK_SUPERTIP = "Track this email with ObdaDor and receive notifications when this email is opened or assets is viewed.";
        public const string CRM_SUPERTIP = "Log email message to CRM. Use Select Customer to select CRM Account, Opportunity or Lead associated with this email.";

        public const string CANNOT_UPLOAD = "We're sorry, there was a problem with your upload. Please make sure it is an accepted file type and try again.";
        /// <summary>
        /// The overwrite and clear prompts put \n\n before the question so that it stands as its
        /// own paragraph after a blank line.
        /// </summary>
        public const string OVERWRITE_TEMPLATE = "You are about to overwrite any text you have entered in the subject and body of your email.\n\nDo you wish to continue?";
        public const string OVERWRITE_TEMPLATE_BODY = "You are about to overwrite any text you have entered in the body of your email.\n\nDo you wish to continue?";
        public const string OVERWRITE_CLERSLIDE_MEETING_BODY = "You are about to overwrite any text you have entered in the body and location of your meeting.\n\nDo you wish to continue?";
        public const string OVERWRITE_PLAIN_TEXT_TEMPLATE = "You are about to overwrite selected content you have entered in the body of your email.\n\nDo you wish to continue?";
        public const string OVERWRITE_APPOINTMENT = "You are about to overwrite any text you have entered in the location and body of your email.\n\nDo you wish to continue?";
        public const string CLEAR_TEMPLATE = "You are about to clear your current template.This will clear any text entered in the subject and body of your email.\n\nDo you wish to continue?";
        
        public const string CREDENTIALS_COULD_NOT_SAVE = "Credentials could not be saved.";
        public const string CREDENTIALS_COULD_NOT_AUTH = "Could not authenticate.  Please try again or contact your System Administrator.";
        public const string CREDENTIALS_NULL_USERNAME_AND_PASSWORD = "You must provide a username and password.";
        public const string CREDENTIALS_PROVIDE_AUTH = "You are not signed into ObdaDor. Click Login at the top to enter your ObdaDor credentials.";
        /// <summary>
        /// Captions for Outlook 2007 command bar items. The menu tag value differs from the caption
        /// "ObdaDor", so the two are not interchangeable.
        /// </summary>
        public const string OUTLOOK2007_COMMANDBAR_SETTINGS = "Settings";
        public const string OUTLOOK2007_COMMANDBAR_START_LIVE_PITCH = "Start Live Pitch";
        public const string OUTLOOK2007_COMMANDBAR_CREATE_LINK = "Send Email Pitch";
        public const string OUTLOOK2007_COMMANDBAR_NOTIFICATION_CENTER = "Notifications";
        public const string OUTLOOK2007_COMMANDBAR_CAPTION = "ObdaDor";
        public const string OUTLOOK2007_COMMANDBAR_MENU_TAG = "ObdaDorOutlookAddin";
        public const string UPLOAD_MESSAGE = "Please wait while we upload your assets.";
    }
}
