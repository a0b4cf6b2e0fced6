/*
 * Holds the search results from the service proxy and a separate list of chosen items. The two
 * lists are kept in step by PresentationId and by each item's IsSelected flag. Searches, uploads
 * and upload-status polling run as task continuations, and collection changes are made through the
 * WPF Dispatcher. Construction starts an unfiltered search and copies the selected text of the
 * active Outlook inspector's Word editor into LinkText. IsBusy is true from the moment a file is
 * chosen until the upload completes or fails.
 */
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ObdaDor.OutlookAddin.Controls
{
    public class SelectPresentationViewModel : BaseViewModel
    {
        private RelayCommand _clearPresentationFilterCommand;
        private RelayCommand _executeSearchCommand;
        private bool _isBusy;
        private RelayCommand<object> _presentationListSelectionChangedCommand;
        private Presentation _presentationToRemove;
        private string _searchText;
        private RelayCommand _selectedPresentationsSelectionChangedCommand;
        private RelayCommand _uploadCommand;

        /// <summary>
        /// The collections are created before Search runs because its continuation fills
        /// Presentations. Search starts with SearchText still null, so the first list is
        /// unfiltered.
        /// </summary>
        public SelectPresentationViewModel()
        {
            Presentations = new ObservableCollection<Presentation>();
            SelectedPresentations = new ObservableCollection<Presentation>();
            Search();
            DefaultText();
        }

        public ObservableCollection<Presentation> Presentations { get; set; }
        /// <summary>
        /// Each command is created on first access and cached in its backing field, so bindings
        /// always receive the same instance.
        /// </summary>
        public ICommand PresentationListSelectionChangedCommand => _presentationListSelectionChangedCommand ?? (_presentationListSelectionChangedCommand = new RelayCommand<object>((x) => PresentationListSelectionChanged(x)));

        public ICommand SelectedPresentationsSelectionChangedCommand => _selectedPresentationsSelectionChangedCommand ?? (_selectedPresentationsSelectionChangedCommand = new RelayCommand(() => SelectedPresentationsSelectionChanged()));

        /// <summary>
        /// No change notification is raised here; the value is only read by
        /// SelectedPresentationsSelectionChanged.
        /// </summary>
        public Presentation PresentationToRemove
        {
            get { return _presentationToRemove; }
            set
            {
                if (_presentationToRemove == value) return;
                _presentationToRemove = value;
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Each value that TryRaisePropertyChanged accepts starts a new request. A result
                // for an older text is dropped inside Search.
                if (TryRaisePropertyChanged(nameof(SearchText), ref _searchText, value))
                {
                    Search();
                }
            }
        }

        public ICommand ExecuteSearchCommand => _executeSearchCommand ?? (_executeSearchCommand = new RelayCommand(() => Search()));

        public ObservableCollection<Presentation> SelectedPresentations { get; set; }
        public string LinkText { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { TryRaisePropertyChanged(nameof(IsBusy), ref _isBusy, value); }
        }

        #region ClearPresentationFilterCommand

        public ICommand ClearPresentationFilterCommand => _clearPresentationFilterCommand ?? (_clearPresentationFilterCommand = new RelayCommand(() => ClearPresentationFilter()));

        #endregion

        #region UploadCommand

        public ICommand UploadCommand => _uploadCommand ?? (_uploadCommand = new RelayCommand(() => Upload()));

        #endregion

        private void DefaultText()
        {
            // With no open inspector, or no Word editor on it, LinkText keeps its current value.
            var inspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (inspector?.WordEditor != null)
            {
                var doc = (Document)inspector.WordEditor;
                var originalSelection = doc.Application.Selection;
                if (originalSelection == null)
                {
                    return;
                }
                // A selection that runs to the end of a paragraph includes its '\r'; the end is
                // moved back one character so the mark does not end up in the link text. An
                // insertion point reads as the character after it and is left where it is.
                if (originalSelection.Start != originalSelection.End && new[] { '\r' }.Contains(originalSelection.Text[originalSelection.Text.Length - 1]))
                {
                    originalSelection.MoveEnd(WdUnits.wdCharacter, -1);
                }
                // LinkText is a plain property with no change notification, so a binding that has
                // already read it will not see this value.
                LinkText = originalSelection.Range.Text;
            }
        }

        /// <summary>
        /// Every result is reconciled against the chosen list by id: selected results not yet
        /// chosen are added, and unselected results that are chosen are removed. For example, with
        /// results 1, 2, 3 where only 2 is selected and the chosen list holding 3, item 2 is added
        /// and 3 is removed. Chosen items absent from the current results are left alone.
        /// </summary>
        public void PresentationListSelectionChanged(object o)
        {
            foreach (var item in Presentations)
            {
                if (item.IsSelected && !SelectedPresentations.Select(x => x.PresentationId).Contains(item.PresentationId))
                {
                    SelectedPresentations.Add(item);
                }
                else if (!item.IsSelected && SelectedPresentations.Select(x => x.PresentationId).Contains(item.PresentationId))
                {
                    RemovePresentation(SelectedPresentations, item);
                }
            }
        }

        public void SelectedPresentationsSelectionChanged()
        {
            // Nothing happens until the SelectedItem binding has supplied an item.
            if (PresentationToRemove == null) return;

            // Both lists are matched by id rather than by reference, because Search replaces the
            // result items with fresh instances while the chosen list keeps the older ones.
            DeselectPresentation(Presentations, PresentationToRemove);
            RemovePresentation(SelectedPresentations, PresentationToRemove);
        }

        private static void RemovePresentation(ObservableCollection<Presentation> presentations,
            Presentation presentationToRemove)
        {
            if (presentations == null || presentationToRemove == null) return;
            var indexOfPresentationToRemove = GetIndexOfPresentation(presentations, presentationToRemove);
            // Only the first item with a matching id is removed, and nothing changes when no id
            // matches.
            if (indexOfPresentationToRemove != -1) presentations.RemoveAt(indexOfPresentationToRemove);
        }

        /// <summary>
        /// Returns the position of the first id match, or -1 when none is found or the sequence is
        /// empty.
        /// </summary>
        private static int GetIndexOfPresentation(IEnumerable<Presentation> presentations, Presentation presentationToRemove)
        {
            var indexOfPresentationToRemove = -1;
            var currentIndex = 0;
            foreach (var presentation in presentations)
            {
                if (presentation.PresentationId == presentationToRemove.PresentationId)
                {
                    indexOfPresentationToRemove = currentIndex;
                    break;
                }
                ++currentIndex;
            }
            return indexOfPresentationToRemove;
        }

        private static void DeselectPresentation(IEnumerable<Presentation> presentations,
            Presentation presentationToRemove)
        {
            if (presentations == null || presentationToRemove == null) return;
            // Only an item that is currently selected and has the matching id is cleared.
            var presentationFound = presentations.Where(p => p.IsSelected && p.PresentationId == presentationToRemove.PresentationId).FirstOrDefault();
            if (presentationFound != null) presentationFound.IsSelected = false;
        }

        public void Search()
        {
            var proxy = Globals.ThisAddIn.ObdaDorProxy;
            // The text is captured before the request so the continuation can tell whether a newer
            // search has replaced it.
            var searchText = SearchText;
            var presentationTask = proxy.GetPresentationsAsync(SearchText);
            presentationTask.ContinueWith(presentations =>
            {
                // When HandledError returns true, the result is ignored and the list keeps its
                // previous contents.
                if (presentations.HandledError(Constants.ERROR_SEARCH_PRESENTATIONS)) return;

                var presentationsResult = presentations.Result;

                // Invoke runs the update on the UI thread and blocks this continuation until it
                // finishes.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // A result for a search text no longer current is dropped.
                    if (searchText != SearchText) return;
                    Presentations.Clear();

                    // Ids are taken from a copy, and each matched id is removed from it. With
                    // chosen id 5 and results 5, 5, only the first 5 is marked selected.
                    var selectedListOfIds = SelectedPresentations.Select(p => p.PresentationId).ToList();
                    foreach (var item in presentationsResult)
                    {
                        if (selectedListOfIds.Contains(item.PresentationId))
                        {
                            selectedListOfIds.Remove(item.PresentationId);
                            item.IsSelected = true;
                        }

                        Presentations.Add(item);
                    }
                });
            });
        }

        private void ClearPresentationFilter()
        {
            SearchText = null;
        }

        private void Upload()
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Globals.ThisAddIn.Settings.UploadFilterString
            };

            dialog.ShowDialog();
            // A cancelled dialog leaves FileName empty, so no upload starts and IsBusy is not
            // changed.
            if (string.IsNullOrWhiteSpace(dialog.FileName)) return;

            IsBusy = true;

            var uploadHostTask = Globals.ThisAddIn.ObdaDorProxy.GetFileUploadHostAsync();
            uploadHostTask.ContinueWith(uploadHost =>
            {
                if (uploadHost.HandledError())
                {
                    IsBusy = false;
                    return;
                }

                // The same GUID names the upload for both the file transfer and the status
                // polling.
                var uploadId = Guid.NewGuid().ToString();
                var endpoint = new Uri(Globals.ThisAddIn.Settings.ObdaDorApiEndpoint);
                // The host returned by the service is combined with the scheme and port of the
                // configured API endpoint.
                var uploadHostUri = new UriBuilder(endpoint.Scheme, uploadHost.Result, endpoint.Port).ToString();
                var fileProxy = new ObdaDorFileProxy(uploadHostUri, Globals.ThisAddIn.CredentialCache, BaseRequestParameters.GetBaseRequestParameters(Globals.ThisAddIn.Settings));

                var fileUploadTask = fileProxy.UploadFileAsync(uploadId, dialog.FileName);
                fileUploadTask.ContinueWith(uploadFile =>
                {
                    if (uploadFile.IsFaulted)
                    {
                        UIErrorHandler.HandledError(uploadFile.Exception,
                            Constants.CANNOT_UPLOAD);
                        IsBusy = false;
                        return;
                    }

                    // Polling begins only after the file transfer task has finished without a
                    // fault.
                    CheckUploadStatus(fileProxy, uploadId);
                });
            });
        }

        /// <summary>
        /// Polls the status once per second for as long as it reports Uploading, issuing each check
        /// as a new request from the continuation. Complete adds the new item to the chosen list,
        /// and Error shows a message; both clear IsBusy.
        /// </summary>
        private void CheckUploadStatus(IObdaDorFileProxy fileProxy, string uploadId)
        {
            var checkStatus = fileProxy.CheckUploadStatusAsync(uploadId);
            checkStatus.ContinueWith((checkUploadStatus) =>
            {
                if (checkUploadStatus.HandledError())
                {
                    IsBusy = false;
                    return;
                }

                var result = checkUploadStatus.Result.UploadProgress;
                switch (result)
                {
                    case UploadProgress.Uploading:
                        // The sleep blocks the thread-pool thread that runs this continuation.
                        Thread.Sleep(1000);
                        CheckUploadStatus(fileProxy, uploadId);
                        return;
                    case UploadProgress.Complete:
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            checkUploadStatus.Result.Presentation.IsSelected = true;
                            SelectedPresentations.Add(checkUploadStatus.Result.Presentation);
                            // Search runs after the add, so the new id is already in the chosen
                            // list when results arrive and the matching result is marked selected.
                            Search();
                            IsBusy = false;
                        });
                        return;
                    case UploadProgress.Error:
                        UIErrorHandler.HandledError("Error occured while uploading file. Please try again later.");
                        IsBusy = false;
                        return;
                }
            });
        }

        /// <summary>
        /// Resets the control for reuse. If SearchText was non-null, its setter has already started
        /// a search, and this starts a second one for the same null text.
        /// </summary>
        public void SetToDefaults()
        {
            SelectedPresentations.Clear();
            SearchText = null;
            Search();
            LinkText = null;
        }
    }
}
