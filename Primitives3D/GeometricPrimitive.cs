/*
 * Stores a mesh as triangles in growable CPU arrays, uploads them to GPU vertex and index buffers,
 * and draws them with a given effect, with the shared BasicEffect, or as hardware instances with
 * the shared custom effect. Vertices go into one of two arrays, depending on which AddVertex
 * overload is used. Upload and drawing read the first array whenever it holds any vertex, and
 * otherwise the second. A subclass adds vertices and indices, then calls InitializePrimitive
 * before any Draw. InitEffect must run before the static lighting and style properties are set or
 * anything is drawn, because all of them write into the static effects it creates.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    public abstract class GeometricPrimitive : IDisposable
    {

        // Every primitive is built out of triangles, which are stored
        // as two parallel arrays, one holding the vertices, and
        // the other holding the vertex indices.

        private int verticesCount = 0;
        /// <summary>
        /// Each count is the number of filled slots in its array. The arrays start at 10 and 64
        /// entries and grow by 300 when full, so their capacity is usually larger than the count.
        /// </summary>
        private int vertices2Count = 0;
        VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[10];
        VertexPositionNormalTexture[] vertices2 = new VertexPositionNormalTexture[64];
        /// <summary>
        /// Starts at 64 entries and grows by 1000; only the first indicesCount entries are
        /// uploaded.
        /// </summary>
        int[] indices = new int[64];
        int indicesCount = 0;

        // The vertex and index buffers are used for rendering the primitive.
        VertexBuffer vertexBuffer;
        /// <summary>
        /// Both buffers are kept between rebuilds and replaced only when a rebuild needs more room
        /// than they hold.
        /// </summary>
        IndexBuffer indexBuffer;
        /// <summary>
        /// Both effects are static and shared by every primitive, so disposing a primitive leaves
        /// them alone; InitEffect disposes the BasicEffect it replaces.
        /// </summary>
        static BasicEffect m_myEffect;
        /// <summary>
        /// The effect handed to InitEffect, whose named parameters the setters and the instanced
        /// Draw write to.
        /// </summary>
        static Effect m_myEffect2;
        /// <summary>
        /// Handle to the "color" member of the custom effect's "light" structure, captured in
        /// InitEffect so LightColor can set it without looking it up again.
        /// </summary>
        static EffectParameter m_myLightColor;
        static Color m_ambientColor = Color.Gray;
        /// <summary>
        /// The BasicEffect takes the colour as a Vector3 without alpha, while the custom effect
        /// gets all four channels. An unchanged value skips both writes.
        /// </summary>
        public static Color AmbientColor { 
            get {
                return m_ambientColor;
            }
            set
            {
                if (value != m_ambientColor)
                {
                    m_ambientColor = value;
                    m_myEffect.AmbientLightColor = m_ambientColor.ToVector3();
                    m_myEffect2.Parameters["AmbientLight"].SetValue(m_ambientColor.ToVector4());
                }
            }
        }
        /// <summary>
        /// Set by InitializePrimitive for the current mesh buffer; the instanced Draw puts it in
        /// stream 0.
        /// </summary>
        VertexBufferBinding vertexBufferBinding;
        VertexBufferBinding instanceBufferBinding;
        static Color m_LightColor = Color.Gray;
        /// <summary>
        /// Only the custom effect's light colour is set here, so BasicEffect lighting does not
        /// change.
        /// </summary>
        public static Color LightColor
        {
            get { return m_LightColor; }
            set
            {
                if (m_LightColor != value)
                {
                    m_LightColor = value;
                    m_myLightColor.SetValue(m_LightColor.ToVector4());
                }
            }
        }
        static int m_iRenderStyle = 0;
        /// <summary>
        /// Chooses the texture and normal map shared by every primitive. Styles 7 and 8 use normal
        /// map 7, styles 10 and 11 use normal map 0, and style 9 loads its own pair. Any other
        /// style uses the white texture with normal map style % 8; for example, 12 gives map 4. A
        /// negative style gives a negative remainder, which the list indexer rejects with an
        /// exception.
        /// </summary>
        public static int RenderStyle
        {
            get { return m_iRenderStyle; }
            set
            {
                int oldStyle = m_iRenderStyle;
                m_iRenderStyle = value;
                // Textures are looked up and pushed only when the style actually changes.
                if (m_iRenderStyle != oldStyle)
                {
                    if (m_iRenderStyle == 9)
                    {
                        m_tex = Renderer.TextureContainer.GetTexture("images/tiles");
                        m_normTex = Renderer.TextureContainer.GetTexture("images/tilesNorm");
                    }
                    else
                    {
                        if (m_iRenderStyle == 10)
                        {
                            m_tex = Renderer.TextureContainer.GetTexture("images/radialborder");
                            m_normTex = m_normTextures[0];
                        }
                        else
                        {
                            if (m_iRenderStyle == 11)
                            {
                                m_tex = Renderer.TextureContainer.GetTexture("images/radialborder2");
                                m_normTex = m_normTextures[0];
                            }
                            else
                            {
                                if (m_iRenderStyle == 8)
                                {
                                    m_tex = Renderer.TextureContainer.GetTexture("images/blackMiddle");
                                    m_normTex = m_normTextures[7];
                                }
                                else
                                {
                                    if (m_iRenderStyle == 7)
                                    {
                                        m_tex = Renderer.TextureContainer.GetTexture("images/darkMiddle");
                                        m_normTex = m_normTextures[7];
                                    }
                                    else
                                    {
                                        m_tex = Renderer.TextureContainer.GetTexture("images/whitesquare");
                                        m_normTex = m_normTextures[m_iRenderStyle % 8];
                                    }
                                }
                            }
                        }
                    }
                    
                    m_myEffect.Texture = m_tex;
                    m_myEffect2.Parameters["Texture"].SetValue(m_tex);
                    m_myEffect2.Parameters["NormMapTexture"].SetValue(m_normTex);
                    // The shader also receives the style number itself, not just the textures it
                    // selected.
                    m_myEffect2.Parameters["RenderStyle"].SetValue(RenderStyle);
                }
            }
        }
        /// <summary>
        /// Pushed to the custom effect as a float, since its parameter is set through the float
        /// overload.
        /// </summary>
        static int m_SpecularPow = 15;
        public static int SpecularPow {
            get
            {
                return m_SpecularPow;
            }
            set
            {
                if (m_SpecularPow != value)
                {
                    m_SpecularPow = value;
                    m_myEffect.SpecularPower = m_SpecularPow;
                    m_myEffect2.Parameters["SpecularPow"].SetValue((float)m_SpecularPow);
                }
            }
        }
        /// <summary>
        /// Stored in tenths: the default 10 gives a specular colour of (1,1,1) in the BasicEffect
        /// and an intensity of 1.0 in the custom effect.
        /// </summary>
        static int m_SpecularIntensity = 10;
        public static int SpecularIntensity
        {
            get
            {
                return m_SpecularIntensity;
            }
            set
            {
                if (m_SpecularIntensity != value)
                {
                    m_SpecularIntensity = value;
                    m_myEffect.SpecularColor = new Vector3(m_SpecularIntensity / 10f);
                    m_myEffect2.Parameters["SpecularIntensity"].SetValue(m_SpecularIntensity / 10f);
                }
            }
        }
        /// <summary>
        /// Stored in tenths: the default 6 becomes a diffuse colour of (0.6,0.6,0.6) and a diffuse
        /// light of 0.6.
        /// </summary>
        static int m_DiffusePower = 6;
        public static int DiffusePower
        {
            get
            {
                return m_DiffusePower;
            }
            set
            {
                if (m_DiffusePower != value)
                {
                    m_DiffusePower = value;
                    m_myEffect.DiffuseColor = new Vector3(m_DiffusePower / 10f);
                    m_myEffect2.Parameters["DiffuseLight"].SetValue(m_DiffusePower / 10f);
                }
            }
        }
        /// <summary>
        /// The texture pair currently bound to the effects; InitEffect and RenderStyle replace it.
        /// </summary>
        static Texture2D m_normTex;
        static Texture2D m_tex;

        /// <summary>
        /// Appends to the first array, growing it by 300 slots when full. Only position, normal and
        /// texture coordinate fit in the vertex format.
        /// </summary>
        protected void AddVertex(Vector3 position, Vector3 normal,Vector3 biNormal , Vector3 tangent , Vector2 textureCoord)
        {
            if (verticesCount >= vertices.Length)
            {
                VertexPositionNormalTexture[] newData = new VertexPositionNormalTexture[vertices.Length + 300];
                vertices.CopyTo(newData, 0);
                vertices = newData;
            }
            vertices[verticesCount] = new VertexPositionNormalTexture(position, normal, textureCoord);
            verticesCount++;
        }
        /// <summary>
        /// Appends to the second array. InitializePrimitive and Draw read this array only while the
        /// first one is empty.
        /// </summary>
        protected void AddVertex(Vector3 position, Vector3 normal, Vector3 biNormal, Vector3 tangent, Vector2 textureCoord, Color c)
        {
            if (vertices2Count >= vertices2.Length)
            {
                VertexPositionNormalTexture[] newData = new VertexPositionNormalTexture[vertices2.Length + 300];
                vertices2.CopyTo(newData, 0);
                vertices2 = newData;
            }
            vertices2[vertices2Count] = new VertexPositionNormalTexture(position, normal, textureCoord);
            vertices2Count++;
        }
        /// <summary>
        /// A single check covers all four slots, and growth by 300 always leaves room for them.
        /// Pair it with AddSquareIndexes, using the CurrentVertex value taken before this call as
        /// the start index.
        /// </summary>
        protected void AddSquareVertices(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector3 normal, Vector2 texCoord1,  Vector2 texCoord2, Vector2 texCoord3, Vector2 texCoord4, Color c)
        {
            if (vertices2Count + 4 > vertices2.Length)
            {
                VertexPositionNormalTexture[] newData = new VertexPositionNormalTexture[vertices2.Length + 300];
                vertices2.CopyTo(newData, 0);
                vertices2 = newData;
            }
            vertices2[vertices2Count] = new VertexPositionNormalTexture(p1, normal, texCoord1);
            vertices2[vertices2Count + 1] = new VertexPositionNormalTexture(p2, normal, texCoord2);
            vertices2[vertices2Count + 2] = new VertexPositionNormalTexture(p3, normal, texCoord3);
            vertices2[vertices2Count + 3] = new VertexPositionNormalTexture(p4, normal, texCoord4);
            vertices2Count += 4;
        }
        /// <summary>
        /// Preallocates the second array to an exact size, so a batch of known size does not grow
        /// it 300 slots at a time. It never shrinks the array, and the existing vertices and count
        /// are kept.
        /// </summary>
        public void ForceVertices2Container(int len)
        {
            if (len > vertices2.Length)
            {
                VertexPositionNormalTexture[] newData = new VertexPositionNormalTexture[len];
                vertices2.CopyTo(newData, 0);
                vertices2 = newData;
            }
        }
        /// <summary>
        /// Same as ForceVertices2Container for the index array, but it reallocates whenever len is
        /// at least the current length.
        /// </summary>
        public void ForceIndexesContainer(int len)
        {
            if (len >= indices.Length)
            {
                int[] newData = new int[len];
                indices.CopyTo(newData, 0);
                indices = newData;
            }
        }

        /// <summary>
        /// Resets only the count; the array keeps its capacity, and later adds overwrite the old
        /// entries.
        /// </summary>
        protected void ClearIndexes()
        {
            indicesCount = 0;
        }
        /// <summary>
        /// Both vertex counts reset together. GPU buffers keep their old contents until the next
        /// InitializePrimitive.
        /// </summary>
        protected void ClearVertexes()
        {
            verticesCount = 0;
            vertices2Count = 0;
        }
        /// <summary>
        /// When full, the array grows by 1000 entries rather than doubling.
        /// </summary>
        protected void AddIndex(int index)
        {
            if (index > int.MaxValue)
                throw new ArgumentOutOfRangeException("index");
            if (indicesCount >= indices.Length)
            {
                int[] newData = new int[indices.Length + 1000];
                indices.CopyTo(newData, 0);
                indices = newData;
            }
            indices[indicesCount] = index;
            indicesCount++;
        }

        /// <summary>
        /// Writes two triangles for a quad of four consecutive vertices. For startIndex 8 it writes
        /// 8,9,10 and 8,10,11, so both triangles share the diagonal from the first to the third
        /// vertex.
        /// </summary>
        protected void AddSquareIndexes(int startIndex)
        {
            if (indicesCount + 6 > indices.Length)
            {
                int[] newData = new int[indices.Length + 1000];
                indices.CopyTo(newData, 0);
                indices = newData;
            }
            indices[indicesCount] = startIndex;
            indices[indicesCount+1] = startIndex + 1;
            indices[indicesCount+2] = startIndex + 2;
            indices[indicesCount+3] = startIndex;
            indices[indicesCount+4] = startIndex + 2;
            indices[indicesCount+5] = startIndex + 3;
            indicesCount += 6;
        }
        /// <summary>
        /// The eight normal maps "images/aaa0" to "images/aaa7", in that order, filled by
        /// InitEffect and indexed by RenderStyle.
        /// </summary>
        static List<Texture2D> m_normTextures;
        /// <summary>
        /// The larger of the two vertex counts. With only one array in use, this is the index the
        /// next added vertex will receive, which is how SpherePrimitive finds its last vertices.
        /// </summary>
        protected int CurrentVertex
        {
            get { if (verticesCount > vertices2Count) return verticesCount; else return vertices2Count; }
        }

        /// <summary>
        /// Loads the textures first, replaces the BasicEffect on e's device, stores e, and then
        /// configures both effects. Calling it again rebuilds the normal-map list and the
        /// BasicEffect, but the other statics keep their values.
        /// </summary>
        public static void InitEffect(Effect e)
        {
            m_normTex = Renderer.TextureContainer.GetTexture("images/aaa" + (m_iRenderStyle % 8));
            m_tex = Renderer.TextureContainer.GetTexture("images/whitesquare");
            if (m_myEffect != null)
            {
                m_myEffect.Dispose();
            }
            m_myEffect = new BasicEffect(e.GraphicsDevice);
            m_myEffect.PreferPerPixelLighting = true;
            m_myEffect2 = e;
            m_normTextures = new List<Texture2D>();
            for(int i = 0; i < 8; i++)
            {
                m_normTextures.Add(Renderer.TextureContainer.GetTexture("images/aaa" +i));
            }
            m_myEffect.Texture = m_tex;
            m_myEffect.TextureEnabled = true;
            m_myEffect.FogColor = Color.SkyBlue.ToVector3();
            m_myEffect.FogEnabled = true;
            // BasicEffect fog is linear, so it starts at 70 units from the camera and reaches the
            // full sky-blue colour at 90.
            m_myEffect.FogStart = 70f;
            m_myEffect.FogEnd = 90f;

            // This switches on lighting and all three directional lights, which is why the
            // disabling and re-aiming below must come after it.
            m_myEffect.EnableDefaultLighting();

            m_myEffect2.Parameters["Texture"].SetValue(m_tex);
            m_myEffect2.Parameters["NormMapTexture"].SetValue(m_normTex);

            EffectParameter light = m_myEffect2.Parameters["light"];
            // This starting position lasts only until the first instanced Draw, which moves the
            // light to the camera.
            light.StructureMembers["position"].SetValue(new Vector4(0,30,100,0));
            light.StructureMembers["falloff"].SetValue(0.0f);
            light.StructureMembers["range"].SetValue(3000);

            m_myLightColor = light.StructureMembers["color"];

            m_myEffect.DirectionalLight1.Enabled = false;
            m_myEffect.DirectionalLight2.Enabled = false;
            // The vector (-0.4,-2,-1.5) has length about 2.53, so light 0 points along about
            // (-0.16,-0.79,-0.59), mostly downward.
            m_myEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(-0.4f, -2, -1.5f));

            // The colours' current values, since their setters skip a value equal to them.
            m_myEffect.AmbientLightColor = m_ambientColor.ToVector3();
            m_myEffect2.Parameters["AmbientLight"].SetValue(m_ambientColor.ToVector4());
            m_myLightColor.SetValue(m_LightColor.ToVector4());
        }
        /// <summary>
        /// Returns the BasicEffect only; the custom effect is not reachable through this method.
        /// </summary>
        public static Effect GetEffect()
        {
            return m_myEffect;
        }


        /// <summary>
        /// Uploads the first vertex array when it holds anything, and otherwise the second. A
        /// buffer is recreated only when it is smaller than the count. After a rebuild with fewer
        /// vertices, the larger buffer stays, and only its first count entries are rewritten. Draws
        /// pass that count, so the old tail is not read.
        /// </summary>
        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            if (verticesCount > 0)
            {
                if (vertexBuffer == null || vertexBuffer.VertexCount < verticesCount)
                {
                    if (vertexBuffer != null)
                        vertexBuffer.Dispose();

                    vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), verticesCount, BufferUsage.None);
                }

                vertexBuffer.SetData(vertices, 0, verticesCount);
                // Rebuilt every time, because the buffer it wraps may have just been replaced; the
                // instanced Draw uses it as stream 0.
                vertexBufferBinding = new VertexBufferBinding(vertexBuffer);
            }
            else
            {

                if (vertexBuffer == null || vertexBuffer.VertexCount < vertices2Count)
                {
                    if (vertexBuffer != null)
                        vertexBuffer.Dispose();

                    vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), vertices2Count, BufferUsage.None);
                }

                vertexBuffer.SetData(vertices2, 0, vertices2Count);
                vertexBufferBinding = new VertexBufferBinding(vertexBuffer);
            }
            // The index buffer holds 32-bit indices, which matches the int array it is filled
            // from.
            if (indexBuffer == null || indexBuffer.IndexCount < indicesCount)
            {
                if (indexBuffer != null)
                    indexBuffer.Dispose();

                indexBuffer = new IndexBuffer(graphicsDevice, typeof(int), indicesCount, BufferUsage.None);
            }

            indexBuffer.SetData(indices, 0, indicesCount);
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the GPU buffers are freed only through an explicit
        /// Dispose.
        /// </summary>
        ~GeometricPrimitive()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the per-object buffers are released here, and only when disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (vertexBuffer != null)
                    vertexBuffer.Dispose();

                if (indexBuffer != null)
                    indexBuffer.Dispose();

                if (instanceVertexBuffer != null)
                {
                    instanceVertexBuffer.Dispose();
                }
            }
        }


        /// <summary>
        /// Binds the mesh buffers and runs every pass of the effect's current technique. Each pass
        /// draws indicesCount / 3 triangles over the active vertex count. A sphere's 1584 indices,
        /// for example, give 528 triangles per pass.
        /// </summary>
        public void Draw(Effect effect)
        {
            GraphicsDevice graphicsDevice = effect.GraphicsDevice;
            graphicsDevice.SetVertexBuffer(vertexBuffer);
            graphicsDevice.Indices = indexBuffer;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                int primitiveCount = indicesCount / 3;
                if (verticesCount > 0)
                {
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                                         verticesCount, 0, primitiveCount);
                }
                else
                {
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                                         vertices2Count, 0, primitiveCount);
                }
            }
        }
        /// <summary>
        /// Per-instance layout of 64 bytes: the four rows of a Matrix, at offsets 0, 16, 32 and 48,
        /// each as a Vector4 with blend-weight usage 0 to 3. Because this matches a Matrix, the
        /// instance array can be uploaded directly.
        /// </summary>
        static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration
(
    new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
    new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
    new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
    new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3)
);
        DynamicVertexBuffer instanceVertexBuffer;
        VertexBufferBinding[] m_bindings;
        /// <summary>
        /// Draws numInstances copies, each placed by the matching matrix in instances, which must
        /// hold at least that many entries. Zero instances returns before any device state changes.
        /// </summary>
        public void Draw(Matrix[] instances, int numInstances, Matrix view, Matrix projection, Vector3 camPos)
        {
            if (numInstances == 0)
                return;
            Effect effect = m_myEffect2;
            GraphicsDevice device = effect.GraphicsDevice;

            // Unbinds every stream before SetData replaces the instance data, since XNA refuses
            // SetData on a vertex buffer still bound to the device.
            device.SetVertexBuffers(null);

            // The instance buffer only grows. The mesh binding is set on every draw, since a rebuild
            // may have replaced the mesh buffer.
            if (instanceVertexBuffer == null ||
                numInstances > instanceVertexBuffer.VertexCount)
            {
                if (instanceVertexBuffer != null)
                    instanceVertexBuffer.Dispose();

                instanceVertexBuffer = new DynamicVertexBuffer(device,
                                                               instanceVertexDeclaration,
                                                               numInstances,
                                                               BufferUsage.WriteOnly);

                // The frequency of 1 advances the instance stream once per instance, not once per
                // vertex.
                instanceBufferBinding = new VertexBufferBinding(instanceVertexBuffer, 0, 1);
                m_bindings = new VertexBufferBinding[2];
                m_bindings[1] = instanceBufferBinding;
            }
            m_bindings[0] = vertexBufferBinding;
            // The buffer is at least numInstances long here, because it is recreated whenever it
            // is smaller.
            instanceVertexBuffer.SetData(instances, 0, numInstances, SetDataOptions.None);

            device.SetVertexBuffers(m_bindings);
            device.Indices = indexBuffer;
            // World is set to identity because each copy's placement comes from its instance
            // matrix.
            effect.CurrentTechnique = effect.Techniques["HardwareInstancing"];
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            m_myEffect2.Parameters["cameraPosition"].SetValue(camPos);
            EffectParameter light = m_myEffect2.Parameters["light"];
            // Moves the shared light to the camera; the change persists for later draws with this
            // effect.
            light.StructureMembers["position"].SetValue(new Vector4(camPos.X, camPos.Y, camPos.Z, 0));
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Same triangle count as Draw(Effect), repeated once for each instance.
                int primitiveCount = indicesCount / 3;
                if (verticesCount > 0)
                {
                    device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, verticesCount, 0, primitiveCount, numInstances);
                }
                else
                {
                    device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices2Count, 0, primitiveCount, numInstances);
                }
            }
        }
        /// <summary>
        /// Draws one copy with the BasicEffect by way of Draw(Effect). The color, material and
        /// camPos arguments are not read here.
        /// </summary>
        public void Draw(Matrix world, Matrix view, Matrix projection, Color color, int material, Vector3 camPos, bool forceDepth)
        {
            m_myEffect.World = world;
            m_myEffect.View = view;
            m_myEffect.Projection = projection;
            GraphicsDevice graphicsDevice = m_myEffect.GraphicsDevice;
            if (forceDepth)
            {
                // With depth testing and writing both off, the primitive draws over whatever is
                // already on screen.
                graphicsDevice.DepthStencilState = DepthStencilState.None;
            }
            else
            {
                graphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            // The blend and depth states stay set on the device after the call.
            graphicsDevice.BlendState = BlendState.AlphaBlend;
            this.Draw(m_myEffect);
        }
        /// <summary>
        /// Same path as the overload above, without a color argument.
        /// </summary>
        public void Draw(Matrix world, Matrix view, Matrix projection, int material, Vector3 camPos, bool forceDepth)
        {
            m_myEffect.World = world;
            m_myEffect.View = view;
            m_myEffect.Projection = projection;
            GraphicsDevice graphicsDevice = m_myEffect.GraphicsDevice;
            if (forceDepth)
            {
                graphicsDevice.DepthStencilState = DepthStencilState.None;
            }
            else
            {
                graphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            graphicsDevice.BlendState = BlendState.AlphaBlend;
            this.Draw(m_myEffect);
        }

    }
}
