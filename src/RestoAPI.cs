/*
 * Defines the request and response contracts for ordering, loyalty, stock, customer and menu
 * operations. DataContractSerializer or DataContractJsonSerializer maps each class to and from XML
 * or JSON. Most operations pair an _RQ class, which carries AuthKey plus lookup keys, with an _RS
 * class whose Status sits beside the returned data. The same key names recur across types, such as
 * LocationKey, MainGroupKey and CustomerKey, so values from one response fit the matching request
 * property. The classes hold no logic and share no state, and in classes marked [DataContract]
 * only members with [DataMember] are read or written.
 */
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using TelsaNo.DineIn;

/// <summary>
/// One whole order: header fields, then line items, the customer, payments and other entries as
/// nested contracts. IsRequired = false is the serializer default, so those members act like plain
/// [DataMember] ones. A missing member leaves strings and lists null and numbers 0, so a body
/// without OrderDetails arrives with OrderDetails null, not as an empty list.
/// </summary>
[DataContract]
public class OnlineOrder_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderKey { get; set; }
    [DataMember]
    public string Remarks { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderBy { get; set; }
    /// <summary>
    /// DeliveryDate stays text with no parsing here, so its format is whatever the sender writes.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string DeliveryDate { get; set; }
    /// <summary>
    /// An absent LoyaltyPoints reads as 0, the same as an explicit 0, so once the request is
    /// deserialized the two cannot be told apart.
    /// </summary>
    [DataMember(IsRequired = false)]
    public decimal LoyaltyPoints { get; set; }
    [DataMember(IsRequired = false)]
    public decimal BillDiscAmount { get; set; }
    [DataMember(IsRequired = false)]
    public List<OrderDetails> OrderDetails { get; set; }
    [DataMember(IsRequired = false)]
    public CustomerDetails CustomerDetails { get; set; }
    [DataMember(IsRequired = false)]
    public List<PaymentDetails> PaymentDetails { get; set; }
    [DataMember(IsRequired = false)]
    public List<OtherDetails> OtherDetails { get; set; }
 }

/// <summary>
/// No Order is set on any member, so the serializer writes them alphabetically: BillSerialNo,
/// Status, then TotalEarnedPoints. EmitDefaultValue keeps its default, so null values are still
/// written. TotalEarnedPoints is text here, while the loyalty responses carry points as decimal.
/// </summary>
[DataContract]
public class OnlineOrder_RS
{
    [DataMember]
    public Status Status { get; set; }
    // Response
    [DataMember]
    public string BillSerialNo { get; set; }
    [DataMember]
    public string TotalEarnedPoints { get; set; }
}

