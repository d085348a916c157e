/*
 * Tests customer records and the menu and stock operations against rows the tests seed themselves.
 * Location inserts a named location and returns its key. Menu builds a full chain of main group,
 * sub group, sub segment and product named with one fresh id, stocks the product at a location,
 * and returns every key together with the barcode. Tests then post those keys, mostly as strings,
 * and compare the replies with the keys after ToString. Result codes follow the same pattern as
 * elsewhere: 1 when the call goes through, 101 for a wrong key, 102 for an out-of-range value and
 * 103 when nothing matches.
 */
using System.Linq;
using Xunit;
using TelsaNo.DineIn;

public class CustomerMenuTests : ServiceTest
{
    private static int Location(string name)
    {
        // The returned location_key is what the customer, menu and stock requests filter on.
        return Sql<int>("INSERT INTO location (location_name) VALUES (@name) RETURNING location_key", new { name });
    }

    /// <summary>A main group, sub group, sub segment and product, stocked at the location.</summary>
    private static (int Main, int Sub, int Segment, int Product, string Barcode) Menu(int location, decimal onHand = 4)
    {
        // The one id names every level and also serves as the product barcode, so a product can be
        // found by Menu(...).Barcode alone; onHand defaults to 4.
        string id = NewId();
        int main = Sql<int>("INSERT INTO main_group (main_group_name) VALUES (@id) RETURNING main_group_key", new { id });
        int sub = Sql<int>("INSERT INTO sub_group (main_group_key, sub_group_name, icon_name) VALUES (@main, @id, 'icon') RETURNING sub_group_key", new { main, id });
        int segment = Sql<int>("INSERT INTO sub_segment (sub_group_key, sub_segment_name) VALUES (@sub, @id) RETURNING sub_segment_key", new { sub, id });
        // Every product built here is named Tea and priced 2.5.
        int product = Sql<int>("INSERT INTO product (sub_segment_key, product_name, barcode, price) VALUES (@segment, 'Tea', @id, 2.5) RETURNING prod_key", new { segment, id });
        // Stock values follow the table's column order: location, product, quantity on hand.
        Sql<object>("INSERT INTO stock VALUES (@location, @product, @onHand)", new { location, product, onHand });
        return (main, sub, segment, product, id);
    }

    [Fact]
    public void A_created_customer_is_found_by_mobile_with_its_address_once()
    {
        string mobile = NewId();
        var customer = new { MobileNo = mobile, FirstName = "Ann", AddressDetails = new { City = "Doha" } };
        var created = Post<CreateCustomer_RS>("CreateCustomer", new { AuthKey = Key, CustomerDetails = customer });
        // The second create reuses the mobile without a name or address, and must return the
        // existing CustomerKey instead of creating another customer.
        var again = Post<CreateCustomer_RS>("CreateCustomer", new { AuthKey = Key, CustomerDetails = new { MobileNo = mobile } });

        var found = Post<Customer_RS>("Customer", new { AuthKey = Key, MobileNo = mobile });

        Assert.Equal(created.CustomerKey, again.CustomerKey);
        Assert.Equal(created.CustomerKey, found.CustomerDetails.CustomerKey);
        Assert.Equal("Ann", found.CustomerDetails.FirstName);
        // Assert.Single shows the repeated create added no address, so the one address still
        // carries the key from the first create.
        Assert.Equal(created.AddressKey, Assert.Single(found.CustomerDetails.AddressDetails).AddressKey);
        // An unknown mobile gets 103 and a wrong key gets 101.
        Assert.Equal("103", Post<Customer_RS>("Customer", new { AuthKey = Key, MobileNo = NewId() }).Status.ResultCode);
        Assert.Equal("101", Post<Customer_RS>("Customer", new { AuthKey = "wrong", MobileNo = mobile }).Status.ResultCode);
    }

    [Fact]
    public void An_address_is_updated_and_an_unknown_one_is_not_found()
    {
        var created = Post<CreateCustomer_RS>("CreateCustomer", new { AuthKey = Key, CustomerDetails = new { MobileNo = NewId(), AddressDetails = new { City = "Doha" } } });

        // The address is targeted by the AddressKey string returned at creation; the check below
        // parses it back to an int to read the row.
        var updated = Post<UpdateCustomerAddress_RS>("UpdateCustomerAddress", new { AuthKey = Key, created.AddressKey, AddressDetails = new { City = "Wakra" } });

        Assert.Equal("1", updated.Status.ResultCode);
        Assert.Equal("Wakra", Sql<string>("SELECT city FROM address WHERE address_key = @key", new { key = int.Parse(created.AddressKey) }));
        // AddressKey -1 matches no row and is answered with 103.
        Assert.Equal("103", Post<UpdateCustomerAddress_RS>("UpdateCustomerAddress", new { AuthKey = Key, AddressKey = "-1", AddressDetails = new { City = "x" } }).Status.ResultCode);
    }

