using System;
using System.Xml;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Configuration;

using ZenneVo.Reflection;

namespace ZenneVo.Provider
{
	/// <summary>
	/// Holds the configuration for one named provider and hands out instances. Without pooling it
	/// shares one instance, and with pooling a timer keeps the queue filled. Callers in this code
	/// pair GetNextInstance with ReturnToPool in a finally block.
	/// </summary>
	public class Provider : IDisposable
	{
		/// <summary>
		/// Creates a new Provider for the ProviderCollection
		/// </summary>
		public Provider( string name, Type type, NameValueCollection attributes )
		{
			// The pool structures exist even without pooling, so Insert, Dispose and the locks
			// never meet null.
			this.poolLock_ = new System.Object();
			this.poolQueue_ = new Queue();
			this.poolLoanedItems_ = new Hashtable();

			_name				= name;
			providerType_		= type;
			_providerTypeName	= (type != null) ? type.FullName : null;

			// Handle common attributes.
			string strPooled = attributes["pooled"];
			// Whitespace-only values count as missing and keep the field defaults. This
			// constructor reports bad values as ArgumentOutOfRangeException, while the XML one
			// uses ConfigurationException.
			if (strPooled != null && strPooled.Trim().Length > 0)
			{
				try
				{
					this.pooled_ = bool.Parse(strPooled.Trim());
				}
				catch (Exception)
				{
					throw new ArgumentOutOfRangeException("pooled", strPooled, 
						"'pooled' must be a boolean value.");
				}
			}

			string strPoolSize = attributes["poolSize"];
			if (strPoolSize != null && strPoolSize.Trim().Length > 0)
			{
				try
				{
					// At least one instance is kept, e.g. 0 or -2 gives 1.
					this.poolSize_ = Math.Max(1, int.Parse(strPoolSize.Trim()));
				}
				catch (Exception)
				{
					throw new ArgumentOutOfRangeException("poolSize", strPoolSize, 
						"'poolSize' must be an integer value.");
				}
			}

			string strTimeOut = attributes["poolTimeOut"];
			if (strTimeOut != null && strTimeOut.Trim().Length > 0)
			{
				try
				{
					// Not clamped, and passed unchanged to each instance's PoolInitialize.
					this.poolTimeOut_ = int.Parse(strTimeOut.Trim());
				}
				catch (Exception)
				{
					throw new ArgumentOutOfRangeException("poolTimeOut", strTimeOut, "'poolTimeOut' must be an integer value.");
				}
			}

			string strCheckPeriod = attributes["poolCheckPeriod"];
			if (strCheckPeriod != null && strCheckPeriod.Trim().Length > 0)
			{
				try
				{
					// At least 5 seconds, e.g. 2 gives 5.
					this.poolCheckPeriod_ = Math.Max(5, int.Parse(strCheckPeriod.Trim()));
				}
				catch (Exception)
				{
					throw new ArgumentOutOfRangeException("poolCheckPeriod", strCheckPeriod, "'poolCheckPeriod' must be an integer value.");
				}
			}

			string strRepPerf = attributes["reportPerformance"];
			if (strRepPerf != null && strRepPerf.Trim().Length > 0)
			{
				try
				{
					this.reportPerformance_ = bool.Parse(strRepPerf.Trim());
				}
				catch (Exception)
				{
					throw new ArgumentOutOfRangeException("reportPerformance", strRepPerf, "'reportPerformance' must be a boolean value.");
				}
			}

			string strCounterName = attributes["performanceCategoryName"];
			if (strCounterName != null && strCounterName.Trim().Length > 0)
			{
				this.perfCatName_ = strCounterName;
			}

			string strCounterDesc = attributes["performanceCategoryDesc"];
			if (strCounterDesc != null && strCounterDesc.Trim().Length > 0)
			{
				this.perfCatDesc_ = strCounterDesc;
			}

			//Add the attributes to the globally defined attribute list.
			_providerAttributes = attributes;

			// Checked only after the attributes are parsed, so a bad attribute value is reported
			// before a missing type. The attribute collection is kept by reference, pool keys
			// included, and given to every instance's Initialize.
			if (this.providerType_ == null)
			{
				throw new System.ArgumentNullException("The type name must be specified.");
			}

			//Create a pooled provider if the pool flag is set to true.
			if (this.pooled_ == true)
			{
				//See if we should report performance monitors
				if (this.reportPerformance_)
					this.CreatePerformanceCounters();

				// Due time 0 runs the first callback at once to fill the pool. The period is in
				// milliseconds, e.g. the default 300 gives 300000. poolCheckPeriod must stay at or
				// below 2147483 for that product to fit in an int.
				this.timer_ = new Timer(new TimerCallback(TimeoutCallback), null, 0, this.poolCheckPeriod_ * 1000);
			}
			else
			{
				// Without pooling, one instance is created and initialized now and shared by every
				// caller of GetNextInstance.
				defaultInstance_ = (ProviderBase)Activator.CreateInstance(providerType_);
				defaultInstance_.Initialize(this.Name, this._providerAttributes);
			}
		}

