/*
 * Simulates one pooled projectile. Init copies a BulletDefinition into the object and resets its
 * state, Update moves it each frame and tests the segment it just swept for hits, and DestroySelf
 * ends it. Update applies gravity to the stored velocity, lets LevelObject.Update move the box,
 * charges the distance travelled against the range budget, then calls ShootCheck with the frame's
 * start point and displacement. ShootCheck uses GetTarget to pick an aim point, casts a normalized
 * ray against player boxes and the block world, and then either clears a block or damages a player
 * through the owning player before destroying the bullet. Running out of time or distance also
 * ends it, and Draw advances its animation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SceneComponents;
using Primitives3D;
using Renderer3D;

using Microsoft.Xna.Framework.Graphics;

namespace MapTools
{
    public class GenericBullet : LevelObject
    {
        /// <summary>
        /// Range budget in world units. Each Update reduces it by the distance moved, and going
        /// below zero destroys the bullet.
        /// </summary>
        float m_fDistanceAvailable;

        /// <summary>
        /// Lifetime left in milliseconds, counted down by ElapsedMilli. The bullet dies once this
        /// is negative.
        /// </summary>
        int m_iExpireTimer;

        float m_fGravityEffected;
        float m_fBulletDamage;

        float m_shotSize;
        int m_modelIndex;

        List<LevelObject> m_hitObjects;

        bool m_bPiercesLand;
        bool m_bPiercesTargets;

        int m_iNumFrames;
        int m_iAnimTimer;
        int m_iAnimSpeed;
        bool m_bContinuousDamage;

        float m_lastUpdateTime;

        GenericBulletGun m_deathGun;

        Vector3 m_charScale;

        /// <summary>
        /// Model height (anim YDim), used as the divisor that scales the model to the shot size.
        /// </summary>
        int m_iBulletBaseScale;

        float m_bouncePow;

        /// <summary>
        /// Velocity that gravity accumulates into. Update copies it over m_vVelocity each frame, so
        /// any change made through Velocity between frames is overwritten.
        /// </summary>
        Vector3 m_savedVel;

        /// <summary>
        /// Owning player that receives the block-clearing and damage calls. Init stores whatever
        /// the spawner passes, including null.
        /// </summary>
        Screens.NetworkablePlayer m_player;

        bool m_bDamagesGround;

        public GenericBullet()
            : base(1, 1, 1, false, true, 0)
        {
            m_hitObjects = new List<LevelObject>(10);
        }

        public void Init(BulletDefinition bulletDef, Vector3 pos, Vector3 vel, Screens.NetworkablePlayer owner)
        {
            // Rebuilds the base box as a cube of ShotSize with its minimum at the origin, so
            // Position has to be set afterwards. The pooled instance is reused, and every field is
            // reset here.
            base.Init(bulletDef.ShotSize, bulletDef.ShotSize, bulletDef.ShotSize, false, true, bulletDef.CollisionGroup);
            m_player = owner;
            m_hitObjects.Clear();
            m_modelIndex = bulletDef.BulletGraphicIndex;
            SceneComponents.AnimComponent anim = CharacterModelsContainer.GetAnimComponent(m_modelIndex);
            m_iNumFrames = anim.Frames.Count;
            m_iBulletBaseScale = anim.YDim;
            // One less than each model dimension. Draw translates by half of this to centre the
            // model on the bullet.
            m_charScale = new Vector3(anim.XDim - 1,anim.YDim - 1,anim.ZDim -1);
            m_iAnimTimer = 0;
            m_iAnimSpeed = bulletDef.BulletGraphicAnimSpeed;
            Position = pos + bulletDef.BulletOffset;
            m_vVelocity = vel;

            m_fDistanceAvailable = bulletDef.BulletMaxDistance;

            m_iExpireTimer = bulletDef.BulletExpireTime;

            m_fGravityEffected = bulletDef.GravityEffect;
            m_fBulletDamage = bulletDef.BulletDamage;

            m_shotSize = bulletDef.ShotSize;
            m_bPiercesLand = bulletDef.PiercesLand;
            m_bPiercesTargets = bulletDef.PiercesTargets;
            m_bContinuousDamage = bulletDef.ContinuousDamage;

            m_bDamagesGround = bulletDef.DamagesGround;

            if (bulletDef.DeathGun != null)
            {
                // A follow-up gun is taken from the pool now and is fired from the bullet's last
                // position when the bullet is destroyed.
                m_deathGun = GunBulletPool.SpawnGun(bulletDef.DeathGun);
            }
            else
            {
                m_deathGun = null;
            }

            m_bouncePow = bulletDef.BouncePow;
            // A negative BouncePow marks the bullet as not pushable.
            m_bPushable = m_bouncePow >= 0;

            // Gravity is integrated into this copy rather than into m_vVelocity.
            m_savedVel = vel;
            m_lastUpdateTime = 0;
        }

        public void DestroySelf()
        {
            // Update checks m_bDestroy after ShootCheck, so setting it here first stops a bullet
            // that was just hit from being destroyed a second time.
            m_bDestroy = true;
            m_bActive = false;
            if (m_deathGun != null)
            {
                    // The death gun fires from the current position along the normalized velocity
                    // with no fireer, so no kickback is applied and its bullets have no owner. The
                    // gun then goes back to the pool.
                    m_deathGun.Fire(Position, Vector3.Normalize(Velocity), null, null);
                    GunBulletPool.ReturnToPool(m_deathGun);
            }

        }

        public override void Draw(TimeTracker gameTime, Matrix view, Matrix projection, Vector3 camPos)
        {
            base.Draw(gameTime, view, projection, camPos);
            m_iAnimTimer += gameTime.ElapsedMilli;
            // The frame is elapsed animation time divided by the per-frame time, wrapped by the
            // frame count: with speed 100 and 4 frames, 650 ms gives 6 % 4 = frame 2. The matrix
            // centres the model, scales it so its YDim height becomes ShotSize, then places it at
            // the bullet's centre.
            CharacterModelsContainer.AddDraw(m_modelIndex, (m_iAnimTimer/m_iAnimSpeed)%m_iNumFrames,
                Matrix.CreateTranslation(-m_charScale / 2f) * Matrix.CreateScale(m_shotSize / m_iBulletBaseScale) * Matrix.CreateTranslation(Position),
                Color.White);
        }


        public void Update(TimeTracker gameTime, ChunkedShapeHoldingBigBox worldGeom,List<Screens.NetworkablePlayer> players)
        {
            m_lastUpdateTime = gameTime.FractionOfSecond;
            if (!m_bDestroy)
            {
                m_iExpireTimer -= gameTime.ElapsedMilli;
                
                Vector3 startPos = Position;
                
                if (m_fGravityEffected != 0)
                {
                    // Gravity is scaled by this bullet's GravityEffect. A value of 0 skips the
                    // step and keeps the path straight.
                    m_savedVel.Y -= m_fGravityEffected * Constants.GRAVITY * gameTime.FractionOfSecond;
                }
                m_vVelocity = m_savedVel;
                // Base Update clamps the speed to terminal velocity and moves the box by
                // FractionOfSecond times velocity.
                base.Update(gameTime);


                // Uses the actual displacement, so range is charged for the clamped speed, not the
                // requested one.
                m_fDistanceAvailable -= (startPos - Position).Length();



                // Passes this frame's displacement as the aim vector, so hits are only counted
                // along the segment just travelled.
                ShootCheck(startPos, Position - startPos, worldGeom, players);

                // A hit in ShootCheck may have destroyed it already.
                if (!m_bDestroy && (m_iExpireTimer < 0 || m_fDistanceAvailable < 0))
                {
                    DestroySelf();
                }
            }
        }

        /// <summary>
        /// Resolves at most one hit for the segment from startPos along aimDirection. A block
        /// nearer than the closest player box is cleared. Otherwise a player box within the
        /// segment's length takes m_fBulletDamage. Either hit destroys the bullet, and with neither
        /// the bullet flies on.
        /// </summary>
        public void ShootCheck(Vector3 startPos, Vector3 aimDirection, ChunkedShapeHoldingBigBox worldGeom, List<Screens.NetworkablePlayer> players)
        {         
            Vector3 targetClosest = GetTarget(startPos, aimDirection, worldGeom,players);

            Vector3 startTranslation = startPos;
            
            // The ray points at the spot GetTarget picked rather than straight along aimDirection.
            // It is normalized, so ray distances are in world units.
            Vector3 direction = targetClosest - startTranslation;
            direction.Normalize();

            Ray r = new Ray(startTranslation, direction);


            // The first box hit always counts; after that only a closer one replaces it.
            Vector3 playerHitPos = new Vector3(-1, -1, -1);
            Screens.NetworkablePlayer target = null;
            for (int i = 0; i < players.Count; i++)
            {
                BoundingBox box = new BoundingBox(players[i].Position - players[i].Size / 2, players[i].Position + players[i].Size / 2);
                
                float? dist = r.Intersects(box);
                if (dist.HasValue && dist.Value > 0 && (target == null || dist.Value < (playerHitPos - r.Position).Length()))
                {                    
                    target = players[i];
                    playerHitPos = r.Position + (dist.Value * r.Direction);
                }
            }


            // The block search is limited to this frame's travel distance. A negative X in the
            // result means no block was found.
            Vector3  worldResult = worldGeom.FindNearestBlock(startTranslation, direction, aimDirection.Length());
            if (worldResult.X >= 0)
            {
                if (target != null)
                {
                    // Squared distances order the same way as distances and avoid square roots. On
                    // a tie, the player branch is taken.
                    if ((playerHitPos - startTranslation).LengthSquared() > (worldResult - startTranslation).LengthSquared())
                    {
                        m_player.ClearBlock((int)worldResult.X, (int)worldResult.Y, (int)worldResult.Z);
                        DestroySelf();
                    }
                    else
                    {
                        // The player box must lie within this frame's travel, because the ray
                        // itself is unbounded.
                        if ((playerHitPos - startTranslation).Length() <= aimDirection.Length())
                        {
                            m_player.DamageEnemy(m_fBulletDamage, target);
                            DestroySelf();
                        }
                    }
                }
                else
                {
                    m_player.ClearBlock((int)worldResult.X, (int)worldResult.Y, (int)worldResult.Z);
                    DestroySelf();
                }
            }
            else
            {
                if (target != null)
                {
                    if ((playerHitPos - startTranslation).Length() <= aimDirection.Length())
                    {
                        m_player.DamageEnemy(m_fBulletDamage, target);
                        DestroySelf();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first thing the unnormalized ray from startPos along aimDirection meets.
        /// That is the nearer of the closest player box and the world point from FindCollidePoint,
        /// or, if neither is hit, a point 200 aim lengths ahead: an aim of (0,0,0.5) with no hits
        /// yields startPos + (0,0,100).
        /// </summary>
        public Vector3 GetTarget(Vector3 startPos, Vector3 aimDirection, ChunkedShapeHoldingBigBox worldGeom, List<Screens.NetworkablePlayer> players)
        {
            Ray r = new Ray(startPos, aimDirection);
            Vector3 playerHitPos = new Vector3(-1, -1, -1);
            Screens.NetworkablePlayer target = null;
            for (int i = 0; i < players.Count; i++)
            {
                BoundingBox box = new BoundingBox(players[i].Position - players[i].Size / 2, players[i].Position + players[i].Size / 2);
                float? dist = r.Intersects(box);
                if (dist.HasValue && dist.Value > 0 && (target == null || dist.Value < (playerHitPos - r.Position).Length()))
                {
                    target = players[i];
                    playerHitPos = r.Position + (dist.Value * r.Direction);
                }
            }


            Vector3 result = worldGeom.FindCollidePoint(startPos, aimDirection, 1000);
            // As in ShootCheck, a negative X marks that nothing in the world was hit.
            if (result.X >= 0)
            {
                if (target != null)
                {
                    if ((playerHitPos - startPos).LengthSquared() > (result - startPos).LengthSquared())
                    {
                        return result;
                    }
                    else
                    {
                        return playerHitPos;
                    }
                }
                else
                {
                    return result;
                }
            }
            else
            {
                if (target != null)
                {
                    return playerHitPos;
                }
            }
            return startPos + aimDirection * 200;
        }


    }
}
