using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace LDGrapher.Tests
{
	/// <summary>
	/// Copies the test logs into a new folder whose name holds an underscore, with last-write
	/// times one minute apart in the given order, and reaches the forms' private members.
	/// </summary>
	internal static class Logs
	{
		public static ArrayList Copy(params string[] names)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ldg_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			ArrayList files = new ArrayList();
			DateTime time = new DateTime(2026, 1, 1, 10, 0, 0);
			foreach (string name in names)
			{
				string file = Path.Combine(dir, name);
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name), file);
				File.SetLastWriteTime(file, time);
				time = time.AddMinutes(1);
				files.Add(file);
			}
			return files;
		}

		public static object Get(object obj, string field)
		{
			return obj.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		public static void Set(object obj, string field, object value)
		{
			obj.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, value);
		}

		public static object Call(object obj, string method, params object[] args)
		{
			return obj.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
		}
	}
}
