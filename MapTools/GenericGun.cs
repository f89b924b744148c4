/*
 * Guns turn a fire request into bullets. Gun holds the shared timing, sound, recoil, rumble and
 * model drawing. Fire is gated by a cooldown and resets m_iFireTimer, while Update has to run
 * every frame, both to advance that timer and to force the extra burst shots. ForceShot plays the
 * effects, applies kickback to the fireer and hands off to the abstract FireAction.
 * GenericBulletGun implements FireAction by spawning one or more pooled bullets from a
 * BulletDefinition, spreading their directions and speeds.
 */
using System;
using Microsoft.Xna.Framework;
using SceneComponents;
using Microsoft.Xna.Framework.Audio;
using Primitives3D;

namespace MapTools
{
    public abstract class Gun
    {
        bool m_bManualFire;
        int m_iWaitBetweenShots;
        /// <summary>
        /// Milliseconds since the last accepted Fire. Both the cooldown and the burst timing read
        /// it.
        /// </summary>
        int m_iFireTimer;
        Vector3 m_kickBack;
        SoundEffect m_sfx;
        bool m_bRandomizePitch;
        float m_vibration;
        int m_iGunImgIndex;
        Vector3 m_vgunOffset;
        float m_fGunScale;
        int m_iNumBurstBullets;
        int m_iBurstTime;

        public Gun()
        {

        }

        public void Init(int waitTime,
            bool manualFire,
            Vector3 kickBack,
            SoundEffect sfx,
            bool randPitch,
            int gunImg,
            Vector3 gunOffset,
            float gunScale,
            int numBurstBullets,
            int burstDelay)
        {
            m_bRandomizePitch = randPitch;
            m_sfx = sfx;
            m_iWaitBetweenShots = waitTime;
            // Starting the timer at the full wait, and past the burst shots, lets the first Fire
            // succeed at once and leaves burst shots already past.
            m_iFireTimer = Math.Max(m_iWaitBetweenShots, burstDelay * (numBurstBullets - 1));
            m_bManualFire = manualFire;
            m_kickBack = kickBack;
            // Rumble strength comes from the size of the recoil: a kickback of length 300 gives
            // 0.3.
            m_vibration = kickBack.Length() / 1000.0f;
            m_iGunImgIndex = gunImg;
            m_vgunOffset = gunOffset;
            m_fGunScale = gunScale;
            m_iNumBurstBullets = numBurstBullets;
            m_iBurstTime = burstDelay;
        }

        /// <summary>
        /// Fires follow-up burst shots: each time the timer crosses a multiple of m_iBurstTime
        /// while still under NumBurstBullets - 1 such steps, one extra shot is forced. With burst
        /// delay 100 and 3 burst bullets, shots occur as the timer passes 100 and 200.
        /// </summary>
        public void Update(TimeTracker gameTime, Vector3 firePosition, Vector3 dir, LevelObject fireer, LevelObject target)
        {
            int lastTimer = m_iFireTimer;
            m_iFireTimer += gameTime.ElapsedMilli;
            // At most one shot is forced per call, even if a long frame crosses several multiples.
            // With a single burst bullet the bound is 0, so no extra shots fire.
            if (lastTimer < m_iBurstTime * (m_iNumBurstBullets - 1) && lastTimer/m_iBurstTime != m_iFireTimer/m_iBurstTime)
            {
                ForceShot(firePosition, dir, fireer, target);
            }
        }

        public void ForceShot(Vector3 firePosition, Vector3 dir, LevelObject fireer, LevelObject target)
        {
            // A null sound skips audio. When pitch is randomized, it is drawn between -0.5 and
            // 0.5, at volume 0.6.
            if (m_sfx != null)
            {
                if (m_bRandomizePitch)
                {
                    SoundManager.AddSoundToPlay(m_sfx, 0.6f, RandomGen.GetRand(-0.5f, 0.5f));
                }
                else
                {
                    SoundManager.AddSoundToPlay(m_sfx, 0.6f);
                }
            }
            // A fixed light rumble is always set; a local player in the PLAYER collision group then
            // gets the recoil-scaled strength instead.
            ControlManager.SetVibration(ControlManager.ActiveMenuIndex, 0.5f);
            if (fireer != null)
            {
                // Recoil is added straight onto the fireer's velocity, so it stacks with whatever
                // velocity is already there.
                fireer.Velocity += m_kickBack;
            }
            if (fireer != null && fireer.CollisionGroup == (int)OBJECT_GROUPS.PLAYER)
            {
                ControlManager.SetVibration(ControlManager.ActiveMenuIndex, m_vibration);
            }
            FireAction(firePosition, dir, fireer, target);
        }

        public void Fire(Vector3 firePosition, Vector3 direction, LevelObject fireer, LevelObject target)
        {
            // Shots requested before the wait has passed are dropped, not queued. Resetting the
            // timer to 0 also restarts the burst sequence in Update.
            if (m_iFireTimer >= m_iWaitBetweenShots)
            {
                m_iFireTimer = 0;
                ForceShot(firePosition, direction, fireer, target);
                Screens.NetworkablePlayer player = fireer as Screens.NetworkablePlayer;
                if (player != null)
                {
                    player.AddEffect(0);
                }
            }
        }

