/*
 * Immutable records hold lab receive-test data: an expected frame with its mode, sequence number,
 * addresses, payload and duration; a comparison outcome with status and next action; and an audio
 * search result with a best result, all and multiple results, a message and a tally.
 */
using System.Collections.Generic;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>Erwarteter Rahmen für einen Labor-Empfangstest.</summary>
public sealed record Fb2LaborRxErwartung(
    Funkbruecke.Core.Kern.Fb2UebertragungsModus Modus,
    string ModusName,
    string ModusKurzname,
    ushort Sequenznummer,
    string Absender,
    string Empfaenger,
    string Nutztext,
    int NutzdatenBytes,
    string RahmenText,
    double DauerSekunden)
{
    /// <summary>
    /// Built fresh on each read; for example, ModusName "A", Sequenznummer 7 and NutzdatenBytes 12
    /// give "A, Sequenz 7, 12 Byte".
    /// </summary>
    public string Kurzbeschreibung => $"{ModusName}, Sequenz {Sequenznummer}, {NutzdatenBytes} Byte";
}

/// <summary>Vergleich Erwartung gegen tatsächlichen Rahmen.</summary>
public sealed record Fb2LaborRxVergleich(
    bool ErwartungVorhanden,
    bool Passt,
    string Status,
    string NaechsteAktion);

/// <summary>
/// Ergebnis einer gezielten Audio-Suche – mehrere Dekodierwege oder Bereiche.
/// </summary>
public sealed record Fb2AudioSuchErgebnis(
    bool Erfolgreich,
    Fb2AudioEmpfangsErgebnis BestesErgebnis,
    IReadOnlyList<Fb2AudioEmpfangsErgebnis> Ergebnisse,
    IReadOnlyList<Fb2AudioEmpfangsErgebnis> MehrfachErgebnisse,
    string Meldung,
    Fb2AudioSuchBilanz Bilanz);
