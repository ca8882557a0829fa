/*
 * Session task triggers, actions and run states; a task is triggered at a local time, market open
 * or market close.
 */
namespace TALRIVO.Domain;

public enum SessionTaskTrigger
{
    LocalTime,
    MarketOpen,
    MarketClose
}

public enum SessionTaskAction
{
    Notification,
    Subscribe,
    Unsubscribe,
    RefreshDaily,
    ApplyPreset,
    CloseBracket,
    BackupWorkstation,
    ApplyWindowPositions
}

public enum SessionRunState
{
    Running,
    Completed,
    Failed,
    Skipped,
    Interrupted
}
