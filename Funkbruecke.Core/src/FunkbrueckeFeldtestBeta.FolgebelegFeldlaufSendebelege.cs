/*
 * Builds three field-run records in sequence and turns each into a report section. The start order
 * merges the check-off plan, the evidence preparation, the evidence reconciliation and the next
 * radio work point. The listen-window record reads that start order plus two listen-window status
 * strings. The send record reads both earlier results plus the last packet frame and a send-engine
 * status, so callers must build them in this order. Each record holds five numbered points with
 * statuses such as "OK", "Sperre", "Warnung" or "wartet", counts its blocking points, and carries
 * summary and next-action texts that the report-section methods copy over.
 */
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// The start order is blocked if any one input refuses: the run may not begin, there is no
    /// multi-station target, a reconciliation point is blocking, or the work point is not released.
    /// It is ready only when it is not blocked and new multi-station evidence is still expected.
    /// Example: all four inputs pass, OffeneMehrstationsNachweise is 2 and
    /// FunknachweiseVollstaendig is false, so the order is ready. With 0 open items and incomplete
    /// evidence, it is neither blocked nor ready and only waits.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufStartauftrag ErzeugeFolgebelegFeldlaufStartauftrag(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakplan abhakplan,
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung vorbereitung,
        FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich abgleich,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt)
    {
        // Any reconciliation point whose status IstSperre treats as a block blocks the whole start
        // order. An empty point list yields false here.
        var nachweisGesperrt = abgleich.Punkte.Any(punkt => IstSperre(punkt.Status));
        var startauftragGesperrt =
            !abhakplan.FeldlaufDarfBeginnen ||
            !vorbereitung.HatMehrstationsziel ||
            nachweisGesperrt ||
            !arbeitspunkt.StartFreigegeben;
        // Both conditions must hold. Zero open multi-station items never expects evidence, even
        // when FunknachweiseVollstaendig is false.
        var erwartetFunknachweise = abgleich.OffeneMehrstationsNachweise > 0 && !abgleich.FunknachweiseVollstaendig;
        var startauftragBereit = !startauftragGesperrt && erwartetFunknachweise;
        // The target comes from the first preparation point that carries a MehrstationsFallNummer.
        // The placeholder text is used both when no such point exists and when that point's
        // ZielMehrstationsfall is null.
        var ziel = vorbereitung.Punkte.FirstOrDefault(punkt => punkt.MehrstationsFallNummer.HasValue)?.ZielMehrstationsfall ?? "kein Mehrstationsziel";
        // Only two values are possible here, so an order that is unblocked but still waiting
        // reports "OK". Readiness must be read from the separate ready flag.
        var startbefehl = startauftragGesperrt ? "Sperre" : "OK";
        // Completeness is tested only when the order is not ready. A blocked order whose evidence
        // is already complete therefore still gets the "erledigt" text.
        var kurzfassung = startauftragBereit
            ? $"Startauftrag: {arbeitspunkt.Station}, {arbeitspunkt.Phase}. Startprotokoll vorlesen, Ziel {ziel} öffnen, Vor-TX-Horchfenster starten und nur ohne gültigen fremden FB1-Rahmen das erste FB1/Mesh-Paket senden."
            : abgleich.FunknachweiseVollstaendig
                ? "Startauftrag erledigt: " + ziel + " enthält bereits bestätigte Funknachweise; keinen neuen Sendelauf starten."
                : "Startauftrag wartet: Feldlauf, Ziel-Fall oder Nachweisabgleich ist noch nicht startklar.";

        // Each step computes its own status from the same flags. Step 3 uses three states (OK,
        // Sperre, wartet). Step 4 reports "OK" both when ready and when evidence is already
        // complete. Step 5 is "OK" only when the evidence is complete.
        var schritte = new[]
        {
            new FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt(
                1,
                "Startprotokoll",
                abhakplan.FeldlaufDarfBeginnen && arbeitspunkt.StartFreigegeben ? "OK" : "Sperre",
                abhakplan.Kurzfassung,
                "Vorlesezeile und FB2-Laborhinweis laut mit der Testleitung bestätigen.",
                "Kein Sendestart vor bestätigtem Startprotokoll.",
                "Startzeit, Testleitung, Stationen und Freigabe im Feldtestbericht sichern.",
                abhakplan.FeldlaufDarfBeginnen ? "Startprotokoll abhaken und Ziel-Fall öffnen." : abhakplan.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt(
                2,
                "Ziel-Fall",
                vorbereitung.HatMehrstationsziel ? "OK" : "Sperre",
                vorbereitung.Kurzfassung,
                "Ziel " + ziel + " öffnen und vorbereitete Vor-TX-/FB1-Mesh-Texte prüfen.",
                "Nur der Ziel-Fall des nächsten Funkarbeitspunkts darf für diesen Lauf befüllt werden.",
                "Vorbereitete Texte nach dem Lauf durch echte Paket-, ACK-/Route- und Archivwerte ersetzen.",
                vorbereitung.HatMehrstationsziel ? "Ziel-Fall geöffnet halten und Horchfenster vorbereiten." : vorbereitung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt(
                3,
                "Vor-TX-Horchfenster",
                startauftragBereit ? "OK" : startauftragGesperrt ? "Sperre" : "wartet",
                "Kanal frei prüfen und auf bekannte FB1-Rahmen hören.",
                "Horchfenster unmittelbar vor dem ersten Paket durchführen.",
                "Der RX-Pegel ist nicht ausschlaggebend; nur ein gültig dekodierter fremder FB1-Rahmen belegt den Kanal.",
                "Ergebnis frei, belegt oder abgebrochen im Ziel-Fall und in der Versuchslaufkarte dokumentieren.",
                startauftragBereit ? "Wenn kein gültiger fremder FB1-Rahmen gehört wurde, erstes FB1/Mesh-Paket senden." : "Horchfenster erst nach freiem Startauftrag durchführen."),
            new FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt(
                4,
                "FB1/Mesh-Paket",
                startauftragBereit ? "OK" : abgleich.FunknachweiseVollstaendig ? "OK" : "wartet",
                arbeitspunkt.Pflichtnachweis,
                "Genau ein erstes FB1/Mesh-Paket im geplanten Feldlauf senden oder Empfangsfall beobachten.",
                "Kein produktiver FB2-TX/RX; FB2 bleibt Laboranhang.",
                "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis sichern.",
                startauftragBereit ? "Paket senden/beobachten und danach Nachversuch-Auswertung neu erzeugen." : abgleich.FunknachweiseVollstaendig ? "Kein neuer Sendelauf nötig; vorhandene Nachweise sichern." : "Erst Startauftrag und Horchfenster freigeben."),
            new FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt(
                5,
                "Nachlauf",
                abgleich.FunknachweiseVollstaendig ? "OK" : "wartet",
                abgleich.Kurzfassung,
                "Nach dem Lauf Nachweisabgleich, Nachversuch-Auswertung, Bericht und Exportpaket erneut erzeugen.",
                "Offene oder blockierende Nachweise bleiben Folgebelege; sie ersetzen keine echten Funkwerte.",
                "Bestätigte Mehrstationsbewertung, Feldtestbericht und Exportübersicht als Paket sichern.",
                abgleich.FunknachweiseVollstaendig ? "Bericht und Exportpaket mit bestätigten Nachweisen sichern." : "Nach dem Lauf Ziel-Fall speichern und den Nachweisabgleich erneut prüfen.")
        };
        // The blocking count uses the same IstSperre test as the inputs. It feeds the waiting
        // summary and is returned alongside the step total.
        var anzahlSperren = schritte.Count(schritt => IstSperre(schritt.Status));
        // Unlike the short summary above, the "already covered" branch here also requires the
        // order to be unblocked. A blocked order with complete evidence falls through to the
        // waiting text, which includes the blocking count.
        var kurzfassungGesamt = startauftragBereit
            ? $"Feldlauf-Startauftrag: Ziel {ziel}, {schritte.Length} Schritt(e), Sendung erst nach freiem FB1-Horchfenster; offene Funknachweise werden erwartet."
            : abgleich.FunknachweiseVollstaendig && !startauftragGesperrt
                ? "Feldlauf-Startauftrag: Ziel " + ziel + " ist bereits belegt; kein neuer Sendelauf nötig."
                : $"Feldlauf-Startauftrag: Ziel {ziel}, {anzahlSperren} blockierende Schritt(e), Start wartet.";
        // A block takes precedence over readiness. The last branch covers an order that is
        // unblocked but not ready, such as one whose evidence is already complete.
        var naechsteAktion = startauftragGesperrt
            ? "Blockierenden Startauftragspunkt klären; danach Abhakplan, Nachweisvorbereitung und Nachweisabgleich erneut prüfen."
            : startauftragBereit
                ? "Startauftrag vorlesen, Vor-TX-Horchfenster durchführen und nur bei freiem FB1-Kanal den FB1/Mesh-Lauf starten."
                : "Vorhandene Funknachweise nicht doppelt senden; Bericht und Exportpaket sichern.";

        // The listen-window and send builders later read StartauftragBereit,
        // ErwartetNeueFunknachweise, Status, Kurzfassung, ZielMehrstationsfall and NaechsteAktion
        // from this record.
        return new FunkbrueckeBetaFolgebelegFeldlaufStartauftrag(
            startbefehl,
            startauftragBereit,
            startauftragBereit,
            erwartetFunknachweise,
            schritte.Length,
            anzahlSperren,
            ziel,
            kurzfassung,
            kurzfassungGesamt,
            naechsteAktion,
            schritte);
    }

    /// <summary>
    /// Builds a report section from a start order. The order's status, summary and next action pass
    /// straight through, and the steps are flattened into a single detail line.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufStartauftragBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag)
    {
        // The detail line starts with the start command and then lists each step, padded to two
        // digits and separated by " · ". Example: "OK · 01 Startprotokoll OK: Handlung … Nachweis
        // …". With no steps, only the command remains.
        var details = startauftrag.SchritteListe.Count == 0
            ? startauftrag.Startbefehl
            : startauftrag.Startbefehl + " · " +
              string.Join(
                  " · ",
                  startauftrag.SchritteListe.Select(schritt =>
                      $"{schritt.Nummer:00} {schritt.Phase} {schritt.Status}: Handlung {schritt.Bedienhandlung} Nachweis {schritt.NachweisNachDemLauf}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Startauftrag",
            startauftrag.Status,
            startauftrag.Kurzfassung,
            details,
            startauftrag.NaechsteAktion);
    }

    /// <summary>
    /// A new listen-window record is needed only when the start order is ready and expects new
    /// evidence. Sending is allowed only when that holds, the technical release is not blocked,
    /// neither status string reports an occupied channel, and the last status reports a free
    /// channel.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg ErzeugeFolgebelegFeldlaufHorchfensterbeleg(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag,
        string technischeHorchfensterFreigabe,
        string letzterHorchfensterStatus)
    {
        var belegErforderlich = startauftrag.StartauftragBereit && startauftrag.ErwartetNeueFunknachweise;
        // A blocked technical release makes the channel unverifiable. It forces "Sperre" even when
        // no new record is needed.
        var technischeHorchfensterGesperrt = IstSperre(technischeHorchfensterFreigabe);
        // Occupancy is checked in both strings, so an occupied report in the technical release
        // string also blocks the channel.
        var horchfensterBelegt =
            IstFeldlaufHorchfensterBelegt(technischeHorchfensterFreigabe) ||
            IstFeldlaufHorchfensterBelegt(letzterHorchfensterStatus);
        // An empty or unclear last status is neither occupied nor free. It leaves the channel not
        // free, which produces the warning state further down.
        var horchfensterFrei = belegErforderlich &&
                               !technischeHorchfensterGesperrt &&
                               !horchfensterBelegt &&
                               IstFeldlaufHorchfensterFrei(letzterHorchfensterStatus);
        // Holds the same value as horchfensterFrei, because that flag already includes
        // belegErforderlich.
        var sendenJetztErlaubt = belegErforderlich && horchfensterFrei;
        // Block conditions are checked first and apply even when no new record is required.
        // Example: the start order is ready, nothing is blocked or occupied, and the last status
        // is empty, so the result is "Warnung" rather than "OK".
        var startbefehl =
            IstSperre(startauftrag.Status) ||
            technischeHorchfensterGesperrt ||
            horchfensterBelegt
                ? "Sperre"
                : !belegErforderlich || sendenJetztErlaubt
                    ? "OK"
                    : "Warnung";
        // The channel text checks whether a record is needed first, then occupancy, then the free
        // state. This matches the order used for point 3 and the summary.
        var kanallage = !belegErforderlich
            ? "Kein neuer Sendelauf erforderlich."
            : horchfensterBelegt
                ? "Kanal belegt oder Horchfenster nicht prüfbar."
                : horchfensterFrei
                    ? "Kanal frei: aktueller FB1-Horchfensterbeleg liegt vor."
                    : "Kanal noch nicht belegt, aber der aktuelle freie Horchfensterbeleg fehlt.";

        // Five points mirror the flags above. Point 1 shows "OK" whenever a record is required.
        // Point 3 shows "OK" whenever none is required, regardless of occupancy. Point 4 copies a
        // "Sperre" from the start command. Point 5 is always "OK".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt(
                1,
                "Startauftrag",
                belegErforderlich ? "OK" : IstSperre(startauftrag.Status) ? "Sperre" : "OK",
                startauftrag.Kurzfassung,
                "Startauftrag muss einen offenen Ziel-Fall und erwartete neue Funknachweise nennen.",
                belegErforderlich ? "Startauftrag vorlesen und unmittelbar danach Horchfenster prüfen." : startauftrag.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt(
                2,
                "Prüfbarkeit",
                technischeHorchfensterGesperrt ? "Sperre" : "OK",
                technischeHorchfensterFreigabe,
                "FB1-Horchfenster, Kanalprüfung und Audioeingang müssen vor TX prüfbar sein.",
                technischeHorchfensterGesperrt ? "Audioeingang, Kanalprüfung oder FB1-Horchfenster aktivieren und erneut prüfen." : "Prüfbarkeit bestätigen und aktuellen Horchfensterbefund abwarten."),
            new FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt(
                3,
                "Letzter Horchfensterbefund",
                !belegErforderlich ? "OK" : horchfensterBelegt ? "Sperre" : horchfensterFrei ? "OK" : "Warnung",
                string.IsNullOrWhiteSpace(letzterHorchfensterStatus) ? "Noch kein Horchfensterbefund vorhanden." : letzterHorchfensterStatus,
                "Der aktuelle Beleg muss unmittelbar vor TX frei, belegt oder abgebrochen dokumentiert sein.",
                horchfensterFrei ? "Freien Beleg zusammen mit Paket-ID sichern." : horchfensterBelegt ? "Restwartezeit abwarten, dann Horchfenster erneut prüfen." : "Horchfenster unmittelbar vor TX durchführen und Ergebnis übernehmen."),
            new FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt(
                4,
                "TX-Freigabe",
                sendenJetztErlaubt ? "OK" : startbefehl == "Sperre" ? "Sperre" : !belegErforderlich ? "OK" : "Warnung",
                sendenJetztErlaubt ? "TX nach freiem Horchfenster freigegeben." : !belegErforderlich ? "TX nicht erforderlich." : "TX bleibt bis zum freien Horchfensterbeleg gesperrt.",
                "RX-Pegel allein darf die Entscheidung nicht beeinflussen; nur ein gültiger FB1-Rahmen blockiert.",
                sendenJetztErlaubt ? "Erstes FB1/Mesh-Paket senden oder Empfangsfall beobachten." : "Nicht senden, bis dieser Beleg OK ist."),
            new FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt(
                5,
                "Nachlaufnachweis",
                "OK",
                kanallage,
                "Horchfensterbeleg, Paket-ID, ACK/NACK, Route/Hop und Archivnachweis nach dem Lauf gemeinsam sichern.",
                sendenJetztErlaubt ? "Nach dem Paket Nachweisabgleich, Nachversuch-Auswertung, Bericht und Export erneut erzeugen." : "Nach Klärung diesen Beleg erneut erzeugen und erst dann weiterarbeiten.")
        };
        // Counts points that IstSperre treats as blocking. With the statuses above, only points 1
        // to 4 can contribute.
        var anzahlSperren = punkte.Count(punkt => IstSperre(punkt.Status));
        var kurzfassung = sendenJetztErlaubt
            ? "Feldlauf-Horchfensterbeleg: " + startauftrag.ZielMehrstationsfall + " frei; FB1/Mesh darf jetzt nach Bedienfreigabe senden."
            : !belegErforderlich
                ? "Feldlauf-Horchfensterbeleg: " + startauftrag.ZielMehrstationsfall + " braucht keinen neuen Sendelauf."
                : $"Feldlauf-Horchfensterbeleg: {startauftrag.ZielMehrstationsfall} {startbefehl}, {kanallage}";
        // Because "Sperre" is checked first, a blocked command says "do not send" even when no new
        // send run is required.
        var naechsteAktion = startbefehl == "Sperre"
            ? "Nicht senden; Belegung oder Prüfbarkeit klären und Horchfenster erneut laufen lassen."
            : sendenJetztErlaubt
                ? "Paket senden/beobachten, Paket-ID notieren und danach Nachweisabgleich sowie Nachversuch-Auswertung neu erzeugen."
                : !belegErforderlich
                    ? "Keinen neuen Sendelauf starten; vorhandene Nachweise in Bericht und Export sichern."
                    : "Horchfenster unmittelbar vor TX laufen lassen und freien Beleg übernehmen.";

        // The send builder reads Status, SendenJetztErlaubt, BelegErforderlich, Kanallage and
        // NaechsteAktion from this record.
        return new FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg(
            startbefehl,
            horchfensterFrei,
            sendenJetztErlaubt,
            belegErforderlich,
            punkte.Length,
            anzahlSperren,
            kanallage,
            kurzfassung,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Same flattening as the start-order section, but the channel text comes first, and each point
    /// contributes its area, status, finding and duty.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufHorchfensterbelegBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg beleg)
    {
        var details = beleg.Punkte.Count == 0
            ? beleg.Kanallage
            : beleg.Kanallage + " · " +
              string.Join(
                  " · ",
                  beleg.Punkte.Select(punkt =>
                      $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund} Pflicht {punkt.Pflicht}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Horchfensterbeleg",
            beleg.Status,
            beleg.Kurzfassung,
            details,
            beleg.NaechsteAktion);
    }

    /// <summary>
    /// The last packet frame is parsed into five values. Note that the local paketrahmenGueltig
    /// (lower-case r) is a different identifier from the tuple element paketRahmenGueltig. It
    /// narrows the parsed validity by also requiring a present frame and a payload packet type.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufSendebeleg ErzeugeFolgebelegFeldlaufSendebeleg(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg horchfensterbeleg,
        string letzterPaketRahmen,
        string sendemotorStatus)
    {
        var (paketRahmenVorhanden, paketRahmenGueltig, paketTyp, paketBezeichnung, paketrahmenZusammenfassung) =
            ErzeugeFeldlaufPaketbeleg(letzterPaketRahmen);
        // A send record is needed only when both the start order is ready and the listen-window
        // record itself requires a record.
        var belegErforderlich = startauftrag.StartauftragBereit && horchfensterbeleg.BelegErforderlich;
        // This counts as blocked not only on "Sperre" but whenever the listen-window record does
        // not permit sending, which includes a "Warnung".
        var horchfensterGesperrt = IstSperre(horchfensterbeleg.Status) || !horchfensterbeleg.SendenJetztErlaubt;
        var paketrahmenGueltig = paketRahmenVorhanden && paketRahmenGueltig && IstFeldlaufNutzpaket(paketTyp);
        var sendenJetztErlaubt = belegErforderlich && !horchfensterGesperrt && paketrahmenGueltig;
        // Unlike sendenJetztErlaubt, this flag ignores whether a record is required and whether
        // the start order is ready. It combines only the listen-window permission with a valid
        // payload frame.
        var sendungFreigegeben = horchfensterbeleg.SendenJetztErlaubt && paketrahmenGueltig;
        // When no record is needed, the result is "OK" even if the listen-window record is
        // blocked. When the window is blocked, its own "Sperre" carries through, and any other
        // refusal becomes "Warnung". Example: the window is free but the frame is not a payload
        // packet, giving "Warnung".
        var startbefehl = !belegErforderlich
            ? "OK"
            : horchfensterGesperrt
                ? IstSperre(horchfensterbeleg.Status) ? "Sperre" : "Warnung"
                : sendenJetztErlaubt
                    ? "OK"
                    : "Warnung";
        // The channel text from the listen-window record is reused as the reason whenever the
        // window blocks sending.
        var sendelage = !belegErforderlich
            ? "Kein neuer Sendebeleg erforderlich."
            : sendenJetztErlaubt
                ? "Sendebeleg bereit: " + paketrahmenZusammenfassung
                : horchfensterGesperrt
                    ? "Sendebeleg gesperrt: " + horchfensterbeleg.Kanallage
                    : "Sendebeleg wartet: gültiger FB1-Nutzrahmen mit Paket-ID fehlt.";

        // Point 2 passes through the listen-window state. Point 3 checks only the frame. Point 4
        // shows "Sperre" only when the start command does. Point 5 is never "Sperre", only "OK" or
        // "Warnung".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt(
                1,
                "Startauftrag",
                startauftrag.StartauftragBereit ? "OK" : IstSperre(startauftrag.Status) ? "Sperre" : "OK",
                startauftrag.Kurzfassung,
                "Der Startauftrag muss einen offenen Ziel-Fall und neue Funknachweise verlangen.",
                startauftrag.StartauftragBereit ? "Startauftrag mit dem Sendebeleg verknüpfen." : startauftrag.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt(
                2,
                "Horchfenster",
                horchfensterbeleg.SendenJetztErlaubt ? "OK" : IstSperre(horchfensterbeleg.Status) ? "Sperre" : !belegErforderlich ? "OK" : "Warnung",
                horchfensterbeleg.Kanallage,
                "TX darf nur nach freiem aktuellen FB1-Horchfensterbeleg vorbereitet werden.",
                horchfensterbeleg.SendenJetztErlaubt ? "Paketrahmen prüfen und Paket-ID notieren." : horchfensterbeleg.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt(
                3,
                "Paketrahmen",
                !belegErforderlich ? "OK" : paketrahmenGueltig ? "OK" : "Warnung",
                paketrahmenZusammenfassung,
                "Der letzte FB1-Rahmen muss ein Nutzrahmen mit Paket-ID, Sequenz, Absender und Empfänger sein.",
                paketrahmenGueltig ? "Paket-ID in den Ziel-Fall und den Nachlauf übernehmen." : "Vor TX ein echtes FB1-/Mesh-Nutzpaket in die Warteschlange legen und erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt(
                4,
                "Sendemotor",
                !belegErforderlich ? "OK" : sendenJetztErlaubt ? "OK" : startbefehl == "Sperre" ? "Sperre" : "Warnung",
                string.IsNullOrWhiteSpace(sendemotorStatus) ? "Sendemotorstatus fehlt." : sendemotorStatus,
                "Der Sendemotor darf nur das belegte Paket nach freiem Horchfenster abarbeiten.",
                sendenJetztErlaubt ? "Genau dieses Paket senden oder den Empfangsfall beobachten." : "Nicht senden, bis Horchfenster und Paketrahmen gemeinsam OK sind."),
            new FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt(
                5,
                "Nachlauf",
                sendenJetztErlaubt || !belegErforderlich ? "OK" : "Warnung",
                sendelage,
                "Nach TX müssen Paket-ID, ACK/NACK oder Timeout, Route/Hop, Gegenstation, Codec und Archivnachweis gesichert werden.",
                sendenJetztErlaubt ? "Nach TX Ziel-Fall speichern, Nachweisabgleich und Nachversuch-Auswertung neu erzeugen." : "Sendebeleg erneut erzeugen, sobald Paket und Horchfenster zusammenpassen.")
        };
        // Counts points that IstSperre treats as blocking. With the statuses above, only points 1,
        // 2 and 4 can contribute.
        var anzahlSperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // The packet label from the parser appears only in the ready summary. The other branches
        // use the target from the start order.
        var kurzfassung = sendenJetztErlaubt
            ? $"Feldlauf-Sendebeleg: {startauftrag.ZielMehrstationsfall}, Paket {paketBezeichnung}, TX nach freiem Horchfenster belegbar."
            : !belegErforderlich
                ? "Feldlauf-Sendebeleg: " + startauftrag.ZielMehrstationsfall + " braucht keinen neuen Sendelauf."
                : $"Feldlauf-Sendebeleg: {startauftrag.ZielMehrstationsfall} {startbefehl}, {sendelage}";
        // "Sperre" takes priority here, so a blocked window produces the "do not send" text before
        // any readiness check.
        var naechsteAktion = startbefehl == "Sperre"
            ? "Nicht senden; Horchfenster- oder Startauftragssperre klären und Sendebeleg neu erzeugen."
            : sendenJetztErlaubt
                ? "Belegtes FB1/Mesh-Paket senden oder Empfangsfall beobachten; danach Paket-ID, ACK/NACK, Route/Hop und Archivnachweis sichern."
                : !belegErforderlich
                    ? "Keinen neuen Sendelauf starten; vorhandene Nachweise in Bericht und Export sichern."
                    : "Gültigen FB1-Nutzrahmen vorbereiten, freies Horchfenster bestätigen und Sendebeleg erneut prüfen.";

        // The raw "frame present" flag from the parser is returned next to the narrowed validity
        // flag, so callers can tell a missing frame from an unsuitable one.
        return new FunkbrueckeBetaFolgebelegFeldlaufSendebeleg(
            startbefehl,
            sendenJetztErlaubt,
            sendungFreigegeben,
            paketRahmenVorhanden,
            paketrahmenGueltig,
            punkte.Length,
            anzahlSperren,
            paketBezeichnung,
            sendelage,
            kurzfassung,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Same flattening as the listen-window section, but the send situation text is placed first as
    /// the prefix.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufSendebelegBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg beleg)
    {
        var details = beleg.Punkte.Count == 0
            ? beleg.Sendelage
            : beleg.Sendelage + " · " +
              string.Join(
                  " · ",
                  beleg.Punkte.Select(punkt =>
                      $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund} Pflicht {punkt.Pflicht}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Sendebeleg",
            beleg.Status,
            beleg.Kurzfassung,
            details,
            beleg.NaechsteAktion);
    }
}
