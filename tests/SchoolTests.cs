/*
 * Tests the school operations. Parents register students, payments raise a student's balance and
 * orders lower it, and the dashboard, payment history, notifications and extra details build on
 * those rows. Student creates a fresh school and a registered student whose code serves as student
 * id, parent email and mobile. Pay goes through the service, while Order writes orders straight
 * into the database, so each balance depends only on what its own test adds.
 */
using System.Linq;
using TelsaNo.DineIn;
using Xunit;

public class SchoolTests : ServiceTest
{
    private static StudentRegistration_RS Register(string email, params object[] students)
    {
        // Email and MobileNo both get the same value, so the email alone keeps the parents of
        // different tests apart.
        return Post<StudentRegistration_RS>("StudentRegistration", new { AuthKey = Key, Parent = new { ParentName = "Pat", Email = email, MobileNo = email }, Students = students });
    }

    /// <summary>A student at a new school, registered under a new parent.</summary>
    private static (int Key, string Code, int School) Student()
    {
        string code = NewId();
        int school = Sql<int>("INSERT INTO location (location_name) VALUES ('School') RETURNING location_key");
        // The new key comes back as text in the first registered student's entry.
        return (int.Parse(Register(code, new { StudentId = code, StudentName = "Kim", SchoolKey = school, GradeName = "G5" }).Students[0].CustomerKey), code, school);
    }

    private static PaymentDetails_RS Pay((int Key, string Code, int School) student, decimal amount, string at = "2026-03-01 08:00:00")
    {
        // The student is found by Code together with the school; a timestamp that does not parse
        // gives 102.
        return Post<PaymentDetails_RS>("PaymentDetails", new { AuthKey = Key, Key = "1", student.Code, DateTime = at, Amount = amount, SchoolKey = student.School });
    }

    private static void Order(int student, decimal amount, string status = "Placed", string at = "2026-03-02 12:00:00")
    {
        // Writing the order directly lets the test set its status and created_at; the ::timestamp
        // cast turns the text into a timestamp.
        int order = Sql<int>("INSERT INTO orders (customer_key, bill_amount, status, created_at) VALUES (@student, @amount, @status, @at::timestamp) RETURNING order_key", new { student, amount, status, at });
        // The Tea line of 5 and the Cake line of amount - 5 always add up to the bill amount; for
        // 30 the Cake line is 25.
        Sql<object>("INSERT INTO order_line (order_key, serial_no, product_barcode, amount) VALUES (@order, 1, 'Tea', 5), (@order, 2, 'Cake', @cake)", new { order, cake = amount - 5 });
    }

    [Fact]
    public void A_parent_registers_two_students_then_updates_one()
    {
        string email = NewId();
        var first = Register(email, new { StudentId = "S1", StudentName = "Ann" }, new { StudentId = "S2", StudentName = "Bo" });

        // Sending CusKey updates that student instead of adding one, and the same email leads back
        // to the same parent.
        var again = Register(email, new { CusKey = int.Parse(first.Students[1].CustomerKey), StudentId = "S2", StudentName = "Bo", GradeName = "G2" });

        Assert.Equal(2, first.Students.Count);
        Assert.Equal(first.ParentKey, again.ParentKey);
        Assert.Equal("G2", Sql<string>("SELECT grade_name FROM customer WHERE customer_key = @key AND parent_key = @parent",
            new { key = int.Parse(again.Students[0].CustomerKey), parent = int.Parse(first.ParentKey) }));
        // A CusKey that matches no student gives 103.
        Assert.Equal("103", Register(email, new { CusKey = int.MaxValue, StudentId = "S3" }).Status.ResultCode);
    }

    [Fact]
    public void The_balance_is_payments_less_orders_not_cancelled()
    {
        var student = Student();
        Pay(student, 100);
        Order(student.Key, 30);
        Order(student.Key, 50, "Cancelled");

        var balance = Assert.Single(Post<StudentBalance_RS>("StudentBalance", new { AuthKey = Key, student.Code }).StudentBalance);

        // 100 paid less the order of 30 gives 70; the cancelled order of 50 is not subtracted.
        Assert.Equal(70m, balance.Balance);
        Assert.Equal("Kim", balance.Name);
        // A code that matches no student gives 103.
        Assert.Equal("103", Pay((student.Key, NewId(), student.School), 1).Status.ResultCode);
        Assert.Equal("102", Pay(student, 1, "someday").Status.ResultCode);
        Assert.Equal("101", Post<StudentBalance_RS>("StudentBalance", new { AuthKey = "x", student.Code }).Status.ResultCode);
    }

