/*
 * Builds two gate results for a single supervised two-station FB2 test transmission, plus a report
 * section for each. The first method turns an existing test order and a set of operator and device
 * flags into a hard one-shot release with seven test points. The second method takes that order
 * and that release and adds the role check: names, confirmed roles, and consistency between order
 * and release. It also derives a start code from a checksum. Both methods build a fixed array of
 * seven points; blocking points are counted through IstSperre, and the next action comes from the
 * first point that blocks.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Builds the hard test-TX release for one order. Each of the six grouped conditions below
    /// becomes one or two test points. The release holds only when every group is open and no
    /// blocking points remain, counting both the order's own and the new ones.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe ErzeugeFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag, bool gegenstationBestaetigt, bool testleitungBestaetigt,
        bool abbruchregelBestaetigt, bool eigeneStationRxBereit, bool gegenstationRxBestaetigt, bool audioAusgangGewaehlt,
        bool audioEingangAktiv, bool kanalpruefungAktiv, bool frequenzFreiGeprueft, bool fb1HorchfensterAktiv,
        bool keinGueltigerFb1Rahmen, bool lokaleKetteBereit, bool bedienfreigabeAktiv, bool catVerbunden,
        bool echteCatPttFreigegeben, bool pttAktiv, bool sendepfadLaeuft, bool testaudioFreigegeben,
        bool produktiverFb2TxWeiterGesperrt)
    {
        // The order has to be ready, free of blocks and free of blocking points. It must not
        // already have produced a send command or an automatic send release. It must also still
        // state that productive FB2 TX is locked and that CAT-PTT is not triggered.
        var auftragOffen = auftrag.TestauftragBereit && !IstSperre(auftrag.Status) && auftrag.BlockierendePunkte == 0 && !auftrag.SendebefehlErzeugt &&
            !auftrag.AutomatischeSendefreigabe && auftrag.ProduktiverFb2TxWeiterGesperrt && auftrag.CatPttWirdNichtAusgeloest;
        var bestaetigungOffen = gegenstationBestaetigt && testleitungBestaetigt && abbruchregelBestaetigt;
        var rxOffen = eigeneStationRxBereit && gegenstationRxBestaetigt && audioEingangAktiv;
        // keinGueltigerFb1Rahmen must be true, so a valid FB1 frame seen in the listening window
        // closes the channel group. The point text shows true as "nein", meaning no valid frame is
        // present.
        var kanalOffen = kanalpruefungAktiv && frequenzFreiGeprueft && fb1HorchfensterAktiv && keinGueltigerFb1Rahmen;
        // CAT must be connected and real PTT deliberately released, but PTT must not already be
        // keyed and no send path may be running. A transmission already in progress therefore
        // blocks the release.
        var catOffen = catVerbunden && echteCatPttFreigegeben && !pttAktiv && !sendepfadLaeuft;
        // Test audio must still be off and productive TX still locked at this stage; either one
        // being set closes this group.
        var bedienfreigabeOffen = bedienfreigabeAktiv && audioAusgangGewaehlt && lokaleKetteBereit && !testaudioFreigegeben &&
            produktiverFb2TxWeiterGesperrt;

        // Points are numbered 1 to 7 in this fixed order, and later lookups rely on that order to
        // pick the first blocking point. Point 5 has no variable of its own: it combines
        // lokaleKetteBereit and audioAusgangGewaehlt, which also feed bedienfreigabeOffen. Point 1
        // passes on the order's own next action when it blocks.
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt[] punkte =
        [
            new(1, "Testauftrag", auftragOffen ? "OK" : "Sperre", auftragOffen ? $"Auftrag {auftrag.Auftragskennung} ist bereit, enthält Sequenz {auftrag.Sequenznummer} und erzeugt selbst keinen Sendebefehl." : "Der Zwei-Stationen-Testauftrag ist nicht bereit oder enthält noch eine Sperre.", "Ein echter FB2-Test-TX darf nur aus einem bereiten Auftrag gestartet werden.", auftragOffen ? "Aufsicht bestätigen." : auftrag.NaechsteAktion),
            new(2, "Gegenstation/Testleitung", bestaetigungOffen ? "OK" : "Sperre", $"Gegenstation {(gegenstationBestaetigt ? "bestätigt" : "offen")}; Testleitung {(testleitungBestaetigt ? "bestätigt" : "offen")}; Abbruchregel {(abbruchregelBestaetigt ? "bestätigt" : "offen")}.", "Gegenstation, Testleitung und Abbruchregel müssen vor dem einen echten TX bewusst bestätigt sein.", bestaetigungOffen ? "RX-Bereitschaft prüfen." : "Gegenstation, Testleitung und Abbruchregel bestätigen."),
            new(3, "RX-Bereitschaft", rxOffen ? "OK" : "Sperre", $"Eigene Station {(eigeneStationRxBereit ? "RX bereit" : "RX offen")}; Gegenstation {(gegenstationRxBestaetigt ? "RX bestätigt" : "RX offen")}; Audioeingang {(audioEingangAktiv ? "aktiv" : "aus")}.", "Beide Programme müssen empfangsbereit sein, bevor genau eine Station sendet.", rxOffen ? "Frequenz- und Horchfenster prüfen." : "Audioeingang aktivieren und RX-Bereitschaft der Gegenstation bestätigen."),
            new(4, "Frequenz/Horchfenster", kanalOffen ? "OK" : "Sperre", $"Kanalprüfung {(kanalpruefungAktiv ? "aktiv" : "aus")}; Frequenz frei {(frequenzFreiGeprueft ? "ja" : "nein")}; FB1-Horchfenster {(fb1HorchfensterAktiv ? "aktiv" : "aus")}; gültiger FB1-Rahmen {(keinGueltigerFb1Rahmen ? "nein" : "blockiert")}.", "Der RX-Pegel ist nicht ausschlaggebend; nur ein gültiger FB1-Rahmen blockiert.", kanalOffen ? "Lokale TX-Kette prüfen." : "Vor dem TX Kanalprüfung und FB1-Horchfenster erneut ausführen."),
            new(5, "Lokale TX-Kette", lokaleKetteBereit && audioAusgangGewaehlt ? "OK" : "Sperre", $"Lokale Kette {(lokaleKetteBereit ? "grün" : "offen")}; Audioausgang {(audioAusgangGewaehlt ? "gewählt" : "offen")}.", "Trockenauftrag, Artefakt und WAV-Rückprüfung müssen vor echter Audioausgabe passen.", lokaleKetteBereit && audioAusgangGewaehlt ? "CAT/PTT prüfen." : "Lokalen FB2-MVP-Sendeauftrag, Artefakt und Audioausgang prüfen."),
            new(6, "CAT/PTT", catOffen ? "OK" : "Sperre", $"CAT {(catVerbunden ? "verbunden" : "offen")}; echte CAT-PTT {(echteCatPttFreigegeben ? "freigegeben" : "gesperrt")}; PTT {(pttAktiv ? "aktiv" : "aus")}; Sendepfad {(sendepfadLaeuft ? "läuft" : "frei")}.", "CAT-PTT muss bewusst freigegeben sein, PTT darf vorher nicht aktiv sein und kein Sendepfad darf laufen.", catOffen ? "Einzelschussgrenze prüfen." : "CAT verbinden, echte PTT bewusst freigeben und laufende Sendepfade beenden."),
            new(7, "Einzelschussgrenze", bedienfreigabeOffen ? "OK" : "Sperre", $"Bedienfreigabe {(bedienfreigabeAktiv ? "gesetzt" : "offen")}; Testaudio {(testaudioFreigegeben ? "freigegeben" : "aus")}; Automatik nein; Wiederholung nein; produktiver TX {(produktiverFb2TxWeiterGesperrt ? "gesperrt" : "offen")}.", "Es wird genau ein Test-TX aus diesem Auftrag erlaubt; keine Warteschlange, keine Wiederholung, keine Automatik.", bedienfreigabeOffen ? "Genau einen Test-TX starten und danach Freigaben zurücknehmen." : "Bedienfreigabe setzen, Testaudio aus lassen und produktiven TX gesperrt halten.")
        ];
        // Adds the order's own blocking count to the points here that IstSperre flags. For
        // example, an order with 0 blocking points and open points 3 and 6 gives 2.
        var blockierend = auftrag.BlockierendePunkte + punkte.Count(punkt => IstSperre(punkt.Status));
        // The blocking count is checked on top of the six groups, so a nonzero count from the
        // order or the points holds back the release.
        var freigegeben = auftragOffen && bestaetigungOffen && rxOffen && kanalOffen && catOffen && bedienfreigabeOffen && blockierend == 0;
        // Even a granted release reports "Warnung" rather than "OK"; the only other value is
        // "Sperre".
        var status = freigegeben ? "Warnung" : "Sperre";
        var zustand = freigegeben
            ? "FB2-MVP-Zwei-Stationen-Test-TX: harte Freigabe für genau einen beaufsichtigten Auftrag ist aktiv."
            : "FB2-MVP-Zwei-Stationen-Test-TX: Start bleibt gesperrt, bis Auftrag, RX, Kanal, CAT/PTT und Bedienfreigabe vollständig sind.";
        var zusammenfassung = $"FB2-MVP-harte Test-TX-Freigabe · Status {status} · Auftrag {auftrag.Auftragskennung} · Stationen {auftrag.Stationspaar} · Sequenz {auftrag.Sequenznummer} · Frequenz {auftrag.FrequenzHz:N0} Hz · genau ein TX {(freigegeben ? "ja" : "nein")} · Automatik nein · Wiederholung nein";
        // When not released, the next action comes from the first blocking point in order 1 to 7.
        // With points 3 and 6 blocking, point 3's RX instruction is used. The fixed text is used
        // only when no point is flagged.
        var naechste = freigegeben
            ? "Genau einen FB2-Test-TX starten; danach Freigaben zurücknehmen und RX-Nachweis der Gegenstation prüfen."
            : punkte.FirstOrDefault(punkt => IstSperre(punkt.Status))?.NaechsteAktion ?? "Harte Test-TX-Freigabe erneut prüfen.";

        // freigegeben is passed twice, in the two slots right after status. The release object
        // also copies the order's identifiers, sequence, frequency, profile and expected TX frame.
        // The role check later compares that copied data against the order.
        return new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(
            status, freigegeben, freigegeben, auftragOffen, gegenstationBestaetigt, testleitungBestaetigt, abbruchregelBestaetigt,
            rxOffen, lokaleKetteBereit, audioAusgangGewaehlt, kanalpruefungAktiv, frequenzFreiGeprueft, fb1HorchfensterAktiv,
            keinGueltigerFb1Rahmen, catOffen, pttAktiv, sendepfadLaeuft, testaudioFreigegeben, false, false,
            produktiverFb2TxWeiterGesperrt, auftrag.EigeneStation, auftrag.Gegenstation, auftrag.Stationspaar,
            auftrag.FrequenzHz, auftrag.Betriebsprofil, auftrag.MvpModus, auftrag.Profil, auftrag.Modus,
            auftrag.Testkennung, auftrag.Auftragskennung, auftrag.Sequenznummer, auftrag.ErwarteterTxRahmen,
            punkte.Length, blockierend, zustand, zusammenfassung, naechste, punkte);
    }

    /// <summary>
    /// Turns a release into a report section. It passes the title, the status and the short text,
    /// then a detail line made of the release line, the expected TX frame and every test point.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpZweiStationenHarteTestTxFreigabeBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe freigabe)
    {
        // Each point is rendered with a two-digit number, so point 3 appears as "03", and the
        // points are joined with " · ".
        var punkte = string.Join(" · ", freigabe.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-FB2-MVP-Zwei-Stationen-harte-Test-TX-Freigabe", freigabe.Status,
            freigabe.Kurzfassung, $"{freigabe.Freigabezeile} · Erwarteter TX {freigabe.ErwarteterTxRahmen} · {punkte}", freigabe.NaechsteAktion);
    }

    /// <summary>
    /// Builds the start and role check that must follow a hard release. Blocking conditions give
    /// "Sperre". Unread roles and an unconfirmed QSO protocol duty only give "Warnung", so a check
    /// can be free of blocks and still not released.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck ErzeugeFolgebelegFb2MvpFeldtestStartRollencheck(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag,
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe freigabe,
        string testleitung,
        string bedienerSendestation,
        string beobachterEmpfangsstation,
        bool testleitungBestaetigt,
        bool gegenstationBestaetigt,
        bool rollenVorStartVorgelesen,
        bool qsoProtokollPflichtanlageBekannt)
    {
        // An empty or blank name is replaced by a placeholder text, which then also appears in the
        // checksum and the role line.
        var leitung = string.IsNullOrWhiteSpace(testleitung) ? "Testleitung offen" : testleitung.Trim();
        // Station names are trimmed and upper-cased; the test lead name is only trimmed.
        var sender = string.IsNullOrWhiteSpace(bedienerSendestation) ? "Sendestation offen" : bedienerSendestation.Trim().ToUpperInvariant();
        var empfaenger = string.IsNullOrWhiteSpace(beobachterEmpfangsstation) ? "Empfangsstation offen" : beobachterEmpfangsstation.Trim().ToUpperInvariant();
        // Unlike the first method, the order check here does not include the productive-TX and
        // CAT-PTT flags; those are covered by produktivGesperrt and the safety check.
        var auftragOk = auftrag.TestauftragBereit && !IstSperre(auftrag.Status) && auftrag.BlockierendePunkte == 0 &&
            !auftrag.SendebefehlErzeugt && !auftrag.AutomatischeSendefreigabe;
        // Requires both release flags, zero blocking points and no block status on the release.
        // The release must also carry neither an automatic send release nor automatic repetition.
        var freigabeOk = freigabe.HartFreigegeben && freigabe.DarfGenauEinenTestTxStarten && freigabe.BlockierendePunkte == 0 &&
            !IstSperre(freigabe.Status) && !freigabe.AutomatischeSendefreigabe && !freigabe.AutomatischeWiederholung;
        // Order and release must refer to the same run. Order and test IDs are compared without
        // regard to case, the sequence number must be equal, and the expected TX frame must match
        // exactly with ordinal comparison.
        var bezugOk = string.Equals(auftrag.Auftragskennung, freigabe.Auftragskennung, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(auftrag.Testkennung, freigabe.Testkennung, StringComparison.OrdinalIgnoreCase) &&
            auftrag.Sequenznummer == freigabe.Sequenznummer &&
            string.Equals(auftrag.ErwarteterTxRahmen, freigabe.ErwarteterTxRahmen, StringComparison.Ordinal);
        // The test lead counts only when a name is given and both confirmations are set, the one
        // passed here and the one stored in the release.
        var leitungOk = !string.IsNullOrWhiteSpace(testleitung) && testleitungBestaetigt && freigabe.TestleitungBestaetigt;
        var gegenstationOk = gegenstationBestaetigt && freigabe.GegenstationBestaetigt;
        // The sending station must be the order's own station and the receiving station its
        // counterpart, and the two must differ. This rules out the same callsign in both roles.
        var rollenOk = string.Equals(sender, auftrag.EigeneStation, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(empfaenger, auftrag.Gegenstation, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(sender, empfaenger, StringComparison.OrdinalIgnoreCase);
        // Reuses the channel flags recorded in the release instead of taking new ones, so the
        // channel check reflects the state at release time.
        var kanalOk = freigabe.KanalpruefungAktiv && freigabe.FrequenzFreiGeprueft && freigabe.Fb1HorchfensterAktiv && freigabe.KeinGueltigerFb1Rahmen;
        var produktivGesperrt = auftrag.ProduktiverFb2TxWeiterGesperrt && freigabe.ProduktiverFb2TxWeiterGesperrt;
        // Productive TX must be locked in both order and release; PTT, the send path and test
        // audio must all be off.
        var sicherheitOk = produktivGesperrt && !freigabe.PttAktiv &&
            !freigabe.SendepfadLaeuft && !freigabe.TestaudioFreigegeben;

        // The checksum input covers the order ID, the release line, the three names and a token
        // for each confirmation and check. Changing a name or flipping any of these flags changes
        // the start code.
        var startPruefsumme = BerechneFb2MvpFolgePruefsumme("FELDTEST-START-ROLLENCHECK", new[] {
            auftrag.Auftragskennung, freigabe.Freigabezeile, leitung, sender, empfaenger,
            leitungOk ? "leitung-ja" : "leitung-offen", gegenstationOk ? "gegen-ja" : "gegen-offen",
            rollenVorStartVorgelesen ? "rollen-vorgelesen" : "rollen-offen",
            qsoProtokollPflichtanlageBekannt ? "qso-pflicht-bekannt" : "qso-pflicht-offen",
            kanalOk ? "kanal-ja" : "kanal-offen", sicherheitOk ? "sicherheit-ja" : "sicherheit-offen"
        });
        // X4 writes the checksum as uppercase hex with at least four digits, following the
        // "FB2-MVP-START-" prefix.
        var start = $"FB2-MVP-START-{startPruefsumme:X4}";
        // bereit covers test lead, counterpart and roles; reading the roles aloud is handled
        // separately in point 4.
        var bereit = leitungOk && gegenstationOk && rollenOk;
        // Point 4 has three outcomes: "Sperre" if bereit is false, otherwise "OK" once the roles
        // were read aloud, else "Warnung". Point 6 can only be "OK" or "Warnung".
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt[] punkte =
        [
            new(1, "Testauftrag", auftragOk ? "OK" : "Sperre", auftragOk ? $"Auftrag {auftrag.Auftragskennung} für {auftrag.Stationspaar}, Sequenz {auftrag.Sequenznummer}, ist vorbereitet und sendet selbst nicht." : "Der Zwei-Stationen-Testauftrag ist nicht bereit oder enthält noch eine Sperre.", "Der Start-/Rollencheck darf nur aus einem bereiten Testauftrag entstehen.", auftragOk ? "Harte Einmalfreigabe prüfen." : auftrag.NaechsteAktion),
            new(2, "Harte Einmalfreigabe", freigabeOk ? "OK" : "Sperre", freigabeOk ? $"Freigabe {freigabe.Auftragskennung} erlaubt genau einen beaufsichtigten Test-TX." : "Die harte Einmalfreigabe ist nicht aktiv oder enthält noch eine Sperre.", "Ohne genau-ein-TX-Freigabe gibt es keinen Feldteststart.", freigabeOk ? "Auftragsbezug gegenprüfen." : freigabe.NaechsteAktion),
            new(3, "Auftragsbezug", bezugOk ? "OK" : "Sperre", bezugOk ? "Auftrag, Testkennung, Sequenz und erwarteter TX-Rahmen stimmen zwischen Auftrag und Freigabe überein." : "Auftrag und Freigabe passen nicht eindeutig zusammen.", "Der erste reale FB2-MVP-TX darf nur exakt aus dem vorliegenden Auftrag starten.", bezugOk ? "Rollen bestätigen." : "Auftrag und Freigabe neu erzeugen und nicht mischen."),
            new(4, "Rollen", !bereit ? "Sperre" : rollenVorStartVorgelesen ? "OK" : "Warnung", $"Testleitung {leitung} {(leitungOk ? "bestätigt" : "offen")}; Sendestation {sender}; Empfangsstation {empfaenger}; Gegenstation {(gegenstationOk ? "bestätigt" : "offen")}; Rollen vor Start {(rollenVorStartVorgelesen ? "vorgelesen" : "offen")}.", "Vor dem ersten echten FB2-MVP-Ablauf müssen Testleitung, sendende Station, empfangende Station und Abbruchzuständigkeit eindeutig sein.", !bereit ? "Testleitung, Gegenstation und Stationsrollen eindeutig bestätigen." : rollenVorStartVorgelesen ? "Frequenz und Horchfenster letztmalig prüfen." : "Rollen und Abbruchregel laut vorlesen und bestätigen."),
            new(5, "Frequenz/Horchfenster", kanalOk ? "OK" : "Sperre", $"Kanalprüfung {(freigabe.KanalpruefungAktiv ? "aktiv" : "offen")}; Frequenz frei {(freigabe.FrequenzFreiGeprueft ? "ja" : "nein")}; FB1-Horchfenster {(freigabe.Fb1HorchfensterAktiv ? "aktiv" : "offen")}; gültiger FB1-Rahmen {(freigabe.KeinGueltigerFb1Rahmen ? "nein" : "blockiert")}.", "Vor jeder Aussendung wird nicht der RX-Pegel bewertet, sondern ein gültiger FB1-Rahmen blockiert.", kanalOk ? "QSO-Protokollpflicht prüfen." : "Direkt vor Start erneut freie Frequenz und FB1-Horchfenster prüfen."),
            new(6, "QSO-Protokollpflicht", qsoProtokollPflichtanlageBekannt ? "OK" : "Warnung", qsoProtokollPflichtanlageBekannt ? "JSON-/HTML-QSO-Protokoll ist als Pflichtanlage für den Abschluss bekannt." : "Pflichtanlage ist noch nicht bewusst bestätigt; der erste Ablauf darf nicht ohne späteren QSO-Nachweis abgeschlossen werden.", "Der Start kann vorbereitet werden, der Feldtestabschluss braucht aber das gespeicherte QSO-Protokoll.", qsoProtokollPflichtanlageBekannt ? "Automatikgrenzen prüfen." : "QSO-Protokollpflicht im Testteam bestätigen."),
            new(7, "Automatikgrenze", sicherheitOk ? "OK" : "Sperre", $"Automatische Sendefreigabe nein; produktiver FB2-TX {(produktivGesperrt ? "gesperrt" : "offen")}; PTT {(freigabe.PttAktiv ? "aktiv" : "aus")}; Sendepfad {(freigabe.SendepfadLaeuft ? "läuft" : "frei")}; Testaudio {(freigabe.TestaudioFreigegeben ? "freigegeben" : "aus")}.", "Der Start-/Rollencheck ist keine Automatik und löst keine PTT aus.", sicherheitOk ? "Startkommando nur manuell und beaufsichtigt geben." : "PTT, Sendepfad, Testaudio und produktiven TX sperren.")
        ];
        // Sums blocking points from the order, the release and this check. A blocked release
        // counted in point 2 is counted again through its own BlockierendePunkte.
        var blockierend = auftrag.BlockierendePunkte + freigabe.BlockierendePunkte + punkte.Count(punkt => IstSperre(punkt.Status));
        // On top of the blocking conditions, reading the roles aloud and knowing the QSO protocol
        // duty are also required. A "Warnung" in point 4 or point 6 therefore stops the release
        // without making the status "Sperre".
        var freigegeben = auftragOk && freigabeOk && bezugOk && bereit && rollenVorStartVorgelesen && qsoProtokollPflichtanlageBekannt && kanalOk && sicherheitOk && blockierend == 0;
        // Status depends only on the blocking count and is never "OK"; a fully released check also
        // reports "Warnung".
        var status = blockierend > 0 ? "Sperre" : "Warnung";
        // The three texts correspond to three states: blocked, released, or free of blocks but not
        // released. For example, if only the roles were not read aloud, point 4 gives "Warnung",
        // the count is 0 and the third text is chosen.
        var kurzfassung = status == "Sperre" ? "FB2-MVP-Feldtest-Start-/Rollencheck: Start bleibt gesperrt; Auftrag, Freigabe, Rollen oder Kanalprüfung sind nicht vollständig." : freigegeben
            ? "FB2-MVP-Feldtest-Start-/Rollencheck: erster beaufsichtigter Ablauf ist fachlich vorbereitet, aber weiterhin nur manuell als Einzelschritt."
            : "FB2-MVP-Feldtest-Start-/Rollencheck: keine Sperre, aber Rollenvorlesen oder QSO-Protokollpflicht sind noch offen.";
        var rollenzeile = $"FB2-MVP-Feldtest-Start-/Rollencheck · Status {status} · Start {start} · Auftrag {auftrag.Auftragskennung} · Stationen {auftrag.Stationspaar} · Testleitung {leitung} · Sendestation {sender} · Empfangsstation {empfaenger} · Frequenz {auftrag.FrequenzHz:N0} Hz · Profil {auftrag.Profil} · Modus {auftrag.Modus} · genau ein TX {(freigabeOk ? "ja" : "nein")} · Rollen vorgelesen {(rollenVorStartVorgelesen ? "ja" : "offen")} · QSO-Protokollpflicht {(qsoProtokollPflichtanlageBekannt ? "bekannt" : "offen")} · Automatik nein";
        // The next action follows the same three cases. If blocked, it takes the first blocking
        // point. If released, it uses a fixed start instruction. Otherwise it takes the first
        // point whose status equals "Warnung" without regard to case, such as point 4's reading
        // instruction in the example above.
        var naechste = status == "Sperre" ? punkte.FirstOrDefault(punkt => IstSperre(punkt.Status))?.NaechsteAktion ?? "Start-/Rollencheck erneut prüfen." : freigegeben
            ? "Ersten FB2-MVP-Test-TX manuell und beaufsichtigt starten; danach passive Beobachtung und QSO-Protokoll speichern."
            : punkte.FirstOrDefault(punkt => punkt.Status.Equals("Warnung", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion ?? "Rollen und Pflichtanlagen bestätigen.";

        // The record takes the normalised names and the start code together with the order's
        // station, frequency and profile data.
        return new FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck(
            status, freigegeben, auftragOk, freigabeOk, bezugOk, leitungOk, gegenstationOk, rollenOk,
            rollenVorStartVorgelesen, qsoProtokollPflichtanlageBekannt, kanalOk, false,
            produktivGesperrt, auftrag.EigeneStation, auftrag.Gegenstation, auftrag.Stationspaar,
            leitung, sender, empfaenger, auftrag.FrequenzHz, auftrag.Betriebsprofil, auftrag.MvpModus,
            auftrag.Profil, auftrag.Modus, auftrag.Testkennung, auftrag.Auftragskennung, start,
            auftrag.Sequenznummer, punkte.Length, blockierend, kurzfassung, rollenzeile, naechste, punkte);
    }

    /// <summary>
    /// Turns a role check into a report section. The role line and all rendered points are joined
    /// with " · " to form the detail text.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpFeldtestStartRollencheckBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck rollencheck)
    {
        // Uses the same point format as the release section, with two-digit numbers, area, status,
        // evidence and limit for each point.
        var punkte = string.Join(" · ", rollencheck.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-FB2-MVP-Feldtest-Start-/Rollencheck", rollencheck.Status,
            rollencheck.Kurzfassung, rollencheck.Rollencheckzeile + " · " + punkte, rollencheck.NaechsteAktion);
    }
}
