namespace TALRIVO.Application.Abstractions;

/// <summary>
/// What a locally stored file holds, which decides whether it may be released or deleted.
/// </summary>
public enum LocalStorageKind
{
    Data,
    Chart,
    Replay,
    Journal,
    Log,
    Legacy,
    Config
}

public enum LocalUploadState
{
    NotEligible,
    PendingUpload,
    Confirmed,
    Unknown
}

/// <summary>
/// One stored file or day of market data, with how much of it the cloud has confirmed.
/// </summary>
public sealed record LocalStorageItem(string Key, LocalStorageKind Kind, long Bytes)
{
    public DateOnly? Day { get; init; }
    public LocalUploadState UploadState { get; init; }
    public Guid? SourceId { get; init; }
    public long ConfirmedSequence { get; init; }
    public long? LastSequence { get; init; }
    public long PendingSequences { get; init; }
    public string? Protection { get; init; }
    public string? Error { get; init; }
    public bool CanRelease { get; init; }
    public bool CanDelete { get; init; }
}

public sealed record LocalStorageInventory(IReadOnlyList<LocalStorageItem> Items, long TotalBytes, long? FreeBytes);
