/*
 * Defines the request and response for reading an approval's current state, a per-line decision
 * record, and an internal ApprovalStatusResult that holds the same data as the response except
 * Status and Message. The request names the approval by both ApprovalId and RequestId, alongside
 * the caller's AuthKey and ApproverEmail.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class GetApprovalRequestStatus_RQ
{
    [DataMember] public string AuthKey { get; set; }
    [DataMember] public string ApproverEmail { get; set; }
    [DataMember] public int ApprovalId { get; set; }
    [DataMember] public string RequestId { get; set; }
}

[DataContract]
public class GetApprovalRequestStatus_RS
{
    /// <summary>
    /// Lines starts empty for responses built in code, but DataContractSerializer does not run this
    /// constructor when deserializing, so a received message without Lines leaves it null.
    /// </summary>
    public GetApprovalRequestStatus_RS()
    {
        Lines = new List<ApprovalStatusLine>();
    }

    [DataMember] public Status Status { get; set; }
    [DataMember] public string Message { get; set; }
    [DataMember] public int ApprovalId { get; set; }
    [DataMember] public string RequestId { get; set; }
    [DataMember] public string RequestType { get; set; }
    [DataMember] public string ActionScope { get; set; }
    [DataMember] public string ApprovalStatus { get; set; }
    [DataMember] public string CompanyPrefix { get; set; }
    [DataMember] public List<ApprovalStatusLine> Lines { get; set; }
}

[DataContract]
public class ApprovalStatusLine
{
    [DataMember] public int DetailId { get; set; }
    [DataMember] public string SourceLineId { get; set; }
    [DataMember] public string DecisionStatus { get; set; }
    [DataMember] public string DecisionReason { get; set; }
}

public sealed class ApprovalStatusResult
{
    /// <summary>
    /// The same empty start lets code that fills the result add lines without a null check.
    /// </summary>
    public ApprovalStatusResult()
    {
        Lines = new List<ApprovalStatusLine>();
    }

    public int ApprovalId { get; set; }
    public string RequestId { get; set; }
    public string RequestType { get; set; }
    public string ActionScope { get; set; }
    public string ApprovalStatus { get; set; }
    public string CompanyPrefix { get; set; }
    public List<ApprovalStatusLine> Lines { get; set; }
}
