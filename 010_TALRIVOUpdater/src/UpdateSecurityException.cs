namespace TALRIVO.Updater;

/// <summary>
/// An update that failed authentication or would leave the signed boundary; it is never applied.
/// </summary>
public sealed class UpdateSecurityException(string message) : Exception(message);
