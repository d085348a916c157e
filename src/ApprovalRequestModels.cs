/*
 * Defines the wire shapes for creating an approval request and the internal records used while
 * storing it. A request carries the caller's AuthKey, the approver addresses, the request
 * identity, a total and a list of lines. The response echoes the stored ApprovalId, RequestId,
 * status and company prefix, and reports whether the request was a duplicate and how many
 * notifications went out. ApprovalStoreResult and ApprovalStoredLine hold what a store step
 * reports back, and ApprovalApproverIdentity pairs an approver email with a user id and company
 * prefix. These three types carry no contract attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class CreateApprovalRequest_RQ
{
    [DataMember] public string AuthKey { get; set; }
    [DataMember] public string ApproverEmail { get; set; }
    /// <summary>
    /// Both a single ApproverEmail and a list are carried, and these types set no rule for which
    /// one applies when both are filled.
    /// </summary>
    [DataMember] public List<string> ApproverEmails { get; set; }
    [DataMember] public string RequestId { get; set; }
    [DataMember] public string RequestType { get; set; }
    [DataMember] public string ActionScope { get; set; }
    [DataMember] public string SourceDocumentId { get; set; }
    [DataMember] public string BranchName { get; set; }
    [DataMember] public string RequestedBy { get; set; }
    /// <summary>
    /// TotalAmount is a decimal supplied by the caller, and nothing here checks it against the sum
    /// of the line amounts.
    /// </summary>
    [DataMember] public decimal TotalAmount { get; set; }
    [DataMember] public string ReasonText { get; set; }
    [DataMember] public List<CreateApprovalLine_RQ> Lines { get; set; }
}

public sealed class ApprovalApproverIdentity
{
    public string Email { get; set; }
    public Guid UserId { get; set; }
    public string CompanyPrefix { get; set; }
}

[DataContract]
public class CreateApprovalLine_RQ
{
    [DataMember] public string SourceLineId { get; set; }
    [DataMember] public int ProductKey { get; set; }
    [DataMember] public string ProductName { get; set; }
    [DataMember] public string Barcode { get; set; }
    [DataMember] public decimal Quantity { get; set; }
    [DataMember] public decimal UnitPrice { get; set; }
    [DataMember] public decimal ActionAmount { get; set; }
    [DataMember] public decimal DiscountAmount { get; set; }
}

[DataContract]
public class CreateApprovalRequest_RS
{
    [DataMember] public Status Status { get; set; }
    [DataMember] public string Message { get; set; }
    [DataMember] public int ApprovalId { get; set; }
    [DataMember] public string RequestId { get; set; }
    [DataMember] public string ApprovalStatus { get; set; }
    [DataMember] public string CompanyPrefix { get; set; }
    [DataMember] public bool IsDuplicate { get; set; }
    [DataMember] public int NotificationsSent { get; set; }
}

public sealed class ApprovalStoreResult
{
    /// <summary>
    /// StoredLines starts as an empty list so a store step can add lines without a null check,
    /// though the public setter can still replace it with null.
    /// </summary>
    public ApprovalStoreResult()
    {
        StoredLines = new List<ApprovalStoredLine>();
    }

    public int ApprovalId { get; set; }
    public string CompanyPrefix { get; set; }
    public string ApprovalStatus { get; set; }
    public bool IsDuplicate { get; set; }
    public List<ApprovalStoredLine> StoredLines { get; set; }
}

public sealed class ApprovalStoredLine
{
    public int DetailId { get; set; }
    public string SourceLineId { get; set; }
    public string ProductName { get; set; }
    public decimal ActionAmount { get; set; }
}
