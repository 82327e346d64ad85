/*
 * Downloads a panorama image with panorama.cgi on a BackgroundWorker and hands the bytes to
 * PanoramaImageCompleted. Cancels and errors are reported through the inherited Cancelled and
 * Except delegates. A request is refused while another is running on the same instance, or when no
 * parameter object is given.
 */
using System;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    public class PanoramaImage : HttpProtocol
    {
        public delegate void PanoramaImageCompletedDelegate(byte[] panoramaImageData);
        public PanoramaImageCompletedDelegate PanoramaImageCompleted;

        public PanoramaImage(ConnectionData connectionData) : base(connectionData) { }

        public bool StartPanoramaImage(PanoramaImageParameter panoramaParam)
        {
            return this.StartPanoramaImage(panoramaParam, null);
        }

        public bool StartPanoramaImage(PanoramaImageParameter panoramaParam, RequestSettings requestSetting)
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                return false;
            }

            if (panoramaParam == null)
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;

            backgroundWorker.DoWork += new DoWorkEventHandler(this.PanoramaImageWorker);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.PanoramaImageWorkerCompleted);

            backgroundWorker.RunWorkerAsync(new object[] {panoramaParam, requestSetting});

            return true;
        }

        private void PanoramaImageWorker(object sender, DoWorkEventArgs args)
        {
            object[] param = args.Argument as object[];
            PanoramaImageParameter info = param[0] as PanoramaImageParameter;
            RequestSettings settings = param[1] as RequestSettings;

            BackgroundWorker worker = (BackgroundWorker)sender;

            try
            {
                if (this.Connect(this.GetCommandString(info), settings == null ? new RequestSettings() : settings))
                {
                    // The whole body is the image. If Connect returns false, no Result is set and
                    // the completion delegate receives null.
                    args.Result = this.ReadAll();
                }
            }
            catch (Exception e)
            {
                // An exception while a cancel is pending is reported as a cancel; any other
                // exception reaches the completion handler as args.Error.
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

        private void PanoramaImageWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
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
                if (this.PanoramaImageCompleted != null) this.PanoramaImageCompleted(args.Result as byte[]);
            }
        }

        /// <summary>
        /// Adds "&amp;" only between parts that are present. For example, session "abc" and number
        /// 2 give "-wvhttp-01-/panorama.cgi?s=abc&amp;panorama=2", while no session and number 0
        /// leave the bare "-wvhttp-01-/panorama.cgi?".
        /// </summary>
        private string GetCommandString(PanoramaImageParameter panoramaParam)
        {
            string commandString = "-wvhttp-01-/panorama.cgi?";
            bool first = true;

            if (panoramaParam != null)
            {
                if (!string.IsNullOrEmpty(panoramaParam.SessionID))
                {
                    commandString += "s=" + panoramaParam.SessionID;
                    first = false;
                }

                // Zero or negative numbers are left out of the request.
                if (panoramaParam.PanoramaNumber > 0)
                {
                    if (!first)
                    {
                        commandString += "&";
                    }
                    first = false;
                    commandString += "panorama=" + panoramaParam.PanoramaNumber.ToString();
                }
            }
            return commandString;
        }
    }
}
