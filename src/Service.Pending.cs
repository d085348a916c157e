using System;
using TelsaNo.DineIn;

public partial class Service
{
    public PINRecharge_RS PINRecharge(PINRecharge_RQ _PINRecharge_RQ)
    {
        throw new NotImplementedException();
    }

    public LTSDetails_RS LTSDetails(LTSDetails_RQ LTSDetails_RQ)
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

}
