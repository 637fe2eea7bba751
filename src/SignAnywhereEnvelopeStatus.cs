using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace eSignAnyWhere_SampleCode
{
    /// <summary>
    /// This helper class reflects the various envelope status values
    /// which are returned by Api.interrogateEnvelope. Methods are marked
    /// static if they can be called without havind an instance of the
    /// class.
    /// </summary>
    class SignAnywhereEnvelopeStatus
    {
        /// <summary>
        /// envelope name given in the sendEnvelope_v4/finalizeEnvelope_v3 functions
        /// </summary>
        public string Name;
        /// <summary>
        /// current envelope status as string
        /// </summary>
        public string EnvelopeStatus;
        /// <summary>
        /// UTC time when envelope expires automatically
        /// </summary>
        public DateTime ExpirationDate;
        /// <summary>
        /// UTC time when the envelope was sent (DateTime.MaxValue if
        ///           the envelope was not send yet
        /// </summary>
        public DateTime SendDate;
        /// <summary>
        /// users MetaData, given in the sendEnvelope_v4 function
        /// </summary>
        public string MetaData;

        /// <summary>
        /// Sub Enveopes of an envelope. There should be
        /// a sub envelope for each other recipient
        /// (which is not bulk)
        /// </summary>
        public List<SubEnvelope> SubEnvelopes = new List<SubEnvelope>();

        /// <summary>
        /// A single sub envelope
        /// </summary>
        public class SubEnvelope
        {
            /// <summary>
            ///  email of recipient this sub envelope addresses
            /// </summary>
            public string RecipientEmail;
            /// <summary>
            /// These documents have been completed by the recipient
            /// </summary>
            public Documents FinishedDocuments;
            /// <summary>
            /// recipients of the sub envelope
            /// </summary>
            public List<Recipient> Recipients = new List<Recipient>();

            /// <summary>
            /// Builds one sub envelope from a bulkRecipient element. A null element yields an empty
            /// instance with no email, no finished documents and no recipients. A non-null element
            /// must contain a recipients child, because SelectNodes is called on it directly.
            /// </summary>
            public static SubEnvelope FromXmlElement(XmlElement subEnvelopeElem)
            {
                SubEnvelope subEnvelope = new SubEnvelope();
                if ( subEnvelopeElem != null)
                {
                    subEnvelope.RecipientEmail = subEnvelopeElem.GetAttribute("eMail");
                    
                    // A missing completedDocuments child passes null here, which gives an empty
                    // Documents object rather than null.
                    subEnvelope.FinishedDocuments = Documents.FromXmlElement(
                        (subEnvelopeElem.SelectSingleNode("completedDocuments")) as XmlElement);


                    XmlNodeList recipients =  (subEnvelopeElem.SelectSingleNode("recipients") as XmlElement)
                        .SelectNodes("recipient");
                    // Recipients keep the order of the recipient elements in the reply; OrderIndex
                    // is read from each element but is not used for sorting.
                    for ( int i = 0; i < recipients.Count; i++ )
                    {
                        subEnvelope.Recipients.Add(Recipient.FromXmlElement(recipients[i] as XmlElement));
                    }
                }


                return subEnvelope;
            }
        }
        /// <summary>
        /// Information about completed documents
        /// </summary>
        public class Documents
        {
            /// <summary>
            /// Set only when completedDocuments has child nodes; otherwise it stays null.
            /// </summary>
            public string LogDocId;

            /// <summary>
            /// List of documents
            /// </summary>
            public List<DocumentInfo> DocumentList = new List<DocumentInfo>();

            /// <summary>
            /// Information about one document
            /// </summary>
            public class DocumentInfo
            {
                /// <summary>
                /// id of the document
                /// </summary>
                public string DocumentId;

                /// <summary>
                /// name of the document
                /// </summary>
                public string DocumentName;

                /// <summary>
                /// Id and value of each form field in a document
                /// </summary>
                public List<KeyValuePair<string, string>> FormFieldValues;

                /// <summary>
                /// Create DocumentInfo from Xml element
                /// </summary>
                public static DocumentInfo FromXmlElement(XmlElement completedDocumentElem)
                {
                    // documentId and fileName must be present; the fields element is optional.
                    DocumentInfo docInfo = new DocumentInfo();
                    docInfo.DocumentId = (completedDocumentElem.SelectSingleNode("documentId") as XmlElement ).InnerText;
                    docInfo.DocumentName = (completedDocumentElem.SelectSingleNode("fileName") as XmlElement).InnerText;

                    // Read form field name/value pairs
                    XmlElement fieldsElem = completedDocumentElem.SelectSingleNode("fields") as XmlElement;
                    // FormFieldValues stays null, not an empty list, when there is no fields
                    // element, it has no children, or it holds no formField elements. Callers must
                    // check for null before iterating.
                    if ( fieldsElem != null && fieldsElem.HasChildNodes )
                    {
                        XmlNodeList formFieldList = fieldsElem.SelectNodes("formField");
                        if ( formFieldList != null && formFieldList.Count > 0 )
                        {
                            docInfo.FormFieldValues = new List<KeyValuePair<string, string>>();
                            for ( int i = 0; i < formFieldList.Count; i++ )
                            {
                                // Fields with the same name are all kept, in document order; a
                                // list allows that where a dictionary would not.
                                docInfo.FormFieldValues.Add(
                                    new KeyValuePair<string, string>(
                                        (formFieldList[i] as XmlElement).GetAttribute("name"),
                                        (formFieldList[i] as XmlElement).InnerText
                                    )
                                );
                            }
                        }
                    }

                    return docInfo;
                }
            }

            /// <summary>
            /// Create document information from xml element (completedDocuments)
            /// </summary>
            public static Documents FromXmlElement(XmlElement completedDocumentsElem)
            {
                // A null element or one without children gives an empty DocumentList and a null
                // LogDocId. With children present, logDocumentId is required.
                Documents docs = new Documents();
                if ( completedDocumentsElem != null && completedDocumentsElem.HasChildNodes )
                {
                    docs.LogDocId = (completedDocumentsElem.SelectSingleNode("logDocumentId") as XmlElement).InnerText;
                    XmlNodeList docNodes = completedDocumentsElem.SelectNodes("completedDocument");
                    if ( docNodes != null )
                    {
                        for ( int i = 0; i < docNodes.Count; i++ )
                        {
                            docs.DocumentList.Add(DocumentInfo.FromXmlElement(docNodes[i] as XmlElement));
                        }
                    }
                }

                return docs;
            }
        }

        /// <summary>
        /// This class represents the status of one recipient
        /// </summary>
        public class Recipient
        {
            /// <summary>
            ///  execution order of the recipient (starts at 0).
            /// </summary>
            public Int32 OrderIndex;

            /// <summary>
            /// email address of the recipients
            /// </summary>
            public string EMail;

            /// <summary>
            /// defines, whether the recipients is in status in_transit, 
            /// in_processing or processed.
            /// </summary>
            public string Status;

            /// <summary>
            /// Returns either SIGNER or NOTARY
            /// </summary>
            public string RecipientType;

            /// <summary>
            /// Left null when the recipient element has no workstepRedirectionUrl.
            /// </summary>
            public string WorkstepRedirectionUrl;

            /// <summary>
            /// DateTime.MaxValue means "not signed". It is kept when signedDate is absent, empty or
            /// whitespace only.
            /// </summary>
            public DateTime SignedDate = DateTime.MaxValue;

            public static Recipient FromXmlElement(XmlElement recipientElem)
            {
                Recipient recipient = new Recipient();
                // orderIndex, eMail, status and recipientType are required. XmlConvert.ToInt32
                // throws a FormatException on non-integer text.
                recipient.OrderIndex = XmlConvert.ToInt32((recipientElem.SelectSingleNode("orderIndex") as XmlElement).InnerText);
                recipient.EMail = (recipientElem.SelectSingleNode("eMail") as XmlElement).InnerText;
                recipient.Status = (recipientElem.SelectSingleNode("status") as XmlElement).InnerText;
                recipient.RecipientType = (recipientElem.SelectSingleNode("recipientType") as XmlElement).InnerText;
                XmlElement workstepElem = recipientElem.SelectSingleNode("workstepRedirectionUrl") as XmlElement;
                if ( workstepElem != null )
                {
                    recipient.WorkstepRedirectionUrl = workstepElem.InnerText;
                }

                XmlElement signedElem = recipientElem.SelectSingleNode("signedDate") as XmlElement;
                if ( null != signedElem && !String.IsNullOrWhiteSpace(signedElem.InnerText) )
                {
                    // Utc mode converts the parsed time to UTC, so 12:00 with offset +02:00 is
                    // stored as 10:00 UTC.
                    recipient.SignedDate = XmlConvert.ToDateTime(signedElem.InnerText, XmlDateTimeSerializationMode.Utc);
                }
                return recipient;
            }
        }



        /// <summary>
        /// Create instance of this class from XML element
        /// </summary>
        public static SignAnywhereEnvelopeStatus FromXmlElem(XmlElement xmlElem)
        {
            // Null, or any element not named envelopeStatus, yields an empty status: null strings,
            // DateTime.MinValue dates and no sub envelopes.
            SignAnywhereEnvelopeStatus status = new SignAnywhereEnvelopeStatus();
            if ( null != xmlElem && xmlElem.Name == "envelopeStatus" )
            {
                status.Name = (xmlElem.SelectSingleNode("name") as XmlElement).InnerText;
                status.EnvelopeStatus = (xmlElem.SelectSingleNode("status") as XmlElement).InnerText;
                status.ExpirationDate = XmlConvert.ToDateTime(
                            (xmlElem.SelectSingleNode("expirationDate") as XmlElement).InnerText,
                            XmlDateTimeSerializationMode.Utc);

                // sendDate is parsed unconditionally, so it must be present and hold valid
                // xs:dateTime text.
                status.SendDate = XmlConvert.ToDateTime(
                            (xmlElem.SelectSingleNode("sendDate") as XmlElement).InnerText,
                            XmlDateTimeSerializationMode.Utc);

                // read meta data if supplied
                XmlElement metaDataElem = xmlElem.SelectSingleNode("metaData") as XmlElement;
                if ( null != metaDataElem )
                {
                    status.MetaData = metaDataElem.InnerText;
                }

                // read bulk recipients if supplied
                if ( null != xmlElem.SelectSingleNode("bulkRecipients") )
                {
                    // Only bulkRecipient entries become sub envelopes. The list stays empty when
                    // bulkRecipients is absent.
                    XmlNodeList bulkRecipientNodes = xmlElem.SelectSingleNode("bulkRecipients").SelectNodes("bulkRecipient");
                    if ( null != bulkRecipientNodes )
                    {
                        for ( int i = 0; i < bulkRecipientNodes.Count; i++ )
                        {
                            status.SubEnvelopes.Add(SubEnvelope.FromXmlElement(bulkRecipientNodes[i] as XmlElement));
                        }

                    }
                }
            }

            return status;
        }

    }
}
