/*
 * A numbered row with a message, marked as an error or not.
 */
namespace TALRIVO.Persistence;

public sealed record LegacyAccountIssue(int Row, bool IsError, string Message);
