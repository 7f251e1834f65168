/*
 * Builds the closing stages of a follow-up field run from stage records that were computed
 * earlier: a five-point closing protocol, a seven-step practice protocol and an eight-field live
 * operating mask, plus text report sections for the first two. Each builder fills a fixed array of
 * entries. Each entry's status is copied from an input record or derived from its flags. The
 * builder then counts open and blocking entries, sets an overall Sperre/Warnung/OK status and
 * picks the next action from the first blocking entry, or else the first open one. The closing
 * protocol is an input to the practice protocol, and the practice protocol feeds the live mask, so
 * callers must build them in that order. The methods keep no state of their own.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Merges the closing decision and the rework record into one protocol. A block in either
    /// input, whether from its status or from a positive BlockierendePunkte count, outranks
    /// everything else. "Closed" needs no block and both ready flags. Any other combination leaves
    /// the protocol as a Warnung draft.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll ErzeugeFolgebelegFeldlaufAbschlussprotokoll(
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung entscheidung,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit nacharbeit,
        DateTimeOffset protokollZeit,
        string testleiterRufzeichen,
        string archivpfad)
    {
        // A blank call sign or archive path becomes readable placeholder text, so the point 3 and
        // point 5 texts never show an empty value. Other values are trimmed.
        testleiterRufzeichen = string.IsNullOrWhiteSpace(testleiterRufzeichen) ? "Testleitung offen" : testleiterRufzeichen.Trim();
        archivpfad = string.IsNullOrWhiteSpace(archivpfad) ? "Bericht, Exportpaket und Archivexport noch lokal sichern" : archivpfad.Trim();
        // The ID has one-second resolution and leaves out the UTC offset. Two protocols built
        // within the same second therefore get the same ID. The offset appears only in the point 5
        // closing note.
        var protokollId = $"FB-FELDLAUF-ABSCHLUSS-{protokollZeit:yyyyMMdd-HHmmss}";
        // Counts can block even when both statuses look harmless. For example, a decision with
        // status "Warnung" but BlockierendePunkte = 1 still makes sperre true.
        var sperre = IstSperre(entscheidung.Status) || IstSperre(nacharbeit.Status) || entscheidung.BlockierendePunkte > 0 || nacharbeit.BlockierendePunkte > 0;
        // Closing needs both FeldlaufAbgeschlossen and AbschlussBereit. Either one alone, without
        // a block, still yields the Warnung draft state.
        var geschlossen = !sperre && entscheidung.FeldlaufAbgeschlossen && nacharbeit.AbschlussBereit;
        // Report and export status follow the same three-way rule. statusBerichts goes to point 5
        // and to the overall status; statusExports goes to point 3.
        var statusBerichts = sperre ? "Sperre" : geschlossen ? "OK" : "Warnung";
        var statusExports = sperre ? "Sperre" : geschlossen ? "OK" : "Warnung";
        // Points 1 and 2 copy the input statuses. Points 3 and 5 use the derived statuses. Point 4
        // depends only on DoppelversandGesperrt and is never "Sperre", so a closed protocol can
        // still hold one Warnung point, giving offen = 1 while the status is "OK".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt(
                1,
                "Abschlussentscheidung",
                entscheidung.Status,
                entscheidung.Abschlusslage,
                entscheidung.FeldlaufAbgeschlossen ? "Abschlussentscheidung liegt vor." : "Abschlussentscheidung ist noch offen.",
                entscheidung.FeldlaufAbgeschlossen ? "Abschlussentscheidung mit Nacharbeit und Bericht abgleichen." : entscheidung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt(
                2,
                "Abschlussnacharbeit",
                nacharbeit.Status,
                nacharbeit.Kurzfassung,
                nacharbeit.AbschlussBereit ? "Keine offene Nacharbeit im Abschlussprotokoll." : $"{nacharbeit.OffenePunkte} offene Punkt(e), {nacharbeit.BlockierendePunkte} blockierend.",
                nacharbeit.AbschlussBereit ? "Nacharbeitslage als erledigt im Abschlussprotokoll übernehmen." : nacharbeit.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt(
                3,
                "Bericht und Export",
                statusExports,
                $"Protokoll {protokollId}; Archivziel {archivpfad}.",
                geschlossen ? "Bericht, Exportpaket und Archivexport bilden die Abschlussanlage." : "Bericht und Export bleiben Entwurf, bis Abschlussentscheidung und Nacharbeit bereit sind.",
                geschlossen ? "Abschlussanlage unverändert archivieren und dem Download-/Berichtsstand zuordnen." : "Offene Nachweise ergänzen; danach Bericht und Export erneut erzeugen."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt(
                4,
                "Doppelsendungsschutz",
                entscheidung.DoppelversandGesperrt ? "OK" : "Warnung",
                entscheidung.DoppelversandGesperrt ? "Weitere TX für dieselbe Paket-ID sind gesperrt." : "Doppelsendungsschutz ist noch nicht belegt.",
                "Ein abgeschlossener Feldlauf darf nicht durch erneutes Senden verändert werden.",
                entscheidung.DoppelversandGesperrt ? "Paket-ID im Abschlussprotokoll nicht mehr für neue TX verwenden." : "Vor jedem neuen TX eine neue Startentscheidung erzeugen."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt(
                5,
                "Schlussvermerk",
                statusBerichts,
                geschlossen ? $"Feldlauf geschlossen durch {testleiterRufzeichen} am {protokollZeit:yyyy-MM-dd HH:mm:ss zzz}." : "Feldlauf noch nicht geschlossen; Schlussvermerk bleibt Entwurf.",
                geschlossen ? "Finale Ablage ist zulässig." : "Finale Ablage ist erst nach erledigter Nacharbeit zulässig.",
                geschlossen ? "Abschlussprotokoll zusammen mit Bericht, Exportpaket und Archivexport ablegen." : "Nacharbeit erledigen und Abschlussprotokoll danach neu erzeugen.")
        };
        // Open means any status other than a literal "OK", compared case-insensitively, while
        // blocked is decided by IstSperre. A status that is neither "OK" nor a block counts as
        // open but not blocked.
        var offen = punkte.Count(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var gesperrt = punkte.Count(punkt => IstSperre(punkt.Status));
        // When blocked, points 3 and 5 both carry "Sperre", so the blocked count is at least two
        // on top of any blocked input status. When closed, the summary shows points without a
        // block out of five, for example 5/5.
        var kurz = geschlossen
            ? $"Feldlauf-Abschlussprotokoll: geschlossen, {protokollId}, {punkte.Length - gesperrt}/{punkte.Length} Punkte ohne Sperre."
            : sperre
                ? $"Feldlauf-Abschlussprotokoll: gesperrt, {gesperrt} blockierende Punkt(e), {protokollId} bleibt Entwurf."
                : $"Feldlauf-Abschlussprotokoll: offen, {offen} offene Punkt(e), {protokollId} bleibt Entwurf.";
        // An open closing note joins the two input summaries with one space between them.
        var vermerk = geschlossen
            ? $"Schlussvermerk: Feldlauf {protokollId} ist fachlich geschlossen; kein weiterer TX für denselben Nachweis."
            : $"Schlussvermerk offen: {entscheidung.Abschlusslage} {nacharbeit.Kurzfassung}";
        // Non-OK points are ordered blocking-first. LINQ's OrderByDescending is stable, so ties
        // keep the point order. For example, a blocked decision together with an open rework picks
        // point 1's action. The rework's own action is used only when that selection yields null.
        var naechste = geschlossen
            ? "Abschlussprotokoll zusammen mit Bericht, Exportpaket und Archivexport ablegen."
            : punkte.Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(punkt => IstSperre(punkt.Status))
                .Select(punkt => punkt.NaechsteAktion)
                .FirstOrDefault() ?? nacharbeit.NaechsteAktion;

        // geschlossen fills two separate result flags. The overall status is the report status,
        // not a recount of the points.
        return new FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll(
            statusBerichts,
            geschlossen,
            geschlossen,
            punkte.Length,
            offen,
            gesperrt,
            protokollId,
            kurz,
            vermerk,
            naechste,
            punkte);
    }

    /// <summary>
    /// Turns a closing protocol into a report section. The detail text is the closing note followed
    /// by every point in order.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufAbschlussprotokollBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll protokoll)
    {
        // Point numbers are padded to two digits, so point 3 renders as "03". Points are joined
        // with " · ".
        var punkte = string.Join(" · ", protokoll.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Abschlussprotokoll",
            protokoll.Status,
            protokoll.Kurzfassung,
            $"{protokoll.Schlussvermerk} · {punkte}",
            protokoll.NaechsteAktion);
    }

    /// <summary>
    /// Lays out the whole run as seven operator steps, from the start order through the closing
    /// protocol. Each step has a goal, a concrete action, the required evidence and a fixed failure
    /// reaction. The overall status and the current action come from those steps.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll ErzeugeFolgebelegFeldlaufPraxisprotokoll(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg horchfensterbeleg,
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg sendebeleg,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg nachlaufbeleg,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung entscheidung,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit nacharbeit,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll abschlussprotokoll)
    {
        // Kritisch is derived from the status in one place, so the kritisch count and the ordering
        // below always agree.
        static FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokollSchritt Schritt(
            int nummer,
            string phase,
            string status,
            string bedienziel,
            string handgriff,
            string pflichtnachweis,
            string fehlerreaktion)
            => new(nummer, phase, status, bedienziel, handgriff, pflichtnachweis, fehlerreaktion, IstSperre(status));

        // The send record's package ID is used unless it is blank or one of the two placeholder
        // texts, compared case-insensitively. Otherwise the follow-up record's ID is taken without
        // any further check.
        var paketId = !string.IsNullOrWhiteSpace(sendebeleg.PaketId) && !sendebeleg.PaketId.Equals("keine Paket-ID", StringComparison.OrdinalIgnoreCase) && !sendebeleg.PaketId.Equals("ungültig", StringComparison.OrdinalIgnoreCase)
            ? sendebeleg.PaketId
            : nachlaufbeleg.PaketId;
        // Steps follow the run order. A stage's ready flag selects a concrete instruction as the
        // action; otherwise the stage's own NaechsteAktion is used. The evidence and failure texts
        // are fixed for each step.
        var schritte = new[]
        {
            Schritt(
                1,
                "Startauftrag",
                startauftrag.Status,
                startauftrag.ZielMehrstationsfall,
                startauftrag.StartauftragBereit ? $"{startauftrag.Startbefehl} Danach Horchfenster unmittelbar vor TX prüfen." : startauftrag.NaechsteAktion,
                "Ziel-Fall, Startbefehl und Horchfensterpflicht müssen vor dem ersten TX sichtbar sein.",
                "Nicht senden; Startauftrag neu erzeugen und Ziel-Fall prüfen."),
            Schritt(
                2,
                "Vor-TX-Horchfenster",
                horchfensterbeleg.Status,
                horchfensterbeleg.Kanallage,
                horchfensterbeleg.SendenJetztErlaubt ? "Freien FB1-Horchfensterbeleg vorlesen, Paket freigeben und Paket-ID notieren." : horchfensterbeleg.NaechsteAktion,
                "Nur ein aktueller freier FB1-Horchfensterbeleg erlaubt den Sendeschritt; RX-Pegel allein zählt nicht.",
                "Nicht senden; Restwartezeit oder erneutes Horchen abwarten."),
            Schritt(
                3,
                "Sendebeleg",
                sendebeleg.Status,
                sendebeleg.Sendelage,
                sendebeleg.SendebelegBereit ? $"Paket {paketId} senden oder beobachteten Empfang mit derselben Paket-ID erfassen." : sendebeleg.NaechsteAktion,
                "Paket-ID, Sequenz, Typ, Absender, Empfänger und ACK-Pflicht müssen zum Ziel-Fall passen.",
                "TX abbrechen; Paketrahmen, Warteschlange und Horchfenster erneut prüfen."),
            Schritt(
                4,
                "Nachlauf",
                nachlaufbeleg.Status,
                nachlaufbeleg.Nachlauflage,
                nachlaufbeleg.VersuchGesichert ? "ACK/NACK, Route/Hop, Gegenstation, Ziel-Fall, Bericht und Export gemeinsam sichern." : nachlaufbeleg.NaechsteAktion,
                "Nach dem Lauf müssen Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis belegt sein.",
                "Ziel-Fall ergänzen, Nachweisabgleich neu erzeugen und keinen Doppelversand starten."),
            Schritt(
                5,
                "Abschlussentscheidung",
                entscheidung.Status,
                entscheidung.Abschlusslage,
                entscheidung.FeldlaufAbgeschlossen ? "Abschlussentscheidung übernehmen und Doppelsendungsschutz bestätigen." : entscheidung.NaechsteAktion,
                "Die Testleitung braucht eine eindeutige Entscheidung: schließen, nacharbeiten oder sperren.",
                "Abschluss nicht freigeben; Startauftrag bis Nachlauf erneut prüfen."),
            Schritt(
                6,
                "Abschlussnacharbeit",
                nacharbeit.Status,
                nacharbeit.Kurzfassung,
                nacharbeit.AbschlussBereit ? "Nacharbeit als erledigt übernehmen und Abschlussprotokoll erzeugen." : nacharbeit.NaechsteAktion,
                "Alle offenen Ziel-Fall-Werte müssen mit Eingabefeld, Befund und Marker geklärt sein.",
                "Offene Pflichtfelder im Ziel-Fall ergänzen; Abschlussprotokoll bleibt Entwurf."),
            Schritt(
                7,
                "Abschlussprotokoll",
                abschlussprotokoll.Status,
                abschlussprotokoll.Schlussvermerk,
                abschlussprotokoll.FeldlaufGeschlossen ? "Abschlussprotokoll, Bericht, Exportpaket und Archivexport unverändert ablegen." : abschlussprotokoll.NaechsteAktion,
                "Protokoll-ID, Testleiterbezug, Archivziel, Doppelsendungsschutz und Schlussvermerk müssen zusammenpassen.",
                "Abschlussanlage nicht final ablegen; Nacharbeit schließen und Protokoll neu erzeugen.")
        };
        // Open steps are counted with IstOk, not with the literal "OK" comparison used by the
        // closing protocol.
        var offen = schritte.Count(schritt => !IstOk(schritt.Status));
        var kritisch = schritte.Count(schritt => schritt.Kritisch);
        // Any critical step forces "Sperre", even when the other six steps are OK.
        var status = kritisch > 0 ? "Sperre" : offen > 0 ? "Warnung" : "OK";
        // Practice readiness tolerates open warnings. It needs only zero critical steps and a
        // ready start order.
        var praxisbereit = kritisch == 0 && startauftrag.StartauftragBereit;
        // Picks the first critical step, or else the lowest-numbered open step. For example, with
        // step 2 blocked and step 3 open, the result is "02 Vor-TX-Horchfenster: …" followed by
        // step 2's action. The fixed closing text applies only when every step passes IstOk.
        var ersteAktion = schritte
            .Where(schritt => !IstOk(schritt.Status))
            .OrderByDescending(schritt => schritt.Kritisch)
            .ThenBy(schritt => schritt.Nummer)
            .Select(schritt => $"{schritt.Nummer:00} {schritt.Phase}: {schritt.Handgriff}")
            .FirstOrDefault() ?? "Feldlauf abgeschlossen: Abschlussprotokoll, Bericht, Exportpaket und Archivexport ablegen.";
        // A compact sequence of number, phase and status for every step. The report section reuses
        // it as its prefix.
        var bedienfolge = string.Join(" · ", schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase} {schritt.Status}"));
        // The non-OK summary also contains the current action, so one line tells the operator what
        // to do next.
        var kurz = status.Equals("OK", StringComparison.OrdinalIgnoreCase)
            ? $"Feldlauf-Praxisprotokoll: {startauftrag.ZielMehrstationsfall}, Paket {paketId}, alle {schritte.Length} Schritte abgeschlossen."
            : $"Feldlauf-Praxisprotokoll: {startauftrag.ZielMehrstationsfall}, Paket {paketId}, {offen} offen, {kritisch} kritisch. Aktueller Handgriff: {ersteAktion}";

        // SchritteLength is always 7 here. offen and kritisch are the counts from above.
        return new FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll(
            status,
            praxisbereit,
            schritte.Length,
            offen,
            kritisch,
            paketId,
            startauftrag.ZielMehrstationsfall,
            kurz,
            ersteAktion,
            bedienfolge,
            schritte);
    }

    /// <summary>
    /// Report section for the practice protocol. It starts with the compact sequence and then
    /// repeats each step with its goal, action and required evidence.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufPraxisprotokollBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll protokoll)
    {
        var schritte = string.Join(" · ", protokoll.SchritteListe.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase} {schritt.Status}: Ziel {schritt.Bedienziel}, Handgriff {schritt.Handgriff}, Nachweis {schritt.Pflichtnachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Praxisprotokoll",
            protokoll.Status,
            protokoll.Kurzfassung,
            $"{protokoll.Bedienfolge} · {schritte}",
            protokoll.AktuellerHandgriff);
    }

    /// <summary>
    /// Condenses the live state into eight operator fields: target case, target station, listen
    /// window, send release, package ID, ACK/NACK, route and current action. The practice
    /// protocol's current action becomes the leading instruction.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske ErzeugeFolgebelegFeldlaufLiveBedienmaske(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg horchfensterbeleg,
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg sendebeleg,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg nachlaufbeleg,
        FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll praxisprotokoll)
    {
        // An empty or blank value is shown as "offen", so no mask field appears empty.
        static FunkbrueckeBetaFolgebelegFeldlaufLiveBedienfeld Feld(
            int nummer,
            string feld,
            string status,
            string wert,
            string bedienhinweis,
            string nachweis)
            => new(nummer, feld, status, string.IsNullOrWhiteSpace(wert) ? "offen" : wert, bedienhinweis, nachweis);
        // The target station is derived from the start order alone.
        var zielstation = ErmittleLiveBedienmaskeZielstation(startauftrag);
        // Tries the send record's ID first, then the follow-up record's ID, each only if
        // IstGueltigePaketId accepts it. The practice protocol's ID is the final fallback and is
        // not checked again here.
        var paketId = IstGueltigePaketId(sendebeleg.PaketId) ? sendebeleg.PaketId : IstGueltigePaketId(nachlaufbeleg.PaketId) ? nachlaufbeleg.PaketId : praxisprotokoll.PaketId;
        // Sending is released only when both records allow it and neither is blocked. Either
        // blocked status vetoes the release even when both flags are set.
        var sendenFrei = horchfensterbeleg.SendenJetztErlaubt && sendebeleg.PaketSendenErlaubt && !IstSperre(horchfensterbeleg.Status) && !IstSperre(sendebeleg.Status);
        // A block in either record turns a refused release into "Sperre"; any other refusal is a
        // "Warnung".
        var sendenStatus = sendenFrei ? "OK" : IstSperre(horchfensterbeleg.Status) || IstSperre(sendebeleg.Status) ? "Sperre" : "Warnung";
        // The middle text covers a free listen window whose package or send record is not yet
        // cleared.
        var sendenWert = sendenFrei ? "TX nur für das belegte FB1/Mesh-Paket freigegeben." : horchfensterbeleg.SendenJetztErlaubt ? "Horchfenster frei; Paketrahmen oder Sendebeleg noch prüfen." : "TX bleibt bis zum freien Horchfenster und gültigen Paketbeleg gesperrt.";
        var nachlaufStatus = nachlaufbeleg.VersuchGesichert ? "OK" : IstSperre(nachlaufbeleg.Status) ? "Sperre" : "Warnung";
        // The ACK/NACK and route texts have three steps: secured, recordable but still open, or
        // waiting for a valid send record.
        var ackNackWert = nachlaufbeleg.VersuchGesichert ? "ACK/NACK gesichert." : nachlaufbeleg.NachlaufBelegbar ? "ACK/NACK offen; nach dem Lauf Ziel-Fall ergänzen." : "ACK/NACK wartet auf gültigen Sendebeleg.";
        var routeWert = nachlaufbeleg.VersuchGesichert ? "Route/Hop gesichert." : nachlaufbeleg.NachlaufBelegbar ? "Route/Hop offen; nach dem Lauf Ziel-Fall ergänzen." : "Route/Hop wartet auf gültigen Sendebeleg.";
        // Fields 1 and 2 share the start order's status, and fields 6 and 7 share nachlaufStatus.
        // A blocked start order or follow-up record therefore counts twice as critical. Field 5 is
        // at worst a Warnung.
        var felder = new[]
        {
            Feld(1, "Ziel-Fall", startauftrag.StartauftragBereit ? "OK" : startauftrag.Status, startauftrag.ZielMehrstationsfall, startauftrag.StartauftragBereit ? "Ziel-Fall geöffnet halten und nur diesen Feldlauf befüllen." : startauftrag.NaechsteAktion, "Der Startauftrag muss den Ziel-Fall vor TX eindeutig nennen."),
            Feld(2, "Zielstation", startauftrag.StartauftragBereit ? "OK" : startauftrag.Status, zielstation, "Zielstation laut vorlesen und mit Gegenstation/Fall abgleichen.", "Die Zielstation muss zur aktuellen Mehrstationsaufgabe passen."),
            Feld(3, "Horchfenster", horchfensterbeleg.Status, horchfensterbeleg.Kanallage, horchfensterbeleg.SendenJetztErlaubt ? "Freien FB1-Horchfensterbeleg unmittelbar vor TX bestätigen." : horchfensterbeleg.NaechsteAktion, "Nur ein aktueller freier FB1-Beleg erlaubt TX; RX-Pegel allein zählt nicht."),
            Feld(4, "Sendefreigabe", sendenStatus, sendenWert, sendenFrei ? "Genau dieses Paket senden oder beobachteten Empfang erfassen." : "Nicht senden; zuerst Horchfenster, Paketrahmen und Sendebeleg klären.", "Sendefreigabe braucht freies Horchfenster und gültiges FB1/Mesh-Paket."),
            Feld(5, "Paket-ID", IstGueltigePaketId(paketId) ? "OK" : "Warnung", paketId, IstGueltigePaketId(paketId) ? "Paket-ID nach TX unverändert in Ziel-Fall, Nachlauf und Archiv verwenden." : "Paket-ID erst nach gültigem FB1-Rahmen übernehmen.", "Paket-ID muss in Sendebeleg, ACK/NACK, Route und Archiv wieder auftauchen."),
            Feld(6, "ACK/NACK", nachlaufStatus, ackNackWert, nachlaufbeleg.VersuchGesichert ? "ACK/NACK-Beleg sichern und keinen Doppelversand starten." : nachlaufbeleg.NaechsteAktion, "Nach dem Lauf muss ACK, NACK oder Timeout beim selben Paket notiert sein."),
            Feld(7, "Route/Hop", nachlaufStatus, routeWert, nachlaufbeleg.VersuchGesichert ? "Route-/Hop-Beleg mit Ziel-Fall und Export sichern." : "Route/Hop, Gegenstation, Codec und Archivnachweis ergänzen.", "Mesh-Route, Hop oder Direktverbindung müssen zum Paket passen."),
            Feld(
                8,
                "Aktueller Handgriff",
                praxisprotokoll.Status,
                praxisprotokoll.AktuellerHandgriff,
                praxisprotokoll.Praxisbereit ? "Aktuellen Handgriff ausführen und Abschlussbeleg sichern." : praxisprotokoll.AktuellerHandgriff,
                "Der Handgriff kommt aus dem Praxisprotokoll und ist die führende Live-Anweisung.")
        };
        // Open fields are judged by IstFeldstatusOk, while critical fields are judged by
        // IstSperre.
        var offen = felder.Count(feld => !IstFeldstatusOk(feld.Status));
        var kritisch = felder.Count(feld => IstSperre(feld.Status));
        var status = kritisch > 0 ? "Sperre" : offen > 0 ? "Warnung" : "OK";
        // Live readiness is stricter than practice readiness. It also needs a secured attempt and
        // no blocking field.
        var bereit = praxisprotokoll.Praxisbereit && nachlaufbeleg.VersuchGesichert && kritisch == 0;
        // Returns the first critical field's hint, or else the lowest-numbered open field's hint.
        // For example, a blocked start order yields field 1's hint, which is the start order's
        // NaechsteAktion. No number prefix is added, unlike in the practice protocol.
        var ersteAktion = felder
            .Where(feld => !IstFeldstatusOk(feld.Status))
            .OrderByDescending(feld => IstSperre(feld.Status))
            .ThenBy(feld => feld.Nummer)
            .Select(feld => feld.Bedienhinweis)
            .FirstOrDefault() ?? "Feldlauf live beobachten, Abschlussprotokoll ablegen und keinen Doppelversand starten.";
        // The summary always names the target case, station and package, so the operator can check
        // them even when the mask is green.
        var kurz = status.Equals("OK", StringComparison.OrdinalIgnoreCase)
            ? $"Feldlauf-Live-Bedienmaske: {startauftrag.ZielMehrstationsfall}, Ziel {zielstation}, Paket {paketId}, alle Kernfelder grün."
            : $"Feldlauf-Live-Bedienmaske: {startauftrag.ZielMehrstationsfall}, Ziel {zielstation}, Paket {paketId}, {offen} offen, {kritisch} kritisch.";
        // The send release and the overall readiness are returned as separate flags. The practice
        // protocol's current action is passed on unchanged next to this mask's own first action.
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske(
            status,
            sendenFrei,
            bereit,
            felder.Length,
            offen,
            kritisch,
            startauftrag.ZielMehrstationsfall,
            zielstation,
            paketId,
            horchfensterbeleg.Kanallage,
            sendenWert,
            ackNackWert,
            routeWert,
            praxisprotokoll.AktuellerHandgriff,
            kurz,
            ersteAktion,
            felder);
    }
}
