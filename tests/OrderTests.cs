/*
 * Covers the order lifecycle: placing online orders with loyalty points, cancelling, status
 * updates from outside systems, deliveries, and bulk orders split into delivery days. Orders go
 * through the service, while Balance and Status read the database directly, so each test checks
 * what was stored and not only what was answered. Every reference and mobile comes from NewId,
 * which keeps rows from different tests apart in the shared database.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class OrderTests : ServiceTest
{
    /// <summary>
    /// Places two lines worth 10 and 5, a service charge of 2 and a bill discount of 1, and
    /// optionally redeems points. Remarks is "r" so that the cancellation tests can check what
    /// happens to it.
    /// </summary>
    private static OnlineOrder_RS Place(string orderRef, string mobile, decimal redeem = 0)
    {
        return Post<OnlineOrder_RS>("OnlineOrder", new
        {
            AuthKey = Key, OrderKey = orderRef, BillDiscAmount = 1m, LoyaltyPoints = redeem, Remarks = "r",
            CustomerDetails = new { MobileNo = mobile },
            OrderDetails = new[] { new { SerialNo = 1, Price = 5m, Quantity = 2m, Amount = 10m }, new { SerialNo = 2, Price = 5m, Quantity = 1m, Amount = 5m } },
            OtherDetails = new[] { new { Key = 1, Name = "Service", Amount = 2m } }
        });
    }

    private static decimal Balance(string mobile)
    {
        // Sums every loyalty row of the customer with this mobile; COALESCE turns no rows into 0
        // instead of null.
        return Sql<decimal>("SELECT COALESCE(sum(point), 0) FROM loyalty l JOIN customer c USING (customer_key) WHERE c.mobile_no = @mobile", new { mobile });
    }

    private static string Status(string orderRef)
    {
        // Takes the row with the highest order_key, so if a reference has several rows the newest
        // one is read.
        return Sql<string>("SELECT status FROM orders WHERE order_ref = @orderRef ORDER BY order_key DESC LIMIT 1", new { orderRef });
    }

    [Fact]
    public void An_online_order_earns_and_redeems_points_and_shows_its_status()
    {
        string orderRef = NewId(), mobile = NewId();

        var placed = Place(orderRef, mobile, redeem: 3);

        Assert.Equal("1", placed.Status.ResultCode);
        // The test expects 16 earned points, and redeeming 3 of them leaves 16 - 3 = 13 in the
        // balance.
        Assert.Equal(16m, decimal.Parse(placed.TotalEarnedPoints, System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal(13m, Balance(mobile));
        Assert.Equal("Placed", Post<OrderStatus_RS>("OrderStatus", new { AuthKey = Key, OrderKey = orderRef }).OrderStatus.Status);
        // The OMS lookup also needs the mobile; a mobile that did not place the order gives 103.
        Assert.Equal("Placed", Post<OMSOrderStatus_RS>("OMSOrderStatus", new { AuthKey = Key, OrderKey = orderRef, MobileNumber = mobile }).OrderStatus);
        Assert.Equal("103", Post<OMSOrderStatus_RS>("OMSOrderStatus", new { AuthKey = Key, OrderKey = orderRef, MobileNumber = NewId() }).Status.ResultCode);
        Assert.Equal("101", Post<OrderStatus_RS>("OrderStatus", new { AuthKey = "x", OrderKey = orderRef }).Status.ResultCode);
    }

    [Fact]
    public void Cancelling_reverses_the_points_once()
    {
        string orderRef = NewId(), mobile = NewId();
        var placed = Place(orderRef, mobile);

        var cancelled = Post<CancelOrder_RS>("CancelOrder", new { AuthKey = Key, OrderKey = orderRef });

        // Cancelling answers with the same bill serial the order was placed under.
        Assert.Equal(placed.BillSerialNo, cancelled.BillSerialNo);
        Assert.Equal("Cancelled", Status(orderRef));
        // The remarks given when the order was placed survive the cancellation.
        Assert.Equal("r", Sql<string>("SELECT remarks FROM orders WHERE order_ref = @orderRef", new { orderRef }));
        // The earned points are reversed, so the balance falls back to 0.
        Assert.Equal(0m, Balance(mobile));
        // Cancelling an order that is already cancelled gives 102 and an unknown reference gives
        // 103, so the points are reversed only once.
        Assert.Equal("102", Post<CancelOrder_RS>("CancelOrder", new { AuthKey = Key, OrderKey = orderRef }).Status.ResultCode);
        Assert.Equal("103", Post<CancelOrder_RS>("CancelOrder", new { AuthKey = Key, OrderKey = NewId() }).Status.ResultCode);
    }

    [Fact]
    public void An_OMS_status_update_sends_one_WhatsApp_message()
    {
        string orderRef = NewId();
        Place(orderRef, NewId());
        // Messages are written to this file as one JSON object per line; the test only reads it.
        string outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox", "whatsapp.jsonl");
        var update = new { order_id = orderRef, mobile_no = "555", template_name = "order_update", status_desc = "Ready", received_amount = "16" };

        var answer = Post<TelsaNo.DineIn.UpdateOrderStatusOMS_RS>("UpdateOrderStatusOMS", update);

        Assert.Equal("1", answer._SendWhatsAppMessage.Status.ResultCode);
        Assert.Equal("Ready", Status(orderRef));
        // Exactly one line may mention this order's unique reference, so a repeated message fails
        // here while lines from other tests are ignored.
        Assert.Single(File.ReadAllLines(outbox), line => line.Contains(orderRef));
        // An unknown order_id gives 103.
        Assert.Equal("103", Post<TelsaNo.DineIn.UpdateOrderStatusOMS_RS>("UpdateOrderStatusOMS", new { order_id = NewId(), mobile_no = "555", template_name = "t", status_desc = "Ready" })._Status.ResultCode);
    }

    [Fact]
    public void A_delivery_is_stored_with_its_charge_and_follows_its_status()
    {
        string key = NewId();
        var delivery = new
        {
            AuthKey = Key, CustomerDetails = new { CustomerName = "Bo", MobileNo = NewId() }, BillHeader = new { CCMHdrKey = key, OpenedBy = "web" },
            BillDetails = new[] { new { LineNumber = "1", ProductBarcode = "b", SellingPrice = "6.25", Quantity = "2", Amount = "12.50" } },
            DeliveryDetails = new { DeliveryCharge = "3" }
        };

        Assert.Equal("1", Post<Delivery_RS>("Delivery", delivery)._Status.ResultCode);
        var status = Post<DeliveryStatus_RS>("DeliveryStatus", new { CCMHdrKey = key, OrderStatus = "OnTheWay", DriverName = "Sam" });

        Assert.Equal("1", status._Status.ResultCode);
        // The stored bill amount is the 12.50 line plus the delivery charge of 3, which gives
        // 15.5.
        Assert.Equal(15.5m, Sql<decimal>("SELECT bill_amount FROM orders WHERE order_ref = @key", new { key }));
        // OrderStatus returns the driver named in the status update.
        Assert.Equal("Sam", Post<OrderStatus_RS>("OrderStatus", new { AuthKey = Key, OrderKey = key }).OrderStatus.DriverName);
        // Posting the same CCMHdrKey again gives 102.
        Assert.Equal("102", Post<Delivery_RS>("Delivery", delivery)._Status.ResultCode);
        // A charge written with a comma, "3,5", does not parse and gives 102.
        Assert.Equal("102", Post<Delivery_RS>("Delivery", new { AuthKey = Key, delivery.CustomerDetails, BillHeader = new { CCMHdrKey = NewId() }, DeliveryDetails = new { DeliveryCharge = "3,5" } })._Status.ResultCode);
        // A status for an unknown CCMHdrKey gives 103.
        Assert.Equal("103", Post<DeliveryStatus_RS>("DeliveryStatus", new { CCMHdrKey = NewId(), OrderStatus = "x" })._Status.ResultCode);
    }

    [Fact]
    public void Grubtech_changes_the_status_and_cancels_through_CancelOrder()
    {
        string orderRef = NewId(), mobile = NewId();
        Place(orderRef, mobile);

        Assert.Equal("1", Post<TelsaNo.DineIn.OrderResponse>("AcceptOrder", new { ExternalReferenceId = orderRef }).Status.ResultCode);
        Assert.Equal("Accepted", Status(orderRef));
        Assert.Equal("1", Post<TelsaNo.DineIn.OrderResponse>("CancelOrderGrubTech", new { ExternalReferenceId = orderRef, Reason = "closed" }).Status.ResultCode);

        // The cancel reason replaces "r" as the remarks of the cancelled row.
        Assert.Equal("closed", Sql<string>("SELECT remarks FROM orders WHERE order_ref = @orderRef AND status = 'Cancelled'", new { orderRef }));
        // Cancelling this way reverses the earned points, just as CancelOrder does.
        Assert.Equal(0m, Balance(mobile));
        // An unknown ExternalReferenceId gives 103.
        Assert.Equal("103", Post<TelsaNo.DineIn.OrderResponse>("StartOrder", new { ExternalReferenceId = NewId() }).Status.ResultCode);
    }

    [Fact]
    public void Bulk_days_are_saved_rescheduled_and_replaced()
    {
        // The first day carries its own reference, day, and the second is sent without one.
        string orderRef = NewId(), day = orderRef + "-a";
        var line = new[] { new { SerialNo = 1, Price = 4m, Quantity = 1m, Amount = 4m } };
        var saved = Post<SaveBulkOrder_RS>("SaveBulkOrder", new
        {
            AuthKey = Key, OrderRef = orderRef, CustomerDetails = new { MobileNo = NewId() },
            OrderDays = new object[] { new { DeliveryDate = "2026-09-01", DetailOrderRef = day, OrderDetails = line }, new { DeliveryDate = "2026-09-02", OrderDetails = line } }
        });
        Assert.Equal(2, saved.TotalDays);
        // A second save under the same OrderRef gives 102.
        Assert.Equal("102", Post<SaveBulkOrder_RS>("SaveBulkOrder", new { AuthKey = Key, OrderRef = orderRef, CustomerDetails = new { MobileNo = "1" } }).Status.ResultCode);
        var twoLines = new[] { line[0], line[0] };
        Func<string, int> lines = r => Sql<int>("SELECT count(*) FROM order_line JOIN orders USING (order_key) WHERE order_ref = @r", new { r });

        var moved = Post<UpdateBulkOrder_RS>("UpdateBulkOrder", new
        {
            AuthKey = Key, OrderRef = orderRef, RescheduleOnly = true,
            OrderDays = new object[] { new { DeliveryDate = "2026-09-05", DetailOrderRef = day, OrderDetails = twoLines }, new { DeliveryDate = "2026-09-06", OrderDetails = line } }
        });
        // With RescheduleOnly only the day that names a DetailOrderRef is counted, and it keeps
        // one line although two are sent; only its date moves.
        Assert.Equal(1, moved.UpdatedDays);
        Assert.Equal(1, lines(day));
        Assert.Equal(new DateTime(2026, 9, 5), Sql<DateTime>("SELECT delivery_date FROM orders WHERE order_ref = @day", new { day }));

        var replaced = Post<UpdateBulkOrder_RS>("UpdateBulkOrder", new
        {
            AuthKey = Key, OrderRef = orderRef,
            OrderDays = new object[] { new { DeliveryDate = "2026-09-05", DetailOrderRef = day, NewDetailOrderRef = day + "b", OrderDetails = twoLines }, new { DeliveryDate = "2026-09-07", OrderDetails = line } }
        });
        // Without RescheduleOnly both days count: the named day is renamed to NewDetailOrderRef
        // with its two lines, and the day without a reference is stored under orderRef + "-3".
        Assert.Equal(2, replaced.UpdatedDays);
        Assert.Equal(2, lines(day + "b"));
        Assert.Equal(1, lines(orderRef + "-3"));
        Assert.Equal("103", Post<UpdateBulkOrder_RS>("UpdateBulkOrder", new { AuthKey = Key, OrderRef = NewId() }).Status.ResultCode);
    }

    [Fact]
    public void A_TastyGo_status_reaches_a_bulk_day_only()
    {
        string orderRef = NewId();
        Post<SaveBulkOrder_RS>("SaveBulkOrder", new { AuthKey = Key, OrderRef = orderRef, CustomerDetails = new { MobileNo = NewId() }, OrderDays = new[] { new { DeliveryDate = "2026-09-01" } } });

        // A day saved without a DetailOrderRef is stored under orderRef + "-1", and the status
        // must name that reference.
        Assert.Equal("1", Post<TastyGoStatus_RS>("UpdateTastyGoOrderStatus", new { AuthKey = Key, DetailOrderRef = orderRef + "-1", Status = "Delivered" }).Status.ResultCode);
        Assert.Equal("Delivered", Status(orderRef + "-1"));
        // The bulk order's own reference is not a day, so it gives 103.
        Assert.Equal("103", Post<TastyGoStatus_RS>("UpdateTastyGoOrderStatus", new { AuthKey = Key, DetailOrderRef = orderRef, Status = "Delivered" }).Status.ResultCode);
    }
}
