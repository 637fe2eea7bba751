using System;
using System.Xml;


namespace eSignAnyWhere_SampleCode
{
    /// <summary>
    /// This helper class reflects the response document which every
    /// Api and UserManagementApi call returns:
    /// &lt;apiResult&gt;&lt;baseResult&gt;Ok&lt;/baseResult&gt;&lt;okInfo&gt;...&lt;/okInfo&gt;&lt;/apiResult&gt; or
    /// &lt;apiResult&gt;&lt;baseResult&gt;Failed&lt;/baseResult&gt;&lt;error&gt;...&lt;/error&gt;&lt;errorMessage&gt;...&lt;/errorMessage&gt;&lt;/apiResult&gt;
    /// </summary>
    class SignAnywhereResponse
    {
        /// <summary>
        /// outcome of the call
        /// </summary>
        public enum Result { Ok, Failed }

        /// <summary>
        /// outcome of the call, read from baseResult
        /// </summary>
        public Result BaseResult;
        /// <summary>
        /// error code of a failed call (null on Ok)
        /// </summary>
        public string Error;
        /// <summary>
        /// error message of a failed call (null on Ok)
        /// </summary>
        public string ErrorMsg;
        /// <summary>
        /// the okInfo element with the result of the call (null on Failed)
        /// </summary>
        public XmlElement okInfo;

        /// <summary>
        /// Create instance of this class from the response XML
        /// </summary>
        public static SignAnywhereResponse parseResponse(string responseXml)
        {
            XmlDocument responseDoc = new XmlDocument();
            responseDoc.LoadXml(responseXml);

            SignAnywhereResponse response = new SignAnywhereResponse();
            response.BaseResult = (Result)Enum.Parse(typeof(Result), responseDoc.DocumentElement.SelectSingleNode("baseResult").InnerText, true);
            response.okInfo = responseDoc.DocumentElement.SelectSingleNode("okInfo") as XmlElement;

            XmlElement errorElem = responseDoc.DocumentElement.SelectSingleNode("error") as XmlElement;
            if ( null != errorElem )
            {
                response.Error = errorElem.InnerText;
            }
            XmlElement errorMsgElem = responseDoc.DocumentElement.SelectSingleNode("errorMessage") as XmlElement;
            if ( null != errorMsgElem )
            {
                response.ErrorMsg = errorMsgElem.InnerText;
            }

            return response;
        }
    }
}
