/*
 * Defines request and response contracts for student registration, device tokens, student
 * balances, payment details, customer sync, LTS details, product fetches, a student dashboard and
 * a day-by-day product grid. Each operation pairs an _RQ request with an _RS response, and every
 * response here carries a Status. Every request except the LTS details one has an AuthKey, which
 * is required in some and optional in others. The registration request nests a parent and a
 * student list. Its response returns a parent key and a list of results holding StudentId and
 * CustomerKey.
 */
using System;
using System.Collections.Generic;
using BDO.Utility;
using BDO.Repository;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using TelsaNo.DineIn.Properties;
using System.Runtime.Serialization;
using System.ServiceModel;
using Dapper;
using Npgsql;

namespace TelsaNo.DineIn
{
    #region Student Registration

    /// <summary>
    /// Every member is required, so a request missing the auth key, the parent object or the
    /// student list fails to deserialize, but an empty Students list still passes.
    /// </summary>
    [DataContract]
    public class StudentRegistration_RQ
    {
        /// <summary>
        /// Name pins the serialized field name to the current property name, so renaming the
        /// property leaves the wire field unchanged.
        /// </summary>
        [DataMember(IsRequired = true, Name = "AuthKey")]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = true, Name = "Parent")]
        public StudentRegistrationParent Parent { get; set; }
        [DataMember(IsRequired = true, Name = "Students")]
        public List<StudentRegistrationStudent> Students { get; set; }
    }

    /// <summary>
    /// Parent members are not marked required, so any of them may be missing and arrive as null.
    /// </summary>
    [DataContract]
    public class StudentRegistrationParent
    {
        [DataMember(Name = "ParentName")]
        public string ParentName { get; set; }
        [DataMember(Name = "Email")]
        public string Email { get; set; }
        [DataMember(Name = "MobileNo")]
        public string MobileNo { get; set; }
    }

    /// <summary>
    /// Student members are optional. A missing CusKey or SchoolKey arrives as 0 and a missing text
    /// field as null, so an explicit 0 cannot be told apart from an absent key.
    /// </summary>
    [DataContract]
    public class StudentRegistrationStudent
    {
        /// <summary>
        /// CusKey is an int here, while the result type returns CustomerKey as a string.
        /// </summary>
        [DataMember(Name = "CusKey")]
        public int CusKey { get; set; }
        [DataMember(Name = "StudentId")]
        public string StudentId { get; set; }
        [DataMember(Name = "StudentName")]
        public string StudentName { get; set; }
        [DataMember(Name = "SchoolKey")]
        public int SchoolKey { get; set; }
        [DataMember(Name = "GradeName")]
        public string GradeName { get; set; }
        [DataMember(Name = "ClassName")]
        public string ClassName { get; set; }
        [DataMember(Name = "Gender")]
        public string Gender { get; set; }
        [DataMember(Name = "RelationDesc")]
        public string RelationDesc { get; set; }
    }

    /// <summary>
    /// These members set no Name, so their wire names follow the property names and change if a
    /// property is renamed.
    /// </summary>
    [DataContract]
    public class StudentRegistration_RS
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember]
        public string ParentKey { get; set; }
        /// <summary>
        /// Holds StudentRegistrationResult entries, which share the property name Students with the
        /// request but have a different shape.
        /// </summary>
        [DataMember]
        public List<StudentRegistrationResult> Students { get; set; }
    }

    [DataContract]
    public class StudentRegistrationResult
    {
        [DataMember(Name = "StudentId")]
        public string StudentId { get; set; }
        [DataMember(Name = "CustomerKey")]
        public string CustomerKey { get; set; }
    }
    #endregion

    #region "Device Token Registration"

    /// <summary>
    /// All three members are required, but nothing in this type checks their format, so an empty
    /// token string still deserializes.
    /// </summary>
    [DataContract]
    public class DeviceToken_RQ
    {
        [DataMember(IsRequired = true)]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = true)]
        public string Email { get; set; }
        [DataMember(IsRequired = true)]
        public string DeviceToken { get; set; }
    }

    [DataContract]
    public class DeviceToken_RS
    {
        [DataMember]
        public Status Status { get; set; }
    }
    #endregion

    #region "Student Balance"

    /// <summary>
    /// Both members are required, so a balance lookup without a Code fails deserialization.
    /// </summary>
    [DataContract]
    public class StudentBalance_RQ
    {
        [DataMember(IsRequired = true)]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = true)]
        public string Code { get; set; }
    }

    [DataContract]
    public class StudentBalance_RS
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember]
        public List<StudentBalance> StudentBalance { get; set; }
    }

    [DataContract]
    public class StudentBalance
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Code { get; set; }
        /// <summary>
        /// Key is text here, although several other contracts in this document use int keys.
        /// </summary>
        [DataMember]
        public string Key { get; set; }
        /// <summary>
        /// Decimal keeps currency amounts exact and avoids binary floating-point rounding.
        /// </summary>
        [DataMember]
        public decimal Balance { get; set; }
    }

    #endregion

    #region "Update Student Parent Payment Details"

    /// <summary>
    /// Every member is required, including the value types Amount and SchoolKey, so neither can
    /// silently default to 0 when omitted.
    /// </summary>
    [DataContract]
    public class PaymentDetails_RQ
    {
        [DataMember(IsRequired = true)]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = true)]
        public string Key { get; set; }
        [DataMember(IsRequired = true)]
        public string Code { get; set; }
        /// <summary>
        /// The payment timestamp is a string, so its format is not checked during deserialization.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string DateTime { get; set; }
        [DataMember(IsRequired = true)]
        public decimal Amount { get; set; }
        [DataMember(IsRequired = true)]
        public int SchoolKey { get; set; }
    }

    [DataContract]
    public class PaymentDetails_RS
    {
        [DataMember]
        public Status Status { get; set; }
        /// <summary>
        /// This member is marked required even on a response, so a client deserializing a reply
        /// without BillSerialNo fails. A null value is still written as an explicit null entry
        /// because EmitDefaultValue stays true.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string BillSerialNo { get; set; }
    }
    #endregion

    #region "Sync Customer"

    /// <summary>
    /// The request holds only an optional auth key and the response only a status, so neither
    /// direction carries customer data.
    /// </summary>
    [DataContract]
    public class SyncCustomer_RQ
    {
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }
    }

    [DataContract]
    public class SyncCustomer_RS
    {
        [DataMember]
        public Status Status { get; set; }
    }
    #endregion

    #region "LTS Details"

    /// <summary>
    /// No member sets IsRequired, so each is optional and the contract has no AuthKey. Missing
    /// strings arrive as null, and a missing ExpiryDate arrives as DateTime.MinValue.
    /// </summary>
    [DataContract]
    public class LTSDetails_RQ
    {
        [DataMember]
        public string CompanyCode { get; set; }
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public string BranchCode { get; set; }
        [DataMember]
        public string SerialNo { get; set; }
        [DataMember]
        public string WorkstationNo { get; set; }
        [DataMember]
        public string ComputerName { get; set; }
        /// <summary>
        /// Unlike the string dates elsewhere in this document, this is a typed DateTime, so its
        /// wire form follows the serializer's date format rather than free text.
        /// </summary>
        [DataMember]
        public DateTime ExpiryDate { get; set; }
        [DataMember]
        public string TerminalNo { get; set; }
    }
    [DataContract]
    public class LTSDetails_RS
    {
        [DataMember]
        public Status Status { get; set; }
    }

    #endregion

    #region "Fetch Product Online"

    /// <summary>
    /// Both members are optional, and an omitted LocationKey deserializes as 0.
    /// </summary>
    [DataContract]
    public class FetchProductOnline_RQ
    {
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = false)]
        public int LocationKey { get; set; }
    }

    [DataContract]
    public class FetchProductOnline_RS
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember]
        public List<ProductList> Products { get; set; }
    }

    /// <summary>
    /// Each row flattens main group, subgroup and category names next to price, barcode, on-hand
    /// quantity and a modifier flag.
    /// </summary>
    [DataContract]
    public class ProductList
    {
        [DataMember]
        public int ProdKey { get; set; }
        [DataMember]
        public string MainGroupName { get; set; }
        [DataMember]
        public string SubGroupName { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        [DataMember]
        public decimal Price { get; set; }
        [DataMember]
        public string Barcode { get; set; }
        /// <summary>
        /// A decimal on-hand quantity allows fractional stock values.
        /// </summary>
        [DataMember]
        public decimal OnHandQty { get; set; }
        [DataMember]
        public bool IsModifier { get; set; }
        [DataMember]
        public string CategoryName { get; set; }
    }

    #endregion

    #region "Fetch Student Dashboard"

    /// <summary>
    /// All four members are optional, and the date range travels as strings. An absent FromDate or
    /// ToDate arrives as null, and the contract enforces no date format.
    /// </summary>
    [DataContract]
    public class FetchStudentDashboard_RQ
    {
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = false)]
        public string CustomerKey { get; set; }
        [DataMember(IsRequired = false)]
        public string FromDate { get; set; }
        [DataMember(IsRequired = false)]
        public string ToDate { get; set; }
    }

    /// <summary>
    /// Combines one summary object with two transaction lists: date-wise rows with debit and
    /// credit, and item-wise rows that add a product name.
    /// </summary>
    [DataContract]
    public class FetchStudentDashboard_RS
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember]
        public StudentDashboard StudentDashboard { get; set; }
        [DataMember]
        public List<DateWiseTransaction> DateWiseTransaction { get; set; }
        [DataMember]
        public List<ItemWiseTransaction> ItemWiseTransaction { get; set; }
    }

    [DataContract]
    public class StudentDashboard
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Grade { get; set; }
        [DataMember]
        public string SchoolName { get; set; }
        [DataMember]
        public decimal StudentBalance { get; set; }
        [DataMember]
        public decimal TotalPayment { get; set; }
        [DataMember]
        public decimal TotalSales { get; set; }
        [DataMember]
        public decimal TopConsume { get; set; }
    }
    [DataContract]
    public class DateWiseTransaction
    {
        [DataMember]
        public int SerialNo { get; set; }
        [DataMember]
        public string DateTime { get; set; }
        [DataMember]
        public string TransactionType { get; set; }
        /// <summary>
        /// These are two separate amounts rather than one signed value, and the contract does not
        /// require either of them to be zero.
        /// </summary>
        [DataMember]
        public decimal Debit { get; set; }
        [DataMember]
        public decimal Credit { get; set; }
        [DataMember]
        public string ReferenceNumber { get; set; }
    }
    [DataContract]
    public class ItemWiseTransaction
    {
        [DataMember]
        public int SerialNo { get; set; }
        [DataMember]
        public string DateTime { get; set; }
        [DataMember]
        public string TransactionType { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        [DataMember]
        public decimal Debit { get; set; }
        [DataMember]
        public decimal Credit { get; set; }
        [DataMember]
        public string ReferenceNumber { get; set; }
    }


    #endregion

    #region "Fetch DaywiseProductOnline"

    /// <summary>
    /// All members are optional, so an omitted Month or Year arrives as 0, which the contract does
    /// not reject.
    /// </summary>
    [DataContract]
    public class FetchDaywiseProductOnline_RQ
    {
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }
        [DataMember(IsRequired = false)]
        public int LocationKey { get; set; }
        [DataMember(IsRequired = false)]
        public int Month { get; set; }
        [DataMember(IsRequired = false)]
        public int Year { get; set; }
    }

    [DataContract]
    public class FetchDaywiseProductOnline_RS
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember]
        public List<DaywiseProductList> Products { get; set; }
    }

    /// <summary>
    /// Extends the product row with a subgroup icon name, an image, a posted flag, a Month value,
    /// one boolean per day number from 1 to 31, and AllDay.
    /// </summary>
    [DataContract]
    public class DaywiseProductList
    {
        [DataMember]
        public int ProdKey { get; set; }
        [DataMember]
        public string MainGroupName { get; set; }
        [DataMember]
        public string SubGroupName { get; set; }
        [DataMember]
        public string SubGroupIconName { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        [DataMember]
        public decimal Price { get; set; }
        [DataMember]
        public string Barcode { get; set; }
        [DataMember]
        public string Image { get; set; }
        [DataMember]
        public decimal OnHandQty { get; set; }
        [DataMember]
        public bool IsModifier { get; set; }
        [DataMember]
        public string CategoryName { get; set; }
        [DataMember]
        public bool Posted { get; set; }
        /// <summary>
        /// Month is a full DateTime, although the request sends month and year as separate ints.
        /// </summary>
        [DataMember]
        public DateTime Month { get; set; }
        /// <summary>
        /// Day flags run from Date1 to Date31 whatever the month. Nothing here links them to Month,
        /// so a 30-day month still carries Date31, and a 28-day month still carries Date29 to
        /// Date31.
        /// </summary>
        [DataMember]
        public bool Date1 { get; set; }
        [DataMember]
        public bool Date2 { get; set; }
        [DataMember]
        public bool Date3 { get; set; }
        [DataMember]
        public bool Date4 { get; set; }
        [DataMember]
        public bool Date5 { get; set; }
        [DataMember]
        public bool Date6 { get; set; }
        [DataMember]
        public bool Date7 { get; set; }
        [DataMember]
        public bool Date8 { get; set; }
        [DataMember]
        public bool Date9 { get; set; }
        [DataMember]
        public bool Date10 { get; set; }
        [DataMember]
        public bool Date11 { get; set; }
        [DataMember]
        public bool Date12 { get; set; }
        [DataMember]
        public bool Date13 { get; set; }
        [DataMember]
        public bool Date14 { get; set; }
        [DataMember]
        public bool Date15 { get; set; }
        [DataMember]
        public bool Date16 { get; set; }
        [DataMember]
        public bool Date17 { get; set; }
        [DataMember]
        public bool Date18 { get; set; }
        [DataMember]
        public bool Date19 { get; set; }
        [DataMember]
        public bool Date20 { get; set; }
        [DataMember]
        public bool Date21 { get; set; }
        [DataMember]
        public bool Date22 { get; set; }
        [DataMember]
        public bool Date23 { get; set; }
        [DataMember]
        public bool Date24 { get; set; }
        [DataMember]
        public bool Date25 { get; set; }
        [DataMember]
        public bool Date26 { get; set; }
        [DataMember]
        public bool Date27 { get; set; }
        [DataMember]
        public bool Date28 { get; set; }
        [DataMember]
        public bool Date29 { get; set; }
        [DataMember]
        public bool Date30 { get; set; }
        [DataMember]
        public bool Date31 { get; set; }
        [DataMember]
        public bool AllDay { get; set; }


    }


    #endregion
}
