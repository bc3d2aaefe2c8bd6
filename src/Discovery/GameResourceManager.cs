/*
 * Loads assets through a ContentManager using only the bare file name: the directory and the
 * extension are removed before Load is called. Sound effects are also kept in a dictionary under
 * that name, and a failed load gives null instead of an exception. Textures are passed straight to
 * the content manager on every call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Discovery
{
    public class GameResourceManager
    {
        ContentManager mContentManager;
        Dictionary<string, Texture2D> mCachedTextures;
        Dictionary<string, Effect> mCachedEffects;
        Dictionary<string, SoundEffect> mCachedSounds;
        Dictionary<string, Song> mCachedSongs;
        string mResourcePath = "../../../../meinkraftContent/";
        public GameResourceManager(ContentManager cm)
        {
            mContentManager = cm;

            mCachedTextures = new Dictionary<string, Texture2D>();
            mCachedEffects = new Dictionary<string, Effect>();
            mCachedSounds = new Dictionary<string, SoundEffect>();
            mCachedSongs = new Dictionary<string, Song>();
        }

        public Texture2D GetTexture(string filename)
        {
            // "textures/grass.png" becomes "grass", so files with the same base name in different
            // folders resolve to one asset.
            string realPath = Path.GetFileNameWithoutExtension(filename);
            return mContentManager.Load<Texture2D>(realPath);
        }

        public SoundEffect GetSoundEffect(string filename)
        {
            string realPath = Path.GetFileNameWithoutExtension(filename);

            // Any exception gives null, and nothing is cached for it, so the next call tries the
            // load again.
            try
            {
                SoundEffect result = null;
                if (mCachedSounds.ContainsKey(realPath))
                {
                    result = mCachedSounds[realPath];
                }
                else
                {
                    result = mContentManager.Load<SoundEffect>(realPath);
                    mCachedSounds[realPath] = result;
                }
                return result;
            }
            catch
            {
                return null;
            }
        }
    }
}
