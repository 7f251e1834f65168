/*
 * Builds a chain of staged readiness checks for a muted FB2 MVP test run. Each step turns its
 * inputs into a fixed list of numbered points, each with an OK, Warnung or Sperre status, and adds
 * a summary, a one-line headline and next-action text. The audio preparation derives a sample plan
 * from the output path, and the guided test run combines that preparation with artifact,
 * comparison and export evidence. The runnability plan reads the guided run, and the single-test
 * release combines the plan with the same audio preparation, so results must be built in that
 * order. Each result has a matching method that flattens it into a report section; nothing here
 * plays audio or keys PTT.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Checks whether a locked audio output path can carry a local test-audio sample plan and
    /// returns that plan with five evaluated points. Points 1, 2 and 4 depend on combined readiness
    /// checks, point 3 follows only the audio output lock flag, and point 5 is always OK.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung ErzeugeFolgebelegFb2MvpTestaudioVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad ausgabepfad)
    {
        // The mode's symbol rate sets the planned duration below, and its display name labels
        // every text this method produces.
        Fb2ModusDefinition modus = ErmittleFb2MvpModusDefinition(ausgabepfad.MvpModus);
        // Duration is 960 divided by the symbol rate, clamped to 3 to 8 seconds and rounded to one
        // decimal. A rate of zero or less is treated as 1 and yields 8.0. Example: 250 Bd gives
        // 3.84, so 3.8 s; 100 Bd gives 9.6, clamped to 8.0 s.
        double dauer = Math.Round(Math.Clamp(960.0 / Math.Max(1, modus.SymbolrateBaud), 3.0, 8.0), 1);
        // Sample count is duration times sample rate. Example: 3.8 s at 48000 Hz gives 182400
        // samples. A rate of zero or less gives zero or fewer samples, which fails the sample-plan
        // check.
        int samples = (int)Math.Round(dauer * ausgabepfad.AbtastrateHz);
        // The path is ready only if it is prepared, audio output and PTT are both locked, format,
        // level-limit and fallback evidence are present, its own status is not a lock and it
        // reports no blocking points. Any single failing condition blocks point 1 and, through
        // sampleplanBereit, point 2 as well.
        bool pfadBereit = ausgabepfad.AudioAusgabepfadVorbereitet &&
                          ausgabepfad.AudioAusgabeGesperrt &&
                          ausgabepfad.PttGesperrt &&
                          ausgabepfad.FormatUndPegelGrenzenBelegt &&
                          ausgabepfad.RueckfallpfadBelegt &&
                          !IstSperre(ausgabepfad.Status) &&
                          ausgabepfad.BlockierendePunkte == 0;
        // PTT separation needs PTT locked and productive FB2 transmit still locked. It does not
        // depend on pfadBereit, so point 4 can be OK while point 1 is blocked.
        bool pttTrennungBereit = ausgabepfad.PttGesperrt && ausgabepfad.ProduktiverFb2TxWeiterGesperrt;
        // The sample plan requires exactly 48000 Hz. A 44100 Hz path, for example, blocks point 2
        // even when the path itself is ready.
        bool sampleplanBereit = pfadBereit && samples > 0 && ausgabepfad.AbtastrateHz == 48000;

        // Points are numbered 1 to 5 in a fixed order that the report section reproduces. Each
        // carries area, status, evidence, rule and follow-up text. Only point 1 reuses the output
        // path's own next action when blocked.
        IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt> punkte =
        [
            new FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt(
                1,
                "Gesperrter Ausgabepfad",
                pfadBereit ? "OK" : "Sperre",
                ausgabepfad.Kurzfassung,
                "Testaudio darf erst geplant werden, wenn Zielausgang, Format, Pegelgrenzen, PTT-Trennung und Rückfallpfad bereit sind.",
                pfadBereit ? "Gesperrten Ausgabepfad als Grundlage übernehmen." : ausgabepfad.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt(
                2,
                "Sampleplan",
                sampleplanBereit ? "OK" : "Sperre",
                $"{modus.AnzeigeName}: {samples:N0} Samples, {dauer:0.0} s, {ausgabepfad.AbtastrateHz:N0} Hz, {ausgabepfad.ErwartetesAudioformat}.",
                "Der Sampleplan beschreibt nur lokale Testdaten; er startet keine Wiedergabe.",
                sampleplanBereit ? "Sampleplan für den späteren lokalen Einzeltest merken." : "Abtastrate und Sampleplan aus dem Ausgabepfad korrigieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt(
                3,
                "Wiedergabesperre",
                ausgabepfad.AudioAusgabeGesperrt ? "OK" : "Sperre",
                "FB2-Testaudio bleibt trotz vorbereitetem Sampleplan stumm; keine automatische Ausgabe auf das Audiogerät.",
                "Eine spätere Wiedergabe braucht einen eigenen bewussten Einzeltest.",
                "Keine Wiedergabe starten; erst Bedienfreigabe, Pegelprüfung und Not-Aus vorbereiten."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt(
                4,
                "PTT-Trennung",
                pttTrennungBereit ? "OK" : "Sperre",
                "PTT bleibt aus und produktiver FB2-TX ist weiter gesperrt.",
                "Testaudio-Vorbereitung darf keine CAT-PTT, keinen Sendemotor und keine Mesh-Weiterleitung auslösen.",
                pttTrennungBereit ? "PTT-Trennung in der Bedienführung sichtbar lassen." : "PTT-Sperre im Audio-Ausgabepfad wiederherstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt(
                5,
                "Bediengrenze",
                "OK",
                "Der nächste echte Handgriff ist nur ein lokaler Einzeltest mit sichtbarer Freigabe; FB1/Mesh bleibt produktiv.",
                "Kein Serienlauf, kein automatischer Wiederholversuch, keine Funk-Aussendung aus diesem Beleg.",
                "Als nächsten Schritt den Testlauf geführt anzeigen und mit Artefaktprüfung koppeln.")
        ];

        // Blocking points are those whose status IstSperre flags; the overall status is then
        // Sperre or OK, and this method never yields Warnung.
        int blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        string status = blockierendePunkte > 0 ? "Sperre" : "OK";
        // Readiness repeats the three underlying checks in addition to the point-derived status,
        // so it does not rest on the point list alone.
        bool testaudioVorbereitet = status == "OK" &&
                                    pfadBereit &&
                                    sampleplanBereit &&
                                    pttTrennungBereit;
        // The ready summary names mode and duration; the blocked summary names only the number of
        // blocking points.
        string kurzfassung = testaudioVorbereitet
            ? $"FB2-MVP-Testaudio-Vorbereitung: lokaler {modus.AnzeigeName}-Sampleplan für {dauer:0.0} s bereit; Wiedergabe und PTT bleiben gesperrt."
            : $"FB2-MVP-Testaudio-Vorbereitung: gesperrt, {blockierendePunkte} blockierende Punkt(e); Ausgabepfad oder Sperren nicht bereit.";
        // The headline states playback and PTT as locked as fixed text, independent of the flags
        // evaluated above. Peak and RMS limits are printed with two decimals, and the sample count
        // uses group separators.
        string testaudiozeile = $"FB2-MVP-Testaudio-Vorbereitung · Status {status} · Modus {modus.AnzeigeName} · Ausgang {ausgabepfad.AudioAusgang} · {samples:N0} Samples · {dauer:0.0} s · {ausgabepfad.ErwartetesAudioformat} · {ausgabepfad.AbtastrateHz:N0} Hz · Pegel max {ausgabepfad.SpitzenwertGrenze:0.00}/{ausgabepfad.EffektivwertGrenze:0.00} · Wiedergabe gesperrt · PTT gesperrt";
        string naechsteAktion = testaudioVorbereitet
            ? "Geführten MVP-Testlauf mit Artefaktprüfung, Soll/Ist-Bilanz und weiter gesperrter Wiedergabe anzeigen."
            : "Gesperrten Ausgabepfad, Format-/Pegelgrenzen und PTT-Trennung klären; danach Testaudio erneut vorbereiten.";

        // Arguments are positional, so their order must match the record's declaration. The third
        // and fifth flags are literal true and do not come from ausgabepfad, and the mode is
        // passed as its display name.
        return new FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung(
            status,
            testaudioVorbereitet,
            true,
            pttTrennungBereit,
            true,
            modus.AnzeigeName,
            ausgabepfad.AudioAusgang,
            ausgabepfad.ErwartetesAudioformat,
            ausgabepfad.AbtastrateHz,
            samples,
            dauer,
            ausgabepfad.SpitzenwertGrenze,
            ausgabepfad.EffektivwertGrenze,
            punkte.Count,
            blockierendePunkte,
            kurzfassung,
            testaudiozeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Turns a test-audio preparation into a report section whose detail is the headline followed
    /// by every point. An empty point list leaves only the headline and a trailing separator.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpTestaudioVorbereitungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung vorbereitung)
    {
        // Each point is rendered as a two-digit number, area, status, evidence and release text,
        // and points are joined with " · ".
        string zeilen = string.Join(" · ", vorbereitung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Testaudio-Vorbereitung",
            vorbereitung.Status,
            vorbereitung.Kurzfassung,
            $"{vorbereitung.Testaudiozeile} · {zeilen}",
            vorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Rates the guided test run from a test-audio preparation plus caller-supplied artifact
    /// evidence: whether an artifact exists, its comparison status string and deviation count, and
    /// whether export evidence exists. A missing artifact or export only warns, while a failed
    /// safety basis or a blocking comparison status blocks.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung ErzeugeFolgebelegFb2MvpTestlaufFuehrung(
        FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung testaudio,
        bool artefaktVorhanden,
        string artefaktBilanzStatus,
        int artefaktAbweichungen,
        bool exportNachweisVorhanden)
    {
        // The safety basis re-checks the preparation's ready flag, both locks, its status and its
        // blocking count. A preparation that is itself blocked therefore blocks point 1 here.
        bool sicherheitsgrundlageBereit = testaudio.TestaudioVorbereitet &&
                                          testaudio.WiedergabeWeiterGesperrt &&
                                          testaudio.PttGesperrt &&
                                          !IstSperre(testaudio.Status) &&
                                          testaudio.BlockierendePunkte == 0;
        // The comparison is clean only with an artifact present, zero deviations and the status
        // text "OK" in any letter case. The status string is not examined when no artifact is
        // present.
        bool bilanzOk = artefaktVorhanden &&
                        artefaktAbweichungen == 0 &&
                        artefaktBilanzStatus.Equals("OK", StringComparison.OrdinalIgnoreCase);
        // Precedence: a missing artifact warns first, then a status that IstSperre flags blocks,
        // then a clean comparison is OK, and anything else warns. Example: artifact present,
        // status "ok", 0 deviations gives OK; status "OK" with 2 deviations gives Warnung.
        string bilanzStatus = !artefaktVorhanden
            ? "Warnung"
            : IstSperre(artefaktBilanzStatus)
                ? "Sperre"
                : bilanzOk
                    ? "OK"
                    : "Warnung";
        // Missing export evidence only warns and never blocks on its own, but it still keeps
        // testlaufBedienbar false.
        string exportStatus = exportNachweisVorhanden ? "OK" : "Warnung";

        // Five handling steps in order: safety check, load artifact, compare target and actual,
        // check audio release, export result. Only points 1, 3 and 4 can block; points 2 and 5 at
        // worst warn.
        IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt> punkte =
        [
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt(
                1,
                "Sicherheitsprüfung",
                sicherheitsgrundlageBereit ? "OK" : "Sperre",
                "Gesperrter Ausgabepfad, stumme Testaudio-Vorbereitung, PTT-Trennung und FB1/Mesh-Rückfall müssen bereit sein.",
                testaudio.Kurzfassung,
                sicherheitsgrundlageBereit ? "Mit Artefakt laden fortfahren." : testaudio.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt(
                2,
                "Artefakt laden",
                artefaktVorhanden ? "OK" : "Warnung",
                "Ein gespeichertes JSON-/WAV-Artefakt aus dem MVP-Artefaktspeicher soll ausgewählt sein.",
                artefaktVorhanden ? "Artefakt ist vorhanden." : "Noch kein Artefakt ausgewählt oder gespeichert.",
                artefaktVorhanden ? "Auswahl prüfen und Soll/Ist-Abgleich anzeigen." : "FB2-MVP-Artefakt speichern oder die Artefaktliste aktualisieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt(
                3,
                "Soll/Ist vergleichen",
                bilanzStatus,
                "Die erweiterte v0.9.89-Bilanz soll ohne Abweichungen sein.",
                artefaktVorhanden ? $"Bilanzstatus {artefaktBilanzStatus}, Abweichungen {artefaktAbweichungen}." : "Keine Bilanz vorhanden.",
                bilanzOk ? "Soll/Ist-Bilanz als Diagnoseanker übernehmen." : "Artefakt erneut prüfen oder neu speichern; keine Wiedergabe starten."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt(
                4,
                "Audiofreigabe prüfen",
                testaudio.WiedergabeWeiterGesperrt && testaudio.PttGesperrt ? "OK" : "Sperre",
                "Auch im geführten Testlauf bleiben Wiedergabe, PTT, Sendemotor und produktiver FB2-TX gesperrt.",
                $"Wiedergabe {(testaudio.WiedergabeWeiterGesperrt ? "gesperrt" : "prüfen")}, PTT {(testaudio.PttGesperrt ? "gesperrt" : "prüfen")}.",
                "Keine lokale Ausgabe starten; Einzeltestfreigabe bleibt ein späterer eigener Schritt."),
            new FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt(
                5,
                "Ergebnis exportieren",
                exportStatus,
                "Testaudio-Vorbereitung, Artefaktprüfung und Soll/Ist-Bilanz sollen im Feldtest-Export auftauchen.",
                exportNachweisVorhanden ? "Exportquelle ist vorhanden." : "Exportquelle fehlt.",
                exportNachweisVorhanden ? "Exportpaket nach der Prüfung sichern." : "Feldtest-Exportübersicht erneut erzeugen.")
        ];

        int blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        int warnungPunkte = punkte.Count(punkt =>
            punkt.Status.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        // Three-level status: any blocking point gives Sperre. Otherwise any point whose status is
        // "Warnung" in any letter case gives Warnung; otherwise the status is OK.
        string status = blockierendePunkte > 0 ? "Sperre" : warnungPunkte > 0 ? "Warnung" : "OK";
        // Operable does not need a clean comparison. With safety ready, artifact and export
        // present and a comparison that only warns (for example 1 deviation), the status is
        // Warnung yet the run is operable; the comparison result travels separately as bilanzOk.
        bool testlaufBedienbar = sicherheitsgrundlageBereit && blockierendePunkte == 0 && artefaktVorhanden && exportNachweisVorhanden;
        string kurzfassung = status == "OK"
            ? "FB2-MVP-Testlauf-Führung: alle Handgriffe sind bereit; Test bleibt stumm und PTT-gesperrt."
            : blockierendePunkte > 0
                ? $"FB2-MVP-Testlauf-Führung: gesperrt, {blockierendePunkte} blockierende Punkt(e); Sicherheits- oder Bilanzlage prüfen."
                : $"FB2-MVP-Testlauf-Führung: warnend bereit mit {warnungPunkte} offenen Hinweis(en); Artefakt oder Export nachführen.";
        // The headline prints the raw comparison status and deviation count even when no artifact
        // exists. It states playback and PTT as locked as fixed text.
        string fuehrungszeile = $"FB2-MVP-Testlauf-Führung · Status {status} · Handgriffe {punkte.Count} · Artefakt {(artefaktVorhanden ? "vorhanden" : "fehlt")} · Soll/Ist {artefaktBilanzStatus} ({artefaktAbweichungen} Abweichung/en) · Wiedergabe gesperrt · PTT gesperrt";
        string naechsteAktion = status == "OK"
            ? "Geführten Testlauf als lokalen Diagnoseablauf verwenden; keine Audioausgabe starten."
            : blockierendePunkte > 0
                ? "Sicherheitsprüfung oder Soll/Ist-Bilanz klären; danach Testlauf-Führung erneut bewerten."
                : "Artefakt laden, Soll/Ist-Bilanz prüfen und Export sichern; Wiedergabe bleibt gesperrt.";

        // The lock flags are copied from the test-audio preparation, not recomputed. Argument
        // order must match the record's declaration.
        return new FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung(
            status,
            testlaufBedienbar,
            artefaktVorhanden,
            bilanzOk,
            testaudio.WiedergabeWeiterGesperrt,
            testaudio.PttGesperrt,
            exportNachweisVorhanden,
            punkte.Count,
            blockierendePunkte,
            kurzfassung,
            fuehrungszeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Builds the report section for the guided run in the same shape as the other sections,
    /// listing each step as number, handling step, status, expectation and evidence after the
    /// headline.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpTestlaufFuehrungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung fuehrung)
    {
        string zeilen = string.Join(" · ", fuehrung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Handgriff} {punkt.Status}: Erwartung {punkt.Erwartung}, Nachweis {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Testlauf-Führung",
            fuehrung.Status,
            fuehrung.Kurzfassung,
            $"{fuehrung.Fuehrungszeile} · {zeilen}",
            fuehrung.NaechsteAktion);
    }

    /// <summary>
    /// Derives the staged roadmap from the guided test run. Only stage 1 is evaluated; the four
    /// later stages carry a fixed Warnung status and fixed texts.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan ErzeugeFolgebelegFb2MvpLauffaehigkeitsplan(
        FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung fuehrung)
    {
        const string naechsteStufe = "lokale Audioausgabe ohne PTT vorbereiten";
        // Stage 1 needs an operable run, an artifact, a ready target/actual comparison, playback
        // and PTT both locked, a status that is not a lock and no blocking points.
        bool naechsteStufeVorbereitet = fuehrung.TestlaufBedienbar &&
                                        fuehrung.ArtefaktVorhanden &&
                                        fuehrung.SollIstBilanzBereit &&
                                        fuehrung.WiedergabeWeiterGesperrt &&
                                        fuehrung.PttGesperrt &&
                                        !IstSperre(fuehrung.Status) &&
                                        fuehrung.BlockierendePunkte == 0;

        IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe> stufen =
        [
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe(
                1,
                "Lokale Audioausgabe ohne PTT",
                naechsteStufeVorbereitet ? "OK" : "Sperre",
                "Aus dem geführten Testlauf darf als nächstes nur eine manuell bestätigte lokale Audioausgabe ohne PTT vorbereitet werden.",
                "Noch keine Wiedergabe; keine CAT-PTT; kein Sendemotor; Pegelgrenzen und Not-Aus bleiben Pflicht.",
                naechsteStufeVorbereitet ? "Als nächsten Entwicklungsschritt eine gesperrte Einzeltest-Freigabemaske für lokale Audioausgabe vorbereiten." : fuehrung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe(
                2,
                "Geräte-Loopback",
                "Warnung",
                "Nach einer lokalen Ausgabe muss ein echter Audio-Geräte-Loopback ohne HF und ohne PTT folgen.",
                "Nur mit getrenntem TRX-PTT-Pfad, kontrolliertem Pegel und dokumentierter Rückfallmöglichkeit.",
                "Loopback-Aufnahme, Pegel und RX-Erkennung als getrennten späteren Nachweis planen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe(
                3,
                "RX-Erkennung",
                "Warnung",
                "Erst nach stabilem Geräte-Loopback darf die echte FB2-RX-Erkennung gegen Samples geführt werden.",
                "RX-Umschaltung bleibt Diagnose; FB1/Mesh bleibt produktiver Funkpfad.",
                "RX-Erkennung mit Soll/Ist-Bilanz und ohne TX-Freigabe vorbereiten."),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe(
                4,
                "Funk-Einzeltest",
                "Warnung",
                "Ein echter Funk-Einzeltest kommt erst nach lokaler Ausgabe, Geräte-Loopback, RX-Erkennung und Vor-TX-FB1-Horchfenster.",
                "Freie Frequenz, gültiger FB1-Horchfensterbeleg, Not-Aus, niedrige Leistung und Testleitung bleiben Pflicht.",
                "Noch keine Funk-Aussendung vorbereiten; erst lokale Audioausgabe und Geräte-Loopback abschließen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe(
                5,
                "Produktiver FB2-TX",
                "Warnung",
                "Produktiver FB2-TX bleibt hinter allen Labor- und Feldnachweisen gesperrt.",
                "Keine automatische Mesh-Weiterleitung, keine Wiederholversuche und kein Ersatz für FB1/Mesh.",
                "Produktivfreigabe erst nach echten Feldtests und eigener Entscheidung bewerten.")
        ];

        int blockierendePunkte = stufen.Count(punkt => IstSperre(punkt.Status));
        int warnungPunkte = stufen.Count(punkt =>
            punkt.Status.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        // Because stages 2 to 5 are always Warnung, the status is never OK. It is Sperre when
        // stage 1 is blocked and Warnung otherwise.
        string status = blockierendePunkte > 0 ? "Sperre" : warnungPunkte > 0 ? "Warnung" : "OK";
        // A status other than Sperre, which here can only be Warnung, selects the "next stage
        // prepared" summary and next action.
        string kurzfassung = status == "Sperre"
            ? $"FB2-MVP-Lauffähigkeitsplan: gesperrt, {blockierendePunkte} blockierende Punkt(e); Testlauf-Führung noch nicht bereit."
            : "FB2-MVP-Lauffähigkeitsplan: nächste Stufe ist vorbereitet, aber Wiedergabe, PTT und produktiver FB2-TX bleiben gesperrt.";
        string planzeile = $"FB2-MVP-Lauffähigkeitsplan · Status {status} · Nächste Stufe {naechsteStufe} · Stufen {stufen.Count} · Wiedergabe gesperrt · PTT gesperrt · Produktiver FB2-TX gesperrt";
        string naechsteAktion = status == "Sperre"
            ? "Geführten Testlauf und Soll/Ist-Bilanz zuerst blockierungsfrei herstellen."
            : "Als nächsten Entwicklungsschritt eine gesperrte Einzeltest-Freigabemaske für lokale Audioausgabe ohne PTT vorbereiten.";

        // The three literal true flags are fixed and do not depend on the guided run. The
        // stage-name constant is passed so the result can name the next step.
        return new FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan(
            status,
            naechsteStufeVorbereitet,
            true,
            true,
            true,
            naechsteStufe,
            stufen.Count,
            blockierendePunkte,
            kurzfassung,
            planzeile,
            naechsteAktion,
            stufen);
    }

    /// <summary>
    /// Renders the plan's stages into a report section, each as two-digit number, stage, status,
    /// goal and safety limit after the plan headline.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpLauffaehigkeitsplanBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan plan)
    {
        string zeilen = string.Join(" · ", plan.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Stufe} {punkt.Status}: Ziel {punkt.Ziel}, Grenze {punkt.Sicherheitsgrenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Lauffähigkeitsplan",
            plan.Status,
            plan.Kurzfassung,
            $"{plan.Planzeile} · {zeilen}",
            plan.NaechsteAktion);
    }

    /// <summary>
    /// Builds the single-test release mask from the runnability plan and a test-audio preparation.
    /// It only describes a release and leaves output locked.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe ErzeugeFolgebelegFb2MvpEinzeltestFreigabe(
        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan plan,
        FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung testaudio)
    {
        // The basis needs the plan's next stage prepared, the audio preparation ready, neither
        // status flagged by IstSperre and both blocking counts at zero.
        bool grundlageBereit = plan.NaechsteStufeVorbereitet &&
                               testaudio.TestaudioVorbereitet &&
                               !IstSperre(plan.Status) &&
                               !IstSperre(testaudio.Status) &&
                               plan.BlockierendePunkte == 0 &&
                               testaudio.BlockierendePunkte == 0;
        // Both the plan and the preparation must report PTT locked.
        bool sperrenBereit = plan.PttWeiterGesperrt && testaudio.PttGesperrt;
        // Level limits must both be positive, and the peak limit must be at least the RMS limit.
        // Example: 0.80/0.30 passes, while 0.30/0.50 or an RMS limit of 0 blocks point 2.
        bool pegelgrenzenBereit = testaudio.SpitzenwertGrenze > 0d &&
                                  testaudio.EffektivwertGrenze > 0d &&
                                  testaudio.SpitzenwertGrenze >= testaudio.EffektivwertGrenze;
        // Productive FB2 transmit must be reported as locked by both the plan and the preparation.
        bool ausgabeWeiterGesperrt = plan.ProduktiverFb2TxWeiterGesperrt && testaudio.ProduktiverFb2TxWeiterGesperrt;

        // Points 1, 2, 3 and 5 follow the flags above. Point 4 is always OK because it only states
        // the confirmation and emergency-stop rule.
        IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt> punkte =
        [
            new FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt(
                1,
                "Grundlage",
                grundlageBereit ? "OK" : "Sperre",
                $"{plan.Kurzfassung} {testaudio.Kurzfassung}",
                "Die Maske darf nur aus blockierungsfreiem Lauffähigkeitsplan und stummer Testaudio-Vorbereitung entstehen.",
                grundlageBereit ? "Grundlage für die Einzeltest-Maske übernehmen." : "Lauffähigkeitsplan und Testaudio-Vorbereitung zuerst blockierungsfrei herstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt(
                2,
                "Audioausgang und Pegel",
                pegelgrenzenBereit ? "OK" : "Sperre",
                $"{testaudio.AudioAusgang}, {testaudio.Audioformat}, {testaudio.AbtastrateHz:N0} Hz, Pegel max {testaudio.SpitzenwertGrenze:0.00}/{testaudio.EffektivwertGrenze:0.00}.",
                "Der Bediener sieht Zielausgang und Pegelgrenzen vor jeder späteren Ausgabe.",
                pegelgrenzenBereit ? "Audioausgang und Pegelgrenzen in der Maske anzeigen." : "Audioformat, Abtastrate und Pegelgrenzen korrigieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt(
                3,
                "PTT-Sperren",
                sperrenBereit ? "OK" : "Sperre",
                "PTT, CAT-PTT und Sendemotor bleiben für diese Stufe gesperrt.",
                "Die Maske darf nur lokale Audioausgabe ohne PTT vorbereiten.",
                sperrenBereit ? "PTT-Sperren sichtbar und unverändert übernehmen." : "PTT- oder Sendemotor-Sperre wiederherstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt(
                4,
                "Not-Aus und Bestätigung",
                "OK",
                "Not-Aus bleibt Pflicht; lokale Ausgabe braucht später eine bewusste Bedienbestätigung.",
                "Ohne Bestätigung startet keine Wiedergabe.",
                "Bestätigung und Not-Aus-Hinweis in der Maske anzeigen."),
            new FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt(
                5,
                "Ausgabe bleibt gesperrt",
                ausgabeWeiterGesperrt ? "OK" : "Sperre",
                "v0.9.92 zeigt die Freigabemaske, startet aber noch keine lokale Ausgabe.",
                "Produktiver FB2-TX, Mesh-Weiterleitung und automatische Wiederholung bleiben gesperrt.",
                ausgabeWeiterGesperrt ? "Als nächsten Schritt die lokale Audio-Testausgabe vorbereiten." : "Ausgabesperre und produktive FB2-TX-Sperre wiederherstellen.")
        ];

        int blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // The release flag repeats all four checks alongside the blocking count.
        bool freigabeBereit = grundlageBereit &&
                              sperrenBereit &&
                              pegelgrenzenBereit &&
                              ausgabeWeiterGesperrt &&
                              blockierendePunkte == 0;
        // Status is Sperre with any blocking point and Warnung otherwise. This method never
        // reports OK, even when freigabeBereit is true.
        string status = blockierendePunkte > 0 ? "Sperre" : "Warnung";
        string kurzfassung = freigabeBereit
            ? "FB2-MVP-Einzeltest-Freigabemaske: bereit, aber lokale Audioausgabe bleibt noch gesperrt."
            : $"FB2-MVP-Einzeltest-Freigabemaske: gesperrt, {blockierendePunkte} blockierende Punkt(e); Grundlage prüfen.";
        // The headline takes mode, output, sample count and duration from the preparation, so they
        // match the sample plan computed there. It states PTT and output as locked as fixed text.
        string freigabezeile = $"FB2-MVP-Einzeltest-Freigabemaske · Status {status} · Modus {testaudio.MvpModus} · Ausgang {testaudio.AudioAusgang} · Samples {testaudio.SampleAnzahl:N0} · {testaudio.DauerSekunden:0.0} s · PTT gesperrt · Ausgabe noch gesperrt";
        string naechsteAktion = freigabeBereit
            ? "Lokale Audio-Testausgabe als nächsten gesperrten Auftrag vorbereiten; noch nicht wiedergeben."
            : "Blockierende Grundlage klären und Einzeltest-Freigabemaske erneut erzeugen.";

        // Several flags are literal true and the rest mirror the checks above. Output details are
        // copied from the preparation in positional order, which must match the record's
        // declaration.
        return new FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe(
            status,
            freigabeBereit,
            true,
            sperrenBereit,
            true,
            true,
            true,
            pegelgrenzenBereit,
            ausgabeWeiterGesperrt,
            testaudio.MvpModus,
            testaudio.AudioAusgang,
            testaudio.Audioformat,
            testaudio.AbtastrateHz,
            testaudio.SampleAnzahl,
            testaudio.DauerSekunden,
            punkte.Count,
            blockierendePunkte,
            kurzfassung,
            freigabezeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Renders the release mask into a report section in the same format as the test-audio section:
    /// number, area, status, evidence and release for each point after the headline.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpEinzeltestFreigabeBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe freigabe)
    {
        string zeilen = string.Join(" · ", freigabe.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Einzeltest-Freigabemaske",
            freigabe.Status,
            freigabe.Kurzfassung,
            $"{freigabe.Freigabezeile} · {zeilen}",
            freigabe.NaechsteAktion);
    }
}
