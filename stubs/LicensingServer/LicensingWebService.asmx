<%@ WebService Language="C#" Class="LicensingWebService" %>
// Stand-in for the vendor's licensing server: its activation service always refuses, answering an
// ActivationResult with no Result.
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class LicensingWebService : WebService
{
    [WebMethod]
    public string ActivateLicense(string orderId, string uan)
    {
        return "<ActivationResult />";
    }
}
