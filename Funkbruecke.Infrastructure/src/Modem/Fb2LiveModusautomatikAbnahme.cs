using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// F2.0.9 — dokumentierte Abnahme für Live-Modusautomatik bei realen Stationen.
/// Maschinenprüfbarer Teil: Entscheidung, Korrektur, QSO, lebender Sendepfad.
/// Operatorsache: echte Funkstrecke, SNR, Lesbarkeit, Wiederholungen.
/// </summary>
public sealed record Fb2LiveModusautomatikAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2SendemodusEntscheidung Entscheidung,
    Fb2AdaptiveModusKorrektur Korrektur,
    Fb2UebertragungsModus EndgueltigerModus,
    Fb2DirektAutomatikAudioQsoErgebnis Lauf,
    Fb2LiveSendepfadBewertung LiveSendepfad,
    IReadOnlyList<Fb2LiveModusautomatikPunkt> Punkte);

/// <summary>
/// One checkpoint of the live mode-automatic acceptance, same shape as the two-station point but a
/// separate type, so the two check lists stay distinct and cannot be mixed.
/// </summary>
public sealed record Fb2LiveModusautomatikPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
