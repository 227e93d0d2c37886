// Stands for Active Directory as System.DirectoryServices.AccountManagement reaches it (the real package
// works on Windows only): the members GetEmailFromUserName calls, answering from the Users of the JSON
// organisation named by EXCHANGE_STANDIN_ORG.
using System;
using System.IO;
using System.Text.Json.Nodes;

#pragma warning disable CS0436 // the real assembly comes with the PowerShell SDK: these types are the ones meant here

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1,
    }

    public enum IdentityType
    {
        SamAccountName = 0,
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name, string userName, string password)
        {
            Users = JsonNode.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_ORG")))["Users"].AsArray();
        }

        internal JsonArray Users { get; }

        // the file was read whole: no directory connection is left to close
        public void Dispose()
        {
        }
    }

    public class UserPrincipal : IDisposable
    {
        public string EmailAddress { get; private set; }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            foreach (JsonNode user in context.Users)
            {
                if (string.Equals((string)user["SamAccountName"], identityValue, StringComparison.OrdinalIgnoreCase))
                {
                    return new UserPrincipal { EmailAddress = (string)user["WindowsEmailAddress"] };
                }
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}