    [Fact]
    public void A_payment_is_listed_until_acknowledged()
    {
        string reference = Pay(Student(), 10).BillSerialNo;
        var listed = Post<RetrivePaymentHistory_RS>("RetrivePaymentHistory", new { AuthKey = Key })._PaymentHistory;
        // The payment is found through the BillSerialNo that Pay returned, which appears as
        // RefNumber.
        Assert.Equal(10m, listed.Single(p => p.RefNumber == reference).Amount);

        Assert.Equal("1", Post<UpdatePaymentHistory_RS>("UpdatePaymentHistory", new { AuthKey = Key, RefNumber = reference }).Status.ResultCode);

        // Once acknowledged, the payment drops out of the list; an unknown reference gives 103.
        Assert.DoesNotContain(Post<RetrivePaymentHistory_RS>("RetrivePaymentHistory", new { AuthKey = Key })._PaymentHistory, p => p.RefNumber == reference);
        Assert.Equal("103", Post<UpdatePaymentHistory_RS>("UpdatePaymentHistory", new { AuthKey = Key, RefNumber = NewId() }).Status.ResultCode);
    }

    [Fact]
    public void The_dashboard_sums_the_range_and_keeps_the_balance_of_all_time()
    {
        var student = Student();
        Pay(student, 100);
        Pay(student, 10, "2026-05-01 08:00:00");
        Order(student.Key, 25);
        Post<SaveBulkOrder_RS>("SaveBulkOrder", new { AuthKey = Key, OrderRef = NewId(), CustomerDetails = new { CustomerKey = student.Key.ToString() },
            OrderDays = new[] { new { OrderDetails = new[] { new { Amount = 10m } } } } });

        var answer = Post<FetchStudentDashboard_RS>("FetchStudentDashboard", new { AuthKey = Key, CustomerKey = student.Key.ToString(), FromDate = "2026-03-01", ToDate = "2026-03-02" });

        // The balance ignores the date range: 110 paid less the order of 25 and the bulk order of
        // 10 gives 75.
        Assert.Equal(75m, answer.StudentDashboard.StudentBalance);
        // Within the range only the first payment of 100 and the order of 25 count.
        Assert.Equal(100m, answer.StudentDashboard.TotalPayment);
        Assert.Equal(25m, answer.StudentDashboard.TotalSales);
        // The largest item line in the range is the Cake line of 25 - 5 = 20.
        Assert.Equal(20m, answer.StudentDashboard.TopConsume);
        Assert.Equal("G5", answer.StudentDashboard.Grade);
        Assert.Equal(new[] { "Payment", "Sale" }, answer.DateWiseTransaction.Select(t => t.TransactionType));
        Assert.Equal(new[] { "Tea", "Cake" }, answer.ItemWiseTransaction.Select(t => t.ProductName));
        var allTime = Post<FetchStudentDashboard_RS>("FetchStudentDashboard", new { AuthKey = Key, CustomerKey = student.Key.ToString() }).StudentDashboard;
        // Without dates every row counts: 100 + 10 paid and 25 + 10 sold.
        Assert.Equal(110m, allTime.TotalPayment);
        Assert.Equal(35m, allTime.TotalSales);
        // A FromDate that is not a date gives 102.
        Assert.Equal("102", Post<FetchStudentDashboard_RS>("FetchStudentDashboard", new { AuthKey = Key, CustomerKey = student.Key.ToString(), FromDate = "March" }).Status.ResultCode);
    }

    [Fact]
    public void Other_details_are_stored()
    {
        var student = Student();

        Assert.Equal("1", Post<OtherDetails_RS>("OtherDetails", new { AuthKey = Key, Key = student.Key.ToString(), Allergies = "nuts", DailyLimit = 15m }).Status.ResultCode);

        // The query finds the row only if it holds both the allergies and the limit.
        Assert.Equal(15m, Sql<decimal>("SELECT daily_limit FROM customer WHERE customer_key = @Key AND allergies = 'nuts'", new { student.Key }));
        Assert.Equal("103", Post<OtherDetails_RS>("OtherDetails", new { AuthKey = Key, Key = "-1", Allergies = "", DailyLimit = 1m }).Status.ResultCode);
    }

    [Fact]
    public void A_purchase_notification_reaches_each_token_of_the_parent()
    {
        var student = Student();
        // Token "a" is posted twice, and each token carries the code as a suffix so it belongs
        // only to this parent.
        foreach (string token in new[] { "a", "b", "a" })
            Post<DeviceToken_RS>("SaveDeviceToken", new { AuthKey = Key, Email = student.Code, DeviceToken = token + student.Code });

        var answer = Post<PurchaseNotification_RS>("SendPurchaseNotification", new { AuthKey = Key, CustomerKey = student.Key.ToString(), Amount = 4.5m });

        // Three saves leave two distinct tokens, so two notifications are sent.
        Assert.Equal(2, answer.NotificationsSent);
        Assert.Equal("103", Post<PurchaseNotification_RS>("SendPurchaseNotification", new { AuthKey = Key, CustomerKey = "-1", Amount = 1m }).Status.ResultCode);
    }
}
