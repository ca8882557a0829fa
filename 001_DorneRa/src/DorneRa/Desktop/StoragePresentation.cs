/*
 * Holds the fixed list of storage categories and builds the availability line for each category.
 * Each entry pairs an Id that StorageCategory.Includes understands with title and description
 * localization keys and a hex display colour. Availability turns a category and its items into one
 * localized sentence, which sometimes starts with the size of the bytes that could be freed.
 */
using System.Runtime.Versioning;
using TALRIVO.Application.Abstractions;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;
internal static class StoragePresentation
{
    /// <summary>
    /// Ids must match the cases in StorageCategory.Includes; "system" has no case there and falls
    /// through to configuration items.
    /// </summary>
    public static readonly StorageCategory[] Categories =
    [
        new(
            "sent",
            "Replay_Donnees_de_marche_envoyees_9bd16fb",
            "Replay_La_copie_de_marche_est_confirmee_dans_IB_Desk_267a57e",
            "#85BFFF"),
        new(
            "send",
            "Replay_Envoi_automatique_prevu_d19849a",
            "Replay_IB_Desk_envoie_automatiquement_les_donnees_ta_b2abc6c",
            "#FFBA76"),
        new(
            "local",
            "Replay_Donnees_locales_envoi_a_demander_ef60343",
            "Replay_Ces_anciennes_journees_ne_sont_pas_inscrites__35984a8",
            "#FFBA76"),
        new(
            "check",
            "Replay_Envois_a_verifier_c7c012c",
            "Replay_La_copie_distante_ne_peut_pas_etre_confirmee__8729ac7",
            "#E4C66F"),
        new(
            "history",
            "Replay_Historique_et_graphiques_locaux_1b2b2f6",
            "Replay_Ces_fichiers_servent_a_consulter_les_cours_et_1e91aa4",
            "#9BA8E8"),
        new(
            "temporary",
            "Replay_Fichiers_temporaires_c5739b4",
            "Replay_Ils_accelerent_le_chargement_de_lhistorique_A_86e1818",
            "#77C4BA"),
        new(
            "legacy",
            "Replay_Ancien_format_plus_lu_a3f0c41",
            "Replay_Fichiers_du_format_davant_la_version_0_3_118_b72e9d5",
            "#B8A27A"),
        new(
            "logs",
            "Replay_Logs_et_diagnostics_1ad5ea7",
            "Replay_Ils_aident_a_comprendre_les_erreurs_Les_ancie_978e383",
            "#C59ACB"),
        new(
            "system",
            "Replay_Reglages_et_fonctionnement_d7a8952",
            "Replay_Vos_reglages_licences_et_fichiers_de_fonction_4cd480e",
            "#8793A2")
    ];

    public static string Availability(
        StorageCategory category,
        LocalStorageItem[] items)
    {
        // For "sent", removable bytes come from items that can be released; every other category
        // counts items that can be deleted.
        var removable = items.Where(i => category.Id == "sent" ? i.CanRelease : i.CanDelete)
            .Sum(i => i.Bytes);
        // The checks run in order. "system" always gets its fixed text, even with no items. Next
        // comes the empty-list text, then the fixed texts for "send", "local" and "check". Only
        // after that does the removable size matter: "history" with removable bytes gets the size
        // plus its own suffix, any category with none gets the protected text, and the rest get
        // the size plus the freeable suffix. For example, "temporary" items with 3,000,000
        // deletable bytes yield StorageWindow.Size of that count followed by the freeable suffix.
        return category.Id == "system"
            ? Loc.Text("Replay_Conserves_par_IB_Desk_1b77343")
            : items.Length == 0
                ? Loc.Text("Replay_Aucun_fichier_b960337")
                : category.Id == "send"
                    ? Loc.Text("Replay_Envoi_automatique_copie_locale_conservee_jusq_c615799")
                    : category.Id == "local"
                        ? Loc.Text("Replay_Aucun_envoi_automatique_action_necessaire_88d02d3")
                    : category.Id == "check"
                        ? Loc.Text("Replay_Copie_locale_a_conserver_avant_verification_4f1672a")
                        : removable > 0 && category.Id == "history"
                            ? StorageWindow.Size(removable)
                              + Loc.Text("Replay_supprimables_copie_distante_non_verifiee_8d7e37b")
                            : removable <= 0
                                ? Loc.Text("Replay_Fichiers_recents_ou_actifs_proteges_13660fd")
                                : $"{StorageWindow.Size(removable)}{Loc.Text("Replay_peuvent_etre_liberes_1b2caec")}";
    }
}
