/*
 * Record of one file captured into a workstation bundle, with its size, hash, capture time and
 * audio references.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace TALRIVO.Persistence;

public sealed record WorkstationBundleFile(
    string Name,
    string SourceName,
    WorkstationBundleFileKind Kind,
    long Bytes,
    string Sha256,
    DateTimeOffset CapturedUtc,
    IReadOnlyList<string> AudioReferences);
