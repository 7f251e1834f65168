/*
 * Derives "OK", "Warnung" and "Sperre" status texts, priorities and resolution entries for the
 * beta field test. The inputs are release-check points, follow-up items on radio traces and
 * counters from the field-test input. ErzeugeSperrenAufloesung sends each release-check point
 * through ErzeugeSperrenAufloesungEintrag, which picks a direct, follow-up or partial resolution
 * builder by Bereich. It then counts the blocks and chooses one next action. The report builders
 * merge the export overview, the report check, the multi-station evaluations and the optional
 * mesh-restart and radio-data checks into report sections. Most status comparisons ignore case,
 * but the switch expressions on Quelle and Bereich match exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Looks up the entry by Bereich, ignoring case, and takes the first match if there are
    /// duplicates. When no entry exists, it returns a built entry with status "Sperre" that names
    /// the missing area, so an absent area blocks instead of silently disappearing.
    /// </summary>
    private static FunkbrueckeBetaStartpaketEintrag FindeStartpaketEintrag(FunkbrueckeBetaStartpaket startpaket, string bereich)
    {
        return startpaket.Eintraege.FirstOrDefault(eintrag => eintrag.Bereich.Equals(bereich, StringComparison.OrdinalIgnoreCase))
            ?? new FunkbrueckeBetaStartpaketEintrag(bereich, "Sperre", $"{bereich} fehlt im Startpaket.", $"{bereich} ist für den v0.9.0-Beta-Feldversuch Pflicht.", $"{bereich} im Startpaket ergänzen.");
    }

    /// <summary>
    /// A Freigabestatus of "erledigt" gives OK even if Bearbeitungsstatus still says "in Arbeit".
    /// Accepted-as-documented or in-progress items only warn, and every other combination,
    /// including empty texts, blocks. Example: Freigabestatus "offen" with Bearbeitungsstatus "in
    /// Arbeit" gives "Warnung".
    /// </summary>
    private static string StatusFuerNacharbeitsAufgabe(FunkbrueckeBetaFunkspurNacharbeit nacharbeit)
    {
        if (nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase))
        {
            return "OK";
        }

        return nacharbeit.Freigabestatus.Equals("dokumentiert akzeptiert", StringComparison.OrdinalIgnoreCase)
            || nacharbeit.Bearbeitungsstatus.Equals("in Arbeit", StringComparison.OrdinalIgnoreCase)
                ? "Warnung"
                : "Sperre";
    }

    /// <summary>
    /// Uses a substring test, so a Bereich such as "Dateiübertragung" or "NACK-Wiederholung" is
    /// assigned to stations A and C only. Every other point involves all three stations.
    /// </summary>
    private static string StationFuerFeldtestoffenVorpruefpunkt(FunkbrueckeProtokollFeldtestoffenVorpruefpunkt punkt)
    {
        return punkt.Bereich.Contains("Datei", StringComparison.OrdinalIgnoreCase)
            || punkt.Bereich.Contains("Resume", StringComparison.OrdinalIgnoreCase)
            || punkt.Bereich.Contains("NACK", StringComparison.OrdinalIgnoreCase)
                ? "Station A/C"
                : "Station A/B/C";
    }

    /// <summary>
    /// Both conditions are required: a task from this source that is already "OK" does not count,
    /// and neither does a non-OK task from any other source.
    /// </summary>
    private static bool IstFeldtestoffenVorpruefAufgabe(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        return aufgabe.Quelle.Equals("Feldtestoffen-Vorprüfung", StringComparison.OrdinalIgnoreCase)
            && !aufgabe.Status.Equals("OK", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// StartFreigegeben is set to true whatever the task status, and the status itself comes only
    /// from StatusAusText. When a case number is found, NaechsteAktion and the instruction name it
    /// with two digits, so case 4 appears as "Mehrstationsfall 04"; otherwise the task's own next
    /// action is used unchanged.
    /// </summary>
    private static FunkbrueckeBetaNaechsterFunkarbeitspunkt ErzeugeFeldtestoffenFunkarbeitspunkt(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        // The case number, or null, controls three fields together: the target text,
        // MehrstationsFallNummer and KannMehrstationsfallOeffnen.
        var mehrstationsFall = ErmittleFeldtestoffenMehrstationsFall(aufgabe);
        var ziel = mehrstationsFall is null
            ? aufgabe.NaechsteAktion
            : $"Mehrstationsfall {mehrstationsFall:00} öffnen und Feldtestoffen-Beleglücke schließen: {aufgabe.NaechsteAktion}";
        var arbeitsanweisung = mehrstationsFall is null
            ? "Arbeitsanweisung: Feldtestoffen-Beleglücke `" + aufgabe.Phase + "` abarbeiten, Pflichtnachweis dokumentieren und Vorprüfung erneut prüfen."
            : $"Arbeitsanweisung: Mehrstationsfall {mehrstationsFall:00} öffnen, fehlenden Feldtestoffen-Beleg für `{aufgabe.Phase}` eintragen, danach Protokoll-Tab und Startmappe erneut prüfen. Pflichtnachweis: {aufgabe.Pflichtnachweis}";

        return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
            StatusAusText(aufgabe.Status),
            StartFreigegeben: true,
            Kurzfassung: "Nächster Funkarbeitspunkt: Feldtestoffen-Beleg " + aufgabe.Phase + ".",
            Station: aufgabe.Station,
            Phase: aufgabe.Phase,
            Quelle: aufgabe.Quelle,
            Pflichtnachweis: aufgabe.Pflichtnachweis,
            NaechsteAktion: ziel,
            MehrstationsFallNummer: mehrstationsFall,
            KannMehrstationsfallOeffnen: mehrstationsFall is not null,
            Arbeitsanweisung: arbeitsanweisung);
    }

    /// <summary>
    /// Searches Phase, Pflichtnachweis and NaechsteAktion joined with spaces. An explicit regex
    /// match takes precedence over the keywords. After that, the keyword order decides: file, NACK,
    /// resume or chunk words give case 4 before routing words are checked. Example: "Route nach
    /// NACK prüfen" contains both kinds of word and yields 4, not 2.
    /// </summary>
    private static int? ErmittleFeldtestoffenMehrstationsFall(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        var fundstelle = string.Join(" ", aufgabe.Phase, aufgabe.Pflichtnachweis, aufgabe.NaechsteAktion);
        var treffer = MehrstationsFallRegex.Match(fundstelle);
        // TryParse covers a captured group that does not fit into an int. In that case the method
        // does not fail but continues with the keyword search.
        if (treffer.Success && int.TryParse(treffer.Groups[1].Value, out var fallNummer))
        {
            return fallNummer;
        }

        if (fundstelle.Contains("Datei", StringComparison.OrdinalIgnoreCase)
            || fundstelle.Contains("NACK", StringComparison.OrdinalIgnoreCase)
            || fundstelle.Contains("Resume", StringComparison.OrdinalIgnoreCase)
            || fundstelle.Contains("Chunk", StringComparison.OrdinalIgnoreCase))
        {
            return 4;
        }

        // With no match at all it returns null, which makes the work item use the plain next
        // action and leaves KannMehrstationsfallOeffnen false.
        return fundstelle.Contains("Routing", StringComparison.OrdinalIgnoreCase)
            || fundstelle.Contains("Route", StringComparison.OrdinalIgnoreCase)
            || fundstelle.Contains("Hop", StringComparison.OrdinalIgnoreCase)
                ? 2
                : null;
    }

    /// <summary>
    /// Severity rank where a lower value means more severe: Sperre is 0, Warnung is 1, and any
    /// other status, including "OK" or an unknown text, is 2.
    /// </summary>
    private static int OffeneFeldtestAufgabeStatusRang(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        if (IstSperre(aufgabe.Status))
        {
            return 0;
        }

        return IstWarnung(aufgabe.Status) ? 1 : 2;
    }

    /// <summary>
    /// Fixed ranking of task sources. Because a switch on strings compares exactly, a source
    /// written in different case or unknown to the switch falls to 100, behind every listed source.
    /// </summary>
    private static int OffeneFeldtestAufgabeQuellenRang(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        return aufgabe.Quelle switch
        {
            "Technik-Vorstart-Probelauf" => 0,
            "Feldtestoffen-Vorprüfung" => 5,
            "Startpaket" => 10,
            "Feldteam" => 20,
            "Testmodus" => 30,
            "Echte Funkspuren" => 40,
            "Funkspur-Nacharbeit" => 50,
            "Releasecheck" => 60,
            "Beta-Durchlauf" => 70,
            _ => 100
        };
    }

    /// <summary>
    /// Returns a copy through `with` and leaves all other fields as they are. The reason is a
    /// status sentence followed by a source sentence. Example: a Warnung from "Feldteam" becomes
    /// "Warnt vor dem Start. Feldteam-Angaben sichern Rollen, Standort und Testfreigabe." The
    /// Kategorie is also filled in here.
    /// </summary>
    private static FunkbrueckeBetaOffeneFeldtestAufgabe ErgaenzeOffeneFeldtestAufgabePrioritaet(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        var statusBegruendung = IstSperre(aufgabe.Status)
            ? "Blockiert den Start."
            : IstWarnung(aufgabe.Status)
                ? "Warnt vor dem Start."
                : "Dokumentiert einen offenen Punkt.";
        // Exact string match as in the rank switch, so a source with different case gets the
        // generic sentence even though ErmittleOffeneFeldtestAufgabeKategorie would still
        // recognise it.
        var quellenBegruendung = aufgabe.Quelle switch
        {
            "Technik-Vorstart-Probelauf" => "Technik-Vorstart wird vor nachgelagerten Bericht- und Exportpunkten geklärt.",
            "Feldtestoffen-Vorprüfung" => "Feldtestoffene Beleglücken werden vor dem echten Mehrstationsversuch gezielt geschlossen.",
            "Startpaket" => "Startpaket-Angaben müssen vor der Feldfreigabe stimmen.",
            "Feldteam" => "Feldteam-Angaben sichern Rollen, Standort und Testfreigabe.",
            "Testmodus" => "Testmodus-Punkte betreffen den geführten Mehrstationsablauf.",
            "Echte Funkspuren" => "Echte Funkspuren belegen, dass der Test nicht nur simuliert wurde.",
            "Funkspur-Nacharbeit" => "Nacharbeit schließt fehlende Pflichtfelder in gespeicherten Funkspuren.",
            "Releasecheck" => "Releasecheck-Punkte entscheiden über den Sprung zum echten Beta-Feldversuch.",
            "Beta-Durchlauf" => "Durchlauf-Punkte koppeln Vorbereitung, Funkdaten und Berichtlage.",
            _ => "Quelle wird nach Status und Phase einsortiert."
        };

        return aufgabe with
        {
            Prioritaetsbegruendung = statusBegruendung + " " + quellenBegruendung,
            Kategorie = ErmittleOffeneFeldtestAufgabeKategorie(aufgabe)
        };
    }

    /// <summary>
    /// Checks run in a fixed order and the first hit wins. Example: Quelle "Startpaket" with Phase
    /// "Kanalwahl" becomes "Technische Sperre", because the phase check comes before the Bedienung
    /// rule. A Feldteam task with Phase "Funkstation" becomes "Funkspur". Source tests here ignore
    /// case, unlike the rank switch.
    /// </summary>
    private static string ErmittleOffeneFeldtestAufgabeKategorie(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        if (aufgabe.Quelle.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("Technik", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("CAT", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("PTT", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("Audio", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("Kanal", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("FB1-Horchfenster", StringComparison.OrdinalIgnoreCase))
        {
            return "Technische Sperre";
        }

        if (aufgabe.Quelle.Equals("Feldtestoffen-Vorprüfung", StringComparison.OrdinalIgnoreCase))
        {
            return "Feldtestoffener Beleg";
        }

        if (aufgabe.Quelle.Equals("Echte Funkspuren", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Quelle.Equals("Funkspur-Nacharbeit", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("Funk", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("Mesh", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Phase.Contains("Station", StringComparison.OrdinalIgnoreCase))
        {
            return "Funkspur";
        }

        if (aufgabe.Quelle.Equals("Startpaket", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Quelle.Equals("Feldteam", StringComparison.OrdinalIgnoreCase)
            || aufgabe.Quelle.Equals("Testmodus", StringComparison.OrdinalIgnoreCase))
        {
            return "Bedienung";
        }

        return "Dokumentation";
    }

    /// <summary>
    /// Without a radio-data check this point reports "OK", so a missing check does not block the
    /// release. With a check, the status comes from StatusFuerNacharbeiten. The next action is
    /// archiving when the status is OK, and the follow-up action otherwise.
    /// </summary>
    private static FunkbrueckeBetaReleasecheckPruefpunkt ErzeugeReleasecheckNacharbeitPruefpunkt(FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung)
    {
        if (funkdatenPruefung is null)
        {
            return new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Funkspur-Nacharbeit",
                "OK",
                "Keine gesonderte Funkspur-Nacharbeit übergeben.",
                "Offene Pflichtfelder müssen vor dem Beta-Start erledigt oder bewusst akzeptiert sein.",
                "Funkdatenprüfung mit dem Releasecheck übergeben.");
        }

        var status = StatusFuerNacharbeiten(funkdatenPruefung.Nacharbeiten);
        var kurzfassung = FormatiereNacharbeitKurzfassung(funkdatenPruefung.Nacharbeiten);
        return new FunkbrueckeBetaReleasecheckPruefpunkt(
            "Funkspur-Nacharbeit",
            status,
            $"Funkspur-Nacharbeit: {kurzfassung}.",
            "Blockierend offene Nacharbeiten stoppen den Beta-Start; bewusst akzeptierte Nacharbeiten bleiben als Warnung dokumentiert.",
            status == "OK" ? "Nacharbeitsliste mit Funkdatenarchiv sichern." : NaechsteAktionFuerNacharbeiten(funkdatenPruefung.Nacharbeiten));
    }

    /// <summary>
    /// Overall status: "OK" when no release-check point blocks. "Warnung" when at least one entry
    /// counts as solvable through radio traces. "Sperre" when blocks remain and none of them can be
    /// resolved that way.
    /// </summary>
    public static FunkbrueckeBetaSperrenAufloesung ErzeugeSperrenAufloesung(
        FunkbrueckeBetaReleasecheck releasecheck,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung)
    {
        var eintraege = releasecheck.Pruefpunkte
            .Select(pruefpunkt => ErzeugeSperrenAufloesungEintrag(pruefpunkt, funkdatenPruefung))
            .ToArray();
        // Counts on the original points, while the manual count uses the entries; both agree
        // because every entry builder copies pruefpunkt.Status as AktuellerStatus.
        var aktuelleSperren = releasecheck.Pruefpunkte.Count(pruefpunkt => IstSperre(pruefpunkt.Status));
        // Counted over all entries, not only blocking ones, so the result depends on which
        // Automatikstatus texts IstDurchFunkspurLoesbar accepts.
        var durchFunkspurLoesbar = eintraege.Count(eintrag => IstDurchFunkspurLoesbar(eintrag.Automatikstatus));
        var manuelleSperren = eintraege.Count(eintrag => IstSperre(eintrag.AktuellerStatus)
            && eintrag.Automatikstatus.Equals("bleibt manuell", StringComparison.OrdinalIgnoreCase));
        var status = aktuelleSperren == 0
            ? "OK"
            : durchFunkspurLoesbar > 0
                ? "Warnung"
                : "Sperre";
        // Trace-solvable entries come before manual blocks, and each group keeps release-check
        // order. Example: [Startpaket blocking and manual, Echte Funknachweise "lösbar"] picks the
        // Echte Funknachweise action even though it is listed second. When neither group has an
        // entry, the release-check-is-free text is used.
        var naechsteAktion = eintraege
            .Where(eintrag => IstDurchFunkspurLoesbar(eintrag.Automatikstatus))
            .Concat(eintraege.Where(eintrag => IstSperre(eintrag.AktuellerStatus)
                && eintrag.Automatikstatus.Equals("bleibt manuell", StringComparison.OrdinalIgnoreCase)))
            .Select(eintrag => $"{eintrag.Bereich}: {eintrag.NaechsteAktion}")
            .FirstOrDefault()
            ?? "Releasecheck ist frei; Funkspuren und manuelle Nachweise zusammen archivieren.";

        // The solvable and manual counts are built separately, so together they need not add up to
        // the total number of blocks.
        return new FunkbrueckeBetaSperrenAufloesung(
            status,
            $"Sperrenauflösung: {aktuelleSperren} Sperre(n), {durchFunkspurLoesbar} durch Funkspuren lösbar oder teilweise lösbar, {manuelleSperren} manuell.",
            naechsteAktion,
            aktuelleSperren,
            durchFunkspurLoesbar,
            manuelleSperren,
            eintraege);
    }

    /// <summary>
    /// An explicitly passed radio-data check wins. Otherwise one is computed from the multi-station
    /// evaluations, but only if there is at least one. With neither, radio data count as not
    /// evaluated and add "OK" to the overall status.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeBerichtAuswertung(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        FunkbrueckeFeldtestBerichtPruefung pruefung,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen,
        MeshAusgangskorbNeustartPruefung? meshNeustartPruefung,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null)
    {
        var funkdatenBewertung = funkdatenPruefung ?? (mehrstationsBewertungen.Count == 0 ? null : PruefeEchteFunkspuren(mehrstationsBewertungen));
        // Successful areas come from the export overview sources, while blocked and open areas
        // come from the report check's points. The three lists are independent, and each keeps its
        // source order.
        var erfolgreich = uebersicht.Quellen
            .Where(quelle => StatusAusText(quelle.Status) == "OK")
            .Select(quelle => quelle.Bereich)
            .ToArray();
        var blockiert = pruefung.Pruefpunkte
            .Where(punkt => IstSperre(punkt.Status))
            .Select(punkt => punkt.Bereich)
            .ToArray();
        var offen = pruefung.Pruefpunkte
            .Where(punkt => IstWarnung(punkt.Status))
            .Select(punkt => punkt.Bereich)
            .ToArray();
        var mehrstationsOk = mehrstationsBewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var mehrstationsGesamt = mehrstationsBewertungen.Count;
        // Takes the strictest of four states. A missing mesh-restart check or missing radio data
        // adds "OK", so an absent input never makes the result worse.
        var gesamtstatus = StrengsterStatus(new[]
        {
            uebersicht.Gesamtstatus,
            pruefung.Gesamtstatus,
            meshNeustartPruefung?.Status ?? "OK",
            funkdatenBewertung is null ? "OK" : StatusFuerNacharbeiten(funkdatenBewertung.Nacharbeiten)
        });
        var funkdatenStatus = funkdatenBewertung is null
            ? "Funkspur-Nacharbeit: nicht bewertet."
            : $"Funkspur-Nacharbeit: {FormatiereNacharbeitKurzfassung(funkdatenBewertung.Nacharbeiten)}.";
        var funkdatenNaechsteAktion = funkdatenBewertung is null
            ? null
            : NaechsteAktionFuerNacharbeiten(funkdatenBewertung.Nacharbeiten);
        // Priority order: the first blocked area, then the first open area, then non-OK radio
        // follow-up work, and finally a suggestion for the next real radio trial. Only the first
        // item of each list is named.
        var naechsteAktion = blockiert.Length > 0
            ? "Blockade zuerst klären: " + blockiert[0] + "."
            : offen.Length > 0
                ? "Offenen Nachweis ergänzen: " + offen[0] + "."
                : funkdatenBewertung is not null && StatusFuerNacharbeiten(funkdatenBewertung.Nacharbeiten) != "OK"
                    ? funkdatenNaechsteAktion ?? "Funkspur-Nacharbeit prüfen."
                    : "Nächsten echten Funkversuch mit zwei bis drei Stationen durchführen.";

        // The radio-data summary is attached to the detail text only when a mesh-restart check was
        // passed; otherwise only the not-given message appears.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Beta-Auswertung",
            gesamtstatus,
            $"Erfolgreich: {ListeOderKeine(erfolgreich)}. Mehrstationsfälle: {mehrstationsOk}/{mehrstationsGesamt} OK. Blockiert: {ListeOderKeine(blockiert)}. Offen: {ListeOderKeine(offen)}. {funkdatenStatus}",
            meshNeustartPruefung is null
                ? "Mesh-Neustartprüfung nicht mitgegeben."
                : meshNeustartPruefung.Kurzfassung + " " + (funkdatenBewertung?.Kurzfassung ?? "Echte Funkspuren nicht bewertet."),
            naechsteAktion);
    }

    /// <summary>
    /// Renders each follow-up item as "Fall 03 Pflichtfeld: Bearbeitungsstatus, Freigabestatus,
    /// Fundstelle", joined with " | ". An empty list gives a fixed no-open-work text instead of an
    /// empty string.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFunkspurNacharbeitBerichtAbschnitt(
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung)
    {
        var nacharbeiten = funkdatenPruefung.Nacharbeiten;
        var status = StatusFuerNacharbeiten(nacharbeiten);
        var ergebnis = nacharbeiten.Count == 0
            ? "Keine Funkspur-Nacharbeit offen."
            : string.Join(" | ", nacharbeiten.Select(nacharbeit =>
                $"Fall {nacharbeit.FallNummer:00} {nacharbeit.Pflichtfeld}: {nacharbeit.Bearbeitungsstatus}, {nacharbeit.Freigabestatus}, {nacharbeit.Fundstelle}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Funkspur-Nacharbeit",
            status,
            "Funkspur-Nacharbeit: " + FormatiereNacharbeitKurzfassung(nacharbeiten) + ".",
            ergebnis,
            status == "OK" ? "Nacharbeitsliste mit Bericht und Exportübersicht archivieren." : NaechsteAktionFuerNacharbeiten(nacharbeiten));
    }

    /// <summary>
    /// A non-blocking point keeps its status. For a trace-related Bereich, Automatikstatus is
    /// "gelöst" only when radio data were passed and are OK; a null check compares as not true and
    /// gives "frei".
    /// </summary>
    private static FunkbrueckeBetaSperrenAufloesungEintrag ErzeugeSperrenAufloesungEintrag(
        FunkbrueckeBetaReleasecheckPruefpunkt pruefpunkt,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung)
    {
        if (!IstSperre(pruefpunkt.Status))
        {
            return new FunkbrueckeBetaSperrenAufloesungEintrag(
                pruefpunkt.Bereich,
                pruefpunkt.Status,
                IstFunkspurBezogenerReleasepunkt(pruefpunkt.Bereich) ? "vollständige Funkspur ist bereits verwertet" : "kein offener Funkspurbezug",
                IstFunkspurBezogenerReleasepunkt(pruefpunkt.Bereich) && funkdatenPruefung?.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) == true ? "gelöst" : "frei",
                "Der Releasecheck-Punkt blockiert aktuell nicht.",
                "Nachweis im Feldtestpaket belassen.");
        }

        // Only these three Bereich names get a Funkspur-based resolution; every other blocking
        // point is "bleibt manuell". Without passed-in Funkdaten, a Funkspur-related point also
        // falls through to "bleibt manuell".
        return pruefpunkt.Bereich switch
        {
            "Echte Funknachweise" when funkdatenPruefung is not null => ErzeugeDirekteFunkspurAufloesung(pruefpunkt, funkdatenPruefung!),
            "Funkspur-Nacharbeit" when funkdatenPruefung is not null => ErzeugeNacharbeitsAufloesung(pruefpunkt, funkdatenPruefung!),
            "Feldteamfreigabe" when funkdatenPruefung is not null => ErzeugeTeilweiseFunkspurAufloesung(
                pruefpunkt,
                funkdatenPruefung!,
                "Feldteamfreigabe enthält den Prüfschritt Echte Funkdaten.",
                "Vollständige Funkspuren lösen den Funkdaten-Anteil; Teilnehmer, Standort, Antenne und Testfreigabe bleiben Feldteam-Aufgaben.",
                "Funkspuren vervollständigen und danach Feldteamfreigabe erneut prüfen."),
            "Nachweispaket" when funkdatenPruefung is not null => ErzeugeTeilweiseFunkspurAufloesung(
                pruefpunkt,
                funkdatenPruefung!,
                "Nachweispaket enthält Mehrstationsdaten und echte Funkspuren.",
                "Vollständige Funkspuren lösen den Funkdaten-Anteil; Abnahme, Archiv, Bericht und Exportpfade bleiben manuelle Nachweise.",
                "Funkspuren vervollständigen und danach Nachweispaket erneut prüfen."),
            _ => new FunkbrueckeBetaSperrenAufloesungEintrag(
                pruefpunkt.Bereich,
                pruefpunkt.Status,
                "kein automatischer Funkspurbezug",
                "bleibt manuell",
                "Diese Sperre hängt nicht direkt an den echten Funkspuren.",
                pruefpunkt.NaechsteAktion)
        };
    }

    /// <summary>
    /// Radio data that are "OK" mark the block as "gelöst", pending a release-check refresh.
    /// Otherwise the entry is "lösbar", and its summary and next action are taken straight from the
    /// radio-data check.
    /// </summary>
    private static FunkbrueckeBetaSperrenAufloesungEintrag ErzeugeDirekteFunkspurAufloesung(
        FunkbrueckeBetaReleasecheckPruefpunkt pruefpunkt,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung)
    {
        if (funkdatenPruefung.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            return new FunkbrueckeBetaSperrenAufloesungEintrag(
                pruefpunkt.Bereich,
                pruefpunkt.Status,
                "FB1-ACK und Mesh-Route sind vollständig belegt",
                "gelöst",
                "Die direkte Funkdaten-Sperre kann nach Aktualisierung des Releasechecks fallen.",
                "Releasecheck aktualisieren und echte Funkspuren archivieren.");
        }

        return new FunkbrueckeBetaSperrenAufloesungEintrag(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            funkdatenPruefung.Kurzfassung,
            "lösbar",
            "Diese Sperre fällt, sobald mindestens ein echter Zwei-Stationen-FB1-ACK und eine echte Mesh-Route vollständig belegt sind.",
            funkdatenPruefung.NaechsteAktion);
    }

    /// <summary>
    /// Only blocking items count as open, as judged by IstBlockierendeNacharbeit. An empty list, or
    /// one with only accepted or finished items, gives "gelöst".
    /// </summary>
    private static FunkbrueckeBetaSperrenAufloesungEintrag ErzeugeNacharbeitsAufloesung(
        FunkbrueckeBetaReleasecheckPruefpunkt pruefpunkt,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung)
    {
        var offen = funkdatenPruefung.Nacharbeiten.Any(IstBlockierendeNacharbeit);
        if (!offen)
        {
            return new FunkbrueckeBetaSperrenAufloesungEintrag(
                pruefpunkt.Bereich,
                pruefpunkt.Status,
                "keine blockierend offene Funkspur-Nacharbeit",
                "gelöst",
                "Die Nacharbeits-Sperre kann nach Aktualisierung des Releasechecks fallen.",
                "Releasecheck aktualisieren und Nacharbeitsliste archivieren.");
        }

        return new FunkbrueckeBetaSperrenAufloesungEintrag(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            FormatiereNacharbeitKurzfassung(funkdatenPruefung.Nacharbeiten),
            "lösbar",
            "Diese Sperre fällt, sobald jede Funkspur-Nacharbeit erledigt oder bewusst akzeptiert ist.",
            NaechsteAktionFuerNacharbeiten(funkdatenPruefung.Nacharbeiten));
    }

    /// <summary>
    /// While the radio data are not OK, the caller's texts are used with "teilweise lösbar". Once
    /// the data are OK, the remaining cause is outside the traces, so the entry becomes "bleibt
    /// manuell" with the point's own next action. It is then counted among the manual blocks in
    /// ErzeugeSperrenAufloesung.
    /// </summary>
    private static FunkbrueckeBetaSperrenAufloesungEintrag ErzeugeTeilweiseFunkspurAufloesung(
        FunkbrueckeBetaReleasecheckPruefpunkt pruefpunkt,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        string funkspurBezug,
        string wirkung,
        string naechsteAktion)
    {
        if (!funkdatenPruefung.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            return new FunkbrueckeBetaSperrenAufloesungEintrag(
                pruefpunkt.Bereich,
                pruefpunkt.Status,
                funkspurBezug,
                "teilweise lösbar",
                wirkung,
                naechsteAktion);
        }

        return new FunkbrueckeBetaSperrenAufloesungEintrag(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            "Funkspuren sind vollständig; Restprüfung bleibt offen",
            "bleibt manuell",
            "Die Funkspuren sind nicht mehr die Ursache dieser Sperre.",
            pruefpunkt.NaechsteAktion);
    }

    /// <summary>
    /// A blocking status text wins over the counts. Two or more OK cases give "OK", one gives
    /// "Warnung", and zero gives "offen", a fourth value beside the usual three. Example: status
    /// "OK" with MehrstationsOk 1 gives "Warnung".
    /// </summary>
    private static string StatusFuerMehrstationsRollen(FunkbrueckeFeldtestBetaEingang eingang)
    {
        if (StatusAusText(eingang.MehrstationsStatus) == "Sperre")
        {
            return "Sperre";
        }

        if (eingang.MehrstationsOk >= 2)
        {
            return "OK";
        }

        return eingang.MehrstationsOk > 0 ? "Warnung" : "offen";
    }

    /// <summary>
    /// Any duplicate packet ID, or a status text that begins with "Sperre", blocks. Because
    /// StartsWith is used, "Sperre" later in the text does not block. Open deliveries or due
    /// retries only warn.
    /// </summary>
    private static string StatusFuerMeshNeustart(FunkbrueckeFeldtestBetaEingang eingang)
    {
        if (eingang.DoppeltePaketIds > 0
            || eingang.MeshNeustartStatus.StartsWith("Sperre", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        return eingang.OffeneMeshZustellungen > 0 || eingang.FaelligeMeshWiederholungen > 0
            ? "Warnung"
            : "OK";
    }

    /// <summary>
    /// Missing send buffers or local chunks block, and so does a status text that starts with
    /// "Blockiert" or "Sperre" or contains "Fehler". Pending resumes, open NACKs or waiting texts
    /// warn. Example: ResumeBereit 2 with nothing missing gives "Warnung".
    /// </summary>
    private static string StatusFuerDateiWiederanlauf(FunkbrueckeFeldtestBetaEingang eingang)
    {
        if (eingang.FehlendeSendepuffer > 0
            || eingang.FehlendeLokaleChunks > 0
            || eingang.DateiWiederanlaufStatus.StartsWith("Blockiert", StringComparison.OrdinalIgnoreCase)
            || eingang.DateiWiederanlaufStatus.StartsWith("Sperre", StringComparison.OrdinalIgnoreCase)
            || eingang.DateiWiederanlaufStatus.Contains("Fehler", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        return eingang.ResumeBereit > 0
            || eingang.NackOffen > 0
            || eingang.DateiWiederanlaufStatus.Contains("Resume bereit", StringComparison.OrdinalIgnoreCase)
            || eingang.DateiWiederanlaufStatus.Contains("NACK offen", StringComparison.OrdinalIgnoreCase)
            || eingang.DateiWiederanlaufStatus.Contains("Wartet", StringComparison.OrdinalIgnoreCase)
                ? "Warnung"
                : "OK";
    }

    /// <summary>
    /// Uses only the counters and ignores DateiWiederanlaufStatus, so a blocking status text alone
    /// leaves this result at "OK" or "Warnung".
    /// </summary>
    private static string StatusFuerResumeBereitschaft(FunkbrueckeFeldtestBetaEingang eingang)
    {
        if (eingang.FehlendeSendepuffer > 0 || eingang.FehlendeLokaleChunks > 0)
        {
            return "Sperre";
        }

        return eingang.ResumeBereit > 0 ? "Warnung" : "OK";
    }
}
