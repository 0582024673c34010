using System;
using System.Threading;

namespace Garvevex.DeviceActions
{
	/// <summary>
	/// Sychronize clocks over a connection.
	/// </summary>
	public abstract class TimeSync
	{
		/// <summary>
		/// Synchronizes the clocks.
		/// </summary>
		protected abstract void Sync();

		/// <summary>
		/// This variable is added to the remote device date and time to compensate when accounting for remote vs. local time.
		/// This can be used to account for the differences of time zones.
		/// </summary>
		public virtual TimeSpan LocalTimeOffset
		{
			get{return localTimeOffset;}
			set{localTimeOffset = value;}
		}

		/// <summary>
		/// True if synchronization is running.
		/// </summary>
		public virtual bool IsSyncing
		{
			get{return isSyncing;}
		}

		/// <summary>
		/// Status text.
		/// </summary>
		public virtual string Status
		{
			get{return status;}
		}

		/// <summary>
		/// True if an error occurred.
		/// </summary>
		public virtual bool Error
		{
			get{return error;}
		}

		//-------------------------------
		//Asynchronous wrappers
		//-------------------------------

		/// <summary>
		/// Starts the synchronization thread.
		/// </summary>
		public virtual void Start()
		{
			// Resets cancel, error and status so the results of a previous run do not carry over.
			InitStateVars();
			// Set before the thread starts so IsSyncing already reads true when Start returns.
			isSyncing = true;
			t = new Thread(new ThreadStart(SyncThread));
			t.Start();
		}

		/// <summary>
		/// Cancels the synchronization thread.
		/// </summary>
		public virtual void Cancel()
		{
			cancel = true;
		}

		/// <summary>
		/// Initialize state variables before starting a new task.
		/// </summary>
		protected virtual void InitStateVars()
		{
			isSyncing = false;
			cancel = false;
			status = "Idle";
			error = false;
		}

		//-------------------------------
		//Batch processing
		//-------------------------------

		/// <summary>
		/// Thread that calls Sync.
		/// </summary>
		protected virtual void SyncThread()
		{
			try
			{
				error = false;
				status = "Syncing...";			
				// Sync is called even if Cancel came first; Sync must read the cancel flag itself
				// to stop early.
				Sync();												
			}
			catch(Exception e)
			{				
				error = true;
				status = e.Message;
			}
			finally
			{
				isSyncing = false;
				// A cancelled sync never reports an error, and the cancel flag is cleared for the
				// next run.
				if(cancel)
				{
					error = false;
					cancel = false;
				}
				// Status ends as "Ok" on success or cancel, or as the exception message on
				// failure.
				if(!error)
				{
					status = "Ok";
				}
			}
		}

		public TimeSync()
		{
			InitStateVars();
			// A zero offset means remote times are used unchanged until one is set.
			localTimeOffset = TimeSpan.Zero;
		}

		protected TimeSpan localTimeOffset;
		protected bool isSyncing;
		protected bool cancel;
		protected string status;
		protected bool error;
		protected Thread t;
	}
}
