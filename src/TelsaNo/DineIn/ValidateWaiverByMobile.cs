using System.Collections.Generic;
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
    /// <summary>
    /// Request for Validate Waiver by Mobile Number
    /// </summary>
    [DataContract]
    public class ValidateWaiverByMobile_RQ
    {
        /// <summary>
        /// AuthKey is optional here, while MobileNumber must be present in the request.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string AuthKey { get; set; }

        /// <summary>
        /// Mobile number to validate
        /// </summary>
        [DataMember(IsRequired = true)]
        public string MobileNumber { get; set; }
    }

    /// <summary>
    /// Response for Validate Waiver by Mobile Number
    /// </summary>
    [DataContract]
    public class ValidateWaiverByMobile_RS
    {
        /// <summary>
        /// HasValidWaiver is a bool that defaults to false, so an unset value reads the same as no
        /// waiver found.
        /// </summary>
        [DataMember]
        public Status Status { get; set; }

        /// <summary>
        /// Whether a valid (non-expired) waiver was found
        /// </summary>
        [DataMember]
        public bool HasValidWaiver { get; set; }

        /// <summary>
        /// Status message for operator display
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Parent/Guardian name
        /// </summary>
        [DataMember]
        public string ParentName { get; set; }

        /// <summary>
        /// Parent email address
        /// </summary>
        [DataMember]
        public string ParentEmail { get; set; }

        /// <summary>
        /// Parent customer key in POS system
        /// </summary>
        [DataMember]
        public int ParentCustomerKey { get; set; }

        /// <summary>
        /// Waiver expiry date
        /// </summary>
        [DataMember]
        public string WaiverExpiryDate { get; set; }

        /// <summary>
        /// List of waiver participants (children)
        /// </summary>
        [DataMember]
        public List<ChildDetails> Participants { get; set; }
    }

    /// <summary>
    /// Child/Participant details for waiver validation
    /// </summary>
    [DataContract]
    public class ChildDetails
    {
        /// <summary>
        /// An int key that defaults to 0 when absent; ParentCustomerKey in the response is also an
        /// int.
        /// </summary>
        [DataMember]
        public int CustomerKey { get; set; }

        [DataMember]
        public string FullName { get; set; }

        /// <summary>
        /// DateOfBirth is sent as a string alongside a separate Age, and nothing here computes one
        /// from the other.
        /// </summary>
        [DataMember]
        public string DateOfBirth { get; set; }

        [DataMember]
        public int Age { get; set; }
    }
}
