using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests
{
	/// <summary>Tests that start the program never run at once: the single-instance check would stop
	/// the second copy.</summary>
	[CollectionDefinition("program", DisableParallelization = true)]
	public class ProgramCollection
	{
	}

	/// <summary>A temporary folder with its own database made from src/schema.sql, its own settings
	/// file and the copies of the program started there.</summary>
	public sealed class ProgramRun : IDisposable
	{
		public readonly string Dir = Directory.CreateTempSubdirectory("tareas").FullName;
		public string Config => Path.Combine(Dir, "client.exe.config");
		public string LogFile => Path.Combine(Dir, "LogTAREAS.txt");
		private readonly Dictionary<Process, StringBuilder> started = new Dictionary<Process, StringBuilder>();

		public ProgramRun( string generarLog = "1", bool tables = true )
		{
			string database = Path.Combine(Dir, "tareas.db");
			File.WriteAllText(Config, "<configuration><connectionStrings><add name=\"Default\" connectionString=\"Data Source=" + database + "\"/></connectionStrings></configuration>");
			if (!tables) return;
			using SqliteConnection connection = new SqliteConnection("Data Source=" + database + ";Pooling=False");
			connection.Open();
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + "INSERT INTO Parametros VALUES ('GENERAR_LOG', @log), ('LOGS', @logs);";
			command.Parameters.AddWithValue("@log", generarLog);
			command.Parameters.AddWithValue("@logs", Dir + "/");
			command.ExecuteNonQuery();
		}

		/// <summary>An executable script that appends its name and the time to ran.txt.</summary>
		public string Script( string name )
		{
			string path = Path.Combine(Dir, name);
			File.WriteAllText(path, "#!/bin/sh\necho " + name + " $(date +%s.%N) >> '" + Path.Combine(Dir, "ran.txt") + "'\n");
			File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			return path;
		}

		/// <summary>The times at which the script of that name ran, in seconds.</summary>
		public double[] Ran( string name )
		{
			string ran = Path.Combine(Dir, "ran.txt");
			if (!File.Exists(ran)) return new double[0];
			return File.ReadAllLines(ran).Select(line => line.Split(' ')).Where(part => part.Length == 2 && part[0] == name)
				.Select(part => double.Parse(part[1], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}

		public string Log => File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

		/// <summary>Starts the built program as its own executable, as the README does.</summary>
		public Process Start( string tasks, string ruc = "20123456789", string flag = "0", string config = null )
		{
			File.WriteAllText(Path.Combine(Dir, "tareas.txt"), tasks);
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "aprocesadortareas"))
			{
				WorkingDirectory = Dir,
				RedirectStandardOutput = true
			};
			foreach (string arg in new[] { ruc, "tareas.txt", flag, "\\config:" + (config ?? Config) }) info.ArgumentList.Add(arg);
			Process process = Process.Start(info);
			StringBuilder output = started[process] = new StringBuilder();
			process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
			process.BeginOutputReadLine();
			return process;
		}

		/// <summary>What the program wrote to its output until it ended.</summary>
		public string Output( Process process )
		{
			process.WaitForExit();
			return started[process].ToString();
		}

		public static void WaitUntil( Func<bool> condition, string what )
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 60, "timed out waiting until " + what);
				Thread.Sleep(100);
			}
		}

		public void Dispose( )
		{
			foreach (Process process in started.Keys)
			{
				if (!process.HasExited) process.Kill(true);
				process.WaitForExit();
			}
			Directory.Delete(Dir, true);
		}
	}
}