#region OnlineOrder
/// <summary>
/// One order line. Price, Quantity, DiscAmount and Amount are independent decimals and nothing here
/// derives Amount. A line with Price 5, Quantity 2 and DiscAmount 1 holds whatever Amount the
/// sender set, 9 or otherwise.
/// </summary>
[DataContract]
public class OrderDetails
{
    [DataMember(IsRequired = false)]
    public int SerialNo { get; set; }
    [DataMember(IsRequired = false)]
    public string ProductBarcode { get; set; }
    [DataMember]
    public decimal Price { get; set; }
    [DataMember]
    public decimal Quantity { get; set; }
    [DataMember]
    public decimal DiscAmount { get; set; }
    [DataMember]
    public decimal Amount { get; set; }
    [DataMember(IsRequired = false)]
    public string Remarks { get; set; }
}
/// <summary>
/// Holds a single AddressDetails, while Customer holds a list. CreateCustomer_RQ uses this shape,
/// and CreateCustomer_RS answers with one CustomerKey and one AddressKey.
/// </summary>
[DataContract]
public class CustomerDetails
{
    [DataMember(IsRequired = false)]
    public string CustomerKey { get; set; }
    [DataMember(IsRequired = false)]
    public string FirstName { get; set; }
    [DataMember(IsRequired = false)]
    public string LastName { get; set; }
    [DataMember(IsRequired = false)]
    public string Gender { get; set; }
    [DataMember(IsRequired = false)]
    public string MobileNo { get; set; }
    [DataMember]
    public string LandLine { get; set; }
    [DataMember(IsRequired = false)]
    public AddressDetails AddressDetails { get; set; }
}
/// <summary>
/// Used singly in CustomerDetails and as list items in Customer. An absent AddressKey stays null.
/// GPSCoordinate is one string with no parsing into parts.
/// </summary>
[DataContract]
public class AddressDetails
{
    [DataMember(IsRequired = false)]
    public string AddressKey { get; set; }
    [DataMember]
    public string BuildingName { get; set; }
    [DataMember]
    public string FloorNo { get; set; }
    [DataMember]
    public string ApartmentNo { get; set; }
    [DataMember]
    public string StreetName { get; set; }
    [DataMember]
    public string LandMark { get; set; }
    [DataMember]
    public string Area { get; set; }
    [DataMember]
    public string City { get; set; }
    [DataMember]
    public string Country { get; set; }
    [DataMember]
    public string Remarks { get; set; }
    [DataMember]
    public string GPSCoordinate { get; set; }
}
/// <summary>
/// PaymentType and CreditCardType are bare ints with no enum, so the contract does not limit their
/// values. An absent PaymentType deserializes as 0.
/// </summary>
[DataContract]
public class PaymentDetails
{
    [DataMember(IsRequired = false)]
    public int PaymentType { get; set; }
    [DataMember(IsRequired = false)]
    public decimal Amount { get; set; }
    [DataMember]
    public int CreditCardType { get; set; }
    [DataMember]
    public string CreditCardRemarks { get; set; }
}
/// <summary>
/// An order entry kept apart from OrderDetails, identified by an int Key and a Name, with Amount
/// and VATAmount stored separately and never summed here.
/// </summary>
[DataContract]
public class OtherDetails
{
    [DataMember(IsRequired = false)]
    public int Key { get; set; }
    [DataMember(IsRequired = false)]
    public decimal Amount { get; set; }
    [DataMember(IsRequired = false)]
    public decimal VATAmount { get; set; }
    [DataMember]
    public string Name { get; set; }
}
#endregion

#region CheckLoyaltyPoint
/// <summary>
/// Identifies the customer by CustomerKey only, whereas GetLoyaltyPoint_RQ also offers MobileNo.
/// </summary>
[DataContract]
public class CheckLoyaltyPoint_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string CustomerKey { get; set; }
}
/// <summary>
/// Same two totals as GetLoyaltyPoint_RS: EarnedPoint and EarnedAmount are separate decimals, with
/// no conversion between them in this code.
/// </summary>
[DataContract]
public class CheckLoyaltyPoint_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public decimal EarnedPoint { get; set; }
    [DataMember]
    public decimal EarnedAmount { get; set; }
}

/// <summary>
/// Returns one decimal Multiplier beside Status. An unset Multiplier is written as 0.
/// </summary>
[DataContract]
public class GetMultiplier_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public decimal Multiplier { get; set; }
}
#endregion

#region CheckLoyaltyHistory
[DataContract]
public class CheckLoyaltyHistory_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string CustomerKey { get; set; }
}
/// <summary>
/// The totals of CheckLoyaltyPoint_RS plus a LoyaltyHistory list, using the same entry type as
/// GetLoyaltyHistory_RS.
/// </summary>
[DataContract]
public class CheckLoyaltyHistory_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public decimal EarnedPoint { get; set; }
    [DataMember]
    public decimal EarnedAmount { get; set; }
    [DataMember]
    public List<LoyaltyHistory> LoyaltyHistory { get; set; }
}
/// <summary>
/// Type and Date are plain strings and Point is decimal. Entries keep the order in which the list
/// was filled, since nothing here sorts them.
/// </summary>
[DataContract]
public class LoyaltyHistory
{
    [DataMember]
    public string Type { get; set; }
    [DataMember]
    public decimal Point { get; set; }
    [DataMember]
    public string Date { get; set; }
}
#endregion

