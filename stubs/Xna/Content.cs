// A stand-in for XNA's Microsoft.Xna.Framework.Content, a Windows-only framework that no
// registry here serves: only the members that PWCore calls, with XNA's names and signatures. It
// loads the source files themselves: a Texture2D from <asset>.png and a SpriteFont from
// <asset>.spritefont (XNA's XML font description, of which FontName and Size are read).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly string m_RootDirectory;

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            // XNA ran on Windows only, so '\' is taken as a folder separator.
            m_RootDirectory = rootDirectory.Replace('\\', Path.DirectorySeparatorChar);
        }

        public T Load<T>(string assetName)
        {
            string path = Path.Combine(m_RootDirectory, assetName);
            if (typeof(T) == typeof(Texture2D))
                return (T)(object)new Texture2D(new Bitmap(path + ".png"));
            if (typeof(T) == typeof(SpriteFont))
            {
                XDocument description = XDocument.Load(path + ".spritefont");
                string fontName = description.Descendants("FontName").First().Value.Trim();
                float size = float.Parse(description.Descendants("Size").First().Value, CultureInfo.InvariantCulture);
                return (T)(object)new SpriteFont(new Font(fontName, size));
            }
            throw new NotSupportedException("No loader for " + typeof(T).Name);
        }
    }
}
