namespace DorneRa.Desktop.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    public partial class Strings {
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dernière position marquée : {0:yyyy-MM-dd HH:mm:ss} UTC. (traduction approximative machine).
        /// </summary>
        public static string Replay_Last_position_mark_0_yyyy_MM_dd_HH_mm_ss_UTC__cc3b5d8 {
            get {
                return ResourceManager.GetString("Replay_Last_position_mark_0_yyyy_MM_dd_HH_mm_ss_UTC__cc3b5d8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dernier : {0} des {1} décisions à la position actuelle du calculateur. (traduction approximative machine).
        /// </summary>
        public static string Replay_Latest_0_of_1_decisions_at_the_current_comput_1bfe1c6 {
            get {
                return ResourceManager.GetString("Replay_Latest_0_of_1_decisions_at_the_current_comput_1bfe1c6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La disposition change ({0} → {1}). L&apos;envelopper vous permet de reprendre cette vue plus tard ; Grand initial et Compact l&apos;utilisent déjà en secours. (traduction approximative machine).
        /// </summary>
        public static string Replay_layout_27340cb {
            get {
                return ResourceManager.GetString("Replay_layout_27340cb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à disposition prédéfinie. (traduction approximative machine).
        /// </summary>
        public static string Replay_layout_preset_268401b {
            get {
                return ResourceManager.GetString("Replay_layout_preset_268401b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à dispositions prédéfinies. (traduction approximative machine).
        /// </summary>
        public static string Replay_layout_preset_268401b_Plural {
            get {
                return ResourceManager.GetString("Replay_layout_preset_268401b_Plural", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Laisser vide pour régénérer tout l&apos;enregistrement. Chargé : {0} incréments annotés et {1} instantanés de {2} records. (traduction approximative machine).
        /// </summary>
        public static string Replay_Leave_empty_for_the_complete_recording_Loaded_0c8fc05 {
            get {
                return ResourceManager.GetString("Replay_Leave_empty_for_the_complete_recording_Loaded_0c8fc05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lecture de votre espace cloud... (traduction approximative machine).
        /// </summary>
        public static string Replay_Lecture_de_votre_espace_cloud_7b3c84a {
            get {
                return ResourceManager.GetString("Replay_Lecture_de_votre_espace_cloud_7b3c84a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lecture indisponible. (traduction approximative machine).
        /// </summary>
        public static string Replay_Lecture_indisponible_e7c2136 {
            get {
                return ResourceManager.GetString("Replay_Lecture_indisponible_e7c2136", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Taux legacy {0}. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_0_rate_5233876 {
            get {
                return ResourceManager.GetString("Replay_Legacy_0_rate_5233876", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unités Legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_contracts_350e4a1 {
            get {
                return ResourceManager.GetString("Replay_Legacy_contracts_350e4a1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copie de repli en lecture seule de la capture d&apos;export legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_export_capture_42322e2 {
            get {
                return ResourceManager.GetString("Replay_Legacy_export_capture_42322e2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_legacy_file_466ecef {
            get {
                return ResourceManager.GetString("Replay_legacy_file_466ecef", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Import/export legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_import_export_82d37f2 {
            get {
                return ResourceManager.GetString("Replay_Legacy_import_export_82d37f2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur legacy {0} doit être un nombre non négatif. (traduction approximative machine).
        /// </summary>
        public static string Replay_legacy_nonnegative_rate_0100_d7aa240 {
            get {
                return ResourceManager.GetString("Replay_legacy_nonnegative_rate_0100_d7aa240", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres legacy : {0} lignes mappées, {1} lignes préservées individuellement. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_Parameters_0_mapped_rows_1_preserved_i_8b94565 {
            get {
                return ResourceManager.GetString("Replay_Legacy_Parameters_0_mapped_rows_1_preserved_i_8b94565", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_parameters_c295dca {
            get {
                return ResourceManager.GetString("Replay_Legacy_parameters_c295dca", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reçu de copie de la source legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_source_copy_receipt_8d29731 {
            get {
                return ResourceManager.GetString("Replay_Legacy_source_copy_receipt_8d29731", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sources legacy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_sources_a17d871 {
            get {
                return ResourceManager.GetString("Replay_Legacy_sources_a17d871", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les positions TWS sont dans son bureau. Choisissez d&apos;abord le bureau correspondant. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_TWS_positions_are_inside_its_desk_Choo_d65da29 {
            get {
                return ResourceManager.GetString("Replay_Legacy_TWS_positions_are_inside_its_desk_Choo_d65da29", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ZIP legacy XML. (traduction approximative machine).
        /// </summary>
        public static string Replay_Legacy_XML_zip_0e531a9 {
            get {
                return ResourceManager.GetString("Replay_Legacy_XML_zip_0e531a9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L’envoi est demandé d’abord. Sans confirmation avant cette limite : {0}. (traduction approximative machine).
        /// </summary>
        public static string Replay_Lenvoi_est_demande_dabord_Sans_confirmation_a_95e5ff8 {
            get {
                return ResourceManager.GetString("Replay_Lenvoi_est_demande_dabord_Sans_confirmation_a_95e5ff8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les données sans copie distante vérifiée peuvent être régénérées depuis TWS avant cette limite : {0}. (traduction approximative machine).
        /// </summary>
        public static string Replay_Les_donnees_sans_copie_distante_verifiee_peuv_144c87a {
            get {
                return ResourceManager.GetString("Replay_Les_donnees_sans_copie_distante_verifiee_peuv_144c87a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les fichiers récents et ceux en cours d’utilisation sont protégés. (traduction approximative machine).
        /// </summary>
        public static string Replay_Les_fichiers_recents_et_ceux_en_cours_dutilis_83039b4 {
            get {
                return ResourceManager.GetString("Replay_Les_fichiers_recents_et_ceux_en_cours_dutilis_83039b4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les journées sont regroupées par date UTC. La fenêtre capturée correspond à la période de mise en cache du contrat et peut contenir des événements nocturnes non affichés dans un graphique de jour. (traduction approximative machine).
        /// </summary>
        public static string Replay_Les_journees_sont_regroupees_par_date_UTC_La__3abc44a {
            get {
                return ResourceManager.GetString("Replay_Les_journees_sont_regroupees_par_date_UTC_La__3abc44a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L’espace utilisé par IB Desk sur ce poste, fichiers à venir inclus. (traduction approximative machine).
        /// </summary>
        public static string Replay_Lespace_utilise_par_IB_Desk_sur_ce_poste_21ff328 {
            get {
                return ResourceManager.GetString("Replay_Lespace_utilise_par_IB_Desk_sur_ce_poste_21ff328", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Effet de levier. (traduction approximative machine).
        /// </summary>
        public static string Replay_Leverage_b5cb9da {
            get {
                return ResourceManager.GetString("Replay_Leverage_b5cb9da", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Libérer les copies locales conservées plus de 30 jours. Le cloud reste disponible à la lecture, les licences et données journal/audit sont préservées et des données en cours de lancement ou d&apos;utilisation sont protégées. (traduction approximative machine).
        /// </summary>
        public static string Replay_Liberer_les_copies_locales_3b5b099 {
            get {
                return ResourceManager.GetString("Replay_Liberer_les_copies_locales_3b5b099", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde {0} : {1}. Événements : {2} ajoutés, {3} déjà présents, {4} périodes de marché interrompues, {5} intervalles de gap, {6} corrections brisées, {7} graphiques, {8} niveaux enregistrés, {9} signaux passés. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_0_1_N0_evenement_s_ajoutes_2_N0_deja_presents_71af4d7 {
            get {
                return ResourceManager.GetString("Replay_Library_0_1_N0_evenement_s_ajoutes_2_N0_deja_presents_71af4d7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : {0} en attente de la session. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_0_awaiting_session_7849bc4 {
            get {
                return ResourceManager.GetString("Replay_Library_0_awaiting_session_7849bc4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} attend une valeur décimale finie. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_0_finite_decimal_value_required_bfabdc3 {
            get {
                return ResourceManager.GetString("Replay_Library_0_finite_decimal_value_required_bfabdc3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} copies vérifiées plus récentes : la conservation de l&apos;original les préserve. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_0_newer_verified_copies_the_original_policy_r_9e9f52e {
            get {
                return ResourceManager.GetString("Replay_Library_0_newer_verified_copies_the_original_policy_r_9e9f52e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} : TWS n’a renvoyé aucune barre 5 sec pour la clé demandée. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_0_TWS_n_a_renvoye_aucune_barre_5_sec_pour_la__df1b9fe {
            get {
                return ResourceManager.GetString("Replay_Library_0_TWS_n_a_renvoye_aucune_barre_5_sec_pour_la__df1b9fe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} dossiers de préparation de reçu non publiés sont conservés avec leur temporaire. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_0_unpublished_receipt_preparation_folders_are_fcd13e6 {
            get {
                return ResourceManager.GetString("Replay_Library_0_unpublished_receipt_preparation_folders_are_fcd13e6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 00010101 est la sentinelle de date invalide et est nettoyée. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_00010101_is_the_invalid_date_sentinel_cleaned_fd858d5 {
            get {
                return ResourceManager.GetString("Replay_Library_00010101_is_the_invalid_date_sentinel_cleaned_fd858d5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un fichier du bundle a changé avant la récupération. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_bundle_file_changed_before_recovery_d05388c {
            get {
                return ResourceManager.GetString("Replay_Library_A_bundle_file_changed_before_recovery_d05388c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un fichier du bundle a changé pendant la vérification. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_bundle_file_changed_during_verification_f3659bd {
            get {
                return ResourceManager.GetString("Replay_Library_A_bundle_file_changed_during_verification_f3659bd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier de bundle modifié après sa vérification. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_bundle_file_changed_during_verification_f3659bd_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_A_bundle_file_changed_during_verification_f3659bd_Evidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un reçu de fin de suppression ne peut pas coexister avec catalogue actif ou preuve partielle. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_deletion_completion_receipt_cannot_coexist__0c26afa {
            get {
                return ResourceManager.GetString("Replay_Library_A_deletion_completion_receipt_cannot_coexist__0c26afa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un champ numérique legacy ne peut pas être nul. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_numeric_legacy_field_cannot_be_nil_fd91da9 {
            get {
                return ResourceManager.GetString("Replay_Library_A_numeric_legacy_field_cannot_be_nil_fd91da9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un enregistrement déclaré vide contient des événements. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_recording_declared_empty_contains_events_5c2c285 {
            get {
                return ResourceManager.GetString("Replay_Library_A_recording_declared_empty_contains_events_5c2c285", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : l’intervalle de récupération exige une durée strictement positive. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_recovery_interval_must_have_positive_durati_e5707d9 {
            get {
                return ResourceManager.GetString("Replay_Library_A_recovery_interval_must_have_positive_durati_e5707d9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la date de session de replay est requise sauf si une plage depuis l’ouverture du contrat le calcule. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_replay_session_date_is_required_when_no_ses_ba925d6 {
            get {
                return ResourceManager.GetString("Replay_Library_A_replay_session_date_is_required_when_no_ses_ba925d6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : le plan de session de replay doit avoir un PlanId. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_replay_session_plan_must_have_a_PlanId_3ba3302 {
            get {
                return ResourceManager.GetString("Replay_Library_A_replay_session_plan_must_have_a_PlanId_3ba3302", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la copie source choisie est absente du résultat de vérification. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_selected_source_copy_is_absent_from_the_ver_0173e54 {
            get {
                return ResourceManager.GetString("Replay_Library_A_selected_source_copy_is_absent_from_the_ver_0173e54", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la tâche de session enregistre encore son résultat avant la sauvegarde. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_session_task_is_still_recording_its_outcome_a1dcce9 {
            get {
                return ResourceManager.GetString("Replay_Library_A_session_task_is_still_recording_its_outcome_a1dcce9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la source actuelle diffère de la sauvegarde vérifiée. Enregistrez d’abord la mise à jour. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_source_copy_differs_from_the_verified_backu_775800c {
            get {
                return ResourceManager.GetString("Replay_Library_A_source_copy_differs_from_the_verified_backu_775800c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un nom de source au plus 1024 caractères est requis. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_source_name_of_at_most_1024_characters_is_r_33107b8 {
            get {
                return ResourceManager.GetString("Replay_Library_A_source_name_of_at_most_1024_characters_is_r_33107b8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reçu source modifié pendant la récupération. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_source_receipt_changed_during_recovery_fe1d797 {
            get {
                return ResourceManager.GetString("Replay_Library_A_source_receipt_changed_during_recovery_fe1d797", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un VerifiedSourceCopyId est requis. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_A_verified_source_copy_id_is_required_94e6cb2 {
            get {
                return ResourceManager.GetString("Replay_Library_A_verified_source_copy_id_is_required_94e6cb2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à absent - montant inconnu. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_absent_amount_unknown_9f5a7da {
            get {
                return ResourceManager.GetString("Replay_Library_absent_amount_unknown_9f5a7da", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à montant. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_absent_amount_unknown_9f5a7da_Field {
            get {
                return ResourceManager.GetString("Replay_Library_absent_amount_unknown_9f5a7da_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à absent - valeur inconnue. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_absent_value_unknown_416cc6f {
            get {
                return ResourceManager.GetString("Replay_Library_absent_value_unknown_416cc6f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à valeur. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_absent_value_unknown_416cc6f_Field {
            get {
                return ResourceManager.GetString("Replay_Library_absent_value_unknown_416cc6f_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la définition de compte a une espace initiale ou finale ; son identité est clé et non obtenue par rognage. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Account_label_has_surrounding_spaces_its_iden_811a946 {
            get {
                return ResourceManager.GetString("Replay_Library_Account_label_has_surrounding_spaces_its_iden_811a946", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : le document XML legacy est suivi d’un contenu supplémentaire ; aucune source n’est choisie par deviner. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Additional_content_after_the_legacy_XML_docum_5b14254 {
            get {
                return ResourceManager.GetString("Replay_Library_Additional_content_after_the_legacy_XML_docum_5b14254", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Affiner la sélection avant de télécharger cet espace privé. La limite de la session est {0:yyyy-MM-dd HH:mm:ss} UTC. Aperçu : {1}. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Affiner_la_selection_avant_de_telecharger_cet_e34ea7e {
            get {
                return ResourceManager.GetString("Replay_Library_Affiner_la_selection_avant_de_telecharger_cet_e34ea7e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à anomalie(s) relevée(s). (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_anomalies_found_92e069e {
            get {
                return ResourceManager.GetString("Replay_Library_anomalies_found_92e069e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aperçu cloud illisible. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Apercu_cloud_illisible_5d4ed1f {
            get {
                return ResourceManager.GetString("Replay_Library_Apercu_cloud_illisible_5d4ed1f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Application binaries, update packages, and operating-system files. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Application_binaries_update_packages_and_OS_v_242deb1 {
            get {
                return ResourceManager.GetString("Replay_Library_Application_binaries_update_packages_and_OS_v_242deb1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucune donnée à télécharger pour cette journée et ce périmètre. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Aucune_donnee_a_telecharger_pour_cette_journe_aa06585 {
            get {
                return ResourceManager.GetString("Replay_Library_Aucune_donnee_a_telecharger_pour_cette_journe_aa06585", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Audio coverage differs from the saved workspace. Refresh Preview before saving this backup. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Audio_coverage_differs_from_the_saved_workspa_5a834e9 {
            get {
                return ResourceManager.GetString("Replay_Library_Audio_coverage_differs_from_the_saved_workspa_5a834e9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aujourd’hui et hier : fichiers récents protégés jusqu’à la prochaine fermeture. Ces fichiers peuvent rester dans la corbeille de l’OS jusqu’au vidage de la corbeille. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Aujourdhui_et_hier_fichiers_recents_proteges__454a088 {
            get {
                return ResourceManager.GetString("Replay_Library_Aujourdhui_et_hier_fichiers_recents_proteges__454a088", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Auto-hide off supplies no visibility override. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Auto_hide_off_supplies_no_visibility_override_7f6935b {
            get {
                return ResourceManager.GetString("Replay_Library_Auto_hide_off_supplies_no_visibility_override_7f6935b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Backup capture predates its claim. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Backup_capture_predates_its_claim_7b805f1 {
            get {
                return ResourceManager.GetString("Replay_Library_Backup_capture_predates_its_claim_7b805f1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la sauvegarde a changé avant la suppression. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Backup_changed_before_deletion_3511ed0 {
            get {
                return ResourceManager.GetString("Replay_Library_Backup_changed_before_deletion_3511ed0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde modifiée après sa vérification. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Backup_changed_before_deletion_3511ed0_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Backup_changed_before_deletion_3511ed0_Evidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à barres reçues. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Barres_recues_4458fbd {
            get {
                return ResourceManager.GetString("Replay_Library_Barres_recues_4458fbd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la session de l’instantané benchmark est absente. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Benchmark_session_missing_30286d1 {
            get {
                return ResourceManager.GetString("Replay_Library_Benchmark_session_missing_30286d1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la destination de restauration et les fichiers temporaires existent. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Both_the_restore_target_and_staged_files_exis_3971793 {
            get {
                return ResourceManager.GetString("Replay_Library_Both_the_restore_target_and_staged_files_exis_3971793", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Broker connection settings stay local to this workstation. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Broker_connection_settings_stay_local_to_this_19393fb {
            get {
                return ResourceManager.GetString("Replay_Library_Broker_connection_settings_stay_local_to_this_19393fb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bundle contains missing or unlisted files including audit/activation.jsonl. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Bundle_contains_missing_or_unlisted_files_inc_93906f6 {
            get {
                return ResourceManager.GetString("Replay_Library_Bundle_contains_missing_or_unlisted_files_inc_93906f6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : les destinations d’un bundle doivent être neuves dans un parent existant. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Bundle_destinations_must_be_new_existing_data_89e7763 {
            get {
                return ResourceManager.GetString("Replay_Library_Bundle_destinations_must_be_new_existing_data_89e7763", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : un fichier du bundle diffère. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Bundle_file_differs_from_its_manifest_a3f20b7 {
            get {
                return ResourceManager.GetString("Replay_Library_Bundle_file_differs_from_its_manifest_a3f20b7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier du bundle différent de son manifeste. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Bundle_file_differs_from_its_manifest_a3f20b7_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Bundle_file_differs_from_its_manifest_a3f20b7_Evidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library: une entrée du bundle sort de son répertoire. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Bundle_path_escapes_its_directory_50f75a9 {
            get {
                return ResourceManager.GetString("Replay_Library_Bundle_path_escapes_its_directory_50f75a9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library: une entrée du magasin bundle est absente. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Bundle_store_entry_is_missing_e99f9cc {
            get {
                return ResourceManager.GetString("Replay_Library_Bundle_store_entry_is_missing_e99f9cc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Campaign files differ from the workstation; refresh Preview. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Campaign_files_differ_from_the_workstation_in_3adb017 {
            get {
                return ResourceManager.GetString("Replay_Library_Campaign_files_differ_from_the_workstation_in_3adb017", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Campaign identity differs from its backup folder; refresh Preview. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Campaign_identity_differs_from_its_backup_fol_4fe67f3 {
            get {
                return ResourceManager.GetString("Replay_Library_Campaign_identity_differs_from_its_backup_fol_4fe67f3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Campaign manifest is missing. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Campaign_manifest_is_missing_08abde4 {
            get {
                return ResourceManager.GetString("Replay_Library_Campaign_manifest_is_missing_08abde4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Campagne: le manifeste est absent. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Campaign_manifest_is_missing_08abde4_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Campaign_manifest_is_missing_08abde4_Evidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Campaigns require workstation bundle schema 4 with DorneRaBundle136. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Campaigns_require_workstation_bundle_schema_4_d3b2c27 {
            get {
                return ResourceManager.GetString("Replay_Library_Campaigns_require_workstation_bundle_schema_4_d3b2c27", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Capturing session, desk, and current workspace. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Capturing_session_desk_and_current_workspace_96f6392 {
            get {
                return ResourceManager.GetString("Replay_Library_Capturing_session_desk_and_current_workspace_96f6392", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la fenêtre de récupération est expirée. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Catch_up_window_expired_f329aed {
            get {
                return ResourceManager.GetString("Replay_Library_Catch_up_window_expired_f329aed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cette source est concernée par une suppression en cours et ne peut pas être modifiée. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Cette_source_est_concernee_par_une_suppressio_646870d {
            get {
                return ResourceManager.GetString("Replay_Library_Cette_source_est_concernee_par_une_suppressio_646870d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Checked, empty history. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Checked_empty_history_40c961d {
            get {
                return ResourceManager.GetString("Replay_Library_Checked_empty_history_40c961d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Checked market interruption. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Checked_market_interruption_f501b4d {
            get {
                return ResourceManager.GetString("Replay_Library_Checked_market_interruption_f501b4d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Checked, no bars. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Checked_no_bars_bbf23cf {
            get {
                return ResourceManager.GetString("Replay_Library_Checked_no_bars_bbf23cf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Checked, no bars returned for this session. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Checked_no_bars_returned_for_this_session_aedd27b {
            get {
                return ResourceManager.GetString("Replay_Library_Checked_no_bars_returned_for_this_session_aedd27b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Checking local bars. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Checking_local_bars_4858b8d {
            get {
                return ResourceManager.GetString("Replay_Library_Checking_local_bars_4858b8d", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Checking the local bar cache. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Checking_the_local_bar_cache_5387863 {
            get {
                return ResourceManager.GetString("Replay_Library_Checking_the_local_bar_cache_5387863", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a backup parent outside and not containing the workstation and sibling-copy roots. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_backup_parent_outside_and_not_contai_eae6a52 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_backup_parent_outside_and_not_contai_eae6a52", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a Daily source. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_Daily_source_4bb7d0a {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_Daily_source_4bb7d0a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a legacy XML zip file / GZip compressed document up to {0} bytes. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_legacy_XML_zip_file_GZip_compressed__89ef600 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_legacy_XML_zip_file_GZip_compressed__89ef600", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a new bundle folder outside the active and sibling-copy IB Desk roots. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_new_bundle_folder_outside_the_active_a1cd0d5 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_new_bundle_folder_outside_the_active_a1cd0d5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a nonnegative offset and between {0} and {1} hours behind the ending cursor. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_nonnegative_offset_and_between_1_and_650ba0e {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_nonnegative_offset_and_between_1_and_650ba0e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a Parameters file. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_Parameters_file_7b2e9f3 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_Parameters_file_7b2e9f3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a standalone session backup with no SQL bundle here; the reassessment relates it to the selected campaign copy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_standalone_session_backup_with_no_SQ_83b5606 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_standalone_session_backup_with_no_SQ_83b5606", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose a Trades source. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_a_Trades_source_30e4b1e {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_a_Trades_source_30e4b1e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose an absolute backup directory on this operating system. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_an_absolute_backup_directory_on_this_o_785ab8e {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_an_absolute_backup_directory_on_this_o_785ab8e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose an Accounts source. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_an_Accounts_source_d64bc65 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_an_Accounts_source_d64bc65", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose an export destination outside the protected backup, staging, and idle-report paths. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_an_export_destination_outside_the_prot_8408b93 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_an_export_destination_outside_the_prot_8408b93", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose an export destination outside the source and protected bundle paths. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_an_export_destination_outside_the_sour_622b0a9 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_an_export_destination_outside_the_sour_622b0a9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose an origin from {0} to {1} and adjust by {2} hours. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_an_origin_from_1000000_to_1000000_and__6667892 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_an_origin_from_1000000_to_1000000_and__6667892", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choose at least one source copy without duplicate identities. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Choose_at_least_one_source_copy_without_dupli_11fba97 {
            get {
                return ResourceManager.GetString("Replay_Library_Choose_at_least_one_source_copy_without_dupli_11fba97", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloud pending. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Cloud_pending_54e6c4f {
            get {
                return ResourceManager.GetString("Replay_Library_Cloud_pending_54e6c4f", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloud synchronization cache. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Cloud_synchronization_cache_15d9795 {
            get {
                return ResourceManager.GetString("Replay_Library_Cloud_synchronization_cache_15d9795", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloud unavailable: {0}. Checking this gap with IB. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Cloud_unavailable_0_Checking_this_gap_with_IB_8ad68cf {
            get {
                return ResourceManager.GetString("Replay_Library_Cloud_unavailable_0_Checking_this_gap_with_IB_8ad68cf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cloud unavailable; checking IB. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Cloud_unavailable_checking_IB_25f343b {
            get {
                return ResourceManager.GetString("Replay_Library_Cloud_unavailable_checking_IB_25f343b", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Commercial credentials, activation, and installation require schema 10 and may exist only in their bundle. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Commercial_credentials_activation_and_install_d26c848 {
            get {
                return ResourceManager.GetString("Replay_Library_Commercial_credentials_activation_and_install_d26c848", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Common request date. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_common_request_date_f02d236 {
            get {
                return ResourceManager.GetString("Replay_Library_common_request_date_f02d236", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à complete with duplicates. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_complete_with_duplicates_94a5ad2 {
            get {
                return ResourceManager.GetString("Replay_Library_complete_with_duplicates_94a5ad2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Completed retention receipt retained. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Completed_retention_receipt_retained_3812ef4 {
            get {
                return ResourceManager.GetString("Replay_Library_Completed_retention_receipt_retained_3812ef4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : la fin de suppression diffère du reçu original. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Completion_differs_from_the_original_retentio_11d5ee0 {
            get {
                return ResourceManager.GetString("Replay_Library_Completion_differs_from_the_original_retentio_11d5ee0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Corrections en conflit : {0}. N&apos;appliquez pas de réponses radio contradictoires ; corrigez la clé source précise ou exportez les originaux grâce aux lecteurs. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Conflicting_corrections_0_N0_e9b677a {
            get {
                return ResourceManager.GetString("Replay_Library_Conflicting_corrections_0_N0_e9b677a", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library: conflicting rows for the same source/label/answered-position have different values. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Conflicting_rows_for_the_same_source_label_an_3f2f9c8 {
            get {
                return ResourceManager.GetString("Replay_Library_Conflicting_rows_for_the_same_source_label_an_3f2f9c8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library: plusieurs réponses de réglage sélectionnent des valeurs différentes. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Conflicting_selected_radio_options_108abf0 {
            get {
                return ResourceManager.GetString("Replay_Library_Conflicting_selected_radio_options_108abf0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Identité source en conflit pour {0} ; aucune correction n’est devinée. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Conflicting_source_identity_0_no_correction_o_0789f28 {
            get {
                return ResourceManager.GetString("Replay_Library_Conflicting_source_identity_0_no_correction_o_0789f28", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Library : Conserve modifié, protégé, ou confirmation différent de reçu. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Conserve_modifie_protege_ou_confirmation_diff_17cf797 {
            get {
                return ResourceManager.GetString("Replay_Library_Conserve_modifie_protege_ou_confirmation_diff_17cf797", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conserve modifié, protégé, ou confirmation différent de reçu. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Conserve_modifie_protege_ou_confirmation_diff_17cf797_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Conserve_modifie_protege_ou_confirmation_diff_17cf797_Evidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à contains surrounding spaces; its identity is keyed and never obtained by trimming. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_contains_surrounding_spaces_its_identity_is_k_a69c96e {
            get {
                return ResourceManager.GetString("Replay_Library_contains_surrounding_spaces_its_identity_is_k_a69c96e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à contient des espaces initiaux/finaux. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_contains_surrounding_spaces_its_identity_is_k_a69c96e_Field {
            get {
                return ResourceManager.GetString("Replay_Library_contains_surrounding_spaces_its_identity_is_k_a69c96e_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contract definitions and their legacy selection flags must agree. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Contract_definitions_and_their_legacy_selecti_f12a7bd {
            get {
                return ResourceManager.GetString("Replay_Library_Contract_definitions_and_their_legacy_selecti_f12a7bd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Converted position is outside the canvas range. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Converted_position_is_outside_the_canvas_rang_189f2be {
            get {
                return ResourceManager.GetString("Replay_Library_Converted_position_is_outside_the_canvas_rang_189f2be", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Converted screen position exceeds the range −10000000..+1000000. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Converted_screen_position_exceeds_10000001000_10644a0 {
            get {
                return ResourceManager.GetString("Replay_Library_Converted_screen_position_exceeds_10000001000_10644a0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Converted window position exceeds the range −10000000..+1000000. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Converted_window_position_exceeds_10000001000_bf19e58 {
            get {
                return ResourceManager.GetString("Replay_Library_Converted_window_position_exceeds_10000001000_bf19e58", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copie cloud non vérifiable : connexion au serveur impossible et copie locale absente ou non vérifiée hors ligne. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Copie_cloud_non_verifiable_connexion_au_serve_a2df1be {
            get {
                return ResourceManager.GetString("Replay_Library_Copie_cloud_non_verifiable_connexion_au_serve_a2df1be", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Custom or unavailable sound path retained in settings, but the bundle store has no absolute wav/mp3/aiff/ogg/flac source to copy. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Custom_or_unavailable_sound_path_retained_in__e37a0c7 {
            get {
                return ResourceManager.GetString("Replay_Library_Custom_or_unavailable_sound_path_retained_in__e37a0c7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Daily OHLC, volume, and performance. Dates are kept unconverted. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Daily_OHLC_volume_and_performance_Dates_are_k_6d51a76 {
            get {
                return ResourceManager.GetString("Replay_Library_Daily_OHLC_volume_and_performance_Dates_are_k_6d51a76", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data coverage {0} — {1}: {2} instrument(s), {3}/{4} barres requises. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Data_coverage_0_1_N0_instrument_s_cb05040 {
            get {
                return ResourceManager.GetString("Replay_Library_Data_coverage_0_1_N0_instrument_s_cb05040", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data coverage: no measurable instrument evident — {0} of {1} required bars present ({2}). (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Data_coverage_no_measurable_instrument_eviden_1b66a2c {
            get {
                return ResourceManager.GetString("Replay_Library_Data_coverage_no_measurable_instrument_eviden_1b66a2c", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à date du fichier inconnue. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Date_du_fichier_inconnue_16d6c8e {
            get {
                return ResourceManager.GetString("Replay_Library_Date_du_fichier_inconnue_16d6c8e", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Déjà absent. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Deja_absent_2c85c30 {
            get {
                return ResourceManager.GetString("Replay_Library_Deja_absent_2c85c30", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Déjà absent. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Deja_absent_2c85c30_Evidence {
            get {
                return ResourceManager.GetString("Replay_Library_Deja_absent_2c85c30_Evidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copie complète supprimée. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Deleted_complete_copy_10565f9 {
            get {
                return ResourceManager.GetString("Replay_Library_Deleted_complete_copy_10565f9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Suppression des fichiers vérifiés. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Deleting_verified_files_4bb2ad9 {
            get {
                return ResourceManager.GetString("Replay_Library_Deleting_verified_files_4bb2ad9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Demande de nettoyage illisible. (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Demande_de_nettoyage_illisible_d0c8c36 {
            get {
                return ResourceManager.GetString("Replay_Library_Demande_de_nettoyage_illisible_d0c8c36", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dernier nettoyage : {0} fichier(s) supprimé(s), {1} libéré(s), {2} sauté(s). (traduction approximative machine).
        /// </summary>
        public static string Replay_Library_Dernier_nettoyage_0_fichiers_supprimes_1_libe_d6f2284 {
            get {
                return ResourceManager.GetString("Replay_Library_Dernier_nettoyage_0_fichiers_supprimes_1_libe_d6f2284", resourceCulture);
            }
        }
    }
}
