/*
 * Answers the dine-in report operations. Each one checks the ServiceKey header and the company
 * prefix, reads from the dashboard database named in settings, and maps the rows into the
 * response. The active-tables operation also looks up the location's route and decrypts its stored
 * connection string, so that bills are read from that branch database. Both operations pass the
 * final status to LogDineIn after Answer has built the response, so refused requests reach the
 * logging policy too.
 */
using System;
using System.Globalization;
using System.ServiceModel.Web;
using BDO.Repository;
using BDO.Utility;
using Dapper;
using TelsaNo.DineIn.Properties;

/// <summary>
/// The Enterprise Dine-In bill report: the ServiceKey header and the company prefix are checked
/// before the dashboard database is read.
/// </summary>
public partial class Service
{
    public EnterpriseDineInLocations_RS EnterpriseDineInLocations(EnterpriseDineInLocations_RQ request)
    {
        var response = Answer(() =>
        {
            // A null request passes a null prefix to the check instead of failing while the prefix
            // is read.
            CheckDineInRequest(request == null ? null : request.CompanyPrefix);
            return new EnterpriseDineInLocations_RS
            {
                Status = Success(),
                Locations = DineInBillMapper.MapLocations(DineInDataAccess.GetLocations(Settings.Default.DashboardDBPath, request.CompanyPrefix))
            };
        }, status => new EnterpriseDineInLocations_RS { Status = status });
        LogDineIn("EnterpriseDineInLocations", response.Status);
        return response;
    }

    public EnterpriseDineInActiveTables_RS EnterpriseDineInActiveTables(EnterpriseDineInActiveTables_RQ request)
    {
        var response = Answer(() =>
        {
            CheckDineInRequest(request == null ? null : request.CompanyPrefix);
            // The route is found by company prefix and location key. A null route answers not
            // found before any decryption is tried.
            DineInRoute route = DineInDataAccess.GetRoute(Settings.Default.DashboardDBPath, request.CompanyPrefix, request.LocationKey);
            if (route == null)
                throw NotFound("Location not found.");

            // The branch connection string is stored encrypted and is decrypted with the
            // EncryptionKey setting on every call. The bills come from that branch database, not
            // the dashboard.
            string branchConnectionString = Utility.Decrypt(route.EncryptedConnectionString, Settings.Default.EncryptionKey);
            return new EnterpriseDineInActiveTables_RS
            {
                Status = Success(),
                LocationKey = route.LocationKey.ToString(CultureInfo.InvariantCulture),
                LocationName = route.LocationName,
                Bills = DineInBillMapper.MapBills(DineInDataAccess.GetActiveBillData(branchConnectionString))
            };
        }, status => new EnterpriseDineInActiveTables_RS { Status = status });
        LogDineIn("EnterpriseDineInActiveTables", response.Status);
        return response;
    }

    /// <summary>
    /// The ServiceKey is checked before the prefix, so a wrong key gets the RequestRefused answer
    /// whatever the prefix is. The header is read from WebOperationContext.Current, which exists
    /// only during a web request.
    /// </summary>
    private static void CheckDineInRequest(string companyPrefix)
    {
        string serviceKey = WebOperationContext.Current.IncomingRequest.Headers["ServiceKey"];
        if (!DineInSecurity.IsServiceKeyValid(serviceKey, Settings.Default.ServiceKey))
            throw new RequestRefused("101", "ServiceKey is missing or wrong.");
        if (!DineInSecurity.IsValidCompanyPrefix(companyPrefix))
            throw Invalid("CompanyPrefix is invalid.");
    }

    /// <summary>
    /// Writes one service_log row where the logging policy allows it; a failed log write does not
    /// change the answer.
    /// </summary>
    private static void LogDineIn(string operation, Status status)
    {
        if (!DineInLoggingPolicy.CanUseDatabaseLog(status.ResultCode))
            return;
        // The log row goes to the online database on its own connection, not to the dashboard
        // database the operation read.
        try
        {
            using (var db = OnlineDatabase.Open())
                db.Execute("INSERT INTO service_log (operation, result_code, error) VALUES (@operation, @code, @error)",
                    new { operation, code = status.ResultCode, error = status.Error });
        }
        catch (Exception)
        {
        }
    }
}
