/*
 * Shares among all operations the input helpers and Answer. The helpers refuse bad requests
 * through RequestRefused with 101 for the key, 102 for input or 103 for not found, and Answer maps
 * those and other failures to a Status. The file also holds the liveness checks and the location
 * list.
 */
using System;
using System.Globalization;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn.Properties;

/// <summary>
/// Implements IService. Every operation answers with a Status and throws nothing: a refused request
/// raises RequestRefused inside Answer, and any other exception becomes "110" with its message.
/// </summary>
public partial class Service : IService
{
    /// <summary>
    /// Carries its result code so Answer can tell a refused request from an unexpected failure;
    /// only this class can create it.
    /// </summary>
    private sealed class RequestRefused : Exception
    {
        internal RequestRefused(string code, string message) : base(message)
        {
            Code = code;
        }

        internal string Code { get; private set; }
    }

    private static Status Success()
    {
        return new Status { ResultCode = "1", ResultStatus = "Success" };
    }

    private static Status Failed(string code, string error)
    {
        return new Status { ResultCode = code, ResultStatus = "Failed", Error = error };
    }

    /// <summary>
    /// The RequestRefused catch has to precede the general one. failed builds the response holding
    /// only a Status.
    /// </summary>
    private static T Answer<T>(Func<T> work, Func<Status, T> failed)
    {
        try
        {
            return work();
        }
        catch (RequestRefused refused)
        {
            return failed(Failed(refused.Code, refused.Message));
        }
        catch (Exception ex)
        {
            return failed(Failed("110", ex.Message));
        }
    }

    private static void CheckAuthKey(string authKey)
    {
        // Thrown, not returned, so calling it first in each work stops the request before any
        // database work.
        if (!DineInSecurity.IsServiceKeyValid(authKey, Settings.Default.ServiceKey))
            throw new RequestRefused("101", "AuthKey is missing or wrong.");
    }

    private static RequestRefused Invalid(string message)
    {
        return new RequestRefused("102", message);
    }

    private static RequestRefused NotFound(string message)
    {
        return new RequestRefused("103", message);
    }

    private static string Required(string value, string name)
    {
        // Blank or whitespace answers 102; otherwise the trimmed text is returned, so " abc "
        // gives "abc".
        if (string.IsNullOrWhiteSpace(value))
            throw Invalid(name + " is required.");
        return value.Trim();
    }

    /// <summary>A key sent as text: null when not sent, 102 when it is not a whole number.</summary>
    private static int? OptionalKey(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        int key;
        if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
            throw Invalid(name + " is not a number.");
        return key;
    }

    private static int RequiredKey(string value, string name)
    {
        // Required rules out blank text first, so OptionalKey never returns null here and .Value
        // always holds a number: " 42 " gives 42, while "4.2" answers 102.
        return OptionalKey(Required(value, name), name).Value;
    }

    /// <summary>An amount sent as text: 0 when not sent, 102 when it does not parse.</summary>
    private static decimal Amount(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value))
            return 0m;
        decimal amount;
        // NumberStyles.Float takes a sign, a decimal point and an exponent but no thousands
        // separator: "1e3" gives 1000, while "1,000" answers 102.
        if (!decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
            throw Invalid(name + " is not a number.");
        return amount;
    }

    private static DateTime? OptionalDate(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        DateTime date;
        // Parsed with the invariant culture; text holding only a date gives midnight of that day.
        if (!DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            throw Invalid(name + " is not a date.");
        return date;
    }

    private static string DateText(DateTime? value)
    {
        return value == null ? null : value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static string DateTimeText(DateTime? value)
    {
        return value == null ? null : value.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public int CheckMethod()
    {
        // Not wrapped by Answer and needs no AuthKey. It returns 1 when the database opens and
        // answers SELECT 1, and 0 on any failure.
        try
        {
            using (var db = OnlineDatabase.Open())
                return db.ExecuteScalar<int>("SELECT 1");
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public CheckService_RS CheckService(CheckService_RQ _CheckService_RQ)
    {
        // Echoes the input without an AuthKey check; a null request gives a null output.
        return new CheckService_RS { OutputString = _CheckService_RQ == null ? null : _CheckService_RQ.InputString };
    }

    public Location_RS Location(Location_RQ _Location_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_Location_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                return new Location_RS
                {
                    Status = Success(),
                    Location = db.Query<Location>(
                        "SELECT location_name, location_key::text AS location_key, service_url FROM location ORDER BY location.location_key").ToList()
                };
        }, status => new Location_RS { Status = status });
    }
}
