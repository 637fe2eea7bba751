/*
 * Runs sample calls against the user management web service. Each public method creates a proxy
 * through GetUserManagementWebService, fetches the authorization XML from Program, sends a fixed
 * XML descriptor and parses the returned XML with SignAnywhereResponse.parseResponse. On an Ok
 * result it prints the data or a confirmation; otherwise it prints the error code and message.
 * Every exception is caught and printed, so none leaves these methods. DeleteUser targets the same
 * address that CreateUser registers, and GetTeamsAndSetTeams writes back the team structure it has
 * just read.
 */
using System;
using System.Collections.Generic;

using eSignAnyWhere_SampleCode.eSAW.UserManagement;


namespace eSignAnyWhere_SampleCode
{
    class UserManagement
    {
        /// <summary>
        /// A new proxy is built on every call, so no proxy instance is shared between the sample
        /// methods.
        /// </summary>
        private static UserManagementApi GetUserManagementWebService()
        {
            UserManagementApi uma = new UserManagementApi();
            // The URL is built from the server address setting, like the envelope API's, and
            // replaces the URL the proxy holds by default.
            uma.Url = Program.eSawUrl + "/UserManagementApi.asmx";
            // These are the Windows credentials of the running process, used for HTTP
            // authentication; the API-level authorization travels separately as the authXML
            // argument.
            uma.Credentials = System.Net.CredentialCache.DefaultCredentials;
            return uma;
        }

        public static void FindUsers()
        {
            try
            {
                UserManagementApi uma = GetUserManagementWebService();
                // The authorization XML is the first argument of every service call in this class.
                String authXML = Program.GetApiAuthorization();

                // The descriptor carries no child elements, so the request passes no search
                // criteria.
                string descriptorXML = @"<findUsersDescriptor />";
                string resultXML = uma.FindUsers_v1(authXML, descriptorXML);

                SignAnywhereResponse resultObj = SignAnywhereResponse.parseResponse(resultXML);
                if ( resultObj.BaseResult == SignAnywhereResponse.Result.Ok )
                {
                    // found users return inside the info block of the envelope
                    // see the schema of the response for more readable format
                    Console.WriteLine("List of found users:");
                    // The info block is printed as raw XML; nothing here parses the individual
                    // users.
                    Console.WriteLine(resultObj.okInfo.InnerXml);
                }
                else
                {
                    // The error code and its message are printed on separate lines.
                    Console.WriteLine(resultObj.Error + Environment.NewLine + resultObj.ErrorMsg);
                }

            }
            catch ( Exception exc )
            {
                // ToString includes the exception type and stack trace, and catching here keeps
                // the failure from propagating to the caller.
                Console.WriteLine(exc.ToString());
            }

        }

        public static void CreateUser()
        {
            try
            {
                UserManagementApi uma = GetUserManagementWebService();
                String authXML = Program.GetApiAuthorization();

                // The eMail value must match the address that DeleteUser passes, or the delete
                // sample will target a different user.
                string userNewDescriptorXML = @"<userDescription><eMail>sample.user@mail.example</eMail>"+
	                "\t<firstName>Jane</firstName>"+
	                "\t<lastName>Sample</lastName>"+
	                "\t<role>PowerUser</role>"+
	                "\t<isUserManager>true</isUserManager>\t"+	
	
	                "\t<notifyWhenActionNeeded>true</notifyWhenActionNeeded>"+
	                "\t<notifyWhenRecipientSigned>true</notifyWhenRecipientSigned>"+
	                "\t<notifyWhenRecipientRejected>true</notifyWhenRecipientRejected>"+
	                "\t<notifyWhenDeliveryFailed>true</notifyWhenDeliveryFailed>"+
	                "\t<notifyWhenRecipientOpenedDocument>true</notifyWhenRecipientOpenedDocument></userDescription>";
                // With sendInvitationMail set to true, the service is asked to mail an invitation
                // to the new address.
                string userActivationDescriptorXML = @"<userActivationDescriptor><sendInvitationMail>true</sendInvitationMail></userActivationDescriptor>";
                // The arguments are, in order: the authorization, the user description and the
                // activation descriptor.
                string resultXML = uma.CreateUser_v1(authXML, userNewDescriptorXML, userActivationDescriptorXML);

                SignAnywhereResponse resultObj = SignAnywhereResponse.parseResponse(resultXML);
                if ( resultObj.BaseResult == SignAnywhereResponse.Result.Ok )
                {
                    Console.WriteLine("User sucessfully created ...");
                }
                else
                {
                    Console.WriteLine(resultObj.Error + Environment.NewLine + resultObj.ErrorMsg);
                }

            }
            catch ( Exception exc )
            {
                Console.WriteLine(exc.ToString());
            }

        }

