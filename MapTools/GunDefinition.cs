/*
 * Holds the settings for one weapon as public fields: fire rate and mode, sound, spread and
 * bullets per shot, muzzle and graphic offsets, kickback, ammunition, and the BulletDefinition
 * each shot fires. The constructor copies its arguments into these fields and sets the burst
 * settings itself, to a single bullet with no delay.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Renderer;

namespace MapTools
{
    public class GunDefinition
    {
        public int WaitTime;
        public bool ManualFire;
        public SoundEffect Sfx;
        public bool RandomizePitch;

        public float ShotAngle;
        public float SpreadDistance;
        public int NumBulletsPerShot;
        public float BulletSpreadScaling;
        public bool RandomizeSpread;
        public float ShotSpeed;
        public Vector3 ShotOffset;

        public Vector3 KickBack;

        public int GunGraphicIndex;
        public Vector3 GunGraphicOffset;
        public float GunScale;

        public int NumBurstBullets;
        public int BurstBulletDelays;

        /// <summary>
        /// The constructor stores the object it is given, not a copy, so edits made through any
        /// other reference to it show up here as well.
        /// </summary>
        public BulletDefinition BulletDefinition;

        public int StartAmmo;
        public int ClipSize;
        public int ClipReloadTime;

        /// <summary>
        /// Argument order does not follow field order. shotspeed comes before bulletspreaddistance,
        /// and clipSize comes before ammoCount; they go to ShotSpeed, SpreadDistance, ClipSize and
        /// StartAmmo. Swapping two arguments of the same type still compiles, so callers must keep
        /// this order.
        /// </summary>
        public GunDefinition(int waitTime, bool manual, SoundEffect sfx, bool randomizePitch, float shotangle,
            float shotspeed, float bulletspreaddistance, int numbullets, float bulletspreadscaling, bool randomizespread,
            Vector3 shotoffset, Vector3 kickback, int gunGraphicIndex, Vector3 gunOffset, float gunScale,
            BulletDefinition bulletDef, int clipSize, int ammoCount, int clipReload)
        {

            WaitTime = waitTime;
            ManualFire = manual;
            Sfx = sfx;
            RandomizePitch = randomizePitch;
            ShotAngle = shotangle;
            ShotSpeed = shotspeed;
            SpreadDistance = bulletspreaddistance;
            NumBulletsPerShot = numbullets;
            BulletSpreadScaling = bulletspreadscaling;
            RandomizeSpread = randomizespread;
            ShotOffset = shotoffset;
            KickBack = kickback;
            GunGraphicIndex = gunGraphicIndex;
            GunGraphicOffset = gunOffset;
            GunScale = gunScale;
            BulletDefinition = bulletDef;
            // Burst fields are not constructor arguments; one bullet with zero delay stays in
            // effect until a caller sets them.
            NumBurstBullets = 1;
            BurstBulletDelays = 0;
            ClipSize = clipSize;
            StartAmmo = ammoCount;
            ClipReloadTime = clipReload;
        }

    }
}
