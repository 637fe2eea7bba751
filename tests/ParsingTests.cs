/*
 * Unit tests for the XML parsing classes of the sample code, with no server involved. Each test
 * feeds literal XML to a parser and checks the typed result. The cases cover Ok and failed API
 * results, a file that is written and read back, and a full envelope status with sub-envelopes,
 * recipients and completed documents. The Element helper parses a string and returns its root
 * element for the parsers that take an XmlElement. StartTests checks the sample runner's response
 * to an unknown sample name.
 */
using System;
using System.Xml;
using eSignAnyWhere_SampleCode;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SampleCode.Tests
{
    public class ParsingTests
    {
        static XmlElement Element(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ResponseIsOkOrFailed()
        {
            // On Ok, okInfo holds the okInfo node, so callers can query child paths such as
            // file/fileName. Error stays null.
            var ok = SignAnywhereResponse.parseResponse("<apiResult><baseResult>Ok</baseResult><okInfo><file><fileName>a.pdf</fileName></file></okInfo></apiResult>");
            Assert.Equal(SignAnywhereResponse.Result.Ok, ok.BaseResult);
            Assert.Equal("a.pdf", ok.okInfo.SelectSingleNode("file/fileName").InnerText);
            Assert.Null(ok.Error);

            // The lowercase "failed" must still map to Result.Failed. On failure, okInfo is null.
            var failed = SignAnywhereResponse.parseResponse("<apiResult><baseResult>failed</baseResult><error>ERR_AUTH</error><errorMessage>Wrong key</errorMessage></apiResult>");
            Assert.Equal(SignAnywhereResponse.Result.Failed, failed.BaseResult);
            Assert.Equal("ERR_AUTH", failed.Error);
            Assert.Equal("Wrong key", failed.ErrorMsg);
            Assert.Null(failed.okInfo);
        }

        [Fact]
        public void FileXmlReadsBackAsWritten()
        {
            // The ampersand in the name must survive XML escaping. The data bytes must come back
            // unchanged.
            var file = new SignAnywhereFile { FileName = "a & b.pdf", Data = new byte[] { 0, 37, 80, 255 } };
            var read = SignAnywhereFile.FromXmlElement(Element(file.ToXml()));
            Assert.Equal(file.FileName, read.FileName);
            Assert.Equal(file.Data, read.Data);
        }

        [Fact]
        public void EnvelopeStatusReadsSubEnvelopeDocumentsAndRecipients()
        {
            var status = SignAnywhereEnvelopeStatus.FromXmlElem(Element(
                "<envelopeStatus><name>Contract</name><status>Completed</status><expirationDate>2026-12-31T00:00:00Z</expirationDate>" +
                "<sendDate>2026-12-01T12:00:00+02:00</sendDate><metaData>m</metaData><bulkRecipients><bulkRecipient eMail=\"a@x.example\">" +
                "<recipients><recipient><orderIndex>0</orderIndex><eMail>a@x.example</eMail><status>Signed</status><recipientType>Signer</recipientType>" +
                "<workstepRedirectionUrl>http://localhost/w?a=1</workstepRedirectionUrl><signedDate>2026-12-02T12:00:00+02:00</signedDate></recipient>" +
                "<recipient><orderIndex>1</orderIndex><eMail>b@x.example</eMail><status>NotSigned</status><recipientType>Signer</recipientType><signedDate> </signedDate></recipient></recipients>" +
                "<completedDocuments><logDocumentId>log1</logDocumentId>" +
                "<completedDocument><documentId>d1</documentId><fileName>a.pdf</fileName><fields><formField name=\"N\">1</formField><formField name=\"N\">2</formField></fields></completedDocument>" +
                "<completedDocument><documentId>d2</documentId><fileName>b.pdf</fileName><fields /></completedDocument>" +
                "</completedDocuments></bulkRecipient></bulkRecipients></envelopeStatus>"));

            Assert.Equal("Completed", status.EnvelopeStatus);
            // A send time of 12:00 at +02:00 is read as 10:00 UTC.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), status.SendDate);
            var sub = Assert.Single(status.SubEnvelopes);
            Assert.Equal("a@x.example", sub.RecipientEmail);
            Assert.Equal("log1", sub.FinishedDocuments.LogDocId);
            // Two fields with the same name "N" are both kept, in document order.
            Assert.Equal(new[] { "1", "2" }, sub.FinishedDocuments.DocumentList[0].FormFieldValues.ConvertAll(f => f.Value));
            // An empty fields element yields a null list, not an empty one.
            Assert.Null(sub.FinishedDocuments.DocumentList[1].FormFieldValues);
            Assert.Equal(new DateTime(2026, 12, 2, 10, 0, 0, DateTimeKind.Utc), sub.Recipients[0].SignedDate);
            Assert.Equal("http://localhost/w?a=1", sub.Recipients[0].WorkstepRedirectionUrl);
            Assert.Equal(1, sub.Recipients[1].OrderIndex);
            // A blank signedDate is read as DateTime.MaxValue rather than causing an error.
            Assert.Equal(DateTime.MaxValue, sub.Recipients[1].SignedDate);
            // A recipient without a workstepRedirectionUrl element gets null.
            Assert.Null(sub.Recipients[1].WorkstepRedirectionUrl);
        }

        [Fact]
        public void EnvelopeStatusWithoutCompletedDocumentsOrOfAnotherElementIsEmpty()
        {
            // A bulkRecipient without completedDocuments still yields a FinishedDocuments object,
            // with an empty list and a null log id.
            var sub = SignAnywhereEnvelopeStatus.SubEnvelope.FromXmlElement(Element("<bulkRecipient eMail=\"a@x.example\"><recipients /></bulkRecipient>"));
            Assert.Empty(sub.FinishedDocuments.DocumentList);
            Assert.Null(sub.FinishedDocuments.LogDocId);

            // A root element other than envelopeStatus is not read at all: Name stays null even
            // though a name child is present.
            var status = SignAnywhereEnvelopeStatus.FromXmlElem(Element("<envelope><name>x</name></envelope>"));
            Assert.Null(status.Name);
            Assert.Empty(status.SubEnvelopes);
        }
    }

    public class StartTests
    {
        [Fact]
        public void UnknownSampleNamePrintsTheSampleNames()
        {
            string output = Start.Run("NoSuchSample");
            // The trailing newline checks that each sample name is printed on its own line.
            Assert.Contains("SendEnvelope_Simple" + Environment.NewLine, output);
            Assert.Contains("GetTeamsAndSetTeams", output);
            // This name must not appear in the printed list of samples.
            Assert.DoesNotContain("GetApiAuthorization", output);
        }
    }
}
