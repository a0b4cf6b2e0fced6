/*
 * Uploads a file to the service and then polls the server's processing of that upload.
 * UploadFileAsync posts the file bytes with the cached auth token in a header.
 * CheckUploadStatusAsync sends a GET with the same upload id and turns the XML reply into an
 * UploadStatus: error, complete with a presentation, or still uploading. Both build their query
 * from the shared base parameters plus uploadID and choose the host through GetClient, which
 * prefers the dedicated upload URL over the inherited base URL. Callers upload first, then poll
 * with the same id until Complete or Error comes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObdaDor.OutlookAddin.Util;
using RestSharp;

namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// Each constructor fixes the state: a presentation means Complete, a string means Error with
    /// that message, and a bare progress value carries neither presentation nor error.
    /// </summary>
    public class UploadStatus
    {
        public UploadStatus(Presentation presentation)
        {
            Presentation = presentation;
            UploadProgress = UploadProgress.Complete;
        }

        public UploadStatus(UploadProgress uploadProgress)
        {
            UploadProgress = uploadProgress;
        }

        public UploadStatus(string error)
        {
            UploadProgress = UploadProgress.Error;
            Error = error;
        }

        public UploadProgress UploadProgress { get; private set; }
        public string Error { get; private set; }
        public Presentation Presentation { get; set; }
    }

    public class ObdaDorFileProxy : AuthenticatedBaseObdaDorProxy, IObdaDorFileProxy
    {
        private readonly String _uploadUrl;

        public ObdaDorFileProxy(string uploadUrl, ICredentialCache credentialCache, List<KeyValuePair<string, string>> baseRequestParameters)
            : base(credentialCache, baseRequestParameters)
        {
           // May be empty; GetClient then falls back to the inherited base URL.
           _uploadUrl = uploadUrl;
        }

        public Task UploadFileAsync(string uploadId, string filePath)
        {
            return Task.Factory.StartNew(() =>
            {
                // The token is read once, when the task starts, and that value is used for the
                // whole request.
                var authToken = _credentialCache.GetAuthToken();

                var requestParameters = new List<KeyValuePair<string, string>>(BaseRequestParameters);
                requestParameters.Add(new KeyValuePair<string, string>("uploadID", uploadId));
                var client = GetClient();

                // The parameters, with uploadID added, go into the query string rather than the
                // multipart body; only the file travels in the body.
                var encodedQueryString = StringifyAndEncode(requestParameters);
                var requestUrl = string.Format("/upload/api/upload_deck?{0}", encodedQueryString);

                string fileName = Path.GetFileName(filePath);
                var request = new RestRequest(requestUrl, Method.POST);
                request.AddHeader("auth-token", authToken);
                // The whole file is read into memory, and its MIME type is picked from the file
                // name.
                request.AddFile("file", File.ReadAllBytes(filePath), fileName, MimeExtensionHelper.GetMimeType(fileName));

                IRestResponse response = client.Execute(request);
                // Any status other than 200 faults the task with the status description, and the
                // body is not inspected.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(response.StatusDescription);
                }

                var responseContent = response.Content;
            
                // If the cache reports the token as expired once CheckForError returns, the task
                // faults with ExpiredObdaDorAuthTokenException.
                CheckForError(ref responseContent, requestUrl, requestParameters, HttpVerb.POST, client, request);
                if (_credentialCache.AuthTokenExpired)
                {
                    throw new ExpiredObdaDorAuthTokenException();
                }
             }); 
        }

        public Task<UploadStatus> CheckUploadStatusAsync(string uploadId)
        {
            return Task<UploadStatus>.Factory.StartNew(() =>
            {
                var authToken = _credentialCache.GetAuthToken();

                var requestParameters = new List<KeyValuePair<string, string>>(BaseRequestParameters);
                requestParameters.Add(new KeyValuePair<string, string>("uploadID", uploadId));
                var client = GetClient();

                var encodedQueryString = StringifyAndEncode(requestParameters);
                var requestUrl = string.Format("/upload/xml/file_upload_status?{0}", encodedQueryString);

                var request = new RestRequest(requestUrl, Method.GET);
                request.AddHeader("auth-token", authToken);

                // The HTTP status is not checked here. A reply lacking a status or error element
                // makes First() throw, and an error value other than "true" or "false" (case
                // ignored) makes Convert.ToBoolean throw a FormatException.
                var response = client.Execute(request);
                var responseContent = response.Content;
                var responseXml = XDocument.Parse(responseContent);
                var status= responseXml.Descendants("status").First().Value;
                var error = Convert.ToBoolean(responseXml.Descendants("error").First().Value);
               
                // The error flag is checked first, so the status text becomes the error message
                // whatever it says.
                if (error)
                {
                    return new UploadStatus(status);
                }
                // The match ignores case, so "COMPLETE" also counts. Such a reply must then carry
                // deckVID and deck_name elements.
                if (status.Equals("Complete", StringComparison.OrdinalIgnoreCase))
                {
                    var deckVid = responseXml.Descendants("deckVID").First().Value;
                    var deckName = responseXml.Descendants("deck_name").First().Value;
                    return new UploadStatus(new Presentation(deckVid,deckName,""));
                }
                // Any other status that is not an error, for example "Processing", is reported as
                // Uploading.
                return new UploadStatus(UploadProgress.Uploading);

            });
        }

        /// <summary>
        /// Builds a new RestClient on every call; an upload URL that is only whitespace counts as
        /// unset.
        /// </summary>
        public RestClient GetClient()
        {
            if (String.IsNullOrWhiteSpace(_uploadUrl))
            {
                return new RestClient(BaseUrl);
            }

            return new RestClient(_uploadUrl);
        }

        
    }
}
