/*
 * Defines an order-status request with snake_case fields and a response that bundles the overall
 * status with a nested WhatsApp send result. It also defines two plain order shapes: one holding a
 * status, the other holding identifiers, an accepted time, a reason and a note.
 */
using BDO.Utility;
using BDO.Repository;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using TelsaNo.DineIn.Properties;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.ServiceModel;
using Dapper;
using Npgsql;
using System.Data.SqlClient;
using WhatsApp_MetaAPIs;
using WhatsApp_MetaAPIs.Models.Request;
using Newtonsoft.Json.Linq;

namespace TelsaNo.DineIn
{
    [DataContract]
    public class UpdateOrderStatusOMS_RQ
    {
        #region Members
        /// <summary>
        /// Member names are the wire names, so the snake_case spelling must stay as it is.
        /// </summary>
        [DataMember]
        public string order_id { get; set; }

        [DataMember]
        public string mobile_no { get; set; }

        [DataMember]
        public string template_name { get; set; }

        [DataMember]
        public string status_desc { get; set; }

        /// <summary>
        /// The received amount travels as a string, so no numeric check happens during
        /// deserialization.
        /// </summary>
        [DataMember]
        public string received_amount { get; set; }
        #endregion
    }
    [DataContract]
    public class UpdateOrderStatusOMS_RS
    {
        /// <summary>
        /// The leading underscores are part of the serialized names.
        /// </summary>
        [DataMember]
        public Status _Status { get; set; }

        [DataMember]
        public SendWhatsAppMessage_RS _SendWhatsAppMessage { get; set; }
    }

    [DataContract]
    public class SendWhatsAppMessage_RS
    {
        [DataMember]
        public Status Status { get; set; }
    }

    #region
    /// <summary>
    /// Neither this type nor OrderRequest carries DataContract attributes, so a
    /// DataContractSerializer serializes all their public read/write properties.
    /// </summary>
    public class OrderResponse
    {
        public Status Status { get; set; }
    }

    public class OrderRequest
    {
        public string Id { get; set; }
        public string ExternalReferenceId { get; set; }
        public string AcceptedAt { get; set; }
        public string Reason { get; set; }
        public string Note { get; set; }
    }
    #endregion
}
