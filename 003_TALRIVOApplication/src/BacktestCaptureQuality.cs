/*
 * Derives and checks capture-coverage counters for a replay recording. FromRecording sums the
 * counters of a recording's parts recursively, or takes the recording's own summary when it has no
 * parts. It requires the result to pass Validate and to fit within the event count. Message turns
 * a summary into user text and falls back to a fixed warning when no summary was saved.
 */
using System.IO;using System.Text.Json;using TALRIVO.Domain;namespace TALRIVO.Application.Services;
public static class BacktestCaptureQuality
{
 public const string HistoricalWarning="Capture closure was not included in this saved run summary. Completing its backtest does not prove complete recording coverage; inspect the full recording evidence.";
 public static RecordingCaptureSummary FromRecording(ReplayArchiveDescriptor recording)
 {
  if(recording.EventCount<0)throw new InvalidDataException("Recording event count cannot be negative.");
  // A recording with no parts and no summary counts every event as untracked: 10 events give
  // (0,0,0,10,0), whose sum of 10 still fits the count.
  var aggregate=recording.Parts.Count==0?recording.CaptureSummary??new(0,0,0,recording.EventCount,0):new RecordingCaptureSummary(0,0,0,0,0);
  // For a split recording the counters are summed part by part with checked arithmetic, and an
  // overflow becomes InvalidDataException. Any declared combined summary must equal that sum.
  if(recording.Parts.Count!=0)
  {try{foreach(var part in recording.Parts){var counts=FromRecording(part);aggregate=checked(new RecordingCaptureSummary(aggregate.StartedSegments+counts.StartedSegments,aggregate.CompletedSegments+counts.CompletedSegments,aggregate.OpenSegments+counts.OpenSegments,aggregate.UntrackedEvents+counts.UntrackedEvents,aggregate.UnpairedCompletions+counts.UnpairedCompletions));}}catch(OverflowException exception){throw new InvalidDataException("Recording capture counters overflowed.",exception);}var declared=recording.CaptureSummary;if(declared is not null&&declared!=aggregate)throw new InvalidDataException("Combined capture evidence differs from its recorded parts.");}
  // Open segments are left out of this sum; the other four counters together must not exceed the
  // recording's event count.
  Validate(aggregate);try{if(checked(aggregate.StartedSegments+aggregate.CompletedSegments+aggregate.UntrackedEvents+aggregate.UnpairedCompletions)>recording.EventCount)throw new InvalidDataException("Capture counters exceed the recorded prefix event count.");}catch(OverflowException exception){throw new InvalidDataException("Recording capture counters overflowed.",exception);}return aggregate;
 }
 /// <summary>
 /// Example: 5 started and 3 completed requires exactly 2 open; more completions than starts always
 /// fails.
 /// </summary>
 public static void Validate(RecordingCaptureSummary capture){if(capture.StartedSegments<0||capture.CompletedSegments<0||capture.OpenSegments<0||capture.UntrackedEvents<0||capture.UnpairedCompletions<0||capture.CompletedSegments>capture.StartedSegments||capture.OpenSegments!=capture.StartedSegments-capture.CompletedSegments)throw new InvalidDataException("Inconsistent recording capture counters.");}
 public static string Message(RecordingCaptureSummary? capture){if(capture is null)return HistoricalWarning;Validate(capture);return capture.QualityMessage;}
}
