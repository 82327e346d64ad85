using System;
using System.Collections;
using System.Net.Sockets;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVData
{
	/// <summary>
	/// Class for related to control communication with Camera, and describes the method of communication control
	/// </summary>
	public class FileList : HttpProtocol
	{
    /// <summary>
    /// Process when file list received
    /// </summary>
    /// <param name="fileList">Received file list</param>
		public delegate void FileListCompletedDelegate(FileProperty[] fileList);

		/// <summary>
    /// Communication completion event
		/// </summary>
		public FileListCompletedDelegate FileListCompleted;

		/// <summary>
		/// Initiating object
		/// </summary>
		/// <param name="connectionData">Connection Settings</param>
		public FileList(ConnectionData connectionData) : base(connectionData)
		{
		}

		/// <summary>
    /// MEthod for start communication(Asynchronous process)
		/// </summary>
    /// <param name="directoryPath">File Path</param>
    /// <returns>Result of Success(True), Fail(False)</returns>
    public bool StartFileList(string directoryPath)
    {
      return StartFileList(directoryPath, null);
    }

		/// <summary>
    /// MEthod for start communication(Asynchronous process)
		/// </summary>
    /// <param name="directoryPath">File Path</param>
    /// <param name="requestSetting">Http request setting</param>
    /// <returns>Result of Success(True), Fail(False)</returns>
    public bool StartFileList(string directoryPath, RequestSettings requestSetting)
		{
			// Only one request per instance runs at a time. A busy worker makes the call return
			// false without queuing.
			if(backgroundWorker != null && backgroundWorker.IsBusy == true)
			{
				return false;
			}

      if (directoryPath == null || directoryPath.Length == 0)
      {
        return false;
      }
      // A new worker for each call keeps handlers from earlier runs from firing twice.
      backgroundWorker = new BackgroundWorker();

			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.DoWork += new DoWorkEventHandler(FileListWorker);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileListWorkerCompleted);

			// The array order must match the unpacking in FileListWorker.
			backgroundWorker.RunWorkerAsync(new object[] { directoryPath, requestSetting });

			return true;
		}

		/// <summary>
		/// Processing of Asynchronous
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="args">Event Arguments</param>
		private void FileListWorker(object sender, DoWorkEventArgs args)
		{
      object[] dataArgs = args.Argument as object[];
      string directoryPath = dataArgs[0] as string;
      RequestSettings reqSetting = dataArgs[1] as RequestSettings;
			BackgroundWorker bw = (BackgroundWorker)sender;
			
			try
			{
				if(Connect("-wvdata-/FileList?path=" + ((directoryPath == null) ? string.Empty : directoryPath), (reqSetting == null)? new RequestSettings(): reqSetting))
				{
					string readLine = string.Empty;
					ArrayList fileList = new ArrayList();
					// Reads until the first empty line. Each line is one entry, split on runs of
					// spaces.
					while((readLine = ReadLine()) != string.Empty)
					{
						if (bw.CancellationPending == true)
						{
							args.Cancel = true;
							break;
						}
						string[] items = readLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						// An entry needs at least 7 tokens. Token 0 starting with "d" marks a
						// directory and token 1 is the size. Tokens 2 to 5 form TimeStamp, and
						// token 6 onward forms FileName, rejoined with single spaces. For "d 512 a
						// b c e x y" the name is "x y". Shorter lines are dropped.
						if (items.Length >= 7)
						{
							FileProperty fileProperty = new FileProperty();
							for (int n = 0; n < items.Length; n++)
							{
								switch (n)
								{
									case 0:
										fileProperty.IsDirectory = items[n].StartsWith("d");
										break;
									case 1:
										fileProperty.FileSize = items[n];
										break;
									default:
										if (n < 6)
										{
											fileProperty.TimeStamp += items[n] + " ";
										}
										else
										{
											fileProperty.FileName += items[n] + " ";
										}
										break;
								}
							}

							fileProperty.TimeStamp = fileProperty.TimeStamp.TrimEnd();
							fileProperty.FileName = fileProperty.FileName.TrimEnd();

							fileList.Add(fileProperty);
						}
					}

					// Noticing the completion
					if (fileList.Count > 0)
					{
						// An empty listing or a failed Connect leaves Result null, so
						// FileListCompleted gets null rather than an empty array.
						args.Result = (FileProperty[])fileList.ToArray(typeof(FileProperty));
					}
				}
			}
			catch(Exception e)
			{
				// A failure while cancellation is pending is reported as a cancel, not as an
				// error.
				if (bw.CancellationPending == true)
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
				// Runs on every path, including cancellation and rethrow.
				Disconnect();
			}
		}

		/// <summary>
		/// Process after asynchronous process is completed
		/// </summary>
		/// <param name="sender">The object in which an event occurs</param>
		/// <param name="args">Event Arguments</param>
		private void FileListWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// Cancelled and Error are checked first because reading args.Result throws when either
			// is set.
			if (args.Cancelled == true)
			{
        if (Cancelled != null)
        {
          Cancelled();
        }
				return;
			}
			else if (args.Error != null)
			{
        if (Except != null)
        {
          Except(args.Error);
        }
				return;
			}

      // Notice the received file list
      if (FileListCompleted != null)
      {
        FileListCompleted((args.Result == null) ? null : (FileProperty[])args.Result);
      }
		}
	}
}
