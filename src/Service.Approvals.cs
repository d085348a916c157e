/*
 * Stores approval requests, checks licences, registers terminals, sells PINs, looks up waivers and
 * checks turnstile tickets against the online database. Each public operation hands Answer its
 * body and a builder for a response that carries only a status. CreateApprovalRequest resolves
 * approver emails through ResolveApprovers and then stores the approval, its approvers and its
 * lines through StoreApproval inside one transaction. Device notifications are pushed only after
 * that commit. GetApprovalRequestStatus reads an approval back only for an approver listed on it.
 * The other operations each open their own connection, and only PINRecharge wraps its updates in a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn;

/// <summary>
/// Approvals, licences, terminal details, PIN sales, waivers and the turnstile.
/// </summary>
public partial class Service
{
    #region Approvals
    /// <summary>The approvers found in the approver table, in the order asked.</summary>
    private static List<ApprovalApproverIdentity> ResolveApprovers(IDbConnection db, IEnumerable<string> emails)
    {
        // Runs one case-insensitive lookup per email and drops emails that match no approver row,
        // so the list can be shorter than the input or even empty. A repeated email gives a
        // repeated approver. Example: three emails where the second is unknown give a two-item
        // list holding the first and the third.
        return emails.Select(email => db.QueryFirstOrDefault<ApprovalApproverIdentity>(
                "SELECT email, user_id, company_prefix FROM approver WHERE lower(email) = lower(@email)", new { email }))
            .Where(approver => approver != null).ToList();
    }

    /// <summary>
    /// Stores the approval with its approvers and lines, or answers the one already stored under
    /// the same RequestId.
    /// </summary>
    private static ApprovalStoreResult StoreApproval(IDbConnection db, CreateApprovalRequest_RQ request, List<ApprovalApproverIdentity> approvers)
    {
        // A repeated RequestId returns the stored row, with IsDuplicate set by the literal true
        // column. Nothing new is written in that case, so approvers and lines sent with the
        // repeated request are ignored.
        ApprovalStoreResult stored = db.QueryFirstOrDefault<ApprovalStoreResult>(
            "SELECT approval_id, company_prefix, approval_status, true AS is_duplicate FROM approval WHERE request_id = @RequestId", request);
        if (stored != null)
            return stored;

        // approvers[0] needs at least one approver, which CreateApprovalRequest ensures by
        // refusing an empty list. The first resolved approver's company prefix becomes the
        // approval's prefix even when the others carry different prefixes. A new approval always
        // starts as Pending.
        stored = new ApprovalStoreResult { CompanyPrefix = approvers[0].CompanyPrefix, ApprovalStatus = "Pending" };
        // The request's properties supply @RequestId through @ReasonText by name. CompanyPrefix
        // and ApprovalStatus are added because they are computed here and not sent by the client.
        var values = new DynamicParameters(request);
        values.AddDynamicParams(new { stored.CompanyPrefix, stored.ApprovalStatus });
        // RETURNING approval_id gives the new key in the same round trip. It must be read before
        // the approver and line inserts, because both store it.
        stored.ApprovalId = db.ExecuteScalar<int>(
            "INSERT INTO approval (request_id, request_type, action_scope, source_document_id, branch_name, requested_by, total_amount, " +
            "reason_text, approval_status, company_prefix) VALUES (@RequestId, @RequestType, @ActionScope, @SourceDocumentId, @BranchName, " +
            "@RequestedBy, @TotalAmount, @ReasonText, @ApprovalStatus, @CompanyPrefix) RETURNING approval_id", values);
        // Dapper runs this insert once for each element of the sequence, giving one
        // approval_approver row per resolved approver. The statement lists no columns, so the
        // values must follow the table's own column order: approval id, email, user id.
        db.Execute("INSERT INTO approval_approver VALUES (@approval, @Email, @UserId)",
            approvers.Select(approver => new { approval = stored.ApprovalId, approver.Email, approver.UserId }));
        // A null Lines list is treated as empty, so an approval with no lines is stored as well.
        foreach (CreateApprovalLine_RQ line in request.Lines ?? new List<CreateApprovalLine_RQ>())
        {
            // Each line gets its own parameter set so that the Approval key can sit beside the
            // line's own property names.
            var lineValues = new DynamicParameters(line);
            lineValues.Add("Approval", stored.ApprovalId);
            // StoredLines echoes each line with its new detail_id, so the caller can match source
            // lines to stored rows. This loop runs only for a new approval and never for a
            // duplicate.
            stored.StoredLines.Add(new ApprovalStoredLine
            {
                DetailId = db.ExecuteScalar<int>(
                    "INSERT INTO approval_line (approval_id, source_line_id, product_key, product_name, barcode, quantity, unit_price, " +
                    "action_amount, discount_amount) VALUES (@Approval, @SourceLineId, @ProductKey, @ProductName, @Barcode, @Quantity, " +
                    "@UnitPrice, @ActionAmount, @DiscountAmount) RETURNING detail_id", lineValues),
                SourceLineId = line.SourceLineId,
                ProductName = line.ProductName,
                ActionAmount = line.ActionAmount
            });
        }
        return stored;
    }

    /// <summary>
    /// Creates an approval request, or returns the one already stored for the RequestId, and
    /// notifies the resolved approvers when the request is new.
    /// </summary>
    public CreateApprovalRequest_RS CreateApprovalRequest(CreateApprovalRequest_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            Required(request.RequestId, "RequestId");
            // ApproverEmails takes precedence and its blank entries are dropped. Only when no
            // entry remains is the single ApproverEmail required. Example: a list holding only an
            // empty string and a blank string falls back to ApproverEmail.
            var emails = (request.ApproverEmails ?? new List<string>()).Where(email => !string.IsNullOrWhiteSpace(email)).ToList();
            if (emails.Count == 0)
                emails.Add(Required(request.ApproverEmail, "ApproverEmail"));

            using (var db = OnlineDatabase.Open())
            {
                var approvers = ResolveApprovers(db, emails);
                // ResolveApprovers skips unknown emails silently. Only when none of them resolves
                // is the request refused, and that happens before anything is written.
                if (approvers.Count == 0)
                    throw NotFound("No approver found.");

                ApprovalStoreResult stored;
                // StoreApproval runs between BeginTransaction and Commit. If it throws, the
                // transaction is disposed without being committed.
                using (var transaction = db.BeginTransaction())
                {
                    stored = StoreApproval(db, request, approvers);
                    transaction.Commit();
                }
                // Notifications go out after the commit and only for a new approval, so a retried
                // RequestId does not notify again. NotificationsSent adds up the counts
                // PushToDevices returns for each approver; for example, returns of 2 and 1 give 3.
                int sent = stored.IsDuplicate ? 0 : approvers.Sum(approver => PushToDevices(db, approver.Email, "Approval request",
                    request.RequestType + " " + request.RequestId + " from " + request.RequestedBy + " waits for your approval."));
                return new CreateApprovalRequest_RS
                {
                    Status = Success(),
                    Message = stored.IsDuplicate ? "The request is already stored." : "The request is stored.",
                    ApprovalId = stored.ApprovalId,
                    RequestId = request.RequestId,
                    ApprovalStatus = stored.ApprovalStatus,
                    CompanyPrefix = stored.CompanyPrefix,
                    IsDuplicate = stored.IsDuplicate,
                    NotificationsSent = sent
                };
            }
        }, status => new CreateApprovalRequest_RS { Status = status });
    }

    /// <summary>
    /// Returns an approval's status and its per-line decisions, looked up by id or by request id,
    /// but only for an approver assigned to that approval.
    /// </summary>
    public GetApprovalRequestStatus_RS GetApprovalRequestStatus(GetApprovalRequestStatus_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // A positive ApprovalId selects by id; otherwise RequestId is used, so ApprovalId
                // 0 with a RequestId looks up by request. The EXISTS clause returns the approval
                // only when ApproverEmail is among its approvers, compared without regard to case.
                // An approval assigned to other approvers therefore gets the same not-found answer
                // as a missing one.
                ApprovalStatusResult approval = db.QueryFirstOrDefault<ApprovalStatusResult>(
                    "SELECT approval_id, request_id, request_type, action_scope, approval_status, company_prefix FROM approval a " +
                    "WHERE (CASE WHEN @ApprovalId > 0 THEN approval_id = @ApprovalId ELSE request_id = @RequestId END) " +
                    "AND EXISTS (SELECT 1 FROM approval_approver x WHERE x.approval_id = a.approval_id AND lower(x.email) = lower(@email))",
                    new { request.ApprovalId, request.RequestId, email = Required(request.ApproverEmail, "ApproverEmail") });
                if (approval == null)
                    throw NotFound("Approval not found for this approver.");
                // The row just read supplies @ApprovalId, so the id found by either lookup path is
                // used even when the request gave only a RequestId. Lines come back in detail_id
                // order.
                approval.Lines = db.Query<ApprovalStatusLine>(
                    "SELECT detail_id, source_line_id, decision_status, decision_reason FROM approval_line WHERE approval_id = @ApprovalId ORDER BY detail_id",
                    approval).ToList();

                return new GetApprovalRequestStatus_RS
                {
                    Status = Success(),
                    Message = "Approval is " + approval.ApprovalStatus + ".",
                    ApprovalId = approval.ApprovalId,
                    RequestId = approval.RequestId,
                    RequestType = approval.RequestType,
                    ActionScope = approval.ActionScope,
                    ApprovalStatus = approval.ApprovalStatus,
                    CompanyPrefix = approval.CompanyPrefix,
                    Lines = approval.Lines
                };
            }
        }, status => new GetApprovalRequestStatus_RS { Status = status });
    }
    #endregion

    /// <summary>
    /// Reads the licence table only: active when is_active and the expiry date is not past.
    /// </summary>
    public CheckLicense_RS CheckLicense(CheckLicense_RQ request)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
            {
                // The row maps into a value tuple, so a missing licence yields the default tuple
                // with a null Code rather than a null result. Matching on the branch code is
                // exact.
                var licence = db.QueryFirstOrDefault<(string Code, bool IsActive, DateTime? ExpiryDate, string Version)>(
                    "SELECT branch_software_code, is_active, expiry_date, version FROM licence WHERE branch_software_code = @code",
                    new { code = Required(request.BranchSoftwareCode, "BranchSoftwareCode") });
                if (licence.Code == null)
                    throw NotFound("Licence not found.");

                // Only dates are compared, so a licence expiring today is still active and turns
                // expired the next day. A null expiry never expires.
                bool expired = licence.ExpiryDate != null && licence.ExpiryDate.Value.Date < DateTime.Today;
                // The message tests inactivity first, so a licence that is both inactive and
                // expired reports as inactive.
                return new CheckLicense_RS
                {
                    Status = Success(),
                    IsActive = licence.IsActive && !expired,
                    Message = !licence.IsActive ? "Licence is inactive." : expired ? "Licence has expired." : "Licence is active.",
                    ExpiryDate = DateText(licence.ExpiryDate),
                    Version = licence.Version
                };
            }
        }, status => new CheckLicense_RS { Status = status, IsActive = false });
    }

    /// <summary>
    /// Registers or refreshes a terminal's details. The four required fields form the conflict key,
    /// so a repeated call for the same company, app, branch and workstation overwrites the row and
    /// stamps updated_at instead of adding a new row.
    /// </summary>
    public LTSDetails_RS LTSDetails(LTSDetails_RQ _LTSDetails_RQ)
    {
        return Answer(() =>
        {
            // Only the key fields are required. Serial number, computer name, expiry date and
            // terminal number may be null, and on update a null replaces the stored value.
            Required(_LTSDetails_RQ.CompanyCode, "CompanyCode");
            Required(_LTSDetails_RQ.AppId, "AppId");
            Required(_LTSDetails_RQ.BranchCode, "BranchCode");
            Required(_LTSDetails_RQ.WorkstationNo, "WorkstationNo");
            using (var db = OnlineDatabase.Open())
                db.Execute("INSERT INTO lts_details (company_code, app_id, branch_code, workstation_no, serial_no, computer_name, expiry_date, terminal_no) " +
                           "VALUES (@CompanyCode, @AppId, @BranchCode, @WorkstationNo, @SerialNo, @ComputerName, @ExpiryDate, @TerminalNo) " +
                           "ON CONFLICT (company_code, app_id, branch_code, workstation_no) DO UPDATE SET serial_no = excluded.serial_no, " +
                           "computer_name = excluded.computer_name, expiry_date = excluded.expiry_date, terminal_no = excluded.terminal_no, updated_at = now()",
                    _LTSDetails_RQ);
            return new LTSDetails_RS { Status = Success() };
        }, status => new LTSDetails_RS { Status = status });
    }

    /// <summary>
    /// Sells Quantity unsold PINs of each line's product under one new transaction number; each PIN
    /// that is not in stock gives a failed entry.
    /// </summary>
    public PINRecharge_RS PINRecharge(PINRecharge_RQ _PINRecharge_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_PINRecharge_RQ.AuthKey);
            var sold = new List<PINDetails>();
            using (var db = OnlineDatabase.Open())
            using (var transaction = db.BeginTransaction())
            {
                // One transaction number, taken from a database sequence with a PIN prefix, is
                // shared by every line of the request. All PINs sold in one call can therefore be
                // found by that number.
                string number = db.ExecuteScalar<string>("SELECT 'PIN' || nextval('pin_transaction_no_seq')");
                foreach (PINProductDetails line in _PINRecharge_RQ.PINProductDetails ?? new List<PINProductDetails>())
                {
                    // The cast drops any fraction of Quantity. The result sets both the LIMIT of
                    // the claim and the number of entries written for this line.
                    int quantity = (int)line.Quantity;
                    // The inner select takes the earliest-expiring unsold PINs, with ties broken
                    // by pin_key. SKIP LOCKED passes over rows held by another open transaction,
                    // so concurrent recharges neither wait for each other nor claim the same row.
                    // The outer update marks the chosen PINs with this number and returns them.
                    var pins = db.Query<(string Number, DateTime? Expiry)>(
                        "UPDATE pin SET transaction_number = @number, sold_at = now() WHERE pin_key IN (SELECT pin_key FROM pin " +
                        "WHERE product_code = @ProductCode AND transaction_number IS NULL ORDER BY expiry_date, pin_key LIMIT @quantity " +
                        "FOR UPDATE SKIP LOCKED) RETURNING pin_number, expiry_date", new { number, line.ProductCode, quantity }).ToList();
                    // One entry is written per requested unit whether or not a PIN was found. The
                    // first pins.Count entries carry a PIN and the rest are Failed. Example:
                    // Quantity 3 with 2 PINs in stock gives two Success entries and one Failed
                    // entry with no PIN number.
                    for (int index = 0; index < quantity; index++)
                        sold.Add(new PINDetails
                        {
                            SequenceNo = line.SequenceNo,
                            ProductBarcode = line.ProductBarcode,
                            ProductCode = line.ProductCode,
                            ProductAmount = line.Price,
                            TransactionNumber = number,
                            PINNumber = index < pins.Count ? pins[index].Number : null,
                            ExpiryDate = index < pins.Count ? DateText(pins[index].Expiry) : null,
                            Status = index < pins.Count ? "Success" : "Failed",
                            Error = index < pins.Count ? null : "PIN not in stock."
                        });
                }
                // The commit comes only after every line has run. If any line throws, the
                // transaction is disposed uncommitted, and PINs claimed for earlier lines in the
                // call are not marked sold.
                transaction.Commit();
            }
            // The overall status is Success even when some entries failed, so callers must read
            // each entry's Status.
            return new PINRecharge_RS { Status = Success(), PINDetails = sold };
        }, status => new PINRecharge_RS { Status = status });
    }

    public ValidateWaiverByMobile_RS ValidateWaiverByMobile(ValidateWaiverByMobile_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // Only the lowest-keyed customer with this mobile number is used. That customer's
                // waiver is the one with the highest waiver_key, and its expiry alone decides
                // validity.
                var parent = db.QueryFirstOrDefault<(int Key, string Name, string Email, DateTime? Expiry)>(
                    "SELECT c.customer_key, trim(concat_ws(' ', c.first_name, c.last_name)), c.email, " +
                    "(SELECT w.expiry_date FROM waiver w WHERE w.customer_key = c.customer_key ORDER BY w.waiver_key DESC LIMIT 1) " +
                    "FROM customer c WHERE c.mobile_no = @mobile ORDER BY c.customer_key LIMIT 1",
                    new { mobile = Required(request.MobileNumber, "MobileNumber") });
                // A missing customer gives the default tuple, whose Key of 0 is what marks not
                // found here.
                if (parent.Key == 0)
                    throw NotFound("No customer with this mobile number.");

                // today is read once, so the waiver test and every participant's age use the same
                // date.
                DateTime today = DateTime.Today;
                // A waiver stays valid through its expiry day. A customer with no waiver row has a
                // null expiry and gets the No waiver found message.
                bool valid = parent.Expiry != null && parent.Expiry.Value.Date >= today;
                // Participants are the customers whose parent_key is this customer. Age subtracts
                // the birth year from the current year and takes one off while this year's
                // birthday is still ahead. Example: a birth fourteen years back whose month and
                // day fall later in the year than today gives 14 - 1 = 13. A child with no birth
                // date gets Age 0.
                return new ValidateWaiverByMobile_RS
                {
                    Status = Success(),
                    HasValidWaiver = valid,
                    Message = valid ? "Waiver is valid." : parent.Expiry == null ? "No waiver found." : "Waiver has expired.",
                    ParentName = parent.Name,
                    ParentEmail = parent.Email,
                    ParentCustomerKey = parent.Key,
                    WaiverExpiryDate = DateText(parent.Expiry),
                    Participants = db.Query<(int Key, string Name, DateTime? Birth)>(
                        "SELECT customer_key, trim(concat_ws(' ', first_name, last_name)), date_of_birth FROM customer " +
                        "WHERE parent_key = @Key ORDER BY customer_key", new { parent.Key })
                        .Select(child => new ChildDetails
                        {
                            CustomerKey = child.Key,
                            FullName = child.Name,
                            DateOfBirth = DateText(child.Birth),
                            Age = child.Birth == null ? 0 : today.Year - child.Birth.Value.Year - (child.Birth.Value.Date > today.AddYears(child.Birth.Value.Year - today.Year) ? 1 : 0)
                        }).ToList()
                };
            }
        }, status => new ValidateWaiverByMobile_RS { Status = status });
    }

    /// <summary>
    /// Opens the door when the ticket exists and the timestamp (now when empty) lies within its
    /// validity. The contract carries no Status, so a failure answers a closed door and its reason.
    /// </summary>
    public TurnstileValidate_RS ValidateTurnstileAccess(TurnstileValidate_RQ request)
    {
        return Answer(() =>
        {
            // A missing timestamp falls back to the server's local time.
            DateTime at = OptionalDate(request.Timestamp, "timestamp") ?? DateTime.Now;
            using (var db = OnlineDatabase.Open())
            {
                var ticket = db.QueryFirstOrDefault<(string Barcode, DateTime? From, DateTime? To)>(
                    "SELECT barcode, valid_from, valid_to FROM ticket WHERE barcode = @barcode", new { barcode = Required(request.Barcode, "barcode") });
                // An unknown barcode is a normal closed-door answer that goes through the success
                // path, not a refusal.
                if (ticket.Barcode == null)
                    return new TurnstileValidate_RS { OpenDoor = false, Message = "Unknown barcode." };
                // Both bounds are inclusive and a null bound is open, so a ticket with neither
                // bound always opens. Example: a valid_to of 18:00 still opens at exactly 18:00.
                bool open = (ticket.From == null || at >= ticket.From) && (ticket.To == null || at <= ticket.To);
                return new TurnstileValidate_RS { OpenDoor = open, Message = open ? "Access granted." : "Ticket is not valid now." };
            }
        }, status => new TurnstileValidate_RS { OpenDoor = false, Message = status.Error });
    }
}
