/*
 * Drives a task pane that turns the selected text of the mail being composed into a hyperlink to
 * one or more chosen presentations. The constructor seeds the advanced options from the user's
 * saved settings and watches the presentation picker's busy state to show or hide a lightbox
 * overlay. Inserting a link asks the proxy to create a pitch for the current mail, then, in the
 * task's continuation, writes the hyperlink into the Word editor, records the preview link on the
 * mail item and closes the pane.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Controls;
using ObdaDor.OutlookAddin.Proxy;
using Microsoft.Office.Interop.Word;
using System.Windows.Input;
using System.Windows;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class CreateLinkUserControlViewModel
    {
        public CreateLinkUserControlViewModel()
        {
            LightBoxVm = new LightBoxViewModel();
            AdvancedOptionsViewModel = new AdvancedSettingsControlViewModel
            {
                IsConnected = Globals.ThisAddIn.Connected
            };
            // Starts the pane with the user's saved advanced choices rather than blank options.
            var options = AdvancedOptions.From(Globals.ThisAddIn.Settings.UserSettings);
            AdvancedOptionsViewModel.SetToDefaults(options);

            SelectPresentationViewModel = new SelectPresentationViewModel();
            SelectPresentationViewModel.PropertyChanged += SelectPresentationViewModel_PropertyChanged;
        }

        public AdvancedSettingsControlViewModel AdvancedOptionsViewModel { get; private set; }
        public SelectPresentationViewModel SelectPresentationViewModel { get; private set; }
        public LightBoxViewModel LightBoxVm { get; private set; }

        private RelayCommand _cancelCommand;
        private RelayCommand _insertLinkCommand;

        public ICommand InsertLinkCommand
        {
            // Created on first access and then reused, so bindings always get the same command
            // instance.
            get { return _insertLinkCommand ?? (_insertLinkCommand = new RelayCommand(() => InsertLink())); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(() => Cancel())); }
        }

        private void SelectPresentationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsBusy matters here: the overlay shows the upload message while the picker is
            // busy and is hidden once it is not.
            if (e.PropertyName == "IsBusy")
            {
                if(SelectPresentationViewModel.IsBusy)
                    LightBoxVm.ShowLightbox(Constants.UPLOAD_MESSAGE);
                else
                    LightBoxVm.HideLightbox();
            }
        }

        private void InsertLink()
        {
            // Activating the inspector's Word document makes its Application.Selection refer to
            // this editor, so the link lands in the mail being edited.
            var document = (Document)Globals.ThisAddIn.Application.ActiveInspector().WordEditor;
            document.Activate();
            Selection currentSelection = document.Application.Selection;
            if (currentSelection != null)
            {
                // Only checked presentations are sent; the query runs when ToArray is called
                // below.
                var ids = SelectPresentationViewModel.SelectedPresentations.Where(x => x.IsSelected).Select(x => x.PresentationId);
                var obdaDorProxy = Globals.ThisAddIn.ObdaDorProxy;
                var advancedOptions = new AdvancedOptions(AdvancedOptionsViewModel);

                // Everything after the pitch request runs in the continuation, against the
                // selection captured before the request started.
                obdaDorProxy.CreatePitchAsync(advancedOptions, Globals.ThisAddIn.CurrentMailItem.EntryID, Globals.ThisAddIn.CurrentMailItem.Companies, ids.ToArray()).ContinueWith(previewLinkTask =>
                {
                    // When the error handler reports the failure as handled, nothing is inserted
                    // and the pane stays open.
                    if (UIErrorHandler.HandledError(previewLinkTask, Constants.ERROR_CREATE_LINK))
                        return;

                    // A blank or whitespace link text falls back to the raw link, e.g. LinkText "
                    // " gives the returned link as the visible label.
                    string insertedLabel = string.IsNullOrWhiteSpace(SelectPresentationViewModel.LinkText) ? previewLinkTask.Result.Link : SelectPresentationViewModel.LinkText;

					// Every "deckVID[]=" becomes "deckVID=", e.g. "?deckVID[]=5&deckVID[]=7"
					// becomes "?deckVID=5&deckVID=7"; the label keeps the unmodified form.
					string url = previewLinkTask.Result.Link.Replace("deckVID[]=","deckVID=");
						
					// For selections of two or more characters, a trailing paragraph mark or space
					// is dropped from the end, e.g. "Deck\r" shrinks to "Deck", so it stays
					// outside the link.
					if (currentSelection.Text.Length > 1)
                    {
                        char lastChar = currentSelection.Text[currentSelection.Text.Length - 1];
                        char[] deleteChars = new char[] { '\r', ' ' };

                        if (deleteChars.Contains(lastChar))
                        {
                            currentSelection.MoveEnd(WdUnits.wdCharacter, -1);
                        }
                    }

                    currentSelection.Range.Hyperlinks.Add(currentSelection.Range, url, TextToDisplay: insertedLabel);
                    var mailItem = Globals.ThisAddIn.CurrentMailItem;
                    if (mailItem != null)
                    {
                        // Records the preview link on the mail, turns on CRM logging for it and
                        // refreshes the "crm" ribbon control so the toggle shows the new state.
                        mailItem.AddPreviewLink(previewLinkTask.Result.PreviewLinkId);
                        mailItem.SetShouldLogToCrm(true);
                        Globals.ThisAddIn.RibbonUi.InvalidateControl("crm");
                    }
                    CloseWindow(true);
                });
            }
        }

        private void Cancel()
        {
            CloseWindow(false);
        }

        private void CloseWindow(bool performedAction)
        {
            // Marshals the close onto the WPF UI thread, because this is also reached from the
            // pitch task's continuation.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                Globals.ThisAddIn.ActiveInspectorWrapper.CloseCreateLinkTaskPane();
            });
        }
    }
}
