/*
 * Rates a field proof record in two stages. It is technically complete when all mandatory text
 * fields are filled, the sequence number is non-zero and the result is neither Offen nor Gesperrt.
 * It is mesh-ready only when, in addition, the result is QsoBestaetigt, the link was a real radio
 * link and the test lead has confirmed it. ErzeugeNachbarlink first runs Bewerte, then turns the
 * same record into a neighbour link with normalised call signs and both directions. That link is
 * approved only when Bewerte reports the record as mesh-ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Schlanke Prüfung, ob ein Feldnachweis für Karte/Mesh verwendet werden darf.
/// </summary>
public static class Fb2FeldnachweisPruefung
{
    public static Fb2FeldnachweisBewertung Bewerte(Fb2Feldnachweis nachweis)
    {
        ArgumentNullException.ThrowIfNull(nachweis);

        var pflichtMeldungen = new List<string>();
        if (string.IsNullOrWhiteSpace(nachweis.NachweisId)) pflichtMeldungen.Add("Nachweis-ID fehlt.");
        if (string.IsNullOrWhiteSpace(nachweis.EigeneStation)) pflichtMeldungen.Add("Eigene Station fehlt.");
        if (string.IsNullOrWhiteSpace(nachweis.Gegenstation)) pflichtMeldungen.Add("Gegenstation fehlt.");
        if (string.IsNullOrWhiteSpace(nachweis.Frequenz)) pflichtMeldungen.Add("Frequenz fehlt.");
        if (string.IsNullOrWhiteSpace(nachweis.Modus)) pflichtMeldungen.Add("FB2-Modus fehlt.");
        // A sequence number of zero counts as missing.
        if (nachweis.Sequenznummer == 0) pflichtMeldungen.Add("Sequenznummer fehlt.");
        if (nachweis.Ergebnis is Fb2FeldnachweisErgebnis.Offen or Fb2FeldnachweisErgebnis.Gesperrt) pflichtMeldungen.Add("QSO-Ergebnis ist nicht bestätigt.");

        var technischMussPasssend = pflichtMeldungen.Count == 0;
        var abnahmeMussPasssend = technischMussPasssend
            && nachweis.Ergebnis == Fb2FeldnachweisErgebnis.QsoBestaetigt
            && nachweis.EchteFunkstrecke
            && nachweis.TestleitungBestaetigt;

        if (!technischMussPasssend)
        {
            return new Fb2FeldnachweisBewertung(
                false,
                false,
                "FB2-Feldnachweis unvollständig.",
                string.Join(" ", pflichtMeldungen),
                pflichtMeldungen[0]);
        }

        if (!abnahmeMussPasssend)
        {
            // The checks run in a fixed order: the real-link flag first, then test-lead
            // confirmation. The last message covers a result value that is neither Offen, Gesperrt
            // nor QsoBestaetigt.
            var offen = !nachweis.EchteFunkstrecke
                ? "Der Nachweis stammt nicht von einer echten Funkstrecke."
                : !nachweis.TestleitungBestaetigt
                    ? "Die Testleitung hat den Nachweis noch nicht bestätigt."
                    : "Das QSO ist noch nicht vollständig bestätigt.";

            return new Fb2FeldnachweisBewertung(
                true,
                false,
                "FB2-Feldnachweis vollständig, aber nicht mesh-tauglich.",
                offen,
                "Echte Funkstrecke, QSO-Abschluss und Testleitungsbestätigung nachtragen.");
        }

        return new Fb2FeldnachweisBewertung(
            true,
            true,
            "FB2-Feldnachweis mesh-tauglich.",
            $"{nachweis.EigeneStation} an {nachweis.Gegenstation}, {nachweis.Frequenz}, {nachweis.Modus}, Sequenz {nachweis.Sequenznummer}.",
            "Nachweis darf als Eingang für die Mesh-Freigabekette dienen.");
    }

    public static Fb2NachbarFeldnachweis ErzeugeNachbarlink(Fb2Feldnachweis nachweis)
    {
        ArgumentNullException.ThrowIfNull(nachweis);

        var bewertung = Bewerte(nachweis);
        var eigene = Normalisiere(nachweis.EigeneStation);
        var nachbar = Normalisiere(nachweis.Gegenstation);
        // Example: " dl1abc " and "dk2xy" give "DL1ABC -> DK2XY" and "DK2XY -> DL1ABC".
        var hinweg = $"{eigene} -> {nachbar}";
        var rueckweg = $"{nachbar} -> {eigene}";

        // A rejected link still carries both stations and directions for display, but its detail
        // and next action come straight from Bewerte.
        if (!bewertung.IstMeshTauglich)
        {
            return new Fb2NachbarFeldnachweis(
                false,
                false,
                eigene,
                nachbar,
                hinweg,
                rueckweg,
                Bereinige(nachweis.Modus, "Modus offen"),
                nachweis.ErfasstAm,
                "FB2-Nachbar-Feldnachweis nicht freigegeben.",
                bewertung.Detail,
                bewertung.NaechsteAktion);
        }

        return new Fb2NachbarFeldnachweis(
            true,
            true,
            eigene,
            nachbar,
            hinweg,
            rueckweg,
            Bereinige(nachweis.Modus, "Modus offen"),
            nachweis.ErfasstAm,
            "FB2-Nachbar-Feldnachweis bidirektional nutzbar.",
            $"Echtes bestätigtes QSO {hinweg} belegt den direkten Mesh-Nachbarn auch für {rueckweg}; Modus {Bereinige(nachweis.Modus, "Modus offen")}, Sequenz {nachweis.Sequenznummer}.",
            "Nachbarlink in Mesh-Freigabekette, Karte und Modusentscheidung verwenden.");
    }

    /// <summary>
    /// Trims and upper-cases the call sign so that directions compare and print uniformly; blank
    /// input becomes "UNBEKANNT".
    /// </summary>
    private static string Normalisiere(string rufzeichen)
        => string.IsNullOrWhiteSpace(rufzeichen) ? "UNBEKANNT" : rufzeichen.Trim().ToUpperInvariant();

    private static string Bereinige(string? text, string ersatz)
        => string.IsNullOrWhiteSpace(text) ? ersatz : text.Trim();
}
