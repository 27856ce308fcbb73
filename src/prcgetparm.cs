/*
 * Looks up one configuration value by its code in the Parametros table, and returns empty text
 * when no row has that code. The execute entries store the code, and initialize builds the data
 * store around one-element buffers. executePrivate then reads only the first matching row before
 * cleanup. prcgetparm__default holds the query and binds the code and the result columns.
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
	public class prcgetparm : GXProcedure
	{

		/// <summary>
		/// Owns a new context and loads the data stores, so IsMain makes cleanup close the
		/// connections.
		/// </summary>
		public prcgetparm( )
		{
			context = new GxContext( );
			DataStoreUtil.LoadDataStores( context);
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Shares the caller's context; its connections stay open after cleanup.
		/// </summary>
		public prcgetparm( IGxContext context )
		{
			this.context = context;
			this.IsMain = false;
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}

		public void execute( string aP0_parametroCode ,
                           out string aP1_ParametroValor )
		{
			this.AV8parametroCode = aP0_parametroCode;
			this.AV9ParametroValor = "" ;
			initialize();
			executePrivate();
			aP1_ParametroValor=this.AV9ParametroValor;
		}

		/// <summary>
		/// Function form of execute that returns the value; aprocesadortareas uses it to check
		/// GENERAR_LOG.
		/// </summary>
		public String executeUdp( string aP0_parametroCode )
		{
			this.AV8parametroCode = aP0_parametroCode;
			this.AV9ParametroValor = "" ;
			initialize();
			executePrivate();
			aP1_ParametroValor=this.AV9ParametroValor;
			return AV9ParametroValor ;
		}

		/// <summary>
		/// Runs a fresh instance on a thread pool thread without waiting for it. Exceptions on that
		/// thread are written to the event log and rethrown.
		/// </summary>
		public void executeSubmit( string aP0_parametroCode ,
                                 out string aP1_ParametroValor )
		{
			prcgetparm objprcgetparm;
			objprcgetparm = new prcgetparm();
			objprcgetparm.AV8parametroCode = aP0_parametroCode;
			objprcgetparm.AV9ParametroValor = "" ;
			objprcgetparm.context.SetSubmitInitialConfig(context);
			objprcgetparm.initialize();
			ThreadPool.QueueUserWorkItem(new WaitCallback(executePrivateCatch),objprcgetparm);
			aP1_ParametroValor=this.AV9ParametroValor;
		}

		private void executePrivateCatch(object stateInfo)
		{
			try
			{
				((prcgetparm)stateInfo).executePrivate();
			}
			catch (Exception e)
			{
				GXUtil.SaveToEventLog("Design", e);
				throw;
			}
		}

		private void executePrivate( )
		{
			// The loop reads at most one row: the first match is copied and the break leaves the
			// loop. When several rows share a code, the value is whichever row the query returns
			// first.
			AV12encontro = 0;
			/* Using cursor P000G2 */
			pr_default.execute(0, new Object[] {AV8parametroCode});
			while ( (pr_default.getStatus(0) != 101) )
			{
				A162ParametroCode = P000G2_A162ParametroCode[0];
				A163ParametroValor = P000G2_A163ParametroValor[0];
				AV12encontro = 1;
				AV9ParametroValor = A163ParametroValor;
				/* Exiting from a For First loop. */
				break;
			}
			pr_default.close(0);
			// AV12encontro is still 0 only when no row matched, and the value is then empty text.
			if ( AV12encontro == 0 )
			{
				AV9ParametroValor = "" ;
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
			// Row buffers filled by getResults; pr_default is built over them for cursor 0.
			P000G2_A162ParametroCode = new string[] {""} ;
			P000G2_A163ParametroValor = new string[] {""} ;
			A162ParametroCode = "";
			A163ParametroValor = "";
			pr_default = new DataStoreProvider(context, new prcgetparm__default(),
				new Object[][ ] {
					new Object[] {
					P000G2_A162ParametroCode, P000G2_A163ParametroValor
					}
				}
			);
			/* GeneXus formulas. */
			context.Gx_err = 0;
		}

		private short AV12encontro ;
		private string AV8parametroCode ;
		private string AV9ParametroValor ;
		private string A162ParametroCode ;
		private string A163ParametroValor ;
		private IGxDataStore dsDefault ;
		private IDataStoreProvider pr_default ;
		private string[] P000G2_A162ParametroCode ;
		private string[] P000G2_A163ParametroValor ;
		private string aP1_ParametroValor ;
	}

	public class prcgetparm__default : DataStoreHelperBase, IDataStoreHelper
	{
		public ICursor[] getCursors( )
		{
			cursorDefinitions();
			return new Cursor[] {
			new ForEachCursor(def[0])
			};
		}

		/// <summary>
		/// Built once, on the first getCursors call, and shared by all instances.
		/// </summary>
		private static CursorDef[] def;
		private void cursorDefinitions( )
		{
			if ( def == null )
			{
				Object[] prmP000G2;
				 // The code is bound as a varchar of up to 40 characters.
				 prmP000G2 = new Object[] {
				new Object[] {"@AV8parametroCode",SqlDbType.VarChar,40,0}
				};
				def= new CursorDef[] {
					new CursorDef("P000G2", "SELECT [ParametroCode], [ParametroValor] FROM [Parametros] WITH (NOLOCK) WHERE [ParametroCode] = @AV8parametroCode ORDER BY [ParametroCode] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP000G2, 1,0,false,true )
				};
			}
		}

		public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
		{
			switch ( cursor )
			{
				// Column 1 is the code and column 2 the value, each copied into element 0 of its
				// buffer.
				case 0 :
					((string[]) buf[0])[0] = rslt.getVarchar(1);
					((string[]) buf[1])[0] = rslt.getVarchar(2);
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
					// parms[0] is the code passed to pr_default.execute.
					stmt.SetParameter(1, (string)parms[0]);
					return;
			}
		}

	}

}
