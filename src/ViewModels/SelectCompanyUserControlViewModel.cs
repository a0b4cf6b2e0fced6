/*
 * Lets the user attach a company to the current mail item and reports the choice through
 * SendCompanyInfo. AcceptCompany reads the selection or the typed text from the task pane's
 * auto-complete box, stores it on the mail item and closes the pane. Cancel clears the stored
 * company, sends "NO" and closes the pane. Both return without closing anything when there is no
 * current mail item.
 */
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;
using Microsoft.Office.Interop.Outlook;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class SelectCompanyUserControlViewModel : BaseViewModel
    {
        private readonly ObservableCollection<Company> companiesList = new ObservableCollection<Company>();
        private RelayCommand _acceptCompanyCommand;

        private RelayCommand _cancelCommand;
        private double _selectCompanyMaxDropDownHeight;

        public SelectCompanyUserControlViewModel()
        {
        }

        public ObservableCollection<Company> CompaniesList { get { return companiesList; } }

        public ICommand AcceptCompanyCommand
        {
            get { return _acceptCompanyCommand ?? (_acceptCompanyCommand = new RelayCommand(() => AcceptCompany())); }
        }

        public ICommand CancelCommand { get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(() => Cancel())); } }

        public double SelectCompanyMaxDropDownHeight
        {
            get { return _selectCompanyMaxDropDownHeight; }
            set { TryRaisePropertyChanged("SelectCompanyMaxDropDownHeight", ref _selectCompanyMaxDropDownHeight, value); }
        }

        /// <summary>
        /// Writes name, id and info to the current mail item, and returns silently when there is
        /// none.
        /// </summary>
        public void SetCompanyValues(string name, string id, string info)
        {
            var activeMail = Globals.ThisAddIn.CurrentMailItem;
            if (activeMail == null)
            {
                return;
            }

            activeMail.SetCompany(name, id, info);
        }

        public void AcceptCompany()
        {
            var activeMail = Globals.ThisAddIn.CurrentMailItem;
            if (activeMail == null)
            {
                return;
            }

            var wrapper = Globals.ThisAddIn.ActiveInspectorWrapper;
            // Reads the auto-complete box directly through the active inspector's task pane
            // control, so this depends on that control's structure and on an active inspector
            // wrapper.
            var selectedCompany = ((SelectCompanyUserControl)wrapper.SelectCompanyTaskPane.Control).selectCompanyUserControl1.companiesAutoCompleteBox.SelectedItem;
            // With nothing selected, typed text becomes a free-form company name with empty id and
            // info. A name over 100 characters shows an error and returns without closing the
            // pane.
            if (selectedCompany == null)
            {
                var companySearchText = ((SelectCompanyUserControl)wrapper.SelectCompanyTaskPane.Control).selectCompanyUserControl1.companiesAutoCompleteBox.SearchText;
                if (!string.IsNullOrEmpty(companySearchText))
                {
                    if (companySearchText.Length > 100)
                    {
                        MessageBox.Show(Constants.ERROR_COMPANY_NAME_TOO_LONG);
                        return;
                    }

                    SetCompanyValues(companySearchText, string.Empty, string.Empty);
                    activeMail.SendCompanyInfo("YES");
                }
                else if (string.IsNullOrEmpty(activeMail.GetCompanyName()))
                {
                    activeMail.SendCompanyInfo("NO");
                }
            }
            else
            {
                // A selected item sends "YES" without this method writing any company values.
                activeMail.SendCompanyInfo("YES");
            }

            CloseWindow();
        }

        private void Cancel()
        {
            var activeMail = Globals.ThisAddIn.CurrentMailItem;
            if (activeMail == null)
            {
                return;
            }

            // Empty strings clear any company already stored on the mail item before "NO" is sent.
            SetCompanyValues(string.Empty, string.Empty, string.Empty);

            activeMail.SendCompanyInfo("NO");

            CloseWindow();
        }

        private void CloseWindow()
        {
            // Closing goes through the WPF dispatcher with Invoke, so this call returns only after
            // the pane-closing call has run.
            Application.Current.Dispatcher.Invoke(() => Globals.ThisAddIn.ActiveInspectorWrapper.CloseSelectCompanyTaskPane());
        }
    }
}
