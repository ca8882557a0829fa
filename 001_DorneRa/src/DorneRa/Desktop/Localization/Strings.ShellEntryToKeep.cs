/*
 * Exposes localized interface text as static read-only properties on Strings, each fetching its
 * text by a fixed key through ResourceManager.GetString with resourceCulture. Nothing is stored
 * here: every property read performs a fresh lookup, so the text follows whatever culture
 * resourceCulture names at that moment. A key that no resource level holds yields null rather than
 * an exception. The properties share only the ResourceManager and resourceCulture members and
 * never call one another, so they can be read in any order.
 */
namespace DorneRa.Desktop.Localization;

public partial class Strings
{
    /// <summary>
    /// Each getter passes a key spelled exactly like its own property name. Renaming the property
    /// without renaming the resource entry, or the reverse, puts the two out of step. The string
    /// literal, not the property name, decides what text comes back.
    /// </summary>
    public static string Shell_Entry_0_Stop_1_Target_2_4241f8f
    {
        get
        {
            // GetString looks the key up under resourceCulture, or under the current UI culture
            // when resourceCulture is null. If the culture-specific resources lack the key, the
            // lookup falls back through parent cultures to the neutral resources. Only when no
            // level has the key does it return null, and the getter passes that null back
            // unchanged.
            return ResourceManager.GetString("Shell_Entry_0_Stop_1_Target_2_4241f8f", resourceCulture);
        }
    }

    /// <summary>
    /// The getter adds no caching, trimming or formatting. The returned string is exactly what the
    /// resources hold, and any substitution into it is left to the code that reads it.
    /// </summary>
    public static string Shell_Entry_19172e9
    {
        get
        {
            return ResourceManager.GetString("Shell_Entry_19172e9", resourceCulture);
        }
    }

    /// <summary>
    /// resourceCulture is read on every call, so changing it changes what this property and all the
    /// others return on their next read. A string a caller has already stored keeps the old text.
    /// </summary>
    public static string Shell_Entry_expires_0_da122f0
    {
        get
        {
            return ResourceManager.GetString("Shell_Entry_expires_0_da122f0", resourceCulture);
        }
    }

    /// <summary>
    /// The three CardHeaderColorMode keys differ only in their last segment, and each maps to its
    /// own resource entry. The getter has no tie to any enum type, so pairing this text with a
    /// value is done by whoever reads it.
    /// </summary>
    public static string Shell_Enum_CardHeaderColorMode_Band
    {
        get
        {
            return ResourceManager.GetString("Shell_Enum_CardHeaderColorMode_Band", resourceCulture);
        }
    }

    public static string Shell_Enum_CardHeaderColorMode_None
    {
        get
        {
            return ResourceManager.GetString("Shell_Enum_CardHeaderColorMode_None", resourceCulture);
        }
    }

    public static string Shell_Enum_CardHeaderColorMode_Text
    {
        get
        {
            return ResourceManager.GetString("Shell_Enum_CardHeaderColorMode_Text", resourceCulture);
        }
    }

    /// <summary>
    /// Like the color-mode group above, the three CardHeaderContent keys are independent lookups. A
    /// missing Both entry returns null here and is never filled in from the Code or Name entries.
    /// </summary>
    public static string Shell_Enum_CardHeaderContent_Both
    {
        get
        {
            return ResourceManager.GetString("Shell_Enum_CardHeaderContent_Both", resourceCulture);
        }
    }

    public static string Shell_Enum_CardHeaderContent_Code
    {
        get
        {
            return ResourceManager.GetString("Shell_Enum_CardHeaderContent_Code", resourceCulture);
        }
    }

    public static string Shell_Enum_CardHeaderContent_Name
    {
        get
        {
            return ResourceManager.GetString("Shell_Enum_CardHeaderContent_Name", resourceCulture);
        }
    }

    /// <summary>
    /// This key and the next one read alike apart from letter case, but their trailing segments
    /// also differ. They therefore stay separate entries whether or not the ResourceManager ignores
    /// case. Each must keep its exact spelling in the resources for its lookup to succeed.
    /// </summary>
    public static string Shell_ERROR_0b99ceb
    {
        get
        {
            return ResourceManager.GetString("Shell_ERROR_0b99ceb", resourceCulture);
        }
    }

