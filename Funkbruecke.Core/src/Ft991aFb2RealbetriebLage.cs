/*
 * Immutable records without logic: the first bundles an intent, a hardware path assessment, a send
 * release and six boolean conditions.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Ft991aFb2RealbetriebLage(
    Ft991aFb2Betriebsabsicht Absicht,
    Ft991aEchterHardwarepfadBewertung Hardwarepfad,
    Ft991aFb2SendeautomatikFreigabe Sendeautomatikfreigabe,
    bool BedienerHatEchteCatPttBestaetigt,
    bool AudioausgabeBewusstFreigegeben,
    bool NurEinAuftragInWarteschlange,
    bool NotAusErreichbar,
    bool FunkversuchBeaufsichtigt);

/// <summary>
/// Every field is free text, so nothing here enforces a format for the number or the status.
/// </summary>
public sealed record Ft991aFb2RealbetriebPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
