/*
 * Checks whether a received mesh envelope is the end-to-end delivery confirmation for one specific
 * order. Bewerte first filters on the payload kind, then decodes the payload with
 * MeshZustellbestaetigungCodec, and finally compares the packet id, origin and target after
 * normalisation.
 */
using System;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2MeshEndeZuEndeAckBewertung(
    bool IstPassend,
    bool IstZustellbestaetigung,
    string OriginalPaketId,
    string Status,
    string Detail,
    string NaechsteAktion);

public static class Fb2MeshEndeZuEndeAckPruefung
{
    /// <summary>
    /// IstZustellbestaetigung separates an envelope that is not a confirmation at all (false) from
    /// one that failed to decode or does not match (true), so callers can tell why IstPassend is
    /// false.
    /// </summary>
    public static Fb2MeshEndeZuEndeAckBewertung Bewerte(
        Fb2MeshEmpfangsBewertung empfang,
        string erwartetePaketId,
        string erwarteterUrsprung,
        string erwartetesZiel)
    {
        ArgumentNullException.ThrowIfNull(empfang);
        if (empfang.Weiterleitung is null || !empfang.Weiterleitung.NutzlastArt.Equals("Zustellbestaetigung", StringComparison.OrdinalIgnoreCase))
            return new Fb2MeshEndeZuEndeAckBewertung(false, false, string.Empty, "FB2-Mesh-Ende-zu-Ende-ACK fehlt.", "Der empfangene Mesh-Umschlag ist keine Zustellbestätigung.", "Auftrag offen lassen und Retry-/Timeoutlogik weiterlaufen lassen.");
        if (!MeshZustellbestaetigungCodec.VersucheDekodieren(empfang.Weiterleitung.Nutzlast, out var ack, out var fehler) || ack is null)
            return new Fb2MeshEndeZuEndeAckBewertung(false, true, string.Empty, "FB2-Mesh-Ende-zu-Ende-ACK nicht dekodierbar.", fehler, "ACK nur im Monitor anzeigen und Auftrag nicht abschließen.");
        // All three fields must match. The packet id goes through the same normalisation as the
        // call signs, so case and surrounding whitespace are ignored.
        var paketPasst = NormalisiereRufzeichen(ack.OriginalPaketId).Equals(NormalisiereRufzeichen(erwartetePaketId), StringComparison.OrdinalIgnoreCase);
        var ursprungPasst = NormalisiereRufzeichen(ack.UrsprungRufzeichen).Equals(NormalisiereRufzeichen(erwarteterUrsprung), StringComparison.OrdinalIgnoreCase);
        var zielPasst = NormalisiereRufzeichen(ack.ZielRufzeichen).Equals(NormalisiereRufzeichen(erwartetesZiel), StringComparison.OrdinalIgnoreCase);
        var passt = paketPasst && ursprungPasst && zielPasst;
        return new Fb2MeshEndeZuEndeAckBewertung(
            passt,
            true,
            ack.OriginalPaketId,
            passt ? "FB2-Mesh-Ende-zu-Ende-ACK passt." : "FB2-Mesh-Ende-zu-Ende-ACK passt nicht zum Auftrag.",
            $"ACK Paket {ack.OriginalPaketId}, Ursprung {ack.UrsprungRufzeichen}, Ziel {ack.ZielRufzeichen}, Bestätiger {ack.BestaetigerRufzeichen}, Pfad {ack.Pfad}.",
            passt ? "Originalauftrag abschließen und offene Wiederholungen entfernen." : "ACK protokollieren, aber den ursprünglichen Auftrag weiter offen halten.");
    }

    /// <summary>
    /// Trims and upper-cases the text, so " db1abc " becomes "DB1ABC". Null, empty or blank input
    /// becomes "UNBEKANNT", so a blank expected value matches a blank value in the ACK.
    /// </summary>
    private static string NormalisiereRufzeichen(string text)
    {
        var wert = (text ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(wert) ? "UNBEKANNT" : wert;
    }
}