		/// <summary>
		/// Loads a provider based on an XmlAttributeCollection passed in.
		/// </summary>
		public Provider(XmlAttributeCollection attributes)
		{
			this.poolLock_ = new System.Object();
			this.poolQueue_ = new Queue();
			this.poolLoanedItems_ = new Hashtable();

			XmlAttribute attName = attributes["name"];
			if (attName == null)
				throw new ConfigurationException("Provider does not have the required 'name' attribute.");

			// Name and type are both required. A missing one throws before any pool setting is
			// read.
			this._name = attName.Value;

			XmlAttribute attType = attributes["type"];
			if (attType == null)
				throw new ConfigurationException("Provider does not have the required 'type' attribute.");

			this._providerTypeName = attType.Value;

			XmlAttribute attPooled = attributes["pooled"];
			if (attPooled != null)
			{
				string strPooled = attPooled.Value;
				try
				{
					if (strPooled != null && strPooled.Trim().Length > 0)
						this.pooled_ = bool.Parse(strPooled.Trim());
				}
				catch (Exception e)
				{
					throw new ConfigurationException("Invalid configuration value type for 'pooled'.", e);
				}
			}

			XmlAttribute attPoolSize = attributes["poolSize"];
			if (attPoolSize != null)
			{
				string strPoolSize = attPoolSize.Value;
				try
				{
					if (strPoolSize != null && strPoolSize.Trim().Length > 0)
						this.poolSize_ = Math.Max(1, int.Parse(strPoolSize.Trim()));
				}
				catch (Exception e)
				{
					throw new ConfigurationException("Invalid configuration value type for 'poolSize'.", e);
				}
			}

			XmlAttribute attPoolTimeOut = attributes["poolTimeOut"];
			if (attPoolTimeOut != null)
			{
				string strTimeOut = attPoolTimeOut.Value;
				try
				{
					if (strTimeOut != null && strTimeOut.Trim().Length > 0)
						this.poolTimeOut_ = int.Parse(strTimeOut.Trim());
				}
				catch (Exception e)
				{
					throw new ConfigurationException("Invalid configuration value type for 'poolTimeOut'.", e);
				}
			}

			XmlAttribute attPoolCheckPeriod = attributes["poolCheckPeriod"];
			if (attPoolCheckPeriod != null)
			{
				string strCheckPeriod = attPoolCheckPeriod.Value;
				try
				{
					if (strCheckPeriod != null && strCheckPeriod.Trim().Length > 0)
						this.poolCheckPeriod_ = Math.Max(5, int.Parse(strCheckPeriod.Trim()));
				}
				catch (Exception e)
				{
					throw new ConfigurationException("Invalid configuration value type for 'poolCheckPeriod'.", e);
				}
			}

			XmlAttribute attRepPerf = attributes["reportPerformance"];
			if (attRepPerf != null)
			{
				string strRepPerf = attRepPerf.Value;
				try
				{
					if (strRepPerf != null && strRepPerf.Trim().Length > 0)
						this.reportPerformance_ = bool.Parse(strRepPerf.Trim());
				}
				catch (Exception e)
				{
					throw new ConfigurationException("Invalid configuration value type for 'reportPerformance'.", e);
				}
			}

			XmlAttribute attCategoryName = attributes["performanceCategoryName"];
			if (attCategoryName != null)
			{
				string strCounterName = attCategoryName.Value;
				if (strCounterName != null && strCounterName.Trim().Length > 0)
				{
					this.perfCatName_ = strCounterName;
				}
			}

			XmlAttribute attCategoryDesc = attributes["performanceCategoryDesc"];
			if (attCategoryDesc != null)
			{
				string strCounterDesc = attCategoryDesc.Value;
				if (strCounterDesc != null && strCounterDesc.Trim().Length > 0)
				{
					this.perfCatDesc_ = strCounterDesc;
				}
			}

			// Add the rest of the attributes.
			foreach (XmlAttribute att in attributes)
			{
				// Only attributes outside this list reach _providerAttributes and so each
				// instance's Initialize. The pool settings stay with this class.
				if (//known attributes
					att.Name != "name" &&
					att.Name != "type" &&
					att.Name != "pooled" &&
					att.Name != "poolSize" &&
					att.Name != "poolTimeOut" &&
					att.Name != "poolCheckPeriod" &&
					att.Name != "reportPerformance" &&
					att.Name != "performanceCategoryName" &&
					att.Name != "performanceCategoryDesc")
				{
					this._providerAttributes.Add(att.Name, att.Value);
				}
			}

			// The type is resolved last, from the text of the type attribute.
			this.providerType_ = Reflector.GetType(this.TypeName, true);
	
			if (this.providerType_ == null)
			{
				throw new ConfigurationException(string.Format("The configured type '{0}' could not be resolved.", TypeName));
			}

			if (this.pooled_)
			{
				//See if we should report performance monitors
				if (this.reportPerformance_)
					this.CreatePerformanceCounters();

				this.timer_ = new Timer(new TimerCallback(TimeoutCallback), null, 0, this.poolCheckPeriod_ * 1000);
			} 
			else
			{
				defaultInstance_ = (ProviderBase)Activator.CreateInstance(providerType_);
				defaultInstance_.Initialize(this.Name, this._providerAttributes);
			}
		}

