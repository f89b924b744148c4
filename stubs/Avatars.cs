// Stands in for the Xbox avatar system (Microsoft.Xna.Framework.Avatar: AvatarDescription,
// AvatarRenderer, AvatarBone), a console renderer that is not rebuilt. The renderer draws nothing,
// as XNA's own did on Windows; it keeps a simple bind skeleton so bone positions can be worked out.
// Avatars come from no service: a gamer's avatar is derived from its gamertag, so every copy of
// the game sees the same one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The skeleton's joints. Numbers follow the joints the game poses: shoulders 20 and 22,
    /// elbows 25 and 28, right wrist 33, the gun held at SpecialRight 36.
    /// </summary>
    public enum AvatarBone
    {
        Root = 0,
        BackLower = 1,
        HipLeft = 2,
        HipRight = 3,
        BackUpper = 5,
        KneeLeft = 6,
        KneeRight = 7,
        AnkleLeft = 11,
        CollarLeft = 12,
        Neck = 13,
        AnkleRight = 15,
        CollarRight = 16,
        Head = 19,
        ShoulderLeft = 20,
        ShoulderRight = 22,
        ElbowLeft = 25,
        ElbowRight = 28,
        WristLeft = 31,
        WristRight = 33,
        SpecialLeft = 35,
        SpecialRight = 36,
    }

    public class AvatarDescription
    {
        static Random m_random = new Random();

        AvatarDescription(float height)
        {
            Height = height;
        }

        /// <summary>
        /// Height in metres, from the feet (the Root bone) to the top of the head.
        /// </summary>
        public float Height { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription(1.6f + (float)m_random.NextDouble() * 0.3f);
        }

        /// <summary>
        /// Answers at once: the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            int sum = 0;
            foreach (char c in gamer.Gamertag)
            {
                sum += c;
            }
            IAsyncResult result = new CompletedAsyncResult(new AvatarDescription(1.6f + (sum % 31) * 0.01f), state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedAsyncResult)result).Result;
        }
    }

    public class AvatarRenderer
    {
        public const int BoneCount = 37;

        ReadOnlyCollection<Matrix> m_bindPose;
        ReadOnlyCollection<int> m_parentBones;

        /// <summary>
        /// Builds a T-pose skeleton facing +Z, left arm along +X, sized to the description's
        /// height. Joints the game never names sit on the Root.
        /// </summary>
        public AvatarRenderer(AvatarDescription description)
        {
            Matrix[] bind = new Matrix[BoneCount];
            int[] parents = new int[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                bind[i] = Matrix.Identity;
                parents[i] = (int)AvatarBone.Root;
            }
            parents[(int)AvatarBone.Root] = -1;

            float s = description.Height / 1.8f;
            SetBone(bind, parents, AvatarBone.BackLower, AvatarBone.Root, 0, 0.95f, s);
            SetBone(bind, parents, AvatarBone.HipLeft, AvatarBone.Root, 0.1f, 0.9f, s);
            SetBone(bind, parents, AvatarBone.HipRight, AvatarBone.Root, -0.1f, 0.9f, s);
            SetBone(bind, parents, AvatarBone.BackUpper, AvatarBone.BackLower, 0, 0.3f, s);
            SetBone(bind, parents, AvatarBone.KneeLeft, AvatarBone.HipLeft, 0, -0.42f, s);
            SetBone(bind, parents, AvatarBone.KneeRight, AvatarBone.HipRight, 0, -0.42f, s);
            SetBone(bind, parents, AvatarBone.AnkleLeft, AvatarBone.KneeLeft, 0, -0.43f, s);
            SetBone(bind, parents, AvatarBone.AnkleRight, AvatarBone.KneeRight, 0, -0.43f, s);
            SetBone(bind, parents, AvatarBone.CollarLeft, AvatarBone.BackUpper, 0.05f, 0.25f, s);
            SetBone(bind, parents, AvatarBone.CollarRight, AvatarBone.BackUpper, -0.05f, 0.25f, s);
            SetBone(bind, parents, AvatarBone.Neck, AvatarBone.BackUpper, 0, 0.3f, s);
            SetBone(bind, parents, AvatarBone.Head, AvatarBone.Neck, 0, 0.1f, s);
            SetBone(bind, parents, AvatarBone.ShoulderLeft, AvatarBone.CollarLeft, 0.13f, 0, s);
            SetBone(bind, parents, AvatarBone.ShoulderRight, AvatarBone.CollarRight, -0.13f, 0, s);
            SetBone(bind, parents, AvatarBone.ElbowLeft, AvatarBone.ShoulderLeft, 0.27f, 0, s);
            SetBone(bind, parents, AvatarBone.ElbowRight, AvatarBone.ShoulderRight, -0.27f, 0, s);
            SetBone(bind, parents, AvatarBone.WristLeft, AvatarBone.ElbowLeft, 0.25f, 0, s);
            SetBone(bind, parents, AvatarBone.WristRight, AvatarBone.ElbowRight, -0.25f, 0, s);
            SetBone(bind, parents, AvatarBone.SpecialLeft, AvatarBone.WristLeft, 0.08f, -0.03f, s);
            SetBone(bind, parents, AvatarBone.SpecialRight, AvatarBone.WristRight, -0.08f, -0.03f, s);

            m_bindPose = new ReadOnlyCollection<Matrix>(bind);
            m_parentBones = new ReadOnlyCollection<int>(parents);
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        static void SetBone(Matrix[] bind, int[] parents, AvatarBone bone, AvatarBone parent, float x, float y, float scale)
        {
            bind[(int)bone] = Matrix.CreateTranslation(x * scale, y * scale, 0);
            parents[(int)bone] = (int)parent;
        }

        /// <summary>
        /// Each joint's place relative to its parent. Parents come before their children.
        /// </summary>
        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return m_bindPose; }
        }

        /// <summary>
        /// Each joint's parent index; -1 for the Root.
        /// </summary>
        public ReadOnlyCollection<int> ParentBones
        {
            get { return m_parentBones; }
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        /// <summary>
        /// Draws the avatar in the given pose (joint rotations relative to the bind pose). The
        /// console renderer has no counterpart here, so nothing is drawn.
        /// </summary>
        public void Draw(IList<Matrix> bones)
        {
        }
    }
}
