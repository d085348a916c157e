// Stand-in for the WhatsApp Cloud API client (WhatsApp_MetaAPIs), which cannot be had here.
// Each template message is appended as one JSON line to outbox/whatsapp.jsonl beside the service
// and counts as sent.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using WhatsApp_MetaAPIs.Models.Request;

namespace WhatsApp_MetaAPIs.Models.Request
{
    public class TemplateMessageRequest
    {
        public string To { get; set; }
        public string TemplateName { get; set; }
        public List<string> Parameters { get; set; }
    }
}

namespace WhatsApp_MetaAPIs
{
    public class WhatsAppClient
    {
        private static readonly object OutboxLock = new object();

        /// <summary>
        /// Sends a template message; true when it was sent.
        /// </summary>
        public bool SendTemplateMessage(TemplateMessageRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.To) || string.IsNullOrWhiteSpace(request.TemplateName))
                return false;

            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox");
            lock (OutboxLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "whatsapp.jsonl"), JsonConvert.SerializeObject(request) + Environment.NewLine);
            }
            return true;
        }
    }
}
