/*
 * Carries the parent directory chosen for a workstation backup.
 */
namespace TALRIVO.Domain;

public sealed record WorkstationBackupTarget(string ParentDirectory);
