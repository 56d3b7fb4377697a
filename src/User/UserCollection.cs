using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garlerel.User
{
    /// <summary>
    /// The settings file's users: its root is "Users", holding a "User" element for each, as
    /// User.Save reads and writes it.
    /// </summary>
    [XmlRoot("Users")]
    public class UserCollection : List<User>
    {
    }
}
