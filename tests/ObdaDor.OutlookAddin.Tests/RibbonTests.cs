/*
 * Checks the ribbon against the callback contract Outlook expects, using the shared AddIn fixture.
 * For each ribbon id and faked Outlook version, the XML from GetCustomUI is parsed. Every
 * attribute whose name starts with "on" or "get" is taken as a callback name, and reflection
 * confirms that ObdaDorRibbon has a public instance method of that name with the expected
 * parameters and return type. Other tests load the ribbon with a RibbonUI before asking for images
 * or pressed states. They also drive the track and CRM toggles on a displayed mail to show where
 * those states come from.
 */
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ObdaDor.OutlookAddin.Ribbon;
using Xunit;

namespace ObdaDor.OutlookAddin.Tests
{
    /// <summary>
    /// The "AddIn" collection has xUnit pass the same AddInFixture to every class in it and keeps
    /// those classes from running in parallel, so state changed here, such as the Outlook version
    /// or the user settings, carries over to the other classes.
    /// </summary>
    [Collection("AddIn")]
    public class RibbonTests
    {
        private readonly AddInFixture _fixture;

        public RibbonTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData("Microsoft.Outlook.Explorer", "15.0.4569.1506", "TabMail")]
        [InlineData("Microsoft.Outlook.Mail.Compose", "15.0.4569.1506", "2009/07/customui")]
        [InlineData("Microsoft.Outlook.Mail.Compose", "12.0.6607.1000", "2006/01/customui")]
        [InlineData("Microsoft.Outlook.Appointment", "15.0.4569.1506", "TabAppointment")]
        public void EachRibbonNamesOnlyCallbacksThatExistWithOfficesParameters(string ribbonId, string outlookVersion, string expected)
        {
            // The version is swapped only around GetCustomUI and restored in finally, because the
            // fixture's Outlook is shared. The expected string tells which XML came back: for the
            // compose ribbon, version 12.0 must yield the "2006/01/customui" namespace and 15.0
            // the "2009/07/customui" one.
            var version = _fixture.Outlook.Version;
            _fixture.Outlook.Version = outlookVersion;
            string xml;
            try
            {
                xml = new ObdaDorRibbon().GetCustomUI(ribbonId);
            }
            finally
            {
                _fixture.Outlook.Version = version;
            }

            Assert.Contains(expected, xml);
            // Each callback keeps its element's name beside the attribute name, because the
            // required signature for onAction depends on the element it sits on. XML with no such
            // attributes fails NotEmpty.
            var callbacks = XDocument.Parse(xml).Descendants()
                .SelectMany(e => e.Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
                    .Select(a => new { Element = e.Name.LocalName, Kind = a.Name.LocalName, Method = a.Value }))
                .ToList();
            Assert.NotEmpty(callbacks);
            foreach (var callback in callbacks)
            {
                // Only public instance methods are looked up. If a name has two public overloads,
                // GetMethod throws instead of returning one.
                var method = typeof(ObdaDorRibbon).GetMethod(callback.Method, BindingFlags.Public | BindingFlags.Instance);
                Assert.True(method != null, callback.Method + " is missing");
                var parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
                // onLoad receives the ribbon itself, and onAction on a toggleButton or checkBox
                // also receives the new pressed state as a bool. Every other callback, getters
                // included, must take the control alone.
                if (callback.Kind == "onLoad")
                {
                    Assert.Equal(new[] { typeof(IRibbonUI) }, parameters);
                }
                else if (callback.Kind == "onAction" && (callback.Element == "toggleButton" || callback.Element == "checkBox"))
                {
                    Assert.Equal(new[] { typeof(IRibbonControl), typeof(bool) }, parameters);
                }
                else
                {
                    Assert.Equal(new[] { typeof(IRibbonControl) }, parameters);
                }
                // Return types are checked only for these getters: pressed, enabled and visible
                // must return bool, and getSupertip must return a string. Other getters, such as
                // getImage, are checked by their parameters only.
                if (callback.Kind == "getPressed" || callback.Kind == "getEnabled" || callback.Kind == "getVisible")
                {
                    Assert.Equal(typeof(bool), method.ReturnType);
                }
                if (callback.Kind == "getSupertip")
                {
                    Assert.Equal(typeof(string), method.ReturnType);
                }
            }
        }

        [Fact]
        public void EveryImageTheRibbonsAskForLoads()
        {
            // Ribbon_Load runs before any image is requested. Ids are gathered from all three
            // ribbons, so an image id used on any of them must resolve to a non-null image.
            var ribbon = new ObdaDorRibbon();
            ribbon.Ribbon_Load(new RibbonUI());
            var ids = new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Appointment" }
                .SelectMany(r => XDocument.Parse(ribbon.GetCustomUI(r)).Descendants())
                .Where(e => e.Attribute("getImage") != null)
                .Select(e => e.Attribute("id").Value);
            foreach (var id in ids)
            {
                Assert.NotNull(ribbon.GetImage(new RibbonControl { Id = id }));
            }
        }

        [Fact]
        public void TrackAndCrmFollowTheMailThenTheUserDefaults()
        {
            // Sign-in and the user defaults (Track on, CRM off) are set before the mail exists, so
            // the first reading of the unset mail falls back to them.
            _fixture.SignIn();
            var userSettings = Globals.ThisAddIn.Settings.UserSettings;
            userSettings.Track = true;
            userSettings.LogToCrm = false;
            var mail = (MailItem)_fixture.Outlook.CreateItem(OlItemType.olMailItem);
            mail.Display();
            var inspector = _fixture.Outlook.ActiveInspector();
            var ribbon = new ObdaDorRibbon();
            ribbon.Ribbon_Load(new RibbonUI());
            // Both controls carry the mail's inspector as their Context, which links the callbacks
            // to this mail.
            var track = new RibbonControl { Id = "track", Context = inspector };
            var crm = new RibbonControl { Id = "crm", Context = inspector };

            // Unset on the mail: the defaults show, and only the one that is on is stored.
            Assert.True(ribbon.Track_IsPressed(track));
            Assert.False(ribbon.CRM_IsPressed(crm));
            Assert.True(mail.GetShouldTrack());
            Assert.Null(mail.GetShouldLogToCrm());

            // Clicking passes the new state, which is then stored on the mail. Afterwards Track
            // reads off and CRM reads on, and the mail still counts as one to send to ObdaDor.
            ribbon.Track_Click(track, false);
            ribbon.CRM_Click(crm, true);

            Assert.False(ribbon.Track_IsPressed(track));
            Assert.True(ribbon.CRM_IsPressed(crm));
            Assert.True(mail.ShouldSendToObdaDor());
            mail.Close(OlInspectorClose.olDiscard);
        }
    }
}
