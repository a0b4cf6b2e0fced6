/*
 * Reads and writes the add-in's per-message state as named Outlook user properties on a MailItem,
 * using Yes/No properties for flags, text properties for company data and preview links, and a
 * JSON text property for template options. Setters look the property up by name, add it when
 * absent and then assign through a fresh lookup; getters map an absent property to false, null or
 * an empty string. ShouldSendToObdaDor combines the tracking, CRM, preview-link and template state
 * into one send decision. GetRecipients converts Outlook recipients into proxy recipients via a
 * per-recipient SMTP property lookup, and PreventTnefForcedByObdaDorUserProperties can clear the
 * TNEF flag when the item carries one of these properties.
 */
using ObdaDor.OutlookAddin.Util;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using OutlookMailItem = Microsoft.Office.Interop.Outlook.MailItem;
using OutlookRecipient = Microsoft.Office.Interop.Outlook.Recipient;
using ObdaDorRecipient = ObdaDor.OutlookAddin.Proxy.Recipient;
using ObdaDor.OutlookAddin.Proxy;

namespace ObdaDor.OutlookAddin
{
  public static class ObdaDorMailItemExtensions
  {
    /// <summary>
    /// Collects the string values of every public const field in Constants.MailItemUserProperties,
    /// including inherited ones; IsLiteral and not IsInitOnly keep consts and drop static readonly
    /// fields. PreventTnefForcedByObdaDorUserProperties matches property names against this list.
    /// </summary>
    private static readonly IList<string> OBDADOR_USERPROPERTY_NAMES = typeof(Constants.MailItemUserProperties)
                .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
                .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                .Select(fi => (string)fi.GetValue(null))
                .ToList();

