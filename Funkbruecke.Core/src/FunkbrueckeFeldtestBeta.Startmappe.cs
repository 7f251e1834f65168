/*
 * Builds the go/no-go summaries before a beta field trial: an organisation check, a start folder,
 * an exportable start folder document, and a cross-check of that document against report
 * attachments and multi-station results. Each method builds an ordered list of checkpoints from
 * upstream results, each with an area, status, content, requirement and next action. The list is
 * then reduced the same way every time: the strictest status overall, counts of warnings and
 * blocks, and a next action taken from the first blocking entry, else the first warning, else a
 * fixed ready text. Each method takes the previous one's result as a parameter, so callers run
 * them in that order: organisation check, start folder, document, cross-check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Looks up four start package entries by title and copies each one's status and content into a
    /// checkpoint. Where an entry's status is exactly "OK", a fixed follow-up text replaces the
    /// entry's own next action. Team release, export package, run and release checkpoints come from
    /// the other inputs. Warnings are counted but do not withhold readiness; only blocks and the
    /// two upstream flags do.
    /// </summary>
    public static FunkbrueckeBetaV090Organisationscheck ErzeugeV090Organisationscheck(
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaReleasecheck releasecheck,
        FunkbrueckeBetaFeldversuchDurchlauf durchlauf,
        string exportpfade)
    {
        // The lookup keys are fixed titles, so renaming an entry in the start package needs the
        // same change here.
        var stationsrollen = FindeStartpaketEintrag(startpaket, "Stationsrollen");
        var frequenzUndProfil = FindeStartpaketEintrag(startpaket, "Frequenz und Profil");
        var abbruchUndSicherheit = FindeStartpaketEintrag(startpaket, "Abbruch und Sicherheit");
        var nachweise = FindeStartpaketEintrag(startpaket, "Nachweise");
        var exportpfadeEintrag = FindeStartpaketEintrag(startpaket, "Exportpfade");
        // List order matters, because the next action is taken from the first blocking point in
        // this order. The team release point becomes "Sperre" whenever the checklist is not
        // start-ready, even if its own status is only a warning. The export point takes the
        // stricter of the start package entry and the check on the path text, but its next action
        // looks only at the path text.
        List<FunkbrueckeBetaV090OrganisationsPruefpunkt> punkte =
        [
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Rollen",
                stationsrollen.Status,
                stationsrollen.Inhalt,
                "Station A/B/C, Weiterleiter und Testleitung sind vor v0.9.0 namentlich bekannt.",
                stationsrollen.Status == "OK" ? "Rollen im Startpaket belassen." : stationsrollen.NaechsteAktion),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Frequenz",
                frequenzUndProfil.Status,
                frequenzUndProfil.Inhalt,
                "Frequenz, Betriebsart, Profil und Leistung sind an allen Stationen abgestimmt.",
                frequenzUndProfil.Status == "OK" ? "Frequenz vor TX noch einmal gegenlesen." : frequenzUndProfil.NaechsteAktion),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Abbruchwort",
                abbruchUndSicherheit.Status,
                abbruchUndSicherheit.Inhalt,
                "Abbruchwort, Not-Aus, Kanalprüfung und FB1-Horchfenster sind bekannt.",
                abbruchUndSicherheit.Status == "OK" ? "Abbruchwort beim Start vorlesen." : abbruchUndSicherheit.NaechsteAktion),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Nachweise",
                nachweise.Status,
                nachweise.Inhalt,
                "Abnahme, Archiv, Bericht, Exportübersicht und Mehrstationsdaten sind als Nachweisweg benannt.",
                nachweise.Status == "OK" ? "Nachweiswege nach dem Versuch sichern." : nachweise.NaechsteAktion),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Testfreigabe",
                feldteam.FeldteamStartklar ? feldteam.Status : "Sperre",
                feldteam.Kurzfassung,
                "Die Testleitung bestätigt den echten Beta-Feldversuch ausdrücklich.",
                feldteam.FeldteamStartklar ? "Testfreigabe im Bericht ablegen." : feldteam.NaechsteAktion),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Exportpaket",
                StrengsterStatus(exportpfadeEintrag.Status, StatusFuerPflichtangabe(exportpfade)),
                exportpfade,
                "Alle Ergebnisdateien liegen unter bekannten Pfaden und können an Mitentwickler gegeben werden.",
                StatusFuerPflichtangabe(exportpfade) == "OK" ? "Exportpaket nach dem Durchlauf kopieren." : "Exportpfade nachtragen und Export erneut erzeugen."),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Durchlauf",
                durchlauf.Status,
                durchlauf.Kurzfassung,
                "Der gesamte Ablauf von Startpaket bis Releasecheck ist einmal sichtbar prüfbar.",
                durchlauf.DurchlaufBereit ? "Durchlauf starten und live dokumentieren." : durchlauf.NaechsteAktion),
            new FunkbrueckeBetaV090OrganisationsPruefpunkt(
                "Releasefreigabe",
                releasecheck.Status,
                releasecheck.Kurzfassung,
                "Vor v0.9.0 darf keine ungeklärte Sperre im Releasecheck stehen.",
                releasecheck.BetaStartBereit ? "v0.9.0-Betaentscheidung vorbereiten." : releasecheck.NaechsteAktion)
        ];

        // One strict point decides the overall status; for example, seven OK points and one block
        // give a blocked status.
        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        // OK points are never counted directly; they are derived as total minus warnings minus
        // blocks. With 8 points, 1 warning and 2 blocks, the summary reads "5/8 OK".
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // All blocks come before all warnings, so a Frequenz warning loses to a Releasefreigabe
        // block further down. When nothing blocks or warns, FirstOrDefault yields null and the
        // fixed ready text applies.
        var nextAction = punkte.Where(punkt => IstSperre(punkt.Status))
            .Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => punkt.Bereich + ": " + punkt.NaechsteAktion)
            .FirstOrDefault() ?? "Organisationslage ist bereit; v0.9.0-Beta-Feldversuch terminieren.";

        // Readiness also needs the run and release flags, not only their status strings.
        return new FunkbrueckeBetaV090Organisationscheck(
            status,
            sperren == 0 && durchlauf.DurchlaufBereit && releasecheck.BetaStartBereit,
            $"v0.9.0-Organisationscheck: {punkte.Count - warnungen - sperren}/{punkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            nextAction,
            punkte);
    }

    /// <summary>
    /// Builds the start folder from seven fixed entries. Up to four more are appended, one for each
    /// optional input that is not null. An absent optional input adds no entry and counts as
    /// satisfied in the readiness result. The report status arrives as free text and is turned into
    /// a status here.
    /// </summary>
    public static FunkbrueckeBetaStartmappe ErzeugeStartmappe(
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaFeldversuchDurchlauf durchlauf,
        FunkbrueckeBetaV090Organisationscheck organisationscheck,
        FunkbrueckeBetaReleasecheck releasecheck,
        string berichtStatus,
        string exportpfade,
        FunkbrueckeBetaTechnischeStartfreigabe? technischeStartfreigabe = null,
        FunkbrueckeBetaTechnikVorstartProbelauf? technikVorstartProbelauf = null,
        FunkbrueckeProtokollEinfrierNachweis? protokollEinfrierstand = null,
        FunkbrueckeProtokollFeldtestoffenVorpruefung? feldtestoffenVorpruefung = null)
    {
        // The trailing underscore separates the derived status from the raw parameter. The raw
        // text is still shown as the entry's content.
        var berichtStatus_ = StatusAusText(berichtStatus);
        // The same result sets the export entry's status and chooses its next action.
        var exportpfadeStatus = StatusFuerPflichtangabe(exportpfade);
        List<FunkbrueckeBetaStartmappenEintrag> eintraege =
        [
            new FunkbrueckeBetaStartmappenEintrag(
                "Startpaket",
                startpaket.Status,
                startpaket.Kurzfassung,
                "Rollen, Frequenz, Abbruchwort, Zeitplan und Nachweiswege liegen als Startunterlage vor.",
                startpaket.FeldversuchStartklar ? "Startpaket mit allen Stationen gegenlesen." : startpaket.NaechsteAktion),
            new FunkbrueckeBetaStartmappenEintrag(
                "Feldteam",
                feldteam.Status,
                feldteam.Kurzfassung,
                "Teilnehmer, Standort, Antenne und Testfreigabe sind dokumentiert.",
                feldteam.FeldteamStartklar ? "Feldteamdaten im Bericht belassen." : feldteam.NaechsteAktion),
            new FunkbrueckeBetaStartmappenEintrag(
                "Beta-Durchlauf",
                durchlauf.Status,
                durchlauf.Kurzfassung,
                "Der Ablauf von Startpaket bis Releasecheck ist als prüfbare Reihenfolge sichtbar.",
                durchlauf.DurchlaufBereit ? "Durchlaufplan als Leitfaden nutzen." : durchlauf.NaechsteAktion),
            new FunkbrueckeBetaStartmappenEintrag(
                "v0.9.0-Organisation",
                organisationscheck.Status,
                organisationscheck.Kurzfassung,
                "Rollen, Frequenz, Abbruchwort, Nachweise, Freigabe und Exportpaket sind organisatorisch geprüft.",
                organisationscheck.V090Bereit ? "Organisation mit Testleitung bestätigen." : organisationscheck.NaechsteAktion),
            new FunkbrueckeBetaStartmappenEintrag(
                "Feldtestbericht",
                berichtStatus_,
                berichtStatus,
                "Feldnotizen, Feldteamdaten, Mehrstations-Ergebnisse und Nacharbeiten sind im Bericht sichtbar.",
                berichtStatus_ == "OK" ? "Bericht vor dem Feldversuch öffnen und mitschreiben." : "Bericht prüfen, speichern und offene Felder ergänzen."),
            new FunkbrueckeBetaStartmappenEintrag(
                "Exportpaket",
                exportpfadeStatus,
                exportpfade,
                "Feldtest-Export, Bericht, Archiv und Abnahme sind unter bekannten Pfaden auffindbar.",
                exportpfadeStatus == "OK" ? "Exportpfade nach dem Versuch kopieren." : "Exportpfade nachtragen und Export erneut erzeugen."),
            new FunkbrueckeBetaStartmappenEintrag(
                "Releasefreigabe",
                releasecheck.Status,
                releasecheck.Kurzfassung,
                "Vor dem Beta-Feldversuch darf keine ungeklärte Sperre offen sein.",
                releasecheck.BetaStartBereit ? "Releasefreigabe vorlesen und Startzeit notieren." : releasecheck.NaechsteAktion)
        ];
        // Optional entries follow the seven fixed ones. A block in one of them becomes the next
        // action only if no fixed entry blocks. The content gets the last block appended so the
        // folder shows what stops sending.
        if (technischeStartfreigabe != null)
        {
            eintraege.Add(new FunkbrueckeBetaStartmappenEintrag(
                "Technische Startfreigabe",
                technischeStartfreigabe.Status,
                technischeStartfreigabe.Kurzfassung + " Letzte Sperre: " + technischeStartfreigabe.LetzteSperre,
                "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen vor dem ersten echten TX grün sein.",
                technischeStartfreigabe.DarfSenden ? "Technische Startfreigabe im Startprotokoll erwähnen." : technischeStartfreigabe.NaechsteAktion));
        }
        // The probe run has no readiness flag of its own, so its status string picks the next
        // action.
        if (technikVorstartProbelauf != null)
        {
            eintraege.Add(new FunkbrueckeBetaStartmappenEintrag(
                "Technik-Vorstart-Probelauf",
                technikVorstartProbelauf.Status,
                technikVorstartProbelauf.Kurzfassung + " Erste Sperre: " + technikVorstartProbelauf.ErsteSperre,
                "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen als Trockenlauf ohne PTT und ohne Aussendung dokumentiert sein.",
                technikVorstartProbelauf.Status == "OK" ? "Technik-Vorstart-Probelauf im Startprotokoll bestätigen." : technikVorstartProbelauf.NaechsteAktion));
        }
        // The freeze-state entry joins summary and detail into its content, and its start flag
        // picks the next action.
        if (protokollEinfrierstand != null)
        {
            eintraege.Add(new FunkbrueckeBetaStartmappenEintrag(
                "FB2-/Mesh-Einfrierstand",
                protokollEinfrierstand.Status,
                protokollEinfrierstand.Kurzfassung + " " + protokollEinfrierstand.Detail,
                "FB1-Rahmen, Kanalzugriff und bekannte Mesh-Nutzlastarten müssen eingefroren sein; Routing sowie Datei/NACK/Resume bleiben bewusst feldtestoffen.",
                protokollEinfrierstand.FeldtestStartfaehig ? "Einfrierstand mit Startmappe und Feldtestbericht archivieren." : protokollEinfrierstand.NaechsteAktion));
        }
        // Built like the freeze-state entry, from the pre-check for points left open for the field
        // test.
        if (feldtestoffenVorpruefung != null)
        {
            eintraege.Add(new FunkbrueckeBetaStartmappenEintrag(
                "Feldtestoffene Einfrierpunkte",
                feldtestoffenVorpruefung.Status,
                feldtestoffenVorpruefung.Kurzfassung + " " + feldtestoffenVorpruefung.Detail,
                "Routing sowie Datei/NACK/Resume müssen vor dem echten Mehrstationsversuch als gezielte Pflichtnachweise vorbereitet sein.",
                feldtestoffenVorpruefung.FeldtestStartfaehig ? "Vorprüfung im ersten echten Mehrstationsversuch abhaken und mit Bericht archivieren." : feldtestoffenVorpruefung.NaechsteAktion));
        }

        // Same reduction as in the organisation check: strictest status, counts, then first block
        // before first warning.
        var status = StrengsterStatus(eintraege.Select(eintrag => eintrag.Status).ToArray());
        var warnungen = eintraege.Count(eintrag => IstWarnung(eintrag.Status));
        var sperren = eintraege.Count(eintrag => IstSperre(eintrag.Status));
        var nextAction = eintraege.Where(eintrag => IstSperre(eintrag.Status))
            .Concat(eintraege.Where(eintrag => IstWarnung(eintrag.Status)))
            .Select(eintrag => eintrag.Bereich + ": " + eintrag.NaechsteAktion)
            .FirstOrDefault() ?? "Startmappe mit Feldteam durchgehen und Generalprobe starten.";

        // Every upstream ready flag must hold, and no entry may block. A missing optional input
        // passes through the null checks or the ?? true fallback, so leaving it out never blocks
        // readiness by itself.
        return new FunkbrueckeBetaStartmappe(
            status,
            sperren == 0
            && startpaket.FeldversuchStartklar
            && feldteam.FeldteamStartklar
            && durchlauf.DurchlaufBereit
            && organisationscheck.V090Bereit
            && releasecheck.BetaStartBereit
            && (technischeStartfreigabe == null || technischeStartfreigabe.DarfSenden)
            && (technikVorstartProbelauf == null || technikVorstartProbelauf.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            && (protokollEinfrierstand == null || protokollEinfrierstand.FeldtestStartfaehig)
            && (feldtestoffenVorpruefung?.FeldtestStartfaehig ?? true),
            $"v0.9.0-Startmappe: {eintraege.Count - warnungen - sperren}/{eintraege.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            nextAction,
            eintraege);
    }

    /// <summary>
    /// Wraps the start folder in station and frequency metadata and carries every upstream result
    /// into the exported document. Only a name, status and next action are taken from each result
    /// for the summary. The start protocol is stored in the document but adds no section, so it
    /// does not affect the document's status.
    /// </summary>
    public static FunkbrueckeBetaStartmappenDokument ErzeugeStartmappenDokument(
        DateTimeOffset erstelltAm,
        string softwareVersion,
        string station,
        string gegenstation,
        string frequenz,
        string betriebsart,
        FunkbrueckeBetaStartmappe startmappe,
        FunkbrueckeBetaStartstatus startstatus,
        FunkbrueckeBetaOffeneFeldtestdaten offeneFeldtestdaten,
        FunkbrueckeBetaExportpaketPruefung exportpaketPruefung,
        FunkbrueckeBetaProbelauf probelauf,
        FunkbrueckeBetaStartprotokoll? startprotokoll = null,
        FunkbrueckeBetaFeldversuchsAblauf? feldversuchsAblauf = null,
        FunkbrueckeBetaTechnischeStartfreigabe? technischeStartfreigabe = null,
        FunkbrueckeBetaTechnikVorstartProbelauf? technikVorstartProbelauf = null,
        FunkbrueckeProtokollEinfrierNachweis? protokollEinfrierstand = null,
        FunkbrueckeProtokollFeldtestoffenVorpruefung? feldtestoffenVorpruefung = null)
    {
        // These five sections are always present; the optional ones are appended below in a fixed
        // order.
        List<(string Name, string Status, string Naechste)> abschnitte =
        [
            ("Startmappe", startmappe.Status, startmappe.NaechsteAktion),
            ("Startstatus", startstatus.Status, startstatus.NaechsteAktion),
            ("Offene Feldtestdaten", offeneFeldtestdaten.Status, offeneFeldtestdaten.NaechsteAktion),
            ("Exportpaket", exportpaketPruefung.Status, exportpaketPruefung.NaechsteAktion),
            ("Beta-Probelauf", probelauf.Status, probelauf.NaechsteAktion)
        ];
        // Each optional result adds a section only when given. A null input neither counts toward
        // the totals nor can block.
        if (feldversuchsAblauf != null)
            abschnitte.Add(("Feldversuchs-Ablauf", feldversuchsAblauf.Status, feldversuchsAblauf.NaechsteAktion));
        if (technischeStartfreigabe != null)
            abschnitte.Add(("Technische Startfreigabe", technischeStartfreigabe.Status, technischeStartfreigabe.NaechsteAktion));
        if (technikVorstartProbelauf != null)
            abschnitte.Add(("Technik-Vorstart-Probelauf", technikVorstartProbelauf.Status, technikVorstartProbelauf.NaechsteAktion));
        if (protokollEinfrierstand != null)
            abschnitte.Add(("FB2-/Mesh-Einfrierstand", protokollEinfrierstand.Status, protokollEinfrierstand.NaechsteAktion));
        if (feldtestoffenVorpruefung != null)
            abschnitte.Add(("Feldtestoffene Einfrierpunkte", feldtestoffenVorpruefung.Status, feldtestoffenVorpruefung.NaechsteAktion));
        // With five fixed sections, one warning and no block, the summary reads "4/5 Abschnitt(e)
        // OK, 1 Warnung(en), 0 Sperre(n)".
        var status = StrengsterStatus(abschnitte.Select(abschnitt => abschnitt.Status).ToArray());
        var warnungen = abschnitte.Count(abschnitt => IstWarnung(abschnitt.Status));
        var sperren = abschnitte.Count(abschnitt => IstSperre(abschnitt.Status));
        var nextAction = abschnitte.Where(abschnitt => IstSperre(abschnitt.Status))
            .Concat(abschnitte.Where(abschnitt => IstWarnung(abschnitt.Status)))
            .Select(abschnitt => abschnitt.Name + ": " + abschnitt.Naechste)
            .FirstOrDefault() ?? "Exportierte Startmappe mit Feldteam teilen und Generalprobe starten.";

        // The title is fixed text. The arguments follow the record's parameter order, so adding a
        // field means adjusting this call position by position.
        return new FunkbrueckeBetaStartmappenDokument(
            "FunkBrücke v0.9.0-Startmappe",
            erstelltAm,
            softwareVersion,
            station,
            gegenstation,
            frequenz,
            betriebsart,
            status,
            $"Exportierbare v0.9.0-Startmappe: {abschnitte.Count - warnungen - sperren}/{abschnitte.Count} Abschnitt(e) OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            nextAction,
            startmappe,
            startstatus,
            offeneFeldtestdaten,
            exportpaketPruefung,
            probelauf,
            startprotokoll,
            feldversuchsAblauf,
            technischeStartfreigabe,
            technikVorstartProbelauf,
            protokollEinfrierstand,
            feldtestoffenVorpruefung);
    }

    /// <summary>
    /// Checks a finished document against the report attachments and stored multi-station
    /// assessments. It runs seven fixed checks and up to five more, one for each optional result
    /// the document carries. It only counts as ready when nothing blocks and at least two
    /// assessments have an overall status of "OK".
    /// </summary>
    public static FunkbrueckeBetaStartmappenGegenpruefung ErzeugeStartmappenGegenpruefung(
        FunkbrueckeBetaStartmappenDokument dokument,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> berichtAnlagen,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen,
        string startmappenExportpfade)
    {
        // The order here sets which block is reported first. The export overview attachment is
        // checked by a fixed name, with its own OK and follow-up texts.
        List<FunkbrueckeBetaStartmappenGegenpruefpunkt> punkte =
        [
            PruefeStartmappenExport(startmappenExportpfade),
            PruefeStartmappenDokument(dokument),
            PruefeStartmappenAnlage(berichtAnlagen),
            PruefeBerichtAnlage(
                berichtAnlagen,
                "Feldtest-Exportübersicht",
                "Exportübersicht liegt als Berichtanlage vor.",
                "Feldtest-Exportübersicht erzeugen und Bericht erneut prüfen."),
            PruefeMehrstationsAnlage(berichtAnlagen),
            PruefeGespeicherteMehrstationsdaten(mehrstationsBewertungen),
            PruefeGegenpruefungsProbelauf(dokument.Probelauf)
        ];
        // The optional checks read from the document itself, so what is checked here depends on
        // what was passed to ErzeugeStartmappenDokument.
        if (dokument.FeldversuchsAblauf != null)
            punkte.Add(PruefeFeldversuchsAblaufBelege(dokument.FeldversuchsAblauf, berichtAnlagen, mehrstationsBewertungen));
        if (dokument.TechnischeStartfreigabe != null)
            punkte.Add(PruefeTechnischeStartfreigabe(dokument.TechnischeStartfreigabe));
        if (dokument.TechnikVorstartProbelauf != null)
            punkte.Add(PruefeTechnikVorstartProbelauf(dokument.TechnikVorstartProbelauf));
        if (dokument.ProtokollEinfrierstand != null)
            punkte.Add(PruefeProtokollEinfrierstand(dokument.ProtokollEinfrierstand));
        if (dokument.FeldtestoffenVorpruefung != null)
            punkte.Add(PruefeFeldtestoffenVorpruefung(dokument.FeldtestoffenVorpruefung));

        // Same reduction as the other builders, with the fallback text used when every point is
        // OK.
        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        var nextAction = punkte.Where(punkt => IstSperre(punkt.Status))
            .Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => punkt.Bereich + ": " + punkt.NaechsteAktion)
            .FirstOrDefault() ?? "Exportierte Startmappe mit Berichtanlagen, Mehrstationsdaten und Feldteam abgleichen.";

        // The assessment count ignores letter case. For example, statuses "OK", "ok" and "Warnung"
        // count two, which is enough when no point blocks. A single OK assessment keeps readiness
        // false even though the status may be OK.
        return new FunkbrueckeBetaStartmappenGegenpruefung(
            status,
            sperren == 0 && mehrstationsBewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase)) >= 2,
            $"Startmappen-Gegenprüfung: {punkte.Count - warnungen - sperren}/{punkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            nextAction,
            punkte);
    }
}
