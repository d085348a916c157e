/*
 * Runs the loyalty and voucher operations end to end. Each test seeds its own customer row
 * straight into the database, then posts to the hosted service and checks both the answers and the
 * balances that result. Points is the shared path for posting earn, redeem and cancel rows and
 * reading back the balance, so later asserts in a test depend on its earlier Points calls.
 */
using System.Linq;
using Xunit;

public class LoyaltyVoucherTests : ServiceTest
{
    /// <summary>
    /// Inserts a customer under a fresh mobile so that no two tests share a balance, and returns
    /// the generated key with that mobile.
    /// </summary>
    private static (int Key, string Mobile) Customer(decimal multiplier = 1)
    {
        string mobile = NewId();
        return (Sql<int>("INSERT INTO customer (mobile_no, loyalty_multiplier) VALUES (@mobile, @multiplier) RETURNING customer_key", new { mobile, multiplier }), mobile);
    }

    /// <summary>Posts points and gives back the balance LoyaltyPoint answers.</summary>
    private static decimal Points(int key, decimal earned, decimal redeemed, string trans = null, int cancel = 0)
    {
        var answer = Post<LoyaltyPoint_RS>("LoyaltyPoint", new { CustKey = key, EarnedPoints = earned, RedeemPoints = redeemed, TransHdrKey = trans, IsCancel = cancel });
        // The balance comes back as text and is parsed with the invariant culture, so a decimal
        // point reads the same on any machine.
        return decimal.Parse(answer.CustomerDetails.LoyaltyPoint, System.Globalization.CultureInfo.InvariantCulture);
    }

    [Fact]
    public void Earned_and_redeemed_points_make_the_balance_and_its_worth()
    {
        var customer = Customer();
        // 100 earned less 30 redeemed gives a balance of 70.
        Assert.Equal(70m, Points(customer.Key, 100, 30));

        var byMobile = Post<GetLoyaltyPoint_RS>("GetLoyaltyPoint", new { AuthKey = Key, MobileNo = customer.Mobile });
        var byKey = Post<CheckLoyaltyPoint_RS>("CheckLoyaltyPoint", new { AuthKey = Key, CustomerKey = customer.Key.ToString() });

        Assert.Equal(70m, byMobile.EarnedPoint);
        // The test expects 70 points to be worth 0.7.
        Assert.Equal(0.7m, byMobile.EarnedAmount);
        Assert.Equal(70m, byKey.EarnedPoint);
        // A mobile that no customer has is answered with result code 103.
        Assert.Equal("103", Post<LoyaltyPoint_RS>("LoyaltyPoint", new { CustomerDetails = new { MobileNo = NewId() }, EarnedPoints = 1 })._Status.ResultCode);
    }

    [Fact]
    public void Cancelling_a_transaction_reverses_its_rows_only()
    {
        var customer = Customer();
        Points(customer.Key, 10, 0, "keep");
        Points(customer.Key, 50, 5, "undo");

        // Only the rows under "undo" are reversed: its 50 earned and 5 redeemed go, which leaves
        // the 10 from "keep".
        Assert.Equal(10m, Points(customer.Key, 0, 0, "undo", cancel: 1));
    }

    [Fact]
    public void The_multiplier_is_the_customers()
    {
        Assert.Equal(2.5m, Post<GetMultiplier_RS>("GetMultiplier", Customer(2.5m).Key).Multiplier);
        // A key that no customer has, such as -1, gives 103.
        Assert.Equal("103", Post<GetMultiplier_RS>("GetMultiplier", -1).Status.ResultCode);
    }

    [Fact]
    public void The_history_lists_each_row()
    {
        var customer = Customer();
        Points(customer.Key, 8, 3);

        var history = Post<CheckLoyaltyHistory_RS>("CheckLoyaltyHistory", new { AuthKey = Key, CustomerKey = customer.Key.ToString() });

        Assert.Equal(5m, history.EarnedPoint);
        // Redeemed points are listed as negative rows, so the rows 8 and -3 sum to the balance of
        // 5.
        Assert.Equal(new[] { "Earned:8", "Redeemed:-3" }, history.LoyaltyHistory.Select(h => h.Type + ":" + h.Point.ToString("0")));
        // A wrong AuthKey gives 101.
        Assert.Equal("101", Post<GetLoyaltyHistory_RS>("GetLoyaltyHistory", new { AuthKey = "x", MobileNo = customer.Mobile }).Status.ResultCode);
    }

