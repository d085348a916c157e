/*
 * Keeps loyalty points per customer, where earning, redeeming, converting and cancelling each
 * write or reverse point rows. Vouchers and generated gift vouchers are served from one voucher
 * table. FindCustomer resolves a customer from any mix of key, mobile number and code, and
 * LoyaltyBalance adds up the rows. The four read operations share the private Loyalty method and
 * copy its fields into their own response types. Gift vouchers are voucher rows flagged is_gift_bf
 * whose serial comes from a sequence, and GiftVoucherColumns shapes them the same way for the
 * insert and fetch answers.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn.Properties;

/// <summary>
/// Loyalty points (signed rows whose sum is the balance) and vouchers, of which gift vouchers are
/// one kind.
/// </summary>
public partial class Service
{
    /// <summary>
    /// Every criterion given must match the same customer, and blank strings count as absent. With
    /// no criterion at all, the first condition is false, min() yields null and the answer is not
    /// found. Example: key 5 combined with a mobile number that belongs to customer 7 finds
    /// nothing. Otherwise the lowest matching key is returned.
    /// </summary>
    private static int FindCustomer(IDbConnection db, int? customerKey, string mobileNo = null, string code = null)
    {
        int? found = db.ExecuteScalar<int?>(
            "SELECT min(customer_key) FROM customer WHERE (@customerKey IS NOT NULL OR @mobileNo IS NOT NULL OR @code IS NOT NULL) " +
            "AND (@customerKey IS NULL OR customer_key = @customerKey) AND (@mobileNo IS NULL OR mobile_no = @mobileNo) " +
            "AND (@code IS NULL OR code = @code)",
            new { customerKey, mobileNo = string.IsNullOrWhiteSpace(mobileNo) ? null : mobileNo, code = string.IsNullOrWhiteSpace(code) ? null : code });
        if (found == null)
            throw NotFound("Customer not found.");
        return found.Value;
    }

    private static decimal LoyaltyBalance(IDbConnection db, int customer)
    {
        // COALESCE turns the null sum of a customer with no rows into 0.
        return db.ExecuteScalar<decimal>("SELECT COALESCE(sum(point), 0) FROM loyalty WHERE customer_key = @customer", new { customer });
    }

    public LoyaltyPoint_RS LoyaltyPoint(LoyaltyPoint_RQ _LoyaltyPoint_RQ)
    {
        return Answer(() =>
        {
            Customer_Details details = _LoyaltyPoint_RQ.CustomerDetails ?? new Customer_Details();
            using (var db = OnlineDatabase.Open())
            {
                // A positive CustKey takes precedence. Otherwise the key, mobile number and code
                // in CustomerDetails are all applied together through FindCustomer.
                int customer = _LoyaltyPoint_RQ.CustKey > 0 ? FindCustomer(db, _LoyaltyPoint_RQ.CustKey)
                    : FindCustomer(db, OptionalKey(details.CustomerKey, "CustomerKey"), details.MobileNo, details.Code);
                // IsCancel 1 hands this customer and the required TransHdrKey to ReverseLoyalty
                // and ignores the earned and redeemed points. Any other value records the points.
                if (_LoyaltyPoint_RQ.IsCancel == 1)
                {
                    ReverseLoyalty(db, "customer_key = @customer AND trans_hdr_key = @transHdrKey",
                        new { customer, transHdrKey = Required(_LoyaltyPoint_RQ.TransHdrKey, "TransHdrKey") });
                }
                else
                {
                    // Both rows are written when both values are nonzero, with redeemed points
                    // passed as a negative. Example: a bill earning 50 and redeeming 20 passes 50
                    // and -20 to AddLoyalty. A zero value writes no row.
                    if (_LoyaltyPoint_RQ.EarnedPoints != 0)
                        AddLoyalty(db, customer, _LoyaltyPoint_RQ.EarnedPoints, "Earned", _LoyaltyPoint_RQ.BillAmount, _LoyaltyPoint_RQ.TransHdrKey, _LoyaltyPoint_RQ.OrderKey);
                    if (_LoyaltyPoint_RQ.RedeemPoints != 0)
                        AddLoyalty(db, customer, -_LoyaltyPoint_RQ.RedeemPoints, "Redeemed", _LoyaltyPoint_RQ.BillAmount, _LoyaltyPoint_RQ.TransHdrKey, _LoyaltyPoint_RQ.OrderKey);
                }

                // The customer is read after the writes, so the answer's balance includes the rows
                // this call added. QuerySingle fits because FindCustomer has already proved the
                // key exists.
                Customer_Details answer = db.QuerySingle<Customer_Details>(
                    "SELECT customer_key::text AS customer_key, trim(concat_ws(' ', first_name, last_name)) AS customer_name, mobile_no, code " +
                    "FROM customer WHERE customer_key = @customer", new { customer });
                answer.LoyaltyPoint = LoyaltyBalance(db, customer).ToString(CultureInfo.InvariantCulture);
                return new LoyaltyPoint_RS { _Status = Success(), CustomerDetails = answer };
            }
        }, status => new LoyaltyPoint_RS { _Status = status });
    }

    public GetMultiplier_RS GetMultiplier(int cust_key)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
            {
                // A null result covers both a missing customer and a null loyalty_multiplier
                // column, and both answer not found.
                decimal? multiplier = db.ExecuteScalar<decimal?>("SELECT loyalty_multiplier FROM customer WHERE customer_key = @cust_key", new { cust_key });
                if (multiplier == null)
                    throw NotFound("Customer not found.");
                return new GetMultiplier_RS { Status = Success(), Multiplier = multiplier.Value };
            }
        }, status => new GetMultiplier_RS { Status = status });
    }

    /// <summary>
    /// The one code path of the Check and Get loyalty operations: the balance, its worth at
    /// PointValue, and each row when asked.
    /// </summary>
    private static GetLoyaltyHistory_RS Loyalty(string authKey, string customerKey, string mobileNo, bool withHistory)
    {
        return Answer(() =>
        {
            CheckAuthKey(authKey);
            using (var db = OnlineDatabase.Open())
            {
                // The Check operations pass a null mobile number, so they look up by key alone.
                int customer = FindCustomer(db, OptionalKey(customerKey, "CustomerKey"), mobileNo);
                decimal balance = LoyaltyBalance(db, customer);
                // EarnedPoint is the whole balance, not only the earned rows, and EarnedAmount
                // prices it at the PointValue setting: 120 points at 0.5 give 60. History rows
                // come in loyalty_key order and are null when not asked for.
                return new GetLoyaltyHistory_RS
                {
                    Status = Success(),
                    EarnedPoint = balance,
                    EarnedAmount = balance * Settings.Default.PointValue,
                    LoyaltyHistory = !withHistory ? null : db.Query<(string Type, decimal Point, DateTime Date)>(
                        "SELECT type, point, created_at FROM loyalty WHERE customer_key = @customer ORDER BY loyalty_key", new { customer })
                        .Select(row => new LoyaltyHistory { Type = row.Type, Point = row.Point, Date = DateTimeText(row.Date) }).ToList()
                };
            }
        }, status => new GetLoyaltyHistory_RS { Status = status });
    }

    public CheckLoyaltyPoint_RS CheckLoyaltyPoint(CheckLoyaltyPoint_RQ _CheckLoyaltyPoint_RQ)
    {
        // The ?. lets a null request reach Loyalty's checks inside Answer instead of failing here.
        var loyalty = Loyalty(_CheckLoyaltyPoint_RQ?.AuthKey, _CheckLoyaltyPoint_RQ?.CustomerKey, null, false);
        return new CheckLoyaltyPoint_RS { Status = loyalty.Status, EarnedPoint = loyalty.EarnedPoint, EarnedAmount = loyalty.EarnedAmount };
    }

    public GetLoyaltyPoint_RS GetLoyaltyPoint(GetLoyaltyPoint_RQ _GetLoyaltyPoint_RQ)
    {
        var loyalty = Loyalty(_GetLoyaltyPoint_RQ?.AuthKey, _GetLoyaltyPoint_RQ?.CustomerKey, _GetLoyaltyPoint_RQ?.MobileNo, false);
        return new GetLoyaltyPoint_RS { Status = loyalty.Status, EarnedPoint = loyalty.EarnedPoint, EarnedAmount = loyalty.EarnedAmount };
    }

    public CheckLoyaltyHistory_RS CheckLoyaltyHistory(CheckLoyaltyHistory_RQ _CheckLoyaltyHistory_RQ)
    {
        var loyalty = Loyalty(_CheckLoyaltyHistory_RQ?.AuthKey, _CheckLoyaltyHistory_RQ?.CustomerKey, null, true);
        return new CheckLoyaltyHistory_RS
        {
            Status = loyalty.Status, EarnedPoint = loyalty.EarnedPoint, EarnedAmount = loyalty.EarnedAmount, LoyaltyHistory = loyalty.LoyaltyHistory
        };
    }

    public GetLoyaltyHistory_RS GetLoyaltyHistory(GetLoyaltyHistory_RQ _GetLoyaltyHistory_RQ)
    {
        // GetLoyaltyHistory_RS is Loyalty's own result type, so it is returned without copying.
        return Loyalty(_GetLoyaltyHistory_RQ?.AuthKey, _GetLoyaltyHistory_RQ?.CustomerKey, _GetLoyaltyHistory_RQ?.MobileNo, true);
    }

    public ConvertLoyaltyPoint_RS ConvertLoyaltyPoint(ConvertLoyaltyPoint_RQ _ConvertLoyaltyPoint_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_ConvertLoyaltyPoint_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                int customer = FindCustomer(db, RequiredKey(_ConvertLoyaltyPoint_RQ.CustomerKey, "CustomerKey"));
                // A conversion may not exceed the balance. Example: with a balance of 100,
                // converting 100 is allowed and converting 101 is refused. The Converted row
                // stores the points as a negative, together with the amount and the discount code.
                if (_ConvertLoyaltyPoint_RQ.LoyaltyPoint > LoyaltyBalance(db, customer))
                    throw Invalid("LoyaltyPoint exceeds the balance.");
                AddLoyalty(db, customer, -_ConvertLoyaltyPoint_RQ.LoyaltyPoint, "Converted", _ConvertLoyaltyPoint_RQ.LoyaltyAmt, null, null, _ConvertLoyaltyPoint_RQ.DiscountCode);
            }
            return new ConvertLoyaltyPoint_RS { Status = Success() };
        }, status => new ConvertLoyaltyPoint_RS { Status = status });
    }

    #region Vouchers
    public InsertVoucher_RS InsertVoucher(InsertVoucher_RQ _InsertVoucher_RQ)
    {
        return Answer(() =>
        {
            // Serial, amount and dates are validated before any connection opens. The one
            // anonymous object supplies both @serial for the duplicate check and the insert's
            // parameters.
            var voucher = new
            {
                serial = Required(_InsertVoucher_RQ.VoucherSerialNo, "VoucherSerialNo"),
                _InsertVoucher_RQ.BillSerialNo,
                amount = Amount(_InsertVoucher_RQ.Amount, "Amount"),
                created = OptionalDate(_InsertVoucher_RQ.CreatedDate, "CreatedDate"),
                valid = OptionalDate(_InsertVoucher_RQ.ValidDate, "ValidDate"),
                _InsertVoucher_RQ.TransHdrId,
                _InsertVoucher_RQ.GVTypeKey
            };
            using (var db = OnlineDatabase.Open())
            {
                // A serial that is already present is refused before the insert.
                if (db.ExecuteScalar<int>("SELECT count(*) FROM voucher WHERE voucher_serial_no = @serial", voucher) > 0)
                    throw Invalid("VoucherSerialNo already exists.");
                db.Execute("INSERT INTO voucher (voucher_serial_no, bill_serial_no, amount, created_date, valid_date, trans_hdr_id, gv_type_key) " +
                           "VALUES (@serial, @BillSerialNo, @amount, @created, @valid, @TransHdrId, @GVTypeKey)", voucher);
            }
            return new InsertVoucher_RS { _Status = Success() };
        }, status => new InsertVoucher_RS { _Status = status });
    }

    public RetriveVoucher_RS RetriveVoucher(RetriveVoucher_RQ _RetriveVoucher_RQ)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
            {
                // A missing voucher gives the default tuple with a null Serial. The created and
                // used times keep their time of day, while the valid date is shown as a date only.
                var voucher = db.QueryFirstOrDefault<(string Serial, decimal Amount, DateTime? Created, DateTime? Valid, DateTime? Used)>(
                    "SELECT voucher_serial_no, amount, created_date, valid_date, used_date FROM voucher WHERE voucher_serial_no = @serial",
                    new { serial = Required(_RetriveVoucher_RQ.VoucherSerialNo, "VoucherSerialNo") });
                if (voucher.Serial == null)
                    throw NotFound("Voucher not found.");
                return new RetriveVoucher_RS
                {
                    _Status = Success(),
                    _VoucherDetails = new VoucherDetails
                    {
                        VoucherSerialNo = voucher.Serial,
                        Amount = voucher.Amount.ToString(CultureInfo.InvariantCulture),
                        CreatedDate = DateTimeText(voucher.Created),
                        ValidDate = DateText(voucher.Valid),
                        UsedDate = DateTimeText(voucher.Used)
                    }
                };
            }
        }, status => new RetriveVoucher_RS { _Status = status });
    }

    public UpdateUserVoucher_RS UpdateUsedVoucher(UpdateUserVoucher_RQ _UpdateUserVoucher_RQ)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
                if (db.Execute("UPDATE voucher SET used_date = now() WHERE voucher_serial_no = @serial AND used_date IS NULL",
                        new { serial = Required(_UpdateUserVoucher_RQ.VoucherSerialNo, "VoucherSerialNo") }) == 0)
                    throw NotFound("Voucher not found or already used.");
            return new UpdateUserVoucher_RS { _Status = Success() };
        }, status => new UpdateUserVoucher_RS { _Status = status });
    }

    /// <summary>
    /// The trailing space lets a WHERE clause be appended directly. The aliases and text formatting
    /// shape each row for VoucherBFDetails, with the amount as text and both dates in fixed
    /// formats.
    /// </summary>
    private const string GiftVoucherColumns =
        "SELECT voucher_serial_no AS gv_serial_no, amount::text, to_char(valid_date, 'YYYY-MM-DD') AS valid_date, " +
        "to_char(created_date, 'YYYY-MM-DD HH24:MI:SS') AS issued_date FROM voucher ";

    public InsertGiftVoucherBF_RS InsertGiftVoucherBF(InsertGiftVoucherBF_RQ _InsertGiftVoucherBF_RQ)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
            {
                // Amount and validity come from settings, not the request. The serial is GV
                // followed by the next sequence value, and valid_date is now plus the configured
                // days, so with 30 days the voucher runs out 30 days after it is made. The new row
                // is then read back through GiftVoucherColumns so the answer is formatted like a
                // fetch.
                string serial = db.ExecuteScalar<string>(
                    "INSERT INTO voucher (voucher_serial_no, amount, created_date, valid_date, trans_hdr_id, is_gift_bf) " +
                    "VALUES ('GV' || nextval('gift_voucher_no_seq'), @amount, now(), now() + make_interval(days => @days), @transHdrId, true) " +
                    "RETURNING voucher_serial_no",
                    new { amount = Settings.Default.GiftVoucherBFAmount, days = Settings.Default.GiftVoucherBFValidDays, transHdrId = Required(_InsertGiftVoucherBF_RQ.TransHdrId, "TransHdrId") });
                return new InsertGiftVoucherBF_RS
                {
                    _Status = Success(),
                    _VoucherDetails = db.QuerySingle<VoucherBFDetails>(GiftVoucherColumns + "WHERE voucher_serial_no = @serial", new { serial })
                };
            }
        }, status => new InsertGiftVoucherBF_RS { _Status = status });
    }

    public FetchGiftVoucherBF_RS FetchGiftVoucherBF(FetchGiftVoucherBF_RQ _FetchGiftVoucherBF_RQ)
    {
        return Answer(() =>
        {
            // Returns every gift voucher for TransHdrId, oldest first, or an empty list when there
            // is none.
            using (var db = OnlineDatabase.Open())
                return new FetchGiftVoucherBF_RS
                {
                    _Status = Success(),
                    _VoucherDetails = db.Query<VoucherBFDetails>(GiftVoucherColumns + "WHERE is_gift_bf AND trans_hdr_id = @transHdrId ORDER BY created_date, voucher_serial_no",
                        new { transHdrId = Required(_FetchGiftVoucherBF_RQ.TransHdrId, "TransHdrId") }).ToList()
                };
        }, status => new FetchGiftVoucherBF_RS { _Status = status });
    }
    #endregion
}
