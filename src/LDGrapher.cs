/*
 * Compares several XML memory-allocation logs from the same process and picks the call stacks
 * whose allocation count or total size grew the most, then turns them into graph points. Process
 * sorts the files by last-write time, Load reads each file into a per-stack array with one slot
 * per file, and Filter stores each stack's max/min growth ratio and size difference. GetPoints
 * then walks those growth tables in descending order through SortedHashValue, and reads the metric
 * chosen in YParam. It also sets the axis maximums exposed by numAllocsMAX and totalSizeMAX.
 * Process must run before GetPoints or GetVariation.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml;


namespace LDGrapher
{
	/// <summary>
	/// One log file's figures for one stack; slots for files that lacked the stack stay all zero.
	/// </summary>
	public struct STACK
	{
		public int numallocs;
		public int size;
		public int totalsize;
	}

	/// <summary>
	/// Enumerates a Hashtable's keys ordered by their values; the ordering is built fresh on each
	/// GetEnumerator call, so later table changes do not affect a running enumeration.
	/// </summary>
	public class SortedHashValue: IEnumerable
	{
		private Hashtable hashtable;
		private IComparer comparer;
		public SortedHashValue(Hashtable hashtable) 
		{
			this.hashtable = hashtable;
		}
		public SortedHashValue(Hashtable hashtable, IComparer comparer) 
		{
			this.hashtable = hashtable;
			this.comparer = comparer;
		}
		public IEnumerator GetEnumerator()
		{
			return new SortedHashValueEnumerator(hashtable, comparer);

		}

		internal class SortedHashValueEnumerator: IEnumerator
		{
			private ArrayList items = new ArrayList();
			private int currentItem;

			internal SortedHashValueEnumerator(Hashtable hashtable, IComparer comparer)
			{
				// Create a list of SortedHashValueItem objects
				foreach(object key in hashtable.Keys)
				{
					SortedHashValueItem item = new SortedHashValueItem(hashtable, key, comparer);
					items.Add(item);
				}
				// Starts before the first item, so MoveNext must be called before Current is read.
				this.currentItem = -1;

				// Sort items
				items.Sort();
			}

			public void Reset()
			{
				currentItem = -1;
			}

			public bool MoveNext() 
			{
				currentItem++;
				if(currentItem == items.Count)
				{
					// No more items
					return false;
				} 
				else 
				{
					return true;
				}
			}

			public object Current 
			{
				get 
				{
					// Return the key
					SortedHashValueItem item = (SortedHashValueItem) items[currentItem];
					return item.Key;
				}
			}
		}

		/// <summary>
		/// Pairs a key with its table so the list sort compares values while the enumerator still
		/// returns keys.
		/// </summary>
		internal class SortedHashValueItem: IComparable
		{
			private Hashtable hashtable;
			private object key;
			private IComparer comparer;

			public SortedHashValueItem(Hashtable hashtable, object key, IComparer comparer) 
			{
				this.hashtable = hashtable;
				this.key = key;
				this.comparer = comparer;
			}

			public object Key 
			{
				get 
				{
					return key;
				}
			}

			/// <summary>
			/// With a comparer the values sort ascending by it. Without one, the other value is
			/// compared to ours, which reverses the order so the largest value comes first. For
			/// example, values 10 and 3 give 3.CompareTo(10) &lt; 0, so 10 sorts ahead.
			/// </summary>
			public int CompareTo(object object2) 
			{
				SortedHashValueItem rhs = (SortedHashValueItem) object2;
				object ourObject = hashtable[key];
				object otherObject = rhs.hashtable[rhs.key];

				if(comparer != null)
				{
					return comparer.Compare(ourObject, otherObject);
				} 
				else 
				{
					// Items must be comparable
					IComparable ourIComparable = (IComparable) otherObject;
					return ourIComparable.CompareTo(ourObject);
				}
			}
		}
	}

	public class LDGrapher
	{
		#region Params
		/// <summary>
		/// These constants are the accepted YParam values; statTYPE uses the same numbers so its
		/// members can be cast to int for YParam.
		/// </summary>
		public const int NUMOFALLOCS = 10;
		public const int TOTALSIZE = 20;
		public const int TOTALSIZEDIFF = 21;
		public const int SIZE = 30;
		public enum statTYPE
		{
			NumAllocs = NUMOFALLOCS,
			TotalSizePerc = TOTALSIZE,
			TotalSizePercDiff = TOTALSIZEDIFF
		}
		#endregion

		#region Hash Tables and Vars
		/// <summary>
		/// Maps a stack id to a STACK array indexed by file position, after the files are sorted by
		/// date.
		/// </summary>
		private Hashtable m_stacksHT = new Hashtable();
		private ArrayList m_fileList = null;
		/// <summary>
		/// These three tables hold only stacks that passed Filter. Their values are the max/min
		/// ratio, or the max-min difference, and SortedHashValue orders by them.
		/// </summary>
		private Hashtable m_numAllocsHT = new Hashtable();
		private Hashtable m_totalSizeHT = new Hashtable();
		private Hashtable m_totalSizeDiffHT = new Hashtable();
		/// <summary>
		/// X is the file count plus one, and Y is the rounded axis ceiling from the last GetPoints
		/// call.
		/// </summary>
		private Point m_numAllocsMaxPT;
		private Point m_totalSizeMaxPT;
		public int NUMOFSTACKS_TODRAW = 20;
		private int YPARAM;
		public int YParam
		{
			get{return YPARAM;}
			set{YPARAM = value;}
		}

		public int NumOfStacksToDraw
		{
			get{return NUMOFSTACKS_TODRAW;}
			set{NUMOFSTACKS_TODRAW = value;}
		}

		public Point numAllocsMAX
		{
			get{return m_numAllocsMaxPT;}
		}
		public Point totalSizeMAX
		{
			get{return m_totalSizeMaxPT;}
		}
		#endregion

		public void ClearMembers()
		{
			m_stacksHT.Clear();
			m_numAllocsHT.Clear();
			m_totalSizeHT.Clear();
			m_totalSizeDiffHT.Clear();

			m_numAllocsMaxPT.X = m_numAllocsMaxPT.Y = 0;
			m_totalSizeMaxPT.X = m_totalSizeMaxPT.Y = 0;
		}
		#region Dispose
		public void Dispose()
		{
			ClearMembers();
			m_stacksHT = null;
			m_numAllocsHT = null;
			m_totalSizeHT = null;
			m_totalSizeDiffHT = null;
		}
		#endregion

		#region Process Functions
		/// <summary>
		/// Sorts the caller's list in place, loads every file and filters the stacks. Fewer than
		/// two files, or null, throws before any file is read.
		/// </summary>
		public void Process(ArrayList inFileNames)
		{			
			ClearMembers();

			if((inFileNames != null) && (inFileNames.Count > 1))
			{
				m_fileList = inFileNames;
				SortFilesByModifiedDate();

				m_numAllocsMaxPT.X = inFileNames.Count + 1;
				m_totalSizeMaxPT.X = inFileNames.Count + 1;
			}
			else
			{
				throw (new Exception("At least two or more input files are required."));
			}

			Load();

			Filter();		
		}

		private void SortFilesByModifiedDate()
		{
			// Sorted in place, since m_fileList is also the caller's list; files with the same
			// last-write time are all kept, in name order.
			m_fileList.Sort(new ModifiedDateComparer());
		}

		private class ModifiedDateComparer: IComparer
		{
			public int Compare(object x, object y)
			{
				int res = File.GetLastWriteTime((String)x).CompareTo(File.GetLastWriteTime((String)y));
				// Ties in last-write time fall back to an ordinal name comparison, so the order is
				// stable between runs.
				return (res != 0) ? res : String.CompareOrdinal((String)x, (String)y);
			}
		}

		private void Load()
		{
			String prevFileNameInFILENAMETag = null;
			String prevPIDinPIDTag = null;
			bool needToCheckPIDinFileNames = false;

			int index=0;
			for(int i=0; i<m_fileList.Count; i++)
			{
				XmlTextReader reader = new XmlTextReader(m_fileList[i].ToString());
				// With no resolver, external references in the log are not fetched.
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;

				string filenameintag = null;
				string pidintag = null;
				string numallocs = null;
				string size = null;
				string totalsize = null;

				try
				{
					while(reader.Read())
					{
						if(reader.MoveToContent() == XmlNodeType.Element)
						{
							// A STACK element's attributes are held until the next STACKID, so the
							// id must follow its STACK element in the file.
							if(reader.Name == "STACK")
							{
								numallocs = reader.GetAttribute("numallocs");
								size= reader.GetAttribute("size");
								totalsize = reader.GetAttribute("totalsize");
							}
							else if(reader.Name == "STACKID")
							{
								String stackid = reader.ReadString();						
								// Each new stack gets one slot per file; a missing attribute
								// reaches Convert.ToInt32 as null and is stored as 0.
								if (m_stacksHT[stackid] == null)
								{
									STACK[] sa = new STACK[m_fileList.Count];							
									m_stacksHT.Add(stackid, sa);
								}
								STACK[] oldsa = (STACK[]) m_stacksHT[stackid];
								oldsa[index].numallocs = Convert.ToInt32(numallocs);					
								oldsa[index].size = Convert.ToInt32(size);					
								oldsa[index].totalsize = Convert.ToInt32(totalsize);					
							}
							else if(reader.Name == "FILENAME")
							{
								filenameintag = reader.ReadString();						
							}
							else if(reader.Name == "PID")
							{
								pidintag = reader.ReadString();
							}
						}
					}
				}
				finally
				{
					// Closed on a malformed log too, so the file is not left locked.
					reader.Close();
				}

				// The first file with a FILENAME or PID tag sets the baseline. Any later mismatch
				// is checked once more against the file names after all files are read.
				if(prevFileNameInFILENAMETag == null && prevPIDinPIDTag == null)
				{
					prevFileNameInFILENAMETag = filenameintag;
					prevPIDinPIDTag = pidintag;
				}
				else if(filenameintag != prevFileNameInFILENAMETag || pidintag != prevPIDinPIDTag)
				{
					needToCheckPIDinFileNames = true;
				}

				index++;
				reader = null;
			}

			if(needToCheckPIDinFileNames)
			{
				bool res = VerifyPIDinFileNames();
				if(!res)
				{
					throw (new Exception("Selected files are not for the same process. Either the SUMMARY_INFO is missing or the log file names are altered manually. Verify the files and choose again."));
				}
			}			

		}

		private bool VerifyPIDinFileNames()
		{
			String prevPIDinFileName = null;

			String fileName = null;
			for(int i=0; i<m_fileList.Count; i++)
			{
				fileName = Path.GetFileName(m_fileList[i].ToString());
				string pid = null;
				int ind = 0;
				int endInd = 0;

				// The PID is taken as the text between the first and second underscore of the file
				// name.
				ind = fileName.IndexOf("_",0);
				// A missing underscore, or one at position 0, fails the check. For
				// "app_1234_x.xml" the underscores fall at 3 and 8, giving the PID "1234".
				if(ind <= 0)
				{
					return false;				
				}
		
				endInd = fileName.IndexOf("_", ind+1);
				if(endInd <= 0)
				{
					return false;
				}
		
				pid = fileName.Substring(ind+1, endInd-(ind+1));
				if(prevPIDinFileName == null)
				{
					prevPIDinFileName = pid;
				}
				else if(pid != prevPIDinFileName)
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// For each stack, the lowest and highest value across the files are found; a minimum of 0
		/// is treated as 1 so the division cannot fail.
		/// </summary>
		private void Filter()
		{

			foreach(String stackid in m_stacksHT.Keys)
			{
				STACK[] sa = (STACK[]) m_stacksHT[stackid];

				int min=0;
				int max=0;

				for(int i=0; i<sa.Length; i++)
				{
					int numallocs = sa[i].numallocs;

					if(i == 0)
					{
						min = max = numallocs;
					}
				
					if(min > numallocs)
					{
						min = numallocs;
					}

					if(max < numallocs)
					{
						max = numallocs;
					}
				}

				if(min == 0)
				{
					min = 1;
				}
				// Integer division drops stacks that grew by less than twice: 4 and 6 give 6/4 = 1
				// and are left out, while 0 and 10 give 10/1 = 10 and are kept.
				if(max !=0 &&(max/min != 1))
				{
					m_numAllocsHT.Add(stackid, max/min);
				}

				min = max = 0;
				for (int i=0;i<sa.Length;i++)
				{
					int totalsize = sa[i].totalsize;
					if (i==0)
					{
						min = max = totalsize;
					}
					if (min>totalsize)
					{
						min = totalsize;
					}
					if (max<totalsize)
					{
						max = totalsize;
					}
				}
				if (min==0)
				{
					min = 1;
				}
				if (max!=0 && (max/min != 1))
				{
					m_totalSizeHT.Add(stackid, max/min);
					// The difference uses the adjusted minimum, so totals 0 and 300 store 299.
					m_totalSizeDiffHT.Add(stackid, max-min);
				}
			}			
		}

		/// <summary>
		/// Fills the list with up to NumOfStacksToDraw stack ids, biggest growth first, and fills
		/// the table with one point per file. X runs 1..file count and Y is the raw value.
		/// </summary>
		public void GetPoints(ref ArrayList ptsAL, ref Hashtable ptsHT)
		{
			if(ptsHT != null)
			{
				ptsHT.Clear();
			}

			if(ptsAL != null)
			{
				ptsAL.Clear();
			}

			try
			{				
				int num = 0;
				int max = 0;
				Hashtable srcHT = null;
				switch(YPARAM)
				{
					case (NUMOFALLOCS):
						srcHT = m_numAllocsHT;
						break;	
					case (TOTALSIZE):
						srcHT = m_totalSizeHT;
						break;
					case (TOTALSIZEDIFF):
						srcHT = m_totalSizeDiffHT;
						break;
					default:
						throw (new Exception("param should be numofallocs or totalsize (%, -)"));
						
				}

				foreach(String stackid in new SortedHashValue(srcHT))
				{
					STACK[] sa = (STACK[])m_stacksHT[stackid];

					Point[] pta = new Point[sa.Length];
				
					for(int i=0; i<sa.Length; i++)
					{
						pta[i].X = i+1;
						switch(YPARAM)
						{
							case (NUMOFALLOCS):					
								pta[i].Y = sa[i].numallocs;
								break;
							case (TOTALSIZE):
								pta[i].Y = sa[i].totalsize;
								break;
							case (TOTALSIZEDIFF):
								// The difference view still plots each file's total size; only the
								// ranking uses the difference.
								pta[i].Y = sa[i].totalsize;
								break;
						}

						if(pta[i].Y > max)
						{
							max = pta[i].Y;
						}
					}

					ptsHT.Add(stackid, pta);								

					ptsAL.Add(stackid);
					num++;
					if(num >= NUMOFSTACKS_TODRAW)
					{
						break;
					}
				}

				// Rounds the highest plotted Y up to a power of ten, then to a quarter or half of
				// it. For example, 340 gives 1000, and since 0.34 < 0.5 the result is 500; 200
				// gives 1000, and since 0.2 < 0.25 the result is 250.
				float floor = (float)Math.Pow(10, (int)(Math.Log10(max)+1));
				if((max/floor) < 0.25)
				{
					floor = floor/4;
				} 
				else if((max/floor) < 0.50)
				{
					floor = floor/2;
				}

				// Both size views share the total-size maximum.
				switch(YPARAM)
				{
					case (NUMOFALLOCS):
						m_numAllocsMaxPT.Y = (int) floor;
						break;
					case (TOTALSIZE):
						m_totalSizeMaxPT.Y = (int) floor;
						break;
					case (TOTALSIZEDIFF):
						m_totalSizeMaxPT.Y = (int) floor;
						break;
				}

				return;
			
			}
			catch(Exception ex)
			{
				// Any failure is rethrown as a plain Exception whose message is prefixed with the
				// method name.
				throw (new Exception("LDGrapher.GetPoints: " + ex.Message));
			}
		}
		#endregion

		/// <summary>
		/// Returns the growth as a percent, computed as (ratio - 1) * 100, so a ratio of 3 gives
		/// "200". A stack absent from the table reads as 0 and gives "-100".
		/// </summary>
		public String GetVariation(String stackid)
		{
			switch(YPARAM)
			{
				case (NUMOFALLOCS):
					return (((Convert.ToDouble(m_numAllocsHT[stackid])-1)*100).ToString());
				case (TOTALSIZE):
					return (((Convert.ToDouble(m_totalSizeHT[stackid])-1)*100).ToString());
				case (TOTALSIZEDIFF):
					// The difference view reports the ratio from the total-size table, not the
					// stored difference.
					return (((Convert.ToDouble(m_totalSizeHT[stackid]) -1)*100).ToString());
				default:
					return "";
			}
		}
	}
}