        public static void DeleteUser()
        {
            try
            {
                UserManagementApi uma = GetUserManagementWebService();
                String authXML = Program.GetApiAuthorization();

                // Tells the service where the deleted user's drafts, templates, clipboard and
                // address book entries are reassigned: to the account that runs the samples.
                string reassignEnvXML =
                    @"<reassignEnvelopesDescriptor>" +
                    @"  <newRecipient>" + Program.UserAccountName + "</newRecipient>" +
                    @"  <reassignDrafts>true</reassignDrafts>" +
                    @"  <reassignTemplates>true</reassignTemplates>" +
                    @"  <reassignClipboard>true</reassignClipboard>" +
                    @"  <reassignAddressBook>true</reassignAddressBook>" +
                    @"</reassignEnvelopesDescriptor>";
                // The second argument names the user to delete; it is the same literal address
                // that CreateUser registers.
                string resultXML = uma.DeleteUser_v1(authXML, "sample.user@mail.example", reassignEnvXML);

                SignAnywhereResponse resultObj = SignAnywhereResponse.parseResponse(resultXML);
                if ( resultObj.BaseResult == SignAnywhereResponse.Result.Ok )
                {
                    Console.WriteLine("User deleted ...");
                }
                else
                {
                    Console.WriteLine(resultObj.Error + Environment.NewLine + resultObj.ErrorMsg);
                }

            }
            catch ( Exception exc )
            {
                Console.WriteLine(exc.ToString());
            }

        }

        public static void GetTeamsAndSetTeams()
        {
            try
            {
                UserManagementApi uma = GetUserManagementWebService();
                String authXML = Program.GetApiAuthorization();

                string resultXML = uma.GetTeams_v1(authXML);

                SignAnywhereResponse resultObj = SignAnywhereResponse.parseResponse(resultXML);
                if ( resultObj.BaseResult == SignAnywhereResponse.Result.Ok )
                {
                    // write out team structure, give it back to set_teams_v1 in order to set it on
                    // on the server
                    Console.WriteLine(resultObj.okInfo.InnerXml);

                    // The okInfo content from GetTeams_v1 is passed back unchanged, so the
                    // structure written is exactly the one just read, using the same authorization
                    // XML.
                    string resultXML2 = uma.SetTeams_v1(authXML, resultObj.okInfo.InnerXml);
                    // The second response is parsed on its own, and a failure of the set call is
                    // reported from resultObj2.
                    SignAnywhereResponse resultObj2 = SignAnywhereResponse.parseResponse(resultXML2);
                    if ( resultObj2.BaseResult == SignAnywhereResponse.Result.Ok )
                    {
                        Console.WriteLine("New team structure successfully set ...");
                    }
                    else
                    {
                        Console.WriteLine(resultObj2.Error + Environment.NewLine + resultObj2.ErrorMsg);
                    }

                }
                else
                {
                    // If reading the teams fails, SetTeams_v1 is never attempted.
                    Console.WriteLine(resultObj.Error + Environment.NewLine + resultObj.ErrorMsg);
                }


                
            }
            catch ( Exception exc )
            {
                Console.WriteLine(exc.ToString());
            }
        }
    }
}
