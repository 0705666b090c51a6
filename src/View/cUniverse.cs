/*
 * Hosts the server window: a toolbar for match settings and speed, an XNA drawing control that
 * shows the game, and a separate log window. Start checks the map and turn-limit text, creates and
 * starts a cGame listener, and hands the match loop to a BackgroundWorker, while drawing content
 * loads on the UI thread. A WinForms timer repaints the drawing control and copies the game log on
 * each tick. The speed buttons and the interval box change the shared IServerDef timing that both
 * this timer and the game schedule use.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using PWCore.IO;
using PWCore.Model;

namespace PWCore.View
{
	public class cUniverse : System.Windows.Forms.Form
    {
        private ToolStripButton btnAddSpd;
        private ToolStripButton btnDecSpd;
        private ToolStripButton btnExit;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripTextBox txtTurnLimit;
        private System.Windows.Forms.ToolStripButton btnStart;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripTextBox txtNumPlayers;   
		private System.ComponentModel.BackgroundWorker m_bgWorker;
		/// <summary>
		/// Gates ServerTask's loop and the timer's log copy; Start sets it to true.
		/// </summary>
		private bool m_isPlaying;
		public LogForm logForm;
		private cMatch currMatch;
		/// <summary>
		/// Null until Start creates the listener.
		/// </summary>
		public cGame myGame = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripLabel toolStripLabel3;
        private ToolStripTextBox txtGameInterval;
        private System.Windows.Forms.Timer updateTimer;
        private ContentBuilder contentBuilder;
        private ContentManager contentManager;
        private SpinningTriangleControl drawingControl;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel toolStripLabel4;
        private ToolStripTextBox txtMapid;
        private ToolStripSeparator toolStripSeparator5;        
        private System.ComponentModel.IContainer components;     
     
        public cUniverse()
		{            
			InitializeComponent();
			Init();
		}

		public void Init()
		{
			logForm = new LogForm();
			logForm.Show();
            // Redraws FPS_VIEW times per game step: GAME_INTERVAL 1, FPS 4 and FPS_VIEW 5 give
            // 1000 / 20 = 50 ms.
            updateTimer.Interval = 1000 * IServerDef.GAME_INTERVAL / (IServerDef.FPS * IServerDef.FPS_VIEW);
			updateTimer.Start();
			m_isPlaying = false;			
		}

        /// <summary>
        /// Needs contentManager, which Start creates just before calling this method. The planet
        /// images are added in the order neutral, red, green.
        /// </summary>
        private void BuildData()
        {
            drawingControl.SetBackground(
                   contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("universe"));

            //load planet image
            drawingControl.AddPlanetImg(contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("planetneutral"));
            drawingControl.AddPlanetImg(contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("planetred"));
            drawingControl.AddPlanetImg(contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("planetgreen"));
            drawingControl.SetSpriteFont(contentManager.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("arial"));

            
        }
        	
		/* Background worker run server task in thread */
        private void UniverseBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
           ServerTask();
        }

		public void ServerTask()
		{			
		    // Plays matches back to back while m_isPlaying stays true, reading the toolbar text
		    // each round; Start has checked that the turn limit is an integer, and the player count
		    // cannot be edited.
		    while (m_isPlaying)
		    {
		        // Runs on the worker thread, so the toolbar text boxes are read on the UI thread
		        // that owns them.
		        int numPlayers = 0;
		        Invoke((MethodInvoker)delegate
		        {
		            myGame.maxTurns = int.Parse(txtTurnLimit.Text);
		            numPlayers = int.Parse(txtNumPlayers.Text);
		        });
		        myGame.GameStart(numPlayers);
		        // Waits one minute after each match before accepting players for the next.
		        Thread.Sleep(60000);
		    }
		}

		/// <summary>
		/// Repaints on every tick; the log copy waits for Start, because myGame only exists from
		/// then on.
		/// </summary>
		private void updateTimer_Tick(object sender, System.EventArgs e)
		{
			drawingControl.Invalidate();
			if (m_isPlaying)
			{
				logForm.txtLog.Text = myGame.getMyLog()._logString;
			
			}
		}
        		
		[STAThread]
		public static void Main(string[] args)
		{
			// Visual styles apply only to controls created after they are enabled, so they come
			// before the form and the log form shown in Init.
			Application.EnableVisualStyles();
			cUniverse univ = new cUniverse();
			Application.Run(univ);
		}

        

        #region ToolStrip Handler
        private void btnAddSpd_Click(object sender, EventArgs e)
        {
            IServerDef.AddFPS();
            // Keeps the redraw period in step with the new FPS, using the same formula as Init.
            // The timer takes no period under 1 ms, which an interval of 0 or less would give.
            updateTimer.Interval = Math.Max(1, 1000 * IServerDef.GAME_INTERVAL / (IServerDef.FPS * IServerDef.FPS_VIEW));
        }

        private void btnDecSpd_Click(object sender, EventArgs e)
        {
            IServerDef.DecFPS();
            updateTimer.Interval = Math.Max(1, 1000 * IServerDef.GAME_INTERVAL / (IServerDef.FPS * IServerDef.FPS_VIEW));
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Nothing starts unless the map and the turn limit are integers, so that other text
            // can still be corrected.
            int mapID;
            if (!Int32.TryParse(txtMapid.Text, out mapID) || !Int32.TryParse(txtTurnLimit.Text, out _))
                return;
            m_isPlaying = true;
            // Locks the settings that feed the running server, while the speed buttons stay
            // usable.
            this.btnStart.Enabled = false;
            this.txtGameInterval.Enabled = false;
            this.txtTurnLimit.Enabled = false;
            this.txtMapid.Enabled = false;
            myGame = new cGame();
            // -1 asks for a random map.
            myGame.mapID = mapID;
            // Listening starts before the worker runs, so GameStart's accepts have a started
            // listener.
            myGame.Start();
            m_bgWorker = new BackgroundWorker();
            m_bgWorker.DoWork += new DoWorkEventHandler(UniverseBgWorker_DoWork);
            m_bgWorker.RunWorkerAsync();

            // Content is looked up in the Resources folder beside the executable.
            this.contentManager = new ContentManager(drawingControl.Services, 
             Application.StartupPath + "\\Resources\\");
            drawingControl.SetGame(myGame);
         
            BuildData();
            
        }
        #endregion
         
        /* past form call this method to close all running back ground works and timers */
        public void CloseUniverse()
        {
            logForm.Dispose();
            myGame.Stop();
        }  

        /// <summary>
        /// Non-integer text is ignored. A valid value changes the shared interval immediately for
        /// the game schedule and for later timer settings, and Start locks the box.
        /// </summary>
        private void txtGameInterval_TextChanged(object sender, EventArgs e)
        {
            int interval;
            if (Int32.TryParse(txtGameInterval.Text, out interval))
            {
                IServerDef.GAME_INTERVAL = interval;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(cUniverse));
            this.updateTimer = new System.Windows.Forms.Timer(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.txtNumPlayers = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.txtTurnLimit = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.txtGameInterval = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.txtMapid = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddSpd = new System.Windows.Forms.ToolStripButton();
            this.btnDecSpd = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnStart = new System.Windows.Forms.ToolStripButton();
            this.btnExit = new System.Windows.Forms.ToolStripButton();
            this.drawingControl = new PWCore.View.SpinningTriangleControl();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // updateTimer
            // 
            this.updateTimer.Interval = 500;
            this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.txtNumPlayers,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.txtTurnLimit,
            this.toolStripSeparator2,
            this.toolStripLabel3,
            this.txtGameInterval,
            this.toolStripSeparator4,
            this.toolStripLabel4,
            this.txtMapid,
            this.toolStripSeparator5,
            this.btnAddSpd,
            this.btnDecSpd,
            this.toolStripSeparator3,
            this.btnStart,
            this.btnExit});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(792, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(66, 22);
            this.toolStripLabel2.Text = "Num players";
            // 
            // txtNumPlayers
            // 
            this.txtNumPlayers.Enabled = false;
            this.txtNumPlayers.Name = "txtNumPlayers";
            this.txtNumPlayers.Size = new System.Drawing.Size(25, 25);
            this.txtNumPlayers.Text = "2";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(53, 22);
            this.toolStripLabel1.Text = "Turn Limit";
            // 
            // txtTurnLimit
            // 
            this.txtTurnLimit.Name = "txtTurnLimit";
            this.txtTurnLimit.Size = new System.Drawing.Size(40, 25);
            this.txtTurnLimit.Text = "100";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(45, 22);
            this.toolStripLabel3.Text = "Interval";
            // 
            // txtGameInterval
            // 
            this.txtGameInterval.Name = "txtGameInterval";
            this.txtGameInterval.Size = new System.Drawing.Size(25, 25);
            this.txtGameInterval.Text = "1";
            this.txtGameInterval.TextChanged += new System.EventHandler(this.txtGameInterval_TextChanged);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(27, 22);
            this.toolStripLabel4.Text = "Map";
            // 
            // txtMapid
            // 
            this.txtMapid.Name = "txtMapid";
            this.txtMapid.Size = new System.Drawing.Size(30, 25);
            this.txtMapid.Text = "-1";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // btnAddSpd
            // 
            this.btnAddSpd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnAddSpd.Image = ((System.Drawing.Image)(resources.GetObject("btnAddSpd.Image")));
            this.btnAddSpd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddSpd.Name = "btnAddSpd";
            this.btnAddSpd.Size = new System.Drawing.Size(86, 22);
            this.btnAddSpd.Text = "Increase Speed";
            this.btnAddSpd.Click += new System.EventHandler(this.btnAddSpd_Click);
            // 
            // btnDecSpd
            // 
            this.btnDecSpd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnDecSpd.Image = ((System.Drawing.Image)(resources.GetObject("btnDecSpd.Image")));
            this.btnDecSpd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDecSpd.Name = "btnDecSpd";
            this.btnDecSpd.Size = new System.Drawing.Size(89, 22);
            this.btnDecSpd.Text = "Decrease Speed";
            this.btnDecSpd.Click += new System.EventHandler(this.btnDecSpd_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnStart
            // 
            this.btnStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnStart.Image = ((System.Drawing.Image)(resources.GetObject("btnStart.Image")));
            this.btnStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(70, 22);
            this.btnStart.Text = "Start Server";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnExit
            // 
            this.btnExit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnExit.Image = ((System.Drawing.Image)(resources.GetObject("btnExit.Image")));
            this.btnExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(29, 22);
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // drawingControl
            // 
            this.drawingControl.Location = new System.Drawing.Point(0, 0);
            this.drawingControl.Name = "drawingControl";
            this.drawingControl.Size = new System.Drawing.Size(792, 769);
            this.drawingControl.TabIndex = 1;
            this.drawingControl.Text = "spinningTriangleControl1";
            // 
            // cUniverse
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(792, 766);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.drawingControl);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "cUniverse";
            this.Text = "Universe";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private delegate void CallBackInstanceRegister(object control, cActor.PlayerRegisterEventArgs e);
        
    }
}
