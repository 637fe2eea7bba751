using System;
using System.Linq;
using StandInServer;
using Xunit;

namespace SampleCode.Tests
{
    public class EnvelopeManagementTests
    {
        /// <summary>
        /// Runs the template sample and looks up the resulting envelope by the id that
        /// Start.EnvelopeId pulls from its output. The returned object is the server's own record,
        /// so later actions on it show up in the same reference.
        /// </summary>
        static EnvelopeService.Envelope FromTemplate(Server server)
        {
            return server.Api.Envelopes[Start.EnvelopeId(Start.Run("SendEnvelopeFromTemplate"))];
        }

        [Fact]
        public void SendEnvelope_fromDocumentWithTags()
        {
            using (var server = Start.StandIn())
            {
                var envelope = server.Api.Envelopes[Start.EnvelopeId(Start.Run("SendEnvelope_fromDocumentWithTags"))];
                // The recipient order in the envelope must follow the order in which the sample
                // added them.
                Assert.Equal(new[] { "your@email.com", "your.second@email.com" }, envelope.Recipients.Select(r => r.EMail));
                Assert.Equal(new[] { "Signer1Signature1" }, envelope.Recipients[0].WorkstepConfiguration.Descendants("sig").Select(s => (string)s.Attribute("id")));
                Assert.Equal("second signername", envelope.Documents[0].Fields["nameSig2"]);
                // Decoding the PDF bytes as ASCII is enough to show that no "{{" text-tag markers
                // are left in the sent document.
                Assert.DoesNotContain("{{", System.Text.Encoding.ASCII.GetString(envelope.Documents[0].Data));
            }
        }

        [Fact]
        public void CreateDraft()
        {
            using (var server = Start.StandIn())
            {
                string output = Start.Run("CreateDraft", @"..\..\..\Ressources\Title.pdf");
                // The draft id is cut from the output by regex: the capture takes every character
                // after "Draft created with id: " up to the first whitespace.
                var draft = server.Api.Envelopes[System.Text.RegularExpressions.Regex.Match(output, "Draft created with id: (\\S+)").Groups[1].Value];
                Assert.Equal("Draft", draft.Status);
                Assert.Equal("Title.pdf", draft.Documents.Single().FileName);
            }
        }

        [Fact]
        public void CreateDraftFromTemplate()
        {
            using (var server = Start.StandIn())
            {
                var draft = server.Api.Envelopes[Start.EnvelopeId(Start.Run("CreateDraftFromTemplate"))];
                Assert.Equal("Draft", draft.Status);
                Assert.Equal("Sample envelope from a template", draft.Name);
            }
        }

        [Fact]
        public void SendEnvelopeFromTemplate()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                Assert.Equal("Active", envelope.Status);
                Assert.Equal("recipient@email.com", envelope.Recipients.Single().EMail);
                // The expected file name is the name the server stores for the template's
                // document.
                Assert.Equal("a683e671-235f-44d3-813b-66d28015c8ef.pdf", envelope.Documents.Single().FileName);

                // A second run with a template id the server does not hold must report the unknown
                // id.
                Assert.Contains("Unknown template id: no-such-template", Start.Run("SendEnvelopeFromTemplate", "no-such-template"));
            }
        }

        [Fact]
        public void SendReminder()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                // Empty output means the sample printed nothing on success. The reminder appears
                // only as the envelope's single log entry.
                Assert.Equal("", Start.Run("SendReminder", envelope.Id));
                Assert.Contains("reminder sent to recipient@email.com", envelope.Log.Single());
            }
        }

        [Fact]
        public void CancelEnvelope()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                Assert.Equal("", Start.Run("CancelEnvelope", envelope.Id));
                Assert.Equal("Canceled", envelope.Status);
                // Cancelling an envelope that is already Canceled must fail with a status error.
                Assert.Contains("ERR_STATUS", Start.Run("CancelEnvelope", envelope.Id));
            }
        }

        [Fact]
        public void RestartEnvelope()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                // The envelope is cancelled first, so the restart acts on a Canceled envelope.
                Start.Run("CancelEnvelope", envelope.Id);
                Assert.Equal("", Start.Run("RestartEnvelope", envelope.Id));
                Assert.Equal("Active", envelope.Status);
                // The new expiry must fall between 4.9 and 5 days from now, a window of about 2.4
                // hours. UtcNow is read after the restart, so a run lasting longer than that
                // window would fail.
                Assert.InRange(envelope.ExpirationDate, DateTime.UtcNow.AddDays(4.9), DateTime.UtcNow.AddDays(5));
            }
        }

        [Fact]
        public void DeleteEnvelope()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                Assert.Equal("", Start.Run("DeleteEnvelope", envelope.Id));
                // The template envelope is the only one on the server, so after the delete the
                // collection must be empty.
                Assert.Empty(server.Api.Envelopes);
            }
        }

        [Fact]
        public void EnvelopeActionsWithoutIdAskForIt()
        {
            foreach (string sample in new[] { "SendReminder", "CancelEnvelope", "RestartEnvelope", "DeleteEnvelope" })
            {
                Assert.Equal("Workflow Id must be set." + Environment.NewLine, Start.Run(sample, " "));
            }
        }

        [Fact]
        public void FindEnvelops()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                string output = Start.Run("FindEnvelops");
                // The fragment is matched as one string, so id, name and status must appear
                // adjacent and in this order in the printed XML.
                Assert.Contains("<envelopeId>" + envelope.Id + "</envelopeId><name>Sample envelope from a template</name><status>Active</status>", output);
            }
        }

        [Fact]
        public void FindAllEnvelopsThatAreWaitingForDedicatedRecipientAndReplaceRecipient()
        {
            using (var server = Start.StandIn())
            {
                var envelope = FromTemplate(server);
                string output = Start.Run("FindAllEnvelopsThatAreWaitingForDedicatedRecipientAndReplaceRecipient");
                Assert.Contains(envelope.Id + Environment.NewLine + "Recipient replaced.", output);
                Assert.Equal("new.recipient@email.com", envelope.Recipients.Single().EMail);
                // The recipient was replaced by the first run, so a second search for the original
                // recipient must find nothing.
                Assert.Contains("No envelopes found for recipient", Start.Run("FindAllEnvelopsThatAreWaitingForDedicatedRecipientAndReplaceRecipient"));
            }
        }
    }
}