		/// <summary>
		/// Cleans up any allocated resources.
		/// </summary>
		~Provider()
		{
			this.Dispose(false);
		}

		public string Name
		{
			get {return _name;}
		}

		public string TypeName
		{
			get {return _providerTypeName;}
		}

		public Type Type
		{
			get { return this.providerType_; }
		}

		/// <summary>
		/// Returns whether the Provider is using a pooled approach or,
		/// instantiating objects per request.
		/// </summary>
		public bool Pooled
		{
			get { return this.pooled_; }
		}

		/// <summary>
		/// Returns the pool size.
		/// </summary>
		public int PoolSize
		{
			get { return this.poolSize_; }
		}

		/// <summary>
		/// Returns the amount of time in seconds that each instance will remain valid for.
		/// </summary>
		public int PoolTimeOut
		{
			get { return this.poolTimeOut_; }
		}

		/// <summary>
		/// Returns the amount of time in seconds that the pool checks for "get-able" objects.
		/// </summary>
		public int PoolCheckPeriod
		{
			get { return this.poolCheckPeriod_; }
		}

		/// <summary>
		/// Returns whether performance monitoring is enabled for this provider.
		/// </summary>
		public bool ReportPerformance
		{
			get{return this.reportPerformance_;}
		}

		/// <summary>
		/// Returns the attributes applied to the provider.
		/// </summary>
		public NameValueCollection Attributes
		{
			get{return this._providerAttributes;}
		}

		/// <summary>
		/// Returns whether the provider has been disposed.
		/// </summary>
		public bool IsDisposed
		{
			get{return this.isDisposed_;}
		}

