/*
 * Pairs a replay event with the path of its recording.
 */
using System.Threading.Channels;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public sealed record CommittedMarketEvent(string RecordingPath, ReplayEvent Event);
