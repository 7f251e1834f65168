/*
 * Turns a snapshot of the live receive pipeline into seven numbered step verdicts ("01"–"07") and
 * one overall status, and classifies individual received frames, mesh receptions and link beacons
 * as docking points. Bewerte runs the private step evaluators in a fixed order; the first blocking
 * step, or else the first waiting or open step, supplies the summary and the next action. The
 * frame, mesh and beacon evaluators are independent of that pipeline and share no state.
 * BewerteRahmen uses BereinigeRufzeichen to normalise the station's own callsign before comparing
 * it.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>Fasst die RX-Pipeline einheitlich als Praxisstatus zusammen.</summary>
public static class Fb2LiveRxPraxis
{
    /// <summary>Bewertet Audioquelle, Suchfenster, Decoder, Übernahme und Mesh-Andockpunkt.</summary>
    public static Fb2LiveRxPraxisStatus Bewerte(Fb2LiveRxPraxisLage lage, AudioPufferBewertung? puffer)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // Array order matters: the FirstOrDefault searches below take the earliest matching step,
        // so an earlier step's text wins over a later one, and the joined pipeline string shows
        // the steps in this order.
        Fb2LiveRxSchritt[] schritte =
        [
            BewerteAudioquelle(lage),
            BewerteTxSperre(lage),
            BewerteSuchmodi(lage),
            BewerteSuchfenster(lage, puffer),
            BewerteDecoder(lage, puffer),
            BewerteUebernahme(lage),
            BewerteMeshAndockpunkt(lage)
        ];

        var erster = schritte.FirstOrDefault(schritt => schritt.Blockiert);
        // Only "Wartet" and "Offen" count as waiting; "Läuft" and "Bereit" do not. For example, a
        // decoder step with "Läuft" is passed over in favour of a later "Offen" takeover step.
        var wartend = schritte.FirstOrDefault(schritt => schritt.Status is "Wartet" or "Offen");
        var zusammenfassung = erster is not null
            ? $"FB2-Live-RX gesperrt: {erster.Name}."
            : lage.DauerRxAktiv
                ? "FB2-Live-RX aktiv: Audiopuffer, Decoder und RX-Übernahme sind gekoppelt."
                : "FB2-Live-RX bereit: Dauer-RX ist vorbereitet, aber noch nicht aktiv.";
        // The next action is chosen in priority order: blocking step, then waiting step, then a
        // generic hint when every step is OK, running or ready.
        var naechsteAktion = erster?.NaechsteAktion
                             ?? wartend?.NaechsteAktion
                             ?? "Audioeingang und Dauer-RX weiterlaufen lassen; Treffer werden automatisch in den FB2-RX-Pfad übernommen.";
        // Yields something like "01 OK · 02 OK · 03 OK · 04 Wartet · 05 Wartet · 06 Offen · 07
        // Bereit", using each step's number and status.
        var pipeline = string.Join(" · ", schritte.Select(schritt => $"{schritt.Nummer} {schritt.Status}"));

        // The first flag needs no blocking step, active audio input, active continuous RX and a
        // puffer that exists and is evaluable. The second needs only no blocking step and active
        // continuous RX, so a null puffer still allows it.
        return new Fb2LiveRxPraxisStatus(
            zusammenfassung,
            pipeline,
            naechsteAktion,
            erster is null && lage.AudioEingangAktiv && lage.DauerRxAktiv && puffer?.IstAuswertbar == true,
            erster is null && lage.DauerRxAktiv,
            schritte);
    }

    /// <summary>Bewertet einen echten FB2-Rahmen als Direkt-QSO oder Mesh-Andockpunkt.</summary>
    public static Fb2LiveRxAndockpunkt BewerteRahmen(
        Fb2Rahmen rahmen,
        string eigenesRufzeichen,
        string quelle)
    {
        ArgumentNullException.ThrowIfNull(rahmen);

        // Only the own callsign is cleaned. Sender and receiver from the frame header are compared
        // as they stand, ignoring case. For example, " dl1abc " becomes "DL1ABC" and matches a
        // header value "Dl1Abc", but not "DL1ABC " with a trailing space.
        var eigenes = BereinigeRufzeichen(eigenesRufzeichen);
        var vonEigenem = rahmen.Kopf.Absender.Equals(
            eigenes,
            StringComparison.OrdinalIgnoreCase);
        var anEigenes = rahmen.Kopf.Empfaenger.Equals(
            eigenes,
            StringComparison.OrdinalIgnoreCase);
        var anAlle = rahmen.Kopf.Empfaenger.Equals(
            "ALLE",
            StringComparison.OrdinalIgnoreCase);
        // A frame is foreign only when it is neither from this station nor addressed to it or to
        // "ALLE".
        var fremd = !vonEigenem && !anEigenes && !anAlle;
        // The own sender is tested before the receiver. A frame from this station to "ALLE" or to
        // itself is therefore ignored as an echo. A frame from another station to "ALLE" or to
        // this station goes to DirektQso.
        var aktion = fremd
            ? Fb2LiveRxAndockAktion.MeshMithoeren
            : vonEigenem
                ? Fb2LiveRxAndockAktion.Ignorieren
                : Fb2LiveRxAndockAktion.DirektQso;

        var zusammenfassung = aktion switch
        {
            Fb2LiveRxAndockAktion.MeshMithoeren =>
                $"Mesh-Andockpunkt: FB2-Rahmen für {rahmen.Kopf.Empfaenger} mitgehört.",
            Fb2LiveRxAndockAktion.Ignorieren =>
                $"Mesh-Andockpunkt: eigenes Echo Sequenz {rahmen.Kopf.Sequenznummer} ignoriert.",
            _ =>
                $"Mesh-Andockpunkt: FB2-Rahmen {rahmen.Kopf.Sequenznummer} an diese Station geht in den Direkt-QSO-Pfad."
        };
        var naechsteAktion = aktion switch
        {
            Fb2LiveRxAndockAktion.MeshMithoeren =>
                "Nach Live-RX-Stabilisierung Routingfreigabe, Hop-Limit und ACK-Rückweg für diesen Fall prüfen.",
            Fb2LiveRxAndockAktion.Ignorieren =>
                "Eigenes Echo nur protokollieren.",
            _ =>
                "QSO-Pfad auswerten; Mesh aktualisiert nur Beobachtungsdaten."
        };

        // The seventh argument carries the foreign flag, followed by fixed true and false values.
        // The sequence number is rendered with ToString.
        return new Fb2LiveRxAndockpunkt(
            quelle,
            "FB2",
            rahmen.Kopf.Sequenznummer.ToString(),
            rahmen.Kopf.Absender,
            rahmen.Kopf.Empfaenger,
            aktion,
            fremd,
            true,
            false,
            zusammenfassung,
            naechsteAktion);
    }

    /// <summary>Bewertet das Ergebnis der robusten FB2-Mesh-Empfangskoordination.</summary>
    public static Fb2LiveRxAndockpunkt BewerteMeshEmpfang(
        string quelle,
        Fb2MeshEmpfangsBewertung empfang)
    {
        ArgumentNullException.ThrowIfNull(empfang);

        var weiterleitung = empfang.Weiterleitung;
        // Origin and final target prefer the forwarding data, then the order data, and fall back
        // to "unbekannt" when both are null or lack a value.
        var ursprung = weiterleitung?.UrsprungRufzeichen
                       ?? empfang.Auftrag?.UrsprungRufzeichen
                       ?? "unbekannt";
        var endziel = weiterleitung?.EndzielRufzeichen
                      ?? empfang.Auftrag?.EndzielRufzeichen
                      ?? "unbekannt";
        // The sequence is taken from the order's frame header first, then from the queue entry,
        // and otherwise shows "-".
        var sequenz = empfang.Auftrag?.Rahmen.Kopf.Sequenznummer.ToString()
                      ?? empfang.WarteschlangenEintrag?.Sequenznummer.ToString()
                      ?? "-";
        // Local delivery takes precedence over a prepared forward. When neither applies, the
        // reception is treated as listening in.
        var aktion = empfang.Zugestellt
            ? Fb2LiveRxAndockAktion.MeshLokalZustellen
            : empfang.WeiterleitungsauftragBereit
                ? Fb2LiveRxAndockAktion.MeshWeiterleiten
                : Fb2LiveRxAndockAktion.MeshMithoeren;
        // The two non-forwarding cases produce the same text from empfang.Status. Only the
        // forwarding case uses fixed wording.
        var zusammenfassung = aktion switch
        {
            Fb2LiveRxAndockAktion.MeshWeiterleiten =>
                "Mesh-Andockpunkt: Weiterleitung in die Warteschlange vorbereitet.",
            Fb2LiveRxAndockAktion.MeshLokalZustellen =>
                $"Mesh-Andockpunkt: {empfang.Status}",
            _ =>
                $"Mesh-Andockpunkt: {empfang.Status}"
        };
        var naechsteAktion = aktion switch
        {
            Fb2LiveRxAndockAktion.MeshWeiterleiten =>
                "Warteschlangenauftrag nach Kanalprüfung automatisch senden lassen.",
            Fb2LiveRxAndockAktion.MeshLokalZustellen =>
                empfang.NaechsteAktion,
            _ =>
                empfang.NaechsteAktion
        };

        // Tagged "FB2-MESH"; the first flag is always true. The second is true unless a forwarding
        // order is ready, and the third reports whether a queue entry is present.
        return new Fb2LiveRxAndockpunkt(
            quelle,
            "FB2-MESH",
            sequenz,
            ursprung,
            endziel,
            aktion,
            true,
            !empfang.WeiterleitungsauftragBereit,
            empfang.WarteschlangenEintrag is not null,
            zusammenfassung,
            naechsteAktion);
    }

    /// <summary>Bewertet einen Mesh-Linkbake als internen Live-RX-Andockpunkt.</summary>
    public static Fb2LiveRxAndockpunkt BewerteLinkBake(
        Fb2LinkBake bake,
        string quelle)
    {
        ArgumentNullException.ThrowIfNull(bake);

        // Beacons always target the fixed label "Mesh-Nachbartabelle" with the LinkBake action.
        // The neighbour count comes from bake.Nachbarn.Count.
        return new Fb2LiveRxAndockpunkt(
            quelle,
            "FB2L",
            bake.Sequenznummer.ToString(),
            bake.Rufzeichen,
            "Mesh-Nachbartabelle",
            Fb2LiveRxAndockAktion.LinkBake,
            true,
            true,
            false,
            $"Mesh-Andockpunkt: FB2L-Linkbake von {bake.Rufzeichen} mit {bake.Nachbarn.Count} Nachbar(n) übernommen.",
            "Nachbarliste und Route prüfen; automatische Nutzdaten-Weiterleitung bleibt gesperrt.");
    }

    private static Fb2LiveRxSchritt BewerteAudioquelle(Fb2LiveRxPraxisLage lage)
    {
        // Inactive audio input is the only case in which this step blocks.
        if (!lage.AudioEingangAktiv)
        {
            return new Fb2LiveRxSchritt(
                "01",
                "Audioquelle",
                "Sperre",
                "Audioeingang ist nicht aktiv.",
                "Audioeingang starten.",
                true);
        }

        // The step waits while fewer samples are collected than the rate's numeric value, which is
        // under one second of audio at that rate. For example, 24,000 of 48,000 samples gives
        // "Wartet". When AbtastrateHz is zero or lower, any count passes.
        if (lage.SampleAnzahl < lage.AbtastrateHz)
        {
            return new Fb2LiveRxSchritt(
                "01",
                "Audioquelle",
                "Wartet",
                $"{lage.SampleAnzahl:N0}/{lage.AbtastrateHz:N0} Samples gesammelt.",
                "Kurz weiter Audio sammeln.",
                false);
        }

        return new Fb2LiveRxSchritt(
            "01",
            "Audioquelle",
            "OK",
            $"{lage.SampleAnzahl:N0} Samples im Live-Puffer.",
            "Dauer-RX darf den Puffer bewerten.",
            false);
    }

    private static Fb2LiveRxSchritt BewerteTxSperre(Fb2LiveRxPraxisLage lage)
    {
        // Either an active PTT or a running send path blocks decoding, so receive evaluation never
        // overlaps with transmission.
        if (lage.PttAktiv || lage.SendepfadLaeuft)
        {
            return new Fb2LiveRxSchritt(
                "02",
                "TX-Sperre",
                "Sperre",
                "PTT oder Sendepfad ist aktiv.",
                "Sendepfad beenden und erst danach wieder dekodieren.",
                true);
        }

        return new Fb2LiveRxSchritt(
            "02",
            "TX-Sperre",
            "OK",
            "PTT ist aus und kein Sendepfad läuft; RX-Auswertung darf laufen.",
            "RX kann ohne Sendekollision prüfen.",
            false);
    }

    private static Fb2LiveRxSchritt BewerteSuchmodi(Fb2LiveRxPraxisLage lage)
    {
        // An empty mode list blocks the whole pipeline, because no decoder can be started without
        // a mode.
        if (lage.Suchmodi.Count == 0)
        {
            return new Fb2LiveRxSchritt(
                "03",
                "Suchmodi",
                "Sperre",
                "Kein FB2-MVP-Modus ist im aktuellen Profil erlaubt.",
                "Profil oder FB2-Modus prüfen.",
                true);
        }

        // Each mode is resolved through Fb2ModusKatalog.Hole, and the short names are joined with
        // "/". This step's outcome depends on the catalog returning an entry for every mode.
        var namen = string.Join(
            "/",
            lage.Suchmodi.Select(modus => Fb2ModusKatalog.Hole(modus).Kurzname));
        return new Fb2LiveRxSchritt(
            "03",
            "Suchmodi",
            "OK",
            $"Suchleiter aktiv: {namen}.",
            "Decoder mit diesen Modi starten.",
            false);
    }

    private static Fb2LiveRxSchritt BewerteSuchfenster(
        Fb2LiveRxPraxisLage lage,
        AudioPufferBewertung? puffer)
    {
        // A missing or non-evaluable puffer only waits and never blocks, so the pipeline can still
        // be reported as ready.
        if (puffer is null)
        {
            return new Fb2LiveRxSchritt(
                "04",
                "Suchfenster",
                "Wartet",
                "Noch keine Audiopufferbewertung vorhanden.",
                "Audio sammeln und Puffer bewerten.",
                false);
        }

        if (!puffer.IstAuswertbar)
        {
            return new Fb2LiveRxSchritt(
                "04",
                "Suchfenster",
                "Wartet",
                puffer.Status,
                "Auf vollständiges FB2-Signal warten; stumme Fenster nicht demodulieren.",
                false);
        }

        return new Fb2LiveRxSchritt(
            "04",
            "Suchfenster",
            "OK",
            puffer.Status,
            "MFSK-Suche starten.",
            false);
    }

    private static Fb2LiveRxSchritt BewerteDecoder(
        Fb2LiveRxPraxisLage lage,
        AudioPufferBewertung? puffer)
    {
        // The checks run in priority order: inactive continuous RX gives "Offen", a running
        // evaluation gives "Läuft" even without an evaluable puffer, an evaluable puffer gives
        // "Bereit", and anything else gives "Wartet".
        if (!lage.DauerRxAktiv)
        {
            return new Fb2LiveRxSchritt(
                "05",
                "Decoder",
                "Offen",
                "Dauer-RX ist noch nicht aktiv.",
                "Dauer-RX starten.",
                false);
        }

        if (lage.AuswertungLaeuft)
        {
            return new Fb2LiveRxSchritt(
                "05",
                "Decoder",
                "Läuft",
                "FB2-Decoder arbeitet im Hintergrund.",
                "UI bedienbar lassen und Ergebnis abwarten.",
                false);
        }

        if (puffer?.IstAuswertbar == true)
        {
            return new Fb2LiveRxSchritt(
                "05",
                "Decoder",
                "Bereit",
                "Puffer ist auswertbar; Decoder ist startbereit.",
                "Nächste gedrosselte Auswertung abwarten.",
                false);
        }

        return new Fb2LiveRxSchritt(
            "05",
            "Decoder",
            "Wartet",
            "Decoder wartet auf ein auswertbares Signal.",
            "Auf vollständigen FB2-Rahmen im Audiopuffer warten.",
            false);
    }

    private static Fb2LiveRxSchritt BewerteUebernahme(Fb2LiveRxPraxisLage lage)
    {
        // Hits take priority over duplicates. For example, 3 hits and 2 duplicates give "3
        // FB2-Treffer übernommen, 2 Duplikat(e) verworfen.". The N0 format adds group separators
        // according to the current culture.
        if (lage.TrefferAnzahl > 0)
        {
            var duplikatText = lage.DuplikatAnzahl > 0
                ? $", {lage.DuplikatAnzahl:N0} Duplikat(e) verworfen"
                : string.Empty;
            return new Fb2LiveRxSchritt(
                "06",
                "RX-Übernahme",
                "OK",
                $"{lage.TrefferAnzahl:N0} FB2-Treffer übernommen{duplikatText}.",
                "Rahmen im Einfachbetrieb auswerten; Duplikate nur protokollieren.",
                false);
        }

        // Duplicates alone do not count as a takeover, so the step keeps waiting until a new valid
        // frame arrives.
        if (lage.DuplikatAnzahl > 0)
        {
            return new Fb2LiveRxSchritt(
                "06",
                "RX-Übernahme",
                "Wartet",
                $"{lage.DuplikatAnzahl:N0} Duplikat(e) erkannt, aber noch kein neuer gültiger FB2-Rahmen übernommen.",
                "Auf einen neuen FB2-Rahmen warten.",
                false);
        }

        return new Fb2LiveRxSchritt(
            "06",
            "RX-Übernahme",
            "Offen",
            "Noch kein gültiger FB2-Rahmen übernommen.",
            "Dauer-RX weiterlaufen lassen oder Testaudio/zweite Station senden.",
            false);
    }

    private static Fb2LiveRxSchritt BewerteMeshAndockpunkt(Fb2LiveRxPraxisLage lage)
    {
        // Depends only on continuous RX. Hit counts do not affect this step.
        if (!lage.DauerRxAktiv)
        {
            return new Fb2LiveRxSchritt(
                "07",
                "Mesh-Andockpunkt",
                "Offen",
                "Mesh-Andockpunkt wartet auf Live-RX-Treffer.",
                "Erst Dauer-RX aktivieren.",
                false);
        }

        return new Fb2LiveRxSchritt(
            "07",
            "Mesh-Andockpunkt",
            "Bereit",
            "FB2- und FB2L-Treffer können intern an Mesh-Beobachtung/Nachbarn angedockt werden.",
            "Produktive Weiterleitung erst nach Feldnachweis freigeben.",
            false);
    }

    private static string BereinigeRufzeichen(string rufzeichen)
    {
        // Null is treated as empty. The value is trimmed and upper-cased with invariant culture.
        // Only letters, digits, '-' and '/' are kept, and the result is cut to 12 characters. For
        // example, " dl1abc/p " becomes "DL1ABC/P", and inner spaces are dropped by the filter.
        var sauber = new string((rufzeichen ?? string.Empty)
            .Trim()
            .ToUpperInvariant()
            .Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen is '-' or '/')
            .Take(12)
            .ToArray());

        // When nothing remains after cleaning, the comparison value is "UNBEKANNT". A header
        // containing that literal value would then count as the station's own callsign.
        return string.IsNullOrWhiteSpace(sauber)
            ? "UNBEKANNT"
            : sauber;
    }
}

/// <summary>Momentaufnahme der Avalonia-RX-Pipeline.</summary>
public sealed record Fb2LiveRxPraxisLage(
    bool AudioEingangAktiv,
    bool DauerRxAktiv,
    bool PttAktiv,
    bool SendepfadLaeuft,
    int SampleAnzahl,
    int AbtastrateHz,
    IReadOnlyList<Fb2UebertragungsModus> Suchmodi,
    bool AuswertungLaeuft,
    int TrefferAnzahl,
    int DuplikatAnzahl);
