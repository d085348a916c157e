/*
 * Defines the request and response for adjusting a customer's loyalty points on an order. Earned
 * and redeemed points are decimals, cancellation is flagged by the integer IsCancel, and the
 * response returns the customer details.
 */
using System.Runtime.Serialization;

[DataContract]
public class LoyaltyPoint_RQ
{
    [DataMember] public Customer_Details CustomerDetails { get; set; }
    /// <summary>
    /// OrderKey is nullable, so a request may omit the order key entirely.
    /// </summary>
    [DataMember] public int? OrderKey { get; set; }
    [DataMember] public int OrderType { get; set; }
    [DataMember] public string TransHdrKey { get; set; }
    [DataMember] public int IsCancel { get; set; }
    [DataMember] public decimal RedeemPoints { get; set; }
    [DataMember] public decimal EarnedPoints { get; set; }
    [DataMember] public int CustKey { get; set; }
    [DataMember] public decimal BillAmount { get; set; }
}

[DataContract]
public class LoyaltyPoint_RS
{
    [DataMember] public Status _Status { get; set; }
    [DataMember] public Customer_Details CustomerDetails { get; set; }
}