		/// <summary>
		/// Returns an instance of a provider.
		/// </summary>
		public ProviderBase GetNextInstance()
		{
			//Test to see if we are disposed first.
			if (this.isDisposed_)
			{
				throw new ObjectDisposedException(this._name, 
					"The provider pool has been disposed.");
			}

			// Every caller gets the same shared instance.
			if (this.pooled_ == false)
				return defaultInstance_;

			ProviderBase oRet;
			lock (this.poolQueue_.SyncRoot)
			{
				// Timed-out or disposed entries are disposed and skipped until a usable one is
				// found or the queue runs out.
				while (this.poolQueue_.Count > 0)
				{
					oRet = (ProviderBase)poolQueue_.Dequeue();
					if (oRet != null)
					{
						if (oRet.TimedOut || oRet.IsDisposed)
						{
							oRet.Dispose();
							continue;
						}
						else
						{
							oRet.ResetTimer();
							// Loans are tracked by hash code so that Insert and TimeoutCallback
							// can find them.
							lock (this.poolLoanedItems_.SyncRoot)
								this.poolLoanedItems_.Add(oRet.GetHashCode(), oRet);

							if (this.reportPerformance_)
							{
								lock (this.poolLock_)
								{
									this.objectsLoaned_.ReadOnly = false;
									this.objectsLoaned_.RawValue = this.poolLoanedItems_.Count;

									this.objectsInPool_.ReadOnly = false;
									this.objectsInPool_.RawValue = poolQueue_.Count;
								}
							}

							return oRet;
						}
					}
				}
			}

			// An empty queue never blocks. A new instance is created instead, so loans can exceed
			// poolSize_.
			lock(this.poolLock_)
			{
				oRet = (ProviderBase)Activator.CreateInstance(providerType_);
				oRet.PoolInitialize(this, this.poolTimeOut_);
				// Monitor locks are reentrant, so taking poolLock_ again does not block.
				// Initialize runs under poolLock_ everywhere in this class.
				lock (this.poolLock_)
				{
					oRet.Initialize(this.Name, this._providerAttributes);
				}
				lock (this.poolLoanedItems_.SyncRoot)
					this.poolLoanedItems_.Add(oRet.GetHashCode(), oRet);

				if (this.reportPerformance_)
				{
					this.objectsLoaned_.ReadOnly = false;
					this.objectsLoaned_.RawValue = this.poolLoanedItems_.Count;
		
					this.objectsInPool_.ReadOnly = false;
					this.objectsInPool_.RawValue = this.poolQueue_.Count;
				}

				return oRet;
			}
		}

		/// <summary>
		/// Inserts an instance back into the queue to be utilized by GetNextInstance()
		/// </summary>
		/// <param name="instance"></param>
		public void Insert(ProviderBase instance)
		{
			//Test to see if we are disposed first.
			if (this.isDisposed_)
			{
				throw new ObjectDisposedException(this._name, 
					"The provider pool has been disposed.");
			}

			// Without pooling, the shared instance is never queued.
			if (this.pooled_ == false)
				return;

			lock(this.poolLoanedItems_.SyncRoot)
			{
				// Instances created by TimeoutCallback were never loaned, so they are absent from
				// the table.
				if (this.poolLoanedItems_.ContainsKey(instance.GetHashCode()))
				{
					this.poolLoanedItems_.Remove(instance.GetHashCode());
				}
			}

			//Place the item back into the pool ONLY if it hasn't been disposed.
			if (instance.IsDisposed == false)
			{
				instance.ResetTimer();
				lock(this.poolQueue_.SyncRoot)
				{
					// Keeps an instance that is returned twice from appearing twice in the queue.
					if (!this.poolQueue_.Contains(instance))
						this.poolQueue_.Enqueue(instance);
				}
			}

			if (this.reportPerformance_)
			{
				lock (this.poolLock_)
				{
					this.objectsLoaned_.ReadOnly = false;
					this.objectsLoaned_.RawValue = this.poolLoanedItems_.Count;

					this.objectsInPool_.ReadOnly = false;
					this.objectsInPool_.RawValue = poolQueue_.Count;
				}
			}
		}

