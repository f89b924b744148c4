using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace CustomAvatarAnimation
{
    public enum AnimationType
    {
        RBRun_Loop,
        Stand_Idle,
        DEATH,
        WALK,
        IDLE
    }

    /// <summary>
    /// One player's avatar: plays an animation, takes the caller's adjusted pose, works out where
    /// the bones are in the world and hands the pose to the avatar renderer. Poses are joint
    /// rotations relative to the renderer's bind pose (identity keeps a joint as bound). The
    /// animations are worked out from the clock: run and walk swing the limbs, the idles breathe,
    /// death falls backwards and stays down.
    /// </summary>
    public class AnimatedAvatarHandler
    {
        // Arms hang this far (radians) below the bind pose's T.
        const float ARM_DOWN = 1.35f;
        const float DEATH_SECONDS = 0.8f;

        Matrix[] m_animPose;
        Matrix[] m_pose;
        Matrix[] m_worldBones;
        ReadOnlyCollection<Matrix> m_animPoseView;
        TimeSpan m_time;

        public AnimatedAvatarHandler()
        {
            m_animPose = new Matrix[AvatarRenderer.BoneCount];
            m_pose = new Matrix[AvatarRenderer.BoneCount];
            m_worldBones = new Matrix[AvatarRenderer.BoneCount];
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                m_animPose[i] = Matrix.Identity;
                m_pose[i] = Matrix.Identity;
                m_worldBones[i] = Matrix.Identity;
            }
            m_animPoseView = new ReadOnlyCollection<Matrix>(m_animPose);

            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            AnimType = AnimationType.Stand_Idle;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public AnimationType AnimType { get; private set; }

        /// <summary>
        /// Null until an avatar is loaded.
        /// </summary>
        public AvatarDescription Description { get; private set; }
        public AvatarRenderer Renderer { get; private set; }

        /// <summary>
        /// The playing animation's pose at the last Update, before SetPose changes.
        /// </summary>
        public ReadOnlyCollection<Matrix> Pose
        {
            get { return m_animPoseView; }
        }

        /// <summary>
        /// The animations are computed, not read from files, so there is no content to load.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
        }

        /// <summary>
        /// A random avatar, for a player whose own is not wanted or not known yet.
        /// </summary>
        public void LoadAvatar()
        {
            Description = AvatarDescription.CreateRandom();
            Renderer = new AvatarRenderer(Description);
        }

        public void LoadAvatar(NetworkGamer gamer)
        {
            Description = AvatarDescription.EndGetFromGamer(AvatarDescription.BeginGetFromGamer(gamer, null, null));
            Renderer = new AvatarRenderer(Description);
        }

        /// <summary>
        /// Starts the animation from its beginning.
        /// </summary>
        public void PlayAnimation(AnimationType type)
        {
            AnimType = type;
            m_time = TimeSpan.Zero;
        }

        /// <summary>
        /// Advances the animation; the pose to draw becomes the animation's until SetPose.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            m_time += elapsed;
            Animate((float)m_time.TotalSeconds);
            Array.Copy(m_animPose, m_pose, m_pose.Length);
        }

        public void SetPose(IList<Matrix> pose)
        {
            for (int i = 0; i < m_pose.Length && i < pose.Count; i++)
            {
                m_pose[i] = pose[i];
            }
        }

        /// <summary>
        /// Works out every bone's world transform from the pose, the bind skeleton and World.
        /// </summary>
        public void UpdateJointPositions()
        {
            if (Renderer == null)
            {
                return;
            }

            for (int i = 0; i < m_pose.Length; i++)
            {
                int parent = Renderer.ParentBones[i];
                Matrix local = m_pose[i] * Renderer.BindPose[i];
                m_worldBones[i] = local * (parent < 0 ? World : m_worldBones[parent]);
            }
        }

        /// <summary>
        /// The bone's transform in world space as of the last UpdateJointPositions.
        /// </summary>
        public Matrix BonesWorldSpace(AvatarBone bone)
        {
            return m_worldBones[(int)bone];
        }

        public void Draw()
        {
            Renderer.World = World;
            Renderer.View = View;
            Renderer.Projection = Projection;
            Renderer.Draw(m_pose);
        }

        void Animate(float seconds)
        {
            for (int i = 0; i < m_animPose.Length; i++)
            {
                m_animPose[i] = Matrix.Identity;
            }

            switch (AnimType)
            {
                case AnimationType.RBRun_Loop:
                    Stride(seconds, 1.4f, 0.9f, 1.1f, 0.8f, 1.3f, 0.25f);
                    break;
                case AnimationType.WALK:
                    Stride(seconds, 0.9f, 0.45f, 0.5f, 0.35f, 0.3f, 0.05f);
                    break;
                case AnimationType.DEATH:
                    Fall(seconds);
                    break;
                default:
                    Breathe(seconds);
                    break;
            }
        }

        /// <summary>
        /// A looping gait: legs swing about the hips, each knee bending as its leg goes back, arms
        /// swing against the legs with bent elbows, the back leans forward. Angles in radians.
        /// </summary>
        void Stride(float seconds, float cyclesPerSecond, float legSwing, float kneeBend, float armSwing,
            float elbowBend, float lean)
        {
            float s = (float)Math.Sin(seconds * cyclesPerSecond * MathHelper.TwoPi);

            Set(AvatarBone.HipLeft, Matrix.CreateRotationX(-legSwing * s));
            Set(AvatarBone.HipRight, Matrix.CreateRotationX(legSwing * s));
            Set(AvatarBone.KneeLeft, Matrix.CreateRotationX(kneeBend * Math.Max(0, -s)));
            Set(AvatarBone.KneeRight, Matrix.CreateRotationX(kneeBend * Math.Max(0, s)));

            Set(AvatarBone.ShoulderLeft, Matrix.CreateRotationZ(-ARM_DOWN) * Matrix.CreateRotationX(armSwing * s));
            Set(AvatarBone.ShoulderRight, Matrix.CreateRotationZ(ARM_DOWN) * Matrix.CreateRotationX(-armSwing * s));
            Set(AvatarBone.ElbowLeft, Matrix.CreateRotationY(-elbowBend));
            Set(AvatarBone.ElbowRight, Matrix.CreateRotationY(elbowBend));

            Set(AvatarBone.BackUpper, Matrix.CreateRotationX(lean));
        }

        /// <summary>
        /// Standing: the chest and arms rise and fall every 3 s, the head turns slowly.
        /// </summary>
        void Breathe(float seconds)
        {
            float b = (float)Math.Sin(seconds * MathHelper.TwoPi / 3);

            Set(AvatarBone.BackUpper, Matrix.CreateRotationX(0.03f * b));
            Set(AvatarBone.ShoulderLeft, Matrix.CreateRotationZ(-ARM_DOWN + 0.03f * b));
            Set(AvatarBone.ShoulderRight, Matrix.CreateRotationZ(ARM_DOWN - 0.03f * b));
            Set(AvatarBone.Head, Matrix.CreateRotationY(0.15f * (float)Math.Sin(seconds * MathHelper.TwoPi / 7)));
        }

        /// <summary>
        /// Topples backwards about the feet, speeding up, with knees buckling and arms flung out;
        /// lies still once down.
        /// </summary>
        void Fall(float seconds)
        {
            float d = Math.Min(seconds / DEATH_SECONDS, 1);
            d *= d;

            Set(AvatarBone.Root, Matrix.CreateRotationX(-MathHelper.PiOver2 * d));
            Set(AvatarBone.HipLeft, Matrix.CreateRotationX(-0.3f * d));
            Set(AvatarBone.HipRight, Matrix.CreateRotationX(-0.3f * d));
            Set(AvatarBone.KneeLeft, Matrix.CreateRotationX(0.6f * d));
            Set(AvatarBone.KneeRight, Matrix.CreateRotationX(0.6f * d));
            Set(AvatarBone.ShoulderLeft, Matrix.CreateRotationZ(-ARM_DOWN * (1 - d)));
            Set(AvatarBone.ShoulderRight, Matrix.CreateRotationZ(ARM_DOWN * (1 - d)));
        }

        void Set(AvatarBone bone, Matrix rotation)
        {
            m_animPose[(int)bone] = rotation;
        }
    }
}
