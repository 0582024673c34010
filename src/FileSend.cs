using System;
using System.Threading;

namespace Garvevex.DeviceActions
{
	/// <summary>
	/// Base class defining the behavior and properties associated with
	/// the storage of a file on an SDI device.
	/// </summary>
	public abstract class FileSend
	{
        //--------------------------------------------
		//Downloader actions
        //--------------------------------------------
		/// <summary>
		/// Store a file to an SDI device.
		/// </summary>
		protected abstract void SendFile();

		//--------------------------------------------
		// Properties
		//--------------------------------------------
		/// <summary>
		/// Full PC path and filename on the local machine.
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
		/// True if a file is currently sending.
		/// </summary>
		public virtual bool IsSending
		{
			get{return isSending;}
		}

		/// <summary>
		/// If IsSending is true, CurrentPacket indicates which
		/// packet is being processed. Can be queried to determine
		/// progress.
		/// </summary>
		public abstract int CurrentPacket{get;}

		/// <summary>
		/// If IsSending is true, TotalPackets indicates how 
		/// many packets total are to be sent. Can be queried to determine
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
		/// Starts a Send file on a new thread.
		/// </summary>
		public virtual void Start()
		{
			InitStateVars();
			// Set before the thread starts so IsSending already reads true when Start returns.
			isSending = true;
			t = new Thread(new ThreadStart(SendThread));
			t.Start();
		}

		/// <summary>
		/// Cancels a Send file in progress.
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
			isSending = false;
			cancel = false;
			status = "Idle";
			error = false;
		}

		//-------------------------------
		//Batch processing
		//-------------------------------

		/// <summary>
		/// Thread that calls SendFile.
		/// </summary>
		protected virtual void SendThread()
		{
			try
			{
				error = false;
				status = "Sending...";			
				// Unlike FileGet, there is no cancel check before the call, so a Cancel made
				// before the thread runs still calls SendFile; SendFile must watch the cancel flag
				// itself.
				SendFile();											
			}
			catch(Exception e)
			{				
				// Any exception from SendFile ends the run here and its message becomes the Status
				// text.
				error = true;
				status = e.Message;
			}
			finally
			{
				isSending = false;
				// A cancelled run never reports an error, even if SendFile threw; the flag is
				// cleared so the next Start is not treated as cancelled.
				if(cancel)
				{
					error = false;
					cancel = false;
				}
				// The final Status is "Ok" on success or cancel, or the exception message on
				// failure.
				if(!error)
				{
					status = "Ok";
				}
			}
		}

		/// <summary>
		/// Starts in the idle state with status "Idle".
		/// </summary>
		public FileSend()
		{
			InitStateVars();
		}

		protected string localFile;
		protected string remoteFile;
		protected bool isSending;
		protected bool cancel;
		protected string status;
		protected bool error;
		protected Thread t;
	}
}
