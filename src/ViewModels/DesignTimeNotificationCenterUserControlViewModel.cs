using System;
using System.Collections.Generic;
using ObdaDor.OutlookAddin.Entities.Proto;

namespace ObdaDor.OutlookAddin.ViewModels
{
    /// <summary>
    /// Fixed sample data for the XAML designer; no timers feed it and no service is called.
    /// </summary>
    public class DesignTimeNotificationCenterUserControlViewModel : NotificationCenterUserControlViewModel
    {
        public DesignTimeNotificationCenterUserControlViewModel()
        {
            var dataMessages = new List<NotificationViewModel>();

            var unviewedOpenedSentMail = new Notification();
            unviewedOpenedSentMail.CreatedOn = DateTime.Now;
            // The constructor copies Viewed from the Notification, so this item shows as viewed
            // despite its variable name.
            unviewedOpenedSentMail.Viewed = true;
            unviewedOpenedSentMail.NotificationType = Notification.Type.OFFLINE_EMAIL_VIEWED;

            var unviewedAnonymousPitch = new Notification();
            unviewedAnonymousPitch.CreatedOn = DateTime.Now.AddDays(-2);
            unviewedAnonymousPitch.Viewed = false;
            unviewedAnonymousPitch.NotificationType = Notification.Type.OFFLINE_PITCH_VIEWED;

            var unviewedOpenedSentMailWithControlValues = new NotificationViewModel(unviewedOpenedSentMail)
            {
                DisplayDetails = false,
                Line1 = "TestLine1",
                Line2 = "TestLine2",
                Line3 = "TestLine3",
                Line4 = "107 days ago",
            };

            var viewedOpenedAnonymousPitch = new NotificationViewModel(unviewedAnonymousPitch)
            {
                DisplayDetails = true,
                Line1 = "TestLine1",
                Line2 = "TestLine2",
                Line3 = "TestLine3",
                Line4 = "a few seconds ago",
            };

            // Line2 is left unset on purpose, to show how the layout looks with an empty second
            // line.
            var unviewedOpenedAnonymousPitchWithControlValues = new NotificationViewModel(new Notification()
            {
                CreatedOn = DateTime.Now.AddDays(-2),
                Viewed = false,
                NotificationType = Notification.Type.OFFLINE_PITCH_VIEWED,
            })
            {
                DisplayDetails = true,
                Line1 = "TestLine1",
                Line3 = "TestLine3",
                Line4 = "TestLine4",
            };

            // EMAIL_MESSAGE_VIEWED falls into the constructor's final branch, which uses Name for
            // Line3; the lines set below replace that text.
            var notInterestingDataMessages = new NotificationViewModel(new Notification()
            {
                CreatedOn = DateTime.Now,
                Viewed = true,
                NotificationType = Notification.Type.EMAIL_MESSAGE_VIEWED,
            })
            {
                DisplayDetails = false,
                Line1 = "TestLine1",
                Line2 = "TestLine2",
                Line3 = "TestLine3",
                Line4 = "TestLine4",
            };

            dataMessages.Add(unviewedOpenedSentMailWithControlValues);
            dataMessages.Add(viewedOpenedAnonymousPitch);
            dataMessages.Add(unviewedOpenedAnonymousPitchWithControlValues);
            dataMessages.Add(notInterestingDataMessages);

            dataMessages.ForEach(x => NotificationsList.Add(x));
        }
    }
}
