/*
 * Immutable record holding the outcome of one guided test run: a status text, step-completion and
 * lock flags, two counters, summary and next-action texts, and its list of points.
 */
namespace Funkbruecke.Core.Kern;

using System.Collections.Generic;

/// <summary>
/// Positional record, so equality compares all sixteen values; Punkte is compared by list
/// reference, not by its contents.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf(
    string Status,
    bool AblaufBereit,
    bool SicherheitscheckErledigt,
    bool LokaleAudioausgabeErledigt,
    bool AudioeingangErledigt,
    bool RxErkennungErledigt,
    bool AmpelBewertet,
    bool ExportNachweisBereit,
    bool PttGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    int Handgriffe,
    int BlockierendePunkte,
    string Kurzfassung,
    string Ablaufzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt> Punkte);