    [Fact]
    public void A_customer_is_found_by_location_only_after_sync()
    {
        string mobile = NewId();
        Post<CreateCustomer_RS>("CreateCustomer", new { AuthKey = Key, CustomerDetails = new { MobileNo = mobile } });
        string location = Location("Sync " + mobile).ToString();
        // The new location has no customers yet, so a lookup filtered by it gives 103 even though
        // the customer exists; after SyncCustomer the same lookup gives 1.
        Assert.Equal("103", Post<Customer_RS>("Customer", new { AuthKey = Key, MobileNo = mobile, LocationKey = location }).Status.ResultCode);

        Assert.Equal("1", Post<SyncCustomer_RS>("SyncCustomer", new { AuthKey = Key }).Status.ResultCode);

        Assert.Equal("1", Post<Customer_RS>("Customer", new { AuthKey = Key, MobileNo = mobile, LocationKey = location }).Status.ResultCode);
    }

    [Fact]
    public void Menu_levels_follow_their_parents_and_the_location_menu()
    {
        int location = Location("Menu");
        var menu = Menu(location);
        // A second menu at another location lets the test check filtering: MainGroup for the first
        // location must list only its own main group.
        var elsewhere = Menu(Location("Other"));

        var mains = Post<MainGroup_RS>("MainGroup", new { AuthKey = Key, LocationKey = location.ToString() }).MainGroup;
        var subs = Post<SubGroup_RS>("SubGroup", new { AuthKey = Key, MainGroupKey = menu.Main.ToString() }).SubGroup;
        var segments = Post<SubSegment_RS>("SubSegment", new { AuthKey = Key, SubGroupKey = menu.Sub.ToString() }).SubSegment;
        // MenuHierarchy takes no location and includes the other location's branch, which must
        // hold exactly one sub group with one sub segment.
        var tree = Post<MenuHierarchy_RS>("MenuHierarchy", new { AuthKey = Key }).MainGroups;

        Assert.Equal(new[] { menu.Main.ToString() }, mains.Select(m => m.MainGroupKey));
        Assert.Equal(menu.Sub.ToString(), Assert.Single(subs).SubGroupKey);
        Assert.Equal(menu.Segment.ToString(), Assert.Single(segments).SubSegmentKey);
        var branch = tree.Single(m => m.MainGroupKey == elsewhere.Main.ToString());
        Assert.Equal(elsewhere.Segment.ToString(), Assert.Single(Assert.Single(branch.SubGroups).SubSegments).SubSegmentKey);
    }

    [Fact]
    public void Products_and_stock_are_grouped_by_location_and_filtered()
    {
        int first = Location("A" + NewId()), second = Location("B" + NewId());
        var menu = Menu(first, 4);
        // The same product is also stocked at the second location with 7, giving two stock rows
        // for one barcode.
        Sql<object>("INSERT INTO stock VALUES (@second, @Product, 7)", new { second, menu.Product });

        var all = Post<Product_RS>("Product", new { AuthKey = Key, menu.Barcode }).ItemDetails;
        var one = Post<Product_RS>("Product", new { AuthKey = Key, LocationKey = second.ToString(), SubSegmentKey = menu.Segment.ToString() }).ItemDetails;
        var stock = Post<CheckStock_RS>("CheckStock", new { AuthKey = Key, menu.Barcode }).StockDetails;
        // LocationKey is sent here as a number rather than a string.
        var online = Post<FetchProductOnline_RS>("FetchProductOnline", new { AuthKey = Key, LocationKey = first }).Products;

        // A barcode lookup without a location returns items grouped per location, so two groups
        // for the two stock rows.
        Assert.Equal(2, all.Count);
        Assert.Equal("Tea", all[0].Products.Single().ProductName);
        // Filtering by the second location and the segment leaves one group with one product whose
        // quantity is 7.
        Assert.Equal(7m, Assert.Single(Assert.Single(one).Products).OnHandQty);
        // Stock comes back one group per location, first location (4) before second (7).
        Assert.Equal(new[] { 4m, 7m }, stock.Select(s => Assert.Single(s.ProductDetails).OnHandQty));
        Assert.Equal(menu.Product, Assert.Single(online).ProdKey);
    }

    [Fact]
    public void A_months_day_menu_is_listed_and_a_month_out_of_range_refused()
    {
        int location = Location("Days");
        var menu = Menu(location);
        // The day-menu row is for February 2026 with posted and date3 set; date4 is left at its
        // default.
        Sql<object>("INSERT INTO day_menu (location_key, prod_key, month, posted, date3) VALUES (@location, @Product, '2026-02-01', true, true)", new { location, menu.Product });

        var days = Post<FetchDaywiseProductOnline_RS>("FetchProductOnlineDayWise", new { AuthKey = Key, LocationKey = location, Month = 2, Year = 2026 });

        var day = Assert.Single(days.Products);
        // Only the flags set in the row are true, so Date4 must be false.
        Assert.True(day.Date3 && day.Posted && !day.Date4);
        Assert.Equal("icon", day.SubGroupIconName);
        // OnHandQty comes from the stock row Menu inserted, 4 by default.
        Assert.Equal(4m, day.OnHandQty);
        // Month 13 is refused with 102 rather than returning an empty list.
        Assert.Equal("102", Post<FetchDaywiseProductOnline_RS>("FetchProductOnlineDayWise", new { AuthKey = Key, LocationKey = location, Month = 13, Year = 2026 }).Status.ResultCode);
    }
}
