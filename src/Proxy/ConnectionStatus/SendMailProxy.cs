/*
 * Records a sent email with the service and returns the body to send, while a modal spinner covers
 * the wait. RecordEmailSend starts the request on a worker task and a timer for the configured
 * timeout, then blocks in the spinner dialog; whichever finishes first closes the spinner. It then
 * cancels the token under the same lock the worker uses, so a later reply cannot change the
 * result. With no reply, the user is asked whether to send anyway.
 */
using ObdaDor.OutlookAddin.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ObdaDor.OutlookAddin.Proxy.ConnectionStatus
{
    class SendMailProxy : AuthenticatedBaseObdaDorProxy
    {
        private readonly SendMailSpinnerWnd _sendMailSpinnerWnd = new SendMailSpinnerWnd();

        public SendMailProxy(ICredentialCache credentialCache, List<KeyValuePair<string, string>> baseRequestParameters)
            : base(credentialCache, baseRequestParameters)
        {

        }

        /// <summary>
        /// Returns the text of the reply's response/email/message element. Returns the original
        /// body if the user chooses to send anyway or an outer error occurs, and an empty string
        /// otherwise.
        /// </summary>
        public string RecordEmailSend(string originEmailBody, List<KeyValuePair<string, string>> requestParameters)
        {
            string mailBody = string.Empty;
            int requestTimeoutMs;

            requestTimeoutMs = GetRequestTimeout();

            Logger.Debug("Request Timeout: " + requestTimeoutMs);
            try
            {
                
                string transformResponse = string.Empty;
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                CancellationToken token = tokenSource.Token;
                var replyLock = new object();
                Task.Run(() =>
                {
                    try
                    {
                        var response = MakeAuthenticatedRequest("/api/client/email/record_email_sent", requestParameters, HttpVerb.POST); //Transform the email
                        var xdoc = System.Xml.Linq.XDocument.Parse(response);                        
                        // First throws if the reply has no such element, which counts as a failed
                        // call and leaves the result unset.
                        var body = xdoc.Descendants("response").Descendants("email").Descendants("message").First().Value;
                        // A reply that comes after the wait has ended is dropped.
                        lock (replyLock)
                        {
                            if (!token.IsCancellationRequested)
                            {
                                transformResponse = response;
                                mailBody = body;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        transformResponse = null;
                        Logger.Warning("Error during call record_email_sent: " + ex);
                    }
                    finally
                    {
                        // Closing the spinner here ends the modal wait in RecordEmailSend as soon
                        // as the call finishes, whether it succeeded or not.
                        HideSpinnerWindow();
                    }
                                        
                }, token);


                // If the call is still running when the timeout passes, the timer closes the
                // spinner and releases the blocked caller.
                Task.Delay(TimeSpan.FromMilliseconds(requestTimeoutMs)).ContinueWith((task) =>
                {
                    HideSpinnerWindow();
                    tokenSource.Cancel();
                });


                // ShowDialog blocks until one of the two HideSpinnerWindow calls closes the
                // window.
                ShowSpinnerWindow();
                lock (replyLock)
                {
                    tokenSource.Cancel();
                }

                
                // An empty or null response means the call failed or missed the timeout.
                if (string.IsNullOrEmpty(transformResponse))
                {
                    TroubleConnectionWnd troubleConnectionWnd = new TroubleConnectionWnd();
                    troubleConnectionWnd.ShowDialog();

                    if (troubleConnectionWnd.SendAnyway)
                    {
                        mailBody = originEmailBody;
                    }
                                        
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("Error during call record_email_sent, sending origin mail. " + ex);
                mailBody = originEmailBody;
            }
            finally
            {
                HideSpinnerWindow();                
            }

            return mailBody;
        }


        private int GetRequestTimeout()
        {
            try
            {                
                // Any parse failure, such as a null or non-numeric setting, lands in the catch and
                // yields 3000 ms; a setting of "5000" yields 5000.
                return int.Parse(Globals.ThisAddIn.Settings.RequestTimeout);
            }
            catch(Exception ex)
            {                
                Logger.Warning("Can't get request timeout property: " + ex);                
                return 3000;
            }
        }


        private void ShowSpinnerWindow()
        {
            _sendMailSpinnerWnd.ShowDialog();
        }

        private void HideSpinnerWindow()
        {
            try
            {
                // The spinner is a WPF window tied to the thread that created it, while close
                // requests come from worker threads, so the close runs through its Dispatcher.
                _sendMailSpinnerWnd.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    // Only a shown spinner is closed, so a second call after the first close does
                    // nothing; it need not be the active window.
                    if (_sendMailSpinnerWnd.IsVisible)
                    {
                        _sendMailSpinnerWnd.Close();
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Error("Can't close Spinner dialog: " + ex);
            }
        }
    }
}
