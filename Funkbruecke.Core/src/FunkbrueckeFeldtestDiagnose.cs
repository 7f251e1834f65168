/*
 * Maps each field-test fault kind to a fixed set of German texts for the operator and turns them
 * into a one-line message. ErzeugeHinweis is the single source of these texts: it picks a record
 * by switch and, when a detail is given, appends it to the meaning text. AlleStandardhinweise
 * calls it once per listed fault without a detail. ErzeugeKurzmeldung calls it and flattens four
 * of the record's fields into one sentence. No state changes after type initialisation.
 */
namespace Funkbruecke.Core.Kern;

public static class FunkbrueckeFeldtestDiagnose
{
    /// <summary>
    /// Built once, when the type is first used: nine hints in the switch's order, none of them
    /// carrying a detail. The fallback "UNBEKANNT" hint is not in this list, so a caller that needs
    /// a hint for a fault value absent from it must call ErzeugeHinweis directly.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeFeldtestDiagnoseHinweis> AlleStandardhinweise { get; } =
    [
        ErzeugeHinweis(FeldtestDiagnoseStoerung.KanalBelegt),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.KanalNichtPruefbar),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.KeineRoute),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.AlteLinks),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.MeshAckFehlt),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.TtlAbgelaufen),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.RetryLimit),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.ResumeUnvollstaendig),
        ErzeugeHinweis(FeldtestDiagnoseStoerung.NackOffen)
    ];

    /// <summary>
    /// Returns a new record on every call. A detail changes only Bedeutung; Kennung, Stufe and the
    /// other texts stay as set for the fault.
    /// </summary>
    public static FunkbrueckeFeldtestDiagnoseHinweis ErzeugeHinweis(FeldtestDiagnoseStoerung stoerung, string detail = "")
    {
        // Any value the switch does not list, such as an integer cast to the enum, falls to the
        // discard arm. It then gets the generic "UNBEKANNT" hint with level "Hinweis" instead of
        // an exception.
        var basis = stoerung switch
        {
            FeldtestDiagnoseStoerung.KanalBelegt => new FunkbrueckeFeldtestDiagnoseHinweis(
                "KANAL-BESETZT",
                "Kanal blockiert",
                "Sperre",
                "Gültiger fremder FB1-Rahmen gehört",
                "Die Frequenz gilt belegt, auch wenn der RX-Pegel niedrig wirkt.",
                "Restwartezeit abwarten, danach Horchfenster erneut prüfen und erst bei freiem FB1-Kanal senden.",
                "Rufzeichen, Sequenz, Uhrzeit und Restwartezeit notieren."),
            FeldtestDiagnoseStoerung.KanalNichtPruefbar => new FunkbrueckeFeldtestDiagnoseHinweis(
                "KANAL-UNGEPRUEFT",
                "Kanal nicht prüfbar",
                "Sperre",
                "Audioeingang oder FB1-Horchfenster fehlt",
                "Ohne prüfbares Audio kann FunkBrücke nicht erkennen, ob ein FB1-Rahmen läuft.",
                "Audioeingang starten, richtiges RX-Gerät wählen und Horchfenster erneut ausführen.",
                "Audioquelle, Windows-Pegel, Wasserfall und Live-RX prüfen."),
            FeldtestDiagnoseStoerung.KeineRoute => new FunkbrueckeFeldtestDiagnoseHinweis(
                "MESH-ROUTE-FEHLT",
                "Keine Route",
                "Fehler",
                "Keine gültige Mesh-Route zum Ziel",
                "Das Ziel ist aktuell nicht über frische Nachbar- oder Erreichbarkeitsdaten erreichbar.",
                "Zielrufzeichen prüfen, Statusbake abwarten oder eine Zwischenstation mit Sicht zum Ziel einbinden.",
                "Mesh-Tabelle, Link-Alter, Zielrufzeichen und direkte Nachbarn vergleichen."),
            FeldtestDiagnoseStoerung.AlteLinks => new FunkbrueckeFeldtestDiagnoseHinweis(
                "MESH-LINK-ALT",
                "Alte Links",
                "Warnung",
                "Nachbarinformationen sind abgelaufen oder schwach",
                "Alte Links können eine Route besser aussehen lassen, als sie im Feld noch ist.",
                "Statusbaken empfangen, Erreichbarkeiten aktualisieren und Route danach neu berechnen.",
                "Zeit seit letzter Bake, Link-Alter-Grenze, Paketverlust und Ersatzhop prüfen."),
            FeldtestDiagnoseStoerung.MeshAckFehlt => new FunkbrueckeFeldtestDiagnoseHinweis(
                "MESH-ACK-FEHLT",
                "ACK fehlt",
                "Warnung",
                "Ende-zu-Ende-Mesh-ACK kam nicht zurück",
                "Die Nutzlast kann unterwegs, am Ziel oder auf dem Rückweg zur Bestätigung hängen.",
                "Ausgangskorb prüfen, kurze Testnachricht senden und Route vor Datei-Resume neu bewerten.",
                "Paket-ID, Ziel, letzten nächsten Hop, Sendeversuche und Rückroute notieren."),
            FeldtestDiagnoseStoerung.TtlAbgelaufen => new FunkbrueckeFeldtestDiagnoseHinweis(
                "MESH-TTL",
                "TTL abgelaufen",
                "Fehler",
                "Zeit-TTL des Mesh-Pakets ist abgelaufen",
                "Das Paket ist zu alt und darf nicht weiter wiederholt oder weitergeleitet werden.",
                "Frische Route berechnen und nur die betroffenen Nutzdaten neu vorbereiten.",
                "Erstellzeit, TTL, Link-Alter, Wartezeiten und offene ACKs vergleichen."),
            FeldtestDiagnoseStoerung.RetryLimit => new FunkbrueckeFeldtestDiagnoseHinweis(
                "MESH-RETRY-LIMIT",
                "Versuchslimit",
                "Fehler",
                "Maximale Sendeversuche sind erreicht",
                "Weitere automatische Wiederholungen würden den Kanal belasten, ohne die Ursache zu lösen.",
                "Kanal, Gegenstation, Route und Leistung prüfen; danach gezielt Resume oder neue kurze Testnachricht starten.",
                "Versuchszähler, Retry-Intervall, letzte ACK-Zeit und Gegenstation prüfen."),
            FeldtestDiagnoseStoerung.ResumeUnvollstaendig => new FunkbrueckeFeldtestDiagnoseHinweis(
                "DATEI-RESUME",
                "Resume blockiert",
                "Fehler",
                "Datei-Sendepuffer oder lokale Chunks fehlen",
                "FunkBrücke kann fehlende Chunks nur erneut senden, wenn die lokalen Daten noch vollständig vorhanden sind.",
                "Sendepuffer prüfen, fehlende Chunkbereiche wiederherstellen oder Datei erneut vorbereiten.",
                "Datei-ID, Chunkanzahl, fehlende Chunknummern und Ausgangskorbeinträge prüfen."),
            FeldtestDiagnoseStoerung.NackOffen => new FunkbrueckeFeldtestDiagnoseHinweis(
                "DATEI-NACK",
                "NACK offen",
                "Hinweis",
                "Empfangsstation meldet fehlende Datei-Chunks",
                "Nur die genannten Chunks müssen erneut über eine frische Route vorbereitet werden.",
                "NACK prüfen, Problemchunks übernehmen und gezielt Resume vorbereiten.",
                "NACK-Absender, fehlende Chunks, Rückroute und bereits bestätigte Chunks prüfen."),
            _ => new FunkbrueckeFeldtestDiagnoseHinweis(
                "UNBEKANNT",
                "Unbekannt",
                "Hinweis",
                "Keine bekannte Feldtestlage",
                "Für diese Lage gibt es noch keinen eigenen Diagnosehinweis.",
                "Status und Protokoll prüfen.",
                "Beobachtung notieren.")
        };

        // A null, empty or whitespace-only detail leaves the hint unchanged. Otherwise a copy with
        // only Bedeutung replaced is returned. For KeineRoute with detail " Ziel fehlt ", the
        // meaning becomes "…oder Erreichbarkeitsdaten erreichbar. Detail: Ziel fehlt".
        return string.IsNullOrWhiteSpace(detail)
            ? basis
            : basis with { Bedeutung = basis.Bedeutung + " Detail: " + detail.Trim() };
    }

    public static string ErzeugeKurzmeldung(FeldtestDiagnoseStoerung stoerung, string detail = "")
    {
        var hinweis = ErzeugeHinweis(stoerung, detail);
        // Only Stufe, Ursache, Bedeutung and NaechsteAktion appear here; Kennung, Lage and
        // ImFeldPruefen are left out. The Ursache texts have no final period, so one is added
        // here, while each Bedeutung ends with its own. For example, KeineRoute yields "Fehler:
        // Keine gültige Mesh-Route zum Ziel. Das Ziel ist … erreichbar. Nächster Schritt:
        // Zielrufzeichen prüfen, …".
        return $"{hinweis.Stufe}: {hinweis.Ursache}. {hinweis.Bedeutung} Nächster Schritt: {hinweis.NaechsteAktion}";
    }
}
