using ZenneVo.Data;

namespace ZenneVo.Logging.Data
{
	/// <summary>Data Access Factory for logging.</summary>
	public class LogFactory
	{
		LogDbMap dbMap_ = null;
		
		DataProvider manager_ = null;

		/// <summary>Ctor</summary>
		public LogFactory()
		{
			dbMap_ = LogDbMap.Default;
		}

		/// <summary>Ctor.</summary>
		/// <param name="manager">Manager to use.</param>
		public LogFactory(DataProvider manager) : this()
		{
			manager_ = manager;
		}
		
		/// <summary>Gets or sets the manager to use for the factory.</summary>
		public DataProvider Manager
		{
			get { return manager_; }
			set { manager_ = value; }
		}

		/// <summary>Writes an item to the log.</summary>
		/// <param name="item">Item to write.</param>
		public bool WriteLogEntry(LogEvent item)
		{
			// The parameterless constructor leaves the manager null, so Manager must be set before
			// writing.
			if (manager_ == null) throw new System.InvalidOperationException("The factory has not yet been initialized.");

			// Values go on a clone so the shared prototype from LogDbMap holds no per-entry
			// values.
			Procedure proc = dbMap_.SaveLogProcedure.Clone();
			proc.Parameters.Find(dbMap_.LevelParameter.Name).Value = item.Level;
			proc.Parameters.Find(dbMap_.SourceParameter.Name).Value = item.Source;
			proc.Parameters.Find(dbMap_.CategoryParameter.Name).Value = item.Category;
			proc.Parameters.Find(dbMap_.MessageParameter.Name).Value = item.Message;
			proc.Parameters.Find(dbMap_.DetailsParameter.Name).Value = item.Details;
			proc.Parameters.Find(dbMap_.LogDateParameter.Name).Value = item.Timestamp;

			int result = manager_.ExecuteNonQuery(proc);
			// Only exactly one affected row counts as success. Zero or several rows return false.
			return (result == 1);
		}
	}
}
