// Stand-in for the maker's action credentials (PlantAnApp.Actions.Models.ActionCredentials): the credential store entry an action was given.
using SelteRo.Common.CredentialStore;

namespace PlantAnApp.Actions.Models
{
    public class ActionCredentials
    {
        public ActionCredentials(CredentialEntry entry)
        {
            Entry = entry;
        }

        public CredentialEntry Entry { get; }
    }
}
