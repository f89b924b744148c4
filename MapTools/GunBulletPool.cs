/*
 * Recycles bullet and gun objects so firing does not allocate a new object each time. Init fills
 * the free lists up to 2000 bullets and 1000 guns and empties the live-bullet list. SpawnBullet
 * pops a free bullet, initialises it and adds it to the live list that Update and Draw walk each
 * frame. Update first runs every live bullet, then sends any bullet flagged Destroy back to the
 * free list. Guns are tracked only while free, and callers hand them back with ReturnToPool. Init
 * must run before any spawn, because the lists are null until then.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace MapTools
{
    static class GunBulletPool
    {
        static List<GenericBullet> m_pool;
        static List<GenericBulletGun> m_poolGuns;
        static List<GenericBullet> m_usedbullets;

        public static void Init()
        {
            if (m_pool == null)
            {
                m_pool = new List<GenericBullet>();
                m_poolGuns = new List<GenericBulletGun>();
                m_usedbullets = new List<GenericBullet>(1000);
            }

            // The loop tops up from the current count, so a second Init adds only what is missing
            // instead of doubling the pool.
            for (int i = m_pool.Count; i < 2000; i++)
            {
                m_pool.Add(new GenericBullet());
            }

            for (int i = m_poolGuns.Count; i < 1000; i++)
            {
                m_poolGuns.Add(new GenericBulletGun());
            }

            m_usedbullets.Clear();
        }

        public static GenericBullet SpawnBullet(BulletDefinition def, Vector3 pos,
                                                Vector3 vel, Screens.NetworkablePlayer p)
        {
            // An empty pool grows by one instead of failing, so 2000 is a starting size, not a
            // cap.
            if (m_pool.Count == 0)
            {
                m_pool.Add(new GenericBullet());
            }

            // Taking the last element keeps RemoveAt cheap, because no elements have to shift.
            GenericBullet bullet = m_pool.Last();
            m_pool.RemoveAt(m_pool.Count - 1);

            bullet.Init(def, pos, vel, p);

            m_usedbullets.Add(bullet);

            return bullet;
        }

        public static GenericBulletGun SpawnGun(GunDefinition def)
        {
            if (m_poolGuns.Count == 0)
            {
                m_poolGuns.Add(new GenericBulletGun());
            }

            GenericBulletGun g = m_poolGuns.Last();
            m_poolGuns.RemoveAt(m_poolGuns.Count - 1);

            g.Init(def);

            return g;
        }

        public static void ReturnToPool(GenericBullet bullet)
        {
            m_pool.Add(bullet);
            m_usedbullets.Remove(bullet);
        }

        public static void ReturnToPool(GenericBulletGun g)
        {
            m_poolGuns.Add(g);
        }



        public static void Update(TimeTracker gametime, Renderer3D.ChunkedShapeHoldingBigBox worldGeom, List<Screens.NetworkablePlayer> players)
        {

            for (int i = 0; i < m_usedbullets.Count; i++)
            {
                m_usedbullets[i].Update(gametime, worldGeom, players);
            }


            // This loop runs backwards because ReturnToPool removes entries from m_usedbullets,
            // and a forward loop would skip the entry after each removal.
            for (int i = m_usedbullets.Count - 1; i >= 0; i--)
            {
                if (m_usedbullets[i].Destroy)
                {
                    // The flag is cleared before pooling so a reused bullet does not come back
                    // already marked destroyed.
                    m_usedbullets[i].Destroy = false;
                    ReturnToPool(m_usedbullets[i]);
                }
            }
        }

        public static void Draw(TimeTracker gametime, Matrix view, Matrix projection, Vector3 camPos)
        {
            for (int i = 0; i < m_usedbullets.Count; i++)
            {
                m_usedbullets[i].Draw(gametime, view, projection, camPos);
            }
        }
    }
}
