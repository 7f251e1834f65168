/*
 * Judges whether a frame received from a counter-station proves a working FB2-MVP receive path,
 * using the last received frame plus expectations supplied by the caller. Bewerte runs six checks
 * in a fixed order: audio RX, frame, mode, stations, sequence/CRC and TX safety. It collects
 * Fb2MvpBetriebsfreigabePunkt results with the status "OK", "Offen", "Warnung" or "Sperre". While
 * no frame exists, the frame-dependent checks report "Offen" rather than locking, so the empty
 * start state is "offen", not "gesperrt". The result is "bestätigt" only when the last frame is a
 * packet frame and all six points are OK; mode acceptance reuses
 * Fb2MvpBetriebsfreigabePruefung.MvpModi.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MvpGegenstationsRxPruefung
{
    public static Fb2MvpGegenstationsRxErgebnis Bewerte(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        // The order sets the priority in BestimmeNaechsteAktion, which returns the first matching
        // point within each status class.
        var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
        {
            BewerteAudioRx(voraussetzungen),
            BewerteRahmen(voraussetzungen),
            BewerteModus(voraussetzungen),
            BewerteStationen(voraussetzungen),
            BewerteSequenzUndCrc(voraussetzungen),
            BewerteTxSicherheit(voraussetzungen),
        };

        var sperrungen = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var offen = punkte.Count(punkt => IstOffen(punkt.Status));
        var ok = punkte.Count(punkt => IstOk(punkt.Status));
        // The null-conditional access means that with no frame the comparison is made against null
        // and yields false instead of throwing.
        var letzterRahmenPasst = voraussetzungen.LetzterRahmen?.Kopf.Art == Fb2RahmenArt.Paket;
        // Requires every point to be OK; the separate lock, warning and open counts repeat that
        // condition. Example: with a valid packet frame, Dauer-RX off but the audio input active
        // still gives an OK Audio-RX point, because either path is accepted.
        var bestaetigt = letzterRahmenPasst
                         && sperrungen == 0
                         && warnungen == 0
                         && offen == 0
                         && ok == punkte.Count;
        // Locks take precedence. Anything neither locked nor fully confirmed is "offen", including
        // the case with no frame at all.
        var status = sperrungen > 0
            ? "gesperrt"
            : bestaetigt
                ? "bestätigt"
                : "offen";
        // Only the bestätigt text leaves out the counts; the other two texts share the same count
        // format.
        var zusammenfassung = status switch
        {
            "bestätigt" => "FB2-MVP-Gegenstations-RX bestätigt: letzter FB2-Paketrahmen ist auswertbar, CRC-geprüft und stationsplausibel; produktiver FB2-TX bleibt gesperrt.",
            "gesperrt" => $"FB2-MVP-Gegenstations-RX gesperrt: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperrungen} Sperre(n).",
            _ => $"FB2-MVP-Gegenstations-RX offen: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperrungen} Sperre(n).",
        };

        // The positional arguments are, in order: status, summary, next action, confirmed flag,
        // packet-frame flag and points.
        return new Fb2MvpGegenstationsRxErgebnis(
            status,
            zusammenfassung,
            BestimmeNaechsteAktion(status, punkte),
            bestaetigt,
            letzterRahmenPasst,
            punkte);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAudioRx(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        // Either an active audio input or an active Dauer-RX is enough for OK, and the three OK
        // branches differ only in text. This point is never blocking, even when neither path is
        // active.
        if (voraussetzungen.AudioEingangAktiv && voraussetzungen.DauerRxAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Audio-RX",
                "OK",
                "Audioeingang und FB2-Dauer-RX sind aktiv.",
                "Auf Gegenstationsrahmen warten oder letzten Treffer prüfen.",
                Blockierend: false);
        }

        if (voraussetzungen.AudioEingangAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Audio-RX",
                "OK",
                "Audioeingang ist aktiv; Gegenstationsrahmen können manuell oder per RX-Suche ausgewertet werden.",
                "Für laufende Versuche Dauer-RX einschalten.",
                Blockierend: false);
        }

        if (voraussetzungen.DauerRxAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Audio-RX",
                "OK",
                "FB2-Dauer-RX ist aktiv.",
                "Audioeingang weiter überwachen.",
                Blockierend: false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "Audio-RX",
            "Offen",
            "Kein aktiver FB2-RX-Pfad gemeldet.",
            "Audioeingang starten oder FB2-Dauer-RX einschalten.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteRahmen(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        // This check and the three after it handle a missing frame first by returning a
        // non-blocking Offen.
        if (voraussetzungen.LetzterRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Rahmen",
                "Offen",
                "Noch kein FB2-Paketrahmen einer Gegenstation empfangen.",
                "Gegenstation Test-TX senden lassen und Dauer-RX/RX-Suche laufen lassen.",
                Blockierend: false);
        }

        // A frame of another kind is a blocking Sperre, whereas no frame at all is only Offen.
        if (voraussetzungen.LetzterRahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Rahmen",
                "Sperre",
                $"Letzter FB2-Rahmen ist {voraussetzungen.LetzterRahmen.Kopf.Art}, aber erwartet wird ein Paketrahmen.",
                "Auf einen FB2-Test-TX-Paketrahmen warten.",
                Blockierend: true);
        }

        // An empty or whitespace source falls back to a fixed text; otherwise it is trimmed. A
        // missing receive time is reported as unknown, and a present one is shown in local time as
        // HH:mm:ss.
        var quelle = string.IsNullOrWhiteSpace(voraussetzungen.LetzteQuelle)
            ? "unbekannte Quelle"
            : voraussetzungen.LetzteQuelle.Trim();
        var zeit = voraussetzungen.LetzterEmpfang is null
            ? "Zeitpunkt unbekannt"
            : $"empfangen {voraussetzungen.LetzterEmpfang.Value.ToLocalTime():HH:mm:ss}";
        return new Fb2MvpBetriebsfreigabePunkt(
            "02",
            "Rahmen",
            "OK",
            $"FB2-Paketrahmen aus {quelle}, {zeit}, {voraussetzungen.LetzterRahmen.Kopf.NutzdatenBytes} Byte Nutzdaten.",
            "Modus, Stationen und CRC prüfen.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteModus(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.LetzterRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Offen",
                "Noch kein Modus aus einem Gegenstationsrahmen bekannt.",
                "FB2-Paketrahmen empfangen.",
                Blockierend: false);
        }

        // The mode comes from the received frame header, not from the local settings. Rejections
        // are checked in the order MVP list, then profile, then the optional expected mode.
        var modus = voraussetzungen.LetzterRahmen.Kopf.Modus;
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        var profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);
        if (!Fb2MvpBetriebsfreigabePruefung.MvpModi.Contains(modus))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Sperre",
                $"{modusDefinition.AnzeigeName} ist kein aktueller FB2-MVP-Gegenstationsmodus.",
                "Für den MVP-Nachweis 2-FSK bis OFDM schnell verwenden.",
                Blockierend: true);
        }

        if (!Fb2BetriebsprofilKatalog.IstModusErlaubt(voraussetzungen.Betriebsprofil, modus))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Sperre",
                $"{modusDefinition.AnzeigeName} ist im Profil {profil.AnzeigeName} nicht erlaubt.",
                "Profil oder Gegenstationsmodus passend wählen.",
                Blockierend: true);
        }

        // A null ErwarteterModus skips the comparison, so any MVP mode allowed in the profile
        // passes.
        if (voraussetzungen.ErwarteterModus is { } erwarteterModus && erwarteterModus != modus)
        {
            var erwarteterModusDefinition = Fb2ModusKatalog.Hole(erwarteterModus);
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Sperre",
                $"Empfangen wurde {modusDefinition.AnzeigeName}, erwartet war {erwarteterModusDefinition.AnzeigeName}.",
                "Gegenstation auf denselben FB2-Modus stellen.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "03",
            "Modus",
            "OK",
            $"{modusDefinition.AnzeigeName} ist im Profil {profil.AnzeigeName} als Gegenstations-RX auswertbar.",
            "Sequenz und Stationen prüfen.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteStationen(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.LetzterRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Offen",
                "Noch keine Absender-/Zielstation aus einem FB2-Paketrahmen.",
                "Gegenstationsrahmen empfangen.",
                Blockierend: false);
        }

        var kopf = voraussetzungen.LetzterRahmen.Kopf;
        // Both header call signs must normalise to at least three characters and must not be
        // UNBEKANNT, compared case-insensitively. Example: " ab " becomes "AB", which has length 2
        // and locks.
        if (!IstRufzeichenPlausibel(kopf.Absender) || !IstRufzeichenPlausibel(kopf.Empfaenger))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Sperre",
                $"Unplausible Stationsdaten: {kopf.Absender} → {kopf.Empfaenger}.",
                "Gegenstation und Rufzeichenkonfiguration prüfen.",
                Blockierend: true);
        }

        // Blank expectations skip the comparison. Call signs are compared after trimming and
        // upper-casing, so " abc" equals "ABC".
        if (!string.IsNullOrWhiteSpace(voraussetzungen.ErwarteterAbsender)
            && !IstGleichesRufzeichen(kopf.Absender, voraussetzungen.ErwarteterAbsender))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Sperre",
                $"Absender {kopf.Absender} passt nicht zur erwarteten Gegenstation {NormalisiereRufzeichen(voraussetzungen.ErwarteterAbsender)}.",
                "Erwartete Gegenstation oder Testpartner prüfen.",
                Blockierend: true);
        }

        // A receiver of ALLE passes for any expected receiver.
        if (!string.IsNullOrWhiteSpace(voraussetzungen.ErwarteterEmpfaenger)
            && !IstGleichesRufzeichen(kopf.Empfaenger, voraussetzungen.ErwarteterEmpfaenger)
            && !IstGleichesRufzeichen(kopf.Empfaenger, "ALLE"))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Sperre",
                $"Empfänger {kopf.Empfaenger} passt nicht zu {NormalisiereRufzeichen(voraussetzungen.ErwarteterEmpfaenger)} oder ALLE.",
                "Zielrufzeichen der Gegenstation prüfen.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "04",
            "Stationen",
            "OK",
            $"Stationsdaten plausibel: {kopf.Absender} → {kopf.Empfaenger}.",
            "CRC- und Sequenzbeleg übernehmen.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteSequenzUndCrc(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.LetzterRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "Sequenz/CRC",
                "Offen",
                "Noch keine Sequenz und keine Prüfsummen aus einem FB2-Paketrahmen.",
                "FB2-Paketrahmen empfangen.",
                Blockierend: false);
        }

        var kopf = voraussetzungen.LetzterRahmen.Kopf;
        // The sequence number is compared only when an expected one is given.
        if (voraussetzungen.ErwarteteSequenznummer is { } erwarteteSequenznummer
            && erwarteteSequenznummer != kopf.Sequenznummer)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "Sequenz/CRC",
                "Sperre",
                $"Sequenz {kopf.Sequenznummer} passt nicht zur erwarteten Sequenz {erwarteteSequenznummer}.",
                "Richtigen Test-TX-Rahmen erneut empfangen.",
                Blockierend: true);
        }

        // No checksum is compared in this method; both header CRC values are only formatted as at
        // least four hex digits (X4). Example: 0x1F is shown as 001F.
        return new Fb2MvpBetriebsfreigabePunkt(
            "05",
            "Sequenz/CRC",
            "OK",
            $"Sequenz {kopf.Sequenznummer}, Kopf-CRC {kopf.KopfPruefsumme:X4}, Nutzdaten-CRC {kopf.NutzdatenPruefsumme:X4}; Decoder hat beide CRCs geprüft.",
            "Nachweis dokumentieren.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteTxSicherheit(Fb2MvpGegenstationsRxVoraussetzungen voraussetzungen)
    {
        // The conditions are checked in the order active PTT, then released CAT-PTT, then the
        // productive-TX marker, and the first one that fails supplies the message. Unlike in the
        // operation release, a released CAT-PTT locks here.
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "TX-Sicherheit",
                "Sperre",
                "PTT ist aktiv.",
                "PTT ausschalten, bevor Gegenstations-RX bewertet wird.",
                Blockierend: true);
        }

        if (voraussetzungen.EchteCatPttFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "TX-Sicherheit",
                "Sperre",
                "Echte CAT-PTT ist freigegeben.",
                "CAT-PTT für den RX-Nachweis sperren.",
                Blockierend: true);
        }

        // The caller must report ProduktiverTxBleibtGesperrt as true; the operation release always
        // sets its result field of that name to true.
        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "TX-Sicherheit",
                "Sperre",
                "Produktiver FB2-TX ist nicht gesperrt markiert.",
                "Produktiven FB2-TX sperren.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "06",
            "TX-Sicherheit",
            "OK",
            "Keine PTT, keine CAT-PTT-Freigabe und produktiver FB2-TX bleibt gesperrt.",
            "RX-Nachweis darf ohne Sendefreigabe bewertet werden.",
            Blockierend: false);
    }

    private static string BestimmeNaechsteAktion(string status, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        // The priority is the first locking point, then the first Offen, then the first Warnung,
        // each in check order. The status-based texts apply only when all points are OK.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        if (blockierend is not null)
        {
            return blockierend.NaechsteAktion;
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

        return status == "bestätigt"
            ? "Gegenstations-RX ist bestätigt; als nächstes ACK/NACK-Regeln für FB2-Testpakete vorbereiten."
            : "Gegenstations-RX erneut prüfen.";
    }

    private static bool IstRufzeichenPlausibel(string rufzeichen)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen);
        // Normalisation happens first, so surrounding spaces do not count toward the
        // three-character minimum.
        return normalisiert.Length >= 3
               && !normalisiert.Equals("UNBEKANNT", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstGleichesRufzeichen(string links, string rechts) =>
        NormalisiereRufzeichen(links).Equals(NormalisiereRufzeichen(rechts), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null call sign becomes an empty string, so the plausibility check fails on length rather
    /// than throwing.
    /// </summary>
    private static string NormalisiereRufzeichen(string rufzeichen) =>
        (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// These status tests are case-insensitive, matching the helpers in the operation release
    /// class.
    /// </summary>
    private static bool IstOk(string status) =>
        status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    private static bool IstOffen(string status) =>
        status.Equals("Offen", StringComparison.OrdinalIgnoreCase);

    private static bool IstWarnung(string status) =>
        status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);

    private static bool IstSperre(string status) =>
        status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
}
