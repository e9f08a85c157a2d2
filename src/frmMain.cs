/*
 * Plots per-stack allocation figures from a set of opened files as colored lines, and maps clicks
 * and hovers back to stacks by pixel color. Opening files fills m_fileNames, hands them to
 * LDGrapher.Process and draws the Diff view. Each View command sets YParam, refills m_ptsAL and
 * m_ptsHT through GetPoints, picks the matching maximum and calls Draw. Draw records color to
 * stack id in m_colorHT, which the mouse handlers consult after reading the pixel under the
 * cursor. Call-stack windows are kept one per stack id in m_childFrmsHT.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LDGrapher
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Sorted in place by Process into time order. Index i matches the i-th point of each
		/// stack, which GetFileName relies on.
		/// </summary>
		private System.Collections.ArrayList m_fileNames = null;
		private LDGrapher m_ldg;

		private System.Drawing.Color[] m_clrs;
		/// <summary>
		/// Maps each stack id to its Point array. Draw overwrites these arrays with pixel
		/// coordinates, so readers call GetPoints again before using raw values.
		/// </summary>
		private System.Collections.Hashtable m_ptsHT;
		/// <summary>
		/// Holds stack ids in drawing order; the position picks both the color and the legend row.
		/// </summary>
		private System.Collections.ArrayList m_ptsAL;
		/// <summary>
		/// The largest X and Y of the current view. X sets the horizontal scale; Y sets the
		/// vertical scale and the grid labels.
		/// </summary>
		private PointF m_ptMAX;

		/// <summary>
		/// Maps color to stack id. It is rebuilt by every Draw and read by the mouse handlers.
		/// </summary>
		private System.Collections.Hashtable m_colorHT;
		/// <summary>
		/// Maps stack id to its open frmCallStack. It is passed by reference to each child so the
		/// child's Dispose can remove its own entry.
		/// </summary>
		private System.Collections.Hashtable m_childFrmsHT;

		private StatusBar			m_sBar;
		private OpenFileDialog		m_openFileDialog;

        private MainMenu mainMenu;
        private MenuItem mnuFile;
        private MenuItem mnuFileOpen;
        private MenuItem mnuFileExit;
        private MenuItem mnuView;
        private MenuItem mnuViewNumAllocs;
        private MenuItem mnuViewTotalSizePerc;
        private MenuItem mnuHelp;
        private MenuItem mnuContents;
        private MenuItem mnuAbout;

		//Needed to get pixel values at mouse events for tooltips
		[DllImport("gdi32.dll")]
		public static extern int GetPixel(IntPtr hdc, int x, int y);
		private System.ComponentModel.Container components;
        private MenuItem mnuViewTotalSizePercDiff;
        private MenuItem mnuViewTotalSize;

		/// <summary>
		/// Builds the status bar in code. Panel 0 stretches to show the hovered stack's values;
		/// panel 1 fits the time stamp written on every mouse move.
		/// </summary>
		public frmMain()
		{
			InitializeComponent();

			m_ldg = new LDGrapher();
			m_ptsHT = new Hashtable();
			m_ptsAL = new ArrayList();
			m_colorHT = new Hashtable();
			m_childFrmsHT = new Hashtable();
			m_openFileDialog.Multiselect = true;

			// One distinct color per drawn stack, away from the background, grid and text colors.
			m_clrs = new Color[] {
				Color.FromArgb(255, 0, 0),		Color.FromArgb(0, 160, 0),		Color.FromArgb(0, 0, 255),
				Color.FromArgb(255, 128, 0),	Color.FromArgb(160, 0, 160),	Color.FromArgb(0, 160, 160),
				Color.FromArgb(128, 64, 0),		Color.FromArgb(255, 0, 255),	Color.FromArgb(0, 96, 0),
				Color.FromArgb(0, 96, 192),		Color.FromArgb(192, 0, 64),		Color.FromArgb(128, 128, 0),
				Color.FromArgb(96, 0, 255),		Color.FromArgb(0, 192, 255),	Color.FromArgb(255, 64, 128),
				Color.FromArgb(128, 0, 0),		Color.FromArgb(0, 0, 128),		Color.FromArgb(64, 192, 64),
				Color.FromArgb(192, 128, 0),	Color.FromArgb(0, 128, 96)};

			m_sBar = new StatusBar();
			m_sBar.ShowPanels = true;
			m_sBar.Panels.Add(new StatusBarPanel());
			m_sBar.Panels.Add(new StatusBarPanel());
			m_sBar.Panels[0].AutoSize = StatusBarPanelAutoSize.Spring;
			m_sBar.Panels[1].AutoSize = StatusBarPanelAutoSize.Contents;
			this.Controls.Add(m_sBar);
		}

		protected override void Dispose(bool disposing)
		{
            // Runs before the disposing check, so shared state is released on any disposal path.
            m_ldg.ClearMembers();
            m_ldg = null;

            m_ptsHT.Clear();
            m_ptsHT = null;
            m_colorHT.Clear();
            m_colorHT = null;
            m_childFrmsHT.Clear();
            m_childFrmsHT = null;
            m_openFileDialog = null;
            m_sBar = null;

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.mnuView = new System.Windows.Forms.MenuItem();
            this.mnuViewNumAllocs = new System.Windows.Forms.MenuItem();
            this.mnuViewTotalSizePerc = new System.Windows.Forms.MenuItem();
            this.mnuViewTotalSizePercDiff = new System.Windows.Forms.MenuItem();
            this.mnuViewTotalSize = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuContents = new System.Windows.Forms.MenuItem();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.m_openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.mnuFile,
                                                                                      this.mnuView,
                                                                                      this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuFileOpen,
                                                                                    this.mnuFileExit});
            this.mnuFile.Text = "File";
            // 
            // mnuFileOpen
            // 
            this.mnuFileOpen.Index = 0;
            this.mnuFileOpen.Text = "Open Files";
            this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Index = 1;
            this.mnuFileExit.Text = "Exit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuView
            // 
            this.mnuView.Index = 1;
            this.mnuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuViewNumAllocs,
                                                                                    this.mnuViewTotalSize});
            this.mnuView.Text = "View";
            // 
            // mnuViewNumAllocs
            // 
            this.mnuViewNumAllocs.Index = 0;
            this.mnuViewNumAllocs.Text = "Num Allocs";
            this.mnuViewNumAllocs.Click += new System.EventHandler(this.mnuViewNumAllocs_Click);
            // 
            // mnuViewTotalSizePerc
            // 
            this.mnuViewTotalSizePerc.Index = 1;
            this.mnuViewTotalSizePerc.Text = "Percent (%)";
            this.mnuViewTotalSizePerc.Click += new System.EventHandler(this.mnuViewTotalSizePerc_Click);
            // 
            // mnuViewTotalSizePercDiff
            // 
            this.mnuViewTotalSizePercDiff.Index = 0;
            this.mnuViewTotalSizePercDiff.Text = "Diff (-)";
            this.mnuViewTotalSizePercDiff.Click += new System.EventHandler(this.mnuViewTotalSizePercDiff_Click);
            // 
            // mnuViewTotalSize
            // 
            this.mnuViewTotalSize.Index = 1;
            this.mnuViewTotalSize.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                             this.mnuViewTotalSizePercDiff,
                                                                                             this.mnuViewTotalSizePerc});
            this.mnuViewTotalSize.Text = "Total Size";
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 2;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuContents,
                                                                                    this.mnuAbout});
            this.mnuHelp.Text = "Help";
            // 
            // mnuContents
            // 
            this.mnuContents.Index = 0;
            this.mnuContents.Text = "Contents";
            this.mnuContents.Click += new System.EventHandler(this.mnuContents_Click);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Index = 1;
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.LavenderBlush;
            this.ClientSize = new System.Drawing.Size(544, 393);
            this.Menu = this.mainMenu;
            this.Name = "frmMain";
            this.Text = "LDGrapher";
            this.SizeChanged += new System.EventHandler(this.frmMain_OnResize);
            this.Load += new System.EventHandler(this.frmMain_Load);

        }
		
		/// <summary>
		/// Windows Forms and the common file dialog need a single-threaded apartment. Exceptions
		/// that escape the message loop end in a message box.
		/// </summary>
		[STAThread]
		private static void Main() 
		{
			try
			{
				Application.Run(new frmMain());
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Errors Occured");
			}
		}

		#region Event Handlers
		
		private void frmMain_OnResize(object sender, System.EventArgs e)
		{
			// Nothing is drawn until a file set has produced points. Points are refetched because
			// the previous Draw left the stored arrays scaled to the old size.
			if (m_ptsHT.Keys.Count > 0)
			{
				m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
				Draw();
			}			
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{ 
			//Check for Child Window Display requirement
			try
			{
				Graphics g = this.CreateGraphics();
				IntPtr hdc = g.GetHdc();

				//Get pixel color for mouse coordinates
				int pix = GetPixel(hdc, e.X, e.Y);
				g.ReleaseHdc(hdc);
				g.Dispose();
				// GetPixel returns a COLORREF with red in the low byte, so the channels are
				// unpacked in reverse: 0x00FF0000 becomes (0, 0, 255), pure blue. Anti-aliased
				// edge pixels are blends and match no stack. Solid legend text pixels share the
				// line colors, so they resolve to a stack too.
				Color clr = Color.FromArgb(pix & 0xff, (pix & 0xff00) >> 8, (pix & 0xff0000) >> 16);

				string stackid = (string)m_colorHT[clr];
				if (stackid != null) 
				{
					// Reuses the open window for this stack when there is one, so repeated clicks
					// only bring it to the front.
					frmCallStack frm = (frmCallStack)m_childFrmsHT[stackid];
					if (frm == null)
					{
						string title = "StackId [" + stackid + "],  Variation ["; 
						title += m_ldg.GetVariation(stackid) + "%]";
						title += ", Values [" + GetToolTipText(stackid) + "]";
						frm = new frmCallStack(stackid, title, this.GetFileName(stackid), ref m_childFrmsHT);
						// frmCallStack.Dispose removes the table entry by Name, so Name must equal
						// the key added next.
						frm.Name = stackid; //used to manage the reference
						m_childFrmsHT.Add(stackid, frm);
					}
					frm.Show();
					frm.Focus();
				}		
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Errors Occured");
			}
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{ 
			//Check for Tooltip display requirement
			try
			{
				Graphics g = this.CreateGraphics();
				IntPtr hdc = g.GetHdc();

				//Get pixel color for mouse coordinates
				int pix = GetPixel(hdc, e.X, e.Y);
				g.ReleaseHdc(hdc);
				g.Dispose();
				Color clr = Color.FromArgb(pix & 0xff, (pix & 0xff00) >> 8, (pix & 0xff0000) >> 16);

				string stackid = (string)m_colorHT[clr];
				if (stackid != null) 
				{
					m_sBar.Panels[0].Text = "Values = " + GetToolTipText(stackid);
				}
				else
				{
					m_sBar.Panels[0].Text = " ";
				}

				m_sBar.Panels[1].Text = DateTime.Now.ToString();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Errors Occured");
			}
		}

		private void mnuFileOpen_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (m_openFileDialog.ShowDialog() == DialogResult.OK)
				{
					// A cancelled dialog keeps the list that the plotted points index.
					m_fileNames = new ArrayList();
					foreach (string name in m_openFileDialog.FileNames)
					{
						m_fileNames.Add(name);
					}					
					//Process
					m_ldg.Process(m_fileNames);
					//Plot
					this.mnuViewTotalSizePercDiff_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Errors Occured");
			}
		}

		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			// Disposing the main form destroys its window, which ends Application.Run in Main.
			base.Dispose();
		}
		
		private void mnuViewNumAllocs_Click(object sender, System.EventArgs e)
		{
			try
			{
                // Each view sets YParam before GetPoints because the points depend on it. The two
                // size views share totalSizeMAX.
                m_ldg.YParam = (int)LDGrapher.statTYPE.NumAllocs;
				m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
				m_ptMAX = m_ldg.numAllocsMAX;
				this.Draw();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Errors Occured");
			}
		}

		private void mnuViewTotalSizePerc_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_ldg.YParam = (int)LDGrapher.statTYPE.TotalSizePerc;
				m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
				m_ptMAX = m_ldg.totalSizeMAX;
				this.Draw();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Errors Occured");
			}
		}

		private void mnuViewTotalSizePercDiff_Click(object sender, System.EventArgs e)
		{
			try
			{
				m_ldg.YParam = (int)LDGrapher.statTYPE.TotalSizePercDiff;
				m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
				m_ptMAX = m_ldg.totalSizeMAX;
				this.Draw();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Errors Occured");
			}
		}
		#endregion

		#region Private Methods
	
		private void Draw()
		{      
			//Variables 
			int i, j;

            // Skips drawing while the client area is empty, as when minimized; a zero-sized
            // rectangle would make the gradient brush throw.
            if (this.ClientRectangle.Height == 0 || this.ClientRectangle.Width == 0)
                return;
            
            Graphics g = this.CreateGraphics();
            g.SmoothingMode = SmoothingMode.AntiAlias;

            //Area variables
			Point ptTopLeft = new Point(0, 0);
			Rectangle rcFull = new Rectangle(ptTopLeft, new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - 10 - m_sBar.Height));

            //Graph background
            LinearGradientBrush lgb = new LinearGradientBrush(this.ClientRectangle, 
                                                                this.BackColor ,
                                                                Color.White ,
                                                                LinearGradientMode.BackwardDiagonal);

            g.FillRectangle(lgb, this.ClientRectangle);

			//Grid
			int gridBlockHeight = (int)(rcFull.Height/10.0f);
			Font font = new Font("Arial", 10);
			for(i=1; i<10; i++) 
			{
				g.DrawLine(Pens.LightGray, new Point(0, (gridBlockHeight * i)), new Point(rcFull.Width, (gridBlockHeight * i)));
				g.DrawString((m_ptMAX.Y*0.1*(10-i)).ToString(), font, Brushes.Black, new PointF(10, (gridBlockHeight * i)-15));
			}
			font.Dispose();

			//Y-Up Axis transform
			Matrix m = new Matrix(1, 0, 0, -1, 0, rcFull.Height);
			g.Transform =m;
            
			//Graph Transformation setup
			float xScale, yScale;
			// Example: a width of 1000 pixels and an m_ptMAX.X of 4 give 250 pixels per X unit.
			xScale = rcFull.Width/m_ptMAX.X;
			yScale = rcFull.Height/m_ptMAX.Y;

			//Graph points
			m_colorHT.Clear();

			//Transformation operation
			for(i=0; i<m_ptsAL.Count; i++)
			{
				//Get params for line plot
				string stackid = (string)m_ptsAL[i];
				
				// The i-th stack always gets the i-th palette color, so colors stay unique keys in
				// m_colorHT.
				Color clr = m_clrs[i];
				//Points
				Point[] pts = (Point[])m_ptsHT[stackid];
				SolidBrush brush = new SolidBrush(clr);

				//Line formation for stack
				for (j=0; j<pts.Length; j++)
				{
					// Scales in place, changing the arrays stored in m_ptsHT. Each dot is a
					// 12-pixel circle centered on the point.
					pts[j].X = (int)(xScale*pts[j].X);
					pts[j].Y = (int)(yScale*pts[j].Y);
					g.FillEllipse(brush, (pts[j].X-6), (pts[j].Y-6), 12, 12);
				}
				brush.Dispose();

				Pen pen = new Pen(clr, 4);
				g.DrawLines(pen, pts);	
				pen.Dispose();

				//Add to ColorHT [key=color -> value=stackid]
				m_colorHT.Add(clr, stackid);
			}

			//Do not use transforms in following eqn;
			//(else i have to do tedious inverse operations in the string draws..)
			g.ResetTransform();

			//Legend
			font = new Font("Arial", 14, FontStyle.Bold);
			for(i=0; i<m_ptsAL.Count; i++)
			{
				string text = (string)m_ptsAL[i];
				Color clr = m_clrs[i];
				//Calculate text location
				PointF pt = new PointF(this.ClientRectangle.Width-120, (i*20));
				SolidBrush brush = new SolidBrush(clr);
				g.DrawString(text, font, 
					brush, pt);
				brush.Dispose();
			}
			font.Dispose();
			m.Dispose();
            lgb.Dispose();
			g.Dispose();
		}

		#endregion
        
		private void frmMain_Load(object sender, System.EventArgs e)
		{
            this.DesktopBounds = Screen.PrimaryScreen.Bounds;
        }


		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if (m_ptsHT.Keys.Count > 0)
			{
				m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
				Draw();
			}
		}

		#region Private Methods

		/// <summary>
		/// Returns equal only when alpha, red, green and blue all match. Unlike Color.Equals, it
		/// does not compare whether a color is named.
		/// </summary>
		private bool CompareColors (Color c1, Color c2)
		{
			if (c1.A != c2.A || c1.R != c2.R || 
				c1.G != c2.G || c1.B != c2.B)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Joins the stack's raw Y values in point order; for example, 10, 25 and 40 give "10 -&gt;
		/// 25 -&gt; 40". Returns empty text when no points are loaded.
		/// </summary>
		private string GetToolTipText(string stackid)
		{
			string tooltip = null;
			if (m_ptsHT.Count == 0)
			{
				return "";
			}
			
			m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
			Point[] pts = (Point[])m_ptsHT[stackid];
			
			for(int i=0; i<pts.Length; i++)
			{
				tooltip += pts[i].Y;
				if (i != pts.Length - 1)
					tooltip += " -> ";
			}
			return tooltip;
		}

		private string GetFileName(string stackid)
		{
			if (m_ptsHT.Count == 0)
			{
				return "";
			}
			m_ldg.GetPoints(ref m_ptsAL, ref m_ptsHT);
			Point[] pts = (Point[])m_ptsHT[stackid];
			// Walks back to the last point with a nonzero Y and returns the file at that index. Y
			// values 5, 8, 0 pick the second file; all zeros give empty text.
			for(int i=(pts.Length - 1); i>=0; i--)
			{
				if (pts[i].Y != 0)
					return (string)m_fileNames[i];
			}
			return "";
		}
		#endregion

        private void mnuAbout_Click(object sender, System.EventArgs e)
        {
            frmAbout about = new frmAbout();
            about.Show();
            about = null;
        }

        private void mnuContents_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, "LDGrapherHelp.chm");
        }
	}
}
