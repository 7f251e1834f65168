/*
 * Evaluates multi-station field test assessments and builds a fixed beta checklist. Each
 * assessment becomes one radio trace plus zero or more follow-up items, one item for each
 * mandatory field that is not OK. An item's processing status is read from the stored result's
 * free text, which is split into sentences and searched for status markers that refer to the
 * field. Trace and item statuses are then combined into an overall status, a summary text and one
 * next action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// The overall status is OK only when one OK trace has an FB1 codec and an ACK that is not
    /// open, and an OK trace also shows mesh forwarding. It is Warnung when some other trace is OK,
    /// and Sperre when none is. Example: two OK traces, one of them FB1 with an ACK and neither a
    /// mesh route, give Warnung.
    /// </summary>
    public static FunkbrueckeBetaFunkdatenPruefung PruefeEchteFunkspuren(IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> bewertungen)
    {
        var spuren = bewertungen
            .Select(ErzeugeFunkspur)
            .ToArray();
        // SelectMany flattens the items of all assessments, so their count is unrelated to the
        // number of traces.
        var nacharbeiten = bewertungen
            .SelectMany(ErzeugeFunkspurNacharbeiten)
            .ToArray();

        var vollstaendig = spuren.Count(spur => spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var warnungen = spuren.Count(spur => IstWarnung(spur.Status));
        var sperren = spuren.Count(spur => IstSperre(spur.Status));
        // All three conditions must hold for the same trace: an OK trace without an ACK plus a
        // different FB1 trace does not count.
        var fb1Ack = spuren.Any(spur =>
            spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
            && spur.Codec.Contains("FB1", StringComparison.OrdinalIgnoreCase)
            && !IstOffen(spur.Ack));
        var meshWeiterleitung = spuren.Any(spur =>
            spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
            && IstMeshFunkspur(spur.FallName, spur.Route));

        var status = fb1Ack && meshWeiterleitung
            ? "OK"
            : vollstaendig > 0
                ? "Warnung"
                : "Sperre";
        // A blocking item is preferred, then the first item not yet done, which may be an accepted
        // one. If there is no such item, the fallback is the first non-OK trace whose status is
        // not "offen", then any non-OK trace. The result stays null when every trace is OK and no
        // item is pending.
        var nacharbeitFuerAktion = nacharbeiten.FirstOrDefault(IstBlockierendeNacharbeit)
            ?? nacharbeiten.FirstOrDefault(nacharbeit => !nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase));
        var naechsteAktion = nacharbeitFuerAktion?.NaechsteAktion
            ?? spuren.Where(spur => !spur.Status.Equals("offen", StringComparison.OrdinalIgnoreCase)).FirstOrDefault(spur => !spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion
            ?? spuren.FirstOrDefault(spur => !spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion;
        // This keeps the action derived from the follow-up items before naechsteAktion is
        // overwritten. In the OK branch it is dropped; in both other branches it is appended to
        // the fixed instruction.
        var pflichtfeldAktion = naechsteAktion;
        naechsteAktion = fb1Ack && meshWeiterleitung
            ? spuren.FirstOrDefault(spur => !spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion ?? "Echte Funkspuren mit Feldtestbericht und Exportübersicht sichern."
            : fb1Ack
                ? ErgaenzePflichtfeldAktion("Eine echte Mesh-Weiterleitung mit Route, Mesh-ACK, Gegenstation und Archivnachweis erfassen.", pflichtfeldAktion)
                : ErgaenzePflichtfeldAktion("Einen echten Zwei-Stationen-FB1-ACK mit Paket-ID, Gegenstation und Archivnachweis erfassen.", pflichtfeldAktion);

        // Only traces whose mandatory-field text contains "offen:" are listed, each prefixed with
        // a two-digit case number, for example "03 offen: …".
        var offenePflichtfelder = spuren.Where(spur => spur.Pflichtfelder.Contains("offen:", StringComparison.OrdinalIgnoreCase))
            .Select(spur => $"{spur.FallNummer:00} {spur.Pflichtfelder}")
            .ToArray();
        var pflichtfeldText = offenePflichtfelder.Length == 0
            ? ""
            : " Offene Pflichtfelder: " + string.Join(" | ", offenePflichtfelder) + ".";
        var nacharbeitText = nacharbeiten.Length == 0
            ? " Nacharbeit: keine offenen Pflichtfelder."
            : " Nacharbeit: " + FormatiereNacharbeitKurzfassung(nacharbeiten) + ".";
        return new FunkbrueckeBetaFunkdatenPruefung(
            status,
            $"Echte Funkspuren: {vollstaendig}/{spuren.Length} vollständig, {warnungen} Warnung(en), {sperren} Sperre(n), FB1-ACK {(fb1Ack ? "belegt" : "offen")}, Mesh-Route {(meshWeiterleitung ? "belegt" : "offen")}.{pflichtfeldText}{nacharbeitText}",
            naechsteAktion,
            vollstaendig,
            spuren.Length,
            spuren,
            nacharbeiten);
    }

    /// <summary>
    /// Returns the instruction unchanged when there is no usable field action. Otherwise it appends
    /// the field action after a fixed label.
    /// </summary>
    private static string ErgaenzePflichtfeldAktion(string aktion, string? pflichtfeldAktion)
    {
        return string.IsNullOrWhiteSpace(pflichtfeldAktion)
            ? aktion
            : aktion + " Erstes offenes Pflichtfeld: " + pflichtfeldAktion;
    }

    /// <summary>
    /// An assessment without a stored result yields no items at all, even though its fields are
    /// unchecked. Every item carries ready-made marker sentences for all three states, in the exact
    /// format that ErmittleNacharbeitsstatus later recognises.
    /// </summary>
    private static IReadOnlyList<FunkbrueckeBetaFunkspurNacharbeit> ErzeugeFunkspurNacharbeiten(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        if (bewertung.Ergebnis is null)
        {
            return Array.Empty<FunkbrueckeBetaFunkspurNacharbeit>();
        }

        var ergebnis = bewertung.Ergebnis;
        var pruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(bewertung.Fall, ergebnis);
        // The three parts are joined with spaces, but sentences are split only at periods and line
        // breaks. A part without a closing period therefore merges with the next one: "ACK
        // erhalten" and "Nacharbeit erledigt: Route" become a single sentence.
        var ergebnisText = string.Join(" ", ergebnis.Beobachtung, ergebnis.Nachweis, ergebnis.Abweichung);

        return pruefung.Felder
            .Where(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(feld => new
            {
                Feld = feld,
                Bearbeitungsstatus = ErmittleNacharbeitsstatus(feld.Name, ergebnisText)
            })
            .Select(eintrag => new FunkbrueckeBetaFunkspurNacharbeit(
                bewertung.Fall.Nummer,
                bewertung.Fall.Name,
                eintrag.Feld.Name,
                eintrag.Bearbeitungsstatus,
                ErmittleNacharbeitsfreigabe(eintrag.Bearbeitungsstatus),
                eintrag.Feld.Fundstelle,
                eintrag.Feld.Erwartung,
                FormatiereNacharbeitsAktion(eintrag.Feld.NaechsteAktion, eintrag.Feld.Name, eintrag.Bearbeitungsstatus),
                ZielEingabefeldFuerNacharbeit(eintrag.Feld.Name),
                FormatiereNacharbeitsEingabehinweis(bewertung.Fall.Nummer, eintrag.Feld.Name, eintrag.Feld.Erwartung),
                ErzeugeNacharbeitsMarker(bewertung.Fall.Nummer, eintrag.Feld.Name, "in Arbeit"),
                ErzeugeNacharbeitsMarker(bewertung.Fall.Nummer, eintrag.Feld.Name, "erledigt"),
                ErzeugeNacharbeitsMarker(bewertung.Fall.Nummer, eintrag.Feld.Name, "bewusst akzeptiert")))
            .ToArray();
    }

    /// <summary>
    /// The counts overlap. "in Arbeit" items also have the release status "blockierend offen", so
    /// they appear in both the blocking and in-progress counts. Example: one in progress, one open
    /// and one done give "3 Punkt(e), 2 blockierend offen, 1 in Arbeit, 0 dokumentiert akzeptiert,
    /// 1 erledigt".
    /// </summary>
    private static string FormatiereNacharbeitKurzfassung(IReadOnlyList<FunkbrueckeBetaFunkspurNacharbeit> nacharbeiten)
    {
        var offen = nacharbeiten.Count(IstBlockierendeNacharbeit);
        var akzeptiert = nacharbeiten.Count(nacharbeit => nacharbeit.Freigabestatus.Equals("dokumentiert akzeptiert", StringComparison.OrdinalIgnoreCase));
        var erledigt = nacharbeiten.Count(nacharbeit => nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase));
        var inArbeit = nacharbeiten.Count(nacharbeit => nacharbeit.Bearbeitungsstatus.Equals("in Arbeit", StringComparison.OrdinalIgnoreCase));

        return $"{nacharbeiten.Count} Punkt(e), {offen} blockierend offen, {inArbeit} in Arbeit, {akzeptiert} dokumentiert akzeptiert, {erledigt} erledigt";
    }

    /// <summary>
    /// An empty list counts as OK. A list with only accepted and done items gives Warnung, and any
    /// blocking item makes the result Sperre.
    /// </summary>
    private static string StatusFuerNacharbeiten(IReadOnlyList<FunkbrueckeBetaFunkspurNacharbeit> nacharbeiten)
    {
        if (nacharbeiten.Count == 0 || nacharbeiten.All(nacharbeit => nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase)))
        {
            return "OK";
        }

        if (!nacharbeiten.Any(IstBlockierendeNacharbeit))
        {
            return "Warnung";
        }

        return "Sperre";
    }

    /// <summary>
    /// The per-item counterpart of StatusFuerNacharbeiten: done is OK, blocking is Sperre, and
    /// documented acceptance is Warnung.
    /// </summary>
    private static string StatusFuerAbschlussNacharbeit(FunkbrueckeBetaFunkspurNacharbeit nacharbeit)
    {
        if (nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase))
        {
            return "OK";
        }

        return IstBlockierendeNacharbeit(nacharbeit)
            ? "Sperre"
            : "Warnung";
    }

    /// <summary>
    /// In-progress items get the "erledigt" marker and accepted items keep their acceptance marker.
    /// Otherwise the "in Arbeit" marker is returned.
    /// </summary>
    private static string MarkerFuerAbschlussNacharbeit(FunkbrueckeBetaFunkspurNacharbeit nacharbeit)
    {
        if (nacharbeit.Bearbeitungsstatus.Equals("in Arbeit", StringComparison.OrdinalIgnoreCase))
        {
            return nacharbeit.MarkerErledigt;
        }

        return nacharbeit.Bearbeitungsstatus.Equals("bewusst akzeptiert", StringComparison.OrdinalIgnoreCase)
            ? nacharbeit.MarkerAkzeptiert
            : nacharbeit.MarkerInArbeit;
    }

    /// <summary>
    /// Blocking items come first in the concatenation, so an accepted item only supplies the action
    /// when nothing blocks. Output looks like "Fall 04 Gegenstation: …". When every item is done,
    /// or there are none, the fixed archive instruction is returned.
    /// </summary>
    private static string NaechsteAktionFuerNacharbeiten(IReadOnlyList<FunkbrueckeBetaFunkspurNacharbeit> nacharbeiten)
    {
        return nacharbeiten.Where(IstBlockierendeNacharbeit)
            .Concat(nacharbeiten.Where(nacharbeit => !nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase)))
            .Select(nacharbeit => $"Fall {nacharbeit.FallNummer:00} {nacharbeit.Pflichtfeld}: {nacharbeit.NaechsteAktion}")
            .FirstOrDefault() ?? "Funkspur-Nacharbeit mit Bericht und Exportübersicht archivieren.";
    }

    private static bool IstBlockierendeNacharbeit(FunkbrueckeBetaFunkspurNacharbeit nacharbeit)
    {
        return nacharbeit.Freigabestatus.Equals("blockierend offen", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The order of checks decides conflicts. A sentence holding both "erledigt" and "Restrisiko
    /// akzeptiert" for the same field yields "bewusst akzeptiert". The plain marker "akzeptiert"
    /// also matches any sentence containing "bewusst akzeptiert".
    /// </summary>
    private static string ErmittleNacharbeitsstatus(string pflichtfeld, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "offen";
        }

        if (EnthaeltNacharbeitsMarker(text, pflichtfeld, "bewusst akzeptiert", "akzeptiert", "freigegeben trotz", "Restrisiko akzeptiert", "Rest risiko akzeptiert"))
        {
            return "bewusst akzeptiert";
        }

        if (EnthaeltNacharbeitsMarker(text, pflichtfeld, "erledigt", "abgeschlossen", "nachgetragen", "geklärt", "geklaert"))
        {
            return "erledigt";
        }

        // "wartet" only counts in a sentence that also passes the keyword filter in
        // ZerlegeNacharbeitssaetze, for example one containing "Nacharbeit".
        return EnthaeltNacharbeitsMarker(text, pflichtfeld, "in Arbeit", "in Klärung", "in Klaerung", "wird geklärt", "wird geklaert", "wartet")
            ? "in Arbeit"
            : "offen";
    }

    /// <summary>
    /// "offen", "in Arbeit" and any unknown status all map to "blockierend offen", so only done and
    /// accepted items stop blocking.
    /// </summary>
    private static string ErmittleNacharbeitsfreigabe(string bearbeitungsstatus)
    {
        return bearbeitungsstatus switch
        {
            "bewusst akzeptiert" => "dokumentiert akzeptiert",
            "erledigt" => "erledigt",
            _ => "blockierend offen"
        };
    }

    /// <summary>
    /// The last branch asks for exactly the marker text ("Nacharbeit erledigt: &lt;field&gt;" or
    /// "bewusst akzeptiert: &lt;field&gt;") that the marker search recognises on the next check.
    /// </summary>
    private static string FormatiereNacharbeitsAktion(string aktion, string pflichtfeld, string bearbeitungsstatus)
    {
        return bearbeitungsstatus switch
        {
            "bewusst akzeptiert" => $"{pflichtfeld} ist bewusst akzeptiert; Begründung im Bericht belassen und Export sichern.",
            "erledigt" => $"{pflichtfeld} ist als erledigt dokumentiert; Funkspur erneut prüfen und Archivnachweis sichern.",
            "in Arbeit" => $"{aktion} Status im gespeicherten Mehrstations-Ergebnis auf erledigt oder bewusst akzeptiert bringen.",
            _ => $"{aktion} Danach im gespeicherten Ergebnis `Nacharbeit erledigt: {pflichtfeld}` oder `bewusst akzeptiert: {pflichtfeld}` dokumentieren."
        };
    }

    /// <summary>
    /// The Nachweis keywords are checked first, so a field name containing both "Archiv" and
    /// "Abweichung" is routed to Nachweis. Any name matching none of the keywords goes to
    /// Beobachtung.
    /// </summary>
    private static string ZielEingabefeldFuerNacharbeit(string pflichtfeld)
    {
        if (pflichtfeld.Contains("Archiv", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Puffer", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Kanal", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Kompat", StringComparison.OrdinalIgnoreCase))
        {
            return "Nachweis";
        }

        return pflichtfeld.Contains("Abweichung", StringComparison.OrdinalIgnoreCase)
            ? "Abweichung"
            : "Beobachtung";
    }

    private static string FormatiereNacharbeitsEingabehinweis(int fallNummer, string pflichtfeld, string erwartung)
    {
        var feld = ZielEingabefeldFuerNacharbeit(pflichtfeld);
        // The marker is sent to Abweichung because that field is part of the joined text that the
        // status search reads.
        return $"Fall {fallNummer:00} öffnen, Feld `{feld}` ergänzen: {erwartung} Danach einen Statusmarker in `Abweichung` setzen.";
    }

    /// <summary>
    /// Example: case 3, field "Route", status "erledigt" gives "Nacharbeit erledigt: Fall 03
    /// Route.". The trailing period ends the sentence, and the rest contains "Nacharbeit", the
    /// marker and the field name, so it is read back as erledigt.
    /// </summary>
    private static string ErzeugeNacharbeitsMarker(int fallNummer, string pflichtfeld, string status)
    {
        return $"Nacharbeit {status}: Fall {fallNummer:00} {pflichtfeld}.";
    }

    /// <summary>
    /// Works sentence by sentence: a marker and a field reference must appear in the same sentence.
    /// A blanket phrase such as "alle offenen Felder" stands in for the field reference, so one
    /// sentence can settle every field of a case. The search stops at the first sentence that
    /// satisfies both conditions.
    /// </summary>
    private static bool EnthaeltNacharbeitsMarker(string text, string pflichtfeld, params string[] marker)
    {
        foreach (var satz in ZerlegeNacharbeitssaetze(text))
        {
            if (!marker.Any(wert => satz.Contains(wert, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            if (EnthaeltFeldbezug(satz, pflichtfeld)
                || satz.Contains("alle Nacharbeit", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("alle offenen Pflichtfelder", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("alle offenen Felder", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static IEnumerable<string> ZerlegeNacharbeitssaetze(string text)
    {
        // Splitting at every period also breaks decimals and abbreviations, so "Fassung 0.8
        // erledigt" becomes separate pieces. Only pieces containing one of the keywords are kept,
        // and "akzeptiert" already covers "bewusst akzeptiert".
        return text.Split(['.', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(satz => satz.Contains("Nacharbeit", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("bewusst akzeptiert", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("akzeptiert", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("erledigt", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("in Arbeit", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("in Klärung", StringComparison.OrdinalIgnoreCase)
                || satz.Contains("in Klaerung", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Each field family accepts its own synonyms. The first matching family decides, so a field
    /// name containing both "Paket" and "ACK" accepts only packet or sequence wording. "Seq" also
    /// matches "Sequenz". Unrecognised field names fall back to a literal, case-insensitive match
    /// of the field name itself.
    /// </summary>
    private static bool EnthaeltFeldbezug(string text, string pflichtfeld)
    {
        if (pflichtfeld.Contains("Paket", StringComparison.OrdinalIgnoreCase))
        {
            return text.Contains("Paket", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Sequenz", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Seq", StringComparison.OrdinalIgnoreCase);
        }

        if (pflichtfeld.Contains("ACK", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("NACK", StringComparison.OrdinalIgnoreCase))
        {
            return text.Contains("ACK", StringComparison.OrdinalIgnoreCase)
                || text.Contains("NACK", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Resume", StringComparison.OrdinalIgnoreCase);
        }

        if (pflichtfeld.Contains("Route", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Hop", StringComparison.OrdinalIgnoreCase))
        {
            return text.Contains("Route", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Hop", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Weiterleitung", StringComparison.OrdinalIgnoreCase);
        }

        if (pflichtfeld.Contains("Gegenstation", StringComparison.OrdinalIgnoreCase))
        {
            // A sentence that only contains something matching RufzeichenRegex also counts as
            // referring to the counterstation field.
            return text.Contains("Gegenstation", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Rufzeichen", StringComparison.OrdinalIgnoreCase)
                || RufzeichenRegex.IsMatch(text);
        }

        if (pflichtfeld.Contains("Codec", StringComparison.OrdinalIgnoreCase))
        {
            return text.Contains("Codec", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Modem", StringComparison.OrdinalIgnoreCase)
                || text.Contains("FSK", StringComparison.OrdinalIgnoreCase)
                || text.Contains("OFDM", StringComparison.OrdinalIgnoreCase);
        }

        if (pflichtfeld.Contains("Archiv", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Kanal", StringComparison.OrdinalIgnoreCase)
            || pflichtfeld.Contains("Puffer", StringComparison.OrdinalIgnoreCase))
        {
            return text.Contains("Archiv", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Screenshot", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Kanalwächter", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Kanalwaechter", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Sendepuffer", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Arbeitsliste", StringComparison.OrdinalIgnoreCase);
        }

        return text.Contains(pflichtfeld, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Always returns the same seven checkpoints in a fixed order. Three of them take their status
    /// straight from the input text through StatusAusText, and three use dedicated status helpers.
    /// The simulation point is derived from a count instead: 6 or more prepared simulations give
    /// OK, and 5 gives Warnung, never Sperre.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeFeldtestBetaCheckpunkt> ErzeugeCheckliste(FunkbrueckeFeldtestBetaEingang eingang)
    {
        return
        [
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Protokollstand",
                "alle Stationen",
                "FB1 v1 und Mesh-Arbeitsfassung 0.8 sind sichtbar geprüft; Laborpfade bleiben gesperrt.",
                eingang.ProtokollStatus,
                StatusAusText(eingang.ProtokollStatus),
                "Protokoll-Tab prüfen und gemischte Stationsstände dokumentieren."),
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Kanal und TX-Sicherheit",
                "sendende Station",
                "Kanalprüfung, FB1-Horchfenster, Audioeingang und Not-Aus sind vor jeder Aussendung aktiv.",
                eingang.KanalStatus,
                StatusAusText(eingang.KanalStatus),
                "Kanalprüfung aktivieren und nur bei freiem FB1-Horchfenster senden."),
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Rollen A/B/C",
                "Station A, Weiterleiter B, Ziel C",
                "Mindestens zwei Mehrstationsfälle sind bestätigt; Drei-Stationen-Weiterleitung ist vorbereitet.",
                eingang.MehrstationsStatus,
                StatusFuerMehrstationsRollen(eingang),
                "Mehrstations-Testfälle mit Beobachtung, Nachweis und Erfolgsmarkierung ergänzen."),
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Mesh-Neustart",
                "alle Stationen",
                "Offene Zustellungen, ACK-Erwartungen und Paketstatus überstehen einen Neustart nachvollziehbar.",
                eingang.MeshNeustartStatus,
                StatusFuerMeshNeustart(eingang),
                "Ausgangskorb nach Neustart prüfen, fällige Wiederholungen kontrollieren und Duplikate bereinigen."),
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Datei-Wiederaufnahme",
                "Station A/C",
                "Datei-Sendepuffer, offene Datei-NACKs und Resume-Fälle sind nach einem Neustart eindeutig fortsetzbar.",
                eingang.DateiWiederanlaufStatus,
                StatusFuerDateiWiederanlauf(eingang),
                "Datei-Arbeitsliste prüfen, fehlende Sendepuffer klären und offene Resume-Fälle bewusst fortsetzen."),
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Bericht und Nachweise",
                "Leitstation",
                "Feldtestbericht, Exportübersicht, Anlagen und Mehrstations-Ergebnisse sind prüfbar.",
                eingang.BerichtStatus,
                StatusAusText(eingang.BerichtStatus),
                "Bericht prüfen, fehlende Anlagen exportieren und offene Felder ausfüllen."),
            new FunkbrueckeFeldtestBetaCheckpunkt(
                "Simulation und Abbruch",
                "Testleitung",
                "Fehlende Route, TTL-Ablauf, Duplikat, fehlendes Mesh-ACK, NACK/Resume, Kanalbelegung und echte Mehrstations-Fehlerfälle sind als Simulation benannt.",
                $"{eingang.SimulationenBereit} Simulation(en) vorbereitet.",
                eingang.SimulationenBereit >= 6 ? "OK" : "Warnung",
                "Grundsimulationen und Mehrstations-Fehlerfälle vor dem echten Beta-Feldtest einmal durchgehen.")
        ];
    }
}
