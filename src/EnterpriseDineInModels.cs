/*
 * Defines the serializable dine-in bill and its lines, which DineInBillMapper fills from query
 * rows. Text fields stay strings, with DateTime columns already rendered by the mapper as
 * round-trip text, while money and quantities are decimals. A bill owns its list of detail lines.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public sealed class EnterpriseDineInBill
{
    /// <summary>
    /// DineInBillMapper adds lines straight into Details and relies on this empty list.
    /// Deserialization bypasses the constructor, so a received bill may have Details set to null.
    /// </summary>
    public EnterpriseDineInBill()
    {
        Details = new List<EnterpriseDineInBillDetail>();
    }

    [DataMember]
    public string HdrKey { get; set; }

    [DataMember]
    public string TableIndex { get; set; }

    [DataMember]
    public string TableDescription { get; set; }

    [DataMember]
    public string SectionId { get; set; }

    /// <summary>
    /// PreBill is copied as the source text and is not converted to a bool.
    /// </summary>
    [DataMember]
    public string PreBill { get; set; }

    [DataMember]
    public string BillNo { get; set; }

    [DataMember]
    public string BillSerialNo { get; set; }

    [DataMember]
    public string OpenedBy { get; set; }

    [DataMember]
    public string BillStartDateTime { get; set; }

    [DataMember]
    public decimal BillAmount { get; set; }

    [DataMember]
    public decimal BillPaidAmount { get; set; }

    [DataMember]
    public string BillRemarks { get; set; }

    [DataMember]
    public List<EnterpriseDineInBillDetail> Details { get; set; }
}

[DataContract]
public sealed class EnterpriseDineInBillDetail
{
    [DataMember]
    public string DetailRowId { get; set; }

    [DataMember]
    public string ProdKey { get; set; }

    [DataMember]
    public string ProductName { get; set; }

    [DataMember]
    public string ModifierCaption { get; set; }

    [DataMember]
    public decimal Quantity { get; set; }

    [DataMember]
    public string Uom { get; set; }

    [DataMember]
    public decimal SellingPrice { get; set; }

    [DataMember]
    public decimal ItemDiscount { get; set; }

    [DataMember]
    public decimal BillDiscount { get; set; }

    [DataMember]
    public decimal VatAmount { get; set; }

    [DataMember]
    public decimal Amount { get; set; }

    /// <summary>
    /// IsVoid is passed through as the source text, so a voided line still counts in Details unless
    /// a consumer checks this value.
    /// </summary>
    [DataMember]
    public string IsVoid { get; set; }
}
