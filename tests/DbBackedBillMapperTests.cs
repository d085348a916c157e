/*
 * xUnit checks for the Dine-In report that need no SQL Server: bill and location mapping over
 * hand-built DataSets, request and response contract shapes read by reflection, the text and
 * settings of the commands DineInDataAccess builds, the result codes the logging policy admits,
 * and the prefix, table-name and service-key rules. Command tests create SqlConnection objects
 * that are never opened, so only CommandText, parameters and timeouts are inspected. The mapping
 * tests rely on CreateBillDataSet naming its tables "Headers" and "Details" and using the same
 * column names as the aliases in the active-bills query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Xunit;

/// <summary>
/// Source-level tests for the Dine-In Bill Report mapping.
/// </summary>
public class DineInBillMapperTests
{
    /// <summary>
    /// Details are added in the opposite order to the headers, so pairing by row position would
    /// give Table 10 the Tea line; each bill must instead hold only the lines carrying its own
    /// HdrKey, and header 30 must keep an empty list.
    /// </summary>
    [Fact]
    public void Details_are_grouped_by_header_key_instead_of_row_position()
    {
        DataSet data = CreateBillDataSet();
        AddHeader(data.Tables["Headers"], "10", "Table 10", 40m);
        AddHeader(data.Tables["Headers"], "20", "Table 20", 60m);
        AddHeader(data.Tables["Headers"], "30", "Table 30", 0m);

        // These are intentionally stored in the opposite order of the headers.
        AddDetail(data.Tables["Details"], "20", "2", "Tea", 2m, 20m);
        AddDetail(data.Tables["Details"], "10", "1", "Burger", 1m, 40m);

        var bills = DineInBillMapper.MapBills(data);

        // The expected order 10, 20, 30 is the order the headers were added, not the order of the
        // detail rows.
        Assert.Equal(new[] { "10", "20", "30" }, bills.ConvertAll(x => x.HdrKey));

        Assert.Single(bills[0].Details);
        Assert.Equal("Burger", bills[0].Details[0].ProductName);

        Assert.Single(bills[1].Details);
        Assert.Equal("Tea", bills[1].Details[0].ProductName);

        Assert.Empty(bills[2].Details);
    }

    /// <summary>
    /// Only HdrKey is set on each row, so every other column holds DBNull; text is expected to map
    /// to empty strings and decimals to 0.
    /// </summary>
    [Fact]
    public void Database_nulls_map_to_safe_empty_and_zero_values()
    {
        DataSet data = CreateBillDataSet();
        DataRow header = data.Tables["Headers"].NewRow();
        header["HdrKey"] = "10";
        data.Tables["Headers"].Rows.Add(header);

        DataRow detail = data.Tables["Details"].NewRow();
        detail["HdrKey"] = "10";
        data.Tables["Details"].Rows.Add(detail);

        // Assert.Single returns the sole element, so this also fails if the header or detail row
        // were dropped or duplicated.
        var bill = Assert.Single(DineInBillMapper.MapBills(data));
        var item = Assert.Single(bill.Details);

        Assert.Equal(string.Empty, bill.TableDescription);
        Assert.Equal(string.Empty, bill.BillNo);
        Assert.Equal(0m, bill.BillAmount);
        Assert.Equal(0m, bill.BillPaidAmount);

        Assert.Equal(string.Empty, item.ProductName);
        Assert.Equal(string.Empty, item.Uom);
        Assert.Equal(0m, item.Quantity);
        Assert.Equal(0m, item.SellingPrice);
        Assert.Equal(0m, item.Amount);
    }

    [Fact]
    public void Locations_map_only_key_and_name()
    {
        // The key column is an int, and the mapped LocationKey is expected as its string form,
        // "7".
        var table = new DataTable();
        table.Columns.Add("inv_loc_key", typeof(int));
        table.Columns.Add("inv_loc_name", typeof(string));
        table.Rows.Add(7, "Marina");

        var location = Assert.Single(DineInBillMapper.MapLocations(table));

        Assert.Equal("7", location.LocationKey);
        Assert.Equal("Marina", location.LocationName);
    }

    /// <summary>
    /// Column names follow the query aliases; on headers only BillAmount and BillPaidAmount are
    /// decimal, on details the six quantity and money columns are, and all keys and IsVoid are
    /// strings.
    /// </summary>
    private static DataSet CreateBillDataSet()
    {
        var data = new DataSet();

        var headers = new DataTable("Headers");
        foreach (string column in new[] { "HdrKey", "TableIndex", "TableDescription", "SectionId", "PreBill", "BillNo", "BillSerialNo", "OpenedBy", "BillStartDateTime", "BillAmount", "BillPaidAmount", "BillRemarks" })
            headers.Columns.Add(column, column == "BillAmount" || column == "BillPaidAmount" ? typeof(decimal) : typeof(string));

        var details = new DataTable("Details");
        foreach (string column in new[] { "HdrKey", "DetailRowId", "ProdKey", "ProductName", "ModifierCaption", "Quantity", "Uom", "SellingPrice", "ItemDiscount", "BillDiscount", "VatAmount", "Amount", "IsVoid" })
        {
            bool numeric = column == "Quantity" || column == "SellingPrice" || column == "ItemDiscount" || column == "BillDiscount" || column == "VatAmount" || column == "Amount";
            details.Columns.Add(column, numeric ? typeof(decimal) : typeof(string));
        }

        data.Tables.Add(headers);
        data.Tables.Add(details);
        return data;
    }

    /// <summary>
    /// TableIndex and BillSerialNo reuse the header key and BillNo prefixes it, e.g. "B-10"; the
    /// paid amount is always 0.
    /// </summary>
    private static void AddHeader(DataTable table, string hdrKey, string description, decimal amount)
    {
        DataRow row = table.NewRow();
        row["HdrKey"] = hdrKey;
        row["TableIndex"] = hdrKey;
        row["TableDescription"] = description;
        row["SectionId"] = "1";
        row["PreBill"] = "";
        row["BillNo"] = "B-" + hdrKey;
        row["BillSerialNo"] = hdrKey;
        row["OpenedBy"] = "Cashier";
        row["BillStartDateTime"] = "2026-08-29T13:05:00";
        row["BillAmount"] = amount;
        row["BillPaidAmount"] = 0m;
        row["BillRemarks"] = "";
        table.Rows.Add(row);
    }

    private static void AddDetail(DataTable table, string hdrKey, string rowId, string product, decimal qty, decimal amount)
    {
        DataRow row = table.NewRow();
        row["HdrKey"] = hdrKey;
        row["DetailRowId"] = rowId;
        row["ProdKey"] = rowId;
        row["ProductName"] = product;
        row["ModifierCaption"] = "";
        row["Quantity"] = qty;
        row["Uom"] = "PCS";
        // Unit price is derived as amount / qty, e.g. Tea 20 / 2 = 10; a qty of 0 would throw
        // DivideByZeroException.
        row["SellingPrice"] = amount / qty;
        row["ItemDiscount"] = 0m;
        row["BillDiscount"] = 0m;
        row["VatAmount"] = 0m;
        row["Amount"] = amount;
        row["IsVoid"] = "0";
        table.Rows.Add(row);
    }
}

/// <summary>
/// Verifies the Dine-In report operations of the service contract.
/// </summary>
public class DineInContractTests
{
    /// <summary>
    /// Both report operations must exist on IService, each taking one request type and using POST.
    /// </summary>
    [Fact]
    public void Service_exposes_both_enterprise_dine_in_post_operations()
    {
        AssertPostOperation(
            "EnterpriseDineInLocations",
            typeof(EnterpriseDineInLocations_RQ),
            typeof(EnterpriseDineInLocations_RS));

        AssertPostOperation(
            "EnterpriseDineInActiveTables",
            typeof(EnterpriseDineInActiveTables_RQ),
            typeof(EnterpriseDineInActiveTables_RS));
    }

    /// <summary>
    /// The final lookup uses IgnoreCase, so a public property spelled Constring, constring or
    /// CONSTRING on the location type would fail it.
    /// </summary>
    [Fact]
    public void Location_contract_contains_company_request_and_safe_location_list()
    {
        Assert.Equal(typeof(string), typeof(EnterpriseDineInLocations_RQ).GetProperty("CompanyPrefix").PropertyType);
        Assert.Equal(typeof(Status), typeof(EnterpriseDineInLocations_RS).GetProperty("Status").PropertyType);
        Assert.Equal(typeof(List<EnterpriseDineInLocation>), typeof(EnterpriseDineInLocations_RS).GetProperty("Locations").PropertyType);

        // The mobile client should not be able to supply or discover the raw branch connection string.
        Assert.Null(typeof(EnterpriseDineInLocation).GetProperty(
            "Constring",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase));
    }

    /// <summary>
    /// The request takes LocationKey as an int, while the response returns it as a string.
    /// </summary>
    [Fact]
    public void Active_bill_contract_contains_selected_location_and_nested_bills()
    {
        Assert.Equal(typeof(string), typeof(EnterpriseDineInActiveTables_RQ).GetProperty("CompanyPrefix").PropertyType);
        Assert.Equal(typeof(int), typeof(EnterpriseDineInActiveTables_RQ).GetProperty("LocationKey").PropertyType);

        Assert.Equal(typeof(Status), typeof(EnterpriseDineInActiveTables_RS).GetProperty("Status").PropertyType);
        Assert.Equal(typeof(string), typeof(EnterpriseDineInActiveTables_RS).GetProperty("LocationKey").PropertyType);
        Assert.Equal(typeof(string), typeof(EnterpriseDineInActiveTables_RS).GetProperty("LocationName").PropertyType);
        Assert.Equal(typeof(List<EnterpriseDineInBill>), typeof(EnterpriseDineInActiveTables_RS).GetProperty("Bills").PropertyType);
    }

    private static void AssertPostOperation(string methodName, Type requestType, Type responseType)
    {
        // GetMethod returns null for an absent name, which the next assertion reports; an
        // overloaded name would throw AmbiguousMatchException instead.
        var method = typeof(IService).GetMethod(methodName);
        Assert.NotNull(method);
        Assert.Equal(responseType, method.ReturnType);

        // Fails unless the operation takes exactly one parameter, and that parameter must be the
        // request type.
        var parameter = Assert.Single(method.GetParameters());
        Assert.Equal(requestType, parameter.ParameterType);

        // A missing WebInvokeAttribute, or use of WebGet instead, gives null and fails here.
        var web = method.GetCustomAttribute<System.ServiceModel.Web.WebInvokeAttribute>();
        Assert.NotNull(web);
        Assert.Equal("POST", web.Method);
    }
}

/// <summary>
/// Verifies the report command and its safe settings independently of SQL Server availability.
/// </summary>
public class DineInDataAccessTests
{
    [Fact]
    public void Infinite_connection_timeout_is_replaced_with_a_finite_timeout()
    {
        // Connect Timeout=0 means wait without limit and must come out as 15. Reading
        // ConnectionTimeout only parses the string, so the named server is never contacted.
        const string configured = "Data Source=localhost;Initial Catalog=CUBES;Integrated Security=true;Connect Timeout=0";

        using (var connection = DineInDataAccess.CreateBoundedConnection(configured, "test connection"))
        {
            Assert.Equal(15, connection.ConnectionTimeout);
        }
    }

    [Fact]
    public void Location_list_command_never_selects_the_connection_string()
    {
        // An empty SqlConnection is enough, since CreateCommand needs neither a connection string
        // nor an open connection.
        using (var connection = new System.Data.SqlClient.SqlConnection())
        using (var command = DineInDataAccess.CreateLocationListCommand(connection, "PDTTEST"))
        {
            Assert.Contains("[dbo].[db_inv_location_PDTTEST]", command.CommandText);
            Assert.Contains("[inv_loc_key]", command.CommandText);
            Assert.Contains("[inv_loc_name]", command.CommandText);
            // Case-insensitive, so no spelling of the connection-string column may appear in the
            // list query.
            Assert.DoesNotContain("constring", command.CommandText, StringComparison.OrdinalIgnoreCase);
            Assert.Equal(15, command.CommandTimeout);
        }
    }

    [Fact]
    public void Route_command_parameterizes_the_location_key()
    {
        using (var connection = new System.Data.SqlClient.SqlConnection())
        using (var command = DineInDataAccess.CreateRouteCommand(connection, "PDTTEST", 912345))
        {
            Assert.Contains("TOP (1)", command.CommandText);
            Assert.Contains("[inv_loc_name]", command.CommandText);
            Assert.Contains("[constring]", command.CommandText);
            Assert.Contains("@LocationKey", command.CommandText);
            // The key may reach SQL only through the parameter, never as literal text.
            Assert.DoesNotContain("912345", command.CommandText);
            Assert.Equal(SqlDbType.Int, command.Parameters["@LocationKey"].SqlDbType);
            Assert.Equal(912345, command.Parameters["@LocationKey"].Value);
            Assert.Equal(15, command.CommandTimeout);
        }
    }

    /// <summary>
    /// Both SELECTs sit in one CommandText as a single batch, and it takes no parameters because it
    /// reads every active table.
    /// </summary>
    [Fact]
    public void Active_bill_command_loads_headers_and_eligible_details_in_one_call()
    {
        using (var connection = new System.Data.SqlClient.SqlConnection())
        using (var command = DineInDataAccess.CreateActiveBillsCommand(connection))
        {
            string sql = command.CommandText;

            // The query uses short aliases over the source tables.
            Assert.Contains("[dbo].[trn_active_table] AS a", sql);
            // Each check pins a table together with its alias or join column, so renaming an alias
            // in the SQL breaks these assertions.
            Assert.Contains("[dbo].[trn_bill_header] AS h", sql);
            Assert.Contains("h.[bill_hdr_key] = a.[hdr_key]", sql);
            Assert.Contains("[dbo].[trn_bill_details] AS d", sql);
            Assert.Contains("d.[bill_hdr_key] = a.[hdr_key]", sql);
            Assert.Contains("[dbo].[mst_product] AS p", sql);
            Assert.Contains("[dbo].[mst_product_uom] AS pu", sql);
            Assert.Contains("[dbo].[mst_uom] AS u", sql);
            Assert.Contains("ISNULL(d.[isVoid], 0) IN (0, 2)", sql);

            Assert.Equal(15, command.CommandTimeout);
            Assert.Empty(command.Parameters);
        }
    }

    /// <summary>
    /// These checks fix the BillAmount formula: lines net of item and bill-wide discounts, limited
    /// to isVoid 0 or 2, plus the bill's tax rows.
    /// </summary>
    [Fact]
    public void Active_bill_command_calculates_the_current_payable_amount()
    {
        using (var connection = new System.Data.SqlClient.SqlConnection())
        using (var command = DineInDataAccess.CreateActiveBillsCommand(connection))
        {
            string sql = command.CommandText;

            // The stored header amount is not used as the report total.
            Assert.DoesNotContain("h.[bill_amt] AS [BillAmount]", sql);

            // The report total is derived from currently eligible detail and tax rows.
            Assert.Contains("SUM(ISNULL(bill_detail_total.[amount], 0)", sql);
            Assert.Contains("ISNULL(bill_detail_total.[item_disc_amt], 0)", sql);
            Assert.Contains("ISNULL(bill_detail_total.[bill_wise_disc_amt], 0)", sql);
            Assert.Contains("ISNULL(bill_detail_total.[isVoid], 0) IN (0, 2)", sql);
            Assert.Contains("bill_detail_total.[bill_hdr_key] = a.[hdr_key]", sql);
            // vat_amt appears only in the details set as d.[vat_amt], so VAT enters the total only
            // through trn_bill_tax.
            Assert.DoesNotContain("bill_detail_total.[vat_amt]", sql);

            Assert.Contains("[dbo].[trn_bill_tax] AS bill_tax_total", sql);
            Assert.Contains("SUM(ISNULL(bill_tax_total.[tax_amount], 0))", sql);
            Assert.Contains("bill_tax_total.[bill_hdr_key] = a.[hdr_key]", sql);
            Assert.Contains("AS [BillAmount]", sql);
        }
    }
}

/// <summary>
/// Verifies which result codes may be written to the database-backed log.
/// </summary>
public class DineInLoggingPolicyTests
{
    /// <summary>
    /// "101" is the only code kept out of the database log.
    /// </summary>
    [Fact]
    public void Unauthorized_result_never_uses_database_backed_logging()
    {
        Assert.False(DineInLoggingPolicy.CanUseDatabaseLog("101"));
    }

    /// <summary>
    /// Sample codes other than "101" must all be allowed.
    /// </summary>
    [Theory]
    [InlineData("1")]
    [InlineData("103")]
    [InlineData("110")]
    public void Authorized_processing_results_can_use_database_backed_logging(string resultCode)
    {
        Assert.True(DineInLoggingPolicy.CanUseDatabaseLog(resultCode));
    }
}

/// <summary>
/// Verifies the input rules for company prefixes and service keys.
/// </summary>
public class DineInSecurityTests
{
    [Theory]
    [InlineData("PDTTEST")]
    [InlineData("ABC123")]
    public void Valid_company_prefix_is_accepted(string prefix)
    {
        Assert.True(DineInSecurity.IsValidCompanyPrefix(prefix));
    }

    /// <summary>
    /// The empty string fails the blank check; hyphen, underscore, bracket, semicolon and space
    /// fail the pattern.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("PDT-TEST")]
    [InlineData("PDT_TEST")]
    [InlineData("PDTTEST]; DROP TABLE x;--")]
    public void Unsafe_company_prefix_is_rejected(string prefix)
    {
        Assert.False(DineInSecurity.IsValidCompanyPrefix(prefix));
    }

    /// <summary>
    /// 112 is the largest prefix accepted, since with the 16-character stem it makes a
    /// 128-character table name.
    /// </summary>
    [Fact]
    public void Company_prefix_that_would_exceed_sql_identifier_limit_is_rejected()
    {
        Assert.True(DineInSecurity.IsValidCompanyPrefix(new string('A', 112)));
        Assert.False(DineInSecurity.IsValidCompanyPrefix(new string('A', 113)));
    }

    [Fact]
    public void Matching_nonblank_service_keys_are_accepted()
    {
        Assert.True(DineInSecurity.IsServiceKeyValid("private-key", "private-key"));
    }

    /// <summary>
    /// A null supplied key returns false before hashing, so no exception is expected.
    /// </summary>
    [Theory]
    [InlineData(null, "private-key")]
    [InlineData("", "private-key")]
    [InlineData("wrong", "private-key")]
    [InlineData("private-key", "")]
    public void Missing_or_wrong_service_key_is_rejected(string supplied, string configured)
    {
        Assert.False(DineInSecurity.IsServiceKeyValid(supplied, configured));
    }

    /// <summary>
    /// A valid prefix is appended to the stem unchanged; the underscore prefix throws rather than
    /// yielding a name.
    /// </summary>
    [Fact]
    public void Route_table_name_uses_the_validated_company_prefix()
    {
        Assert.Equal("db_inv_location_PDTTEST", DineInSecurity.GetRouteTableName("PDTTEST"));
        Assert.Throws<ArgumentException>(() => DineInSecurity.GetRouteTableName("PDT_TEST"));
    }
}
