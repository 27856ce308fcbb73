/*
 * Calls two procedures inside the test process itself. prcgetparm reads the values ProgramRun puts
 * in the Parametros table and gives an empty string for an unknown code. verificasiestaenejecucion
 * counts running processes by name.
 */
using System.Diagnostics;
using System.IO;
using GeneXus.Application;
using GeneXus.Programs;
using Xunit;

namespace Tests
{
	[Collection("program")]
	public class ProcedureTests
	{
		[Fact]
		public void PrcgetparmReadsAParameterByItsCode( )
		{
			using ProgramRun run = new ProgramRun();
			GeneXus.Configuration.Config.ConfigFileName = run.Config;
			new prcgetparm().execute("LOGS", out string logs);
			Assert.Equal(run.Dir + "/", logs);
			Assert.Equal("1", new prcgetparm().executeUdp("GENERAR_LOG"));
			Assert.Equal("", new prcgetparm().executeUdp("NO_EXISTE"));
		}

		[Fact]
		public void VerificasiestaenejecucionCountsProcessesByNameIgnoringCase( )
		{
			using ProgramRun run = new ProgramRun();
			string copy = Path.Combine(run.Dir, "duermetest");
			File.Copy("/bin/sleep", copy);
			File.SetUnixFileMode(copy, UnixFileMode.UserRead | UnixFileMode.UserExecute);
			Process[] sleepers = { Process.Start(copy, "60"), Process.Start(copy, "60") };
			// The name differs in case from the copied file, so a count of 2 shows that case is
			// ignored; once both are killed, the count falls to 0.
			string name = "DuermeTest";
			new verificasiestaenejecucion(new GxContext()).execute(ref name, out short running);
			Assert.Equal(2, running);
			foreach (Process sleeper in sleepers)
			{
				sleeper.Kill();
				sleeper.WaitForExit();
			}
			new verificasiestaenejecucion(new GxContext()).execute(ref name, out running);
			Assert.Equal(0, running);
		}
	}
}
