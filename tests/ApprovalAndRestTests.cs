/*
 * Runs approval requests, licence checks, terminal details, PIN sales, waiver lookups and
 * turnstile validation end to end. Each test seeds its own rows through Sql, using fresh values
 * from NewId so the tests do not collide. It then posts a request to a named operation with Post
 * and asserts on the typed reply, and sometimes also on the rows left behind. Status.ResultCode is
 * expected to be "1" when the call goes through, "101" for a wrong AuthKey and "103" when the
 * named record is unknown.
 */
using System;
using System.Linq;
using TelsaNo.DineIn;
using Xunit;

public class ApprovalAndRestTests : ServiceTest
{
    [Fact]
    public void An_approval_reaches_two_approvers_once_and_reports_its_decisions()
    {
        // Both approver emails come from the same fresh id, so they are unique to this run;
        // "nobody" is never seeded and has no approver row.
        string id = NewId(), first = "a" + id, second = "b" + id;
        // Both approvers share the company prefix PDT and each gets exactly one device token,
        // which is why two notifications are expected while the third email receives none.
        Sql<object>("INSERT INTO approver VALUES (@first, gen_random_uuid(), 'PDT'), (@second, gen_random_uuid(), 'PDT'); " +
                    "INSERT INTO device_token VALUES (@first, 't1'), (@second, 't2')", new { first, second });
        var request = new
        {
            AuthKey = Key, RequestId = id, RequestType = "Void", ApproverEmails = new[] { first, second, "nobody" },
            Lines = new[] { new { SourceLineId = "L1", ProductName = "Tea", ActionAmount = 5m } }
        };

        var created = Post<CreateApprovalRequest_RS>("CreateApprovalRequest", request);
        // The identical request with the same RequestId is posted again, so the reply must mark it
        // as a duplicate, return the first ApprovalId and send no further notifications.
        var duplicate = Post<CreateApprovalRequest_RS>("CreateApprovalRequest", request);
        // Only the lines are marked Approved directly in the table, so the request as a whole must
        // still report Pending while its line shows the decision.
        Sql<object>("UPDATE approval_line SET decision_status = 'Approved' WHERE approval_id = @ApprovalId", new { created.ApprovalId });
        var status = Post<GetApprovalRequestStatus_RS>("GetApprovalRequestStatus", new { AuthKey = Key, ApproverEmail = second, RequestId = id });

        Assert.Equal(2, created.NotificationsSent);
        Assert.Equal("PDT", created.CompanyPrefix);
        Assert.True(duplicate.IsDuplicate);
        Assert.Equal(created.ApprovalId, duplicate.ApprovalId);
        Assert.Equal(0, duplicate.NotificationsSent);
        Assert.Equal("Pending", status.ApprovalStatus);
        Assert.Equal("L1:Approved", status.Lines.Select(l => l.SourceLineId + ":" + l.DecisionStatus).Single());
        // An email with no approver row is refused with 103 even though the ApprovalId itself is
        // valid.
        Assert.Equal("103", Post<GetApprovalRequestStatus_RS>("GetApprovalRequestStatus", new { AuthKey = Key, ApproverEmail = "nobody", created.ApprovalId }).Status.ResultCode);
        // Creating a request whose only approver is unknown is also refused with 103.
        Assert.Equal("103", Post<CreateApprovalRequest_RS>("CreateApprovalRequest", new { AuthKey = Key, RequestId = NewId(), ApproverEmail = "nobody" }).Status.ResultCode);
    }

    [Fact]
    public void A_licence_is_active_only_while_active_and_not_expired()
    {
        string active = NewId(), expired = NewId(), off = NewId();
        // The three licences cover each case: active and due tomorrow, active but past its date
        // since yesterday, and switched off though not yet expired.
        Sql<object>("INSERT INTO licence VALUES (@active, true, current_date + 1, '2.1'), (@expired, true, current_date - 1, '2.0'), (@off, false, current_date + 1, '2.0')", new { active, expired, off });

        // Every call to check posts a new CheckLicense request, so check(active) on two lines
        // makes two calls.
        Func<string, CheckLicense_RS> check = code => Post<CheckLicense_RS>("CheckLicense", new { BranchSoftwareCode = code });

        Assert.True(check(active).IsActive);
        Assert.Equal("2.1", check(active).Version);
        // An expired licence still returns result code 1 and is reported unusable only through
        // IsActive, whereas an unknown code gets 103.
        Assert.Equal("1", check(expired).Status.ResultCode);
        Assert.False(check(expired).IsActive);
        Assert.False(check(off).IsActive);
        Assert.Equal("103", check(NewId()).Status.ResultCode);
    }

