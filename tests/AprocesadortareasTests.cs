/*
 * Runs the built task program end to end: each test writes a task file through ProgramRun, starts
 * the executable in a temporary folder, then polls the ran.txt times and the log until the
 * expected passes have happened. A task line pairs * or an hhmm-hhmm window with a script path,
 * and a D line pauses for a number of milliseconds.
 */
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace Tests
{
	[Collection("program")]
	public class AprocesadortareasTests
	{
		[Fact]
		public void LaunchesTheTaskFileProgramsAndLogsEachPass( )
		{
			using ProgramRun run = new ProgramRun();
			string script = run.Script("tarea");
			run.Start("*;" + script + "\n");
			ProgramRun.WaitUntil(() => run.Ran("tarea").Length > 0 && run.Log.Contains(" Finalizo Pasada: "), "a pass is logged");
			// The logged task line is the script path, two spaces, then the RUC passed as the
			// program's first argument.
			Assert.Contains("- Procesador de Tareas: \t" + script + "  20123456789", run.Log);
			Assert.Contains("- Procesador de Tareas: \t   0", run.Log);
		}

		[Fact]
		public void ASecondCopyEndsAndTheFirstGoesOn( )
		{
			using ProgramRun run = new ProgramRun();
			string tasks = "*;" + run.Script("tarea") + "\nD;200\n";
			Process first = run.Start(tasks);
			ProgramRun.WaitUntil(() => run.Ran("tarea").Length > 0, "the first copy runs");
			Process second = run.Start(tasks);
			// The second copy must stop by itself within 30 seconds, with exit code 0, while the
			// first keeps running.
			Assert.True(second.WaitForExit(30000));
			Assert.Equal(0, second.ExitCode);
			Assert.Contains("Esta corriendo ya en memoria", run.Output(second));
			Assert.False(first.HasExited);
		}

		[Fact]
		public void ADatabaseWithoutTheTablesEndsWithExitCode1( )
		{
			using ProgramRun run = new ProgramRun(tables: false);
			Process program = run.Start("*;" + run.Script("tarea") + "\n");
			Assert.Contains("no such table", run.Output(program));
			Assert.Equal(1, program.ExitCode);
		}

		[Fact]
		public void TaskFileRules( )
		{
			using ProgramRun run = new ProgramRun();
			// B's window runs past midnight and is expected never to run. Neither the missing path
			// nor the line without a semicolon may stop the pass from reaching C.
			run.Start("0000-2359;" + run.Script("A") + "\n2200-0200;" + run.Script("B") + "\n*;MISSING\nsin punto y coma\nD;1500\n*;" + run.Script("C") + "\n");
			ProgramRun.WaitUntil(() => run.Ran("C").Length >= 2, "two passes");
			double[] a = run.Ran("A"), c = run.Ran("C");
			Assert.Empty(run.Ran("B"));
			Assert.Contains(" No existe archivo: MISSING", run.Log);
			Assert.True(c[0] - a[0] >= 1.5, "D;1500 waits 1.5 s");
		}

		[Fact]
		public void WithLoggingOffProgramsRunAndNoLogIsWritten( )
		{
			using ProgramRun run = new ProgramRun(generarLog: "0");
			run.Start("*;" + run.Script("tarea") + "\nD;100\n");
			ProgramRun.WaitUntil(() => run.Ran("tarea").Length >= 2, "two passes");
			Assert.False(System.IO.File.Exists(run.LogFile));
		}

		[Fact]
		public void TheExtraHourFlagRepeatsOnlyTheFirstLine( )
		{
			using (ProgramRun run = new ProgramRun())
			{
				// Flag 1 is expected to repeat only the first line, so B stays at one run while A
				// reaches five.
				run.Start("*;" + run.Script("A") + "\n*;" + run.Script("B") + "\nD;100\n", flag: "1");
				ProgramRun.WaitUntil(() => run.Ran("A").Length >= 5, "A repeats");
				Assert.Single(run.Ran("B"));
			}
			using (ProgramRun run = new ProgramRun())
			{
				run.Start("*;" + run.Script("A") + "\n*;" + run.Script("B") + "\nD;100\n", flag: "0");
				ProgramRun.WaitUntil(() => run.Ran("A").Length >= 3 && run.Ran("B").Length >= 3, "both repeat");
			}
		}
	}
}
