using System.Runtime.Versioning;
using TALRIVO.Application.Abstractions;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;
/// <summary>
/// Decides whether a local storage item belongs to this category by matching the category Id
/// against the item's kind and, for data items, their upload state. Title and Description look up
/// localized text by key on every read.
/// </summary>
internal sealed record StorageCategory(
    string Id,
    string TitleKey,
    string DescriptionKey,
    string Color)
{
    public string Title => Loc.Text(TitleKey);
    public string Description => Loc.Text(DescriptionKey);

    public bool Includes(LocalStorageItem item) => Id switch
    {
        "sent" => item.Kind == LocalStorageKind.Data
                  && item.UploadState == LocalUploadState.Confirmed,
        "send" => item.Kind == LocalStorageKind.Data
                  && item.UploadState == LocalUploadState.PendingUpload,
        "local" => item.Kind == LocalStorageKind.Data
                   && item.UploadState == LocalUploadState.NotEligible,
        "check" => item.Kind == LocalStorageKind.Data
                   && item.UploadState is not (
                       LocalUploadState.Confirmed
                       or LocalUploadState.PendingUpload
                       or LocalUploadState.NotEligible),
        "history" => item.Kind == LocalStorageKind.Chart,
        "temporary" => item.Kind is LocalStorageKind.Replay or LocalStorageKind.Journal,
        "logs" => item.Kind == LocalStorageKind.Log,
        "legacy" => item.Kind == LocalStorageKind.Legacy,
        _ => item.Kind == LocalStorageKind.Config
    };
}
