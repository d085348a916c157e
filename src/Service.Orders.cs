/*
 * Creates orders, changes their status, cancels them and reads their status back. Every order is
 * one orders row found by order_ref, with its lines, payments and extra charges in side tables
 * keyed by order_key. A bulk order is a parent row, and each of its days is a child row pointing
 * to it through parent_order_key. Creating methods open a transaction, save the customer with
 * SaveCustomer, insert the order with OrderInsert and its children with the shared helpers, then
 * commit; a transaction disposed without commit stores none of it. Status changes go through
 * FindOrder, which takes the newest row with a given order_ref, and loyalty is kept as signed rows
 * that a cancel offsets with opposite ones.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn;
using WhatsApp_MetaAPIs;
using WhatsApp_MetaAPIs.Models.Request;

/// <summary>
/// Orders of every source in one table: online, delivery, Grubtech and bulk, whose days are orders
/// of their own under the bulk order. order_ref holds the caller's key for the order.
/// </summary>
public partial class Service
{
    /// <summary>
    /// Status that every new order and every bulk day starts with.
    /// </summary>
    private const string NewOrderStatus = "Placed";

    /// <summary>
    /// RETURNING order_key hands the new key back through ExecuteScalar, and callers need it to
    /// attach lines and payments. Every caller supplies all thirteen parameters, passing null or 0
    /// for those its source lacks.
    /// </summary>
    private const string OrderInsert =
        "INSERT INTO orders (order_ref, parent_order_key, location_key, customer_key, address_key, source, status, remarks, " +
        "order_by, delivery_date, bill_amount, bill_disc_amount, delivery_charge) VALUES (@orderRef, @parent, @location, " +
        "@customer, @address, @source, @status, @remarks, @orderBy, @deliveryDate, @billAmount, @billDisc, @deliveryCharge) " +
        "RETURNING order_key";

    /// <summary>
    /// The parameter names mix a line's own property names with order, caption and vat. So every
    /// caller projects its lines into an object carrying exactly these names.
    /// </summary>
    private const string LineInsert =
        "INSERT INTO order_line (order_key, serial_no, product_barcode, modifier_caption, price, quantity, disc_amount, " +
        "vat_amount, amount, remarks) VALUES (@order, @SerialNo, @ProductBarcode, @caption, @Price, @Quantity, " +
        "@DiscAmount, @vat, @Amount, @Remarks)";

    /// <summary>
    /// caption and vat stay null for these lines. Given a sequence, Dapper runs the insert once per
    /// element; a null list becomes an empty one and inserts nothing.
    /// </summary>
    private static void InsertLines(IDbConnection db, int order, IEnumerable<OrderDetails> lines)
    {
        db.Execute(LineInsert, (lines ?? Enumerable.Empty<OrderDetails>()).Select(line => new
        {
            order, line.SerialNo, line.ProductBarcode, caption = (string)null, line.Price, line.Quantity, line.DiscAmount,
            vat = (decimal?)null, line.Amount, line.Remarks
        }));
    }

    /// <summary>
    /// The insert names no columns, so the five values must follow order_payment's column order. A
    /// null list inserts nothing.
    /// </summary>
    private static void InsertPayments(IDbConnection db, int order, IEnumerable<PaymentDetails> payments)
    {
        db.Execute("INSERT INTO order_payment VALUES (@order, @PaymentType, @Amount, @CreditCardType, @CreditCardRemarks)",
            (payments ?? Enumerable.Empty<PaymentDetails>()).Select(payment => new
            {
                order, payment.PaymentType, payment.Amount, payment.CreditCardType, payment.CreditCardRemarks
            }));
    }

    /// <summary>
    /// Adds one signed loyalty row; callers pass a negative point to take points away.
    /// </summary>
    private static void AddLoyalty(IDbConnection db, int customer, decimal point, string type, decimal? amount, string transHdrKey, int? order, string discountCode = null)
    {
        db.Execute("INSERT INTO loyalty (customer_key, point, type, amount, trans_hdr_key, order_key, discount_code) " +
                   "VALUES (@customer, @point, @type, @amount, @transHdrKey, @order, @discountCode)",
            new { customer, point, type, amount, transHdrKey, order, discountCode });
    }

    /// <summary>Adds an opposite row for each loyalty row that the condition picks.</summary>
    private static void ReverseLoyalty(IDbConnection db, string condition, object values)
    {
        // Copies each matching row with point and amount negated and type Cancelled, so the copied
        // rows and their originals sum to zero. condition is SQL text whose parameters come from
        // values.
        db.Execute("INSERT INTO loyalty (customer_key, point, type, amount, trans_hdr_key, order_key) " +
                   "SELECT customer_key, -point, 'Cancelled', -amount, trans_hdr_key, order_key FROM loyalty WHERE " + condition, values);
    }

    /// <summary>The newest order with the caller's key (of a bulk order's days only, when asked).</summary>
    private static int? FindOrder(IDbConnection db, string orderRef, bool dayOrder = false)
    {
        // max over no rows gives NULL, which comes back as null. With dayOrder false the second
        // term is always true. With it true, only rows with a parent match, so a bulk order's
        // parent row is never picked.
        return db.ExecuteScalar<int?>(
            "SELECT max(order_key) FROM orders WHERE order_ref = @orderRef AND (NOT @dayOrder OR parent_order_key IS NOT NULL)",
            new { orderRef, dayOrder });
    }

    /// <summary>
    /// A null note keeps the note already stored.
    /// </summary>
    private static void SetOrderStatus(IDbConnection db, string orderRef, string status, string note = null, bool dayOrder = false)
    {
        int? order = FindOrder(db, orderRef, dayOrder);
        if (order == null)
            throw NotFound("Order not found.");
        db.Execute("UPDATE orders SET status = @status, status_note = COALESCE(@note, status_note) WHERE order_key = @order",
            new { status, note, order });
    }

    public OnlineOrder_RS OnlineOrder(OnlineOrder_RQ _OnlineOrder_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_OnlineOrder_RQ.AuthKey);
            int? location = OptionalKey(_OnlineOrder_RQ.LocationKey, "LocationKey");
            var deliveryDate = OptionalDate(_OnlineOrder_RQ.DeliveryDate, "DeliveryDate");
            // Line amounts plus other charges minus the bill discount, with a missing list counted
            // as zero. For example, lines of 10 and 20, a charge of 5 and a discount of 3 give 32.
            decimal billAmount = (_OnlineOrder_RQ.OrderDetails ?? new List<OrderDetails>()).Sum(line => line.Amount)
                + (_OnlineOrder_RQ.OtherDetails ?? new List<OtherDetails>()).Sum(other => other.Amount) - _OnlineOrder_RQ.BillDiscAmount;

            using (var db = OnlineDatabase.Open())
            using (var transaction = db.BeginTransaction())
            {
                // SaveCustomer runs on this connection while the transaction is open and returns
                // the customer key and an optional address key.
                var customer = SaveCustomer(db, _OnlineOrder_RQ.CustomerDetails);
                // Online orders have no parent and no delivery charge. OrderKey is stored as
                // order_ref, which later calls use to find the order.
                int order = db.ExecuteScalar<int>(OrderInsert, new
                {
                    orderRef = _OnlineOrder_RQ.OrderKey, parent = (int?)null, location, customer = customer.Customer, address = customer.Address,
                    source = "Online", status = NewOrderStatus, remarks = _OnlineOrder_RQ.Remarks, orderBy = _OnlineOrder_RQ.OrderBy, deliveryDate,
                    billAmount, billDisc = _OnlineOrder_RQ.BillDiscAmount, deliveryCharge = 0m
                });
                InsertLines(db, order, _OnlineOrder_RQ.OrderDetails);
                InsertPayments(db, order, _OnlineOrder_RQ.PaymentDetails);
                // Like order_payment, order_other is inserted without a column list, so the values
                // follow the table's column order.
                db.Execute("INSERT INTO order_other VALUES (@order, @Key, @Name, @Amount, @VATAmount)",
                    (_OnlineOrder_RQ.OtherDetails ?? new List<OtherDetails>()).Select(other => new { order, other.Key, other.Name, other.Amount, other.VATAmount }));

                // Redeemed points are stored negated, so redeeming 50 adds a row of -50; zero adds
                // no row.
                if (_OnlineOrder_RQ.LoyaltyPoints != 0)
                    AddLoyalty(db, customer.Customer, -_OnlineOrder_RQ.LoyaltyPoints, "Redeemed", null, null, order);
                // Earned points are the bill amount times the customer's loyalty_multiplier, so 32
                // at a multiplier of 0.05 earns 1.6. The earned row is added even when it is zero
                // and records the bill amount it came from.
                decimal earned = billAmount * db.ExecuteScalar<decimal>(
                    "SELECT loyalty_multiplier FROM customer WHERE customer_key = @Customer", new { customer.Customer });
                AddLoyalty(db, customer.Customer, earned, "Earned", billAmount, null, order);
                transaction.Commit();

                // bill_serial_no is not among the inserted columns, so it is read back from the
                // stored row. The points use the invariant culture, so their decimal separator is
                // always a dot.
                return new OnlineOrder_RS
                {
                    Status = Success(),
                    BillSerialNo = db.ExecuteScalar<string>("SELECT bill_serial_no FROM orders WHERE order_key = @order", new { order }),
                    TotalEarnedPoints = earned.ToString(CultureInfo.InvariantCulture)
                };
            }
        }, status => new OnlineOrder_RS { Status = status });
    }

    /// <summary>
    /// Cancel does the work; this wrapper adds the auth check and the response wrapping.
    /// </summary>
    public CancelOrder_RS CancelOrder(CancelOrder_RQ _CancelOrder_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_CancelOrder_RQ.AuthKey);
            return Cancel(_CancelOrder_RQ);
        }, status => new CancelOrder_RS { Status = status });
    }

    /// <summary>
    /// Cancels the order OrderKey (ExternalReferenceId when it comes from Grubtech), keeping the
    /// Remarks (the Reason) when sent, and reverses its loyalty rows.
    /// </summary>
    private static CancelOrder_RS Cancel(CancelOrder_RQ request)
    {
        // OrderKey wins over ExternalReferenceId when both are sent.
        string orderRef = Required(request.OrderKey ?? request.ExternalReferenceId, "OrderKey");
        using (var db = OnlineDatabase.Open())
        using (var transaction = db.BeginTransaction())
        {
            int? order = FindOrder(db, orderRef);
            if (order == null)
                throw NotFound("Order not found.");
            // The status is read so that a second cancel fails instead of offsetting the loyalty
            // rows again.
            var current = db.QuerySingle<(string Status, string BillSerialNo)>(
                "SELECT status, bill_serial_no FROM orders WHERE order_key = @order", new { order });
            if (current.Status == "Cancelled")
                throw Invalid("Order is already cancelled.");

            // Remarks wins over Reason. When neither is sent, COALESCE keeps the stored remarks.
            db.Execute("UPDATE orders SET status = 'Cancelled', remarks = COALESCE(@remarks, remarks) WHERE order_key = @order",
                new { remarks = request.Remarks ?? request.Reason, order });
            // Offsets every loyalty row of the order, both redeemed and earned, in the same
            // transaction as the status change.
            ReverseLoyalty(db, "order_key = @order", new { order });
            transaction.Commit();
            return new CancelOrder_RS { Status = Success(), BillSerialNo = current.BillSerialNo };
        }
    }

    public OrderStatus_RS OrderStatus(OrderStatus_RQ _OrderStatus_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_OrderStatus_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // Newest order with the OrderKey, limited to one location when LocationKey is
                // sent. The row fills OrderStatus from status and driver_name.
                OrderStatus status = db.QueryFirstOrDefault<OrderStatus>(
                    "SELECT status, driver_name FROM orders WHERE order_ref = @orderRef AND (@location IS NULL OR location_key = @location) " +
                    "ORDER BY order_key DESC LIMIT 1",
                    new { orderRef = Required(_OrderStatus_RQ.OrderKey, "OrderKey"), location = OptionalKey(_OrderStatus_RQ.LocationKey, "LocationKey") });
                if (status == null)
                    throw NotFound("Order not found.");
                return new OrderStatus_RS { Status = Success(), OrderStatus = status };
            }
        }, status => new OrderStatus_RS { Status = status });
    }

    public OMSOrderStatus_RS OMSOrderStatus(OMSOrderStatus_RQ _OMSOrderStatus_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_OMSOrderStatus_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // Same newest-order lookup, but the order only counts when its customer's
                // mobile_no equals MobileNumber, and only the status text comes back.
                string status = db.QueryFirstOrDefault<string>(
                    "SELECT o.status FROM orders o JOIN customer c ON c.customer_key = o.customer_key " +
                    "WHERE o.order_ref = @orderRef AND c.mobile_no = @mobile ORDER BY o.order_key DESC LIMIT 1",
                    new { orderRef = Required(_OMSOrderStatus_RQ.OrderKey, "OrderKey"), mobile = Required(_OMSOrderStatus_RQ.MobileNumber, "MobileNumber") });
                if (status == null)
                    throw NotFound("Order not found.");
                return new OMSOrderStatus_RS { Status = Success(), OrderStatus = status };
            }
        }, status => new OMSOrderStatus_RS { Status = status });
    }

    public UpdateOrderStatusOMS_RS UpdateOrderStatusOMS(UpdateOrderStatusOMS_RQ _UpdateOrderStatusOMS_RQ)
    {
        return Answer(() =>
        {
            // The connection is disposed before the message is sent, so the status change stays
            // stored whatever the send returns.
            using (var db = OnlineDatabase.Open())
                SetOrderStatus(db, Required(_UpdateOrderStatusOMS_RQ.order_id, "order_id"), Required(_UpdateOrderStatusOMS_RQ.status_desc, "status_desc"));

            // Template parameters are positional: order_id, then status_desc, then
            // received_amount.
            bool sent = new WhatsAppClient().SendTemplateMessage(new TemplateMessageRequest
            {
                To = _UpdateOrderStatusOMS_RQ.mobile_no,
                TemplateName = _UpdateOrderStatusOMS_RQ.template_name,
                Parameters = new List<string> { _UpdateOrderStatusOMS_RQ.order_id, _UpdateOrderStatusOMS_RQ.status_desc, _UpdateOrderStatusOMS_RQ.received_amount }
            });
            // A failed send still gives an overall success; only the nested message status carries
            // code 102.
            return new UpdateOrderStatusOMS_RS
            {
                _Status = Success(),
                _SendWhatsAppMessage = new SendWhatsAppMessage_RS { Status = sent ? Success() : Failed("102", "The message was not sent: mobile_no and template_name are required.") }
            };
        }, status => new UpdateOrderStatusOMS_RS { _Status = status });
    }

    public Delivery_RS Delivery(Delivery_RQ _Delivery_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_Delivery_RQ.AuthKey);
            if (_Delivery_RQ.BillHeader == null)
                throw Invalid("BillHeader is required.");
            string orderRef = Required(_Delivery_RQ.BillHeader.CCMHdrKey, "CCMHdrKey");
            // Every line field is converted before the connection opens, so a bad value in any
            // line fails the call with nothing written. Each projected line already carries the
            // names LineInsert expects, including caption and vat, which this source fills.
            var lines = (_Delivery_RQ.BillDetails ?? new List<BillDetails>()).Select(line => new
            {
                SerialNo = (int?)OptionalKey(line.LineNumber, "LineNumber"),
                line.ProductBarcode,
                caption = line.ModifierCaption,
                Price = Amount(line.SellingPrice, "SellingPrice"),
                Quantity = Amount(line.Quantity, "Quantity"),
                DiscAmount = Amount(line.ItemDiscAmount, "ItemDiscAmount"),
                vat = (decimal?)Amount(line.VATAmount, "VATAmount"),
                Amount = Amount(line.Amount, "Amount"),
                Remarks = (string)null
            }).ToList();
            // With no DeliveryDetails, the charge is 0.
            decimal deliveryCharge = _Delivery_RQ.DeliveryDetails == null ? 0m : Amount(_Delivery_RQ.DeliveryDetails.DeliveryCharge, "DeliveryCharge");

            // Maps the incoming customer and address to the shapes SaveCustomer takes: Location
            // goes to Area and Address to Remarks. A missing customer becomes an empty one, and a
            // missing address stays null.
            Customer_Details customer = _Delivery_RQ.CustomerDetails ?? new Customer_Details();
            Address_Details address = _Delivery_RQ.AddressDetails;
            var details = new CustomerDetails
            {
                CustomerKey = customer.CustomerKey,
                FirstName = customer.CustomerName,
                MobileNo = customer.MobileNo,
                AddressDetails = address == null ? null : new AddressDetails
                {
                    AddressKey = address.AddressKey, BuildingName = address.Building, StreetName = address.Street, Area = address.Location, Remarks = address.Address
                }
            };

            using (var db = OnlineDatabase.Open())
            using (var transaction = db.BeginTransaction())
            {
                // A second delivery with the same CCMHdrKey is rejected inside the transaction,
                // before anything is inserted.
                if (FindOrder(db, orderRef) != null)
                    throw Invalid("CCMHdrKey is already used.");
                var keys = SaveCustomer(db, details);
                // The bill amount includes the delivery charge, so lines of 15.5 and 4.5 with a
                // charge of 2 give 22. Location and delivery date stay null.
                int order = db.ExecuteScalar<int>(OrderInsert, new
                {
                    orderRef, parent = (int?)null, location = (int?)null, customer = keys.Customer, address = keys.Address,
                    source = "Delivery", status = NewOrderStatus, remarks = _Delivery_RQ.BillHeader.BillRemarks, orderBy = _Delivery_RQ.BillHeader.OpenedBy,
                    deliveryDate = (System.DateTime?)null, billAmount = lines.Sum(line => line.Amount) + deliveryCharge, billDisc = 0m, deliveryCharge
                });
                // The lines are projected again only to add the new order key.
                db.Execute(LineInsert, lines.Select(line => new
                {
                    order, line.SerialNo, line.ProductBarcode, line.caption, line.Price, line.Quantity, line.DiscAmount, line.vat, line.Amount, line.Remarks
                }));
                transaction.Commit();
            }
            return new Delivery_RS { _Status = Success() };
        }, status => new Delivery_RS { _Status = status });
    }

    public DeliveryStatus_RS DeliveryStatus(DeliveryStatus_RQ _DeliveryStatus_RQ)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
            {
                string key = Required(_DeliveryStatus_RQ.CCMHdrKey, "CCMHdrKey");
                // Throws NotFound for an unknown key before any other field is written.
                SetOrderStatus(db, key, Required(_DeliveryStatus_RQ.OrderStatus, "OrderStatus"));
                // FindOrder returns the same newest order that SetOrderStatus just changed. Every
                // field the caller leaves null keeps its stored value through COALESCE.
                db.Execute("UPDATE orders SET driver_name = COALESCE(@DriverName, driver_name), " +
                           "delivery_start = COALESCE(@DeliveryStartDateTime, delivery_start), delivery_end = COALESCE(@DeliveryEndDateTime, delivery_end), " +
                           "closed_by = COALESCE(@ClosedBy, closed_by), bill_end = COALESCE(@BillEndDateTime, bill_end) WHERE order_key = @order",
                    new { _DeliveryStatus_RQ.DriverName, _DeliveryStatus_RQ.DeliveryStartDateTime, _DeliveryStatus_RQ.DeliveryEndDateTime, _DeliveryStatus_RQ.ClosedBy, _DeliveryStatus_RQ.BillEndDateTime, order = FindOrder(db, key) });
            }
            return new DeliveryStatus_RS { _Status = Success() };
        }, status => new DeliveryStatus_RS { _Status = status });
    }

    #region Grubtech
    /// <summary>
    /// Shared by the order-state callbacks below. It sets the given status on the newest order with
    /// ExternalReferenceId and keeps Reason, or Note when Reason is null, as the status note.
    /// </summary>
    private static OrderResponse GrubtechStatus(OrderRequest request, string status)
    {
        return Answer(() =>
        {
            using (var db = OnlineDatabase.Open())
                SetOrderStatus(db, Required(request.ExternalReferenceId, "ExternalReferenceId"), status, request.Reason ?? request.Note);
            return new OrderResponse { Status = Success() };
        }, failed => new OrderResponse { Status = failed });
    }

    public OrderResponse AcceptOrder(OrderRequest request)
    {
        return GrubtechStatus(request, "Accepted");
    }

    public OrderResponse RejectOrder(OrderRequest request)
    {
        return GrubtechStatus(request, "Rejected");
    }

    public OrderResponse CancelOrderGrubTech(OrderRequest request)
    {
        // Maps the callback onto CancelOrder_RQ with OrderKey left null, so Cancel falls back to
        // ExternalReferenceId. With no Remarks, Cancel stores Reason as the remarks, and only
        // Cancel's status is returned.
        return Answer(() => new OrderResponse
        {
            Status = Cancel(new CancelOrder_RQ
            {
                Id = request.Id, ExternalReferenceId = request.ExternalReferenceId, AcceptedAt = request.AcceptedAt, Reason = request.Reason, Note = request.Note
            }).Status
        }, status => new OrderResponse { Status = status });
    }

    public OrderResponse StartOrder(OrderRequest request)
    {
        return GrubtechStatus(request, "Started");
    }

    public OrderResponse DispatchedOrder(OrderRequest request)
    {
        return GrubtechStatus(request, "Dispatched");
    }

    public OrderResponse PreparedOrder(OrderRequest request)
    {
        return GrubtechStatus(request, "Prepared");
    }

    public OrderResponse CompletedOrder(OrderRequest request)
    {
        return GrubtechStatus(request, "Completed");
    }
    #endregion

    #region Bulk orders
    /// <summary>Adds one day order under the bulk order, with its lines.</summary>
    private static void AddDay(IDbConnection db, int bulk, (int Customer, int? Address) customer, int? location, string orderRef, BulkOrderDay day)
    {
        // The day takes location and customer from the parent and points to it through parent. Its
        // bill amount is the sum of its own line amounts.
        int order = db.ExecuteScalar<int>(OrderInsert, new
        {
            orderRef, parent = bulk, location, customer = customer.Customer, address = customer.Address, source = "Bulk",
            status = NewOrderStatus, remarks = (string)null, orderBy = (string)null, deliveryDate = OptionalDate(day.DeliveryDate, "DeliveryDate"),
            billAmount = (day.OrderDetails ?? new List<OrderDetails>()).Sum(line => line.Amount), billDisc = 0m, deliveryCharge = 0m
        });
        InsertLines(db, order, day.OrderDetails);
    }

    public SaveBulkOrder_RS SaveBulkOrder(SaveBulkOrder_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            string orderRef = Required(request.OrderRef, "OrderRef");
            int? location = OptionalKey(request.LocationKey, "LocationKey");
            var days = request.OrderDays ?? new List<BulkOrderDay>();
            using (var db = OnlineDatabase.Open())
            using (var transaction = db.BeginTransaction())
            {
                // Only the parent reference is checked for earlier use, not the day references.
                if (FindOrder(db, orderRef) != null)
                    throw Invalid("OrderRef already exists.");
                var customer = SaveCustomer(db, request.CustomerDetails);
                // The parent's bill amount is the sum of all days' line amounts, so days of 40 and
                // 60 give 100.
                int bulk = db.ExecuteScalar<int>(OrderInsert, new
                {
                    orderRef, parent = (int?)null, location, customer = customer.Customer, address = customer.Address, source = "Bulk",
                    status = NewOrderStatus, remarks = request.Remarks, orderBy = request.OrderBy, deliveryDate = (System.DateTime?)null,
                    billAmount = days.Sum(day => (day.OrderDetails ?? new List<OrderDetails>()).Sum(line => line.Amount)), billDisc = 0m, deliveryCharge = 0m
                });
                // Payments belong to the parent, not to the days.
                InsertPayments(db, bulk, request.PaymentDetails);
                // A day without DetailOrderRef gets the parent reference and its one-based
                // position, so for OrderRef B7 the second day becomes B7-2.
                for (int index = 0; index < days.Count; index++)
                    AddDay(db, bulk, customer, location, days[index].DetailOrderRef ?? orderRef + "-" + (index + 1), days[index]);
                transaction.Commit();
            }
            return new SaveBulkOrder_RS { Status = Success(), OrderRef = orderRef, TotalDays = days.Count };
        }, status => new SaveBulkOrder_RS { Status = status });
    }

    /// <summary>
    /// Days with a known DetailOrderRef are moved to their DeliveryDate (and NewDetailOrderRef) and,
    /// unless RescheduleOnly, get the new lines; days without one are added, unless RescheduleOnly.
    /// </summary>
    public UpdateBulkOrder_RS UpdateBulkOrder(UpdateBulkOrder_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            string orderRef = Required(request.OrderRef, "OrderRef");
            int updated = 0;
            using (var db = OnlineDatabase.Open())
            using (var transaction = db.BeginTransaction())
            {
                // Only the newest top-level bulk row with this reference is used.
                var bulk = db.QueryFirstOrDefault<(int Order, int? Location, int Customer, int? Address)>(
                    "SELECT order_key, location_key, customer_key, address_key FROM orders WHERE order_ref = @orderRef " +
                    "AND parent_order_key IS NULL AND source = 'Bulk' ORDER BY order_key DESC LIMIT 1", new { orderRef });
                // When no row matches, QueryFirstOrDefault returns a default tuple, and its order
                // key 0 means not found.
                if (bulk.Order == 0)
                    throw NotFound("OrderRef not found.");

                // The current day count seeds the numbering of added days. ++dayCount raises it
                // before use, so with 3 days the next added one becomes OrderRef-4.
                int dayCount = db.ExecuteScalar<int>("SELECT count(*) FROM orders WHERE parent_order_key = @Order", new { bulk.Order });
                foreach (BulkOrderDay day in request.OrderDays ?? new List<BulkOrderDay>())
                {
                    // A new day is added only when RescheduleOnly is false; a skipped one is not
                    // counted in updated.
                    if (day.DetailOrderRef == null)
                    {
                        if (request.RescheduleOnly)
                            continue;
                        AddDay(db, bulk.Order, (bulk.Customer, bulk.Address), bulk.Location, orderRef + "-" + ++dayCount, day);
                        updated++;
                        continue;
                    }

                    // The DetailOrderRef must belong to a child of this bulk order. An unknown one
                    // is skipped without error and not counted.
                    int? order = db.ExecuteScalar<int?>("SELECT max(order_key) FROM orders WHERE order_ref = @DetailOrderRef AND parent_order_key = @Order",
                        new { day.DetailOrderRef, bulk.Order });
                    if (order == null)
                        continue;
                    // A null date or NewDetailOrderRef keeps the stored value.
                    db.Execute("UPDATE orders SET delivery_date = COALESCE(@date, delivery_date), order_ref = COALESCE(@NewDetailOrderRef, order_ref) WHERE order_key = @order",
                        new { date = OptionalDate(day.DeliveryDate, "DeliveryDate"), day.NewDetailOrderRef, order });
                    if (!request.RescheduleOnly)
                    {
                        // Lines are replaced wholesale: the old ones are deleted, the new ones
                        // inserted, and the day's bill amount becomes their sum. An empty or
                        // missing list leaves the day with no lines and amount 0.
                        db.Execute("DELETE FROM order_line WHERE order_key = @order", new { order });
                        InsertLines(db, order.Value, day.OrderDetails);
                        db.Execute("UPDATE orders SET bill_amount = @amount WHERE order_key = @order",
                            new { amount = (day.OrderDetails ?? new List<OrderDetails>()).Sum(line => line.Amount), order });
                    }
                    updated++;
                }
                // Runs after every day is handled, so the parent's amount sums all its days,
                // including those not in this request. Days of 40 and 60 with the first changed to
                // 50 give 110, and with no days COALESCE gives 0.
                db.Execute("UPDATE orders SET bill_amount = (SELECT COALESCE(sum(bill_amount), 0) FROM orders WHERE parent_order_key = @Order) WHERE order_key = @Order",
                    new { bulk.Order });
                transaction.Commit();
            }
            return new UpdateBulkOrder_RS { Status = Success(), OrderRef = orderRef, UpdatedDays = updated };
        }, status => new UpdateBulkOrder_RS { Status = status });
    }

    public TastyGoStatus_RS UpdateTastyGoOrderStatus(TastyGoStatus_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            // dayOrder is true, so only a bulk order's day rows can match, never the parent row.
            using (var db = OnlineDatabase.Open())
                SetOrderStatus(db, Required(request.DetailOrderRef, "DetailOrderRef"), Required(request.Status, "Status"), dayOrder: true);
            return new TastyGoStatus_RS { Status = Success() };
        }, status => new TastyGoStatus_RS { Status = status });
    }
    #endregion
}
