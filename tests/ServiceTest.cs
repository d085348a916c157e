/*
 * Shared base of the test classes. On first use it starts one web host for the service in this
 * process, then lets tests post JSON to its operations and run scalar SQL directly on the online
 * database. Tests rely on NewId to keep their rows apart.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using Dapper;
using Newtonsoft.Json;
using Npgsql;

/// <summary>
/// Hosts Service as stubs/Host does, on 127.0.0.1 and a free port, once for all tests; tests post
/// JSON to it and seed their own rows in the online database.
/// </summary>
public abstract class ServiceTest
{
    protected const string Key = "local-service-key";
    protected const string OnlineDb = "Host=127.0.0.1;Port=5432;Database=backend;Username=backend;Password=backend";
    /// <summary>
    /// Lazy opens the host on the first Post or Get and reuses its URL after that.
    /// </summary>
    private static readonly Lazy<string> BaseUrl = new Lazy<string>(OpenHost);
    private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
    /// <summary>
    /// The counter is seeded from the tick count, masked to 20 bits, so runs start from different
    /// values.
    /// </summary>
    private static int unique = Environment.TickCount & 0xFFFFF;

    private static string OpenHost()
    {
        // Port 0 lets the system pick a free port, which is read back and released for the host to
        // bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string url = "http://127.0.0.1:" + port + "/Service.svc";
        new WebServiceHost(typeof(Service), new Uri(url)).Open();
        return url;
    }

    /// <summary>A value no other test uses, for keys, mobiles and codes.</summary>
    protected static string NewId()
    {
        // Interlocked stops parallel tests from taking the same counter value.
        return System.Threading.Interlocked.Increment(ref unique).ToString() + DateTime.UtcNow.Ticks % 100000;
    }

    protected static T Post<T>(string operation, object body, string serviceKey = null)
    {
        using (var client = new WebClient())
        {
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            if (serviceKey != null)
                client.Headers["ServiceKey"] = serviceKey;
            // WebClient throws on a non-success HTTP status, so a failing call fails the test
            // instead of being parsed.
            string answer = client.UploadString(BaseUrl.Value + "/" + operation, JsonConvert.SerializeObject(body, Json));
            return JsonConvert.DeserializeObject<T>(answer, Json);
        }
    }

    protected static string Get(string operation)
    {
        using (var client = new WebClient())
            return client.DownloadString(BaseUrl.Value + "/" + operation);
    }

    protected static T Sql<T>(string sql, object values = null)
    {
        // ExecuteScalar returns the first column of the first row, converted to T.
        using (var db = new NpgsqlConnection(OnlineDb))
            return db.ExecuteScalar<T>(sql, values);
    }
}
