using System;

namespace OSLoader
{
    /// <summary>
    /// Tracks whether a given span of time has elapsed
    /// </summary>
    public class Timeout
    {
        #region member variables

        /// <summary>
        /// Time the measurement started
        /// </summary>
        private DateTime m_clsStart;

        /// <summary>
        /// Forced timed out state
        /// </summary>
        private bool m_bIsTimedOut;

        /// <summary>
        /// Timeout span in milliseconds
        /// </summary>
        private readonly int m_nMilliSec;

        #endregion member variables

        #region constructors

        /// <summary>
        /// Create a timeout
        /// </summary>
        /// <param name="nMilliSec">Timeout span in milliseconds</param>
        public Timeout(int nMilliSec)
        {
            // Reset records the start time, so the span counts from construction.
            m_nMilliSec = nMilliSec;
            Reset();
        }

        /// <summary>
        /// Create a timeout with an initial timed out state
        /// </summary>
        /// <param name="nMilliSec">Timeout span in milliseconds</param>
        /// <param name="bIsTimedOut">Initial timed out state</param>
        public Timeout(int nMilliSec, bool bIsTimedOut)
        {
            m_nMilliSec = nMilliSec;
            Reset();
            m_bIsTimedOut = bIsTimedOut;
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Check whether the timeout has elapsed
        /// </summary>
        /// <returns>
        /// True if timed out; false otherwise
        /// </returns>
        public bool HasTimedOut()
        {
            bool bTimedOut = m_bIsTimedOut;
            // A span of zero or less never elapses by time; only the forced state can make it
            // report true.
            if (m_nMilliSec > 0)
            {
                TimeSpan clsElapsed = DateTime.Now - m_clsStart;
                bTimedOut |= clsElapsed.TotalMilliseconds >= m_nMilliSec;
            }

            return bTimedOut;
        }

        /// <summary>
        /// Restart the measurement
        /// </summary>
        public void Reset()
        {
            m_bIsTimedOut = false;
            m_clsStart = DateTime.Now;
        }

        #endregion public methods
    }
}
