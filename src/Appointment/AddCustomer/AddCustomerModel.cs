using System.Collections.Generic;
using System.Linq;

namespace ObdaDor.OutlookAddin.Appointment.AddCustomer
{
    /// <summary>
    /// Holds the suggestion list bound to the autocomplete box and updates it in place.
    /// </summary>
    public class AddCustomerModel
    {
        public System.Collections.ObjectModel.ObservableCollection<Company> CompaniesList { get; } =
            new System.Collections.ObjectModel.ObservableCollection<Company>();

        /// <summary>
        /// adding or removing new companies
        /// </summary>
        /// <param name="newCompanies">companies list, which was received from server after we type new text</param>
        /// <param name="currentCompanies">companies list, which Autocomplete list has now</param>
        /// <param name="addToList">true - if new companies should be added, false - if new companies should be removed</param>
        public void FormatCompanyList(ICollection<Company> newCompanies, ICollection<Company> currentCompanies,
            bool addToList)
        {
            // Collects items of currentCompanies whose Id is not in newCompanies; matching is by
            // Id only. Duplicate Ids in currentCompanies are all collected.
            ICollection<Company> companiesToFormat = new List<Company>();
            foreach (var currentCompany in currentCompanies)
            {
                var currentCompanyAlreadyExists = newCompanies.Any(_ => currentCompany.Id == _.Id);
                if (!currentCompanyAlreadyExists)
                    companiesToFormat.Add(currentCompany);
            }

            // Applied to CompaniesList in a second loop, since currentCompanies may be
            // CompaniesList itself and cannot be changed while being enumerated.
            foreach (var companyToFormat in companiesToFormat)
            {
                if (!addToList)
                    CompaniesList.Remove(companyToFormat);
                else
                    CompaniesList.Add(companyToFormat);
            }
        }
    }
}
