using System;
using System.Threading;

namespace Garvevex.DeviceActions
{
	/// <summary>
	/// Retrieve a file from an SDI device.
	/// </summary>
	public abstract class FileGet
	{
		//--------------------------------------------
		//File actions
		//--------------------------------------------
		/// <summary>
		/// Retrieve a file from an SDI device.
		/// </summary>
		protected abstract void GetFile();

		//--------------------------------------------
		// Properties
		//--------------------------------------------
		/// <summary>
		/// Full PC path and filename on the Local machine.
		/// </summary>
		public virtual string LocalFile
		{
			get{return localFile;}
			set{localFile = value;}
		}

		/// <summary>
		/// Full path and filename on the remote file system.
		/// </summary>
		public virtual string RemoteFile
		{
			get{return remoteFile;}
			set{remoteFile = value;}
		}

		/// <summary>
		/// True if a file is currently getting.
		/// </summary>
		public virtual bool IsGetting
		{
			get{return isGetting;}
		}

		/// <summary>
		/// If IsGetting is true, CurrentPacket indicates which
		/// packet is being processed. Can be queried to determine
		/// progress.
		/// </summary>
		public abstract int CurrentPacket{get;}

		/// <summary>
		/// If IsGetting is true, TotalPackets indicates how 
		/// many packets total are to be fetched. Can be queried to determine
		/// progress.
		/// </summary>
		public abstract int TotalPackets{get;}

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
		/// Starts a Get file on a new thread.
		/// </summary>
		public virtual void Start()
		{
			// Resets state first so a flag left over from a previous run does not affect the new
			// one; an earlier Cancel that was never consumed is also cleared here.
			InitStateVars();
			// Set before the thread starts so IsGetting already reads true when Start returns,
			// even if the worker has not yet run.
			isGetting = true;
			t = new Thread(new ThreadStart(GetThread));
			t.Start();
		}

		/// <summary>
		/// Cancels a Get file in progress.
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
			isGetting = false;
			cancel = false;
			status = "Idle";
			error = false;
		}

		//-------------------------------
		//Batch processing
		//-------------------------------

		/// <summary>
		/// Thread that calls GetFile.
		/// </summary>
		protected virtual void GetThread()
		{
			try
			{
				error = false;
				status = "Getting...";			
				// A Cancel that arrives between Start and this check skips GetFile entirely; after
				// this point, stopping mid-transfer is left to GetFile itself.
				if(!cancel)
				{
					GetFile();
				}			
			}
			catch(Exception e)
			{				
				// Any exception from GetFile ends the run here; its message becomes the Status
				// text.
				error = true;
				status = e.Message;
			}
			finally
			{
				isGetting = false;
				// A cancelled run never reports an error, even if GetFile threw, and the cancel
				// flag is cleared for the next run.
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

		/// <summary>
		/// Starts in the idle state: not getting, no error, status "Idle".
		/// </summary>
		public FileGet()
		{
			InitStateVars();
		}

		protected string localFile;
		protected string remoteFile;
		protected bool isGetting;
		protected bool cancel;
		protected string status;
		protected bool error;
		protected Thread t;
	}
}
