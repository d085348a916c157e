/*
 * Serves the menu as read-only queries: flat lists of main groups, sub groups and sub segments,
 * the full tree without stock, products and stock grouped by location, and two product lists for
 * one location. Every public method calls CheckAuthKey inside Answer, opens its own connection and
 * returns a response whose Status is Success(). Otherwise the response is built by the second
 * lambda, which holds only the status Answer gives it. The SQL is pieced together from the shared
 * constants MenuJoins, OnLocationMenu and ProductFilters, so a change to one of them reaches
 * several queries. Optional filters are sent as NULL, and each WHERE term turns itself off when
 * its parameter is NULL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn;

/// <summary>
/// The menu tree (main group, sub group, sub segment, product) and stock. A product is on a
/// location's menu when it has a stock row there; every filter applies only when it is sent.
/// </summary>
public partial class Service
{
    /// <summary>
    /// Walks a product up to its main group through sub segment and sub group, with the aliases p,
    /// s, g and m that every query using it relies on. It starts with " FROM" and ends with a
    /// space, so it fits between a select list and the next JOIN or WHERE without extra spacing.
    /// </summary>
    private const string MenuJoins =
        " FROM product p JOIN sub_segment s ON s.sub_segment_key = p.sub_segment_key" +
        " JOIN sub_group g ON g.sub_group_key = s.sub_group_key JOIN main_group m ON m.main_group_key = g.main_group_key ";

    /// <summary>The level's rows that hold a product on the location's menu, when one is sent.</summary>
    private const string OnLocationMenu =
        " (@location IS NULL OR EXISTS (SELECT 1" + MenuJoins + "JOIN stock st ON st.prod_key = p.prod_key " +
        "WHERE st.location_key = @location AND {0})) ";

    /// <summary>
    /// Uses the stock alias st besides the MenuJoins aliases, so it only fits a query that joins
    /// stock. Each term drops out when its parameter is NULL, so sending no filter returns every
    /// stock row of every location.
    /// </summary>
    private const string ProductFilters =
        " WHERE (@location IS NULL OR st.location_key = @location) AND (@main IS NULL OR m.main_group_key = @main)" +
        " AND (@sub IS NULL OR g.sub_group_key = @sub) AND (@segment IS NULL OR s.sub_segment_key = @segment)" +
        " AND (@barcode IS NULL OR p.barcode = @barcode) ";

    /// <summary>
    /// With a LocationKey, lists only main groups that reach at least one product stocked there.
    /// OnLocationMenu's {0} is filled with m.main_group_key = x.main_group_key, which ties the
    /// subquery's own m alias to the outer row x. Without that condition, one stocked product
    /// anywhere would let every group through.
    /// </summary>
    public MainGroup_RS MainGroup(MainGroup_RQ _MainGroup_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_MainGroup_RQ.AuthKey);
            // The ::text casts hand the integer keys over as strings. Ordering by name and then by
            // key keeps rows with equal names in a fixed order.
            using (var db = OnlineDatabase.Open())
                return new MainGroup_RS
                {
                    Status = Success(),
                    MainGroup = db.Query<MainGroup>(
                        "SELECT main_group_key::text AS main_group_key, main_group_name FROM main_group x WHERE" +
                        string.Format(OnLocationMenu, "m.main_group_key = x.main_group_key") + "ORDER BY main_group_name, main_group_key",
                        new { location = OptionalKey(_MainGroup_RQ.LocationKey, "LocationKey") }).ToList()
                };
        }, status => new MainGroup_RS { Status = status });
    }

    /// <summary>
    /// Same shape as MainGroup, with MainGroupKey narrowing the rows as well. Both filters are
    /// optional and combine with AND: LocationKey 5 and MainGroupKey 2 return the sub groups of
    /// main group 2 that hold a product stocked at location 5.
    /// </summary>
    public SubGroup_RS SubGroup(SubGroup_RQ _SubGroup_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_SubGroup_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                return new SubGroup_RS
                {
                    Status = Success(),
                    SubGroup = db.Query<SubGroup>(
                        "SELECT sub_group_key::text AS sub_group_key, sub_group_name FROM sub_group x WHERE (@main IS NULL OR main_group_key = @main) AND" +
                        string.Format(OnLocationMenu, "g.sub_group_key = x.sub_group_key") + "ORDER BY sub_group_name, sub_group_key",
                        new
                        {
                            location = OptionalKey(_SubGroup_RQ.LocationKey, "LocationKey"),
                            main = OptionalKey(_SubGroup_RQ.MainGroupKey, "MainGroupKey")
                        }).ToList()
                };
        }, status => new SubGroup_RS { Status = status });
    }

    /// <summary>
    /// Sub segments carry only their sub group key, so sub_group is joined as y to let MainGroupKey
    /// filter them. The alias y stays apart from the g alias that OnLocationMenu uses inside its
    /// subquery.
    /// </summary>
    public SubSegment_RS SubSegment(SubSegment_RQ _SubSegment_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_SubSegment_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                return new SubSegment_RS
                {
                    Status = Success(),
                    SubSegment = db.Query<SubSegment>(
                        "SELECT x.sub_segment_key::text AS sub_segment_key, x.sub_segment_name FROM sub_segment x " +
                        "JOIN sub_group y ON y.sub_group_key = x.sub_group_key WHERE (@main IS NULL OR y.main_group_key = @main) " +
                        "AND (@sub IS NULL OR x.sub_group_key = @sub) AND" +
                        string.Format(OnLocationMenu, "s.sub_segment_key = x.sub_segment_key") + "ORDER BY x.sub_segment_name, x.sub_segment_key",
                        new
                        {
                            location = OptionalKey(_SubSegment_RQ.LocationKey, "LocationKey"),
                            main = OptionalKey(_SubSegment_RQ.MainGroupKey, "MainGroupKey"),
                            sub = OptionalKey(_SubSegment_RQ.SubGroupKey, "SubGroupKey")
                        }).ToList()
                };
        }, status => new SubSegment_RS { Status = status });
    }

    /// <summary>
    /// Builds the whole tree in three queries rather than one per node. Stock and location play no
    /// part here, so groups with no products still appear.
    /// </summary>
    public MenuHierarchy_RS MenuHierarchy(MenuHierarchy_RQ _MenuHierarchy_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_MenuHierarchy_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // Sub segments are read first and indexed by sub group key. ToLookup runs the
                // query at once, so the lookup is full before the sub group projection below reads
                // it. Dapper fills the value tuple by column position, so the select order must
                // match the tuple.
                var segments = db.Query<(int SubGroupKey, int Key, string Name)>(
                    "SELECT sub_group_key, sub_segment_key, sub_segment_name FROM sub_segment ORDER BY sub_segment_name, sub_segment_key")
                    .ToLookup(x => x.SubGroupKey, x => new MenuSubSegment { SubSegmentKey = x.Key.ToString(), SubSegmentName = x.Name });
                // Each sub group takes its segments from the lookup. A lookup returns an empty
                // sequence for a key it lacks, so a sub group without segments gets an empty list,
                // not null.
                var subGroups = db.Query<(int MainGroupKey, int SubGroupKey, string Name)>(
                    "SELECT main_group_key, sub_group_key, sub_group_name FROM sub_group ORDER BY sub_group_name, sub_group_key")
                    .ToLookup(x => x.MainGroupKey, x => new MenuSubGroup
                    {
                        SubGroupKey = x.SubGroupKey.ToString(),
                        SubGroupName = x.Name,
                        SubSegments = segments[x.SubGroupKey].ToList()
                    });
                // Main groups come last and pick their sub groups the same way. A lookup keeps its
                // elements in source order, so every level keeps its query's name-then-key order.
                return new MenuHierarchy_RS
                {
                    Status = Success(),
                    MainGroups = db.Query<(int Key, string Name)>(
                        "SELECT main_group_key, main_group_name FROM main_group ORDER BY main_group_name, main_group_key")
                        .Select(x => new MenuMainGroup { MainGroupKey = x.Key.ToString(), MainGroupName = x.Name, SubGroups = subGroups[x.Key].ToList() })
                        .ToList()
                };
            }
        }, status => new MenuHierarchy_RS { Status = status });
    }

    /// <summary>
    /// Returns stocked products with their menu path, one block per location. A product stocked at
    /// three locations appears three times, once under each.
    /// </summary>
    public Product_RS Product(Product_RQ _Product_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_Product_RQ.AuthKey);
            // A blank or whitespace-only barcode counts as not sent, and a sent one is trimmed, so
            // " 123 " matches barcode 123.
            var filters = new
            {
                location = OptionalKey(_Product_RQ.LocationKey, "LocationKey"),
                main = OptionalKey(_Product_RQ.MainGroupKey, "MainGroupKey"),
                sub = OptionalKey(_Product_RQ.SubGroupKey, "SubGroupKey"),
                segment = OptionalKey(_Product_RQ.SubSegmentKey, "SubSegmentKey"),
                barcode = string.IsNullOrWhiteSpace(_Product_RQ.Barcode) ? null : _Product_RQ.Barcode.Trim()
            };
            using (var db = OnlineDatabase.Open())
            {
                // Dapper splits each row at main_group_key. location_name, the only column before
                // it, becomes the string and the rest fills Products. So location_name must stay
                // first, and main_group_key must start the product columns.
                var rows = db.Query<string, Products, KeyValuePair<string, Products>>(
                    "SELECT l.location_name, m.main_group_key::text AS main_group_key, m.main_group_name, " +
                    "g.sub_group_key::text AS sub_group_key, g.sub_group_name, s.sub_segment_key::text AS sub_segment_key, " +
                    "s.sub_segment_name, p.product_name, p.product_code, p.price, p.barcode, st.on_hand_qty, p.image_url, p.note" +
                    MenuJoins + "JOIN stock st ON st.prod_key = p.prod_key JOIN location l ON l.location_key = st.location_key" +
                    ProductFilters + "ORDER BY l.location_name, p.product_name, p.prod_key",
                    (location, product) => new KeyValuePair<string, Products>(location, product), filters, splitOn: "main_group_key");
                // ByLocation needs each location's rows to come together, which the ORDER BY on
                // location name provides.
                return new Product_RS
                {
                    Status = Success(),
                    ItemDetails = ByLocation(rows, (name, products) => new ItemDetails { LocationName = name, Products = products })
                };
            }
        }, status => new Product_RS { Status = status });
    }

    /// <summary>
    /// Stock quantities by location and barcode, both optional; with neither sent, every stock row
    /// is returned.
    /// </summary>
    public CheckStock_RS CheckStock(CheckStock_RQ _CheckStock_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_CheckStock_RQ.AuthKey);
            var filters = new
            {
                location = OptionalKey(_CheckStock_RQ.LocationKey, "LocationKey"),
                barcode = string.IsNullOrWhiteSpace(_CheckStock_RQ.Barcode) ? null : _CheckStock_RQ.Barcode.Trim()
            };
            using (var db = OnlineDatabase.Open())
            {
                // Split at barcode: location_name becomes the key, and barcode with on_hand_qty
                // fills ProductDetails.
                var rows = db.Query<string, ProductDetails, KeyValuePair<string, ProductDetails>>(
                    "SELECT l.location_name, p.barcode, st.on_hand_qty FROM stock st JOIN product p ON p.prod_key = st.prod_key " +
                    "JOIN location l ON l.location_key = st.location_key " +
                    "WHERE (@location IS NULL OR st.location_key = @location) AND (@barcode IS NULL OR p.barcode = @barcode) " +
                    "ORDER BY l.location_name, p.barcode",
                    (location, stock) => new KeyValuePair<string, ProductDetails>(location, stock), filters, splitOn: "barcode");
                return new CheckStock_RS
                {
                    Status = Success(),
                    StockDetails = ByLocation(rows, (name, products) => new StockDetails { LocationName = name, ProductDetails = products })
                };
            }
        }, status => new CheckStock_RS { Status = status });
    }

    /// <summary>
    /// Groups key/value rows by key and lets the caller build one object per key. GroupBy keeps
    /// keys in the order they first appear and keeps each key's rows in order. So rows (A, p1), (B,
    /// p2), (A, p3) give A with p1 and p3, then B with p2.
    /// </summary>
    private static List<TGroup> ByLocation<T, TGroup>(IEnumerable<KeyValuePair<string, T>> rows, Func<string, List<T>, TGroup> group)
    {
        return rows.GroupBy(row => row.Key).Select(rowsOfLocation => group(rowsOfLocation.Key, rowsOfLocation.Select(row => row.Value).ToList())).ToList();
    }

    /// <summary>
    /// Column list for FetchProductOnline. Dapper fills ProductList by matching these column names
    /// to its properties.
    /// </summary>
    private const string OnlineProductColumns =
        "p.prod_key, m.main_group_name, g.sub_group_name, p.product_name, p.price, p.barcode, st.on_hand_qty, p.is_modifier, p.category_name";

    public FetchProductOnline_RS FetchProductOnline(FetchProductOnline_RQ _FetchProductOnline_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_FetchProductOnline_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
                return new FetchProductOnline_RS
                {
                    Status = Success(),
                    Products = db.Query<ProductList>(
                        "SELECT " + OnlineProductColumns + MenuJoins + "JOIN stock st ON st.prod_key = p.prod_key " +
                        "WHERE st.location_key = @LocationKey ORDER BY p.product_name, p.prod_key", _FetchProductOnline_RQ).ToList()
                };
        }, status => new FetchProductOnline_RS { Status = status });
    }

    public FetchDaywiseProductOnline_RS FetchProductOnlineDayWise(FetchDaywiseProductOnline_RQ _FetchDaywiseProductOnline_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_FetchDaywiseProductOnline_RQ.AuthKey);
            // Checked before the DateTime is built, because its constructor would reject the same
            // out-of-range values with an exception instead of this Invalid status.
            if (_FetchDaywiseProductOnline_RQ.Month < 1 || _FetchDaywiseProductOnline_RQ.Month > 12 || _FetchDaywiseProductOnline_RQ.Year < 1 || _FetchDaywiseProductOnline_RQ.Year > 9999)
                throw Invalid("Month or Year is out of range.");

            // The month is matched as its first day, so Month 3 is sent as day 1 of month 3 of
            // Year. The stock join is LEFT and on_hand_qty falls back to 0, so a day menu product
            // with no stock row at that location is still listed, with quantity 0. d.* appends
            // every day_menu column.
            using (var db = OnlineDatabase.Open())
                return new FetchDaywiseProductOnline_RS
                {
                    Status = Success(),
                    Products = db.Query<DaywiseProductList>(
                        "SELECT p.prod_key, m.main_group_name, g.sub_group_name, g.icon_name AS sub_group_icon_name, p.product_name, " +
                        "p.price, p.barcode, p.image_url AS image, COALESCE(st.on_hand_qty, 0) AS on_hand_qty, p.is_modifier, " +
                        "p.category_name, d.*" + MenuJoins + "JOIN day_menu d ON d.prod_key = p.prod_key " +
                        "LEFT JOIN stock st ON st.prod_key = p.prod_key AND st.location_key = d.location_key " +
                        "WHERE d.location_key = @location AND d.month = @month ORDER BY p.product_name, p.prod_key",
                        new { location = _FetchDaywiseProductOnline_RQ.LocationKey, month = new DateTime(_FetchDaywiseProductOnline_RQ.Year, _FetchDaywiseProductOnline_RQ.Month, 1) }).ToList()
                };
        }, status => new FetchDaywiseProductOnline_RS { Status = status });
    }
}
