/*
 * Drives the embedded browser through a mobile sign-in page and reads the credentials out of the
 * page it loads. The constructor builds a query string from the base request parameters, navigates
 * to the login endpoint and hooks LoadCompleted. Each time a page finishes loading, the handler
 * pulls JSON-style fields out of the body HTML with regular expressions. It then stores them
 * through the credential cache and closes the window, reports a save error, or swaps a
 * cancelled-navigation page for a friendly message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using ObdaDor.OutlookAddin.Util;

namespace ObdaDor.OutlookAddin.ViewModels
{
    public class WebBrowserViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives the tokens, user id, email and API url once a loaded page carries an auth
        /// token.
        /// </summary>
        private readonly ICredentialCache _credentialCache;

        public WebBrowserViewModel(WebBrowser webBrowser, Action closeWindow, ICredentialCache credentialCache)
        {
            CloseAction = closeWindow;
            _credentialCache = credentialCache;

            List<KeyValuePair<string, string>> parameters = Proxy.BaseRequestParameters.GetBaseRequestParameters(Globals.ThisAddIn.Settings);

            webBrowser.Navigate(Globals.ThisAddIn.Settings.ObdaDorApiEndpoint + "/auth/login/mobile?" +
                                GetQueryString(parameters));

            webBrowser.LoadCompleted += webBrowser_LoadCompleted;

        }
        public Action CloseAction { get; set; }

        /// <summary>
        /// Joins pairs as key=value with '&amp;' in list order, inserting keys and values as given.
        /// For [("a","1"),("b","2")] the builder holds "a=1&amp;b=2&amp;" and the trailing '&amp;'
        /// is trimmed to give "a=1&amp;b=2". An empty list yields an empty string.
        /// </summary>
        private string GetQueryString(List<KeyValuePair<string, string>> parameters)
        {
            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string, string> param in parameters)
            {
                builder.AppendFormat( "{0}={1}&",param.Key, param.Value);
            }
            
            return builder.ToString().TrimEnd('&');
        }

        /// <summary>
        /// Runs after every completed navigation, not just the first, so each page the login flow
        /// passes through is inspected. The branches are tried in order: tokens found, token-shaped
        /// text found, then the cancelled-navigation page.
        /// </summary>
        private void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            WebBrowser browser = (WebBrowser) sender;
            dynamic doc = browser.Document;

            string html = doc.IHTMLDocument2_body.innerHTML;

            if (string.IsNullOrWhiteSpace(html))
            {
                return;
            }
         
            // Uppercase letters and digits only, so a token with other characters can fail here
            // yet still be read by GetJsonProperty below.
            var regex = new Regex("\"auth_token\":\"([A-Z0-9]*)\"");
            Match match = regex.Match(html);

            var authToken = GetJsonProperty(html, "auth_token", "[A-Za-z0-9_-]");
            var refreshToken = GetJsonProperty(html, "refresh_token", "[A-Za-z0-9_-]");
            var userVid = GetJsonProperty(html, "user_vid", "[A-Za-z0-9_-]");

            // For a body containing "auth_token":"abc", authToken is "abc" and the credentials are
            // saved. An empty value ("auth_token":"") falls through to the next branches.
            if (!string.IsNullOrWhiteSpace(authToken))
            {
                var url = GetJsonProperty(html, "api_url", "[a-zA-Z0-9://.-]");

                // The character class runs from '+' to '/' as a range, so it also admits ',', '-'
                // and '.'.
                var email = GetJsonProperty(html, "email", "[a-zA-Z0-9!@#$%&'*+-/=?^_`{|}~]");

                try
                {
                    // The window closes only when the cache reports success. A false result or an
                    // exception leaves it open and shows an error instead.
                    bool saved = _credentialCache.StoreSsoCredentials(email, authToken, refreshToken, userVid, url);

                    if (!saved)
                    {
                        UIErrorHandler.HandledError(Constants.CREDENTIALS_COULD_NOT_SAVE);
                        return;
                    }
                    
                    CloseAction();

                }
                catch (Exception ex)
                {
                    UIErrorHandler.HandledError(ex, null);
                    return;
                }

            }
            else if(match != Match.Empty)
            {
                UIErrorHandler.HandledError(Constants.CREDENTIALS_COULD_NOT_SAVE);
                return;
            }
            else
            {
                // Keeps the original body inside a hidden div, so the page content stays in the
                // document while only the message is shown.
                if (html.Contains("Navigation to the webpage was canceled"))
                {
                    var originalHtml = doc.IHTMLDocument2_body.innerHTML;
                    doc.IHTMLDocument2_body.innerHTML = 
                                           @"<center>Unable to connect to ObdaDor. If connection to your email service is available, you can continue to send and receive emails without ObdaDor functionality</center>
                                                        <div style='display: none;'>" + originalHtml + "</div>" ; 
                }


            }          


        }

        /// <summary>
        /// Builds the pattern "property":"(filter*)" and returns the first capture group of the
        /// first match. The filter is one character class repeated, so a value holding any
        /// character outside it does not match.
        /// </summary>
        private string GetJsonProperty( string json, string property, string characterFilter)
        {
            var regex = new Regex("\"" + property + "\":\"(" + characterFilter + "*)\"");
            Match match = regex.Match(json);

            if (match != null && match.Groups.Count >= 2)
            {
                return match.Groups[1].Value;
            }

            return null;
        }

    }
}
