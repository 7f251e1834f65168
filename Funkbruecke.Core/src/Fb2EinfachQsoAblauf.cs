/*
 * Turns a snapshot of the station's current state (`lage`) into a screen-ready status report for a
 * simple FB2 QSO. `Bewerte` first picks exactly one phase from a fixed priority order. It then
 * resolves a display name for the other station and a sequence text, and builds the status texts,
 * five step entries and four practice indicators from that same phase. Every helper is a pure
 * function of the phase and the snapshot, and nothing is kept between calls. The record comes out
 * of `ErzeugeStatus` with empty lists, which are filled in afterwards.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zusammenfassung des sichtbaren FB2-QSO-Baukasten-Ablaufs.
/// </summary>
/// <param name="Phase">Aktuelle Produktphase.</param>
/// <param name="Status">Kurzer Statuszustand für die Oberfläche.</param>
/// <param name="Detail">Begründende Oberflächenmeldung.</param>
/// <param name="NaechsteAktion">Nächste sinnvolle Aktion ohne Codeelemente.</param>
/// <param name="Primaeraktion">Sichtbare Hauptaktion.</param>
/// <param name="Sekundaeraktion">Sichtbare Nebenaktion.</param>
/// <param name="IstAbgeschlossen">Ob das FB2-QSO abgeschlossen ist.</param>
/// <param name="BrauchtWiederholung">Ob eine Wiederholung benötigt wird.</param>
/// <param name="Schritte">Ablaufschritte.</param>
/// <param name="Praxisanzeigen">Kurze Praxisanzeigen.</param>
public sealed record Fb2EinfachQsoAblaufStatus(
    Fb2EinfachQsoBedienphase Phase,
    string Status,
    string Detail,
    string NaechsteAktion,
    string Primaeraktion,
    string Sekundaeraktion,
    bool IstAbgeschlossen,
    bool BrauchtWiederholung,
    IReadOnlyList<Fb2EinfachQsoAblaufSchritt> Schritte,
    IReadOnlyList<Fb2EinfachQsoPraxisanzeige> Praxisanzeigen);

/// <summary>
/// Ordnet vorhandene FunkBrücke-Zustände dem neuen FB2-QSO-Baukasten zu.
/// </summary>
public static class Fb2EinfachQsoAblaufPruefung
{
    /// <summary>
    /// Bewertet die Bedienlage für den neuen FB2-QSO-Baukasten.
    /// </summary>
    /// <param name="lage">Erfasste Lage.</param>
    /// <returns>Bereinigter Statusbericht.</returns>
    public static Fb2EinfachQsoAblaufStatus Bewerte(Fb2EinfachQsoAblaufLage lage)
    {
        // A null snapshot throws `ArgumentNullException` before any evaluation starts.
        ArgumentNullException.ThrowIfNull(lage);

        // The phase is computed once and handed to every builder, so the headline, steps and
        // indicators can never disagree about where the QSO stands.
        var phase = BestimmePhase(lage);
        var gegenstation = BestimmeGegenstation(lage);
        var sequenz = BestimmeSequenzText(lage);

        var status = ErzeugeStatus(phase, lage, gegenstation, sequenz);
        var schritte = ErzeugeSchritte(phase, lage);
        var praxisanzeigen = ErzeugePraxisanzeigen(phase, lage);
        // `NeuerStatus` always creates the record with two empty lists. This with-expression swaps
        // in the real lists and leaves every other field exactly as `ErzeugeStatus` set it.
        return status with
        {
            Schritte = schritte,
            Praxisanzeigen = praxisanzeigen
        };
    }

    /// <summary>
    /// The checks run in priority order and the first match wins. For example, an active PTT while
    /// `QsoZustand` is already `Bestaetigt` still yields `Sendet`, because the transmit check comes
    /// first. When `QsoZustand` is null, every `?.` comparison below is false, so only the
    /// flag-based branches can match.
    /// </summary>
    private static Fb2EinfachQsoBedienphase BestimmePhase(Fb2EinfachQsoAblaufLage lage)
    {
        if (lage.PttAktiv || lage.SendepfadLaeuft)
        {
            return Fb2EinfachQsoBedienphase.Sendet;
        }

        // `Verworfen` is tested before the completion check. A discarded state is therefore
        // reported as `Fehler` even if `Abgeschlossen` is also true.
        if (lage.QsoZustand?.Phase == Fb2DirektQsoPhase.Verworfen)
        {
            return Fb2EinfachQsoBedienphase.Fehler;
        }

        // The `== true` is needed because `?.` yields `bool?`. A missing QSO state counts as not
        // completed rather than failing to compile or throwing.
        if (lage.QsoZustand?.Abgeschlossen == true || lage.QsoZustand?.Phase == Fb2DirektQsoPhase.Bestaetigt)
        {
            return Fb2EinfachQsoBedienphase.Bestaetigt;
        }

        if (lage.QsoZustand?.WiederholungNoetig == true || lage.QsoZustand?.Phase == Fb2DirektQsoPhase.WiederholungNoetig)
        {
            return Fb2EinfachQsoBedienphase.Wiederholen;
        }

        // A queued reply job outranks a received frame. Once the reply for a received message has
        // been queued, the phase moves on from `NachrichtEmpfangen` to `AntwortBereit` even if the
        // frame is still present.
        if (lage.Fb2AntwortAuftragVorhanden)
        {
            return Fb2EinfachQsoBedienphase.AntwortBereit;
        }

        // A received frame only counts as a message for this station when both flags are set. A
        // frame for someone else skips this branch and can end up in `Beobachten` further down.
        if (lage.Fb2EmpfangenerPaketrahmenVorhanden
            && lage.Fb2EmpfangenerPaketrahmenAnEigeneStation)
        {
            return Fb2EinfachQsoBedienphase.NachrichtEmpfangen;
        }

        // Either an open transmitted job or the QSO state's own waiting phase is enough. Both rank
        // above a send-ready job, so a sent message is not reported as sendable again.
        if (lage.Fb2OffenerAuftragVorhanden || lage.QsoZustand?.Phase == Fb2DirektQsoPhase.WartetAufAntwort)
        {
            return Fb2EinfachQsoBedienphase.WartetAufAntwort;
        }

        if (lage.Fb2SendebereiterAuftragVorhanden)
        {
            return Fb2EinfachQsoBedienphase.Sendebereit;
        }

        // Text and a valid target are both required. Text with an invalid target falls through to
        // `Beobachten` or `Bereit`, where step 1 can still show "bereit".
        if (lage.TextVorhanden && lage.ZielGueltig)
        {
            return Fb2EinfachQsoBedienphase.NachrichtVorbereiten;
        }

        // A frame not addressed to this station lands here, but only if no job, reply or prepared
        // message took precedence above.
        if (lage.Fb2EmpfangenerPaketrahmenVorhanden || lage.QsoZustand?.Phase == Fb2DirektQsoPhase.Beobachtet)
        {
            return Fb2EinfachQsoBedienphase.Beobachten;
        }

        // Reached when no flag or QSO phase matched, for example right after start with an empty
        // form.
        return Fb2EinfachQsoBedienphase.Bereit;
    }

    private static Fb2EinfachQsoAblaufStatus ErzeugeStatus(
        Fb2EinfachQsoBedienphase phase,
        Fb2EinfachQsoAblaufLage lage,
        string gegenstation,
        string sequenz)
    {
        // One status per phase, with the resolved counterpart name and sequence text interpolated
        // into the strings. The discard arm covers `Bereit`, whose texts switch on
        // `AudioEingangAktiv`. For `Sendebereit`, `KanalBereit` chooses between the waiting and
        // the ready wording. For `Fehler`, the detail comes from `QsoZustand.Detail` when that is
        // non-null, otherwise from a fixed text.
        return phase switch
        {
            Fb2EinfachQsoBedienphase.NachrichtVorbereiten => NeuerStatus(
                phase,
                "Nachricht bereit zum Vormerken.",
                $"Text und Ziel {gegenstation} sind vorhanden.",
                "Nachricht in die Warteschlange legen; danach übernimmt FunkBrücke RX, Kanalprüfung und TX automatisch.",
                "In Warteschlange",
                "RX laufen lassen"),
            Fb2EinfachQsoBedienphase.Sendebereit => NeuerStatus(
                phase,
                $"Nachricht an {gegenstation} wartet auf die Sendeautomatik.",
                lage.KanalBereit
                    ? "Kanal ist frei geprüft; der Sendemotor darf den Auftrag automatisch übernehmen."
                    : "Die Automatik wartet auf Kanal-frei-Prüfung, FB1-Horchfenster und laufenden RX.",
                lage.KanalBereit
                    ? "Empfang laufen lassen; FunkBrücke sendet automatisch und wartet danach auf OK oder Wiederholen."
                    : "RX und Kanalprüfung laufen lassen; die Automatik sendet erst bei freiem Kanal.",
                "Automatik prüfen",
                "RX laufen lassen"),
            Fb2EinfachQsoBedienphase.Sendet => NeuerStatus(
                phase,
                "Sendung läuft.",
                "PTT oder Audio-Sendeweg ist aktiv.",
                "Sendung nicht erneut auslösen; PTT aus und Rückkehr zum Empfang abwarten.",
                "Abwarten",
                "Not-Aus"),
            Fb2EinfachQsoBedienphase.WartetAufAntwort => NeuerStatus(
                phase,
                $"Warte auf OK oder Wiederholen von {gegenstation}.",
                $"Gesendete FB2-Nachricht {sequenz} ist offen.",
                "Empfang laufen lassen; OK, Wiederholen und Timeout werden automatisch zugeordnet.",
                "RX laufen lassen",
                "Wiederholung prüfen"),
            Fb2EinfachQsoBedienphase.NachrichtEmpfangen => NeuerStatus(
                phase,
                $"Nachricht von {gegenstation} empfangen.",
                $"FB2-Nachricht {sequenz} ist dieser Station zugeordnet.",
                "FunkBrücke bereitet die passende Rückmeldung automatisch vor und legt sie in die Warteschlange.",
                "Antwortlage prüfen",
                "RX laufen lassen"),
            Fb2EinfachQsoBedienphase.AntwortBereit => NeuerStatus(
                phase,
                $"Antwort an {gegenstation} wartet auf die Sendeautomatik.",
                "OK oder Wiederholen liegt in der Warteschlange und wird automatisch nach freiem Kanal gesendet.",
                "RX und Kanalprüfung laufen lassen; danach ist die Gegenstation wieder am Zug.",
                "Automatik prüfen",
                "Warteschlange prüfen"),
            Fb2EinfachQsoBedienphase.Bestaetigt => NeuerStatus(
                phase,
                $"OK von {gegenstation} empfangen.",
                $"FB2-QSO {sequenz} ist abgeschlossen.",
                "Nächste Nachricht schreiben oder im Empfang bleiben.",
                "Neue Nachricht",
                "RX laufen lassen",
                istAbgeschlossen: true),
            Fb2EinfachQsoBedienphase.Wiederholen => NeuerStatus(
                phase,
                $"{gegenstation} fordert Wiederholen.",
                $"Die Gegenstation konnte die FB2-Nachricht {sequenz} nicht sicher übernehmen.",
                "FunkBrücke legt die Wiederholung automatisch in die Warteschlange, sobald ein wiederholbarer Rahmen vorhanden ist.",
                "Automatik prüfen",
                "Text prüfen",
                brauchtWiederholung: true),
            Fb2EinfachQsoBedienphase.Beobachten => NeuerStatus(
                phase,
                "Fremdes FB2-QSO gehört.",
                "Die empfangene Nachricht ist nicht für diese Station bestimmt.",
                "Nicht antworten; Empfang weiterlaufen lassen.",
                "RX laufen lassen",
                "Problem prüfen"),
            Fb2EinfachQsoBedienphase.Fehler => NeuerStatus(
                phase,
                "FB2-Rahmen nicht übernommen.",
                lage.QsoZustand?.Detail ?? "Der empfangene Rahmen war nicht sicher auswertbar.",
                "Empfang, Frequenz und Modus prüfen; Wiederholen wird automatisch vorbereitet, wenn der Bezug eindeutig ist.",
                "RX prüfen",
                "Wiederholen"),
            _ => NeuerStatus(
                phase,
                "Bereit für ein FB2-QSO.",
                lage.AudioEingangAktiv
                    ? "Empfang läuft; Nachricht kann geschrieben oder ein fremdes FB2-Signal empfangen werden."
                    : "Audioeingang ist noch nicht aktiv.",
                lage.AudioEingangAktiv
                    ? "Nachricht schreiben und Zielstation wählen oder weiter empfangen."
                    : "Audioeingang starten, dann Nachricht schreiben oder empfangen.",
                lage.AudioEingangAktiv ? "Nachricht schreiben" : "RX starten",
                lage.AudioEingangAktiv ? "RX läuft" : "Nachricht schreiben")
        };
    }

    /// <summary>
    /// The two flags default to false. Only the `Bestaetigt` and `Wiederholen` arms in
    /// `ErzeugeStatus` set one of them, through named arguments.
    /// </summary>
    private static Fb2EinfachQsoAblaufStatus NeuerStatus(
        Fb2EinfachQsoBedienphase phase,
        string status,
        string detail,
        string naechsteAktion,
        string primaeraktion,
        string sekundaeraktion,
        bool istAbgeschlossen = false,
        bool brauchtWiederholung = false)
    {
        // Both lists start empty so that every caller gets a complete record. `Bewerte` replaces
        // them; any other caller would see no steps or indicators.
        return new Fb2EinfachQsoAblaufStatus(
            phase,
            status,
            detail,
            naechsteAktion,
            primaeraktion,
            sekundaeraktion,
            istAbgeschlossen,
            brauchtWiederholung,
            [],
            []);
    }

    /// <summary>
    /// Always five steps in fixed order. Each label "1" to "5" matches the integer passed to
    /// `StatusFuerSchritt`, so renumbering one without the other would mark the wrong step as
    /// current.
    /// </summary>
    private static IReadOnlyList<Fb2EinfachQsoAblaufSchritt> ErzeugeSchritte(Fb2EinfachQsoBedienphase phase, Fb2EinfachQsoAblaufLage lage)
    {
        return
        [
            new Fb2EinfachQsoAblaufSchritt(
                "1",
                "Nachricht schreiben",
                StatusFuerSchritt(phase, 1, lage),
                "Text und Zielstation festlegen."),
            new Fb2EinfachQsoAblaufSchritt(
                "2",
                "Sendeautomatik",
                StatusFuerSchritt(phase, 2, lage),
                "Warteschlange, RX und Kanalprüfung laufen lassen."),
            new Fb2EinfachQsoAblaufSchritt(
                "3",
                "Antwort abwarten",
                StatusFuerSchritt(phase, 3, lage),
                "Empfang laufen lassen."),
            new Fb2EinfachQsoAblaufSchritt(
                "4",
                "OK oder Wiederholen",
                StatusFuerSchritt(phase, 4, lage),
                "Gegenstation bestätigt oder fordert Wiederholung."),
            new Fb2EinfachQsoAblaufSchritt(
                "5",
                "Abschluss",
                StatusFuerSchritt(phase, 5, lage),
                "QSO abschließen oder Wiederholung automatisch einreihen.")
        ];
    }

    /// <summary>
    /// Always four indicators. Receive depends only on `AudioEingangAktiv`, TX on the phase and
    /// channel readiness, and Antwort and Abschluss on the phase alone.
    /// </summary>
    private static IReadOnlyList<Fb2EinfachQsoPraxisanzeige> ErzeugePraxisanzeigen(
        Fb2EinfachQsoBedienphase phase,
        Fb2EinfachQsoAblaufLage lage)
    {
        return
        [
            new Fb2EinfachQsoPraxisanzeige(
                "Empfang",
                lage.AudioEingangAktiv ? "bereit" : "aus",
                lage.AudioEingangAktiv
                    ? "Audio-RX läuft; FB2-Pakete können übernommen werden."
                    : "Audio-RX starten, bevor ein automatischer Ablauf sinnvoll ist."),
            new Fb2EinfachQsoPraxisanzeige(
                "TX",
                TxStatus(phase, lage),
                TxHinweis(phase, lage)),
            new Fb2EinfachQsoPraxisanzeige(
                "Antwort",
                AntwortStatus(phase),
                AntwortHinweis(phase)),
            new Fb2EinfachQsoPraxisanzeige(
                "Abschluss",
                AbschlussStatus(phase),
                AbschlussHinweis(phase))
        ];
    }

    /// <summary>
    /// The guarded `Sendebereit` arm must stay above the unguarded one because the first matching
    /// arm wins. `Sendebereit` with a busy channel gives "wartet auf freie Frequenz", with a free
    /// one "sendebereit".
    /// </summary>
    private static string TxStatus(Fb2EinfachQsoBedienphase phase, Fb2EinfachQsoAblaufLage lage)
    {
        return phase switch
        {
            Fb2EinfachQsoBedienphase.Sendet => "sendet",
            Fb2EinfachQsoBedienphase.Sendebereit when !lage.KanalBereit => "wartet auf freie Frequenz",
            Fb2EinfachQsoBedienphase.Sendebereit => "sendebereit",
            Fb2EinfachQsoBedienphase.NachrichtVorbereiten => "wartet auf Warteschlange",
            Fb2EinfachQsoBedienphase.AntwortBereit => "Antwort wartet",
            _ => "inaktiv"
        };
    }

    /// <summary>
    /// Uses the same arms and order as `TxStatus`, so each status word gets the hint that belongs
    /// to it. Adding a case to one switch without the other would pair mismatched texts.
    /// </summary>
    private static string TxHinweis(Fb2EinfachQsoBedienphase phase, Fb2EinfachQsoAblaufLage lage)
    {
        return phase switch
        {
            Fb2EinfachQsoBedienphase.Sendet => "Sendeweg läuft; nicht erneut auslösen und Not-Aus erreichbar halten.",
            Fb2EinfachQsoBedienphase.Sendebereit when !lage.KanalBereit => "Auftrag bleibt in der Warteschlange, bis Kanal und Horchfenster frei sind.",
            Fb2EinfachQsoBedienphase.Sendebereit => "Auftrag darf automatisch senden; der Nutzer drückt keine manuelle Sendetaste.",
            Fb2EinfachQsoBedienphase.NachrichtVorbereiten => "Nachricht zuerst in die Warteschlange legen.",
            Fb2EinfachQsoBedienphase.AntwortBereit => "OK oder Wiederholen wird nach freiem Kanal automatisch gesendet.",
            _ => "Kein aktiver TX-Auftrag."
        };
    }

    /// <summary>
    /// Phases not listed here (`Bereit`, `NachrichtVorbereiten`, `Sendebereit`, `Sendet`,
    /// `Beobachten`) all report "offen".
    /// </summary>
    private static string AntwortStatus(Fb2EinfachQsoBedienphase phase)
    {
        return phase switch
        {
            Fb2EinfachQsoBedienphase.WartetAufAntwort => "wartet auf Antwort",
            Fb2EinfachQsoBedienphase.NachrichtEmpfangen => "Antwort wird vorbereitet",
            Fb2EinfachQsoBedienphase.AntwortBereit => "Antwort in Warteschlange",
            Fb2EinfachQsoBedienphase.Bestaetigt => "OK empfangen",
            Fb2EinfachQsoBedienphase.Wiederholen => "Wiederholen empfangen",
            Fb2EinfachQsoBedienphase.Fehler => "prüfen",
            _ => "offen"
        };
    }

    /// <summary>
    /// Shares its phase list with `AntwortStatus`, so every listed phase gets a matching
    /// explanation and the rest get the generic "no reply expected" text.
    /// </summary>
    private static string AntwortHinweis(Fb2EinfachQsoBedienphase phase)
    {
        return phase switch
        {
            Fb2EinfachQsoBedienphase.WartetAufAntwort => "Empfang laufen lassen; OK, Wiederholen und Timeout werden automatisch zugeordnet.",
            Fb2EinfachQsoBedienphase.NachrichtEmpfangen => "Die passende Rückmeldung wird über die Warteschlange vorbereitet.",
            Fb2EinfachQsoBedienphase.AntwortBereit => "Die Antwort wartet auf freie Frequenz und Sendeautomatik.",
            Fb2EinfachQsoBedienphase.Bestaetigt => "Das direkte FB2-QSO ist abgeschlossen.",
            Fb2EinfachQsoBedienphase.Wiederholen => "Wiederholung wird über die Warteschlange vorbereitet, sofern der Bezug eindeutig ist.",
            Fb2EinfachQsoBedienphase.Fehler => "Empfang, Frequenz, Modus und CRC prüfen.",
            _ => "Noch keine passende Antwort erwartet."
        };
    }

    /// <summary>
    /// Only the three terminal-looking phases produce a distinct closing state. Everything else,
    /// including `Sendet`, shows "offen".
    /// </summary>
    private static string AbschlussStatus(Fb2EinfachQsoBedienphase phase)
    {
        return phase switch
        {
            Fb2EinfachQsoBedienphase.Bestaetigt => "abgeschlossen",
            Fb2EinfachQsoBedienphase.Wiederholen => "Wiederholung nötig",
            Fb2EinfachQsoBedienphase.Fehler => "Fehler",
            _ => "offen"
        };
    }

    /// <summary>
    /// Uses the same three cases as `AbschlussStatus`. `Fehler` explicitly says the run must not
    /// count as proof, while `Bestaetigt` allows saving it.
    /// </summary>
    private static string AbschlussHinweis(Fb2EinfachQsoBedienphase phase)
    {
        return phase switch
        {
            Fb2EinfachQsoBedienphase.Bestaetigt => "Nächste Nachricht möglich oder Feldnachweis sichern.",
            Fb2EinfachQsoBedienphase.Wiederholen => "Automatik vormerken lassen und Ursache beobachten.",
            Fb2EinfachQsoBedienphase.Fehler => "Ablauf nicht als Nachweis werten.",
            _ => "QSO ist noch nicht abgeschlossen."
        };
    }

    /// <summary>
    /// Maps a step number to a status word for the current phase. `Bereit`, `Fehler` and
    /// `Beobachten` are answered before the lookup table; every other phase is mapped to an active
    /// step. Example: `WartetAufAntwort` gives active step 3, so steps 1 and 2 are "erledigt", step
    /// 3 is "jetzt", and steps 4 and 5 are "offen".
    /// </summary>
    private static string StatusFuerSchritt(Fb2EinfachQsoBedienphase phase, int schritt, Fb2EinfachQsoAblaufLage lage)
    {
        if (phase == Fb2EinfachQsoBedienphase.Bereit)
        {
            // In `Bereit` only step 1 can differ from "offen". It shows "bereit" when text already
            // exists, which happens when the target is not valid.
            return schritt == 1 && lage.TextVorhanden ? "bereit" : "offen";
        }

        if (phase == Fb2EinfachQsoBedienphase.Fehler)
        {
            // Steps 1 to 3 (writing, sending, waiting) are flagged for checking, and steps 4 and 5
            // stay "offen".
            return schritt <= 3 ? "prüfen" : "offen";
        }

        if (phase == Fb2EinfachQsoBedienphase.Beobachten)
        {
            // When observing a foreign QSO, only the waiting/receiving step is marked, as
            // "beobachtet".
            return schritt == 3 ? "beobachtet" : "offen";
        }

        // The default of 0 makes every step "offen", because no step number is below or equal to
        // 0. It is only reached for phase values not handled above.
        var aktiverSchritt = phase switch
        {
            Fb2EinfachQsoBedienphase.NachrichtVorbereiten => 1,
            Fb2EinfachQsoBedienphase.Sendebereit => 2,
            Fb2EinfachQsoBedienphase.Sendet => 2,
            Fb2EinfachQsoBedienphase.WartetAufAntwort => 3,
            Fb2EinfachQsoBedienphase.NachrichtEmpfangen => 4,
            Fb2EinfachQsoBedienphase.AntwortBereit => 4,
            Fb2EinfachQsoBedienphase.Bestaetigt => 5,
            Fb2EinfachQsoBedienphase.Wiederholen => 5,
            _ => 0
        };

        // A confirmed QSO marks all five steps "erledigt", including step 5, which otherwise would
        // have shown "jetzt".
        if (phase == Fb2EinfachQsoBedienphase.Bestaetigt)
        {
            return "erledigt";
        }

        // For a repeat request, steps 1 to 4 fall below active step 5 and become "erledigt", while
        // step 5 shows "wiederholen" instead of "jetzt".
        if (phase == Fb2EinfachQsoBedienphase.Wiederholen && schritt == 5)
        {
            return "wiederholen";
        }

        if (schritt < aktiverSchritt)
        {
            return "erledigt";
        }

        // Anything after the active step is "offen". Example: `Sendet` gives active step 2, so
        // steps 3 to 5 are "offen".
        return schritt == aktiverSchritt ? "jetzt" : "offen";
    }

    /// <summary>
    /// Resolves the name in a fixed order: the snapshot's own counterpart, then the QSO state's,
    /// then the chosen target. Whitespace-only values count as missing and results are trimmed. The
    /// literal fallback keeps sentences like "Warte auf OK oder Wiederholen von Gegenstation."
    /// readable.
    /// </summary>
    private static string BestimmeGegenstation(Fb2EinfachQsoAblaufLage lage)
    {
        if (!string.IsNullOrWhiteSpace(lage.Gegenstation))
        {
            return lage.Gegenstation.Trim();
        }

        if (!string.IsNullOrWhiteSpace(lage.QsoZustand?.Gegenstation))
        {
            // `QsoZustand` cannot be null here, because `IsNullOrWhiteSpace` is true for the null
            // that `?.` would yield, and that case skips this branch.
            return lage.QsoZustand.Gegenstation.Trim();
        }

        if (!string.IsNullOrWhiteSpace(lage.Zielstation))
        {
            return lage.Zielstation.Trim();
        }

        return "Gegenstation";
    }

    /// <summary>
    /// The snapshot's sequence number wins over the QSO state's. For example, a value of 7 becomes
    /// "Sequenz 7", and if both are null the text says there is no sequence number.
    /// </summary>
    private static string BestimmeSequenzText(Fb2EinfachQsoAblaufLage lage)
    {
        var sequenz = lage.Sequenznummer ?? lage.QsoZustand?.Sequenznummer;
        return sequenz is null ? "ohne Sequenznummer" : $"Sequenz {sequenz}";
    }
}
