namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        public static string Shell_CardTrendChannelHelp {
            get {
                return ResourceManager.GetString("Shell_CardTrendChannelHelp", resourceCulture);
            }
        }
        
        public static string Shell_Category_a3c686e {
            get {
                return ResourceManager.GetString("Shell_Category_a3c686e", resourceCulture);
            }
        }
        
        public static string Shell_Chart_66c7734 {
            get {
                return ResourceManager.GetString("Shell_Chart_66c7734", resourceCulture);
            }
        }
        
        public static string Shell_Chart_bars_0893b29 {
            get {
                return ResourceManager.GetString("Shell_Chart_bars_0893b29", resourceCulture);
            }
        }
        
        public static string Shell_ChartLevel_CurrentPrice {
            get {
                return ResourceManager.GetString("Shell_ChartLevel_CurrentPrice", resourceCulture);
            }
        }
        
        public static string Shell_ChartLevel_High {
            get {
                return ResourceManager.GetString("Shell_ChartLevel_High", resourceCulture);
            }
        }
        
        public static string Shell_ChartLevel_Low {
            get {
                return ResourceManager.GetString("Shell_ChartLevel_Low", resourceCulture);
            }
        }
        
        public static string Shell_ChartLevel_PreviousClose {
            get {
                return ResourceManager.GetString("Shell_ChartLevel_PreviousClose", resourceCulture);
            }
        }
        
        public static string Shell_ChartLevels {
            get {
                return ResourceManager.GetString("Shell_ChartLevels", resourceCulture);
            }
        }
        
        public static string Shell_ChartMode_Candles {
            get {
                return ResourceManager.GetString("Shell_ChartMode_Candles", resourceCulture);
            }
        }
        
        public static string Shell_ChartMode_Line {
            get {
                return ResourceManager.GetString("Shell_ChartMode_Line", resourceCulture);
            }
        }
        
        public static string Shell_ChartRenderMode {
            get {
                return ResourceManager.GetString("Shell_ChartRenderMode", resourceCulture);
            }
        }
        
        public static string Shell_ChartSettingsFailed {
            get {
                return ResourceManager.GetString("Shell_ChartSettingsFailed", resourceCulture);
            }
        }
        
        public static string Shell_ChartSettingsSaved {
            get {
                return ResourceManager.GetString("Shell_ChartSettingsSaved", resourceCulture);
            }
        }
        
        public static string Shell_Check_for_updates_now_cca542e {
            get {
                return ResourceManager.GetString("Shell_Check_for_updates_now_cca542e", resourceCulture);
            }
        }
        
        public static string Shell_Checking_for_required_updates_edc7f98 {
            get {
                return ResourceManager.GetString("Shell_Checking_for_required_updates_edc7f98", resourceCulture);
            }
        }
        
        public static string Shell_Checking_the_signed_release_channel_e46510e {
            get {
                return ResourceManager.GetString("Shell_Checking_the_signed_release_channel_e46510e", resourceCulture);
            }
        }
        
        public static string Shell_Checking_TWS_84ec940 {
            get {
                return ResourceManager.GetString("Shell_Checking_TWS_84ec940", resourceCulture);
            }
        }
        
        public static string Shell_Checking_your_IB_Desk_access_c7ebfe6 {
            get {
                return ResourceManager.GetString("Shell_Checking_your_IB_Desk_access_c7ebfe6", resourceCulture);
            }
        }
        
        public static string Shell_Choose_a_market_or_followed_instrument_d24122c {
            get {
                return ResourceManager.GetString("Shell_Choose_a_market_or_followed_instrument_d24122c", resourceCulture);
            }
        }
        
        public static string Shell_Choose_a_market_or_instrument_first_2d62cfb {
            get {
                return ResourceManager.GetString("Shell_Choose_a_market_or_instrument_first_2d62cfb", resourceCulture);
            }
        }
        
        public static string Shell_Choose_a_metric_db20cf4 {
            get {
                return ResourceManager.GetString("Shell_Choose_a_metric_db20cf4", resourceCulture);
            }
        }
        
        public static string Shell_Choose_a_workspace_instrument_27c4a35 {
            get {
                return ResourceManager.GetString("Shell_Choose_a_workspace_instrument_27c4a35", resourceCulture);
            }
        }
        
        public static string Shell_Choose_an_anchor_1dc662c {
            get {
                return ResourceManager.GetString("Shell_Choose_an_anchor_1dc662c", resourceCulture);
            }
        }
        
        public static string Shell_Choose_candle_interval_Auto_adapts_to_session_du_98c8193 {
            get {
                return ResourceManager.GetString("Shell_Choose_candle_interval_Auto_adapts_to_session_du_98c8193", resourceCulture);
            }
        }
        
        public static string Shell_Choose_native_candle_interval_b00c4eb {
            get {
                return ResourceManager.GetString("Shell_Choose_native_candle_interval_b00c4eb", resourceCulture);
            }
        }
        
        public static string Shell_Choose_save_and_manually_test_these_files_Automa_a817ab2 {
            get {
                return ResourceManager.GetString("Shell_Choose_save_and_manually_test_these_files_Automa_a817ab2", resourceCulture);
            }
        }
        
        public static string Shell_Choose_settings_or_an_explicit_audio_test_17b6467 {
            get {
                return ResourceManager.GetString("Shell_Choose_settings_or_an_explicit_audio_test_17b6467", resourceCulture);
            }
        }
        
        public static string Shell_Choose_the_colors_of_the_desk_instrument_cards_a_a8fed92 {
            get {
                return ResourceManager.GetString("Shell_Choose_the_colors_of_the_desk_instrument_cards_a_a8fed92", resourceCulture);
            }
        }
        
        public static string Shell_Choose_the_exact_contract_then_add_it_to_the_dra_9717f8a {
            get {
                return ResourceManager.GetString("Shell_Choose_the_exact_contract_then_add_it_to_the_dra_9717f8a", resourceCulture);
            }
        }
        
        public static string Shell_Clear_view_4f915fd {
            get {
                return ResourceManager.GetString("Shell_Clear_view_4f915fd", resourceCulture);
            }
        }
        
        public static string Shell_Clear_view_hides_recent_rows_here_Saved_logs_and_2b11259 {
            get {
                return ResourceManager.GetString("Shell_Clear_view_hides_recent_rows_here_Saved_logs_and_2b11259", resourceCulture);
            }
        }
        
        public static string Shell_Click_to_switch_between_percent_and_points_841dae8 {
            get {
                return ResourceManager.GetString("Shell_Click_to_switch_between_percent_and_points_841dae8", resourceCulture);
            }
        }
        
        public static string Shell_Client_ID_a766cd7 {
            get {
                return ResourceManager.GetString("Shell_Client_ID_a766cd7", resourceCulture);
            }
        }
        
        public static string Shell_Client_ID_must_be_a_positive_number_d5de056 {
            get {
                return ResourceManager.GetString("Shell_Client_ID_must_be_a_positive_number_d5de056", resourceCulture);
            }
        }
        
        public static string Shell_ClientId_AutomaticHint {
            get {
                return ResourceManager.GetString("Shell_ClientId_AutomaticHint", resourceCulture);
            }
        }
        
        public static string Shell_ClientId_InUse {
            get {
                return ResourceManager.GetString("Shell_ClientId_InUse", resourceCulture);
            }
        }
        
        public static string Shell_ClientId_InUseRetry {
            get {
                return ResourceManager.GetString("Shell_ClientId_InUseRetry", resourceCulture);
            }
        }
        
        public static string Shell_ClientId_PositiveOrEmpty {
            get {
                return ResourceManager.GetString("Shell_ClientId_PositiveOrEmpty", resourceCulture);
            }
        }
        
        public static string Shell_Clock_04f6b3e {
            get {
                return ResourceManager.GetString("Shell_Clock_04f6b3e", resourceCulture);
            }
        }
        
        public static string Shell_Clock_4c18a32 {
            get {
                return ResourceManager.GetString("Shell_Clock_4c18a32", resourceCulture);
            }
        }
        
        public static string Shell_Clock_session_c06db19 {
            get {
                return ResourceManager.GetString("Shell_Clock_session_c06db19", resourceCulture);
            }
        }
        
        public static string Shell_Close_bbfa773 {
            get {
                return ResourceManager.GetString("Shell_Close_bbfa773", resourceCulture);
            }
        }
        
        public static string Shell_Close_chart_9d54850 {
            get {
                return ResourceManager.GetString("Shell_Close_chart_9d54850", resourceCulture);
            }
        }
        
        public static string Shell_Close_cloud_sync_c9eb86c {
            get {
                return ResourceManager.GetString("Shell_Close_cloud_sync_c9eb86c", resourceCulture);
            }
        }
        
        public static string Shell_Close_selected_bracket_paper_6253fba {
            get {
                return ResourceManager.GetString("Shell_Close_selected_bracket_paper_6253fba", resourceCulture);
            }
        }
        
        public static string Shell_Closed_88d86b7 {
            get {
                return ResourceManager.GetString("Shell_Closed_88d86b7", resourceCulture);
            }
        }
        
        public static string Shell_CLOSED_be3e73b {
            get {
                return ResourceManager.GetString("Shell_CLOSED_be3e73b", resourceCulture);
            }
        }
        
        public static string Shell_closed_ea88fba {
            get {
                return ResourceManager.GetString("Shell_closed_ea88fba", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCapture {
            get {
                return ResourceManager.GetString("Shell_ClosingCapture", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCaptureDetail {
            get {
                return ResourceManager.GetString("Shell_ClosingCaptureDetail", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCaptureFailed {
            get {
                return ResourceManager.GetString("Shell_ClosingCaptureFailed", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCaptureTwsDetail {
            get {
                return ResourceManager.GetString("Shell_ClosingCaptureTwsDetail", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCloud {
            get {
                return ResourceManager.GetString("Shell_ClosingCloud", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCloudAttempt {
            get {
                return ResourceManager.GetString("Shell_ClosingCloudAttempt", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCloudConfirmed {
            get {
                return ResourceManager.GetString("Shell_ClosingCloudConfirmed", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCloudDeferred {
            get {
                return ResourceManager.GetString("Shell_ClosingCloudDeferred", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCloudDetail {
            get {
                return ResourceManager.GetString("Shell_ClosingCloudDetail", resourceCulture);
            }
        }
        
        public static string Shell_ClosingCloudNoBatch {
            get {
                return ResourceManager.GetString("Shell_ClosingCloudNoBatch", resourceCulture);
            }
        }
        
        public static string Shell_ClosingSave {
            get {
                return ResourceManager.GetString("Shell_ClosingSave", resourceCulture);
            }
        }
        
        public static string Shell_ClosingSaveDetail {
            get {
                return ResourceManager.GetString("Shell_ClosingSaveDetail", resourceCulture);
            }
        }
        
        public static string Shell_ClosingSaveFailed {
            get {
                return ResourceManager.GetString("Shell_ClosingSaveFailed", resourceCulture);
            }
        }
        
        public static string Shell_ClosingStop {
            get {
                return ResourceManager.GetString("Shell_ClosingStop", resourceCulture);
            }
        }
        
        public static string Shell_ClosingStopDetail {
            get {
                return ResourceManager.GetString("Shell_ClosingStopDetail", resourceCulture);
            }
        }
        
        public static string Shell_Cloud_settings_changed_on_another_installation_b2f4846 {
            get {
                return ResourceManager.GetString("Shell_Cloud_settings_changed_on_another_installation_b2f4846", resourceCulture);
            }
        }
        
        public static string Shell_column_aa60230 {
            get {
                return ResourceManager.GetString("Shell_column_aa60230", resourceCulture);
            }
        }
        
        public static string Shell_Column_span_8d87cf2 {
            get {
                return ResourceManager.GetString("Shell_Column_span_8d87cf2", resourceCulture);
            }
        }
        
        public static string Shell_Column_starts_at_1_91a886e {
            get {
                return ResourceManager.GetString("Shell_Column_starts_at_1_91a886e", resourceCulture);
            }
        }
        
        public static string Shell_columns_4f1b1db {
            get {
                return ResourceManager.GetString("Shell_columns_4f1b1db", resourceCulture);
            }
        }
        
        public static string Shell_Columns_cf723c5 {
            get {
                return ResourceManager.GetString("Shell_Columns_cf723c5", resourceCulture);
            }
        }
        
        public static string Shell_Commercial_access_checks_are_disabled_for_this_d_dc5cf28 {
            get {
                return ResourceManager.GetString("Shell_Commercial_access_checks_are_disabled_for_this_d_dc5cf28", resourceCulture);
            }
        }
        
        public static string Shell_complete_position_snapshot_9372791 {
            get {
                return ResourceManager.GetString("Shell_complete_position_snapshot_9372791", resourceCulture);
            }
        }
        
        public static string Shell_Completed_minute_volume_0_shortable_shares_1_rat_c8102e6 {
            get {
                return ResourceManager.GetString("Shell_Completed_minute_volume_0_shortable_shares_1_rat_c8102e6", resourceCulture);
            }
        }
        
        public static string Shell_Confirmed_exclusions_a5cf88b {
            get {
                return ResourceManager.GetString("Shell_Confirmed_exclusions_a5cf88b", resourceCulture);
            }
        }
        
        public static string Shell_Connect_b65463c {
            get {
                return ResourceManager.GetString("Shell_Connect_b65463c", resourceCulture);
            }
        }
        
        public static string Shell_Connect_to_an_identified_account_to_enable_tradi_b66f450 {
            get {
                return ResourceManager.GetString("Shell_Connect_to_an_identified_account_to_enable_tradi_b66f450", resourceCulture);
            }
        }
        
        public static string Shell_Connection_6512ee1 {
            get {
                return ResourceManager.GetString("Shell_Connection_6512ee1", resourceCulture);
            }
        }
        
        public static string Shell_Connection_deleted_0_a65c177 {
            get {
                return ResourceManager.GetString("Shell_Connection_deleted_0_a65c177", resourceCulture);
            }
        }
        
        public static string Shell_Connection_name_already_exists_0_87c8977 {
            get {
                return ResourceManager.GetString("Shell_Connection_name_already_exists_0_87c8977", resourceCulture);
            }
        }
        
        public static string Shell_Connection_name_is_required_a61bdcc {
            get {
                return ResourceManager.GetString("Shell_Connection_name_is_required_a61bdcc", resourceCulture);
            }
        }
        
        public static string Shell_Connection_saved_0_d555af3 {
            get {
                return ResourceManager.GetString("Shell_Connection_saved_0_d555af3", resourceCulture);
            }
        }
        
        public static string Shell_Contract_lookup_cancelled_d219995 {
            get {
                return ResourceManager.GetString("Shell_Contract_lookup_cancelled_d219995", resourceCulture);
            }
        }
        
        public static string Shell_Contract_price_increments_or_multiplier_were_una_ba0d987 {
            get {
                return ResourceManager.GetString("Shell_Contract_price_increments_or_multiplier_were_una_ba0d987", resourceCulture);
            }
        }
        
        public static string Shell_Contract_resolved_The_block_could_not_be_added_c_ccd28ed {
            get {
                return ResourceManager.GetString("Shell_Contract_resolved_The_block_could_not_be_added_c_ccd28ed", resourceCulture);
            }
        }
        
        public static string Shell_Could_not_add_instrument_0_5414c2c {
            get {
                return ResourceManager.GetString("Shell_Could_not_add_instrument_0_5414c2c", resourceCulture);
            }
        }
        
        public static string Shell_Could_not_save_header_0_38cf822 {
            get {
                return ResourceManager.GetString("Shell_Could_not_save_header_0_38cf822", resourceCulture);
            }
        }
        
        public static string Shell_Creating_a_secure_activation_code_573442e {
            get {
                return ResourceManager.GetString("Shell_Creating_a_secure_activation_code_573442e", resourceCulture);
            }
        }
        
        public static string Shell_Current_4fc0e2b {
            get {
                return ResourceManager.GetString("Shell_Current_4fc0e2b", resourceCulture);
            }
        }
        
        public static string Shell_Current_and_queued_audio_stopped_e6e01e7 {
            get {
                return ResourceManager.GetString("Shell_Current_and_queued_audio_stopped_e6e01e7", resourceCulture);
            }
        }
        
        public static string Shell_Customize_header_8c00e21 {
            get {
                return ResourceManager.GetString("Shell_Customize_header_8c00e21", resourceCulture);
            }
        }
        
        public static string Shell_Customize_header_blocks_rows_and_height_cb0b800 {
            get {
                return ResourceManager.GetString("Shell_Customize_header_blocks_rows_and_height_cb0b800", resourceCulture);
            }
        }
        
        public static string Shell_Cycle_drawer_states {
            get {
                return ResourceManager.GetString("Shell_Cycle_drawer_states", resourceCulture);
            }
        }
        
        public static string Shell_D_FROZEN_285005d {
            get {
                return ResourceManager.GetString("Shell_D_FROZEN_285005d", resourceCulture);
            }
        }
        
        public static string Shell_Dashboard_d87f47b {
            get {
                return ResourceManager.GetString("Shell_Dashboard_d87f47b", resourceCulture);
            }
        }
        
        public static string Shell_Dashboard_model_66ca4dc {
            get {
                return ResourceManager.GetString("Shell_Dashboard_model_66ca4dc", resourceCulture);
            }
        }
        
        public static string Shell_Day_62e7ef7 {
            get {
                return ResourceManager.GetString("Shell_Day_62e7ef7", resourceCulture);
            }
        }
        
        public static string Shell_Days_of_raw_market_data_kept_on_this_device_1_365_3c1e7a2 {
            get {
                return ResourceManager.GetString("Shell_Days_of_raw_market_data_kept_on_this_device_1_365_3c1e7a2", resourceCulture);
            }
        }
        
        public static string Shell_Debug_bd604d9 {
            get {
                return ResourceManager.GetString("Shell_Debug_bd604d9", resourceCulture);
            }
        }
        
        public static string Shell_Debug_Logs_5982230 {
            get {
                return ResourceManager.GetString("Shell_Debug_Logs_5982230", resourceCulture);
            }
        }
        
        public static string Shell_Decimal_digits_3912e18 {
            get {
                return ResourceManager.GetString("Shell_Decimal_digits_3912e18", resourceCulture);
            }
        }
        
        public static string Shell_Default_voice_29ffaca {
            get {
                return ResourceManager.GetString("Shell_Default_voice_29ffaca", resourceCulture);
            }
        }
        
        public static string Shell_DELAYED_435cbbc {
            get {
                return ResourceManager.GetString("Shell_DELAYED_435cbbc", resourceCulture);
            }
        }
        
        public static string Shell_Delayed_cc6e7b6 {
            get {
                return ResourceManager.GetString("Shell_Delayed_cc6e7b6", resourceCulture);
            }
        }
        
        public static string Shell_Delayed_frozen_5e93c39 {
            get {
                return ResourceManager.GetString("Shell_Delayed_frozen_5e93c39", resourceCulture);
            }
        }
        
        public static string Shell_delayed_market_data_is_not_enabled_a1ee26c {
            get {
                return ResourceManager.GetString("Shell_delayed_market_data_is_not_enabled_a1ee26c", resourceCulture);
            }
        }
        
        public static string Shell_Delete_f6fdbe4 {
            get {
                return ResourceManager.GetString("Shell_Delete_f6fdbe4", resourceCulture);
            }
        }
        
        public static string Shell_Delta_minimum_maximum_pp_f5a01e3 {
            get {
                return ResourceManager.GetString("Shell_Delta_minimum_maximum_pp_f5a01e3", resourceCulture);
            }
        }
        
        public static string Shell_Delta_velocity_pp_min_83f6853 {
            get {
                return ResourceManager.GetString("Shell_Delta_velocity_pp_min_83f6853", resourceCulture);
            }
        }
        
        public static string Shell_Depth_0_278791a {
            get {
                return ResourceManager.GetString("Shell_Depth_0_278791a", resourceCulture);
            }
        }
        
        public static string Shell_Depth_df0e298 {
            get {
                return ResourceManager.GetString("Shell_Depth_df0e298", resourceCulture);
            }
        }
        
        public static string Shell_DepthGaugeEstimate {
            get {
                return ResourceManager.GetString("Shell_DepthGaugeEstimate", resourceCulture);
            }
        }
        
        public static string Shell_DepthQuotaReached {
            get {
                return ResourceManager.GetString("Shell_DepthQuotaReached", resourceCulture);
            }
        }
        
        public static string Shell_DepthQuotaRejected {
            get {
                return ResourceManager.GetString("Shell_DepthQuotaRejected", resourceCulture);
            }
        }
        
        public static string Shell_Desk_appearance_instrument_card_layout_audio_and_3d1c6e3 {
            get {
                return ResourceManager.GetString("Shell_Desk_appearance_instrument_card_layout_audio_and_3d1c6e3", resourceCulture);
            }
        }
        
        public static string Shell_Destination_0_15200a7 {
            get {
                return ResourceManager.GetString("Shell_Destination_0_15200a7", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticCapability {
            get {
                return ResourceManager.GetString("Shell_DiagnosticCapability", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticConnection {
            get {
                return ResourceManager.GetString("Shell_DiagnosticConnection", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticLifecycle {
            get {
                return ResourceManager.GetString("Shell_DiagnosticLifecycle", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticMarketData {
            get {
                return ResourceManager.GetString("Shell_DiagnosticMarketData", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticNotice {
            get {
                return ResourceManager.GetString("Shell_DiagnosticNotice", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticPersistence {
            get {
                return ResourceManager.GetString("Shell_DiagnosticPersistence", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticRequest {
            get {
                return ResourceManager.GetString("Shell_DiagnosticRequest", resourceCulture);
            }
        }
        
        public static string Shell_Diagnostics_3af2279 {
            get {
                return ResourceManager.GetString("Shell_Diagnostics_3af2279", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticSubscription {
            get {
                return ResourceManager.GetString("Shell_DiagnosticSubscription", resourceCulture);
            }
        }
        
        public static string Shell_DiagnosticTrace {
            get {
                return ResourceManager.GetString("Shell_DiagnosticTrace", resourceCulture);
            }
        }
        
        public static string Shell_Different_market_de2282f {
            get {
                return ResourceManager.GetString("Shell_Different_market_de2282f", resourceCulture);
            }
        }
        
        public static string Shell_DimGray_996366c {
            get {
                return ResourceManager.GetString("Shell_DimGray_996366c", resourceCulture);
            }
        }
        
        public static string Shell_disabled_07596f1 {
            get {
                return ResourceManager.GetString("Shell_disabled_07596f1", resourceCulture);
            }
        }
        
        public static string Shell_Disabled_f4f4473 {
            get {
                return ResourceManager.GetString("Shell_Disabled_f4f4473", resourceCulture);
            }
        }
        
        public static string Shell_Disconnect_ed28e06 {
            get {
                return ResourceManager.GetString("Shell_Disconnect_ed28e06", resourceCulture);
            }
        }
        
        public static string Shell_Disconnected_771e05f {
            get {
                return ResourceManager.GetString("Shell_Disconnected_771e05f", resourceCulture);
            }
        }
        
        public static string Shell_Disconnecting_TWS_and_completing_local_market_re_59a65cf {
            get {
                return ResourceManager.GetString("Shell_Disconnecting_TWS_and_completing_local_market_re_59a65cf", resourceCulture);
            }
        }
        
        public static string Shell_Display_layout_e55215b {
            get {
                return ResourceManager.GetString("Shell_Display_layout_e55215b", resourceCulture);
            }
        }
        
        public static string Shell_Display_time_zone_d58a510 {
            get {
                return ResourceManager.GetString("Shell_Display_time_zone_d58a510", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileActivate {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileActivate", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileActive {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileActive", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileAuto {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileAuto", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileCopyName {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileCopyName", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileDuplicate {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileDuplicate", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileEdit {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileEdit", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileFallback {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileFallback", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileIcon {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileIcon", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileName {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileName", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileNameRequired {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileNameRequired", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileNew {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileNew", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileNext {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileNext", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileSave {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileSave", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileSchedule {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileSchedule", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileScheduleHint {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileScheduleHint", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileSelector {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileSelector", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfilesHint {
            get {
                return ResourceManager.GetString("Shell_DisplayProfilesHint", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfilesList {
            get {
                return ResourceManager.GetString("Shell_DisplayProfilesList", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfilesTitle {
            get {
                return ResourceManager.GetString("Shell_DisplayProfilesTitle", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileTimeRequired {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileTimeRequired", resourceCulture);
            }
        }
        
        public static string Shell_DisplayProfileTimeTaken {
            get {
                return ResourceManager.GetString("Shell_DisplayProfileTimeTaken", resourceCulture);
            }
        }
        
        public static string Shell_Dow_Jones_Market_ee89991 {
            get {
                return ResourceManager.GetString("Shell_Dow_Jones_Market_ee89991", resourceCulture);
            }
        }
        
        public static string Shell_Downloading_required_update_0_0faab71 {
            get {
                return ResourceManager.GetString("Shell_Downloading_required_update_0_0faab71", resourceCulture);
            }
        }
        
        public static string Shell_Downloading_required_update_0_1_ff8897b {
            get {
                return ResourceManager.GetString("Shell_Downloading_required_update_0_1_ff8897b", resourceCulture);
            }
        }
        
        public static string Shell_Downloading_the_verified_update_082ba9f {
            get {
                return ResourceManager.GetString("Shell_Downloading_the_verified_update_082ba9f", resourceCulture);
            }
        }
        
        public static string Shell_Drawer_3bc984e {
            get {
                return ResourceManager.GetString("Shell_Drawer_3bc984e", resourceCulture);
            }
        }
        
        public static string Shell_Due_within_catch_up_window_700bdc4 {
            get {
                return ResourceManager.GetString("Shell_Due_within_catch_up_window_700bdc4", resourceCulture);
            }
        }
        
        public static string Shell_Duplicate_972d573 {
            get {
                return ResourceManager.GetString("Shell_Duplicate_972d573", resourceCulture);
            }
        }
        
        public static string Shell_Duration_1370004 {
            get {
                return ResourceManager.GetString("Shell_Duration_1370004", resourceCulture);
            }
        }
        
        public static string Shell_Each_3633746 {
            get {
                return ResourceManager.GetString("Shell_Each_3633746", resourceCulture);
            }
        }
        
        public static string Shell_Earlier_80765fa {
            get {
                return ResourceManager.GetString("Shell_Earlier_80765fa", resourceCulture);
            }
        }
        
        public static string Shell_Edit_0_523b184 {
            get {
                return ResourceManager.GetString("Shell_Edit_0_523b184", resourceCulture);
            }
        }
        
        public static string Shell_Edit_5301648 {
            get {
                return ResourceManager.GetString("Shell_Edit_5301648", resourceCulture);
            }
        }
        
        public static string Shell_Empty_file_2ff144e {
            get {
                return ResourceManager.GetString("Shell_Empty_file_2ff144e", resourceCulture);
            }
        }
        
        public static string Shell_Enabled {
            get {
                return ResourceManager.GetString("Shell_Enabled", resourceCulture);
            }
        }
        
        public static string Shell_Enabled_0_Fresh_1_Halt_allowed_2_Occupied_3_69554bb {
            get {
                return ResourceManager.GetString("Shell_Enabled_0_Fresh_1_Halt_allowed_2_Occupied_3_69554bb", resourceCulture);
            }
        }
        
        public static string Shell_Enabled_0_fresh_1_halt_allowed_2_occupied_3_caeb870 {
            get {
                return ResourceManager.GetString("Shell_Enabled_0_fresh_1_halt_allowed_2_occupied_3_caeb870", resourceCulture);
            }
        }
        
        public static string Shell_Enabled_df174a3 {
            get {
                return ResourceManager.GetString("Shell_Enabled_df174a3", resourceCulture);
            }
        }
        
        public static string Shell_enabled_within_the_paper_mandate_51cb841 {
            get {
                return ResourceManager.GetString("Shell_enabled_within_the_paper_mandate_51cb841", resourceCulture);
            }
        }
        
        public static string Shell_Enter_a_symbol_name_or_ISIN_fragment_to_search_1717e4d {
            get {
                return ResourceManager.GetString("Shell_Enter_a_symbol_name_or_ISIN_fragment_to_search_1717e4d", resourceCulture);
            }
        }
        
        public static string Shell_Enter_a_symbol_or_company_name_c013765 {
            get {
                return ResourceManager.GetString("Shell_Enter_a_symbol_or_company_name_c013765", resourceCulture);
            }
        }
        
        public static string Shell_Enter_a_value_for_0_cc69932 {
            get {
                return ResourceManager.GetString("Shell_Enter_a_value_for_0_cc69932", resourceCulture);
            }
        }
        
        public static string Shell_Enter_a_whole_number_for_0_fbe9c11 {
            get {
                return ResourceManager.GetString("Shell_Enter_a_whole_number_for_0_fbe9c11", resourceCulture);
            }
        }
        
        public static string Shell_Enter_code_0_in_your_browser_to_activate_IB_Desk_9d60a88 {
            get {
                return ResourceManager.GetString("Shell_Enter_code_0_in_your_browser_to_activate_IB_Desk_9d60a88", resourceCulture);
            }
        }
    }
}
