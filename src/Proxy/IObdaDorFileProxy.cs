/*
 * Uploads a file under an upload id and then checks that upload's status.
 */
using System.Threading.Tasks;

namespace ObdaDor.OutlookAddin.Proxy
{
    public interface IObdaDorFileProxy
    {
        Task UploadFileAsync(string uploadId, string filePath);

        Task<UploadStatus> CheckUploadStatusAsync(string uploadId);
    }
}
