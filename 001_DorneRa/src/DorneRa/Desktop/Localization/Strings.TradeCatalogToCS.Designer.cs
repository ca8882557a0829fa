namespace DorneRa.Desktop.Localization {
    public partial class Strings {
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Park market order data.
        /// </summary>
        public static string Trade_Catalog_manual_us_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_manual_us_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à U.S. opportunity.
        /// </summary>
        public static string Trade_Catalog_manual_us_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_manual_us_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SmartStop native quantity of {0}.
        /// </summary>
        public static string Trade_Catalog_smartstop_Description {
            get {
                return ResourceManager.GetString("Trade_Catalog_smartstop_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SmartStop.
        /// </summary>
        public static string Trade_Catalog_smartstop_Name {
            get {
                return ResourceManager.GetString("Trade_Catalog_smartstop_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Gap remaining.
        /// </summary>
        public static string Trade_Cell_GapRemaining {
            get {
                return ResourceManager.GetString("Trade_Cell_GapRemaining", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Met.
        /// </summary>
        public static string Trade_Cell_Met {
            get {
                return ResourceManager.GetString("Trade_Cell_Met", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Not observed.
        /// </summary>
        public static string Trade_Cell_NotObserved {
            get {
                return ResourceManager.GetString("Trade_Cell_NotObserved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Change.
        /// </summary>
        public static string Trade_Change_c7fe86 {
            get {
                return ResourceManager.GetString("Trade_Change_c7fe86", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Check risk.
        /// </summary>
        public static string Trade_Check_risk_62d4cd {
            get {
                return ResourceManager.GetString("Trade_Check_risk_62d4cd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Active market.
        /// </summary>
        public static string Trade_Choice_Active_market {
            get {
                return ResourceManager.GetString("Trade_Choice_Active_market", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à All.
        /// </summary>
        public static string Trade_Choice_All {
            get {
                return ResourceManager.GetString("Trade_Choice_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à All currencies.
        /// </summary>
        public static string Trade_Choice_All_currencies {
            get {
                return ResourceManager.GetString("Trade_Choice_All_currencies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à All markets.
        /// </summary>
        public static string Trade_Choice_All_markets {
            get {
                return ResourceManager.GetString("Trade_Choice_All_markets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à All opening strategies.
        /// </summary>
        public static string Trade_Choice_All_opening_strategies {
            get {
                return ResourceManager.GetString("Trade_Choice_All_opening_strategies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à All stocks.
        /// </summary>
        public static string Trade_Choice_All_stocks {
            get {
                return ResourceManager.GetString("Trade_Choice_All_stocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Amendment risk.
        /// </summary>
        public static string Trade_Choice_Amendment_risk {
            get {
                return ResourceManager.GetString("Trade_Choice_Amendment_risk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Amendments.
        /// </summary>
        public static string Trade_Choice_Amendments {
            get {
                return ResourceManager.GetString("Trade_Choice_Amendments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Automatic (only if unique).
        /// </summary>
        public static string Trade_Choice_Automatic_only_if_unique {
            get {
                return ResourceManager.GetString("Trade_Choice_Automatic_only_if_unique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à AutoTrade first.
        /// </summary>
        public static string Trade_Choice_AutoTrade_first {
            get {
                return ResourceManager.GetString("Trade_Choice_AutoTrade_first", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Awaiting setup.
        /// </summary>
        public static string Trade_Choice_Awaiting_setup {
            get {
                return ResourceManager.GetString("Trade_Choice_Awaiting_setup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cancellations.
        /// </summary>
        public static string Trade_Choice_Cancellations {
            get {
                return ResourceManager.GetString("Trade_Choice_Cancellations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Change.
        /// </summary>
        public static string Trade_Choice_Change {
            get {
                return ResourceManager.GetString("Trade_Choice_Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à EUR stocks.
        /// </summary>
        public static string Trade_Choice_EUR_stocks {
            get {
                return ResourceManager.GetString("Trade_Choice_EUR_stocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Excluded.
        /// </summary>
        public static string Trade_Choice_Excluded {
            get {
                return ResourceManager.GetString("Trade_Choice_Excluded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à FTF AutoTrade account arbitration.
        /// </summary>
        public static string Trade_Choice_FTF_AutoTrade_account_arbitration {
            get {
                return ResourceManager.GetString("Trade_Choice_FTF_AutoTrade_account_arbitration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Future trend following.
        /// </summary>
        public static string Trade_Choice_Future_trend_following {
            get {
                return ResourceManager.GetString("Trade_Choice_Future_trend_following", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Future Trend Following first.
        /// </summary>
        public static string Trade_Choice_Future_Trend_Following_first {
            get {
                return ResourceManager.GetString("Trade_Choice_Future_Trend_Following_first", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Futures.
        /// </summary>
        public static string Trade_Choice_Futures {
            get {
                return ResourceManager.GetString("Trade_Choice_Futures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Journal.
        /// </summary>
        public static string Trade_Choice_Journal {
            get {
                return ResourceManager.GetString("Trade_Choice_Journal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Liquidations.
        /// </summary>
        public static string Trade_Choice_Liquidations {
            get {
                return ResourceManager.GetString("Trade_Choice_Liquidations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Long.
        /// </summary>
        public static string Trade_Choice_Long {
            get {
                return ResourceManager.GetString("Trade_Choice_Long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Native amount per position.
        /// </summary>
        public static string Trade_Choice_Native_amount_per_position {
            get {
                return ResourceManager.GetString("Trade_Choice_Native_amount_per_position", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à No daily benchmark.
        /// </summary>
        public static string Trade_Choice_No_daily_benchmark {
            get {
                return ResourceManager.GetString("Trade_Choice_No_daily_benchmark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Other.
        /// </summary>
        public static string Trade_Choice_Other {
            get {
                return ResourceManager.GetString("Trade_Choice_Other", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Preselected.
        /// </summary>
        public static string Trade_Choice_Preselected {
            get {
                return ResourceManager.GetString("Trade_Choice_Preselected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Price points.
        /// </summary>
        public static string Trade_Choice_Price_points {
            get {
                return ResourceManager.GetString("Trade_Choice_Price_points", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recorded intentions.
        /// </summary>
        public static string Trade_Choice_Recorded_intentions {
            get {
                return ResourceManager.GetString("Trade_Choice_Recorded_intentions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Relative strength.
        /// </summary>
        public static string Trade_Choice_Relative_strength {
            get {
                return ResourceManager.GetString("Trade_Choice_Relative_strength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Replacement protections.
        /// </summary>
        public static string Trade_Choice_Replacement_protections {
            get {
                return ResourceManager.GetString("Trade_Choice_Replacement_protections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Risk refusals.
        /// </summary>
        public static string Trade_Choice_Risk_refusals {
            get {
                return ResourceManager.GetString("Trade_Choice_Risk_refusals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Scheduled closes.
        /// </summary>
        public static string Trade_Choice_Scheduled_closes {
            get {
                return ResourceManager.GetString("Trade_Choice_Scheduled_closes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Short.
        /// </summary>
        public static string Trade_Choice_Short {
            get {
                return ResourceManager.GetString("Trade_Choice_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Signals.
        /// </summary>
        public static string Trade_Choice_Signals {
            get {
                return ResourceManager.GetString("Trade_Choice_Signals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spread.
        /// </summary>
        public static string Trade_Choice_Spread {
            get {
                return ResourceManager.GetString("Trade_Choice_Spread", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Strategy paper.
        /// </summary>
        public static string Trade_Choice_Strategy_paper {
            get {
                return ResourceManager.GetString("Trade_Choice_Strategy_paper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Symbol.
        /// </summary>
        public static string Trade_Choice_Symbol {
            get {
                return ResourceManager.GetString("Trade_Choice_Symbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à USD stocks.
        /// </summary>
        public static string Trade_Choice_USD_stocks {
            get {
                return ResourceManager.GetString("Trade_Choice_USD_stocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Volume / min.
        /// </summary>
        public static string Trade_Choice_Volume_min {
            get {
                return ResourceManager.GetString("Trade_Choice_Volume_min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Select a period and document its external flows or mark it not applicable before reading portfolio-excluded percentages, exposure and strength charts..
        /// </summary>
        public static string Trade_Choose_a_period_and_document_its_external_flows_or_6590d3 {
            get {
                return ResourceManager.GetString("Trade_Choose_a_period_and_document_its_external_flows_or_6590d3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose an IB account.
        /// </summary>
        public static string Trade_Choose_an_IB_account_3292aa {
            get {
                return ResourceManager.GetString("Trade_Choose_an_IB_account_3292aa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose another instrument.
        /// </summary>
        public static string Trade_Choose_another_instrument_816677 {
            get {
                return ResourceManager.GetString("Trade_Choose_another_instrument_816677", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose one observed leg of an IB Desk bracket. Cancel an IB order from TWS..
        /// </summary>
        public static string Trade_Choose_one_observed_leg_of_an_IB_Desk_bracket_Canc_d0e279 {
            get {
                return ResourceManager.GetString("Trade_Choose_one_observed_leg_of_an_IB_Desk_bracket_Canc_d0e279", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose opening inventory and time zones, then use Run analysis to separate portfolio recordings from validated session trades. Resolving security and market metadata, and checking each listing&apos;s regulatory status once, establish classification and liquidity..
        /// </summary>
        public static string Trade_Choose_opening_inventory_and_time_zones_then_use_R_cb5735 {
            get {
                return ResourceManager.GetString("Trade_Choose_opening_inventory_and_time_zones_then_use_R_cb5735", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose the matching portfolio recording and use Verify to display separate excursions for what it contains and source gains for what it excludes, each one recording, all completed (including residual), and selected complete pairs. Canceled or invalid pairs are excluded; unqualified rows stay separated. Saved heavyweight results are verified for age, period version and file integrity before reuse..
        /// </summary>
        public static string Trade_Choose_the_matching_portfolio_recording_c1ae2d {
            get {
                return ResourceManager.GetString("Trade_Choose_the_matching_portfolio_recording_c1ae2d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose the opening inventory and time zone assumptions, and confirm exchange earnings sessions, before starting the sample. Only safely matched future bars are added as they become available..
        /// </summary>
        public static string Trade_Choose_the_opening_inventory_and_time_zone_assumpt_f9e2b1 {
            get {
                return ResourceManager.GetString("Trade_Choose_the_opening_inventory_and_time_zone_assumpt_f9e2b1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose your account and strategy, then start observation. IB Desk records what IB reports, including partial fills, order changes and final results, without placing orders into the market..
        /// </summary>
        public static string Trade_Choose_your_account_and_strategy_then_start_observ_e681dc {
            get {
                return ResourceManager.GetString("Trade_Choose_your_account_and_strategy_then_start_observ_e681dc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Classification.
        /// </summary>
        public static string Trade_Classification_94c2a3 {
            get {
                return ResourceManager.GetString("Trade_Classification_94c2a3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clear filters.
        /// </summary>
        public static string Trade_Clear_filters_412226 {
            get {
                return ResourceManager.GetString("Trade_Clear_filters_412226", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clear sector filter.
        /// </summary>
        public static string Trade_Clear_sector_filter_2b8cc1 {
            get {
                return ResourceManager.GetString("Trade_Clear_sector_filter_2b8cc1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Close.
        /// </summary>
        public static string Trade_Close_bbfa77 {
            get {
                return ResourceManager.GetString("Trade_Close_bbfa77", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Close dashboard.
        /// </summary>
        public static string Trade_Close_dashboard_641485 {
            get {
                return ResourceManager.GetString("Trade_Close_dashboard_641485", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Close last.
        /// </summary>
        public static string Trade_Close_last_6a8f09 {
            get {
                return ResourceManager.GetString("Trade_Close_last_6a8f09", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Close some or all of a reconciled bracket&apos;s remaining quantity at a reference price.
        /// </summary>
        public static string Trade_Close_some_or_all_of_a_reconciled_bracket_s_remain_8d1d05 {
            get {
                return ResourceManager.GetString("Trade_Close_some_or_all_of_a_reconciled_bracket_s_remain_8d1d05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Closing dates.
        /// </summary>
        public static string Trade_Closing_dates_242cf9 {
            get {
                return ResourceManager.GetString("Trade_Closing_dates_242cf9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Colonnes.
        /// </summary>
        public static string Trade_Colonnes_53a254 {
            get {
                return ResourceManager.GetString("Trade_Colonnes_53a254", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Account.
        /// </summary>
        public static string Trade_Column_Account {
            get {
                return ResourceManager.GetString("Trade_Column_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Activity.
        /// </summary>
        public static string Trade_Column_Activity {
            get {
                return ResourceManager.GetString("Trade_Column_Activity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ask.
        /// </summary>
        public static string Trade_Column_Ask {
            get {
                return ResourceManager.GetString("Trade_Column_Ask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ask size.
        /// </summary>
        public static string Trade_Column_AskSize {
            get {
                return ResourceManager.GetString("Trade_Column_AskSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bid.
        /// </summary>
        public static string Trade_Column_Bid {
            get {
                return ResourceManager.GetString("Trade_Column_Bid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bid size.
        /// </summary>
        public static string Trade_Column_BidSize {
            get {
                return ResourceManager.GetString("Trade_Column_BidSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Change.
        /// </summary>
        public static string Trade_Column_Change {
            get {
                return ResourceManager.GetString("Trade_Column_Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Close.
        /// </summary>
        public static string Trade_Column_Close {
            get {
                return ResourceManager.GetString("Trade_Column_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Currency.
        /// </summary>
        public static string Trade_Column_Currency {
            get {
                return ResourceManager.GetString("Trade_Column_Currency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Feed.
        /// </summary>
        public static string Trade_Column_Feed {
            get {
                return ResourceManager.GetString("Trade_Column_Feed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à From open.
        /// </summary>
        public static string Trade_Column_FromOpen {
            get {
                return ResourceManager.GetString("Trade_Column_FromOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Gap.
        /// </summary>
        public static string Trade_Column_Gap {
            get {
                return ResourceManager.GetString("Trade_Column_Gap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Halt.
        /// </summary>
        public static string Trade_Column_Halt {
            get {
                return ResourceManager.GetString("Trade_Column_Halt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à High.
        /// </summary>
        public static string Trade_Column_High {
            get {
                return ResourceManager.GetString("Trade_Column_High", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Industry.
        /// </summary>
        public static string Trade_Column_Industry {
            get {
                return ResourceManager.GetString("Trade_Column_Industry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Interval.
        /// </summary>
        public static string Trade_Column_Interval {
            get {
                return ResourceManager.GetString("Trade_Column_Interval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Last.
        /// </summary>
        public static string Trade_Column_Last {
            get {
                return ResourceManager.GetString("Trade_Column_Last", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Liquidity.
        /// </summary>
        public static string Trade_Column_Liquidity {
            get {
                return ResourceManager.GetString("Trade_Column_Liquidity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Low.
        /// </summary>
        public static string Trade_Column_Low {
            get {
                return ResourceManager.GetString("Trade_Column_Low", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mean volume.
        /// </summary>
        public static string Trade_Column_MeanVolume {
            get {
                return ResourceManager.GetString("Trade_Column_MeanVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Minute.
        /// </summary>
        public static string Trade_Column_Minute {
            get {
                return ResourceManager.GetString("Trade_Column_Minute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Open.
        /// </summary>
        public static string Trade_Column_Open {
            get {
                return ResourceManager.GetString("Trade_Column_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Price high.
        /// </summary>
        public static string Trade_Column_PriceHigh {
            get {
                return ResourceManager.GetString("Trade_Column_PriceHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Price low.
        /// </summary>
        public static string Trade_Column_PriceLow {
            get {
                return ResourceManager.GetString("Trade_Column_PriceLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Short.
        /// </summary>
        public static string Trade_Column_Short {
            get {
                return ResourceManager.GetString("Trade_Column_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Side.
        /// </summary>
        public static string Trade_Column_Side {
            get {
                return ResourceManager.GetString("Trade_Column_Side", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spread.
        /// </summary>
        public static string Trade_Column_Spread {
            get {
                return ResourceManager.GetString("Trade_Column_Spread", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à State.
        /// </summary>
        public static string Trade_Column_State {
            get {
                return ResourceManager.GetString("Trade_Column_State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stock.
        /// </summary>
        public static string Trade_Column_Stock {
            get {
                return ResourceManager.GetString("Trade_Column_Stock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Strength.
        /// </summary>
        public static string Trade_Column_Strength {
            get {
                return ResourceManager.GetString("Trade_Column_Strength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Trigger.
        /// </summary>
        public static string Trade_Column_Trigger {
            get {
                return ResourceManager.GetString("Trade_Column_Trigger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Columns.
        /// </summary>
        public static string Trade_Columns_66e934 {
            get {
                return ResourceManager.GetString("Trade_Columns_66e934", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Complete decision details.
        /// </summary>
        public static string Trade_Complete_decision_details_e86d4e {
            get {
                return ResourceManager.GetString("Trade_Complete_decision_details_e86d4e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copies only the account, resolved instrument, BUY/SELL, quantity, order type and price. Risk, stop, target, timeout, queue priority and every other field remain unselected in the paper ticket..
        /// </summary>
        public static string Trade_Copies_only_account_resolved_instrument_BUY_SELL_q_2290af {
            get {
                return ResourceManager.GetString("Trade_Copies_only_account_resolved_instrument_BUY_SELL_q_2290af", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copy an observed root entry.
        /// </summary>
        public static string Trade_Copy_an_observed_root_entry_0437b0 {
            get {
                return ResourceManager.GetString("Trade_Copy_an_observed_root_entry_0437b0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copy entry fields to ticket.
        /// </summary>
        public static string Trade_Copy_entry_fields_to_ticket_143c03 {
            get {
                return ResourceManager.GetString("Trade_Copy_entry_fields_to_ticket_143c03", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copy suggestion to paper draft.
        /// </summary>
        public static string Trade_Copy_suggestion_to_paper_draft_2ec268 {
            get {
                return ResourceManager.GetString("Trade_Copy_suggestion_to_paper_draft_2ec268", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Counts are identified brackets, not completed FIFO trades. Source execution is not pro rata. Unknown/not observed differs from zero or break-even. Unrealized value is evidence, never an observed result. Longer holding periods are not a conclusion.
        /// </summary>
        public static string Trade_Counts_are_identified_brackets_not_completed_FIFO__ac4a6b {
            get {
                return ResourceManager.GetString("Trade_Counts_are_identified_brackets_not_completed_FIFO__ac4a6b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Counts describe identified brackets. &apos;Open&apos; means observed and not resolved. Source-level allocation by execution weight. Not an investment recommendation..
        /// </summary>
        public static string Trade_Counts_describe_identified_brackets_open_means_obs_33a766 {
            get {
                return ResourceManager.GetString("Trade_Counts_describe_identified_brackets_open_means_obs_33a766", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à C$.
        /// </summary>
        public static string Trade_CS__67fba2 {
            get {
                return ResourceManager.GetString("Trade_CS__67fba2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2}, {3}, {4}, {5}, {6}, {7}, ID {8}..
        /// </summary>
        public static string Trade_CS_0_1_2_3_4_5_ID_6_801870 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_4_5_ID_6_801870", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2}, {3}, {4} entry, limit {5}, Stop {6}, {7} target, trailing {8}%..
        /// </summary>
        public static string Trade_CS_0_1_2_3_4_entry_limit_5_Stop_6_target_7_traili_0c1614 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_4_entry_limit_5_Stop_6_target_7_traili_0c1614", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2}, {3}, gross {4}, net {5}, {6}%, {7}. {8}..
        /// </summary>
        public static string Trade_CS_0_1_2_3_gross_4_net_5_6_8fd210 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_gross_4_net_5_6_8fd210", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2}, {3}. {4} observations retained; unknown is outside other totals. {5}.
        /// </summary>
        public static string Trade_CS_0_1_2_3_N0_observations_retained_32435f {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_N0_observations_retained_32435f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2}, {3} · {4} verified events · {5} decision events. {6}. {7} observations, boundaries exact, {8}.
        /// </summary>
        public static string Trade_CS_0_1_2_3_N0_verified_events_4_N0_decision_event_d3625b {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_N0_verified_events_4_N0_decision_event_d3625b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2}, {3} observed. {4}, {5}, {6}..
        /// </summary>
        public static string Trade_CS_0_1_2_3_observed_4_5_6_fc5db2 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_observed_4_5_6_fc5db2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1} · {2} · {3} · Order/stop risk cap {4}, {5}% account stop risk, {6} stop price, {7} per unit, total {8}. {9}.
        /// </summary>
        public static string Trade_CS_0_1_2_3_Order_stop_risk_cap_4_N2_Account_stop__c541ee {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_3_Order_stop_risk_cap_4_N2_Account_stop__c541ee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}, {3}, {4}, {5}: {6}, order ID {7}, permanent ID {8}. {9} notional..
        /// </summary>
        public static string Trade_CS_0_1_2_Account_3_4_5_6_7_order_ID_8_permanent_I_405560 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_Account_3_4_5_6_7_order_ID_8_permanent_I_405560", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}.
        /// </summary>
        public static string Trade_CS_0_1_2_d76f81 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_d76f81", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2} earlier proposal reservations.
        /// </summary>
        public static string Trade_CS_0_1_2_earlier_proposal_reservations_8c7958 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_earlier_proposal_reservations_8c7958", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2} · Entry {3} · Stop {4} · Target {5} · {6} · Entry expires {7} UTC · TIF {8}.
        /// </summary>
        public static string Trade_CS_0_1_2_Entry_3_Stop_4_Target_5_6_Entry_expires__006730 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_Entry_3_Stop_4_Target_5_6_Entry_expires__006730", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2} · external flows {3}.
        /// </summary>
        public static string Trade_CS_0_1_2_external_flows_3_482881 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_external_flows_3_482881", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}, market date {3} to {4} (exchange time).
        /// </summary>
        public static string Trade_CS_0_1_2_market_date_3_yyyy_MM_dd_4_b4db6d {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_market_date_3_yyyy_MM_dd_4_b4db6d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} × {2}, cost {3}, received {4}.
        /// </summary>
        public static string Trade_CS_0_1_2_multiplier_3_IB_quantity_cost_received_4_e6c364 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_multiplier_3_IB_quantity_cost_received_4_e6c364", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} / {2}, {3} / {4}.
        /// </summary>
        public static string Trade_CS_0_1_2_page_3_4_a1d6ed {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_page_3_4_a1d6ed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2} · quantity {3}.
        /// </summary>
        public static string Trade_CS_0_1_2_quantity_3_36ff9f {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_quantity_3_36ff9f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}: {3} · {4} points · {5}% of reference.
        /// </summary>
        public static string Trade_CS_0_1_2_relative_gap_3_points_663311 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_relative_gap_3_points_663311", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2} · tick {3}.
        /// </summary>
        public static string Trade_CS_0_1_2_tick_3_754967 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_tick_3_754967", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}, {3} units.
        /// </summary>
        public static string Trade_CS_0_1_2_units_3_c45cc7 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_units_3_c45cc7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}, {3:yyyy-MM-dd HH:mm:ss} UTC.
        /// </summary>
        public static string Trade_CS_0_1_2_yyyy_MM_dd_HH_mm_ss_UTC_3_dff656 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_2_yyyy_MM_dd_HH_mm_ss_UTC_3_dff656", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}: {3}, Account {4}, {5}, {6} LMT {7}, expires {8} UTC.
        /// </summary>
        public static string Trade_CS_0_1_Account_2_3_4_5_6_7_Entry_LMT_8_expires_9__b0be2a {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_Account_2_3_4_5_6_7_Entry_LMT_8_expires_9__b0be2a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}: {3}, Account {4}, {5}, {6} GTC {7} units, order ID {8}, Risk {9} · Notional {10}.
        /// </summary>
        public static string Trade_CS_0_1_Account_2_3_4_5_6_GTC_7_units_order_ID_8_R_e93972 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_Account_2_3_4_5_6_GTC_7_units_order_ID_8_R_e93972", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}: {3}, Account {4}, {5}, {6}, order ID {7}, permanent ID {8}. {9} notional..
        /// </summary>
        public static string Trade_CS_0_1_Account_2_3_4_5_6_order_ID_7_permanent_ID__35e5e3 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_Account_2_3_4_5_6_order_ID_7_permanent_ID__35e5e3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}: {3}, Account {4}, {5}, {6} {7}, MKT {8} DAY {9} units, order ID {10}, permanent ID {11}, {12} notional.
        /// </summary>
        public static string Trade_CS_0_1_Account_2_3_4_5_MKT_DAY_6_units_order_ID_7_e6723f {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_Account_2_3_4_5_MKT_DAY_6_units_order_ID_7_e6723f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: {2} attempts / {3} · expires {4:HH:mm:ss} UTC · Last distance {5} · {6}.
        /// </summary>
        public static string Trade_CS_0_1_Attempts_2_3_expires_4_HH_mm_ss_UTC_Last_d_353cf2 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_Attempts_2_3_expires_4_HH_mm_ss_UTC_Last_d_353cf2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: AutoTrade size {2}.
        /// </summary>
        public static string Trade_CS_0_1_AutoTrade_size_2_138cc4 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_AutoTrade_size_2_138cc4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · draft at {2}. Review all values before preparing any order..
        /// </summary>
        public static string Trade_CS_0_1_draft_at_2_3_review_all_values_before_prep_1eb587 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_draft_at_2_3_review_all_values_before_prep_1eb587", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · eligible.
        /// </summary>
        public static string Trade_CS_0_1_eligible_ab9eb4 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_eligible_ab9eb4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: fresh quotes {2} / {3}, TWS {4} / {5}.
        /// </summary>
        public static string Trade_CS_0_1_fresh_quotes_2_3_4_5_77356e {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_fresh_quotes_2_3_4_5_77356e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · held positions have a recorded response; what remains to resolve is shown below.
        /// </summary>
        public static string Trade_CS_0_1_held_positions_have_a_recorded_response_wh_8dfd41 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_held_positions_have_a_recorded_response_wh_8dfd41", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · identified strategy group(s) with a verified start, {2:yyyy-MM-dd HH:mm} 鈥?verified history reached, and the current market step..
        /// </summary>
        public static string Trade_CS_0_1_identified_strategy_group_s_2_yyyy_MM_dd_H_789a2e {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_identified_strategy_group_s_2_yyyy_MM_dd_H_789a2e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · matched lots selected: {2} · unknown / not observed net result: {3}.
        /// </summary>
        public static string Trade_CS_0_1_matched_lots_selected_2_unknown_net_result_c8371a {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_matched_lots_selected_2_unknown_net_result_c8371a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · {2} observations · boundaries {3} · source events {4} of {5} · latest boundary {6}.
        /// </summary>
        public static string Trade_CS_0_1_observations_2_boundaries_3_source_events__fdef81 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_observations_2_boundaries_3_source_events__fdef81", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: observed through {2}.
        /// </summary>
        public static string Trade_CS_0_1_observed_through_2_21a20f {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_observed_through_2_21a20f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 漏 {0} {1} of {2}.
        /// </summary>
        public static string Trade_CS_0_1_of_2_f3818e {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_of_2_f3818e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · open orders {2} · completed orders {3} · execution report {4}/{5}.
        /// </summary>
        public static string Trade_CS_0_1_open_orders_2_completed_orders_3_execution_9f2708 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_open_orders_2_completed_orders_3_execution_9f2708", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, {2}/{3}.
        /// </summary>
        public static string Trade_CS_0_1_order_2_3_3927af {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_order_2_3_3927af", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}/{2}.
        /// </summary>
        public static string Trade_CS_0_1_pp_e7921e {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_pp_e7921e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}, quote observed {2:yyyy-MM-dd HH:mm:ss} UTC.
        /// </summary>
        public static string Trade_CS_0_1_Quote_observed_2_yyyy_MM_dd_HH_mm_ss_UTC_aa3b62 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_Quote_observed_2_yyyy_MM_dd_HH_mm_ss_UTC_aa3b62", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: {2} remaining, {3} total, includes {4} already protected, {5} unprotected and {6} ambiguous..
        /// </summary>
        public static string Trade_CS_0_1_remaining_2_3_total_4_includes_5_already_f_88b270 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_remaining_2_3_total_4_includes_5_already_f_88b270", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: {2} stocks observed closed, {3} unknown calendars unavailable, {4} IB quotes / {5} owner-supplied quotes; unknown status is not open.
        /// </summary>
        public static string Trade_CS_0_1_stocks_2_closed_3_calendars_unavailable_4__ea4828 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_stocks_2_closed_3_calendars_unavailable_4__ea4828", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1}: {2} · range {3} to {4} · {5} most recent points shown · update time is the user&apos;s clock when the quote arrived, not the source server&apos;s clock..
        /// </summary>
        public static string Trade_CS_0_1_u_2_u_range_3_4_5_most_recent_points_5e33a8 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_u_2_u_range_3_4_5_most_recent_points_5e33a8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} · {2} values / {3} positions..
        /// </summary>
        public static string Trade_CS_0_1_values_2_positions_3_c15e46 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_values_2_positions_3_c15e46", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}, {1} vs {2}, {3:yyyy-MM-dd} Paris anchor · {4}, {5} · N0 controllable T0+45 · data run needs no decision protocol.
        /// </summary>
        public static string Trade_CS_0_1_vs_2_3_4_yyyy_MM_dd_Paris_anchor_5_6_N0_co_01121e {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_vs_2_3_4_yyyy_MM_dd_Paris_anchor_5_6_N0_co_01121e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2:yyyy-MM-dd HH:mm:ss} UTC.
        /// </summary>
        public static string Trade_CS_0_1_yyyy_MM_dd_HH_mm_ss_UTC_32bca1 {
            get {
                return ResourceManager.GetString("Trade_CS_0_1_yyyy_MM_dd_HH_mm_ss_UTC_32bca1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} copied to the paper draft.
        /// </summary>
        public static string Trade_CS_0_copied_to_the_paper_draft_9f70eb {
            get {
                return ResourceManager.GetString("Trade_CS_0_copied_to_the_paper_draft_9f70eb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}.
        /// </summary>
        public static string Trade_CS_0_environment_1_ff4c88 {
            get {
                return ResourceManager.GetString("Trade_CS_0_environment_1_ff4c88", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} executions, {1} superseded revisions, {2} issues. Decisions before {3:yyyy-MM-dd HH:mm} remain unavailable..
        /// </summary>
        public static string Trade_CS_0_executions_1_superseded_revisions_2_issues_d_095862 {
            get {
                return ResourceManager.GetString("Trade_CS_0_executions_1_superseded_revisions_2_issues_d_095862", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} gross, {1} fees, {2} net.
        /// </summary>
        public static string Trade_CS_0_gross_1_fees_2_net_3_a67500 {
            get {
                return ResourceManager.GetString("Trade_CS_0_gross_1_fees_2_net_3_a67500", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} {1}-{2} UTC · FCE {3} · {4} · YM {5} · {6} · Signal {7} · {8}.
        /// </summary>
        public static string Trade_CS_0_HH_mm_ss_1_HH_mm_ss_UTC_2_FCE_3_4_YM_5_6_Sig_dc64fd {
            get {
                return ResourceManager.GetString("Trade_CS_0_HH_mm_ss_1_HH_mm_ss_UTC_2_FCE_3_4_YM_5_6_Sig_dc64fd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}-{1} UTC.
        /// </summary>
        public static string Trade_CS_0_HH_mm_ss_UTC_22c685 {
            get {
                return ResourceManager.GetString("Trade_CS_0_HH_mm_ss_UTC_22c685", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1}, {2:yyyy-MM-dd}.
        /// </summary>
        public static string Trade_CS_0_instrument_1_2_yyyy_MM_dd_a51eda {
            get {
                return ResourceManager.GetString("Trade_CS_0_instrument_1_2_yyyy_MM_dd_a51eda", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: Intraday benchmark {1}.
        /// </summary>
        public static string Trade_CS_0_Intraday_benchmark_1_de3ae6 {
            get {
                return ResourceManager.GetString("Trade_CS_0_Intraday_benchmark_1_de3ae6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} matched lots, {1} remaining lots, {2} issues. Observed execution basis and residual cost basis are separate. FIFO matching does not identify a strategy..
        /// </summary>
        public static string Trade_CS_0_matched_lots_1_remaining_lots_2_issues_Obser_ffe620 {
            get {
                return ResourceManager.GetString("Trade_CS_0_matched_lots_1_remaining_lots_2_issues_Obser_ffe620", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: {1} of {2}: {3}% · {4} of {5} lots profitable · {6} break-even · {7} loss.
        /// </summary>
        public static string Trade_CS_0_N0_1_N0_of_2_N0_3f29e2 {
            get {
                return ResourceManager.GetString("Trade_CS_0_N0_1_N0_of_2_N0_3f29e2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} · {1} declared flows · {2}.
        /// </summary>
        public static string Trade_CS_0_N0_declared_flows_5bdf4a {
            get {
                return ResourceManager.GetString("Trade_CS_0_N0_declared_flows_5bdf4a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} · {1} flows retained, first 100 weights shown in the interface. {2} observed share · {3}..
        /// </summary>
        public static string Trade_CS_0_N0_flows_retained_first_100_weights_shown_in_7ef062 {
            get {
                return ResourceManager.GetString("Trade_CS_0_N0_flows_retained_first_100_weights_shown_in_7ef062", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}: no quote card is open on the desk · recorded position {1} · {2} held · observed {3}..
        /// </summary>
        public static string Trade_CS_0_no_quote_card_is_open_on_the_desk_812841 {
            get {
                return ResourceManager.GetString("Trade_CS_0_no_quote_card_is_open_on_the_desk_812841", resourceCulture);
            }
        }
    }
}
