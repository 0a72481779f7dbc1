using System;
using System.Collections.Specialized;
using System.Text;
using System.Web.Mail;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Sends log events as emails.
	/// </summary>
	public class EmailLogProvider:LogProvider
	{
		#region Attributes

		/// <summary>
		/// The fields start empty and the setters turn null into empty, so Write can test Length
		/// and concatenate without null checks.
		/// </summary>
		private string smtpServerName_=string.Empty;
		private string toAddresses_=string.Empty;
		private string fromAddresses_=string.Empty;
		private string messageFooter_=string.Empty;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailLogProvider" />
		/// class.
		/// </summary>
		public EmailLogProvider(){}

		#endregion


		#region Properties

		/// <summary>
		/// Gets or sets the name of the SMTP server to use when
		/// sending log event emails.
		/// </summary>
		/// <value>String contain domain name of SMTP server.</value>
		public string SmtpServerName
		{
			get{return smtpServerName_;}
			set
			{
				if(value==null)
				{
					smtpServerName_=string.Empty;
				}
				else
				{
					smtpServerName_=value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the recipient email addresses of the log
		/// event emails.
		/// </summary>
		/// <value>String containing email addresses.</value>
		public string ToAddresses
		{
			get{return toAddresses_;}
			set
			{
				if(value==null)
				{
					toAddresses_=string.Empty;
				}
				else
				{
					toAddresses_=value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the sender email addresses of the log
		/// event emails.
		/// </summary>
		/// <value>String containing email addresses.</value>
		public string FromAddresses
		{
			get{return fromAddresses_;}
			set
			{
				if(value==null)
				{
					fromAddresses_=string.Empty;
				}
				else
				{
					fromAddresses_=value;
				}
			}
		}

		
		/// <summary>
		/// Gets or sets the text or HTML message that is
		/// used as the footer of each log event email.
		/// </summary>
		/// <value>String containing the footer text.</value>
		public string MessageFooter
		{
			get{return messageFooter_;}
			set
			{
				if(value==null)
				{
					messageFooter_=string.Empty;
				}
				else
				{
					messageFooter_=value;
				}
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Initializes the specified provider instance with the
		/// specified name and configuration values.
		/// </summary>
		/// <param name="name">A friendly name for this provider.</param>
		/// <param name="configValue">
		/// The provider specific configuration values to use when
		/// initializing the provider instance.
		/// </param>
		public override void Initialize(string name, NameValueCollection configValue)
		{
			//call base
			base.Initialize(name,configValue);

			//get smtp server name
			string val=configValue["SmtpServerName"];
			if(val!=null && val.Length>0)
			{
				// A missing or empty config value leaves the current value unchanged. Present
				// values are trimmed before they are stored.
				SmtpServerName=val.Trim();
			}

			//get to addresses
			val=configValue["ToAddresses"];
			if(val!=null && val.Length>0)
			{
				ToAddresses=val.Trim();
			}

			//get from addesses
			val=configValue["FromAddresses"];
			if(val!=null && val.Length>0)
			{
				FromAddresses=val.Trim();
			}

			//get message footer
			val=configValue["MessageFooter"];
			if(val!=null && val.Length>0)
			{
				MessageFooter=val.Trim();
			}
		}

		
		/// <summary>
		/// Sends a log event as an email.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		public override void Write(LogEvent item)
		{
			// Errors while building or sending the mail go to HandleException. The event is then
			// lost rather than retried.
			try
			{
				//check filter
				Provider.Provider provider=FilterManager.Providers[this.FilterName];
				// With no filter registered under FilterName, every event is mailed.
				if(provider!=null)
				{
					//borrow instance
					FilterProvider filter=(FilterProvider)provider.GetNextInstance();
					// The filter goes back to the pool even when Accept throws, so a failing
					// filter does not keep its instance.
					try
					{
						if(!filter.Accept(item))
							return;
					}
					finally
					{
						//return filter so it can be reused by another thread
						filter.ReturnToPool();
					}
				}

				//create message
				MailMessage message=new MailMessage();
				message.From=this.fromAddresses_;
				message.To=this.toAddresses_;
				// With Source "Db" and an empty Category, the subject is "Db : ".
				message.Subject=item.Source+" : "+item.Category;

				// 2048 is only the starting capacity. The builder grows for longer details or
				// footers.
				StringBuilder sb=new StringBuilder(2048);
				sb.Append("Source: ");
				sb.Append(item.Source);
				sb.Append(Environment.NewLine);
				sb.Append("Category: ");
				sb.Append(item.Category);
				sb.Append(Environment.NewLine);
				sb.Append("Message: ");
				sb.Append(item.Message);
				sb.Append(Environment.NewLine);
				sb.Append("Details: ");
				sb.Append(item.Details);
				sb.Append(Environment.NewLine);
				// The second line break leaves a blank line between the event fields and the
				// footer.
				sb.Append(Environment.NewLine);
				sb.Append(this.messageFooter_);
				message.Body=sb.ToString();

				// Lower numbers are more severe. Up to 256 gives High, up to 512 gives Normal, and
				// anything above gives Low, including Info, Verbose and the int.MaxValue default
				// level.
				if(item.Level<=Level.Error)
					message.Priority=MailPriority.High;
				else if(item.Level<=Level.Warning)
					message.Priority=MailPriority.Normal;
				else
					message.Priority=MailPriority.Low;
				
				//set smtp server
				if(smtpServerName_.Length>0)
					SmtpMail.SmtpServer=smtpServerName_;

				//send email
				SmtpMail.Send(message);
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}

		#endregion
	}
}
