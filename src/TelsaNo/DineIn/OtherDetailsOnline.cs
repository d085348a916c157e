/*
 * Defines the request and response for submitting an allergies text and a daily limit. Every
 * request member is mandatory, and the response carries only a status.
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
    public class OtherDetails_RQ
    {
        [DataMember(IsRequired = true)]
        public string AuthKey { get; set; }

        [DataMember(IsRequired = true)]
        public string Key { get; set; }

        [DataMember(IsRequired = true)]
        public string Allergies { get; set; }

        /// <summary>
        /// Because it is required, a missing limit fails deserialization rather than defaulting to
        /// 0.
        /// </summary>
        [DataMember(IsRequired = true)]
        public decimal DailyLimit { get; set; }
    }

    [DataContract]
    public class OtherDetails_RS
    {
        [DataMember]
        public Status Status { get; set; }
    }
}
