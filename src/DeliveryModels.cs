/*
 * Defines the contracts for submitting a delivery order and for reporting its later status
 * changes, plus the Status block that many responses carry. A Delivery_RQ bundles the customer,
 * the address, a bill header, bill lines and a delivery charge. A DeliveryStatus_RQ refers to an
 * order by TenantID and CCMHdrKey and adds optional driver, timing and closing fields. Every
 * amount, quantity and date here travels as a string, so parsing and validation fall to whoever
 * consumes these objects.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class Delivery_RQ
{
    [DataMember] public string AuthKey { get; set; }
    [DataMember] public Customer_Details CustomerDetails { get; set; }
    [DataMember] public Address_Details AddressDetails { get; set; }
    [DataMember] public BillHeader BillHeader { get; set; }
    [DataMember] public List<BillDetails> BillDetails { get; set; }
    [DataMember] public DeliveryDetails DeliveryDetails { get; set; }
}

[DataContract]
public class Delivery_RS
{
    /// <summary>
    /// With no Name on the attribute, the wire element takes the property name with its underscore,
    /// so renaming the property changes the message shape.
    /// </summary>
    [DataMember] public Status _Status { get; set; }
}

[DataContract]
public class Status
{
    /// <summary>
    /// Status is also used by the approval, loyalty and voucher responses, so changing its members
    /// changes all of them.
    /// </summary>
    [DataMember] public string ResultCode { get; set; }
    [DataMember] public string Error { get; set; }
    [DataMember] public string ResultStatus { get; set; }
}

[DataContract]
public class Customer_Details
{
    /// <summary>
    /// IsRequired = false is already the DataMember default, so this marks the member as optional
    /// only for readers; members without it are just as optional to the serializer.
    /// </summary>
    [DataMember(IsRequired = false)] public string CustomerKey { get; set; }
    [DataMember(IsRequired = false)] public string CustomerName { get; set; }
    [DataMember(IsRequired = false)] public string MobileNo { get; set; }
    [DataMember(IsRequired = false)] public string Address { get; set; }
    [DataMember(IsRequired = false)] public string LoyaltyPoint { get; set; }
    [DataMember(IsRequired = false)] public string Code { get; set; }
}

[DataContract]
public class Address_Details
{
    [DataMember(IsRequired = false)] public string AddressKey { get; set; }
    [DataMember] public string Address { get; set; }
    [DataMember] public string Street { get; set; }
    [DataMember] public string Building { get; set; }
    [DataMember] public string Location { get; set; }
    /// <summary>
    /// isDefault is carried as text rather than bool, so its accepted values are whatever the
    /// consumer compares against, and the lowercase name is also the wire name.
    /// </summary>
    [DataMember] public string isDefault { get; set; }
}

[DataContract]
public class BillHeader
{
    [DataMember] public string OpenedBy { get; set; }
    [DataMember] public string BillRemarks { get; set; }
    [DataMember(IsRequired = false)] public string CCMHdrKey { get; set; }
    [DataMember(IsRequired = false)] public string OnlineOrderNo { get; set; }
    [DataMember(IsRequired = false)] public string OrderSouceId { get; set; }
    [DataMember(IsRequired = false)] public string OrderSouceDesc { get; set; }
}

[DataContract]
public class BillDetails
{
    [DataMember] public string LineNumber { get; set; }
    [DataMember] public string ProductBarcode { get; set; }
    [DataMember(IsRequired = false)] public string ModifierDescKey { get; set; }
    [DataMember] public string ModifierCaption { get; set; }
    /// <summary>
    /// Prices, discounts, quantity, amount and VAT are all strings on the line, so a malformed
    /// number passes deserialization and only fails where it is parsed.
    /// </summary>
    [DataMember] public string SellingPrice { get; set; }
    [DataMember] public string ItemDiscAmount { get; set; }
    [DataMember] public string BillDiscAmount { get; set; }
    [DataMember] public string Quantity { get; set; }
    [DataMember] public string Amount { get; set; }
    [DataMember] public string isModifier { get; set; }
    [DataMember] public string ModifierBarcode { get; set; }
    [DataMember] public string VATAmount { get; set; }
    [DataMember] public string VAT { get; set; }
}

[DataContract]
public class DeliveryDetails
{
    [DataMember] public string DeliveryCharge { get; set; }
}

[DataContract]
public class DeliveryStatus_RQ
{
    [DataMember] public string TenantID { get; set; }
    [DataMember] public string CCMHdrKey { get; set; }
    [DataMember] public string OrderStatus { get; set; }
    /// <summary>
    /// These optional fields are strings, so an omitted value arrives as null rather than an empty
    /// string.
    /// </summary>
    [DataMember(IsRequired = false)] public string DriverName { get; set; }
    [DataMember(IsRequired = false)] public string DeliveryStartDateTime { get; set; }
    [DataMember(IsRequired = false)] public string DeliveryEndDateTime { get; set; }
    [DataMember(IsRequired = false)] public string ClosedBy { get; set; }
    [DataMember(IsRequired = false)] public string BillEndDateTime { get; set; }
}

[DataContract]
public class DeliveryStatus_RS
{
    [DataMember] public Status _Status { get; set; }
}
