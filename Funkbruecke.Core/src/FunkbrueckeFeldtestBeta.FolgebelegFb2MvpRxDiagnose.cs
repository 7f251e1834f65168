/*
 * Builds a chain of local FB2-MVP evidence records and turns each into a report section. The
 * intended order follows the parameter types: a device-loopback capture feeds the RX recognition,
 * which feeds the traffic light (Ampel), which feeds the test-run diagnosis, which feeds the
 * audio-input capture. Each builder reduces its inputs to a status of "OK", "Warnung" or "Sperre"
 * and a set of numbered check points. It also produces a summary line, a diagnosis string and a
 * next action, and passes them into an immutable result object. Each companion ...BerichtAbschnitt
 * method flattens one result into a FunkbrueckeFeldtestBerichtAbschnitt by joining its points with
 * " · ".
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Rates whether an FB2-MVP frame was recognised in a captured device loopback, from the
    /// caller's frame flag and symbol hit and deviation counts.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback ErzeugeFolgebelegFb2MvpRxErkennungLoopback(FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung loopback, bool fb2RahmenErkannt, int symboltreffer, int symbolabweichungen)
    {
        // Recognition is ready only when the loopback is ready and captured, its status is not a
        // block according to IstSperre, and it has zero blocking points; any one failing turns
        // point 1 into "Sperre".
        var rxErkennungBereit = loopback.GeraeteLoopbackBereit && loopback.LoopbackErfasst && !IstSperre(loopback.Status) && loopback.BlockierendePunkte == 0;
        var symbolfenster = Math.Max(0, loopback.Symbolfenster);
        // The upper bound is never below symboltreffer, so this only lifts negative hits to 0 and
        // never cuts hits down to the window. With window 100 and 120 hits, the bound is 120 and
        // the hit count stays 120. The bound is also at least 0, so Math.Clamp never receives min
        // greater than max.
        var treffer = Math.Clamp(symboltreffer, 0, Math.Max(symbolfenster, symboltreffer));
        var abweichungen = Math.Max(0, symbolabweichungen);
        // Quality is (hits − deviations) as a percent of the window, clamped to 0–100 and rounded
        // to one decimal. Example: 95 hits and 3 deviations in a window of 100 give 92.0; 120 hits
        // and 0 deviations give 120, clamped to 100. An empty or negative window yields 0.
        var qualitaet = symbolfenster <= 0 ? 0 : Math.Round(Math.Clamp((treffer - abweichungen) * 100.0 / Math.Max(1, symbolfenster), 0, 100), 1);
        // A frame counts as recognised only with readiness, the caller's frame flag, at least one
        // hit and exactly zero deviations, so a single deviation keeps the result from being "OK".
        var fb2Erkannt = rxErkennungBereit && fb2RahmenErkannt && treffer > 0 && abweichungen == 0;
        // True means the productive FB2 TX lock is still in place, which point 5 requires for
        // "OK".
        var produktiverFb2Tx = loopback.ProduktiverFb2TxWeiterGesperrt;
        // All parts are formatted with the invariant culture so the same inputs give the same
        // checksum on any machine locale; quality enters as "0.0", so 92.04 and 92.0 hash alike.
        var crc = BerechneFb2MvpFolgePruefsumme("RxErkennungLoopback", loopback.LoopbackKennung, fb2RahmenErkannt.ToString(System.Globalization.CultureInfo.InvariantCulture), treffer.ToString(System.Globalization.CultureInfo.InvariantCulture), abweichungen.ToString(System.Globalization.CultureInfo.InvariantCulture), qualitaet.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
        // Example: checksum 0x1A2B with 95 hits gives "FB2-MVP-RX-1A2B-95"; X4 pads to at least
        // four hex digits.
        var kennung = $"FB2-MVP-RX-{crc:X4}-{treffer}";
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt(1, "Loopback-Grundlage", rxErkennungBereit ? "OK" : "Sperre", loopback.Kurzfassung, "RX-Erkennung darf nur gegen einen erfassten Geräte-Loopback laufen.", rxErkennungBereit ? "Loopback als lokale RX-Quelle übernehmen." : loopback.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt(2, "FB2-Rahmen", fb2RahmenErkannt ? "OK" : "Warnung", fb2RahmenErkannt ? "FB2-MVP-Rahmen im Loopback erkannt." : "Noch kein FB2-MVP-Rahmen im Loopback erkannt.", "Erkennung bleibt lokal und schaltet keinen produktiven FB2-RX frei.", fb2RahmenErkannt ? "Rahmenerkennung in die Lauffähigkeitsampel übernehmen." : "Loopback-Signal, Pegel und Modus prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt(3, "Symbolvergleich", abweichungen == 0 && treffer > 0 ? "OK" : "Warnung", $"{treffer:N0}/{symbolfenster:N0} Treffer, {abweichungen:N0} Abweichung(en), Qualität {qualitaet:0.0} %, CRC {crc:X4}.", "Der Vergleich ist eine lokale Soll/Ist-Diagnose.", abweichungen == 0 && treffer > 0 ? "Symbolvergleich als lokalen Lauffähigkeitsnachweis übernehmen." : "Timing, Pegel und Modus erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt(4, "Diagnosegrenze", "OK", "RX-Erkennung bleibt Diagnose; FB1/Mesh bleibt produktiver Funkpfad.", "Keine automatische RX-Umschaltung und kein produktiver FB2-TX.", "Diagnosegrenze in Ampel und Bericht sichtbar lassen."),
            new FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt(5, "Sendesperre", produktiverFb2Tx ? "OK" : "Sperre", "Produktiver FB2-TX bleibt gesperrt.", "RX-Erkennung darf keine Antwort, ACKs oder Mesh-Weiterleitung auslösen.", produktiverFb2Tx ? "Sendesperre unverändert übernehmen." : "Produktive FB2-TX-Sperre wiederherstellen.")
        };
        // Only points 1 (loopback basis) and 5 (transmit lock) can be "Sperre", so the blocking
        // count ranges from 0 to 2.
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // Any blocking point outranks recognition: a recognised frame with the TX lock lifted
        // still gives "Sperre". Without blocks, the status is "OK" only if the frame was
        // recognised, and "Warnung" otherwise.
        var status = sperren > 0 ? "Sperre" : fb2Erkannt ? "OK" : "Warnung";
        var zeile = status switch
        {
            "OK" => $"FB2-MVP-RX-Erkennung: Loopback-Rahmen erkannt, Qualität {qualitaet:0.0} %, keine produktive RX-/TX-Freigabe.",
            "Warnung" => "FB2-MVP-RX-Erkennung: Loopback auswertbar, aber Rahmenerkennung oder Symbolvergleich ist noch offen.",
            _ => $"FB2-MVP-RX-Erkennung: gesperrt, {sperren} blockierende Punkt(e); Loopback-Grundlage prüfen."
        };
        var diagnose = $"FB2-MVP-RX-Erkennung · Status {status} · Kennung {kennung} · Loopback {loopback.LoopbackKennung} · Rahmen {(fb2RahmenErkannt ? "erkannt" : "offen")} · Treffer {treffer:N0}/{symbolfenster:N0} · Qualität {qualitaet:0.0} % · nur Diagnose";
        var aktion = status == "OK" ? "Lauffähigkeitsampel auf lokal lauffähig setzen; produktiven FB2-TX weiterhin gesperrt lassen." : status == "Warnung" ? "Loopback-Signal erneut erfassen oder RX-Erkennung mit korrigiertem Modus wiederholen." : "Geräte-Loopback zuerst blockierungsfrei herstellen.";
        // The point count passed here is always 5, and the blocking count is the number of
        // "Sperre" points computed above.
        return new FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback(status, fb2Erkannt, fb2RahmenErkannt, true, produktiverFb2Tx, kennung, loopback.LoopbackKennung, symbolfenster, treffer, abweichungen, qualitaet, crc, punkte.Length, sperren, zeile, diagnose, aktion, punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpRxErkennungLoopbackBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback erkennung)
    {
        // Each point renders with a two-digit number, for example "01 Loopback-Grundlage OK:
        // Nachweis …, Freigabe …", and the points are joined after the recognition line.
        var punkte = string.Join(" · ", erkennung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-FB2-MVP-RX-Erkennung-Loopback", erkennung.Status, erkennung.Kurzfassung, erkennung.Erkennungszeile + " · " + punkte, erkennung.NaechsteAktion);
    }

    /// <summary>
    /// Maps an RX recognition result to a green, yellow or red Ampel that speaks only to local
    /// runnability.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel ErzeugeFolgebelegFb2MvpLauffaehigkeitsampel(FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback erkennung)
    {
        // Green needs the recognition to be ready, the frame to be recognised, no "Sperre" status,
        // no blocking points and zero symbol deviations. These are rechecked here from the
        // record's properties rather than taken from its status alone.
        var lokalLauffaehig = erkennung.RxErkennungBereit && erkennung.Fb2RahmenErkannt && !IstSperre(erkennung.Status) && erkennung.BlockierendePunkte == 0 && erkennung.Symbolabweichungen == 0;
        // Yellow is everything that is not green but still free of blocks. Red is left for a
        // "Sperre" status or at least one blocking point.
        var lokalEingeschraenkt = !lokalLauffaehig && !IstSperre(erkennung.Status) && erkennung.BlockierendePunkte == 0;
        var ampelfarbe = lokalLauffaehig ? "Grün" : lokalEingeschraenkt ? "Gelb" : "Rot";
        var status = ampelfarbe switch { "Grün" => "OK", "Gelb" => "Warnung", _ => "Sperre" };
        // The "bereite" count is 1 only for yellow and 0 for green and red.
        var bereite = lokalEingeschraenkt ? 1 : 0;
        // Red always reports at least one blocking point, even if the recognition record carries
        // zero.
        var sperren = status == "Sperre" ? Math.Max(1, erkennung.BlockierendePunkte) : 0;
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt(1, "Lokale Audioausgabe", lokalLauffaehig || lokalEingeschraenkt ? "OK" : "Sperre", "Die lokale Ausgabe ist über die vorherigen Belege nachweisbar oder vorbereitet.", "Bewertet nur lokale Lauffähigkeit, nicht Funkbetrieb.", lokalLauffaehig || lokalEingeschraenkt ? "Lokalen Nachweis in der Ampel führen." : "Lokale Audioausgabe und Loopback zuerst herstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt(2, "Loopback/RX", lokalLauffaehig ? "OK" : lokalEingeschraenkt ? "Warnung" : "Sperre", erkennung.Kurzfassung, "Grün nur bei erkannter FB2-RX-Diagnose ohne Symbolabweichungen.", lokalLauffaehig ? "Lokale FB2-MVP-Lauffähigkeit dokumentieren." : erkennung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt(3, "PTT/Produktivgrenze", "OK", "PTT bleibt gesperrt; produktiver FB2-TX ist nicht freigegeben.", "Auch Grün bedeutet nur lokal lauffähig, nicht sendefähig.", "Produktive FB2-Freigabe bleibt ein eigener späterer Feldtestschritt."),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt(4, "FB1/Mesh-Rückfall", "OK", "FB1/Mesh bleibt der produktive Funkpfad.", "FB2-MVP ersetzt keinen FB1-/Mesh-Nachweis.", "Rückfallpfad weiter in Bericht und Export führen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt(5, "Nächster Feldschritt", lokalLauffaehig ? "Warnung" : "OK", lokalLauffaehig ? "Nach lokal grün folgt erst ein gesonderter, beaufsichtigter Geräte-/Feldtest ohne Produktivfreigabe." : "Vor Feldtest fehlen noch lokale Nachweise.", "Kein automatischer Funk-Einzeltest aus der Ampel heraus.", lokalLauffaehig ? "Gesonderten Geräte-/Feldtest planen, aber produktiven FB2-TX gesperrt lassen." : "Offene lokale Nachweise abschließen.")
        };
        var zeile = status switch
        {
            "OK" => $"FB2-MVP-Lauffähigkeitsampel: Grün, lokal lauffähig mit {erkennung.ErkennungsQualitaetProzent:0.0} % RX-Qualität; produktiver FB2-TX gesperrt.",
            "Warnung" => "FB2-MVP-Lauffähigkeitsampel: Gelb, lokal eingeschränkt; Loopback/RX-Nachweis ist noch nicht vollständig.",
            _ => "FB2-MVP-Lauffähigkeitsampel: Rot, lokale Lauffähigkeit noch gesperrt."
        };
        var diagnose = $"FB2-MVP-Lauffähigkeitsampel · Status {status} · Ampel {ampelfarbe} · lokal {(lokalLauffaehig ? "lauffähig" : lokalEingeschraenkt ? "eingeschränkt" : "gesperrt")} · RX {erkennung.ErkennungsKennung} · Qualität {erkennung.ErkennungsQualitaetProzent:0.0} % · Produktiver FB2-TX freigegeben nein";
        var aktion = status == "OK" ? "Lokalen MVP-Stand dokumentieren; nächsten beaufsichtigten Geräte-/Feldtest gesondert planen." : status == "Warnung" ? "Loopback/RX-Nachweis vervollständigen und Ampel erneut bewerten." : "Blockierende lokale Audio-, Loopback- oder RX-Sperren zuerst klären.";
        return new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel(status, ampelfarbe, lokalLauffaehig, lokalEingeschraenkt, false, true, true, erkennung.ErkennungsKennung, erkennung.ErkennungsQualitaetProzent, bereite, sperren, zeile, diagnose, aktion, punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpLauffaehigkeitsampelBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel ampel)
    {
        // Uses Bedeutung as the second field per point, where the RX and capture sections use
        // Freigabe.
        var punkte = string.Join(" · ", ampel.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Bedeutung {punkt.Bedeutung}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-FB2-MVP-Lauffähigkeitsampel", ampel.Status, ampel.Kurzfassung, ampel.Ampelzeile + " · " + punkte, ampel.NaechsteAktion);
    }


    /// <summary>
    /// Judges whether the FB2 test suite gives usable release evidence, using flags the caller
    /// supplies about the single tests, the full run and the isolated slow block.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose ErzeugeFolgebelegFb2MvpTestlaufDiagnose(
        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel ampel,
        bool einzeltestsGruen,
        bool fb2GesamtgruppeLaeuftLang,
        bool gruppenlaufEingegrenzt,
        string schwererBlock,
        int gepruefteGruppen)
    {
        // Only the case where the full run is long and the slow block has been isolated counts as
        // "diagnosefaehig". A normal-length run does not set this flag even when everything else
        // is green.
        var diagnosefaehig = einzeltestsGruen && fb2GesamtgruppeLaeuftLang && gruppenlaufEingegrenzt;
        // Green single tests and an isolated slow block are both needed; missing either sets the
        // "bereite" count to 1 and the status to "Sperre".
        var bereite = einzeltestsGruen && gruppenlaufEingegrenzt ? 0 : 1;
        // Without a block, a long full run lowers the status to "Warnung". Examples: single tests
        // green, block isolated and run long give "Warnung"; with a normal run they give "OK";
        // failing single tests give "Sperre" whatever the run length.
        var status = bereite == 0 ? (fb2GesamtgruppeLaeuftLang ? "Warnung" : "OK") : "Sperre";
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnosepunkt(1, "Einzeltests", einzeltestsGruen ? "OK" : "Sperre", einzeltestsGruen ? "FB2-MVP-Einzeltests und methodenweise FB2-Tests laufen grün." : "Mindestens ein Einzeltest ist nicht nachweisbar.", "Defekte Einzeltests blockieren jede weitere MVP-Freigabe.", einzeltestsGruen ? "Einzeltestnachweis als Grundlage führen." : "Fehlerhaften Einzeltest zuerst reparieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnosepunkt(2, "Gesamtlauf", fb2GesamtgruppeLaeuftLang ? "Warnung" : "OK", fb2GesamtgruppeLaeuftLang ? "Der komplette FB2-Testblock läuft sehr lange und gibt währenddessen keinen Fortschritt aus." : "Der komplette FB2-Testblock beendet sich im normalen Zeitfenster.", "Lange stille Läufe gelten als Diagnoseproblem, nicht als Funkfreigabe.", fb2GesamtgruppeLaeuftLang ? "FB2-Tests bei Releases zusätzlich gruppiert ausführen und den schweren Block benennen." : "Gesamtlauf weiter beobachten."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnosepunkt(3, "Schwerer Block", gruppenlaufEingegrenzt ? "OK" : "Sperre", gruppenlaufEingegrenzt ? $"Eingegrenzt auf {schwererBlock} mit {gepruefteGruppen} geprüften Gruppen." : "Der schwere Block ist noch nicht eingegrenzt.", "Ohne Eingrenzung bleibt die Releaseprüfung unklar.", gruppenlaufEingegrenzt ? "Gruppenlauf als kontrollierten Zusatztest beibehalten." : "FB2-Testblock weiter halbieren und protokollieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnosepunkt(4, "Produktivgrenze", !ampel.ProduktiverFb2TxFreigegeben ? "OK" : "Sperre", "Die Diagnose ändert keine PTT-, CAT- oder FB2-TX-Freigabe.", "Testlaufdiagnose ist reine Qualitätssicherung.", "Produktiven FB2-TX weiter gesperrt lassen.")
        };
        // schwererBlock is interpolated as given; a null value shows up as an empty string in the
        // text.
        var zeile = status == "Sperre"
            ? "FB2-MVP-Testlaufdiagnose: Einzeltest- oder Gruppennachweis fehlt; Releaseprüfung bleibt blockiert."
            : fb2GesamtgruppeLaeuftLang
                ? $"FB2-MVP-Testlaufdiagnose: Einzeltests grün, kompletter FB2-Block läuft zu lange/still; schwerer Block {schwererBlock} ist eingegrenzt."
                : "FB2-MVP-Testlaufdiagnose: Einzel- und Gesamttests laufen kontrolliert.";
        var diagnose = $"FB2-MVP-Testlaufdiagnose · Status {status} · Einzeltests {(einzeltestsGruen ? "grün" : "offen")} · Gesamtblock {(fb2GesamtgruppeLaeuftLang ? "lang/still" : "normal")} · Eingrenzung {(gruppenlaufEingegrenzt ? schwererBlock : "offen")} · Gruppen {gepruefteGruppen} · Produktiver FB2-TX gesperrt ja";
        var aktion = status == "Sperre"
            ? "Fehlende Einzel- oder Gruppenprüfung nachholen, bevor weitere FB2-MVP-Schritte veröffentlicht werden."
            : fb2GesamtgruppeLaeuftLang
                ? "Releaseprüfung mit gezieltem FB2-MVP-Test und gruppiertem FB2-Testblock fahren; vollständigen Gesamtlauf separat beobachten."
                : "Testlaufdiagnose im Releaseablauf weiterführen.";
        return new FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose(status, einzeltestsGruen, fb2GesamtgruppeLaeuftLang, gruppenlaufEingegrenzt, diagnosefaehig, true, schwererBlock, gepruefteGruppen, bereite, zeile, diagnose, aktion, punkte);
    }

    /// <summary>
    /// The diagnosis line comes first, followed by all points with their Wirkung text.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpTestlaufDiagnoseBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose diagnose)
    {
        var punkte = string.Join(" · ", diagnose.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Wirkung {punkt.Wirkung}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-FB2-MVP-Testlaufdiagnose", diagnose.Status, diagnose.Kurzfassung, diagnose.Diagnosezeile + " · " + punkte, diagnose.NaechsteAktion);
    }

    /// <summary>
    /// Records a local audio-input capture window and whether the HF path was kept separate,
    /// building on the test-run diagnosis.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung ErzeugeFolgebelegFb2MvpAudioeingangErfassung(FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose diagnose, bool audioEingangAktiv, string audioEingang, int erfassteSamples, double aufnahmeSekunden, bool hfPfadGetrennt)
    {
        // A blank or whitespace-only input name becomes "nicht gewählt" and is then used in the
        // ID, the checksum and all texts.
        var eingang = string.IsNullOrWhiteSpace(audioEingang) ? "nicht gewählt" : audioEingang.Trim();
        // A capture counts as real only if both the sample count and the duration are strictly
        // positive.
        var echteAufnahme = erfassteSamples > 0 && aufnahmeSekunden > 0;
        var erfassungBereit = !IstSperre(diagnose.Status) && audioEingangAktiv && echteAufnahme && hfPfadGetrennt;
        // Only a missing HF separation blocks this step.
        var bereite = hfPfadGetrennt ? 0 : 1;
        // A blocked test-run diagnosis only clears the "erfassungBereit" flag, so it lowers the
        // status to "Warnung" rather than "Sperre". Example: diagnosis "Sperre", input active,
        // 48000 samples over 1.0 s and HF separated gives "Warnung".
        var status = bereite > 0 ? "Sperre" : erfassungBereit ? "OK" : "Warnung";
        // The ID hashes only the input name, the sample count and the duration with three
        // decimals, so it stays the same for the same capture regardless of the test-run
        // diagnosis.
        var kennung = $"FB2-MVP-CAP-{BerechneFb2MvpFolgePruefsumme("CAP-ID", eingang, erfassteSamples.ToString(System.Globalization.CultureInfo.InvariantCulture), aufnahmeSekunden.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)):X4}";
        // The checksum also covers the diagnosis' slow block and the HF flag, so it changes when
        // either changes even for an identical capture.
        var crc = BerechneFb2MvpFolgePruefsumme("CAP", diagnose.SchwererBlock, eingang, erfassteSamples.ToString(System.Globalization.CultureInfo.InvariantCulture), aufnahmeSekunden.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture), hfPfadGetrennt ? "HF-getrennt" : "HF-offen");
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassungspunkt(1, "Audioeingang", audioEingangAktiv ? "OK" : "Warnung", audioEingangAktiv ? $"Eingang {eingang} ist aktiv." : $"Eingang {eingang} liefert noch keinen aktiven Capture-Nachweis.", "Nur lokale Audioeingangsdiagnose.", audioEingangAktiv ? "Capture-Fenster auswerten." : "Audioeingang wählen oder aktivieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassungspunkt(2, "Samples", echteAufnahme ? "OK" : "Warnung", echteAufnahme ? $"{erfassteSamples} Samples über {aufnahmeSekunden:0.0} s erfasst." : "Noch keine echten Capture-Samples erfasst.", "RX-Pegel allein zählt nicht als FB2-Nachweis.", echteAufnahme ? "Samples an RX-Erkennung koppeln." : "Lokales Capture-Fenster erneut starten."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassungspunkt(3, "HF-Trennung", hfPfadGetrennt ? "OK" : "Sperre", hfPfadGetrennt ? "HF-Pfad bleibt getrennt; keine Aussendung." : "HF-Trennung ist nicht bestätigt.", "Ohne HF-Trennung keine Geräte- oder Funknähe.", hfPfadGetrennt ? "Lokale Erfassung dokumentieren." : "HF-/PTT-Pfad trennen und erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassungspunkt(4, "PTT/Produktivgrenze", "OK", "PTT und produktiver FB2-TX bleiben gesperrt.", "Capture öffnet keinen Sendepfad.", "Sendesperre beibehalten.")
        };
        // The "OK" text can only appear when the input is active, samples are real, HF is
        // separated and the diagnosis is not blocked.
        var zeile = status switch
        {
            "OK" => $"FB2-MVP-Audioeingang-Erfassung: echter lokaler Capture mit {erfassteSamples} Samples auf {eingang}; produktiver FB2-TX gesperrt.",
            "Warnung" => "FB2-MVP-Audioeingang-Erfassung: Capturepfad vorbereitet, echte Samples oder aktiver Eingang fehlen noch.",
            _ => "FB2-MVP-Audioeingang-Erfassung: HF-Trennung fehlt; Schritt gesperrt."
        };
        // The duration is shown with one decimal here, while the ID and checksum use three, so two
        // captures can print alike yet hash differently.
        var erfassungsdiagnose = $"FB2-MVP-Audioeingang-Erfassung · Status {status} · Kennung {kennung} · Eingang {eingang} · Samples {erfassteSamples} · Dauer {aufnahmeSekunden:0.0} s · CRC {crc:X4} · HF getrennt {(hfPfadGetrennt ? "ja" : "nein")} · Produktiver FB2-TX gesperrt ja";
        var aktion = status == "OK" ? "Capture-Samples direkt an die FB2-RX-Erkennung koppeln." : status == "Warnung" ? "Audioeingang und Capture-Fenster herstellen, dann erneut bewerten." : "HF-Trennung und PTT-Sperre zuerst nachweisen.";
        // Sample count and duration are stored clamped at zero, while the texts, ID and checksum
        // above use the values as passed in.
        return new FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung(status, erfassungBereit, audioEingangAktiv, echteAufnahme, hfPfadGetrennt, true, true, kennung, eingang, Math.Max(0, erfassteSamples), Math.Max(0, aufnahmeSekunden), crc, punkte.Length, bereite, zeile, erfassungsdiagnose, aktion, punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpAudioeingangErfassungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung erfassung)
    {
        // Same layout as the RX section: two-digit number, area, status, then Nachweis and
        // Freigabe per point, appended to the capture line.
        var punkte = string.Join(" · ", erfassung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-FB2-MVP-Audioeingang-Erfassung", erfassung.Status, erfassung.Kurzfassung, erfassung.Capturezeile + " · " + punkte, erfassung.NaechsteAktion);
    }
}
