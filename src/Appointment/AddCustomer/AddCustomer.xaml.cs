/*
 * A dialog where the user picks a customer company from a search-as-you-type box, or marks the
 * meeting as internal. The caller fills it with SetSavedData before showing it, and reads
 * CompanyName, CompanyId, IsInternal and Canceled after it closes. Each change of search text
 * queries the proxy asynchronously and merges the results into the model's CompaniesList on the UI
 * thread. Picking an item sets a flag that drops the next result to arrive. Only Save copies the
 * picked values into the public properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ObdaDor.OutlookAddin.Util;
using Telerik.Windows.Controls;
using System.Windows.Controls;

namespace ObdaDor.OutlookAddin.Appointment.AddCustomer
{
    public partial class AddCustomer
    {
        /// <summary>
        /// Stored as CompanyName when Save runs with an empty box and no internal mark;
        /// SetSavedData never writes it back into the search box.
        /// </summary>
        private const string CompanyNotEntered = "(Company Not Entered)";
        public string CompanyName { get; set; }
        public string CompanyId { get; set; }
        /// <summary>
        /// Set only by Cancel, and only when no company name was saved before and the meeting is
        /// not internal.
        /// </summary>
        public bool Canceled { get; private set; }
        public bool IsInternal { get; set; }
        private readonly AddCustomerModel _addCustomerModel = new AddCustomerModel();
        /// <summary>
        /// Set by a selection and cleared by the next search result or by an empty search text.
        /// </summary>
        private bool _dontSearch;
        /// <summary>
        /// The id of the company picked in the box; it becomes CompanyId only on save, so closing
        /// the dialog any other way keeps the saved one.
        /// </summary>
        private string _selectedCompanyId;

        public AddCustomer()
        {
            InitializeComponent();

            companiesAutoCompleteBox.Focus();
            MarkAsInternal.GotFocus += MarkAsInternal_GotFocus;
            MarkAsInternal.LostFocus += MarkAsInternal_LostFocus;

            // The box shows the model's live collection, so every Add or Remove in the model
            // appears in the list at once.
            companiesAutoCompleteBox.ItemsSource = _addCustomerModel.CompaniesList;

            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <summary>
        /// An empty name or id leaves the matching property as it was, but IsInternal is always
        /// overwritten. Seeding the pending id with CompanyId means a Save with no new pick keeps
        /// the saved id.
        /// </summary>
        public void SetSavedData(string companyName, string companyId, bool isInternal) 
        {
            if (!string.IsNullOrEmpty(companyName))
            {
                CompanyName = companyName;

                // The placeholder is not put into the box, so a saved "(Company Not Entered)"
                // reopens with an empty search text.
                if (companyName != CompanyNotEntered)
                {
                    companiesAutoCompleteBox.SearchText = companyName;
                }
                
            } else
            {
                companiesAutoCompleteBox.Focus();
            }
            if (!string.IsNullOrEmpty(companyId))
            {
                CompanyId = companyId;
            }
            
            MarkAsInternal.IsChecked = IsInternal = isInternal;
            _selectedCompanyId = CompanyId;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left button anywhere on it.
            DragMove();
        }

        private void MarkAsInternal_GotFocus(object sender, EventArgs e)
        {
            companiesAutoCompleteBox.WatermarkContent = string.Empty;
        }

        private void MarkAsInternal_LostFocus(object sender, EventArgs e)
        {
            companiesAutoCompleteBox.WatermarkContent = "Enter a customer...";
        }

        private void CompaniesAutoCompleteBox_Loaded(object sender, RoutedEventArgs e)
        {
            var autoCompleteBox = sender as RadAutoCompleteBox;
            if (autoCompleteBox != null)
            {
                var watermarkTextBox = autoCompleteBox.ChildrenOfType<RadWatermarkTextBox>().FirstOrDefault();
                if (watermarkTextBox != null)
                {
                    // Turns off the watermark of the box's inner text box.
                    watermarkTextBox.WatermarkBehavior = WatermarkBehavior.Never;
                }
            }
        }

        /// <summary>
        /// An indeterminate (null) state is handled like unchecked: the box is enabled again and
        /// its text cleared.
        /// </summary>
        private void InternalCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            if (MarkAsInternal.IsChecked != null)
                if ((bool) MarkAsInternal.IsChecked)
                {
                    companiesAutoCompleteBox.IsEnabled = false;
                    companiesAutoCompleteBox.SearchText = "Internal";
                    return;
                }
            companiesAutoCompleteBox.IsEnabled = true;
            companiesAutoCompleteBox.SearchText = string.Empty;
        }

        private void SaveCompany_Click(object sender, RoutedEventArgs e)
        {
            CompanyName = companiesAutoCompleteBox.SearchText;
            CompanyId = _selectedCompanyId;
            // A null check state counts as not internal.
            IsInternal =  MarkAsInternal.IsChecked != null && MarkAsInternal.IsChecked.Value;

            // Example: empty text and unchecked gives "(Company Not Entered)"; checked keeps the
            // "Internal" text put there by the check box.
            if (!IsInternal && string.IsNullOrEmpty(CompanyName))
            {
                CompanyName = CompanyNotEntered;
            }

            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // When a name was saved before, Canceled stays false and the properties keep the
            // values given to SetSavedData.
            if (string.IsNullOrEmpty(CompanyName) && !IsInternal)
            {
                Canceled = true;
            }
            Close();
        }


        private void CompaniesAutoCompleteBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            _dontSearch = true;
            var autoCompleteBox = sender as RadAutoCompleteBox;
            // The cast relies on the box's items coming from CompaniesList, which holds Company
            // objects; clearing the selection clears the pending id.
            if (autoCompleteBox != null && autoCompleteBox.SelectedItem != null)
                _selectedCompanyId = ((Company) autoCompleteBox.SelectedItem).Id;
            else
                _selectedCompanyId = null;
        }

        private void CompaniesSearchTextChanged(object sender, EventArgs e)
        {
            var autoCompleteBox = sender as RadAutoCompleteBox;
            if (autoCompleteBox != null && autoCompleteBox.SearchText.Length < 1)
            {
                // No search runs to drop a result, so a pending drop from a selection ends here.
                _dontSearch = false;
                _addCustomerModel.CompaniesList.Clear();
                return;
            }

            // The continuation may run off the UI thread, so CompaniesList is only changed inside
            // Dispatcher.Invoke below.
            Globals.ThisAddIn.ObdaDorProxy.GetCompaniesAsync(autoCompleteBox.SearchText)
            .ContinueWith(companiesPreResult =>
            {
                // A failed query is reported by UIErrorHandler and leaves the list untouched.
                if (UIErrorHandler.HandledError(companiesPreResult, Constants.ERROR_QUERY_COMPANIES))
                    return;

                var companiesResult = companiesPreResult.Result;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // This drops the result that follows a selection, leaving the list as it was
                    // when the item was picked.
                    if (_dontSearch)
                    {
                        _dontSearch = false;
                    }
                    else
                    {
                        // Items missing from the fresh results are removed first; the union of the
                        // results and what is left then adds the new ones, leaving items already
                        // shown in place.
                        var unionedCompanies = companiesResult.Union(_addCustomerModel.CompaniesList);

                        // Example: shown {A, B}, results {B, C}. This call removes A, leaving {B};
                        // the union is read only at ToList below, after the removal, giving {B,
                        // C}, and the next call adds C, giving {B, C}.
                        _addCustomerModel.FormatCompanyList(companiesResult.ToList(), _addCustomerModel.CompaniesList, false);

                        // adding new fetched companies to list
                        _addCustomerModel.FormatCompanyList(_addCustomerModel.CompaniesList, unionedCompanies.ToList(), true);

                        // With no matches the pending id becomes an empty string, so a Save then
                        // stores an empty id instead of a stale one.
                        if (!_addCustomerModel.CompaniesList.Any())
                        {
                            _selectedCompanyId = string.Empty;
                        }
                    }
                });
            });
        }
    }
}
