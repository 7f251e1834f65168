/*
 * Builds a six-point readiness report for a local FB2-MVP receive-only proof. The report covers
 * audio input, allowed search modes, continuous RX, the expected-frame match, the local chain and
 * transmit safety. Bewerte calls one evaluator per point in a fixed order, then tallies the point
 * statuses with case-insensitive string helpers. The first four checks use exact strings, while
 * the `bestätigt` check in BestimmeNaechsteAktion is an exact comparison. From the tallies it
 * derives a "gesperrt", "bestätigt" or "offen" status, a summary text and the next action.
 * Evaluators only read the input record and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>Bewertet den lokalen FB2-MVP-RX-Nachweis ohne Sendfunktion.</summary>
public static class Fb2MvpRxNachweisPruefung
{
    /// <summary>
    /// Used only as the minimum sample count in BewerteAudio. The warning text there writes
    /// "48.000" literally, so changing this value also needs that text changed.
    /// </summary>
    private const int StandardAbtastrate = 48000;

    /// <summary>Bewertet Audio, RX-Suchmodi, Erwartung/Treffer und TX-Sicherheit.</summary>
    public static Fb2MvpRxNachweisErgebnis Bewerte(Fb2MvpRxNachweisVoraussetzungen voraussetzungen)
    {
        // The allowed modes are computed once and passed into BewerteSuchmodi, which only reports
        // on them; nothing else in Bewerte uses the list.
        IReadOnlyList<Fb2UebertragungsModus> erlaubteModi = ErmittleErlaubteMvpModi(voraussetzungen.Betriebsprofil);
        List<Fb2MvpBetriebsfreigabePunkt> punkte =
        [
            BewerteAudio(voraussetzungen),
            BewerteSuchmodi(voraussetzungen, erlaubteModi),
            BewerteDauerRx(voraussetzungen),
            BewerteErwartungUndTreffer(voraussetzungen),
            BewerteLokaleKette(voraussetzungen),
            BewerteTxSicherheit(voraussetzungen)
        ];

        // A point is only counted as a lock when it is both blocking and has status "Sperre". In
        // this file every "Sperre" point is created blocking and every "Warnung" point
        // non-blocking.
        int sperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        int offen = punkte.Count(punkt => IstOffen(punkt.Status));
        int ok = punkte.Count(punkt => IstOk(punkt.Status));
        bool audioBereit = IstOk(punkte[0].Status);
        bool rxModusBereit = IstOk(punkte[1].Status);
        bool lokaleKetteOk = IstOk(punkte[4].Status);
        bool txSicherheitOk = IstOk(punkte[5].Status);
        // Continuous RX (index 2) and the RX match (index 3) are not part of readiness. For
        // example, with 30,000 buffered samples, audio becomes a non-blocking "Warnung": there are
        // no locks, but `bereit` is still false because audio is not OK.
        bool bereit = sperren == 0 && audioBereit && rxModusBereit && lokaleKetteOk && txSicherheitOk;
        // The confirmed flag can be true while the status below stays "offen". For example, when
        // the last comparison passed but Dauer-RX is inactive, point 03 is "Offen", so the open
        // count is 1.
        bool bestaetigt = bereit && voraussetzungen.LetzterRxVergleichPasst;

        // Locks take precedence over everything. "bestätigt" additionally needs zero warnings and
        // zero open points; every other case falls back to "offen".
        string status = sperren > 0
            ? "gesperrt"
            : bestaetigt && warnungen == 0 && offen == 0
                ? "bestätigt"
                : "offen";

        string zusammenfassung = status switch
        {
            "bestätigt" => "FB2-MVP-RX-Nachweis bestätigt: Dauer-RX hat einen erwarteten FB2-Rahmen sicher zugeordnet; produktiver FB2-TX bleibt gesperrt.",
            "gesperrt" => $"FB2-MVP-RX-Nachweis gesperrt: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n).",
            _ => $"FB2-MVP-RX-Nachweis offen: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n)."
        };

        // ProduktiverTxBleibtGesperrt is passed through unchanged. The same flag is also checked
        // in BewerteTxSicherheit, where false produces a blocking lock.
        return new Fb2MvpRxNachweisErgebnis(
            status,
            zusammenfassung,
            BestimmeNaechsteAktion(status, punkte),
            bereit,
            bestaetigt,
            voraussetzungen.ProduktiverTxBleibtGesperrt,
            punkte);
    }

    private static IReadOnlyList<Fb2UebertragungsModus> ErmittleErlaubteMvpModi(Fb2Betriebsprofil betriebsprofil)
    {
        // Keeps only MVP modes the profile allows and sorts them ascending by raw bit rate. The
        // mode list shown in point 02 therefore runs from slowest to fastest.
        return Fb2MvpBetriebsfreigabePruefung.MvpModi
            .Where(modus => Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus))
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAudio(Fb2MvpRxNachweisVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.AudioEingangGewaehlt)
            return new Fb2MvpBetriebsfreigabePunkt("01", "Audio-RX", "Sperre", "Kein Audioeingang gewählt.", "Windows-Audioeingang des FT-991A wählen.", true);

        if (!voraussetzungen.AudioEingangAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("01", "Audio-RX", "Sperre", "Audioeingang ist gewählt, aber nicht aktiv.", "Audioeingang starten.", true);

        // The input is considered active here, so a short buffer only warns instead of locking.
        // The warning is non-blocking but still keeps `bereit` false.
        if (voraussetzungen.AudioPufferSamples < StandardAbtastrate)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Audio-RX",
                "Warnung",
                $"Audioeingang läuft, aber erst {voraussetzungen.AudioPufferSamples:N0}/48.000 Sample(s) sind im RX-Puffer.",
                "Audio kurz weiter laufen lassen und RX-Nachweis erneut prüfen.",
                false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "Audio-RX",
            "OK",
            $"Audioeingang aktiv, {voraussetzungen.AudioPufferSamples:N0} Sample(s) für FB2-RX verfügbar.",
            "Dauer-RX starten oder weiter laufen lassen.",
            false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteSuchmodi(
        Fb2MvpRxNachweisVoraussetzungen voraussetzungen,
        IReadOnlyList<Fb2UebertragungsModus> erlaubteModi)
    {
        Fb2BetriebsprofilDefinition profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);
        // An empty intersection of MVP modes and profile modes is the only blocking case for
        // search modes.
        if (erlaubteModi.Count == 0)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Suchmodi",
                "Sperre",
                "Im Profil " + profil.AnzeigeName + " ist kein FB2-MVP-Modus bis OFDM schnell erlaubt.",
                "Profil oder schmaleren Modus wählen.",
                true);
        }

        // Display names are joined in the bit-rate order produced by ErmittleErlaubteMvpModi.
        string modusListe = string.Join(", ", erlaubteModi.Select(modus => Fb2ModusKatalog.Hole(modus).AnzeigeName));
        return new Fb2MvpBetriebsfreigabePunkt(
            "02",
            "Suchmodi",
            "OK",
            $"Profil {profil.AnzeigeName} erlaubt RX-Suche in {modusListe}.",
            "Dauer-RX kann diese Modi automatisch prüfen.",
            false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteDauerRx(Fb2MvpRxNachweisVoraussetzungen voraussetzungen)
    {
        // An inactive continuous RX is only "Offen": it never locks and does not affect `bereit`,
        // but it keeps the status from reaching "bestätigt".
        if (voraussetzungen.DauerRxAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("03", "Dauer-RX", "OK", "FB2-Dauer-RX ist aktiv.", "Auf gültigen FB2-Rahmen warten.", false);

        return new Fb2MvpBetriebsfreigabePunkt("03", "Dauer-RX", "Offen", "FB2-Dauer-RX ist noch nicht aktiv.", "`Dauer-RX starten` ausführen.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteErwartungUndTreffer(Fb2MvpRxNachweisVoraussetzungen voraussetzungen)
    {
        // A passed comparison wins even if no expected frame is flagged as present. Otherwise the
        // point stays "Offen", with a message that distinguishes a prepared expectation from none
        // at all.
        if (voraussetzungen.LetzterRxVergleichPasst)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "RX-Treffer",
                "OK",
                $"Erwarteter FB2-Rahmen wurde bestätigt; Dauer-RX-Treffer: {voraussetzungen.DauerRxTreffer:N0}.",
                "Nachweis dokumentieren und weitere Gegenstation testen.",
                false);
        }

        if (voraussetzungen.ErwarteterRxRahmenVorhanden)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "RX-Treffer",
                "Offen",
                "Erwarteter FB2-Rahmen ist vorbereitet, aber noch nicht empfangen.",
                "Gegenstation senden lassen oder lokalen Audio-RX erneut suchen.",
                false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "04",
            "RX-Treffer",
            "Offen",
            "Noch kein erwarteter FB2-Rahmen für den RX-Nachweis vorbereitet.",
            "FB2-Testaudio oder Gegenstationsrahmen als Erwartung setzen.",
            false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteLokaleKette(Fb2MvpRxNachweisVoraussetzungen voraussetzungen)
    {
        // The chain failing gives a non-blocking warning. Because Bewerte requires index 4 to be
        // OK, it still prevents readiness.
        if (!voraussetzungen.KettenstatusLokalLauffaehig)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "Lokale Kette",
                "Warnung",
                "Lokale FB2-MVP-Kette ist noch nicht vollständig grün.",
                "`FB2-Auftrag prüfen`, `Artefakt prüfen` und `Kette bewerten` ausführen.",
                false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "05",
            "Lokale Kette",
            "OK",
            "Lokaler FB2-MVP-Auftrag, Artefakt und WAV-RX sind grün.",
            "Echten RX-Nachweis als nächsten Schritt führen.",
            false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteTxSicherheit(Fb2MvpRxNachweisVoraussetzungen voraussetzungen)
    {
        // Checks are ordered PTT, then real CAT-PTT, then the productive-TX flag. Only the first
        // failing condition is reported, even if several apply.
        if (voraussetzungen.PttAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("06", "TX-Sicherheit", "Sperre", "PTT ist aktiv.", "PTT ausschalten, bevor RX-Nachweise geführt werden.", true);

        if (voraussetzungen.EchteCatPttFreigegeben)
            return new Fb2MvpBetriebsfreigabePunkt("06", "TX-Sicherheit", "Sperre", "Echte CAT-PTT ist freigegeben.", "Echte CAT-PTT für den RX-Nachweis sperren.", true);

        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
            return new Fb2MvpBetriebsfreigabePunkt("06", "TX-Sicherheit", "Sperre", "Produktiver FB2-TX ist nicht gesperrt markiert.", "Produktiven FB2-TX sperren.", true);

        return new Fb2MvpBetriebsfreigabePunkt(
            "06",
            "TX-Sicherheit",
            "OK",
            "Keine PTT, keine automatische Aussendung, produktiver FB2-TX gesperrt.",
            "RX-Nachweis darf ohne Sendefreigabe laufen.",
            false);
    }

    private static string BestimmeNaechsteAktion(string status, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        // Priority is first blocking lock, then first warning, then first open point, each in list
        // order. For example, if audio warns and Dauer-RX is open, the audio action ("01") is
        // returned.
        Fb2MvpBetriebsfreigabePunkt? sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        if (sperre != null)
            return sperre.NaechsteAktion;

        Fb2MvpBetriebsfreigabePunkt? warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        if (warnung != null)
            return warnung.NaechsteAktion;

        Fb2MvpBetriebsfreigabePunkt? offen = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));
        if (offen != null)
            return offen.NaechsteAktion;

        return status == "bestätigt"
            ? "RX-Nachweis ist bestätigt; nächsten Modus oder Gegenstation prüfen."
            : "RX-Nachweis erneut prüfen.";
    }

    private static bool IstOk(string status)
    {
        // All four status helpers compare ordinally and ignore case, so "ok" and "OK" count alike.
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
}
