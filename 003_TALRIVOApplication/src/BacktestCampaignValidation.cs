/*
 * Validates a backtest campaign and returns a normalized copy. Capture checks campaign-wide
 * limits. It then builds a single-case job for each case through Job, so the headless runner's job
 * validation covers that case. Each case is stored with its configuration as resolved by
 * FutureTrendBacktest and its study bounds converted to UTC.
 */
using System.Text.Json;using TALRIVO.Domain;namespace TALRIVO.Application.Services;
public static class BacktestCampaignValidation
{
 public const int MaximumCases=32;
 public static BacktestCampaign Capture(BacktestCampaign campaign)
 {
  // Serializing and deserializing with the same options yields a separate object graph, so the
  // checks and rewrites below act on the copy rather than on the caller's campaign.
  var captured=JsonSerializer.Deserialize<BacktestCampaign>(JsonSerializer.Serialize(campaign,BacktestRunComparison.JsonOptions),BacktestRunComparison.JsonOptions);
  if(captured is null||captured.SchemaVersion!=1||captured.Label is null||captured.Label.Length>256||captured.Cases is null||captured.Cases.Count<1||captured.Cases.Count>MaximumCases||captured.Recordings is null||captured.Recordings.Count>4096) throw new ArgumentException("A schema 1 campaign requires 1–32 named cases and at most 4096 recordings; its label is limited to 256 characters.");
  if(captured.SessionPlan is not null)ReplayRecoverySessionPlanResolver.Validate(captured.SessionPlan);
  var names=new HashSet<string>(StringComparer.OrdinalIgnoreCase);var cases=new List<BacktestCampaignCase>();
  // Length is measured on the raw name but uniqueness on the trimmed name, ignoring case, so
  // "Base" and " base " are rejected as duplicates.
  foreach(var item in captured.Cases){if(item is null||string.IsNullOrWhiteSpace(item.Name)||item.Name.Length>120||!names.Add(item.Name.Trim()))throw new ArgumentException("Campaign case names must be unique, non-empty and at most 120 characters.");var job=Job(captured,item);HeadlessBacktestRunner.Validate(job);var configuration=new FutureTrendBacktest(job.Configuration).Result.Configuration;cases.Add(item with{Name=item.Name.Trim(),Configuration=configuration with{StudyStartUtc=configuration.StudyStartUtc?.ToUniversalTime(),StudyEndUtc=configuration.StudyEndUtc?.ToUniversalTime()}});}
  return captured with{Label=captured.Label.Trim(),Cases=cases.ToArray()};
 }
 /// <summary>
 /// Every case shares the campaign's recordings, definitions, session plan and availability flag;
 /// only the label and configuration vary per case.
 /// </summary>
 public static BacktestJob Job(BacktestCampaign campaign,BacktestCampaignCase item)=>new(){SchemaVersion=1,Label=item.Name,Recordings=campaign.Recordings,InitialDefinitions=campaign.InitialDefinitions,SessionPlan=campaign.SessionPlan,AcceptEstimatedAvailability=campaign.AcceptEstimatedAvailability,Configuration=item.Configuration};
}
