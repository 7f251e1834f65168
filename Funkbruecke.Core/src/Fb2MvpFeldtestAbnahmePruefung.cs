/*
 * Turns a set of field-test acceptance preconditions into nine check points, numbered "01" to
 * "09", and then into a traffic-light result. Each point has a status of "OK", "Offen", "Warnung"
 * or "Sperre", a finding text and a next action. Bewerte builds the points in a fixed order and
 * counts their statuses. From those counts it picks Rot, Grün or Gelb and writes a summary, then
 * takes the next action from the highest-priority point. Each Bewerte* helper reads only the given
 * preconditions and returns the first case that matches, so the order of its checks sets which
 * finding wins. The class is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static class Fb2MvpFeldtestAbnahmePruefung
{
    /// <summary>
    /// The whole evaluation goes through this method. A null argument fails with a
    /// NullReferenceException at the first property read in BewerteSicherheit.
    /// </summary>
    public static Fb2MvpFeldtestAbnahmeErgebnis Bewerte(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // The list order fixes both the order of points in the result and which point
        // BestimmeNaechsteAktion picks first when several share a status.
        var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
        {
            BewerteSicherheit(voraussetzungen),
            BewerteStartRollencheck(voraussetzungen),
            BewerteTestTxBeobachtung(voraussetzungen),
            BewerteGegenstationsRx(voraussetzungen),
            BewerteAckNackFenster(voraussetzungen),
            BewerteRundlaufTimeout(voraussetzungen),
            BewerteQsoAssistent(voraussetzungen),
            BewerteQsoProtokoll(voraussetzungen),
            BewerteAutomatikgrenze(voraussetzungen)
        };

        // Only points that are both blocking and "Sperre" count as locks. Every "Sperre" built in
        // this class passes Blockierend: true, so any lock turns the status red. A non-blocking
        // "Sperre" would fall into none of the four counts. It could then only produce yellow,
        // because ok would stay below punkte.Count.
        var sperren = punkte.Count(punkt =>
            punkt.Blockierend && IstSperre(punkt.Status));
        // Each point carries exactly one status string, so every point falls into at most one of
        // these counts.
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var offen = punkte.Count(punkt => IstOffen(punkt.Status));
        var ok = punkte.Count(punkt => IstOk(punkt.Status));
        // Green requires all nine points to be OK. Example: eight OK and one Offen gives ok = 8,
        // which is not 9, so the result is not green.
        var abnahmeGruen = sperren == 0
            && warnungen == 0
            && offen == 0
            && ok == punkte.Count;
        // This uses the same condition as the OK case of point 08 and is worked out on its own for
        // the result.
        var protokollBelegt = voraussetzungen.QsoProtokollVorhanden
            && voraussetzungen.QsoProtokollVollstaendig;
        // A lock takes precedence over green. Example: one Sperre with eight OK gives Rot, and no
        // locks with one Warnung gives Gelb.
        var ampel = sperren > 0
            ? "Rot"
            : abnahmeGruen
                ? "Grün"
                : "Gelb";
        // The green text is fixed, while red and yellow report the counts, for example "gelb: 8/9
        // OK, 0 offen, 1 Warnung(en), 0 Sperre(n)".
        var zusammenfassung = ampel switch
        {
            "Grün" =>
                "FB2-MVP-Feldtest-Abnahme grün: Start-/Rollencheck, RX-/ACK-Fenster, Rundlauf, Timeout und QSO-Protokoll sind vollständig belegt.",
            "Rot" =>
                $"FB2-MVP-Feldtest-Abnahme rot: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n).",
            _ =>
                $"FB2-MVP-Feldtest-Abnahme gelb: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n)."
        };

        return new Fb2MvpFeldtestAbnahmeErgebnis(
            ampel,
            zusammenfassung,
            BestimmeNaechsteAktion(ampel, punkte),
            abnahmeGruen,
            protokollBelegt,
            punkte);
    }

    /// <summary>
    /// The checks run in order PTT, running send path, productive TX lock, so when several apply
    /// only the PTT finding is reported.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteSicherheit(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Sicherheit",
                "Sperre",
                "PTT ist aktiv.",
                "PTT ausschalten und Feldtest-Abnahme danach erneut prüfen.",
                Blockierend: true);
        }

        if (voraussetzungen.SendepfadLaeuft)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Sicherheit",
                "Sperre",
                "Ein Sendepfad läuft gerade.",
                "Einzelschuss abwarten und Feldtest-Abnahme danach erneut prüfen.",
                Blockierend: true);
        }

        // ProduktiverTxBleibtGesperrt is checked again in BewerteAutomatikgrenze. If PTT and the
        // send path are clear and this flag is false, points 01 and 09 both become locks and
        // sperren counts 2.
        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Sicherheit",
                "Sperre",
                "Produktiver FB2-TX ist nicht gesperrt.",
                "Produktiven FB2-TX gesperrt halten; nur beaufsichtigte Einzelschüsse verwenden.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "Sicherheit",
            "OK",
            "Keine PTT aktiv, kein Sendepfad läuft und produktiver FB2-TX bleibt gesperrt.",
            "Start-/Rollencheck prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteStartRollencheck(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // An unready start/role check is a blocking Sperre rather than Offen, so on its own it
        // already turns the light red.
        if (voraussetzungen.StartRollencheckBereit)
        {
            // A null, empty or whitespace-only proof falls back to the generic text. Otherwise the
            // proof text is shown trimmed.
            var nachweis = string.IsNullOrWhiteSpace(voraussetzungen.StartRollencheckNachweis)
                ? "Start-/Rollencheck ist bereit."
                : voraussetzungen.StartRollencheckNachweis.Trim();

            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Start-/Rollencheck",
                "OK",
                nachweis,
                "Beaufsichtigten Test-TX und passive Beobachtung prüfen.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "02",
            "Start-/Rollencheck",
            "Sperre",
            "Start-/Rollencheck ist nicht vollständig belegt.",
            "Testauftrag, Rollen, harte Freigabe, Frequenz und QSO-Protokollpflicht vor dem Test-TX prüfen.",
            Blockierend: true);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteTestTxBeobachtung(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // The three flags are checked as consecutive stages. If the window is marked complete but
        // observation is not active, the result is still Offen from the second check.
        if (!voraussetzungen.TestTxGesendet)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Test-TX/Beobachtung",
                "Offen",
                "Beaufsichtigter FB2-MVP-Test-TX wurde noch nicht als gesendet belegt.",
                "Genau einen beaufsichtigten Test-TX senden und danach passiv beobachten.");
        }

        if (!voraussetzungen.PassiveBeobachtungAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Test-TX/Beobachtung",
                "Offen",
                "Passive Beobachtung ist nach dem Test-TX nicht aktiv.",
                "Dauer-RX und Beobachtungsfenster aktivieren; keine automatische Antwort starten.");
        }

        // Only this stage yields Warnung: the test TX is sent and observation is active but not
        // yet finished. Point 03 becomes OK only once all three flags are true.
        if (!voraussetzungen.PassiveBeobachtungAbgeschlossen)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Test-TX/Beobachtung",
                "Warnung",
                "Test-TX ist gesendet und passive Beobachtung läuft, aber das Beobachtungsfenster ist noch nicht abgeschlossen.",
                "Beobachtungsfenster bis Gegenstations-RX oder ACK/NACK-Fensterabschluss laufen lassen.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "03",
            "Test-TX/Beobachtung",
            "OK",
            "Test-TX ist belegt und die passive Beobachtung ist abgeschlossen.",
            "Gegenstations-RX prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteGegenstationsRx(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // This point depends on a single flag and never produces a Sperre.
        if (!voraussetzungen.GegenstationsRxBestaetigt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Gegenstations-RX",
                "Offen",
                "Gegenstations-RX ist noch nicht bestätigt.",
                "Gegenstation im Dauer-RX prüfen und Test-TX-Empfang dokumentieren.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "04",
            "Gegenstations-RX",
            "OK",
            "Gegenstation hat den Test-TX-Rahmen bestätigt.",
            "ACK/NACK-Fenster prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAckNackFenster(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // A binding lock is checked first, so it overrides even a case where sent, assigned and
        // confirmed are all true.
        if (voraussetzungen.AckNackAuftragsbindungGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "ACK/NACK-Fenster",
                "Sperre",
                "ACK/NACK-RX passt nicht sicher zum gespeicherten Testauftrag.",
                "Falsche Auftragsbindung dokumentieren und mit frischem Testauftrag neu prüfen.",
                Blockierend: true);
        }

        // All three flags together give OK. Otherwise the checks below report the first missing
        // step, in the order sent, assigned, confirmed.
        if (voraussetzungen.AckNackAntwortGesendet
            && voraussetzungen.AckNackRxZugeordnet
            && voraussetzungen.AckNackAuftragsbindungBestaetigt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "ACK/NACK-Fenster",
                "OK",
                "ACK/NACK wurde manuell gesendet, empfangen, zugeordnet und gegen den Auftrag bestätigt.",
                "Rundlauf und Timeout prüfen.");
        }

        if (!voraussetzungen.AckNackAntwortGesendet)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "ACK/NACK-Fenster",
                "Offen",
                "ACK/NACK-Antwort wurde noch nicht als manueller Einzelschuss gesendet.",
                "ACK/NACK-Regel prüfen, Antwort vormerken und Einzelschuss bewusst senden.");
        }

        if (!voraussetzungen.AckNackRxZugeordnet)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "ACK/NACK-Fenster",
                "Offen",
                "ACK/NACK-RX ist noch nicht dem Test-TX zugeordnet.",
                "ACK/NACK-RX auf der sendenden Station prüfen.");
        }

        // This is reached only when the answer is sent and the RX is assigned but the job binding
        // is not yet confirmed.
        return new Fb2MvpBetriebsfreigabePunkt(
            "05",
            "ACK/NACK-Fenster",
            "Offen",
            "ACK/NACK-Auftragsbindung ist noch nicht bestätigt.",
            "ACK/NACK-RX gegen Auftrag, Sequenz, Richtung und Modus prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteRundlaufTimeout(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // A red run or timeout light is a blocking lock. The match ignores case, so "rot" also
        // counts. A null light string throws in IstRot.
        if (IstRot(voraussetzungen.RundlaufAmpel) || IstRot(voraussetzungen.TimeoutAmpel))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Rundlauf/Timeout",
                "Sperre",
                $"Rundlauf {voraussetzungen.RundlaufAmpel}, Timeout {voraussetzungen.TimeoutAmpel}.",
                "Rote Rundlauf- oder Timeoutbewertung zuerst beheben.",
                Blockierend: true);
        }

        // An incomplete run is reported as Offen before any timeout state is looked at, even if a
        // timeout flag is set.
        if (!voraussetzungen.RundlaufVollstaendig)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Rundlauf/Timeout",
                "Offen",
                $"Rundlauf {voraussetzungen.RundlaufAmpel}, Timeout {voraussetzungen.TimeoutAmpel}; Rundlauf ist noch nicht vollständig.",
                "Alle Rundlaufschritte bis ACK/NACK-Auftragsbindung abschließen.");
        }

        // Example: a complete run with a green run light and a "Gelb" timeout light gives Warnung
        // here. A set timeout flag does the same even when both lights are green.
        if (voraussetzungen.TimeoutFehlerOderTimeoutVorhanden
            || !IstGruen(voraussetzungen.TimeoutAmpel))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Rundlauf/Timeout",
                "Warnung",
                $"Rundlauf {voraussetzungen.RundlaufAmpel}, Timeout {voraussetzungen.TimeoutAmpel}; mindestens ein Timeout oder Fehler ist offen.",
                "Timeout- und Fehlerlage klären; keine automatische Wiederholung starten.");
        }

        // This is reached only with a green timeout light and no timeout flag. A run light that is
        // neither green nor red, such as "Gelb", gives Offen.
        if (!IstGruen(voraussetzungen.RundlaufAmpel))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Rundlauf/Timeout",
                "Offen",
                $"Rundlauf {voraussetzungen.RundlaufAmpel}, Timeout {voraussetzungen.TimeoutAmpel}.",
                "Rundlauf auf grüne Bewertung bringen.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "06",
            "Rundlauf/Timeout",
            "OK",
            "Rundlauf und Timeoutbewertung sind grün.",
            "QSO-Assistent und Protokoll prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteQsoAssistent(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // Locks in the QSO assistant are checked before readiness, so QsoAssistentBereit true does
        // not prevent a Sperre.
        if (voraussetzungen.QsoAssistentHatSperren)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "07",
                "QSO-Assistent",
                "Sperre",
                "QSO-Assistent enthält mindestens eine Sperre.",
                "Sperren im QSO-Assistenten beheben.",
                Blockierend: true);
        }

        if (!voraussetzungen.QsoAssistentBereit)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "07",
                "QSO-Assistent",
                "Offen",
                "QSO-Assistent ist noch nicht vollständig bereit.",
                "Nächsten offenen QSO-Schritt prüfen.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "07",
            "QSO-Assistent",
            "OK",
            "Alle geführten QSO-Schritte sind bereit.",
            "QSO-Protokollpflicht prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteQsoProtokoll(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.QsoProtokollVorhanden
            && voraussetzungen.QsoProtokollVollstaendig)
        {
            // A null or whitespace protocol id falls back to a generic label. Otherwise the id is
            // shown trimmed.
            var protokollId = string.IsNullOrWhiteSpace(voraussetzungen.QsoProtokollId)
                ? "gespeichertes QSO-Protokoll"
                : voraussetzungen.QsoProtokollId.Trim();

            return new Fb2MvpBetriebsfreigabePunkt(
                "08",
                "QSO-Protokoll",
                "OK",
                $"Vollständiges QSO-Protokoll vorhanden: {protokollId}.",
                "Feldtest-Abnahme abschließen.");
        }

        // A protocol that exists but is incomplete gives Warnung. With no protocol the result is
        // Offen, even if QsoProtokollVollstaendig is true.
        if (voraussetzungen.QsoProtokollVorhanden)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "08",
                "QSO-Protokoll",
                "Warnung",
                "Ein QSO-Protokoll ist vorhanden, aber nicht als vollständig markiert.",
                "QSO-Protokoll nach vollständigem Ablauf erneut speichern.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "08",
            "QSO-Protokoll",
            "Offen",
            "Noch kein gespeichertes QSO-Protokoll als Pflichtnachweis vorhanden.",
            "QSO-Protokoll speichern und danach Abnahme erneut prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAutomatikgrenze(
        Fb2MvpFeldtestAbnahmeVoraussetzungen voraussetzungen)
    {
        // Automation is checked before the productive TX lock, so when both are off only the
        // automation finding is reported.
        if (!voraussetzungen.KeineAutomatik)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "09",
                "Automatikgrenze",
                "Sperre",
                "Automatik ist nicht vollständig gesperrt.",
                "Automatische Antwort, Wiederholung, Warteschlange und Mesh-Weiterleitung gesperrt halten.",
                Blockierend: true);
        }

        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "09",
                "Automatikgrenze",
                "Sperre",
                "Produktiver FB2-TX ist offen.",
                "Produktiven FB2-TX bis zur Feldtestfreigabe gesperrt halten.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "09",
            "Automatikgrenze",
            "OK",
            "Keine Automatik und kein produktiver FB2-TX aktiv.",
            "Abnahmeergebnis dokumentieren.");
    }

    /// <summary>
    /// Priority runs blocking Sperre, then Offen, then Warnung, taking the first match of each in
    /// list order. Example: point 03 Offen and point 06 Warnung yields the action of point 03. The
    /// fixed texts apply only when no point matches.
    /// </summary>
    private static string BestimmeNaechsteAktion(
        string ampel,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        var blockierenderPunkt = punkte.FirstOrDefault(punkt =>
            punkt.Blockierend && IstSperre(punkt.Status));
        if (blockierenderPunkt is not null)
        {
            return blockierenderPunkt.NaechsteAktion;
        }

        var offenerPunkt = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));
        if (offenerPunkt is not null)
        {
            return offenerPunkt.NaechsteAktion;
        }

        var warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        if (warnung is not null)
        {
            return warnung.NaechsteAktion;
        }

        // Which fixed text is used depends only on the passed light: Grün gets the "use as proof"
        // text and anything else gets the "check again" text.
        return ampel == "Grün"
            ? "FB2-MVP-Feldtest-Abnahme als Nachweis verwenden; produktiver TX bleibt weiterhin gesperrt."
            : "FB2-MVP-Feldtest-Abnahme erneut prüfen.";
    }

    /// <summary>
    /// This and the other status helpers compare ordinally and ignore case. Equals is called on the
    /// status instance, so a null status throws NullReferenceException.
    /// </summary>
    private static bool IstOk(string status)
    {
        return status.Equals("OK", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstOffen(string status)
    {
        return status.Equals("Offen", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstWarnung(string status)
    {
        return status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstSperre(string status)
    {
        return status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// These two helpers receive light strings taken from the preconditions as well as literals.
    /// Any value other than Grün or Rot, in any case, matches neither.
    /// </summary>
    private static bool IstGruen(string ampel)
    {
        return ampel.Equals("Grün", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstRot(string ampel)
    {
        return ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase);
    }
}
