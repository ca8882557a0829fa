/*
 * Counts warmup, study, context and future-dated records for one instrument key and kind, with
 * study receipt bounds and largest gap.
 */
namespace TALRIVO.Domain;
public sealed record BacktestCoverageRow(
    string InstrumentKey,
    ReplayEventKind Kind,
    long WarmupRecords,
    long StudyRecords,
    long ContextRecords,
    long FutureDatedRecords,
    DateTimeOffset? FirstStudyReceiptUtc,
    DateTimeOffset? LastStudyReceiptUtc,
    TimeSpan MaximumStudyReceiptGap);