    [Fact]
    public void Terminal_details_are_stored_then_updated()
    {
        string company = NewId();
        Post<LTSDetails_RS>("LTSDetails", new { CompanyCode = company, AppId = "POS", BranchCode = "B1", WorkstationNo = "1", TerminalNo = "T1" });

        // The second post keeps company, app, branch and workstation but changes TerminalNo, so
        // the service must update the stored row rather than add another.
        Assert.Equal("1", Post<LTSDetails_RS>("LTSDetails", new { CompanyCode = company, AppId = "POS", BranchCode = "B1", WorkstationNo = "1", TerminalNo = "T2" }).Status.ResultCode);

        // string_agg over the company's rows yields exactly "T2" only when a single row remains
        // holding the new terminal.
        Assert.Equal("T2", Sql<string>("SELECT string_agg(terminal_no, ',') FROM lts_details WHERE company_code = @company", new { company }));
    }

    [Fact]
    public void A_PIN_sale_sells_what_is_in_stock_and_fails_the_rest()
    {
        string code = NewId();
        // Only one PIN is stocked for the product, so of the two lines of quantity 1 the first
        // gets it and the second must fail.
        Sql<object>("INSERT INTO pin (product_code, pin_number, expiry_date) VALUES (@code, '1234', '2027-01-31')", new { code });
        var lines = new[] { new { SequenceNo = 1, ProductCode = code, Quantity = 1m }, new { SequenceNo = 2, ProductCode = code, Quantity = 1m } };

        var answer = Post<PINRecharge_RS>("PINRecharge", new { AuthKey = Key, PINProductDetails = lines });

        // The overall result stays 1 although one line failed; failures are reported per line.
        Assert.Equal("1", answer.Status.ResultCode);
        // Lines come back in request order, and the failed line has an empty PIN number.
        Assert.Equal(new[] { "1234:Success", ":Failed" }, answer.PINDetails.Select(p => p.PINNumber + ":" + p.Status));
        Assert.Equal("2027-01-31", answer.PINDetails[0].ExpiryDate);
        // The sale writes its transaction number onto the PIN row it consumed.
        Assert.Equal(answer.PINDetails[0].TransactionNumber, Sql<string>("SELECT transaction_number FROM pin WHERE product_code = @code", new { code }));
    }

    [Fact]
    public void A_waiver_is_valid_until_it_expires_and_lists_the_childrens_ages()
    {
        string valid = NewId(), expired = NewId();
        int parent = Sql<int>("INSERT INTO customer (first_name, mobile_no) VALUES ('Pat', @valid) RETURNING customer_key", new { valid });
        // Kim turns ten tomorrow, so her age must be 9; the parent's waiver expires today and must
        // still count as valid, while the second customer's waiver expired yesterday.
        Sql<object>("INSERT INTO waiver (customer_key, expiry_date) VALUES (@parent, current_date); " +
                    "INSERT INTO customer (first_name, parent_key, date_of_birth) VALUES ('Kim', @parent, current_date - interval '10 years' + interval '1 day'); " +
                    "WITH c AS (INSERT INTO customer (mobile_no) VALUES (@expired) RETURNING customer_key) INSERT INTO waiver (customer_key, expiry_date) SELECT customer_key, current_date - 1 FROM c",
            new { parent, expired });

        var answer = Post<ValidateWaiverByMobile_RS>("ValidateWaiverByMobile", new { AuthKey = Key, MobileNumber = valid });

        Assert.True(answer.HasValidWaiver);
        Assert.Equal(parent, answer.ParentCustomerKey);
        // Only the child is listed as a participant.
        Assert.Equal(9, Assert.Single(answer.Participants).Age);
        Assert.False(Post<ValidateWaiverByMobile_RS>("ValidateWaiverByMobile", new { AuthKey = Key, MobileNumber = expired }).HasValidWaiver);
        Assert.Equal("103", Post<ValidateWaiverByMobile_RS>("ValidateWaiverByMobile", new { AuthKey = Key, MobileNumber = NewId() }).Status.ResultCode);
        // A wrong AuthKey gets 101 even for a mobile that holds a valid waiver.
        Assert.Equal("101", Post<ValidateWaiverByMobile_RS>("ValidateWaiverByMobile", new { AuthKey = "x", MobileNumber = valid }).Status.ResultCode);
    }

    [Fact]
    public void The_turnstile_opens_only_within_a_known_tickets_validity()
    {
        string barcode = NewId();
        Sql<object>("INSERT INTO ticket VALUES (@barcode, '2026-08-01 09:00', '2026-08-01 17:00')", new { barcode });

        // The ticket runs from 09:00 to 17:00, so 10:00 opens the door and 18:00 does not.
        Assert.True(Post<TurnstileValidate_RS>("validate", new { barcode, timestamp = "2026-08-01T10:00:00" }).OpenDoor);
        Assert.False(Post<TurnstileValidate_RS>("validate", new { barcode, timestamp = "2026-08-01T18:00:00" }).OpenDoor);
        // An unknown barcode is answered with a message, even with an empty timestamp.
        Assert.Equal("Unknown barcode.", Post<TurnstileValidate_RS>("validate", new { barcode = NewId(), timestamp = "" }).Message);
    }
}
