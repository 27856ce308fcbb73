/*
 * Counts the running processes whose name matches the given program name, ignoring case, and hands
 * the count back. No data store is read: execute stores the name, executePrivate walks the process
 * list, and cleanup ends the run.
 */
using GeneXus;
using System;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Programs;
using GeneXus.Application;
using GeneXus.Data.NTier.ADO;
using System.Threading;
using System.Diagnostics;
namespace GeneXus.Programs
{
	public class verificasiestaenejecucion : GXProcedure
	{

		/// <summary>
		/// Loads the data stores but reads none; IsMain makes cleanup close the context's
		/// connections.
		/// </summary>
		public verificasiestaenejecucion( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		public verificasiestaenejecucion( IGxContext context )
		{
			this.context = context;
			this.IsMain = false;
		}

		public void release( )
		{
		}

		public void execute( ref string aP0_NombrePgm ,
                           out short aP1_corriendo )
		{
			this.AV9NombrePgm = aP0_NombrePgm;
			this.AV8corriendo = 0 ;
			initialize();
			executePrivate();
			aP0_NombrePgm=this.AV9NombrePgm;
			aP1_corriendo=this.AV8corriendo;
		}

		/// <summary>
		/// Function form of execute that returns the count.
		/// </summary>
		public short executeUdp( ref string aP0_NombrePgm )
		{
			this.AV9NombrePgm = aP0_NombrePgm;
			this.AV8corriendo = 0 ;
			initialize();
			executePrivate();
			aP0_NombrePgm=this.AV9NombrePgm;
			aP1_corriendo=this.AV8corriendo;
			return AV8corriendo ;
		}

		/// <summary>
		/// Counts on a thread pool thread without waiting. Exceptions on that thread are written to
		/// the event log and rethrown.
		/// </summary>
		public void executeSubmit( ref string aP0_NombrePgm ,
                                 out short aP1_corriendo )
		{
			verificasiestaenejecucion objverificasiestaenejecucion;
			objverificasiestaenejecucion = new verificasiestaenejecucion();
			objverificasiestaenejecucion.AV9NombrePgm = aP0_NombrePgm;
			objverificasiestaenejecucion.AV8corriendo = 0 ;
			objverificasiestaenejecucion.context.SetSubmitInitialConfig(context);
			objverificasiestaenejecucion.initialize();
			ThreadPool.QueueUserWorkItem(new WaitCallback(executePrivateCatch),objverificasiestaenejecucion);
			aP0_NombrePgm=this.AV9NombrePgm;
			aP1_corriendo=this.AV8corriendo;
		}

		private void executePrivateCatch(object stateInfo)
		{
			try
			{
				((verificasiestaenejecucion)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				throw;
			}
		}

		private void executePrivate( )
		{
			// The calling process is included when its name matches. With a single copy running,
			// the count is therefore 1, which is why aprocesadortareas stops only when the count
			// is above 1.
			Process[] hndlProcesos = Process.GetProcesses();
			AV8corriendo = 0 ;
			foreach (Process objProceso in hndlProcesos)
			{
				// Process.ProcessName carries no file extension, so the name to match has none
				// either.
				if ( string.Equals(objProceso.ProcessName, AV9NombrePgm, StringComparison.OrdinalIgnoreCase) )
				{
					AV8corriendo = (short)(AV8corriendo+1);
				}
			}
			cleanup();
		}

		public void cleanup( )
		{
			CloseOpenCursors();

			if ( IsMain )
			{
				context.CloseConnections();
			}
			exitApplication();
		}

		protected void CloseOpenCursors( )
		{
		}

		public override void initialize( )
		{
			/* GeneXus formulas. */
			context.Gx_err = 0;
		}

		private short AV8corriendo ;
		private string AV9NombrePgm ;
		private string aP0_NombrePgm ;
		private short aP1_corriendo ;
	}

}
