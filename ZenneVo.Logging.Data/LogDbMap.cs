using System;
using System.Data;
using ZenneVo.Data;

namespace ZenneVo.Logging.Data
{
	/// <summary>Encapsulates a mapping of the Logging DataStore.</summary>
	public class LogDbMap
	{
		private static LogDbMap singleton_ = null;

		/// <summary>
		/// The prototype procedure. Callers clone it before setting values, because every user of
		/// the map shares this instance.
		/// </summary>
		private Procedure saveProc_ = new Procedure("Logger_SaveLog");

		/// <summary>
		/// These fields serve as name keys. LogFactory uses each Name to find the matching slot in
		/// the procedure's parameter list.
		/// </summary>
		private Parameter levelParam_ = new Parameter("LogLevel", DbType.Int32);

		private Parameter sourceParam_ = new Parameter("LogSource", DbType.AnsiString, 100);

		private Parameter categoryParam_ = new Parameter("LogCategory", DbType.AnsiString, 100);

		private Parameter messageParam_ = new Parameter("LogMessage", DbType.AnsiString, 300);

		private Parameter detailsParam_ = new Parameter("LogDetails", DbType.AnsiString, 1500);

		private Parameter dateParam_ = new Parameter("LogDate", DbType.DateTime);

		/// <summary>Ctor</summary>
		private LogDbMap()
		{
			saveProc_.Parameters.Add(levelParam_.Clone());
			saveProc_.Parameters.Add(sourceParam_.Clone());
			saveProc_.Parameters.Add(categoryParam_.Clone());
			saveProc_.Parameters.Add(messageParam_.Clone());
			saveProc_.Parameters.Add(detailsParam_.Clone());
			saveProc_.Parameters.Add(dateParam_.Clone());
		}

		/// <summary>Gets a reference to the default map.</summary>
		public static LogDbMap Default
		{
			get
			{
				// Built on first access. Every later caller, including every LogFactory, gets this
				// same instance.
				if (singleton_ == null) singleton_ = new LogDbMap();
				return singleton_;
			}
		}

		/// <summary>Gets the procedure for saving log records.</summary>
		/// <remarks>This returns a reference to the prototype procedure.  Any changes made to this object will change the behavior for anyone using this map.</remarks>
		public Procedure SaveLogProcedure
		{
			get { return saveProc_; }
		}

		/// <summary>Gets the level parameter.</summary>
		public Parameter LevelParameter
		{
			get { return levelParam_; }
		}

		/// <summary>Gets the source parameter.</summary>
		public Parameter SourceParameter
		{
			get { return sourceParam_; }
		}
		
		/// <summary>Gets the category parameter.</summary>
		public Parameter CategoryParameter
		{
			get { return categoryParam_; }
		}

		/// <summary>Gets the message parameter.</summary>
		public Parameter MessageParameter
		{
			get { return messageParam_; }
		}

		/// <summary>Gets the details parameter.</summary>
		public Parameter DetailsParameter
		{
			get { return detailsParam_; }
		}

		/// <summary>Gets the log date parameter.</summary>
		public Parameter LogDateParameter
		{
			get { return dateParam_; }
		}
	}
}
