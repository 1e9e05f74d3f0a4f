/*
 * Tracks total play time across sessions. The total from earlier sessions is stored in PlayerPrefs
 * as a TimeSpan string, and the running session is added to it on destroy. One instance survives
 * scene loads, and any later instance destroys itself.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public class PlaytimeRecorder : ManagerBehaviour<PlaytimeRecorder>
	{
		private const string TIME_KEY = "ReviewTimePlayed";

		private DateTime _startTime = DateTime.UtcNow;

		// save time on application quit
		public override void OnDestroy()
		{
			// Example: a stored 01:30:00 plus a 00:20:00 session saves 01:50:00.
			this.accumulatedTime += this.sessionTime;
			PlayerPrefs.Save();

			base.OnDestroy();
		}

		private void Awake()
		{
			if (PlaytimeRecorder.instance && PlaytimeRecorder.instance != this)
			{
				Destroy(this.gameObject);
				return;
			}

			DontDestroyOnLoad(this.gameObject);
		}

		private void Start()
		{
			// Timing restarts at Start, so the session excludes any time before it.
			this._startTime = DateTime.UtcNow;
		}

		public TimeSpan totalPlaytime => this.accumulatedTime + this.sessionTime;

		public TimeSpan sessionTime => DateTime.UtcNow - this._startTime;

		public TimeSpan accumulatedTime
		{
			// A stored string that TimeSpan.Parse cannot read makes this getter throw.
			get => TimeSpan.Parse(PlayerPrefs.GetString(TIME_KEY, TimeSpan.Zero.ToString()));
			private set => PlayerPrefs.SetString(TIME_KEY, value.ToString());
		}
	}
}