    /// <summary>
    /// Sets the flag, adding it as an olYesNo property first if absent; the final write indexes the
    /// collection again because the local variable is still null when the property was just added.
    /// With no argument the flag is set to true.
    /// </summary>
    public static void InitiatedCreateLink(this OutlookMailItem mailItem, bool value = true)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_CREATE_LINK];
      if (userProperty == null)
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.INITIATED_CREATE_LINK, OlUserPropertyType.olYesNo, Type.Missing, Type.Missing);
      mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_CREATE_LINK].Value = value;
    }

    /// <summary>
    /// Same add-if-missing then assign pattern as InitiatedCreateLink, for the add-template flag.
    /// </summary>
    public static void InitiatedAddTemplate(this OutlookMailItem mailItem, bool value = true)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_ADDTEMPLATE];
      if (userProperty == null)
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.INITIATED_ADDTEMPLATE, OlUserPropertyType.olYesNo, Type.Missing, Type.Missing);
      mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_ADDTEMPLATE].Value = value;
    }

    /// <summary>
    /// Same add-if-missing then assign pattern as InitiatedCreateLink, for the select-company flag.
    /// </summary>
    public static void InitiatedSelectCompany(this OutlookMailItem mailItem, bool value = true)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_SELECTCOMPANY];
      if (userProperty == null)
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.INITIATED_SELECTCOMPANY, OlUserPropertyType.olYesNo, Type.Missing, Type.Missing);
      mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_SELECTCOMPANY].Value = value;
    }

    /// <summary>
    /// An absent property reads as false; a present one is cast straight to bool.
    /// </summary>
    public static bool DidInitiateCreateLink(this OutlookMailItem mailItem)
    {
      UserProperty userProp = mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_CREATE_LINK];
      return userProp != null ? (bool)userProp.Value : false;
    }

    public static bool DidInitiateAddTemplate(this OutlookMailItem mailItem)
    {
      UserProperty userProp = mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_ADDTEMPLATE];
      return userProp != null ? (bool)userProp.Value : false;
    }

    public static bool DidInitiateSelectCompany(this OutlookMailItem mailItem)
    {
      UserProperty userProp = mailItem.UserProperties[Constants.MailItemUserProperties.INITIATED_SELECTCOMPANY];
      return userProp != null ? (bool)userProp.Value : false;
    }

    /// <summary>
    /// Only the exact, case-sensitive text "YES" counts: "Yes", "yes" or an absent property all
    /// return false.
    /// </summary>
    public static bool GetSendCompanyInfo(this OutlookMailItem mailItem)
    {
      var ret = false;
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.SEND_COMPANY_INFO];
      if (userProperty != null)
      {
        if ((string)userProperty.Value == "YES")
          ret = true;
      }
      return ret;
    }
    /// <summary>
    /// Passing false to a mail without the property is a no-op, so GetShouldTrack keeps returning
    /// null (never set) instead of false; once the property exists, false is written normally.
    /// </summary>
    public static void SetShouldTrack(this OutlookMailItem mailItem, bool track)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_TRACK];
      if (userProperty == null && !track)
        return;

      if (userProperty == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.SHOULD_TRACK, OlUserPropertyType.olYesNo, Type.Missing, Type.Missing);
      }

      mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_TRACK].Value = track;
    }

    public static void SetShouldLogToCrm(this OutlookMailItem mailItem, bool logToCrm)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_LOG_TO_CRM];
      // Same rule as tracking: false alone never creates the property, and GetShouldLogToCrm keeps
      // returning null.
      if (userProperty == null && !logToCrm)
        return;

      if (userProperty == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.SHOULD_LOG_TO_CRM, OlUserPropertyType.olYesNo, Type.Missing, Type.Missing);
      }

      mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_LOG_TO_CRM].Value = logToCrm;
    }

    /// <summary>
    /// Stores the text exactly as given; GetSendCompanyInfo later treats only "YES" as true.
    /// </summary>
    public static void SendCompanyInfo(this OutlookMailItem mailItem, string send)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.SEND_COMPANY_INFO];
      if (userProperty == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.SEND_COMPANY_INFO, OlUserPropertyType.olText, Type.Missing, Type.Missing);
      }

      mailItem.UserProperties[Constants.MailItemUserProperties.SEND_COMPANY_INFO].Value = send;
    }

    /// <summary>
    /// Writes three separate text properties in the order id, name, info, creating each one
    /// independently when missing.
    /// </summary>
    public static void SetCompany(this OutlookMailItem mailItem, string name, string id, string info)
    {
      UserProperty idProperty = mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_ID];
      if (idProperty == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.COMPANY_ID, OlUserPropertyType.olText, Type.Missing, Type.Missing);
      }
      mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_ID].Value = id;

      UserProperty nameProperty = mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_NAME];
      if (nameProperty == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.COMPANY_NAME, OlUserPropertyType.olText, Type.Missing, Type.Missing);
      }
      mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_NAME].Value = name;

      UserProperty infoProperty = mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_INFO];
      if (infoProperty == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.COMPANY_INFO, OlUserPropertyType.olText, Type.Missing, Type.Missing);
      }
      mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_INFO].Value = info;
    }

    /// <summary>
    /// Both an absent property and the literal text "null" come back as an empty string, so callers
    /// never see the word "null".
    /// </summary>
    public static string GetCompanyName(this OutlookMailItem mailItem)
    {
      dynamic userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_NAME];
      if (userProperty != null)
      {
        var s = (string)userProperty.Value;

        if (s == "null")
          return string.Empty;

        return s;
      }
      else
      {
        return string.Empty;
      }

    }
    /// <summary>
    /// Same absent-or-"null" to empty mapping as GetCompanyName, for the company info text.
    /// </summary>
    public static string GetCompanyInfo(this OutlookMailItem mailItem)
    {
      dynamic userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_INFO];
      if (userProperty != null)
      {
        var s = (string)userProperty.Value;

        if (s == "null")
          return string.Empty;

        return s;
      }
      else
      {
        return string.Empty;
      }

    }
    /// <summary>
    /// Same absent-or-"null" to empty mapping as GetCompanyName, for the company id text.
    /// </summary>
    public static string GetCompanyId(this OutlookMailItem mailItem)
    {
      dynamic userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.COMPANY_ID];
      if (userProperty != null)
      {
        var s = (string)userProperty.Value;

        if (s == "null")
          return string.Empty;

        return s;
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Tri-state result: null means the property was never created, which SetShouldTrack(false)
    /// preserves; ShouldSendToObdaDor treats that case as false.
    /// </summary>
    public static bool? GetShouldTrack(this OutlookMailItem mailItem)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_TRACK];
      return userProperty == null ? (bool?)null : (bool)userProperty.Value;
    }

    public static bool? GetShouldLogToCrm(this OutlookMailItem mailItem)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_LOG_TO_CRM];
      return userProperty == null ? (bool?)null : (bool)userProperty.Value;
    }

    /// <summary>
    /// Does nothing unless the PreventTnef setting is on.
    /// </summary>
    public static void PreventTnefForcedByObdaDorUserProperties(this OutlookMailItem mailItem)
    {
      if (!Properties.Settings.Default.PreventTnef)
        return;

      // The "as bool?" cast yields null when the stored value is missing or not a bool, and the
      // null is then treated as "not forcing TNEF".
      var contentAlreadyForcesTnef = mailItem.PropertyAccessor.GetProperty(Constants.OutlookProperties.USE_TNEF) as bool?;

      // Only clears the flag when the item already forces TNEF and carries at least one user
      // property; the flag is cleared once, on the first user property whose name appears in
      // OBDADOR_USERPROPERTY_NAMES, and other user properties do not trigger it.
      if (mailItem.UserProperties.Count != 0 && (contentAlreadyForcesTnef ?? false))
      {
        foreach (UserProperty prop in mailItem.UserProperties)
        {
          if (OBDADOR_USERPROPERTY_NAMES.Contains(prop.Name))
          {
            mailItem.PropertyAccessor.SetProperty(Constants.OutlookProperties.USE_TNEF, false);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Decides whether the message goes to the service from the stored tracking, CRM, preview-link
    /// and template-option properties.
    /// </summary>
    public static bool ShouldSendToObdaDor(this OutlookMailItem mailItem)
    {
      UserProperty track = mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_TRACK];
      UserProperty logToCrm = mailItem.UserProperties[Constants.MailItemUserProperties.SHOULD_LOG_TO_CRM];
      var previewLinks = mailItem.GetPreviewLinks();
      var templateAdvancedOptions = mailItem.GetTemplateAdvancedOptions();

      // A preview link vetoes sending even when tracking or CRM logging is on; the check
      // lowercases first, so "a/Preview/7" matches.
      if (previewLinks != null && previewLinks.Any(x => x.ToLower().Contains("/preview/")))
      {
        return false;
      }

      // Otherwise any one of these sends: tracking true, CRM logging true, at least one preview
      // link, or any stored template options.
      if ( (track != null && (bool)track.Value) 
        || (logToCrm != null && (bool)logToCrm.Value) 
        || (previewLinks != null && previewLinks.Any())
        || (templateAdvancedOptions != null) )
        return true;

      return false;
    }

    /// <summary>
    /// Builds a new list rather than yielding, and drops every recipient whose SMTP lookup came
    /// back blank, including lookups that threw.
    /// </summary>
    public static IEnumerable<ObdaDorRecipient> GetRecipients(this OutlookMailItem mailItem)
    {
      var recipients = new List<ObdaDorRecipient>();

      foreach (OutlookRecipient outlookRecipient in mailItem.Recipients)
      {
        var address = GetSMTPAddressForRecipient(outlookRecipient);

        if (!String.IsNullOrWhiteSpace(address))
        {
          // The display name is cut at the first " (", so "Sales Desk (Team)" becomes "Sales
          // Desk"; names without that sequence are kept whole.
          var name = outlookRecipient.Name.Contains(" (") ? outlookRecipient.Name.Substring(0, outlookRecipient.Name.IndexOf(" (")) : outlookRecipient.Name;

          // The Outlook recipient type is converted to RecipientType by its numeric value via
          // Enum.ToObject.
          recipients.Add(new ObdaDorRecipient((RecipientType)Enum.ToObject(typeof(RecipientType), outlookRecipient.Type), address, name));
        }
      }

      return recipients;
    }

    /// <summary>
    /// Reads a MAPI property through the recipient's PropertyAccessor and returns its text form;
    /// any exception is logged and turned into an empty string, which GetRecipients treats as
    /// "skip".
    /// </summary>
    private static string GetSMTPAddressForRecipient(OutlookRecipient recipient)
    {
      try
      {
        PropertyAccessor pa = recipient.PropertyAccessor;
        return (pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E")).ToString();
      }
      catch (System.Exception ex)
      {
        // Frame 0 of the exception's trace is the frame where it was thrown; its line number reads
        // 0 when no debug symbols are available.
        var st = new System.Diagnostics.StackTrace(ex, true);
        var stackFrame = st.GetFrame(0);

        Logger.Debug("Exception in: " +
                  stackFrame.GetMethod() + " " +
                  stackFrame.GetFileLineNumber());

        Logger.Error("GetSMTPAddressForRecipient failed");
      }
      return string.Empty;
    }

    public static IEnumerable<string> GetPreviewLinks(this OutlookMailItem mailItem)
    {
      UserProperty userProperty = mailItem.UserProperties[Constants.MailItemUserProperties.PREVIEW_LINKS];
      // Links are stored as one '|'-separated string, so "a|b" yields two entries; an empty stored
      // string yields one empty entry, which still counts as a link in ShouldSendToObdaDor.
      return userProperty != null ? ((string)userProperty.Value).Split('|') : new string[0];
    }

    /// <summary>
    /// The first call creates the property holding just the given id; later calls append "|" and
    /// the id, so adding "p1" then "p2" stores "p1|p2", which GetPreviewLinks splits back into two
    /// entries.
    /// </summary>
    public static void AddPreviewLink(this OutlookMailItem mailItem, string pitchId)
    {
      if (mailItem.UserProperties[Constants.MailItemUserProperties.PREVIEW_LINKS] == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.PREVIEW_LINKS, OlUserPropertyType.olText, Type.Missing, Type.Missing);
        mailItem.UserProperties[Constants.MailItemUserProperties.PREVIEW_LINKS].Value = pitchId;
        return;
      }

      UserProperty existingLinks = mailItem.UserProperties[Constants.MailItemUserProperties.PREVIEW_LINKS];

      existingLinks.Value =
          String.Format("{0}|{1}", (string)mailItem.UserProperties[Constants.MailItemUserProperties.PREVIEW_LINKS].Value, pitchId);
    }

    /// <summary>
    /// Returns null when the property is absent; otherwise parses the stored JSON text into a
    /// TemplateAdvancedOptions.
    /// </summary>
    public static TemplateAdvancedOptions GetTemplateAdvancedOptions(this OutlookMailItem mailItem)
    {
      UserProperty existingOptions = mailItem.UserProperties[Constants.MailItemUserProperties.TEMPLATE_SETTINGS];

      return (existingOptions != null) ? JsonConvert.DeserializeObject<TemplateAdvancedOptions>((string)existingOptions.Value) : null;
    }

    /// <summary>
    /// The property is created even for null options, in which case it is assigned null rather than
    /// a JSON text.
    /// </summary>
    public static void SetTemplateAdvancedOptions(this OutlookMailItem mailItem, TemplateAdvancedOptions templateAdvancedOptions)
    {
      if (mailItem.UserProperties[Constants.MailItemUserProperties.TEMPLATE_SETTINGS] == null)
      {
        mailItem.UserProperties.Add(Constants.MailItemUserProperties.TEMPLATE_SETTINGS, OlUserPropertyType.olText, Type.Missing, Type.Missing);
      }

      string value = (templateAdvancedOptions == null) ? null : JsonConvert.SerializeObject(templateAdvancedOptions);

      mailItem.UserProperties[Constants.MailItemUserProperties.TEMPLATE_SETTINGS].Value = value;
    }

  }
}
