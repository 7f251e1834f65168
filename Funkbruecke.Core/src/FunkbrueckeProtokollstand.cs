/*
 * Judges one received FB1 packet for compatibility and holds a fixed catalog of the current
 * FB2/Mesh working draft. PruefeFb1Paket walks a short decision chain: first the version, then the
 * packet type, and for forwarding packets also the decoded Mesh payload kind. Each path returns a
 * new FunkbrueckeProtokollKompatibilitaetsPruefung with a label, a status, a boolean, a reason and
 * a recommended action. Aktuell is built once and gives the layers, compatibility rules and
 * field-test requirements as plain data. The only shared state is the ArbeitsfassungVersion
 * constant, and no call order is required because the check never reads the catalog.
 */
namespace Funkbruecke.Core.Kern;

public static class FunkbrueckeProtokollstand
{
    /// <summary>
    /// As a const, this value is compiled into every assembly that references it, so after a change
    /// those assemblies must be rebuilt to see the new value. Inside this class it sets the catalog
    /// version and the version of the FB2L and FB2 layers.
    /// </summary>
    public const string ArbeitsfassungVersion = "0.9.330";

    /// <summary>
    /// The boolean passed after the status is true exactly when the status is Erlaubt and false for
    /// Gesperrt and Beobachten, so callers can read either one. Example: a version 1 packet of type
    /// Weiterleitung whose payload decodes to kind "ping" passes the version check, skips the
    /// Status branch, matches "Ping" ignoring case, and returns Erlaubt with the label "Mesh-ping".
    /// </summary>
    public static FunkbrueckeProtokollKompatibilitaetsPruefung PruefeFb1Paket(FunkbrueckePaket paket)
    {
        // The version test comes first, so a non-1 packet is blocked before its type is examined
        // and its payload is never decoded. Example: Version 2 of type Weiterleitung returns
        // Gesperrt and false, and the codec is not called.
        if (paket.Version != 1)
        {
            return new FunkbrueckeProtokollKompatibilitaetsPruefung(
                "FB1-Rahmen",
                ProtokollKompatibilitaetsStatus.Gesperrt,
                false,
                $"FB1-Version {paket.Version} ist nicht kompatibel; erwartet wird Version 1.",
                "Rahmen nicht automatisch verarbeiten, Gegenstation auf FB1 v1/Mesh 0.8 prüfen.");
        }

        // Status frames are accepted on their type alone, and their payload is not inspected here.
        if (paket.Typ == PaketTyp.Status)
        {
            return new FunkbrueckeProtokollKompatibilitaetsPruefung(
                "Mesh-Status",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                true,
                "FB1-v1-Statusrahmen ist mit der Mesh-Arbeitsfassung 0.8 kompatibel.",
                "Nachbarn und Erreichbarkeiten übernehmen, danach Route prüfen.");
        }

        // Only forwarding packets have their payload decoded. Their result depends on the Mesh
        // payload kind, not on the frame.
        if (paket.Typ == PaketTyp.Weiterleitung)
        {
            // The null test also covers the case where the codec reports success but gives no
            // payload, which gets the same Beobachten result as a decode failure. Interpolating a
            // null fehler produces empty text, so the reason then ends after the colon.
            if (!MeshWeiterleitungCodec.VersucheDekodieren(paket.Nutzlast, out var nutzlast, out var fehler) || nutzlast is null)
            {
                return new FunkbrueckeProtokollKompatibilitaetsPruefung(
                    "Mesh-Weiterleitung",
                    ProtokollKompatibilitaetsStatus.Beobachten,
                    false,
                    $"FB1-v1-Rahmen gültig, aber Mesh-Nutzlast nicht lesbar: {fehler}",
                    "Rahmen archivieren, nicht weiterleiten und Gegenstation/Version prüfen.");
            }

            // A payload kind that decodes but is not on the known list is downgraded to Beobachten
            // with false, not blocked, so the frame stays observable without starting a control
            // action. The label uses the kind exactly as received, so the casing of the input
            // shows up in "Mesh-…".
            return IstBekannteMeshNutzlastArt(nutzlast.NutzlastArt)
                ? new FunkbrueckeProtokollKompatibilitaetsPruefung(
                    $"Mesh-{nutzlast.NutzlastArt}",
                    ProtokollKompatibilitaetsStatus.Erlaubt,
                    true,
                    $"Mesh-Nutzlastart {nutzlast.NutzlastArt} ist in der Arbeitsfassung 0.8 bekannt.",
                    "Paket normal zustellen, weiterleiten oder als Steuerrahmen behandeln.")
                : new FunkbrueckeProtokollKompatibilitaetsPruefung(
                    "Mesh-unbekannt",
                    ProtokollKompatibilitaetsStatus.Beobachten,
                    false,
                    $"Mesh-Nutzlastart {nutzlast.NutzlastArt} ist in der Arbeitsfassung 0.8 nicht als Steuerfunktion bekannt.",
                    "Nur beobachten oder als Text behandeln, keine neue Steueraktion daraus ableiten.");
        }

        // This is the fallback for every PaketTyp value other than Status and Weiterleitung,
        // including any enum value not named above. Such values are accepted without any payload
        // check, and the label is built from the enum name.
        return new FunkbrueckeProtokollKompatibilitaetsPruefung(
            $"FB1-{paket.Typ}",
            ProtokollKompatibilitaetsStatus.Erlaubt,
            true,
            $"FB1-v1-Pakettyp {paket.Typ} ist im produktiven Pfad kompatibel.",
            "Rahmen normal verarbeiten und bei Bedarf ACK/NACK erzeugen.");
    }

