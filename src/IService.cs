/*
 * Declares the WCF web contract that the service exposes as JSON over HTTP. Every member is an
 * operation with JSON request and response formats, and all but CheckMethod are bound to POST.
 * Only ValidateTurnstileAccess sets a UriTemplate, so every other address is the method name under
 * the endpoint base. Each POST operation takes one parameter, and under the default Bare body
 * style the whole JSON body deserializes into it; the return value is written back as the JSON
 * response. The message types are data contracts, and several of them are declared in
 * OfflineAzure_DataContract.cs.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using TelsaNo.DineIn;

/// <summary>
/// No Name or Namespace is set, so WCF takes the contract name from the interface and uses its
/// default namespace; renaming the interface changes the contract name seen in metadata.
/// </summary>
[ServiceContract]
public interface IService
{
    /// <summary>
    /// This is the only GET operation and it has no parameters, so RequestFormat has nothing to
    /// read. The int result goes out as a bare JSON number, and the operation can be reached with a
    /// plain request to the CheckMethod address.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    int CheckMethod();

    /// <summary>
    /// This is the pattern for the POST operations here: with the default Bare style the body is
    /// the Delivery_RQ object itself, and the parameter name never appears on the wire. Switching
    /// to Wrapped would make clients nest the body under a _Delivery_RQ key.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    Delivery_RS Delivery(Delivery_RQ _Delivery_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    DeliveryStatus_RS DeliveryStatus(DeliveryStatus_RQ _DeliveryStatus_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    LoyaltyPoint_RS LoyaltyPoint(LoyaltyPoint_RQ _LoyaltyPoint_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CheckService_RS CheckService(CheckService_RQ _CheckService_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    InsertGiftVoucherBF_RS InsertGiftVoucherBF(InsertGiftVoucherBF_RQ _InsertGiftVoucherBF_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    FetchGiftVoucherBF_RS FetchGiftVoucherBF(FetchGiftVoucherBF_RQ _FetchGiftVoucherBF_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    InsertVoucher_RS InsertVoucher(InsertVoucher_RQ _InsertVoucher_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    RetriveVoucher_RS RetriveVoucher(RetriveVoucher_RQ _RetriveVoucher_RQ);

    /// <summary>
    /// The address and operation name come from the method, so clients post to UpdateUsedVoucher
    /// even though the message types are spelled UpdateUserVoucher. Renaming the method moves the
    /// endpoint.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    UpdateUserVoucher_RS UpdateUsedVoucher(UpdateUserVoucher_RQ _UpdateUserVoucher_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OnlineOrder_RS OnlineOrder(OnlineOrder_RQ _OnlineOrder_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CheckLoyaltyPoint_RS CheckLoyaltyPoint(CheckLoyaltyPoint_RQ _CheckLoyaltyPoint_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CheckLoyaltyHistory_RS CheckLoyaltyHistory(CheckLoyaltyHistory_RQ _CheckLoyaltyHistory_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    GetLoyaltyPoint_RS GetLoyaltyPoint(GetLoyaltyPoint_RQ _GetLoyaltyPoint_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    GetLoyaltyHistory_RS GetLoyaltyHistory(GetLoyaltyHistory_RQ _GetLoyaltyHistory_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ConvertLoyaltyPoint_RS ConvertLoyaltyPoint(ConvertLoyaltyPoint_RQ _ConvertLoyaltyPoint_RQ);

    /// <summary>
    /// This takes a primitive instead of a request object. With no UriTemplate, a WebInvoke
    /// parameter is read from the body, not the query string. Under Bare style the body is just a
    /// JSON number: a body of 42 binds cust_key to 42.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    GetMultiplier_RS GetMultiplier(int cust_key);

    /// <summary>
    /// Operation names must be unique within one contract, so the second cancel operation further
    /// down needs its own method name, CancelOrderGrubTech.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CancelOrder_RS CancelOrder(CancelOrder_RQ _CancelOrder_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CheckStock_RS CheckStock(CheckStock_RQ _CheckStock_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CreateCustomer_RS CreateCustomer(CreateCustomer_RQ _CreateCustomer_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    Location_RS Location(Location_RQ _Location_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    EnterpriseDineInLocations_RS EnterpriseDineInLocations(EnterpriseDineInLocations_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    EnterpriseDineInActiveTables_RS EnterpriseDineInActiveTables(EnterpriseDineInActiveTables_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    Customer_RS Customer(Customer_RQ _Customer_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    MainGroup_RS MainGroup(MainGroup_RQ _MainGroup_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    SubGroup_RS SubGroup(SubGroup_RQ _SubGroup_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    SubSegment_RS SubSegment(SubSegment_RQ _SubSegment_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    MenuHierarchy_RS MenuHierarchy(MenuHierarchy_RQ _MenuHierarchy_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    Product_RS Product(Product_RQ _Product_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderStatus_RS OrderStatus(OrderStatus_RQ _OrderStatus_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OMSOrderStatus_RS OMSOrderStatus(OMSOrderStatus_RQ _OMSOrderStatus_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    PINRecharge_RS PINRecharge(PINRecharge_RQ _PINRecharge_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    RetrivePaymentHistory_RS RetrivePaymentHistory(RetrivePaymentHistory_RQ _PaymentHistory_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    UpdatePaymentHistory_RS UpdatePaymentHistory(UpdatePaymentHistory_RQ _UpdatePaymentHistory_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    StudentBalance_RS StudentBalance(StudentBalance_RQ _StudentBalance_RQ);

    /// <summary>
    /// The address is SaveDeviceToken, taken from the method, while the message types are named
    /// DeviceToken_RQ and DeviceToken_RS.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    DeviceToken_RS SaveDeviceToken(DeviceToken_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    PaymentDetails_RS PaymentDetails(PaymentDetails_RQ _PaymentDetails_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    SyncCustomer_RS SyncCustomer(SyncCustomer_RQ _SyncCustomer_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    LTSDetails_RS LTSDetails(LTSDetails_RQ _LTSDetails_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    FetchProductOnline_RS FetchProductOnline(FetchProductOnline_RQ _FetchProductOnline_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    FetchStudentDashboard_RS FetchStudentDashboard(FetchStudentDashboard_RQ _FetchStudentDashboard_RQ);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OtherDetails_RS OtherDetails(OtherDetails_RQ _OtherDetails_RQ);

    /// <summary>
    /// The address follows the method name FetchProductOnlineDayWise, not the
    /// FetchDaywiseProductOnline spelling of its message types, so client URLs must use the method
    /// spelling.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    FetchDaywiseProductOnline_RS FetchProductOnlineDayWise(FetchDaywiseProductOnline_RQ _FetchDaywiseProductOnline_RQ);

    /// <summary>
    /// This is separate from OMSOrderStatus above: each has its own message types and its own
    /// address.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    UpdateOrderStatusOMS_RS UpdateOrderStatusOMS(UpdateOrderStatusOMS_RQ _UpdateOrderStatusOMS_RQ);

    #region Grubtech
    /// <summary>
    /// AcceptOrder through CompletedOrder are seven operations that all take OrderRequest and
    /// return OrderResponse. The contract tells them apart only by address, so the caller picks the
    /// operation by the URL it posts to, not by any field in the body.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse AcceptOrder(OrderRequest request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse RejectOrder(OrderRequest request);

    /// <summary>
    /// This is distinct from CancelOrder: it takes OrderRequest rather than CancelOrder_RQ and is
    /// posted to its own CancelOrderGrubTech address.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse CancelOrderGrubTech(OrderRequest request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse StartOrder(OrderRequest request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse DispatchedOrder(OrderRequest request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse PreparedOrder(OrderRequest request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    OrderResponse CompletedOrder(OrderRequest request);

    /// <summary>
    /// It sits in the same region as the order operations but uses its own ValidateWaiverByMobile
    /// message types rather than OrderRequest and OrderResponse.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    ValidateWaiverByMobile_RS ValidateWaiverByMobile(ValidateWaiverByMobile_RQ request);
    #endregion


    /// <summary>
    /// CheckLicense_RS carries ExpiryDate and Version as strings, not DateTime or Version types, so
    /// their format is whatever the implementation writes.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CheckLicense_RS CheckLicense(CheckLicense_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    PurchaseNotification_RS SendPurchaseNotification(PurchaseNotification_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    CreateApprovalRequest_RS CreateApprovalRequest(CreateApprovalRequest_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    GetApprovalRequestStatus_RS GetApprovalRequestStatus(GetApprovalRequestStatus_RQ request);


    /// <summary>
    /// SaveBulkOrder and UpdateBulkOrder have separate addresses and separate request types. The
    /// update request has no PaymentDetails member, unlike the save request.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    SaveBulkOrder_RS SaveBulkOrder(SaveBulkOrder_RQ request);
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    UpdateBulkOrder_RS UpdateBulkOrder(UpdateBulkOrder_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    UpdateCustomerAddress_RS UpdateCustomerAddress(UpdateCustomerAddress_RQ request);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    TastyGoStatus_RS UpdateTastyGoOrderStatus(TastyGoStatus_RQ request);

    /// <summary>
    /// This is the only operation with a UriTemplate, so it is posted to /validate under the
    /// endpoint base instead of an address named after the method. The explicit Bare style equals
    /// the default, so the body is the TurnstileValidate_RQ object unwrapped. Another POST
    /// operation given the same template would clash with this one.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST",
             UriTemplate = "/validate",
             BodyStyle = WebMessageBodyStyle.Bare,
             RequestFormat = WebMessageFormat.Json,
             ResponseFormat = WebMessageFormat.Json)]
    TurnstileValidate_RS ValidateTurnstileAccess(TurnstileValidate_RQ request);


    /// <summary>
    /// The address is StudentRegistration, and as elsewhere the JSON body is the
    /// StudentRegistration_RQ object itself.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
    StudentRegistration_RS StudentRegistration(StudentRegistration_RQ _StudentRegistration_RQ);
}
