/*
 * Exposes a block of interface text as static read-only properties on the partial Strings class,
 * all with keys beginning "Shell_". Each getter looks its text up on every read through the shared
 * ResourceManager, passing the shared resourceCulture value, and returns whatever that lookup
 * gives. Nothing is stored here, so a change to resourceCulture shows up on the next read of any
 * property. A string a caller has already read and kept stays in the language it was read in. Keys
 * run in order while ignoring letter case, with digits and underscores sorting ahead of letters.
 */
namespace DorneRa.Desktop.Localization {
    #pragma warning disable 1591
    
    public partial class Strings {
        
        /// <summary>
        /// The key passed to GetString is the property's own name, spelled character for character,
        /// and it is a plain string literal. Renaming the property without renaming the resource
        /// entry, or the other way round, still compiles but breaks the pairing.
        /// </summary>
        public static string Shell_Port_must_be_a_positive_number_2d5f55b {
            get {
                // The culture is passed explicitly as resourceCulture, so the text follows that
                // shared value and not whatever culture the calling code happens to run under.
                // Because nothing here stores the value, two reads separated by a change to
                // resourceCulture can return different languages.
                return ResourceManager.GetString("Shell_Port_must_be_a_positive_number_2d5f55b", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// This key follows Shell_Port_must_be_a_positive_number_2d5f55b because, after "Port", the
        /// underscore in that key sorts ahead of the "f" in "Portfolio".
        /// </summary>
        public static string Shell_Portfolio_before_after_0_slots_1_2_stop_risk_3_4_5581202 {
            get {
                return ResourceManager.GetString("Shell_Portfolio_before_after_0_slots_1_2_stop_risk_3_4_5581202", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The key's readable part breaks off mid-word ("inte") before its suffix. As with the
        /// other long keys in this class, the full wording exists only in the resource entry and
        /// cannot be read from the name.
        /// </summary>
        public static string Shell_Positive_5_second_bars_0_mean_volume_1_mean_inte_72624ad {
            get {
                return ResourceManager.GetString("Shell_Positive_5_second_bars_0_mean_volume_1_mean_inte_72624ad", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Pre_market_0da4be1 sorts ahead of every Shell_Precision key, since the underscore
        /// after "Pre" comes before the letter "c".
        /// </summary>
        public static string Shell_Pre_market_0da4be1 {
            get {
                return ResourceManager.GetString("Shell_Pre_market_0da4be1", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// A digit right after "Precision_" places this key first in the Precision run, ahead of
        /// the state keys that begin with letters. It is a separate entry from all of them.
        /// </summary>
        public static string Shell_Precision_4ba1f19 {
            get {
                return ResourceManager.GetString("Shell_Precision_4ba1f19", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The state keys that follow come as pairs: a short key for each of Offline, Pending,
        /// Refused and Waiting, plus the same key with "Description" appended. Each member of a
        /// pair is a separate lookup with its own resource entry.
        /// </summary>
        public static string Shell_Precision_ActiveDescription {
            get {
                return ResourceManager.GetString("Shell_Precision_ActiveDescription", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// This key and the other Precision state keys carry no trailing character group, unlike
        /// most keys in this class. The property name is therefore the whole key with nothing to
        /// strip.
        /// </summary>
        public static string Shell_Precision_Offline {
            get {
                return ResourceManager.GetString("Shell_Precision_Offline", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// A key that extends another with more letters sorts directly after it, which is why each
        /// Description key sits right below its short form.
        /// </summary>
        public static string Shell_Precision_OfflineDescription {
            get {
                return ResourceManager.GetString("Shell_Precision_OfflineDescription", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Pending falls between Offline and Refused purely through alphabetical order. The
        /// position says nothing about how one state leads to another.
        /// </summary>
        public static string Shell_Precision_Pending {
            get {
                return ResourceManager.GetString("Shell_Precision_Pending", resourceCulture);
            }
        }
        
        
        public static string Shell_Precision_PendingDescription {
            get {
                return ResourceManager.GetString("Shell_Precision_PendingDescription", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Precision_Refused and Shell_Precision_RefusedDescription are read independently,
        /// so a caller showing both makes two lookups against the same resourceCulture.
        /// </summary>
        public static string Shell_Precision_Refused {
            get {
                return ResourceManager.GetString("Shell_Precision_Refused", resourceCulture);
            }
        }
        
        
        public static string Shell_Precision_RefusedDescription {
            get {
                return ResourceManager.GetString("Shell_Precision_RefusedDescription", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Two keys share the prefix Shell_Precision_unavailable_0_. This shorter one comes first
        /// because, at the character where they part, "c" sorts before "I" when case is ignored.
        /// </summary>
        public static string Shell_Precision_unavailable_0_ccf28c7 {
            get {
                return ResourceManager.GetString("Shell_Precision_unavailable_0_ccf28c7", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The readable part ends at "reconstructi" before the suffix, so the name alone does not
        /// give the full text.
        /// </summary>
        public static string Shell_Precision_unavailable_0_IB_filtered_reconstructi_df5a183 {
            get {
                return ResourceManager.GetString("Shell_Precision_unavailable_0_IB_filtered_reconstructi_df5a183", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Waiting pair sorts after the "unavailable" keys, since "w" follows "u". It closes
        /// the Precision run.
        /// </summary>
        public static string Shell_Precision_Waiting {
            get {
                return ResourceManager.GetString("Shell_Precision_Waiting", resourceCulture);
            }
        }
        
        
        public static string Shell_Precision_WaitingDescription {
            get {
                return ResourceManager.GetString("Shell_Precision_WaitingDescription", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Preferences_9dfd349 precedes
        /// Shell_Preferences_apply_immediately_and_save_automatic_ae60e16 because "9" sorts before
        /// "a". The two keys are separate entries despite the shared opening.
        /// </summary>
        public static string Shell_Preferences_9dfd349 {
            get {
                return ResourceManager.GetString("Shell_Preferences_9dfd349", resourceCulture);
            }
        }
        
        
        public static string Shell_Preferences_apply_immediately_and_save_automatic_ae60e16 {
            get {
                return ResourceManager.GetString("Shell_Preferences_apply_immediately_and_save_automatic_ae60e16", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// "Preparing" sorts after "Preferences" because "p" follows "f" at the fourth letter.
        /// </summary>
        public static string Shell_Preparing_to_restart_7d4413f {
            get {
                return ResourceManager.GetString("Shell_Preparing_to_restart_7d4413f", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Preset_0_6d0c1d8 and Shell_Preset_unavailable_0_0d4bf1d both contain "_0_", but at
        /// different positions. Only the exact key string decides which entry is read.
        /// </summary>
        public static string Shell_Preset_0_6d0c1d8 {
            get {
                return ResourceManager.GetString("Shell_Preset_0_6d0c1d8", resourceCulture);
            }
        }
        
        
        public static string Shell_Preset_unavailable_0_0d4bf1d {
            get {
                return ResourceManager.GetString("Shell_Preset_unavailable_0_0d4bf1d", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Prev_close_0_1_f443630 comes before Shell_Preview_only_2579fc4, as the underscore
        /// after "Prev" sorts ahead of "i".
        /// </summary>
        public static string Shell_Prev_close_0_1_f443630 {
            get {
                return ResourceManager.GetString("Shell_Prev_close_0_1_f443630", resourceCulture);
            }
        }
        
        
        public static string Shell_Preview_only_2579fc4 {
            get {
                return ResourceManager.GetString("Shell_Preview_only_2579fc4", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Price_3e8248e, Shell_Price_move_5fc2d86 and Shell_price_sound_updated_2dd13e2 are
        /// grouped because case is ignored when ordering, even though the third begins with a
        /// lowercase "p".
        /// </summary>
        public static string Shell_Price_3e8248e {
            get {
                return ResourceManager.GetString("Shell_Price_3e8248e", resourceCulture);
            }
        }
        
        
        public static string Shell_Price_move_5fc2d86 {
            get {
                return ResourceManager.GetString("Shell_Price_move_5fc2d86", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// This key begins "Shell_price" in lowercase. The lookup uses that exact spelling, so a
        /// resource entry spelled with an uppercase "P" would be a different key as far as this
        /// string literal is concerned.
        /// </summary>
        public static string Shell_price_sound_updated_2dd13e2 {
            get {
                return ResourceManager.GetString("Shell_price_sound_updated_2dd13e2", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The PriceDisplay keys come after every Price_ key because the underscore sorts ahead of
        /// "D". None of these five keys carries a trailing character group.
        /// </summary>
        public static string Shell_PriceDisplayDecimals {
            get {
                return ResourceManager.GetString("Shell_PriceDisplayDecimals", resourceCulture);
            }
        }
        
        
        public static string Shell_PriceDisplayExample {
            get {
                return ResourceManager.GetString("Shell_PriceDisplayExample", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_PriceDisplayManualDecimals precedes Shell_PriceDisplayModeManual, since "a" sorts
        /// before "o" right after the shared "M".
        /// </summary>
        public static string Shell_PriceDisplayManualDecimals {
            get {
                return ResourceManager.GetString("Shell_PriceDisplayManualDecimals", resourceCulture);
            }
        }
        
        
        public static string Shell_PriceDisplayModeManual {
            get {
                return ResourceManager.GetString("Shell_PriceDisplayModeManual", resourceCulture);
            }
        }
        
        
        public static string Shell_PriceDisplaySaved {
            get {
                return ResourceManager.GetString("Shell_PriceDisplaySaved", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Process_CPU_8cee462 sits between the Price and Product keys because "Proc" falls
        /// between "Pric" and "Prod".
        /// </summary>
        public static string Shell_Process_CPU_8cee462 {
            get {
                return ResourceManager.GetString("Shell_Process_CPU_8cee462", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The ten Shell_Product_ keys that start here share their readable part and differ only in
        /// their trailing characters, which also fix their order. Each getter is tied to one entry
        /// by that exact suffix, so swapping two suffixes would silently swap the texts.
        /// </summary>
        public static string Shell_Product_0c1dcf6d8d {
            get {
                return ResourceManager.GetString("Shell_Product_0c1dcf6d8d", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_1b38b5bece {
            get {
                return ResourceManager.GetString("Shell_Product_1b38b5bece", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_23fcf1c813 {
            get {
                return ResourceManager.GetString("Shell_Product_23fcf1c813", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_28a99f29e8 {
            get {
                return ResourceManager.GetString("Shell_Product_28a99f29e8", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_339fbaac6c {
            get {
                return ResourceManager.GetString("Shell_Product_339fbaac6c", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_70131231b5 {
            get {
                return ResourceManager.GetString("Shell_Product_70131231b5", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_7ecae8ff2a {
            get {
                return ResourceManager.GetString("Shell_Product_7ecae8ff2a", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_d7ecfa186c {
            get {
                return ResourceManager.GetString("Shell_Product_d7ecfa186c", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_f8b34b1dc4 {
            get {
                return ResourceManager.GetString("Shell_Product_f8b34b1dc4", resourceCulture);
            }
        }
        
        
        public static string Shell_Product_ff2e1fc5bb {
            get {
                return ResourceManager.GetString("Shell_Product_ff2e1fc5bb", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_ProductClose and Shell_ProductDescription follow the ten suffixed keys, because
        /// the underscore after "Product" sorts ahead of "C" and "D".
        /// </summary>
        public static string Shell_ProductClose {
            get {
                return ResourceManager.GetString("Shell_ProductClose", resourceCulture);
            }
        }
        
        
        public static string Shell_ProductDescription {
            get {
                return ResourceManager.GetString("Shell_ProductDescription", resourceCulture);
            }
        }
        
        
        public static string Shell_Proposal_passed_recorded_checks_f7a953b {
            get {
                return ResourceManager.GetString("Shell_Proposal_passed_recorded_checks_f7a953b", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// This key and Shell_Proposal_rejected_by_recorded_checks_b729fc0 share
        /// "Proposal_rejected_". This one comes first because its suffix starts with "a", while the
        /// other continues with "b" from "by".
        /// </summary>
        public static string Shell_Proposal_rejected_a2f3904 {
            get {
                return ResourceManager.GetString("Shell_Proposal_rejected_a2f3904", resourceCulture);
            }
        }
        
        
        public static string Shell_Proposal_rejected_by_recorded_checks_b729fc0 {
            get {
                return ResourceManager.GetString("Shell_Proposal_rejected_by_recorded_checks_b729fc0", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// "Proposed" follows every "Proposal" key, comparing the "e" here with the "a" there.
        /// </summary>
        public static string Shell_Proposed_admission_stop_risk_0_gross_1_43d5aa0 {
            get {
                return ResourceManager.GetString("Shell_Proposed_admission_stop_risk_0_gross_1_43d5aa0", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_pts_963a110 is lowercase after the prefix. Ignoring case, "pt" sorts after "pr",
        /// so it closes the P run.
        /// </summary>
        public static string Shell_pts_963a110 {
            get {
                return ResourceManager.GetString("Shell_pts_963a110", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Q_delayed_0_f06d6d8 and Shell_Q_issues_0_91aa482 come before the Quantity keys,
        /// since the underscore after "Q" sorts ahead of "u".
        /// </summary>
        public static string Shell_Q_delayed_0_f06d6d8 {
            get {
                return ResourceManager.GetString("Shell_Q_delayed_0_f06d6d8", resourceCulture);
            }
        }
        
        
        public static string Shell_Q_issues_0_91aa482 {
            get {
                return ResourceManager.GetString("Shell_Q_issues_0_91aa482", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The three Quantity keys follow the same three-key shape as the Price keys above: a bare
        /// word, a "move" key and a lowercase "sound_updated" key.
        /// </summary>
        public static string Shell_Quantity_44f6af6 {
            get {
                return ResourceManager.GetString("Shell_Quantity_44f6af6", resourceCulture);
            }
        }
        
        
        public static string Shell_Quantity_move_232f998 {
            get {
                return ResourceManager.GetString("Shell_Quantity_move_232f998", resourceCulture);
            }
        }
        
        
        public static string Shell_quantity_sound_updated_494a5e8 {
            get {
                return ResourceManager.GetString("Shell_quantity_sound_updated_494a5e8", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Quit_1a2285d falls between the Quantity and Quote keys, since "i" sorts between
        /// "a" and "o" after "Qu".
        /// </summary>
        public static string Shell_Quit_1a2285d {
            get {
                return ResourceManager.GetString("Shell_Quit_1a2285d", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Quote_0_326fb17 and Shell_Quote_309028a both have a digit right after "Quote_".
        /// Comparing "0" with "3" puts this one first, and the two remain unrelated entries.
        /// </summary>
        public static string Shell_Quote_0_326fb17 {
            get {
                return ResourceManager.GetString("Shell_Quote_0_326fb17", resourceCulture);
            }
        }
        
        
        public static string Shell_Quote_309028a {
            get {
                return ResourceManager.GetString("Shell_Quote_309028a", resourceCulture);
            }
        }
        
        
        public static string Shell_Quote_flash_b4994ad {
            get {
                return ResourceManager.GetString("Shell_Quote_flash_b4994ad", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The four Shell_Quote_is_ keys differ only in the words between "is" and "usable". They
        /// are ordered delayed_and, delayed_frozen, frozen, then usable.
        /// </summary>
        public static string Shell_Quote_is_delayed_and_usable_97b6d1d {
            get {
                return ResourceManager.GetString("Shell_Quote_is_delayed_and_usable_97b6d1d", resourceCulture);
            }
        }
        
        
        public static string Shell_Quote_is_delayed_frozen_and_usable_0c2e3e8 {
            get {
                return ResourceManager.GetString("Shell_Quote_is_delayed_frozen_and_usable_0c2e3e8", resourceCulture);
            }
        }
        
        
        public static string Shell_Quote_is_frozen_and_usable_d69af7d {
            get {
                return ResourceManager.GetString("Shell_Quote_is_frozen_and_usable_d69af7d", resourceCulture);
            }
        }
        
        
        public static string Shell_Quote_is_usable_ae946b2 {
            get {
                return ResourceManager.GetString("Shell_Quote_is_usable_ae946b2", resourceCulture);
            }
        }
        
        
        public static string Shell_Quote_sounds_22314a1 {
            get {
                return ResourceManager.GetString("Shell_Quote_sounds_22314a1", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// "unavailable" is the last Quote_ key before the QuoteBidAsk keys, because any letter
        /// after the underscore still sorts ahead of a key with no underscore at that position.
        /// </summary>
        public static string Shell_Quote_unavailable_or_stale_e782365 {
            get {
                return ResourceManager.GetString("Shell_Quote_unavailable_or_stale_e782365", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The three highlight keys carry no trailing suffix. The two BidAsk keys differ only in
        /// "Price" versus "Size", which fixes their order.
        /// </summary>
        public static string Shell_QuoteBidAskPriceHighlightEnabled {
            get {
                return ResourceManager.GetString("Shell_QuoteBidAskPriceHighlightEnabled", resourceCulture);
            }
        }
        
        
        public static string Shell_QuoteBidAskSizeHighlightEnabled {
            get {
                return ResourceManager.GetString("Shell_QuoteBidAskSizeHighlightEnabled", resourceCulture);
            }
        }
        
        
        public static string Shell_QuoteLastPriceHighlightEnabled {
            get {
                return ResourceManager.GetString("Shell_QuoteLastPriceHighlightEnabled", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Quotes keys follow QuoteLastPriceHighlightEnabled because "s" sorts after "L" when
        /// case is ignored.
        /// </summary>
        public static string Shell_Quotes_75efe5b {
            get {
                return ResourceManager.GetString("Shell_Quotes_75efe5b", resourceCulture);
            }
        }
        
        
        public static string Shell_Quotes_update_live_Adding_an_instrument_here_doe_6e9e151 {
            get {
                return ResourceManager.GetString("Shell_Quotes_update_live_Adding_an_instrument_here_doe_6e9e151", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Read keys run Read_local, Read_only_runtime, then ReadOnly. Shell_ReadOnly is a
        /// distinct key from the Read_only key above it, and the underscore places the latter
        /// first.
        /// </summary>
        public static string Shell_Read_local_archive_again_1f7e8e0 {
            get {
                return ResourceManager.GetString("Shell_Read_local_archive_again_1f7e8e0", resourceCulture);
            }
        }
        
        
        public static string Shell_Read_only_runtime_snapshot_refreshed_every_secon_fe70ec5 {
            get {
                return ResourceManager.GetString("Shell_Read_only_runtime_snapshot_refreshed_every_secon_fe70ec5", resourceCulture);
            }
        }
        
        
        public static string Shell_ReadOnly {
            get {
                return ResourceManager.GetString("Shell_ReadOnly", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Real_time_2180d08 precedes both Real_trading keys because "i" comes before "r"
        /// after "Real_t".
        /// </summary>
        public static string Shell_Real_time_2180d08 {
            get {
                return ResourceManager.GetString("Shell_Real_time_2180d08", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The two Real_trading keys share "Real_trading_" and part at "e" versus "i". Each one
        /// still makes its own lookup.
        /// </summary>
        public static string Shell_Real_trading_enabled_for_this_connection_6663ee8 {
            get {
                return ResourceManager.GetString("Shell_Real_trading_enabled_for_this_connection_6663ee8", resourceCulture);
            }
        }
        
        
        public static string Shell_Real_trading_is_off_Enable_it_to_check_TWS_API_a_97ff871 {
            get {
                return ResourceManager.GetString("Shell_Real_trading_is_off_Enable_it_to_check_TWS_API_a_97ff871", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The digits inside this key are part of its spelling only; the getter reads nothing from
        /// them.
        /// </summary>
        public static string Shell_Recent_history_0_loaded_up_to_200_1_pending_7142084 {
            get {
                return ResourceManager.GetString("Shell_Recent_history_0_loaded_up_to_200_1_pending_7142084", resourceCulture);
            }
        }
        
        
        public static string Shell_Recent_live_events_and_diagnostics_clear_view_ke_5799a63 {
            get {
                return ResourceManager.GetString("Shell_Recent_live_events_and_diagnostics_clear_view_ke_5799a63", resourceCulture);
            }
        }
        
        
        public static string Shell_Recent_workspace_diagnostics_display_times_follo_22edac6 {
            get {
                return ResourceManager.GetString("Shell_Recent_workspace_diagnostics_display_times_follo_22edac6", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Reconnected_43e3de6 sorts ahead of Shell_Reconnecting_0_4ea9193 because the two
        /// part at "e" versus "i".
        /// </summary>
        public static string Shell_Reconnected_43e3de6 {
            get {
                return ResourceManager.GetString("Shell_Reconnected_43e3de6", resourceCulture);
            }
        }
        
        
        public static string Shell_Reconnecting_0_4ea9193 {
            get {
                return ResourceManager.GetString("Shell_Reconnecting_0_4ea9193", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The two Record_diagnostic_copy_to keys differ only in their last word, "daily_SQLite"
        /// versus "file". Both sort ahead of the performance key that follows.
        /// </summary>
        public static string Shell_Record_diagnostic_copy_to_daily_SQLite_0f339c9 {
            get {
                return ResourceManager.GetString("Shell_Record_diagnostic_copy_to_daily_SQLite_0f339c9", resourceCulture);
            }
        }
        
        
        public static string Shell_Record_diagnostic_copy_to_file_1acc5fb {
            get {
                return ResourceManager.GetString("Shell_Record_diagnostic_copy_to_file_1acc5fb", resourceCulture);
            }
        }
        
        
        public static string Shell_Record_performance_runtime_trace_e4d55d3 {
            get {
                return ResourceManager.GetString("Shell_Record_performance_runtime_trace_e4d55d3", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The four Recorded_ keys come after every Record_ key, since "d" follows the underscore.
        /// Among them, the key with a digit right after "Recorded_" comes first.
        /// </summary>
        public static string Shell_Recorded_0_event_1_6505c16 {
            get {
                return ResourceManager.GetString("Shell_Recorded_0_event_1_6505c16", resourceCulture);
            }
        }
        
        
        public static string Shell_Recorded_daily_sessions_absent_dates_are_not_fil_8915ba1 {
            get {
                return ResourceManager.GetString("Shell_Recorded_daily_sessions_absent_dates_are_not_fil_8915ba1", resourceCulture);
            }
        }
        
        
        public static string Shell_Recorded_order_notional_0_stop_risk_fees_1_accou_24c5255 {
            get {
                return ResourceManager.GetString("Shell_Recorded_order_notional_0_stop_risk_fees_1_accou_24c5255", resourceCulture);
            }
        }
        
        
        public static string Shell_Recorded_signal_reason_0_80ec2f2 {
            get {
                return ResourceManager.GetString("Shell_Recorded_signal_reason_0_80ec2f2", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Recording_is_paused... and Shell_Records_e51c552 follow the Recorded keys by their
        /// next letter: "d", then "i", then "s".
        /// </summary>
        public static string Shell_Recording_is_paused_Resolve_it_before_enabling_t_51d561e {
            get {
                return ResourceManager.GetString("Shell_Recording_is_paused_Resolve_it_before_enabling_t_51d561e", resourceCulture);
            }
        }
        
        
        public static string Shell_Records_e51c552 {
            get {
                return ResourceManager.GetString("Shell_Records_e51c552", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Recover keys run Recover_full, RecoverChartBars, Recovering, then Recovery. Only
        /// RecoverChartBars has no trailing suffix.
        /// </summary>
        public static string Shell_Recover_full_session_4366772 {
            get {
                return ResourceManager.GetString("Shell_Recover_full_session_4366772", resourceCulture);
            }
        }
        
        
        public static string Shell_RecoverChartBars {
            get {
                return ResourceManager.GetString("Shell_RecoverChartBars", resourceCulture);
            }
        }
        
        
        public static string Shell_Recovering_the_full_session_ecf6e07 {
            get {
                return ResourceManager.GetString("Shell_Recovering_the_full_session_ecf6e07", resourceCulture);
            }
        }
        
        
        public static string Shell_Recovery_paused_received_pages_retained_run_agai_d8823e9 {
            get {
                return ResourceManager.GetString("Shell_Recovery_paused_received_pages_retained_run_agai_d8823e9", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_redirected_update_metadata_a82f6c4 is lowercase and sorts after Recovery because
        /// "red" follows "rec".
        /// </summary>
        public static string Shell_redirected_update_metadata_a82f6c4 {
            get {
                return ResourceManager.GetString("Shell_redirected_update_metadata_a82f6c4", resourceCulture);
            }
        }
        
        
        public static string Shell_Refresh_daily_history_19d1ec5 {
            get {
                return ResourceManager.GetString("Shell_Refresh_daily_history_19d1ec5", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_release_manifest_62a604c is also lowercase; it sorts after Refresh because "l"
        /// follows "f".
        /// </summary>
        public static string Shell_release_manifest_62a604c {
            get {
                return ResourceManager.GetString("Shell_release_manifest_62a604c", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Reload_current_discard_draft_ae9e30d and Shell_Reload_is_unavailable_b0ed2c0 share
        /// "Reload_" and part at "c" versus "i".
        /// </summary>
        public static string Shell_Reload_current_discard_draft_ae9e30d {
            get {
                return ResourceManager.GetString("Shell_Reload_current_discard_draft_ae9e30d", resourceCulture);
            }
        }
        
        
        public static string Shell_Reload_is_unavailable_b0ed2c0 {
            get {
                return ResourceManager.GetString("Shell_Reload_is_unavailable_b0ed2c0", resourceCulture);
            }
        }
        
        
        public static string Shell_Remove_e963907 {
            get {
                return ResourceManager.GetString("Shell_Remove_e963907", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// This key comes after Shell_Remove_e963907 even though its "F" is uppercase, because
        /// ignoring case "e" precedes "f".
        /// </summary>
        public static string Shell_Remove_From_Workspace_d52fe8d {
            get {
                return ResourceManager.GetString("Shell_Remove_From_Workspace_d52fe8d", resourceCulture);
            }
        }
        
        
        public static string Shell_Reopen_saved_windows_on_startup_26c6953 {
            get {
                return ResourceManager.GetString("Shell_Reopen_saved_windows_on_startup_26c6953", resourceCulture);
            }
        }
        
        
        public static string Shell_Replay_c0f85d6 {
            get {
                return ResourceManager.GetString("Shell_Replay_c0f85d6", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Reported_execution... precedes Shell_Reports_excluded... because "Reporte" sorts
        /// ahead of "Reports".
        /// </summary>
        public static string Shell_Reported_execution_0_publication_1_IB_Desk_recep_41bf3d0 {
            get {
                return ResourceManager.GetString("Shell_Reported_execution_0_publication_1_IB_Desk_recep_41bf3d0", resourceCulture);
            }
        }
        
        
        public static string Shell_Reports_excluded_from_quotes_or_whose_nature_rem_af4bddb {
            get {
                return ResourceManager.GetString("Shell_Reports_excluded_from_quotes_or_whose_nature_rem_af4bddb", resourceCulture);
            }
        }
        
        
        public static string Shell_Request_0_Error_code_1_d7e98d1 {
            get {
                return ResourceManager.GetString("Shell_Request_0_Error_code_1_d7e98d1", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Reset_Panel_Positions_05cbedd and Shell_Reset_Zoom_1d69dac sit after Request,
        /// since "s" follows "q".
        /// </summary>
        public static string Shell_Reset_Panel_Positions_05cbedd {
            get {
                return ResourceManager.GetString("Shell_Reset_Panel_Positions_05cbedd", resourceCulture);
            }
        }
        
        
        public static string Shell_Reset_Zoom_1d69dac {
            get {
                return ResourceManager.GetString("Shell_Reset_Zoom_1d69dac", resourceCulture);
            }
        }
        
        
        public static string Shell_Resolving_contract_4d18c96 {
            get {
                return ResourceManager.GetString("Shell_Resolving_contract_4d18c96", resourceCulture);
            }
        }
        
        
        public static string Shell_Restart_and_update_68d7430 {
            get {
                return ResourceManager.GetString("Shell_Restart_and_update_68d7430", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The two Restart_IB_Desk keys differ right after "Desk_". A digit starts this key's
        /// suffix and "to" starts the other, so this one sorts first.
        /// </summary>
        public static string Shell_Restart_IB_Desk_602b31a {
            get {
                return ResourceManager.GetString("Shell_Restart_IB_Desk_602b31a", resourceCulture);
            }
        }
        
        
        public static string Shell_Restart_IB_Desk_to_update_60ac940 {
            get {
                return ResourceManager.GetString("Shell_Restart_IB_Desk_to_update_60ac940", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Retry_0_b80c043 precedes Shell_Retry_9f5cd8a because "0" sorts before "9". They
        /// are unrelated entries.
        /// </summary>
        public static string Shell_Retry_0_b80c043 {
            get {
                return ResourceManager.GetString("Shell_Retry_0_b80c043", resourceCulture);
            }
        }
        
        
        public static string Shell_Retry_9f5cd8a {
            get {
                return ResourceManager.GetString("Shell_Retry_9f5cd8a", resourceCulture);
            }
        }
        
        
        public static string Shell_Review_required_c77ff1a {
            get {
                return ResourceManager.GetString("Shell_Review_required_c77ff1a", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// "Reviewed" follows "Review_required", since the underscore sorts ahead of "e".
        /// </summary>
        public static string Shell_Reviewed_window_positions_only_ad2fb89 {
            get {
                return ResourceManager.GetString("Shell_Reviewed_window_positions_only_ad2fb89", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Risk_valuation_was_incomplete_d6e9fed and
        /// Shell_Risk_valuation_was_unavailable_94a5c6d share their wording up to the final word,
        /// and each is read on its own.
        /// </summary>
        public static string Shell_Risk_valuation_was_incomplete_d6e9fed {
            get {
                return ResourceManager.GetString("Shell_Risk_valuation_was_incomplete_d6e9fed", resourceCulture);
            }
        }
        
        
        public static string Shell_Risk_valuation_was_unavailable_94a5c6d {
            get {
                return ResourceManager.GetString("Shell_Risk_valuation_was_unavailable_94a5c6d", resourceCulture);
            }
        }
        
        
        public static string Shell_Rounded_c5aa340 {
            get {
                return ResourceManager.GetString("Shell_Rounded_c5aa340", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Row_9bf7a8e and Shell_row_e8cdc05 differ in the case of their first letter and in
        /// their suffix. When case is ignored only the suffix orders them ("9" before "e"), and
        /// each getter passes its own exact casing.
        /// </summary>
        public static string Shell_Row_9bf7a8e {
            get {
                return ResourceManager.GetString("Shell_Row_9bf7a8e", resourceCulture);
            }
        }
        
        
        public static string Shell_row_e8cdc05 {
            get {
                return ResourceManager.GetString("Shell_row_e8cdc05", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The same case pairing repeats for row height: Shell_Row_height_0c1073d and
        /// Shell_row_height_f4bc2b7 are two entries with separate lookups.
        /// </summary>
        public static string Shell_Row_height_0c1073d {
            get {
                return ResourceManager.GetString("Shell_Row_height_0c1073d", resourceCulture);
            }
        }
        
        
        public static string Shell_row_height_f4bc2b7 {
            get {
                return ResourceManager.GetString("Shell_row_height_f4bc2b7", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Row_starts_at_1_7510dd0 follows the row_height keys, since "s" sorts after "h".
        /// </summary>
        public static string Shell_Row_starts_at_1_7510dd0 {
            get {
                return ResourceManager.GetString("Shell_Row_starts_at_1_7510dd0", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_RowNumber has no suffix and sits between Row_ and Rows because "N" falls after the
        /// underscore and before "s".
        /// </summary>
        public static string Shell_RowNumber {
            get {
                return ResourceManager.GetString("Shell_RowNumber", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Rows_52d0b35 and Shell_rows_6c30d26 form another case pair, ordered by the first
        /// digit of the suffix.
        /// </summary>
        public static string Shell_Rows_52d0b35 {
            get {
                return ResourceManager.GetString("Shell_Rows_52d0b35", resourceCulture);
            }
        }
        
        
        public static string Shell_rows_6c30d26 {
            get {
                return ResourceManager.GetString("Shell_rows_6c30d26", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Save_ keys run efc007a, window_preferences, workspace_now, then your_workspace.
        /// "window" precedes "workspace" at the second letter.
        /// </summary>
        public static string Shell_Save_efc007a {
            get {
                return ResourceManager.GetString("Shell_Save_efc007a", resourceCulture);
            }
        }
        
        
        public static string Shell_Save_window_preferences_3802f92 {
            get {
                return ResourceManager.GetString("Shell_Save_window_preferences_3802f92", resourceCulture);
            }
        }
        
        
        public static string Shell_Save_workspace_now_25ee02f {
            get {
                return ResourceManager.GetString("Shell_Save_workspace_now_25ee02f", resourceCulture);
            }
        }
        
        
        public static string Shell_Save_your_workspace_34dbc82 {
            get {
                return ResourceManager.GetString("Shell_Save_your_workspace_34dbc82", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Saved_ keys come after every Save_ key, because "d" follows the underscore.
        /// </summary>
        public static string Shell_Saved_Connection_a78ea03 {
            get {
                return ResourceManager.GetString("Shell_Saved_Connection_a78ea03", resourceCulture);
            }
        }
        
        
        public static string Shell_Saved_height_9f79238 {
            get {
                return ResourceManager.GetString("Shell_Saved_height_9f79238", resourceCulture);
            }
        }
        
        
        public static string Shell_Saved_windows_reopen_with_the_desk_their_positio_130c6c0 {
            get {
                return ResourceManager.GetString("Shell_Saved_windows_reopen_with_the_desk_their_positio_130c6c0", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The three Saving_ keys follow the Saved_ keys, with "i" sorting after "d" at the fifth
        /// letter.
        /// </summary>
        public static string Shell_Saving_audio_settings_4654f61 {
            get {
                return ResourceManager.GetString("Shell_Saving_audio_settings_4654f61", resourceCulture);
            }
        }
        
        
        public static string Shell_Saving_header_0a10555 {
            get {
                return ResourceManager.GetString("Shell_Saving_header_0a10555", resourceCulture);
            }
        }
        
        
        public static string Shell_Saving_your_windows_layout_and_preferences_71505ee {
            get {
                return ResourceManager.GetString("Shell_Saving_your_windows_layout_and_preferences_71505ee", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Search_ keys are ordered by their first word after the underscore, from the bare
        /// suffix key through "variables".
        /// </summary>
        public static string Shell_Search_bce0641 {
            get {
                return ResourceManager.GetString("Shell_Search_bce0641", resourceCulture);
            }
        }
        
        
        public static string Shell_Search_cancelled_384898e {
            get {
                return ResourceManager.GetString("Shell_Search_cancelled_384898e", resourceCulture);
            }
        }
        
        
        public static string Shell_Search_events_and_logs_adf41f4 {
            get {
                return ResourceManager.GetString("Shell_Search_events_and_logs_adf41f4", resourceCulture);
            }
        }
        
        
        public static string Shell_Search_failed_0_d359129 {
            get {
                return ResourceManager.GetString("Shell_Search_failed_0_d359129", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Search_Interactive_Brokers_f352281 and Shell_Searching_Interactive_Brokers_a00b852
        /// are separate entries. Every Search_ key sorts ahead of Searching because of the
        /// underscore.
        /// </summary>
        public static string Shell_Search_Interactive_Brokers_f352281 {
            get {
                return ResourceManager.GetString("Shell_Search_Interactive_Brokers_f352281", resourceCulture);
            }
        }
        
        
        public static string Shell_Search_logs_source_instrument_or_request_ba3643a {
            get {
                return ResourceManager.GetString("Shell_Search_logs_source_instrument_or_request_ba3643a", resourceCulture);
            }
        }
        
        
        public static string Shell_Search_the_broker_catalog_and_add_instruments_di_cd96714 {
            get {
                return ResourceManager.GetString("Shell_Search_the_broker_catalog_and_add_instruments_di_cd96714", resourceCulture);
            }
        }
        
        
        public static string Shell_Search_variables_28e4674 {
            get {
                return ResourceManager.GetString("Shell_Search_variables_28e4674", resourceCulture);
            }
        }
        
        
        public static string Shell_Searching_Interactive_Brokers_a00b852 {
            get {
                return ResourceManager.GetString("Shell_Searching_Interactive_Brokers_a00b852", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The three Secure keys are ordered as access_check, commercial_access_could..., then
        /// commercial_access_is..., comparing "a" with "c" and then "c" with "i".
        /// </summary>
        public static string Shell_Secure_access_check_66e8796 {
            get {
                return ResourceManager.GetString("Shell_Secure_access_check_66e8796", resourceCulture);
            }
        }
        
        
        public static string Shell_Secure_commercial_access_could_not_be_initialize_5945ea4 {
            get {
                return ResourceManager.GetString("Shell_Secure_commercial_access_could_not_be_initialize_5945ea4", resourceCulture);
            }
        }
        
        
        public static string Shell_Secure_commercial_access_is_unavailable_4d08843 {
            get {
                return ResourceManager.GetString("Shell_Secure_commercial_access_is_unavailable_4d08843", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Select_a_ keys run log, matching, panel, workspace. Shell_Select_an_event... follows
        /// them because the underscore after "a" sorts ahead of "n".
        /// </summary>
        public static string Shell_Select_a_log_to_read_its_full_details_e49c14f {
            get {
                return ResourceManager.GetString("Shell_Select_a_log_to_read_its_full_details_e49c14f", resourceCulture);
            }
        }
        
        
        public static string Shell_Select_a_matching_contract_0186e1d {
            get {
                return ResourceManager.GetString("Shell_Select_a_matching_contract_0186e1d", resourceCulture);
            }
        }
        
        
        public static string Shell_Select_a_panel_to_inspect_the_quote_surface_and__3bb489b {
            get {
                return ResourceManager.GetString("Shell_Select_a_panel_to_inspect_the_quote_surface_and__3bb489b", resourceCulture);
            }
        }
        
        
        public static string Shell_Select_a_workspace_instrument_85ebeea {
            get {
                return ResourceManager.GetString("Shell_Select_a_workspace_instrument_85ebeea", resourceCulture);
            }
        }
        
        
        public static string Shell_Select_an_event_to_read_its_captured_values_a189433 {
            get {
                return ResourceManager.GetString("Shell_Select_an_event_to_read_its_captured_values_a189433", resourceCulture);
            }
        }
        
        
        public static string Shell_Select_the_0_contract_b526a1f {
            get {
                return ResourceManager.GetString("Shell_Select_the_0_contract_b526a1f", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Selected_0_307821c and Shell_Selected_log_cd8abf5 come before
        /// Shell_Selection_d1f8e5e, since "Selecte" sorts ahead of "Selecti".
        /// </summary>
        public static string Shell_Selected_0_307821c {
            get {
                return ResourceManager.GetString("Shell_Selected_0_307821c", resourceCulture);
            }
        }
        
        
        public static string Shell_Selected_log_cd8abf5 {
            get {
                return ResourceManager.GetString("Shell_Selected_log_cd8abf5", resourceCulture);
            }
        }
        
        
        public static string Shell_Selection_d1f8e5e {
            get {
                return ResourceManager.GetString("Shell_Selection_d1f8e5e", resourceCulture);
            }
        }
        
        
        public static string Shell_Sender_17b874d {
            get {
                return ResourceManager.GetString("Shell_Sender_17b874d", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Sender_17b874d precedes this key because "n" comes before "p" after "Se".
        /// </summary>
        public static string Shell_Separate_alert_0_new_excluded_operation_s_meet_t_e087c5b {
            get {
                return ResourceManager.GetString("Shell_Separate_alert_0_new_excluded_operation_s_meet_t_e087c5b", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The Server keys are ordered as the bare key, then time, then version.
        /// </summary>
        public static string Shell_Server_cb0cb17 {
            get {
                return ResourceManager.GetString("Shell_Server_cb0cb17", resourceCulture);
            }
        }
        
        
        public static string Shell_Server_time_10802e8 {
            get {
                return ResourceManager.GetString("Shell_Server_time_10802e8", resourceCulture);
            }
        }
        
        
        public static string Shell_Server_version_2546318 {
            get {
                return ResourceManager.GetString("Shell_Server_version_2546318", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_Session_0_1_727eeeb and Shell_Session_f7f1997 are separate entries. The digit
        /// places this one ahead of the bars, bare-suffix and history keys.
        /// </summary>
        public static string Shell_Session_0_1_727eeeb {
            get {
                return ResourceManager.GetString("Shell_Session_0_1_727eeeb", resourceCulture);
            }
        }
        
        
        public static string Shell_Session_bars_waiting_for_IB_1dab1ed {
            get {
                return ResourceManager.GetString("Shell_Session_bars_waiting_for_IB_1dab1ed", resourceCulture);
            }
        }
        
        
        public static string Shell_Session_f7f1997 {
            get {
                return ResourceManager.GetString("Shell_Session_f7f1997", resourceCulture);
            }
        }
        
        
        public static string Shell_Session_history_waits_for_an_IB_connection_69a4bf2 {
            get {
                return ResourceManager.GetString("Shell_Session_history_waits_for_an_IB_connection_69a4bf2", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// The five SessionMarker keys carry no suffix and follow every Session_ key, because the
        /// underscore sorts ahead of "M". Among themselves they run Close, Evidence, Message, Open,
        /// Variation.
        /// </summary>
        public static string Shell_SessionMarkerClose {
            get {
                return ResourceManager.GetString("Shell_SessionMarkerClose", resourceCulture);
            }
        }
        
        
        public static string Shell_SessionMarkerEvidence {
            get {
                return ResourceManager.GetString("Shell_SessionMarkerEvidence", resourceCulture);
            }
        }
        
        
        public static string Shell_SessionMarkerMessage {
            get {
                return ResourceManager.GetString("Shell_SessionMarkerMessage", resourceCulture);
            }
        }
        
        
        public static string Shell_SessionMarkerOpen {
            get {
                return ResourceManager.GetString("Shell_SessionMarkerOpen", resourceCulture);
            }
        }
        
        
        /// <summary>
        /// Shell_SessionMarkerVariation ends this run of lookups. Like every getter here, it reads
        /// the current resourceCulture each time it is called rather than once.
        /// </summary>
        public static string Shell_SessionMarkerVariation {
            get {
                return ResourceManager.GetString("Shell_SessionMarkerVariation", resourceCulture);
            }
        }
    }
    #pragma warning restore 1591
}
