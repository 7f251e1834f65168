/*
 * Decides whether exactly one manual ACK/NACK control frame may be keyed via CAT PTT. Bewerte runs
 * six independent checks against one preconditions object. Each check returns a single
 * Fb2MvpBetriebsfreigabePunkt whose status comes from its first failing condition, or OK when none
 * fails. The points are then counted by status and turned into a state word, a summary line and a
 * next action. These are returned with the reply type and sequence number of the pending order,
 * and nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet den nächsten sehr kleinen FB2-MVP-Antwortbetrieb: genau ein manueller
/// ACK/NACK-Steuerrahmen auf bewusster Bedienfreigabe und mit CAT-PTT.
/// </summary>
public static class Fb2MvpManuellerAntwortEinzelschussPruefung
{
    public static Fb2MvpManuellerAntwortEinzelschussErgebnis Bewerte(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        // The list order matters because BestimmeNaechsteAktion reports the action of the first
        // blocking point in this order, so an order problem is named before an audio or channel
        // problem when both fail.
        var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
        {
            BewerteAntwortauftrag(voraussetzungen),
            BewerteAudio(voraussetzungen),
            BewerteKanalwache(voraussetzungen),
            BewerteBedienfreigabe(voraussetzungen),
            BewerteCatPtt(voraussetzungen),
            BewerteEinzelschuss(voraussetzungen)
        };

        // Only points that are both blocking and marked Sperre count as locks; the Offen point for
        // a missing order is non-blocking, so it adds no lock but still keeps okAnzahl below the
        // point count.
        var sperrenAnzahl = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        var warnungenAnzahl = punkte.Count(punkt => IstWarnung(punkt.Status));
        var okAnzahl = punkte.Count(punkt => IstOk(punkt.Status));
        // Readiness needs every one of the six points to be OK; a single Offen point is enough to
        // make it false.
        var bereit = sperrenAnzahl == 0 && warnungenAnzahl == 0 && okAnzahl == punkte.Count;
        // The state word looks only at locks and warnings, with locks taking precedence over
        // warnings.
        var status = sperrenAnzahl > 0 ? "gesperrt" : warnungenAnzahl > 0 ? "wartet" : "bereit";
        // Uses the concrete reply type when the order carries one, so the texts read ACK or NACK;
        // without an order or a type they fall back to the combined label.
        var art = voraussetzungen.Sendeauftrag?.AntwortArt is { } antwortArt
            ? FormatiereRueckmeldung(antwortArt)
            : "ACK/NACK";
        // When not ready, the summary gives the counts: with CAT disconnected and everything else
        // OK it reads gesperrt with 5/6 OK, 0 Warnung(en), 1 Sperre(n).
        var ok = bereit
            ? $"FB2-MVP-{art}-Einzelschuss bereit: ein einzelner manueller Antwort-Steuerrahmen darf nach aktuellem Horchfenster mit CAT-PTT gestartet werden."
            : $"FB2-MVP-{art}-Einzelschuss {status}: {okAnzahl}/{punkte.Count} OK, {warnungenAnzahl} Warnung(en), {sperrenAnzahl} Sperre(n).";
        var naechsteAktion = BestimmeNaechsteAktion(status, punkte, art);

        // The fifth argument is recomputed from three values: CAT connected, real CAT PTT released
        // and PTT off. It ignores the other checks and a running send path, so it can be true
        // while the overall result is not ready.
        return new Fb2MvpManuellerAntwortEinzelschussErgebnis(
            status,
            ok,
            naechsteAktion,
            bereit,
            voraussetzungen.CatVerbunden
                && voraussetzungen.EchteCatPttFreigegeben
                && !voraussetzungen.PttAktiv,
            true,
            voraussetzungen.Sendeauftrag?.AntwortArt,
            voraussetzungen.Sendeauftrag?.Sequenznummer,
            punkte);
    }

    /// <summary>
    /// Rejects both a non-checkable order and one that already reports DarfSenden; only a checkable
    /// upstream order that still has no send permission of its own passes as OK.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAntwortauftrag(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        var auftrag = voraussetzungen.Sendeauftrag;
        // A missing order is Offen and non-blocking, so it prevents readiness without counting as
        // a lock.
        if (auftrag is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Antwortauftrag",
                "Offen",
                "Noch kein geprüfter manueller ACK/NACK-Sendeauftrag vorhanden.",
                "Antwort vormerken und Antwortauftrag prüfen.",
                false);
        }

        // A non-checkable order passes on the order's own next action instead of a fixed text.
        if (!auftrag.SendeauftragPruefbar)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Antwortauftrag",
                "Sperre",
                "Der manuelle ACK/NACK-Sendeauftrag ist nicht prüfbar.",
                auftrag.NaechsteAktion,
                true);
        }

        if (auftrag.DarfSenden)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Antwortauftrag",
                "Sperre",
                "Der vorgelagerte Antwortauftrag meldet bereits eine Sendefreigabe; erwartet wird nur eine geprüfte, gesperrte Vorstufe.",
                "Antwortauftrag neu prüfen und Sicherheitsstufe klären.",
                true);
        }

        var art = auftrag.AntwortArt is { } antwortArt
            ? FormatiereRueckmeldung(antwortArt)
            : "ACK/NACK";
        // Formatted with invariant culture; a missing sequence number shows as a dash.
        var sequenz = auftrag.Sequenznummer?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "-";
        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "Antwortauftrag",
            "OK",
            $"{art}-Antwortauftrag für Sequenz {sequenz} ist prüfbar und weiterhin ohne Automatik.",
            "Audio und Kanal prüfen.",
            false);
    }

    /// <summary>
    /// Blocks when no output device is chosen, or when the prepared payload size, sample count or
    /// duration is zero or negative; all three must be positive.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAudio(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.AudioAusgangGewaehlt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Audio",
                "Sperre",
                "Kein Audioausgang gewählt.",
                "Windows-Audioausgang des FT-991A wählen.",
                true);
        }

        if (voraussetzungen.NutzdatenBytes <= 0
            || voraussetzungen.SampleAnzahl <= 0
            || voraussetzungen.DauerSekunden <= 0)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Audio",
                "Sperre",
                "Für den ACK/NACK-Einzelschuss wurden keine gültigen Samples vorbereitet.",
                "Antwortauftrag neu aus dem Steuerrahmen vorbereiten.",
                true);
        }

        // These use the current culture, unlike the sequence number: N0 adds group separators and
        // 0.0 rounds to one decimal, so 1.24 s shows as 1.2 s.
        return new Fb2MvpBetriebsfreigabePunkt(
            "02",
            "Audio",
            "OK",
            $"{voraussetzungen.SampleAnzahl:N0} Sample(s), {voraussetzungen.DauerSekunden:0.0} s ACK/NACK-Audio vorbereitet.",
            "Audioausgangspegel niedrig und kontrolliert halten.",
            false);
    }

    /// <summary>
    /// Runs three checks in fixed order: channel check enabled, listening window enabled, channel
    /// currently free. The first failing one names the blocking reason, so a free-channel reading
    /// cannot pass while either check is switched off.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteKanalwache(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.KanalpruefungAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Kanalwache",
                "Sperre",
                "Frequenz-frei-Prüfung ist deaktiviert.",
                "Kanalprüfung aktivieren.",
                true);
        }

        if (!voraussetzungen.Fb1HorchfensterAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Kanalwache",
                "Sperre",
                "FB1-Horchfenster ist deaktiviert.",
                "Vor ACK/NACK-TX auf gültige FB1-/FB2-Rahmen hören; RX-Pegel allein zählt nicht.",
                true);
        }

        if (!voraussetzungen.KanalAktuellFrei)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Kanalwache",
                "Sperre",
                "Der Kanal gilt aktuell nicht als frei oder es läuft noch eine Wartezeit.",
                "Warten, bis Kanalwächter und Horchfenster frei melden.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "03",
            "Kanalwache",
            "OK",
            "Kanalprüfung, FB1-Horchfenster und aktuelle Frei-Meldung passen.",
            "Unmittelbar vor dem Einzelschuss erneut horchen.",
            false);
    }

    /// <summary>
    /// Both the general reply-TX release and the single-shot release must be set; when both are
    /// missing, the reply-TX release is reported first.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteBedienfreigabe(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.BedienfreigabeAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Bedienfreigabe",
                "Sperre",
                "Die Antwort-TX-Freigabe ist nicht gesetzt.",
                "Antwort-TX-Freigabe bewusst setzen.",
                true);
        }

        if (!voraussetzungen.EinzelschussFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Bedienfreigabe",
                "Sperre",
                "Der ACK/NACK-Einzelschuss ist nicht freigegeben.",
                "ACK/NACK-Einzelschuss bewusst freigeben.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "04",
            "Bedienfreigabe",
            "OK",
            "Antwort-TX und ACK/NACK-Einzelschuss wurden bewusst freigegeben.",
            "CAT/PTT prüfen.",
            false);
    }

    /// <summary>
    /// An active PTT is checked before the CAT connection, so a keyed transmitter is reported even
    /// when CAT is down. A running send path is checked last and also blocks.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteCatPtt(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "CAT/PTT",
                "Sperre",
                "PTT ist bereits aktiv.",
                "PTT ausschalten und ACK/NACK-Einzelschuss neu prüfen.",
                true);
        }

        if (!voraussetzungen.CatVerbunden)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "CAT/PTT",
                "Sperre",
                "CAT ist nicht verbunden; kontrollierte CAT-PTT ist nicht möglich.",
                "FT-991A per CAT verbinden.",
                true);
        }

        if (!voraussetzungen.EchteCatPttFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "CAT/PTT",
                "Sperre",
                "Echte CAT-PTT ist noch nicht freigegeben.",
                "Echte CAT-PTT bewusst freigeben, wenn der ACK/NACK-Einzelschuss über Funk laufen soll.",
                true);
        }

        if (voraussetzungen.SendemotorLaeuft)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "CAT/PTT",
                "Sperre",
                "Ein anderer Sendepfad läuft bereits.",
                "Laufenden Sendepfad beenden und ACK/NACK-Einzelschuss erneut prüfen.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "05",
            "CAT/PTT",
            "OK",
            "CAT verbunden, PTT aus, echte CAT-PTT bewusst freigegeben und kein anderer Sendepfad läuft.",
            "Einzelschussgrenze prüfen.",
            false);
    }

    /// <summary>
    /// Blocks while the test-audio release is active, so this check never permits test audio and an
    /// ACK/NACK send together. It also blocks unless productive TX is marked as locked.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteEinzelschuss(
        Fb2MvpManuellerAntwortEinzelschussVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.TestaudioFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Einzelschuss",
                "Sperre",
                "FB2-Testaudio-Freigabe ist aktiv; Testaudio und ACK/NACK-TX dürfen nicht vermischt werden.",
                "FB2-Testaudio-Freigabe zurücknehmen.",
                true);
        }

        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Einzelschuss",
                "Sperre",
                "Produktiver FB2-TX ist nicht als gesperrt markiert.",
                "Produktiven TX gesperrt lassen; nur beaufsichtigten ACK/NACK-Einzelschuss nutzen.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "06",
            "Einzelschuss",
            "OK",
            "Ein einzelner ACK/NACK-Steuerrahmen: keine Warteschlange, keine Wiederholung, kein ACK-Fenster und keine Mesh-Weiterleitung.",
            "Nach dem Einzelschuss PTT aus prüfen und ACK/NACK-RX auf der Gegenstation auswerten.",
            false);
    }

    /// <summary>
    /// Returns the action of the first blocking lock in list order, then of the first warning, and
    /// only then a fixed text. The start instruction is returned only when the state word is
    /// bereit.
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

        var warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        if (warnung is not null)
        {
            return warnung.NaechsteAktion;
        }

        return status == "bereit"
            ? $"{art}-Einzelschuss starten; danach Freigaben automatisch zurücknehmen und ACK/NACK-RX prüfen."
            : "ACK/NACK-Einzelschuss erneut prüfen.";
    }

    /// <summary>
    /// Any value other than Nack, including values outside the named members, formats as ACK.
    /// </summary>
    private static string FormatiereRueckmeldung(Fb2MvpRueckmeldungArt art) =>
        art == Fb2MvpRueckmeldungArt.Nack ? "NACK" : "ACK";

    /// <summary>
    /// Status words are compared ordinally and case-insensitively, so ok or SPERRE match as well.
    /// </summary>
    private static bool IstOk(string status) =>
        status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    private static bool IstWarnung(string status) =>
        status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);

    private static bool IstSperre(string status) =>
        status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
}
