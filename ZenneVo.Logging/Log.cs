using System;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Writes log entries to all configured log providers.
	/// </summary>
	public class Log
	{
		private static LogConfiguration	config_ = null;

		private Log()
		{
		}

		/// <summary>
		/// config_ is assigned only here, so the configuration loaded on first use of Log stays for
		/// the life of the AppDomain.
		/// </summary>
		static Log()
		{
			config_ = LogConfiguration.GetConfig();
			// A missing "ZenneVo.Logging/Log" section yields null; falling back to a new
			// configuration keeps config_ non-null for Providers and every loop below.
			if (config_ == null)
			{
				config_ = new LogConfiguration();
			}
		}

		/// <summary>
		/// The <see cref="Provider.ProviderCollection"/> of LogProviders.
		/// </summary>
		public static ProviderCollection Providers
		{
			get { return config_.Providers; }
		}

		/// <summary>
		/// Fails a log entry. A convenience method that creates a new LogEvent from the parameters.
		/// </summary>
		/// <param name="ex">The exception to write as a failure.</param>
		/// <param name="source">The source of the failure.</param>
		public static void Fail(Exception ex, string source)
		{
			// Logging never throws to the caller. Every exception is swallowed, but it also ends
			// the loop, so providers after a failing one get nothing for this entry.
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					// Takes a pooled instance, which must be handed back even when writing fails;
					// hence the inner finally.
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						// Inactive providers are skipped, but their instance is still returned to
						// the pool.
						if (provider.ActiveRoot)
							provider.Fail(ex, source);
					}
					finally
					{
						// Runs before the outer catch sees any exception from provider.Fail.
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		/// <summary>
		/// Fails a log entry. A convenience method that creates a new LogEvent from the parameters.
		/// </summary>
		/// <param name="ex">The exception to write as a failure.</param>
		/// <param name="source">The source of the failure.</param>
		/// <param name="category"></param>
		public static void Fail(Exception ex, string source, string category)
		{
			// Same pooling and exception rules as Fail(Exception, string).
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						if (provider.ActiveRoot)
							provider.Fail(ex, source, category);
					}
					finally
					{
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		/// <summary>
		/// Fails a log entry. A convenience method that creates a new LogEvent from the parameters.
		/// </summary>
		/// <param name="ex">The exception to write as a failure.</param>
		/// <param name="source">The source of the failure.</param>
		/// <param name="category"></param>
		/// <param name="details"></param>
		public static void Fail(Exception ex, string source, string category, string details)
		{
			// Same pooling and exception rules as Fail(Exception, string).
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						if (provider.ActiveRoot)
							provider.Fail(ex, source, category, details);
					}
					finally
					{
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		/// <summary>
		/// Writes a log entry. A convenience method that creates a new LogEvent from the parameters.
		/// </summary>
		/// <param name="level">The level of the log entry with respect to provider LevelCaptureThreshold settings.</param>
		/// <param name="source">The source of the log entry.</param>
		/// <param name="message">The message of the log entry.</param>
		public static void Write(int level, string source, string message)
		{
			// Same pooling and exception rules as Fail(Exception, string).
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						if (provider.ActiveRoot)
							provider.Write(level, source, message);
					}
					finally
					{
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		/// <summary>
		/// Writes a log entry. A convenience method that creates a new LogEvent from the parameters.
		/// </summary>
		/// <param name="level">The level of the log entry with respect to provider LevelCaptureThreshold settings.</param>
		/// <param name="source">The source of the log entry.</param>
		/// <param name="category"></param>
		/// <param name="message">The message of the log entry.</param>
		public static void Write(int level, string source, string category, string message)
		{
			// Same pooling and exception rules as Fail(Exception, string).
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						if (provider.ActiveRoot)
							provider.Write(level, source, category, message);
					}
					finally
					{
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		/// <summary>
		/// Writes a log entry. A convenience method that creates a new LogEvent from the parameters.
		/// </summary>
		/// <param name="level">The level of the log entry with respect to provider LevelCaptureThreshold settings.</param>
		/// <param name="source">The source of the log entry.</param>
		/// <param name="category"></param>
		/// <param name="message">The message of the log entry.</param>
		/// <param name="details"></param>
		public static void Write(int level, string source, string category, string message, string details)
		{
			// Same pooling and exception rules as Fail(Exception, string).
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						if (provider.ActiveRoot)
							provider.Write(level, source, category, message, details);
					}
					finally
					{
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

	
		/// <summary>
		/// Writes a log entry.
		/// </summary>
		/// <param name="item">The log entry to write.</param>
		public static void Write(LogEvent item)
		{
			// Same pooling and exception rules as Fail(Exception, string).
			try 
			{
				LogProvider provider = null;
				for (int i = 0; i < config_.Providers.Count; i++)
				{   
					provider = (LogProvider) config_.Providers[i].GetNextInstance();
					try
					{
						if (provider.ActiveRoot)
							provider.Write(item);
					}
					finally
					{
						provider.ReturnToPool();
					}
				}
			}
			catch
			{
				//do nothing
			}
		}


	}
}
