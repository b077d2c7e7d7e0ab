using System;
using System.Timers;

namespace GalraNo.Api.Common.DateTimes
{
    /// <summary>
    /// Represents a server clock that is calibrated against a server to ensure accuracy.
    /// </summary>
    public abstract class CalibratedDateTimeSource : IDateTimeSource, IDisposable
    {
        /// <summary>
        /// Object used for thread locking.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Represents the amount of time between this server's local clock and the remote server's clock.
        /// </summary>
        private TimeSpan _offset = new TimeSpan();

        /// <summary>
        /// Used to delay recalibration checks against the time server.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Set by Dispose, so a calibration still running then starts no new timer.
        /// </summary>
        private bool _disposed;

        private Random _random = new Random();

        /// <summary>
        /// Amount of time to wait to retry calibration after a failed attempt.
        /// </summary>
        private const double RetryIntervalSeconds = 30;

        /// <summary>
        /// Returns an accurate UTC date/time.
        /// </summary>
        public DateTime GetUtcTime()
        {
            // The offset is local minus source, so subtracting it gives source time. With the
            // local clock at 12:00:05 and the source at 12:00:00, the offset is 5 seconds and
            // 12:00:00 is returned.
            return DateTime.UtcNow - OffsetFromServer;
        }

        /// <summary>
        /// Returns the UTC time from the external time source.
        /// </summary>
        protected abstract DateTime GetSourceUtcTime();

        /// <summary>
        /// Gets how long to wait (in milliseconds) before calibrating again with the time source.
        /// </summary>
        private double CalibrationIntervalMilliseconds
        {
            get
            {

                // The upper bound of Random.Next is exclusive, so this gives 1320 to 1559 minutes,
                // from 22 hours up to 25 hours 59 minutes.
                return TimeSpan.FromMinutes(_random.Next(22 * 60, 26 * 60)).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Gets or sets the amount of time this server's clock is off by.
        /// </summary>
        private TimeSpan OffsetFromServer
        {
            // The lock keeps a reader from seeing a partly written 64-bit value.
            get { lock (_lock) { return _offset; } }
            set { lock (_lock) { _offset = value; } }
        }

        /// <summary>
        /// Starts the clock calibration process.
        /// </summary>
        protected void StartCalibrating()
        {
            // The first calibration runs on the caller's thread. Until one succeeds, the offset
            // stays zero and the local time is returned unchanged.
            Calibrate();
        }

        /// <summary>
        /// Starts a timer that will delay the specified number of millisecond.  When the timer hits zero, the clock will recalibrate against the time server.
        /// </summary>
        private void StartCalibrationTimer(double interval)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                if (_timer == null)
                {
                    // The timer fires only once, and each Calibrate call schedules the next run, so
                    // runs never overlap.
                    _timer = new Timer { AutoReset = false };
                    _timer.Elapsed += (sender, args) => { Calibrate(); };
                }
                _timer.Interval = interval;
                _timer.Start();
            }
        }

        /// <summary>
        /// Stops the calibration timer, if it is running.
        /// </summary>
        private void StopCalibrationTimer()
        {
            _timer?.Stop();
        }

        /// <summary>
        /// Sets this server's clock based on the time server's current time.
        /// </summary>
        private void Calibrate()
        {
            // Stopping first keeps a pending tick from firing while this run is still going.
            StopCalibrationTimer();
            try
            {
                //NOTE: the idea is that we check the time at the time source, and immediately check our own local system time, and see how far off we are from the time source.  This
                //means we should be able to immediately adjust our clock against the time source.  It obviously doesn't take into account network and other latencies, but we don't really need
                //to worry about that level of accuracy.
                DateTime sourceUtc = GetSourceUtcTime();
                DateTime serverUtc = DateTime.UtcNow;
                OffsetFromServer = serverUtc - sourceUtc;

                StartCalibrationTimer(CalibrationIntervalMilliseconds);
            }
            catch (Exception)
            {
                // Any failure from the source is swallowed, and the next attempt is made in 30,000
                // ms.
                StartCalibrationTimer(RetryIntervalSeconds * 1000);
            }
        }

        #region Dispose Code

        ~CalibratedDateTimeSource()
        {
            Dispose();
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
