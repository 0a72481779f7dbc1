using System;
using System.Collections.Specialized;
using System.Threading;

namespace ZenneVo.Provider
{
	/// <summary>
	/// Base for pooled providers. Once the pool calls PoolInitialize, a one-shot timer marks the
	/// instance timed out after timeOut_ seconds unless it is rearmed first.
	/// </summary>
	public class ProviderBase : IDisposable
	{
		private string name_ = null;
		private Provider pool_ = null;
		/// <summary>
		/// Seconds. The timer does not exist until PoolInitialize runs, so for an instance that was
		/// never pooled ResetTimer and ReturnToPool leave the timer alone.
		/// </summary>
		private int timeOut_ = 300;
		private Timer timer_ = null;
		private bool isDisposed_ = false;
		private bool timedOut_ = false;
		/// <summary>
		/// Cleans up any allocated resources.
		/// </summary>
		~ProviderBase() 
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Returnsthe Name of the Provider
		/// </summary>
		public virtual string Name
		{
			get{return this.name_;}
		}

		/// <summary>
		/// Returns the assembly's version number for the provider.
		/// </summary>
		public virtual string ComponentVersion
		{
			get
			{
				// Reads the assembly of the runtime type, so a subclass in another assembly
				// reports its own version.
				return this.GetType().Assembly.GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Returns the data source version that the provider is designed to work with.
		/// </summary>
		public virtual string DataSourceVersion
		{
			get
			{
				return this.ComponentVersion;
			}
		}

		/// <summary>
		/// Returns whether the object has timed out for its scope or not.
		/// </summary>
		public bool TimedOut
		{
			get{return this.timedOut_;}
		}

		public bool IsDisposed
		{
			get {return this.isDisposed_;}
		}

		internal void PoolInitialize(
			Provider pool, int timeOut)
		{
			pool_ = pool;
			timeOut_ = timeOut;
			// The due time is in milliseconds: 300 seconds gives 300000 ms. A period of -1 means
			// it fires only once. timeOut above 2147483 overflows the product.
			this.timer_ = new Timer(new TimerCallback(TimeoutCallback), null, timeOut_ * 1000, -1);
		}

		public virtual void Initialize(string name, NameValueCollection configValue)
		{
			return;
		}

		public virtual StringCollection Install()
		{
			return null;
		}

		public virtual StringCollection UnInstall()
		{
			return null;
		}

		/// <summary>
		/// Resets the timer.
		/// </summary>
		internal void ResetTimer()
		{
			//Test to see if we are disposed first.
			if (this.isDisposed_)
			{
				// The timer is already disposed by now, so rearming it is refused.
				throw new ObjectDisposedException("The Provider has already been disposed.");
			}
	
			if (this.timer_ != null)
				this.timer_.Change(this.timeOut_ * 1000, -1);

			// The flag is cleared only after the timer has been rearmed.
			timedOut_ = false;
		}

		/// <summary>
		/// Returns the current instance to the pool.
		/// </summary>
		public void ReturnToPool()
		{
			if (this.pool_ != null)
			{
				// Only an instance set up by PoolInitialize has a timer, so no other instance is
				// ever inserted into a pool.
				if (this.timer_ != null)
				{
					this.timer_.Change(this.timeOut_ * 1000, -1);
					this.pool_.Insert(this);
				}
			}
		}

		private void TimeoutCallback(object state)
		{
			//A callback already queued when the provider was disposed has nothing left to do.
			if (this.isDisposed_)
			{
				// The callback runs on a thread-pool thread.
				return;
			}
	
			//Mark the block timed out.
			this.timedOut_ = true;
		}

		/// <summary>
		/// Cleans up any allocted resoures.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Cleans up any allocted resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this.isDisposed_ == false)
			{
				// On the finalizer path the timer may already be finalized, so it is left alone
				// and only the flag is set.
				if (disposing)
				{
					if (this.timer_ != null)
					{
						// Stops any pending callback before disposing. Marking the instance timed
						// out stops callers from treating it as still live.
						this.timer_.Change(-1,-1);
						this.timer_.Dispose();
						this.timedOut_ = true;
					}
				}
			}
			this.isDisposed_ = true;
		}
	}
}
