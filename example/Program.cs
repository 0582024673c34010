// Plays the library's caller. A folder named on the command line stands in for the SDI device:
// its files are the device's files. The real device protocol is the caller's to write.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Garvevex.DeviceActions.Example
{
	/// <summary>
	/// FolderGet copies the device folder's RemoteFile into LocalFile through Program.Copy, which
	/// fills current and total so that CurrentPacket and TotalPackets report progress while the
	/// copy runs.
	/// </summary>
	class FolderGet : FileGet
	{
		public FolderGet(string device){this.device = device;}
		public override int CurrentPacket{get{return current;}}
		public override int TotalPackets{get{return total;}}
		/// <summary>
		/// The lambda reads cancel again before every packet, so a cancel set during the copy stops
		/// it before the next read and leaves the part of LocalFile already written.
		/// </summary>
		protected override void GetFile(){Program.Copy(Path.Combine(device, RemoteFile), LocalFile, ref current, ref total, () => cancel);}
		readonly string device; int current, total;
	}

	/// <summary>
	/// FolderSend runs the same copy in the other direction, from LocalFile into the device
	/// folder's RemoteFile.
	/// </summary>
	class FolderSend : FileSend
	{
		public FolderSend(string device){this.device = device;}
		public override int CurrentPacket{get{return current;}}
		public override int TotalPackets{get{return total;}}
		protected override void SendFile(){Program.Copy(LocalFile, Path.Combine(device, RemoteFile), ref current, ref total, () => cancel);}
		readonly string device; int current, total;
	}

	class FolderLog : LogDownload
	{
		public FolderLog(string device){this.device = device;}
		public override int CurrentPacket{get{return current;}}

		/// <summary>
		/// Writes the lines of the device's log whose time lies between StartTime and EndTime.
		/// </summary>
		protected override void Download()
		{
			using (StreamReader input = File.OpenText(Path.Combine(device, LogFile)))
			using (StreamWriter output = File.CreateText(OutputFile))
			{
				string line;
				// Cancel is checked before each line is read, so lines already written to
				// OutputFile stay there after a cancel.
				while (!cancel && (line = input.ReadLine()) != null)
				{
					// Every line read is counted, whether it is written or not, so the "line N"
					// progress gives the position in the log.
					current++;
					// Each line must begin with a 19-character time in TimeFormat: a shorter line
					// makes Substring throw, and a different layout makes ParseExact throw.
					DateTime time = DateTime.ParseExact(line.Substring(0, 19), Program.TimeFormat, CultureInfo.InvariantCulture);
					// Both bounds are inclusive.
					if (time >= StartTime && time <= EndTime)
						output.WriteLine(line.Substring(0, 10) + (SeparateDateTime ? "," : " ") + line.Substring(11));
				}
			}
		}
		readonly string device; int current;
	}

	class FolderSync : TimeSync
	{
		public FolderSync(string device){this.device = device;}

		/// <summary>
		/// Sets the device's clock: remote time plus LocalTimeOffset is local time.
		/// </summary>
		protected override void Sync()
		{
			// Cancel is checked only once here: if it is already set, clock.txt is left untouched.
			if (!cancel)
				File.WriteAllText(Path.Combine(device, "clock.txt"), (DateTime.Now - LocalTimeOffset).ToString(Program.TimeFormat, CultureInfo.InvariantCulture) + "\n");
		}
		readonly string device;
	}

	class Program
	{
		/// <summary>
		/// The format is 19 characters long, which the Substring calls in FolderLog depend on.
		/// </summary>
		public const string TimeFormat = "yyyy/MM/dd HH:mm:ss";

		/// <summary>
		/// Copies a file in packets of 512 bytes, counting them, until done or cancelled.
		/// </summary>
		public static void Copy(string from, string to, ref int current, ref int total, Func<bool> cancelled)
		{
			using (FileStream input = File.OpenRead(from))
			using (FileStream output = File.Create(to))
			{
				byte[] packet = new byte[512];
				// Rounds up: a file of 1025 bytes gives (1025 + 511) / 512 = 3 packets, and an
				// empty file gives 0 packets, so the loop writes nothing.
				total = (int)((input.Length + packet.Length - 1) / packet.Length);
				int n;
				// The last read can return fewer than 512 bytes, and only those n bytes are
				// written.
				while (!cancelled() && (n = input.Read(packet, 0, packet.Length)) > 0)
				{
					// current is added to and never reset here, so it counts on from whatever
					// value the caller's field holds.
					current++;
					output.Write(packet, 0, n);
				}
			}
		}

		/// <summary>
		/// Starts an action, prints its progress while it is busy, then its Status and Error.
		/// </summary>
		static int Run(Action start, Func<bool> busy, Func<string> progress, Func<string> status, Func<bool> error)
		{
			start();
			// A job that is no longer busy at the first check prints no progress line at all;
			// otherwise one line is printed every 100 ms.
			while (busy())
			{
				Thread.Sleep(100);
				Console.WriteLine(progress());
			}
			Console.WriteLine("Status: " + status());
			Console.WriteLine("Error: " + error());
			// The exit code is 1 when the job reports an error and 0 otherwise.
			return error() ? 1 : 0;
		}

		static int Main(string[] args)
		{
			// A missing command becomes the empty string, which matches no branch and falls
			// through to the usage text.
			string command = args.Length > 0 ? args[0] : "";
			if (command == "get" && args.Length == 4)
			{
				// For get the arguments are DEVICE REMOTE LOCAL; for send they are DEVICE LOCAL
				// REMOTE.
				FolderGet get = new FolderGet(args[1]){RemoteFile = args[2], LocalFile = args[3]};
				return Run(get.Start, () => get.IsGetting, () => "packet " + get.CurrentPacket + " of " + get.TotalPackets, () => get.Status, () => get.Error);
			}
			if (command == "send" && args.Length == 4)
			{
				FolderSend send = new FolderSend(args[1]){LocalFile = args[2], RemoteFile = args[3]};
				return Run(send.Start, () => send.IsSending, () => "packet " + send.CurrentPacket + " of " + send.TotalPackets, () => send.Status, () => send.Error);
			}
			if (command == "log" && (args.Length == 3 || args.Length == 5))
			{
				FolderLog log = new FolderLog(args[1]){OutputFile = args[2]};
				// With only three arguments, StartTime and EndTime keep their initial values.
				if (args.Length == 5)
				{
					// An unparsable time throws here, before the job is started.
					log.StartTime = DateTime.Parse(args[3], CultureInfo.InvariantCulture);
					log.EndTime = DateTime.Parse(args[4], CultureInfo.InvariantCulture);
				}
				return Run(log.Start, () => log.IsDownloading, () => "line " + log.CurrentPacket, () => log.Status, () => log.Error);
			}
			if (command == "sync" && args.Length == 3)
			{
				// OFFSET_HOURS may be fractional: 1.5 gives 90 minutes.
				FolderSync sync = new FolderSync(args[1]){LocalTimeOffset = TimeSpan.FromHours(double.Parse(args[2], CultureInfo.InvariantCulture))};
				return Run(sync.Start, () => sync.IsSyncing, () => "offset " + sync.LocalTimeOffset, () => sync.Status, () => sync.Error);
			}
			// Any other command or argument count prints the usage text and returns 1.
			Console.Error.WriteLine("usage: dotnet run --project example -- get DEVICE REMOTE LOCAL");
			Console.Error.WriteLine("       dotnet run --project example -- send DEVICE LOCAL REMOTE");
			Console.Error.WriteLine("       dotnet run --project example -- log DEVICE OUTPUT [START END]");
			Console.Error.WriteLine("       dotnet run --project example -- sync DEVICE OFFSET_HOURS");
			return 1;
		}
	}
}
