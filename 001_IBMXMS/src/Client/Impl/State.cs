using System;
using System.Text;

using IBM.XMS.Client.Impl;

using IBM.XMS.Util;


namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Holds an object's lifecycle state: not initialised, started, stopped, closed or
	/// disconnected.
	/// </summary>
	public class State
	{
		#region States
		public const int NOT_INITIALIZED = 0;
		public const int STARTED = 1;
		public const int STOPPED = 2;
		public const int CLOSED = 3;
		public const int DISCONNECTED = 4;

		/// <summary>
		/// Bounds for SetState; they are public fields, so callers can narrow the allowed range.
		/// </summary>
		public int minState = NOT_INITIALIZED;
		public int maxState = DISCONNECTED;
		#endregion

		#region Local Data Members
		/// <summary>
		/// Volatile so that lock-free reads such as Closed and CheckNotClosed see the latest write.
		/// </summary>
		private volatile int state_ = NOT_INITIALIZED; 

		//
		// Place sync fields here
		// 
		private readonly Object stateLock_ = new Object();

		//------------------------------------
		// Configure trace with MSResources   
		//------------------------------------
		private static readonly TraceComponent tc =
			Tr.Register(typeof(State), "XmsClientImpl", "amqmxmsstd.NLS.CWSMQMessages");
		#endregion

		#region constructors
		/// <summary>
		/// Constructs the state object with state (NOT_INITIALIZED)
		/// </summary>
		public State()
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "State_ctor()");
			}
            
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "State_ctor()");
			}
		}

		/// <summary>
		/// Constructs the state object with the input type
		/// </summary>
		/// <param name="initialState"> type used to construct</param>
		public State(int initialState)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "State_ctor(int)");
			}

			// Not checked against minState and maxState, unlike SetState.
			state_ = initialState;

			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "State_ctor(int)");
			}
		}
		#endregion

		#region Closed
		protected internal bool Closed
		{
			get
			{                
				bool value = state_ == CLOSED;
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Closed.get(), state closed = ", value);
				return value;

			}
		}
		#endregion

		#region Get/Set State
		/// <summary>
		/// Gets the state
		/// </summary>
		/// <returns>int for the state</returns>
		public int GetState()
		{
			if (tc.DebugEnabled)
				Tr.Debug(tc, "GetState(), the state is ", ToString());

			return state_;
		}

		/// <summary>
		/// Sets the state if it lies between minState and maxState.
		/// </summary>
		/// <param name="newState">new state to set</param>
		public void SetState(int newState)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetState(newState)", "newState = " + newState);

			// A value outside the range is ignored without any error and the current state is
			// kept.
			if (newState >= minState && newState <= maxState)
			{
				lock (stateLock_)
				{
					state_ = newState;
				}
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "SetState(newState)", "newState = " + ToString());
		}
		#endregion

		#region Close
		/// <summary>
		/// Set the state to CLOSED
		/// </summary>
		/// <returns> already closed ?</returns>
		public bool Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");
			try
			{
				lock (stateLock_)
				{
					// Checking and setting under the same lock means only one caller ever gets
					// false.
					if (state_ == CLOSED)
					{
						return true;
					}
					state_ = CLOSED;
					return false;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Close()");
			}
		}
		#endregion

		#region CheckNotClosed
		/// <summary>
		/// Check if the state is CLOSED, throw invalid state exception if it is
		/// </summary>
		/// <param name="message"></param>
		protected internal void CheckNotClosed(String message)
		{
			if (state_ == CLOSED)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CheckNotClosed(String), state closed, throwing exception");
				IllegalStateException exception = (IllegalStateException)ExceptionHelper.Create(
					typeof(IllegalStateException),
					message,
					new Object[1],
					new NLSHelper("amqmxmsstd.NLS.CWSIRMessages"),
					null);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CheckNotClosed(String), state closed, throwing exception", exception);

				throw exception;
			}
		}
		#endregion

		#region Equals
		public override bool Equals(object otherState)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Equals(int)");

			try
			{
				State other = otherState as State;
				if (other != null)
				{
					return Equals(other);
				}
				if (!(otherState is int))
				{
					return false;
				}
				lock (stateLock_)
				{
					// Compares against a boxed int; any other type, including null, is not equal.
					return state_ == (int)otherState;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Equals(int)");
			}
		}

		public override int GetHashCode ()
		{
			// Uses reference identity, so two states equal by value can have different hash codes.
			return base.GetHashCode ();
		}

		public bool Equals(State otherState)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Equals(State)");

			try
			{
				lock (stateLock_)
				{
					// Locks only this instance; the other state's field is read without its lock.
					return state_ == otherState.state_;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Equals(State)");
			}
		}
		#endregion

		#region ToString
		/// <summary>
		/// Converts the state object to user-readable format
		/// </summary>
		/// <returns>String representation of the state</returns>
		public override String ToString()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ToString()");
			try
			{
				StringBuilder sb = new StringBuilder();

				sb.Append(" ");
				if (state_ == NOT_INITIALIZED)
				{
					sb.Append("NOT INITIALIZED");
				}
				else if (STARTED == state_)
				{
					sb.Append("STARTED");
				}
				else if (STOPPED == state_)
				{
					sb.Append("STOPPED");
				}
				else if (CLOSED == state_)
				{
				 	sb.Append("CLOSED");
				}
				else if (DISCONNECTED == state_)
				{
					sb.Append("DISCONNECTED");
				}
				else
				{
			  	sb.Append("??UNKNOWN??");
				}

				return sb.ToString();
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ToString()");
			}
		}
		#endregion
	}
}
