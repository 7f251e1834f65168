/*
 * Turns the last evidence of a field run into three successive findings and their report sections.
 * The Nachlaufbeleg combines the send receipt, the proof comparison and the retry evaluation. The
 * closing decision joins the start order, the listening-window receipt, the send receipt and that
 * Nachlaufbeleg. The closing rework list gathers open items from the decision, the proof
 * comparison and the radio data check. Each finding carries a status of "Sperre", "Warnung" or
 * "OK", numbered points, a count of blocked points and follow-up texts, and each report builder
 * flattens one finding into a single section. The methods share no fields and work only from their
 * arguments, so a Nachlaufbeleg must exist before the decision, and a decision before the rework
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Rates the run after transmission. A send receipt that is "OK" but neither ready nor allowed
    /// to send means no new transmission is needed. Otherwise the run can only be proven from a
    /// ready, permitted send with a usable packet ID. The result holds five fixed points and texts
    /// chosen by the same flags.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg ErzeugeFolgebelegFeldlaufNachlaufbeleg(FunkbrueckeBetaFolgebelegFeldlaufSendebeleg sendebeleg, FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich nachweisAbgleich, FunkbrueckeBetaNachversuchAuswertung nachversuch)
    {
        // The status comparison ignores case, so "ok" also counts. This no-send case is the only
        // one in which existing proofs may stand in for a fresh send.
        bool keineNeueAussendungErforderlich = sendebeleg.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) && !sendebeleg.SendebelegBereit && !sendebeleg.PaketSendenErlaubt;
        // The packet ID must be non-blank and must be neither of the two placeholder texts "keine
        // Paket-ID" or "ungültig", compared ignoring case. The frame must also exist and fit the
        // field run.
        bool paketFuerNachlaufVorhanden = sendebeleg.HatPaketRahmen && sendebeleg.PaketPasstZumFeldlauf && !string.IsNullOrWhiteSpace(sendebeleg.PaketId) && !sendebeleg.PaketId.Equals("keine Paket-ID", StringComparison.OrdinalIgnoreCase) && !sendebeleg.PaketId.Equals("ungültig", StringComparison.OrdinalIgnoreCase);
        // Both send flags must hold at once. A ready receipt whose sending is not allowed is
        // neither belegbar nor the no-send case, and ends up as "Warnung" unless its status is a
        // block.
        bool nachlaufBelegbar = (sendebeleg.SendebelegBereit && sendebeleg.PaketSendenErlaubt) && paketFuerNachlaufVorhanden && !IstSperre(sendebeleg.Status);
        bool nachweiseGesichert = nachweisAbgleich.FunknachweiseVollstaendig && !IstSperre(nachweisAbgleich.Status);
        bool nachversuchGesichert = nachversuch.VersuchBestanden && !IstSperre(nachversuch.Status);
        bool nachlaufMoeglich = keineNeueAussendungErforderlich || nachlaufBelegbar;
        // Without a new send, either secured proof suffices; with one, packet, proofs and retry
        // must all hold. Example: the no-send case with incomplete proofs but a passed retry gives
        // true. A ready, permitted send with complete proofs but a failed retry gives false.
        bool nachlaufVollstaendig = keineNeueAussendungErforderlich ? nachweiseGesichert || nachversuchGesichert : nachlaufBelegbar && nachweiseGesichert && nachversuchGesichert;
        // Only a blocked send receipt makes the overall status "Sperre". Blocks in the proof
        // comparison or retry appear only in points 3 and 4 and in the block count. Any case that
        // is neither complete nor the no-send case is "Warnung".
        string status = IstSperre(sendebeleg.Status) ? "Sperre" : nachlaufVollstaendig ? "OK" : keineNeueAussendungErforderlich ? "OK" : nachlaufMoeglich ? "Warnung" : "Warnung";

        // The no-send text is checked first, so even a complete no-send run reads "Kein neuer
        // Nachlauf erforderlich". The last branch falls back to the send receipt's own Sendelage.
        string kurzfassung = keineNeueAussendungErforderlich
            ? "Kein neuer Nachlauf erforderlich; vorhandene Nachweise dürfen nicht durch einen Doppelversand ersetzt werden."
            : nachlaufVollstaendig
            ? "Nachlauf gesichert: Paket " + sendebeleg.PaketId + ", Nachweisabgleich und Nachversuch-Auswertung sind belegt."
            : nachlaufBelegbar ? "Nachlauf offen: Paket " + sendebeleg.PaketId + " ist belegt, ACK/NACK, Route/Hop, Ziel-Fall und Export müssen nachgezogen werden."
            : "Nachlauf gesperrt oder offen: " + sendebeleg.Sendelage;

        // Points 1 and 2 accept the no-send case as "OK" even without a packet ID. Point 5 reuses
        // the overall status and summary computed above, so those must be computed before this
        // array.
        var punkte = new[] {
            new FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt(1, "Sendebeleg", nachlaufBelegbar || keineNeueAussendungErforderlich ? "OK" : IstSperre(sendebeleg.Status) ? "Sperre" : "Warnung", sendebeleg.Kurzfassung, "Der Nachlauf darf nur auf einem belegten Paket nach freiem Horchfenster oder auf bereits vorhandenen Nachweisen aufsetzen.", nachlaufBelegbar ? "Paket-ID in Ziel-Fall, Nachweisabgleich und Nachversuch übernehmen." : keineNeueAussendungErforderlich ? "Keinen neuen Sendelauf starten; vorhandene Nachweise nur sichern." : sendebeleg.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt(2, "Paket-ID", paketFuerNachlaufVorhanden || keineNeueAussendungErforderlich ? "OK" : "Warnung", paketFuerNachlaufVorhanden ? "Paket-ID " + sendebeleg.PaketId + " aus Sendebeleg übernommen." : "Paket-ID aus dem Sendebeleg fehlt oder ist ungültig.", "Dieselbe Paket-ID muss in Funkspur, ACK/NACK, Archivexport und Bericht wieder auftauchen.", paketFuerNachlaufVorhanden ? "ACK/NACK und Route/Hop derselben Paket-ID zuordnen." : "Letzten FB1/Mesh-Rahmen prüfen und Sendebeleg neu erzeugen."),
            new FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt(3, "Mehrstationsnachweis", nachweiseGesichert ? "OK" : IstSperre(nachweisAbgleich.Status) ? "Sperre" : "Warnung", nachweisAbgleich.Kurzfassung, "Der Ziel-Fall muss echte Werte für Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis enthalten.", nachweiseGesichert ? "Mehrstationsnachweis im Bericht belassen und nicht erneut senden." : nachweisAbgleich.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt(4, "Nachversuch-Auswertung", nachversuchGesichert ? "OK" : IstSperre(nachversuch.Status) ? "Sperre" : "Warnung", nachversuch.Ergebnis, "Nach dem Lauf müssen ACK/NACK, Route/Hop, Gegenstation, Kanalwächter und Exportpaket gemeinsam bewertet sein.", nachversuchGesichert ? "Nachversuch-Auswertung mit Paket-ID und Exportpaket archivieren." : nachversuch.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt(5, "Sicherung", nachlaufVollstaendig || keineNeueAussendungErforderlich ? "OK" : IstSperre(status) ? "Sperre" : "Warnung", kurzfassung, "Bericht, Exportübersicht, Ziel-Fall und Downloadordner müssen denselben Nachlaufstand zeigen.", nachlaufVollstaendig ? "Bericht und Exportpaket sichern; keinen Doppelversand starten." : keineNeueAussendungErforderlich ? "Vorhandene Nachweise sichern und Feldlauf schließen." : "Ziel-Fall speichern, Nachweisabgleich und Nachversuch-Auswertung erneut erzeugen.")
        };

        // Counts blocked points across all five, so blocks from points 3 and 4 are reported here
        // even when the overall status is not "Sperre".
        int sperrPunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // The final next action is picked in this order: block, complete, no send, belegbar, and
        // otherwise a recheck of send receipt, packet ID and listening window.
        return new FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg(
            status,
            nachlaufMoeglich,
            nachlaufVollstaendig,
            paketFuerNachlaufVorhanden,
            punkte.Length,
            sperrPunkte,
            sendebeleg.PaketId,
            kurzfassung,
            nachlaufVollstaendig ? "Feldlauf-Nachlaufbeleg: Paket " + sendebeleg.PaketId + " ist mit ACK/NACK-, Route-/Hop-, Mehrstations- und Exportnachweis gesichert." : keineNeueAussendungErforderlich ? "Feldlauf-Nachlaufbeleg: kein neuer Sendelauf erforderlich; vorhandene Nachweise werden nur gesichert." : $"Feldlauf-Nachlaufbeleg: Paket {sendebeleg.PaketId}, Nachlauf {(nachlaufMoeglich ? "belegbar" : "offen")}, Nachweise {(nachweiseGesichert ? "vollständig" : "offen")}, Nachversuch {(nachversuchGesichert ? "bestanden" : "offen")}.",
            IstSperre(status)
                ? "Nicht als erfolgreichen Nachlauf werten; Sendebeleg- oder Nachweissperre klären und danach erneut prüfen."
                : nachlaufVollstaendig ? "Feldlauf abschließen, Bericht und Exportpaket sichern und keinen Doppelversand auslösen."
                : keineNeueAussendungErforderlich ? "Vorhandene Nachweise in Bericht und Export sichern; keinen neuen TX starten."
                : nachlaufBelegbar ? "Ziel-Fall mit Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis füllen; danach Nachweisabgleich und Nachversuch-Auswertung erneut erzeugen."
                : "Sendebeleg, Paket-ID und freies Horchfenster erneut prüfen, bevor ein Nachlauf bewertet wird.",
            punkte);
    }

    /// <summary>
    /// Flattens the Nachlaufbeleg into one report section titled
    /// "Folgebeleg-Feldlauf-Nachlaufbeleg", keeping its status, summary and next action.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufNachlaufbelegBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg beleg)
    {
        // Points are appended after the Nachlauflage with " · " as separator. The format 00 pads
        // the number to two digits, giving for example "01 Sendebeleg OK: Befund … Pflicht …".
        // With no points, only the Nachlauflage remains.
        string ergebnis = beleg.Punkte.Count == 0 ? beleg.Nachlauflage : beleg.Nachlauflage + " · " + string.Join(" · ", beleg.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund} Pflicht {punkt.Pflicht}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-Feldlauf-Nachlaufbeleg", beleg.Status, beleg.Kurzfassung, ergebnis, beleg.NaechsteAktion);
    }

    /// <summary>
    /// Decides whether the field run may be closed. A block in any of the four inputs blocks the
    /// chain. Otherwise the run closes if the Nachlaufbeleg's attempt is secured or no new
    /// transmission is expected, and stays open with "Warnung" in every other case.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung ErzeugeFolgebelegFeldlaufAbschlussentscheidung(FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag, FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg horchfensterbeleg, FunkbrueckeBetaFolgebelegFeldlaufSendebeleg sendebeleg, FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg nachlaufbeleg)
    {
        // && binds tighter than ||, so this reads: the start order expects no new proofs, or the
        // send receipt is "OK" (any case) while neither ready nor allowed to send.
        bool keinNeuerTxErwartet = !startauftrag.ErwartetNeueFunknachweise || !sendebeleg.SendebelegBereit && !sendebeleg.PaketSendenErlaubt && sendebeleg.Status.Equals("OK", StringComparison.OrdinalIgnoreCase);
        bool blockierteLaufkette = IstSperre(startauftrag.Status) || IstSperre(horchfensterbeleg.Status) || IstSperre(sendebeleg.Status) || IstSperre(nachlaufbeleg.Status);
        // A block always prevents closing, even when the attempt is secured.
        bool abgeschlossen = !blockierteLaufkette && (nachlaufbeleg.VersuchGesichert || keinNeuerTxErwartet);
        // A repeat is offered only for an open, unblocked chain whose Nachlauf is belegbar but not
        // yet secured.
        bool wiederholungFachlichMoeglich = !abgeschlossen && !blockierteLaufkette && nachlaufbeleg.NachlaufBelegbar && !nachlaufbeleg.VersuchGesichert;
        // Unlike abgeschlossen, this ignores blocks. A secured attempt or a no-TX-expected case
        // keeps double sending barred even in a blocked chain.
        bool doppelversandGesperrt = abgeschlossen || nachlaufbeleg.VersuchGesichert || keinNeuerTxErwartet;
        // A block outranks closed, and closed outranks open. The abschlusslage below checks closed
        // first, which gives the same ranking because closed already excludes blocks.
        string status = blockierteLaufkette ? "Sperre" : abgeschlossen ? "OK" : "Warnung";
        string abschlusslage = abgeschlossen
            ? (nachlaufbeleg.VersuchGesichert ? "Feldlauf abgeschlossen: " + nachlaufbeleg.PaketId + " ist mit Nachlauf, Bericht und Export gesichert; kein weiterer TX für diesen Nachweis." : "Feldlauf abgeschlossen: Ziel-Fall war bereits belegt oder braucht keinen neuen Sendelauf; kein Doppelversand.")
            : blockierteLaufkette ? "Feldlauf-Abschluss gesperrt: Startauftrag, Horchfenster, Sendebeleg oder Nachlauf enthält eine Sperre." : "Feldlauf-Abschluss offen: " + nachlaufbeleg.Nachlauflage;

        // Point 1 is only ever "Sperre" or "OK". Point 2 is "OK" when no TX is expected or the
        // send receipt is ready. Point 3 takes the Nachlaufbeleg's status unchanged, point 4
        // mirrors the double-send bar and point 5 the overall decision.
        var punkte = new[] {
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt(1, "Startauftrag", IstSperre(startauftrag.Status) ? "Sperre" : "OK", startauftrag.Kurzfassung, "Der Abschluss muss zum Ziel-Fall des Startauftrags passen und darf keinen neuen Lauf für bereits bestätigte Nachweise auslösen.", IstSperre(startauftrag.Status) ? startauftrag.NaechsteAktion : "Startauftrag mit Horchfenster, Sendebeleg und Nachlauf zusammen bewerten."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt(2, "Vor-TX und Sendebeleg", IstSperre(horchfensterbeleg.Status) || IstSperre(sendebeleg.Status) ? "Sperre" : keinNeuerTxErwartet || sendebeleg.SendebelegBereit ? "OK" : "Warnung", horchfensterbeleg.Kanallage + " " + sendebeleg.Sendelage, "Ein echter Sendelauf zählt nur mit freiem FB1-Horchfenster, passender Paket-ID und belegtem FB1/Mesh-Nutzpaket.", IstSperre(horchfensterbeleg.Status) || IstSperre(sendebeleg.Status) ? "Nicht abschließen; Vor-TX- oder Sendesperre klären." : sendebeleg.SendebelegBereit ? "Nachlaufbeleg prüfen und Paket-ID nicht wechseln." : "Keinen neuen Sendelauf starten; vorhandene Nachweise sichern."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt(3, "Nachlauf", nachlaufbeleg.Status, nachlaufbeleg.Kurzfassung, "ACK/NACK, Route/Hop, Gegenstation, Ziel-Fall, Bericht und Export müssen zum Sendebeleg passen.", nachlaufbeleg.VersuchGesichert ? "Nachlauf als Abschlussbeleg sichern." : nachlaufbeleg.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt(4, "Doppelsendungsschutz", doppelversandGesperrt ? "OK" : "Warnung", doppelversandGesperrt ? "Doppelversand ist für diesen Nachweis gesperrt." : "Noch keine Abschlusslage; ein erneuter TX darf erst nach neuer Startentscheidung erfolgen.", "Ein belegter Lauf darf nicht durch erneutes Senden verfälscht werden.", doppelversandGesperrt ? "Keinen weiteren TX für diese Paket-ID starten." : "Zuerst Ziel-Fall und Nachlauf nachziehen, danach Abschlussentscheidung neu prüfen."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt(5, "Abschluss", abgeschlossen ? "OK" : blockierteLaufkette ? "Sperre" : "Warnung", abschlusslage, "Die Testleitung braucht eine eindeutige Abschlussentscheidung: schließen, nacharbeiten oder erneut planen.", abgeschlossen ? "Feldlauf schließen, Bericht und Exportpaket sichern." : blockierteLaufkette ? "Sperre klären; danach Startauftrag bis Nachlauf erneut prüfen." : "Nachweise im Ziel-Fall ergänzen und Abschlussentscheidung erneut erzeugen.")
        };

        int sperrPunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // When closed, the count shows unblocked points out of all points, for example "5/5" if
        // none is blocked. The open text states whether a repeat should be checked.
        string ergebnis = abgeschlossen ? $"Feldlauf-Abschlussentscheidung: abgeschlossen, Doppelversand gesperrt, {punkte.Length - sperrPunkte}/{punkte.Length} Punkte ohne Sperre." : blockierteLaufkette ? $"Feldlauf-Abschlussentscheidung: gesperrt, {sperrPunkte} blockierende Punkt(e), Abschluss nicht gültig." : "Feldlauf-Abschlussentscheidung: offen, Nacharbeit nötig, Wiederholung " + (wiederholungFachlichMoeglich ? "prüfen" : "nicht freigegeben") + ".";
        string naechsteAktion = abgeschlossen ? "Feldlauf abschließen, Bericht und Exportpaket sichern und keinen weiteren TX für dieselbe Paket-ID starten." : blockierteLaufkette ? "Blockierende Start-, Horch-, Sende- oder Nachlaufsperre klären; danach die Feldlaufkette neu bewerten." : "Ziel-Fall mit ACK/NACK, Route/Hop, Gegenstation und Archivnachweis ergänzen; danach Nachlauf und Abschluss neu berechnen.";

        return new FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung(status, abgeschlossen, wiederholungFachlichMoeglich, doppelversandGesperrt, punkte.Length, sperrPunkte, abschlusslage, ergebnis, naechsteAktion, punkte);
    }

    /// <summary>
    /// Flattens the closing decision into one section in the same point format as the Nachlaufbeleg
    /// section, led by the Abschlusslage.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufAbschlussentscheidungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung entscheidung)
    {
        string ergebnis = entscheidung.Punkte.Count == 0 ? entscheidung.Abschlusslage : entscheidung.Abschlusslage + " · " + string.Join(" · ", entscheidung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund} Pflicht {punkt.Pflicht}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-Feldlauf-Abschlussentscheidung", entscheidung.Status, entscheidung.Kurzfassung, ergebnis, entscheidung.NaechsteAktion);
    }

    /// <summary>
    /// Collects what must be reworked before the run can be closed, from three sources in a fixed
    /// order, numbering points consecutively through Count + 1. The list always ends with at least
    /// one point: either an open placeholder or a closing "OK" point.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit ErzeugeFolgebelegFeldlaufAbschlussNacharbeit(FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung entscheidung, FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich nachweisAbgleich, FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung)
    {
        List<FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt> punkte = [];

        // Every rework item whose release status is not "erledigt" (any case) becomes a
        // mandatory-field point. Its status and marker come from the two helper calls.
        foreach (FunkbrueckeBetaFunkspurNacharbeit nacharbeit in funkdatenPruefung.Nacharbeiten.Where(nacharbeit => !nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase)))
        {
            punkte.Add(new FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt(
                punkte.Count + 1,
                "Pflichtfeld",
                StatusFuerAbschlussNacharbeit(nacharbeit),
                nacharbeit.FallNummer,
                $"Fall {nacharbeit.FallNummer:00} {nacharbeit.FallName} / {nacharbeit.ZielEingabefeld}",
                nacharbeit.Pflichtfeld,
                $"{nacharbeit.Bearbeitungsstatus}, {nacharbeit.Freigabestatus}, Fundstelle {nacharbeit.Fundstelle}. {nacharbeit.Eingabehinweis}",
                nacharbeit.NaechsteAktion,
                MarkerFuerAbschlussNacharbeit(nacharbeit)));
        }

        // Adds non-OK proof-comparison points that name a multi-station case not already listed.
        // The check against punkte runs per item as the loop adds points, so a case already listed
        // as a mandatory field, or repeated inside the comparison, appears once. Example: rework
        // items for cases 3 and 7 and comparison points for 7 and 9 skip 7 and make 9 point 3.
        foreach (FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt nachweisPunkt in nachweisAbgleich.Punkte.Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) && punkt.MehrstationsFallNummer is not null && punkte.All(nacharbeit => nacharbeit.MehrstationsFallNummer != punkt.MehrstationsFallNummer)))
        {
            punkte.Add(new FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt(
                punkte.Count + 1,
                "Nachweisabgleich",
                IstSperre(nachweisPunkt.Status) ? "Sperre" : "Warnung",
                nachweisPunkt.MehrstationsFallNummer,
                nachweisPunkt.ZielMehrstationsfall + " / " + nachweisPunkt.ZielEingabefeld,
                "Mehrstationsnachweis",
                nachweisPunkt.GefundenerStatus + ": " + nachweisPunkt.Abgleichnotiz,
                nachweisPunkt.NaechsteAktion,
                "Mehrstations-Ergebnis speichern und Pflichtfeldprüfung erneut ansehen."));
        }

        // Each blocked decision point becomes an "Abschlusssperre" without a case number, so
        // decision blocks are listed here as well.
        foreach (FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt entscheidungPunkt in entscheidung.Punkte.Where(punkt => IstSperre(punkt.Status)))
        {
            punkte.Add(new FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt(
                punkte.Count + 1,
                "Abschlusssperre",
                "Sperre",
                null,
                entscheidungPunkt.Bereich,
                "Sperre",
                entscheidungPunkt.Befund + " Pflicht: " + entscheidungPunkt.Pflicht,
                entscheidungPunkt.NaechsteAktion,
                "Sperre klären, danach Feldlaufkette neu erzeugen."));
        }

        // Applies only when nothing was found and the decision is still open. The number is 1
        // directly because the list is empty.
        if (punkte.Count == 0 && !entscheidung.FeldlaufAbgeschlossen)
        {
            punkte.Add(new FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt(1, "Abschluss offen", "Warnung", null, "Ziel-Fall, Nachlauf und Export", "Abschlussentscheidung", entscheidung.Abschlusslage, entscheidung.NaechsteAktion, "Nachweise ergänzen und Abschlussentscheidung erneut erzeugen."));
        }

        // Reached only for an empty list with a closed decision, so the list is never empty after
        // this step.
        if (punkte.Count == 0)
        {
            punkte.Add(new FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt(1, "Abschluss", "OK", null, "Bericht und Export", "keine offene Nacharbeit", entscheidung.Abschlusslage, "Feldlauf schließen, Bericht und Exportpaket sichern.", "Keine Markierung nötig."));
        }

        // Open points are those whose status text is not "OK", ignoring case.
        int nacharbeitPunkte = punkte.Count(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        int sperrPunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // A block in the decision or the radio data check marks the rework "Sperre" even when no
        // blocked point was listed. An open decision keeps "Warnung" even with no open points.
        string status = sperrPunkte > 0 || IstSperre(entscheidung.Status) || IstSperre(funkdatenPruefung.Status) ? "Sperre" : nacharbeitPunkte > 0 || !entscheidung.FeldlaufAbgeschlossen ? "Warnung" : "OK";
        bool abgeschlossen = status.Equals("OK", StringComparison.OrdinalIgnoreCase) && entscheidung.FeldlaufAbgeschlossen && nacharbeitPunkte == 0;
        string ergebnis = abgeschlossen ? "Feldlauf-Abschlussnacharbeit: keine offenen Ziel-Fall-Werte; Abschluss kann gesichert werden." : $"Feldlauf-Abschlussnacharbeit: {nacharbeitPunkte} offene Punkt(e), {sperrPunkte} blockierend, Abschluss {(entscheidung.FeldlaufAbgeschlossen ? "fachlich möglich" : "noch offen")}.";
        // OrderByDescending on the block flag puts blocked points first, and as a stable sort it
        // keeps list order within each group. The first non-OK point supplies the next action, and
        // the decision's next action is used if none exists. Example: a "Warnung" point 1 and a
        // "Sperre" point 3 yield point 3's action.
        string naechsteAktion = abgeschlossen ? "Abschlussentscheidung, Nachlauf, Bericht und Exportpaket gemeinsam archivieren." : punkte.OrderByDescending(punkt => IstSperre(punkt.Status)).Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)).Select(punkt => punkt.NaechsteAktion).FirstOrDefault() ?? entscheidung.NaechsteAktion;

        return new FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit(status, abgeschlossen, punkte.Count, nacharbeitPunkte, sperrPunkte, ergebnis, naechsteAktion, punkte);
    }

    /// <summary>
    /// Lists every point with category, status, target, mandatory field, finding and marker.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufAbschlussNacharbeitBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit nacharbeit)
    {
        // Unlike the other two section builders, there is no leading situation text, so an empty
        // point list gives an empty result.
        string ergebnis = string.Join(" · ", nacharbeit.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Kategorie} {punkt.Status}: Ziel {punkt.Ziel}, Pflichtfeld {punkt.Pflichtfeld}, Befund {punkt.Befund}, Marker {punkt.Marker}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Folgebeleg-Feldlauf-Abschlussnacharbeit", nacharbeit.Status, nacharbeit.Kurzfassung, ergebnis, nacharbeit.NaechsteAktion);
    }
}