#region GetLoyaltyPoint
/// <summary>
/// CustomerKey and MobileNo are both optional, so a request may carry either one, both or neither;
/// this contract does not choose between them.
/// </summary>
[DataContract]
public class GetLoyaltyPoint_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string CustomerKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MobileNo { get; set; }
}
[DataContract]
public class GetLoyaltyPoint_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public decimal EarnedPoint { get; set; }
    [DataMember]
    public decimal EarnedAmount { get; set; }
}
#endregion

#region GetLoyaltyHistory
[DataContract]
public class GetLoyaltyHistory_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string CustomerKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MobileNo { get; set; }
}
[DataContract]
public class GetLoyaltyHistory_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public decimal EarnedPoint { get; set; }
    [DataMember]
    public decimal EarnedAmount { get; set; }
    [DataMember]
    public List<LoyaltyHistory> LoyaltyHistory { get; set; }
}
#endregion

#region Convert Loyalty Point
/// <summary>
/// The only request with every member IsRequired = true. Deserializing a body that lacks any of the
/// five members throws SerializationException instead of leaving a default. Only presence is
/// checked, so an explicit LoyaltyPoint of 0 still passes.
/// </summary>
[DataContract]
public class ConvertLoyaltyPoint_RQ
{
    [DataMember(IsRequired = true)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = true)]
    public string CustomerKey { get; set; }
    [DataMember(IsRequired = true)]
    public decimal LoyaltyPoint { get; set; }
    [DataMember(IsRequired = true)]
    public decimal LoyaltyAmt { get; set; }
    [DataMember(IsRequired = true)]
    public string DiscountCode { get; set; }
}
/// <summary>
/// Carries only Status. IsRequired makes a response without it fail when a client deserializes it
/// with this same contract.
/// </summary>
[DataContract]
public class ConvertLoyaltyPoint_RS
{
    [DataMember(IsRequired = true)]
    public Status Status { get; set; }
}
#endregion

#region CancelOrder
/// <summary>
/// Carries the order to cancel by OrderKey, with Remarks.
/// </summary>
[DataContract]
public class CancelOrder_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderKey { get; set; }
    [DataMember]
    public string Remarks { get; set; }
    /// <summary>
    /// Id through Note carry no [DataMember], so in this [DataContract] class the data contract
    /// serializers neither read nor write them. They hold values only when set in code.
    /// </summary>
    public string Id { get; set; }
    public string ExternalReferenceId { get; set; }
    public string AcceptedAt { get; set; }
    public string Reason { get; set; }
    public string Note { get; set; }
}
/// <summary>
/// Same BillSerialNo and Status as OnlineOrder_RS, without TotalEarnedPoints.
/// </summary>
public class CancelOrder_RS
{
    [DataMember]
    public Status Status { get; set; }
    // Response
    [DataMember]
    public string BillSerialNo { get; set; }
}
#endregion

#region CheckStock
/// <summary>
/// LocationKey and Barcode are both optional strings. This contract leaves open how absent values
/// narrow the result.
/// </summary>
[DataContract]
public class CheckStock_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string Barcode { get; set; }
}
/// <summary>
/// Stock comes back two levels deep: one StockDetails per location name, each with its own
/// ProductDetails list. The same barcode can therefore appear under several locations.
/// </summary>
[DataContract]
public class CheckStock_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<StockDetails> StockDetails { get; set; }
}
[DataContract]
public class StockDetails
{
    [DataMember]
    public string LocationName { get; set; }
    [DataMember]
    public List<ProductDetails> ProductDetails { get; set; }
}
/// <summary>
/// OnHandQty is decimal, so fractional quantities such as 2.5 are representable.
/// </summary>
[DataContract]
public class ProductDetails
{
    [DataMember]
    public string Barcode { get; set; }
    [DataMember]
    public decimal OnHandQty { get; set; }
}
#endregion

#region CreateCustomer
/// <summary>
/// Reuses CustomerDetails from the order contract, including its single optional AddressDetails.
/// </summary>
[DataContract]
public class CreateCustomer_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public CustomerDetails CustomerDetails { get; set; }
}
/// <summary>
/// Returns one CustomerKey and one AddressKey, matching the single address the request can carry.
/// </summary>
[DataContract]
public class CreateCustomer_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public string CustomerKey { get; set; }
    [DataMember]
    public string AddressKey { get; set; }
}
#endregion

