/*
 * Defines the turnstile check contract. Name sets the lowercase wire names such as open_door, and
 * Order fixes the order of the elements for the serializer.
 */
using System.Runtime.Serialization;

[DataContract]
public class TurnstileValidate_RQ
{
    [DataMember(Name = "barcode", Order = 1)]
    public string Barcode { get; set; }

    [DataMember(Name = "timestamp", Order = 2)]
    public string Timestamp { get; set; }
}

[DataContract]
public class TurnstileValidate_RS
{
    [DataMember(Name = "open_door", Order = 1)]
    public bool OpenDoor { get; set; }

    [DataMember(Name = "message", Order = 2)]
    public string Message { get; set; }
}
