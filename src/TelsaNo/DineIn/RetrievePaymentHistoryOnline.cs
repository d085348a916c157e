/*
 * Defines the payment-history query. The request holds only an optional auth key, and the response
 * holds a status plus a list of history rows with keys, a timestamp, a reference and an amount.
 */
using System.Collections.Generic;
using BDO.Utility;
using BDO.Repository;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using TelsaNo.DineIn.Properties;
using System.Runtime.Serialization;
using Npgsql;
using System.Data.SqlClient;

namespace TelsaNo.DineIn
{
    [DataContract]
    public class RetrivePaymentHistory_RQ
    {
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }
    }
    [DataContract]
    public class RetrivePaymentHistory_RS
    {
        [DataMember]
        public Status Status { get; set; }
        /// <summary>
        /// The wire name keeps the leading underscore, so clients must read _PaymentHistory.
        /// </summary>
        [DataMember]
        public List<PaymentHistory> _PaymentHistory { get; set; }
    }
    [DataContract]
    public class PaymentHistory
    {
        [DataMember]
        public int Key { get; set; }
        /// <summary>
        /// The timestamp is text rather than DateTime, so no date parsing happens during
        /// serialization.
        /// </summary>
        [DataMember]
        public string TransDateTime { get; set; }
        [DataMember]
        public string ParentKey { get; set; }
        [DataMember]
        public string CustomerKey { get; set; }
        [DataMember]
        public string RefNumber { get; set; }
        [DataMember]
        public decimal Amount { get; set; }
    }
}
