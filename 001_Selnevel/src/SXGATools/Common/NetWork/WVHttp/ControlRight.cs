/*
 * Asks the camera for control rights with claim.cgi and gives them back with yield.cgi. Each
 * request runs on a BackgroundWorker and reports through ClaimCompleted, YieldCompleted or the
 * inherited Cancelled and Except delegates. Claim and yield share one worker field, so a new
 * request of either kind is refused while the other is still running. A request without a session
 * ID is refused as well. The claim reply is reduced to "enabled", "waiting" or "disabled".
 */
using System;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class ControlRight : HttpProtocol
    {
        public delegate void ClaimCompletedDelegate(string responseValue);
        public ClaimCompletedDelegate ClaimCompleted;
        public delegate void YieldCompletedDelegate();
        public YieldCompletedDelegate YieldCompleted;

        public ControlRight(ConnectionData connectionData) : base(connectionData) { }

        public bool StartClaim(string sessionID)
        {
            return this.StartClaim(sessionID, null);
        }

        /// <summary>
        /// Returns false without sending when a request is running or the session ID is null or
        /// empty; otherwise returns at once, and the result arrives through the delegates.
        /// </summary>
        public bool StartClaim(string sessionID, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;

            backgroundWorker.DoWork += new DoWorkEventHandler(this.ClaimWorker);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.ClaimWorkerCompleted);

            backgroundWorker.RunWorkerAsync(new object[] { sessionID, requestSetting });

            return true;
        }

        private void ClaimWorker(object sender, DoWorkEventArgs args)
        {
            object[] param = args.Argument as object[];
            string sessionID = param[0] as string;
            RequestSettings settings = param[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                if (this.Connect("-wvhttp-01-/claim.cgi?s=" + (sessionID != null ? sessionID : string.Empty),
                                                             settings != null ? settings : new RequestSettings()))
                {
                    // Only the first response line carries the state; the rest of the body is read
                    // and dropped.
                    string responseValue = this.ReadLine();
                    this.ReadAll();
                    args.Result = responseValue;
                }
            }
            catch (Exception e)
            {
                // An exception while a cancel is pending is reported as a cancel; any other
                // exception reaches ClaimWorkerCompleted as args.Error.
                if (worker.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw e;
                }
            }
            finally
            {
                this.Disconnect();
            }
        }

        private void ClaimWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                if (this.Cancelled != null) this.Cancelled();
            }
            else if (args.Error != null)
            {
                if (this.Except != null) this.Except(args.Error);
            }
            else
            {
                if (this.ClaimCompleted != null)
                {
                    // Stays empty when there is no string result, for example when Connect
                    // returned false. Otherwise "enabled" is checked before "waiting", and any
                    // other reply counts as "disabled".
                    string val = string.Empty;
                    if (args.Result is string)
                    {
                        if (((string)args.Result).Contains("enabled"))
                        {
                            val = "enabled";
                        }
                        else if (((string)args.Result).Contains("waiting"))
                        {
                            val = "waiting";
                        }
                        else
                        {
                            val = "disabled";
                        }
                    }
                    this.ClaimCompleted(val);
                }
            }
        }

        public bool StartYield(string sessionID)
        {
            return this.StartYield(sessionID, null);
        }

        public bool StartYield(string sessionID, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            if (string.IsNullOrEmpty(sessionID))
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;

            backgroundWorker.DoWork += new DoWorkEventHandler(this.YieldWorker);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.YieldWorkerCompleted);

            backgroundWorker.RunWorkerAsync(new object[] { sessionID, requestSetting });

            return true;
        }

        private void YieldWorker(object sender, DoWorkEventArgs args)
        {
            object[] param = args.Argument as object[];
            string sessionID = param[0] as string;
            RequestSettings settings = param[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            // Connect is outside the try here, so an exception from it is reported as an error
            // even during a cancel, and Disconnect runs only after Connect returned true.
            if (this.Connect("-wvhttp-01-/yield.cgi?s=" + (sessionID != null ? sessionID : string.Empty),
                               settings != null ? settings : new RequestSettings()))
            {
                try
                {
                    // Nothing in the yield reply is used, so it is only drained.
                    this.ReadAll();
                }
                catch (Exception e)
                {
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true;
                    }
                    else
                    {
                        throw e;
                    }
                }
                finally
                {
                    this.Disconnect();
                }
            }
        }

        private void YieldWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                if (this.Cancelled != null) this.Cancelled();
            }
            else if (args.Error != null)
            {
                if (this.Except != null) this.Except(args.Error);
            }
            else
            {
                if (this.YieldCompleted != null) this.YieldCompleted();
            }
        }
    }
}
