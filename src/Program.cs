/*
 * A console runner for sample calls to a SOAP signing web service: Main picks a public static void
 * method by the name in the first argument and invokes it with the remaining arguments. Each
 * sample builds an Api proxy through GetSawWebService and an authorization XML through
 * GetApiAuthorization, uploads PDFs when it needs them, and passes the returned document ids to
 * later calls. Most envelope samples follow the same order: upload, request a workstep
 * configuration, edit it or splice it into an envelope template read from the Ressources folder,
 * then send it. Every response string goes through SignAnywhereResponse.parseResponse, and its
 * BaseResult decides whether okInfo is read or the error is printed. Each sample catches and
 * prints its own exceptions, so a failing step ends only that sample.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml;
using eSignAnyWhere_SampleCode.eSAW;
using System.IO;

namespace eSignAnyWhere_SampleCode
{
    /// <summary>
    /// Holds the account constants, the proxy and authorization helpers, and the samples. State
    /// lives only in constants and settings, and each sample creates its own proxy, so nothing
    /// carries over from one sample to another.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Read from the application settings on every access. It is the base address for the SOAP
        /// endpoint, the agent redirect page opened by CreateDraft and the signing page opened in
        /// the POS sample.
        /// </summary>
        public static string eSawUrl { get { return Properties.Settings.Default.eSawUrl; } }

        //Enter your eSignAnyWhere AccountInfos
        internal const string UserAccountName = "your.email@domain.com";
        /// <summary>
        /// Together with UserAccountName this is inserted verbatim into the authorization XML sent
        /// with every API call. Both must be plain XML text, because GetApiAuthorization inserts
        /// them without escaping.
        /// </summary>
        private const string OrganizationKey = "your organization key (guid)";

        /// <summary>
        /// Used by Main only as the default argument for samples whose name ends with FromTemplate
        /// when no id follows on the command line.
        /// </summary>
        private const string TemplateEnvelopeID = "a683e671-235f-44d3-813b-66d28015c8ef";

        /// <summary>
        /// GetMethods without flags returns only public members, so the private Main and the
        /// private helpers never appear. The void filter also drops GetApiAuthorization and the
        /// eSawUrl getter. The list therefore holds the public static void samples of this class
        /// plus those of UserManagement.
        /// </summary>
        static void Main(string[] args)
        {
            // The first argument names the sample, the others are its document paths or its id.
            var samples = typeof(Program).GetMethods().Concat(typeof(UserManagement).GetMethods()).Where(m => m.IsStatic && m.ReturnType == typeof(void)).ToList();
            // Names are matched exactly and case-sensitively. With no arguments or an unknown name
            // the lookup yields null, and the list of available names is printed instead of
            // running anything.
            var sample = samples.FirstOrDefault(m => args.Length > 0 && m.Name == args[0]);
            // There are three call shapes: no parameters, a string[] receiving every argument
            // after the name, or a single argument. For example, "SendEnvelope_Simple a.pdf b.pdf"
            // passes { "a.pdf", "b.pdf" }, and "SendReminder X" passes "X".
            // "SendEnvelopeFromTemplate" with nothing after it receives TemplateEnvelopeID, while
            // any other single-argument sample called without a value receives null.
            if (sample == null)
                Console.WriteLine("Samples:" + Environment.NewLine + string.Join(Environment.NewLine, samples.Select(m => m.Name)));
            else if (sample.GetParameters().Length == 0)
                sample.Invoke(null, null);
            else if (sample.GetParameters()[0].ParameterType == typeof(string[]))
                sample.Invoke(null, new object[] { args.Skip(1).ToArray() });
            else
                sample.Invoke(null, new object[] { args.Length > 1 ? args[1] : sample.Name.EndsWith("FromTemplate") ? TemplateEnvelopeID : null });
            // Waits for Enter so the output stays visible before the process exits.
            Console.ReadLine();
        }

        /// <summary>
        /// Builds a fresh proxy on each call. The endpoint path is appended to the configured base
        /// address, and the credentials of the current Windows identity are attached for servers
        /// that challenge for integrated authentication.
        /// </summary>
        private static Api GetSawWebService()
        {
            var ws = new Api();
            ws.Url = eSawUrl + "/api.asmx";
            ws.Credentials = CredentialCache.DefaultCredentials;
            //Add your ssl client-certificate here

            return ws;
        }

        /// <summary>
        /// Fills the two placeholders of a fixed XML fragment by plain string replacement. The
        /// result is the first argument of every API call in this class.
        /// </summary>
        public static string GetApiAuthorization()
        {
            string authXml = @"<authorization><organizationKey>##OrgKey##</organizationKey><userLoginName>##UserLoginName##</userLoginName></authorization>";
            authXml = authXml.Replace("##OrgKey##", OrganizationKey);
            authXml = authXml.Replace("##UserLoginName##", UserAccountName);

            return authXml;
        }


        /// <summary>
        /// Uploads each file in its own call and returns the ids in the same order as the paths, so
        /// docIds[i] belongs to documentPaths[i]. An empty path array yields an empty result and
        /// makes no service call.
        /// </summary>
        private static string[] UploadPdfsAndGetDocIds(Api ws, string authXml, string[] documentPaths)
        {
            string[] docIds = new string[documentPaths.Length];
            for (int i = 0; i < docIds.Length; ++i)
            {
                string filePath = documentPaths[i];

                // Each file is wrapped as serialized SignAnywhereFile XML and uploaded as a
                // temporary file. The new id comes back as okInfo's text.
                string docXml = GetDocXml(filePath);

                var tempUploadResult = ws.UploadTemporarySspFile_v1(authXml, docXml);
                SignAnywhereResponse parsedResponse = SignAnywhereResponse.parseResponse(tempUploadResult);
                docIds[i] = parsedResponse.okInfo.InnerText;
            }
            return docIds;
        }

        /// <summary>
        /// Reads the whole file into memory and sends only its name without the directory, so two
        /// paths ending in the same file name upload under the same name.
        /// </summary>
        private static string GetDocXml(string filePath)
        {
            var doc = new SignAnywhereFile();
            var fileInfo = new FileInfo(filePath);
            doc.Data = File.ReadAllBytes(fileInfo.FullName);
            doc.FileName = fileInfo.Name;
            return doc.ToXml();
        }

        /// <summary>
        /// The simplest flow: documents come from the command line, the workstep configuration is
        /// built from AdHocConfig2.xml, spliced into the envelope template, and then sent.
        /// </summary>
        public static void SendEnvelope_Simple(string[] documentsPath)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                // Relative resource paths here and in every other sample resolve against the
                // current working directory, three levels up. The program therefore has to be
                // started from a folder at that depth.
                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig2.xml");

                // The response's okInfo carries the workstep configuration for these document ids,
                // and its inner XML is spliced into the template below.
                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, docIds, adHocConfigXml);


                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                // Only Failed is tested, so any other result value goes on to read okInfo.
                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_wAuth.xml");
                // Replace needs the exact comment marker text in the template. If the marker is
                // absent, the template text stays unchanged.
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##WorkstepConfig##-->", response.okInfo.InnerXml);

                //'Send new envelope
                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envelopeConfigXml);
                // On success okInfo's text is the new envelope id. This is the value the reminder,
                // cancel, restart, delete and download samples take as their argument.
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Builds one envelope with two signers from a single generated configuration. Each
        /// recipient gets a separately parsed and edited copy, so edits for one signer never appear
        /// in the other's workstep.
        /// </summary>
        public static void SendEnvelope_with2Recipients()
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                #region SigningWorkstep 1             
                string[] documentsPath = new string[] { @"..\..\..\Ressources\Demo_Contract_Form.pdf" };
                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");
                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, docIds, adHocConfigXml);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                // The configuration is parsed into its own document. The second region parses the
                // same string again instead of reusing this tree, because this tree is altered in
                // place.
                string config1String = response.okInfo.InnerXml;
                XmlDocument config1XmlDoc = new XmlDocument();
                config1XmlDoc.LoadXml(config1String);

                // All XPath queries are relative to the root element. If a node is absent,
                // SelectSingleNode returns null, the next member access throws, and the catch at
                // the end prints the exception.
                XmlNode signatureTemplateNode = config1XmlDoc.DocumentElement.SelectSingleNode("signatureTemplate");
                XmlNode policyTasksNode = config1XmlDoc.DocumentElement.SelectSingleNode("Policy/WorkstepTasks");
                XmlNode pdfFormsNode = config1XmlDoc.DocumentElement.SelectSingleNode("pdfForms");

                //## Signature12 must be set required in workstep 1:
                XmlNode signatureNode1 = signatureTemplateNode.SelectSingleNode("sig[@id=\"Signature12\"]");
                // The requirement is set in two places, the field's req parameter and its policy
                // task. The task attributes are only overwritten, never created, so they must
                // already exist in the returned XML.
                signatureNode1.SelectSingleNode("param[@name = \"req\"]").InnerText = "1";

                XmlNode signatureNode1Task = policyTasksNode.SelectSingleNode("Task[@id=\"Signature12\"]");
                ((XmlAttribute)signatureNode1Task.SelectSingleNode("@required")).Value = "1";
                ((XmlAttribute)signatureNode1Task.SelectSingleNode("@displayName")).Value = "My custom text for click to sign";

                //## remove other signature: Signature13 from workstep1:
                signatureTemplateNode.RemoveChild(signatureTemplateNode.SelectSingleNode("sig[@id=\"Signature13\"]"));
                // A signature appears both in the template and in the task list, so removing it
                // touches both. RemoveChild is called on the direct parent of each node.
                policyTasksNode.RemoveChild(policyTasksNode.SelectSingleNode("Task[@id=\"Signature13\"]"));

                //## remove the formfield salesAgentName to be filled by the second signer:
                XmlNode salesAgentTextboxNode = pdfFormsNode.SelectSingleNode("pdfFormsGroup/*[@id=\"Dropdown_SalesAgentName\"]");
                // The field is matched by id under any element name inside a form group. It is
                // removed through its own parent, because RemoveChild only accepts direct
                // children.
                salesAgentTextboxNode.ParentNode.RemoveChild(salesAgentTextboxNode);

                config1String = config1XmlDoc.OuterXml;
                #endregion

                #region SigningWorkstep 2
                // The same unedited string as the first region is parsed, so this workstep starts
                // from the original configuration, with Signature12 and the dropdown still
                // present.
                string config2String = response.okInfo.InnerXml;
                XmlDocument config2XmlDoc = new XmlDocument();
                config2XmlDoc.LoadXml(config2String);

                XmlNode signatureTemplateNode2 = config2XmlDoc.DocumentElement.SelectSingleNode("signatureTemplate");
                XmlNode policyTasksNode2 = config2XmlDoc.DocumentElement.SelectSingleNode("Policy/WorkstepTasks");
                XmlNode pdfFormsNode2 = config2XmlDoc.DocumentElement.SelectSingleNode("pdfForms");

                //## Signature13 must be set required in workstep 2:
                XmlNode signatureNode2 = signatureTemplateNode2.SelectSingleNode("sig[@id=\"Signature13\"]");
                signatureNode2.SelectSingleNode("param[@name = \"req\"]").InnerText = "1";

                XmlNode signatureNode2Task = policyTasksNode2.SelectSingleNode("Task[@id=\"Signature13\"]");
                ((XmlAttribute)signatureNode2Task.SelectSingleNode("@required")).Value = "1";

                //## Make the textbox salesAgentName required in workstep 2:
                XmlNode salesAgentTextboxNode2 = pdfFormsNode2.SelectSingleNode("pdfFormsGroup/*[@id=\"Dropdown_SalesAgentName\"]");
                // The isRequired child is updated when present and created otherwise, so the field
                // ends up required either way.
                XmlNode salesAgentTextboxNode2IsRequired = salesAgentTextboxNode2.SelectSingleNode("isRequired");
                if (salesAgentTextboxNode2IsRequired != null)
                {
                    salesAgentTextboxNode2IsRequired.InnerText = "1";
                }
                else
                {
                    // The element is created by config2XmlDoc because a node can only be appended
                    // inside the document that owns it.
                    salesAgentTextboxNode2IsRequired = config2XmlDoc.CreateElement("isRequired");
                    salesAgentTextboxNode2IsRequired.InnerText = "1";
                    salesAgentTextboxNode2.AppendChild(salesAgentTextboxNode2IsRequired);
                }

                // The first task of type FillFormsGroup has its required attribute set as well.
                // The attribute must already exist, because it is overwritten rather than added.
                XmlNode displayNodeFillFormGroup = policyTasksNode2.SelectSingleNode("Task[@type=\"FillFormsGroup\"]");
                ((XmlAttribute)displayNodeFillFormGroup.SelectSingleNode("@required")).Value = "1";

                //## remove other signature: Signature12 from workstep2:
                signatureTemplateNode2.RemoveChild(signatureTemplateNode2.SelectSingleNode("sig[@id=\"Signature12\"]"));
                policyTasksNode2.RemoveChild(policyTasksNode2.SelectSingleNode("Task[@id=\"Signature12\"]"));

                //## keep only the salesAgentName field in its form group

                XmlNode parentOfSalesAgentTextBox = salesAgentTextboxNode2.ParentNode;
                // RemoveAll drops attributes as well as children, so the group's id attribute is
                // saved first and restored afterwards. The field node still held in
                // salesAgentTextboxNode2 is then reattached as the group's only child.
                XmlAttribute idAttrib = ((XmlElement)parentOfSalesAgentTextBox).GetAttributeNode("id");
                parentOfSalesAgentTextBox.RemoveAll();
                ((XmlElement)parentOfSalesAgentTextBox).SetAttributeNode(idAttrib);
                parentOfSalesAgentTextBox.AppendChild(salesAgentTextboxNode2);

                config2String = config2XmlDoc.OuterXml;

                #endregion

                // Each recipient marker receives its own serialized configuration: config1 for the
                // first signer, config2 for the second.
                string envelopeXmlTemplate = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_2Recipients.xml");
                envelopeXmlTemplate = envelopeXmlTemplate.Replace("<!--##WorkstepConfigRecipient1##-->", config1String);
                envelopeXmlTemplate = envelopeXmlTemplate.Replace("<!--##WorkstepConfigRecipient2##-->", config2String);

                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envelopeXmlTemplate);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Extends the generated configuration for Title.pdf with typewriter annotations and one
        /// signature field loaded from resource files, adding a matching policy task for each new
        /// element.
        /// </summary>
        public static void SendEnvelope_Simple_AddAdditionalSignatureFields()
        {
            try
            {
                #region InitVariables
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();
                #endregion

                #region GetSigningWorkstepConfig
                string[] documentsPath = new string[] { @"..\..\..\Ressources\Title.pdf" };
                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");
                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, docIds, adHocConfigXml);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }
                string config1String = response.okInfo.InnerXml;
                XmlDocument config1XmlDoc = new XmlDocument();


                config1XmlDoc.LoadXml(config1String);
                #endregion

                // Both nodes are looked up before anything is added. The additions below are
                // appended to these same nodes.
                XmlNode signatureTemplateNode = config1XmlDoc.DocumentElement.SelectSingleNode("signatureTemplate");
                XmlNode policyTasksNode = config1XmlDoc.DocumentElement.SelectSingleNode("Policy/WorkstepTasks");

                #region Add additional Text-Annotations
                string annotationTaskStr = File.ReadAllText(@"..\..\..\Ressources\TypewriterAnnotationTaskInfo.xml");
                XmlDocument annotationTaskDoc = new XmlDocument();
                annotationTaskDoc.LoadXml(annotationTaskStr);

                // ImportNode makes a deep copy owned by config1XmlDoc. Appending the loaded
                // element directly would throw, because it belongs to annotationTaskDoc.
                XmlNode typewriterInfoNode = config1XmlDoc.ImportNode(annotationTaskDoc.DocumentElement, true);
                config1XmlDoc.DocumentElement.AppendChild(typewriterInfoNode);

                // The annotations are queried on the imported copy, so the tasks refer to nodes
                // actually in the configuration.
                XmlNodeList typewriterNodeList = typewriterInfoNode.SelectNodes("typewriterAnnotation");

                //create workstep task for every typewriterAnnotation
                for (int i = 0; i < typewriterNodeList.Count; ++i)
                {
                    // Each annotation gets a task carrying its id and the text of its DocRefNumber
                    // child. For example, an annotation with id T1 and DocRefNumber 1 yields a
                    // Task with id T1, type AddTypewriterAnnotation, an empty displayName and
                    // DocRefNumber 1. An annotation without a DocRefNumber child makes
                    // SelectSingleNode return null, which throws.
                    XmlElement workstepTaskElem = config1XmlDoc.CreateElement("Task");
                    workstepTaskElem.SetAttribute("id", ((XmlElement)typewriterNodeList[i]).GetAttribute("id"));
                    workstepTaskElem.SetAttribute("type", "AddTypewriterAnnotation");
                    workstepTaskElem.SetAttribute("displayName", "");
                    workstepTaskElem.SetAttribute("DocRefNumber", ((XmlElement)typewriterNodeList[i]).SelectSingleNode("DocRefNumber").InnerText);

                    policyTasksNode.AppendChild(workstepTaskElem);
                }
                #endregion

                #region Add additional signature field
                string sigFieldStr = File.ReadAllText(@"..\..\..\Ressources\SigFieldDefinition.xml");
                XmlDocument sigStrDoc = new XmlDocument();
                sigStrDoc.LoadXml(sigFieldStr);

                // The signature definition is imported once and appended to signatureTemplate. Its
                // id and DocRefNumber are then copied onto a required SignField task, so the field
                // and its task share one id.
                XmlNode sigNode = config1XmlDoc.ImportNode(sigStrDoc.DocumentElement, true);
                signatureTemplateNode.AppendChild(sigNode);

                XmlElement workstepTaskElemSig = config1XmlDoc.CreateElement("Task");
                workstepTaskElemSig.SetAttribute("id", ((XmlElement)sigNode).GetAttribute("id"));
                workstepTaskElemSig.SetAttribute("type", "SignField");
                workstepTaskElemSig.SetAttribute("DocRefNumber", ((XmlElement)sigNode).SelectSingleNode("DocRefNumber").InnerText);
                workstepTaskElemSig.SetAttribute("required", "1");
                workstepTaskElemSig.SetAttribute("displayName", "Your Label for Click2Sign");

                policyTasksNode.AppendChild(workstepTaskElemSig);
                #endregion

                // The configuration is serialized only after both additions, so the spliced XML
                // contains the annotations, the new field and all new tasks.
                config1String = config1XmlDoc.OuterXml;

                #region Send envelope with additional signature fields
                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_wAuth.xml");
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##WorkstepConfig##-->", config1String);

                //'Send new envelope
                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envelopeConfigXml);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }


                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
                #endregion
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }



        /// <summary>
        /// Same as SendEnvelope_Simple, except that it uses AdHocConfig.xml and fills a second
        /// template marker with the content of the form field override file.
        /// </summary>
        public static void SendEnvelope_Simple_PrefillFormFieldValues(string[] documentsPath)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");

                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, docIds, adHocConfigXml);


                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_wAuth.xml");
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##WorkstepConfig##-->", response.okInfo.InnerXml);

                // This runs after the workstep splice, and the two markers are independent. If the
                // template lacks the override marker, the text is left unchanged.
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##OverrideFormFieldValues##-->", File.ReadAllText(@"..\..\..\Ressources\Demo_Contract_Form_OverrideFormFieldValues.xml"));

                //'Send new envelope
                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envelopeConfigXml);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Instead of a workstep configuration, asks PrepareSendEnvelopeSteps for the envelope
        /// steps and form fields built for the uploaded document. The recipients and one text box
        /// are then filled in before sending.
        /// </summary>
        public static void SendEnvelope_fromDocumentWithTags()
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();


                string[] documentsPath = new string[] { @"..\..\..\Ressources\FieldMarkUpSample.pdf" };
                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");

                string prepareSendEnvelopeStepsDescriptorXml = @"<prepareSendEnvelopeStepsDescriptor>  <clearFieldMarkupString>1</clearFieldMarkupString></prepareSendEnvelopeStepsDescriptor>";

                // The descriptor is a literal with its single flag set to 1. The result is read
                // further down from the prepareSendEnvelopeStepsResult element inside okInfo.
                string prepareSendEnvelopeStepsResp = ws.PrepareSendEnvelopeSteps_v1(auth, docIds, adHocConfigXml, prepareSendEnvelopeStepsDescriptorXml);

                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(prepareSendEnvelopeStepsResp);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_wAuth.xml");
                XmlDocument envCfgXmlDoc = new XmlDocument();
                envCfgXmlDoc.LoadXml(envelopeConfigXml);

                // The template's steps element is removed before the returned one is appended, so
                // the envelope holds a single steps element, followed by addFormFields. Both are
                // imported, because they belong to the response's document.
                envCfgXmlDoc.DocumentElement.RemoveChild(envCfgXmlDoc.DocumentElement.SelectSingleNode("steps"));
                envCfgXmlDoc.DocumentElement.AppendChild(envCfgXmlDoc.ImportNode(response.okInfo.SelectSingleNode("prepareSendEnvelopeStepsResult/steps"), true));
                envCfgXmlDoc.DocumentElement.AppendChild(envCfgXmlDoc.ImportNode(response.okInfo.SelectSingleNode("prepareSendEnvelopeStepsResult/addFormFields"), true));

                // Recipients are filled by index, so the returned steps must contain at least two
                // recipients. XmlNodeList returns null for an index past its end, and the next
                // access then throws.
                XmlNodeList recipientList = envCfgXmlDoc.DocumentElement.SelectNodes("steps/step/recipients/recipient");
                recipientList[0].SelectSingleNode("eMail").InnerText = "your@email.com";
                recipientList[0].SelectSingleNode("firstName").InnerText = "first";
                recipientList[0].SelectSingleNode("lastName").InnerText = "signername";

                recipientList[1].SelectSingleNode("eMail").InnerText = "your.second@email.com";
                recipientList[1].SelectSingleNode("firstName").InnerText = "second";
                recipientList[1].SelectSingleNode("lastName").InnerText = "signername";

                // The text box named nameSig2 must exist in the returned form fields. Otherwise
                // the query returns null and setting its value throws.
                XmlNode textBoxNSecondOwner = envCfgXmlDoc.DocumentElement.SelectSingleNode("addFormFields/document/textBox[@name='nameSig2']");
                textBoxNSecondOwner.SelectSingleNode("value").InnerText = "second signername";


                // The edited document is serialized and sent directly rather than spliced into a
                // marker.
                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envCfgXmlDoc.OuterXml);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Adds a document timestamp action to the generated policy before sending. Otherwise it
        /// follows the same flow as SendEnvelope_Simple.
        /// </summary>
        public static void SendEnvelope_Simple_DocumentTimestamp(string[] documentsPath)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");

                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, docIds, adHocConfigXml);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                #region Append PDF Timestamp node to workstep config
                string config = response.okInfo.InnerXml;
                XmlDocument configXmlDoc = new XmlDocument();
                configXmlDoc.LoadXml(config);

                // A new FinalizeActions element is appended to Policy on each run of this code.
                // Its Timestamp child carries a DocRefNumbers attribute set to the literal *.
                XmlNode policyNode = configXmlDoc.DocumentElement.SelectSingleNode("Policy");
                XmlElement finalizeActionsNode = configXmlDoc.CreateElement("FinalizeActions");
                policyNode.AppendChild(finalizeActionsNode);

                XmlElement docTimestamp = configXmlDoc.CreateElement("Timestamp");
                XmlAttribute docRefNumberAttr = configXmlDoc.CreateAttribute("DocRefNumbers");
                docRefNumberAttr.Value = "*";
                docTimestamp.SetAttributeNode(docRefNumberAttr);
                finalizeActionsNode.AppendChild(docTimestamp);

                config = configXmlDoc.OuterXml;
                #endregion

                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_wAuth.xml");
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##WorkstepConfig##-->", config);

                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envelopeConfigXml);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Applies three edits to the generated configuration: certificate settings inside each
        /// signature field, a timestamp action, and a batch id on the signing tasks. It then sends
        /// with the disposable-certificate envelope template.
        /// </summary>
        public static void SendEnvelope_Simple_DisposableRemoteCertificate(string[] documentsPath)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string[] docIds = UploadPdfsAndGetDocIds(ws, auth, documentsPath);

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");

                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, docIds, adHocConfigXml);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                #region Add complete SigField configuration for Disposable Remote Signature
                string config = response.okInfo.InnerXml;
                XmlDocument configXmlDoc = new XmlDocument();
                configXmlDoc.LoadXml(config);

                XmlNode sigTemplateNode = configXmlDoc.DocumentElement.SelectSingleNode("signatureTemplate");
                string sigFieldDefinitionStr = File.ReadAllText(@"..\..\..\Ressources\SigFieldDefinition_DisposableRemoteSignature_config.xml");

                XmlDocument sigStrDoc = new XmlDocument();
                sigStrDoc.LoadXml(sigFieldDefinitionStr);

                XmlNodeList signatureFieldsList = sigTemplateNode.SelectNodes("sig");

                if (signatureFieldsList != null && signatureFieldsList.Count > 0)
                {
                    // Each sig element receives its own imported copy. ImportNode runs inside the
                    // loop because a node can have only one parent, and appending a single copy
                    // repeatedly would just move it to the last field. With no sig elements,
                    // nothing is added.
                    foreach (XmlElement sigElem in signatureFieldsList)
                    {
                        XmlNode sigNode = configXmlDoc.ImportNode(sigStrDoc.DocumentElement, true);
                        sigElem.AppendChild(sigNode);
                    }
                }

                #endregion

                #region Append Timestamp node
                XmlNode policyNode = configXmlDoc.DocumentElement.SelectSingleNode("Policy");
                XmlElement finalizeActionsNode = configXmlDoc.CreateElement("FinalizeActions");
                policyNode.AppendChild(finalizeActionsNode);

                XmlElement docTimestamp = configXmlDoc.CreateElement("Timestamp");
                XmlAttribute docRefNumberAttr = configXmlDoc.CreateAttribute("DocRefNumbers");
                docRefNumberAttr.Value = "*";
                docTimestamp.SetAttributeNode(docRefNumberAttr);
                finalizeActionsNode.AppendChild(docTimestamp);
                #endregion

                #region Set batchId to trigger the DSS-Validation after the second signers has signed
                // Every SignField task gets batchId 1, so all signing tasks of this workstep share
                // one batch, and other task types are left alone. For example, two SignField tasks
                // and one annotation task yield two batchId attributes.
                XmlNodeList workstepTasksNodeList = policyNode.SelectNodes("WorkstepTasks/Task[@type=\"SignField\"]");
                for (int i = 0; i < workstepTasksNodeList.Count; ++i)
                {
                    XmlElement workstepTaskElem = ((XmlElement)workstepTasksNodeList[i]);

                    XmlAttribute batchIdAttrib = configXmlDoc.CreateAttribute("batchId");
                    batchIdAttrib.Value = "1";
                    workstepTaskElem.SetAttributeNode(batchIdAttrib);
                }
                #endregion

                config = configXmlDoc.OuterXml;

                // This sample reads its own envelope template, and only the workstep marker in it
                // is replaced.
                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_DisposableCertificate.xml");
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##WorkstepConfig##-->", config);

                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, docIds, envelopeConfigXml);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + envelopeResponse.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Sends an envelope with e-mail disabled for its recipient, then resolves the workstep id
        /// from the recipient's redirection URL and opens the signing page locally.
        /// </summary>
        public static void SendEnvelope_inPosScenario()
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string[] contractDocs = UploadPdfsAndGetDocIds(ws, auth, new string[] { @"..\..\..\Ressources\Demo_Contract_Form.pdf" });

                string adHocConfigXml = File.ReadAllText(@"..\..\..\Ressources\AdHocConfig.xml");

                string workstepConfigResponseBody = ws.GetAdHocWorkstepConfiguration_v1(auth, contractDocs, adHocConfigXml);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(workstepConfigResponseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                //'Build EnvelopeConfig
                string envelopeConfigXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfigTemplate_wAuth.xml");
                envelopeConfigXml = envelopeConfigXml.Replace("<!--##WorkstepConfig##-->", response.okInfo.InnerXml);

                //'As we want to show the signer additional hint we disable eMail-send
                //'Disabling eMail-send is was only tested with pure workflow-steps without authentication (part#5 and part#6)
                XmlDocument envelopeCfgXmlDoc = new XmlDocument();
                envelopeCfgXmlDoc.LoadXml(envelopeConfigXml);
                // Only the first step and its first recipient are edited, because SelectSingleNode
                // picks the first match.
                XmlElement stepElement = (XmlElement)envelopeCfgXmlDoc.DocumentElement.SelectSingleNode("steps/step");

                XmlElement recipientElem = (XmlElement)stepElement.SelectSingleNode("recipients/recipient");
                XmlElement disableEmailElem = envelopeCfgXmlDoc.CreateElement("disableEmail");
                // XmlConvert writes the lowercase XML boolean "true", whereas bool.ToString would
                // write "True".
                disableEmailElem.InnerText = XmlConvert.ToString(true);
                recipientElem.AppendChild(disableEmailElem);

                // RemoveAll empties the authentications element of its children and attributes but
                // keeps the element itself.
                stepElement.SelectSingleNode("recipients/recipient/authentications").RemoveAll();

                envelopeConfigXml = envelopeCfgXmlDoc.OuterXml;

                //'Send new envelope
                string sendEnvelopeResponseBody = ws.SendEnvelope_v1(auth, contractDocs, envelopeConfigXml);
                SignAnywhereResponse envelopeResponse = SignAnywhereResponse.parseResponse(sendEnvelopeResponseBody);

                if (envelopeResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(envelopeResponse.Error + Environment.NewLine + envelopeResponse.ErrorMsg, "Error");
                    return;
                }

                string envelopeId = envelopeResponse.okInfo.InnerText;
                Console.WriteLine("EnvelopeÍD: " + envelopeId);


                // The status is fetched right after sending. The first recipient of the first
                // sub-envelope is used, so the envelope must have at least one of each, or the
                // list index throws.
                var envelopeStatus = GetEnvelopeStatus(ws, auth, envelopeId);
                string workstepRedirectionUrl = envelopeStatus.SubEnvelopes[0].Recipients[0].WorkstepRedirectionUrl;

                //'Get WorkstepId for POS
                string reqUrl = workstepRedirectionUrl + @"&responseType=returnWorkstepId";

                // The added parameter begins with &, so the redirection URL must already carry a
                // query string. Auto-redirect is off, so a redirect response is returned as it is
                // and rejected by the status check below instead of being followed.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(reqUrl);
                request.AllowAutoRedirect = false;

                string workstepId;
                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                {
                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("Invalid status code returned from Server: " + resp.StatusCode);
                        return;
                    }

                    Stream streamIn = resp.GetResponseStream();
                    using (StreamReader readerIn = new StreamReader(streamIn))
                    {
                        // The whole response body is taken as the workstep id and inserted into
                        // the signing address unchanged.
                        workstepId = readerIn.ReadToEnd();
                    }
                }

                workstepRedirectionUrl = eSawUrl + "/Sign.aspx?WorkstepID=" + workstepId;
                // Process.Start with an address hands it to the shell, which opens it with the
                // default handler.
                System.Diagnostics.Process.Start(workstepRedirectionUrl);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Turns a failed lookup into an ApplicationException carrying the service's error, which
        /// the calling sample's catch prints. On success it maps the envelopeStatus element into a
        /// SignAnywhereEnvelopeStatus.
        /// </summary>
        private static SignAnywhereEnvelopeStatus GetEnvelopeStatus(Api ws, string auth, string envelopeId)
        {
            string envelopeStatus = ws.GetEnvelopeById_v1(auth, envelopeId);
            SignAnywhereResponse response = SignAnywhereResponse.parseResponse(envelopeStatus);
            if (response.BaseResult == SignAnywhereResponse.Result.Failed)
            {
                string error = "Error on retrieving envelope status:" + Environment.NewLine + response.Error + Environment.NewLine + response.ErrorMsg;
                throw new ApplicationException(error);
            }

            return SignAnywhereEnvelopeStatus.FromXmlElem((XmlElement)response.okInfo.SelectSingleNode("envelopeStatus"));
        }


        /// <summary>
        /// Creates a draft from uploaded documents and the draft envelope template, then opens the
        /// agent redirect page for it. There is no workstep configuration step.
        /// </summary>
        public static void CreateDraft(string[] documentPaths)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                // The template is read before any upload, so a missing file fails before documents
                // are sent.
                string envelopeXml = File.ReadAllText(@"..\..\..\Ressources\EnvelopeConfig_forDraft_wAuth.xml");

                // The options are a literal: an empty callback URL, ToRecipients as the redirect
                // policy, and agent redirect set to true.
                var draftOptions = @"<draftOptions><afterSendRedirectUrl>http://www.vendor.example</afterSendRedirectUrl><afterSendCallbackUrl></afterSendCallbackUrl><redirectPolicy>ToRecipients</redirectPolicy><allowAgentRedirect>true</allowAgentRedirect></draftOptions>";

                var docIds = UploadPdfsAndGetDocIds(ws, auth, documentPaths);

                string response = ws.CreateDraft_v1(auth, docIds, envelopeXml, draftOptions);

                SignAnywhereResponse parsedResponse = SignAnywhereResponse.parseResponse(response);

                // Only Ok proceeds, and any other result prints the error.
                if (parsedResponse.BaseResult == SignAnywhereResponse.Result.Ok)
                {
                    Console.WriteLine("Draft created with id: " + parsedResponse.okInfo.InnerText);
                    // The draft id returned in okInfo is appended to the agent redirect address
                    // under the server address and opened in the default browser.
                    System.Diagnostics.Process.Start(eSawUrl + "/AgentRedirect/index?draftid=" + parsedResponse.okInfo.InnerText);
                }
                else
                {
                    Console.WriteLine(parsedResponse.Error + Environment.NewLine + parsedResponse.ErrorMsg);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Sends a stored template envelope with the overrides from TemplateOverrideOptions.xml. No
        /// documents are uploaded.
        /// </summary>
        public static void SendEnvelopeFromTemplate(string templateEnvelopeID)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();


                string overrideOptionsXml = File.ReadAllText(@"..\..\..\Ressources\TemplateOverrideOptions.xml");

                string responseBody = ws.SendEnvelopeFromTemplate_v1(auth, templateEnvelopeID, overrideOptionsXml);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(responseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + response.okInfo.InnerText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same override file as SendEnvelopeFromTemplate but creates a draft with the
        /// ToDesigner policy. The parameter shadows the class constant of the same name, and Main
        /// passes that constant when no id is given.
        /// </summary>
        public static void CreateDraftFromTemplate(string TemplateEnvelopeID)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                // ##DraftId## is not replaced here. It is sent as written in the callback URL, and
                // &amp; is the escaped ampersand required inside the XML.
                var draftOptions = "<draftOptions><afterSendRedirectUrl>http://www.vendor.example</afterSendRedirectUrl><afterSendCallbackUrl>" +
                                       @"http://172.16.17.138:57550/default.aspx?EnvelopeId=##DraftId##&amp;CallbackFromCreateDraft=1234</afterSendCallbackUrl>" +
                                       @"<redirectPolicy>ToDesigner</redirectPolicy></draftOptions>";

                string overrideOptionsXml = File.ReadAllText(@"..\..\..\Ressources\TemplateOverrideOptions.xml");

                string response = ws.CreateDraftFromTemplate_v1(auth, TemplateEnvelopeID, overrideOptionsXml, draftOptions);

                SignAnywhereResponse parsedResponse = SignAnywhereResponse.parseResponse(response);

                if (parsedResponse.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(parsedResponse.Error + Environment.NewLine + parsedResponse.ErrorMsg, "Error");
                    return;
                }
                Console.WriteLine("EnvelopeÍD: " + parsedResponse.okInfo.InnerText);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// The id is validated before any service call, and blank or whitespace input prints a
        /// message and returns. Only failures are printed, so a successful call prints nothing.
        /// </summary>
        public static void SendReminder(string envelopeId)
        {
            try
            {
                //Send non-completed to all recipients

                if (string.IsNullOrWhiteSpace(envelopeId))
                {
                    Console.WriteLine("Workflow Id must be set.");
                    return;
                }

                var ws = GetSawWebService();
                var auth = GetApiAuthorization();
                var response = ws.SendReminders_v1(auth, envelopeId);
                var responseParsed = SignAnywhereResponse.parseResponse(response);
                if (responseParsed.BaseResult == SignAnywhereResponse.Result.Failed)
                    Console.WriteLine(responseParsed.Error + Environment.NewLine + responseParsed.ErrorMsg);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// Uses the same guard and error handling as SendReminder; only the service call differs.
        /// </summary>
        public static void CancelEnvelope(string envelopeId)
        {

            try
            {
                if (string.IsNullOrWhiteSpace(envelopeId))
                {
                    Console.WriteLine("Workflow Id must be set.");
                    return;
                }
                //Cancel

                var ws = GetSawWebService();
                var auth = GetApiAuthorization();
                var response = ws.CancelEnvelope_v1(auth, envelopeId);
                var responseParsed = SignAnywhereResponse.parseResponse(response);
                if (responseParsed.BaseResult == SignAnywhereResponse.Result.Failed)
                    Console.WriteLine(responseParsed.Error + Environment.NewLine + responseParsed.ErrorMsg);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }


        }

        public static void RestartEnvelope(string envelopeId)
        {

            try
            {
                if (string.IsNullOrWhiteSpace(envelopeId))
                {
                    Console.WriteLine("Workflow Id must be set.");
                    return;
                }
                //restart with 5 days to complete

                var ws = GetSawWebService();
                var auth = GetApiAuthorization();
                // The guard and error handling match SendReminder. The 5 is passed as the call's
                // third argument.
                var response = ws.RestartEnvelope_v1(auth, envelopeId, 5);
                var responseParsed = SignAnywhereResponse.parseResponse(response);
                if (responseParsed.BaseResult == SignAnywhereResponse.Result.Failed)
                    Console.WriteLine(responseParsed.Error + Environment.NewLine + responseParsed.ErrorMsg);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same guard and error handling as SendReminder, with a delete call instead.
        /// </summary>
        public static void DeleteEnvelope(string envelopeId)
        {

            try
            {
                if (string.IsNullOrWhiteSpace(envelopeId))
                {
                    Console.WriteLine("Workflow Id must be set.");
                    return;
                }

                var ws = GetSawWebService();
                var auth = GetApiAuthorization();
                var response = ws.DeleteEnvelope_v1(auth, envelopeId);
                var responseParsed = SignAnywhereResponse.parseResponse(response);
                if (responseParsed.BaseResult == SignAnywhereResponse.Result.Failed)
                    Console.WriteLine(responseParsed.Error + Environment.NewLine + responseParsed.ErrorMsg);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Fetches the status, refuses envelopes that are not completed, and then downloads each
        /// finished document and each sub-envelope's log document into a folder named after the
        /// envelope id.
        /// </summary>
        public static void DownloadCompletedEnvelope(string envelopeID)
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();


                string envelopeStatusResponse = ws.GetEnvelopeById_v1(auth, envelopeID);
                SignAnywhereResponse envStatusParsed = SignAnywhereResponse.parseResponse(envelopeStatusResponse);

                if (envStatusParsed.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine("Error on retrieving envelope status:" + Environment.NewLine + envStatusParsed.Error + Environment.NewLine + envStatusParsed.ErrorMsg, "Error");
                    return;
                }

                var envelopeStatus = SignAnywhereEnvelopeStatus.FromXmlElem((XmlElement)envStatusParsed.okInfo.SelectSingleNode("envelopeStatus"));

                // The status is lowercased before the comparison, so Completed or COMPLETED also
                // pass. A null status throws, and the catch prints it.
                if (envelopeStatus.EnvelopeStatus.ToLower() != "completed")
                {
                    Console.WriteLine("Envelope status is not completed, Status is: "+envelopeStatus.EnvelopeStatus);
                    return;
                }

                if (!string.IsNullOrWhiteSpace(envelopeStatus.MetaData))
                {
                    Console.WriteLine("Metadata: " + envelopeStatus.MetaData);
                }

                else
                {
                    Console.WriteLine("No metadata for this envelope set.");
                }



                // CreateDirectory returns the existing folder when it is already present, and
                // WriteAllBytes replaces files of the same name, so downloading again overwrites
                // earlier files.
                var directory = Directory.CreateDirectory(@"..\..\..\output\" + envelopeID);
                Console.WriteLine("Writing files to " + directory.FullName);

                for (int i = 0; i < envelopeStatus.SubEnvelopes.Count ; i++)
                {
                    
                    // This is the same folder for every sub-envelope. Documents and logs from all
                    // sub-envelopes therefore land together, and a later file with an equal name
                    // replaces an earlier one.
                    var currentDirectory = directory;
                    for (int j = 0; j < envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList.Count; j++)
                    {
                        var docName = envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].DocumentName;
                        Console.WriteLine(docName);
                        // A null or empty FormFieldValues list only prints a note, and the
                        // document is still downloaded.
                        if (envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].FormFieldValues == null || envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].FormFieldValues.Count <= 0)
                        {
                            Console.WriteLine(@"No form fields for this document!");
                        }
                        else
                        {                            
                            for (int k = 0; k < envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].FormFieldValues.Count; k++)
                            {
                                Console.WriteLine("\t" + envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].FormFieldValues[k].Key + ": " +
                                    envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].FormFieldValues[k].Value);
                            }
                        }

                        // Each document is downloaded by its DocumentId. On success okInfo holds a
                        // file element that is converted back into a name and bytes. A failure is
                        // printed, and the loop moves on to the next document.
                        var tempDocDownloadResult = ws.DownloadCompletedDocument_v1(auth, envelopeID, envelopeStatus.SubEnvelopes[i].FinishedDocuments.DocumentList[j].DocumentId);
                        SignAnywhereResponse parsedResponse = SignAnywhereResponse.parseResponse(tempDocDownloadResult);
                        if (parsedResponse.BaseResult == SignAnywhereResponse.Result.Ok)
                        {
                            var retrievedFile = SignAnywhereFile.FromXmlElement((XmlElement)parsedResponse.okInfo.SelectSingleNode("file"));
                            // The file name comes from the service response, not from
                            // DocumentName, and is joined to the folder with a backslash.
                            var fullFileName = currentDirectory.FullName + @"\" + retrievedFile.FileName;
                            File.WriteAllBytes(fullFileName, retrievedFile.Data);
                            Console.WriteLine(@"Document downloaded to: " + fullFileName);
                        }
                        else
                        {
                            Console.WriteLine(parsedResponse.Error + Environment.NewLine + parsedResponse.ErrorMsg);
                        }
                    }
                    // The log document is fetched once per sub-envelope by LogDocId, after that
                    // sub-envelope's documents, and is written without a console message.
                    var tempLogDocDownloadResult = ws.DownloadCompletedDocument_v1(auth, envelopeID, envelopeStatus.SubEnvelopes[i].FinishedDocuments.LogDocId);
                    SignAnywhereResponse logParsedResponse = SignAnywhereResponse.parseResponse(tempLogDocDownloadResult);
                    if (logParsedResponse.BaseResult == SignAnywhereResponse.Result.Ok)
                    {
                        var retrievedFile = SignAnywhereFile.FromXmlElement((XmlElement)logParsedResponse.okInfo.SelectSingleNode("file"));
                        File.WriteAllBytes(currentDirectory.FullName + @"\" + retrievedFile.FileName, retrievedFile.Data);
                    }
                    else
                    {
                        Console.WriteLine(logParsedResponse.Error + Environment.NewLine + logParsedResponse.ErrorMsg);
                    }

                }

                Console.WriteLine("All Documents have been downloaded successfully!");

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString(), "Error");
            }
        }



        /// <summary>
        /// Searches with an empty status element and the Extended result format of
        /// FindEnvelopes_v2, then prints okInfo's raw inner XML.
        /// </summary>
        public static void FindEnvelops()
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();


                string findEnvelopesDescr = "<findEnvelopesDescriptor><status></status></findEnvelopesDescriptor>";
                string responseBody = ws.FindEnvelopes_v2(auth, findEnvelopesDescr, "Extended");
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(responseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg, "Error");
                    return;
                }

                Console.WriteLine("EnvelopeÍD: " + response.okInfo.InnerXml);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }


        }


        /// <summary>
        /// Sends only the authorization XML, so it checks the organization key and login name
        /// without touching any envelope.
        /// </summary>
        public static void ValidateAuthorization()
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string responseBody = ws.ValidateAuthorization_v1(auth);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(responseBody);

                if (response.BaseResult == SignAnywhereResponse.Result.Ok)
                {
                    Console.WriteLine("Authorization valid");
                }
                else
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// For a fixed recipient address, finds envelopes waiting for that recipient and, in each
        /// one, replaces the first unsigned recipient with that address using
        /// RecipientOverride.xml.
        /// </summary>
        public static void FindAllEnvelopsThatAreWaitingForDedicatedRecipientAndReplaceRecipient()
        {
            try
            {
                var ws = GetSawWebService();
                string auth = GetApiAuthorization();

                string recipientEmail = "recipient@email.com";

                // The address is concatenated into the descriptor as it is, so it must contain no
                // XML special characters.
                string findEnvelopesDescr = "<findEnvelopesDescriptor><status></status><waitingForRecipient>" + recipientEmail + "</waitingForRecipient></findEnvelopesDescriptor>";
                string responseBody = ws.FindEnvelopes_v1(auth, findEnvelopesDescr);
                SignAnywhereResponse response = SignAnywhereResponse.parseResponse(responseBody);

                // Here anything other than Ok counts as failure, unlike the Failed checks in the
                // other samples.
                if (response.BaseResult != SignAnywhereResponse.Result.Ok)
                {
                    Console.WriteLine(response.Error + Environment.NewLine + response.ErrorMsg);
                    return;
                }

                // Ids are read from the first child of okInfo. An empty result prints a note
                // instead of looping.
                var foundEnvelopes = response.okInfo.ChildNodes[0].SelectNodes("envelopeId");
                if (foundEnvelopes == null || foundEnvelopes.Count == 0)
                {
                    Console.WriteLine("No envelopes found for recipient");
                }
                else
                {
                    for (int i = 0; i < foundEnvelopes.Count; i++)
                    {
                        Console.WriteLine(foundEnvelopes[i].InnerText);
                        string envelopeStatusResponse = ws.GetEnvelopeById_v1(auth, foundEnvelopes[i].InnerText);
                        response = SignAnywhereResponse.parseResponse(envelopeStatusResponse);

                        // A failed status lookup ends the whole method and skips the remaining
                        // envelopes, while a failed replacement below only prints its error and
                        // continues.
                        if (response.BaseResult == SignAnywhereResponse.Result.Failed)
                        {
                            Console.WriteLine("Error on retrieving envelope status:" + Environment.NewLine + response.Error + Environment.NewLine + response.ErrorMsg, "Error");
                            return;
                        }

                        var envelopeStatus = SignAnywhereEnvelopeStatus.FromXmlElem((XmlElement)response.okInfo.SelectSingleNode("envelopeStatus"));

                        // The value -1 marks "no match". The loop condition stops at the first
                        // recipient of the first sub-envelope whose status is notsigned and whose
                        // address matches, both compared ignoring case. For example, a first
                        // recipient that has already signed and a second, unsigned one with the
                        // searched address and OrderIndex 2 give 2.
                        int orderIndex = -1;
                        for (int j = 0; j < envelopeStatus.SubEnvelopes[0].Recipients.Count && orderIndex == -1; j++)
                        {
                            var recipient = envelopeStatus.SubEnvelopes[0].Recipients[j];
                            if (recipient.Status.Equals("notsigned", StringComparison.CurrentCultureIgnoreCase)
                                 && recipient.EMail.Equals(recipientEmail, StringComparison.CurrentCultureIgnoreCase))
                            {
                                orderIndex = recipient.OrderIndex;
                            }
                        }

                        if (orderIndex == -1)
                        {
                            Console.WriteLine("No unsigned recipient with this address in the envelope");
                            continue;
                        }

                        // The override file is read again for every envelope, because an already
                        // replaced string would no longer contain the tokens. XmlConvert formats
                        // the index independently of the current culture.
                        string recipientOverride = File.ReadAllText(@"..\..\..\Ressources\RecipientOverride.xml");
                        recipientOverride = recipientOverride.Replace(@"##recipLookupEmail##", recipientEmail);
                        recipientOverride = recipientOverride.Replace(@"##orderIndex##", XmlConvert.ToString(orderIndex));

                        // The envelope id is taken from the search result again rather than from
                        // the status, and the override carries both the lookup address and the
                        // order index.
                        var replaceRecipientResult = ws.ReplaceRecipient_v1(auth, foundEnvelopes[i].InnerText, recipientOverride);

                        SignAnywhereResponse parsedResponse = SignAnywhereResponse.parseResponse(replaceRecipientResult);
                        if (parsedResponse.BaseResult != SignAnywhereResponse.Result.Ok)
                        {
                            Console.WriteLine(parsedResponse.Error + Environment.NewLine + parsedResponse.ErrorMsg);
                        }
                        else
                        {
                            Console.WriteLine("Recipient replaced.");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
