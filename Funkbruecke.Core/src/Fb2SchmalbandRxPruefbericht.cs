namespace Funkbruecke.Core.Kern;

/// <summary>
/// Reiner Pruefbericht fuer den Schmalband-Rx-Verarbeitungskandidaten und die
/// zugehoerige Massnahmenkette.
///
/// Fb2SchmalbandRxPruefbericht fasst den Gesamtstatus, die Hauptstufe mit ihrem Status,
/// die Zaehler ueber Sperren, Hinweise, bereite Uebergaben und OK-Stufen, die konsolidierte
/// naechste Aktion, einen Kurzbericht, den Massnahmen-Kurztext und eine Bericht-Pruefsumme zusammen.
/// Er implementiert keine reale Radio-, IQ-, Audioverarbeitung, Demodulation, Detektion,
/// Paketierung, Fehlercodierung oder Decodierung und aktiviert keinen Hardware-/Antennenzugriff.
/// </summary>
public sealed record Fb2SchmalbandRxPruefbericht(
    string BerichtId,
    string Gesamtstatus,
    string HauptStufe,
    string HauptStatus,
    int Sperren,
    int Hinweise,
    int BereiteUebergaben,
    int OkStufen,
    string NaechsteAktion,
    string Kurzbericht,
    string MassnahmenKurztext,
    ushort BerichtPruefsumme);
