/*
 * Each property below reads one localized text by key from the shared ResourceManager, passing
 * resourceCulture each time. Nothing is cached here, so a change to resourceCulture shows up on
 * the next property read without touching these getters.
 */
namespace DorneRa.Desktop.Localization
{
    public partial class Strings
    {
        /// <summary>
        /// The property name and the key literal in its getter are separate strings. Renaming the
        /// property keeps the old lookup, and editing the literal changes which resource entry is
        /// read. Keep both in step with the resource file entry.
        /// </summary>
        public static string Core_Chart_fee
        {
            get
            {
                // With the two-argument ResourceManager.GetString, a null culture means the
                // current UI culture. If the requested culture has no entry, lookup falls back
                // through parent cultures to the neutral resources. If no resource set has the
                // key, the call returns null rather than throwing, so callers may receive null.
                return ResourceManager.GetString("Core_Chart_fee", resourceCulture);
            }
        }

        public static string Core_Chart_financialChart
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_financialChart", resourceCulture);
            }
        }

        public static string Core_Chart_firstReceived
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_firstReceived", resourceCulture);
            }
        }

        public static string Core_Chart_horizon
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_horizon", resourceCulture);
            }
        }

        public static string Core_Chart_invalidExecutions
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_invalidExecutions", resourceCulture);
            }
        }

        public static string Core_Chart_last
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_last", resourceCulture);
            }
        }

        public static string Core_Chart_market
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_market", resourceCulture);
            }
        }

        public static string Core_Chart_next
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_next", resourceCulture);
            }
        }

        public static string Core_Chart_noAccount
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_noAccount", resourceCulture);
            }
        }

        public static string Core_Chart_noFills
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_noFills", resourceCulture);
            }
        }

        public static string Core_Chart_previous
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_previous", resourceCulture);
            }
        }

        public static string Core_Chart_resolution
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_resolution", resourceCulture);
            }
        }

        public static string Core_Chart_session
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_session", resourceCulture);
            }
        }

        public static string Core_Chart_showFills
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_showFills", resourceCulture);
            }
        }

        public static string Core_Chart_waiting
        {
            get
            {
                return ResourceManager.GetString("Core_Chart_waiting", resourceCulture);
            }
        }

        /// <summary>
        /// From here on, many keys end in a suffix after the last underscore. The lookup treats the
        /// suffix as part of the key, so the literal must reproduce it exactly. Dropping or
        /// retyping it makes GetString miss the entry.
        /// </summary>
        public static string Core_ChartAssetsNotFoundBuild_052243
        {
            get
            {
                return ResourceManager.GetString("Core_ChartAssetsNotFoundBuild_052243", resourceCulture);
            }
        }

        public static string Core_ChartBackfillFailed_4d7eb3
        {
            get
            {
                return ResourceManager.GetString("Core_ChartBackfillFailed_4d7eb3", resourceCulture);
            }
        }

        public static string Core_ChartBridgeInvokeFailed_90d6f5
        {
            get
            {
                return ResourceManager.GetString("Core_ChartBridgeInvokeFailed_90d6f5", resourceCulture);
            }
        }

        public static string Core_ChartError_2e27df
        {
            get
            {
                return ResourceManager.GetString("Core_ChartError_2e27df", resourceCulture);
            }
        }

        public static string Core_ChartNavigationFailed_98bae6
        {
            get
            {
                return ResourceManager.GetString("Core_ChartNavigationFailed_98bae6", resourceCulture);
            }
        }

        public static string Core_ChartWebviewNavigationFailed_286eb8
        {
            get
            {
                return ResourceManager.GetString("Core_ChartWebviewNavigationFailed_286eb8", resourceCulture);
            }
        }

        /// <summary>
        /// Every getter in this class follows the same single-call pattern. Adding a text means
        /// adding an entry to the resource file and a matching property here; neither step checks
        /// the other.
        /// </summary>
        public static string Core_Checked_0f8286
        {
            get
            {
                return ResourceManager.GetString("Core_Checked_0f8286", resourceCulture);
            }
        }

        public static string Core_CheckForUpdatesNow_54a838
        {
            get
            {
                return ResourceManager.GetString("Core_CheckForUpdatesNow_54a838", resourceCulture);
            }
        }

        public static string Core_ClearQueue_fd1d3b
        {
            get
            {
                return ResourceManager.GetString("Core_ClearQueue_fd1d3b", resourceCulture);
            }
        }

        public static string Core_ClockLayoutCouldNotBe_d4fbd5
        {
            get
            {
                return ResourceManager.GetString("Core_ClockLayoutCouldNotBe_d4fbd5", resourceCulture);
            }
        }

        public static string Core_CloseThisWindowToEdit_223210
        {
            get
            {
                return ResourceManager.GetString("Core_CloseThisWindowToEdit_223210", resourceCulture);
            }
        }

        public static string Core_CloseWithIncompleteRecording_f1801b
        {
            get
            {
                return ResourceManager.GetString("Core_CloseWithIncompleteRecording_f1801b", resourceCulture);
            }
        }

        public static string Core_ClosingStillWaitsForActive_14bc25
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStillWaitsForActive_14bc25", resourceCulture);
            }
        }

        public static string Core_ClosingStopped_d9cca9
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStopped_d9cca9", resourceCulture);
            }
        }

        public static string Core_ClosingStoppedAWindowHas_d3c720
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStoppedAWindowHas_d3c720", resourceCulture);
            }
        }

        public static string Core_ClosingStoppedBusinessCaptureCould_693b56
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStoppedBusinessCaptureCould_693b56", resourceCulture);
            }
        }

        public static string Core_ClosingStoppedCaptureRecoveryCould_b8a621
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStoppedCaptureRecoveryCould_b8a621", resourceCulture);
            }
        }

        public static string Core_ClosingStoppedCommandOrStrategy_fa4086
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStoppedCommandOrStrategy_fa4086", resourceCulture);
            }
        }

        public static string Core_ClosingStoppedIncompleteCaptureRecovery_6c1b33
        {
            get
            {
                return ResourceManager.GetString("Core_ClosingStoppedIncompleteCaptureRecovery_6c1b33", resourceCulture);
            }
        }

        public static string Core_CompareExplicitExperimentsOnThe_c3e36c
        {
            get
            {
                return ResourceManager.GetString("Core_CompareExplicitExperimentsOnThe_c3e36c", resourceCulture);
            }
        }

        public static string Core_CompleteCampaignCopiedIntoThis_0727c9
        {
            get
            {
                return ResourceManager.GetString("Core_CompleteCampaignCopiedIntoThis_0727c9", resourceCulture);
            }
        }

        public static string Core_CompleteCasesDorneRaCopied_32d823
        {
            get
            {
                return ResourceManager.GetString("Core_CompleteCasesDorneRaCopied_32d823", resourceCulture);
            }
        }

        public static string Core_CompletedCasesAreVerifiedAgain_0469c5
        {
            get
            {
                return ResourceManager.GetString("Core_CompletedCasesAreVerifiedAgain_0469c5", resourceCulture);
            }
        }

        public static string Core_ConservativeEntryPriceBasisProtected_a40193
        {
            get
            {
                return ResourceManager.GetString("Core_ConservativeEntryPriceBasisProtected_a40193", resourceCulture);
            }
        }

        public static string Core_CopyOpenedCampaignIntoThis_5994ea
        {
            get
            {
                return ResourceManager.GetString("Core_CopyOpenedCampaignIntoThis_5994ea", resourceCulture);
            }
        }

        public static string Core_CreateCampaignInANew_14aa93
        {
            get
            {
                return ResourceManager.GetString("Core_CreateCampaignInANew_14aa93", resourceCulture);
            }
        }

        public static string Core_CreationCapturesTheCompleteCommitted_a80b84
        {
            get
            {
                return ResourceManager.GetString("Core_CreationCapturesTheCompleteCommitted_a80b84", resourceCulture);
            }
        }

        public static string Core_CurrentSelectionFiles_ba679b
        {
            get
            {
                return ResourceManager.GetString("Core_CurrentSelectionFiles_ba679b", resourceCulture);
            }
        }

        public static string Core_CurrentWorkstationIsUnavailable_ef44b2
        {
            get
            {
                return ResourceManager.GetString("Core_CurrentWorkstationIsUnavailable_ef44b2", resourceCulture);
            }
        }

        public static string Core_DashboardLayoutCouldNotBe_f762b2
        {
            get
            {
                return ResourceManager.GetString("Core_DashboardLayoutCouldNotBe_f762b2", resourceCulture);
            }
        }

        public static string Core_DownloadingTheVerifiedDorneRa_44a936
        {
            get
            {
                return ResourceManager.GetString("Core_DownloadingTheVerifiedDorneRa_44a936", resourceCulture);
            }
        }

        public static string Core_DownloadVerifiedUpdate_dd46fd
        {
            get
            {
                return ResourceManager.GetString("Core_DownloadVerifiedUpdate_dd46fd", resourceCulture);
            }
        }

        public static string Core_ExistingBracketsEarlierProposalsThis_506985
        {
            get
            {
                return ResourceManager.GetString("Core_ExistingBracketsEarlierProposalsThis_506985", resourceCulture);
            }
        }

        public static string Core_ExtendedHoursOnChart_893f8b
        {
            get
            {
                return ResourceManager.GetString("Core_ExtendedHoursOnChart_893f8b", resourceCulture);
            }
        }

        public static string Core_FirstAvailableEvent_242e09
        {
            get
            {
                return ResourceManager.GetString("Core_FirstAvailableEvent_242e09", resourceCulture);
            }
        }

        public static string Core_FiveDaysPerformance_4ec97b
        {
            get
            {
                return ResourceManager.GetString("Core_FiveDaysPerformance_4ec97b", resourceCulture);
            }
        }

        /// <summary>
        /// Keys differ only by their suffix in several places, such as the two
        /// Core_OpenTheDeskAndWait entries further down. They resolve to distinct resource entries,
        /// so picking the wrong property returns a different text.
        /// </summary>
        public static string Core_FtfFirst_625f95
        {
            get
            {
                return ResourceManager.GetString("Core_FtfFirst_625f95", resourceCulture);
            }
        }

        public static string Core_FutureTrendFollowing_92adb5
        {
            get
            {
                return ResourceManager.GetString("Core_FutureTrendFollowing_92adb5", resourceCulture);
            }
        }

        /// <summary>
        /// These header keys share one prefix and differ only by suffix. The property name alone
        /// does not tell them apart, so a caller has to select the exact one whose resource text it
        /// needs.
        /// </summary>
        public static string Core_Header_13f27e5b
        {
            get
            {
                return ResourceManager.GetString("Core_Header_13f27e5b", resourceCulture);
            }
        }

        public static string Core_Header_176024d1
        {
            get
            {
                return ResourceManager.GetString("Core_Header_176024d1", resourceCulture);
            }
        }

        public static string Core_Header_55083f05
        {
            get
            {
                return ResourceManager.GetString("Core_Header_55083f05", resourceCulture);
            }
        }

        public static string Core_Header_957eae54
        {
            get
            {
                return ResourceManager.GetString("Core_Header_957eae54", resourceCulture);
            }
        }

        public static string Core_Header_c89d2442
        {
            get
            {
                return ResourceManager.GetString("Core_Header_c89d2442", resourceCulture);
            }
        }

        public static string Core_Header_d4eb8ed2
        {
            get
            {
                return ResourceManager.GetString("Core_Header_d4eb8ed2", resourceCulture);
            }
        }

        public static string Core_Header_ef1a3e74
        {
            get
            {
                return ResourceManager.GetString("Core_Header_ef1a3e74", resourceCulture);
            }
        }

        public static string Core_HeatmapLayoutCouldNotBe_54ff13
        {
            get
            {
                return ResourceManager.GetString("Core_HeatmapLayoutCouldNotBe_54ff13", resourceCulture);
            }
        }

        public static string Core_DorneRaBacktestCampaigns_3f9dc3
        {
            get
            {
                return ResourceManager.GetString("Core_DorneRaBacktestCampaigns_3f9dc3", resourceCulture);
            }
        }

        public static string Core_DorneRaCampaign_b2c3b5
        {
            get
            {
                return ResourceManager.GetString("Core_DorneRaCampaign_b2c3b5", resourceCulture);
            }
        }

        public static string Core_DorneRaCampaignDraft_99c342
        {
            get
            {
                return ResourceManager.GetString("Core_DorneRaCampaignDraft_99c342", resourceCulture);
            }
        }

        public static string Core_DorneRaWeekview_13bec2
        {
            get
            {
                return ResourceManager.GetString("Core_DorneRaWeekview_13bec2", resourceCulture);
            }
        }

        public static string Core_Incomplete_49606a
        {
            get
            {
                return ResourceManager.GetString("Core_Incomplete_49606a", resourceCulture);
            }
        }

        public static string Core_InterruptedResultWritesWerePreserved_5e6cdb
        {
            get
            {
                return ResourceManager.GetString("Core_InterruptedResultWritesWerePreserved_5e6cdb", resourceCulture);
            }
        }

        public static string Core_KeepOpen_333f47
        {
            get
            {
                return ResourceManager.GetString("Core_KeepOpen_333f47", resourceCulture);
            }
        }

        public static string Core_KeepTheApplicationOpenTo_1418b3
        {
            get
            {
                return ResourceManager.GetString("Core_KeepTheApplicationOpenTo_1418b3", resourceCulture);
            }
        }

        public static string Core_KeepTheEntireCampaignFolder_327498
        {
            get
            {
                return ResourceManager.GetString("Core_KeepTheEntireCampaignFolder_327498", resourceCulture);
            }
        }

        public static string Core_KeepTheEntireDraftFolder_5ec4b7
        {
            get
            {
                return ResourceManager.GetString("Core_KeepTheEntireDraftFolder_5ec4b7", resourceCulture);
            }
        }

        /// <summary>
        /// Unlike most keys above, these use a plain name with no suffix. The lookup is the same
        /// and the literal must still match the resource entry exactly.
        /// </summary>
        public static string Core_Language
        {
            get
            {
                return ResourceManager.GetString("Core_Language", resourceCulture);
            }
        }

        public static string Core_LanguageHelp
        {
            get
            {
                return ResourceManager.GetString("Core_LanguageHelp", resourceCulture);
            }
        }

        public static string Core_LanguageSaveFailed
        {
            get
            {
                return ResourceManager.GetString("Core_LanguageSaveFailed", resourceCulture);
            }
        }

        public static string Core_LastAvailableEvent_3ae60b
        {
            get
            {
                return ResourceManager.GetString("Core_LastAvailableEvent_3ae60b", resourceCulture);
            }
        }

        public static string Core_LastStartupReopenedSavedWindows_d91db6
        {
            get
            {
                return ResourceManager.GetString("Core_LastStartupReopenedSavedWindows_d91db6", resourceCulture);
            }
        }

        public static string Core_LastStartupSavedWindowReopening_462afc
        {
            get
            {
                return ResourceManager.GetString("Core_LastStartupSavedWindowReopening_462afc", resourceCulture);
            }
        }

        public static string Core_LegacyExportCapture_7b9578
        {
            get
            {
                return ResourceManager.GetString("Core_LegacyExportCapture_7b9578", resourceCulture);
            }
        }

        public static string Core_LegacySourceReviewIsUnavailable_469105
        {
            get
            {
                return ResourceManager.GetString("Core_LegacySourceReviewIsUnavailable_469105", resourceCulture);
            }
        }

        public static string Core_LiveBidAskIsUnavailable_3ecd44
        {
            get
            {
                return ResourceManager.GetString("Core_LiveBidAskIsUnavailable_3ecd44", resourceCulture);
            }
        }

        public static string Core_MarketsIsUnavailable_4fd9d6
        {
            get
            {
                return ResourceManager.GetString("Core_MarketsIsUnavailable_4fd9d6", resourceCulture);
            }
        }

        public static string Core_MarketsLayoutCouldNotBe_7ee537
        {
            get
            {
                return ResourceManager.GetString("Core_MarketsLayoutCouldNotBe_7ee537", resourceCulture);
            }
        }

        public static string Core_MarketSyncUnavailable_3012bd
        {
            get
            {
                return ResourceManager.GetString("Core_MarketSyncUnavailable_3012bd", resourceCulture);
            }
        }

        public static string Core_MatchingInputIdentityPeriodCapital_dbdaba
        {
            get
            {
                return ResourceManager.GetString("Core_MatchingInputIdentityPeriodCapital_dbdaba", resourceCulture);
            }
        }

        /// <summary>
        /// Whatever text this key maps to is returned as stored. Any placeholders it holds are
        /// filled by the caller, not by this getter.
        /// </summary>
        public static string Core_NEvents_6f4d52
        {
            get
            {
                return ResourceManager.GetString("Core_NEvents_6f4d52", resourceCulture);
            }
        }

        public static string Core_NoDraftOpened_407603
        {
            get
            {
                return ResourceManager.GetString("Core_NoDraftOpened_407603", resourceCulture);
            }
        }

        public static string Core_NoRecordingSelectedOpenAn_aaf3b6
        {
            get
            {
                return ResourceManager.GetString("Core_NoRecordingSelectedOpenAn_aaf3b6", resourceCulture);
            }
        }

        public static string Core_NoSavedCampaignOpened_6f1098
        {
            get
            {
                return ResourceManager.GetString("Core_NoSavedCampaignOpened_6f1098", resourceCulture);
            }
        }

        public static string Core_NotDirectlyComparable_26746e
        {
            get
            {
                return ResourceManager.GetString("Core_NotDirectlyComparable_26746e", resourceCulture);
            }
        }

        public static string Core_Ok_843ac0
        {
            get
            {
                return ResourceManager.GetString("Core_Ok_843ac0", resourceCulture);
            }
        }

        public static string Core_OpenACampaignFirst_ab1414
        {
            get
            {
                return ResourceManager.GetString("Core_OpenACampaignFirst_ab1414", resourceCulture);
            }
        }

        public static string Core_OpenACompleteDorneRa_aae8db
        {
            get
            {
                return ResourceManager.GetString("Core_OpenACompleteDorneRa_aae8db", resourceCulture);
            }
        }

        public static string Core_OpenAndVerifyACampaign_a3d934
        {
            get
            {
                return ResourceManager.GetString("Core_OpenAndVerifyACampaign_a3d934", resourceCulture);
            }
        }

        public static string Core_OpenAndVerifyADraft_a9d73e
        {
            get
            {
                return ResourceManager.GetString("Core_OpenAndVerifyADraft_a9d73e", resourceCulture);
            }
        }

        public static string Core_OpenAndVerifyCampaign_51a084
        {
            get
            {
                return ResourceManager.GetString("Core_OpenAndVerifyCampaign_51a084", resourceCulture);
            }
        }

        public static string Core_OpenAndVerifyDraft_04ff84
        {
            get
            {
                return ResourceManager.GetString("Core_OpenAndVerifyDraft_04ff84", resourceCulture);
            }
        }

        public static string Core_OpenAndVerifySelected_9495f0
        {
            get
            {
                return ResourceManager.GetString("Core_OpenAndVerifySelected_9495f0", resourceCulture);
            }
        }

        public static string Core_OpenAResumableCampaignDraft_8de6c6
        {
            get
            {
                return ResourceManager.GetString("Core_OpenAResumableCampaignDraft_8de6c6", resourceCulture);
            }
        }

        public static string Core_OpenedBackup_49c1bc
        {
            get
            {
                return ResourceManager.GetString("Core_OpenedBackup_49c1bc", resourceCulture);
            }
        }

        public static string Core_OpenPendingEntryBasisObserved_71ad51
        {
            get
            {
                return ResourceManager.GetString("Core_OpenPendingEntryBasisObserved_71ad51", resourceCulture);
            }
        }

        public static string Core_OpenTheDeskAndWait_70728f
        {
            get
            {
                return ResourceManager.GetString("Core_OpenTheDeskAndWait_70728f", resourceCulture);
            }
        }

        public static string Core_OpenTheDeskAndWait_76ce05
        {
            get
            {
                return ResourceManager.GetString("Core_OpenTheDeskAndWait_76ce05", resourceCulture);
            }
        }

        public static string Core_OwnedWindowCleanupIsStill_f826ce
        {
            get
            {
                return ResourceManager.GetString("Core_OwnedWindowCleanupIsStill_f826ce", resourceCulture);
            }
        }

        public static string Core_PaperOrderDeskCouldNot_af33bf
        {
            get
            {
                return ResourceManager.GetString("Core_PaperOrderDeskCouldNot_af33bf", resourceCulture);
            }
        }

        public static string Core_PaperOrderDeskIsUnavailable_ff8d2e
        {
            get
            {
                return ResourceManager.GetString("Core_PaperOrderDeskIsUnavailable_ff8d2e", resourceCulture);
            }
        }

        public static string Core_ParameterDifferencesAndRecordedAssumptions_206f49
        {
            get
            {
                return ResourceManager.GetString("Core_ParameterDifferencesAndRecordedAssumptions_206f49", resourceCulture);
            }
        }

        public static string Core_Pause_858e4b
        {
            get
            {
                return ResourceManager.GetString("Core_Pause_858e4b", resourceCulture);
            }
        }

        public static string Core_PausingRecovery_7a5b07
        {
            get
            {
                return ResourceManager.GetString("Core_PausingRecovery_7a5b07", resourceCulture);
            }
        }

        public static string Core_PortfolioCaptureHasNoAcknowledged_1ef4a7
        {
            get
            {
                return ResourceManager.GetString("Core_PortfolioCaptureHasNoAcknowledged_1ef4a7", resourceCulture);
            }
        }

        public static string Core_PrepareCurrentQueue_139844
        {
            get
            {
                return ResourceManager.GetString("Core_PrepareCurrentQueue_139844", resourceCulture);
            }
        }

        public static string Core_PreparePresentationBeforeShowingThe_3d2d36
        {
            get
            {
                return ResourceManager.GetString("Core_PreparePresentationBeforeShowingThe_3d2d36", resourceCulture);
            }
        }

        public static string Core_QueuedConfigurations_5b52f4
        {
            get
            {
                return ResourceManager.GetString("Core_QueuedConfigurations_5b52f4", resourceCulture);
            }
        }

        public static string Core_Ready_5fa7aa
        {
            get
            {
                return ResourceManager.GetString("Core_Ready_5fa7aa", resourceCulture);
            }
        }

        public static string Core_RecordingCouldNotBeCompleted_ab8580
        {
            get
            {
                return ResourceManager.GetString("Core_RecordingCouldNotBeCompleted_ab8580", resourceCulture);
            }
        }

        public static string Core_RecordingsAndFullResults_727ce1
        {
            get
            {
                return ResourceManager.GetString("Core_RecordingsAndFullResults_727ce1", resourceCulture);
            }
        }

        public static string Core_RecoveryControl_9d687a
        {
            get
            {
                return ResourceManager.GetString("Core_RecoveryControl_9d687a", resourceCulture);
            }
        }

        public static string Core_RecoveryPausedLiveStaysOn_9a09f5
        {
            get
            {
                return ResourceManager.GetString("Core_RecoveryPausedLiveStaysOn_9a09f5", resourceCulture);
            }
        }

        public static string Core_RefreshLibrary_c628c5
        {
            get
            {
                return ResourceManager.GetString("Core_RefreshLibrary_c628c5", resourceCulture);
            }
        }

        public static string Core_RemoveSelectedCase_422886
        {
            get
            {
                return ResourceManager.GetString("Core_RemoveSelectedCase_422886", resourceCulture);
            }
        }

        /// <summary>
        /// The report keys use a shared Core_Report_ prefix followed by a fixed word. They carry no
        /// suffix, so the key is exactly the property name.
        /// </summary>
        public static string Core_Report_AutoTradedecisions
        {
            get
            {
                return ResourceManager.GetString("Core_Report_AutoTradedecisions", resourceCulture);
            }
        }

        public static string Core_Report_Brackets
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Brackets", resourceCulture);
            }
        }

        public static string Core_Report_Closedtraderecords
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Closedtraderecords", resourceCulture);
            }
        }

        public static string Core_Report_count
        {
            get
            {
                return ResourceManager.GetString("Core_Report_count", resourceCulture);
            }
        }

        public static string Core_Report_Day
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Day", resourceCulture);
            }
        }

        public static string Core_Report_Fills
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Fills", resourceCulture);
            }
        }

        public static string Core_Report_Finalequity
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Finalequity", resourceCulture);
            }
        }

        public static string Core_Report_FTFdecisions
        {
            get
            {
                return ResourceManager.GetString("Core_Report_FTFdecisions", resourceCulture);
            }
        }

        public static string Core_Report_High
        {
            get
            {
                return ResourceManager.GetString("Core_Report_High", resourceCulture);
            }
        }

        public static string Core_Report_Last
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Last", resourceCulture);
            }
        }

        public static string Core_Report_Low
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Low", resourceCulture);
            }
        }

        public static string Core_Report_Maximumdrawdown
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Maximumdrawdown", resourceCulture);
            }
        }

        public static string Core_Report_Open
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Open", resourceCulture);
            }
        }

        public static string Core_Report_Openpositions
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Openpositions", resourceCulture);
            }
        }

        public static string Core_Report_Orderevents
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Orderevents", resourceCulture);
            }
        }

        public static string Core_Report_percentagepoints
        {
            get
            {
                return ResourceManager.GetString("Core_Report_percentagepoints", resourceCulture);
            }
        }

        public static string Core_Report_Returnoninitialcapital
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Returnoninitialcapital", resourceCulture);
            }
        }

        public static string Core_Report_Translatedrealizednet
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Translatedrealizednet", resourceCulture);
            }
        }

        public static string Core_Report_Trend
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Trend", resourceCulture);
            }
        }

        public static string Core_Report_unavailable
        {
            get
            {
                return ResourceManager.GetString("Core_Report_unavailable", resourceCulture);
            }
        }

        public static string Core_Report_Unrealized
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Unrealized", resourceCulture);
            }
        }

        public static string Core_Report_Variation
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Variation", resourceCulture);
            }
        }

        public static string Core_Report_Volume
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Volume", resourceCulture);
            }
        }

        public static string Core_Report_Workingorders
        {
            get
            {
                return ResourceManager.GetString("Core_Report_Workingorders", resourceCulture);
            }
        }

        public static string Core_RerunSavedCampaign_be2264
        {
            get
            {
                return ResourceManager.GetString("Core_RerunSavedCampaign_be2264", resourceCulture);
            }
        }

        public static string Core_RestartDorneRaAndInstall_0be43b
        {
            get
            {
                return ResourceManager.GetString("Core_RestartDorneRaAndInstall_0be43b", resourceCulture);
            }
        }

        public static string Core_ResumableCampaignDrafts_cf0f86
        {
            get
            {
                return ResourceManager.GetString("Core_ResumableCampaignDrafts_cf0f86", resourceCulture);
            }
        }

        public static string Core_Resume_d640c7
        {
            get
            {
                return ResourceManager.GetString("Core_Resume_d640c7", resourceCulture);
            }
        }

        public static string Core_ResumeAndPublish_13ba12
        {
            get
            {
                return ResourceManager.GetString("Core_ResumeAndPublish_13ba12", resourceCulture);
            }
        }

        public static string Core_RiskUnknown_676f1c
        {
            get
            {
                return ResourceManager.GetString("Core_RiskUnknown_676f1c", resourceCulture);
            }
        }

        public static string Core_RunAndSaveInThis_a973db
        {
            get
            {
                return ResourceManager.GetString("Core_RunAndSaveInThis_a973db", resourceCulture);
            }
        }

        public static string Core_RunIntoAnotherFolder_700bb5
        {
            get
            {
                return ResourceManager.GetString("Core_RunIntoAnotherFolder_700bb5", resourceCulture);
            }
        }

        public static string Core_SavedCampaignLibrary_7cd630
        {
            get
            {
                return ResourceManager.GetString("Core_SavedCampaignLibrary_7cd630", resourceCulture);
            }
        }

        public static string Core_SavedWindowPositionsAppliedExisting_daeedc
        {
            get
            {
                return ResourceManager.GetString("Core_SavedWindowPositionsAppliedExisting_daeedc", resourceCulture);
            }
        }

        public static string Core_SelectACampaignFromThe_f4ccfc
        {
            get
            {
                return ResourceManager.GetString("Core_SelectACampaignFromThe_f4ccfc", resourceCulture);
            }
        }

        public static string Core_SelectAQueuedCaseTo_51c7a7
        {
            get
            {
                return ResourceManager.GetString("Core_SelectAQueuedCaseTo_51c7a7", resourceCulture);
            }
        }

        public static string Core_SelectDorneraCampaignDraftJson_0e479d
        {
            get
            {
                return ResourceManager.GetString("Core_SelectDorneraCampaignDraftJson_0e479d", resourceCulture);
            }
        }

        public static string Core_SelectDorneraCampaignJson_8cbbf1
        {
            get
            {
                return ResourceManager.GetString("Core_SelectDorneraCampaignJson_8cbbf1", resourceCulture);
            }
        }

        public static string Core_SelectWavSound_2d4460
        {
            get
            {
                return ResourceManager.GetString("Core_SelectWavSound_2d4460", resourceCulture);
            }
        }

        public static string Core_ShowingBracketsRecordedEvidenceRetains_3b8c02
        {
            get
            {
                return ResourceManager.GetString("Core_ShowingBracketsRecordedEvidenceRetains_3b8c02", resourceCulture);
            }
        }

        public static string Core_ShutdownCleanupFailed_fbad2a
        {
            get
            {
                return ResourceManager.GetString("Core_ShutdownCleanupFailed_fbad2a", resourceCulture);
            }
        }

        public static string Core_ShutdownOrUpdaterStartupFailed_7749e3
        {
            get
            {
                return ResourceManager.GetString("Core_ShutdownOrUpdaterStartupFailed_7749e3", resourceCulture);
            }
        }

        public static string Core_Started_03494a
        {
            get
            {
                return ResourceManager.GetString("Core_Started_03494a", resourceCulture);
            }
        }

        public static string Core_StartupStopped_10b8b1
        {
            get
            {
                return ResourceManager.GetString("Core_StartupStopped_10b8b1", resourceCulture);
            }
        }

        public static string Core_Stopped_8322e8
        {
            get
            {
                return ResourceManager.GetString("Core_Stopped_8322e8", resourceCulture);
            }
        }

        public static string Core_StoppingBackgroundRecoverySavingAnd_85cba7
        {
            get
            {
                return ResourceManager.GetString("Core_StoppingBackgroundRecoverySavingAnd_85cba7", resourceCulture);
            }
        }

        public static string Core_StoppingReadersAndWaitingFor_ceb00f
        {
            get
            {
                return ResourceManager.GetString("Core_StoppingReadersAndWaitingFor_ceb00f", resourceCulture);
            }
        }

        public static string Core_StoppingSessionHistoryRecoveryBefore_a12ba1
        {
            get
            {
                return ResourceManager.GetString("Core_StoppingSessionHistoryRecoveryBefore_a12ba1", resourceCulture);
            }
        }

        public static string Core_TheCampaignChangedSinceOpening_d12ff1
        {
            get
            {
                return ResourceManager.GetString("Core_TheCampaignChangedSinceOpening_d12ff1", resourceCulture);
            }
        }

        public static string Core_TheRecordingIsIncomplete_4ab890
        {
            get
            {
                return ResourceManager.GetString("Core_TheRecordingIsIncomplete_4ab890", resourceCulture);
            }
        }

        public static string Core_TheRestartCouldNotBe_b9418a
        {
            get
            {
                return ResourceManager.GetString("Core_TheRestartCouldNotBe_b9418a", resourceCulture);
            }
        }

        public static string Core_TheUpdateCheckCouldNot_b210d9
        {
            get
            {
                return ResourceManager.GetString("Core_TheUpdateCheckCouldNot_b210d9", resourceCulture);
            }
        }

        public static string Core_TheUpdateDownloadCouldNot_181f25
        {
            get
            {
                return ResourceManager.GetString("Core_TheUpdateDownloadCouldNot_181f25", resourceCulture);
            }
        }

        public static string Core_TheUpdaterDidNotAcknowledge_09e9c5
        {
            get
            {
                return ResourceManager.GetString("Core_TheUpdaterDidNotAcknowledge_09e9c5", resourceCulture);
            }
        }

        public static string Core_ThisWorkstation_9b7a5c
        {
            get
            {
                return ResourceManager.GetString("Core_ThisWorkstation_9b7a5c", resourceCulture);
            }
        }

        /// <summary>
        /// This getter returns the stored text unchanged. Any date formatting or placeholder
        /// filling happens where the caller uses it.
        /// </summary>
        public static string Core_TodayDdMm_b324f1
        {
            get
            {
                return ResourceManager.GetString("Core_TodayDdMm_b324f1", resourceCulture);
            }
        }

        public static string Core_TradeDepthCouldNotBe_975e28
        {
            get
            {
                return ResourceManager.GetString("Core_TradeDepthCouldNotBe_975e28", resourceCulture);
            }
        }

        public static string Core_TradeLayoutCouldNotBe_b7f906
        {
            get
            {
                return ResourceManager.GetString("Core_TradeLayoutCouldNotBe_b7f906", resourceCulture);
            }
        }

        public static string Core_TradeSyncUnavailable_40d791
        {
            get
            {
                // Like every property in this class, this getter does no null check or fallback of
                // its own. A missing entry reaches the caller as whatever GetString returns for an
                // unknown key.
                return ResourceManager.GetString("Core_TradeSyncUnavailable_40d791", resourceCulture);
            }
        }
    }
}
