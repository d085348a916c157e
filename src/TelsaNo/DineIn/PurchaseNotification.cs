/*
 * Defines the purchase-notification exchange. The request names a customer key and an amount, and
 * the response reports a status, a message and a count of notifications sent.
 */
using BDO.Utility;
using BDO.Repository;
using System.Net.NetworkInformation;
using TelsaNo.DineIn.Properties;
using System.Runtime.Serialization;
using System.ServiceModel;
using Dapper;
using Npgsql;
using System.Data.SqlClient;
namespace TelsaNo.DineIn
{
    #region Purchase Notification Request/Response  
    /// <summary>
    /// Purchase Notification Request Params
    /// </summary>
    [DataContract]
    public class PurchaseNotification_RQ
    {
        /// <summary>
        /// This member is optional: when absent, AuthKey deserializes as null and the request still
        /// parses.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }

        [DataMember(IsRequired = true)]
        public string CustomerKey { get; set; }         // Parent/Customer Key

        /// <summary>
        /// This is a required value type, so an omitted amount is rejected at deserialization
        /// instead of becoming 0.
        /// </summary>
        [DataMember(IsRequired = true)]
        public decimal Amount { get; set; }              // Purchase amount
    }

    /// <summary>
    /// Purchase Notification Response
    /// </summary>
    [DataContract]
    public class PurchaseNotification_RS
    {
        [DataMember]
        public Status Status { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int NotificationsSent { get; set; }       // Number of notifications sent
    }
    #endregion
}
