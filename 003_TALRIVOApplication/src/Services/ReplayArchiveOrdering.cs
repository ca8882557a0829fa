/*
 * Flattens nested recording archives into leaf journals and rejects selections that contain the
 * same journal twice. It also sorts the leaves into a repeatable replay order. Prepare recursively
 * prepares the children, validates them, and rebuilds the quality message and the combined capture
 * summary. Order sorts the leaves by start time, then identity, then selection position.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class ReplayArchiveOrdering
{
    public const string Policy = "receipt-time-recording-identity-v1";
    public const string Quality = "Independent journals merge by availability time, then journal start and persistent identity, preserving each journal's sequence. Equal-time cross-journal order is deterministic, not proof of original global callback order.";
    public const string Fallback = "Some recordings have no persistent identity. Their equal-time ties retain selection order; keep that selection order when copying or repeating this study.";

    /// <summary>
    /// The explicit merge identity wins; otherwise the identity is the lower-cased kind, a slash
    /// and the recording id, or null when neither exists.
    /// </summary>
    public static string? Identity(ReplayArchiveDescriptor part) => part.MergeIdentity ?? (part.SourceRecordingId is { } id ? $"{part.Kind.ToString().ToLowerInvariant()}/{id}" : null);

    public static ReplayArchiveDescriptor Prepare(ReplayArchiveDescriptor archive)
    {
        // A missing policy or exactly this policy passes; any other value is rejected.
        if (archive.MergeOrderPolicy is not null and not Policy) throw new InvalidDataException("Unsupported recording merge order policy.");
        // A leaf is returned as is, without the policy stamp or quality text.
        if (archive.Parts.Count == 0) return archive;
        var parts = archive.Parts.Select(Prepare).SelectMany(Leaves).ToArray();
        Validate(parts);
        var message = archive.QualityMessage;
        if (!message.Contains(Quality, StringComparison.Ordinal)) message += $" {Quality}";
        if (parts.Any(p => Identity(p) is null) && !message.Contains(Fallback, StringComparison.Ordinal))
            message += $" {Fallback}";
        foreach (var child in parts)
            if (child.CaptureSummary is { } childSummary) message = message.Replace(childSummary.QualityMessage, string.Empty, StringComparison.Ordinal);
        var capture = RecordingCaptureSummary.Combine(parts.Select(part =>
            part.CaptureSummary ?? new RecordingCaptureSummary(0, 0, 0, part.EventCount, 0)));
        // The archive's previous combined text is removed before the new one is appended, so
        // repeated preparation does not stack it.
        if (archive.CaptureSummary is not null) message = message.Replace(archive.CaptureSummary.QualityMessage, string.Empty, StringComparison.Ordinal);
        if (!message.Contains(capture.QualityMessage, StringComparison.Ordinal)) message = message.TrimEnd() + " " + capture.QualityMessage;
        return archive with { Parts = parts, MergeOrderPolicy = Policy, QualityMessage = message.Trim(), CaptureSummary = capture };
    }
    public static void Validate(IEnumerable<ReplayArchiveDescriptor> parts)
    {
        // Only non-null identities are compared, so any number of parts without an identity may be
        // selected together.
        if (parts.SelectMany(Leaves).Select(Identity).Where(id => id is not null).GroupBy(id => id!, StringComparer.Ordinal).Any(g => g.Count() > 1))
            throw new InvalidDataException("Select only one copy of each recording journal; duplicate identities would replay the same events twice.");
    }

    private static IEnumerable<ReplayArchiveDescriptor> Leaves(ReplayArchiveDescriptor part) =>
        part.Parts.Count == 0 ? [part] : part.Parts.SelectMany(Leaves);

    public static ReplayArchiveDescriptor[] Order(IReadOnlyList<ReplayArchiveDescriptor> parts)
    {
        Validate(parts);
        // On equal start times, parts with an identity come first in ordinal order; two parts
        // without an identity fall back to their flattened selection index.
        return parts.SelectMany(Leaves).Select((part, index) => (Part: part, Index: index))
            .OrderBy(x => x.Part.StartUtc)
            .ThenBy(x => Identity(x.Part) is null ? 1 : 0)
            .ThenBy(x => Identity(x.Part), StringComparer.Ordinal)
            .ThenBy(x => x.Index)
            .Select(x => x.Part).ToArray();
    }
}
