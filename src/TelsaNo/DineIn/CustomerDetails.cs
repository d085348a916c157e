/*
 * Defines two response bodies. One returns customer details and customer rules as tables next to a
 * status; the other returns a status with one customer ID and guest name.
 */
using BDO.Utility;
using BDO.Repository;
using System.Data;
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
    public class Response
    {
        /// <summary>
        /// A DataTable carries its own columns, so the contract does not fix which fields clients
        /// receive.
        /// </summary>
        [DataMember]
        public DataTable CustomerDetails { get; set; }

        [DataMember]
        public Status Status { get; set; }

        [DataMember]
        public DataTable CustomerRules { get; set; }
    }

    [DataContract]
    public class CardInfo_RS
    {
        [DataMember]
        public Status Status { get; set; }

        [DataMember]
        public string CustID { get; set; }
        [DataMember]
        public string GuestName { get; set; }
    }

}
