using System;

namespace ZenneVo.Logging
{
	/// <summary>
	/// An log event (log record) containing the data required to record an log entry. 
	/// </summary>
	[Serializable]
	public class LogEvent
	{
		/// <summary>
		/// int.MaxValue is above every named level, so an event that never had its level set reads
		/// as "Verbose" and is mailed with Low priority.
		/// </summary>
		private int level_ = int.MaxValue;
		private string source_ = string.Empty;
		private string category_ = string.Empty;
		private string message_ = string.Empty;
		private string details_ = string.Empty;
		/// <summary>
		/// The timestamp is local time taken when the event is constructed, not when it is written.
		/// Queued or batched events keep their creation time.
		/// </summary>
		private DateTime timestamp_ = DateTime.Now;

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		public LogEvent()
		{
		}

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		/// <param name="ex">The exception cause of a failure.</param>
		/// <param name="source">The source of the log event.</param>
		public LogEvent(Exception ex, string source)
		{
			// ex is dereferenced, so a null exception throws NullReferenceException from the
			// constructor.
			this.Level = Logging.Level.Error;
			Source = source;
			Message = ex.Message;
			// ToString includes the exception type, message and stack trace, so Details repeats
			// the Message text.
			Details = ex.ToString();
		}

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		/// <param name="ex">The exception cause of a failure.</param>
		/// <param name="source">The source of the log event.</param>
		/// <param name="category">The logical category of the log event.</param>
		public LogEvent(Exception ex, string source, string category)
		{
			this.Level = Logging.Level.Error;
			Source = source;
			Category = category;
			Message = ex.Message;
			Details = ex.ToString();
		}

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		/// <param name="ex">The exception cause of a failure.</param>
		/// <param name="source">The source of the log event.</param>
		/// <param name="category">The logical category of the log event.</param>
		/// <param name="details">The detailed description of the log event.</param>
		public LogEvent(Exception ex, string source, string category, string details)
		{
			this.Level = Logging.Level.Error;
			Source = source;
			Category = category;
			Message = ex.Message;
			// Here the caller's details replace ex.ToString(), so the stack trace is kept only if
			// the caller includes it.
			Details = details;
		}

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		/// <param name="level">The caller provided level. This can be any value.</param>
		/// <param name="source">The source of the log event.</param>
		/// <param name="message">The message of the log event.</param>
		public LogEvent(int level, string source, string message)
		{
			// The level is stored as given with no range check. Any int is allowed, and
			// Level.GetName maps it into a band.
			this.Level = level;
			Source = source;
			Message = message;
		}

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		/// <param name="level">The caller provided level. This can be any value.</param>
		/// <param name="source">The source of the log event.</param>
		/// <param name="category">The logical category of the log event.</param>
		/// <param name="message">The message of the log event.</param>
		public LogEvent(int level, string source, string category, string message)
		{
			this.Level = level;
			Source = source;
			Category = category;
			Message = message;
		}

		/// <summary>
		/// Constructs a new LogEvent.
		/// </summary>
		/// <param name="level">The caller provided level. This can be any value.</param>
		/// <param name="source">The source of the log event.</param>
		/// <param name="category">The logical category of the log event.</param>
		/// <param name="message">The message of the log entry.</param>
		/// <param name="details">The detailed description of the log entry.</param>
		public LogEvent(int level, string source, string category, string message, string details)
		{
			this.Level = level;
			Source = source;
			Category = category;
			Message = message;
			Details = details;
		}

		/// <summary>
		/// The level of the log entry.
		/// </summary>
		public int Level
		{	
			get {return level_;}
			set {level_ = value;}
		}

		/// <summary>
		/// The source of the log entry.
		/// </summary>
		public string Source
		{	
			get {return source_;}
			// Null is stored as empty, and the same holds for Category, Message and Details. The
			// providers rely on this when they read Length or concatenate without null checks.
			set {if (value == null) {source_ = string.Empty;} else {source_ = value;}}
		}

		/// <summary>
		/// The category of the log entry.
		/// </summary>
		public string Category
		{	
			get {return category_;}
			set {if (value == null) {category_ = string.Empty;} else {category_ = value;}}
		}

		/// <summary>
		/// The message of the log entry.
		/// </summary>
		public string Message
		{	
			get {return message_;}
			set {if (value == null) {message_ = string.Empty;} else {message_ = value;}}
		}

		/// <summary>
		/// The detailed description of the log entry.
		/// </summary>
		public string Details
		{	
			get {return details_;}
			set {if (value == null) {details_ = string.Empty;} else {details_ = value;}}
		}

		/// <summary>
		/// The timestamp of the log entry.
		/// </summary>
		public DateTime Timestamp
		{	
			get {return timestamp_;}
			set {timestamp_ = value;}
		}

	}
}
