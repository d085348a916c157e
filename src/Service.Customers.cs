/*
 * Creates and finds customers by key or mobile number, reads a customer with all of their
 * addresses, overwrites an address and links customers to locations, all in the online database.
 * SaveCustomer is the shared find-or-create step. It takes an already open connection, so a caller
 * can run it on its own connection or transaction. AddressColumns keeps the column list for
 * address reads and inserts in one place, while the address update names its columns itself.
 */
using System.Data;
using System.Linq;
using BDO.Repository;
using Dapper;
using TelsaNo.DineIn;

/// <summary>
/// Customers and their addresses. The find-or-create by mobile number also serves the order
/// operations.
/// </summary>
public partial class Service
{
    /// <summary>
    /// The select in Customer and the insert in SaveCustomer both use this list, so the insert's
    /// VALUES must stay in the same order as these columns.
    /// </summary>
    private const string AddressColumns =
        "building_name, floor_no, apartment_no, street_name, land_mark, area, city, country, remarks, gps_coordinate";

    public CreateCustomer_RS CreateCustomer(CreateCustomer_RQ _CreateCustomer_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_CreateCustomer_RQ.AuthKey);
            using (var db = OnlineDatabase.Open())
            {
                // Keys are returned as strings, and AddressKey stays null when no address was
                // sent.
                var keys = SaveCustomer(db, _CreateCustomer_RQ.CustomerDetails);
                return new CreateCustomer_RS { Status = Success(), CustomerKey = keys.Customer.ToString(), AddressKey = keys.Address == null ? null : keys.Address.ToString() };
            }
        }, status => new CreateCustomer_RS { Status = status });
    }

    /// <summary>
    /// The customer CustomerKey names (103 when unknown), else the one with MobileNo, created when
    /// there is none. AddressDetails is added as a new address unless it names an AddressKey.
    /// </summary>
    private static (int Customer, int? Address) SaveCustomer(IDbConnection db, CustomerDetails details)
    {
        if (details == null)
            throw Invalid("CustomerDetails is required.");

        // A given CustomerKey must exist; it is checked by a count, not read. The name, gender and
        // landline in the request are not applied to that customer.
        int? customerKey = OptionalKey(details.CustomerKey, "CustomerKey");
        if (customerKey != null)
        {
            if (db.ExecuteScalar<int>("SELECT count(*) FROM customer WHERE customer_key = @customerKey", new { customerKey }) == 0)
                throw NotFound("Customer not found.");
        }
        else
        {
            // Without a key, the lowest-keyed customer with this mobile number is reused and the
            // request's other details are ignored. Only when no such customer exists is a new one
            // inserted with those details.
            string mobileNo = Required(details.MobileNo, "MobileNo");
            customerKey = db.QueryFirstOrDefault<int?>(
                "SELECT customer_key FROM customer WHERE mobile_no = @mobileNo ORDER BY customer_key LIMIT 1", new { mobileNo })
                ?? db.ExecuteScalar<int>(
                    "INSERT INTO customer (first_name, last_name, gender, mobile_no, landline) " +
                    "VALUES (@FirstName, @LastName, @Gender, @mobileNo, @LandLine) RETURNING customer_key",
                    new { details.FirstName, details.LastName, details.Gender, mobileNo, details.LandLine });
        }

        AddressDetails address = details.AddressDetails;
        if (address == null)
            return (customerKey.Value, null);
        // An address that names an AddressKey is returned as given, and its fields are not
        // written. UpdateCustomerAddress is the path that changes an existing address.
        int? addressKey = OptionalKey(address.AddressKey, "AddressKey");
        if (addressKey == null)
        {
            // The address object supplies the column parameters by name. CustomerKey is added
            // because it comes from the lookup above.
            var values = new DynamicParameters(address);
            values.Add("CustomerKey", customerKey.Value);
            addressKey = db.ExecuteScalar<int>(
                "INSERT INTO address (customer_key, " + AddressColumns + ") VALUES (@CustomerKey, @BuildingName, @FloorNo, " +
                "@ApartmentNo, @StreetName, @LandMark, @Area, @City, @Country, @Remarks, @GPSCoordinate) RETURNING address_key", values);
        }
        return (customerKey.Value, addressKey);
    }

    public Customer_RS Customer(Customer_RQ _Customer_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_Customer_RQ.AuthKey);
            string mobileNo = Required(_Customer_RQ.MobileNo, "MobileNo");
            // LocationKey is optional. When it is given, only a customer linked to that location
            // through customer_location matches.
            int? locationKey = OptionalKey(_Customer_RQ.LocationKey, "LocationKey");
            using (var db = OnlineDatabase.Open())
            {
                // customer_key is cast to text to fill the string CustomerKey. The lowest key wins
                // when several customers share the mobile number.
                Customer customer = db.QueryFirstOrDefault<Customer>(
                    "SELECT customer_key::text AS customer_key, first_name, last_name, gender, mobile_no, landline FROM customer c " +
                    "WHERE mobile_no = @mobileNo AND (@locationKey IS NULL OR EXISTS (SELECT 1 FROM customer_location cl " +
                    "WHERE cl.customer_key = c.customer_key AND cl.location_key = @locationKey)) ORDER BY c.customer_key LIMIT 1",
                    new { mobileNo, locationKey });
                if (customer == null)
                    throw NotFound("Customer not found.");

                // CustomerKey was just cast from an integer key, so int.Parse can read it back. A
                // customer with no addresses gets an empty list.
                customer.AddressDetails = db.Query<AddressDetails>(
                    "SELECT address_key::text AS address_key, " + AddressColumns + " FROM address WHERE customer_key = @key ORDER BY address.address_key",
                    new { key = int.Parse(customer.CustomerKey) }).ToList();
                return new Customer_RS { Status = Success(), CustomerDetails = customer };
            }
        }, status => new Customer_RS { Status = status });
    }

    public UpdateCustomerAddress_RS UpdateCustomerAddress(UpdateCustomerAddress_RQ request)
    {
        return Answer(() =>
        {
            CheckAuthKey(request.AuthKey);
            int addressKey = RequiredKey(request.AddressKey, "AddressKey");
            if (request.AddressDetails == null)
                throw Invalid("AddressDetails is required.");

            var values = new DynamicParameters(request.AddressDetails);
            values.Add("Key", addressKey);
            using (var db = OnlineDatabase.Open())
            {
                // Every address column is overwritten, so fields left null in AddressDetails
                // become null. A row count of zero means no address has that key.
                int updated = db.Execute(
                    "UPDATE address SET building_name = @BuildingName, floor_no = @FloorNo, apartment_no = @ApartmentNo, " +
                    "street_name = @StreetName, land_mark = @LandMark, area = @Area, city = @City, country = @Country, " +
                    "remarks = @Remarks, gps_coordinate = @GPSCoordinate WHERE address_key = @Key", values);
                if (updated == 0)
                    throw NotFound("Address not found.");
            }
            return new UpdateCustomerAddress_RS { Status = Success(), AddressKey = addressKey.ToString() };
        }, status => new UpdateCustomerAddress_RS { Status = status });
    }

    public SyncCustomer_RS SyncCustomer(SyncCustomer_RQ _SyncCustomer_RQ)
    {
        return Answer(() =>
        {
            CheckAuthKey(_SyncCustomer_RQ.AuthKey);
            // Links every customer to every location. ON CONFLICT DO NOTHING skips pairs that are
            // already linked, so a repeated call adds only the new pairs, and the table holds
            // customers times locations rows.
            using (var db = OnlineDatabase.Open())
                db.Execute("INSERT INTO customer_location (customer_key, location_key) " +
                           "SELECT c.customer_key, l.location_key FROM customer c CROSS JOIN location l ON CONFLICT DO NOTHING");
            return new SyncCustomer_RS { Status = Success() };
        }, status => new SyncCustomer_RS { Status = status });
    }
}
