/*
 * Validates company prefixes and service keys, decides which result codes may reach the database
 * log, and builds and runs the SQL Server commands behind the Dine-In report. Every dashboard
 * query goes through GetRouteTableName, which refuses any prefix that IsValidCompanyPrefix
 * rejects, so both dashboard commands place only checked names into their SQL. A caller lists
 * locations with GetLocations, resolves one location to its stored connection string with
 * GetRoute, and reads open bills with GetActiveBillData. Every connection and command built here
 * shares one 15-second limit.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Pure input rules needed by the Dine-In Bill Report endpoints.
/// </summary>
internal static class DineInSecurity
{
    /// <summary>
    /// Only ASCII letters and digits are matched between the anchors, so brackets, quotes, spaces,
    /// '-' and '_' are rejected. The bound of 112 leaves room for the 16-character stem
    /// "db_inv_location_": 16 + 112 = 128, the SQL Server identifier limit.
    /// </summary>
    private static readonly Regex CompanyPrefixPattern = new Regex(
        @"^[A-Za-z0-9]{1,112}$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Validates the dashboard company prefix.
    /// (1..112 ASCII alphanumeric characters).
    /// </summary>
    internal static bool IsValidCompanyPrefix(string value)
    {
        // The blank test comes first because Regex.IsMatch throws ArgumentNullException on null;
        // with it in place, null returns false.
        return !string.IsNullOrWhiteSpace(value) && CompanyPrefixPattern.IsMatch(value);
    }

    /// <summary>
    /// Builds the table name, e.g. "PDTTEST" gives "db_inv_location_PDTTEST". The prefix is checked
    /// again here so no caller can put an unchecked prefix into SQL text; an invalid one throws
    /// ArgumentException.
    /// </summary>
    internal static string GetRouteTableName(string companyPrefix)
    {
        if (!IsValidCompanyPrefix(companyPrefix))
            throw new ArgumentException("Company prefix is invalid.", "companyPrefix");

        return "db_inv_location_" + companyPrefix;
    }

    /// <summary>
    /// Fixed-length comparison of the service key.
    /// </summary>
    internal static bool IsServiceKeyValid(string supplied, string configured)
    {
        // A blank key on either side returns false before any hashing, so two blank keys never
        // match.
        if (string.IsNullOrWhiteSpace(supplied) || string.IsNullOrWhiteSpace(configured))
            return false;

        byte[] suppliedHash;
        byte[] configuredHash;
        // Hashing gives two 32-byte arrays whatever the key lengths, so the loop below always
        // covers 32 positions and never indexes past either array.
        using (SHA256 sha = SHA256.Create())
        {
            suppliedHash = sha.ComputeHash(Encoding.UTF8.GetBytes(supplied));
            configuredHash = sha.ComputeHash(Encoding.UTF8.GetBytes(configured));
        }

        // The lengths are equal, so this starts at 0; each byte pair ORs in its XOR, and one
        // differing bit leaves the result non-zero. The loop does not stop at the first mismatch.
        int difference = suppliedHash.Length ^ configuredHash.Length;
        for (int index = 0; index < suppliedHash.Length; index++)
            difference |= suppliedHash[index] ^ configuredHash[index];

        return difference == 0;
    }
}

/// <summary>
/// Logging is useful only after the normal dashboard credential/tenant checks have succeeded.
/// </summary>
internal static class DineInLoggingPolicy
{
    /// <summary>
    /// Returns false only for the failed authorization result code "101". All other results
    /// may use the service's database logging path.
    /// </summary>
    internal static bool CanUseDatabaseLog(string resultCode)
    {
        // Ordinal match on the exact text "101"; null, "103" or " 101" all return true.
        return !string.Equals(resultCode, "101", StringComparison.Ordinal);
    }
}

/// <summary>
/// SQL construction and bounded connection handling for the Dine-In options.
/// </summary>
internal static class DineInDataAccess
{
    /// <summary>
    /// Used both as the connect timeout of each connection built here and as the command timeout of
    /// each command.
    /// </summary>
    private const int CommandTimeoutSeconds = 15;

    /// <summary>
    /// A configured infinite timeout results in an infinite wait for a connection.
    /// Keep pooling enabled, but always use a short connect timeout.
    /// </summary>
    internal static SqlConnection CreateBoundedConnection(string connectionString, string settingName)
    {
        EnsureConnectionString(connectionString, settingName);

        // The builder keeps every other setting, including pooling, and overwrites only Connect
        // Timeout, so "Connect Timeout=0" comes out as 15. A malformed string throws here. The
        // connection is returned closed and the caller disposes it.
        var builder = new SqlConnectionStringBuilder(connectionString)
        {
            ConnectTimeout = CommandTimeoutSeconds
        };

        return new SqlConnection(builder.ConnectionString);
    }

    internal static SqlCommand CreateLocationListCommand(SqlConnection connection, string companyPrefix)
    {
        string tableName = DineInSecurity.GetRouteTableName(companyPrefix);

        var command = connection.CreateCommand();
        command.CommandTimeout = CommandTimeoutSeconds;
        command.CommandType = CommandType.Text;
        // Identifiers cannot be parameters, so the name is spliced in; the prefix rule admits no
        // ']' that could close the bracketed name. Only key and name are selected, ordered by name
        // and then key.
        command.CommandText =
            "SELECT [inv_loc_key], [inv_loc_name] " +
            "FROM [dbo].[" + tableName + "] " +
            "ORDER BY [inv_loc_name], [inv_loc_key];";
        return command;
    }

    internal static SqlCommand CreateRouteCommand(SqlConnection connection, string companyPrefix, int locationKey)
    {
        string tableName = DineInSecurity.GetRouteTableName(companyPrefix);

        var command = connection.CreateCommand();
        command.CommandTimeout = CommandTimeoutSeconds;
        command.CommandType = CommandType.Text;
        // TOP (1) with the key returns at most one row; rows whose constring is NULL, empty or
        // only spaces are filtered in SQL, so such a location reads as not found.
        command.CommandText =
            "SELECT TOP (1) [inv_loc_key], [inv_loc_name], [constring] " +
            "FROM [dbo].[" + tableName + "] " +
            "WHERE [inv_loc_key] = @LocationKey " +
            "  AND NULLIF(LTRIM(RTRIM([constring])), N'') IS NOT NULL;";
        command.Parameters.Add("@LocationKey", SqlDbType.Int).Value = locationKey;
        return command;
    }

    /// <summary>
    /// Branch-database query for the active tables.
    ///
    /// - active tables are anchored on <c>trn_active_table</c>;
    /// - the header is matched with the table's direct <c>hdr_key</c>;
    /// - detail lines with <c>isVoid</c> 0 or 2 are returned, once each even when the bill stands on
    ///   several tables; the bill amount is recalculated from those lines plus the bill's tax rows.
    /// </summary>
    internal static SqlCommand CreateActiveBillsCommand(SqlConnection connection)
    {
        // A bill on several tables gives one header row per table, while the details set uses
        // EXISTS and returns each line once, so details must be matched to headers by HdrKey, not
        // by row position.
        var command = connection.CreateCommand();
        command.CommandTimeout = CommandTimeoutSeconds;
        command.CommandType = CommandType.Text;

        // One SqlDataAdapter.Fill call returns two result sets: headers, then details.
        command.CommandText = @"
SELECT
    a.[hdr_key] AS [HdrKey],
    a.[tableIndex] AS [TableIndex],
    a.[Table_desc] AS [TableDescription],
    a.[sectionID] AS [SectionId],
    a.[pre_bill] AS [PreBill],
    h.[bill_no] AS [BillNo],
    h.[bill_serial_no] AS [BillSerialNo],
    h.[opened_by] AS [OpenedBy],
    h.[bill_start_datetime] AS [BillStartDateTime],
    ISNULL(detail_amount.[DetailNetAmount], 0)
        + ISNULL(tax_amount.[BillTaxAmount], 0) AS [BillAmount],
    h.[bill_paid_amt] AS [BillPaidAmount],
    h.[bill_remarks] AS [BillRemarks]
FROM [dbo].[trn_active_table] AS a
INNER JOIN [dbo].[trn_bill_header] AS h ON h.[bill_hdr_key] = a.[hdr_key]
OUTER APPLY
(
    SELECT
        SUM(ISNULL(bill_detail_total.[amount], 0)
            - ISNULL(bill_detail_total.[item_disc_amt], 0)
            - ISNULL(bill_detail_total.[bill_wise_disc_amt], 0)) AS [DetailNetAmount]
    FROM [dbo].[trn_bill_details] AS bill_detail_total
    WHERE bill_detail_total.[bill_hdr_key] = a.[hdr_key]
      AND ISNULL(bill_detail_total.[isVoid], 0) IN (0, 2)
) AS detail_amount
OUTER APPLY
(
    SELECT
        SUM(ISNULL(bill_tax_total.[tax_amount], 0)) AS [BillTaxAmount]
    FROM [dbo].[trn_bill_tax] AS bill_tax_total
    WHERE bill_tax_total.[bill_hdr_key] = a.[hdr_key]
) AS tax_amount
WHERE a.[hdr_key] IS NOT NULL
ORDER BY a.[sectionID], a.[tableIndex], a.[hdr_key];

SELECT
    d.[bill_hdr_key] AS [HdrKey],
    d.[bill_dtl_row_id] AS [DetailRowId],
    d.[prod_key] AS [ProdKey],
    ISNULL(p.[prod_default_desc], N'') AS [ProductName],
    ISNULL(d.[modifier_caption], N'') AS [ModifierCaption],
    ISNULL(d.[qty], 0) AS [Quantity],
    ISNULL(u.[uom_desc], N'') AS [Uom],
    ISNULL(d.[selling_price], 0) AS [SellingPrice],
    ISNULL(d.[item_disc_amt], 0) AS [ItemDiscount],
    ISNULL(d.[bill_wise_disc_amt], 0) AS [BillDiscount],
    ISNULL(d.[vat_amt], 0) AS [VatAmount],
    ISNULL(d.[amount], 0) AS [Amount],
    ISNULL(d.[isVoid], 0) AS [IsVoid]
FROM [dbo].[trn_bill_details] AS d
LEFT JOIN [dbo].[mst_product] AS p ON p.[prod_key] = d.[prod_key]
LEFT JOIN [dbo].[mst_product_uom] AS pu ON pu.[prod_uom_key] = d.[prod_uom_key]
LEFT JOIN [dbo].[mst_uom] AS u ON u.[uom_key] = pu.[uom_key]
WHERE EXISTS (SELECT 1 FROM [dbo].[trn_active_table] AS a WHERE d.[bill_hdr_key] = a.[hdr_key])
  AND ISNULL(d.[isVoid], 0) IN (0, 2)
ORDER BY d.[bill_hdr_key], d.[bill_dtl_row_id];";

        return command;
    }

    /// <summary>
    /// Fill opens and closes the connection itself; with no locations the table comes back empty,
    /// not null.
    /// </summary>
    internal static DataTable GetLocations(string dashboardConnectionString, string companyPrefix)
    {
        using (var connection = CreateBoundedConnection(dashboardConnectionString, "DashboardDBPath"))
        using (var command = CreateLocationListCommand(connection, companyPrefix))
        using (var adapter = new SqlDataAdapter(command))
        {
            var table = new DataTable("Locations");
            adapter.Fill(table);
            return table;
        }
    }

    internal static DineInRoute GetRoute(string dashboardConnectionString, string companyPrefix, int locationKey)
    {
        using (var connection = CreateBoundedConnection(dashboardConnectionString, "DashboardDBPath"))
        using (var command = CreateRouteCommand(connection, companyPrefix, locationKey))
        {
            // Opened explicitly because ExecuteReader, unlike Fill, needs an open connection.
            connection.Open();

            // The encrypted connection string stays inside the internal route.
            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
            {
                // An unknown key or a blank connection string gives null, not an exception.
                if (!reader.Read())
                    return null;

                // Convert.ToString turns DBNull into an empty string, so a NULL value also ends in
                // the null return below.
                string encryptedConnectionString = Convert.ToString(reader["constring"]);
                if (string.IsNullOrWhiteSpace(encryptedConnectionString))
                    return null;

                return new DineInRoute
                {
                    LocationKey = Convert.ToInt32(reader["inv_loc_key"]),
                    LocationName = Convert.ToString(reader["inv_loc_name"]),
                    EncryptedConnectionString = encryptedConnectionString
                };
            }
        }
    }

    /// <summary>
    /// The string is parsed by SqlConnectionStringBuilder, so it must be a readable connection
    /// string, not the encrypted form a route holds.
    /// </summary>
    internal static DataSet GetActiveBillData(string branchConnectionString)
    {
        using (var connection = CreateBoundedConnection(branchConnectionString, "branch connection"))
        using (var command = CreateActiveBillsCommand(connection))
        using (var adapter = new SqlDataAdapter(command))
        {
            var data = new DataSet("DineInBills");

            // One ADO.NET/database round trip; SqlDataAdapter preserves both result sets.
            adapter.Fill(data);

            // Fill names the sets "Table" and "Table1"; they are renamed to the names the mapping
            // reads, and the count checks skip a missing set instead of throwing.
            if (data.Tables.Count > 0)
                data.Tables[0].TableName = "Headers";
            if (data.Tables.Count > 1)
                data.Tables[1].TableName = "Details";

            return data;
        }
    }

    /// <summary>
    /// Reports an unset setting as a configuration error that names settingName.
    /// </summary>
    private static void EnsureConnectionString(string value, string settingName)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ConfigurationErrorsException(settingName + " is not configured.");
    }
}
