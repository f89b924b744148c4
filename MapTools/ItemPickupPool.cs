/*
 * Keeps a pool of reusable ItemPickup objects plus a list of those currently in the world. Init
 * must run first to create both lists and fill the pool to 2000. Spawn moves an item from the pool
 * into the live list, and Update moves, collects or discards live items each frame. ReturnToPool
 * and RemoveIndex send items back to the pool, and Draw renders only live items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MapTools
{
    static class ItemPickupPool
    {
        static List<Screens.ItemPickup> m_pool;
        static List<Screens.ItemPickup> m_usedItems;
        /// <summary>
        /// Can be called again: the lists are created only once, the pool is topped back up to
        /// 2000, and the live list is cleared without returning its items to the pool.
        /// </summary>
        public static void Init()
        {
            if (m_pool == null)
            {
                m_pool = new List<Screens.ItemPickup>();
                m_usedItems = new List<Screens.ItemPickup>(1000);
            }
            for (int i = m_pool.Count; i < 2000; i++)
            {
                m_pool.Add(new Screens.ItemPickup());
            }
            m_usedItems.Clear();
        }

        /// <summary>
        /// Takes the last pooled item so removal shifts nothing, and creates a new item when the
        /// pool is empty, so the pool grows on demand. The pickup starts with an upward speed of 3
        /// and a random push between -1 and 1 on X and Z.
        /// </summary>
        public static Screens.ItemPickup Spawn(Vector3 loc, byte type, short indexNum)
        {
            if (m_pool.Count == 0)
            {
                m_pool.Add(new Screens.ItemPickup());
            }
            Screens.ItemPickup pickup = m_pool.Last();
            m_pool.RemoveAt(m_pool.Count - 1);
            pickup.Position = loc;
            pickup.Velocity = new Vector3(RandomGen.GetRand(-1.0f, 1.0f), 3.0f, RandomGen.GetRand(-1.0f, 1.0f));

            pickup.ReInit(type, indexNum);
            m_usedItems.Add(pickup);

            return pickup;
        }

        public static void ReturnToPool(Screens.ItemPickup pickup)
        {
            m_pool.Add(pickup);
            m_usedItems.Remove(pickup);
        }

        /// <summary>
        /// At most one pickup is collected per call: once an item within one unit of the player
        /// (squared distance under 1) is collected, later items skip the distance test. Items that
        /// fall below Y = -30 are discarded, and the rest are passed to the screen's
        /// ResolvePlayerLocation.
        /// </summary>
        public static void Update(TimeTracker gameTime, Screens.NetworkablePlayer p,Screens.QuickEditor scr)
        {
            bool isFirst = true;
            for (int i = 0; i < m_usedItems.Count; i++)
            {
                m_usedItems[i].Update(gameTime);
                if (isFirst)
                {
                    if ((p.Position - m_usedItems[i].Position).LengthSquared() < 1.0f )
                    {
                        p.AddBlockAmmo(m_usedItems[i].Type, m_usedItems[i].Index);
                        m_usedItems[i].Destroy = true;
                        isFirst = false;
                        continue;
                    }
                }
                if (m_usedItems[i].Position.Y < -30)
                {
                    m_usedItems[i].Destroy = true;
                    continue;
                }

                scr.ResolvePlayerLocation(m_usedItems[i]);
            }
            // Returns happen in a second, backward loop because ReturnToPool removes the item from
            // m_usedItems; walking from the end keeps the remaining indices valid.
            for (int i = m_usedItems.Count - 1; i >= 0; i--)
            {
                if (m_usedItems[i].Destroy)
                {
                    // Destroy is reset so the item starts clean when Spawn hands it out again.
                    m_usedItems[i].Destroy = false;
                    ReturnToPool(m_usedItems[i]);
                }
            }
        }

        /// <summary>
        /// Returns every live pickup whose Index matches, not just the first one.
        /// </summary>
        public static void RemoveIndex(short index)
        {
            for (int i = m_usedItems.Count - 1; i >= 0; i--)
            {
                if (m_usedItems[i].Index == index)
                {
                    m_usedItems[i].Destroy = false;
                    ReturnToPool(m_usedItems[i]);
                }
            }
        }

        public static void Draw(TimeTracker gameTime, Camera cam)
        {
            for (int i = 0; i < m_usedItems.Count; i++)
            {
                m_usedItems[i].Draw(gameTime);
            }
            Screens.ItemPickup.FullDraw(cam);
        }
    }
}
