using System.Xml.Linq;
using Xunit;

namespace SampleCode.Tests
{
    public class UserManagementTests
    {
        [Fact]
        public void FindUsers()
        {
            using (Start.StandIn())
            {
                string output = Start.Run("FindUsers");
                Assert.Contains("List of found users:", output);
                Assert.Contains("<eMail>your.email@domain.com</eMail>", output);
                // CreateUser is run first so that the next search must also list the new user.
                Start.Run("CreateUser");
                Assert.Contains("<eMail>sample.user@mail.example</eMail>", Start.Run("FindUsers"));
            }
        }

        [Fact]
        public void CreateUser()
        {
            using (var server = Start.StandIn())
            {
                Assert.Contains("User sucessfully created ...", Start.Run("CreateUser"));
                // The new user is the second entry, after the one user the server starts with.
                Assert.Equal("PowerUser", (string)server.UserManagement.Users[1].Element("role"));
                // Creating the same user again is rejected, and the count stays at 2.
                Assert.Contains("ERR_USER_EXISTS", Start.Run("CreateUser"));
                Assert.Equal(2, server.UserManagement.Users.Count);
            }
        }

        [Fact]
        public void DeleteUser()
        {
            using (Start.StandIn())
            {
                Start.Run("CreateUser");
                Assert.Contains("User deleted ...", Start.Run("DeleteUser"));
                Assert.DoesNotContain("sample.user@mail.example", Start.Run("FindUsers"));
            }
        }

        [Fact]
        public void GetTeamsAndSetTeams()
        {
            using (var server = Start.StandIn())
            {
                XElement teams = XElement.Parse("<teams><team name=\"Sales\"><member>a@x.example</member></team></teams>");
                // Teams are seeded directly on the server before the sample reads them.
                server.UserManagement.Teams = teams;
                string output = Start.Run("GetTeamsAndSetTeams");
                Assert.Contains(teams.ToString(SaveOptions.DisableFormatting), output);
                Assert.Contains("New team structure successfully set ...", output);
                // After the sample writes the teams back, the server holds a different object with
                // the same content.
                Assert.NotSame(teams, server.UserManagement.Teams);
                Assert.True(XNode.DeepEquals(teams, server.UserManagement.Teams));
            }
        }
    }
}
