/*
 * Fetches one file over HTTP with the inherited Connect and ReadAll and returns its bytes; any
 * exception is swallowed, so failures come back as null, and the connection is released in every
 * case.
 */
namespace Selnevel.Common.NetWork
{
    public class FileDownloader : HttpProtocol
    {
        public FileDownloader(ConnectionData connectionData) : base(connectionData)
        {
        }

        public byte[] DownloadFile(string filePath)
        {
            byte[] fileData = null;
            try
            {
                RequestSettings requestSettingsData = new RequestSettings();
                if (Connect(filePath, requestSettingsData))
                {
                    // ReadAll returns null for an empty body, so the result is null then too.
                    fileData = ReadAll();
                }
            }
            catch
            {
            }
            finally
            {
                Disconnect();
            }
            return fileData;
        }
    }
}