		/// <summary>
		/// Timer thread.  This will clean out any stale objects, instances that
		/// are null, or any instances in the loaned queue that have timed out.
		/// </summary>
		private void TimeoutCallback(object state)
		{
			//A callback already queued when the pool was disposed has nothing left to do.
			if (this.isDisposed_)
			{
				return;
			}

			ICollection oColLoaned;
			ProviderBase oBase;
			// Keys are copied first because a Hashtable cannot change while its Keys are
			// enumerated. Timed-out loans are only dropped from tracking, not disposed, since the
			// borrower still holds them.
			lock(this.poolLoanedItems_.SyncRoot)
			{
				//Detect loaned items which have a "Timeout" flag on them.
				oColLoaned = new ArrayList(this.poolLoanedItems_.Keys);
				
				foreach(object key in oColLoaned)
				{
					oBase = (ProviderBase) this.poolLoanedItems_[key];
					if (oBase.TimedOut || oBase.IsDisposed)
						this.poolLoanedItems_.Remove(key);
				}
			}
			
			// Tops the queue up to poolSize_. Timed-out instances still queued count toward that
			// size until GetNextInstance discards them. Insert takes poolQueue_ again, which the
			// reentrant lock allows.
			lock(this.poolQueue_.SyncRoot)
			{
				//Create a new instance for every bit within the queue.
				while (this.poolQueue_.Count < this.poolSize_)
				{
					oBase = (ProviderBase)Activator.CreateInstance(providerType_);
					oBase.PoolInitialize(this, this.poolTimeOut_);
					lock (this.poolLock_)
					{
						oBase.Initialize(this.Name, this._providerAttributes);
					}
					this.Insert(oBase);
				}
			}

			if (this.reportPerformance_)
			{
				lock (this.poolLock_)
				{
					this.objectsLoaned_.ReadOnly = false;
					this.objectsLoaned_.RawValue = this.poolLoanedItems_.Count;

					this.objectsInPool_.ReadOnly = false;
					this.objectsInPool_.RawValue = poolQueue_.Count;
				}
			}
		}

		/// <summary>
		/// Based on the provider attributes, create some custom performance
		/// counters to track how many objects have been subsequently loaned and
		/// how many are waiting to be allocated.
		/// </summary>
		private void CreatePerformanceCounters()
		{
			//Test to see if we are disposed first.
			if (this.isDisposed_)
			{
				throw new ObjectDisposedException(this._name, 
					"The provider pool has been disposed.");
			}

			//If pooled is false, bail early, no need to create performance counters.
			if (this.pooled_ == false)
				return;

			try
			{
				//Create two performance counters for every pooled object.
				CounterCreationDataCollection cColl = new CounterCreationDataCollection();
				CounterCreationData cData1 = new CounterCreationData();
				CounterCreationData cData2 = new CounterCreationData();

				// Counter names derive from the type, e.g. type A.B gives "A.B in Pool" and "A.B
				// Loaned". They must match the names opened below.
				cData1.CounterName = this.Type.FullName + " in Pool";
				cData1.CounterHelp = "Number of Objects in the Pool";
				cData1.CounterType = PerformanceCounterType.NumberOfItems64;

				cData2.CounterName = this.Type.FullName + " Loaned";
				cData2.CounterHelp = "Number of Objects Loaned from the Pool";
				cData2.CounterType = PerformanceCounterType.NumberOfItems64;

				cColl.Add(cData1);
				cColl.Add(cData2);

				string sCategory, sDescription;
				lock (this.poolLock_)
				{
					sCategory = this.perfCatName_;
					sDescription = this.perfCatDesc_;

					// The category defaults to "<type> Object Pool", and the description defaults
					// to the category name.
					if (sCategory == null || sCategory.Length == 0)
						sCategory = this.Type.FullName + " Object Pool";
					if (sDescription == null || sDescription.Length == 0)
						sDescription = sCategory;

					// An existing category is reused unchanged, and its counter set is not
					// recreated.
					if (!PerformanceCounterCategory.Exists(sCategory))
					{
						PerformanceCounterCategory.Create(sCategory, sDescription, cColl);
					}

					this.objectsInPool_ = new PerformanceCounter(
						sCategory, this.Type.FullName + " in Pool", false);
					this.objectsInPool_.RawValue = 0;

					this.objectsLoaned_ = new PerformanceCounter(
						sCategory, this.Type.FullName + " Loaned", false);
					this.objectsLoaned_.RawValue = 0;
				}
			}
			catch(Exception e)
			{
				// This is called from the constructors, so the failure aborts creating the
				// provider.
				throw new ConfigurationException("Could not create performance monitors as configured.", e);
			}
		}

