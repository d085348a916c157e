/*
 * Holds an order's status and driver details for data-contract serialization.
 */
using System.Runtime.Serialization;

/// <summary>
/// Only members marked DataMember get serialized.
/// </summary>
[DataContract]
public class OrderStatus
{
    [DataMember]
    public string Status { get; set; }

    [DataMember]
    public string DriverName { get; set; }

    [DataMember]
    public string DriverNumber { get; set; }
}
