using System;
using System.Windows.Input;

namespace LogAnalyzer
{
    /// <summary>
    /// Wait cursor.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        /// <summary>
        /// This is the override in effect before this instance. Restoring it on Dispose makes
        /// nested wait cursors unwind in reverse order.
        /// </summary>
        private Cursor _previousCursor;
        private bool disposedValue = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:LogAnalyzer.WaitCursor"/> class.
        /// </summary>
        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                // This runs once per instance. There is no finalizer, so without Dispose the wait
                // cursor stays; use it in a using block.
                Mouse.OverrideCursor = _previousCursor;

                disposedValue = true;
            }
        }

        /// <summary>
        /// 處置由 Managed 資源使用的所有資源。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
