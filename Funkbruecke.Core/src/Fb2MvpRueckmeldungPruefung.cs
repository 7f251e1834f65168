/*
 * Checks, without transmitting, whether an ACK or NACK control frame may be prepared for a
 * received FB2 packet frame, and builds that frame only as a preview. Bewerte runs six checks in a
 * fixed order (RX reference, frame, mode, stations, TX safety, automation), each yielding a point
 * with status OK, Offen or Sperre. It counts these statuses and encodes the control frame only
 * when every point is OK. Overall status, message and next action all come from the same points.
 * The station check and the frame encoder use the same helpers to resolve sender and receiver, so
 * the previewed frame carries exactly the callsigns that were checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Trockene ACK/NACK-Regelprüfung für den optionalen FB2-MVP.
///
/// Die Klasse darf NACK/ACK-/Steuerrahmen nur vorbereiten. Sie darf nicht senden, nicht in
/// Funkpfade schreiben, nicht als Testpaket-Erfolg werten und kein Mesh- oder Relaisverhalten
/// öffnen.
/// </summary>
public static class Fb2MvpRueckmeldungPruefung
{
    public static Fb2MvpRueckmeldungErgebnis Bewerte(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        // The order of this array matters: BestimmeNaechsteAktion returns the action of the first
        // matching point, so an earlier check (for example 01 RX-Bezug) wins over a later one with
        // the same status.
        var punkte = new[]
        {
            BewerteRxBezug(voraussetzungen),
            BewerteRahmen(voraussetzungen),
            BewerteModus(voraussetzungen),
            BewerteStationen(voraussetzungen),
            BewerteTxSicherheit(voraussetzungen),
            BewerteAutomatik(voraussetzungen)
        };

        // Only points flagged as blocking count as locks. Every Sperre point built in this class
        // passes true as its last constructor argument.
        var sperreAnzahl = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        var warnAnzahl = punkte.Count(punkt => IstWarnung(punkt.Status));
        var offenAnzahl = punkte.Count(punkt => IstOffen(punkt.Status));
        var okAnzahl = punkte.Count(punkt => IstOk(punkt.Status));

        // The preview requires all six points to be OK. For example, a single Offen point, such as
        // an unconfirmed RX, makes okAnzahl 5 of 6, so the preview stays null.
        Fb2Rahmen? vorschau = sperreAnzahl == 0 && warnAnzahl == 0 && offenAnzahl == 0 && okAnzahl == punkte.Length
            ? ErzeugeRueckmeldungRahmen(voraussetzungen)
            : null;

        // A blocking Sperre outranks everything and gives "gesperrt". Without one, the result is
        // "bereit" only if a preview frame exists, and "offen" in every other case.
        var status = sperreAnzahl > 0
            ? "gesperrt"
            : vorschau is not null
                ? "bereit"
                : "offen";

        var art = FormatiereRueckmeldung(voraussetzungen.GewuenschteRueckmeldung);
        var meldung = status switch
        {
            "bereit" => $"FB2-MVP-{art} bereit: Steuerrahmen ist als Vorschau erzeugt; automatische Antwort, Warteschlange, Sendemotor und Mesh bleiben gesperrt.",
            "gesperrt" => $"FB2-MVP-{art} gesperrt: {okAnzahl}/{punkte.Length} OK, {offenAnzahl} offen, {warnAnzahl} Warnung(en), {sperreAnzahl} Sperre(n).",
            _ => $"FB2-MVP-{art} offen: {okAnzahl}/{punkte.Length} OK, {offenAnzahl} offen, {warnAnzahl} Warnung(en), {sperreAnzahl} Sperre(n)."
        };

        // When there is no preview, the frame text is passed as an empty string rather than null.
        // The punkte array is handed over in check order for display.
        return new Fb2MvpRueckmeldungErgebnis(
            status,
            meldung,
            BestimmeNaechsteAktion(status, punkte, art),
            vorschau is not null,
            true,
            vorschau,
            vorschau?.RahmenText ?? string.Empty,
            punkte);
    }

    /// <summary>
    /// Never returns Sperre. The point is OK only when the opposite station's RX is confirmed and a
    /// received frame is present. The Dauer-RX and audio-input flags change only the wording, not
    /// the status.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteRxBezug(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.GegenstationsRxBestaetigt && voraussetzungen.EmpfangenerRahmen is not null)
        {
            var rxText = voraussetzungen.DauerRxAktiv
                ? "Dauer-RX aktiv"
                : voraussetzungen.AudioEingangAktiv
                    ? "Audioeingang aktiv"
                    : "RX aktuell nicht aktiv";
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "RX-Bezug",
                "OK",
                $"Gegenstations-RX ist bestätigt; {rxText}.",
                "ACK/NACK darf nur als Vorschau vorbereitet werden.");
        }

        // A frame that can be evaluated but lacks RX confirmation gets its own Offen text, so the
        // next action asks for confirmation instead of reception.
        if (voraussetzungen.RahmenAuswertbar && voraussetzungen.EmpfangenerRahmen is not null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "RX-Bezug",
                "Offen",
                "Ein FB2-Paketrahmen liegt vor, der Gegenstations-RX ist aber noch nicht bestätigt.",
                "Gegenstations-RX zuerst prüfen und bestätigen.");
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "RX-Bezug",
            "Offen",
            "Noch kein bestätigter Gegenstations-RX als Bezug für ACK/NACK.",
            "FB2-Paketrahmen empfangen und Gegenstations-RX prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteRahmen(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        // A missing frame is Offen rather than Sperre, because waiting for a packet can still
        // resolve it.
        if (voraussetzungen.EmpfangenerRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Rahmen",
                "Offen",
                "Kein FB2-Paketrahmen für eine Rückmeldung vorhanden.",
                "Gegenstation ein Testpaket senden lassen.");
        }

        // Replies may refer only to packet frames. Any other frame kind, including a control
        // frame, blocks.
        if (voraussetzungen.EmpfangenerRahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Rahmen",
                "Sperre",
                $"ACK/NACK darf sich nur auf Paketrahmen beziehen, nicht auf {voraussetzungen.EmpfangenerRahmen.Kopf.Art}.",
                "Auf einen FB2-Paketrahmen warten.",
                true);
        }

        // A blank or whitespace source is shown as "unbekannte Quelle". Otherwise the source is
        // trimmed for the message.
        var quelle = string.IsNullOrWhiteSpace(voraussetzungen.EmpfangsQuelle)
            ? "unbekannte Quelle"
            : voraussetzungen.EmpfangsQuelle.Trim();

        return new Fb2MvpBetriebsfreigabePunkt(
            "02",
            "Rahmen",
            "OK",
            $"Paketrahmen aus {quelle}: Sequenz {voraussetzungen.EmpfangenerRahmen.Kopf.Sequenznummer}, {voraussetzungen.EmpfangenerRahmen.Kopf.NutzdatenBytes} Byte, CRC geprüft.",
            "Steuerrahmen darf daraus nur trocken abgeleitet werden.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteModus(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.EmpfangenerRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Offen",
                "Noch kein Modus aus einem FB2-Paketrahmen bekannt.",
                "Paketrahmen empfangen.");
        }

        // The mode always comes from the received frame's header, never from the local setup. The
        // display definitions are fetched before the checks because both Sperre texts need them.
        var modus = voraussetzungen.EmpfangenerRahmen.Kopf.Modus;
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        var profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);

        // The MVP mode list is checked before the profile, so a mode outside the MVP set reports
        // that reason even if the profile would also reject it.
        if (!Fb2MvpBetriebsfreigabePruefung.MvpModi.Contains(modus))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Sperre",
                $"{modusDefinition.AnzeigeName} ist für die aktuelle MVP-ACK/NACK-Regel noch nicht freigegeben.",
                "Für den lauffähigen MVP-Pfad 2-FSK bis OFDM schnell verwenden.",
                true);
        }

        if (!Fb2BetriebsprofilKatalog.IstModusErlaubt(voraussetzungen.Betriebsprofil, modus))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus",
                "Sperre",
                $"{modusDefinition.AnzeigeName} ist im Profil {profil.AnzeigeName} nicht erlaubt.",
                "Profil oder Gegenstationsmodus passend wählen.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "03",
            "Modus",
            "OK",
            $"{modusDefinition.AnzeigeName} ist im Profil {profil.AnzeigeName} für einen MVP-Steuerrahmen zulässig.",
            "Stationsdaten prüfen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteStationen(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.EmpfangenerRahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Offen",
                "Noch keine Stationsdaten aus einem FB2-Paketrahmen.",
                "Paketrahmen empfangen.");
        }

        // These are the same resolution helpers that ErzeugeRueckmeldungRahmen uses. A reply
        // sender of "UNBEKANNT" therefore fails the plausibility test here and blocks.
        var absender = BestimmeAbsender(voraussetzungen);
        var empfaenger = BestimmeEmpfaenger(voraussetzungen);

        if (!IstRufzeichenPlausibel(absender) || !IstRufzeichenPlausibel(empfaenger))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Sperre",
                $"ACK/NACK-Richtung ist unplausibel: {absender} → {empfaenger}.",
                "Eigenes Rufzeichen und Gegenstation prüfen.",
                true);
        }

        // Comparison happens after normalisation. For example, own station " dl1abc" and frame
        // sender "DL1ABC" are the same station, so the reply would be addressed to itself.
        if (IstGleichesRufzeichen(absender, empfaenger))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Sperre",
                $"ACK/NACK-Absender und Empfänger sind identisch: {absender}.",
                "Rufzeichen der Gegenstation prüfen.",
                true);
        }

        var original = voraussetzungen.EmpfangenerRahmen.Kopf;
        // If no opposite station is configured, this check is skipped and any packet sender is
        // accepted.
        if (!string.IsNullOrWhiteSpace(voraussetzungen.Gegenstation)
            && !IstGleichesRufzeichen(voraussetzungen.Gegenstation, original.Absender))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Stationen",
                "Sperre",
                $"Erwartete Gegenstation {NormalisiereRufzeichen(voraussetzungen.Gegenstation)} passt nicht zum Paketabsender {original.Absender}.",
                "Passenden Gegenstationsrahmen auswählen.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "04",
            "Stationen",
            "OK",
            $"Rückmeldung {absender} → {empfaenger} bezieht sich auf {original.Absender} → {original.Empfaenger}.",
            "Steuerrahmenvorschau erzeugen.");
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteTxSicherheit(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        // The four conditions are tested in this order and the first hit is reported. Active PTT
        // therefore hides a CAT-PTT release that is set at the same time.
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt("05", "TX-Sicherheit", "Sperre", "PTT ist aktiv.", "PTT ausschalten, bevor ACK/NACK vorbereitet wird.", true);
        }

        if (voraussetzungen.EchteCatPttFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt("05", "TX-Sicherheit", "Sperre", "Echte CAT-PTT ist freigegeben.", "CAT-PTT für die ACK/NACK-Regelprüfung sperren.", true);
        }

        if (voraussetzungen.SendemotorLaeuft)
        {
            return new Fb2MvpBetriebsfreigabePunkt("05", "TX-Sicherheit", "Sperre", "Ein Sendepfad läuft bereits.", "Laufenden Sendepfad beenden und danach erneut prüfen.", true);
        }

        // This flag must be set explicitly. If it is false, the point blocks even when PTT,
        // CAT-PTT and the send engine are all idle.
        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt("05", "TX-Sicherheit", "Sperre", "Produktiver FB2-TX ist nicht gesperrt markiert.", "Produktiven FB2-TX sperren.", true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "05",
            "TX-Sicherheit",
            "OK",
            "Keine PTT, keine CAT-PTT-Freigabe, kein Sendemotor und produktiver FB2-TX bleibt gesperrt.",
            "ACK/NACK nur als Vorschau vormerken.");
    }

    /// <summary>
    /// Always OK, so the overall result depends only on the first five checks.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAutomatik(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        return new Fb2MvpBetriebsfreigabePunkt(
            "06",
            "Automatik",
            "OK",
            $"{FormatiereRueckmeldung(voraussetzungen.GewuenschteRueckmeldung)} wird nicht automatisch gesendet, nicht wiederholt, nicht in die Warteschlange gelegt und nicht ins Mesh weitergegeben.",
            "Später einen separaten manuellen Freigabeschritt für echte Aussendungen bauen.");
    }

    private static Fb2Rahmen? ErzeugeRueckmeldungRahmen(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        // Bewerte calls this only when all points are OK, which already implies a received frame.
        // The null check keeps the method independent of that order.
        if (voraussetzungen.EmpfangenerRahmen is null)
        {
            return null;
        }

        var original = voraussetzungen.EmpfangenerRahmen.Kopf;
        var art = FormatiereRueckmeldung(voraussetzungen.GewuenschteRueckmeldung);
        // Ack maps to RX-GEPRUEFT, and every other value maps to TESTPAKET-NICHT-UEBERNEHMEN.
        var status = voraussetzungen.GewuenschteRueckmeldung == Fb2MvpRueckmeldungArt.Ack
            ? "RX-GEPRUEFT"
            : "TESTPAKET-NICHT-UEBERNEHMEN";
        // The payload is pipe-separated text. The checksums are printed as at least four uppercase
        // hex digits, so a KopfPruefsumme of 0x1A2 becomes KOPFCRC=01A2.
        var nutzdaten = $"FB2-MVP-{art}|SEQ={original.Sequenznummer}|ORIG={original.Absender}>{original.Empfaenger}|MODUS={Fb2ModusKatalog.Hole(original.Modus).Kurzname}|KOPFCRC={original.KopfPruefsumme:X4}|NUTZCRC={original.NutzdatenPruefsumme:X4}|STATUS={status}|AUTOMATIK=GESPERRT";

        // The control frame keeps the original mode and sequence number so it can be matched to
        // the packet. Sender and receiver are swapped relative to the original, and the text is
        // encoded as UTF-8 bytes.
        return Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Steuerung,
            original.Modus,
            original.Sequenznummer,
            BestimmeAbsender(voraussetzungen),
            BestimmeEmpfaenger(voraussetzungen),
            Encoding.UTF8.GetBytes(nutzdaten));
    }

    /// <summary>
    /// The priority order is: the first blocking Sperre, then the first Offen, then the first
    /// Warnung, each searched in check order. The generic texts apply only when no point matches.
    /// </summary>
    private static string BestimmeNaechsteAktion(
        string status,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte,
        string art)
    {
        var sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        if (sperre is not null)
        {
            return sperre.NaechsteAktion;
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

        return status == "bereit"
            ? $"{art}-Steuerrahmenvorschau prüfen; automatische Antwort bleibt gesperrt."
            : $"FB2-MVP-{art} erneut prüfen.";
    }

    /// <summary>
    /// The reply sender is the own station if it is plausible. Otherwise it is the receiver named
    /// in the incoming frame, unless that is the broadcast name ALLE. Otherwise it is "UNBEKANNT",
    /// which later blocks the station check.
    /// </summary>
    private static string BestimmeAbsender(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        var eigen = NormalisiereRufzeichen(voraussetzungen.EigeneStation);
        if (IstRufzeichenPlausibel(eigen))
        {
            return eigen;
        }

        var empfangsEmpfaenger = NormalisiereRufzeichen(voraussetzungen.EmpfangenerRahmen?.Kopf.Empfaenger ?? string.Empty);
        if (IstRufzeichenPlausibel(empfangsEmpfaenger)
            && !IstGleichesRufzeichen(empfangsEmpfaenger, "ALLE"))
        {
            return empfangsEmpfaenger;
        }

        return "UNBEKANNT";
    }

    private static string BestimmeEmpfaenger(Fb2MvpRueckmeldungVoraussetzungen voraussetzungen)
    {
        // The incoming frame's sender takes precedence. The configured opposite station is used
        // only when the frame sender is implausible or no frame exists.
        var empfangsAbsender = NormalisiereRufzeichen(voraussetzungen.EmpfangenerRahmen?.Kopf.Absender ?? string.Empty);
        if (IstRufzeichenPlausibel(empfangsAbsender))
        {
            return empfangsAbsender;
        }

        var konfiguriert = NormalisiereRufzeichen(voraussetzungen.Gegenstation);
        return IstRufzeichenPlausibel(konfiguriert) ? konfiguriert : "UNBEKANNT";
    }

    private static string FormatiereRueckmeldung(Fb2MvpRueckmeldungArt art)
    {
        // Only Nack gives "NACK"; every other value is shown as "ACK".
        return art == Fb2MvpRueckmeldungArt.Nack ? "NACK" : "ACK";
    }

    /// <summary>
    /// A callsign counts as plausible after normalisation if it has at least three characters and
    /// is not the placeholder UNBEKANNT. For example, " dk7 " passes as "DK7", while "DL" fails.
    /// </summary>
    private static bool IstRufzeichenPlausibel(string? rufzeichen)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen);
        return normalisiert.Length >= 3
            && !normalisiert.Equals("UNBEKANNT", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Both sides are normalised first, so surrounding spaces and letter case never cause a
    /// mismatch.
    /// </summary>
    private static bool IstGleichesRufzeichen(string links, string rechts)
    {
        return NormalisiereRufzeichen(links).Equals(
            NormalisiereRufzeichen(rechts),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Null becomes an empty string, which then fails the three-character plausibility rule.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen)
    {
        return (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
    }

    /// <summary>
    /// The status strings of the points are compared case-insensitively, so "ok" and "OK" are
    /// treated the same.
    /// </summary>
    private static bool IstOk(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    private static bool IstOffen(string status) => status.Equals("Offen", StringComparison.OrdinalIgnoreCase);

    private static bool IstWarnung(string status) => status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);

    private static bool IstSperre(string status) => status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
}
