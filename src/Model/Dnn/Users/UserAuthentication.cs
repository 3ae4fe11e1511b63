/*
 * Maps rows of the UserAuthentication table through the ActiveTable attributes, linking a user id
 * to an authentication type and token.
 */
using SelteRo.Common.Orm.ActiveTable.Attributes;
using SelteRo.Common.Orm.ActiveTable;

namespace SelteRo.Common2.Model.Dnn.Users
{
    [TableAttribute("UserAuthentication")]
    public class UserAuthentication
    {
        [PrimaryKeyAttribute(true, Name = "UserAuthenticationID")]
        public int UserAuthenticationId { get; set; }
        /// <summary>
        /// Name maps this property to the UserID column, whose spelling differs from the property
        /// name.
        /// </summary>
        [Field(Name = "UserID")] 
        public int UserId { get; set; }
        [Field] 
        public string AuthenticationType { get; set; }
        [Field] 
        public string AuthenticationToken { get; set; } 
    }

}
