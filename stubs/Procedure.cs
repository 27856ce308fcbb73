// Stand-in for the GeneXus .NET runtime, which can't be had here: the base of a procedure and
// the helpers for text, numbers, dates and the operating system that procedures call.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using GeneXus.Application;

namespace GeneXus.Procedure
{
	/// <summary>A command-line program's messages go to standard output, a line each.</summary>
	public class MessageList
	{
		public void addItem( string text ) => Console.WriteLine(text);
	}

	public abstract class GXProcedure
	{
		protected IGxContext context;
		protected bool IsMain;
		protected MessageList GX_msglist = new MessageList();

		public abstract void initialize( );

		/// <summary>Called procedures run it too, so it leaves the process to end when Main returns.</summary>
		protected void exitApplication( )
		{
		}
	}
}

namespace GeneXus
{
	public static class NumberUtil
	{
		/// <summary>The number at the start of the text, 0 where there is none.</summary>
		public static decimal Val( string text, string decimalPoint )
		{
			string number = Regex.Match(text, @"^\s*[-+]?\d*(" + Regex.Escape(decimalPoint) + @"\d*)?").Value.Trim().Replace(decimalPoint, ".");
			decimal.TryParse(number, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value);
			return value;
		}
	}

	public static class StringUtil
	{
		public static int Len( string text ) => text.Length;

		/// <summary>The 1-based position of find from start on, 0 when it is not there.</summary>
		public static int StringSearch( string text, string find, int start ) => text.IndexOf(find, start - 1, StringComparison.Ordinal) + 1;

		/// <summary>From the 1-based position, at most length characters; kept within the text.</summary>
		public static string Substring( string text, int from, int length )
		{
			int begin = Math.Min(Math.Max(from - 1, 0), text.Length);
			return text.Substring(begin, Math.Min(Math.Max(length, 0), text.Length - begin));
		}

		public static string StringReplace( string text, string find, string replacement ) => text.Replace(find, replacement);
		public static int StrCmp( string left, string right ) => string.CompareOrdinal(left, right);
		public static string Trim( string text ) => text.Trim();
		public static string Chr( int code ) => ((char)code).ToString();

		/// <summary>The number with that many decimals, right-aligned in length characters.</summary>
		public static string Str( decimal number, int length, int decimals ) => Math.Round(number, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture).PadLeft(length);
	}

	public static class DateTimeUtil
	{
		public static DateTime Now( IGxContext context ) => DateTime.Now;
		public static DateTime TAdd( DateTime dt, int seconds ) => dt.AddSeconds(seconds);
		public static int Hour( DateTime dt ) => dt.Hour;
		public static int Minute( DateTime dt ) => dt.Minute;
	}

	public static class GXUtil
	{
		/// <summary>Runs the program at that path, waiting for it to end when modal is 1. 0 when it ran,
		/// 1 when it could not be started.</summary>
		public static int Shell( string path, int modal )
		{
			try
			{
				using Process process = Process.Start(path);
				if (modal == 1) process.WaitForExit();
				return 0;
			}
			catch (Win32Exception)
			{
				return 1;
			}
		}

		/// <summary>There is no event log here, so the source and the exception go to standard error.</summary>
		public static void SaveToEventLog( string source, Exception e ) => Console.Error.WriteLine(source + ": " + e);
	}
}
