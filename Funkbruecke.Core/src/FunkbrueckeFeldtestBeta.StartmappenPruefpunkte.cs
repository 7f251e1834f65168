/*
 * Turns field-test inputs into check points for cross-checking the beta start folder, and into
 * points for the start decision. Most Pruefe methods copy one input record into a point made of
 * area name, status, finding, requirement text and next action. When the status is not "OK", the
 * next action is usually the record's own NaechsteAktion. Status values are the strings "OK",
 * "Warnung" and "Sperre". PruefeFeldversuchsAblaufBelege looks up three report attachments by
 * name, rates them and the stored multi-station results, and picks one next action in a fixed
 * priority order. The PruefeStartentscheidung… methods at the end read back points that are
 * already in a Gegenpruefung by their area name, so they depend on the area strings used by the
 * earlier Pruefe methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Returns "OK" only when both counters are zero or below. For example, NackOffen 0 with
    /// OffeneMeshZustellungen 1 gives "Warnung". Negative counters are treated like zero.
    /// </summary>
    private static string StatusFuerNackFortsetzung(FunkbrueckeFeldtestBetaEingang eingang)
    {
        return eingang.NackOffen <= 0 && eingang.OffeneMeshZustellungen <= 0 ? "OK" : "Warnung";
    }

    /// <summary>
    /// A "Sperre" that StatusAusText reads from MehrstationsStatus wins before the counter is
    /// looked at. Otherwise MehrstationsOk decides the result: 2 or more gives "OK", 1 gives
    /// "Warnung", and 0 or less gives "Sperre".
    /// </summary>
    private static string StatusFuerEchteFunkdatenVorBeta(FunkbrueckeFeldtestBetaEingang eingang)
    {
        if (StatusAusText(eingang.MehrstationsStatus) == "Sperre")
        {
            return "Sperre";
        }

        return eingang.MehrstationsOk >= 2
            ? "OK"
            : eingang.MehrstationsOk > 0
                ? "Warnung"
                : "Sperre";
    }

    /// <summary>
    /// Starts from StatusFuerPflichtangabe and only ever lowers an "OK". A text such as "MD: a.md"
    /// without an "HTML:" marker becomes "Warnung". A status that is already not "OK" is kept as it
    /// is. Both markers are matched case-insensitively anywhere in the text.
    /// </summary>
    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeStartmappenExport(string startmappenExportpfade)
    {
        var status = StatusFuerPflichtangabe(startmappenExportpfade);
        if (status == "OK" &&
            (!startmappenExportpfade.Contains("MD:", StringComparison.OrdinalIgnoreCase) ||
             !startmappenExportpfade.Contains("HTML:", StringComparison.OrdinalIgnoreCase)))
        {
            status = "Warnung";
        }

        // The finding shows the raw path text, or a fixed placeholder when the text is empty or
        // whitespace.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Startmappen-Export",
            status,
            string.IsNullOrWhiteSpace(startmappenExportpfade)
                ? "noch keine Startmappe exportiert"
                : startmappenExportpfade,
            "Markdown- und HTML-Datei der v0.9.0-Startmappe liegen als Feldteam-Unterlage vor.",
            status == "OK"
                ? "Startmappe mit Feldteam teilen."
                : "Startmappe exportieren und Pfade im Bericht prüfen.");
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeStartmappenDokument(
        FunkbrueckeBetaStartmappenDokument dokument)
    {
        // Combines the document's own status with nine part statuses. Startstatus,
        // OffeneFeldtestdaten, ExportpaketPruefung and Probelauf are dereferenced directly, so
        // they must not be null. The five nullable parts add "OK" when absent, so a missing part
        // does not change the result by itself.
        var status = StrengsterStatus(
            dokument.Status,
            dokument.Startstatus.Status,
            dokument.OffeneFeldtestdaten.Status,
            dokument.ExportpaketPruefung.Status,
            dokument.Probelauf.Status,
            dokument.FeldversuchsAblauf?.Status ?? "OK",
            dokument.TechnischeStartfreigabe?.Status ?? "OK",
            dokument.TechnikVorstartProbelauf?.Status ?? "OK",
            dokument.ProtokollEinfrierstand?.Status ?? "OK",
            dokument.FeldtestoffenVorpruefung?.Status ?? "OK");

        // The finding joins the summary with the start status's Freigabe text. Any status other
        // than exactly "OK" hands over the document's NaechsteAktion.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Startmappen-Inhalt",
            status,
            $"{dokument.Kurzfassung} Startstatus {dokument.Startstatus.Freigabe}.",
            "Startmappe, Startstatus, offene Feldtestdaten, Exportpaket, Probelauf, Feldversuchs-Ablauf, technische Startfreigabe, Technik-Vorstart-Probelauf, FB2-/Mesh-Einfrierstand und Feldtestoffen-Vorprüfung widersprechen sich nicht.",
            status == "OK"
                ? "Inhalt mit Testleitung gegenlesen."
                : dokument.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeTechnischeStartfreigabe(
        FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe)
    {
        // Collects every check point whose status is not "OK" (case-insensitive) as "Bereich:
        // Status". Two open points are joined as, for example, "CAT/PTT: Warnung · TX-Sperren:
        // Sperre". This list only feeds the finding text.
        var offenePunkte = technischeStartfreigabe.Pruefpunkte
            .Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(punkt => $"{punkt.Bereich}: {punkt.Status}")
            .ToArray();
        var befund = offenePunkte.Length == 0
            ? $"{technischeStartfreigabe.Kurzfassung} Keine technische Sperre offen."
            : $"{technischeStartfreigabe.Kurzfassung} Offen: {string.Join(" · ", offenePunkte)}. Letzte Sperre: {technischeStartfreigabe.LetzteSperre}";

        // The status is passed through unchanged from the release record. The next action is
        // chosen by DarfSenden, not by the status.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Technische Startfreigabe",
            technischeStartfreigabe.Status,
            befund,
            "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen als Startmappen-Nachweis vollständig prüfbar sein.",
            technischeStartfreigabe.DarfSenden
                ? "Technische Startfreigabe zusammen mit Startmappe archivieren."
                : technischeStartfreigabe.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeTechnikVorstartProbelauf(
        FunkbrueckeBetaTechnikVorstartProbelauf probelauf)
    {
        // Same pattern as the technical start release, but over the dry-run steps. The finding
        // names ErsteSperre instead of LetzteSperre.
        var offeneSchritte = probelauf.Schritte
            .Where(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(schritt => $"{schritt.Bereich}: {schritt.Status}")
            .ToArray();
        var befund = offeneSchritte.Length == 0
            ? $"{probelauf.Kurzfassung} Trockenlauf ohne Aussendung vollständig."
            : $"{probelauf.Kurzfassung} Offen: {string.Join(" · ", offeneSchritte)}. Erste Sperre: {probelauf.ErsteSperre}";

        // Here the next action depends on the status being exactly "OK", not on a separate flag.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Technik-Vorstart-Probelauf",
            probelauf.Status,
            befund,
            "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen als Trockenlauf ohne PTT und ohne Aussendung belegt sein.",
            probelauf.Status == "OK"
                ? "Technik-Vorstart-Probelauf zusammen mit Startmappe und Startprotokoll archivieren."
                : probelauf.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeProtokollEinfrierstand(
        FunkbrueckeProtokollEinfrierNachweis einfrierstand)
    {
        // Passes status and texts through unchanged. FeldtestStartfaehig, not the status, decides
        // between the archiving hint and the record's own NaechsteAktion.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "FB2-/Mesh-Einfrierstand",
            einfrierstand.Status,
            $"{einfrierstand.Kurzfassung} {einfrierstand.Detail}",
            "Eingefrorene FB1-/Mesh-Teile, feldtestoffene Punkte und produktiv gesperrte Laborpfade müssen vor dem Feldversuch sichtbar sein.",
            einfrierstand.FeldtestStartfaehig
                ? "Einfrierstand mit Startmappe, Exportübersicht und Bericht archivieren."
                : einfrierstand.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeFeldtestoffenVorpruefung(
        FunkbrueckeProtokollFeldtestoffenVorpruefung vorpruefung)
    {
        // Same pass-through as the freeze-state point. The choice of next action again follows
        // FeldtestStartfaehig.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Feldtestoffene Einfrierpunkte",
            vorpruefung.Status,
            $"{vorpruefung.Kurzfassung} {vorpruefung.Detail}",
            "Routing sowie Datei/NACK/Resume müssen als gezielte Pflichtnachweise für den echten Mehrstationsversuch vorbereitet sein.",
            vorpruefung.FeldtestStartfaehig
                ? "Vorprüfung mit Startmappe, Exportübersicht und erstem Feldtestbericht abhaken."
                : vorpruefung.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeStartmappenAnlage(
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> berichtAnlagen)
    {
        // Fixes the attachment name and both texts, then leaves the lookup and rating to
        // PruefeBerichtAnlage.
        return PruefeBerichtAnlage(
            berichtAnlagen,
            "v0.9.0-Startmappe",
            "Startmappe ist als Berichtanlage verlinkt.",
            "Startmappe exportieren und Berichtvorlage erneut prüfen.");
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeMehrstationsAnlage(
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> berichtAnlagen)
    {
        // Same wrapper as for the start folder, for the multi-station results attachment.
        return PruefeBerichtAnlage(
            berichtAnlagen,
            "Mehrstations-Ergebnisse",
            "Gespeicherte Mehrstations-Ergebnisse sind als Berichtanlage verlinkt.",
            "Mehrstations-Testfälle übernehmen und Ergebnisdatei speichern.");
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeBerichtAnlage(
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> berichtAnlagen,
        string name,
        string okBefund,
        string offeneAktion)
    {
        // Takes the first attachment whose name matches case-insensitively. Later duplicates with
        // the same name are ignored.
        var anlage = berichtAnlagen.FirstOrDefault(kandidat => kandidat.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        // A missing attachment gives "Warnung", not "Sperre", and the caller's offeneAktion
        // becomes the next action.
        if (anlage is null)
        {
            return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
                $"Anlage: {name}",
                "Warnung",
                "Anlage fehlt in der Berichtvorlage.",
                $"{name} muss im Bericht als Nachweis sichtbar sein.",
                offeneAktion);
        }

        // IstSperre is checked before IstWarnung, so a status matching both counts as "Sperre".
        // Any status matching neither becomes "OK".
        var status = IstSperre(anlage.Status)
            ? "Sperre"
            : IstWarnung(anlage.Status)
                ? "Warnung"
                : "OK";
        // When the status is not "OK", the finding shows "Status: Pfad" and the next action is the
        // attachment's own Hinweis.
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            $"Anlage: {name}",
            status,
            status == "OK"
                ? okBefund
                : $"{anlage.Status}: {anlage.Pfad}",
            $"{name} muss als Berichtanlage verwendbar sein.",
            status == "OK"
                ? "Anlage mit Bericht archivieren."
                : anlage.Hinweis);
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeGespeicherteMehrstationsdaten(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // Counts "OK" cases case-insensitively and blocked cases through IstSperre. A case that is
        // neither, such as a warning, counts toward neither.
        var ok = mehrstationsBewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var gesperrt = mehrstationsBewertungen.Count(bewertung => IstSperre(bewertung.Gesamtstatus));
        // Any blocked case forces "Sperre" whatever the OK count. With none blocked, 2 or more OK
        // cases give "OK" and exactly 1 gives "Warnung". No OK case, including an empty list,
        // gives "Sperre". Example: 2 OK plus 1 "Warnung" gives "OK", while 2 OK plus 1 "Sperre"
        // gives "Sperre".
        var status = gesperrt > 0
            ? "Sperre"
            : ok >= 2
                ? "OK"
                : ok > 0
                    ? "Warnung"
                    : "Sperre";
        // Takes at most three non-OK cases, in list order, with two-digit case numbers such as
        // "Fall 03: …". If only one case exists and it is OK, the status is "Warnung" but this
        // list is empty, so the generic instruction is used instead.
        var offeneAktionen = mehrstationsBewertungen
            .Where(bewertung => !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(bewertung => $"Fall {bewertung.Fall.Nummer:00}: {bewertung.NaechsteAktion}")
            .Take(3)
            .ToArray();

        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Gespeicherte Mehrstationsdaten",
            status,
            $"{ok}/{mehrstationsBewertungen.Count} Mehrstationsfall/Mehrstationsfälle OK.",
            "Mindestens zwei gespeicherte echte Mehrstationsfälle müssen vor der Beta belegbar sein.",
            status == "OK"
                ? "Mehrstationsdaten mit Startmappe und Bericht abgleichen."
                : offeneAktionen.Length == 0
                    ? "Mehrstations-Testfälle durchführen und speichern."
                    : string.Join(" · ", offeneAktionen));
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeFeldversuchsAblaufBelege(
        FunkbrueckeBetaFeldversuchsAblauf ablauf,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> berichtAnlagen,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // The three attachments are looked up once by fixed name and reused for the status, the
        // per-step evidence and the next action.
        var startmappe = FindeBerichtAnlage(berichtAnlagen, "v0.9.0-Startmappe");
        var exportuebersicht = FindeBerichtAnlage(berichtAnlagen, "Feldtest-Exportübersicht");
        var mehrstationsAnlage = FindeBerichtAnlage(berichtAnlagen, "Mehrstations-Ergebnisse");
        var mehrstationsStatus = StatusFuerMehrstationsdaten(mehrstationsBewertungen);
        // The Ablauf status, the three attachment ratings and the multi-station rating all go into
        // one combined status.
        var status = StrengsterStatus(
            ablauf.Status,
            StatusFuerBerichtAnlage(startmappe),
            StatusFuerBerichtAnlage(exportuebersicht),
            StatusFuerBerichtAnlage(mehrstationsAnlage),
            mehrstationsStatus);
        // Formats every step regardless of its own status, so the finding lists the whole
        // sequence, joined with " · ".
        var offeneSchritte = ablauf.Schritte
            .Select(schritt => FormatiereAblaufBeleg(schritt, startmappe, exportuebersicht, mehrstationsAnlage, mehrstationsBewertungen))
            .ToArray();

        // The prioritised next action is only computed when the combined status is not exactly
        // "OK".
        var nextAction = status == "OK"
            ? "Ablaufbelege mit Testleitung gegenlesen und gemeinsam archivieren."
            : NaechsteAktionFuerAblaufBelege(
                ablauf,
                startmappe,
                exportuebersicht,
                mehrstationsAnlage,
                mehrstationsBewertungen,
                mehrstationsStatus);

        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Feldversuchs-Ablaufbelege",
            status,
            string.Join(" · ", offeneSchritte),
            "Jeder Ablaufabschnitt verweist auf eine verwendbare Startmappe, Exportübersicht oder gespeicherte Mehrstationsdaten.",
            nextAction);
    }

    private static FunkbrueckeFeldtestBerichtAnlage? FindeBerichtAnlage(
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> berichtAnlagen,
        string name)
    {
        // Returns the first case-insensitive name match, or null when there is none.
        return berichtAnlagen.FirstOrDefault(anlage => anlage.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    private static string StatusFuerBerichtAnlage(FunkbrueckeFeldtestBerichtAnlage? anlage)
    {
        // A missing attachment rates as "Warnung". Otherwise the IstSperre-before-IstWarnung order
        // applies, as in PruefeBerichtAnlage.
        if (anlage is null)
        {
            return "Warnung";
        }

        return IstSperre(anlage.Status)
            ? "Sperre"
            : IstWarnung(anlage.Status)
                ? "Warnung"
                : "OK";
    }

    private static string StatusFuerMehrstationsdaten(IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // Repeats the decision rule of PruefeGespeicherteMehrstationsdaten, so both must change
        // together for the two results to stay consistent.
        var ok = mehrstationsBewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var gesperrt = mehrstationsBewertungen.Count(bewertung => IstSperre(bewertung.Gesamtstatus));
        return gesperrt > 0
            ? "Sperre"
            : ok >= 2
                ? "OK"
                : ok > 0
                    ? "Warnung"
                    : "Sperre";
    }

    private static string FormatiereAblaufBeleg(
        FunkbrueckeBetaFeldversuchsAblaufSchritt schritt,
        FunkbrueckeFeldtestBerichtAnlage? startmappe,
        FunkbrueckeFeldtestBerichtAnlage? exportuebersicht,
        FunkbrueckeFeldtestBerichtAnlage? mehrstationsAnlage,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // The string switch matches Bereich exactly and is case-sensitive. Any area not listed,
        // including a differently cased one, gets the start folder plus export overview as
        // evidence. The "Ergebnisübernahme" step cites the stored results themselves, not just the
        // attachment.
        var belege = schritt.Bereich switch
        {
            "Startfreigabe" => new[] { FormatiereAnlagenBeleg(startmappe), FormatiereAnlagenBeleg(exportuebersicht) },
            "Technik-Vorstart-Probelauf" => new[] { FormatiereAnlagenBeleg(startmappe), FormatiereAnlagenBeleg(exportuebersicht) },
            "Testmodus-Phase" => new[] { FormatiereAnlagenBeleg(exportuebersicht) },
            "Funkarbeitspunkt" => new[] { FormatiereAnlagenBeleg(exportuebersicht), FormatiereAnlagenBeleg(mehrstationsAnlage) },
            "Ergebnisübernahme" => new[] { FormatiereAnlagenBeleg(mehrstationsAnlage), FormatiereMehrstationsdatenBeleg(mehrstationsBewertungen) },
            _ => new[] { FormatiereAnlagenBeleg(startmappe), FormatiereAnlagenBeleg(exportuebersicht) }
        };

        // Produces, for example, "03 Testmodus-Phase: OK, Beleg Feldtest-Exportübersicht (OK:
        // <Pfad>)". Multiple pieces of evidence are joined with " + ".
        return $"{schritt.Nummer:00} {schritt.Bereich}: {schritt.Status}, Beleg {string.Join(" + ", belege)}";
    }

    private static string FormatiereAnlagenBeleg(FunkbrueckeFeldtestBerichtAnlage? anlage)
    {
        // A missing attachment is shown as "Anlage fehlt" instead of name, status and path.
        return anlage is null ? "Anlage fehlt" : $"{anlage.Name} ({anlage.Status}: {anlage.Pfad})";
    }

    private static string FormatiereMehrstationsdatenBeleg(IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // Counts only cases whose overall status is "OK" (case-insensitive) and shows the count
        // against all cases.
        var ok = mehrstationsBewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        return $"gespeicherte Mehrstationsdaten ({ok}/{mehrstationsBewertungen.Count} OK)";
    }

    private static string NaechsteAktionFuerAblaufBelege(
        FunkbrueckeBetaFeldversuchsAblauf ablauf,
        FunkbrueckeFeldtestBerichtAnlage? startmappe,
        FunkbrueckeFeldtestBerichtAnlage? exportuebersicht,
        FunkbrueckeFeldtestBerichtAnlage? mehrstationsAnlage,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen,
        string mehrstationsdatenStatus)
    {
        // Reports only the first problem, in the order start folder, export overview, results
        // attachment, multi-station data, then the Ablauf steps. A later problem appears only
        // after the earlier ones are "OK".
        if (StatusFuerBerichtAnlage(startmappe) != "OK")
        {
            return "v0.9.0-Startmappe exportieren und als Berichtanlage verlinken.";
        }

        if (StatusFuerBerichtAnlage(exportuebersicht) != "OK")
        {
            return "Feldtest-Exportübersicht erzeugen und als Berichtanlage verlinken.";
        }

        if (StatusFuerBerichtAnlage(mehrstationsAnlage) != "OK")
        {
            return "Mehrstations-Ergebnisdatei speichern und als Berichtanlage verlinken.";
        }

        if (mehrstationsdatenStatus != "OK")
        {
            // Takes the action of the first non-OK case. A blank action, or no such case (for
            // example an empty list), falls back to the generic request for at least two real
            // cases.
            var mehrstationsAktion = mehrstationsBewertungen
                .FirstOrDefault(bewertung => !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))
                ?.NaechsteAktion;
            return string.IsNullOrWhiteSpace(mehrstationsAktion)
                ? "Mindestens zwei echte Mehrstationsfälle durchführen und speichern."
                : mehrstationsAktion;
        }

        // Takes the next action of the first non-OK step. It falls back to the Ablauf's own action
        // when every step is "OK" or that action is null.
        return ablauf.Schritte.FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion
            ?? ablauf.NaechsteAktion;
    }

    private static FunkbrueckeBetaStartmappenGegenpruefpunkt PruefeGegenpruefungsProbelauf(FunkbrueckeBetaProbelauf probelauf)
    {
        // Passes the dry run's status and summary through unchanged. The next action depends on an
        // exact "OK".
        return new FunkbrueckeBetaStartmappenGegenpruefpunkt(
            "Beta-Probelauf",
            probelauf.Status,
            probelauf.Kurzfassung,
            "Die Generalprobe muss Startmappe, offene Daten, Exportpaket und Startentscheidung abdecken.",
            probelauf.Status == "OK"
                ? "Generalprobe mit Feldteam starten."
                : probelauf.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartentscheidungsPunkt PruefeStartentscheidungBericht(
        FunkbrueckeFeldtestBerichtPruefung berichtPruefung)
    {
        // Builds a start-decision point, not a cross-check point, from the report check's overall
        // status and summary.
        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "Berichtprüfung",
            berichtPruefung.Gesamtstatus,
            berichtPruefung.Kurzfassung,
            "Feldnotizen, Feldteamdaten, Anlagen, Exportübersicht und Mehrstationsnachweise müssen im Bericht prüfbar sein.",
            berichtPruefung.Gesamtstatus == "OK"
                ? "Berichtprüfung mit Startentscheidung archivieren."
                : berichtPruefung.NaechsteAktion);
    }

    private static string ErzeugeTechnikVorstartSimulation(string bereich)
    {
        // Five known areas, matched case-insensitively, get fixed dry-run instructions. Any other
        // area gets a generic text that embeds its name.
        if (bereich.Equals("CAT/PTT", StringComparison.OrdinalIgnoreCase))
        {
            return "Simulation ohne Aussendung: CAT-Status lesen, PTT-Aus prüfen und den Sendeweg nicht aktivieren.";
        }

        if (bereich.Equals("Audio/RX", StringComparison.OrdinalIgnoreCase))
        {
            return "Simulation ohne Aussendung: Audioeingang, Live-RX, Pegelreserve und FB1-Demodulation trocken prüfen.";
        }

        if (bereich.Equals("Kanalprüfung", StringComparison.OrdinalIgnoreCase))
        {
            return "Simulation ohne Aussendung: Frequenz frei prüfen und bei Sperre keine Sendefreigabe erzeugen.";
        }

        if (bereich.Equals("FB1-Horchfenster", StringComparison.OrdinalIgnoreCase))
        {
            return "Simulation ohne Aussendung: auf gültige FB1-Rahmen hören; RX-Pegel allein bleibt unbeachtet.";
        }

        if (bereich.Equals("TX-Sperren", StringComparison.OrdinalIgnoreCase))
        {
            return "Simulation ohne Aussendung: PTT-Sperre, Profilgrenzen, Frequenzwarnung und Watchdog trocken prüfen.";
        }

        return $"Simulation ohne Aussendung: {bereich} prüfen und keine PTT auslösen.";
    }

    private static FunkbrueckeBetaTechnischeStartfreigabePruefpunkt? FindeTechnischeStartfreigabe(
        FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe,
        string bereich)
    {
        // Returns the first check point whose area matches case-insensitively, or null.
        return technischeStartfreigabe.Pruefpunkte.FirstOrDefault(punkt => punkt.Bereich.Equals(bereich, StringComparison.OrdinalIgnoreCase));
    }

    private static FunkbrueckeBetaStartentscheidungsPunkt? PruefeStartentscheidungAblaufbelege(
        FunkbrueckeBetaStartmappenGegenpruefung gegenpruefung)
    {
        // Finds the point that PruefeFeldversuchsAblaufBelege creates under this area name. If the
        // name differs on either side, the lookup fails and null is returned.
        var punkt = gegenpruefung.Pruefpunkte.FirstOrDefault(
            kandidat => kandidat.Bereich.Equals("Feldversuchs-Ablaufbelege", StringComparison.OrdinalIgnoreCase));
        // Null means no decision point is added for this area, so callers must handle a missing
        // result.
        if (punkt is null)
        {
            return null;
        }

        // Status and finding come from the cross-check unchanged. The requirement text and the
        // "OK" action are specific to the start decision.
        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "Feldversuchs-Ablaufbelege",
            punkt.Status,
            punkt.Befund,
            "Startfreigabe, Testmodus, Funkarbeitspunkt und Ergebnisübernahme müssen auf verwendbare Berichtanlagen oder Mehrstationsdaten zeigen.",
            punkt.Status == "OK"
                ? "Ablaufbelege in Startentscheidung und Testleiter-Protokoll übernehmen."
                : punkt.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartentscheidungsPunkt? PruefeStartentscheidungTechnischeStartfreigabe(
        FunkbrueckeBetaStartmappenGegenpruefung gegenpruefung)
    {
        // Reads back the point built by PruefeTechnischeStartfreigabe. That point's status is the
        // release record's own status.
        var punkt = gegenpruefung.Pruefpunkte.FirstOrDefault(
            kandidat => kandidat.Bereich.Equals("Technische Startfreigabe", StringComparison.OrdinalIgnoreCase));
        if (punkt is null)
        {
            return null;
        }

        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "Technische Startfreigabe",
            punkt.Status,
            punkt.Befund,
            "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen vor dem ersten echten TX freigegeben sein.",
            punkt.Status == "OK"
                ? "Technische Startfreigabe in Startentscheidung und Testleiter-Protokoll nennen."
                : punkt.NaechsteAktion);
    }

    private static FunkbrueckeBetaStartentscheidungsPunkt? PruefeStartentscheidungTechnikVorstartProbelauf(
        FunkbrueckeBetaStartmappenGegenpruefung gegenpruefung)
    {
        // Reads back the point built by PruefeTechnikVorstartProbelauf. As with the other
        // read-backs, no match yields null.
        var punkt = gegenpruefung.Pruefpunkte.FirstOrDefault(
            kandidat => kandidat.Bereich.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase));
        if (punkt is null)
        {
            return null;
        }

        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "Technik-Vorstart-Probelauf",
            punkt.Status,
            punkt.Befund,
            "Der letzte Technik-Trockenlauf muss CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren ohne PTT und ohne Aussendung belegen.",
            punkt.Status == "OK"
                ? "Technik-Vorstart-Probelauf in Startentscheidung und Testleiter-Protokoll übernehmen."
                : punkt.NaechsteAktion);
    }
}
