// Stand-in for the push-notification service that reaches the parents' and approvers' devices,
// which cannot be reached here. Each push is appended as one JSON line to outbox/push.jsonl beside
// the service and counts as sent.
using System;
using System.IO;
using Newtonsoft.Json;

public class PushNotificationSender
{
    private static readonly object OutboxLock = new object();

    /// <summary>Pushes a message to one device; true when it was sent.</summary>
    public bool Send(string deviceToken, string title, string body)
    {
        if (string.IsNullOrWhiteSpace(deviceToken))
            return false;

        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox");
        lock (OutboxLock)
        {
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "push.jsonl"),
                JsonConvert.SerializeObject(new { deviceToken, title, body }) + Environment.NewLine);
        }
        return true;
    }
}
