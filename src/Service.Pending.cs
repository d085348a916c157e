using System;
using TelsaNo.DineIn;

public partial class Service
{
    public PINRecharge_RS PINRecharge(PINRecharge_RQ _PINRecharge_RQ)
    {
        throw new NotImplementedException();
    }

    public RetrivePaymentHistory_RS RetrivePaymentHistory(RetrivePaymentHistory_RQ _PaymentHistory_RQ)
    {
        throw new NotImplementedException();
    }

    public UpdatePaymentHistory_RS UpdatePaymentHistory(UpdatePaymentHistory_RQ _UpdatePaymentHistory_RQ)
    {
        throw new NotImplementedException();
    }

    public StudentBalance_RS StudentBalance(StudentBalance_RQ _StudentBalance_RQ)
    {
        throw new NotImplementedException();
    }

    public DeviceToken_RS SaveDeviceToken(DeviceToken_RQ request)
    {
        throw new NotImplementedException();
    }

    public PaymentDetails_RS PaymentDetails(PaymentDetails_RQ _PaymentDetails_RQ)
    {
        throw new NotImplementedException();
    }

    public LTSDetails_RS LTSDetails(LTSDetails_RQ LTSDetails_RQ)
    {
        throw new NotImplementedException();
    }

    public FetchStudentDashboard_RS FetchStudentDashboard(FetchStudentDashboard_RQ _FetchStudentDashboard_RQ)
    {
        throw new NotImplementedException();
    }

    public OtherDetails_RS OtherDetails(OtherDetails_RQ _FetchStudentDashboard_RQ)
    {
        throw new NotImplementedException();
    }

    public ValidateWaiverByMobile_RS ValidateWaiverByMobile(ValidateWaiverByMobile_RQ request)
    {
        throw new NotImplementedException();
    }

    public CheckLicense_RS CheckLicense(CheckLicense_RQ request)
    {
        throw new NotImplementedException();
    }

    public PurchaseNotification_RS SendPurchaseNotification(PurchaseNotification_RQ request)
    {
        throw new NotImplementedException();
    }

    public CreateApprovalRequest_RS CreateApprovalRequest(CreateApprovalRequest_RQ request)
    {
        throw new NotImplementedException();
    }

    public GetApprovalRequestStatus_RS GetApprovalRequestStatus(GetApprovalRequestStatus_RQ request)
    {
        throw new NotImplementedException();
    }

    public TurnstileValidate_RS ValidateTurnstileAccess(TurnstileValidate_RQ request)
    {
        throw new NotImplementedException();
    }

    public StudentRegistration_RS StudentRegistration(StudentRegistration_RQ _StudentRegistration_RQ)
    {
        throw new NotImplementedException();
    }
}
