namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eine einzelne, deklarative Massnahme innerhalb eines Schmalband-Rx-Pruefberichts.
///
/// Fb2SchmalbandRxKettenMassnahme beschreibt ausschliesslich lokale, passive Vorbereitungs- und
/// Pruefmassnahmen fuer den Empfaenger-Datenpfad mit Kurzname, Status, Meldung, naechster Aktion,
/// Prioritaet, Sperr-, Hinweis- und Bereitschaftskennzeichen sowie einer Massnahme-Pruefsumme.
/// Sie enthaelt keine reale Radio-, IQ-, Audioverarbeitung, Demodulation, Detektion, Paketierung,
/// Fehlercodierung und Decodierung.
/// </summary>
public sealed record Fb2SchmalbandRxKettenMassnahme(
    string Kurzname,
    string Status,
    string Meldung,
    string NaechsteAktion,
    int Prioritaet,
    bool IstSperre,
    bool IstHinweis,
    bool IstBereit,
    ushort MassnahmePruefsumme);
