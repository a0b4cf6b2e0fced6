/*
 * Backs the add-template pane of a mail compose window. It loads the template list, shows an HTML
 * preview for the chosen template, layout and animation flag, and writes the generated template
 * into the current mail item. Changes to the template, layout and animation flag each start an
 * asynchronous proxy call, and its continuation checks that the selection is still current before
 * publishing the result. Inserting may first ask before overwriting, then chains two proxy calls:
 * template details, then full message generation. The result is applied on the dispatcher thread
 * through the mail item and its Word editor. Plain-text layouts use marker strings typed at the
 * Word selection so that the template lands at the cursor; the chosen layout persists in
 * application settings, and the final options are stored on the mail item before the pane closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ObdaDor.Outlookaddin;
using ObdaDor.OutlookAddin.Controls;
using ObdaDor.OutlookAddin.Proxy;
using ObdaDor.OutlookAddin.Util;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Window = Microsoft.Office.Interop.Word.Window;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class AddTemplateUserControlViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared against Layout.ToString(), so it must equal the name of the Layout member for
        /// plain text; every plain-text branch in this class depends on that match.
        /// </summary>
        private const string PLAIN_TEXT_TEMPLATE_LABEL = "plain_text";
        /// <summary>
        /// Marker that GetFormattedPlainText types into the Word selection and then replaces in
        /// HTMLBody with the template's body HTML, which fixes where the template is inserted.
        /// </summary>
        private const string GUID_KEY_START_RGN = "55cb73f2f37f4ad18b327264c6a51d53";
        /// <summary>
        /// Marker placed right after the inserted template; FormatBulletText finds and deletes it
        /// to learn where the template ends, and FormatText strips it from the HTML text.
        /// </summary>
        private const string GUID_KEY_END_RGN = "49790EB904AA42498A0A00E97F7F98CE";

        /// <summary>
        /// Set only by GetFormattedPlainText and reset to false before each insert; it chooses
        /// between FormatBulletText and FormatText.
        /// </summary>
        private bool _hasListInTmpl;
        private string _htmlPreview;
        private EmailTemplate _selectedEmailTemplate;
        private ObservableCollection<EmailTemplate> _emailTemplates;
        private RelayCommand _insertTemplateCommand;
        private RelayCommand _cancelCommand;
        /// <summary>
        /// Defaults to true; when settings are saved it is also mapped to an ImageStyle value,
        /// false to 0 and true to 1.
        /// </summary>
        private bool _animate;
        private Layout _layout;
        private double _templateMaxDropDownHeight;

        public AddTemplateUserControlViewModel()
        {
            _animate = true;
            // Layout is restored from settings before any request is made, so the first preview
            // and detail calls use the saved value.
            _layout = GetSelectedLayoutType();
            LightBoxVm = new LightBoxViewModel();
            AdvancedOptionsVm = new AdvancedSettingsControlViewModel {IsConnected = Globals.ThisAddIn.Connected};
            OnPropertyChanged("HtmlPreview");

            SelectPresentationVm = new SelectPresentationViewModel();
            // Forwards the presentation view model's busy state to the lightbox.
            SelectPresentationVm.PropertyChanged += SelectPresentationViewModel_PropertyChanged;

            SetToDefaults();
        }

        /// <summary>
        /// Loads user defaults into the advanced options only when a mail item is open, either in
        /// its own window or inline; otherwise the advanced options keep their initial state.
        /// </summary>
        private void SetToDefaults()
        {
            var mailItem = Globals.ThisAddIn.CurrentMailItem ?? Globals.ThisAddIn.CurrentInlineMailItem;
            if (mailItem != null)
            {
                var settings = AdvancedOptions.From(Globals.ThisAddIn.Settings.UserSettings);
                AdvancedOptionsVm.SetToDefaults(settings);
            }
        }

        /// <summary>
        /// Builds the options stored on the mail item from the template, the layout, and Animate
        /// converted through Convert.ToInt16 into an ImageStyle. It adds the advanced settings and
        /// a snapshot array of the selected presentations. With no template selected, null is
        /// stored instead.
        /// </summary>
        private void SaveTemplateSettings()
        {
            if (SelectedEmailTemplate == null)
            {
                SaveTemplateOptionsToMailItem(null);
                return;
            }

            var advancedOptions = new AdvancedOptions(AdvancedOptionsVm);
            var templateOptions = new TemplateAdvancedOptions(SelectedEmailTemplate, Layout, (ImageStyle) Enum.ToObject(typeof (ImageStyle), Convert.ToInt16(Animate)),
                                                              advancedOptions, SelectPresentationVm.SelectedPresentations.ToArray());

            SaveTemplateOptionsToMailItem(templateOptions);
        }

        /// <summary>
        /// Only a mail item open in its own window is updated; CurrentInlineMailItem is not
        /// consulted here. Passing null clears the stored options.
        /// </summary>
        private void SaveTemplateOptionsToMailItem(TemplateAdvancedOptions templateAdvancedOptions)
        {
            var mailItem = Globals.ThisAddIn.CurrentMailItem;
            if (mailItem != null)
            {
                if (SelectedEmailTemplate == null)
                {
                    mailItem.SetTemplateAdvancedOptions(null);
                }
                else
                {
                    mailItem.SetTemplateAdvancedOptions(templateAdvancedOptions);
                }
            }
        }

        public AdvancedSettingsControlViewModel AdvancedOptionsVm { get; private set; }

        public SelectPresentationViewModel SelectPresentationVm { get; private set; }

        public LightBoxViewModel LightBoxVm { get; private set; }

        public string HtmlPreview
        {
            get { return _htmlPreview; }
            set { this.TryRaisePropertyChanged("HtmlPreview", ref _htmlPreview, value); }
        }

        public EmailTemplate SelectedEmailTemplate
        {
            get { return _selectedEmailTemplate; }
            set
            {
                // TryRaisePropertyChanged returns false for an unchanged value, so reselecting the
                // same template starts no new requests.
                if (!this.TryRaisePropertyChanged("SelectedEmailTemplate", ref _selectedEmailTemplate, value))
                {
                    return;
                }
                if (_selectedEmailTemplate != null)
                {
                    GenerateInlinePreview();

                    // Each change of template starts a new request; a slower answer for an earlier
                    // template is dropped.
                    var template = _selectedEmailTemplate;
                    // Details are fetched for the Layout current at selection time; a later Layout
                    // change refreshes only the preview, not the presentations.
                    var emailTemplateDetailsTask = Globals.ThisAddIn.ObdaDorProxy.GetEmailTemplateDetailsAsync(template.TemplateId, Layout);
                    emailTemplateDetailsTask.ContinueWith(emailTemplate =>
                    {
                        if (UIErrorHandler.HandledError(emailTemplate))
                        {
                            return;
                        }

                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (template != _selectedEmailTemplate) return;
                            // The selected presentations are replaced, not merged, with those
                            // attached to the template, and then Search is run on the presentation
                            // view model.
                            SelectPresentationVm.SelectedPresentations.Clear();
                            foreach (var presentation in emailTemplate.Result.Presentations)
                            {
                                SelectPresentationVm.SelectedPresentations.Add(presentation);
                            }
                            SelectPresentationVm.Search();
                        });
                    });
                }
                else
                {
                    // Clearing the template clears the preview; the selected presentations stay as
                    // they were.
                    HtmlPreview = null;
                }
            }
        }

        /// <summary>
        /// Called on every change of template, Layout or Animate. The three values are captured so
        /// that the continuation can tell whether its answer is still wanted.
        /// </summary>
        private void GenerateInlinePreview()
        {
            if (_selectedEmailTemplate != null)
            {
                var obdaDorProxy = Globals.ThisAddIn.ObdaDorProxy;
                var template = _selectedEmailTemplate;
                var layout = Layout;
                var animate = Animate;
                var templatePreviewTask = obdaDorProxy.GenerateQuickPreviewAsync(template.TemplateId, layout, animate);
                templatePreviewTask.ContinueWith(templatePreview =>
                {
                    if (UIErrorHandler.HandledError(templatePreview))
                    {
                        return;
                    }
                    // Set from the task's thread without the dispatcher. Responses to quick Layout
                    // or Animate changes may arrive out of order; one for options no longer
                    // selected is dropped.
                    if (template != _selectedEmailTemplate || layout != Layout || animate != Animate) return;
                    HtmlPreview = templatePreview.Result.Html;
                });
            }
        }

        public ObservableCollection<EmailTemplate> EmailTemplates
        {
            get
            {
                // Loaded lazily: the first read returns an empty collection and starts the fetch.
                // Templates are added later on the dispatcher thread, so bound controls see each
                // addition. If the call fails, UIErrorHandler handles it and the list stays empty.
                if (_emailTemplates == null)
                {
                    _emailTemplates = new ObservableCollection<EmailTemplate>();
                    var obdaDorProxy = Globals.ThisAddIn.ObdaDorProxy;
                    var getAllTemplateTask = obdaDorProxy.GetEmailTemplatesAsync();
                    getAllTemplateTask.ContinueWith(emailTemplates =>
                    {
                        if (UIErrorHandler.HandledError(emailTemplates))
                        {
                            return;
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            var emailTemplatesResult = emailTemplates.Result.Result;

                            // Categories are flattened into one list in the order returned. Each
                            // entry keeps its category name, owner name, VID and name.
                            foreach (var category in emailTemplatesResult.TemplateCategories)
                            {
                                foreach (var template in category.CategoryTemplates)
                                {
                                    _emailTemplates.Add(new EmailTemplate(category.CategoryName, template.OwnerName, template.VID, template.Name));
                                }
                            }
                        });
                    });
                }
                return _emailTemplates;
            }
            // Replacing the collection raises no change notification. A non-null value set before
            // the first read means the fetch never starts.
            set
            {
                if (_emailTemplates != value)
                {
                    _emailTemplates = value;
                }
            }
        }

        public ICommand InsertTemplateCommand
        {
            get
            {
                // Created once on first read; the same instance is returned afterwards, and the
                // cancel command below follows the same pattern.
                if (_insertTemplateCommand == null)
                {
                    _insertTemplateCommand = new RelayCommand(InsertTemplate);
                }
                return _insertTemplateCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(CloseWindow);
                }
                return _cancelCommand;
            }
        }

        private void InsertTemplate()
        {
            UpdateMessageWithTemplate();
        }
        /// <summary>
        /// Returns false when no mail item is open in its own window. It returns true without
        /// asking when both subject and body are empty or whitespace, and otherwise the user's Yes
        /// or No decides; the message text depends on the caller.
        /// </summary>
        public bool ShouldContinueOverwriteMessage(string message = Constants.OVERWRITE_TEMPLATE)
        {
            var mailItem = Globals.ThisAddIn.CurrentMailItem;
            if (mailItem == null)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(mailItem.Subject) || !string.IsNullOrWhiteSpace(mailItem.Body))
            {
                var result = MessageBox.Show(message, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                return result == MessageBoxResult.Yes;
            }

            return true;
        }

        private void AutoFitTemplateMessage()
        {
            // Runs after the body is written. Any failure from the inspector or Word is logged as
            // a warning and the message is left as it is.
            try
            {
                var activeInspector = Globals.ThisAddIn.Application.ActiveInspector();
                if (activeInspector.IsWordMail())
                {
                    Document doc = activeInspector.WordEditor;
                    Microsoft.Office.Interop.Word.Selection sel = doc.Application.Selection;

                    float cellWidth = sel.Cells.Width;
                    float columnWidth = sel.Columns.Width;

                    // AutoFit works on the table at the current selection. If that shrinks both
                    // the cell and the column, the earlier widths are put back.
                    sel.Cells.AutoFit();

                    // Example: a cell of width 120 and a column of width 200 that AutoFit turns
                    // into 80 and 150 are put back to 120 and 200. If only one of them shrank, the
                    // AutoFit result stays.
                    if (sel.Cells.Width < cellWidth && sel.Columns.Width < columnWidth)
                    {
                        sel.Cells.SetWidth(cellWidth, WdRulerStyle.wdAdjustFirstColumn);
                        sel.Columns.SetWidth(columnWidth, WdRulerStyle.wdAdjustNone);
                    }
                }
            }
            catch (System.Exception ae)
            {
                Logger.Warning("Unable to format template: " + ae);
            }
        }

        private bool isReplyOrForwardMail()
        {
            // Decides by the inspector caption only. A caption starting with "FW:" or "RE:"
            // (case-sensitive) counts as a forward or reply; an explorer window, any other caption
            // or any exception gives false.
            try
            {
                var activeWindow = Globals.ThisAddIn.Application.ActiveWindow();
                if (activeWindow is Inspector)
                {
                    Inspector inspector = activeWindow as Inspector;
                    string caption = inspector.Caption;
                    if (caption.StartsWith("FW:") || caption.StartsWith("RE:"))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Warning(e);
            }
            return false;
        }

        private bool HasSelected(MailItem mailItem)
        {
            // The mail item only supplies the application; the check reads the selection in the
            // active inspector's Word editor and is true when it covers any text.
            Document doc = mailItem.Application.ActiveInspector().WordEditor;
            String selectedContent = doc.Application.Selection.Range.Text;

            if (!String.IsNullOrEmpty(selectedContent))
            {
                return true;
            }//if Selected has content
            return false;
        }

        /// <summary>
        /// Need to check if Message is empty
        /// * If Layout is Plain Text show Dialog if the selection has content
        /// * If Layout is anything but Plain Text show Dialog if email subject or body has content
        /// </summary>
        private bool ShouldOverwriteMessage(MailItem mailItem)
        {
            // A plain-text layout with an empty selection falls through every branch and returns
            // true without a prompt, because the other two branches require a non-plain layout.
            // Replies and forwards get the OVERWRITE_TEMPLATE_BODY message instead of the default
            // one.
            if (Layout.ToString() == PLAIN_TEXT_TEMPLATE_LABEL && HasSelected(mailItem))
            {
                bool hasContinue = ShouldContinueOverwriteMessage(Constants.OVERWRITE_PLAIN_TEXT_TEMPLATE);
                if (!hasContinue)
                {
                    return false;
                }
            }//if Layout is Plain Text
            else if (Layout.ToString() != PLAIN_TEXT_TEMPLATE_LABEL && !isReplyOrForwardMail())
            {
                var hasContinue = ShouldContinueOverwriteMessage();
                if (!hasContinue)
                {
                    return false;
                }
            }//if layout is not Plain Text and is not a re/fw mail
            else if (Layout.ToString() != PLAIN_TEXT_TEMPLATE_LABEL && isReplyOrForwardMail())
            {
                var hasContinue = ShouldContinueOverwriteMessage(Constants.OVERWRITE_TEMPLATE_BODY);
                if (!hasContinue)
                {
                    return false;
                }
            }//if layout is not Plain Text and is that a re/fw mail
            return true;
        }

        private void FormatBulletText(MailItem mailItem, string htmlBody)
        {
            try
            {
                // Used for plain-text templates that contain a list. Font name, size and selection
                // start are read before HTMLBody is replaced. After the body is set, the range
                // from that start up to the end marker gets that font, so the inserted template
                // matches the text around the cursor.
                Document doc = mailItem.Application.ActiveInspector().WordEditor;
                Font previousFontSetting = doc.Application.Selection.Range.Font;
                string fontName = previousFontSetting.Name;
                float fontSize = previousFontSetting.Size;
                int beginSel = doc.Application.Selection.Range.Start;
                mailItem.HTMLBody = htmlBody;
                // Fallback end used when no marker is found: the selection start plus the length
                // of the HTML string.
                int templateEnd = htmlBody.Length + beginSel;
                // Only a Word word whose Text equals the marker exactly matches. The first match
                // is deleted and the loop stops there.
                foreach (Range word in doc.Range().Words)
                {
                    if (word.Text == GUID_KEY_END_RGN)
                    {
                        templateEnd = word.Start;
                        word.Delete();
                        break;
                    }
                }
                Font templateFont = doc.Range(beginSel, templateEnd).Font;
                templateFont.Name = fontName;
                templateFont.Size = fontSize;
            }
            catch (System.Exception e)
            {
                // Any failure is logged as an error; if it came after the assignment above, the
                // new body is already in place.
                Logger.Error(e);
            }//try-catch
        }//function FormatBulletText

        private void FormatText(MailItem mailItem, string htmlBody)
        {
            try
            {
                // Used for every insert without a list: removes each end marker from the HTML text
                // and assigns the result as the whole body. Any failure is logged.
                htmlBody = htmlBody.Replace(GUID_KEY_END_RGN, string.Empty);
                mailItem.HTMLBody = htmlBody;
            }
            catch (System.Exception e)
            {
                Logger.Error(e);
            }//try-catch
        }//function FormatText

        private void UpdateMessageWithTemplate()
        {
            // Chain: confirm, fetch the template subject and HTML, and generate the full message
            // with advanced options, mail EntryID, layout, Animate and presentation IDs. Then it
            // writes subject and body, fits tables, stores the invite VID, flags CRM logging,
            // saves options and closes the pane. SelectedEmailTemplate, Layout and Animate are
            // read when each continuation runs, not when the command fired.
            var mailItem = Globals.ThisAddIn.CurrentMailItem;

            if (mailItem == null)
            {
                return;
            }//if null return

            // Answering No to the prompt ends the insert with nothing changed.
            if (!ShouldOverwriteMessage(mailItem))
            {
                return;
            }//if mail item is not empty

            if (SelectedEmailTemplate != null)
            {
                var proxy = Globals.ThisAddIn.ObdaDorProxy;

                var getEmailBodyTask = proxy.GetEmailTemplateDetailsAsync(SelectedEmailTemplate.TemplateId, Layout);
                int textLength = 0;
                // Both continuations run on the dispatcher thread, since they use Outlook and Word
                // objects.
                getEmailBodyTask.ContinueWith(emailTemplate => System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (UIErrorHandler.HandledError(emailTemplate))
                    {
                        return;
                    }

                    var templateOptionsInput = new AdvancedOptions(AdvancedOptionsVm);
                    var generateTask = proxy.GenerateFullTemplateMessageAsync(templateOptionsInput, SelectedEmailTemplate.TemplateId, emailTemplate.Result.Subject,
                                                                              emailTemplate.Result.Html, mailItem.EntryID,
                                                                              Layout, Animate, SelectPresentationVm.SelectedPresentations.Select(x => x.PresentationId).ToArray());
                    generateTask.ContinueWith(templateBody => System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                              {
                                                  if (UIErrorHandler.HandledError(templateBody))
                                                  {
                                                      return;
                                                  }

                                                  string templateResult = templateBody.Result.Html;
                                                  _hasListInTmpl = false;

                                                  /*Change the font of the Plain Text Template*/
                                                  if (Layout.ToString() == PLAIN_TEXT_TEMPLATE_LABEL)
                                                  {
                                                      templateResult = GetFormattedPlainText(templateResult, mailItem, out textLength);
                                                  }//if Layout Template is Plain text

                                                  if (!isReplyOrForwardMail())
                                                  {
                                                      // Outside replies and forwards the subject comes
                                                      // from the template, except that a plain-text
                                                      // template keeps a subject the user already typed.
                                                      if (string.IsNullOrEmpty(mailItem.Subject) || Layout.ToString() != PLAIN_TEXT_TEMPLATE_LABEL)
                                                      {
                                                          mailItem.Subject = templateBody.Result.Subject;
                                                      }
                                                  }//if not mail reply/forwad

                                                  // This flag is set only by GetFormattedPlainText; for
                                                  // other layouts it stays false.
                                                  if (_hasListInTmpl)
                                                  {
                                                      FormatBulletText(mailItem, templateResult);
                                                  }
                                                  else
                                                  {
                                                      FormatText(mailItem, templateResult);
                                                  }//if-else _hasListInTmpl

                                                  /*Auto fits email message for tables*/
                                                  AutoFitTemplateMessage();

                                                  // The invite VID from the generated message is
                                                  // stored on the advanced options before they are
                                                  // saved below.
                                                  AdvancedOptionsVm.InviteVID = templateBody.Result.InviteVID;

                                                  // Flags the mail for CRM logging and invalidates the
                                                  // ribbon control with id "crm" so that the ribbon
                                                  // queries its state again.
                                                  mailItem.SetShouldLogToCrm(true);
                                                  Globals.ThisAddIn.RibbonUi.InvalidateControl("crm");

                                                  // Options are saved before the pane closes, while
                                                  // SelectedEmailTemplate is still set.
                                                  SaveTemplateSettings();
                                                  CloseWindow();
                                              }));
                }));
            }
        }

        private void RemoveFontTag(HtmlNode bodyTag)
        {
            try
            {
                // Replaces the body's whole content with the inner HTML of its first direct font
                // child, so anything beside that font element is dropped. Without such a child,
                // the exception is logged and the body stays as it was.
                var fontTag = bodyTag.Element("font");
                string newInnerHtml = fontTag.InnerHtml;
                fontTag.Remove();
                bodyTag.InnerHtml = newInnerHtml;
            }
            catch (System.Exception e)
            {
                Logger.Error("Can't remove font tag from innerHtml" + e);
            }
        }

        private bool HasListInTmpl(HtmlNode bodyTag)
        {
            // Looks at direct children of body only; a list nested inside another element is not
            // detected.
            return bodyTag.Element("ul") != null || bodyTag.Element("ol") != null || bodyTag.Element("dl") != null;
        }

        private string GetFormattedPlainText(string htmlBody, MailItem mailItem, out int textLength)
        {
            // Strips the outer font element from the generated body, records whether a list is
            // present, then types the start marker, a space, the end marker and a newline at the
            // Word selection. The mail's new HTMLBody then holds the start marker where the cursor
            // was. Replacing that marker with the template's body HTML gives the full message to
            // assign.
            var cleanBody = new HtmlDocument();
            try
            {
                Document doc = mailItem.Application.ActiveInspector().WordEditor;
                //Set the text to an unformatted GUID_KEY_START_RGN for New Email and Draft Email Fix
                cleanBody.LoadHtml(htmlBody);
                // Requires an html element with a body child at the document root; otherwise the
                // exception path returns the input unchanged with textLength 0.
                var bodyTag = cleanBody.DocumentNode.Element("html").Element("body");
                RemoveFontTag(bodyTag);
                _hasListInTmpl = HasListInTmpl(bodyTag);

                doc.Application.Selection.Range.Text = GUID_KEY_START_RGN + @" " + GUID_KEY_END_RGN + "\n";
                var templateResult = mailItem.HTMLBody.Replace(GUID_KEY_START_RGN, bodyTag.InnerHtml);
                // textLength is the length of the body's plain text after the font element is
                // removed.
                textLength = bodyTag.InnerText.Length;
                return templateResult;
            }
            catch (System.Exception e)
            {
                Logger.Warning("Can't change font for plain text: " + e);
            }
            // Reached only on failure: the generated HTML is returned as is and then replaces the
            // whole body.
            textLength = 0;
            return htmlBody;
        }

        private void CloseWindow()
        {
            // Goes through the dispatcher so that both the cancel command and the insert
            // continuation can call it.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Globals.ThisAddIn.ActiveInspectorWrapper.CloseAddTemplateTaskPane();
            });
        }

        public bool Animate
        {
            get { return _animate; }
            set
            {
                // A change refreshes only the preview; Animate is read again when the full message
                // is generated.
                if (this.TryRaisePropertyChanged("Animate", ref _animate, value))
                {
                    GenerateInlinePreview();
                }
            }
        }

        public Layout Layout
        {
            get { return _layout; }
            set
            {
                // Each actual change is saved to settings at once and the preview is regenerated.
                if (this.TryRaisePropertyChanged("Layout", ref _layout, value))
                {
                    SaveSelectedLayoutType(_layout);
                    GenerateInlinePreview();
                }
            }
        }

        public double TemplateMaxDropDownHeight
        {
            get { return _templateMaxDropDownHeight; }
            // Stores the value and raises change notification; it has no other effect in this
            // class.
            set { this.TryRaisePropertyChanged("TemplateMaxDropDownHeight", ref _templateMaxDropDownHeight, value); }
        }

        private void SelectPresentationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsBusy is handled: the lightbox with the upload message shows while the
            // presentation view model is busy and hides when it is not.
            if (e.PropertyName == "IsBusy")
            {
                if (SelectPresentationVm.IsBusy)
                {
                    this.LightBoxVm.ShowLightbox(Constants.UPLOAD_MESSAGE);
                }
                else
                {
                    this.LightBoxVm.HideLightbox();
                }
            }
        }

        private static Layout GetSelectedLayoutType()
        {
            // -1 means no layout has been saved, and then Layout.top is used. Any other number is
            // cast to Layout without validation, so a value outside the enum passes through.
            if (Properties.Settings.Default.SelectedLayoutType != -1)
                return (Layout)Properties.Settings.Default.SelectedLayoutType;

            return Layout.top;
        }

        private void SaveSelectedLayoutType(Layout layoutType)
        {
            // Upgrade copies settings from an earlier installed build before this value is
            // overwritten and saved, once: only while this build has no layout saved.
            if (Properties.Settings.Default.SelectedLayoutType == -1)
                Properties.Settings.Default.Upgrade();
            // Save writes the value at once, so the next pane opened starts with this layout.
            Properties.Settings.Default.SelectedLayoutType = (int)layoutType;
            Properties.Settings.Default.Save();
        }
    }

}
