/*
 * Fills the inherited NotificationsList with four NotificationViewModel items built from in-memory
 * Notification objects and fixed display text, without calling the proxy. The base constructor
 * still runs first and starts its polling and timestamp timers.
 */
using System;
using System.Collections.Generic;
using ObdaDor.OutlookAddin.Entities.Proto;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class DesignTimeNotificationCenterUserControlViewModel : NotificationCenterUserControlViewModel
    {
        public DesignTimeNotificationCenterUserControlViewModel()
        {
            var dataMessages = new List<NotificationViewModel>();

            var viewedOpenedSentMail = new Notification();
            viewedOpenedSentMail.CreatedOn = DateTime.Now;
            // The constructor copies Viewed from the Notification, so this item shows as viewed.
            viewedOpenedSentMail.Viewed = true;
            viewedOpenedSentMail.NotificationType = Notification.Type.OFFLINE_EMAIL_VIEWED;

            var unviewedAnonymousPitch = new Notification();
            unviewedAnonymousPitch.CreatedOn = DateTime.Now.AddDays(-2);
            unviewedAnonymousPitch.Viewed = false;
            unviewedAnonymousPitch.NotificationType = Notification.Type.OFFLINE_PITCH_VIEWED;

            // Object initializers run after the NotificationViewModel constructor, so these values
            // replace the lines and DisplayDetails it derived from the Notification. Line4 keeps
            // this text only until the base class's one-minute timer calls RefreshLine4, which
            // rebuilds it from CreatedOn.
            var viewedOpenedSentMailWithControlValues = new NotificationViewModel(viewedOpenedSentMail)
            {
                DisplayDetails = false,
                Line1 = "TestLine1",
                Line2 = "TestLine2",
                Line3 = "TestLine3",
                Line4 = "107 days ago",
            };

            var unviewedOpenedAnonymousPitch = new NotificationViewModel(unviewedAnonymousPitch)
            {
                DisplayDetails = true,
                Line1 = "TestLine1",
                Line2 = "TestLine2",
                Line3 = "TestLine3",
                Line4 = "a few seconds ago",
            };

            // Line2 is not set here, so it keeps the CompanyName the constructor read from this
            // new Notification. OFFLINE_PITCH_VIEWED goes through the constructor's last branch.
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

            // EMAIL_MESSAGE_VIEWED also goes through the constructor's last branch, which sets
            // DisplayDetails to true; the initializer sets it back to false.
            var notInterestingDataMessage = new NotificationViewModel(new Notification()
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

            dataMessages.Add(viewedOpenedSentMailWithControlValues);
            dataMessages.Add(unviewedOpenedAnonymousPitch);
            dataMessages.Add(unviewedOpenedAnonymousPitchWithControlValues);
            dataMessages.Add(notInterestingDataMessage);

            // Items are added directly in this order, bypassing AddNotifications, so they are
            // neither sorted by CreatedOn nor checked for duplicates.
            dataMessages.ForEach(x => NotificationsList.Add(x));
        }
    }
}
