/*
 * Heartbeat outcome codes: Running means continue, and Cancel signals a likely cancellation
 * request.
 */
namespace lorrevia.com.DTS.Common
{
    public enum HeartBeatResult
    {
        /// <summary>OK。継続</summary>
        Running = 100,
        /// <summary>キャンセル要求あの可能性が高い</summary>
        Cancel = 200
    }
}