        public void Draw(TimeTracker gameTime, Matrix rotation, LevelObject fireer)
        {
            // A negative graphic index means the gun has no model to draw.
            if (m_iGunImgIndex >= 0)
            {
                // Scales the model, then offsets it by the gun offset with X mapped to depth and
                // both values divided by 100. It rotates the result, then moves it beside the
                // fireer using the fireer's Y and X, also divided by 100, with X placed on the Z
                // axis.
                CharacterModelsContainer.AddDraw
                    (m_iGunImgIndex, 
                    0, 
                    Matrix.CreateScale(m_fGunScale) * 
                    Matrix.CreateTranslation(0f,m_vgunOffset.Y/100f, m_vgunOffset.X/100f) * 
                    rotation *
                    Matrix.CreateTranslation(-0.1f, fireer.Position.Y/100f,fireer.Position.X / 100f), 
                    Microsoft.Xna.Framework.Color.White);
            }

        }
        public bool ManualFire
        {
            get { return m_bManualFire; }
        }
        /// <summary>
        /// Implemented by subclasses to create the projectiles for one shot. It is called only
        /// through ForceShot, after the sound, rumble and recoil.
        /// </summary>
        protected abstract void FireAction(Vector3 firePosition, Vector3 dir, LevelObject fireer, LevelObject target);


    }

    public class GenericBulletGun : Gun
    {
        float m_fShotAngle;
        float m_fShotSpeed;
        float m_fSpreadDist;
        int m_iNumBulletsPerShot;
        float m_fSpreadModifier;
        bool m_bSpreadRandom;
        BulletDefinition m_bulletDefinition;
        Vector3 m_vShotOffset;


        public GenericBulletGun() { }


        public void Init(GunDefinition def)
        {
            m_bulletDefinition = def.BulletDefinition;
            Init(def.WaitTime,
                def.ManualFire,
                def.KickBack,
                def.Sfx,
                def.RandomizePitch,
                def.GunGraphicIndex,
                def.GunGraphicOffset,
                def.GunScale,
                def.NumBurstBullets,
                def.BurstBulletDelays);
            m_fShotAngle = def.ShotAngle;
            m_fShotSpeed = def.ShotSpeed;
            m_fSpreadDist = def.SpreadDistance;
            m_iNumBulletsPerShot = def.NumBulletsPerShot;
            m_fSpreadModifier = def.BulletSpreadScaling;
            m_bSpreadRandom = def.RandomizeSpread;
            m_vShotOffset = def.ShotOffset;
        }

        protected override void FireAction(Vector3 firePosition, Vector3 dir, LevelObject fireer, LevelObject target)
        {
            Vector3 startPos = firePosition + m_vShotOffset;
            for (int i = 0; i < m_iNumBulletsPerShot; i++)
            {
                Vector3 startVec = m_fShotSpeed * dir;
                // A negative shot speed makes the speed come from range instead: dir times 60
                // times BulletMaxDistance.
                if (m_fShotSpeed < 0)
                {
                    startVec = dir * m_bulletDefinition.BulletMaxDistance * 60f;
                }
                float angle = m_fShotAngle;
                if (m_fSpreadModifier < 1)
                {
                    // A scaling below 1 gives each bullet a random speed factor between that value
                    // and 1, so the pellets of one shot travel at different speeds.
                    startVec *= RandomGen.GetRand(m_fSpreadModifier, 1);
                }

                if (m_bSpreadRandom)
                {
                    // Random spread picks an offset anywhere within plus or minus half the spread
                    // width.
                    angle += RandomGen.GetRand(-m_fSpreadDist / 2, m_fSpreadDist / 2);
                }
                else
                {
                    if (m_iNumBulletsPerShot > 1)
                    {
                        // Fixed spread spaces the bullets evenly across the width: spread 0.4 with
                        // 3 bullets and base angle 0 gives -0.2, 0 and 0.2. A single bullet keeps
                        // the base angle.
                        angle = angle - m_fSpreadDist / 2 + (m_fSpreadDist * ((float)i / (m_iNumBulletsPerShot - 1)));
                    }
                }

                // Turning about Y tilts the velocity off dir by the angle. The random roll about
                // dir then swings that tilt to a random side, so shots spread around the aim
                // rather than in one plane.
                startVec = Vector3.Transform(startVec, Matrix.CreateRotationY(angle));
                startVec = Vector3.Transform(startVec, Matrix.CreateFromAxisAngle(dir, RandomGen.GetRand(0, (float)(Math.PI * 2))));

                // Only a NetworkablePlayer fireer becomes the bullet's owner. Any other fireer
                // spawns ownerless bullets.
                if (fireer is Screens.NetworkablePlayer)
                {
                    GunBulletPool.SpawnBullet(m_bulletDefinition, startPos, startVec, (Screens.NetworkablePlayer)fireer);
                }
                else
                {
                    GunBulletPool.SpawnBullet(m_bulletDefinition, startPos, startVec, null);
                }
            }
        }



    }
}
