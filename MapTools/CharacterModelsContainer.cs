using System;
using System.Collections.Generic;
using System.Linq;
using Renderer3D;
using Microsoft.Xna.Framework;
using Primitives3D;
using Microsoft.Xna.Framework.Graphics;
using SceneComponents;
using Renderer;

namespace MapTools
{
    /// <summary>
    /// Contains models that are often reused such as enemies 
    /// and player models
    /// </summary>
    public static class CharacterModelsContainer
    {
        /// <summary>
        /// Outer index is the model, matching m_animComponents and m_animIndexes; inner index is
        /// the optimized frame.
        /// </summary>
        static List<List<ShapeInstanceHandler>> m_shapeInstanceHandlers;
        static List<AnimComponent> m_animComponents;
        static List<string> m_animIndexes;

        /// <summary>
        /// call once at startup before using static class
        /// </summary>
        public static void Init()
        {       
            m_shapeInstanceHandlers = new List<List<ShapeInstanceHandler>>();
            m_animComponents = new List<AnimComponent>();
            m_animIndexes = new List<string>();
            AddModel("Models/quickcube");
            AddModelFromImg("images/machinegun");
        }

        /// <summary>
        /// given a name, returns the index of a pre loaded object
        /// returns -1 not found
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int GetModelIndex(string name)
        {
            return m_animIndexes.IndexOf(name);
        }
        /// <summary>
        /// paramter is the name of file stored in the Models folder
        /// NAME SHOULD BE RELATIVE TO THE ROOT FOLDER- Example: "Models/quickcube"
        /// </summary>
        /// <param name="name"></param>
        public static void AddModel(string name)
        {
            System.IO.StreamReader reader = new System.IO.StreamReader(name);
              System.IO.BinaryReader br = new System.IO.BinaryReader(reader.BaseStream);
            AnimComponent animComp = new AnimComponent(br,false, false);
            animComp.OptimizeFrames(true, 1f);
            br.Close();

            m_shapeInstanceHandlers.Add(new List<ShapeInstanceHandler>());
            for (int i = 0; i < animComp.OptimizedFrames.Count; i++)
            {
                m_shapeInstanceHandlers.Last().Add(new ShapeInstanceHandler(0, animComp.OptimizedFrames[i]));
            }
            m_animComponents.Add(animComp);
 
            m_animIndexes.Add(name);
        }

        public static void AddModelFromImg(string name, int framex, int framey, int numX, int numY)
        {
            Texture2D img = TextureContainer.GetTexture(name);
            AnimComponent animComp = new AnimComponent(img, framex, framey, numX, numY, false);
            animComp.OptimizeFrames(true, 1f);            

            m_shapeInstanceHandlers.Add(new List<ShapeInstanceHandler>());
            for (int i = 0; i < animComp.OptimizedFrames.Count; i++)
            {
                m_shapeInstanceHandlers.Last().Add(new ShapeInstanceHandler(0, animComp.OptimizedFrames[i]));
            }
            m_animComponents.Add(animComp);
            m_animIndexes.Add(name);
        }

        public static void AddModelFromImg(string name)
        {
            Texture2D img = TextureContainer.GetTexture(name);
            // Treats the whole texture as a single frame, i.e. a 1x1 grid.
            AddModelFromImg(name, img.Width, img.Height, 1, 1);
        }


        public static AnimComponent GetAnimComponent(int modelIndex)
        {
            return m_animComponents[modelIndex];
        }

        /// <summary>
        /// Only queues an instance. The colour c is not used, and the queue is emptied in Draw.
        /// </summary>
        public static void AddDraw(int modelIndex, int innerDrawIndex, Matrix transform, Color c)
        {
            m_shapeInstanceHandlers[modelIndex][innerDrawIndex].AddRegisteredShape(transform);
        }


        public static void Draw(Matrix view, Matrix projection, Vector3 camPos)
        {
            //for each type/group of initial models.
            for (int i = 0; i < m_shapeInstanceHandlers.Count; i++)
            {
                //for each type/group of optimized models
                for (int j = 0; j < m_shapeInstanceHandlers[i].Count; j++)
                {
                    m_shapeInstanceHandlers[i][j].Draw(view, projection, camPos);                     
                    // Cleared after drawing so instances must be queued again every frame.
                    m_shapeInstanceHandlers[i][j].ClearList();
                }
            }
        }
    }
}
