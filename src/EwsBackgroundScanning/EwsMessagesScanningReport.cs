/*
 * Serializable progress record shared by the scanning code. The two counters are incremented with
 * Interlocked, so several scanners can add to them at once. The flags and the critical exception
 * text are plain properties.
 */
using System;
using System.Threading;
using Enterprise.Common;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
    [Serializable]
    public sealed class EwsMessagesScanningReport
    {
        private int _scannedItemsCount;
        private int _threatCount;

        public int ScannedItemsCount
        {
            get { return _scannedItemsCount; }
            set { _scannedItemsCount = value; }
        }

        public int ThreatCount
        {
            get { return _threatCount; }
            set { _threatCount = value; }
        }

        public bool IsCancelRequested { get; set; }
        public bool IsCompleted { get; set; }

        /// <summary>
        /// The empty default keeps ShouldEwsScanningBeAborted false until a non-blank text is
        /// stored here.
        /// </summary>
        public string CriticalException { get; set; } = string.Empty;

        public bool ShouldEwsScanningBeAborted
        {
            get
            {
                return CriticalException.IsNotBlank();
            }
        }

        public bool CanNotBeScanned { get; set; }

        public void IncrementScannedItemsCount()
        {
            Interlocked.Increment(ref _scannedItemsCount);
        }

        public void IncrementThreatItemsCount()
        {
            Interlocked.Increment(ref _threatCount);
        }
    }
}
