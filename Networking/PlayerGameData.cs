/*
 * Holds one player slot's network gamer and avatar handler. Init empties both, and a null playerID
 * marks the slot as free.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Avatar;

namespace Networking
{
    public class PlayerGameData
    {
        public NetworkGamer playerID;
        public AvatarHandler avatarHandler;

        public void Init()
        {
            playerID = null;
            avatarHandler = null;
        }
    }
}
