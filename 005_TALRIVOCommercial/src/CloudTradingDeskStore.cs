using TALRIVO.Application.Services;

namespace TALRIVO.Commercial;

/// <summary>The trading-desk settings, saved through the cloud-synchronized settings store.</summary>
public sealed class CloudTradingDeskStore(CloudSynchronizedSettingsStore settings) : ITradingDeskStore
{
    /// <summary>
    /// Both members only forward to the cloud-synchronized settings store, so loading and saving
    /// follow its rules.
    /// </summary>
    public Task<TradingDeskPresentation> LoadAsync(CancellationToken cancellationToken = default) => settings.LoadTradingDeskAsync(cancellationToken);

    public Task SaveAsync(TradingDeskPresentation presentation, CancellationToken cancellationToken = default) =>
        settings.SaveTradingDeskAsync(presentation, cancellationToken);
}
