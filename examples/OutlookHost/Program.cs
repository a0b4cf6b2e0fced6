using System;
using System.ComponentModel.Design;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using ObdaDor.OutlookAddin;
using ObdaDor.OutlookAddin.Ribbon;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    /// <summary>
    /// Does the host's part against the stub server (start it first): Outlook loads the add-in
    /// as VSTO does, asks for its ribbons, raises Startup, and the user writes a tracked mail and
    /// sends it. Under Mono it stops where the add-in first needs WPF.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var outlook = new OutlookApplication();
            var services = new ServiceContainer();
            services.AddService(typeof(OutlookApplication), outlook);
            var addIn = new ThisAddIn(new Factory(), services);
            try
            {
                addIn.InitializeAddIn();
                var ribbon = (ObdaDorRibbon)addIn.RequestRibbon();
                foreach (var ribbonId in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Appointment" })
                {
                    Console.WriteLine("{0}: {1} characters of ribbon XML", ribbonId, ribbon.GetCustomUI(ribbonId).Length);
                }
                ribbon.Ribbon_Load(new RibbonUI());

                Console.WriteLine("Startup");
                addIn.RaiseStartup();

                var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
                mail.Subject = "ObdaDor host example";
                mail.HTMLBody = "<p>Hello from the host example.</p>";
                mail.Recipients.Add("Ann Lee <ann.lee@acme.test>");
                mail.Display();
                ribbon.Track_Click(new RibbonControl("track", outlook.ActiveInspector()), true);
                Console.WriteLine("Sending a tracked mail");
                mail.Send();
                Console.WriteLine(mail.Sent ? "Sent: " + mail.HTMLBody : "The send was cancelled");
                addIn.RaiseShutdown();
                return 0;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Stopped: " + ex.GetType().Name + ": " + ex.Message);
                return 1;
            }
        }
    }
}
