/*
 * Diagnostic severity levels, numbered in rising order from Trace to Error.
 */
namespace TALRIVO.Domain;

public enum BrokerDiagnosticSeverity
{
    Trace = 0,
    Info = 1,
    Warning = 2,
    Error = 3
}
