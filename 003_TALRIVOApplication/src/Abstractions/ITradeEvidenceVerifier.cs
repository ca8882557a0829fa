using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>
/// Fetches the published trade record an evidence entry names and checks it against the IB print it
/// qualifies; throws when the record cannot be had or does not match.
/// </summary>
public interface ITradeEvidenceVerifier
{
    Task<TradeQualificationEvidence> VerifyAsync(TradeEvidenceImport evidence, TradePrint observation, CancellationToken cancellationToken = default);
}
