/*
 * Holds the observed proof of a test transmission as a frame plus eight flags, one per step from
 * station A's send through station B's reply back to A.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beobachteter Abschlussbeweis einer echten FB-MODULE-Testsendung.
/// </summary>
public sealed record Fb2DirektMvpAbschlussLage(
    Fb2Rahmen PaketRahmen,
    bool StationAAuftragAusWarteschlange,
    bool StationASendeautomatikFreigegeben,
    bool PaketAudioGesendet,
    bool StationBRxNutzdaten,
    bool StationBAutoOkAusWarteschlange,
    bool RueckwegAudioEmpfangen,
    bool StationAOkAbgeschlossen,
    bool RxNachTxWiederAktiv);

/// <summary>
/// One checklist line; the assessment record carries a list of these in Punkte.
/// </summary>
public sealed record Fb2DirektMvpAbschlussPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
