using System;
using System.Threading;

namespace Garvevex.DeviceActions
{
	/// <summary>
	/// This class facilitates the downloading of log file data
	/// from an SDI device.
	/// </summary>
	public abstract class LogDownload
	{
		//--------------------------------------------
		//Downloader actions
		//--------------------------------------------

		/// <summary>
		/// Extracts log file data to an output file between specified
		/// start and end times.
		/// </summary>
		protected abstract void Download();
		
		//--------------------------------------------
		// Properties
		//--------------------------------------------
		/// <summary>
		/// Defaults to "ssp.log". Override to download a different file (that is logged in the same terse ssp.log format).
		/// </summary>
		public virtual string LogFile
		{
			get{return logFile;}
			set{logFile = value;}
		}

		/// <summary>
		/// File the downloaded log data is written to.
		/// </summary>
		public virtual string OutputFile
		{
			get{return outputFile;}
			set{outputFile = value;}
		}

		/// <summary>
		/// Beginning of time span.
		/// </summary>
		public virtual DateTime StartTime
		{
			get{return startTime;}
			set{startTime = value;}
		}

		/// <summary>
		/// If true the date and time of day in the log file output
		/// are separated by a comma. This is true by default.
		/// </summary>
		public virtual bool SeparateDateTime
		{
			get{return separateDateTime;}
			set{separateDateTime = value;}
		}

		/// <summary>
		/// End of time span.
		/// </summary>
		public virtual DateTime EndTime
		{
			get{return endTime;}
			set{endTime = value;}
		}

		/// <summary>
		/// True if a log file is currently being downloaded.
		/// </summary>
		public virtual bool IsDownloading
		{
			get{return isDownloading;}
		}

		/// <summary>
		/// If IsDownloading is true, CurrentPacket indicates which
		/// log file packet is being processed. Can be queried to determine
		/// progress.
		/// </summary>
		public abstract int CurrentPacket{get;}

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
		/// Starts a log download on a new thread.
		/// </summary>
		public virtual void Start()
		{
			// Clears flags from any previous run before the new thread is created.
			InitStateVars();
			// Set before the thread starts so IsDownloading already reads true when Start returns.
			isDownloading = true;
			t = new Thread(new ThreadStart(DownloadThread));
			t.Start();
		}

		/// <summary>
		/// Cancels a log download in progress.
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
			isDownloading = false;
			cancel = false;
			status = "Idle";
			error = false;
		}
		//-------------------------------
		//Batch processing
		//-------------------------------
		protected virtual void DownloadThread()
		{
			try
			{
				error = false;
				status = "Downloading...";
				// Download is called even if Cancel came first; it must read the cancel flag
				// itself to stop partway.
				Download();
			}
			catch(Exception e)
			{				
				// Any exception ends the download here, and its message becomes the Status text.
				error = true;
				status = e.Message;
			}
			finally
			{
				isDownloading = false;
				// A cancelled download never reports an error, even if Download threw; the flag is
				// cleared so the next Start is not treated as cancelled.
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

		public LogDownload()
		{
			logFile = "ssp.log";
			// The default output path begins with a backslash, so it is rooted at the top of the
			// current drive rather than relative to the working directory.
			outputFile = "\\ssp.txt";
			// With DateTime.MinValue as the default start and the time of construction as
			// the default end, the range covers everything logged up to when this object was
			// created.
			startTime = DateTime.MinValue;
			// This is fixed when the object is built, not when Start is called; entries logged
			// after construction fall outside the range unless EndTime is set again.
			endTime = DateTime.Now;	
			separateDateTime = true;
			InitStateVars();			
		}

		protected string logFile;
		protected string outputFile;
		protected DateTime startTime;
		protected DateTime endTime;
		protected bool separateDateTime;
		protected bool isDownloading;
		protected bool cancel;
		protected string status;
		protected bool error;
		protected Thread t;
	}
}
