using System;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace IxnoTo.EltaNix.Common.Security
{
    /// <summary>
    /// The SessionManager class is used to manage user sessions. 
    ///
    /// SessionManager.Instance - To access to the singleton instance of the session manager. 
    /// IsSessionActive - To determine if the session is active
    /// SessionDuration - Sets a new the session duration. Default: 5 min
    /// ExtendSession(): Updates the session expiration to now plus the session duration
    /// StartTrackSessionAsync(): 
    ///     * Starts a session monitor to track the session, also sets IsSessionActive=true
    ///     * Resumes (if any existing session time is available)
    ///     * If not resumed sets the session expiration to the current time plus the session duration.
    /// EndTrackSession(): 
    ///     * Resets the session expiration time, sets IsSessionActive=false
    ///     * Saves the session expiration time to a preference
    /// OnSessionExpired - Raised when the session expires
    /// </summary>
    public sealed class SessionManager
	{
		#region Properties
		/// <summary>
		/// This is the preference key under which EndTrackSession saves the expiration time, and
		/// from which a resume reads it.
		/// </summary>
		private const string SESSION_TIME_PREFERENCE = "SessionTimePref";
		public bool IsSessionActive { get; private set; }
		/// <summary>
		/// This is a public field. A new value takes effect only at the next start or ExtendSession
		/// and does not move the current expiration.
		/// </summary>
		public TimeSpan SessionDuration;
		/// <summary>
		/// This is a public delegate field, not an event. Assigning it with = replaces any earlier
		/// handler.
		/// </summary>
		public EventHandler OnSessionExpired;

		private DateTime sessionExpirationTime;
		#endregion

		#region Instance Constructor
		public static SessionManager Instance
		{
			get
			{
				// Lazy<T> is thread-safe by default, so concurrent first calls still create only
				// one instance.
				return lazy.Value;
			}
		}
		private SessionManager()
		{
			SessionDuration = TimeSpan.FromMinutes(5);
			// Default to a date before the epoch so it always evaluates to expired
			sessionExpirationTime = DateTime.FromFileTimeUtc(0);
		}
		#endregion

		#region Track Session
		/// <summary>
		/// Starts the track to track the session and checks if there is a prior session expriation time. If not, creates a new session expiration time. 
		/// </summary>
		/// <param name="isResume">If set to <c>false</c> creates a new session expiration time.</param>
		/// <returns></returns>
		public async Task StartTrackSessionAsync(bool isResume)
		{
			// ExtendSession returns early unless a session is already active, so on a first start
			// this call does nothing. The expiration is then set below.
			if (!isResume)
			{
				ExtendSession();
			}

			// A call made while a session is already active only extends it and does not start a
			// second timer loop.
			if (!IsSessionActive)
			{
				// Session began track 
				IsSessionActive = true;

				if (!isResume)
					// Start a new session
					sessionExpirationTime = DateTime.UtcNow.Add(SessionDuration);
				else
					// Resume a previous session
					sessionExpirationTime = Preferences.Get(SESSION_TIME_PREFERENCE, DateTime.Today.AddDays(-1));

				// The timer loop is awaited, so StartTrackSessionAsync does not complete until the
				// session expires or is ended.
				await StartSessionTimerAsync();
			}

		}
		#endregion

		#region End Track Session
		/// <summary>
		/// Stop tracking the session.
		/// </summary>
		public DateTime? EndTrackSession()
		{
			IsSessionActive = false;
			var s = sessionExpirationTime;
			// A file time of 0 is the year 1601, so IsExpired returns true until a session is
			// started again.
			sessionExpirationTime = DateTime.FromFileTimeUtc(0); // Reset expiration time

			// Save the session state to it will resume where it left off
			Preferences.Set(SESSION_TIME_PREFERENCE, s);

			return s;
		}
		#endregion

		#region Extend Session
		/// <summary>
		/// Extends the current session by redefining the session expiration without disrupting the session. 
		/// </summary>
		public void ExtendSession()
		{
			// No point isf we're not active.
			if (!IsSessionActive)
			{
				return;
			}

			sessionExpirationTime = DateTime.UtcNow.Add(SessionDuration);
		}

		public bool IsExpired()
		{
			// The comparison is strict, so the session is not yet expired at the exact expiration
			// moment.
			return DateTime.UtcNow > sessionExpirationTime;
		}
		#endregion

		#region Session Timer

		private async Task StartSessionTimerAsync()
		{
			if (!IsSessionActive)
				return;

			// The loop polls every 10 seconds. Expiry is therefore noticed up to about 10 seconds
			// late, and an extension made during the wait is picked up on the next poll.
			while (DateTime.UtcNow < sessionExpirationTime)
				// Wait
				await Task.Delay(10000);

			// After EndTrackSession, IsSessionActive is false, so the handler is not raised.
			// Without a handler, the session stays marked active after expiry.
			if (IsSessionActive && OnSessionExpired != null)
			{
				// End the session
				IsSessionActive = false;
				// The handler always receives null as its EventArgs.
				OnSessionExpired(this, null);
			}
		}

		private static readonly Lazy<SessionManager> lazy = new Lazy<SessionManager>(() => new SessionManager());
		#endregion
	}
}
