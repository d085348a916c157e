/*
 * Defines the PIN recharge response as a status plus a list of per-product PIN results, each with
 * its own PIN, transaction number, expiry and error text. A separate product-line shape holds
 * price, quantity and amount.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using BDO.Utility;
using BDO.Repository;
using TelsaNo.DineIn.Properties;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.ServiceModel;
using Dapper;
using Npgsql;
using System.Data.SqlClient;

namespace TelsaNo.DineIn
{
    [DataContract]
    public class PINRecharge_RS
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember]
        public List<PINDetails> PINDetails { get; set; }
    }
    [DataContract]
    public class PINProductDetails
    {
        [DataMember]
        public int SequenceNo { get; set; }
        [DataMember]
        public string ProductBarcode { get; set; }
        [DataMember]
        public string ProductCode { get; set; }
        [DataMember]
        public decimal Price { get; set; }
        /// <summary>
        /// Quantity is decimal, so fractional quantities pass through, and nothing here ties Amount
        /// to Price times Quantity.
        /// </summary>
        [DataMember]
        public decimal Quantity { get; set; }
        [DataMember]
        public decimal Amount { get; set; }
    }
    [DataContract]
    public class PINDetails
    {
        [DataMember]
        public int SequenceNo { get; set; }
        [DataMember]
        public string ProductBarcode { get; set; }
        [DataMember]
        public string ProductCode { get; set; }
        [DataMember]
        public decimal ProductAmount { get; set; }
        [DataMember]
        public string PINNumber { get; set; }
        [DataMember]
        public string TransactionNumber { get; set; }
        /// <summary>
        /// The expiry travels as free text, so its format is whatever the producer writes.
        /// </summary>
        [DataMember]
        public string ExpiryDate { get; set; }
        /// <summary>
        /// This is a plain string, distinct from the Status type used on the response wrapper, so
        /// each PIN line can report its own outcome.
        /// </summary>
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string Error { get; set; }
    }
}
