using System;
using System.ComponentModel;

namespace InspireClientPlugin.InspireAPI
{
    /// <summary>
    /// A background worker that runs the given handler until StopWorker cancels it. The handler
    /// gets the BackgroundWorker as its sender and watches its CancellationPending.
    /// </summary>
    public class InspireWorker
    {
        private readonly BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public event EventHandler WorkerStarted;
        /// <summary>
        /// Raised once the handler has returned.
        /// </summary>
        public event EventHandler WorkerStoped;

        public InspireWorker(DoWorkEventHandler doWork)
        {
            worker.DoWork += doWork;
            worker.RunWorkerCompleted += (s, e) => WorkerStoped?.Invoke(this, EventArgs.Empty);
        }

        public bool WorkerRunning => worker.IsBusy;

        public void StartWorker()
        {
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
                WorkerStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void StopWorker()
        {
            if (worker.IsBusy)
            {
                worker.CancelAsync();
            }
        }
    }
}
