/*
 * Drives a physics-backed player object whose visible form is an animated avatar. Each Update
 * applies gravity, lets the base LevelObject move the body, then advances the avatar animation. It
 * copies the resulting pose, overrides a few joints, and places the avatar on the player's
 * position. Velocity picks between a run loop and an idle loop, and Draw renders the avatar with
 * the owning screen's camera only when DrawSelf is set.
 */
namespace Screens
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using CustomAvatarAnimation;
    using MapTools;
    using Renderer;
    using Primitives3D;
    using System;
    using System.Collections.Generic;
    
    public class Player : LevelObject
    {
        CubePrimitive m_playerRep;
        QuickEditor m_screen;
        bool m_bIsLocal;
        AnimatedAvatarHandler m_avatar;
        Color m_color;

        public Vector3 LookDir;

        List<Matrix> poseList = new List<Matrix>();

        public Player(QuickEditor screen, bool isLocal)
            : base(0.9f, 1.8f, 0.9f, true, true, (int)OBJECT_GROUPS.PLAYER)
        {
            m_bIsLocal = true;

            m_screen = screen;
            Position = new Vector3(40, 20, 40);
            m_playerRep = new CubePrimitive(SceneRenderer.GetGraphicsDevice(), 63);
            m_color = new Color(1, 1, 1);

            m_avatar = new AnimatedAvatarHandler();
            m_avatar.LoadContent(m_screen.Game.Content);
            m_avatar.LoadAvatar();
        }

        public void Jump()
        {
            // Replaces only the vertical speed with 5 and keeps horizontal motion.
            Velocity = new Vector3(Velocity.X, 5, Velocity.Z);
        }

        public bool DrawSelf { get; set; }
        public void Damage(float f, Player shooter)
        {
            m_color = Color.Red;
        }
        public bool HasAdvancedProperties { get; set; }
        public bool InPilotMode { get; set; }
        public void Draw(TimeTracker gameTime)
        {
            if (DrawSelf)
            {
                // View and projection are copied from the screen's camera on each draw, so the
                // avatar follows camera changes.
                m_avatar.View = m_screen.Camera.ViewMatrix;
                m_avatar.Projection = m_screen.Camera.ProjectionMatrix;
                m_avatar.Draw();
            }
        }
        public override void Update(TimeTracker gameTime)
        {
            // Gravity is applied before base.Update so this frame's movement already includes it;
            // with FractionOfSecond 0.016 the vertical speed drops by 0.16.
            Velocity -= new Vector3(0, gameTime.FractionOfSecond * 10, 0);
            base.Update(gameTime);

            m_avatar.Update ( gameTime.GameTime.ElapsedGameTime );

            poseList.Clear ();
            var currentPose = m_avatar.Pose;

            for (int i = 0; i < currentPose.Count; i++)
            {
                poseList.Add(currentPose[i]);
            }

            // These overrides require the avatar pose to hold at least 34 joints, or the index
            // throws.
            poseList[20] = Matrix.CreateRotationY(-(float)Math.PI * 0.5f + 0.3f);
            poseList[25] = Matrix.Identity;
            poseList[33] = Matrix.CreateRotationZ((float)Math.PI * 0.5f);

            m_avatar.SetPose ( poseList );
            // Scales by 3 and by the box size, moves to Position, then lowers by half the height,
            // 0.9 for the default 1.8.
            m_avatar.World = Matrix.CreateScale(3.0f) * Matrix.CreateScale(Size) * Matrix.CreateTranslation(Position) * Matrix.CreateTranslation(new Vector3(0, -this.Size.Y / 2, 0));
            
            m_avatar.UpdateJointPositions();
            
            // The check uses full speed including vertical motion, so falling faster than 1 also
            // plays the run loop; each animation starts only when it is not already playing, so
            // its cycle is not restarted every frame.
            if (Velocity.Length() > 1)
            {
                // Play a walk cycle...
                if (m_avatar.AnimType != AnimationType.RBRun_Loop)
                    m_avatar.PlayAnimation(AnimationType.RBRun_Loop);
            }
            else
            {
                // Play idle cycle
                if (m_avatar.AnimType != AnimationType.Stand_Idle)
                    m_avatar.PlayAnimation(AnimationType.Stand_Idle);
            }
        }
    }
}
