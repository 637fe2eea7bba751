using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandInServer;
using Xunit;

namespace SampleCode.Tests
{
    public class EnvelopeSendingTests
    {
        /// <summary>
        /// The path is relative to the test's working directory. Samples that take a document
        /// receive this PDF.
        /// </summary>
        const string Contract = @"..\..\..\Ressources\Demo_Contract_Form.pdf";

        static EnvelopeService.Envelope Sent(Server server, string output)
        {
            return server.Api.Envelopes[Start.EnvelopeId(output)];
        }

        /// <summary>
        /// Descendants searches the whole configuration tree, so matching ids from nested groups
        /// are included. A missing id attribute gives a null entry.
        /// </summary>
        static string[] Ids(XElement config, string path)
        {
            return config.Descendants(path).Select(e => (string)e.Attribute("id")).ToArray();
        }

        [Fact]
        public void ValidateAuthorization()
        {
            using (Start.StandIn())
            {
                Assert.Contains("Authorization valid", Start.Run("ValidateAuthorization"));
            }
            using (Start.StandIn("another organization key"))
            {
                string output = Start.Run("ValidateAuthorization");
                Assert.Contains("ERR_AUTHORIZATION", output);
                Assert.DoesNotContain("Authorization valid", output);
            }
        }

        [Fact]
        public void SendEnvelope_Simple()
        {
            using (var server = Start.StandIn())
            {
                var envelope = Sent(server, Start.Run("SendEnvelope_Simple", Contract, @"..\..\..\Ressources\Title.pdf"));
                Assert.Equal("Active", envelope.Status);
                Assert.Equal(new[] { "Demo_Contract_Form.pdf", "Title.pdf" }, envelope.Documents.Select(d => d.FileName));
                Assert.Equal("recipient@email.com", envelope.Recipients.Single().EMail);
                // These signature ids come back in configuration order, which is not numeric
                // order: 12 and 13 come before 1.
                Assert.Equal(new[] { "Signature12", "Signature13", "Signature1" }, Ids(envelope.Recipients[0].WorkstepConfiguration, "sig"));
            }
        }

        [Fact]
        public void SendEnvelope_with2Recipients()
        {
            using (var server = Start.StandIn())
            {
                var envelope = Sent(server, Start.Run("SendEnvelope_with2Recipients"));
                XElement first = envelope.Recipients[0].WorkstepConfiguration, second = envelope.Recipients[1].WorkstepConfiguration;
                Assert.Equal(new[] { "Signature12" }, Ids(first, "sig"));
                // The first signer's signature template must carry the param value "1".
                Assert.Equal("1", first.Element("signatureTemplate").Element("sig").Element("param").Value);
                Assert.DoesNotContain("Dropdown_SalesAgentName", Ids(first, "comboBox"));
                Assert.Equal(new[] { "Signature13" }, Ids(second, "sig"));
                // The sales-agent dropdown must be assigned to the second recipient's form group
                // and must not appear in the first recipient's configuration.
                Assert.Equal(new[] { "Dropdown_SalesAgentName" }, second.Element("pdfForms").Element("pdfFormsGroup").Elements().Select(e => (string)e.Attribute("id")));
            }
        }

        [Fact]
        public void SendEnvelope_Simple_AddAdditionalSignatureFields()
        {
            using (var server = Start.StandIn())
            {
                XElement config = Sent(server, Start.Run("SendEnvelope_Simple_AddAdditionalSignatureFields")).Recipients[0].WorkstepConfiguration;
                Assert.Equal(new[] { "Signature1", "AdditionalSignature" }, Ids(config, "sig"));
                Assert.Equal(new[] { "Signature1", "SignerNote", "AdditionalSignature" }, Ids(config, "Task"));
            }
        }

        [Fact]
        public void SendEnvelope_Simple_PrefillFormFieldValues()
        {
            using (var server = Start.StandIn())
            {
                var fields = Sent(server, Start.Run("SendEnvelope_Simple_PrefillFormFieldValues", Contract)).Documents.Single().Fields;
                Assert.Equal("Jane Sample", fields["CustomerName"]);
                Assert.Equal("C-0001", fields["ContractNumber"]);
                // The dropdown exists among the document fields but is left empty by the prefill.
                Assert.Equal("", fields["Dropdown_SalesAgentName"]);
            }
        }

        [Fact]
        public void SendEnvelope_Simple_DocumentTimestamp()
        {
            using (var server = Start.StandIn())
            {
                XElement config = Sent(server, Start.Run("SendEnvelope_Simple_DocumentTimestamp", Contract)).Recipients[0].WorkstepConfiguration;
                // The timestamp finalize action must carry the literal "*" as its DocRefNumbers
                // value.
                Assert.Equal("*", (string)config.Element("Policy").Element("FinalizeActions").Element("Timestamp").Attribute("DocRefNumbers"));
            }
        }

        [Fact]
        public void SendEnvelope_Simple_DisposableRemoteCertificate()
        {
            using (var server = Start.StandIn())
            {
                var envelope = Sent(server, Start.Run("SendEnvelope_Simple_DisposableRemoteCertificate", Contract));
                XElement config = envelope.Recipients[0].WorkstepConfiguration;
                Assert.All(config.Descendants("sig"), sig => Assert.NotNull(sig.Element("signingCertificate")));
                // Every SignField task must belong to batch "1".
                Assert.All(config.Descendants("Task").Where(t => (string)t.Attribute("type") == "SignField"), t => Assert.Equal("1", (string)t.Attribute("batchId")));
                // Exactly two tasks of any type may carry a batchId.
                Assert.Equal(2, config.Descendants("Task").Count(t => t.Attribute("batchId") != null));
            }
        }

        [Fact]
        public void SendEnvelope_inPosScenario()
        {
            using (var server = Start.StandIn())
            {
                string output = Start.Run("SendEnvelope_inPosScenario");
                Assert.Equal("Active", Sent(server, output).Status);
                // Every step before it worked: only the browser start fails under Mono.
                Assert.Contains("Process.Start", output);
            }
        }

        [Fact]
        public void DownloadCompletedEnvelope()
        {
            using (var server = Start.StandIn())
            {
                var envelope = Sent(server, Start.Run("SendEnvelope_Simple_PrefillFormFieldValues", Contract));
                // Downloading is refused while the envelope is still Active, and the message names
                // the current status.
                Assert.Contains("Envelope status is not completed, Status is: Active", Start.Run("DownloadCompletedEnvelope", envelope.Id));

                // Signing through the recipient's workstep id completes the envelope. The second
                // download run depends on this.
                Assert.Contains("Signed by recipient@email.com", Start.Sign(envelope.Recipients[0].WorkstepId));
                string output = Start.Run("DownloadCompletedEnvelope", envelope.Id);
                Assert.Contains("CustomerName: Jane Sample", output);
                Assert.Contains("All Documents have been downloaded successfully!", output);
                // The sample writes each envelope's files into a folder named after its id under
                // the output directory.
                string folder = Path.Combine(@"..\..\..\output", envelope.Id);
                // The downloaded contract must match the original file byte for byte.
                Assert.Equal(File.ReadAllBytes(Contract), File.ReadAllBytes(Path.Combine(folder, "Demo_Contract_Form.pdf")));
                Assert.Contains("signed by Jane Recipient <recipient@email.com>", File.ReadAllText(Path.Combine(folder, "Log.txt")));
            }
        }
    }
}
