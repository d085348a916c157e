/*
 * Declares the JSON message shapes for a license check result, bulk order save and update, a
 * customer address update and an order status update. The JSON serializer maps each DataMember
 * property by name. A member left out of the incoming JSON keeps its type's default unless it is
 * marked IsRequired = true, in which case deserialization fails before the operation runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#region Checklicense
[DataContract]
public class CheckLicense_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public bool IsActive { get; set; }
    [DataMember]
    public string Message { get; set; }
    [DataMember]
    public string ExpiryDate { get; set; }
    [DataMember]
    public string Version { get; set; }
}
#endregion


#region BulkOrder


[DataContract]
public class SaveBulkOrder_RQ
{
    /// <summary>
    /// IsRequired = false is already the DataMember default, so these markers change nothing; an
    /// absent AuthKey, Remarks or OrderBy arrives as null.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember]
    public string LocationKey { get; set; }
    [DataMember]
    public string OrderRef { get; set; }
    [DataMember(IsRequired = false)]
    public string Remarks { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderBy { get; set; }
    [DataMember]
    public CustomerDetails CustomerDetails { get; set; }
    [DataMember]
    public List<PaymentDetails> PaymentDetails { get; set; }
    /// <summary>
    /// Each BulkOrderDay pairs one DeliveryDate with its OrderDetails list. If OrderDays is absent
    /// from the JSON, the property stays null rather than an empty list.
    /// </summary>
    [DataMember]
    public List<BulkOrderDay> OrderDays { get; set; }
}
[DataContract]
public class SaveBulkOrder_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public string OrderRef { get; set; }
    [DataMember]
    public int TotalDays { get; set; }
}
[DataContract]
public class BulkOrderDay
{
    [DataMember]
    public string DeliveryDate { get; set; }
    [DataMember(IsRequired = false)]
    public string DetailOrderRef { get; set; }
    [DataMember(IsRequired = false)]
    public string NewDetailOrderRef { get; set; }
    [DataMember]
    public List<OrderDetails> OrderDetails { get; set; }
}
#endregion
#region UpdateBulkOrder
[DataContract]
public class UpdateBulkOrder_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember]
    public string LocationKey { get; set; }
    [DataMember]
    public string OrderRef { get; set; }
    [DataMember(IsRequired = false)]
    public string Remarks { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderBy { get; set; }
    [DataMember]
    public CustomerDetails CustomerDetails { get; set; }
    [DataMember]
    public List<BulkOrderDay> OrderDays { get; set; }
    /// <summary>
    /// RescheduleOnly is not required, so an omitted value deserializes as false, the bool default.
    /// </summary>
    [DataMember(IsRequired = false)]
    public bool RescheduleOnly { get; set; }
}

[DataContract]
public class UpdateBulkOrder_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public string OrderRef { get; set; }
    [DataMember]
    public int UpdatedDays { get; set; }
}
#endregion UpdateBulkOrder
#region UpdateCustomerAddress
[DataContract]
public class UpdateCustomerAddress_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember]
    public string AddressKey { get; set; }
    [DataMember]
    public AddressDetails AddressDetails { get; set; }
}
[DataContract]
public class UpdateCustomerAddress_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public string AddressKey { get; set; }
}
#endregion UpdateCustomerAddress

#region TastyGoStatus
[DataContract]
public class TastyGoStatus_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    /// <summary>
    /// DetailOrderRef and Status are required, so a request missing either one fails
    /// deserialization. Status here is a plain string, unlike the Status type used on the response.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string DetailOrderRef { get; set; }
    [DataMember(IsRequired = true)]
    public string Status { get; set; }
}
[DataContract]
public class TastyGoStatus_RS
{
    [DataMember]
    public Status Status { get; set; }
}
#endregion