#region Location
/// <summary>
/// Carries only AuthKey; there is nothing to filter by.
/// </summary>
[DataContract]
public class Location_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
}
[DataContract]
public class Location_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<Location> Location { get; set; }
}
/// <summary>
/// ServiceURL is a plain string and is not validated as a URI here.
/// </summary>
[DataContract]
public class Location
{
    [DataMember]
    public string LocationName { get; set; }
    [DataMember]
    public string LocationKey { get; set; }
    [DataMember]
    public string ServiceURL { get; set; }
}
#endregion

#region Customer
/// <summary>
/// Looks a customer up by MobileNo together with LocationKey.
/// </summary>
[DataContract]
public class Customer_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MobileNo { get; set; }
}
/// <summary>
/// The CustomerDetails property is typed Customer, not CustomerDetails. The key is CustomerDetails
/// while the value holds an address list.
/// </summary>
[DataContract]
public class Customer_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public Customer CustomerDetails { get; set; }
}
[DataContract]
public class Customer
{
    [DataMember(IsRequired = false)]
    public string CustomerKey { get; set; }
    [DataMember(IsRequired = false)]
    public string FirstName { get; set; }
    [DataMember(IsRequired = false)]
    public string LastName { get; set; }
    [DataMember(IsRequired = false)]
    public string Gender { get; set; }
    [DataMember(IsRequired = false)]
    public string MobileNo { get; set; }
    [DataMember]
    public string LandLine { get; set; }
    [DataMember(IsRequired = false)]
    public List<AddressDetails> AddressDetails { get; set; }
}
#endregion

#region MainGroup
/// <summary>
/// The flat lookups narrow level by level: this request adds LocationKey, SubGroup_RQ adds
/// MainGroupKey, and SubSegment_RQ adds SubGroupKey as well.
/// </summary>
[DataContract]
public class MainGroup_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
}
[DataContract]
public class MainGroup_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<MainGroup> MainGroup { get; set; }
}
/// <summary>
/// A name and key pair; the serializer writes MainGroupKey before MainGroupName despite the
/// declaration order.
/// </summary>
[DataContract]
public class MainGroup
{
    [DataMember]
    public string MainGroupName { get; set; }
    [DataMember]
    public string MainGroupKey { get; set; }
}
#endregion

#region SubGroup
[DataContract]
public class SubGroup_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MainGroupKey { get; set; }
}
[DataContract]
public class SubGroup_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<SubGroup> SubGroup { get; set; }
}
/// <summary>
/// Same name and key pair pattern as MainGroup, one level down.
/// </summary>
[DataContract]
public class SubGroup
{
    [DataMember]
    public string SubGroupName { get; set; }
    [DataMember]
    public string SubGroupKey { get; set; }
}
#endregion

#region SubSegment
[DataContract]
public class SubSegment_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MainGroupKey { get; set; }
    [DataMember(IsRequired = false)]
    public string SubGroupKey { get; set; }
}
[DataContract]
public class SubSegment_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<SubSegment> SubSegment { get; set; }
}
/// <summary>
/// Same name and key pair pattern as SubGroup, one level down.
/// </summary>
[DataContract]
public class SubSegment
{
    [DataMember]
    public string SubSegmentName { get; set; }
    [DataMember]
    public string SubSegmentKey { get; set; }
}
#endregion

#region MenuHierarchy
/// <summary>
/// Asks for the whole menu tree in one call, with only AuthKey and no location.
/// </summary>
[DataContract]
public class MenuHierarchy_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
}
/// <summary>
/// Nests three levels, MenuMainGroup to MenuSubGroup to MenuSubSegment. These are separate classes
/// from the flat MainGroup, SubGroup and SubSegment, but carry the same key and name strings plus
/// the child list.
/// </summary>
[DataContract]
public class MenuHierarchy_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<MenuMainGroup> MainGroups { get; set; }
}
[DataContract]
public class MenuMainGroup
{
    [DataMember]
    public string MainGroupKey { get; set; }
    [DataMember]
    public string MainGroupName { get; set; }
    [DataMember]
    public List<MenuSubGroup> SubGroups { get; set; }
}
[DataContract]
public class MenuSubGroup
{
    [DataMember]
    public string SubGroupKey { get; set; }
    [DataMember]
    public string SubGroupName { get; set; }
    [DataMember]
    public List<MenuSubSegment> SubSegments { get; set; }
}
[DataContract]
public class MenuSubSegment
{
    [DataMember]
    public string SubSegmentKey { get; set; }
    [DataMember]
    public string SubSegmentName { get; set; }
}
#endregion

