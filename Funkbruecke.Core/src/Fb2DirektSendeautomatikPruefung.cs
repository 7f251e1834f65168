/*
 * Decides whether the direct-mode send automation may start the next due job now, or why it must
 * wait. Bewerte tests the situation in a fixed order and returns at the first condition that
 * blocks, so only one blockade is reported at a time. Every waiting or locked result is built by
 * Wartet with DarfStarten false. Each result also says when to check again and whether a diagnosis
 * entry should be written.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2DirektSendeautomatikPruefung
{
    public static Fb2DirektSendeautomatikBewertung Bewerte(
        Fb2DirektSendeautomatikLage lage)
    {
        // The activity checks (running check, startup reload, send engine, trial run, PTT, CAT,
        // throttle) come before the queue check, so they are reported even when no job is due.
        if (lage.PruefungLaeuft)
        {
            // Like the send-engine, throttle and empty-queue results, this one passes diagnose
            // false; every other wait keeps the default true.
            return Wartet(
                Fb2DirektSendeautomatikBlockade.PruefungLaeuft,
                "Sendeautomatik wartet: eine Prüfung läuft bereits.",
                "Aktuelle Automatikprüfung abwarten; die Warteschlange bleibt erhalten.",
                TimeSpan.FromSeconds(2),
                diagnose: false);
        }

        if (lage.StartNachladungLaeuft)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.StartNachladungLaeuft,
                "Sendeautomatik wartet: Programmstart lädt noch Geräte- und Profildaten.",
                "Startnachladung abwarten; danach prüft FunkBrücke die Warteschlange erneut.",
                TimeSpan.FromSeconds(3));
        }

        if (lage.SendemotorLaeuft)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.SendemotorLaeuft,
                "Sendeautomatik wartet: der Sendemotor ist bereits aktiv.",
                "Laufende Aussendung oder Audioausgabe abwarten; danach wird weiter geprüft.",
                TimeSpan.FromSeconds(2),
                diagnose: false);
        }

        if (lage.BetriebsProbelaufLaeuft)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.BetriebsProbelaufLaeuft,
                "Sendeautomatik wartet: ein Betriebsprobelauf läuft.",
                "Probelauf beenden oder abwarten; danach bleibt die Warteschlange erhalten.",
                TimeSpan.FromSeconds(3));
        }

        if (lage.PttAktiv)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.PttAktiv,
                "Sendeautomatik gesperrt: PTT ist noch aktiv.",
                "PTT freigeben oder Not-Aus nutzen; vor neuer TX-Prüfung muss RX wieder frei sein.",
                TimeSpan.FromSeconds(3));
        }

        if (lage.CatBeschaeftigt)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.CatBeschaeftigt,
                "Sendeautomatik wartet: CAT ist noch beschäftigt.",
                "CAT-Vorgang abwarten; die Warteschlange wird danach erneut geprüft.",
                TimeSpan.FromSeconds(3));
        }

        if (lage.Gedrosselt)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.Gedrosselt,
                "Sendeautomatik wartet: nächste Prüfung ist noch gedrosselt.",
                "Kurze Schutzpause abwarten; FunkBrücke prüft danach erneut.",
                TimeSpan.FromSeconds(1),
                diagnose: false);
        }

        // An empty queue is the only result with a null recheck interval. It is checked before
        // audio, channel and safety settings, so those gaps are reported only once a job is due.
        if (!lage.HatFaelligenAuftrag)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.KeinAuftrag,
                "Sendeautomatik bereit: kein fälliger Auftrag in der Warteschlange.",
                "Nachricht in die Warteschlange legen; FunkBrücke startet TX danach automatisch.",
                null,
                diagnose: false);
        }

        if (!lage.AudioAusgangVorhanden)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.KeinAudioAusgang,
                "Sendeautomatik wartet: kein Audioausgang ausgewählt.",
                "Audioausgang in den Einstellungen wählen; die Warteschlange bleibt erhalten.",
                TimeSpan.FromSeconds(10));
        }

        if (!lage.AudioEingangAktiv)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.AudioEingangInaktiv,
                "Sendeautomatik wartet: Audioeingang ist noch nicht aktiv.",
                "Audioeingang wählen oder starten; vor TX muss das FB2-Vor-TX-Horchfenster hörfähig sein.",
                TimeSpan.FromSeconds(5));
        }

        if (!lage.KanalFreiPruefungAktiv)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.KanalpruefungInaktiv,
                "Sendeautomatik wartet: Kanal-frei-Prüfung ist nicht aktiv.",
                "Kanal-frei-Prüfung aktivieren; vor jeder Aussendung wird erneut geprüft.",
                TimeSpan.FromSeconds(5));
        }

        if (!lage.Fb1HorchfensterAktiv)
        {
            return Wartet(
                Fb2DirektSendeautomatikBlockade.Fb1HorchfensterInaktiv,
                "Sendeautomatik wartet: FB2-Vor-TX-Horchfenster ist nicht aktiv.",
                "FB2-Vor-TX-Horchfenster aktivieren; RX-Pegel allein gibt keine Sendefreigabe.",
                TimeSpan.FromSeconds(5));
        }

        // The status shows the full remainder, but the recheck is capped at 10 s. For example, 25
        // s left reads "25 s" and rechecks after 10 s, while 4 s left rechecks after 4 s. Math.Max
        // lifts any remainder below one to 1.
        if (lage.Fb1HorchfensterRestSekunden > 0)
        {
            var rest = Math.Max(1, lage.Fb1HorchfensterRestSekunden);
            return Wartet(
                Fb2DirektSendeautomatikBlockade.Fb1HorchfensterBlockiert,
                $"Sendeautomatik wartet: FB2-Vor-TX-Horchfenster blockiert noch {rest} s.",
                "RX weiterlaufen lassen; der Kanalwächter setzt automatisch fort.",
                TimeSpan.FromSeconds(Math.Min(rest, 10)));
        }

        if (!lage.SendesicherheitOk)
        {
            // A null or blank warning falls back to a generic reason; otherwise the trimmed
            // warning becomes part of the status text.
            var grund = string.IsNullOrWhiteSpace(lage.Sendesicherheitswarnung)
                ? "Sendesicherheit ist nicht erfüllt"
                : lage.Sendesicherheitswarnung.Trim();
            return Wartet(
                Fb2DirektSendeautomatikBlockade.Sendesicherheit,
                $"Sendeautomatik gesperrt: {grund}",
                "Sendesicherheit in den Einstellungen prüfen; die Warteschlange bleibt erhalten.",
                TimeSpan.FromSeconds(10));
        }

        // Reached only when every check above passes. Even a start permission asks for a recheck
        // after 3 s and always writes a diagnosis.
        return new Fb2DirektSendeautomatikBewertung(
            DarfStarten: true,
            Blockade: Fb2DirektSendeautomatikBlockade.Keine,
            Status: "Sendeautomatik bereit: Auftrag darf nach aktueller Prüfung starten.",
            NaechsteAktion: "Sendemotor übernimmt PTT und Audio nach letzter Kanalprüfung.",
            ErneutPruefenNach: TimeSpan.FromSeconds(3),
            DiagnoseSchreiben: true);
    }

    /// <summary>
    /// The shared builder for all blocked results: DarfStarten is always false, and diagnose
    /// defaults to true unless the caller passes false.
    /// </summary>
    private static Fb2DirektSendeautomatikBewertung Wartet(
        Fb2DirektSendeautomatikBlockade blockade,
        string status,
        string naechsteAktion,
        TimeSpan? erneutPruefenNach,
        bool diagnose = true)
        => new(
            DarfStarten: false,
            Blockade: blockade,
            Status: status,
            NaechsteAktion: naechsteAktion,
            ErneutPruefenNach: erneutPruefenNach,
            DiagnoseSchreiben: diagnose);
}
