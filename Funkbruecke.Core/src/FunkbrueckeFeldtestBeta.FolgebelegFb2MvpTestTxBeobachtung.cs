/*
 * Builds evidence records for FB2 MVP two-station field tests and turns them into report sections.
 * The passive observation method compares a test order with its hard release and with runtime
 * flags for audio, receive, PTT and the send path. It then rates seven test points, derives one
 * overall status and a next action, and returns everything in a single record. The loopback method
 * derives a local test tone from the audio/PTT check and the mode definition, and rates five
 * points. Each report-section method flattens one of these records, or an ACK/NACK binding record,
 * into a headline, a summary and a " · "-joined detail line.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Combines pure boolean checks into seven numbered test points, then aggregates them. A
    /// blocking point outranks an assigned ACK/NACK, and an expired or running window only warns.
    /// Nothing here sends or schedules anything; the caller supplies every runtime flag, and jetzt
    /// is the reference time for all window calculations.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung ErzeugeFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag,
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe freigabe,
        bool testTxGesendet,
        DateTimeOffset? testTxGesendetAm,
        DateTimeOffset jetzt,
        bool audioEingangAktiv,
        bool dauerRxAktiv,
        bool ackNackEmpfangen,
        bool pttAktiv,
        bool sendepfadLaeuft,
        bool produktiverFb2TxWeiterGesperrt)
    {
        // Binds the release to exactly this order. Both must report the order as ready and carry
        // the same sequence number. The order ID may differ only in letter case, but the expected
        // TX frame must match exactly, character by character.
        var auftragsBezug = freigabe.TestauftragBereit
            && auftrag.TestauftragBereit
            && string.Equals(freigabe.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            && freigabe.Sequenznummer == auftrag.Sequenznummer
            && string.Equals(freigabe.ErwarteterTxRahmen, auftrag.ErwarteterTxRahmen, StringComparison.Ordinal);

        // The release counts only if it is hard, allows exactly one test TX and has no blocking
        // points left.
        var freigabeBereit = freigabe.HartFreigegeben
            && freigabe.DarfGenauEinenTestTxStarten
            && freigabe.BlockierendePunkte == 0;

        // Decodes the order's expected RX frame and checks it against the order with
        // IstAckNackRahmenDesAuftrags. The && short-circuits, so a failed decode never reaches the
        // match check, and ackNackFehler is only used later for the point 4 text.
        var txDekodiert = Fb2RahmenCodec.VersucheDekodieren(auftrag.ErwarteterRxRahmen, out var erwarteterAckNack, out var ackNackFehler)
            && erwarteterAckNack is not null
            && IstAckNackRahmenDesAuftrags(erwarteterAckNack, auftrag);

        // A send timestamp later than jetzt does not count as a started test TX, so the elapsed
        // time below can never be negative.
        var testTxVorhanden = testTxGesendet && testTxGesendetAm.HasValue && testTxGesendetAm.Value <= jetzt;
        // Clamps the order's window to 5–300 seconds before timing it: 2 becomes 5 s, 600 becomes
        // 300 s, and 30 stays 30 s.
        var beobachtungsdauer = TimeSpan.FromSeconds(Math.Clamp(auftrag.BeobachtungsfensterSekunden, 5, 300));
        // The null-forgiving access is covered by testTxVorhanden, which already requires
        // HasValue.
        var beobachtungsZeit = testTxVorhanden ? jetzt - testTxGesendetAm!.Value : TimeSpan.Zero;
        // Elapsed time exactly equal to the window still counts as active. Active and expired are
        // mutually exclusive, and both are false while no test TX is known.
        var beobachtungAktiv = testTxVorhanden && beobachtungsZeit <= beobachtungsdauer;
        var beobachtungAbgelaufen = testTxVorhanden && beobachtungsZeit > beobachtungsdauer;
        // Rounds the remaining time up to whole seconds. With a 30 s window and 12.4 s elapsed,
        // 17.6 s remain and 18 is reported; outside the active window it is 0.
        var verbleibendeSekunden = beobachtungAktiv
            ? Math.Max(0, (int)Math.Ceiling((beobachtungsdauer - beobachtungsZeit).TotalSeconds))
            : 0;
        var rxVorbereitet = audioEingangAktiv && dauerRxAktiv;
        var sicherheitBereit = !pttAktiv && !sendepfadLaeuft && produktiverFb2TxWeiterGesperrt;
        // Waiting means every precondition holds, the window is still running and no ACK/NACK has
        // arrived yet. As soon as one is received, warten turns false.
        var warten = auftragsBezug
            && freigabeBereit
            && testTxVorhanden
            && rxVorbereitet
            && txDekodiert
            && beobachtungAktiv
            && !ackNackEmpfangen
            && sicherheitBereit;
        // Readiness needs neither a ready release, nor receive preparation, nor a running window.
        // An ACK/NACK reported after the window expired still makes bereit true.
        var bereit = auftragsBezug
            && testTxVorhanden
            && txDekodiert
            && ackNackEmpfangen
            && sicherheitBereit;

        // Fallback text for the case where the decoder returned no error text, for example when
        // decoding worked but the frame did not match the order.
        var ackNackFehlerText = string.IsNullOrWhiteSpace(ackNackFehler) ? "unbekannter Dekodierfehler" : ackNackFehler!;
        // Elapsed seconds are rounded to the nearest whole number for display, so 12.4 s shows as
        // "12 s seit Test-TX".
        var beobachtungHinweis = testTxVorhanden
            ? $"{Math.Max(0, (int)Math.Round(beobachtungsZeit.TotalSeconds)):N0} s seit Test-TX"
            : "kein TX-Zeitpunkt";

        // Each point carries number, area, status, evidence, limit and next action. Only points 1,
        // 3, 4 and 7 can become "Sperre", while 5 and 6 at most warn. Point 1 blocks if either the
        // order binding or the release is not ready.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                1,
                "Auftragsbezug",
                auftragsBezug && freigabeBereit ? "OK" : "Sperre",
                auftragsBezug
                    ? $"Auftrag {auftrag.Auftragskennung}, Sequenz {auftrag.Sequenznummer}, harte Freigabe {(freigabeBereit ? "bereit" : "nicht mehr bereit")}."
                    : "Harte Freigabe und Testauftrag passen nicht zusammen.",
                "Passive Beobachtung darf nur an genau den freigegebenen Test-TX-Auftrag gekoppelt werden.",
                auftragsBezug && freigabeBereit ? "Test-TX-Startpunkt prüfen." : "Testauftrag und harte Freigabe neu erzeugen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                2,
                "Test-TX-Startpunkt",
                testTxVorhanden ? "OK" : "Offen",
                testTxVorhanden
                    ? $"Ein beaufsichtigter Test-TX wurde um {testTxGesendetAm!.Value:HH:mm:ss} UTC als Startpunkt gesetzt."
                    : "Noch kein gesendeter FB2-Test-TX als Beobachtungsstart vorhanden.",
                "Erst nach dem einzelnen Test-TX darf das ACK/NACK-Fenster laufen.",
                testTxVorhanden ? "RX-Beobachtung prüfen." : "Genau einen Test-TX starten und danach passiv beobachten."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                3,
                "Passiver RX",
                rxVorbereitet ? "OK" : "Sperre",
                $"Audioeingang {(audioEingangAktiv ? "aktiv" : "aus")}; Dauer-RX {(dauerRxAktiv ? "aktiv" : "aus")}.",
                "Nach dem Test-TX wird nur empfangen; kein RX-Pegel gilt als Nachweis, nur gültige FB2-Rahmen.",
                rxVorbereitet ? "Erwarteten ACK/NACK-Rahmen prüfen." : "Audioeingang und FB2-Dauer-RX starten."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                4,
                "ACK/NACK-Erwartung",
                txDekodiert ? "OK" : "Sperre",
                txDekodiert
                    ? $"Erwarteter FB2-Steuerrahmen {auftrag.Gegenstation} -> {auftrag.EigeneStation}, Sequenz {auftrag.Sequenznummer}, Modus {auftrag.Modus} ist aus dem Auftrag bekannt."
                    : "Erwarteter RX-Steuerrahmen ist ungültig: " + ackNackFehlerText + ".",
                "Die Beobachtung darf nur einen zum Auftrag passenden FB2-Steuerrahmen als ACK/NACK-Kandidat akzeptieren.",
                txDekodiert ? "Zeitfenster prüfen." : "Testauftrag neu erzeugen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                5,
                "Beobachtungsfenster",
                beobachtungAktiv ? "OK" : beobachtungAbgelaufen ? "Warnung" : "Offen",
                testTxVorhanden
                    ? $"{beobachtungHinweis}; Fenster {auftrag.BeobachtungsfensterSekunden:N0} s; Rest {verbleibendeSekunden:N0} s."
                    : $"Beobachtungsfenster {auftrag.BeobachtungsfensterSekunden:N0} s wartet auf Test-TX.",
                "Nach Fensterablauf wird nur gewarnt; FunkBrücke wiederholt nicht automatisch.",
                beobachtungAktiv ? "Auf passenden ACK/NACK-Steuerrahmen warten." : beobachtungAbgelaufen ? "Timeout bewerten oder frischen Test-TX bewusst neu starten." : "Test-TX senden, damit das Fenster startet."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                6,
                "ACK/NACK-RX",
                ackNackEmpfangen ? "OK" : beobachtungAbgelaufen ? "Warnung" : "Offen",
                ackNackEmpfangen
                    ? "Ein ACK/NACK-Steuerrahmen wurde dem Testpaket zugeordnet."
                    : "Noch kein passender ACK/NACK-Steuerrahmen zu diesem Test-TX zugeordnet.",
                "Nur ein gültiger FB2-Steuerrahmen mit passender Sequenz, Richtung, Modus und CRC zählt.",
                ackNackEmpfangen ? "ACK/NACK-RX als Nachweis übernehmen." : "ACK/NACK-RX prüfen, sobald ein Steuerrahmen empfangen wurde."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                7,
                "Sicherheit/Automatik",
                sicherheitBereit ? "OK" : "Sperre",
                $"PTT {(pttAktiv ? "aktiv" : "aus")}; Sendepfad {(sendepfadLaeuft ? "läuft" : "frei")}; produktiver FB2-TX {(produktiverFb2TxWeiterGesperrt ? "gesperrt" : "offen")}; automatische Antwort nein.",
                "Passive Beobachtung darf keine PTT, keine Warteschlange, keine Wiederholung und keine Mesh-Weiterleitung auslösen.",
                sicherheitBereit ? "Beobachtung passiv fortführen." : "PTT/Sendepfad beenden und produktiven FB2-TX gesperrt halten.")
        };

        // The blocking count decides the overall status and is returned alongside the number of
        // points.
        var blockierend = punkte.Count(punkt => IstSperre(punkt.Status));
        // Precedence: any blocking point gives "Sperre", then bereit gives "OK", then an expired
        // window or active waiting gives "Warnung", and otherwise the status is "Offen". Because
        // of this order, the returned bereit flag can be true while the status is "Sperre", for
        // example when an ACK/NACK arrived but the release is no longer ready.
        var beobachtungsStatus = blockierend > 0
            ? "Sperre"
            : bereit
                ? "OK"
                : beobachtungAbgelaufen
                    ? "Warnung"
                    : warten
                        ? "Warnung"
                        : "Offen";
        // "Warnung" has two texts because it comes either from an expired window or from active
        // waiting; beobachtungAbgelaufen tells them apart.
        var kurz = beobachtungsStatus switch
        {
            "OK" => "FB2-MVP-passive Test-TX-Beobachtung abgeschlossen: ACK/NACK-RX ist dem Testpaket zugeordnet; keine Automatik wurde ausgelöst.",
            "Sperre" => "FB2-MVP-passive Test-TX-Beobachtung gesperrt: Auftrag, RX oder Sicherheitslage passen nicht.",
            "Warnung" => beobachtungAbgelaufen
                ? "FB2-MVP-passive Test-TX-Beobachtung: Beobachtungsfenster abgelaufen, keine automatische Wiederholung."
                : "FB2-MVP-passive Test-TX-Beobachtung aktiv: Nach dem Test-TX wird nur auf den erwarteten ACK/NACK-Steuerrahmen gehört.",
            _ => "FB2-MVP-passive Test-TX-Beobachtung offen: Test-TX oder RX-Bereitschaft fehlen noch."
        };
        // Compact one-line summary for logs and reports. It shows the order's raw window value and
        // the rounded remaining seconds computed above.
        var beobachtungszeile =
            $"FB2-MVP-passive Test-TX-Beobachtung · Status {beobachtungsStatus} · Auftrag {auftrag.Auftragskennung} · Stationen {auftrag.Stationspaar} · "
            + $"Sequenz {auftrag.Sequenznummer} · RX-Fenster {auftrag.BeobachtungsfensterSekunden:N0} s · Rest {verbleibendeSekunden:N0} s · ACK/NACK {(ackNackEmpfangen ? "zugeordnet" : "offen")} · Automatik nein";
        // The next action comes from the first blocking point in numbered order. If none blocks, a
        // fixed text is used when bereit is true; otherwise the first point IstWarnung accepts
        // supplies it, with a generic fallback text as the last resort.
        var naechsteAktion = punkte.FirstOrDefault(punkt => IstSperre(punkt.Status))?.NaechsteAktion
            ?? (bereit
                ? "ACK/NACK-RX dokumentieren und Rundlauf bewerten."
                : punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status))?.NaechsteAktion ?? "Passive Beobachtung erneut prüfen.");

        // The send timestamp is only passed on when it was accepted as a valid start point, so a
        // future timestamp appears as null in the result.
        return new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
            beobachtungsStatus,
            warten,
            bereit,
            testTxVorhanden,
            rxVorbereitet,
            txDekodiert,
            ackNackEmpfangen,
            beobachtungAktiv,
            beobachtungAbgelaufen,
            true,
            produktiverFb2TxWeiterGesperrt,
            auftrag.EigeneStation,
            auftrag.Gegenstation,
            auftrag.Stationspaar,
            auftrag.FrequenzHz,
            auftrag.Betriebsprofil,
            auftrag.MvpModus,
            auftrag.Profil,
            auftrag.Modus,
            auftrag.Testkennung,
            auftrag.Auftragskennung,
            auftrag.Sequenznummer,
            auftrag.ErwarteterTxRahmen,
            auftrag.ErwarteterRxRahmen,
            auftrag.BeobachtungsfensterSekunden,
            testTxVorhanden ? testTxGesendetAm : null,
            verbleibendeSekunden,
            punkte.Length,
            blockierend,
            kurz,
            beobachtungszeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Joins all points with " · " and prints numbers with two digits, so point 3 appears as "03".
    /// The expected ACK/NACK frame goes in front of the point details.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung beobachtung)
    {
        var details = string.Join(" · ", beobachtung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Zwei-Stationen-passive-Test-TX-Beobachtung",
            beobachtung.Status,
            beobachtung.Kurzfassung,
            $"{beobachtung.Beobachtungszeile} · Erwarteter ACK/NACK {beobachtung.ErwarteterAckNackRahmen} · {details}",
            beobachtung.NaechsteAktion);
    }

    /// <summary>
    /// Same layout as the observation section, but built from a binding record and with the
    /// received ACK/NACK frame in place of the expected one.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpZweiStationenAckNackAuftragsbindungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung bindung)
    {
        var details = string.Join(" · ", bindung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Zwei-Stationen-ACK-NACK-Auftragsbindung",
            bindung.Status,
            bindung.Kurzfassung,
            $"{bindung.Bindungszeile} · Empfangener ACK/NACK {bindung.EmpfangenerAckNackRahmen} · {details}",
            bindung.NaechsteAktion);
    }

    /// <summary>
    /// Describes a local tone and loopback test that depends only on the audio/PTT check passed in.
    /// It returns an evidence record with five points and leaves PTT untouched.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback ErzeugeFolgebelegFb2MvpAudioLoopback(
        FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung pruefung)
    {
        var modusDefinition = ErmittleFb2MvpModusDefinition(pruefung.MvpModus);
        // Symbol duration is 960 divided by the mode's symbol rate, clamped to 3–8 s and rounded
        // to one decimal. At 160 Bd this gives 6.0 s, at 100 Bd 9.6 is clamped to 8.0 s, and at
        // 500 Bd 1.92 is raised to 3.0 s. Math.Max keeps a rate of 0 from dividing by zero, which
        // yields 8.0 s.
        var symboldauerSekunden = Math.Round(Math.Clamp(960d / Math.Max(1, modusDefinition.SymbolrateBaud), 3d, 8d), 1);
        // Samples at 48 kHz: 6.0 s gives 288,000 samples, and because of the clamp the count
        // always lies between 144,000 and 384,000.
        var sampleAnzahl = (int)Math.Round(symboldauerSekunden * 48_000d);
        // The basis is ready only if the check reports ready, its status is not a block and it has
        // no blocking points.
        var grundlageBereit = pruefung.AudioPttPruefungBereit
            && !IstSperre(pruefung.Status)
            && pruefung.BlockierendePunkte == 0;
        // Requires at least one point of the check with area "PTT-Sperre" that is not blocked. If
        // the check has no such point, the PTT separation fails and point 4 blocks.
        var pttBleibtGesperrt = pruefung.ProduktiverFb2TxWeiterGesperrt
            && pruefung.Punkte.Any(punkt => punkt.Bereich == "PTT-Sperre" && !IstSperre(punkt.Status));
        // Same point lookup for area "Einzeltestgrenze". A missing or blocked limit only
        // downgrades point 5 to "Warnung".
        var einzeltestgrenzeAngezeigt = pruefung.EinzeltestNurManuell
            && pruefung.Punkte.Any(punkt => punkt.Bereich == "Einzeltestgrenze" && !IstSperre(punkt.Status));

        // Points 1 to 3 all depend on the same basis flag, so they block or pass together, and
        // point 1 hands over the check's own next action when blocked.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt(
                1,
                "Audio-/PTT-Grundlage",
                grundlageBereit ? "OK" : "Sperre",
                pruefung.Kurzfassung,
                "Lokaler FB2-MVP-Audioton darf erst vorbereitet werden, wenn Audio-/PTT-Prüfung, PTT-Sperre und Einzeltestgrenze bereit sind.",
                grundlageBereit ? "Audio-/PTT-Prüfung als Laborgrundlage übernehmen." : pruefung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt(
                2,
                "Lokaler Audioton",
                grundlageBereit ? "OK" : "Sperre",
                $"{modusDefinition.AnzeigeName}: {modusDefinition.SymbolrateBaud} Bd, {modusDefinition.TonOderTraegerAnzahl} Ton/Träger, ca. {modusDefinition.GeschaetzteBandbreiteHz} Hz, {symboldauerSekunden:0.0} s bei {48_000:N0} Hz.",
                "Audioton bleibt im lokalen Laborpuffer und wird nicht automatisch auf den TRX-Audioausgang gelegt.",
                grundlageBereit ? "Lokalen MVP-Audioton als Puffer-/Loopbacktest vorbereiten." : "Audio-/PTT-Grundlage zuerst klären."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt(
                3,
                "Loopback",
                grundlageBereit ? "OK" : "Sperre",
                $"Loopbackziel: {sampleAnzahl:N0} Samples, Demapper-/RX-Rücklauf gegen denselben MVP-Modus prüfen.",
                "Loopback gilt nur als Laborbefund und ersetzt keinen Funknachweis.",
                grundlageBereit ? "Loopbackbefund in den nächsten FB2-MVP-Laborlauf übernehmen." : "Loopback erst nach bereitem Audioton planen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt(
                4,
                "PTT-Trennung",
                pttBleibtGesperrt ? "OK" : "Sperre",
                "CAT-PTT bleibt gesperrt; dieser Beleg erzeugt keine Aussendung.",
                "Kein automatischer PTT-Handgriff, kein Sendemotor, keine Mesh-Weiterleitung über FB2.",
                pttBleibtGesperrt ? "PTT-Trennung in Bericht und Export sichtbar mitführen." : "PTT-Sperre aus der Audio-/PTT-Prüfung wiederherstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt(
                5,
                "Bediengrenze",
                einzeltestgrenzeAngezeigt ? "OK" : "Warnung",
                "Ein späterer echter Test braucht bewussten Einzeltest, Not-Aus, freie Frequenz und Rückfall auf FB1/Mesh.",
                "Keine automatische oder wiederholte FB2-Aussendung aus dem Loopback heraus.",
                einzeltestgrenzeAngezeigt ? "Bediengrenze im nächsten Laborbeleg belassen." : "Einzeltestgrenze vor dem nächsten Laborlauf erneut bestätigen.")
        };

        var blockierend = punkte.Count(punkt => IstSperre(punkt.Status));
        // With no blocking points, only the single-test limit decides between "OK" and "Warnung".
        var status = blockierend > 0 ? "Sperre" : einzeltestgrenzeAngezeigt ? "OK" : "Warnung";
        // Readiness repeats the basis and PTT conditions as well as requiring "OK", so it is true
        // exactly when no point blocks and the single-test limit is shown.
        var bereit = status == "OK" && grundlageBereit && pttBleibtGesperrt;
        // The sample count is always positive because of the 3 s minimum, so this flag follows
        // bereit.
        var loopbackImPuffer = bereit && sampleAnzahl > 0;
        // Three summary texts in the same order of precedence as the status: ready, blocked, or
        // waiting for the single-test limit.
        var kurz = bereit
            ? $"FB2-MVP-Audioton/Loopback: lokaler {modusDefinition.AnzeigeName}-Puffer mit {symboldauerSekunden:0.0} s vorbereitet; PTT bleibt gesperrt."
            : blockierend > 0
                ? $"FB2-MVP-Audioton/Loopback: gesperrt, {blockierend} blockierende Punkt(e); Audio-/PTT-Grundlage nicht bereit."
                : "FB2-MVP-Audioton/Loopback: wartet auf bestätigte Einzeltestgrenze; PTT bleibt gesperrt.";
        // Report line with mode data, duration and sample count; it always states that PTT stays
        // locked.
        var zeile =
            $"FB2-MVP-Audioton/Loopback · Status {status} · Modus {modusDefinition.AnzeigeName} · {modusDefinition.SymbolrateBaud} Bd · "
            + $"{modusDefinition.TonOderTraegerAnzahl} Ton/Träger · {modusDefinition.GeschaetzteBandbreiteHz} Hz · {symboldauerSekunden:0.0} s · {sampleAnzahl:N0} Samples · PTT gesperrt";
        // The next action follows the same three cases as the summary text.
        var naechsteAktion = bereit
            ? "Als nächsten Schritt echten lokalen Samplepuffer mit RX-Rücklaufdiagnose sichern; keine Ausgabe auf TRX-Audio ohne eigene Freigabe."
            : blockierend > 0
                ? "Audio-/PTT-Prüfung, PTT-Sperre und Einzeltestgrenze klären; danach Audioton/Loopback erneut erzeugen."
                : "Einzeltestgrenze bestätigen und danach lokalen Audioton/Loopback erneut prüfen.";

        // The sample rate of 48,000 Hz is passed as a literal, matching the value used for the
        // sample count.
        return new FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback(
            status,
            bereit,
            loopbackImPuffer,
            true,
            modusDefinition.AnzeigeName,
            modusDefinition.SymbolrateBaud,
            modusDefinition.TonOderTraegerAnzahl,
            modusDefinition.GeschaetzteBandbreiteHz,
            48_000,
            symboldauerSekunden,
            punkte.Length,
            blockierend,
            kurz,
            zeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Formats points like the observation section, but labels the fourth field "Freigabe" instead
    /// of "Grenze" and uses the loopback record's lab line as the lead text.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpAudioLoopbackBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback loopback)
    {
        var details = string.Join(" · ", loopback.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Audioton/Loopback",
            loopback.Status,
            loopback.Kurzfassung,
            loopback.Laborzeile + " · " + details,
            loopback.NaechsteAktion);
    }
}
