/*
 * Defines the payment-history update exchange. The request names a reference number with an
 * optional auth key, and the response returns only a status.
 */
using BDO.Utility;
using BDO.Repository;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using TelsaNo.DineIn.Properties;
using System.Runtime.Serialization;
using System.ServiceModel;
using Dapper;
using Npgsql;
using System.Data.SqlClient;

namespace TelsaNo.DineIn
{
    [DataContract]
    public class UpdatePaymentHistory_RQ
    {
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }
        /// <summary>
        /// This member is not required, so a missing reference arrives as null.
        /// </summary>
        [DataMember]
        public string RefNumber { get; set; }
    }
    [DataContract]
    public class UpdatePaymentHistory_RS
    {
        [DataMember]
        public Status Status { get; set; }
    }
}
