// Stand-in for IIS, which cannot run here: a console program that hosts Service over WCF Web HTTP
// at the URL given as its first argument, else the ServiceUrl of its App.config, until it is stopped.
// A request it cannot read (a required member missing, a value of the wrong type) is answered 400 with
// the reason as a JSON string, as IIS answers it, since Mono's default fault reply stops the host.
using System;
using System.Configuration;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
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
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new BadRequestReply());
            Console.WriteLine("Service listening on " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    private sealed class BadRequestReply : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, null, error.Message, new DataContractJsonSerializer(typeof(string)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty { StatusCode = HttpStatusCode.BadRequest });
        }
    }
}
