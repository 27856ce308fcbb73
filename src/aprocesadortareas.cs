/*
 * Runs a task list read from a delimited text file, launching programs through the shell when each
 * line's condition holds, and then reads the file again in a repeating loop. Main or an execute
 * entry stores the company RUC, the file name and the flag in fields. executePrivate first stops
 * if another process with this program's name is counted, then looks up the company id. It then
 * loops over the file, handing each record to ProcesarLinea, which parses it and dispatches to
 * EjecutarPrograma. Log settings come from prcgetparm on every log write, and cleanup ends each
 * run.
 */
using GeneXus;
using System;
using System.Data;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using GeneXus.Programs;
using GeneXus.Application;
using GeneXus.Data.NTier.ADO;
using System.Threading;
namespace GeneXus.Programs
{
	public class aprocesadortareas : GXProcedure
	{
		/// <summary>
		/// Command-line entry: returns 0 when the run finishes, and 1 when any exception escapes,
		/// after writing the exception to the event log and the console.
		/// </summary>
		public static int Main( string[] args )
		{
			try
			{
				// An argument starting with \config: sets the configuration file name from the
				// text after its 8-character prefix and is dropped. The remaining arguments
				// therefore keep their positions: RUC, file name, flag.
				System.Collections.ArrayList filteredArgs = new System.Collections.ArrayList();
				foreach (string arg in args)
				{
					if (arg.StartsWith("\\config:")) GeneXus.Configuration.Config.ConfigFileName = arg.Substring(8);
					else filteredArgs.Add(arg);
				}
				args = (string[]) filteredArgs.ToArray(typeof(string));
				// A missing argument is read as empty text. The RUC and the flag are parsed as
				// numbers with '.' as the decimal separator.
				long aP0_EmpresaRUC = (long)(NumberUtil.Val( ((args.Length>0)?args[0]:""), "."));
				string aP1_NombreArchivo = ((args.Length>1)?args[1]:"") ;
				short aP2_sigohastaHora = (short)(NumberUtil.Val( ((args.Length>2)?args[2]:""), "."));
				new aprocesadortareas().execute(ref aP0_EmpresaRUC, ref aP1_NombreArchivo, ref aP2_sigohastaHora);
				return 0;
			}
			catch ( Exception e )
			{
				GXUtil.SaveToEventLog("Design", e);
				Console.WriteLine(e.ToString());
				return 1;
			}
		}

