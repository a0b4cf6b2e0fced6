// Stand-in for the ObdaDor web API: the command line that runs ApiServer on its own.
// mono ObdaDorServer.exe [port | prefix]; without one, the address is the add-in's configured
// ObdaDorApiEndpoint (ObdaDor.OutlookAddin.dll.config beside this exe, or src/app.config).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ObdaDorServer
{
    public static class Program
    {
        public const string DefaultPrefix = "http://127.0.0.1:5080/";

        public static void Main(string[] args)
        {
            var prefix = args.Length == 0 ? ConfiguredPrefix()
                : args[0].All(char.IsDigit) ? "http://127.0.0.1:" + args[0] + "/" : args[0];
            using (var server = new ApiServer(prefix))
            {
                server.Start();
                Console.WriteLine("ObdaDor API stand-in listening on " + server.Prefix + " (Ctrl+C stops)");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        private static string ConfiguredPrefix()
        {
            var candidates = new[]
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObdaDor.OutlookAddin.dll.config"),
                Path.Combine("src", "app.config")
            };
            foreach (var file in candidates.Where(File.Exists))
            {
                var endpoint = XDocument.Load(file).Descendants("add")
                    .Where(x => (string)x.Attribute("key") == "ObdaDorApiEndpoint").Select(x => (string)x.Attribute("value")).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(endpoint)) return endpoint.TrimEnd('/') + "/";
            }
            return DefaultPrefix;
        }
    }
}
