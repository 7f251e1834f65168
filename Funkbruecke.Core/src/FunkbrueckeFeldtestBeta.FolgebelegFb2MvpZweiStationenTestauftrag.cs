/*
 * Builds two staged checklists for a supervised two-station radio test; neither stage sends
 * anything. The first stage combines a prior near-field decision, the station names, frequency,
 * profile, mode and manual confirmations into seven check points. It then derives a status, a
 * checksum-based test ID, a summary, a test line and a next action from those points. The second
 * stage takes that preparation plus a sequence number, observation window and abort rule, and
 * encodes the expected TX frame and reply RX frame. Each stage has a matching method that flattens
 * its result into a report section, and the order stage relies on the preparation's normalized
 * stations, ID, readiness flag and blocking count.
 */
using System;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Turns the raw inputs into boolean sub-results (station pair, channel window, RX readiness,
    /// frequency and mode), and checks each sub-result in a numbered point. The overall status
    /// comes from the total of blocking points. The separate full-confirmation flag only chooses
    /// between the two non-blocking summaries and next actions.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung
        ErzeugeFolgebelegFb2MvpZweiStationenTestvorbereitung(
            FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung entscheidung,
            string eigeneStation,
            string gegenstation,
            long frequenzHz,
            Fb2Betriebsprofil betriebsprofil,
            Fb2UebertragungsModus modus,
            bool frequenzFreiGeprueft,
            bool fb1HorchfensterAktiv,
            bool keinGueltigerFb1Rahmen,
            bool eigeneStationRxBereit,
            bool gegenstationRxBestaetigt,
            bool gegenstationBestaetigt,
            bool testleitungBestaetigt,
            bool abbruchregelBestaetigt)
    {
        // The profile and mode records supply short names for the checksum and display names and
        // bandwidths for point 3, and the catalog decides whether the mode is allowed in this
        // profile.
        var profil = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        var signalmodus = Fb2ModusKatalog.Hole(modus);
        var modusPasstZumProfil = Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus);
        // Blank input becomes readable placeholder text instead of failing, so summaries and the
        // checksum still get a value; otherwise the name is trimmed and upper-cased, e.g. " ab1 "
        // becomes "AB1".
        var normEigeneStation = string.IsNullOrWhiteSpace(eigeneStation)
            ? "eigene Station offen"
            : eigeneStation.Trim().ToUpperInvariant();
        var normGegenstation = string.IsNullOrWhiteSpace(gegenstation)
            ? "Gegenstation offen"
            : gegenstation.Trim().ToUpperInvariant();
        // Blankness is tested on the raw inputs, so placeholder texts never count as a valid pair;
        // " ab1" and "AB1 " both normalize to "AB1", compare equal and make point 2 a blocker.
        var stationenUnterschiedlich = !string.IsNullOrWhiteSpace(eigeneStation)
            && !string.IsNullOrWhiteSpace(gegenstation)
            && !string.Equals(normEigeneStation, normGegenstation, StringComparison.OrdinalIgnoreCase);
        // A named, distinct pair is not enough: without the manual counter-station confirmation
        // point 2 only warns, but the full confirmation below stays false.
        var stationspaarAkzeptiert = stationenUnterschiedlich && gegenstationBestaetigt;

        // All three channel checks must hold; any one missing blocks point 4.
        var preRxTxFensterFrei = frequenzFreiGeprueft
            && fb1HorchfensterAktiv
            && keinGueltigerFb1Rahmen;
        var testpartnerBereit = eigeneStationRxBereit && gegenstationRxBestaetigt;
        // Zero or negative frequency blocks point 3 even when the mode fits the profile.
        var frequenzUndModusPassen = frequenzHz > 0 && modusPasstZumProfil;
        // This is stricter than the status: every confirmation must be present, so a run can reach
        // "Warnung" with no blockers while this flag is still false.
        var testBestaetigungVollstaendig = entscheidung.BereitFuerBeaufsichtigtenFunknaeheTest
            && stationspaarAkzeptiert
            && frequenzUndModusPassen
            && preRxTxFensterFrei
            && testpartnerBereit
            && testleitungBestaetigt
            && abbruchregelBestaetigt;

        // The checksum covers the decision ID, normalized stations, frequency, both short names
        // and every flag. Each flag is rendered as its own word pair, so flipping any single input
        // changes the checksum input. Invariant culture keeps the frequency digits independent of
        // the machine locale.
        var pruefsumme = BerechneFb2MvpFolgePruefsumme(
            "ZWEI-STATIONEN",
            new[]
            {
                entscheidung.MatrixKennung,
                normEigeneStation,
                normGegenstation,
                frequenzHz.ToString(System.Globalization.CultureInfo.InvariantCulture),
                profil.Kurzname,
                signalmodus.Kurzname,
                frequenzFreiGeprueft ? "freq-frei" : "freq-sperre",
                fb1HorchfensterAktiv ? "fb1-horch" : "fb1-offen",
                keinGueltigerFb1Rahmen ? "kein-fb1" : "fb1-block",
                eigeneStationRxBereit ? "rx-eigen" : "rx-eigen-offen",
                gegenstationRxBestaetigt ? "rx-gegen" : "rx-gegen-offen",
                gegenstationBestaetigt ? "gegen-bestaetigt" : "gegen-offen",
                testleitungBestaetigt ? "leitung" : "leitung-offen",
                abbruchregelBestaetigt ? "abbruch" : "abbruch-offen"
            });
        // X4 pads to at least four upper-case hex digits, e.g. a checksum of 47 gives
        // "FB2-MVP-2ST-002F".
        var kennung = $"FB2-MVP-2ST-{pruefsumme:X4}";
        // Seven fixed points. Points 1, 3 and 4 are either OK or blocking, point 2 blocks or
        // warns, points 5 and 6 can only warn, and point 7 is always OK because it only records
        // that nothing is sent. Each point pairs a status with evidence, a limit and the next
        // action to show when it is the first problem.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                1,
                "Funknähe-Entscheidung",
                entscheidung.BereitFuerBeaufsichtigtenFunknaeheTest ? "OK" : "Sperre",
                entscheidung.Kurzfassung,
                "Nur eine vorbereitete Funknähe-Entscheidung darf in den Zwei-Stationen-Plan übernommen werden.",
                entscheidung.BereitFuerBeaufsichtigtenFunknaeheTest
                    ? "Stationspaar und Funkdaten prüfen."
                    : entscheidung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                2,
                "Stationspaar",
                !stationenUnterschiedlich ? "Sperre" : gegenstationBestaetigt ? "OK" : "Warnung",
                stationenUnterschiedlich
                    ? gegenstationBestaetigt
                        ? $"Stationspaar {normEigeneStation} zu {normGegenstation} ist benannt und manuell bestätigt."
                        : $"Stationspaar {normEigeneStation} zu {normGegenstation} ist benannt; manuelle Gegenstationsbestätigung fehlt noch."
                    : "Eigene Station und Gegenstation müssen verschieden und benannt sein.",
                "Der erste FB2-MVP-Funktest ist ein bewusst beaufsichtigter Zwei-Stationen-Test.",
                !stationenUnterschiedlich
                    ? "Gegenstation vor dem Test festlegen."
                    : gegenstationBestaetigt
                        ? "Frequenz, Profil und Modus prüfen."
                        : "Gegenstation bewusst bestätigen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                3,
                "Frequenz und Modus",
                frequenzUndModusPassen ? "OK" : "Sperre",
                frequenzUndModusPassen
                    ? $"{frequenzHz:N0} Hz, {profil.AnzeigeName}, {signalmodus.AnzeigeName}, ca. {signalmodus.GeschaetzteBandbreiteHz:N0} Hz Signalbreite."
                    : $"{frequenzHz:N0} Hz oder {signalmodus.AnzeigeName} passt nicht zur Profilgrenze {profil.MaximaleBandbreiteHz:N0} Hz.",
                "Der Test darf nur im geplanten FB2-Profil und innerhalb dessen Bandbreite vorbereitet werden.",
                frequenzUndModusPassen ? "Vor-TX-Kanalprüfung bewerten." : "Frequenzvorlage oder Modus an das Profil anpassen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                4,
                "Vor-TX-FB1-Horchfenster",
                preRxTxFensterFrei ? "OK" : "Sperre",
                preRxTxFensterFrei
                    ? "Frequenz frei geprüft, FB1-Horchfenster aktiv, kein gültiger FB1-Rahmen aktuell."
                    : "Vor dem Test fehlt eine freie Frequenz, ein aktives FB1-Horchfenster oder ein gültiger FB1-Rahmen blockiert.",
                "Der RX-Pegel ist nicht entscheidend; nur ein gültiger FB1-Rahmen blockiert.",
                preRxTxFensterFrei ? "RX-Bereitschaft beider Stationen prüfen." : "Kanalprüfung wiederholen und auf FB1-Rahmen hören."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                5,
                "RX-Bereitschaft",
                testpartnerBereit ? "OK" : "Warnung",
                testpartnerBereit
                    ? "Eigene Station und Gegenstation sind für den Empfang vorbereitet."
                    : $"Eigene Station {(eigeneStationRxBereit ? "RX bereit" : "RX offen")}; Gegenstation {(gegenstationRxBestaetigt ? "RX bestätigt" : "RX-Bestätigung offen")}.",
                "Wenn niemand sendet, muss mindestens die Gegenstation sicher im Dauer-RX stehen.",
                testpartnerBereit ? "Testleitung und Abbruchregel bestätigen." : "Beide Programme in RX-Bereitschaft bringen und Gegenstation bestätigen lassen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                6,
                "Testleitung und Abbruch",
                testleitungBestaetigt && abbruchregelBestaetigt ? "OK" : "Warnung",
                $"{(testleitungBestaetigt ? "Testleitung bestätigt" : "Testleitung offen")}; {(abbruchregelBestaetigt ? "Abbruchregel bestätigt" : "Abbruchregel offen")}.",
                "Kein echter Test ohne menschliche Aufsicht, Abbruchwort und Rückfall auf Empfang.",
                testleitungBestaetigt && abbruchregelBestaetigt
                    ? "Nur beaufsichtigten Einzelschritt vorbereiten."
                    : "Testleitung, Abbruchwort und Rückfall vorab festlegen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                7,
                "Sendefreigabe",
                "OK",
                "Keine automatische Sendefreigabe, kein produktiver FB2-TX, keine CAT-PTT durch diesen Nachweis.",
                "Dieser Schritt ist Vorbereitung, nicht Aussendung.",
                "Ersten echten Test später separat und beaufsichtigt auslösen.")
        };

        // The decision's own blocking count is carried forward and added to this stage's blocking
        // points, so a decision that is not ready can add both its own count and point 1 here.
        var blockierendePunkte = entscheidung.BlockierendePunkte
            + punkte.Count(punkt => IstSperre(punkt.Status));
        // The best possible status is "Warnung", never "OK", because a real test still needs a
        // separate supervised release.
        var status = blockierendePunkte > 0
            ? "Sperre"
            : "Warnung";
        // Any blocker wins; without blockers the summary distinguishes a fully confirmed plan from
        // one still missing confirmations.
        var kurzfassung = blockierendePunkte > 0
            ? "FB2-MVP-Zwei-Stationen-Test: Vorbereitung blockiert; Frequenz, FB1-Horchfenster, Modus oder Stationspaar müssen geprüft werden."
            : testBestaetigungVollstaendig
                ? "FB2-MVP-Zwei-Stationen-Test: vollständig vorbereitet, aber nur mit manueller beaufsichtigter Einzelfreigabe nutzbar."
                : "FB2-MVP-Zwei-Stationen-Test: Ablauf sichtbar, aber Gegenstationsbestätigung, RX-Bestätigung, Testleitung oder Abbruchregel fehlen noch.";
        // One-line status text for reports; it always states that there is no automatic transmit
        // release.
        var testzeile =
            $"FB2-MVP-Zwei-Stationen-Test · Status {status} · Kennung {kennung} · Stationen {normEigeneStation} -> {normGegenstation} · Gegenstation bestätigt {(gegenstationBestaetigt ? "ja" : "offen")} · Frequenz {frequenzHz:N0} Hz · Profil {profil.Kurzname} · Modus {signalmodus.Kurzname} · Vor-TX frei {(preRxTxFensterFrei ? "ja" : "nein")} · RX beide {(testpartnerBereit ? "ja" : "offen")} · Testleitung {(testleitungBestaetigt ? "ja" : "offen")} · automatische Sendefreigabe nein";
        // Point 1 is skipped on the first pass so that a concrete local problem such as an unnamed
        // counter station is shown before the forwarded decision action. For example, with a
        // decision that is not ready and identical stations, the action becomes "Gegenstation vor
        // dem Test festlegen.". Point 1 is used only when it is the sole blocker.
        var blockierenderPunkt = punkte
            .Where(punkt => punkt.Nummer != 1)
            .FirstOrDefault(punkt => IstSperre(punkt.Status))
            ?? punkte.FirstOrDefault(punkt => IstSperre(punkt.Status));
        // When the blocking count comes only from the decision and no local point blocks, the
        // decision's own next action is used.
        var naechsteAktion = status == "Sperre"
            ? blockierenderPunkt?.NaechsteAktion ?? entscheidung.NaechsteAktion
            : testBestaetigungVollstaendig
                ? "Beaufsichtigten Zwei-Stationen-Einzelschritt getrennt freigeben; weiterhin keine Automatik nutzen."
                : "Gegenstation, RX-Bereitschaft, Testleitung und Abbruchregel vor dem ersten echten Test schriftlich bestätigen.";

        // The result keeps the raw flags next to the derived ones and passes on the normalized
        // stations, the checksum ID, the seven-point count and the points themselves, which the
        // order stage reads later.
        return new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung(
            status,
            testBestaetigungVollstaendig,
            frequenzFreiGeprueft,
            fb1HorchfensterAktiv,
            keinGueltigerFb1Rahmen,
            eigeneStationRxBereit,
            gegenstationRxBestaetigt,
            gegenstationBestaetigt,
            testleitungBestaetigt,
            abbruchregelBestaetigt,
            false,
            true,
            normEigeneStation,
            normGegenstation,
            $"{normEigeneStation} -> {normGegenstation}",
            frequenzHz,
            betriebsprofil,
            modus,
            profil.AnzeigeName,
            signalmodus.AnzeigeName,
            kennung,
            punkte.Length,
            blockierendePunkte,
            kurzfassung,
            testzeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Each point is rendered with a two-digit number, e.g. "01 Funknähe-Entscheidung OK: ...",
    /// joined by " · " and appended to the test line, so the report carries both the summary line
    /// and every point's evidence and limit.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt
        ErzeugeFolgebelegFb2MvpZweiStationenTestvorbereitungBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung vorbereitung)
    {
        var detail = string.Join(
            " · ",
            vorbereitung.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Zwei-Stationen-Testbestätigung",
            vorbereitung.Status,
            vorbereitung.Kurzfassung,
            vorbereitung.Testzeile + " · " + detail,
            vorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Builds the single-step test order from a finished preparation. The order data are checked
    /// independently of the preparation, both expected frames are encoded, and the status turns
    /// non-blocking only when the preparation and all order data are valid.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag
        ErzeugeFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(
            FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung vorbereitung,
            ushort sequenznummer,
            int beobachtungsfensterSekunden,
            string abbruchregel)
    {
        // Only the mode's short name is needed here, for the expected reply payload.
        var signalmodus = Fb2ModusKatalog.Hole(vorbereitung.MvpModus);
        // Unlike station names, the abort rule is only trimmed, not upper-cased; blank input
        // becomes an empty string, which then fails the check below and still enters the checksum.
        var normAbbruchregel = string.IsNullOrWhiteSpace(abbruchregel)
            ? string.Empty
            : abbruchregel.Trim();
        // Zero is rejected; as a ushort the sequence cannot be negative and tops out at 65535.
        var sequenzgueltig = sequenznummer > 0;
        // Inclusive range, so 5 and 300 pass while 4 and 301 block point 2.
        var fensterGueltig = beobachtungsfensterSekunden is >= 5 and <= 300;
        var abbruchregelGueltig = !string.IsNullOrWhiteSpace(normAbbruchregel);
        // The preparation must be fully confirmed, carry no blocking status and report zero
        // blocking points; all three are required.
        var vorbereitungBereit = vorbereitung.TestvorbereitungBereit
            && !IstSperre(vorbereitung.Status)
            && vorbereitung.BlockierendePunkte == 0;

        // The order ID checksum covers the preparation's ID and data, the order parameters and two
        // fixed marker words, so repeating a test with a new sequence number or window yields a
        // new order ID.
        var kopfPruefsummeAuftrag = BerechneFb2MvpFolgePruefsumme(
            "ZWEI-STATIONEN-EINZELSCHRITT",
            new[]
            {
                vorbereitung.Testkennung,
                vorbereitung.EigeneStation,
                vorbereitung.Gegenstation,
                vorbereitung.FrequenzHz.ToString(System.Globalization.CultureInfo.InvariantCulture),
                vorbereitung.Profil,
                vorbereitung.Modus,
                sequenznummer.ToString(System.Globalization.CultureInfo.InvariantCulture),
                beobachtungsfensterSekunden.ToString(System.Globalization.CultureInfo.InvariantCulture),
                normAbbruchregel,
                "kein-sendebefehl",
                "keine-auto"
            });
        // Same X4 padding as the test ID, with its own prefix so order IDs and test IDs cannot be
        // confused.
        var auftragKennung = $"FB2-MVP-2ST-AUF-{kopfPruefsummeAuftrag:X4}";
        // The expected transmit payload is a pipe-separated UTF-8 text naming order, test,
        // sequence, both stations and the abort rule.
        var txNutzlast = System.Text.Encoding.UTF8.GetBytes(
            $"FB2-MVP-TEST|AUFTRAG={auftragKennung}|TEST={vorbereitung.Testkennung}|SEQ={sequenznummer}|VON={vorbereitung.EigeneStation}|AN={vorbereitung.Gegenstation}|ABBRUCH={normAbbruchregel}|AUTO=NEIN");
        // Packet frame from the own station to the counter station, carrying the payload above and
        // the order's sequence number.
        var erwarteterTxRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            vorbereitung.MvpModus,
            sequenznummer,
            vorbereitung.EigeneStation,
            vorbereitung.Gegenstation,
            txNutzlast);
        // The expected reply quotes the header and payload checksums of the encoded TX frame, so
        // it can only be built after that frame and is tied to exactly that transmission.
        var rxNutzlast = System.Text.Encoding.UTF8.GetBytes(
            $"FB2-MVP-ACK-ERWARTUNG|AUFTRAG={auftragKennung}|SEQ={sequenznummer}|ORIG={vorbereitung.EigeneStation}>{vorbereitung.Gegenstation}|MODUS={signalmodus.Kurzname}|KOPFCRC={erwarteterTxRahmen.Kopf.KopfPruefsumme:X4}|NUTZCRC={erwarteterTxRahmen.Kopf.NutzdatenPruefsumme:X4}|AUTO=NEIN");
        // Control frame with sender and receiver swapped, because the reply comes from the counter
        // station.
        var erwarteterRxRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Steuerung,
            vorbereitung.MvpModus,
            sequenznummer,
            vorbereitung.Gegenstation,
            vorbereitung.EigeneStation,
            rxNutzlast);
        // Release-ready needs the preparation as well as valid order data.
        var einzelschrittFreigabereif = vorbereitungBereit
            && sequenzgueltig
            && fensterGueltig
            && abbruchregelGueltig;
        // This flag ignores the preparation, so point 2 can be OK while point 1 still blocks.
        var testauftragVorbereitet = sequenzgueltig && fensterGueltig && abbruchregelGueltig;
        // Five points; only points 1 and 2 can block, and points 3 to 5 are always OK because they
        // only describe the expected frames and the fact that nothing is sent.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                1,
                "Testbestätigung",
                vorbereitungBereit ? "OK" : "Sperre",
                vorbereitungBereit
                    ? $"Bestätigte Vorbereitung {vorbereitung.Testkennung} für {vorbereitung.Stationspaar} liegt vor."
                    : "Die Zwei-Stationen-Testbestätigung ist noch nicht vollständig oder enthält Sperren.",
                "Ein Testauftrag darf nur aus einer vollständig bestätigten Vorbereitung entstehen.",
                vorbereitungBereit
                    ? "Auftragsdaten prüfen."
                    : vorbereitung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                2,
                "Auftragsdaten",
                testauftragVorbereitet ? "OK" : "Sperre",
                $"Sequenz {sequenznummer}, Beobachtungsfenster {beobachtungsfensterSekunden:N0} s, Abbruchregel {(abbruchregelGueltig ? normAbbruchregel : "offen")}.",
                "Sequenz muss größer 0 sein, Beobachtungsfenster 5 bis 300 s, Abbruchregel muss benannt sein.",
                testauftragVorbereitet
                    ? "Erwartete Rahmen prüfen."
                    : "Sequenz, Beobachtungsfenster oder Abbruchregel korrigieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                3,
                "Erwarteter TX-Rahmen",
                "OK",
                $"FB2-Paketrahmen {erwarteterTxRahmen.Kopf.Absender} -> {erwarteterTxRahmen.Kopf.Empfaenger}, Sequenz {erwarteterTxRahmen.Kopf.Sequenznummer}, {erwarteterTxRahmen.Kopf.NutzdatenBytes:N0} Byte Nutzdaten.",
                "Der Rahmen ist nur Erwartung und wird nicht gesendet.",
                "Gegenstations-RX-Erwartung prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                4,
                "Erwarteter RX-Rahmen",
                "OK",
                $"FB2-Steuerrahmen {erwarteterRxRahmen.Kopf.Absender} -> {erwarteterRxRahmen.Kopf.Empfaenger}, Sequenz {erwarteterRxRahmen.Kopf.Sequenznummer}, Bezug Kopf-CRC {erwarteterTxRahmen.Kopf.KopfPruefsumme:X4}.",
                "Die Gegenstation muss später passend auf diesen Auftrag antworten; automatische Antwort bleibt aus.",
                "Sicherheitsgrenzen prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                5,
                "Sendesicherheit",
                "OK",
                "Kein Sendebefehl, keine automatische Sendefreigabe, keine CAT-PTT, produktiver FB2-TX bleibt gesperrt.",
                "Dieser Schritt erzeugt nur den Testauftrag und die erwarteten Rahmen.",
                "Nächster Schritt ist eine getrennte harte Startfreigabe für genau einen Test-TX.")
        };

        // Because readiness requires the preparation's blocking count to be zero, a carried-over
        // nonzero count only appears together with a blocking point 1.
        var blockierendePunkte = vorbereitung.BlockierendePunkte
            + punkte.Count(punkt => IstSperre(punkt.Status));
        // The status follows the readiness flag rather than the blocking count, and like the first
        // stage it never reaches "OK".
        var status = einzelschrittFreigabereif
            ? "Warnung"
            : "Sperre";
        var kurzfassung = einzelschrittFreigabereif
            ? "FB2-MVP-Zwei-Stationen-Einzelschritt: Testauftrag ist vorbereitet; er enthält Erwartungsrahmen, sendet aber nicht."
            : "FB2-MVP-Zwei-Stationen-Einzelschritt: Testauftrag blockiert; Vorbereitung oder Auftragsdaten fehlen.";
        var auftragszeile =
            $"FB2-MVP-Zwei-Stationen-Testauftrag · Status {status} · Auftrag {auftragKennung} · Test {vorbereitung.Testkennung} · Stationen {vorbereitung.Stationspaar} · Sequenz {sequenznummer} · Frequenz {vorbereitung.FrequenzHz:N0} Hz · Profil {vorbereitung.Profil} · Modus {vorbereitung.Modus} · RX-Fenster {beobachtungsfensterSekunden:N0} s · Sendebefehl nein · CAT-PTT nein";
        // The first blocking point gives the next action; when the preparation is the problem,
        // point 1 forwards the preparation's own next action.
        var blockierenderPunkt = punkte.FirstOrDefault(punkt => IstSperre(punkt.Status));
        var naechsteAktion = einzelschrittFreigabereif
            ? "Harte Startfreigabe für genau einen FB2-Test-TX vorbereiten; weiterhin nicht automatisch senden."
            : blockierenderPunkt?.NaechsteAktion ?? "Testauftrag erneut prüfen.";

        // The result stores the encoded frames only as their frame text, alongside the order ID,
        // sequence, window, abort rule and points.
        return new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(
            status,
            einzelschrittFreigabereif,
            false,
            false,
            true,
            true,
            vorbereitung.EigeneStation,
            vorbereitung.Gegenstation,
            vorbereitung.Stationspaar,
            vorbereitung.FrequenzHz,
            vorbereitung.Betriebsprofil,
            vorbereitung.MvpModus,
            vorbereitung.Profil,
            vorbereitung.Modus,
            vorbereitung.Testkennung,
            auftragKennung,
            sequenznummer,
            erwarteterTxRahmen.RahmenText,
            erwarteterRxRahmen.RahmenText,
            beobachtungsfensterSekunden,
            normAbbruchregel,
            punkte.Length,
            blockierendePunkte,
            kurzfassung,
            auftragszeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Same point rendering as the preparation report, plus the text of both expected frames, so
    /// the report shows exactly which TX and RX frames the order expects.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt
        ErzeugeFolgebelegFb2MvpZweiStationenEinzelschrittTestauftragBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag)
    {
        var detail = string.Join(
            " · ",
            auftrag.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Zwei-Stationen-Testauftrag",
            auftrag.Status,
            auftrag.Kurzfassung,
            $"{auftrag.Auftragszeile} · Erwarteter TX {auftrag.ErwarteterTxRahmen} · Erwarteter RX {auftrag.ErwarteterRxRahmen} · {detail}",
            auftrag.NaechsteAktion);
    }
}