		/// <summary>
		/// Same argument parsing as Main, but without the \config: filter, and run on this
		/// instance.
		/// </summary>
		public void executeCmdLine( string[] args )
		{
			long aP0_EmpresaRUC = (long)(NumberUtil.Val( ((args.Length>0)?args[0]:""), "."));
			string aP1_NombreArchivo = ((args.Length>1)?args[1]:"") ;
			short aP2_sigohastaHora = (short)(NumberUtil.Val( ((args.Length>2)?args[2]:""), "."));
			execute(ref aP0_EmpresaRUC, ref aP1_NombreArchivo, ref aP2_sigohastaHora);
		}
		/// <summary>
		/// Standalone construction: owns a new context and loads the data stores, so IsMain makes
		/// cleanup close the connections.
		/// </summary>
		public aprocesadortareas( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Nested construction: shares the caller's context, and cleanup leaves its connections
		/// open.
		/// </summary>
		public aprocesadortareas( IGxContext context )
		{
			this.context = context;
			this.IsMain = false;
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}

		/// <summary>
		/// Copies the arguments into fields, resets state through initialize and runs. The ref
		/// parameters receive the field values back afterwards.
		/// </summary>
		public void execute( ref long aP0_EmpresaRUC ,
                           ref string aP1_NombreArchivo ,
                           ref short aP2_sigohastaHora )
		{
			this.AV12EmpresaRUC = aP0_EmpresaRUC;
			this.AV24NombreArchivo = aP1_NombreArchivo;
			this.AV29sigohastaHora = aP2_sigohastaHora;
			initialize();
			executePrivate();
			aP0_EmpresaRUC=this.AV12EmpresaRUC;
			aP1_NombreArchivo=this.AV24NombreArchivo;
			aP2_sigohastaHora=this.AV29sigohastaHora;
		}

		public short executeUdp( ref long aP0_EmpresaRUC ,
                                 ref string aP1_NombreArchivo )
		{
			this.AV12EmpresaRUC = aP0_EmpresaRUC;
			this.AV24NombreArchivo = aP1_NombreArchivo;
			this.AV29sigohastaHora = aP2_sigohastaHora;
			initialize();
			executePrivate();
			aP0_EmpresaRUC=this.AV12EmpresaRUC;
			aP1_NombreArchivo=this.AV24NombreArchivo;
			aP2_sigohastaHora=this.AV29sigohastaHora;
			return AV29sigohastaHora ;
		}

		/// <summary>
		/// Runs a fresh instance on a thread pool thread, using a copy of this context's submit
		/// configuration. The call returns without waiting, and exceptions on that thread are
		/// logged by executePrivateCatch instead of reaching the caller.
		/// </summary>
		public void executeSubmit( ref long aP0_EmpresaRUC ,
                                 ref string aP1_NombreArchivo ,
                                 ref short aP2_sigohastaHora )
		{
			aprocesadortareas objaprocesadortareas;
			objaprocesadortareas = new aprocesadortareas();
			objaprocesadortareas.AV12EmpresaRUC = aP0_EmpresaRUC;
			objaprocesadortareas.AV24NombreArchivo = aP1_NombreArchivo;
			objaprocesadortareas.AV29sigohastaHora = aP2_sigohastaHora;
			objaprocesadortareas.context.SetSubmitInitialConfig(context);
			objaprocesadortareas.initialize();
			ThreadPool.QueueUserWorkItem(new WaitCallback(executePrivateCatch),objaprocesadortareas);
			aP0_EmpresaRUC=this.AV12EmpresaRUC;
			aP1_NombreArchivo=this.AV24NombreArchivo;
			aP2_sigohastaHora=this.AV29sigohastaHora;
		}

		private void executePrivateCatch(object stateInfo)
		{
			try
			{
				((aprocesadortareas)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				Console.WriteLine(e.ToString());
			}
		}

		private void executePrivate( )
		{
			// A count above 1 means another process with this name is running besides this one, so
			// this run posts a message and stops.
			nombrePgm = "aProcesadorTareas";
			new verificasiestaenejecucion(context ).execute( ref  nombrePgm, out  AV15estacorriendo) ;
			if ( AV15estacorriendo > 1 )
			{
				GX_msglist.addItem("Esta corriendo ya en memoria");
				cleanup();
				return  ;
			}
			// Company lookup: AV8EmpresaId ends as the id of the last row whose RUC matches, or 1
			// when no row matches.
			AV36encontro = 0;
			/* Using cursor P008S2 */
			pr_default.execute(0, new Object[] {AV12EmpresaRUC});
			while ( (pr_default.getStatus(0) != 101) )
			{
				A169EmpresaRUC = P008S2_A169EmpresaRUC[0];
				A1EmpresaId = P008S2_A1EmpresaId[0];
				AV36encontro = 1;
				AV8EmpresaId = A1EmpresaId;
				pr_default.readNext(0);
			}
			pr_default.close(0);
			if ( AV36encontro == 0 )
			{
				AV8EmpresaId = 1;
			}
			// AV20i is set to 1 and not changed in this class, so passes over the file repeat
			// until a run ends through cleanup.
			AV20i = 1;
			while ( AV20i > 0 )
			{
				// Reset on each pass, so the first record of the file again sets the saved program
				// and the one-hour deadline.
				AV25PrimeraLinea = true;
				// Opens the file with a 1024 record length, a comma field separator and a
				// double-quote delimiter. Each record is read as one text field of up to 250
				// characters, and its quotes are stripped.
				AV21retLectura = ((short)(context.FileIOInstance.dfropen(AV24NombreArchivo, 1024, ",", "\"", "")));
				while ( context.FileIOInstance.dfrnext() == 0 )
				{
					AV21retLectura = ((short)(context.FileIOInstance.dfrgtxt(out  AV27Reg, 250)));
					AV27Reg = StringUtil.StringReplace( AV27Reg, "\"", "");
					ProcesarLinea( ) ;
					if (returnInSub) 
					{
						cleanup();
						return  ;
					}
				}
				AV21retLectura = ((short)(context.FileIOInstance.dfrclose()));
				// With the flag at 1, after each pass the program from the file's first record
				// runs again and again until the clock passes the deadline, which is one hour
				// after that record was read.
				if ( AV29sigohastaHora == 1 )
				{
					while (DateTimeUtil.Now( context)<=AV30SumoUnaHora)
					{
						AV26que = AV16guardoQue;
						EjecutarPrograma( ) ;
						if (returnInSub) 
						{
							cleanup();
							return  ;
						}
					}
				}
				// When parameter GENERAR_LOG trims to 1, a pass-end line and a dashed separator
				// are written to LogTAREAS.txt in the folder named by parameter LOGS. The pass-end
				// line carries the date, the time and the program description.
				if ( StringUtil.StrCmp(StringUtil.Trim( new prcgetparm(context).executeUdp( "GENERAR_LOG")), "1") == 0 )
				{
					new prcgetparm(context ).execute(  "LOGS", out  AV9archivo) ;
					AV9archivo = StringUtil.Trim( AV9archivo) + "LogTAREAS.txt";
					AV28ret = ((short)(context.FileIOInstance.dfwopen(AV9archivo, "", "", 1, "ANSI")));
					AV31TextAux = context.localUtil.TToC( DateTimeUtil.Now( context), 10, 8, 0, 3, "/", ":", " ") + "- " + StringUtil.Trim( AV37Pgmdesc) + ": " + StringUtil.Chr( 9) + " Finalizo Pasada: ";
					AV28ret = ((short)(context.FileIOInstance.dfwptxt(AV31TextAux, 0)));
					AV28ret = ((short)(context.FileIOInstance.dfwnext()));
					AV31TextAux = "----------------------------------------------------";
					AV28ret = ((short)(context.FileIOInstance.dfwptxt(AV31TextAux, 0)));
					AV28ret = ((short)(context.FileIOInstance.dfwnext()));
					AV28ret = ((short)(context.FileIOInstance.dfwclose()));
				}
			}
			cleanup();
		}

		/// <summary>
		/// Splits the record at its first ';' into a condition (AV11cuando) and a program
		/// (AV26que). Example 0800-1730;tarea.bat: the length is 19 and the ';' is at 10. The
		/// condition is characters 1 to 9. The program starts at 11 for 19-10+1 = 10 characters,
		/// which covers the 9 that are left.
		/// </summary>
		protected void ProcesarLinea( )
		{
			AV23largo = (short)(StringUtil.Len( AV27Reg));
			AV22posSeparador = (short)(StringUtil.StringSearch( AV27Reg, ";", 1));
			AV33posicion = (short)(AV22posSeparador-1);
			AV11cuando = StringUtil.Substring( AV27Reg, 1, AV33posicion);
			AV33posicion = (short)(AV22posSeparador+1);
			AV32largoQue = (short)(AV23largo-AV22posSeparador+1);
			AV26que = StringUtil.Substring( AV27Reg, AV33posicion, AV32largoQue);
			// Only the first record of a pass saves its program and sets the deadline to now plus
			// 3600 seconds.
			if ( AV25PrimeraLinea )
			{
				AV16guardoQue = AV26que;
				AV25PrimeraLinea = false;
				AV30SumoUnaHora = DateTimeUtil.TAdd( DateTimeUtil.Now( context), 3600);
			}
			// A condition of '*' runs the program on every pass.
			if ( StringUtil.StrCmp(AV11cuando, "*") == 0 )
			{
				EjecutarPrograma( ) ;
				if (returnInSub) return;
			}
			else if ( StringUtil.StrCmp(AV11cuando, "D") == 0 )
			{
				// A condition of 'D' reads the second field as a pause in milliseconds: D;5000
				// waits five seconds before the next record.
				AV14ESPERA = (int)(NumberUtil.Val( AV26que, "."));
				System.Threading.Thread.Sleep(AV14ESPERA);
			}
			else if ( StringUtil.StrCmp(StringUtil.Substring( AV11cuando, 1, 1), "0") == 0 || StringUtil.StrCmp(StringUtil.Substring( AV11cuando, 1, 1), "1") == 0 || StringUtil.StrCmp(StringUtil.Substring( AV11cuando, 1, 1), "2") == 0 )
			{
				// A condition starting with 0, 1 or 2 is read as an HHMM-HHMM window. In
				// 0800-1730, characters 1 to 4 give 800 and characters 6 to 9 give 1730. The
				// current time is encoded as hour*100+minute, so 14:05 is 1405, which falls
				// inside, and the program runs. Both ends of the window count.
				AV19horaIni = (short)(NumberUtil.Val( StringUtil.Substring( AV11cuando, 1, 4), "."));
				AV18HoraFin = (short)(NumberUtil.Val( StringUtil.Substring( AV11cuando, 6, 4), "."));
				AV17horaactual = (short)(DateTimeUtil.Hour( DateTimeUtil.Now( context))*100+DateTimeUtil.Minute( DateTimeUtil.Now( context)));
				if ( AV17horaactual >= AV19horaIni && AV17horaactual <= AV18HoraFin )
				{
					EjecutarPrograma( ) ;
					if (returnInSub) return;
				}
			}
		}

		/// <summary>
		/// Launches AV26que through the shell when that file exists. If logging is on, it writes
		/// two lines: the command text with the RUC as a 12-wide number, and the value returned by
		/// the shell as a 4-wide number. A missing file is only logged.
		/// </summary>
		protected void EjecutarPrograma( )
		{
			GX_msglist.addItem(AV26que);
			if ( context.FileExists( AV26que) == 1 )
			{
				AV10Comando = AV26que+" "+StringUtil.Str( AV12EmpresaRUC, 12, 0);
				AV13ErrorShell = (short)(GXUtil.Shell(AV26que, 1));
				if ( StringUtil.StrCmp(StringUtil.Trim( new prcgetparm(context).executeUdp( "GENERAR_LOG")), "1") == 0 )
				{
					new prcgetparm(context ).execute(  "LOGS", out  AV9archivo) ;
					AV9archivo = StringUtil.Trim( AV9archivo) + "LogTAREAS.txt";
					// The log file is opened, written and closed within each block, so every entry
					// is a separate open.
					AV28ret = ((short)(context.FileIOInstance.dfwopen(AV9archivo, "", "", 1, "ANSI")));
					AV31TextAux = context.localUtil.TToC( DateTimeUtil.Now( context), 10, 8, 0, 3, "/", ":", " ") + "- " + StringUtil.Trim( AV37Pgmdesc) + ": " + StringUtil.Chr( 9) + StringUtil.Trim( AV10Comando);
					AV28ret = ((short)(context.FileIOInstance.dfwptxt(AV31TextAux, 0)));
					AV28ret = ((short)(context.FileIOInstance.dfwnext()));
					AV31TextAux = context.localUtil.TToC( DateTimeUtil.Now( context), 10, 8, 0, 3, "/", ":", " ") + "- " + StringUtil.Trim( AV37Pgmdesc) + ": " + StringUtil.Chr( 9) + StringUtil.Str( AV13ErrorShell, 4, 0);
					AV28ret = ((short)(context.FileIOInstance.dfwptxt(AV31TextAux, 0)));
					AV28ret = ((short)(context.FileIOInstance.dfwnext()));
					AV28ret = ((short)(context.FileIOInstance.dfwclose()));
				}
			}
			else
			{
				if ( StringUtil.StrCmp(StringUtil.Trim( new prcgetparm(context).executeUdp( "GENERAR_LOG")), "1") == 0 )
				{
					new prcgetparm(context ).execute(  "LOGS", out  AV9archivo) ;
					AV9archivo = StringUtil.Trim( AV9archivo) + "LogTAREAS.txt";
					AV28ret = ((short)(context.FileIOInstance.dfwopen(AV9archivo, "", "", 1, "ANSI")));
					AV31TextAux = context.localUtil.TToC( DateTimeUtil.Now( context), 10, 8, 0, 3, "/", ":", " ") + "- " + StringUtil.Trim( AV37Pgmdesc) + ": " + StringUtil.Chr( 9) + " No existe archivo: " + AV26que;
					AV28ret = ((short)(context.FileIOInstance.dfwptxt(AV31TextAux, 0)));
					AV28ret = ((short)(context.FileIOInstance.dfwnext()));
					AV28ret = ((short)(context.FileIOInstance.dfwclose()));
				}
			}
		}

		/// <summary>
		/// Closes cursors, closes the connections only when this instance owns its context, then
		/// calls exitApplication. Every exit path of executePrivate goes through here.
		/// </summary>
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

		/// <summary>
		/// The one-element arrays are the row buffers the data store fills for cursor 0 on each
		/// read. They must exist before pr_default is built around them.
		/// </summary>
		public override void initialize( )
		{
			P008S2_A169EmpresaRUC = new long[1] ;
			P008S2_A1EmpresaId = new long[1] ;
			AV27Reg = "";
			AV30SumoUnaHora = DateTime.MinValue;
			AV26que = "";
			AV16guardoQue = "";
			AV9archivo = "";
			AV31TextAux = "";
			AV37Pgmdesc = "";
			AV11cuando = "";
			AV10Comando = "";
			nombrePgm = "";
			pr_default = new DataStoreProvider(context, new aprocesadortareas__default(),
				new Object[][ ] {
					new Object[] {
					P008S2_A169EmpresaRUC, P008S2_A1EmpresaId
					}
				}
			);
			// Program description shown in every log line.
			AV37Pgmdesc = "Procesador de Tareas";
			/* GeneXus formulas. */
			context.Gx_err = 0;
		}

		/// <summary>
		/// A value of 1 makes the run repeat the first record's program for an hour after each
		/// pass.
		/// </summary>
		private short AV29sigohastaHora ;
		private short AV15estacorriendo ;
		private short AV36encontro ;
		private short AV20i ;
		private short AV21retLectura ;
		private short AV28ret ;
		private short AV23largo ;
		private short AV22posSeparador ;
		private short AV33posicion ;
		private short AV32largoQue ;
		private short AV19horaIni ;
		private short AV18HoraFin ;
		private short AV17horaactual ;
		private short AV13ErrorShell ;
		private int AV14ESPERA ;
		private long AV12EmpresaRUC ;
		/// <summary>
		/// Columns of the current Empresa row, copied from the cursor buffers.
		/// </summary>
		private long A169EmpresaRUC ;
		private long A1EmpresaId ;
		private long AV8EmpresaId ;
		private string AV27Reg ;
		private string AV37Pgmdesc ;
		private string nombrePgm ;
		/// <summary>
		/// Deadline: the read time of the first record plus one hour.
		/// </summary>
		private DateTime AV30SumoUnaHora ;
		private bool AV25PrimeraLinea ;
		/// <summary>
		/// Checked after each EjecutarPrograma call; when true, the run stops through cleanup.
		/// </summary>
		private bool returnInSub ;
		private string AV24NombreArchivo ;
		private string AV26que ;
		/// <summary>
		/// Program from the first record of the current pass.
		/// </summary>
		private string AV16guardoQue ;
		private string AV9archivo ;
		private string AV31TextAux ;
		private string AV11cuando ;
		private string AV10Comando ;
		private IGxDataStore dsDefault ;
		private short aP2_sigohastaHora ;
		private IDataStoreProvider pr_default ;
		private long[] P008S2_A169EmpresaRUC ;
		private long[] P008S2_A1EmpresaId ;
	}

	/// <summary>
	/// Defines and binds the single Empresa query that aprocesadortareas runs through its
	/// pr_default.
	/// </summary>
	public class aprocesadortareas__default : DataStoreHelperBase, IDataStoreHelper
	{
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new Cursor[] {
			new ForEachCursor(def[0])
			};
		}

		/// <summary>
		/// Shared by all instances and built on the first getCursors call.
		/// </summary>
		private static CursorDef[] def;
		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				Object[] prmP008S2;
				 // The RUC is bound as a 12-digit decimal with no fractional part.
				 prmP008S2 = new Object[] {
				new Object[] {"@AV12EmpresaRUC",SqlDbType.Decimal,12,0}
				};
				def= new CursorDef[] {
					new CursorDef("P008S2", "SELECT [EmpresaRUC], [EmpresaId] FROM [Empresa] WITH (NOLOCK) WHERE [EmpresaRUC] = @AV12EmpresaRUC ORDER BY [EmpresaRUC] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP008S2, 100,0,false,false )
				};
			}
		}

		public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
		{
			switch ( cursor )
			{
				// Copies column 1 (EmpresaRUC) and column 2 (EmpresaId) into element 0 of the
				// buffers given at initialize.
				case 0 :
					((long[]) buf[0])[0] = rslt.getLong(1);
					((long[]) buf[1])[0] = rslt.getLong(2);
					return;
			}
		}

		public void setParameters( int cursor ,
                                 IFieldSetter stmt ,
                                 Object[] parms )
		{
			switch ( cursor )
			{
				case 0 :
					// parms[0] is the RUC passed to pr_default.execute.
					stmt.SetParameter(1, (long)parms[0]);
					return;
			}
		}

	}

}
