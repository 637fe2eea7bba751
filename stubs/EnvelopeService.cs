// Stand-in for the e-signature server's envelope API (api.asmx): not the real service. Each
// public method answers the SOAP operation of its name (see Server.cs) with the response
// document that the program's SignAnywhereResponse reads; the state lives in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace StandInServer
{
    class EnvelopeService
    {
        public class Document
        {
            public string Id, FileName;
            public byte[] Data;
            /// <summary>
            /// form field name and value, for the fields other than signature fields
            /// </summary>
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
        }

        public class Recipient
        {
            public string EMail, FirstName, LastName, RecipientType, WorkstepId;
            public XElement WorkstepConfiguration;
            public DateTime? SignedDate;
        }

        public class Envelope
        {
            public string Id, Name, MetaData, Status, LogDocumentId;
            public DateTime SendDate, ExpirationDate;
            /// <summary>
            /// recipients of all steps, in step order: the first one not signed has the turn
            /// </summary>
            public List<Recipient> Recipients = new List<Recipient>();
            public List<Document> Documents = new List<Document>();
            public List<string> Log = new List<string>();
        }

        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        /// <summary>
        /// The field markup of a document's text: {{signature:N}} for a signature of the N-th
        /// signer, {{textbox:NAME}} for a text box that the sender fills in.
        /// </summary>
        const string FieldMarkup = @"\{\{(?:signature:(\d+)|textbox:(\w+))\}\}";

        readonly string url;
        readonly Dictionary<string, Document> files = new Dictionary<string, Document>();
        public readonly Dictionary<string, Envelope> Envelopes = new Dictionary<string, Envelope>();
        /// <summary>
        /// envelope XML of each template; its document is the file of the same id
        /// </summary>
        readonly Dictionary<string, string> templates = new Dictionary<string, string>();

        /// <summary>
        /// Loads the templates: ID.xml is the envelope XML of template ID, ID.pdf its document.
        /// </summary>
        public EnvelopeService(string url, string templatesFolder)
        {
            this.url = url;
            foreach (string templateFile in Directory.GetFiles(templatesFolder, "*.xml"))
            {
                string id = Path.GetFileNameWithoutExtension(templateFile);
                templates[id] = System.IO.File.ReadAllText(templateFile);
                files[id] = new Document { Id = id, FileName = id + ".pdf", Data = System.IO.File.ReadAllBytes(Path.ChangeExtension(templateFile, ".pdf")) };
            }
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        Document File(string documentId)
        {
            Document file;
            if (documentId == null || !files.TryGetValue(documentId, out file))
            {
                throw new ApiFault("ERR_DOCUMENT", "Unknown document id: " + documentId);
            }
            return file;
        }

        Envelope Find(string envelopeId)
        {
            Envelope envelope;
            if (envelopeId == null || !Envelopes.TryGetValue(envelopeId, out envelope))
            {
                throw new ApiFault("ERR_ENVELOPE", "Unknown envelope id: " + envelopeId);
            }
            return envelope;
        }

        /// <summary>
        /// The name (/T) and type (/FT: Sig, Tx, Ch, Btn) of each field dictionary of a plain,
        /// uncompressed PDF.
        /// </summary>
        static IEnumerable<string[]> PdfFields(byte[] pdf)
        {
            // Only the raw text of each object is searched, so field dictionaries inside
            // compressed object streams are not found, and neither are names written as hex
            // strings or holding escaped parentheses, or a /FT inherited from a parent field; the
            // PDF format allows all of these, and a full PDF reader finds such fields.
            foreach (Match obj in Regex.Matches(Latin1.GetString(pdf), @"\bobj\b.*?\bendobj\b", RegexOptions.Singleline))
            {
                Match type = Regex.Match(obj.Value, @"/FT\s*/(\w+)");
                Match name = Regex.Match(obj.Value, @"/T\s*\(([^)]*)\)");
                if (type.Success && name.Success)
                {
                    yield return new[] { name.Groups[1].Value, type.Groups[1].Value };
                }
            }
        }

        Envelope Waiting(string envelopeId)
        {
            Envelope envelope = Find(envelopeId);
            if (envelope.Status != "Active")
            {
                throw new ApiFault("ERR_STATUS", "The envelope is not waiting for a signer, its status is " + envelope.Status + ".");
            }
            return envelope;
        }

        static void Log(Envelope envelope, string text)
        {
            envelope.Log.Add(DateTime.UtcNow.ToString("u") + " " + text);
        }

        string Add(Envelope envelope)
        {
            Envelopes[envelope.Id] = envelope;
            return Server.Ok(envelope.Id);
        }

        static XElement Task(string id, string type, int docRefNumber)
        {
            return new XElement("Task", new XAttribute("id", id), new XAttribute("type", type), new XAttribute("required", 0),
                new XAttribute("displayName", id), new XAttribute("DocRefNumber", docRefNumber));
        }

        /// <summary>
        /// The workstep configuration for fields given as DocRefNumber, name and type: a sig in
        /// signatureTemplate and a SignField Task for each signature field, the other fields in
        /// one pdfFormsGroup a document with a FillFormsGroup Task, and the adhoc policy in Policy.
        /// </summary>
        static XElement WorkstepConfiguration(string adhocPolicyXml, IEnumerable<Tuple<int, string, string>> fields)
        {
            var signatureTemplate = new XElement("signatureTemplate");
            var pdfForms = new XElement("pdfForms");
            var tasks = new XElement("WorkstepTasks");
            foreach (var document in fields.GroupBy(f => f.Item1))
            {
                XElement group = null;
                foreach (var field in document)
                {
                    if (field.Item3 == "Sig")
                    {
                        signatureTemplate.Add(new XElement("sig", new XAttribute("id", field.Item2), new XElement("DocRefNumber", document.Key),
                            new XElement("param", new XAttribute("name", "req"), 0)));
                        tasks.Add(Task(field.Item2, "SignField", document.Key));
                        continue;
                    }
                    if (group == null)
                    {
                        pdfForms.Add(group = new XElement("pdfFormsGroup", new XAttribute("id", "FormsGroup" + document.Key)));
                        tasks.Add(Task("FormsGroup" + document.Key, "FillFormsGroup", document.Key));
                    }
                    group.Add(new XElement(field.Item3 == "Ch" ? "comboBox" : field.Item3 == "Btn" ? "checkBox" : "textBox", new XAttribute("id", field.Item2)));
                }
            }
            return new XElement("workstepConfiguration", signatureTemplate, pdfForms, new XElement("Policy", XElement.Parse(adhocPolicyXml), tasks));
        }

        /// <summary>
        /// Creates an envelope from the envelope XML (name, metaData, daysUntilExpire, steps with
        /// recipients and workstep configuration, overrideFormFieldValues, addFormFields) and the
        /// documents.
        /// </summary>
        Envelope NewEnvelope(string envelopeXml, string[] documentIds, string status)
        {
            XElement root = XElement.Parse(envelopeXml);
            var envelope = new Envelope { Id = NewId(), Name = (string)root.Element("name"), MetaData = (string)root.Element("metaData"), Status = status,
                SendDate = status == "Draft" ? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc) : DateTime.UtcNow, ExpirationDate = DateTime.UtcNow.AddDays((int?)root.Element("daysUntilExpire") ?? 28) };
            foreach (XElement step in root.Elements("steps").Elements("step"))
            {
                foreach (XElement recipient in step.Elements("recipients").Elements("recipient"))
                {
                    envelope.Recipients.Add(new Recipient { EMail = (string)recipient.Element("eMail"), FirstName = (string)recipient.Element("firstName"),
                        LastName = (string)recipient.Element("lastName"), RecipientType = (string)step.Element("recipientType") ?? "Signer",
                        WorkstepId = NewId(), WorkstepConfiguration = step.Element("workstepConfiguration") });
                }
            }
            foreach (string documentId in documentIds)
            {
                Document file = File(documentId);
                var document = new Document { Id = NewId(), FileName = file.FileName, Data = file.Data };
                foreach (string[] field in PdfFields(file.Data).Where(f => f[1] != "Sig"))
                {
                    document.Fields[field[0]] = "";
                }
                envelope.Documents.Add(document);
            }
            foreach (XElement field in root.Elements("overrideFormFieldValues").Elements("field"))
            {
                foreach (Document document in envelope.Documents.Where(d => d.Fields.ContainsKey((string)field.Attribute("name"))))
                {
                    document.Fields[(string)field.Attribute("name")] = field.Value;
                }
            }
            foreach (XElement document in root.Elements("addFormFields").Elements("document"))
            {
                foreach (XElement textBox in document.Elements("textBox"))
                {
                    envelope.Documents[(int)document.Attribute("docRefNumber") - 1].Fields[(string)textBox.Attribute("name")] = (string)textBox.Element("value");
                }
            }
            return envelope;
        }

        Envelope FromTemplate(string templateId, string overrideOptionsXml, string status)
        {
            string template;
            if (templateId == null || !templates.TryGetValue(templateId, out template))
            {
                throw new ApiFault("ERR_TEMPLATE", "Unknown template id: " + templateId);
            }
            XElement options = XElement.Parse(overrideOptionsXml);
            Envelope envelope = NewEnvelope(template, new[] { templateId }, status);
            envelope.Name = (string)options.Element("name") ?? envelope.Name;
            envelope.MetaData = (string)options.Element("metaData") ?? envelope.MetaData;
            foreach (XElement recipient in options.Elements("recipients").Elements("recipient"))
            {
                Replace(envelope, recipient);
            }
            return envelope;
        }

        /// <summary>
        /// Gives the recipient at the override's orderIndex the override's eMail, firstName and
        /// lastName; with lookupEMail, only if that is the recipient's e-mail.
        /// </summary>
        static void Replace(Envelope envelope, XElement recipientOverride)
        {
            int orderIndex = (int)recipientOverride.Element("orderIndex");
            string lookupEMail = (string)recipientOverride.Element("lookupEMail");
            if (orderIndex < 0 || orderIndex >= envelope.Recipients.Count
                || lookupEMail != null && !lookupEMail.Equals(envelope.Recipients[orderIndex].EMail, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApiFault("ERR_RECIPIENT", "No recipient " + lookupEMail + " at order index " + orderIndex + ".");
            }
            Recipient recipient = envelope.Recipients[orderIndex];
            recipient.EMail = (string)recipientOverride.Element("eMail") ?? recipient.EMail;
            recipient.FirstName = (string)recipientOverride.Element("firstName") ?? recipient.FirstName;
            recipient.LastName = (string)recipientOverride.Element("lastName") ?? recipient.LastName;
        }

        /// <summary>
        /// The envelopes of the descriptor's status (any, when empty) that wait for the
        /// descriptor's waitingForRecipient (any, when empty).
        /// </summary>
        List<Envelope> Matching(string findEnvelopesDescriptorXml)
        {
            XElement descriptor = XElement.Parse(findEnvelopesDescriptorXml);
            string status = (string)descriptor.Element("status"), waitingFor = (string)descriptor.Element("waitingForRecipient");
            return Envelopes.Values.Where(e => (string.IsNullOrEmpty(status) || e.Status.Equals(status, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(waitingFor) || e.Status == "Active" && waitingFor.Equals(e.Recipients.First(r => r.SignedDate == null).EMail, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        public string ValidateAuthorization_v1(string authorizationXML)
        {
            return Server.Ok(null);
        }

        public string UploadTemporarySspFile_v1(string authorizationXML, string fileXML)
        {
            XElement file = XElement.Parse(fileXML);
            var document = new Document { Id = NewId(), FileName = (string)file.Element("fileName"), Data = Convert.FromBase64String((string)file.Element("data")) };
            files[document.Id] = document;
            return Server.Ok(document.Id);
        }

        public string GetAdHocWorkstepConfiguration_v1(string authorizationXML, string[] documentIds, string adhocPolicyXML)
        {
            var fields = documentIds.SelectMany((id, i) => PdfFields(File(id).Data).Select(f => Tuple.Create(i + 1, f[0], f[1]))).ToList();
            return Server.Ok(WorkstepConfiguration(adhocPolicyXML, fields));
        }

        public string SendEnvelope_v1(string authorizationXML, string[] documentIds, string envelopeXML)
        {
            return Add(NewEnvelope(envelopeXML, documentIds, "Active"));
        }

        /// <summary>
        /// A step a signer that the documents' field markup names, with its workstep
        /// configuration, and the text boxes it names; clearFieldMarkupString=1 blanks the
        /// markup in the stored documents.
        /// </summary>
        public string PrepareSendEnvelopeSteps_v1(string authorizationXML, string[] documentIds, string adhocPolicyXML, string prepareSendEnvelopeStepsDescriptorXML)
        {
            bool clear = (string)XElement.Parse(prepareSendEnvelopeStepsDescriptorXML).Element("clearFieldMarkupString") == "1";
            var signatures = new List<Tuple<int, int>>();
            var addFormFields = new XElement("addFormFields");
            for (int i = 0; i < documentIds.Length; i++)
            {
                Document file = File(documentIds[i]);
                // The markup is found only where it stands as plain text in an uncompressed
                // content stream, since the raw bytes are searched; text in a compressed stream,
                // or split across several text operators, is not matched, though it can still show
                // on the page.
                string text = Latin1.GetString(file.Data);
                var document = new XElement("document", new XAttribute("docRefNumber", i + 1));
                foreach (Match field in Regex.Matches(text, FieldMarkup))
                {
                    if (field.Groups[1].Success)
                    {
                        signatures.Add(Tuple.Create(int.Parse(field.Groups[1].Value), i + 1));
                    }
                    else
                    {
                        document.Add(new XElement("textBox", new XAttribute("name", field.Groups[2].Value), new XElement("value")));
                    }
                }
                if (document.HasElements)
                {
                    addFormFields.Add(document);
                }
                if (clear)
                {
                    file.Data = Latin1.GetBytes(Regex.Replace(text, FieldMarkup, m => new string(' ', m.Length)));
                }
            }
            var steps = signatures.GroupBy(s => s.Item1).OrderBy(signer => signer.Key).Select(signer => new XElement("step", new XElement("recipientType", "Signer"),
                new XElement("recipients", new XElement("recipient", new XElement("eMail"), new XElement("firstName"), new XElement("lastName"))),
                WorkstepConfiguration(adhocPolicyXML, signer.Select((s, k) => Tuple.Create(s.Item2, "Signer" + signer.Key + "Signature" + (k + 1), "Sig")))));
            return Server.Ok(new XElement("prepareSendEnvelopeStepsResult", new XElement("steps", steps), addFormFields));
        }

        public string CreateDraft_v1(string authorizationXML, string[] documentIds, string envelopeXML, string draftOptionsXML)
        {
            return Add(NewEnvelope(envelopeXML, documentIds, "Draft"));
        }

        public string SendEnvelopeFromTemplate_v1(string authorizationXML, string templateId, string overrideOptionsXML)
        {
            return Add(FromTemplate(templateId, overrideOptionsXML, "Active"));
        }

        public string CreateDraftFromTemplate_v1(string authorizationXML, string templateId, string overrideOptionsXML, string draftOptionsXML)
        {
            return Add(FromTemplate(templateId, overrideOptionsXML, "Draft"));
        }

        public string SendReminders_v1(string authorizationXML, string envelopeId)
        {
            Envelope envelope = Waiting(envelopeId);
            Log(envelope, "reminder sent to " + envelope.Recipients.First(r => r.SignedDate == null).EMail);
            return Server.Ok(null);
        }

        public string CancelEnvelope_v1(string authorizationXML, string envelopeId)
        {
            Envelope envelope = Waiting(envelopeId);
            envelope.Status = "Canceled";
            Log(envelope, "canceled");
            return Server.Ok(null);
        }

        public string RestartEnvelope_v1(string authorizationXML, string envelopeId, int daysUntilExpire)
        {
            Envelope envelope = Find(envelopeId);
            if (envelope.Status == "Completed" || envelope.Status == "Draft")
            {
                throw new ApiFault("ERR_STATUS", "An envelope with the status " + envelope.Status + " can't be restarted.");
            }
            envelope.Status = "Active";
            envelope.ExpirationDate = DateTime.UtcNow.AddDays(daysUntilExpire);
            Log(envelope, "restarted, expires " + envelope.ExpirationDate.ToString("u"));
            return Server.Ok(null);
        }

        public string DeleteEnvelope_v1(string authorizationXML, string envelopeId)
        {
            Envelopes.Remove(Find(envelopeId).Id);
            return Server.Ok(null);
        }

        public string FindEnvelopes_v1(string authorizationXML, string findEnvelopesDescriptorXML)
        {
            return Server.Ok(new XElement("envelopeIds", Matching(findEnvelopesDescriptorXML).Select(e => new XElement("envelopeId", e.Id))));
        }

        public string FindEnvelopes_v2(string authorizationXML, string findEnvelopesDescriptorXML, string detailLevel)
        {
            if (detailLevel != "Extended")
            {
                return FindEnvelopes_v1(authorizationXML, findEnvelopesDescriptorXML);
            }
            return Server.Ok(new XElement("envelopes", Matching(findEnvelopesDescriptorXML).Select(e => new XElement("envelope", new XElement("envelopeId", e.Id),
                new XElement("name", e.Name), new XElement("status", e.Status), new XElement("sendDate", e.SendDate), new XElement("expirationDate", e.ExpirationDate)))));
        }

        public string ReplaceRecipient_v1(string authorizationXML, string envelopeId, string recipientOverrideXML)
        {
            Replace(Find(envelopeId), XElement.Parse(recipientOverrideXML));
            return Server.Ok(null);
        }

        public string GetEnvelopeById_v1(string authorizationXML, string envelopeId)
        {
            Envelope envelope = Find(envelopeId);
            return Server.Ok(new XElement("envelopeStatus", new XElement("name", envelope.Name), new XElement("status", envelope.Status),
                new XElement("expirationDate", envelope.ExpirationDate), new XElement("sendDate", envelope.SendDate), new XElement("metaData", envelope.MetaData),
                new XElement("bulkRecipients", new XElement("bulkRecipient", new XAttribute("eMail", envelope.Recipients.Select(r => r.EMail).FirstOrDefault() ?? ""),
                    new XElement("recipients", envelope.Recipients.Select((r, i) => new XElement("recipient", new XElement("orderIndex", i), new XElement("eMail", r.EMail),
                        new XElement("status", r.SignedDate == null ? "NotSigned" : "Signed"), new XElement("recipientType", r.RecipientType),
                        new XElement("workstepRedirectionUrl", url + "/WorkstepRedirector.aspx?EnvelopeId=" + envelope.Id + "&OrderIndex=" + i),
                        new XElement("signedDate", r.SignedDate)))),
                    envelope.Status != "Completed" ? null : new XElement("completedDocuments", new XElement("logDocumentId", envelope.LogDocumentId),
                        envelope.Documents.Select(d => new XElement("completedDocument", new XElement("documentId", d.Id), new XElement("fileName", d.FileName),
                            new XElement("fields", d.Fields.Select(f => new XElement("formField", new XAttribute("name", f.Key), f.Value))))))))));
        }

        public string DownloadCompletedDocument_v1(string authorizationXML, string envelopeId, string documentId)
        {
            Envelope envelope = Find(envelopeId);
            if (envelope.Status != "Completed")
            {
                throw new ApiFault("ERR_STATUS", "The envelope is not completed.");
            }
            Document document = documentId == envelope.LogDocumentId
                ? new Document { FileName = "Log.txt", Data = Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, envelope.Log)) }
                : envelope.Documents.FirstOrDefault(d => d.Id == documentId);
            if (document == null)
            {
                throw new ApiFault("ERR_DOCUMENT", "Unknown document id: " + documentId);
            }
            return Server.Ok(new XElement("file", new XElement("fileName", document.FileName), new XElement("data", Convert.ToBase64String(document.Data))));
        }

        /// <summary>
        /// The workstep id of the envelope's recipient at orderIndex.
        /// </summary>
        public string WorkstepId(string envelopeId, int orderIndex)
        {
            return Find(envelopeId).Recipients[orderIndex].WorkstepId;
        }

        /// <summary>
        /// Signs the workstep when it is its recipient's turn; the envelope is completed when
        /// its last recipient has signed. Returns what the sign page shows.
        /// </summary>
        public string Sign(string workstepId)
        {
            Envelope envelope = Envelopes.Values.FirstOrDefault(e => e.Recipients.Any(r => r.WorkstepId == workstepId));
            if (envelope == null || envelope.Status != "Active")
            {
                return "There is nothing to sign in this workstep.";
            }
            Recipient recipient = envelope.Recipients.First(r => r.SignedDate == null);
            if (recipient.WorkstepId != workstepId)
            {
                return "It is not this workstep's turn: " + recipient.EMail + " signs first.";
            }
            recipient.SignedDate = DateTime.UtcNow;
            Log(envelope, "signed by " + recipient.FirstName + " " + recipient.LastName + " <" + recipient.EMail + ">");
            if (envelope.Recipients.All(r => r.SignedDate != null))
            {
                envelope.Status = "Completed";
                envelope.LogDocumentId = NewId();
            }
            return "Signed by " + recipient.EMail + ".";
        }
    }
}