    public static string Shell_Error_7f2f6a1
    {
        get
        {
            return ResourceManager.GetString("Shell_Error_7f2f6a1", resourceCulture);
        }
    }

    public static string Shell_Estimated_capacity_adjusted_from_IB_responses_94525f1
    {
        get
        {
            return ResourceManager.GetString("Shell_Estimated_capacity_adjusted_from_IB_responses_94525f1", resourceCulture);
        }
    }

    public static string Shell_EUR_future_1b736b6
    {
        get
        {
            return ResourceManager.GetString("Shell_EUR_future_1b736b6", resourceCulture);
        }
    }

    public static string Shell_EUR_USD_Market_19da4d4
    {
        get
        {
            return ResourceManager.GetString("Shell_EUR_USD_Market_19da4d4", resourceCulture);
        }
    }

    public static string Shell_Europe_Paris_08_59_55_15_29_55_17_29_55_and_21_5_6f7d426
    {
        get
        {
            return ResourceManager.GetString("Shell_Europe_Paris_08_59_55_15_29_55_17_29_55_and_21_5_6f7d426", resourceCulture);
        }
    }

    public static string Shell_Event_ad8919a
    {
        get
        {
            return ResourceManager.GetString("Shell_Event_ad8919a", resourceCulture);
        }
    }

    /// <summary>
    /// This key and Shell_EventBuyingBlockAt below share a prefix but are matched as whole strings.
    /// Reading one never falls back to the other when its own entry is absent.
    /// </summary>
    public static string Shell_EventBuyingBlock
    {
        get
        {
            return ResourceManager.GetString("Shell_EventBuyingBlock", resourceCulture);
        }
    }

    public static string Shell_EventBuyingBlockAt
    {
        get
        {
            return ResourceManager.GetString("Shell_EventBuyingBlockAt", resourceCulture);
        }
    }

    public static string Shell_Events_c5497bc
    {
        get
        {
            return ResourceManager.GetString("Shell_Events_c5497bc", resourceCulture);
        }
    }

