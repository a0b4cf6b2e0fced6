/*
 * Company picker for the current mail item: it shows the company already stored on the mail,
 * writes the chosen company back to the mail, and keeps a bound company list in step with a server
 * search. Each change of search text starts an asynchronous query through the add-in proxy, and
 * FormatCompanyList merges the results into the list on the UI thread. A selection sets the
 * dontSearch flag, so the next result to arrive is dropped instead of merged. Clearing the search
 * text empties the list and resets the flag. The control's height also sets the bound drop-down
 * height.
 */
using ObdaDor.OutlookAddin.Util;
using ObdaDor.OutlookAddin.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace ObdaDor.OutlookAddin.Views
{
    public partial class SelectCompanyUserControl : UserControl
    {
        private readonly SelectCompanyUserControlViewModel dataUsed = new SelectCompanyUserControlViewModel();
        private readonly SelectCompanyUserControlViewModel viewModel = new SelectCompanyUserControlViewModel();
        /// <summary>
        /// Set by a selection and cleared either by the next search result, which it causes to be
        /// discarded, or by an empty search text.
        /// </summary>
        private bool dontSearch;
        public SelectCompanyUserControl()
        {
            InitializeComponent();

            DataContext = viewModel;
            // dataUsed now points at the object just set as DataContext, so list changes made
            // through it reach the bindings.
            dataUsed = (SelectCompanyUserControlViewModel)DataContext;
            viewModel = new SelectCompanyUserControlViewModel();

            SizeChanged += SelectCompanyUserControl_SizeChanged;

            setSelectedCompanyTxt();
        }

        private void setSelectedCompanyTxt()
        {
            // All three text blocks are blanked first, so with no mail item or no company flag the
            // area stays empty.
            selectedCompanyTxtTitle.Text = "";
            selectedCompanyTxtName.Text = "";
            selectedCompanyTxtInfo.Text = "";
            var mailItem = Globals.ThisAddIn.CurrentMailItem;

            if (mailItem == null)
            {
                return;
            }

            if (mailItem.GetSendCompanyInfo())
            {
                selectedCompanyTxtTitle.Text = "Selected company: ";
                selectedCompanyTxtName.Text = mailItem.GetCompanyName();

                string companyInfo = mailItem.GetCompanyInfo();

                if (!string.IsNullOrEmpty(companyInfo))
                {
                    // Example: info "abc" shows as " (abc)"; empty or null info adds nothing.
                    selectedCompanyTxtInfo.Text = " (" + companyInfo + ")";
                }

                // With a company already set, the cancel button is relabelled so it removes that
                // company.
                CancelButton.Content = "Remove";
            }
        }

        private void SelectCompanyUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Leaves 50 units below the drop-down; for example, height 300 gives 250, and
                // height 30 gives -20, which is clamped to 0. Changes to width alone are ignored.
                var maxDrop = e.NewSize.Height - 50;
                ((SelectCompanyUserControlViewModel)DataContext).SelectCompanyMaxDropDownHeight = maxDrop >= 0 ? maxDrop : 0;
            }
        }

        public void SetCompanyValues(string name, string id, string info)
        {
            // Does nothing when no mail item is current; otherwise the mail item stores the three
            // values.
            var mailItem = Globals.ThisAddIn.CurrentMailItem;

            if (mailItem == null)
            {
                return;
            }
            mailItem.SetCompany(name, id, info);
        }

        private void companiesAutoCompleteBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag is raised before the check below, so even a cleared selection makes the
            // next arriving search result be dropped.
            dontSearch = true;

            var autoCompleteBox = sender as RadAutoCompleteBox;
            if (autoCompleteBox.SelectedItem != null)
            {
                SetCompanyValues(((Company)autoCompleteBox.SelectedItem).Name, ((Company)autoCompleteBox.SelectedItem).Id, ((Company)autoCompleteBox.SelectedItem).Info);
            }
            else
            {
                // A cleared selection stores empty strings rather than leaving the previous
                // company on the mail.
                SetCompanyValues(string.Empty, string.Empty, string.Empty);
            }
        }

        private void companiesSearchTextChanged(object sender, EventArgs e)
        {
            var autoCompleteBox = sender as RadAutoCompleteBox;
            if (autoCompleteBox.SearchText.Length <
                        1)
            {
                // No search runs to drop a result, so a pending drop from a selection ends here.
                dontSearch = false;
                dataUsed.CompaniesList.Clear();
                return;
            }
            var proxy = Globals.ThisAddIn.ObdaDorProxy;
            // The continuation runs off the UI thread; a failed query is passed to UIErrorHandler
            // with the companies error constant and leaves the list unchanged.
            proxy.GetCompaniesAsync(autoCompleteBox.SearchText)
                .ContinueWith(companiesPreResult =>
                {
                    if (UIErrorHandler.HandledError(companiesPreResult,
                        Constants.ERROR_QUERY_COMPANIES))
                    {
                        return;
                    }

                    var companiesResult = companiesPreResult.Result;
                    // The list is bound to the UI, so the flag check and the merge are marshalled
                    // to the dispatcher thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (dontSearch)
                        {
                            dontSearch = false;
                            return;
                        }
                        // The list is updated in place rather than replaced, so the binding keeps
                        // the same collection. The first pass removes current entries whose Id is
                        // not in the results, and the second adds entries from the union whose Id
                        // is not yet in the list.
                        var idCompanyUnion = companiesResult.Union(dataUsed.CompaniesList);
                        FormatCompanyList(companiesResult.ToList(), dataUsed.CompaniesList, false);
                        // ToList enumerates the deferred Union only here, after the first pass, so
                        // it sees the list with removals applied. Example: list {A, B} and results
                        // {B, C} leave {B} after the first pass; then C is appended, giving {B, C}
                        // with B kept in place.
                        FormatCompanyList(dataUsed.CompaniesList, idCompanyUnion.ToList(), true);
                    }));
                });
        }

        /// <summary>
        /// Collects the entries of currentCompanies whose Id is absent from newCompanies, then
        /// removes them from the bound list or adds them to it, depending on addToList. Matching is
        /// by Id only.
        /// </summary>
        private void FormatCompanyList(ICollection<Company> newCompanies, ICollection<Company> currentCompanies, bool addToList)
        {
            ICollection<Company> internalListToRemove = new List<Company>();
            foreach (var currentCompany in currentCompanies)
            {
                var shouldRemove = !newCompanies.Any(unionCompany => currentCompany.Id == unionCompany.Id);
                if (shouldRemove)
                {
                    internalListToRemove.Add(currentCompany);
                }
            }

            // Changes are applied after the scan because currentCompanies can be the bound list
            // itself, and changing a collection while foreach enumerates it throws.
            foreach (var companyToRemove in internalListToRemove)
            {
                if (!addToList)
                {
                    dataUsed.CompaniesList.Remove(companyToRemove);
                }
                else
                {
                    dataUsed.CompaniesList.Add(companyToRemove);
                }
            }
        }
    }
}
