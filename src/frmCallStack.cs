/*
 * Displays the frames of one call stack in a read-only grid that fits its rows. The constructor
 * only stores the stack id, title, XML file path and the owner's table of open windows. On Load,
 * readData streams the file for the STACK element whose STACKID matches, the DataSet infers tables
 * from that fragment, and its FRAME table is bound and styled. The owner must set Name to the
 * stack id before the form closes, because Dispose removes the entry with that key from the shared
 * table.
 */
using System.Xml;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace LDGrapher
{
	/// <summary>
	/// Summary description for frmCallStack.
	/// </summary>
	public class frmCallStack : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGrid dataGrid;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private DataSet m_ds;
		/// <summary>
		/// The owner's table of open call-stack windows. It is held by reference so Dispose can
		/// remove this form's own entry.
		/// </summary>
		private Hashtable m_parentHT;

		private string m_stackId = null;
		private string m_fileName = null;
		private string m_title = null;

		public frmCallStack(string stackId, string title, string fileName, 
			ref Hashtable ht)
		{
			InitializeComponent();

			m_stackId = stackId;
			m_title = title;
			m_fileName = fileName;
			
			m_ds = new DataSet();
			m_parentHT = ht;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			m_ds = null;
			// Runs before the disposing check, so the entry goes away on any disposal path and the
			// owner can open a fresh window for this stack.
			m_parentHT.Remove(this.Name);

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dataGrid = new System.Windows.Forms.DataGrid();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid
			// 
			this.dataGrid.AlternatingBackColor = System.Drawing.SystemColors.ControlLight;
			this.dataGrid.CaptionVisible = false;
			this.dataGrid.DataMember = "";
			this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGrid.HeaderBackColor = System.Drawing.SystemColors.Highlight;
			this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.ReadOnly = true;
			this.dataGrid.RowHeadersVisible = false;
			this.dataGrid.Size = new System.Drawing.Size(592, 416);
			this.dataGrid.TabIndex = 0;
			// 
			// frmCallStack
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 416);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.dataGrid});
			this.Name = "frmCallStack";
			this.Text = "Call Stack";
			this.Load += new System.EventHandler(this.frmCallStack_Load);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers
		
		private void frmCallStack_Load(object sender, System.EventArgs e)
		{
			// Starts at full primary-screen size. The height is cut down at the end of Load, once
			// the row count is known.
			this.DesktopBounds = Screen.PrimaryScreen.Bounds;

			string strData = this.readData(m_stackId);
			// XmlReadMode.Auto infers tables from the fragment's element structure; the grid then
			// binds to the table named FRAME.
			m_ds.ReadXml(new XmlTextReader(strData, XmlNodeType.Element, null), XmlReadMode.Auto);
			this.Text = m_title;
			dataGrid.DataSource = m_ds.Tables["FRAME"];

			AddCustomDataTableStyle(dataGrid);

			//Adjust the size of this window for the no. of rows in grid
			int formheight = dataGrid.PreferredRowHeight * (m_ds.Tables["FRAME"].Rows.Count + 5);
			// The client area gets room for the rows plus five extra, and the border and caption
			// height is added back. Example: a row height of 16 and 20 frames give 16 × 25 = 400
			// client pixels.
			this.Height = (formheight + (this.Height - this.ClientRectangle.Height));
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Streams the file instead of loading it whole. It returns the outer XML of the STACK
		/// element whose STACKID text equals stackId.
		/// </summary>
		private string readData(string stackId)
		{
			XmlTextReader xr = new XmlTextReader(m_fileName);
			xr.XmlResolver = null;
			xr.WhitespaceHandling = WhitespaceHandling.None;
			string strData = null;
			bool blnFound = false;

			// This first pass only moves the reader onto the first STACK element, so the next loop
			// reads whole sibling elements one at a time.
			while (xr.Read())
			{
				if (xr.MoveToContent() == XmlNodeType.Element && xr.Name == "STACK")
				{
					break;
				}
			}

			while (!xr.EOF)
			{
				// ReadOuterXml returns the current element with its whole subtree and moves the
				// reader past its end tag, so each pass takes the next sibling.
				strData = xr.ReadOuterXml();
				// Each chunk is parsed as its own fragment. Every STACKID inside it is compared to
				// the requested id by exact ordinal text, and the loop stops at the first match.
				XmlTextReader xc = new XmlTextReader (strData, XmlNodeType.Element, null);
				xc.WhitespaceHandling = WhitespaceHandling.None;
				while (xc.Read())
				{
					if (xc.MoveToContent() == XmlNodeType.Element && xc.Name == "STACKID")
					{
						string strStackId = xc.ReadString();
						if (strStackId.Equals(stackId))
						{
							blnFound = true;
							break;
						}
					}
				}
				xc.Close();
				xc = null;
				if (blnFound) {break;}
			}
			xr.Close();
			xr = null;

			return strData;
		}

		private void AddCustomDataTableStyle(DataGrid dataGrid)
		{
			// Create a new DatagridTableStyle
			DataGridTableStyle dgtStyle = new DataGridTableStyle();
			dgtStyle.MappingName = "FRAME";  // Table to display
			
			dgtStyle.AlternatingBackColor = Color.LightYellow;
			dgtStyle.RowHeadersVisible = false;
			dgtStyle.ReadOnly=true;

			// Column widths are fractions of the grid's client width at the time of this call, and
			// they add up to 100%. With a 592-pixel grid, the num column gets (int)(592 × 0.03) =
			// 17 pixels. The widths are not recomputed when the window is resized.
			int width = dataGrid.ClientRectangle.Width;

			// Handle Columns width by using a percentage of the grid
			// The created TextBox Columns must be added to the DataGridTableStyle
			// object
			DataGridColumnStyle colStyleNum = new DataGridTextBoxColumn();
			colStyleNum.MappingName = "num";
			colStyleNum.Width = (int)(width * .03);
			dgtStyle.GridColumnStyles.Add(colStyleNum);

			DataGridColumnStyle colStyleDLL = new DataGridTextBoxColumn();
			colStyleDLL.MappingName = "dll";
			colStyleDLL.Width = (int)(width * .10);
			dgtStyle.GridColumnStyles.Add(colStyleDLL);

			DataGridColumnStyle colStyleFunction = new DataGridTextBoxColumn();
			colStyleFunction.MappingName = "function";
			colStyleFunction.Width = (int)(width *.25);
			dgtStyle.GridColumnStyles.Add(colStyleFunction);

			DataGridColumnStyle colStyleOffset = new DataGridTextBoxColumn();
			colStyleOffset.MappingName = "offset";
			colStyleOffset.Width = (int)(width *.05);
			dgtStyle.GridColumnStyles.Add(colStyleOffset);

			DataGridColumnStyle colStyleFileName = new DataGridTextBoxColumn();
			colStyleFileName.MappingName = "filename";
			colStyleFileName.Width = (int)(width *.25);
			dgtStyle.GridColumnStyles.Add(colStyleFileName);

			DataGridColumnStyle colStyleLine = new DataGridTextBoxColumn();
			colStyleLine.MappingName = "line";
			colStyleLine.Width = (int)(width *.04);
			dgtStyle.GridColumnStyles.Add(colStyleLine);

			DataGridColumnStyle colStyletimedate = new DataGridTextBoxColumn();
			colStyletimedate.MappingName = "timedate";
			colStyletimedate.Width = (int)(width *.07);
			dgtStyle.GridColumnStyles.Add(colStyletimedate);

			DataGridColumnStyle colStyleBase = new DataGridTextBoxColumn();
			colStyleBase.MappingName = "Base";
			colStyleBase.Width = (int)(width * .07);
			dgtStyle.GridColumnStyles.Add(colStyleBase);

			DataGridColumnStyle colStyleEnd = new DataGridTextBoxColumn();
			colStyleEnd.MappingName = "end";
			colStyleEnd.Width = (int)(width * .07);
			dgtStyle.GridColumnStyles.Add(colStyleEnd);

			DataGridColumnStyle colStyleAddr = new DataGridTextBoxColumn();
			colStyleAddr.MappingName = "addr";
			colStyleAddr.Width = (int)(width * .07);
			dgtStyle.GridColumnStyles.Add(colStyleAddr);

			// Change Column Captions to proper names
			foreach(DataGridColumnStyle colStyle in dgtStyle.GridColumnStyles)
				colStyle.HeaderText = colStyle.MappingName;

			dataGrid.TableStyles.Add(dgtStyle);
		}
		#endregion
	}
}
