/*
 * Capture phase, capture closure and replay coverage status enums for recordings.
 */
namespace TALRIVO.Domain;

public enum RecordingCapturePhase{Started,Completed}
public enum RecordingCaptureClosure{Unknown,Open,Closed}
public enum ReplayCoverageStatus{Unknown,Complete,CompleteWithDuplicates,Incomplete,Invalid}