		/// <summary>
		/// Cleans up any allocted resoures.
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed because the managed cleanup has already run.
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
				// From the finalizer only the flag is set, since the referenced objects may
				// already have been finalized.
				if (disposing)
				{
					if (this.defaultInstance_ != null)
					{
						this.defaultInstance_.Dispose();
					}

					if (this.timer_ != null)
					{
						lock (this.timer_)
						{
							// Change(-1, -1) stops further callbacks before the timer is disposed.
							this.timer_.Change(-1, -1);
							this.timer_.Dispose();
						}
					}

					//Object that we're taking out of the pool.
					ProviderBase oTempBase;

					//Dispose of anything within the queue
					lock (this.poolQueue_.SyncRoot)
					{
						// Only queued instances are disposed. Loaned ones stay with their
						// borrowers.
						while (this.poolQueue_.Count > 0)
						{
							oTempBase = (ProviderBase)poolQueue_.Dequeue();
							if (oTempBase != null)
							{
								oTempBase.Dispose();
							}
						}
					}

					lock (this.poolLock_)
					{
						//Reset the performance counters if needed.
						if (this.reportPerformance_)
						{
							
							if (this.objectsInPool_ != null)
							{
								this.objectsInPool_.RawValue = 0;
								this.objectsInPool_.RemoveInstance();
								this.objectsInPool_.Dispose();
							}

							if (this.objectsLoaned_ != null)
							{
								this.objectsLoaned_.RawValue = 0;
								this.objectsLoaned_.RemoveInstance();
								this.objectsLoaned_.Dispose();
							}
						}
					}
				}
			}
			// Set on both paths. Afterwards GetNextInstance, Insert and CreatePerformanceCounters
			// throw ObjectDisposedException, and TimeoutCallback returns early.
			this.isDisposed_ = true;
		}

		//Provider Name
		private string _name;
		//Name of the full type name for the provider object.
		private string _providerTypeName;
		/// <summary>
		/// Serializes Initialize calls and the performance counter updates.
		/// </summary>
		private System.Object poolLock_ = null;
		//Additional provider attributes
		private NameValueCollection _providerAttributes = new NameValueCollection();
		//Instantiated provider type.
		private Type providerType_ = null;
		//Controls whether the defaultInstance is disposed of or not.
		private bool isDisposed_ = false;

		//Model Provider Type Members
		//Default instance of the provider when there is no pooling.
		private ProviderBase defaultInstance_ = null;
		//Are the provider instances pooled?  Defaults to false.
		private bool pooled_ = false;
		//If pooled, then how many instances to pool? Defaults to 3.
		private int poolSize_ = 3;
		//If pooled, the amount of time in seconds that an instance has to live.
		private int poolTimeOut_ = 300;
		//If pooled, the amount of time in seconds that the pool will refresh.
		private int poolCheckPeriod_ = 300;
		//Queue of provider instances.
		private Queue poolQueue_ = null;
		//Instances that have been loaned out
		private Hashtable poolLoanedItems_ = null;
		//Timer for perodic timing maintenance
		private Timer timer_ = null;
		//Performance counter for objects in the pool
		private PerformanceCounter objectsInPool_ = null;
		//Performance counter for object loan-out requests.
		private PerformanceCounter objectsLoaned_ = null;
		//Whether to report performance or not.
		private bool reportPerformance_ = false;
		//The performance counter category name.
		private string perfCatName_ = string.Empty;
		//The performance counter category description.
		private string perfCatDesc_ = string.Empty;

	}
}
