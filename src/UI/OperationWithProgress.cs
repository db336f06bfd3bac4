/*
 * Runs a derived class's StartCore and exposes its state as change-notifying properties that a
 * progress UI can bind to. Start and StartAsync first claim the operation under mLock: they call
 * Reset, which throws if a run is active, and then set IsInProgress. The work then runs inline, as
 * a thread-pool item, or on a dedicated thread chosen by UseWorkerThread. Failures are stored in
 * Error and rethrown on the application dispatcher, and every run ends by clearing IsInProgress
 * and then setting IsFinished. Cancel only raises a flag that StartCore itself must read.
 */
using System;
using System.Linq;
using System.Windows.Media;  //Timeline class
using System.Windows.Media.Animation;  //Clock class
using System.Windows.Threading;  //DispatcherObject class
using System.Windows;
using Ralbevio.LannoRex.Sketch.Properties;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using System.Threading;
using System.Reflection;
using System.Xml.Serialization;


namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Base class for any operation that has a progress bar
    /// </summary>
    public abstract class OperationWithProgress : NotifyPropertyChanged
    {
        #region CAVEATS:
        /// <summary>
        /// To derive this class properly, follow these caveats:
        /// 1. The StartCore function must never use any of the class's public functions - that will only
        ///    result in an infinite recursion, as this is executed on a different thread
        /// 2. Test deriving this class thoroughly to make sure all functionalities work in all cases
        /// </summary>
        #endregion CAVEATS:

        #region Member variables

        //To lock out any thread that reads or writes our internal status bits
        //Strictly speaking, we need to lock out any writes to the status bits from multiple
        //threads, but the case where another thread reads status informaton in the middle of
        //a write is not a problem, so we simply lock this for all reads and writes instead of
        //making another object that would be used exclusively for writing status.
        private object mLock;
        #endregion Member variables


        #region Constructor/destructor

        /// <summary>
        /// Deriving constructors will simply call this base constructor
        /// </summary>
        protected OperationWithProgress()
        {
            // The lock object is created once per instance and never replaced, so every start,
            // reset and completion path synchronizes on the same monitor.
            mLock = new object();
        }
        #endregion Constructor/destructor



        /// <summary>
        /// The core functionality that derived classes are going to have to
        /// override
        /// Calling this function will kick off the running of the process this class
        /// is supposed to manage - be really careful to following the following
        /// CAVEATS
        /// 1. This thread must never use any of the class's public functions - that 
        ///    will only result in an infinite recursion, as this is executed on a different thread
        /// 2. When using your own threads, make sure that certain GUI specific APIs must be executed
        ///    only on the application's main thread - use the application's Dispatcher for this.
        /// 3. Test thoroughly to make sure all functionalities work in all cases
        /// 4. Even if using the application's dispatcher, be careful of any lockouts that will 
        ///    happen if the same is used for periodic reporting of progress on a timer
        /// </summary>
        protected abstract void StartCore();


        #region Status

        #region Status bits



        /// <summary>
        /// True from the moment Start or StartAsync claims the operation until the run ends; while
        /// it is true Reset throws, which makes a second start fail.
        /// </summary>
        [XmlIgnore]
        public bool IsInProgress
        {
            get { return mIsInProgress; }
            private set
            {
                // Comparing first means PropertyChanged fires only on a real change; the other
                // status setters follow the same pattern.
                if (value != mIsInProgress)
                {
                    mIsInProgress = value;
                    OnPropertyChanged("IsInProgress");
                }
            }
        }


        private bool mIsInProgress;

        /// <summary>
        /// Set by Cancel and cleared by Reset; nothing in this class stops the work when it is set,
        /// so StartCore has to read it and return early.
        /// </summary>
        [XmlIgnore]
        public bool IsCanceled
        {
            get { return mIsCanceled; }
            private set
            {
                if (value != mIsCanceled)
                {
                    mIsCanceled = value;
                    OnPropertyChanged("IsCanceled");
                }
            }
        }

        private bool mIsCanceled;

        /// <summary>
        /// Becomes true only after IsInProgress has been cleared, on success and failure alike, so
        /// a listener reacting to IsFinished already sees the operation as not running.
        /// </summary>
        [XmlIgnore]
        public bool IsFinished
        {
            get { return mIsFinished; }
            private set
            {
                if (value != mIsFinished)
                {
                    mIsFinished = value;
                    OnPropertyChanged("IsFinished");
                }
            }
        }

        private bool mIsFinished;

        /// <summary>
        /// This property will be populated only if an exception is generated while
        /// the operation is run asynchronously.
        /// 
        /// It's upto the user of this class to check if this class has populated an exception
        /// and to figure out what to do with it
        /// </summary>
        [XmlIgnore]
        public Exception Error
        {
            get { return mError; }
            // Written in the catch blocks before the exception is rethrown on the dispatcher, so
            // it is already populated when the UI thread sees the failure; Reset sets it back to
            // null.
            protected set
            {
                if (value != mError)
                {
                    mError = value;
                    OnPropertyChanged("Error");
                }
            }

        }

        private Exception mError;

        #endregion Status bits
        #region Progress data


        [XmlIgnore]
        public double Progress
        {
            get { return mProgress; }
            protected set
            {
                //Force validity first, then compare to current value
                //This will ensure that progress report is triggered every time
                //an out of bounds argument is passed in - makes for easier testing
                //and error detection
                value = Math.Max(Math.Min(100, value), 0);
                // Out-of-range input is clamped before the comparison: 150 is stored as 100 and -5
                // as 0.
                if (value != mProgress)
                {
                    mProgress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }


        /// <summary>
        /// Progress, a number that ranges between 0..100
        /// </summary>
        private double mProgress;

        /// <summary>
        /// Reset does not touch this flag or StatusMessage, so values left by a previous run carry
        /// over until the derived class sets them again.
        /// </summary>
        [XmlIgnore]
        public bool HasIndeterminateProgress
        {
            get { return mHasIndeterminateProgress; }
            protected set
            {
                if (value != mHasIndeterminateProgress)
                {
                    mHasIndeterminateProgress = value;
                    OnPropertyChanged("HasIndeterminateProgress");
                }
            }
        }

        /// <summary>
        /// Operations that don't have enough information to ascertain the progress
        /// with a % value will report indeterminate progress. I'll leave the processing of
        /// progress in this case to handlers of this class
        /// </summary>
        private bool mHasIndeterminateProgress;

        [XmlIgnore]
        public string StatusMessage
        {
            get { return mStatusMessage; }
            protected set
            {
                if (value != mStatusMessage)
                {
                    mStatusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        /// <summary>
        /// Set to a status message that should be shown to the user indicating
        /// the current progress of the operation.
        /// 
        /// For some operations this may not be necessary, but I am leaving the 
        /// ability to send up a status message in the class to account for complicated
        /// progress operations where % progress is not enough
        /// </summary>
        private string mStatusMessage;


        #endregion Progress data
        #endregion Status

        #region Public functions

        /// <summary>
        /// Override this function to specify whether the operation will run using
        /// a separate background thread or run in the current thread
        /// </summary>
        [XmlIgnore]
        protected virtual bool UseWorkerThread
        {
            // When overridden to return true, startInternal runs StartCore on a new dedicated
            // Thread configured through InitializeWorkerThread; with the default false, StartCore
            // runs on whichever thread called startInternal.
            get { return false; /*Default to running as current thread*/}
        }



        /// <summary>
        /// Caller calls this function to start the process
        /// The operation is queued on the thread pool and this returns immediately
        /// Caller can detect the status of the operation by checking the Progress member
        /// </summary>
        public void StartAsync()
        {
            //Validate that the process can be started, if not just leave...
            //If this function is being called from different threads, we've sorted of a race here as
            //multiple threads might find a false here and then all go ahead with the processes
            //However, this should be a concern only if the caller is stupid enough to invoke
            //StartAsync from different caller threads in the first place - I'm not fixing it.
            lock (mLock)
            {
                //Any rest on a finished operation - we will throw up if signal was changed while
                //an operation was in progress
                Reset();

                //We are in progress, we have data but no signal for the caller yet, 
                //kick off the operation and leave the data signal for it to set 
                IsInProgress = true;
            }

            //Provide the starting call over to the thread pool's handler
            ThreadPool.QueueUserWorkItem(this.startInternal);
        }

        /// <summary>
        /// Synchronous counterpart of StartAsync that claims the operation the same way but runs on
        /// the calling thread. With treatAsMainThread true, StartCore is called without any catch,
        /// so an exception reaches the caller directly and Error stays null; with false it goes
        /// through startInternal and its error handling.
        /// </summary>
        public void Start(bool treatAsMainThread)
        {
            // Reset locks mLock again, but Monitor locks are reentrant, so the nested lock does
            // not block; if a run is already active Reset throws here, before IsInProgress is
            // touched.
            lock (mLock)
            {
                Reset();

                //We are in progress, we have data but no signal for the caller yet, 
                //kick off the operation and leave the data signal for it to set 
                IsInProgress = true;
            }

            if (treatAsMainThread)
            {
                // Call the startinternal directly - multi user support will not work
                // however as now startinternal is being called on the same thread that 
                // the controls need for updating progress
                try
                {
                    this.StartCore();
                }
                finally
                {
                    // Cleared inside finally so the flags settle even when StartCore throws;
                    // IsInProgress drops before IsFinished rises, as in startInternal.
                    lock (mLock)
                    {
                        IsInProgress = false;
                    }
                    this.IsFinished = true;
                }
            }
            else
            {
                // The state argument exists only to match the thread-pool callback signature, so
                // null is passed for a direct call.
                startInternal(null);
            }
        }

        /// <summary>
        /// Internal function used when StartAsync is used - the exception will be hidden from the caller
        /// Caller will be able to find if exception wsa raised by looking at Exception member
        /// </summary>
        private void startInternal(Object state)
        {
            //This handler will wait for the actual operation on the worker thread
            //to finish
            try
            {

                // This path blocks in Join, so the finally below runs only after StartCore has
                // ended on that thread; startThread catches its own exceptions, so Join returns
                // normally even when the work failed.
                if (this.UseWorkerThread)
                {
                    //Create a new thread, initialize it as required, then create this thread so the process can proceed
                    //to completion
                    Thread comThread = new Thread(this.startThread);
                    // Called before Start because settings such as apartment state or IsBackground
                    // can only be applied to a thread that has not started yet.
                    this.InitializeWorkerThread(comThread);
                    comThread.Start();

                    //Block this thread untl that finishes
                    comThread.Join();
                }
                else
                {
                    // StartCore runs on the pool thread for StartAsync, or on the caller's thread
                    // for Start(false).
                    this.StartCore();
                }
            }
            catch (Exception e)
            {
                //For all intents and purposes, the operation has finished, move it onto the finished
                //state so the caller can handle the exception if they so desire
                Error = e;

                //rethrow on the main thread
                //so that the unhandled
                //exception handler pops the error
                Application.Current.Dispatcher.Invoke((Action)delegate()
                {
                    // Wrapping keeps the original as InnerException with its own stack trace;
                    // Invoke is synchronous, so this thread waits while the UI thread runs the
                    // delegate.
                    rethrowException(new TargetInvocationException(e));
                });
            }
            finally
            {
                //Once we are here, the operation has either faulted, or has finished successfully,
                //move it onto the IsFinished state to inform the caller
                lock (mLock)
                {
                    // Cleared under the lock before IsFinished is set, so by the time IsFinished
                    // is seen a new start can pass Reset.
                    IsInProgress = false;
                }

                this.IsFinished = true;
            }

        }


        /// <summary>
        /// Entry point for the dedicated thread; it catches everything because an exception
        /// escaping a raw Thread would terminate the process rather than reach the thread waiting
        /// in Join.
        /// </summary>
        private void startThread()
        {
            //This handler will wait for the actual operation on the worker thread
            //to finish
            try
            {
                this.StartCore();
            }
            catch (Exception e)
            {
                //For all intents and purposes, the operation has finished, move it onto the finished
                //state so the caller can handle the exception if they so desire
                Error = e;

                //rethrow on the main thread
                //so that the unhandled
                //exception handler pops the error
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    rethrowException(new TargetInvocationException(e));
                });
            }
        }

        //Needed for the .net framework to be able to throw back the
        //exception without an "exception not handled in delegate context"
        //error...
        private void rethrowException(Exception ex)
        {
            throw ex;
        }

        /// <summary>
        /// Hook for derived classes to configure the dedicated thread; it runs only when
        /// UseWorkerThread is true, and the default does nothing.
        /// </summary>
        protected virtual void InitializeWorkerThread(Thread thread)
        {

        }


        /// <summary>
        /// Only the in-progress check happens under mLock; the writes below run after it is
        /// released, and each goes through its setter, so for example Progress already at 0 raises
        /// nothing.
        /// </summary>
        public void Reset()
        {
            lock (mLock)
            {
                //it doesn't make sense to reset this operation when
                //it is in progress
                if (mIsInProgress) 
                    throw new InvalidOperationException(Resources.InvalidOperationException_CannotResetOperationInProgress);

                
            }

            this.IsCanceled = false;
            this.IsFinished = false;
            this.Progress = 0;
            this.Error = null;
        }

        /// <summary>
        /// Lets the caller cancel the current operation
        /// Caller should check IsFinished to find out when the process has completed
        /// </summary>
        public void Cancel()
        {
            // Raises the flag whether or not a run is active; a Cancel issued before Start is
            // wiped when Start calls Reset.
            this.IsCanceled = true;
        }



        #endregion Public functions
    }

    

}
