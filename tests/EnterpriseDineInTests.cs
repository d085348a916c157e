/*
 * Tests the enterprise dine-in operations, which take the key as the third Post argument rather
 * than as an AuthKey field. NewCompany creates a location table named after a fresh prefix. Rows
 * in that table carry an encrypted connection string, produced by Encrypt, which the active-tables
 * request follows to read bill tables. LogRows counts service_log entries, so tests can check that
 * an accepted call adds one log row and a refused one adds none.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

/// <summary>
/// Through HTTP with the ServiceKey header, on dashboard and branch rows seeded in PostgreSQL and
/// read through the SQL Server stand-in.
/// </summary>
public class EnterpriseDineInTests : ServiceTest
{
    /// <summary>
    /// The connection string that Encrypt turns into a location's constring value for the
    /// active-tables test.
    /// </summary>
    private const string Branch = "Data Source=127.0.0.1,14330;Initial Catalog=backend;User ID=sa;Password=backend";

    private static string NewCompany()
    {
        // The T prefix and fresh id make the table name unique to the test, and the quotes make
        // PostgreSQL keep the name exactly as written.
        string prefix = "T" + NewId();
        Sql<object>("CREATE TABLE dbo.\"db_inv_location_" + prefix + "\" (inv_loc_key int, inv_loc_name text, constring text)");
        return prefix;
    }

    /// <summary>The branch connection string encrypted as the design fixes it.</summary>
    private static string Encrypt(string text)
    {
        // Hashes a fixed passphrase with SHA256 into a 32-byte AES key and encrypts with the
        // random IV Aes.Create supplies. The IV is put in front of the ciphertext before Base64,
        // so a reader can take the first 16 bytes as the IV.
        using (SHA256 sha = SHA256.Create())
        using (Aes aes = Aes.Create())
        {
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("local-encryption-key"));
            byte[] plain = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
        }
    }

    private static int LogRows()
    {
        // Only operations starting with EnterpriseDineIn are counted, so log rows from the other
        // services do not change the number.
        return Sql<int>("SELECT count(*) FROM service_log WHERE operation LIKE 'EnterpriseDineIn%'");
    }

    [Fact]
    public void Locations_of_a_company_are_listed_by_name_and_logged()
    {
        string prefix = NewCompany();
        // Keys are inserted as 2 for Marina and 1 for Souk, so the expected order Marina then Souk
        // follows the names, not the keys.
        Sql<object>("INSERT INTO dbo.\"db_inv_location_" + prefix + "\" VALUES (2, 'Marina', 'x'), (1, 'Souk', 'y')");
        int logged = LogRows();

        var answer = Post<EnterpriseDineInLocations_RS>("EnterpriseDineInLocations", new { CompanyPrefix = prefix }, Key);

        Assert.Equal("1", answer.Status.ResultCode);
        Assert.Equal(new[] { "2:Marina", "1:Souk" }, answer.Locations.Select(l => l.LocationKey + ":" + l.LocationName));
        Assert.Equal(logged + 1, LogRows());
    }

    [Fact]
    public void Active_tables_give_each_bill_its_eligible_lines_and_recomputed_amount()
    {
        string prefix = NewCompany();
        int a = int.Parse(NewId().Substring(0, 8)), b = a + 1;
        Sql<object>("INSERT INTO dbo.\"db_inv_location_" + prefix + "\" VALUES (5, 'Marina', @route)", new { route = Encrypt(Branch) });
        // Clearing trn_active_table leaves exactly these three rows; bill a sits at two tables but
        // must appear once. Bill a: 20 less discount 1 plus tax 0.95 gives 19.95, and its line
        // with isVoid 1 is dropped. Bill b: its isVoid 2 line is kept, giving 7.5.
        Sql<object>(@"DELETE FROM dbo.trn_active_table;
            INSERT INTO dbo.trn_active_table VALUES (@b, 2, 'T2', 1, 0), (@a, 1, 'T1', 1, 0), (@a, 3, 'T3', 1, 0);
            INSERT INTO dbo.trn_bill_header VALUES (@a, 'B1', 'S1', 'Ann', '2026-08-29 13:05:00', 0, ''), (@b, 'B2', 'S2', 'Bo', NULL, 0, '');
            INSERT INTO dbo.mst_product VALUES (@a, 'Burger');
            INSERT INTO dbo.trn_bill_details (bill_hdr_key, bill_dtl_row_id, prod_key, qty, amount, item_disc_amt, ""isVoid"")
                VALUES (@a, 1, @a, 2, 20, 1, 0), (@a, 2, @a, 1, 5, 0, 1), (@b, 1, @a, 1, 7.5, 0, 2);
            INSERT INTO dbo.trn_bill_tax VALUES (@a, 0.95)", new { a, b });

        var answer = Post<EnterpriseDineInActiveTables_RS>("EnterpriseDineInActiveTables", new { CompanyPrefix = prefix, LocationKey = 5 }, Key);

        Assert.Equal("1", answer.Status.ResultCode);
        Assert.Equal("5", answer.LocationKey);
        Assert.Equal("Marina", answer.LocationName);
        // Bills are ordered by header key, a before b, although b's table row was inserted first.
        Assert.Equal(new[] { a.ToString(), b.ToString() }, answer.Bills.Select(x => x.HdrKey));
        var line = Assert.Single(answer.Bills[0].Details);
        Assert.Equal("Burger", line.ProductName);
        Assert.Equal(2m, line.Quantity);
        Assert.Equal(19.95m, answer.Bills[0].BillAmount);
        Assert.Equal("2026-08-29T13:05:00.0000000", answer.Bills[0].BillStartDateTime);
        // A line with isVoid 2 stays in the details and reports "2".
        Assert.Equal("2", Assert.Single(answer.Bills[1].Details).IsVoid);
        Assert.Equal(7.5m, answer.Bills[1].BillAmount);
    }

    [Fact]
    public void A_wrong_key_a_bad_prefix_and_an_unknown_location_are_refused()
    {
        string prefix = NewCompany();
        int logged = LogRows();

        Assert.Equal("101", Post<EnterpriseDineInLocations_RS>("EnterpriseDineInLocations", new { CompanyPrefix = prefix }, "wrong").Status.ResultCode);
        // A wrong key is refused with 101 and writes no log row.
        Assert.Equal(logged, LogRows());
        // The prefix T-1 is refused with 102, while a valid prefix with the unknown location 9
        // gets 103.
        Assert.Equal("102", Post<EnterpriseDineInLocations_RS>("EnterpriseDineInLocations", new { CompanyPrefix = "T-1" }, Key).Status.ResultCode);
        Assert.Equal("103", Post<EnterpriseDineInActiveTables_RS>("EnterpriseDineInActiveTables", new { CompanyPrefix = prefix, LocationKey = 9 }, Key).Status.ResultCode);
    }
}
