// A stand-in for XNA's Microsoft.Xna.Framework.Graphics, a Windows-only framework that no
// registry here serves: only the members that PWCore calls, with XNA's names and signatures. It
// draws with System.Drawing into an off-screen back buffer and shows it on the device's window.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum GraphicsProfile
    {
        Reach
    }

    public class GraphicsAdapter
    {
        private static readonly GraphicsAdapter s_DefaultAdapter = new GraphicsAdapter();

        public static GraphicsAdapter DefaultAdapter { get { return s_DefaultAdapter; } }
    }

    /// <summary>
    /// The back buffer's size and the window that Present shows it on.
    /// </summary>
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
    }

    public class GraphicsDevice
    {
        private readonly PresentationParameters m_Parameters;

        public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile,
            PresentationParameters presentationParameters)
        {
            m_Parameters = presentationParameters;
            BackBuffer = new Bitmap(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
        }

        public PresentationParameters PresentationParameters { get { return m_Parameters; } }

        internal Bitmap BackBuffer { get; private set; }

        public void Clear(Color color)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(BackBuffer))
                g.Clear(color.ToDrawing());
        }

        /// <summary>
        /// Shows the back buffer on the window that DeviceWindowHandle names.
        /// </summary>
        public void Present()
        {
            Control window = Control.FromHandle(m_Parameters.DeviceWindowHandle);
            using (System.Drawing.Graphics g = window.CreateGraphics())
                g.DrawImageUnscaled(BackBuffer, 0, 0);
        }
    }

    public class Texture2D
    {
        internal Texture2D(Image image)
        {
            Image = image;
        }

        internal Image Image { get; private set; }
    }

    public class SpriteFont
    {
        internal SpriteFont(Font font)
        {
            Font = font;
        }

        internal Font Font { get; private set; }
    }

    /// <summary>
    /// Draws images and text into the device's back buffer between Begin and End.
    /// </summary>
    public class SpriteBatch
    {
        private readonly GraphicsDevice m_Device;
        private System.Drawing.Graphics m_Graphics;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            m_Device = graphicsDevice;
        }

        public void Begin()
        {
            m_Graphics = System.Drawing.Graphics.FromImage(m_Device.BackBuffer);
            // A stretched image keeps its edges instead of fading into what lies outside it.
            m_Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            m_Graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        /// <summary>
        /// Draws the texture stretched into the rectangle. The colour, a tint in XNA, is White in
        /// every call that PWCore makes, and is not applied.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            m_Graphics.DrawImage(texture.Image, new System.Drawing.Rectangle(destinationRectangle.X,
                destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height));
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            using (SolidBrush brush = new SolidBrush(color.ToDrawing()))
                m_Graphics.DrawString(text, spriteFont.Font, brush, position.X, position.Y);
        }

        public void End()
        {
            m_Graphics.Dispose();
            m_Graphics = null;
        }
    }
}
