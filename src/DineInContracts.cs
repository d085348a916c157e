using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

/// <summary>
/// Request to list dashboard-enabled locations for a validated company database.
/// </summary>
[DataContract]
public sealed class EnterpriseDineInLocations_RQ
{
    [DataMember]
    public string CompanyPrefix { get; set; }
}

/// <summary>
/// Response containing the company's location list.
/// </summary>
[DataContract]
public sealed class EnterpriseDineInLocations_RS
{
    public EnterpriseDineInLocations_RS()
    {
        // Initialized so that a response built on an error path still serializes an empty list,
        // not null.
        Locations = new List<EnterpriseDineInLocation>();
    }

    [DataMember]
    public Status Status { get; set; }

    [DataMember]
    public List<EnterpriseDineInLocation> Locations { get; set; }
}

/// <summary>
/// Request to fetch the currently open Dine-In bills for a selected route.
/// </summary>
[DataContract]
public sealed class EnterpriseDineInActiveTables_RQ
{
    [DataMember]
    public string CompanyPrefix { get; set; }

    [DataMember]
    public int LocationKey { get; set; }
}

/// <summary>
/// Fresh snapshot of active tables, headers, and details for the requested outlet.
/// </summary>
[DataContract]
public sealed class EnterpriseDineInActiveTables_RS
{
    public EnterpriseDineInActiveTables_RS()
    {
        // Initialized so that a response with no open tables returns an empty Bills list, not
        // null.
        Bills = new List<EnterpriseDineInBill>();
    }

    [DataMember]
    public Status Status { get; set; }

    [DataMember]
    public string LocationKey { get; set; }

    [DataMember]
    public string LocationName { get; set; }

    [DataMember]
    public List<EnterpriseDineInBill> Bills { get; set; }
}

/// <summary>
/// Internal route returned to the service implementation.
/// The encrypted branch connection string must never cross the service boundary.
/// </summary>
internal sealed class DineInRoute
{
    /// <summary>
    /// Internal members with no DataMember, so nothing in the route is serialized.
    /// </summary>
    internal int LocationKey { get; set; }
    internal string LocationName { get; set; }
    internal string EncryptedConnectionString { get; set; }
}

[DataContract]
public sealed class EnterpriseDineInLocation
{
    [DataMember]
    public string LocationKey { get; set; }

    [DataMember]
    public string LocationName { get; set; }
}
