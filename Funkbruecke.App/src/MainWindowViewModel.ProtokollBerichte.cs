/*
 * Assembles the sections and attachments of the field test report for the main window. Each
 * section method takes a status result, or the newest entry read from a local store, and turns it
 * into a section record of title, status, assessment, summary and next action. Each attachment
 * method turns a stored path or text into an attachment whose status is read from that text. The
 * note methods copy field notes between the bindable properties and note records, setting a flag
 * while they write. Store overviews are read again on every call, so a report built later can show
 * different files.
 */
using Avalonia.Threading;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpArtefaktSpeicherBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg)
    {
        // Only two outcomes exist here: "OK" when the artifact is ready and "Sperre" otherwise.
        // There is no warning level for a half-finished artifact.
        var status = artefaktbeleg.ArtefaktBereit ? "OK" : "Sperre";
        var bewertung = status == "OK"
            ? $"FB2-MVP-Artefaktspeicher: lokale JSON-/WAV-Ablage für {artefaktbeleg.Ereigniskennung} bereit; keine PTT, keine Wiedergabe."
            : "FB2-MVP-Artefaktspeicher: wartet auf einen bereiten Artefaktbeleg.";
        // N0 prints the sample count with the current culture's group separators. X4 prints each
        // checksum as uppercase hex padded to at least four digits, so 0x2F becomes 002F.
        var kurzfassung =
            $"Ordner {_fb2MvpArtefaktSpeicher.Ordner} · JSON {artefaktbeleg.JsonDateiname} · WAV {artefaktbeleg.WavDateiname} · Samples {artefaktbeleg.SampleAnzahl:N0} · Artefakt-CRC {artefaktbeleg.ArtefaktPruefsumme:X4} · Metadaten-CRC {artefaktbeleg.MetadatenPruefsumme:X4} · Speicherung erfolgt nur im Test-Tab und löst keine Aussendung aus.";
        // When the artifact is not ready, the next action comes from the artifact record itself
        // rather than from fixed text.
        var naechsteAktion = status == "OK"
            ? "Artefakte nach dem Speichern öffnen, prüfen und später mit echter RX-Wiederanalyse verbinden."
            : artefaktbeleg.NaechsteAktion;

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Artefaktspeicher",
            status,
            bewertung,
            kurzfassung,
            naechsteAktion);
    }
    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpRundlaufAuftragsbindungBerichtAbschnitt()
    {
        // The section merges the round-trip status and the timeout status into one result.
        var rundlauf = ErzeugeFb2MvpRundlaufstatusErgebnis();
        var timeout = ErzeugeFb2MvpRundlaufTimeoutErgebnis();
        // The worse of the two lights wins, and light names are matched without regard to case.
        // Any "Rot" gives "Sperre"; otherwise any "Gelb" gives "Warnung". Example: round trip
        // "Gelb" and timeout "Rot" gives "Sperre". Any other value, such as "Grün", counts as OK.
        var status = rundlauf.Ampel.Equals("Rot", System.StringComparison.OrdinalIgnoreCase)
            || timeout.Ampel.Equals("Rot", System.StringComparison.OrdinalIgnoreCase)
            ? "Sperre"
            : rundlauf.Ampel.Equals("Gelb", System.StringComparison.OrdinalIgnoreCase)
                || timeout.Ampel.Equals("Gelb", System.StringComparison.OrdinalIgnoreCase)
                ? "Warnung"
                : "OK";
        // Each point is rendered as number, area, status and assessment, and the points are joined
        // with " · ". An empty point list gives an empty string.
        var rundlaufText = string.Join(" · ", rundlauf.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}: {punkt.Bewertung}"));
        var timeoutText = string.Join(" · ", timeout.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}: {punkt.Bewertung}"));

        // The next-action text does not follow the status above. It uses RundlaufVollstaendig and
        // FehlerOderTimeoutVorhanden, so a section can show "OK" and still list both next actions,
        // or the reverse.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Rundlauf-Auftragsbindung",
            status,
            $"FB2-MVP-Rundlauf mit Auftragsbindung: Rundlauf {rundlauf.Ampel}, Timeout {timeout.Ampel}. Grün verlangt ACK/NACK-RX und bestätigte Auftragsbindung.",
            $"Rundlauf vollständig {(rundlauf.RundlaufVollstaendig ? "ja" : "nein")} · produktiver TX {(rundlauf.ProduktiverTxBleibtGesperrt ? "gesperrt" : "offen")} · keine Automatik {(timeout.KeineAutomatik ? "ja" : "prüfen")} · Rundlaufpunkte: {rundlaufText} · Timeoutpunkte: {timeoutText}",
            rundlauf.RundlaufVollstaendig && !timeout.FehlerOderTimeoutVorhanden
                ? "Rundlauf mit bestätigter ACK/NACK-Auftragsbindung dokumentieren."
                : $"{rundlauf.NaechsteAktion} {timeout.NaechsteAktion}");
    }
    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpFeldtestAbnahmeBerichtAbschnitt()
    {
        // The section status is taken from the acceptance light through
        // ErmittleFeldtestStatusAusAmpel. The readiness flags appear only in the assessment text.
        var abnahme = ErzeugeFb2MvpFeldtestAbnahmeErgebnis();
        var prueflistenText = string.Join(
            " · ",
            abnahme.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}: {punkt.Bewertung}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "FB2-MVP-Feldtest-Abnahme",
            ErmittleFeldtestStatusAusAmpel(abnahme.Ampel),
            $"{abnahme.Kurzfassung} Abnahme {(abnahme.AbnahmeBereit ? "bereit" : "offen")}; QSO-Protokollpflicht {(abnahme.QsoProtokollPflichtErfuellt ? "erfüllt" : "offen")}.",
            $"Ampel {abnahme.Ampel} · Prüfpunkte: {prueflistenText}",
            abnahme.NaechsteAktion);
    }

    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpFeldtestAbnahmeProtokollHistorieBerichtAbschnitt()
    {
        // Up to 12 overview entries are requested. The count shown later is the number of entries
        // this call returned, not necessarily every file in the folder.
        var eintraege = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeUebersicht(12);
        // With no stored acceptance protocol, the section is a warning that points to the folder,
        // so the report can still be built.
        if (eintraege.Count == 0)
        {
            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "FB2-MVP-Abnahme-Protokoll-Historie",
                "Warnung",
                "FB2-MVP-Abnahme-Protokolle: noch kein lokaler Abnahmenachweis gespeichert.",
                $"Ordner {_fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner} ist noch ohne Abnahme-Protokolldatei.",
                "FB2-MVP-Feldtest-Abnahme prüfen, vollständiges QSO-Protokoll hinterlegen und Abnahme-Protokoll speichern.");
        }

        // Entry 0 is treated as the newest protocol. Only that protocol's file is checked; older
        // entries only add to the count.
        var neuester = eintraege[0];
        var pruefung = PruefeFb2MvpFeldtestAbnahmeProtokollDatei(neuester.JsonPfad);
        // Only the first eight check points are listed, and without their assessments, to keep the
        // summary short.
        var prueflistenText = string.Join(
            " · ",
            pruefung.Punkte.Take(8).Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}"));

        // The section status is the status from checking the newest file, so a damaged newest file
        // sets the history section's status even when older files exist.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "FB2-MVP-Abnahme-Protokoll-Historie",
            pruefung.Status,
            $"FB2-MVP-Abnahme-Protokolle: {eintraege.Count:N0} lokale Nachweisdatei(en) gefunden; neuester Nachweis {pruefung.Status}.",
            $"Neuester Nachweis {neuester.ProtokollId} vom {neuester.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}; Stationen {neuester.Stationspaar}; Auftrag {neuester.Auftragskennung}; Sequenz {neuester.Sequenznummer}; QSO {neuester.QsoProtokollId}; CRC {neuester.ProtokollPruefsumme:X4}; Prüfung: {pruefung.Kurzfassung}; Punkte: {prueflistenText}; Ordner {_fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner}.",
            pruefung.NaechsteAktion);
    }

    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpFeldtestAbnahmeProtokollPrueffaelleBerichtAbschnitt()
    {
        // Only the single newest acceptance protocol is used as input for the simulated check
        // scenarios.
        var neuester = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeUebersicht(1).FirstOrDefault();
        if (neuester is null)
        {
            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "FB2-MVP-Abnahme-Protokoll-Prüffälle",
                "Warnung",
                "FB2-MVP-Abnahme-Protokoll-Prüffälle: noch kein Abnahmenachweis für passive Fehlerfallsimulation vorhanden.",
                $"Ordner {_fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner} ist noch ohne Abnahme-Protokolldatei.",
                "FB2-MVP-Feldtest-Abnahme prüfen, Abnahme-Protokoll speichern und Prüffälle erneut ausführen.");
        }

        // The scenarios are built from that protocol's JSON path. Each scenario reports whether
        // its read status matched the status it expected.
        var szenarien = ErzeugeFb2MvpFeldtestAbnahmeProtokollPruefszenarien(neuester.JsonPfad);
        var erfuellt = szenarien.Count(szenario => szenario.ErwartungErfuellt);
        // Any single mismatch blocks the section: 5 of 6 met gives "Sperre". An empty scenario
        // list gives 0 == 0 and so "OK".
        var status = erfuellt == szenarien.Count ? "OK" : "Sperre";
        var szenarioText = string.Join(
            " · ",
            szenarien.Select(szenario => $"{szenario.Name}: erwartet {szenario.ErwarteterStatus}, gelesen {szenario.Status}, {(szenario.ErwartungErfuellt ? "OK" : "abweichend")}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "FB2-MVP-Abnahme-Protokoll-Prüffälle",
            status,
            $"FB2-MVP-Abnahme-Protokoll-Prüffälle: {erfuellt}/{szenarien.Count} simulierte Feldtestpaket-Fälle erfüllen die erwartete Sperr-/Warnlogik.",
            $"Neuester Nachweis {neuester.ProtokollId}; Prüffälle: {szenarioText}; keine PTT, kein Sendemotor, keine Wiederholung und keine Mesh-Weiterleitung.",
            status == "OK"
                ? "Prüffälle als passive Sicherung im Feldtestpaket übernehmen."
                : "Abnahme-Protokoll und QSO-Protokoll gemeinsam neu erzeugen und Prüffälle wiederholen.");
    }

    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpArtefaktPruefungBerichtAbschnitt()
    {
        // Only the newest stored artifact is re-analyzed. With none stored, a warning section is
        // returned instead.
        var neuester = _fb2MvpArtefaktSpeicher.LadeUebersicht(1).FirstOrDefault();
        if (neuester is null)
        {
            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Folgebeleg-FB2-MVP-Artefaktprüfung",
                "Warnung",
                "FB2-MVP-Artefaktprüfung: noch kein gespeichertes JSON-/WAV-Artefakt vorhanden.",
                $"Ordner {_fb2MvpArtefaktSpeicher.Ordner} · keine Wiedergabe, keine PTT.",
                "FB2-MVP-Artefakt im Test-Tab erzeugen und anschließend prüfen.");
        }

        // The re-analysis result is shown as returned: its status, counts, checksum and next
        // action pass straight into the section.
        var bilanz = _fb2MvpArtefaktSpeicher.ErzeugeWiederanalyseBilanz(neuester.JsonPfad);
        var zeilenText = string.Join(
            " · ",
            bilanz.Zeilen.Select(zeile => $"{zeile.Pruefpunkt}: erwartet {zeile.Erwartet}, gelesen {zeile.Gelesen}, {zeile.Bewertung}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Artefaktprüfung",
            bilanz.Status,
            $"{bilanz.Kurzfassung} Prüfpunkte {bilanz.Pruefpunkte}, Abweichungen {bilanz.Abweichungen}, Bilanz-CRC {bilanz.BilanzPruefsumme:X4}.",
            $"Artefakt {bilanz.Ereigniskennung} · JSON {System.IO.Path.GetFileName(bilanz.JsonPfad)} · WAV {System.IO.Path.GetFileName(bilanz.WavPfad)} · {zeilenText} · keine Wiedergabe, keine PTT, keine Mesh-Weiterleitung.",
            bilanz.NaechsteAktion);
    }

    /// <summary>
    /// Takes a snapshot of the five note properties as they stand now, for saving or comparing a
    /// draft.
    /// </summary>
    private FunkbrueckeFeldtestNotizen ErzeugeFeldtestNotizen()
    {
        return new FunkbrueckeFeldtestNotizen(
            FeldtestBerichtBeobachtung,
            FeldtestBerichtUrsache,
            FeldtestBerichtMassnahme,
            FeldtestBerichtErgebnis,
            FeldtestBerichtBeteiligteStationen);
    }

    /// <summary>
    /// Applies the given report notes together with the current team notes. The team properties are
    /// therefore written back with their own present values.
    /// </summary>
    private void UebernehmeFeldtestBerichtNotizen(FunkbrueckeFeldtestNotizen notizen)
    {
        UebernehmeFeldtestBerichtEntwurfDaten(notizen, ErzeugeFeldteamNotizen());
    }

    private FunkbrueckeFeldteamNotizen ErzeugeFeldteamNotizen()
    {
        return new FunkbrueckeFeldteamNotizen(
            FeldteamTeilnehmerBestaetigung,
            FeldteamStandort,
            FeldteamAntenne,
            FeldteamTestfreigabe);
    }

    private void UebernehmeFeldtestBerichtEntwurfDaten(
        FunkbrueckeFeldtestNotizen notizen,
        FunkbrueckeFeldteamNotizen feldteam)
    {
        // The flag is raised for the whole block of nine property writes and lowered after the
        // last one. Any code that reads this flag while these setters run will see the changes as
        // internal updates, not as user edits.
        _feldtestBerichtEntwurfWirdInternAktualisiert = true;

        // Report notes are written before team notes. Each setter runs in this order while the
        // flag is still raised.
        FeldtestBerichtBeobachtung = notizen.Beobachtung;
        FeldtestBerichtUrsache = notizen.Ursache;
        FeldtestBerichtMassnahme = notizen.Massnahme;
        FeldtestBerichtErgebnis = notizen.Ergebnis;
        FeldtestBerichtBeteiligteStationen = notizen.BeteiligteStationen;

        FeldteamTeilnehmerBestaetigung = feldteam.TeilnehmerBestaetigung;
        FeldteamStandort = feldteam.Standort;
        FeldteamAntenne = feldteam.Antenne;
        FeldteamTestfreigabe = feldteam.Testfreigabe;

        // The reset is a plain statement at the end, so it runs only if every setter above returns
        // normally.
        _feldtestBerichtEntwurfWirdInternAktualisiert = false;
    }

    /// <summary>
    /// Default notes for a new draft: an observation hint, three fields marked as not filled in,
    /// and a station list of the own call sign plus N0CALL.
    /// </summary>
    private FunkbrueckeFeldtestNotizen ErzeugeStandardFeldtestNotizen()
    {
        return new FunkbrueckeFeldtestNotizen(
            "Mehrstationsversuch vorbereitet; echte Beobachtung nach dem Funkversuch ergänzen.",
            "noch nicht ausgefüllt",
            "noch nicht ausgefüllt",
            "noch nicht ausgefüllt",
            $"{EigenesRufzeichen}, N0CALL");
    }

    /// <summary>
    /// Default team notes follow the same pattern: the own call sign confirms station A, N0CALL
    /// confirms station B, and site, antenna and test release are left open.
    /// </summary>
    private FunkbrueckeFeldteamNotizen ErzeugeStandardFeldteamNotizen()
    {
        return new FunkbrueckeFeldteamNotizen(
            $"{EigenesRufzeichen} bestätigt Station A; N0CALL bestätigt Station B.",
            "Standort offen",
            "Antenne offen",
            "Testfreigabe offen");
    }

    /// <summary>
    /// Returns ten attachments in a fixed order. Most are built from a last-export property, whose
    /// text alone decides the status through ErmittleFeldtestAnlagenStatus.
    /// </summary>
    private IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> ErzeugeFeldtestBerichtAnlagen()
    {
        return
        [
            ErzeugeFeldtestBerichtAnlage(
                "Abnahmeprotokoll",
                LetztesAbnahmeProtokoll,
                "Abnahmeprotokoll ist als Nachweis verlinkt.",
                "Betriebsstart oder Probelauf ausführen und Abnahmeprotokoll speichern."),
            ErzeugeFeldtestBerichtAnlage(
                "Archivexport",
                LetzterArchivExport,
                "Archivexport ist als Nachweis verlinkt.",
                "FB1-Meldungsarchiv nach dem Test exportieren."),
            ErzeugeFeldtestBerichtAnlage(
                "Feldtest-Archiv",
                LetzterFeldtestArchivExport,
                "Feldtest-Archiv ist als Verlauf der Feldtestereignisse verlinkt.",
                "Feldtest-Archiv filtern und als JSON/HTML exportieren."),
            ErzeugeFeldtestBerichtAnlage(
                "Feldtest-Exportübersicht",
                LetzterFeldtestExport,
                "Exportübersicht ist als Zusammenfassung verlinkt.",
                "Feldtest-Exportübersicht erzeugen oder Bericht exportieren."),
            ErzeugeFeldtestBerichtAnlage(
                "v0.9.0-Startmappe",
                LetzterFeldtestStartmappeExport,
                "Startmappe ist als Feldteam-Unterlage verlinkt.",
                "v0.9.0-Startmappe exportieren."),
            ErzeugeFeldtestBerichtAnlage(
                "Entwurfs-Zeitachse",
                LetzterFeldtestBerichtEntwurfZeitachsenExport,
                "Zeitachsen-Export ist als Verlauf der Feldnotizen verlinkt.",
                "Entwurfs-Zeitachse als JSON/HTML exportieren."),
            ErzeugeFeldtestBerichtAnlage(
                "Mehrstations-Ergebnisse",
                _mehrstationsFeldtestErgebnisse.Count == 0
                    ? "noch kein Mehrstations-Ergebnis gespeichert"
                    : _feldtestMehrstationsErgebnisSpeicher.DateiPfad,
                "Mehrstations-Ergebnisdatei ist als Nachweis verlinkt.",
                "Mehrstations-Testfälle durchführen und Ergebnis übernehmen."),
            ErzeugeFb2MvpQsoProtokollBerichtAnlage(),
            ErzeugeFb2MvpFeldtestAbnahmeProtokollBerichtAnlage(),
            ErzeugeFeldtestBerichtAnlage(
                "Bedien- und Protokollstand",
                $"{ProtokollArbeitsfassungStatus} {ProtokollFeldtestSpezifikationStatus} {ProtokollEinfrierStatus} {ProtokollEinfrierEntscheidungStatus} {ProtokollFeldtestoffenVorpruefungStatus}",
                "Protokollstand ist in der Anwendung dokumentiert.",
                "Protokollstand prüfen.")
        ];
    }

    private FunkbrueckeFeldtestBerichtAnlage ErzeugeFb2MvpQsoProtokollBerichtAnlage()
    {
        // The QSO protocol attachment is "OK" as soon as any protocol is listed. Unlike the
        // acceptance protocol attachment, its file is not checked.
        var neuestesProtokoll = _fb2MvpQsoProtokollSpeicher.LadeUebersicht(1).FirstOrDefault();
        if (neuestesProtokoll is null)
        {
            return new FunkbrueckeFeldtestBerichtAnlage(
                "FB2-MVP-QSO-Protokoll",
                "offen",
                $"noch kein FB2-MVP-QSO-Protokoll unter {_fb2MvpQsoProtokollSpeicher.Ordner}",
                "Vollständiges FB2-MVP-QSO im Assistenten durchführen, QSO-Protokoll speichern und Bericht erneut erzeugen.");
        }

        return new FunkbrueckeFeldtestBerichtAnlage(
            "FB2-MVP-QSO-Protokoll",
            "OK",
            $"JSON: {neuestesProtokoll.JsonPfad} · HTML: {neuestesProtokoll.HtmlPfad}",
            $"Neuestes QSO-Protokoll {neuestesProtokoll.ProtokollId} für {neuestesProtokoll.Stationspaar}, Auftrag {neuestesProtokoll.Auftragskennung}, Sequenz {neuestesProtokoll.Sequenznummer}, CRC {neuestesProtokoll.ProtokollPruefsumme:X4} ist als Pflichtanlage verlinkt.");
    }

    private FunkbrueckeFeldtestBerichtAnlage ErzeugeFb2MvpFeldtestAbnahmeProtokollBerichtAnlage()
    {
        var neuestesProtokoll = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeUebersicht(1).FirstOrDefault();
        if (neuestesProtokoll is null)
        {
            return new FunkbrueckeFeldtestBerichtAnlage(
                "FB2-MVP-Abnahme-Protokoll",
                "offen",
                $"noch kein FB2-MVP-Abnahme-Protokoll unter {_fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner}",
                "FB2-MVP-Feldtest-Abnahme prüfen, Abnahme-Protokoll speichern und Bericht erneut erzeugen.");
        }

        // The attachment status comes from checking the newest acceptance protocol file, so a file
        // that fails the check makes this required attachment non-OK.
        var pruefung = PruefeFb2MvpFeldtestAbnahmeProtokollDatei(neuestesProtokoll.JsonPfad);

        return new FunkbrueckeFeldtestBerichtAnlage(
            "FB2-MVP-Abnahme-Protokoll",
            pruefung.Status,
            $"JSON: {neuestesProtokoll.JsonPfad} · HTML: {neuestesProtokoll.HtmlPfad}",
            pruefung.Status.Equals("OK", System.StringComparison.OrdinalIgnoreCase)
                ? $"Neuestes Abnahme-Protokoll {neuestesProtokoll.ProtokollId} für {neuestesProtokoll.Stationspaar}, Auftrag {neuestesProtokoll.Auftragskennung}, Sequenz {neuestesProtokoll.Sequenznummer}, QSO {neuestesProtokoll.QsoProtokollId}, CRC {neuestesProtokoll.ProtokollPruefsumme:X4} ist als geprüfte Pflichtanlage verwendbar."
                : $"{pruefung.Kurzfassung} Nächste Aktion: {pruefung.NaechsteAktion}");
    }

    private static FunkbrueckeFeldtestBerichtAnlage ErzeugeFeldtestBerichtAnlage(
        string name,
        string pfadOderText,
        string okHinweis,
        string offeneAktion)
    {
        // The status depends only on the text; no file or path is looked up on disk.
        var status = ErmittleFeldtestAnlagenStatus(pfadOderText);

        return new FunkbrueckeFeldtestBerichtAnlage(
            name,
            status,
            string.IsNullOrWhiteSpace(pfadOderText) ? "noch nicht erstellt" : pfadOderText,
            status == "OK" ? okHinweis : offeneAktion);
    }

    private static string ErmittleFeldtestAnlagenStatus(string pfadOderText)
    {
        // The open check runs first, so "noch kein Fehler" returns "offen", not "Sperre". Blank or
        // whitespace text is also "offen".
        if (string.IsNullOrWhiteSpace(pfadOderText)
            || pfadOderText.StartsWith("noch kein", System.StringComparison.OrdinalIgnoreCase))
        {
            return "offen";
        }

        // Both words are matched as substrings, ignoring case, anywhere in the text, including
        // inside a path. For example, a path containing "Fehlerliste" yields "Sperre".
        if (pfadOderText.Contains("fehlgeschlagen", System.StringComparison.OrdinalIgnoreCase)
            || pfadOderText.Contains("Fehler", System.StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        // Any other non-blank text, such as a file path, counts as a present attachment.
        return "OK";
    }

    private void UebernehmeFeldtestBerichtVorlage(FunkbrueckeFeldtestBerichtVorlage bericht)
    {
        // Both bound collections are cleared and fully rebuilt on each call, so rows from an
        // earlier report never remain. Each record is wrapped in a row object for display.
        FeldtestBerichtAbschnitte.Clear();
        foreach (var abschnitt in bericht.Abschnitte)
        {
            FeldtestBerichtAbschnitte.Add(new FeldtestBerichtAbschnittZeile(abschnitt));
        }

        FeldtestBerichtAnlagen.Clear();
        foreach (var anlage in bericht.Anlagen)
        {
            FeldtestBerichtAnlagen.Add(new FeldtestBerichtAnlageZeile(anlage));
        }

        // The status line joins overall status, summary and next step. For example, "OK: …
        // Nächster Schritt: …".
        FeldtestBerichtStatus =
            $"{bericht.Gesamtstatus}: {bericht.Zusammenfassung} Nächster Schritt: {bericht.NaechsteAktion}";
    }

    private FunkbrueckeFeldtestExportUebersicht ErzeugeFeldtestExportUebersicht()
    {
        // The parameterless overload includes every optional part: all seven flags are passed as
        // true.
        return ErzeugeFeldtestExportUebersicht(
            betaStartentscheidungEinschliessen: true,
            testleiterStartprotokollEinschliessen: true,
            feldversuchsStartfreigabeEinschliessen: true,
            testmodusStartfreigabeKoppeln: true,
            naechsterFunkarbeitspunktEinschliessen: true,
            feldversuchsAblaufEinschliessen: true,
            v090StartkandidatEinschliessen: true);
    }
}
