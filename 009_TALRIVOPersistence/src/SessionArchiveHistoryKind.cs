/*
 * Names the two kinds of session archive history: events and executions.
 */
namespace TALRIVO.Persistence;

public enum SessionArchiveHistoryKind
{
    Events, Executions
}
