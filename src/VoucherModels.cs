/*
 * Defines the voucher contracts: a check service that takes and returns a string, inserting,
 * retrieving and updating a voucher by serial number, and fetching or inserting BF gift vouchers
 * for a TransHdrId. Each response carries the shared Status block. The BF fetch returns a list
 * while the BF insert returns a single record. Amounts and dates travel as strings, which leaves
 * their formats to the callers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class CheckService_RQ
{
    [DataMember]
    public string InputString { get; set; }
}

[DataContract]
public class CheckService_RS
{
    [DataMember]
    public string OutputString { get; set; }
}

[DataContract]
public class InsertVoucher_RQ
{
    [DataMember]
    public string BillSerialNo { get; set; }

    [DataMember]
    public string VoucherSerialNo { get; set; }

    [DataMember]
    public string Amount { get; set; }

    [DataMember]
    public string CreatedDate { get; set; }

    [DataMember]
    public string ValidDate { get; set; }

    [DataMember]
    public string TransHdrId { get; set; }

    /// <summary>
    /// GVTypeKey is the only integer in the request, so leaving it out of a message yields 0 after
    /// deserialization.
    /// </summary>
    [DataMember]
    public int GVTypeKey { get; set; }
}

[DataContract]
public class InsertVoucher_RS
{
    [DataMember]
    public Status _Status { get; set; }
}

[DataContract]
public class FetchGiftVoucherBF_RQ
{
    [DataMember]
    public string TransHdrId { get; set; }
}

[DataContract]
public class FetchGiftVoucherBF_RS
{
    [DataMember]
    public Status _Status { get; set; }

    /// <summary>
    /// A response with no vouchers set leaves this list null rather than empty, because nothing
    /// here initialises it.
    /// </summary>
    [DataMember]
    public List<VoucherBFDetails> _VoucherDetails { get; set; }
}

[DataContract]
public class InsertGiftVoucherBF_RQ
{
    [DataMember]
    public string TransHdrId { get; set; }
}

[DataContract]
public class InsertGiftVoucherBF_RS
{
    [DataMember]
    public Status _Status { get; set; }

    [DataMember]
    public VoucherBFDetails _VoucherDetails { get; set; }
}

[DataContract]
public class RetriveVoucher_RQ
{
    [DataMember]
    public string VoucherSerialNo { get; set; }
}

[DataContract]
public class RetriveVoucher_RS
{
    [DataMember]
    public Status _Status { get; set; }

    [DataMember]
    public VoucherDetails _VoucherDetails { get; set; }
}

[DataContract]
public class VoucherDetails
{
    [DataMember]
    public string VoucherSerialNo { get; set; }

    [DataMember]
    public string Amount { get; set; }

    [DataMember]
    public string CreatedDate { get; set; }

    [DataMember]
    public string ValidDate { get; set; }

    /// <summary>
    /// UsedDate exists only on VoucherDetails, while VoucherBFDetails uses GVSerialNo and
    /// IssuedDate instead, so the two types are not interchangeable.
    /// </summary>
    [DataMember]
    public string UsedDate { get; set; }
}

[DataContract]
public class VoucherBFDetails
{
    [DataMember]
    public string GVSerialNo { get; set; }

    [DataMember]
    public string Amount { get; set; }

    [DataMember]
    public string ValidDate { get; set; }

    [DataMember]
    public string IssuedDate { get; set; }
}

[DataContract]
public class UpdateUserVoucher_RQ
{
    [DataMember]
    public string VoucherSerialNo { get; set; }
}

[DataContract]
public class UpdateUserVoucher_RS
{
    [DataMember]
    public Status _Status { get; set; }
}
