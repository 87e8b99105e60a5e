/*
 * Groups one Replay, a list of Replays and a list of failed replay ID strings in one object.
 */
using System.Collections.Generic;
using System.Windows;
using System.Net.NetworkInformation;

namespace WRA
{
	public class ReplayExportData
	{
		List<string> _FailedReplaysIDs = new List<string>();
		public List<string> FailedReplaysIDs
		{
			get { return _FailedReplaysIDs; }
			set { _FailedReplaysIDs = value; }
		}

		public Replay Replay { get; set;}

		List<Replay> _Replays = new List<Replay>();
		public List<Replay> Replays
		{
			get { return _Replays; }
			set { _Replays = value; }
		}

		public ReplayExportData()
		{
			// Replay has no field initializer, so it is created here to avoid null.
			Replay = new Replay();
			Replays = new List<Replay>();
			FailedReplaysIDs = new List<string>();
		}
	}
}
