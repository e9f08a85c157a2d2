/*
 * Exercises the main window through reflection on its private fields and handlers. Each test shows
 * a fresh frmMain and feeds it copied logs through the steps a file selection takes. It then reads
 * back the plotted stack ids, points, colours, status text and child windows. Parallel test runs
 * are turned off for the whole assembly, so each shown form and the message loop pumped by
 * Application.DoEvents serve one test at a time.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LDGrapher.Tests
{
	/// <summary>
	/// Drives a shown frmMain through its own handlers; needs an X display.
	/// </summary>
	public class FormTests
	{
		private static frmMain Shown()
		{
			frmMain frm = new frmMain();
			// Showing the form and pumping pending messages lets its first layout and paint run
			// before a test reads private state.
			frm.Show();
			Application.DoEvents();
			return frm;
		}

		/// <summary>
		/// What File > Open Files does once the dialog answers with these files.
		/// </summary>
		private static ArrayList Open(frmMain frm, params int[] order)
		{
			// Logs.Copy always copies the three logs in this order, so their last-write times
			// ascend. The order argument only sets the sequence handed to the form. For example,
			// Open(frm, 2, 0, 1) hands over files 3, 1, 2.
			ArrayList files = Logs.Copy("app_1234_1.xml", "app_1234_2.xml", "app_1234_3.xml");
			ArrayList chosen = new ArrayList();
			foreach (int i in order)
			{
				chosen.Add(files[i]);
			}
			// The list goes into m_fileNames before Process runs, so the form holds the same list
			// that Process reorders in place.
			Logs.Set(frm, "m_fileNames", chosen);
			((LDGrapher)Logs.Get(frm, "m_ldg")).Process(chosen);
			// Runs the percent-difference view handler so the plotted ids, points and colours are
			// filled before the test reads them.
			Logs.Call(frm, "mnuViewTotalSizePercDiff_Click", frm, EventArgs.Empty);
			Application.DoEvents();
			return files;
		}

		/// <summary>
		/// Where Draw put the stack's point on the form.
		/// </summary>
		private static MouseEventArgs At(frmMain frm, string stackid, int index)
		{
			Point pt = ((Point[])((Hashtable)Logs.Get(frm, "m_ptsHT"))[stackid])[index];
			// Subtracts the 10-pixel margin and the status bar from the client height. height -
			// pt.Y then turns the stored Y into the client coordinate a mouse event carries.
			int height = frm.ClientRectangle.Height - 10 - ((StatusBar)Logs.Get(frm, "m_sBar")).Height;
			return new MouseEventArgs(MouseButtons.Left, 1, pt.X, height - pt.Y, 0);
		}

		[Fact]
		public void Start_ShowsTitleMenusAndStatusBar()
		{
			using (frmMain frm = Shown())
			{
				Assert.Equal("LDGrapher", frm.Text);
				Assert.Equal(new string[] {"File", "View", "Help"}, new string[] {frm.Menu.MenuItems[0].Text, frm.Menu.MenuItems[1].Text, frm.Menu.MenuItems[2].Text});
				StatusBar sBar = (StatusBar)Logs.Get(frm, "m_sBar");
				Assert.True(sBar.Visible && sBar.ShowPanels);
				Assert.Equal(2, sBar.Panels.Count);
			}
		}

		[Fact]
		public void OpenFiles_SortsByTimeAndDrawsDiffViewWithLegend()
		{
			using (frmMain frm = Shown())
			{
				// Files are handed over out of order, yet m_fileNames is expected to come back in
				// time order.
				ArrayList files = Open(frm, 2, 0, 1);
				Assert.Equal(files.ToArray(), ((ArrayList)Logs.Get(frm, "m_fileNames")).ToArray());
				ArrayList ids = (ArrayList)Logs.Get(frm, "m_ptsAL");
				Assert.Equal(new object[] {"33333333", "0A1B2C3D", "22222222", "44444444"}, ids.ToArray());
				Color[] clrs = (Color[])Logs.Get(frm, "m_clrs");
				Hashtable colorHT = (Hashtable)Logs.Get(frm, "m_colorHT");
				// The legend maps each colour in m_clrs to the stack drawn with it, index by
				// index.
				for (int i = 0; i < ids.Count; i++)
				{
					Assert.Equal(ids[i], colorHT[clrs[i]]);
				}
			}
		}

		/// <summary>
		/// Each row gives a view handler, the expected top of the Y range and the stack ids in that
		/// view's ranking. The allocation-count view plots only three stacks.
		/// </summary>
		[Theory]
		[InlineData("mnuViewNumAllocs_Click", 50, "44444444", "22222222", "0A1B2C3D")]
		[InlineData("mnuViewTotalSizePerc_Click", 10000, "22222222", "44444444", "0A1B2C3D", "33333333")]
		[InlineData("mnuViewTotalSizePercDiff_Click", 10000, "33333333", "0A1B2C3D", "22222222", "44444444")]
		public void View_RedrawsRankedByItsStatistic(string handler, int maxY, params string[] ranked)
		{
			using (frmMain frm = Shown())
			{
				Open(frm, 0, 1, 2);
				Logs.Call(frm, handler, frm, EventArgs.Empty);
				Assert.Equal(ranked, ((ArrayList)Logs.Get(frm, "m_ptsAL")).ToArray());
				Assert.Equal(new PointF(4, maxY), (PointF)Logs.Get(frm, "m_ptMAX"));
			}
		}

		[Fact]
		public void Hover_ShowsValuesOfTheStackUnderTheMouse()
		{
			using (frmMain frm = Shown())
			{
				Open(frm, 0, 1, 2);
				StatusBar sBar = (StatusBar)Logs.Get(frm, "m_sBar");
				// Hovers over the second point of stack 44444444; the panel lists that stack's
				// values, one per file.
				Logs.Call(frm, "OnMouseMove", At(frm, "44444444", 1));
				Assert.Equal("Values = 100 -> 500 -> 0", sBar.Panels[0].Text);
				Assert.NotEqual("", sBar.Panels[1].Text);
				// (5, 5) is expected to lie on no stack, so the panel falls back to a single
				// space.
				Logs.Call(frm, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
				Assert.Equal(" ", sBar.Panels[0].Text);
			}
		}

		[Fact]
		public void Click_OpensOneCallStackWindowPerStack()
		{
			using (frmMain frm = Shown())
			{
				ArrayList files = Open(frm, 0, 1, 2);
				Hashtable childFrms = (Hashtable)Logs.Get(frm, "m_childFrmsHT");
				MouseEventArgs at = At(frm, "44444444", 1);
				// Open Files again, cancelled: the plotted stacks keep their files.
				Timer cancel = new Timer();
				cancel.Interval = 300;
				cancel.Tick += delegate { foreach (Form f in Application.OpenForms) { if (!(f is frmMain)) { f.Close(); break; } } };
				cancel.Start();
				Logs.Call(frm, "mnuFileOpen_Click", frm, EventArgs.Empty);
				Logs.Call(frm, "OnMouseUp", at);
				cancel.Stop();
				frmCallStack child = (frmCallStack)childFrms["44444444"];
				Assert.Equal("StackId [44444444],  Variation [49900%], Values [100 -> 500 -> 0]", child.Text);
				// The clicked point is index 1, so the window opens the second file in time order.
				Assert.Equal(files[1], Logs.Get(child, "m_fileName"));
				DataTable frames = (DataTable)((DataGrid)Logs.Get(child, "dataGrid")).DataSource;
				Assert.Equal("CTask::Run", frames.Rows[1]["function"]);
				Assert.Equal(3, frames.Rows.Count);

				// A second click reuses the open window. Closing it removes its entry, so the next
				// click creates a new one.
				Logs.Call(frm, "OnMouseUp", at);
				Assert.Same(child, childFrms["44444444"]);
				child.Close();
				Assert.Null(childFrms["44444444"]);
				Logs.Call(frm, "OnMouseUp", at);
				Assert.NotSame(child, childFrms["44444444"]);
				((Form)childFrms["44444444"]).Close();
			}
		}

		[Fact]
		public void Resize_RedrawsToTheNewClientWidth()
		{
			using (frmMain frm = Shown())
			{
				Open(frm, 0, 1, 2);
				// m_ptMAX.X is 4 for three files, so file 1 lands a quarter of the way across: at
				// 800 wide, X = ClientRectangle.Width / 4.
				frm.Width = 800;
				Application.DoEvents();
				Assert.Equal(frm.ClientRectangle.Width / 4, ((Point[])((Hashtable)Logs.Get(frm, "m_ptsHT"))["33333333"])[0].X);
			}
		}

		[Fact]
		public void About_OpensTheAboutWindow()
		{
			using (frmMain frm = Shown())
			{
				Logs.Call(frm, "mnuAbout_Click", frm, EventArgs.Empty);
				Form about = Application.OpenForms["frmAbout"];
				Assert.True(about.Visible);
				about.Close();
			}
		}

		[Fact]
		public void Exit_EndsTheMainForm()
		{
			// Not wrapped in using, because the exit handler itself is expected to dispose the
			// form.
			frmMain frm = Shown();
			Logs.Call(frm, "mnuFileExit_Click", frm, EventArgs.Empty);
			Assert.True(frm.IsDisposed);
		}

		[Fact]
		public void HelpFile_IsShippedBesideTheProgramAsACompiledHelpFile()
		{
			string chm = Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "LDGrapherHelp.chm");
			byte[] head = new byte[4];
			using (FileStream fs = File.OpenRead(chm))
			{
				fs.Read(head, 0, 4);
			}
			// A compiled help file starts with the four ASCII bytes "ITSF".
			Assert.Equal("ITSF", Encoding.ASCII.GetString(head));
		}
	}
}
