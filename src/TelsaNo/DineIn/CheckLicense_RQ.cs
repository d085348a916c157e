/*
 * Defines the license-check request body, which holds a single branch software code serialized as
 * a data contract.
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
    #region Check License
    /// <summary>
    /// CheckLicense Request Params
    /// </summary>
    [DataContract]
    public class CheckLicense_RQ
    {
        /// <summary>
        /// If this member is missing, deserialization fails instead of leaving the code null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string BranchSoftwareCode { get; set; }
    }
    #endregion

}
