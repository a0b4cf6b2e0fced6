using System;
using System.Linq;

namespace ObdaDor.OutlookAddin.Onboarding
{
    /// <summary>
    /// The onboarding dialog shows once per email; the emails it was shown for are kept in the
    /// user settings, separated by ';'.
    /// </summary>
    public static class OnboardingHelper
    {
        public static bool ShouldShowOnboardingDlg(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            return !ShownFor().Contains(email.Trim(), StringComparer.OrdinalIgnoreCase);
        }

        public static void HideOnboardingDlg(string email)
        {
            if (!ShouldShowOnboardingDlg(email))
            {
                return;
            }
            var userSettings = Globals.ThisAddIn.Settings.UserSettings;
            userSettings.OnboardingShownFor = string.Join(";", ShownFor().Concat(new[] { email.Trim() }));
            userSettings.Save();
        }

        private static string[] ShownFor()
        {
            return (Globals.ThisAddIn.Settings.UserSettings.OnboardingShownFor ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
