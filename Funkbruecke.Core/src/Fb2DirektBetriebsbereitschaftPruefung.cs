/*
 * Two stateless checks turn snapshot objects into assessments for FB2 direct operation, and
 * neither one sends or changes reception. The readiness check adds twelve fixed check points
 * through a local helper and counts the open critical and non-critical ones. From those counts it
 * derives the overall status, RX and TX readiness, a start stage and several display texts. The
 * automation check walks a priority-ordered chain of conditions and returns the phase of the first
 * one that matches, with a flag that says whether automatic action is allowed. Both throw on a
 * null snapshot.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// BereitePunkte counts the points that passed and GesamtPunkte counts all points. Sperren counts
/// open critical points and Warnungen counts open non-critical ones. NaechsteAktion carries the
/// single recommended step chosen in Bewerte.
/// </summary>
public sealed record Fb2DirektBetriebsbereitschaftBewertung(
    Fb2DirektBetriebsbereitschaftStatus Status,
    bool IstEmpfangsbereit,
    bool IstSendebereit,
    int BereitePunkte,
    int GesamtPunkte,
    int Sperren,
    int Warnungen,
    IReadOnlyList<Fb2DirektBetriebsbereitschaftPunkt> Punkte,
    Fb2DirektPraxisstartStufe PraxisstartStufe,
    string Kurzstatus,
    string Detail,
    string NaechsteAktion,
    string NormalerBedienhinweis,
    string Sicherheitslinie,
    string OffenePflichtpunkte);

public static class Fb2DirektBetriebsbereitschaftPruefung
{
    /// <summary>
    /// Bewertet die Betriebsbereitschaft für den FB2-Direktbetrieb anhand der übergebenen Lage; es wird weder gesendet noch Empfang geändert.
    /// </summary>
    public static Fb2DirektBetriebsbereitschaftBewertung Bewerte(Fb2DirektBetriebsbereitschaftLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        var punkte = new List<Fb2DirektBetriebsbereitschaftPunkt>();
        // The placeholder texts are used only for display. The pass check for the first point
        // tests the raw EigeneStation and ZielGueltig, not these strings.
        var eigenesRufzeichen = string.IsNullOrWhiteSpace(lage.EigeneStation)
            ? "kein Rufzeichen"
            : lage.EigeneStation.Trim();
        var ziel = string.IsNullOrWhiteSpace(lage.ZielStation)
            ? "kein Ziel"
            : lage.ZielStation.Trim();
        // Power passes only within 1..max. For example, 5 W of 10 passes, while 0 W, 12 W of 10,
        // or a maximum of 0 all fail.
        var istLeistungGrenzeInWerten = lage.SendeleistungWatt >= 1
            && lage.MaximaleLeistungWatt >= 1
            && lage.SendeleistungWatt <= lage.MaximaleLeistungWatt;
        // The helper appends to punkte, so the order of the calls below fixes the order of the
        // detail text and which failing critical point supplies the next action. A blank detail is
        // stored as "keine Angabe".
        void Hinzufuegen(
            string name,
            bool ok,
            bool kritisch,
            string detail,
            string naechsteAktion) =>
            punkte.Add(new Fb2DirektBetriebsbereitschaftPunkt(
                name,
                ok,
                kritisch,
                string.IsNullOrWhiteSpace(detail) ? "keine Angabe" : detail.Trim(),
                naechsteAktion));

        Hinzufuegen(
            "Rufzeichen und Ziel",
            !string.IsNullOrWhiteSpace(lage.EigeneStation) && lage.ZielGueltig,
            true,
            eigenesRufzeichen + " → " + ziel,
            "Eigenes Rufzeichen und gültiges Zielrufzeichen eintragen.");
        Hinzufuegen(
            "Frequenz",
            lage.FrequenzFreigegeben,
            true,
            lage.FrequenzText,
            "Freigegebene FB2-Frequenz aus dem Profil wählen.");
        Hinzufuegen(
            "Betriebsart",
            lage.BetriebsartVorhanden,
            true,
            lage.Betriebsart,
            "Betriebsart am Gerät setzen oder per CAT lesen.");
        Hinzufuegen(
            "Sendeleistung",
            istLeistungGrenzeInWerten,
            true,
            $"{lage.SendeleistungWatt} W von maximal {Math.Max(1, lage.MaximaleLeistungWatt)} W",
            "Sendeleistung in die Profilgrenze zurücknehmen.");
        // This point passes only when an input is selected, audio RX is running and FB2 auto-RX is
        // on, all three together.
        Hinzufuegen(
            "Audio-RX",
            lage.AudioEingangGewaehlt && lage.AudioEingangAktiv && lage.DauerRxAktiv,
            true,
            $"Eingang gewählt: {(lage.AudioEingangGewaehlt ? "ja" : "nein")}, " +
                $"Audio-RX: {(lage.AudioEingangAktiv ? "aktiv" : "aus")}, " +
                $"FB2-Auto-RX: {(lage.DauerRxAktiv ? "aktiv" : "aus")}",
            "Audioeingang wählen, Audio-RX starten und FB2-Auto-RX laufen lassen.");
        Hinzufuegen(
            "Audio-TX",
            lage.AudioAusgangGewaehlt,
            true,
            lage.AudioAusgangGewaehlt
                ? "Audioausgang gewählt"
                : "kein Audioausgang gewählt",
            "Audioausgang in den Einstellungen wählen.");
        Hinzufuegen(
            "Kanalwache",
            lage.KanalpruefungAktiv && lage.Fb1HorchfensterAktiv,
            true,
            "Kanalprüfung: " + (lage.KanalpruefungAktiv ? "aktiv" : "aus") +
                ", Vor-TX-Horchfenster: " +
                (lage.Fb1HorchfensterAktiv ? "aktiv" : "aus"),
            "Kanalprüfung und FB2-Vor-TX-Horchfenster einschalten.");
        // CAT must be connected and idle, and PTT must be off. A busy CAT blocks this point even
        // when it is connected.
        Hinzufuegen(
            "CAT und PTT",
            lage.CatVerbunden && !lage.CatBeschaeftigt && lage.PttAus,
            true,
            $"CAT: {(lage.CatVerbunden ? "verbunden" : "offen")}, " +
                $"beschäftigt: {(lage.CatBeschaeftigt ? "ja" : "nein")}, " +
                $"PTT: {(lage.PttAus ? "aus" : "aktiv")}",
            "CAT verbinden, laufende CAT-Aktion abwarten und PTT sicher ausgeschaltet halten.");
        // This point is non-critical, so a missing release gives only a warning. It is still
        // required separately for sendebereit and the AutomatikBereit stage.
        Hinzufuegen(
            "Echte CAT-PTT",
            lage.EchteCatPttFreigegeben,
            false,
            lage.EchteCatPttFreigegeben
                ? "bewusst freigegeben"
                : "noch gesperrt",
            "Für echten Funkbetrieb CAT-PTT bewusst freigeben; ohne Freigabe bleibt der Pfad trocken prüfbar.");
        Hinzufuegen(
            "Sendesicherheit",
            lage.SendesicherheitOk,
            true,
            string.IsNullOrWhiteSpace(lage.Sendesicherheitswarnung)
                ? "keine Warnung"
                : lage.Sendesicherheitswarnung,
            "Sendesicherheitswarnung beheben.");
        // An empty queue is non-critical. It moves the stage to EmpfangBereit instead of blocking.
        Hinzufuegen(
            "Warteschlange",
            lage.HatSendetextOderAuftrag,
            false,
            lage.HatSendetextOderAuftrag
                ? "Sendetext oder Auftrag vorhanden"
                : "noch kein Sendetext oder Auftrag",
            "Text schreiben und in die Warteschlange einreihen.");
        // This point always passes, so it never blocks and only adds its text to the detail line.
        Hinzufuegen(
            "Abbruchregel",
            true,
            false,
            "Abbruch bei Fremdsignal, falschem Ziel, PTT-Unklarheit, Übersteuerung oder Not-Aus",
            "Abbruchregel und Not-Aus vor dem Feldversuch laut bestätigen.");

        var erfuellt = punkte.Count(punkt => punkt.Ok);
        var kritischOffen = punkte.Count(
            punkt => punkt.Kritisch && !punkt.Ok);
        var normalerHinweisOffen = punkte.Count(
            punkt => !punkt.Kritisch && !punkt.Ok);
        // Any open critical point means Gesperrt. Otherwise any open non-critical point means
        // Warnung. For example, all critical points passing but no queued text gives Warnung.
        var status = kritischOffen > 0
            ? Fb2DirektBetriebsbereitschaftStatus.Gesperrt
            : normalerHinweisOffen > 0
                ? Fb2DirektBetriebsbereitschaftStatus.Warnung
                : Fb2DirektBetriebsbereitschaftStatus.Bereit;
        // RX readiness is computed from the snapshot directly, not from the points. It can
        // therefore be true while, say, the frequency point blocks, and it does not require a CAT
        // connection.
        var empfangsbereit = lage.AudioEingangGewaehlt
            && lage.AudioEingangAktiv
            && lage.DauerRxAktiv
            && lage.KanalpruefungAktiv
            && lage.Fb1HorchfensterAktiv
            && lage.PttAus
            && !lage.CatBeschaeftigt;
        // These conditions match those for the AutomatikBereit stage, so sendebereit is true
        // exactly when that stage is reached.
        var sendebereit = kritischOffen == 0
            && lage.HatSendetextOderAuftrag
            && lage.EchteCatPttFreigegeben;
        var praxisstartStufe = ErmittlePraxisstartStufe(
            kritischOffen,
            lage.HatSendetextOderAuftrag,
            lage.EchteCatPttFreigegeben);
        var kurzstatus = praxisstartStufe switch
        {
            Fb2DirektPraxisstartStufe.AutomatikBereit => "automatikbereit",
            Fb2DirektPraxisstartStufe.TrockenPruefbar => "trocken prüfbar, echte CAT-PTT fehlt",
            Fb2DirektPraxisstartStufe.EmpfangBereit => "empfangsbereit, noch ohne Auftrag",
            _ => "gesperrt"
        };
        // This takes the first failing critical point in insertion order. If both Frequenz and CAT
        // und PTT fail, the Frequenz action is used.
        var kritischerHinweis = punkte.FirstOrDefault(
            punkt => !punkt.Ok && punkt.Kritisch)?.NaechsteAktion;
        // This is reached only when no critical point is open. An empty queue then gets a hint
        // that the station stays in RX.
        if (kritischerHinweis is null && !lage.HatSendetextOderAuftrag)
        {
            kritischerHinweis = "Text schreiben und in die Warteschlange einreihen; FunkBrücke bleibt dabei im RX.";
        }

        // This is the last fallback once everything critical passes and a job exists. It asks for
        // the CAT-PTT release if that is still missing, otherwise to queue the message.
        kritischerHinweis ??= !lage.EchteCatPttFreigegeben
            ? "Echte CAT-PTT bewusst freigeben, wenn dieser Auftrag wirklich über Funk laufen soll."
            : "Nachricht einreihen; FunkBrücke sendet anschließend automatisch nach freiem Kanal.";
        // Each point becomes "Name: OK|Sperre|Hinweis (detail)" joined by " · ", for example
        // "Frequenz: Sperre (keine Angabe)".
        var detail = string.Join(
            " · ",
            punkte.Select(
                punkt =>
                    $"{punkt.Name}: {(punkt.Ok ? "OK" : punkt.Kritisch ? "Sperre" : "Hinweis")} ({punkt.Detail})"));
        // Only failing critical points are listed by name, in insertion order.
        var offenePflichtpunkte = string.Join(
            ", ",
            punkte
                .Where(punkt => !punkt.Ok && punkt.Kritisch)
                .Select(punkt => punkt.Name));
        // An empty list is replaced so that the safety line below always names something.
        if (string.IsNullOrWhiteSpace(offenePflichtpunkte))
        {
            offenePflichtpunkte = "keine";
        }

        var normalerBedienhinweis = praxisstartStufe switch
        {
            Fb2DirektPraxisstartStufe.AutomatikBereit =>
                "Normaler Ablauf: Ziel prüfen, Nachricht in die Warteschlange legen und Automatik prüfen; keine manuelle Sendetaste nötig.",
            Fb2DirektPraxisstartStufe.TrockenPruefbar =>
                "Trockenlauf möglich: Warteschlange und Vorprüfung sind nutzbar, echte HF bleibt ohne CAT-PTT-Freigabe aus.",
            Fb2DirektPraxisstartStufe.EmpfangBereit =>
                "Empfang läuft: Ziel wählen, Text schreiben und einreihen; FunkBrücke prüft danach automatisch.",
            _ =>
                "Erst die genannten Sperren beheben; FunkBrücke sendet nicht."
        };
        // With a blocked frequency, an idle RX chain and no release, this reads "RX bereit · TX
        // gesperrt/trocken · echte CAT-PTT gesperrt · offene Pflichtpunkte: Frequenz."
        var sicherheitslinie =
            $"RX {(empfangsbereit ? "bereit" : "offen")} · " +
            $"TX {(sendebereit ? "automatikbereit" : "gesperrt/trocken")} · " +
            $"echte CAT-PTT {(lage.EchteCatPttFreigegeben ? "frei" : "gesperrt")} · offene Pflichtpunkte: {offenePflichtpunkte}.";

        return new Fb2DirektBetriebsbereitschaftBewertung(
            status,
            empfangsbereit,
            sendebereit,
            erfuellt,
            punkte.Count,
            kritischOffen,
            normalerHinweisOffen,
            punkte,
            praxisstartStufe,
            kurzstatus,
            detail,
            kritischerHinweis,
            normalerBedienhinweis,
            sicherheitslinie,
            offenePflichtpunkte);
    }

    /// <summary>
    /// The checks run in precedence order. Any open critical point wins, then a missing job, then a
    /// missing CAT-PTT release. Only with all three cleared is the result AutomatikBereit.
    /// </summary>
    private static Fb2DirektPraxisstartStufe ErmittlePraxisstartStufe(
        int sperren,
        bool hatSendetextOderAuftrag,
        bool echteCatPttFreigegeben)
    {
        if (sperren > 0)
        {
            return Fb2DirektPraxisstartStufe.Gesperrt;
        }

        if (!hatSendetextOderAuftrag)
        {
            return Fb2DirektPraxisstartStufe.EmpfangBereit;
        }

        if (!echteCatPttFreigegeben)
        {
            return Fb2DirektPraxisstartStufe.TrockenPruefbar;
        }

        return Fb2DirektPraxisstartStufe.AutomatikBereit;
    }
}

/// <summary>
/// Bewerte returns at the first matching condition, so the order of the checks below is the
/// priority order of the phases.
/// </summary>
public static class Fb2DirektAutomatikAblaufPruefung
{
    /// <summary>
    /// Bewertet den sichtbaren Automatikablauf: Während TX läuft, wird keine zweite Aussendung gestartet; ansonsten wird die nächste fällige Phase ermittelt.
    /// </summary>
    public static Fb2DirektAutomatikAblaufStatus Bewerte(
        Fb2DirektAutomatikAblaufLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // A running transmission overrides everything else, including a busy CAT, so no second
        // transmission is scheduled while PTT or the send engine is active.
        if (lage.PttAktiv || lage.SendemotorLaeuft)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.Sendet,
                false,
                "FB2-Automatik: TX läuft.",
                "PTT oder Sendemotor ist aktiv; keine zweite Aussendung wird gestartet.",
                "Aussendung beenden lassen, danach RX automatisch wiederherstellen.");
        }

        // A busy CAT blocks automatic action but returns before the RX checks, so missing RX parts
        // are not reported in this case.
        if (lage.CatBeschaeftigt)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.Gesperrt,
                false,
                "FB2-Automatik wartet: CAT ist beschäftigt.",
                "Geräteabfrage oder PTT-Befehl läuft noch.",
                "CAT-Vorgang abwarten; die Warteschlange bleibt erhalten.");
        }

        // All missing RX parts are collected rather than just the first. For example, audio RX and
        // the channel check both off gives "Offen: Audio-RX, Kanalprüfung.". This phase still
        // allows automatic action, so setup can proceed.
        if (!lage.AudioEingangAktiv || !lage.DauerRxAktiv || !lage.KanalFreiPruefungAktiv || !lage.FbHorchfensterAktiv)
        {
            var fehlend = new List<string>();
            if (!lage.AudioEingangAktiv) fehlend.Add("Audio-RX");
            if (!lage.DauerRxAktiv) fehlend.Add("FB2-Auto-RX");
            if (!lage.KanalFreiPruefungAktiv) fehlend.Add("Kanalprüfung");
            if (!lage.FbHorchfensterAktiv) fehlend.Add("FB-Horchfenster");
            return NeuerStatus(
                Fb2DirektAutomatikPhase.EmpfangVorbereiten,
                true,
                "FB2-Automatik bereitet RX und Kanalwache vor.",
                "Offen: " + string.Join(", ", fehlend) + ".",
                "Audio-RX, FB2-Auto-RX und Kanalwache einschalten; danach Warteschlange automatisch prüfen.");
        }

        // The audio output is checked only when something would actually transmit. With nothing
        // due, a missing output does not block and the chain continues to the waiting or RX
        // phases.
        var ausgangNoetig = lage.HatTimeoutFaelligeWiederholung
            || lage.HatAntwortAuftrag
            || lage.HatFaelligenAuftrag;
        if (ausgangNoetig && !lage.AudioAusgangVorhanden)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.Gesperrt,
                false,
                "FB2-Automatik wartet: kein Audioausgang.",
                "Wiederholung, OK/Wiederholen-Antwort oder Nutzdatenauftrag würden senden, aber kein sendefähiger Audioausgang ist gewählt.",
                "Audioausgang wählen; die Warteschlange und offenen Antworten bleiben erhalten.");
        }

        // A due repetition takes precedence over a queued answer, which in turn takes precedence
        // over a new job.
        if (lage.HatTimeoutFaelligeWiederholung)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.WiederholungFaellig,
                true,
                "FB2-Automatik: Wiederholung ist fällig.",
                "Ein offener FB2-Auftrag hat kein passendes OK/Wiederholen erhalten.",
                "Wiederholung nach Limitregel in die Warteschlange legen und automatisch senden.");
        }

        if (lage.HatAntwortAuftrag)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.AntwortSenden,
                true,
                "FB2-Automatik: Antwort wartet auf TX.",
                "OK oder Wiederholen liegt in der Warteschlange.",
                "Nach freiem Kanal automatisch über den Sendemotor ausgeben.");
        }

        if (lage.HatFaelligenAuftrag)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.AuftragPruefen,
                true,
                "FB2-Automatik: Auftrag wird geprüft.",
                "Ein fälliger Rahmen liegt in der Warteschlange; der Nutzer muss keine Sendetaste drücken.",
                "Vor-TX-Prüfung, Horchfenster, Audioerzeugung und PTT automatisch abarbeiten.");
        }

        // An open QSO is reported only when nothing is due to send, so a pending answer or job
        // hides the waiting state.
        if (lage.HatOffenesQso)
        {
            return NeuerStatus(
                Fb2DirektAutomatikPhase.WartetAufAntwort,
                true,
                "FB2-Automatik wartet auf Antwort.",
                "Ein gesendeter FB2-Auftrag erwartet OK oder Wiederholen.",
                "FB2-Auto-RX laufen lassen; Timeout löst die Wiederholregel aus.");
        }

        // This is reached only when RX is complete and nothing is due or awaited.
        return NeuerStatus(
            Fb2DirektAutomatikPhase.EmpfangAktiv,
            true,
            "FB2-Automatik bereit: RX läuft.",
            "Keine fällige Aussendung; die Station hört auf FB2-Rahmen und Link-Baken.",
            "Nachricht in die Warteschlange legen oder Empfang weiterlaufen lassen.");
    }

    /// <summary>
    /// This helper only builds the status record from its arguments and holds no logic of its own.
    /// </summary>
    private static Fb2DirektAutomatikAblaufStatus NeuerStatus(
        Fb2DirektAutomatikPhase phase,
        bool darfAutomatischHandeln,
        string status,
        string detail,
        string naechsteAktion) =>
        new(phase, darfAutomatischHandeln, status, detail, naechsteAktion);
}
