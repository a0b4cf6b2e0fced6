namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// The stored sign-in: the single sign-on tokens, or a username and password.
    /// </summary>
    public class ObdaDorCredential
    {
        public string Email { get; set; }
        public string AuthToken { get; set; }
        public string RefreshAuthToken { get; set; }
        public string UserVid { get; set; }
        public string BaseUrl { get; set; }
        public bool IsSso { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
