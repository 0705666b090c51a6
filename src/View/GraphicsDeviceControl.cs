using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace PWCore.View
{
    /// <summary>
    /// A Windows Forms control that XNA draws into. Once its window exists it creates the
    /// GraphicsDevice for that window and calls Initialize once; each paint calls Draw and then
    /// shows the back buffer on the control.
    /// </summary>
    abstract class GraphicsDeviceControl : Control
    {
        #region Fields
        private GraphicsDevice m_GraphicsDevice;
        private ServiceContainer m_Services = new ServiceContainer();
        #endregion

        #region Properties
        public GraphicsDevice GraphicsDevice
        {
            get { return m_GraphicsDevice; }
        }

        /// <summary>
        /// The services that a ContentManager is handed.
        /// </summary>
        public ServiceContainer Services
        {
            get { return m_Services; }
        }
        #endregion

        #region Methods
        protected override void OnCreateControl()
        {
            PresentationParameters parameters = new PresentationParameters();
            parameters.BackBufferWidth = System.Math.Max(ClientSize.Width, 1);
            parameters.BackBufferHeight = System.Math.Max(ClientSize.Height, 1);
            parameters.DeviceWindowHandle = Handle;
            m_GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.Reach, parameters);
            Initialize();
            base.OnCreateControl();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw();
            m_GraphicsDevice.Present();
        }

        protected abstract void Initialize();

        protected abstract void Draw();
        #endregion
    }
}
