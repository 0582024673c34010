/*
 * Tests the run protocol that the four base classes share, through subclasses whose work step just
 * calls a settable Action, so each test injects behaviour that blocks, throws or cancels. Run sets
 * the Action, starts the job and waits on its thread for at most five seconds. The tests check
 * that the work runs off the caller's thread with a running Status, that an exception sets Error
 * and Status unless Cancel was called during that run, and that cancelling before FileGet runs
 * skips GetFile.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Garvevex.DeviceActions.Tests
{
	/// <summary>
	/// What the tests need of each of the four base classes, through a small subclass of each.
	/// </summary>
	public interface IJob
	{
		Action Action{get;set;}
		bool Busy{get;}
		string Status{get;}
		bool Error{get;}
		void Start();
		void Cancel();
		void Wait();
	}

	class Get : FileGet, IJob
	{
		public Action Action{get;set;}
		public bool Busy{get{return IsGetting;}}
		public override int CurrentPacket{get{return 0;}}
		public override int TotalPackets{get{return 0;}}
		protected override void GetFile(){Action();}
		/// <summary>
		/// t is the job's worker thread, and Join fails the test after 5000 ms instead of hanging
		/// it.
		/// </summary>
		public void Wait(){Assert.True(t.Join(5000));}
		/// <summary>
		/// Calls Cancel and then GetThread directly on the test thread, without Start.
		/// </summary>
		public void CancelThenRun(){Cancel(); GetThread();}
	}

	class Send : FileSend, IJob
	{
		public Action Action{get;set;}
		public bool Busy{get{return IsSending;}}
		public override int CurrentPacket{get{return 0;}}
		public override int TotalPackets{get{return 0;}}
		protected override void SendFile(){Action();}
		public void Wait(){Assert.True(t.Join(5000));}
	}

	class Log : LogDownload, IJob
	{
		public Action Action{get;set;}
		public bool Busy{get{return IsDownloading;}}
		public override int CurrentPacket{get{return 0;}}
		protected override void Download(){Action();}
		public void Wait(){Assert.True(t.Join(5000));}
	}

	class Clock : TimeSync, IJob
	{
		public Action Action{get;set;}
		public bool Busy{get{return IsSyncing;}}
		protected override void Sync(){Action();}
		public void Wait(){Assert.True(t.Join(5000));}
	}

	public class ActionTests
	{
		static void Run(IJob job, Action action)
		{
			job.Action = action;
			job.Start();
			job.Wait();
		}

		[Theory]
		[InlineData(typeof(Get), "Getting...")]
		[InlineData(typeof(Send), "Sending...")]
		[InlineData(typeof(Log), "Downloading...")]
		[InlineData(typeof(Clock), "Syncing...")]
		public void StartRunsTheActionOnAThreadOfItsOwn(Type type, string running)
		{
			IJob job = (IJob)Activator.CreateInstance(type);
			ManualResetEventSlim release = new ManualResetEventSlim();
			string seen = null;
			int thread = Environment.CurrentManagedThreadId;
			// The Action records Status and Busy from inside the worker and then blocks on
			// release, so the Busy check made after Start sees the job still running.
			job.Action = () =>
			{
				seen = job.Status + " " + job.Busy;
				thread = Environment.CurrentManagedThreadId;
				// The 5000 ms bound keeps the worker from blocking forever if Set is never
				// reached.
				release.Wait(5000);
			};
			job.Start();
			Assert.True(job.Busy);
			release.Set();
			job.Wait();
			Assert.Equal(running + " True", seen);
			// thread starts as the test thread's id, so equal ids would mean the Action ran on the
			// caller's thread.
			Assert.NotEqual(Environment.CurrentManagedThreadId, thread);
			Assert.False(job.Busy);
			Assert.Equal("Ok", job.Status);
			Assert.False(job.Error);
		}

		[Theory]
		[InlineData(typeof(Get))]
		[InlineData(typeof(Send))]
		[InlineData(typeof(Log))]
		[InlineData(typeof(Clock))]
		public void ErrorsAreReportedUnlessCancelled(Type type)
		{
			IJob job = (IJob)Activator.CreateInstance(type);
			Run(job, () => throw new IOException("no device"));
			Assert.True(job.Error);
			Assert.Equal("no device", job.Status);

			// The Action cancels before it throws, so the exception is not reported and Status
			// stays "Ok".
			Run(job, () => {job.Cancel(); throw new IOException("cut off");});
			Assert.False(job.Error);
			Assert.Equal("Ok", job.Status);

			// The cancel is spent: the next run's failure is reported again.
			Run(job, () => throw new IOException("no device"));
			Assert.True(job.Error);

			// An Action that returns normally leaves Error false and Status "Ok" after a failed
			// run.
			Run(job, () => {});
			Assert.False(job.Error);
			Assert.Equal("Ok", job.Status);
		}

		[Fact]
		public void FileGetCancelledBeforeItsCheckSkipsGetFile()
		{
			Get get = new Get();
			bool ran = false;
			get.Action = () => ran = true;
			get.CancelThenRun();
			Assert.False(ran);
			Assert.False(get.Error);
			Assert.Equal("Ok", get.Status);
		}
	}
}
