namespace TALRIVO.Persistence;

/// <summary>
/// Steps a backup recovery may take for a staged copy.
/// </summary>
public enum BackupRecoveryAction
{
    RestoreCopy, FinishDeletion, FinalizeReceipt
}

/// <summary>
/// Outcome states a backup recovery may report.
/// </summary>
public enum BackupRecoveryState
{
    Intact, Partial, NoStagedFiles, RestoredCopyVerified
}