#region Product
/// <summary>
/// Every filter is optional: location, the three group keys and Barcode.
/// </summary>
[DataContract]
public class Product_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MainGroupKey { get; set; }
    [DataMember(IsRequired = false)]
    public string SubGroupKey { get; set; }
    [DataMember(IsRequired = false)]
    public string SubSegmentKey { get; set; }
    [DataMember(IsRequired = false)]
    public string Barcode { get; set; }
}
[DataContract]
public class Product_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public List<ItemDetails> ItemDetails { get; set; }
}
/// <summary>
/// Groups Products under a LocationName, the same pattern StockDetails uses for ProductDetails.
/// </summary>
[DataContract]
public class ItemDetails
{
    [DataMember]
    public string LocationName { get; set; }
    [DataMember]
    public List<Products> Products { get; set; }
}
/// <summary>
/// Each product repeats its main group, subgroup and subsegment keys and names, so a flat product
/// list can be regrouped without calling MenuHierarchy. Price and OnHandQty are decimal; ImageURL
/// and Note are plain strings.
/// </summary>
[DataContract]
public class Products
{
    [DataMember]
    public string MainGroupKey { get; set; }
    [DataMember]
    public string MainGroupName { get; set; }
    [DataMember]
    public string SubGroupKey { get; set; }
    [DataMember]
    public string SubGroupName { get; set; }
    [DataMember]
    public string SubSegmentKey { get; set; }
    [DataMember]
    public string SubSegmentName { get; set; }
    [DataMember]
    public string ProductName { get; set; }
    [DataMember]
    public string ProductCode { get; set; }
    [DataMember]
    public decimal Price { get; set; }
    [DataMember]
    public string Barcode { get; set; }
    [DataMember]
    public decimal OnHandQty { get; set; }
    [DataMember]
    public string ImageURL { get; set; }
    [DataMember]
    public string Note { get; set; }
}
#endregion

#region OrderStatus
[DataContract]
public class OrderStatus_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderKey { get; set; }
}
/// <summary>
/// The OrderStatus property has the same name as its type and comes back beside Status.
/// </summary>
[DataContract]
public class OrderStatus_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public OrderStatus OrderStatus { get; set; }
}
#endregion

#region  OMSOrderStatus
/// <summary>
/// Looks an order up by MobileNumber and OrderKey. Note the name MobileNumber, whereas the other
/// requests use MobileNo.
/// </summary>
[DataContract]
public class OMSOrderStatus_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string MobileNumber { get; set; }
    [DataMember(IsRequired = false)]
    public string OrderKey { get; set; }
}
/// <summary>
/// Returns the order state as a plain string, unlike OrderStatus_RS, which returns an OrderStatus
/// object.
/// </summary>
[DataContract]
public class OMSOrderStatus_RS
{
    [DataMember]
    public Status Status { get; set; }
    [DataMember]
    public string OrderStatus { get; set; }
}
#endregion

#region  PIN Recharge
/// <summary>
/// Carries StaffName and a PINProductDetails list, both optional; an absent list deserializes as
/// null.
/// </summary>
[DataContract]
public class PINRecharge_RQ
{
    [DataMember(IsRequired = false)]
    public string AuthKey { get; set; }
    [DataMember(IsRequired = false)]
    public string LocationKey { get; set; }
    [DataMember(IsRequired = false)]
    public string StaffName { get; set; }
    [DataMember(IsRequired = false)]
    public List<PINProductDetails> PINProductDetails { get; set; }
}
#endregion
