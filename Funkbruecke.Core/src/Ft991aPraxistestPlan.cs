/*
 * Scores a fixed 14-step hands-on test plan for a radio transceiver and gates transmission in
 * three stacked stages. Bewerte and ErmittleFokus read a list of status strings whose positions
 * line up with StandardSchritte, either tallying them case-insensitively or picking the step to
 * work on next. BewerteEchtenHardwarepfad turns a snapshot of hardware flags into a
 * blocked-or-ready verdict plus a nine-point start chain. BewerteFb2SendeautomatikFreigabe folds
 * that verdict together with the automation and job assessments into five points, and
 * BewerteFb2Realbetrieb consumes that result to release dry run, local audio test and real CAT-PTT
 * separately. Every point list is built in a fixed order, and its first blocked point supplies the
 * headline and the next action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static class Ft991aPraxistestPlan
{
    /// <summary>
    /// The position in this list is what links a step to a status value: index 0 is step "1" and
    /// index 13 is step "14". Bewerte uses the count of 14 as its denominator, and
    /// FindeErstenStatus never looks past it, so inserting or reordering steps shifts which status
    /// belongs to which step.
    /// </summary>
    public static IReadOnlyList<Ft991aPraxistestSchritt> StandardSchritte { get; } = new[]
    {
        new Ft991aPraxistestSchritt("1", "Windows-Start prüfen", "Fenster, Menü und Test-Tab reagieren ohne lange Pause.", "Bei 'Keine Rückmeldung' oder mehreren Sekunden Hänger abbrechen.", "App bewegen, Menü öffnen und danach Schritt ausführen."),
        new Ft991aPraxistestSchritt("2", "CAT-Ports suchen", "COM-Ports erscheinen in der Auswahlliste.", "Wenn kein Port auftaucht: Treiber, USB-Kabel und Windows-Gerätemanager prüfen.", "Portsuche starten."),
        new Ft991aPraxistestSchritt("3", "FT-991A verbinden", "CAT-Verbindung steht und die Frequenz wird gelesen.", "Bei Timeout nicht weiter automatisieren; Port und Baudrate prüfen.", "Passenden COM-Port wählen und verbinden."),
        new Ft991aPraxistestSchritt("4", "DATA-USB setzen", "Betriebsart wird auf DATA-USB gesetzt.", "Bei falscher Betriebsart keine Testsendung vorbereiten.", "DATA-USB per CAT setzen."),
        new Ft991aPraxistestSchritt("5", "Frequenz und Meter lesen", "Frequenz, Modus, S-Meter und Leistung werden angezeigt.", "Bei unplausiblen Werten Band, VFO und CAT-Profil prüfen.", "CAT-Status lesen."),
        new Ft991aPraxistestSchritt("6", "PTT-Aus sichern", "PTT-Aus und Not-Aus-Pfad sind erreichbar.", "Wenn TX nicht sicher aus ist: sofort am Gerät abbrechen.", "PTT-Aus senden und Watchdog prüfen."),
        new Ft991aPraxistestSchritt("7", "Audio-Geräte prüfen", "Windows meldet die erwarteten Ein- und Ausgänge.", "Bei falschem Gerät keine Audioausgabe freigeben.", "Audio-Geräte neu einlesen."),
        new Ft991aPraxistestSchritt("8", "Audioeingang/Wasserfall", "Wasserfall läuft mit dem ausgewählten Eingang.", "Wenn kein Eingang sichtbar ist: Windows-Mixer und Gerät prüfen.", "Audioeingang starten."),
        new Ft991aPraxistestSchritt("9", "Testton ohne PTT", "1000-Hz-Testton läuft nur nach bewusster Audio-Freigabe.", "VOX aus, PTT aus, Audiopegel niedrig; sonst nicht freigeben.", "Checkbox für Audioausgabe bewusst aktivieren."),
        new Ft991aPraxistestSchritt("10", "2-FSK-Audio ohne PTT", "2-FSK-Audio wird nur nach Freigabe und Kanalprüfung ausgegeben.", "Bei belegtem Kanal oder unklarer PTT-Lage nicht ausgeben.", "Erst Kanal frei, dann 2-FSK-Audio testen."),
        new Ft991aPraxistestSchritt("11", "FB2-/FB2L-Horchfenster prüfen", "Kanalprüfung und Horchfenster sind aktiv; FB2-Auto-RX darf nur horchen.", "Bei erkanntem FB2-, FB2L- oder Legacy-FB1-Rahmen oder PTT-Unklarheit nicht senden.", "Kanalprüfung, Horchfenster und FB2-Auto-RX-Lage prüfen."),
        new Ft991aPraxistestSchritt("12", "FB2-Trockenauftrag prüfen", "FB2-Rahmen und lokaler Audioplan entstehen ohne Wiedergabe, Sendemotor oder PTT.", "Wenn Rahmen, Modus oder Audioplan fehlen: keinen Funkversuch starten.", "Nachricht vorbereiten und FB2-Auftrag trocken prüfen."),
        new Ft991aPraxistestSchritt("13", "Automatik und RX-Wiederherstellung prüfen", "Warteschlange, Kanalwache, Horchfenster, Sendemotor und RX-nach-TX werden als ein Automatikpfad bewertet.", "Wenn RX nach TX nicht automatisch bereitsteht, keinen echten Funkversuch starten.", "Automatikfenster öffnen, Nachricht nur einreihen und RX-/ACK-Lage beobachten."),
        new Ft991aPraxistestSchritt("14", "Protokoll und Abbruchregel sichern", "Praxistest-Protokoll, Frequenz, Leistung, Rolle, Gegenstation und Abbruchregel sind dokumentiert.", "Ohne Protokoll und Abbruchregel keinen echten Einzelschuss freigeben.", "Praxistest-Protokoll speichern und Testleitung bestätigen lassen.")
    };

    /// <summary>
    /// Sorts the status strings into buckets by exact, case-insensitive match. A value that matches
    /// none of the listed words, such as a misspelling, is counted in no bucket. The statuses are
    /// materialised once so that the four counting passes do not enumerate the source repeatedly.
    /// </summary>
    public static Ft991aPraxistestAuswertung Bewerte(IEnumerable<string> statuswerte)
    {
        ArgumentNullException.ThrowIfNull(statuswerte);
        var werte = statuswerte.ToArray();
        var ok = werte.Count(wert => IstStatus(wert, "OK"));
        var warnungen = werte.Count(wert => IstStatus(wert, "Warnung"));
        // "Fehler" counts as a block, and "bereit" and "läuft" count as open, so several words
        // fold into each bucket.
        var sperren = werte.Count(wert => IstStatus(wert, "Sperre") || IstStatus(wert, "Fehler"));
        var offen = werte.Count(wert => IstStatus(wert, "offen") || IstStatus(wert, "bereit") || IstStatus(wert, "läuft"));
        // Any block outranks everything else; otherwise open or warning entries downgrade the
        // result to "Warnung". Only an input with no block, warning or open entry yields "OK", and
        // that includes an empty list.
        var insgesamt = sperren > 0
            ? "Sperre"
            : offen > 0 || warnungen > 0
                ? "Warnung"
                : "OK";
        // The denominator is the plan size, not the input length. For example,
        // ["OK","ok","Warnung","offen"] gives "2/14 OK, 1 Warnung(en), 0 Sperre/Fehler, 1 offen."
        // with an overall result of "Warnung".
        var kurztext = $"FT-991A-Praxistest: {ok}/{StandardSchritte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre/Fehler, {offen} offen.";
        return new Ft991aPraxistestAuswertung(insgesamt, ok, warnungen, sperren, offen, kurztext);
    }

    /// <summary>
    /// Picks one step to show, using the priority blocker, then "bereit", then "offen"/"läuft",
    /// then warning. Within each priority the earliest step wins. For example,
    /// ["OK","bereit","Fehler"] selects step 3 as "Blocker" even though step 2 comes first.
    /// </summary>
    public static Ft991aPraxistestFokus ErmittleFokus(IEnumerable<string> statuswerte)
    {
        ArgumentNullException.ThrowIfNull(statuswerte);
        var werte = statuswerte.ToArray();

        var aktuellerIndex = FindeErstenStatus(werte, status => IstStatus(status, "Sperre") || IstStatus(status, "Fehler"));
        var quelle = "Blocker";
        if (aktuellerIndex < 0)
        {
            // "bereit" is searched before "offen" and "läuft", so a ready step later in the plan
            // beats an open one earlier in it.
            aktuellerIndex = FindeErstenStatus(werte, status => IstStatus(status, "bereit"));
            quelle = "Nächster Schritt";
        }
        if (aktuellerIndex < 0)
        {
            aktuellerIndex = FindeErstenStatus(werte, status => IstStatus(status, "offen") || IstStatus(status, "läuft"));
            quelle = "Nächster Schritt";
        }
        if (aktuellerIndex < 0)
        {
            aktuellerIndex = FindeErstenStatus(werte, status => IstStatus(status, "Warnung"));
            quelle = "Warnung";
        }
        // No searched status was found, which is also the case for an empty list or a list holding
        // only "OK" or unknown words. The fixed "Fertig" result still withholds any automatic send
        // release.
        if (aktuellerIndex < 0)
        {
            return new Ft991aPraxistestFokus(
                "Fertig",
                "-",
                "Praxistest vollständig",
                "OK",
                "Alle Praxistest-Schritte sind abgeschlossen.",
                "Protokoll sichern und erst danach einen beaufsichtigten Einzelschuss planen.",
                "Keine automatische Sendefreigabe.");
        }

        // The index comes from FindeErstenStatus, which stays below both the plan length and the
        // list length, so the step and its status value belong to the same position.
        var schritt = StandardSchritte[Math.Clamp(aktuellerIndex, 0, StandardSchritte.Count - 1)];
        var status = aktuellerIndex < werte.Length ? werte[aktuellerIndex] : "offen";
        return new Ft991aPraxistestFokus(quelle, schritt.Nummer, schritt.Name, status, schritt.Nachweis, schritt.NaechsteAktion, schritt.Abbruchregel);
    }

    /// <summary>
    /// Collects one German action text for each false flag, in a fixed order, then builds either a
    /// blocked verdict or a ready verdict. The start chain is attached in both cases so the caller
    /// can always show it.
    /// </summary>
    public static Ft991aEchterHardwarepfadBewertung BewerteEchtenHardwarepfad(Ft991aEchterHardwarepfadLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        var offenePunkte = new List<string>();
        // The local helper appends to offenePunkte, so the order of the calls below is the order
        // of the list, and the first failed check becomes the next action.
        void FuegeWennFalsch(bool bedingung, string punkt)
        {
            if (!bedingung)
            {
                offenePunkte.Add(punkt);
            }
        }

        // Hints appear only for audio devices whose name is non-empty but matches none of the
        // expected device substrings. Names left empty produce no hint here.
        var audioHinweise = SammleAudioHinweise(lage);
        var profil = Fb2BetriebsprofilKatalog.Hole(lage.Betriebsprofil);
        var modus = Fb2ModusKatalog.Hole(lage.GeplanterModus);
        // The mode-versus-profile check is delegated to the profile catalog. Its result becomes an
        // ordinary open point, the same as the hardware flags.
        var modusPasst = Fb2BetriebsprofilKatalog.IstModusErlaubt(lage.Betriebsprofil, lage.GeplanterModus);
        // The start chain is computed from the same snapshot before the checks run and does not
        // depend on offenePunkte.
        var testkette = ErzeugeHardwareStartkette(lage, audioHinweise);

        FuegeWennFalsch(lage.CatVerbunden, "CAT-Verbindung zum FT-991A herstellen.");
        FuegeWennFalsch(lage.FrequenzGelesenUndPlausibel, "Frequenz per CAT lesen und gegen das Testprofil prüfen.");
        FuegeWennFalsch(lage.DatenBetriebsartAktiv, "DATA-USB oder FM-DATA passend zum Profil setzen.");
        FuegeWennFalsch(modusPasst, $"Geplanter Modus {modus.AnzeigeName} passt nicht zum Profil {profil.AnzeigeName}.");
        FuegeWennFalsch(lage.LeistungInGrenze, "Sendeleistung auf die vereinbarte niedrige Testleistung begrenzen.");
        FuegeWennFalsch(lage.PttAus, "PTT-Aus vor dem Test eindeutig herstellen.");
        FuegeWennFalsch(lage.NotAusErreichbar, "Not-Aus sichtbar und erreichbar halten.");
        FuegeWennFalsch(lage.AudioRxAktiv, "Audio-RX starten und Wasserfall/Pegel plausibel prüfen.");
        FuegeWennFalsch(lage.AudioTxGewaehlt, "Audioausgang bewusst wählen; kein stummes oder falsches Gerät verwenden.");
        FuegeWennFalsch(lage.KanalFrei, "Frequenz vor TX als frei prüfen.");
        FuegeWennFalsch(lage.FbHorchfensterAktiv, "FB2-/FB2L-Horchfenster vor TX aktiv lassen.");
        FuegeWennFalsch(lage.EchteCatPttFreigegeben, "Echte CAT-PTT nur für beaufsichtigten Funkversuch bewusst freigeben.");
        FuegeWennFalsch(lage.SendemotorBereit, "Sendemotor muss frei sein; keine laufende PTT oder parallele Sendung.");
        FuegeWennFalsch(lage.PraxisprotokollAktiv, "Praxistest-/Feldtestprotokoll vor dem ersten Paket aktivieren.");

        // A single false flag is enough to block the path. The detail text then reports how many
        // points are open, falling back to "unbekannt" for blank frequency or mode text.
        if (offenePunkte.Count > 0)
        {
            return new Ft991aEchterHardwarepfadBewertung(
                false,
                "FT-991A-Hardwarepfad gesperrt.",
                $"{offenePunkte.Count} offene Hardware-/Sicherheitspunkte. Frequenz {Bereinige(lage.FrequenzText, "unbekannt")}, Betriebsart {Bereinige(lage.BetriebsartText, "unbekannt")}, Profil {profil.AnzeigeName}, Modus {modus.AnzeigeName}, Leistung {lage.LeistungWatt} W. {FormatiereAudioHinweise(audioHinweise)}",
                offenePunkte[0],
                offenePunkte,
                testkette);
        }

        // Readiness carries an empty list of open points and restricts the next step to a single
        // queued job.
        return new Ft991aEchterHardwarepfadBewertung(
            true,
            "FT-991A-Hardwarepfad bereit.",
            $"CAT, {Bereinige(lage.FrequenzText, "Frequenz")}, {Bereinige(lage.BetriebsartText, "Betriebsart")}, Profil {profil.AnzeigeName}, Modus {modus.AnzeigeName}, {lage.LeistungWatt} W, Audio RX/TX über {Bereinige(lage.AudioEingangName, "RX offen")} und {Bereinige(lage.AudioAusgangName, "TX offen")}, Kanalwache, PTT-Aus, Not-Aus und Protokoll sind bereit. {FormatiereAudioHinweise(audioHinweise)}",
            "Jetzt nur einen Warteschlangenauftrag zulassen; Sendeautomatik und Not-Aus beobachten.",
            Array.Empty<string>(),
            testkette);
    }

    /// <summary>
    /// Combines the hardware verdict, the automation assessment, the job assessment and two caller
    /// flags into five numbered points. Release requires every point to be OK, and the first
    /// blocked point, in order 01 to 05, names the blocking area.
    /// </summary>
    public static Ft991aFb2SendeautomatikFreigabe BewerteFb2SendeautomatikFreigabe(
        Ft991aEchterHardwarepfadBewertung hardwarepfad,
        Fb2DirektSendeautomatikBewertung sendeautomatik,
        Fb2DirektSendeauftragBewertung sendeauftrag,
        bool nurWarteschlangeOhneManuellePtt,
        bool rxNachTxWiederAktiv)
    {
        ArgumentNullException.ThrowIfNull(hardwarepfad);
        ArgumentNullException.ThrowIfNull(sendeautomatik);
        ArgumentNullException.ThrowIfNull(sendeauftrag);

        var punkte = new[]
        {
            Punkt("01", "FT-991A-Hardwarepfad", hardwarepfad.IstBereit, hardwarepfad.Detail, hardwarepfad.NaechsteAktion),
            Punkt("02", "FB2-Sendeauftrag", sendeauftrag.DarfVorTxPruefen && sendeauftrag.IstFb2 && sendeauftrag.Fb2Rahmen is not null, sendeauftrag.Detail, "Genau einen gültigen FB2-Auftrag aus der Warteschlange vorbereiten."),
            Punkt("03", "Sendeautomatik", sendeautomatik.DarfStarten, sendeautomatik.Status, sendeautomatik.NaechsteAktion),
            Punkt("04", "Keine manuelle PTT", nurWarteschlangeOhneManuellePtt, "Der Nutzer reiht nur in die Warteschlange ein; CAT-PTT läuft ausschließlich über die Automatik.", "Manuelle Sendetaste/PTT weglassen und nur Warteschlangenauftrag nutzen."),
            Punkt("05", "RX nach TX", rxNachTxWiederAktiv, "Audio-RX, Kanalwache und FB2-Dauer-RX sind nach TX wieder aktiv.", "RX nach TX automatisch wieder starten und Horchfenster prüfen.")
        };

        // The points are checked in order, so a blocked hardware path (01) is reported ahead of a
        // blocked job (02) even when both fail.
        var erster = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var freigegeben = erster is null;
        var status = freigegeben ? "FT-991A-FB2-Sendeautomatik freigegeben." : $"FT-991A-FB2-Sendeautomatik gesperrt: {erster!.Bereich}.";
        // The count is of OK points out of five, e.g. "4/5 Sendepunkte bereit." when only the
        // RX-after-TX flag is false.
        var detail = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Sendepunkte bereit. " +
                     "Echte Aussendung nur mit FT-991A-Hardwarepfad, gültigem FB2-Auftrag, aktiver Kanalwache, Automatik-PTT und RX-Rückkehr.";
        var naechste = erster?.NaechsteAktion ?? "Genau einen Auftrag senden lassen, Rückweg beobachten und Protokoll/Feldnachweis sichern.";
        return new Ft991aFb2SendeautomatikFreigabe(freigegeben, status, detail, naechste, punkte);

        // This local function is declared after the return statement but is still callable above
        // it. Blocked points get a "Sperre: " prefix on their evidence text.
        Ft991aFb2SendeautomatikPunkt Punkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
            => new(nummer, bereich, ok ? "OK" : "Sperre", ok ? nachweis : $"Sperre: {nachweis}", naechsteAktion);
    }

    /// <summary>
    /// Releases three levels, each layered on the one before: the dry run needs the base, the local
    /// audio test also needs audio release, and real CAT-PTT also needs the hardware path, send
    /// permission, operator confirmation and supervision. The stated intent limits which level
    /// counts for the headline.
    /// </summary>
    public static Ft991aFb2RealbetriebEntscheidung BewerteFb2Realbetrieb(Ft991aFb2RealbetriebLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        // Both nested assessments are dereferenced below, so they are checked up front as well as
        // the snapshot itself.
        ArgumentNullException.ThrowIfNull(lage.Hardwarepfad);
        ArgumentNullException.ThrowIfNull(lage.Sendeautomatikfreigabe);

        // Readiness of the FB2 job is taken from the earlier stage's point list by area name, not
        // recomputed here.
        var fb2Bereit = HatOkPunkt(lage.Sendeautomatikfreigabe, "FB2-Sendeauftrag");
        var basisBereit = fb2Bereit &&
                          lage.NurEinAuftragInWarteschlange &&
                          lage.NotAusErreichbar;
        var audiotestBereit = basisBereit && lage.AudioausgabeBewusstFreigegeben;
        var echteCatPttBereit = audiotestBereit &&
                                lage.Hardwarepfad.IstBereit &&
                                lage.Sendeautomatikfreigabe.DarfSenden &&
                                lage.BedienerHatEchteCatPttBestaetigt &&
                                lage.FunkversuchBeaufsichtigt;
        // The dry-run flag is returned for every intent, so a caller asking for a real send still
        // learns whether a dry run would be allowed.
        var trockenlaufFreigegeben = basisBereit;
        // This is true for both the local-test and the real-send intent, because real send
        // includes the audio path.
        var lokalerAudiotestFreigegeben = lage.Absicht != Ft991aFb2Betriebsabsicht.Trockenlauf && audiotestBereit;
        var echteCatPttAussendungFreigegeben = lage.Absicht == Ft991aFb2Betriebsabsicht.EchteCatPttAussendung && echteCatPttBereit;

        // Point 01 is always OK. Points 06 to 08 pass automatically unless the intent is a real
        // send, and point 05 passes automatically for a dry run, so a blocked point only ever
        // reflects a requirement of the chosen intent.
        var punkte = new[]
        {
            Punkt("01", "Betriebsabsicht", true, BeschreibeAbsicht(lage.Absicht), "Betriebsabsicht bewusst wählen."),
            Punkt("02", "FB2-Auftrag", fb2Bereit, "Ein gültiger FB2-Auftrag liegt aus der Warteschlange vor.", "Zuerst eine gültige Nachricht an Rufzeichen oder ALLE einreihen."),
            Punkt("03", "Nur Warteschlange", lage.NurEinAuftragInWarteschlange, "Der Nutzer löst keine manuelle PTT aus; gesendet wird ausschließlich aus der Warteschlange.", "Nur einen Auftrag in der Warteschlange zulassen."),
            Punkt("04", "Not-Aus", lage.NotAusErreichbar, "Not-Aus ist erreichbar, bevor Audio oder CAT-PTT freigegeben wird.", "Not-Aus sichtbar und erreichbar machen."),
            Punkt("05", "Audioausgabe", lage.Absicht == Ft991aFb2Betriebsabsicht.Trockenlauf || lage.AudioausgabeBewusstFreigegeben, lage.Absicht == Ft991aFb2Betriebsabsicht.Trockenlauf ? "Trockenlauf erzeugt keine Audioausgabe." : "Audioausgabe ist bewusst für den Test freigegeben.", "Audioausgang bewusst wählen und erst danach lokalen Test erlauben."),
            Punkt("06", "FT-991A-Hardwarepfad", lage.Absicht != Ft991aFb2Betriebsabsicht.EchteCatPttAussendung || lage.Hardwarepfad.IstBereit, lage.Absicht == Ft991aFb2Betriebsabsicht.EchteCatPttAussendung ? lage.Hardwarepfad.Detail : "Für Trockenlauf und lokalen Audiotest bleibt echte CAT-PTT gesperrt.", lage.Hardwarepfad.NaechsteAktion),
            Punkt("07", "Echte CAT-PTT-Bestätigung", lage.Absicht != Ft991aFb2Betriebsabsicht.EchteCatPttAussendung || lage.BedienerHatEchteCatPttBestaetigt, lage.Absicht == Ft991aFb2Betriebsabsicht.EchteCatPttAussendung ? "Der Bediener hat echte CAT-PTT für diesen beaufsichtigten Versuch bestätigt." : "CAT-PTT bleibt in dieser Betriebsabsicht gesperrt.", "Echte CAT-PTT erst unmittelbar vor dem beaufsichtigten Versuch bestätigen."),
            Punkt("08", "Beaufsichtigung", lage.Absicht != Ft991aFb2Betriebsabsicht.EchteCatPttAussendung || lage.FunkversuchBeaufsichtigt, lage.Absicht == Ft991aFb2Betriebsabsicht.EchteCatPttAussendung ? "Der Funkversuch wird aktiv beaufsichtigt." : "Für diese Betriebsabsicht ist keine Funkabstrahlung vorgesehen.", "Echte Aussendung nur beaufsichtigt starten.")
        };

        var erster = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // An intent value outside the three known ones is never released. Its status then falls
        // back to the first blocked point, or to "Betriebsabsicht" if no point is blocked.
        var freigegeben = lage.Absicht switch
        {
            Ft991aFb2Betriebsabsicht.Trockenlauf => trockenlaufFreigegeben,
            Ft991aFb2Betriebsabsicht.LokalerAudiotest => lokalerAudiotestFreigegeben,
            Ft991aFb2Betriebsabsicht.EchteCatPttAussendung => echteCatPttAussendungFreigegeben,
            _ => false
        };
        // As an example, with the intent LokalerAudiotest and everything ready except audio
        // release, the base is true and the audio test is false. The status becomes
        // "FB2-Realbetrieb gesperrt: Audioausgabe." and the detail reads "7/8 Realbetriebspunkte
        // bereit."
        var status = freigegeben
            ? lage.Absicht switch
            {
                Ft991aFb2Betriebsabsicht.Trockenlauf => "FB2-Realbetrieb: Trockenlauf freigegeben.",
                Ft991aFb2Betriebsabsicht.LokalerAudiotest => "FB2-Realbetrieb: lokaler Audiotest freigegeben.",
                Ft991aFb2Betriebsabsicht.EchteCatPttAussendung => "FB2-Realbetrieb: echte CAT-PTT-Aussendung freigegeben.",
                _ => "FB2-Realbetrieb freigegeben."
            }
            : $"FB2-Realbetrieb gesperrt: {erster?.Bereich ?? "Betriebsabsicht"}.";
        var detail = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Realbetriebspunkte bereit. " +
                     "Trockenlauf, lokale Audioausgabe und echte CAT-PTT werden getrennt freigegeben.";
        // The first blocked point's action wins; otherwise the text follows the intent, and any
        // intent other than the two named ones gets the real-send guidance.
        var naechste = erster?.NaechsteAktion
                       ?? lage.Absicht switch
                       {
                           Ft991aFb2Betriebsabsicht.Trockenlauf => "FB2-Rahmen prüfen; noch kein Audio und keine CAT-PTT ausgeben.",
                           Ft991aFb2Betriebsabsicht.LokalerAudiotest => "Audio lokal ausgeben, PTT aus lassen und danach RX-Rückkehr prüfen.",
                           _ => "Genau einen Auftrag automatisch senden lassen, Rückweg beobachten und Feldnachweis sichern."
                       };
        return new Ft991aFb2RealbetriebEntscheidung(
            trockenlaufFreigegeben,
            lokalerAudiotestFreigegeben,
            echteCatPttAussendungFreigegeben,
            status,
            detail,
            naechste,
            punkte);

        // The area is compared case-insensitively and the point must also have the status "OK". A
        // missing point counts as not ready.
        bool HatOkPunkt(Ft991aFb2SendeautomatikFreigabe freigabe, string bereich)
            => freigabe.Punkte.Any(punkt => punkt.Status == "OK" && punkt.Bereich.Equals(bereich, StringComparison.OrdinalIgnoreCase));

        // Any intent other than the two named values is described as a real send.
        string BeschreibeAbsicht(Ft991aFb2Betriebsabsicht absicht)
            => absicht switch
            {
                Ft991aFb2Betriebsabsicht.Trockenlauf => "Trockenlauf: Rahmen und Ablauf prüfen, ohne Audio und ohne CAT-PTT.",
                Ft991aFb2Betriebsabsicht.LokalerAudiotest => "Lokaler Audiotest: Audio ausgeben, CAT-PTT bleibt gesperrt.",
                _ => "Echte CAT-PTT-Aussendung: beaufsichtigter Einzelschuss über FT-991A."
            };

        Ft991aFb2RealbetriebPunkt Punkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
            => new(nummer, bereich, ok ? "OK" : "Sperre", ok ? nachweis : $"Sperre: {nachweis}", naechsteAktion);
    }

    /// <summary>
    /// The search is bounded by the shorter of the status list and the plan, so surplus statuses
    /// are ignored and a short list simply ends the search early. Returns -1 when nothing matches.
    /// </summary>
    private static int FindeErstenStatus(IReadOnlyList<string> statuswerte, Func<string, bool> passt)
    {
        for (var index = 0; index < Math.Min(statuswerte.Count, StandardSchritte.Count); index++)
        {
            if (passt(statuswerte[index]))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// The whole string is compared ordinally and case-insensitively, with no trimming, so " OK"
    /// with a leading space does not count as "OK".
    /// </summary>
    private static bool IstStatus(string status, string vergleich)
        => string.Equals(status, vergleich, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the replacement for null, empty or whitespace-only text, otherwise the trimmed text.
    /// </summary>
    private static string Bereinige(string text, string ersatz)
        => string.IsNullOrWhiteSpace(text) ? ersatz : text.Trim();

    /// <summary>
    /// The name is treated as plausible when it contains any one of four fixed substrings, ignoring
    /// case. A null name is turned into an empty string first and therefore never matches.
    /// </summary>
    private static bool IstPlausiblesFt991aAudiogeraet(string text)
    {
        var wert = Bereinige(text, string.Empty);
        return wert.Contains("FT-991", StringComparison.OrdinalIgnoreCase)
               || wert.Contains("Yaesu", StringComparison.OrdinalIgnoreCase)
               || wert.Contains("USB Audio", StringComparison.OrdinalIgnoreCase)
               || wert.Contains("Codec", StringComparison.OrdinalIgnoreCase);
    }

    private static IReadOnlyList<string> SammleAudioHinweise(Ft991aEchterHardwarepfadLage lage)
    {
        var hinweise = new List<string>();

        void FuegeHinweis(string name, string richtung)
        {
            var bereinigt = Bereinige(name, string.Empty);
            // An empty name is skipped so that an unset device does not produce a hint; the
            // hardware flags report that case instead.
            if (string.IsNullOrWhiteSpace(bereinigt) || IstPlausiblesFt991aAudiogeraet(bereinigt))
            {
                return;
            }

            hinweise.Add($"{richtung} frei gewählt: {bereinigt}. Für echten FT-991A-Betrieb im Windows-Mixer bewusst prüfen.");
        }

        FuegeHinweis(lage.AudioEingangName, "Audioeingang");
        FuegeHinweis(lage.AudioAusgangName, "Audioausgang");
        return hinweise;
    }

    /// <summary>
    /// The lead sentence is always present; the hints are only appended after a semicolon when
    /// there are any.
    /// </summary>
    private static string FormatiereAudioHinweise(IReadOnlyList<string> hinweise)
        => hinweise.Count == 0
            ? "Audioquellen bleiben frei wählbar."
            : "Audioquellen bleiben frei wählbar; " + string.Join(" ", hinweise);

    /// <summary>
    /// Groups the fourteen hardware flags into nine numbered points, several of which need two
    /// flags at once. The points are built with the same OK/Sperre convention as the other stages.
    /// </summary>
    private static IReadOnlyList<Ft991aHardwareStartpunkt> ErzeugeHardwareStartkette(
        Ft991aEchterHardwarepfadLage lage,
        IReadOnlyList<string> audioHinweise)
    {
        Ft991aHardwareStartpunkt Punkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
            => new(nummer, bereich, ok ? "OK" : "Sperre", ok ? nachweis : $"Sperre: {nachweis}", naechsteAktion);

        // Each point needs every flag named in its condition, e.g. point 03 is blocked if the
        // power is too high or PTT is not off.
        return new[]
        {
            Punkt("01", "CAT und Frequenz", lage.CatVerbunden && lage.FrequenzGelesenUndPlausibel, $"CAT verbunden, Frequenz {Bereinige(lage.FrequenzText, "unbekannt")} plausibel.", "CAT verbinden und Frequenz gegen Bandplan/Testprofil prüfen."),
            Punkt("02", "Betriebsart", lage.DatenBetriebsartAktiv, $"Betriebsart {Bereinige(lage.BetriebsartText, "unbekannt")} ist für Datenbetrieb aktiv.", "DATA-USB oder FM-DATA passend zum Profil setzen."),
            Punkt("03", "Leistung und PTT-Aus", lage.LeistungInGrenze && lage.PttAus, $"{lage.LeistungWatt} W in Grenze, PTT eindeutig aus.", "Leistung reduzieren und PTT-Aus vor jeder Aussendung sichern."),
            Punkt("04", "Not-Aus", lage.NotAusErreichbar, "Not-Aus ist sichtbar und erreichbar.", "Not-Aus erreichbar machen und Funktion vor dem Versuch besprechen."),
            Punkt("05", "Audio-RX/TX", lage.AudioRxAktiv && lage.AudioTxGewaehlt, $"Audio-RX/TX gewählt: {Bereinige(lage.AudioEingangName, "RX offen")} / {Bereinige(lage.AudioAusgangName, "TX offen")}. {FormatiereAudioHinweise(audioHinweise)}", "Audioeingang starten und Audioausgang bewusst wählen."),
            Punkt("06", "Profil und Modus", Fb2BetriebsprofilKatalog.IstModusErlaubt(lage.Betriebsprofil, lage.GeplanterModus), $"Profil {Fb2BetriebsprofilKatalog.Hole(lage.Betriebsprofil).AnzeigeName}, Modus {Fb2ModusKatalog.Hole(lage.GeplanterModus).AnzeigeName}.", "FB2-Profil und geplanten Sendemodus passend zur tatsächlichen Bandbreite wählen."),
            Punkt("07", "Kanal und Horchfenster", lage.KanalFrei && lage.FbHorchfensterAktiv, "Frequenz ist frei geprüft; Horchfenster achtet auf gültige FB2-, FB2L- oder Legacy-FB1-Rahmen.", "Kanal-frei-Prüfung und Horchfenster laufen lassen."),
            Punkt("08", "CAT-PTT-Freigabe", lage.EchteCatPttFreigegeben, "Echte CAT-PTT ist bewusst nur für den beaufsichtigten Versuch freigegeben.", "CAT-PTT erst direkt vor dem beaufsichtigten Versuch freigeben."),
            Punkt("09", "Sendemotor und Protokoll", lage.SendemotorBereit && lage.PraxisprotokollAktiv, "Sendemotor ist frei; Praxisprotokoll ist aktiv.", "Parallele Sendungen vermeiden und Protokoll vor TX öffnen.")
        };
    }
}