    /// <summary>
    /// The Shell_EventsCard properties that follow form a family by name only. Each performs its
    /// own lookup, so each must have its own entry in the resources.
    /// </summary>
    public static string Shell_EventsCard
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCard", resourceCulture);
        }
    }

    public static string Shell_EventsCardHiddenHere
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardHiddenHere", resourceCulture);
        }
    }

    public static string Shell_EventsCardMoved
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardMoved", resourceCulture);
        }
    }

    public static string Shell_EventsCardOpenWindow
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardOpenWindow", resourceCulture);
        }
    }

    public static string Shell_EventsCardResize
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardResize", resourceCulture);
        }
    }

    public static string Shell_EventsCardResized
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardResized", resourceCulture);
        }
    }

    public static string Shell_EventsCardShownHere
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardShownHere", resourceCulture);
        }
    }

    public static string Shell_EventsCardTip
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardTip", resourceCulture);
        }
    }

    public static string Shell_EventsCardUnlock
    {
        get
        {
            return ResourceManager.GetString("Shell_EventsCardUnlock", resourceCulture);
        }
    }

    /// <summary>
    /// The selling-block pair mirrors the buying-block pair above. The keys are separate, so adding
    /// or changing text for one side does not touch the other.
    /// </summary>
    public static string Shell_EventSellingBlock
    {
        get
        {
            return ResourceManager.GetString("Shell_EventSellingBlock", resourceCulture);
        }
    }

    public static string Shell_EventSellingBlockAt
    {
        get
        {
            return ResourceManager.GetString("Shell_EventSellingBlockAt", resourceCulture);
        }
    }

    public static string Shell_EventSpreadLimit
    {
        get
        {
            return ResourceManager.GetString("Shell_EventSpreadLimit", resourceCulture);
        }
    }

    public static string Shell_EventTransactionAt
    {
        get
        {
            return ResourceManager.GetString("Shell_EventTransactionAt", resourceCulture);
        }
    }

    /// <summary>
    /// Where one key is a prefix of a longer one, as with the EventsCard keys above, the shorter
    /// key's resource is looked up on its own. The lookup never matches against the start of a
    /// longer key.
    /// </summary>
    public static string Shell_Evidence_file_is_too_large_8a2098e
    {
        get
        {
            return ResourceManager.GetString("Shell_Evidence_file_is_too_large_8a2098e", resourceCulture);
        }
    }

    public static string Shell_Exact_keys_may_refer_to_offline_instruments_FUT__495c7e6
    {
        get
        {
            return ResourceManager.GetString("Shell_Exact_keys_may_refer_to_offline_instruments_FUT__495c7e6", resourceCulture);
        }
    }

    public static string Shell_Exact_reported_price_0_G29_publisher_1_system_2__44e5fdf
    {
        get
        {
            return ResourceManager.GetString("Shell_Exact_reported_price_0_G29_publisher_1_system_2__44e5fdf", resourceCulture);
        }
    }

    public static string Shell_Excluded_by_market_filters_a414574
    {
        get
        {
            return ResourceManager.GetString("Shell_Excluded_by_market_filters_a414574", resourceCulture);
        }
    }

    public static string Shell_expiry_unavailable_b0bb49c
    {
        get
        {
            return ResourceManager.GetString("Shell_expiry_unavailable_b0bb49c", resourceCulture);
        }
    }

    public static string Shell_Extended_hours_on_chart_8d9b881
    {
        get
        {
            return ResourceManager.GetString("Shell_Extended_hours_on_chart_8d9b881", resourceCulture);
        }
    }

    public static string Shell_Extended_session_51e6a8a
    {
        get
        {
            return ResourceManager.GetString("Shell_Extended_session_51e6a8a", resourceCulture);
        }
    }

    public static string Shell_Fallback_available_611a352
    {
        get
        {
            return ResourceManager.GetString("Shell_Fallback_available_611a352", resourceCulture);
        }
    }

    public static string Shell_Fallback_b4a100e
    {
        get
        {
            return ResourceManager.GetString("Shell_Fallback_b4a100e", resourceCulture);
        }
    }

    public static string Shell_Fallback_relative_trend_until_Base100_anchor_is__1c15c73
    {
        get
        {
            return ResourceManager.GetString("Shell_Fallback_relative_trend_until_Base100_anchor_is__1c15c73", resourceCulture);
        }
    }

    public static string Shell_FCE_and_YM_have_equal_performance_over_the_block_d82307a
    {
        get
        {
            return ResourceManager.GetString("Shell_FCE_and_YM_have_equal_performance_over_the_block_d82307a", resourceCulture);
        }
    }

    public static string Shell_FCE_and_YM_moved_in_opposite_directions_ab27917
    {
        get
        {
            return ResourceManager.GetString("Shell_FCE_and_YM_moved_in_opposite_directions_ab27917", resourceCulture);
        }
    }

    public static string Shell_FCE_YM_08_00_base_100_trend_unavailable_or_ambig_2ae8ace
    {
        get
        {
            return ResourceManager.GetString("Shell_FCE_YM_08_00_base_100_trend_unavailable_or_ambig_2ae8ace", resourceCulture);
        }
    }

    public static string Shell_FCE_YM_performance_0_pp_68ba579
    {
        get
        {
            return ResourceManager.GetString("Shell_FCE_YM_performance_0_pp_68ba579", resourceCulture);
        }
    }

    public static string Shell_FCE_YM_relative_strength_from_the_Paris_08_00_ba_b8c7a9e
    {
        get
        {
            return ResourceManager.GetString("Shell_FCE_YM_relative_strength_from_the_Paris_08_00_ba_b8c7a9e", resourceCulture);
        }
    }

    public static string Shell_FeatureChartTip
    {
        get
        {
            return ResourceManager.GetString("Shell_FeatureChartTip", resourceCulture);
        }
    }

    public static string Shell_FeatureDepthTip
    {
        get
        {
            return ResourceManager.GetString("Shell_FeatureDepthTip", resourceCulture);
        }
    }

    public static string Shell_FeatureTapeTip
    {
        get
        {
            return ResourceManager.GetString("Shell_FeatureTapeTip", resourceCulture);
        }
    }

    public static string Shell_FeatureTrendTip
    {
        get
        {
            return ResourceManager.GetString("Shell_FeatureTrendTip", resourceCulture);
        }
    }

    public static string Shell_Feed_limits_0_0b35e44
    {
        get
        {
            return ResourceManager.GetString("Shell_Feed_limits_0_0b35e44", resourceCulture);
        }
    }

    public static string Shell_Find_another_symbol_469388e
    {
        get
        {
            return ResourceManager.GetString("Shell_Find_another_symbol_469388e", resourceCulture);
        }
    }

    public static string Shell_Finish_market_recording_014549c
    {
        get
        {
            return ResourceManager.GetString("Shell_Finish_market_recording_014549c", resourceCulture);
        }
    }

    public static string Shell_Finishing_the_current_sync_Pending_uploads_will__44dc7fa
    {
        get
        {
            return ResourceManager.GetString("Shell_Finishing_the_current_sync_Pending_uploads_will__44dc7fa", resourceCulture);
        }
    }

    public static string Shell_Finishing_your_session_before_applying_the_updat_f33734c
    {
        get
        {
            return ResourceManager.GetString("Shell_Finishing_your_session_before_applying_the_updat_f33734c", resourceCulture);
        }
    }

    public static string Shell_First_admissible_method_numeric_market_rank_then_378d014
    {
        get
        {
            return ResourceManager.GetString("Shell_First_admissible_method_numeric_market_rank_then_378d014", resourceCulture);
        }
    }

    /// <summary>
    /// Shell_FiveSecondFeedError and Shell_FiveSecondFeedErrorCode below are distinct keys. A
    /// caller that needs both text variants must read both properties, because neither getter
    /// combines them.
    /// </summary>
    public static string Shell_FiveSecondFeedError
    {
        get
        {
            return ResourceManager.GetString("Shell_FiveSecondFeedError", resourceCulture);
        }
    }

    public static string Shell_FiveSecondFeedErrorCode
    {
        get
        {
            return ResourceManager.GetString("Shell_FiveSecondFeedErrorCode", resourceCulture);
        }
    }

    public static string Shell_Follow_new_logs_71beb82
    {
        get
        {
            return ResourceManager.GetString("Shell_Follow_new_logs_71beb82", resourceCulture);
        }
    }

    public static string Shell_Follow_new_market_events_f5b9631
    {
        get
        {
            return ResourceManager.GetString("Shell_Follow_new_market_events_f5b9631", resourceCulture);
        }
    }

    public static string Shell_Fore_40a23f9
    {
        get
        {
            return ResourceManager.GetString("Shell_Fore_40a23f9", resourceCulture);
        }
    }

    public static string Shell_forming_571b3a8
    {
        get
        {
            return ResourceManager.GetString("Shell_forming_571b3a8", resourceCulture);
        }
    }

    /// <summary>
    /// Shell_Frozen_939f868 and Shell_FROZEN_d3737a6 differ in case and in suffix. They point to
    /// two entries that can hold different text, so a caller must pick the property whose entry it
    /// means rather than treating them as interchangeable.
    /// </summary>
    public static string Shell_Frozen_939f868
    {
        get
        {
            return ResourceManager.GetString("Shell_Frozen_939f868", resourceCulture);
        }
    }

    public static string Shell_FROZEN_d3737a6
    {
        get
        {
            return ResourceManager.GetString("Shell_FROZEN_d3737a6", resourceCulture);
        }
    }

    public static string Shell_FTF_pair_b2e3851
    {
        get
        {
            return ResourceManager.GetString("Shell_FTF_pair_b2e3851", resourceCulture);
        }
    }

    public static string Shell_FTF_was_disabled_when_this_block_was_consumed_24ea772
    {
        get
        {
            return ResourceManager.GetString("Shell_FTF_was_disabled_when_this_block_was_consumed_24ea772", resourceCulture);
        }
    }

    public static string Shell_future_d848c97
    {
        get
        {
            return ResourceManager.GetString("Shell_future_d848c97", resourceCulture);
        }
    }

    public static string Shell_Global_5f1184f
    {
        get
        {
            return ResourceManager.GetString("Shell_Global_5f1184f", resourceCulture);
        }
    }

    public static string Shell_Gold_c57604d
    {
        get
        {
            return ResourceManager.GetString("Shell_Gold_c57604d", resourceCulture);
        }
    }

    public static string Shell_Gold_Market_3b9d7bf
    {
        get
        {
            return ResourceManager.GetString("Shell_Gold_Market_3b9d7bf", resourceCulture);
        }
    }

    public static string Shell_Graphite_surfaces_IBM_Plex_typography_and_blue_c_feffbda
    {
        get
        {
            return ResourceManager.GetString("Shell_Graphite_surfaces_IBM_Plex_typography_and_blue_c_feffbda", resourceCulture);
        }
    }

    public static string Shell_Gross_0_fees_1_aca3e9a
    {
        get
        {
            return ResourceManager.GetString("Shell_Gross_0_fees_1_aca3e9a", resourceCulture);
        }
    }

    public static string Shell_Gross_fees_e770e61
    {
        get
        {
            return ResourceManager.GetString("Shell_Gross_fees_e770e61", resourceCulture);
        }
    }

    public static string Shell_Halt_state_blocks_entry_82ce6b1
    {
        get
        {
            return ResourceManager.GetString("Shell_Halt_state_blocks_entry_82ce6b1", resourceCulture);
        }
    }

    public static string Shell_HALTED_7bc5593
    {
        get
        {
            return ResourceManager.GetString("Shell_HALTED_7bc5593", resourceCulture);
        }
    }

    public static string Shell_Header_blocks_1b87b4a
    {
        get
        {
            return ResourceManager.GetString("Shell_Header_blocks_1b87b4a", resourceCulture);
        }
    }

    public static string Shell_Header_saved_on_this_Mac_b8b6d7c
    {
        get
        {
            return ResourceManager.GetString("Shell_Header_saved_on_this_Mac_b8b6d7c", resourceCulture);
        }
    }

    public static string Shell_Header_saved_Quotes_will_reconnect_with_the_brok_dc4ad9c
    {
        get
        {
            return ResourceManager.GetString("Shell_Header_saved_Quotes_will_reconnect_with_the_brok_dc4ad9c", resourceCulture);
        }
    }

    public static string Shell_HeaderCardsHint
    {
        get
        {
            return ResourceManager.GetString("Shell_HeaderCardsHint", resourceCulture);
        }
    }

    public static string Shell_HeaderCardsTitle
    {
        get
        {
            return ResourceManager.GetString("Shell_HeaderCardsTitle", resourceCulture);
        }
    }

    public static string Shell_HeaderProfileCardFirst
    {
        get
        {
            return ResourceManager.GetString("Shell_HeaderProfileCardFirst", resourceCulture);
        }
    }

    public static string Shell_HeaderShowProfileCard
    {
        get
        {
            return ResourceManager.GetString("Shell_HeaderShowProfileCard", resourceCulture);
        }
    }

    public static string Shell_HeaderShowVersionCard
    {
        get
        {
            return ResourceManager.GetString("Shell_HeaderShowVersionCard", resourceCulture);
        }
    }

    public static string Shell_HeaderSystemCards
    {
        get
        {
            return ResourceManager.GetString("Shell_HeaderSystemCards", resourceCulture);
        }
    }

    /// <summary>
    /// Three keys here read alike apart from casing: one HeatMap and two Heatmap. Each has its own
    /// suffix, so all three resolve to separate resource entries, and changing one leaves the other
    /// two as they were.
    /// </summary>
    public static string Shell_HeatMap_0d57f9f
    {
        get
        {
            return ResourceManager.GetString("Shell_HeatMap_0d57f9f", resourceCulture);
        }
    }

    public static string Shell_Heatmap_5f285eb
    {
        get
        {
            return ResourceManager.GetString("Shell_Heatmap_5f285eb", resourceCulture);
        }
    }

    public static string Shell_Heatmap_ee8162d
    {
        get
        {
            return ResourceManager.GetString("Shell_Heatmap_ee8162d", resourceCulture);
        }
    }

    public static string Shell_Hidden_d4c2792
    {
        get
        {
            return ResourceManager.GetString("Shell_Hidden_d4c2792", resourceCulture);
        }
    }

    public static string Shell_Hidden_indicators_stay_in_the_model_Overlapping__3679454
    {
        get
        {
            return ResourceManager.GetString("Shell_Hidden_indicators_stay_in_the_model_Overlapping__3679454", resourceCulture);
        }
    }

    /// <summary>
    /// Shell_HiddenSuffix and Shell_Hidden_d4c2792 above are separate lookups with no shared logic.
    /// Whatever relation their texts have is kept only in the resources.
    /// </summary>
    public static string Shell_HiddenSuffix
    {
        get
        {
            return ResourceManager.GetString("Shell_HiddenSuffix", resourceCulture);
        }
    }

    public static string Shell_Hide_34d8b60
    {
        get
        {
            return ResourceManager.GetString("Shell_Hide_34d8b60", resourceCulture);
        }
    }

    public static string Shell_High_b1a5954
    {
        get
        {
            return ResourceManager.GetString("Shell_High_b1a5954", resourceCulture);
        }
    }

    public static string Shell_high_sound_updated_ecf1b7a
    {
        get
        {
            return ResourceManager.GetString("Shell_high_sound_updated_ecf1b7a", resourceCulture);
        }
    }

    public static string Shell_History_34f3a06
    {
        get
        {
            return ResourceManager.GetString("Shell_History_34f3a06", resourceCulture);
        }
    }

    /// <summary>
    /// The History properties that follow each call GetString with their own key on every read. A
    /// caller that refreshes a status line repeatedly therefore gets current text after any culture
    /// change, at the cost of one lookup per read.
    /// </summary>
    public static string Shell_HistoryCheckingLocal
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryCheckingLocal", resourceCulture);
        }
    }

    public static string Shell_HistoryCoverage
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryCoverage", resourceCulture);
        }
    }

    public static string Shell_HistoryMissingCloud
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryMissingCloud", resourceCulture);
        }
    }

    public static string Shell_HistoryMissingIb
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryMissingIb", resourceCulture);
        }
    }

    public static string Shell_HistoryRetrieval
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryRetrieval", resourceCulture);
        }
    }

    public static string Shell_HistoryRetrievalIntervals
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryRetrievalIntervals", resourceCulture);
        }
    }

    public static string Shell_HistoryWaitingIb
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryWaitingIb", resourceCulture);
        }
    }

    public static string Shell_HistoryWaitingIbUntil
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryWaitingIbUntil", resourceCulture);
        }
    }

    public static string Shell_HistoryWaitingRecovery
    {
        get
        {
            return ResourceManager.GetString("Shell_HistoryWaitingRecovery", resourceCulture);
        }
    }

    public static string Shell_Host_3960ec4
    {
        get
        {
            return ResourceManager.GetString("Shell_Host_3960ec4", resourceCulture);
        }
    }

    public static string Shell_Host_is_required_b998500
    {
        get
        {
            return ResourceManager.GetString("Shell_Host_is_required_b998500", resourceCulture);
        }
    }

    public static string Shell_Host_must_be_localhost_or_a_complete_IPv4_IPv6_a_626622a
    {
        get
        {
            return ResourceManager.GetString("Shell_Host_must_be_localhost_or_a_complete_IPv4_IPv6_a_626622a", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Audio_alerts_03e8ed3
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Audio_alerts_03e8ed3", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_cannot_start_until_its_version_is_verifi_3b512ce
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_cannot_start_until_its_version_is_verifi_3b512ce", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Clock_d5d1c3e
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Clock_d5d1c3e", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Collector_2b44292
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Collector_2b44292", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_could_not_start_activation_Check_your_co_5bc743a
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_could_not_start_activation_Check_your_co_5bc743a", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_could_not_verify_access_Retry_or_contact_7c0b2b5
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_could_not_verify_access_Retry_or_contact_7c0b2b5", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Customize_header_47248cb
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Customize_header_47248cb", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Debug_a5f18b4
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Debug_a5f18b4", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Events_f0075b8
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Events_f0075b8", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Graphite_3365381
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Graphite_3365381", resourceCulture);
        }
    }

    /// <summary>
    /// Five properties from here down share the words "already running" in their keys. Each
    /// resolves independently, and any of them can return null on its own if its entry is missing.
    /// </summary>
    public static string Shell_IB_Desk_is_already_running_a3e57d5
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_is_already_running_a3e57d5", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_is_already_running_a75d683
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_is_already_running_a75d683", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_is_already_running_console
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_is_already_running_console", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_is_already_running_message
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_is_already_running_message", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_is_already_running_title
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_is_already_running_title", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Other_operations_c3a61c5
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Other_operations_c3a61c5", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_Parameters_2df6c48
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_Parameters_2df6c48", resourceCulture);
        }
    }

    public static string Shell_IB_DESK_UPDATE_87082f5
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_DESK_UPDATE_87082f5", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_update_preparation_1597bfd
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_update_preparation_1597bfd", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_update_restart_stopped_3081c68
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_update_restart_stopped_3081c68", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_version_and_update_status_ed391e2
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_version_and_update_status_ed391e2", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_will_reopen_automatically_when_the_updat_36c8260
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_will_reopen_automatically_when_the_updat_36c8260", resourceCulture);
        }
    }

    public static string Shell_IB_Desk_will_stop_background_recovery_save_the_w_d69403b
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_Desk_will_stop_background_recovery_save_the_w_d69403b", resourceCulture);
        }
    }

    public static string Shell_IB_filtered_reconstruction_enabled_3d53e35
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_filtered_reconstruction_enabled_3d53e35", resourceCulture);
        }
    }

    public static string Shell_IB_filtered_transactions_sampled_detail_0c73dd6
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_filtered_transactions_sampled_detail_0c73dd6", resourceCulture);
        }
    }

    public static string Shell_IB_filtered_transactions_transaction_detail_may__c5059e8
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_filtered_transactions_transaction_detail_may__c5059e8", resourceCulture);
        }
    }

    public static string Shell_IB_refused_transaction_precision_IB_filtered_rec_4508f2f
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_refused_transaction_precision_IB_filtered_rec_4508f2f", resourceCulture);
        }
    }

    public static string Shell_IB_server_time_in_Paris_response_0_s_ago_515c027
    {
        get
        {
            return ResourceManager.GetString("Shell_IB_server_time_in_Paris_response_0_s_ago_515c027", resourceCulture);
        }
    }

    public static string Shell_IDLE_4646e9f
    {
        get
        {
            return ResourceManager.GetString("Shell_IDLE_4646e9f", resourceCulture);
        }
    }

    public static string Shell_Import_Cboe_evidence_fde79f9
    {
        get
        {
            return ResourceManager.GetString("Shell_Import_Cboe_evidence_fde79f9", resourceCulture);
        }
    }

    public static string Shell_Import_evidence_linked_to_IB_observations_857aad3
    {
        get
        {
            return ResourceManager.GetString("Shell_Import_evidence_linked_to_IB_observations_857aad3", resourceCulture);
        }
    }

    public static string Shell_Inactive_09af574
    {
        get
        {
            return ResourceManager.GetString("Shell_Inactive_09af574", resourceCulture);
        }
    }

    public static string Shell_inconnue_1345768
    {
        get
        {
            return ResourceManager.GetString("Shell_inconnue_1345768", resourceCulture);
        }
    }

    public static string Shell_Indicators_8cf7137
    {
        get
        {
            return ResourceManager.GetString("Shell_Indicators_8cf7137", resourceCulture);
        }
    }

    /// <summary>
    /// These two Industry keys differ in the case of two words and in their suffix. The getter
    /// passes its literal through untouched, so each resolves to its own entry.
    /// </summary>
    public static string Shell_Industry_0_activity_1_recent_high_low_2_3_58cf2fd
    {
        get
        {
            return ResourceManager.GetString("Shell_Industry_0_activity_1_recent_high_low_2_3_58cf2fd", resourceCulture);
        }
    }

    public static string Shell_Industry_0_Activity_1_Recent_high_low_2_3_d3f3ba4
    {
        get
        {
            return ResourceManager.GetString("Shell_Industry_0_Activity_1_Recent_high_low_2_3_d3f3ba4", resourceCulture);
        }
    }

    public static string Shell_industry_79f1129
    {
        get
        {
            return ResourceManager.GetString("Shell_industry_79f1129", resourceCulture);
        }
    }

    public static string Shell_Info_4b631f6
    {
        get
        {
            return ResourceManager.GetString("Shell_Info_4b631f6", resourceCulture);
        }
    }

    public static string Shell_Installing_the_required_update_IB_Desk_will_rest_e863381
    {
        get
        {
            return ResourceManager.GetString("Shell_Installing_the_required_update_IB_Desk_will_rest_e863381", resourceCulture);
        }
    }

    public static string Shell_Instrument_0_1_7fea5ce
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_0_1_7fea5ce", resourceCulture);
        }
    }

    public static string Shell_Instrument_disabled_915820c
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_disabled_915820c", resourceCulture);
        }
    }

    public static string Shell_Instrument_IB_time_price_quantity_amount_in_curr_83ecf2b
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_IB_time_price_quantity_amount_in_curr_83ecf2b", resourceCulture);
        }
    }

    public static string Shell_Instrument_market_reason_e18eae1
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_market_reason_e18eae1", resourceCulture);
        }
    }

    public static string Shell_Instrument_name_fd42cce
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_name_fd42cce", resourceCulture);
        }
    }

    public static string Shell_Instrument_removed_from_workspace_5bca953
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_removed_from_workspace_5bca953", resourceCulture);
        }
    }

    public static string Shell_Instrument_Search_09c648d
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_Search_09c648d", resourceCulture);
        }
    }

    public static string Shell_Instrument_voice_sounds_e8baef7
    {
        get
        {
            return ResourceManager.GetString("Shell_Instrument_voice_sounds_e8baef7", resourceCulture);
        }
    }

    public static string Shell_InstrumentAcquisition
    {
        get
        {
            return ResourceManager.GetString("Shell_InstrumentAcquisition", resourceCulture);
        }
    }

    public static string Shell_InstrumentChartSettings
    {
        get
        {
            return ResourceManager.GetString("Shell_InstrumentChartSettings", resourceCulture);
        }
    }

    public static string Shell_InstrumentSession
    {
        get
        {
            return ResourceManager.GetString("Shell_InstrumentSession", resourceCulture);
        }
    }

    /// <summary>
    /// The three InstrumentTab keys are separate entries. A tab label with no entry at any culture
    /// level comes back as null instead of an empty string.
    /// </summary>
    public static string Shell_InstrumentTab_Audio
    {
        get
        {
            return ResourceManager.GetString("Shell_InstrumentTab_Audio", resourceCulture);
        }
    }

    public static string Shell_InstrumentTab_Chart
    {
        get
        {
            return ResourceManager.GetString("Shell_InstrumentTab_Chart", resourceCulture);
        }
    }

    public static string Shell_InstrumentTab_General
    {
        get
        {
            return ResourceManager.GetString("Shell_InstrumentTab_General", resourceCulture);
        }
    }

    public static string Shell_Invalid_host_for_connection_0_Use_localhost_or_a_ea588ca
    {
        get
        {
            return ResourceManager.GetString("Shell_Invalid_host_for_connection_0_Use_localhost_or_a_ea588ca", resourceCulture);
        }
    }

    public static string Shell_Invalid_IB_request_rate_73c1d27
    {
        get
        {
            return ResourceManager.GetString("Shell_Invalid_IB_request_rate_73c1d27", resourceCulture);
        }
    }

    public static string Shell_Invalid_settings_69d05b8
    {
        get
        {
            return ResourceManager.GetString("Shell_Invalid_settings_69d05b8", resourceCulture);
        }
    }

    public static string Shell_Invalid_startup_update_receipt_4d41070
    {
        get
        {
            return ResourceManager.GetString("Shell_Invalid_startup_update_receipt_4d41070", resourceCulture);
        }
    }

    public static string Shell_Journal_display_ed6855a
    {
        get
        {
            return ResourceManager.GetString("Shell_Journal_display_ed6855a", resourceCulture);
        }
    }

    public static string Shell_JSON_evidence_ca62a4e
    {
        get
        {
            return ResourceManager.GetString("Shell_JSON_evidence_ca62a4e", resourceCulture);
        }
    }

    /// <summary>
    /// Shell_keep_1264bdf, Shell_Keep_466fc49 and Shell_keep_keep_b902fba below are three distinct
    /// keys. Exact-key matching means each needs its own resource entry, and none is derived from
    /// another.
    /// </summary>
    public static string Shell_keep_1264bdf
    {
        get
        {
            return ResourceManager.GetString("Shell_keep_1264bdf", resourceCulture);
        }
    }

    public static string Shell_Keep_466fc49
    {
        get
        {
            return ResourceManager.GetString("Shell_Keep_466fc49", resourceCulture);
        }
    }

    public static string Shell_Keep_card_and_floating_window_positions_fixed_445be4c
    {
        get
        {
            return ResourceManager.GetString("Shell_Keep_card_and_floating_window_positions_fixed_445be4c", resourceCulture);
        }
    }

    /// <summary>
    /// Like every getter above, this one can return null when no resource level holds its key.
    /// Using that result as a format string or calling a method on it then throws, so a caller that
    /// does either must handle the null case.
    /// </summary>
    public static string Shell_keep_keep_b902fba
    {
        get
        {
            return ResourceManager.GetString("Shell_keep_keep_b902fba", resourceCulture);
        }
    }
}