    /// <summary>
    /// This compares against eight fixed names using ordinal, culture-independent, case-insensitive
    /// equality, so "dateichunk" or "PONG" match but a kind such as "Datei" does not and leads to
    /// the Beobachten branch. To extend the accepted kinds, add another name to this chain.
    /// </summary>
    private static bool IstBekannteMeshNutzlastArt(string nutzlastArt) =>
        nutzlastArt.Equals("Text", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("HopBestaetigung", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("Zustellbestaetigung", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("Fehler", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("Ping", StringComparison.OrdinalIgnoreCase)
        || nutzlastArt.Equals("Pong", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// This is a get-only auto-property, so it is initialized once, during type initialization, and
    /// every read returns that same instance. The constructor arguments come in this order:
    /// version, title, target, FB1 status, next step, five layers, five compatibility rules and
    /// eleven field-test requirements. Only the version argument and the version of the FB2L and
    /// FB2 layers come from ArbeitsfassungVersion. The title text contains its own literal version,
    /// and the Mesh and OFDM layers use "FB2" as their version, so changing the constant does not
    /// update those texts.
    /// </summary>
    public static FunkbrueckeProtokollArbeitsfassung Aktuell { get; } = new(
        ArbeitsfassungVersion,
        "FB2-/Mesh-Protokoll Zielstandard v0.9.330",
        "FB2 mit adaptiven Modi, Kompression, ARQ, Datei- und Mesh-Nutzlasten",
        "FB1 bleibt Altbestand ohne neue Erweiterungen",
        "FB2/FB2L stabilisieren, reale Mehrstations- und Hardwaretests vorbereiten.",
        new[]
        {
            new FunkbrueckeProtokollSchicht(
                "FB1",
                "1",
                ProtokollBetriebsstatus.Geplant,
                "Altbestand für Lesbarkeit, Diagnose und schrittweise Migration.",
                "Keine neuen FB1-Protokollfelder und keine neuen FB1-Sendefunktionen."),
            new FunkbrueckeProtokollSchicht(
                "Mesh",
                "FB2",
                ProtokollBetriebsstatus.Arbeitsfassung,
                "FB2-Nutzlasten für automatische Weiterleitung, technische BAKE, Zustellbestätigung, Fehlerantworten, Ping/RTT und Datei-NACK/Resume.",
                "Routung und Persistenz sind aktiv, sollen aber vor v1.0.0 noch mit mehreren Stationen stabilisiert werden."),
            new FunkbrueckeProtokollSchicht(
                "FB2L",
                ArbeitsfassungVersion,
                ProtokollBetriebsstatus.Arbeitsfassung,
                "Kompakte Link-Baken für Modus-, Nachbar-, RTT-, Versions- und Qualitätsdaten der FB2-Schicht.",
                "Wird lokal ausgewertet, an die Karte gekoppelt und an FB2L-Web gemeldet."),
            new FunkbrueckeProtokollSchicht(
                "FB2",
                ArbeitsfassungVersion,
                ProtokollBetriebsstatus.Arbeitsfassung,
                "Adaptive Übertragungsschicht von 2-FSK bis OFDM mit automatischer Moduswahl und Mesh-Weiterleitung.",
                "Vor jeder Aussendung bleiben Kanalprüfung, Warteschlange und RX-Rückkehr Pflicht."),
            new FunkbrueckeProtokollSchicht(
                "OFDM",
                "FB2",
                ProtokollBetriebsstatus.Arbeitsfassung,
                "Breitere FB2-Modi für passende FM-/Laborprofile.",
                "Nicht für SSB-Schmalprofile freigeben; Profilgrenzen bleiben verbindlich.")
        },
        new[]
        {
            new FunkbrueckeProtokollKompatibilitaetsRegel(
                "FB2-Rahmen",
                "FB2-Umschlag, gültige CRCs, Kompression und bekannte Nutzlastart",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Chat, ACK/NACK, Dateien, BAKE, Ping/RTT und Weiterleitung laufen über den FB2-Zielpfad.",
                "Ungültige CRC, zu langer Pfad oder unbekannte Steuerart werden nicht automatisch verarbeitet."),
            new FunkbrueckeProtokollKompatibilitaetsRegel(
                "FB2-Mesh-Arbeitsfassung",
                "FB2-Daten, FB2-BAKE, FB2L-Linkdaten und Mesh-Weiterleitung",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Daten, Datei, Hop-Bestätigung, Ende-ACK, NACK, Fehler, Modusprobe, BAKE und Ping/Pong sind bekannte Steuer- und Nutzlastarten.",
                "Unbekannte Mesh-Nutzlastarten werden nicht als neue Steuerfunktion gewertet."),
            new FunkbrueckeProtokollKompatibilitaetsRegel(
                "Mehrstationsversuch",
                "alle Stationen arbeiten mit FB2/FB2L und melden Rufzeichen, Version, Locator, Modus und Nachbarn",
                ProtokollKompatibilitaetsStatus.Beobachten,
                "Bei gemischten Ständen sind Chat/ACK noch möglich, Mesh-Datei und Resume müssen besonders geprüft werden.",
                "Protokoll-Tab und Mesh-Diagnose vor dem Funkversuch vergleichen."),
            new FunkbrueckeProtokollKompatibilitaetsRegel(
                "FB1-Altbestand",
                "FB1-Rahmen sind nur noch Migrations- und Diagnosebestand",
                ProtokollKompatibilitaetsStatus.Beobachten,
                "Bestehende Lesepfade dürfen bleiben, neue Steuer- und Sendefunktionen entstehen aber nur noch in FB2.",
                "FB1-Bezug in Anleitung, Webseite und Download schrittweise entfernen."),
            new FunkbrueckeProtokollKompatibilitaetsRegel(
                "OFDM",
                "FB2-Profilgrenze",
                ProtokollKompatibilitaetsStatus.Beobachten,
                "OFDM gehört zum FB2-Zielpfad, wird aber nur in passenden breiten Profilen genutzt.",
                "SSB-Schmalprofile bei maximal 2,4 kHz halten.")
        },
        new[]
        {
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Stationsstand",
                "Alle beteiligten Stationen nennen Softwareversion, Rufzeichen, Frequenz, Betriebsart, Leistung und FB2-/Mesh-Stand.",
                "Feldtest-Kurzstart Schritt 1 und Abnahmeprotokoll sichern dieselben Angaben.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Kein produktiver Mehrstationsversuch ohne abgestimmten Stationsstand.",
                "Versions- oder Profilabweichungen zuerst als Beobachtung dokumentieren, nicht durch stilles Fallback verstecken."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "FB2-Rahmenformat",
                "Rahmen verwenden `FB2|TYP|SEQ|ABSENDER>PFAD|DATEN` mit gültigen CRCs, optionaler Kompression und maximal sechs Hops.",
                "Paketdecoder, Archiv und Protokoll-Kompatibilitätsprüfung zeigen Version, Typ, Sequenz und CRC-Lage.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Ungültige CRC, zu lange Pfade oder fremde Zielpakete werden nicht automatisch übernommen.",
                "Neue Rahmenfelder nur mit FB2-Core-Test, Monitoranzeige und Funklastbewertung ergänzen."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Kanalprüfung",
                "Vor jeder Aussendung läuft ein aktiver Audioeingang mit Horchfenster auf gültige FunkBrücke-Rahmen; nur ein gültiger fremder Rahmen blockiert TX.",
                "Kanalwächter, Feldtest-Kurzstart und Diagnosehilfe nennen frei, blockiert oder nicht prüfbar.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "RX-Pegel allein ist keine Sendesperre; fehlender Audioeingang sperrt den kontrollierten Feldtest.",
                "Keine neue TX-Funktion darf das Horchfenster umgehen."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "FB2-BAKE/FB2L",
                "Technische Baken sind sparsam, ACK-los, zufallsversetzt und enthalten eigene Stationsdaten, direkte Nachbarn und wenige Topologie-Deltas.",
                "Mesh-Tabelle und Mehrstationsdiagnose zeigen gelernte Links, Alter und Erreichbarkeiten.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Link-TTL ist 300 Sekunden; Stationen dürfen bis 60 Minuten grau sichtbar bleiben, Links laufen jedoch per TTL aus.",
                "Neue Bake-Felder müssen funk- und byte-sparsam bleiben."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Routensuche",
                "Pakete nutzen Zielrufzeichen, Hop-Limit, Zeit-TTL, Duplikat-Merker und die schnellste/sicherste Route.",
                "Mesh-Tab zeigt Pfad, nächsten Hop, Latenz, Sicherheit und Mehrstationsdiagnose.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Keine Route bedeutet keine automatische Weiterleitung.",
                "Routingänderungen brauchen Tests für fehlende Route, alte Links, Duplikate, TTL und Ersatzwege."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Zustellung",
                "Hop-Bestätigungen laufen direkt zum vorherigen Hop; Ende-ACK und Fehlerantworten laufen zurück zum Ursprung.",
                "Ausgangskorb, Paketmonitor und Diagnosehilfe zeigen Hop bestätigt, zugestellt, wartet oder fehlgeschlagen.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Ohne Hop-ACK wird nur der direkte Hop unsicher; ohne Ende-zu-Ende-ACK bleibt der Auftrag offen, bis Retry, TTL oder Versuchslimit greifen.",
                "Neue Fehlerarten müssen als beobachtbar beginnen und dürfen alte Stationen nicht zu falschen ACKs verleiten."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Datei und Resume",
                "Mesh-Dateien bleiben klein, nutzen DateiChunk, DateiNack, Sendepuffer, Chunkbereich und gezieltes Resume.",
                "Datei-Arbeitsliste, Wiederanlaufprüfung und Detailzeilen zeigen offene Chunks, NACK und Resume-Bereitschaft.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Aktuelles Dateilimit 24 KiB; Chunks 40 bis 240 Byte, Standard 120 Byte.",
                "Dateiänderungen müssen Neustart, fehlenden Sendepuffer und lokale RX-Lücken prüfen."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Feldtestgrenzen",
                "Paketgröße, Datei-Limit, TTL, Hops, Duplikat-Merker, Link-Alter, Retry und Prioritäten liegen im geprüften Arbeitsbereich.",
                "Feldtestgrenzen zeigen OK, Warnung oder Sperre.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Sperren werden vor produktiven Sendeaufträgen korrigiert.",
                "Neue Grenzwerte brauchen Core-Regel, UI-Anzeige, Dokumentation und Testfall."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "Nachweise",
                "Reale Tests sichern Abnahmeprotokoll, Archivexport, Frequenz, Betriebsart, Leistung, Antenne, Stationen und Auffälligkeiten.",
                "Test-Tab, Archivexport und Bedienungsanleitung nennen die zu sichernden Dateien.",
                ProtokollKompatibilitaetsStatus.Erlaubt,
                "Ohne Nachweis ist ein Feldtestergebnis nicht reproduzierbar genug für v1.0.0.",
                "Fehlerberichte sollten mindestens Protokollstand, Rahmenbeispiel, Route und Export enthalten."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "FB1-Altbestand",
                "FB1 v1 bleibt nur lesbar; Mesh-Datei und Resume werden auf FB2-Zielpfade überführt.",
                "Kompatibilitätsregeln und Mehrstationsdiagnose nennen Beobachtungsfälle.",
                ProtokollKompatibilitaetsStatus.Beobachten,
                "Keine neue Steuerfunktion wird aus FB1-Altbestand abgeleitet.",
                "FB1-Bezug in Bedienung, Anleitung, Webseite und Download weiter entfernen."),
            new FunkbrueckeProtokollFeldtestVorgabe(
                "OFDM-Profilgrenze",
                "OFDM robust, normal und schnell gehören zum FB2-Zielpfad, aber nur für passende breite Profile.",
                "Protokoll-Tab, FB2-Status und Bedienungsanleitung nennen Profilgrenze und Signalbreite.",
                ProtokollKompatibilitaetsStatus.Beobachten,
                "SSB-Schmalbetrieb bleibt schmalbandig; breite Modi laufen nur in FM-/Laborprofilen.",
                "Modusautomatik muss Profil, SNR, RTT, Paketverlust und Frequenzabweichung gemeinsam bewerten.")
        });
}
