/*
 * Immutable records that hold a collector's configuration, queue counts and collection time
 * window. CollectorConfiguration gets its defaults from its parameterless constructor, which
 * System.Text.Json runs before setting properties, so fields missing from the JSON keep those
 * defaults. CollectorSettings repeats a subset of the same fields, but refers to groups only by id
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TALRIVO.Collector
{
    public sealed record CollectorConfiguration
    {
        /// <summary>
        /// The arrays start empty rather than null, so callers can enumerate them without null
        /// checks. CatchUpDays defaults to 2 when it is not assigned.
        /// </summary>
        public CollectorConfiguration()
        {
            Profiles = Array.Empty<GatewayProfile>();
            Groups = Array.Empty<CollectionGroup>();
            AvailableGroups = Array.Empty<CollectionGroup>();
            CatchUpDays = 2;
            Policy = new CollectorPolicy();
        }

        public bool DailyPending { get; init; }
        /// <summary>
        /// The default! initializer leaves this null, despite the non-nullable type, until it is
        /// assigned.
        /// </summary>
        public CollectorQueue Queue { get; init; } = default!;
        public int SchemaVersion { get; init; }
        public bool Enabled { get; init; }
        /// <summary>
        /// Being nullable gives a third state, null, apart from true and false.
        /// </summary>
        public bool? CollectionEnabled { get; init; }
        public bool AssignedElsewhere { get; init; }
        public bool StorageReady { get; init; }
        public GatewayProfile[] Profiles { get; init; }
        public string SelectedProfileId { get; init; } = string.Empty;
        public CollectionGroup[] Groups { get; init; }
        public CollectionGroup[] AvailableGroups { get; init; }
        public int Revision { get; init; }
        public int CatchUpDays { get; init; }
        public string AssignedInstallationId { get; init; } = string.Empty;
        public CollectorPolicy Policy { get; init; }
        public CollectorRequestWindow CollectionWindow { get; init; } = default!;
        public CollectorWindowStatus WindowStatus { get; init; } = default!;
        public DateTimeOffset ServerTime { get; init; }

        /// <summary>
        /// Serialization skips this property in both directions, so only code can set it.
        /// </summary>
        [JsonIgnore]
        public TimeSpan RequestDuration { get; init; }
    }

    public sealed record CollectorRequestWindow(
        string Start,
        string End,
        string TimeZoneId);

    public sealed record CollectorQueue(
        int Waiting,
        int Collecting,
        int Saved,
        int NeedsAttention);

    public sealed record CollectorSettings(
        int Revision,
        bool Enabled,
        GatewayProfile[] Profiles,
        string SelectedProfileId,
        string[] GroupIds,
        int CatchUpDays,
        CollectorRequestWindow CollectionWindow);
}
