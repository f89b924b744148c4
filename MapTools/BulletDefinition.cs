/*
 * Holds the settings for one kind of bullet as public fields that callers can change after
 * construction; the constructor fills in a default plain bullet and looks up the shared bullet
 * model index.
 */
using Microsoft.Xna.Framework;

namespace MapTools
{
    public class BulletDefinition
    {
        public int BulletGraphicIndex;
        public Vector3 BulletOffset;
        public int BulletExpireTime;

        public float BulletMaxDistance;

        public float BulletDamage;
        public float GravityEffect;

        public float ShotSize;

        public int CollisionGroup;
        public bool PiercesTargets;
        public bool PiercesLand;

        public int BulletGraphicAnimSpeed;

        public bool ContinuousDamage;

        public float BouncePow;

        public bool DamagesGround;

        public GunDefinition DeathGun;
        /// <summary>
        /// collisionGroup is the only value taken from the caller. BouncePow starts at -1 and
        /// DeathGun at null, so both begin in an unset state until assigned.
        /// </summary>
        public BulletDefinition(int collisionGroup)
        {
            DamagesGround = false;
            CollisionGroup = collisionGroup;
            BulletGraphicIndex = CharacterModelsContainer.GetModelIndex("images/guns/bullet");
            BulletOffset = new Vector3();
            BulletExpireTime = 100000;
            BulletMaxDistance = 1000;
            BulletDamage = 30;
            GravityEffect = 0.0f;
            ShotSize = 0.2f;
            PiercesLand = false;
            PiercesTargets = false;
            BulletGraphicAnimSpeed = 100;
            ContinuousDamage = false;
            BouncePow = -1.0f;
            DeathGun = null;
        }
    }
}