    [Fact]
    public void Points_convert_up_to_the_balance()
    {
        var customer = Customer();
        Points(customer.Key, 70, 0);
        var convert = new { AuthKey = Key, CustomerKey = customer.Key.ToString(), LoyaltyPoint = 20m, LoyaltyAmt = 0.2m, DiscountCode = "D1" };

        Assert.Equal("1", Post<ConvertLoyaltyPoint_RS>("ConvertLoyaltyPoint", convert).Status.ResultCode);
        // Converting 20 of the 70 points leaves 50, read back by posting zero earned and zero
        // redeemed.
        Assert.Equal(50m, Points(customer.Key, 0, 0));
        // 51 points is more than the 50 left, so the conversion is refused with 102.
        Assert.Equal("102", Post<ConvertLoyaltyPoint_RS>("ConvertLoyaltyPoint", new { convert.AuthKey, convert.CustomerKey, LoyaltyPoint = 51m, LoyaltyAmt = 1m, DiscountCode = "D2" }).Status.ResultCode);
    }

    [Fact]
    public void A_voucher_is_stored_retrieved_and_used_once()
    {
        string serial = NewId();
        Assert.Equal("1", Post<InsertVoucher_RS>("InsertVoucher", new { VoucherSerialNo = serial, Amount = "25.50", CreatedDate = "2026-08-01 10:00:00", ValidDate = "2026-12-31" })._Status.ResultCode);

        // The voucher is marked used before it is read, so the retrieved details must carry a
        // UsedDate.
        Assert.Equal("1", Post<UpdateUserVoucher_RS>("UpdateUsedVoucher", new { VoucherSerialNo = serial })._Status.ResultCode);

        var voucher = Post<RetriveVoucher_RS>("RetriveVoucher", new { VoucherSerialNo = serial })._VoucherDetails;
        Assert.Equal("25.50", voucher.Amount);
        Assert.Equal("2026-12-31", voucher.ValidDate);
        Assert.NotNull(voucher.UsedDate);
        // A second use of the same serial gives 103, so a voucher can be spent only once.
        Assert.Equal("103", Post<UpdateUserVoucher_RS>("UpdateUsedVoucher", new { VoucherSerialNo = serial })._Status.ResultCode);
        Assert.Equal("103", Post<RetriveVoucher_RS>("RetriveVoucher", new { VoucherSerialNo = NewId() })._Status.ResultCode);
        // A ValidDate that does not parse as a date gives 102.
        Assert.Equal("102", Post<InsertVoucher_RS>("InsertVoucher", new { VoucherSerialNo = NewId(), Amount = "1", ValidDate = "31/31/2026" })._Status.ResultCode);
    }

    [Fact]
    public void Gift_vouchers_are_issued_fetched_and_usable()
    {
        string trans = NewId();
        var issued = Post<InsertGiftVoucherBF_RS>("InsertGiftVoucherBF", new { TransHdrId = trans })._VoucherDetails;
        // A second issue for the same transaction adds a voucher and does not replace the first,
        // so two are fetched.
        Post<InsertGiftVoucherBF_RS>("InsertGiftVoucherBF", new { TransHdrId = trans });

        var fetched = Post<FetchGiftVoucherBF_RS>("FetchGiftVoucherBF", new { TransHdrId = trans })._VoucherDetails;

        Assert.Equal(2, fetched.Count);
        Assert.Equal("50", issued.Amount);
        // Issued vouchers are worth 50 and run 30 days from today, compared in the yyyy-MM-dd form
        // the service answers with.
        Assert.Equal(System.DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), issued.ValidDate);
        Assert.Equal("1", Post<UpdateUserVoucher_RS>("UpdateUsedVoucher", new { VoucherSerialNo = issued.GVSerialNo })._Status.ResultCode);
    }
}
