/*
 * Base class for moving objects held as an axis-aligned box. Position is the box centre, and
 * writing it shifts both corners, while Size resizes the box about that centre. Update clamps the
 * velocity to terminal speed, ages the on-ground flag, and moves the box by velocity times the
 * frame's fraction of a second. Init resets every field and is also called from the constructor,
 * so pooled subclasses can call it again to restart.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer3D;

namespace MapTools
{
    public abstract class LevelObject
    {
        const int MAX_ITER = 8;


        protected BoundingBox m_shape;
        protected Vector3 m_vVelocity;
        protected bool m_bOnGround;
        protected bool m_bIsSolid;
        protected bool m_bPushable;
        protected bool m_bActive;
        protected bool m_bDestroy;
        int m_iGroundWait;
        int m_collisionGroup;

        public LevelObject(float width, float height, float depth, bool pushable, bool solid, int collisionGroup)
        {
            Init(width, height, depth, pushable, solid, collisionGroup);
        }

        public virtual void Init(float width, float height, float depth, bool pushable, bool solid, int collisionGroup)
        {
            // The box starts with its minimum at the origin, so callers set Position after Init.
            m_shape = new BoundingBox(new Vector3(0), new Vector3(width, height, depth));
            m_collisionGroup = collisionGroup;
            m_vVelocity = new Vector3();
            m_bOnGround = false;
            m_bPushable = pushable;
            m_bIsSolid = solid;
            m_bActive = true;
            m_bDestroy = false;
            m_iGroundWait = 0;
        }

        public int CollisionGroup
        {
            get { return m_collisionGroup; }
        }

        public bool Destroy
        {
            get { return m_bDestroy; }
            set { m_bDestroy = value; }
        }

        public bool Active
        {
            get { return m_bActive; }
            set { m_bActive = value; }
        }
        public bool Pushable
        {
            get { return m_bPushable; }
            set { m_bPushable = value; }
        }

        public bool Solid
        {
            get { return m_bIsSolid; }
        }

        public Vector3 Position
        {
            get { return (m_shape.Min + m_shape.Max) / 2; }
            set
            {
                // Moves by the difference from the current centre, which keeps the size unchanged.
                Vector3 move = value - this.Position;
                m_shape.Min += move;
                m_shape.Max += move;
            }
        }

        public Vector3 Size
        {
            get { return new Vector3(m_shape.Max.X - m_shape.Min.X, m_shape.Max.Y - m_shape.Min.Y, m_shape.Max.Z - m_shape.Min.Z); }
            set
            {
                Vector3 max = this.Position + value / 2;
                Vector3 min = this.Position - value / 2;
                m_shape.Min = min;
                m_shape.Max = max;
            }
        }

        public Vector3 Velocity
        {
            set { m_vVelocity = value; }
            get { return m_vVelocity; }
        }

        public virtual void Update(TimeTracker gameTime)
        {
            // A speed above terminal velocity is scaled down to exactly that speed, keeping the
            // direction.
            if (m_vVelocity.Length() > Constants.TERMINAL_VELOCITY)
            {
                m_vVelocity.Normalize();
                m_vVelocity *= Constants.TERMINAL_VELOCITY;
            }
            // OnGround survives one Update after being set and is cleared on the next unless
            // something sets it again. The first call adds the elapsed time to the wait, and the
            // second sees it positive and clears both. If ElapsedMilli is 0, the wait stays 0 and
            // the flag lasts longer.
            if (m_bOnGround)
            {
                if (m_iGroundWait > 0)
                {
                    m_bOnGround = false;
                    m_iGroundWait = 0;
                }
                else
                {
                    m_iGroundWait += gameTime.ElapsedMilli;
                }
            }
            // Time-based step: in a 1/60 s frame, a velocity of (0,0,60) moves the box by 1 unit.
            Position += gameTime.FractionOfSecond * m_vVelocity;
        }

        public BoundingBox Shape
        {
            get { return m_shape; }
        }

        public bool OnGround
        {
            set { m_bOnGround = value; }
            get { return m_bOnGround; }
        }

        public virtual void Draw(TimeTracker gameTime,Matrix view, Matrix projection, Vector3 camPos)
        {
        }

    }
}
