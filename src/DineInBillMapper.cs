/*
 * Turns database query results into dine-in location and bill objects. MapLocations reads one
 * location per table row. MapBills first builds one bill per distinct header key from a Headers
 * table, then attaches each row of an optional Details table to the bill with the matching key.
 * Both go through ReadString and ReadDecimal, which turn a missing column or a database null into
 * an empty string or zero instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Data;

internal static class DineInBillMapper
{
    internal static List<EnterpriseDineInLocation> MapLocations(DataTable source)
    {
        List<EnterpriseDineInLocation> result = new List<EnterpriseDineInLocation>();
        // A null table yields an empty list, not null.
        if (source == null)
            return result;

        foreach (DataRow row in source.Rows)
            result.Add(new EnterpriseDineInLocation
            {
                LocationKey = ReadString(row, "inv_loc_key"),
                LocationName = ReadString(row, "inv_loc_name")
            });

        return result;
    }

    internal static List<EnterpriseDineInBill> MapBills(DataSet source)
    {
        List<EnterpriseDineInBill> result = new List<EnterpriseDineInBill>();
        // Without a Headers table there is nothing to attach details to, so the result is empty
        // even if a Details table exists.
        if (source == null || !source.Tables.Contains("Headers"))
            return result;

        // Ordinal comparison makes header keys case-sensitive, so keys that differ only in case
        // become separate bills.
        Dictionary<string, EnterpriseDineInBill> headerMap = new Dictionary<string, EnterpriseDineInBill>(StringComparer.Ordinal);

        foreach (DataRow row in source.Tables["Headers"].Rows)
        {
            string hdrKey = ReadString(row, "HdrKey");
            // Only the first row for a key is kept and later duplicates are skipped. Because a
            // missing HdrKey column reads as an empty string, all header rows would then collapse
            // into one bill.
            if (headerMap.ContainsKey(hdrKey))
                continue;

            EnterpriseDineInBill bill = new EnterpriseDineInBill
            {
                HdrKey = hdrKey,
                TableIndex = ReadString(row, "TableIndex"),
                TableDescription = ReadString(row, "TableDescription"),
                SectionId = ReadString(row, "SectionId"),
                PreBill = ReadString(row, "PreBill"),
                BillNo = ReadString(row, "BillNo"),
                BillSerialNo = ReadString(row, "BillSerialNo"),
                OpenedBy = ReadString(row, "OpenedBy"),
                BillStartDateTime = ReadString(row, "BillStartDateTime"),
                BillAmount = ReadDecimal(row, "BillAmount"),
                BillPaidAmount = ReadDecimal(row, "BillPaidAmount"),
                BillRemarks = ReadString(row, "BillRemarks")
            };

            headerMap.Add(hdrKey, bill);
            result.Add(bill);
        }

        if (!source.Tables.Contains("Details"))
            return result;

        foreach (DataRow row in source.Tables["Details"].Rows)
        {
            EnterpriseDineInBill bill;
            // Detail rows whose HdrKey matches no header are dropped without notice, and matched
            // rows are appended in table order.
            if (!headerMap.TryGetValue(ReadString(row, "HdrKey"), out bill))
                continue;

            bill.Details.Add(new EnterpriseDineInBillDetail
            {
                DetailRowId = ReadString(row, "DetailRowId"),
                ProdKey = ReadString(row, "ProdKey"),
                ProductName = ReadString(row, "ProductName"),
                ModifierCaption = ReadString(row, "ModifierCaption"),
                Quantity = ReadDecimal(row, "Quantity"),
                Uom = ReadString(row, "Uom"),
                SellingPrice = ReadDecimal(row, "SellingPrice"),
                ItemDiscount = ReadDecimal(row, "ItemDiscount"),
                BillDiscount = ReadDecimal(row, "BillDiscount"),
                VatAmount = ReadDecimal(row, "VatAmount"),
                Amount = ReadDecimal(row, "Amount"),
                IsVoid = ReadString(row, "IsVoid")
            });
        }

        return result;
    }

    private static string ReadString(DataRow row, string columnName)
    {
        if (!row.Table.Columns.Contains(columnName) || row.IsNull(columnName))
            return string.Empty;

        object value = row[columnName];
        // DateTime values use the round-trip pattern yyyy-MM-ddTHH:mm:ss.fffffffK, so the text
        // does not depend on the server's culture and parses back exactly.
        if (value is DateTime dt)
            return dt.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

        return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
    }

    private static decimal ReadDecimal(DataRow row, string columnName)
    {
        if (!row.Table.Columns.Contains(columnName) || row.IsNull(columnName))
            return 0m;

        // With the invariant culture a dot is the decimal separator whatever the server locale. A
        // non-numeric string throws FormatException, which aborts the whole MapBills call.
        return Convert.ToDecimal(row[columnName], System.Globalization.CultureInfo.InvariantCulture);
    }
}
