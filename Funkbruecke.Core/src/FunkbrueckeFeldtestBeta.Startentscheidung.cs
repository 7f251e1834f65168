/*
 * Builds three successive start records for a beta field test from check results that the caller
 * has already computed. ErzeugeOffeneFeldtestdaten collects every entry that is not OK from
 * several check lists and turns each into a task record. It then removes duplicate tasks, sorts
 * them, and derives an overall status, counts and a first action from them.
 * ErzeugeBetaStartentscheidung combines fixed and optional check points into a start decision with
 * a release level. ErzeugeFeldversuchsFreigabeLage reads that decision back to tell whether the
 * chain is fully green and to name the first objection. The methods keep no shared state; the
 * third only consumes the second's result.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern
{
    public static partial class FunkbrueckeFeldtestBeta
    {
        /// <summary>
        /// Tasks are appended source by source in a fixed order, and that order later decides which
        /// duplicate survives. Every task gets an empty string and "Dokumentation" as its two
        /// trailing arguments. Only the two optional parameters may be null; each other input is
        /// dereferenced directly.
        /// </summary>
        public static FunkbrueckeBetaOffeneFeldtestdaten ErzeugeOffeneFeldtestdaten(FunkbrueckeBetaStartpaket startpaket, FunkbrueckeBetaFeldteamCheckliste feldteam, FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung, FunkbrueckeBetaReleasecheck releasecheck, IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus, FunkbrueckeBetaFeldversuchDurchlauf durchlauf, FunkbrueckeBetaTechnikVorstartProbelauf? technikVorstartProbelauf = null, FunkbrueckeProtokollFeldtestoffenVorpruefung? feldtestoffenVorpruefung = null)
        {
            var aufgaben = new List<FunkbrueckeBetaOffeneFeldtestAufgabe>();

            // The probe run adds at most one task, assigned to "Testleitung". It is added only
            // when its status is not "OK"; because case is ignored, "ok" also counts as passed.
            if (technikVorstartProbelauf is not null
                && !technikVorstartProbelauf.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            {
                aufgaben.Add(new FunkbrueckeBetaOffeneFeldtestAufgabe("Testleitung", "Technik-Vorstart-Probelauf", technikVorstartProbelauf.ErsteSperre,
                    technikVorstartProbelauf.Status, "Technik-Vorstart-Probelauf", technikVorstartProbelauf.NaechsteAktion, "", "Dokumentation"));
            }
            // Each check point that is not OK takes its station from
            // StationFuerFeldtestoffenVorpruefpunkt. Its proof text appends the recorded evidence
            // after " Beleglage: ", and its action is prefixed to mark it as closing an evidence
            // gap.
            if (feldtestoffenVorpruefung is not null)
            {
                aufgaben.AddRange(feldtestoffenVorpruefung.Pruefpunkte
                    .Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                    .Select(punkt => new FunkbrueckeBetaOffeneFeldtestAufgabe(StationFuerFeldtestoffenVorpruefpunkt(punkt), punkt.Bereich,
                        punkt.Pflichtnachweis + " Beleglage: " + punkt.Beleg, punkt.Status, "Feldtestoffen-Vorprüfung",
                        "Beleglücke schließen: " + punkt.NaechsteAktion, "", "Dokumentation")));
            }
            // Start package entries are all assigned to "Leitstation", with MussVorStart serving
            // as the required proof.
            aufgaben.AddRange(startpaket.Eintraege
                .Where(eintrag => !eintrag.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(eintrag => new FunkbrueckeBetaOffeneFeldtestAufgabe("Leitstation", eintrag.Bereich, eintrag.MussVorStart,
                    eintrag.Status, "Startpaket", eintrag.NaechsteAktion, "", "Dokumentation")));
            // Field team and test mode entries keep their own role as the station, unlike the
            // other sources, which use fixed station names.
            aufgaben.AddRange(feldteam.Checkpunkte
                .Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(punkt => new FunkbrueckeBetaOffeneFeldtestAufgabe(punkt.Rolle, punkt.Bereich, punkt.Funknachweis,
                    punkt.Status, "Feldteam", punkt.OffeneAufgabe, "", "Dokumentation")));
            aufgaben.AddRange(testmodus
                .Where(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(schritt => new FunkbrueckeBetaOffeneFeldtestAufgabe(schritt.Rolle, schritt.Phase, schritt.Erfolgskriterium,
                    schritt.Status, "Testmodus", schritt.NaechsteAktion, "", "Dokumentation")));
            // Case numbers are formatted with "00", so case 3 named "Relais" becomes phase "Fall
            // 03 Relais". Numbers above 99 keep all their digits.
            aufgaben.AddRange(funkdatenPruefung.Spuren
                .Where(spur => !spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(spur => new FunkbrueckeBetaOffeneFeldtestAufgabe("Station A/B/C", "Fall " + spur.FallNummer.ToString("00") + " " + spur.FallName,
                    spur.Pflichtfelder, spur.Status, "Echte Funkspuren", spur.NaechsteAktion, "", "Dokumentation")));
            // Rework items use a different open test: they stay open unless Freigabestatus equals
            // "erledigt", ignoring case. Their status is computed by StatusFuerNacharbeitsAufgabe
            // rather than copied.
            aufgaben.AddRange(funkdatenPruefung.Nacharbeiten
                .Where(nacharbeit => !nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase))
                .Select(nacharbeit => new FunkbrueckeBetaOffeneFeldtestAufgabe("Testleitung", "Fall " + nacharbeit.FallNummer.ToString("00") + " " + nacharbeit.FallName,
                    nacharbeit.Pflichtfeld + ": " + nacharbeit.Erwartung, StatusFuerNacharbeitsAufgabe(nacharbeit),
                    "Funkspur-Nacharbeit", nacharbeit.NaechsteAktion, "", "Dokumentation")));
            aufgaben.AddRange(releasecheck.Pruefpunkte
                .Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(punkt => new FunkbrueckeBetaOffeneFeldtestAufgabe("Testleitung", punkt.Bereich, punkt.PflichtVorV090,
                    punkt.Status, "Releasecheck", punkt.NaechsteAktion, "", "Dokumentation")));
            aufgaben.AddRange(durchlauf.Punkte
                .Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(punkt => new FunkbrueckeBetaOffeneFeldtestAufgabe("Testleitung", punkt.Phase, punkt.Erwartung,
                    punkt.Status, "Beta-Durchlauf", punkt.NaechsteAktion, "", "Dokumentation")));

            // Two tasks are duplicates when source, phase and proof match, ignoring case. GroupBy
            // keeps groups in first-seen order and First takes the earliest task, so the earlier
            // AddRange call wins. The sort runs by status rank, then source rank, then phase;
            // OrderBy is stable, so full ties keep insertion order.
            // ErgaenzeOffeneFeldtestAufgabePrioritaet runs on each task after sorting.
            FunkbrueckeBetaOffeneFeldtestAufgabe[] offenePunkte = aufgaben
                .GroupBy(aufgabe => aufgabe.Quelle + "|" + aufgabe.Phase + "|" + aufgabe.Pflichtnachweis, StringComparer.OrdinalIgnoreCase)
                .Select(gruppe => gruppe.First())
                .OrderBy(OffeneFeldtestAufgabeStatusRang)
                .ThenBy(OffeneFeldtestAufgabeQuellenRang)
                .ThenBy(aufgabe => aufgabe.Phase, StringComparer.OrdinalIgnoreCase)
                .Select(ErgaenzeOffeneFeldtestAufgabePrioritaet)
                .ToArray();

            // An empty task list yields "OK" directly, so StrengsterStatus is never handed an
            // empty array here.
            string gesamtStatus = offenePunkte.Length == 0
                ? "OK"
                : StrengsterStatus(offenePunkte.Select(aufgabe => aufgabe.Status).ToArray());
            // Locks and warnings are counted separately with IstSperre and IstWarnung. A status
            // matching neither still counts in the task total. For example, 5 tasks with 2 locks
            // and 1 warning report "5 Aufgabe(n), 1 Warnung(en), 2 Sperre(n)".
            int sperren = offenePunkte.Count(aufgabe => IstSperre(aufgabe.Status));
            int warnungen = offenePunkte.Count(aufgabe => IstWarnung(aufgabe.Status));
            // The first lock or warning in sorted order becomes the "Station · Phase: action"
            // hint. If no task qualifies, the fixed fallback text is used even when tasks exist.
            string ersterHandgriff = offenePunkte
                .Where(aufgabe => IstSperre(aufgabe.Status) || IstWarnung(aufgabe.Status))
                .Select(aufgabe => aufgabe.Station + " · " + aufgabe.Phase + ": " + aufgabe.NaechsteAktion)
                .FirstOrDefault()
                ?? "Keine offenen Feldtestdaten; Startmappe und Exportpaket sichern.";

            return new FunkbrueckeBetaOffeneFeldtestdaten(
                gesamtStatus,
                "Offene Feldtestdaten: " + offenePunkte.Length + " Aufgabe(n), " + warnungen + " Warnung(en), " + sperren + " Sperre(n), nach blockierender Wirkung sortiert.",
                ersterHandgriff,
                offenePunkte);
        }
        /// <summary>
        /// The decision always starts with five fixed points. Five optional checks on the
        /// cross-check, start folder and report are then appended in a fixed order, each only when
        /// its helper returns a point. The list order matters because
        /// ErmittleErstenOffenenStartentscheidungsPunkt picks from it.
        /// </summary>
        public static FunkbrueckeBetaStartentscheidung ErzeugeBetaStartentscheidung(FunkbrueckeBetaStartmappe startmappe, FunkbrueckeBetaStartstatus startstatus, FunkbrueckeBetaStartmappenGegenpruefung gegenpruefung, FunkbrueckeFeldtestBerichtPruefung berichtPruefung, IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
        {
            // Each fixed point swaps its source's NaechsteAktion for a documenting follow-up
            // action when the source reports readiness: StartmappeBereit, FeldversuchBelegbar, or
            // a Freigabe other than "gesperrt". That Freigabe comparison is ordinal and
            // case-sensitive.
            var punkte = new List<FunkbrueckeBetaStartentscheidungsPunkt>
            {
                new("Startmappe", startmappe.Status, startmappe.Kurzfassung, "Die v0.9.0-Startmappe muss als gemeinsame Feldteam-Unterlage nutzbar sein.", startmappe.StartmappeBereit ? "Startmappe mit Feldteam und Testleitung gegenlesen." : startmappe.NaechsteAktion),
                new("Startstatus", startstatus.Status, startstatus.Kurzfassung + " Gründe: " + startstatus.Hauptgruende, "Der kompakte Startstatus darf keine verdeckte Sperre enthalten.", startstatus.Freigabe == "gesperrt" ? startstatus.NaechsteAktion : "Startstatus mit Uhrzeit und Rufzeichen protokollieren."),
                new("Startmappen-Gegenprüfung", gegenpruefung.Status, gegenpruefung.Kurzfassung, "Export, Berichtanlagen und gespeicherte Mehrstationsdaten müssen zusammen belegbar sein.", gegenpruefung.FeldversuchBelegbar ? "Gegenprüfung mit Berichtpaket archivieren." : gegenpruefung.NaechsteAktion),
                PruefeStartentscheidungBericht(berichtPruefung),
                PruefeStartentscheidungMehrstationsdaten(mehrstationsBewertungen),
            };
            // A null result leaves the point out entirely, so it counts toward no total and cannot
            // become the first open point.
            FunkbrueckeBetaStartentscheidungsPunkt? ablaufPunkt = PruefeStartentscheidungAblaufbelege(gegenpruefung);
            if (ablaufPunkt is not null)
            {
                punkte.Add(ablaufPunkt);
            }
            FunkbrueckeBetaStartentscheidungsPunkt? technischePruefung = PruefeStartentscheidungTechnischeStartfreigabe(gegenpruefung);
            if (technischePruefung is not null)
            {
                punkte.Add(technischePruefung);
            }
            FunkbrueckeBetaStartentscheidungsPunkt? vorstartPruefung = PruefeStartentscheidungTechnikVorstartProbelauf(gegenpruefung);
            if (vorstartPruefung is not null)
            {
                punkte.Add(vorstartPruefung);
            }
            FunkbrueckeBetaStartentscheidungsPunkt? protokollPruefung = PruefeStartentscheidungProtokollEinfrierstand(startmappe, gegenpruefung, berichtPruefung);
            if (protokollPruefung is not null)
            {
                punkte.Add(protokollPruefung);
            }
            FunkbrueckeBetaStartentscheidungsPunkt? feldtestoffenPruefung = PruefeStartentscheidungFeldtestoffenVorpruefung(startmappe, gegenpruefung, berichtPruefung);
            if (feldtestoffenPruefung is not null)
            {
                punkte.Add(feldtestoffenPruefung);
            }

            // The release level follows the counts. Any lock gives "gesperrt"; otherwise any
            // warning gives "warnend bereit"; otherwise it is "bereit". For example, 8 points with
            // 1 warning and no lock yield "warnend bereit".
            string status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
            int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
            int sperren = punkte.Count(punkt => IstSperre(punkt.Status));
            string freigabe = sperren > 0 ? "gesperrt" : warnungen > 0 ? "warnend bereit" : "bereit";
            FunkbrueckeBetaStartentscheidungsPunkt? ersterPunkt = ErmittleErstenOffenenStartentscheidungsPunkt(punkte);
            // The reason and the next-evidence text are built identically from the first open
            // point. Only the texts used when no point is open differ.
            string begruendung = ersterPunkt is null
                ? "v0.9.x-Feldversuch freigeben, Startzeit notieren und laufende Nachweise sichern."
                : ersterPunkt.Bereich + ": " + ersterPunkt.NaechsteAktion;
            string naechsterBeleg = ersterPunkt is null ? "Alle Pflichtbelege sind freigabefähig." : ersterPunkt.Bereich + ": " + ersterPunkt.NaechsteAktion;
            // When a helper returned null, its finding text states that the point was not
            // separately evidenced. This way the approval reason still mentions each optional
            // check.
            string technischeBegruendung = technischePruefung is null
                ? "Technische Startfreigabe nicht separat belegt."
                : "Technische Startfreigabe " + technischePruefung.Status + ": " + technischePruefung.Befund;
            string vorstartBefund = vorstartPruefung is null
                ? "Technik-Vorstart-Probelauf nicht separat belegt."
                : "Technik-Vorstart-Probelauf " + vorstartPruefung.Status + ": " + vorstartPruefung.Befund;
            string protokollBefund = protokollPruefung is null
                ? "FB2-/Mesh-Einfrierstand nicht separat belegt."
                : "FB2-/Mesh-Einfrierstand " + protokollPruefung.Status + ": " + protokollPruefung.Befund;
            string feldtestoffenBefund = feldtestoffenPruefung is null
                ? "Feldtestoffen-Vorprüfung nicht separat belegt."
                : "Feldtestoffen-Vorprüfung " + feldtestoffenPruefung.Status + ": " + feldtestoffenPruefung.Befund;
            // With no open point, the approval text names the fixed evidence list and appends all
            // four findings. Otherwise it cites only the first open point's area and finding.
            string begruendungsTyp = ersterPunkt is null
                ? "Freigegeben, weil Startmappe, Bericht, Ablaufbelege, technische Startfreigabe, Technik-Vorstart-Probelauf, FB2-/Mesh-Einfrierstand, Feldtestoffen-Vorprüfung und mindestens zwei Mehrstationsdaten verwendbar sind. " + technischeBegruendung + " " + vorstartBefund + " " + protokollBefund + " " + feldtestoffenBefund
                : "Noch nicht vollständig freigegeben, weil " + ersterPunkt.Bereich + " offen ist: " + ersterPunkt.Befund;
            // The OK count is the total minus warnings and locks. With 8 points, 1 warning and no
            // lock, the summary reads "7/8 OK". The ?? fallbacks supply the start instruction and
            // the expected evidence when no point is open.
            return new FunkbrueckeBetaStartentscheidung(
                status,
                freigabe,
                sperren == 0,
                "Beta-Startentscheidung: " + (punkte.Count - warnungen - sperren) + "/" + punkte.Count + " OK, " + warnungen + " Warnung(en), " + sperren + " Sperre(n), Freigabe " + freigabe + ".",
                freigabe == "gesperrt" ? "Nicht starten: " + begruendung : freigabe == "warnend bereit" ? "Start nur mit dokumentierten Warnungen: " + begruendung : "Start freigegeben: v0.9.x-Feldversuch kann beginnen.",
                begruendung,
                punkte,
                naechsterBeleg,
                begruendungsTyp,
                ersterPunkt?.NaechsteAktion ?? "Startprotokoll vorlesen, Startzeit bestätigen und ersten echten Mehrstationsfall starten.",
                ersterPunkt?.Erwartung ?? "Startmappe, Feldtest-Exportübersicht, FB2-/Mesh-Einfrierstand, Feldtestoffen-Vorprüfung, technische Startfreigabe, Technik-Vorstart-Probelauf, Berichtprüfung und mindestens zwei gespeicherte Mehrstationsfälle liegen als Beleg vor.",
                technischeBegruendung,
                vorstartBefund);
        }
        /// <summary>
        /// The decision's point list is re-read to produce the field trial release view shown to
        /// the team.
        /// </summary>
        public static FunkbrueckeBetaFeldversuchsFreigabeLage ErzeugeFeldversuchsFreigabeLage(FunkbrueckeBetaStartentscheidung startentscheidung)
        {
            // All locks are listed before all warnings, so a lock wins even when a warning sits
            // earlier in Pruefpunkte.
            FunkbrueckeBetaStartentscheidungsPunkt? ersterEinwandPunkt = startentscheidung.Pruefpunkte
                .Where(punkt => IstSperre(punkt.Status))
                .Concat(startentscheidung.Pruefpunkte.Where(punkt => IstWarnung(punkt.Status)))
                .FirstOrDefault();
            // Green requires three conditions together: the release flag, status "OK" and Freigabe
            // "bereit", the last two ignoring case. "warnend bereit" is therefore never green.
            bool gruen = startentscheidung.FeldversuchFreigegeben
                && startentscheidung.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
                && startentscheidung.Freigabe.Equals("bereit", StringComparison.OrdinalIgnoreCase);
            string ersterEinwand = ersterEinwandPunkt is null
                ? "Keine offene Sperre oder Warnung in der Freigabe-Kette."
                : ersterEinwandPunkt.Bereich + ": " + ersterEinwandPunkt.Status + " - " + ersterEinwandPunkt.NaechsteAktion;
            // Without an objecting point, the action and expected evidence fall back to the
            // decision's own next step and required evidence.
            string einwandAktion = ersterEinwandPunkt?.NaechsteAktion ?? startentscheidung.NaechsterHandgriff;
            string einwandErwartung = ersterEinwandPunkt?.Erwartung ?? startentscheidung.BenoetigterNachweis;
            string naechsterBeleg = gruen
                ? "Bereit für echten Mehrstationsversuch: Freigabe-Kette ist vollständig grün."
                : "Noch nicht bereit für echten Mehrstationsversuch: " + ersterEinwand;
            // The chain text joins the decision's summary and release reason with a single space.
            return new FunkbrueckeBetaFeldversuchsFreigabeLage(startentscheidung.Status, gruen, "Freigabe-Kette: " + startentscheidung.Kurzfassung + " " + startentscheidung.FreigabeBegruendung, ersterEinwand, einwandAktion, einwandErwartung, naechsterBeleg);
        }
    }
}
