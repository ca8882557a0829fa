/*
 * Signals a failed IB request, carrying its request id and the numeric error code.
 */
namespace TALRIVO.IB.Transport.Official;

public sealed class OfficialIbRequestException : InvalidOperationException
{
    public OfficialIbRequestException(string message, int requestId, int errorCode) : base(message)
    {
        RequestId = requestId;
        ErrorCode = errorCode;
    }

    public int RequestId { get; }
    public int ErrorCode { get; }
}
