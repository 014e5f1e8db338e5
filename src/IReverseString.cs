/*
 * Declares a WCF REST contract with one POST operation at the ReverseString URI, taking a string
 * and answering in JSON.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace StringReversalLibrary.Contract
{
    [ServiceContract]
    public interface IReverseString
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "ReverseString", ResponseFormat = WebMessageFormat.Json)]
        string ReverseString(string originalString);
    }
}
