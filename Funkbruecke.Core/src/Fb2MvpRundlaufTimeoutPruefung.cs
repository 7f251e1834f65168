/*
 * Passively evaluates the deadlines of one FB2 MVP round trip from timestamps, time limits and
 * safety flags. The chain runs test TX, remote-station RX, ACK/NACK answer, answer single shot,
 * ACK/NACK RX and order binding. Bewerte builds eight checkpoints in a fixed order, each with a
 * status string ("OK", "Offen", "Warnung", "Timeout", "Fehler" or "Sperre"). From the counts of
 * those statuses it derives a traffic light, a summary and one next action. The class keeps no
 * state, and each call reads only its input record.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MvpRundlaufTimeoutPruefung
{
    public static Fb2MvpRundlaufTimeoutErgebnis Bewerte(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        // The list order matters: BestimmeNaechsteAktion takes the first matching point, so within
        // one status the lower point number ("01" to "08") wins.
        var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
        {
            BewerteSicherheit(voraussetzungen),
            BewerteLaufalter(voraussetzungen),
            BewerteGegenstationsRx(voraussetzungen),
            BewerteAckNackAntwort(voraussetzungen),
            BewerteAntwortTx(voraussetzungen),
            BewerteAckNackRx(voraussetzungen),
            BewerteAckNackAuftragsbindung(voraussetzungen),
            BewerteAutomatik(voraussetzungen)
        };

        // Only blocking points count as locks. Every "Sperre" point built in this class is created
        // with Blockierend set to true, so in practice each lock is counted.
        var anzahlSperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        var anzahlFehler = punkte.Count(punkt => IstFehler(punkt.Status));
        var anzahlTimeouts = punkte.Count(punkt => IstTimeout(punkt.Status));
        var anzahlWarnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var anzahlOffen = punkte.Count(punkt => IstOffen(punkt.Status));
        var anzahlOk = punkte.Count(punkt => IstOk(punkt.Status));

        // Rot means at least one lock or error. Gelb means a timeout, warning or open point. Grün
        // needs all eight points OK. A timeout alone therefore yields Gelb, e.g. seven OK and one
        // Timeout gives "Gelb" with "7/8 OK, 0 offen, 0 Warnung(en), 1 Timeout(s)".
        var ampel = anzahlSperren > 0 || anzahlFehler > 0
            ? "Rot"
            : anzahlTimeouts > 0 || anzahlWarnungen > 0 || anzahlOffen > 0
                ? "Gelb"
                : "Grün";

        // The green text can claim the automation stays off because Grün requires point 01 and
        // point 08 to be OK, and those need both lock flags set.
        var zusammenfassung = ampel switch
        {
            "Grün" => "FB2-MVP-Timeouts grün: alle beobachteten Fristen sind eingehalten und die Automatik bleibt aus.",
            "Rot" => $"FB2-MVP-Timeouts rot: {anzahlOk}/{punkte.Count} OK, {anzahlTimeouts} Timeout(s), {anzahlFehler} Fehler, {anzahlSperren} Sperre(n).",
            _ => $"FB2-MVP-Timeouts gelb: {anzahlOk}/{punkte.Count} OK, {anzahlOffen} offen, {anzahlWarnungen} Warnung(en), {anzahlTimeouts} Timeout(s)."
        };

        // Unlike the traffic light, FehlerOderTimeoutVorhanden is also true for a timeout in a
        // Gelb result. KeineAutomatik is read straight from the two flags, not from the points.
        return new Fb2MvpRundlaufTimeoutErgebnis(
            ampel,
            zusammenfassung,
            BestimmeNaechsteAktion(ampel, punkte),
            FehlerOderTimeoutVorhanden: anzahlSperren > 0 || anzahlFehler > 0 || anzahlTimeouts > 0,
            KeineAutomatik: voraussetzungen.ProduktiverTxBleibtGesperrt && voraussetzungen.AutomatischeWiederholungBleibtGesperrt,
            punkte);
    }

    /// <summary>
    /// The checks run in the order PTT, running send path, productive TX lock. Only the first hit
    /// is reported, so an active PTT hides an unlocked productive TX until PTT is off.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteSicherheit(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt("01", "Sicherheit", "Sperre", "PTT ist aktiv.", "PTT ausschalten und Timeoutbewertung danach erneut prüfen.", true);
        }

        if (voraussetzungen.SendepfadLaeuft)
        {
            return new Fb2MvpBetriebsfreigabePunkt("01", "Sicherheit", "Sperre", "Ein Sendepfad läuft gerade.", "Einzelschuss beenden lassen und danach Fristen neu bewerten.", true);
        }

        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt("01", "Sicherheit", "Sperre", "Produktiver FB2-TX ist nicht gesperrt.", "Produktiven FB2-TX gesperrt lassen; Timeoutlogik darf nicht automatisch senden.", true);
        }

        return new Fb2MvpBetriebsfreigabePunkt("01", "Sicherheit", "OK", "Keine PTT aktiv, kein Sendepfad läuft und produktiver FB2-TX bleibt gesperrt.", "Fristen weiter passiv beobachten.", false);
    }

    /// <summary>
    /// Age runs from the test TX to Jetzt and is clamped at zero. Exceeding MaxRundlaufAlter gives
    /// only a warning, and an age equal to the limit is still OK. Example: a limit of 10 min and an
    /// age of 725 s give Warnung "12 min 05 s".
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteLaufalter(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.TestTxGesendetAm is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt("02", "Rundlaufalter", "Offen", "Noch kein gesendeter FB2-MVP-Test-TX als Startpunkt vorhanden.", "Beaufsichtigten Test-TX senden; erst danach Fristen bewerten.", false);
        }

        var alter = Alter(voraussetzungen.Jetzt, voraussetzungen.TestTxGesendetAm.Value);
        if (alter > voraussetzungen.MaxRundlaufAlter)
        {
            return new Fb2MvpBetriebsfreigabePunkt("02", "Rundlaufalter", "Warnung", $"Der Rundlauf ist {FormatiereDauer(alter)} alt.", "Rundlauf neu starten oder Messergebnis als veraltet dokumentieren.", false);
        }

        return new Fb2MvpBetriebsfreigabePunkt("02", "Rundlaufalter", "OK", $"Rundlaufalter {FormatiereDauer(alter)} liegt innerhalb der Beobachtungsfrist.", "Nächste Frist prüfen.", false);
    }

    /// <summary>
    /// This point's deadline starts at the test TX. A recorded RX only has to come after the TX,
    /// while a missing RX is measured against GegenstationsRxFrist.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteGegenstationsRx(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.TestTxGesendetAm is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt("03", "Gegenstations-RX", "Offen", "Ohne gesendeten Test-TX läuft keine Gegenstations-RX-Frist.", "Test-TX senden und danach Gegenstations-RX abwarten.", false);
        }

        if (voraussetzungen.GegenstationsRxAm is not null)
        {
            return BewerteReihenfolgeOderOk("03", "Gegenstations-RX", voraussetzungen.TestTxGesendetAm.Value, voraussetzungen.GegenstationsRxAm.Value, "Gegenstations-RX wurde nach dem Test-TX belegt.", "ACK/NACK-Regel prüfen.");
        }

        return BewerteAusstehendeFrist("03", "Gegenstations-RX", voraussetzungen.Jetzt, voraussetzungen.TestTxGesendetAm.Value, voraussetzungen.GegenstationsRxFrist, "Gegenstations-RX fehlt nach Test-TX.", "Gegenstation, RX-Dauerbetrieb, Frequenz und Modus prüfen; keine automatische Wiederholung senden.");
    }

    /// <summary>
    /// This point is open until the remote RX exists, regardless of any answer timestamps already
    /// set.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAckNackAntwort(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.GegenstationsRxAm is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt("04", "ACK/NACK-Antwort", "Offen", "ACK/NACK-Antwort wartet auf bestätigten Gegenstations-RX.", "Zuerst Gegenstations-RX belegen.", false);
        }

        // The earliest of the three answer timestamps is used, so any preparation step after the
        // RX counts as the answer start.
        var antwortStart = FruehesterZeitpunkt(
            voraussetzungen.AckNackVorschauAm,
            voraussetzungen.ManuelleAntwortAm,
            voraussetzungen.AntwortSendeauftragAm);

        if (antwortStart is not null)
        {
            return BewerteReihenfolgeOderOk("04", "ACK/NACK-Antwort", voraussetzungen.GegenstationsRxAm.Value, antwortStart.Value, "ACK/NACK-Antwort wurde nach dem Gegenstations-RX vorbereitet.", "Antwort-TX-Frist prüfen.");
        }

        return BewerteAusstehendeFrist("04", "ACK/NACK-Antwort", voraussetzungen.Jetzt, voraussetzungen.GegenstationsRxAm.Value, voraussetzungen.AckNackAntwortFrist, "ACK/NACK-Antwort fehlt nach Gegenstations-RX.", "ACK/NACK-Regel prüfen und Antwort nur manuell vormerken.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAntwortTx(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        // Here the first non-null of send order, manual answer and preview is taken, not the
        // earliest. Example: preview 10:00 and send order 10:05 give 10:00 for point 04 but 10:05
        // for point 05.
        var antwortStart = voraussetzungen.AntwortSendeauftragAm ?? voraussetzungen.ManuelleAntwortAm ?? voraussetzungen.AckNackVorschauAm;
        if (antwortStart is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt("05", "Antwort-TX", "Offen", "Noch keine manuelle ACK/NACK-Antwort als Startpunkt vorhanden.", "ACK/NACK-Antwort vorbereiten und Sendeauftrag prüfen.", false);
        }

        if (voraussetzungen.AntwortEinzelschussGesendetAm is not null)
        {
            return BewerteReihenfolgeOderOk("05", "Antwort-TX", antwortStart.Value, voraussetzungen.AntwortEinzelschussGesendetAm.Value, "ACK/NACK-Einzelschuss wurde nach Antwortvorbereitung gesendet.", "ACK/NACK-RX-Frist auf der sendenden Station prüfen.");
        }

        // Once a single shot is ready, its ready time replaces the answer start as the start of
        // AntwortTxFrist.
        if (voraussetzungen.AntwortEinzelschussBereitAm is not null)
        {
            return BewerteAusstehendeFrist("05", "Antwort-TX", voraussetzungen.Jetzt, voraussetzungen.AntwortEinzelschussBereitAm.Value, voraussetzungen.AntwortTxFrist, "ACK/NACK-Einzelschuss ist bereit, aber noch nicht gesendet.", "Wenn Kanal frei und Bedienfreigabe bewusst gesetzt ist, Einzelschuss starten; keine Automatik.");
        }

        return BewerteAusstehendeFrist("05", "Antwort-TX", voraussetzungen.Jetzt, antwortStart.Value, voraussetzungen.AntwortTxFrist, "ACK/NACK-Antwort hat noch keinen prüfbaren Einzelschuss.", "Antwortauftrag und Einzelschuss prüfen.");
    }

    /// <summary>
    /// This deadline starts only at the sent answer single shot, so a ready but unsent shot keeps
    /// this point open.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAckNackRx(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.AntwortEinzelschussGesendetAm is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt("06", "ACK/NACK-RX", "Offen", "ACK/NACK-RX-Frist startet erst nach gesendetem Antwort-Einzelschuss.", "Antwort-Einzelschuss senden und danach RX auf der sendenden Station prüfen.", false);
        }

        if (voraussetzungen.AckNackRxAm is not null)
        {
            return BewerteReihenfolgeOderOk("06", "ACK/NACK-RX", voraussetzungen.AntwortEinzelschussGesendetAm.Value, voraussetzungen.AckNackRxAm.Value, "ACK/NACK-RX wurde nach dem Antwort-Einzelschuss zugeordnet.", "Rundlauf dokumentieren.");
        }

        return BewerteAusstehendeFrist("06", "ACK/NACK-RX", voraussetzungen.Jetzt, voraussetzungen.AntwortEinzelschussGesendetAm.Value, voraussetzungen.AckNackRxFrist, "ACK/NACK-RX fehlt nach Antwort-Einzelschuss.", "RX auf sendender Station prüfen; keinen automatischen Nachversuch starten.");
    }

    /// <summary>
    /// The lock flag is checked first, so a rejected binding is an error even when no ACK/NACK RX
    /// is recorded. The point is not blocking, but its "Fehler" status still makes the light red.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAckNackAuftragsbindung(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.AckNackAuftragsbindungGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt("07", "ACK/NACK-Auftrag", "Fehler", "ACK/NACK-RX wurde als falsch oder nicht passend zum Testauftrag bewertet.", "Auftragsbindung dokumentieren, keine automatische Wiederholung starten und mit frischem Testauftrag neu prüfen.", false);
        }

        if (voraussetzungen.AckNackRxAm is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt("07", "ACK/NACK-Auftrag", "Offen", "Auftragsbindung wartet auf zugeordneten ACK/NACK-RX.", "Zuerst ACK/NACK-RX prüfen.", false);
        }

        // A confirmation without its own timestamp cannot be order-checked and is downgraded to a
        // warning.
        if (voraussetzungen.AckNackAuftragsbindungBestaetigt)
        {
            if (voraussetzungen.AckNackAuftragsbindungAm is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt("07", "ACK/NACK-Auftrag", "Warnung", "ACK/NACK-Auftragsbindung ist bestätigt, aber ohne lokalen Zeitstempel.", "Auftragsbindung erneut prüfen und Zeitstempel dokumentieren.", false);
            }

            return BewerteReihenfolgeOderOk("07", "ACK/NACK-Auftrag", voraussetzungen.AckNackRxAm.Value, voraussetzungen.AckNackAuftragsbindungAm.Value, "ACK/NACK-Auftragsbindung wurde nach ACK/NACK-RX bestätigt.", "Rundlauf mit Auftragsbindung dokumentieren.");
        }

        return BewerteAusstehendeFrist("07", "ACK/NACK-Auftrag", voraussetzungen.Jetzt, voraussetzungen.AckNackRxAm.Value, voraussetzungen.AckNackAuftragsbindungFrist, "ACK/NACK-Auftragsbindung fehlt nach ACK/NACK-RX.", "Auftragsbindung prüfen; keinen automatischen Nachversuch starten.");
    }

    /// <summary>
    /// Only this point and point 01 can report "Sperre", and both read
    /// AutomatischeWiederholungBleibtGesperrt or the TX lock directly.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAutomatik(Fb2MvpRundlaufTimeoutVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.AutomatischeWiederholungBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt("08", "Automatik", "Sperre", "Automatische Wiederholung ist nicht gesperrt.", "Timeoutlogik passiv lassen und automatische Wiederholung gesperrt halten.", true);
        }

        return new Fb2MvpBetriebsfreigabePunkt("08", "Automatik", "OK", "Timeout- und Fehlerlogik beobachtet nur; keine Wiederholung, keine Warteschlange und keine Mesh-Weiterleitung.", "Fehler manuell auswerten.", false);
    }

    /// <summary>
    /// A pending step is never OK: while within its deadline it is a warning, and beyond it a
    /// timeout. The comparison is strict, so an age exactly equal to the deadline stays a warning.
    /// Example: a deadline of 2 min and an age of 150 s give "Verstrichen: 2 min 30 s von 2 min 00
    /// s".
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAusstehendeFrist(
        string nummer,
        string bereich,
        DateTimeOffset jetzt,
        DateTimeOffset start,
        TimeSpan frist,
        string bewertung,
        string naechsteAktion)
    {
        var alter = Alter(jetzt, start);
        if (alter > frist)
        {
            return new Fb2MvpBetriebsfreigabePunkt(nummer, bereich, "Timeout", $"{bewertung} Verstrichen: {FormatiereDauer(alter)} von {FormatiereDauer(frist)}.", naechsteAktion, false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(nummer, bereich, "Warnung", $"{bewertung} Beobachtung: {FormatiereDauer(alter)} von {FormatiereDauer(frist)}.", naechsteAktion, false);
    }

    /// <summary>
    /// Equal timestamps pass as OK with "Abstand 0 s". Only an end strictly before its start gives
    /// "Fehler", which turns the light red.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteReihenfolgeOderOk(
        string nummer,
        string bereich,
        DateTimeOffset start,
        DateTimeOffset ende,
        string okBewertung,
        string naechsteAktion)
    {
        if (ende < start)
        {
            return new Fb2MvpBetriebsfreigabePunkt(nummer, bereich, "Fehler", "Zeitstempel liegen in falscher Reihenfolge.", "Rundlauf neu bewerten oder mit frischem Test-TX neu starten.", false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(nummer, bereich, "OK", okBewertung + " Abstand " + FormatiereDauer(ende - start) + ".", naechsteAktion, false);
    }

    /// <summary>
    /// The priority is lock, timeout, error, open, warning. A timeout's action is chosen before an
    /// error's even though only the error makes the light red.
    /// </summary>
    private static string BestimmeNaechsteAktion(string ampel, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        var sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        if (sperre is not null)
        {
            return sperre.NaechsteAktion;
        }

        var timeout = punkte.FirstOrDefault(punkt => IstTimeout(punkt.Status));
        if (timeout is not null)
        {
            return timeout.NaechsteAktion;
        }

        var fehler = punkte.FirstOrDefault(punkt => IstFehler(punkt.Status));
        if (fehler is not null)
        {
            return fehler.NaechsteAktion;
        }

        var offen = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));
        if (offen is not null)
        {
            return offen.NaechsteAktion;
        }

        var warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        if (warnung is not null)
        {
            return warnung.NaechsteAktion;
        }

        // This is reached only when no point has any of the five non-OK statuses, which with the
        // shown points means all are OK and the light is Grün.
        return ampel switch
        {
            "Grün" => "Rundlauf ohne aktive Timeoutfehler dokumentieren.",
            _ => "Timeoutbewertung erneut prüfen."
        };
    }

    /// <summary>
    /// Nulls are dropped and the rest sorted ascending. The cast back to nullable makes
    /// FirstOrDefault return null, not default(DateTimeOffset), when all inputs are null.
    /// </summary>
    private static DateTimeOffset? FruehesterZeitpunkt(params DateTimeOffset?[] zeitpunkte)
    {
        return zeitpunkte
            .Where(zeitpunkt => zeitpunkt is not null)
            .Select(zeitpunkt => zeitpunkt!.Value)
            .OrderBy(zeitpunkt => zeitpunkt)
            .Cast<DateTimeOffset?>()
            .FirstOrDefault();
    }

    /// <summary>
    /// A start later than Jetzt yields zero age, so a future timestamp never produces a warning for
    /// age or a timeout.
    /// </summary>
    private static TimeSpan Alter(DateTimeOffset jetzt, DateTimeOffset start)
    {
        return jetzt >= start ? jetzt - start : TimeSpan.Zero;
    }

    /// <summary>
    /// From one minute up, whole minutes are floored and the seconds component is shown with two
    /// digits, e.g. 125.7 s gives "2 min 05 s". Hours are folded into the minutes, so 90 min shows
    /// as "90 min 00 s".
    /// </summary>
    private static string FormatiereDauer(TimeSpan dauer)
    {
        if (dauer.TotalMinutes >= 1)
        {
            return $"{Math.Floor(dauer.TotalMinutes):0} min {dauer.Seconds:00} s";
        }

        // Below a minute the seconds are rounded up, so 0.2 s shows as "1 s" and zero shows as "0
        // s".
        return $"{Math.Max(0, Math.Ceiling(dauer.TotalSeconds)):0} s";
    }

    /// <summary>
    /// The status checks ignore case, so "ok" and "OK" are treated alike. All points in this class
    /// use the exact spellings.
    /// </summary>
    private static bool IstOk(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    private static bool IstOffen(string status) => status.Equals("Offen", StringComparison.OrdinalIgnoreCase);

    private static bool IstWarnung(string status) => status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);

    private static bool IstTimeout(string status) => status.Equals("Timeout", StringComparison.OrdinalIgnoreCase);

    private static bool IstFehler(string status) => status.Equals("Fehler", StringComparison.OrdinalIgnoreCase);

    private static bool IstSperre(string status) => status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
}
