/*
 * Checks LDGrapher's handling of copied log files, the per-view points and variations it computes,
 * and SortedHashValue's ordering. Processed() builds each grapher from three logs of process 1234
 * whose last-write times ascend one minute apart.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace LDGrapher.Tests
{
	public class GrapherTests
	{
		private static LDGrapher Processed()
		{
			LDGrapher ldg = new LDGrapher();
			ldg.Process(Logs.Copy("app_1234_1.xml", "app_1234_2.xml", "app_1234_3.xml"));
			return ldg;
		}

		[Fact]
		public void Process_OneFile_IsRefused()
		{
			Exception ex = Assert.Throws<Exception>(() => new LDGrapher().Process(Logs.Copy("app_1234_1.xml")));
			Assert.Equal("At least two or more input files are required.", ex.Message);
		}

		[Fact]
		public void Process_TwoProcessesInAFolderWithAnUnderscore_AreRefused()
		{
			// The two files differ in the number between underscores, while the copy folder's own
			// name also holds an underscore.
			Exception ex = Assert.Throws<Exception>(() => new LDGrapher().Process(Logs.Copy("app_1234_1.xml", "app_5678_1.xml")));
			Assert.StartsWith("Selected files are not for the same process.", ex.Message);
		}

		[Fact]
		public void Process_FilesWithEqualTimes_AreAllKeptInTimeOrder()
		{
			ArrayList files = Logs.Copy("app_1234_1.xml", "app_1234_2.xml", "app_1234_3.xml");
			DateTime later = File.GetLastWriteTime((string)files[2]).AddMinutes(1);
			// Files 1 and 2 get the same time, a minute after file 3's. File 3 must sort first,
			// and both tied files must stay in the list, which Process reorders in place.
			File.SetLastWriteTime((string)files[0], later);
			File.SetLastWriteTime((string)files[1], later);
			ArrayList given = new ArrayList(new object[] {files[1], files[0], files[2]});

			new LDGrapher().Process(given);

			Assert.Equal(3, given.Count);
			Assert.Equal(files[2], given[0]);
			Assert.Contains(files[0], given.ToArray());
			Assert.Contains(files[1], given.ToArray());
		}

		[Fact]
		public void GetPoints_PlotsEachViewsStatisticAndKeepsTheTopStacks()
		{
			LDGrapher ldg = Processed();
			ArrayList ids = new ArrayList();
			Hashtable pts = new Hashtable();

			ldg.YParam = LDGrapher.NUMOFALLOCS;
			// ids and pts are refilled on each call. Each X is the file's position from 1, and
			// each Y is the statistic chosen by YParam.
			ldg.GetPoints(ref ids, ref pts);
			Assert.Equal(new Point[] {new Point(1, 10), new Point(2, 20), new Point(3, 0)}, (Point[])pts["44444444"]);

			ldg.YParam = LDGrapher.TOTALSIZE;
			ldg.GetPoints(ref ids, ref pts);
			Assert.Equal(new Point[] {new Point(1, 0), new Point(2, 200), new Point(3, 600)}, (Point[])pts["22222222"]);

			ldg.YParam = LDGrapher.TOTALSIZEDIFF;
			// Keeps only the two top-ranked stacks, in the same ranking the form shows for the
			// percent-difference view.
			ldg.NumOfStacksToDraw = 2;
			ldg.GetPoints(ref ids, ref pts);
			Assert.Equal(new object[] {"33333333", "0A1B2C3D"}, ids.ToArray());
			Assert.Equal(new Point[] {new Point(1, 4000), new Point(2, 9100), new Point(3, 9000)}, (Point[])pts["33333333"]);
		}

		[Fact]
		public void GetVariation_IsTheGrowthRatioAsAPercent()
		{
			LDGrapher ldg = Processed();
			ldg.YParam = LDGrapher.NUMOFALLOCS;
			Assert.Equal("1900", ldg.GetVariation("44444444"));
			// The result is a whole-percent string and depends on YParam: stack 33333333 gives
			// -100 by allocation count but 100 by size difference.
			Assert.Equal("-100", ldg.GetVariation("33333333"));
			ldg.YParam = LDGrapher.TOTALSIZE;
			Assert.Equal("300", ldg.GetVariation("0A1B2C3D"));
			ldg.YParam = LDGrapher.TOTALSIZEDIFF;
			Assert.Equal("100", ldg.GetVariation("33333333"));
		}

		[Fact]
		public void SortedHashValue_OrdersKeysByValue()
		{
			Hashtable ht = new Hashtable();
			ht.Add("a", 2);
			ht.Add("b", 30);
			ht.Add("c", 5);
			// Without a comparer the keys come out by descending value (30, 5, 2). With
			// Comparer.Default the order is ascending.
			Assert.Equal(new object[] {"b", "c", "a"}, new SortedHashValue(ht).Cast<object>().ToArray());
			Assert.Equal(new object[] {"a", "c", "b"}, new SortedHashValue(ht, Comparer.Default).Cast<object>().ToArray());
		}
	}
}
