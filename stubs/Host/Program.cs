// Stand-in for IIS, which cannot run here: a console program that hosts Service over WCF Web HTTP
// at the URL given as its first argument, else the ServiceUrl of its App.config, until it is stopped.
using System;
using System.Configuration;
using System.ServiceModel.Web;
using System.Threading;

internal static class Program
{
    private static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ServiceUrl"];
        using (var host = new WebServiceHost(typeof(Service), new Uri(url)))
        {
            host.Open();
            Console.WriteLine("Service listening on " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
