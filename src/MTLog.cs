/*
 * Appends text lines to an HTML-named log file whose name holds the month, day and year;
 * Initialize sets that name and writes a header, and before it runs Write appends to the default
 * file.
 */
using System;
using System.IO;

namespace MindTexPro
{
	public class MTLog
	{
		static string filepath = "MTLog.html";

		public static void Initialize()
		{
			var date = DateTime.Now;
			filepath = string.Format("MTLog_{0}.{1}.{2}.html", date.Month, date.Day, date.Year);

			using (var file = new StreamWriter(filepath, true))
			{
				file.WriteLine("MindTex 2 (2.0.0) Log\n");
				file.Close();
			}
		}

		public static void Write(string lines, LogLevel level)
		{
			using (var file = new StreamWriter(filepath, true))
			{
				file.WriteLine(lines);
				file.Close();
			}
		}
	}
}
