// Stand-in for the e-signature server's user management API (UserManagementApi.asmx): not the
// real service. Each public method answers the SOAP operation of its name (see Server.cs); the
// organization's users and team structure live in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    class UserManagementService
    {
        /// <summary>
        /// the userDescription element of each user, as CreateUser_v1 got it
        /// </summary>
        public readonly List<XElement> Users = new List<XElement>();
        public XElement Teams;

        public UserManagementService(string userLoginName)
        {
            Users.Add(new XElement("userDescription", new XElement("eMail", userLoginName), new XElement("role", "Admin")));
            Teams = new XElement("teams", new XElement("team", new XAttribute("name", "Everyone"), new XElement("member", userLoginName)));
        }

        XElement Find(string eMail)
        {
            return Users.FirstOrDefault(u => string.Equals((string)u.Element("eMail"), eMail, StringComparison.OrdinalIgnoreCase));
        }

        public string FindUsers_v1(string authorizationXML, string findUsersDescriptorXML)
        {
            return Server.Ok(new XElement("users", Users));
        }

        public string CreateUser_v1(string authorizationXML, string userDescriptionXML, string userActivationDescriptorXML)
        {
            XElement user = XElement.Parse(userDescriptionXML);
            if (Find((string)user.Element("eMail")) != null)
            {
                throw new ApiFault("ERR_USER_EXISTS", "A user with the e-mail " + (string)user.Element("eMail") + " exists already.");
            }
            Users.Add(user);
            return Server.Ok(null);
        }

        public string DeleteUser_v1(string authorizationXML, string userEmail, string reassignEnvelopesDescriptorXML)
        {
            // Drafts and templates have no owners here, so there is nothing to hand on; the
            // user who takes them over must still be another user of the organization.
            string newRecipient = (string)XElement.Parse(reassignEnvelopesDescriptorXML).Element("newRecipient");
            XElement user = Find(userEmail);
            if (user == null)
            {
                throw new ApiFault("ERR_USER", "Unknown user: " + userEmail);
            }
            if (Find(newRecipient) == null || Find(newRecipient) == user)
            {
                throw new ApiFault("ERR_REASSIGN", "The deleted user's items can't be reassigned to " + newRecipient + ".");
            }
            Users.Remove(user);
            return Server.Ok(null);
        }

        public string GetTeams_v1(string authorizationXML)
        {
            return Server.Ok(Teams);
        }

        public string SetTeams_v1(string authorizationXML, string teamsXML)
        {
            Teams = XElement.Parse(teamsXML);
            return Server.Ok(null);
        }
    }
}
