using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SollaRio
{
    /// <summary>
    /// Holds the off-screen target that Update renders the cross-faded frames into.
    /// </summary>
    public class AnimatedTexture
    {
        private RenderTarget2D mRenderTarget;
        private GraphicsDevice mGraphicsDevice;
        private SpriteBatch spriteBatch;
        private BasicEffect mEffect;
        private List<Texture2D> mSourceTextures = new List<Texture2D>();
        private List<Rectangle> mTexCoords = new List<Rectangle>();
        /// <summary>
        /// The positions span -1 to 1 on X and Y, which fills the viewport under BasicEffect's
        /// default identity matrices.
        /// </summary>
        private VertexPositionColorTexture[] verts;
        private short[] ib;

        public Microsoft.Xna.Framework.Graphics.RenderTarget2D Texture
        {
          get 
	        {
		        return mRenderTarget;
	        }
        }
        
        

        float mMSec;

        public AnimatedTexture(int width, int height, GraphicsDevice gd)
        {
            mGraphicsDevice = gd;
            spriteBatch = new SpriteBatch(gd);
            mEffect = new BasicEffect(gd);
            // No mipmaps and no depth buffer; the target keeps only colour.
            mRenderTarget = new RenderTarget2D(mGraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            mMSec = 0;

            verts = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(new Vector3(1,-1,0), Color.White, new Vector2(1,1)),
                new VertexPositionColorTexture(new Vector3(-1,-1,0), Color.White, new Vector2(0,1)),
                new VertexPositionColorTexture(new Vector3(-1,1,0), Color.White, new Vector2(0,0)),
                new VertexPositionColorTexture(new Vector3(1,1,0), Color.White, new Vector2(1,0)),
            };

            // Two triangles, 0-1-2 and 2-3-0, make up the quad.
            ib = new short[]
            {
                0,1,2,2,3,0
            };
        }

        /// <summary>
        /// Turns normalized coordinates into a pixel rectangle, truncating with the int casts. For
        /// a 64 pixel wide texture, 0.25 to 0.5 gives X 16 and width 16.
        /// </summary>
        public void AddSourceTex(Texture2D src, float tx_start, float ty_start, float tx_end, float ty_end)
        {
            mSourceTextures.Add(src);
            mTexCoords.Add(new Rectangle(
                (int)(tx_start * src.Width),
                (int)(ty_start * src.Height),
                (int)((tx_end - tx_start) * src.Width),
                (int)((ty_end - ty_start) * src.Height)));
        }

        public void Update(float msec)
        {
            // Time moves at half the passed rate; its integer part selects the frame.
            mMSec += msec * 0.5f;
          
            // Draws into the render target and then sets the device back to the back buffer.
            // SpriteBatch leaves the additive blend state in place, so AlphaBlend is restored for
            // later drawing.
            mGraphicsDevice.SetRenderTarget(mRenderTarget);
            mGraphicsDevice.Clear(new Color(0, 0, 0, 0));

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            RenderSpriteBlending();
            spriteBatch.End();

            mGraphicsDevice.SetRenderTarget(null);
            mGraphicsDevice.BlendState = BlendState.AlphaBlend;
        }

        private void RenderSpriteBlending()
        {
            // With numQuads at 1, the loop runs once.
            int numQuads = 1;
            float alpha = 0.5f;
            // The current frame gets brightness 1 minus the fraction of MSec, and the next frame
            // gets the fraction, with alpha fixed at 0.5. At MSec 2.25 with 3 textures, frame 2 is
            // drawn at 0.75 and frame 0 (wrapped) at 0.25. The modulo needs at least one source
            // texture; with none it throws.
            float blend = 1 - mMSec % 1;
            float invBlend = 1 - blend;
            Color blendCol = new Color(blend, blend, blend, alpha);
            Color invBlendCol = new Color(invBlend, invBlend, invBlend, alpha);

            for (int i = 0; i < numQuads; i++)
            {
                int textureID = (int)mMSec; textureID %= mSourceTextures.Count;
                spriteBatch.Draw(mSourceTextures[textureID],
                    new Rectangle(0, 0, mRenderTarget.Width, mRenderTarget.Height),
                    mTexCoords[textureID],  blendCol);

                textureID++;

                textureID %= mSourceTextures.Count;
                spriteBatch.Draw(mSourceTextures[textureID],
                    new Rectangle(0, 0, mRenderTarget.Width, mRenderTarget.Height),
                   mTexCoords[textureID],  invBlendCol);
            }
        }

        /// <summary>
        /// Scrolls the texture coordinates inside one 1/16 tile of an atlas, at column 14 and row
        /// 12. At MSec 0.1 the offset is 0.1 % 0.0625 = 0.0375, so X is 0.875 + 0.0375. It always
        /// samples the first source texture.
        /// </summary>
        private void RenderAnimatedQuad()
        {
            float sz = 1.0f / 16;
            float x = mMSec % sz + sz * 14;
            float y = mMSec % sz + sz * 12;
            verts[0].TextureCoordinate.X = x + sz;
            verts[0].TextureCoordinate.Y = y;
            verts[1].TextureCoordinate.X = x;
            verts[1].TextureCoordinate.Y = y;
            verts[2].TextureCoordinate.X = x;
            verts[2].TextureCoordinate.Y = y + sz;
            verts[3].TextureCoordinate.X = x + sz;
            verts[3].TextureCoordinate.Y = y + sz;

            mEffect.Texture = mSourceTextures[0];
            mEffect.TextureEnabled = true;
            mEffect.VertexColorEnabled = true;

            mEffect.CurrentTechnique.Passes[0].Apply();
            mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }

        /// <summary>
        /// Draws the fixed tile at column 14, row 12 of the first source texture twice with
        /// additive blending: first tinted 1 minus the fraction of MSec, then tinted the fraction.
        /// The Additive blend state is set on the device here and is still in place when the method
        /// returns.
        /// </summary>
        private void RenderBlendingQuad()
        {
            float sz = 1.0f / 16;
            float x = 0 % sz + sz * 14;
            float y = 0 % sz + sz * 12;
            verts[0].TextureCoordinate.X = x + sz;
            verts[0].TextureCoordinate.Y = y;
            verts[1].TextureCoordinate.X = x;
            verts[1].TextureCoordinate.Y = y;
            verts[2].TextureCoordinate.X = x;
            verts[2].TextureCoordinate.Y = y + sz;
            verts[3].TextureCoordinate.X = x + sz;
            verts[3].TextureCoordinate.Y = y + sz;

            mGraphicsDevice.BlendState = BlendState.Additive;
            mEffect.Texture = mSourceTextures[0];
            mEffect.TextureEnabled = true;
            mEffect.VertexColorEnabled = true;
            mEffect.Alpha = 1;
            mEffect.CurrentTechnique.Passes[0].Apply();

            float oppAlpha = 1 - mMSec % 1;
            float alpha = 1 - oppAlpha;
            Color col = new Color(oppAlpha, oppAlpha, oppAlpha, 1);
            Color oppCol = new Color(alpha, alpha, alpha, 1);

            int textureID = (int)mMSec; textureID %= mSourceTextures.Count;
            verts[0].Color = col;
            verts[1].Color = col;
            verts[2].Color = col;
            verts[3].Color = col;

            mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);

            textureID++; textureID %= mSourceTextures.Count;
            verts[0].Color = oppCol;
            verts[1].Color = oppCol;
            verts[2].Color = oppCol;
            verts[3].Color = oppCol;

            mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }
    }
}
