using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Avatar
{
    /// <summary>
    /// A network player slot's avatar: the gamer's avatar description, fetched when the slot is
    /// filled.
    /// </summary>
    public class AvatarHandler
    {
        NetworkGamer m_gamer;
        AvatarDescription m_description;

        public AvatarHandler(NetworkGamer gamer)
        {
            m_gamer = gamer;
            m_description = AvatarDescription.EndGetFromGamer(AvatarDescription.BeginGetFromGamer(gamer, null, null));
        }
    }
}
