/*
 * Enumerates the kinds of file a workstation bundle can hold, from sessions and recordings to
 * databases, layouts, audio and campaign files.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Application;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public enum WorkstationBundleFileKind
{
    Session, Recording, RecordingManifest, Observation,
    Database, Layout, StoredFile, Audio, EmptyRecording, StrategyProfiles,
    CampaignFile
}
