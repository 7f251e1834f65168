/*
 * Decides whether one supervised FB2-MVP test transmission may be started by evaluating eight
 * independent checks. These cover mode, local chain, audio output, channel watch, start/role
 * check, operator release, PTT/CAT and single-shot conditions. Bewerte calls the evaluators in a
 * fixed order, each reading only the input record and returning one point. It then tallies locks,
 * warnings and OKs into a "gesperrt", "wartet" or "bereit" status, a summary and the next action.
 * Each evaluator returns either OK or a blocking "Sperre" and reports only its first failing
 * condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>Bewertet, ob der FB2-MVP-Test-TX als einzelner, beaufsichtigter Schuss freigegeben werden darf.</summary>
public static class Fb2MvpTestTxPruefung
{
    /// <summary>Prüft Modus, CAT/PTT, Audio, TX-Leiter, Kanalwache und QSO-Kontext.</summary>
    public static Fb2MvpTestTxErgebnis Bewerte(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        // List order sets which lock BestimmeNaechsteAktion reports first, since it takes the
        // earliest match.
        List<Fb2MvpBetriebsfreigabePunkt> punkte =
        [
            BewerteModus(voraussetzungen),
            BewerteLokaleKette(voraussetzungen),
            BewerteAudio(voraussetzungen),
            BewerteKanalwache(voraussetzungen),
            BewerteStartRollencheck(voraussetzungen),
            BewerteBedienfreigabe(voraussetzungen),
            BewertePttUndCat(voraussetzungen),
            BewerteEinzelschuss(voraussetzungen)
        ];

        // Only points that are both blocking and "Sperre" count as locks; the helpers match status
        // strings case-insensitively.
        int sperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        int ok = punkte.Count(punkt => IstOk(punkt.Status));
        // `ok == punkte.Count` alone already implies zero locks and zero warnings, so readiness
        // means all eight points are OK.
        bool bereit = sperren == 0 && warnungen == 0 && ok == punkte.Count;
        // Locks outrank warnings, and "bereit" is chosen only when neither is present.
        string status = sperren > 0 ? "gesperrt" : warnungen > 0 ? "wartet" : "bereit";
        string zusammenfassung = bereit
            ? "FB2-MVP-Test-TX bereit: ein einzelnes beaufsichtigtes Testpaket darf nach aktuellem Horchfenster mit CAT-PTT gestartet werden."
            : $"FB2-MVP-Test-TX {status}: {ok}/{punkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).";

        // The CAT-PTT flag is computed directly from the inputs, independent of whether PTT is
        // already active or other points fail. KeineAutomatik is always true.
        return new Fb2MvpTestTxErgebnis(
            status,
            zusammenfassung,
            BestimmeNaechsteAktion(status, punkte),
            bereit,
            voraussetzungen.CatVerbunden && voraussetzungen.EchteCatPttFreigegeben,
            KeineAutomatik: true,
            punkte);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteModus(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        // Mode and profile are looked up before any check because every message, including the
        // lock texts, uses their display names.
        Fb2ModusDefinition modus = Fb2ModusKatalog.Hole(voraussetzungen.Modus);
        Fb2BetriebsprofilDefinition profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);

        // Order is MVP membership, then profile permission, then modem implementation; the first
        // failure is reported.
        if (!Fb2MvpBetriebsfreigabePruefung.MvpModi.Contains(voraussetzungen.Modus))
            return new Fb2MvpBetriebsfreigabePunkt("01", "Modus", "Sperre", modus.AnzeigeName + " ist kein MVP-Test-TX-Modus.", "2-FSK bis OFDM schnell passend zum Profil wählen.", true);

        if (!Fb2BetriebsprofilKatalog.IstModusErlaubt(voraussetzungen.Betriebsprofil, voraussetzungen.Modus))
            return new Fb2MvpBetriebsfreigabePunkt("01", "Modus", "Sperre", modus.AnzeigeName + " ist im Profil " + profil.AnzeigeName + " gesperrt.", "Profil oder Modus passend wählen.", true);

        if (!voraussetzungen.ModemImplementiert)
            return new Fb2MvpBetriebsfreigabePunkt("01", "Modus", "Sperre", modus.AnzeigeName + " ist noch nicht als Audio-Modem implementiert.", "Implementierten MVP-Modus wählen.", true);

        return new Fb2MvpBetriebsfreigabePunkt("01", "Modus", "OK", modus.AnzeigeName + " ist im Profil " + profil.AnzeigeName + " als beaufsichtigter Test-TX nutzbar.", "Lokale Kette und Sicherheitslage prüfen.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteLokaleKette(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.LokaleKetteBereit)
            return new Fb2MvpBetriebsfreigabePunkt("02", "Lokale Kette", "Sperre", "Die lokale FB2-MVP-Kette ist noch nicht vollständig belegt.", "`FB2-Auftrag prüfen`, `Artefakt prüfen` und `Kette bewerten` ausführen.", true);

        return new Fb2MvpBetriebsfreigabePunkt("02", "Lokale Kette", "OK", "Trockener Auftrag, JSON/WAV-Artefakt und WAV-RX-Rückprüfung sind lokal belegt.", "Vor dem Test-TX aktuellen Kanal prüfen.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAudio(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.AudioAusgangGewaehlt)
            return new Fb2MvpBetriebsfreigabePunkt("03", "Audio", "Sperre", "Kein Audioausgang gewählt.", "Windows-Audioausgang des FT-991A wählen.", true);

        // Any one of payload bytes, sample count or duration being zero or negative locks. For
        // example, 1,200 samples with 0.0 s duration still locks.
        if (voraussetzungen.NutzdatenBytes <= 0 || voraussetzungen.SampleAnzahl <= 0 || voraussetzungen.DauerSekunden <= 0)
            return new Fb2MvpBetriebsfreigabePunkt("03", "Audio", "Sperre", "Für den FB2-Test-TX wurden keine gültigen Samples vorbereitet.", "Testpaket erneut vorbereiten.", true);

        return new Fb2MvpBetriebsfreigabePunkt("03", "Audio", "OK", $"{voraussetzungen.SampleAnzahl:N0} Sample(s), {voraussetzungen.DauerSekunden:0.0} s Testpaket vorbereitet.", "Audioausgangspegel niedrig und kontrolliert halten.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteKanalwache(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        // All three must hold: channel check enabled, FB1 listening window enabled and audio input
        // running, since the window cannot listen without input.
        if (!voraussetzungen.KanalpruefungAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("04", "Kanalwache", "Sperre", "Frequenz-frei-Prüfung ist deaktiviert.", "Kanalprüfung aktivieren.", true);

        if (!voraussetzungen.Fb1HorchfensterAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("04", "Kanalwache", "Sperre", "FB1-Horchfenster ist deaktiviert.", "Vor Test-TX auf gültige FB1-/FB2-Rahmen hören; RX-Pegel allein zählt nicht.", true);

        if (!voraussetzungen.AudioEingangAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("04", "Kanalwache", "Sperre", "Audioeingang ist nicht aktiv; Horchfenster kann nicht prüfen.", "Audioeingang starten und Horchfenster erneut prüfen.", true);

        return new Fb2MvpBetriebsfreigabePunkt("04", "Kanalwache", "OK", "Kanalprüfung, FB1-Horchfenster und Audioeingang sind aktiv.", "Unmittelbar vor dem Einzelschuss wird erneut gehorcht.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteStartRollencheck(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.StartRollencheckBereit)
        {
            // A non-blank proof text from the caller replaces the default message in both the
            // failing and the passing branch.
            string nachweis = string.IsNullOrWhiteSpace(voraussetzungen.StartRollencheckNachweis)
                ? "Start-/Rollencheck ist noch nicht bereit."
                : voraussetzungen.StartRollencheckNachweis;
            return new Fb2MvpBetriebsfreigabePunkt("05", "Start-/Rollencheck", "Sperre", nachweis, "Rollencheck prüfen; Testauftrag, harte Freigabe, Rollen, Frequenz-/FB1-Horchfenster und QSO-Protokollpflicht vollständig bestätigen.", true);
        }

        return new Fb2MvpBetriebsfreigabePunkt("05", "Start-/Rollencheck", "OK", string.IsNullOrWhiteSpace(voraussetzungen.StartRollencheckNachweis) ? "Start-/Rollencheck ist bereit." : voraussetzungen.StartRollencheckNachweis, "Unmittelbar vor dem Einzelschuss nochmals Kanal prüfen.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteBedienfreigabe(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        // Operator release is a plain flag; there is no further validation of it here.
        if (!voraussetzungen.BedienfreigabeAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("06", "Freigabe", "Sperre", "Der beaufsichtigte FB2-Test-TX ist nicht freigegeben.", "Checkbox `FB2-Test-TX freigeben` bewusst aktivieren.", true);

        return new Fb2MvpBetriebsfreigabePunkt("06", "Freigabe", "OK", "Bediener hat den beaufsichtigten FB2-Test-TX ausdrücklich freigegeben.", "Einzelschuss starten, keine Wiederholung.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewertePttUndCat(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        // A PTT that is already on locks before CAT connection or CAT-PTT release are even looked
        // at.
        if (voraussetzungen.PttAktiv)
            return new Fb2MvpBetriebsfreigabePunkt("07", "PTT/CAT", "Sperre", "PTT ist bereits aktiv.", "PTT ausschalten und Test-TX neu prüfen.", true);

        if (!voraussetzungen.CatVerbunden)
            return new Fb2MvpBetriebsfreigabePunkt("07", "PTT/CAT", "Sperre", "CAT ist nicht verbunden; kontrollierte CAT-PTT ist nicht möglich.", "FT-991A per CAT verbinden.", true);

        if (!voraussetzungen.EchteCatPttFreigegeben)
            return new Fb2MvpBetriebsfreigabePunkt("07", "PTT/CAT", "Sperre", "Echte CAT-PTT ist noch nicht freigegeben.", "Echte CAT-PTT bewusst freigeben, wenn ein echter Test-TX erfolgen soll.", true);

        return new Fb2MvpBetriebsfreigabePunkt("07", "PTT/CAT", "OK", "CAT verbunden, PTT aus, echte CAT-PTT bewusst freigegeben.", "PTT wird nur für diesen Einzelschuss gesetzt und danach ausgeschaltet.", false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteEinzelschuss(Fb2MvpTestTxVoraussetzungen voraussetzungen)
    {
        // A running send engine and an active test-audio release each lock, with the send engine
        // checked first.
        if (voraussetzungen.SendemotorLaeuft)
            return new Fb2MvpBetriebsfreigabePunkt("08", "Einzelschuss", "Sperre", "Sendemotor läuft bereits.", "Sendemotor beenden, dann Test-TX erneut prüfen.", true);

        if (voraussetzungen.TestaudioFreigegeben)
            return new Fb2MvpBetriebsfreigabePunkt("08", "Einzelschuss", "Sperre", "FB2-Testaudio-Freigabe ist aktiv; Testaudio und Test-TX dürfen nicht vermischt werden.", "FB2-Testaudio-Freigabe zurücknehmen.", true);

        return new Fb2MvpBetriebsfreigabePunkt("08", "Einzelschuss", "OK", "Keine Warteschlange, keine Wiederholung, kein ACK und keine Mesh-Weiterleitung.", "Nach dem Einzelschuss RX-Nachweis auf der Gegenstation prüfen.", false);
    }

    private static string BestimmeNaechsteAktion(string status, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        // For example, if the audio output is missing ("03") and PTT is active ("07"), the audio
        // action is returned because it comes first. With no lock or warning, the text depends
        // only on whether the status is "bereit".
        Fb2MvpBetriebsfreigabePunkt? sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        if (sperre != null)
            return sperre.NaechsteAktion;

        Fb2MvpBetriebsfreigabePunkt? warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        if (warnung != null)
            return warnung.NaechsteAktion;

        return status == "bereit"
            ? "Einzelschuss starten; danach Freigaben automatisch zurücknehmen und RX-Nachweis prüfen."
            : "FB2-Test-TX erneut prüfen.";
    }

    private static bool IstOk(string status)
    {
        // Case-insensitive ordinal comparisons, matching the status helpers of the RX proof.
        return status.Equals("OK", StringComparison.OrdinalIgnoreCase);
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
