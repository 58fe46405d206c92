/*
 * Numbered states of a device data exchange: readiness, uploading, downloading, deleting, and
 * their completion.
 */
namespace BraroLin.Sertify1CWin.Common
{
    public enum DataExchangeState
    {
        Unready = 0,
        Ready = 1,
        UploadInProgress = 2,
        DownloadInProgress = 3,
        UploadDone = 4,
        DownloadDone = 5,
        TransmissionDone = 6,
        DeleteInProgress = 7,
        DeleteDone = 8
    }
}
