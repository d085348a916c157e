/*
 * Answers the school canteen operations: registering a parent with students, balances, payments
 * and their acknowledgement, a student's dashboard, student settings, device tokens and purchase
 * notices. Every public method checks the AuthKey inside Answer, so refusals and database errors
 * come back as a Status. No balance is stored. StudentBalanceColumn computes it from
 * payment_history and from the orders that SpendingOrder admits. The balance and dashboard queries
 * share these fragments, so changing one changes both answers. Payments stay listed by
 * RetrivePaymentHistory until UpdatePaymentHistory acknowledges their reference.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn;

/// <summary>
/// The school canteen: parents and students are customers (a student has a parent_key and a code,
/// its school is a location), parents pay into a student's balance and the student's orders spend it.
/// </summary>
public partial class Service
{
    /// <summary>A student's balance: its payments less its spending orders.</summary>
    private const string StudentBalanceColumn =
        "COALESCE((SELECT sum(p.amount) FROM payment_history p WHERE p.customer_key = c.customer_key), 0) - " +
        "COALESCE((SELECT sum(o.bill_amount) FROM orders o WHERE o.customer_key = c.customer_key AND" + SpendingOrder + "), 0)";

    /// <summary>
    /// An order o that spends: not cancelled, and not a bulk order itself, which counts through its
    /// day orders (they hold its lines and amounts).
    /// </summary>
    private const string SpendingOrder =
        " o.status IS DISTINCT FROM 'Cancelled' AND (o.parent_order_key IS NOT NULL OR o.source IS DISTINCT FROM 'Bulk') ";

    /// <summary>
    /// Finds or inserts the parent, then updates or inserts each student, all in one transaction.
    /// Any throw skips the commit, so the request writes nothing.
    /// </summary>
    public StudentRegistration_RS StudentRegistration(StudentRegistration_RQ _StudentRegistration_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_StudentRegistration_RQ.AuthKey);
            // Checked before Parent.MobileNo is read, so a missing parent answers 102 rather than
            // a NullReferenceException turned into 110.
            if (_StudentRegistration_RQ.Parent == null)
                throw Invalid("Parent is required.");
            string mobileNo = Required(_StudentRegistration_RQ.Parent.MobileNo, "MobileNo");
            var students = new List<StudentRegistrationResult>();
            using (var db = OnlineDatabase.Open())
            using (var transaction = db.BeginTransaction())
            {
                // When several customers share the mobile number, the lowest key is used. A parent
                // is inserted only when none exists, so an existing parent's name and email are
                // never updated here.
                int parent = db.QueryFirstOrDefault<int?>(
                    "SELECT customer_key FROM customer WHERE mobile_no = @mobileNo ORDER BY customer_key LIMIT 1", new { mobileNo })
                    ?? db.ExecuteScalar<int>("INSERT INTO customer (first_name, email, mobile_no) VALUES (@ParentName, @Email, @mobileNo) RETURNING customer_key",
                        new { _StudentRegistration_RQ.Parent.ParentName, _StudentRegistration_RQ.Parent.Email, mobileNo });

                foreach (StudentRegistrationStudent student in _StudentRegistration_RQ.Students ?? new List<StudentRegistrationStudent>())
                {
                    // Dapper binds @StudentName, @SchoolKey and the rest from the student's
                    // properties by name. Parent is added so both statements set parent_key to the
                    // key found above.
                    var values = new DynamicParameters(student);
                    values.Add("Parent", parent);
                    int key = student.CusKey;
                    // A CusKey above zero updates that customer and moves it under this parent.
                    // Zero or below inserts a new student, and the result then reports the new
                    // key.
                    if (key > 0)
                    {
                        // No affected row means no customer has that key, and the 103 rolls the
                        // whole request back.
                        if (db.Execute("UPDATE customer SET first_name = @StudentName, code = @StudentId, parent_key = @Parent, school_key = @SchoolKey, " +
                                       "grade_name = @GradeName, class_name = @ClassName, gender = @Gender, relation_desc = @RelationDesc " +
                                       "WHERE customer_key = @CusKey", values) == 0)
                            throw NotFound("Student " + key + " not found.");
                    }
                    else
                    {
                        key = db.ExecuteScalar<int>(
                            "INSERT INTO customer (first_name, code, parent_key, school_key, grade_name, class_name, gender, relation_desc) " +
                            "VALUES (@StudentName, @StudentId, @Parent, @SchoolKey, @GradeName, @ClassName, @Gender, @RelationDesc) RETURNING customer_key", values);
                    }
                    students.Add(new StudentRegistrationResult { StudentId = student.StudentId, CustomerKey = key.ToString(CultureInfo.InvariantCulture) });
                }
                transaction.Commit();
                return new StudentRegistration_RS { Status = Success(), ParentKey = parent.ToString(CultureInfo.InvariantCulture), Students = students };
            }
        }, status => new StudentRegistration_RS { Status = status });
    }

    public StudentBalance_RS StudentBalance(StudentBalance_RQ _StudentBalance_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_StudentBalance_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // Balance example: payments of 500 and 200, less an order of 150 and a cancelled
                // one of 80, give 700 - 150 = 550. A student with no payments or orders gets 0
                // through COALESCE.
                var balances = db.Query<StudentBalance>(
                    "SELECT c.first_name AS name, c.code, c.customer_key::text AS key, " + StudentBalanceColumn + " AS balance " +
                    "FROM customer c WHERE c.code = @code ORDER BY c.customer_key",
                    new { code = Required(_StudentBalance_RQ.Code, "Code") }).ToList();
                if (balances.Count == 0)
                    throw NotFound("Student not found.");
                return new StudentBalance_RS { Status = Success(), StudentBalance = balances };
            }
        }, status => new StudentBalance_RS { Status = status });
    }

    public PaymentDetails_RS PaymentDetails(PaymentDetails_RQ _PaymentDetails_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_PaymentDetails_RQ.AuthKey);
            // Key and DateTime are parsed before a connection opens, so bad input answers 102 at
            // once. Since DateTime is required, paidAt is never null. Amount and SchoolKey pass
            // through as sent.
            var payment = new
            {
                parent = RequiredKey(_PaymentDetails_RQ.Key, "Key"),
                paidAt = OptionalDate(Required(_PaymentDetails_RQ.DateTime, "DateTime"), "DateTime"),
                _PaymentDetails_RQ.Amount,
                _PaymentDetails_RQ.SchoolKey
            };
            using (var db = OnlineDatabase.Open())
            {
                // min takes the lowest key when several students share the code at that school.
                // Over no rows it yields NULL, hence the null test.
                int? student = db.ExecuteScalar<int?>("SELECT min(customer_key) FROM customer WHERE code = @code AND school_key = @SchoolKey",
                    new { code = Required(_PaymentDetails_RQ.Code, "Code"), _PaymentDetails_RQ.SchoolKey });
                if (student == null)
                    throw NotFound("Student not found.");
                string reference = db.ExecuteScalar<string>(
                    "INSERT INTO payment_history (trans_date_time, parent_key, customer_key, school_key, amount) " +
                    "VALUES (@paidAt, @parent, @student, @SchoolKey, @Amount) RETURNING ref_number",
                    new { payment.paidAt, payment.parent, student, payment.SchoolKey, payment.Amount });
                return new PaymentDetails_RS { Status = Success(), BillSerialNo = reference };
            }
        }, status => new PaymentDetails_RS { Status = status, BillSerialNo = string.Empty });
    }

    /// <summary>
    /// Returns every unacknowledged payment, lowest key first. The same rows come back on each call
    /// until UpdatePaymentHistory marks them.
    /// </summary>
    public RetrivePaymentHistory_RS RetrivePaymentHistory(RetrivePaymentHistory_RQ _PaymentHistory_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_PaymentHistory_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                return new RetrivePaymentHistory_RS
                {
                    Status = Success(),
                    _PaymentHistory = db.Query<PaymentHistory>(
                        "SELECT payment_key AS key, to_char(trans_date_time, 'YYYY-MM-DD HH24:MI:SS') AS trans_date_time, " +
                        "parent_key::text AS parent_key, customer_key::text AS customer_key, ref_number, amount " +
                        "FROM payment_history WHERE NOT acknowledged ORDER BY payment_key").ToList()
                };
        }, status => new RetrivePaymentHistory_RS { Status = status });
    }

    /// <summary>
    /// A reference already acknowledged still matches, so repeating the call succeeds; only an
    /// unknown reference answers 103.
    /// </summary>
    public UpdatePaymentHistory_RS UpdatePaymentHistory(UpdatePaymentHistory_RQ _UpdatePaymentHistory_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_UpdatePaymentHistory_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                if (db.Execute("UPDATE payment_history SET acknowledged = true WHERE ref_number = @reference",
                        new { reference = Required(_UpdatePaymentHistory_RQ.RefNumber, "RefNumber") }) == 0)
                    throw NotFound("RefNumber not found.");
            return new UpdatePaymentHistory_RS { Status = Success() };
        }, status => new UpdatePaymentHistory_RS { Status = status });
    }

    /// <summary>
    /// The student's totals within FromDate..ToDate (each day whole, either end open when not sent),
    /// with its balance of all time; payments count as credit and sales as debit.
    /// </summary>
    public FetchStudentDashboard_RS FetchStudentDashboard(FetchStudentDashboard_RQ _FetchStudentDashboard_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_FetchStudentDashboard_RQ.AuthKey);
            // ToDate becomes midnight at the start of the next day, and the queries compare with
            // <, so all of ToDate's day counts: a ToDate at 15:00 still takes a sale at 23:59 that
            // day. FromDate is compared as sent, time of day included.
            DateTime? to = OptionalDate(_FetchStudentDashboard_RQ.ToDate, "ToDate");
            var range = new
            {
                student = RequiredKey(_FetchStudentDashboard_RQ.CustomerKey, "CustomerKey"),
                from = OptionalDate(_FetchStudentDashboard_RQ.FromDate, "FromDate"),
                to = to == null ? (DateTime?)null : to.Value.Date.AddDays(1)
            };
            // {0} is the time column. The ::timestamp casts type the parameters for the IS NULL
            // tests, and a null @from or @to leaves that end of the range open.
            const string InRange = " (@from::timestamp IS NULL OR {0} >= @from) AND (@to::timestamp IS NULL OR {0} < @to) ";
            // Sales ends with AND so a range can follow it. The item query replaces its single
            // WHERE to add joins, which works only while SpendingOrder contains no WHERE.
            const string Sales = " FROM orders o WHERE o.customer_key = @student AND" + SpendingOrder + "AND";

            using (var db = OnlineDatabase.Open())
            {
                // This balance is of all time and ignores the range. The LEFT JOIN keeps a student
                // whose school matches no location.
                StudentDashboard dashboard = db.QueryFirstOrDefault<StudentDashboard>(
                    "SELECT c.first_name AS name, c.grade_name AS grade, l.location_name AS school_name, " + StudentBalanceColumn + " AS student_balance " +
                    "FROM customer c LEFT JOIN location l ON l.location_key = c.school_key WHERE c.customer_key = @student", range);
                if (dashboard == null)
                    throw NotFound("Student not found.");

                // Payments become credit rows and sales become debit rows. Sorting by the raw
                // timestamp, then by reference, keeps equal times in a fixed order.
                var dateWise = db.Query<DateWiseTransaction>(
                    "SELECT *, to_char(at, 'YYYY-MM-DD HH24:MI:SS') AS date_time FROM (SELECT trans_date_time AS at, 'Payment' AS transaction_type, 0 AS debit, amount AS credit, ref_number AS reference_number " +
                    "FROM payment_history WHERE customer_key = @student AND" + string.Format(InRange, "trans_date_time") +
                    "UNION ALL SELECT o.created_at, 'Sale', o.bill_amount, 0, o.bill_serial_no" + Sales + string.Format(InRange, "o.created_at") +
                    ") t ORDER BY at, reference_number", range).ToList();
                // One row per order line; a barcode with no matching product shows as its own
                // name.
                var itemWise = db.Query<ItemWiseTransaction>(
                    "SELECT to_char(o.created_at, 'YYYY-MM-DD HH24:MI:SS') AS date_time, 'Sale' AS transaction_type, COALESCE(p.product_name, l.product_barcode) AS product_name, " +
                    "l.amount AS debit, 0 AS credit, o.bill_serial_no AS reference_number" +
                    Sales.Replace("WHERE", "JOIN order_line l ON l.order_key = o.order_key LEFT JOIN product p ON p.barcode = l.product_barcode WHERE") +
                    string.Format(InRange, "o.created_at") + "ORDER BY o.created_at, o.order_key, l.serial_no", range).ToList();

                dashboard.TotalPayment = dateWise.Sum(row => row.Credit);
                dashboard.TotalSales = dateWise.Sum(row => row.Debit);
                // The largest spend on one product name in the range: lines Milk 20, Bun 15 and
                // Milk 10 give Milk 30 and Bun 15, so 30. With no lines, DefaultIfEmpty makes Max
                // return the type's default instead of throwing.
                dashboard.TopConsume = itemWise.GroupBy(row => row.ProductName).Select(product => product.Sum(row => row.Debit)).DefaultIfEmpty().Max();
                for (int index = 0; index < dateWise.Count; index++)
                    dateWise[index].SerialNo = index + 1;
                for (int index = 0; index < itemWise.Count; index++)
                    itemWise[index].SerialNo = index + 1;
                return new FetchStudentDashboard_RS { Status = Success(), StudentDashboard = dashboard, DateWiseTransaction = dateWise, ItemWiseTransaction = itemWise };
            }
        }, status => new FetchStudentDashboard_RS { Status = status });
    }

    /// <summary>
    /// Both columns are overwritten with what is sent, nulls included; 103 when no customer has the
    /// key.
    /// </summary>
    public OtherDetails_RS OtherDetails(OtherDetails_RQ _OtherDetails_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_OtherDetails_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                if (db.Execute("UPDATE customer SET allergies = @Allergies, daily_limit = @DailyLimit WHERE customer_key = @key",
                        new { _OtherDetails_RQ.Allergies, _OtherDetails_RQ.DailyLimit, key = RequiredKey(_OtherDetails_RQ.Key, "Key") }) == 0)
                    throw NotFound("Customer not found.");
            return new OtherDetails_RS { Status = Success() };
        }, status => new OtherDetails_RS { Status = status });
    }

    /// <summary>
    /// A pair that conflicts with a unique constraint of device_token is skipped and still answers
    /// Success.
    /// </summary>
    public DeviceToken_RS SaveDeviceToken(DeviceToken_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            using (var db = OnlineDatabase.Open())
                db.Execute("INSERT INTO device_token (email, device_token) VALUES (@email, @token) ON CONFLICT DO NOTHING",
                    new { email = Required(request.Email, "Email"), token = Required(request.DeviceToken, "DeviceToken") });
            return new DeviceToken_RS { Status = Success() };
        }, status => new DeviceToken_RS { Status = status });
    }

    /// <summary>Pushes the message to every device token of the email; the number sent.</summary>
    private static int PushToDevices(IDbConnection db, string email, string title, string body)
    {
        // Count calls Send once per token, in token order, and counts the true results, so a false
        // result does not stop the rest. An email without tokens, or a null one, gives 0.
        var sender = new PushNotificationSender();
        return db.Query<string>("SELECT device_token FROM device_token WHERE email = @email ORDER BY device_token", new { email })
            .Count(token => sender.Send(token, title, body));
    }

    public PurchaseNotification_RS SendPurchaseNotification(PurchaseNotification_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // The parent's email is used when it exists, else the customer's own. The tuple
                // fills by column position, and no row gives the default tuple, whose Key of 0
                // answers 103.
                var customer = db.QueryFirstOrDefault<(int Key, string Name, string Email)>(
                    "SELECT c.customer_key, c.first_name, COALESCE(p.email, c.email) FROM customer c LEFT JOIN customer p ON p.customer_key = c.parent_key " +
                    "WHERE c.customer_key = @key", new { key = RequiredKey(request.CustomerKey, "CustomerKey") });
                if (customer.Key == 0)
                    throw NotFound("Customer not found.");

                // Trim drops the space left by a null or empty name: a null name and Amount 12.5
                // give "made a purchase of 12.5". Sending no notices still answers Success.
                int sent = PushToDevices(db, customer.Email, "Purchase",
                    (customer.Name + " made a purchase of " + request.Amount.ToString(CultureInfo.InvariantCulture)).Trim());
                return new PurchaseNotification_RS { Status = Success(), Message = sent + " notification(s) sent.", NotificationsSent = sent };
            }
        }, status => new PurchaseNotification_RS { Status = status });
    }
}
