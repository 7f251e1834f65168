/*
 * These methods take the result objects of the FB2 MVP checks and show them in the view model.
 * Each one sets a summary, usually a readiness line built from boolean flags through
 * FormatiereBereit, the next action, and a rebuilt list of point rows. Most methods also write to
 * the packet monitor and the diagnosis log, and several end by refreshing other views. The
 * `_fb2MvpLetzte...` fields form a chain: ACK/NACK preview, then manual answer, then send job,
 * then single shot. Storing a result for an earlier stage clears every later stage, so a later
 * result never survives a new earlier one.
 */
using System;
using System.Globalization;
using System.Linq;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Shows the counter-station RX check. The readiness line combines the proof flag and the frame
    /// flag with the status of the "TX-Sicherheit" point. Afterwards it triggers the two-station
    /// live-practice refresh, labelled with this source.
    /// </summary>
    private void UebernehmeFb2MvpGegenstationsRx(Fb2MvpGegenstationsRxErgebnis ergebnis)
    {
        // Uses an exact ordinal match, so a point named "tx-sicherheit" would not match. With
        // duplicates, the first point wins. If the point is missing or its Status is null, "Offen"
        // is used, which the readiness line lowercases to "offen".
        var txSicherheit = ergebnis.Punkte
            .FirstOrDefault(punkt => string.Equals(punkt.Bereich, "TX-Sicherheit", System.StringComparison.Ordinal))
            ?.Status ?? "Offen";

        Fb2MvpGegenstationsRxStatus = ergebnis.Kurzfassung;
        Fb2MvpGegenstationsRxBereit = $"RX-Nachweis: {FormatiereBereit(ergebnis.NachweisBestaetigt)} · Rahmen: {FormatiereBereit(ergebnis.RahmenAuswertbar)} · TX-Sicherheit: {txSicherheit.ToLowerInvariant()}";
        Fb2MvpGegenstationsRxNaechsteAktion = ergebnis.NaechsteAktion;
        // Cleared before refilling, so the list holds exactly the current result's points instead
        // of adding to them on every call.
        Fb2MvpGegenstationsRxPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        AktualisiereFb2ZweiStationenLivePraxis("Gegenstations-RX");
    }

    /// <summary>
    /// First stage of the reply chain. It stores the ACK/NACK preview result and resets the manual
    /// answer, the send job and the single shot, including the sent flag and its time. An answer
    /// built on an older preview therefore cannot be carried forward.
    /// </summary>
    private void UebernehmeFb2MvpRueckmeldung(Fb2MvpRueckmeldungErgebnis ergebnis)
    {
        _fb2MvpLetzteRueckmeldung = ergebnis;
        // The timestamp is set only when the reply may be noted. A null time therefore also marks
        // a blocked preview.
        _fb2MvpLetzteRueckmeldungZeitpunkt = ergebnis.DarfRueckmeldungVormerken ? DateTimeOffset.UtcNow : null;
        _fb2MvpLetzteManuelleAntwort = null;
        _fb2MvpLetzteManuelleAntwortZeitpunkt = null;
        _fb2MvpLetzterAntwortSendeauftrag = null;
        _fb2MvpLetzterAntwortSendeauftragZeitpunkt = null;
        _fb2MvpLetzterAntwortEinzelschuss = null;
        _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt = null;
        _fb2MvpLetzterAntwortEinzelschussGesendet = false;
        _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt = null;

        Fb2MvpRueckmeldungStatus = ergebnis.Kurzfassung;
        // "Steuerrahmen" counts as ready exactly when a preview frame object exists, independent
        // of whether its text is empty.
        Fb2MvpRueckmeldungBereit = $"ACK/NACK: {FormatiereBereit(ergebnis.DarfRueckmeldungVormerken)} · Steuerrahmen: {FormatiereBereit(ergebnis.VorschauRahmen is not null)} · Automatik: {(ergebnis.AutomatischeAntwortBleibtGesperrt ? "gesperrt" : "aktiv")}";
        // Null or whitespace-only text shows "Rahmen: -". Otherwise KuerzeText shortens the text
        // to a length based on 170, so long frames do not stretch the status line.
        Fb2MvpRueckmeldungRahmen = string.IsNullOrWhiteSpace(ergebnis.VorschauRahmenText)
            ? "Rahmen: -"
            : $"Rahmen: {KuerzeText(ergebnis.VorschauRahmenText, 170)}";
        Fb2MvpRueckmeldungNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpRueckmeldungPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        // Invariant culture keeps the number free of locale grouping. Without a preview frame the
        // monitor shows "-".
        var sequenz = ergebnis.VorschauRahmen?.Kopf.Sequenznummer.ToString(CultureInfo.InvariantCulture) ?? "-";
        // When the reply is blocked, the monitor note is the next action from the result instead
        // of the fixed preview text.
        FuegePaketMonitorHinzu(ergebnis.DarfRueckmeldungVormerken ? "Plan" : "Sperre", sequenz, "FB2-MVP-ACK/NACK", ergebnis.DarfRueckmeldungVormerken ? "Steuerrahmenvorschau erzeugt, keine automatische Antwort und keine Warteschlange." : ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK", ergebnis.DarfRueckmeldungVormerken ? "Vorschau" : "Sperre", $"{ergebnis.Kurzfassung} {ergebnis.NaechsteAktion}");
    }

    /// <summary>
    /// Second stage. It keeps the stored preview but clears the send job and the single shot,
    /// because both depend on the manual answer being replaced here.
    /// </summary>
    private void UebernehmeFb2MvpManuelleAntwort(Fb2MvpManuelleAntwortErgebnis ergebnis)
    {
        _fb2MvpLetzteManuelleAntwort = ergebnis;
        // The time is kept only when an answer job was actually noted, which matches the pattern
        // of the preview stage.
        _fb2MvpLetzteManuelleAntwortZeitpunkt = ergebnis.AntwortauftragVorgemerkt ? DateTimeOffset.UtcNow : null;
        _fb2MvpLetzterAntwortSendeauftrag = null;
        _fb2MvpLetzterAntwortSendeauftragZeitpunkt = null;
        _fb2MvpLetzterAntwortEinzelschuss = null;
        _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt = null;
        _fb2MvpLetzterAntwortEinzelschussGesendet = false;
        _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt = null;

        // Only Nack maps to "NACK". Every other non-null value of the enum falls into the default
        // arm and is shown as "ACK"; null means no type was chosen yet.
        var art = ergebnis.AntwortArt switch
        {
            null => "offen",
            Fb2MvpRueckmeldungArt.Nack => "NACK",
            _ => "ACK"
        };

        Fb2MvpManuelleAntwortStatus = ergebnis.Kurzfassung;
        Fb2MvpManuelleAntwortBereit = $"Vormerkung: {FormatiereBereit(ergebnis.AntwortauftragVorgemerkt)} · Senden: {FormatiereBereit(ergebnis.DarfManuellSenden)} · Automatik: {(ergebnis.AutomatischeAntwortBleibtGesperrt ? "gesperrt" : "aktiv")}";
        Fb2MvpManuelleAntwortRahmen = string.IsNullOrWhiteSpace(ergebnis.RahmenText)
            ? "Rahmen: -"
            : $"Rahmen: {KuerzeText(ergebnis.RahmenText, 170)}";
        Fb2MvpManuelleAntwortNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpManuelleAntwortPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        // The sequence number on the result is nullable; when it is absent the monitor entry uses
        // "-".
        var sequenz = ergebnis.Sequenznummer?.ToString(CultureInfo.InvariantCulture) ?? "-";
        FuegePaketMonitorHinzu(
            ergebnis.AntwortauftragVorgemerkt ? "Plan" : "Sperre",
            sequenz,
            "FB2-MVP-manuelle Antwort",
            ergebnis.AntwortauftragVorgemerkt ? $"{art} manuell vorgemerkt, Sendeweg bleibt gesperrt." : ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "FB2-MVP-manuelle Antwort",
            ergebnis.AntwortauftragVorgemerkt ? "Vormerkung" : "Sperre",
            ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
    }

    /// <summary>
    /// Third stage. It keeps the preview and the manual answer and clears only the single-shot
    /// result, its ready time and the sent flag with its time.
    /// </summary>
    private void UebernehmeFb2MvpManuellenAntwortSendeauftrag(Fb2MvpManuellerAntwortSendeauftragErgebnis ergebnis)
    {
        _fb2MvpLetzterAntwortSendeauftrag = ergebnis;
        _fb2MvpLetzterAntwortSendeauftragZeitpunkt = ergebnis.SendeauftragPruefbar ? DateTimeOffset.UtcNow : null;
        _fb2MvpLetzterAntwortEinzelschuss = null;
        _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt = null;
        _fb2MvpLetzterAntwortEinzelschussGesendet = false;
        _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt = null;

        var art = ergebnis.AntwortArt switch
        {
            null => "offen",
            Fb2MvpRueckmeldungArt.Nack => "NACK",
            _ => "ACK"
        };

        Fb2MvpManuellerAntwortSendeauftragStatus = ergebnis.Kurzfassung;
        // This shows three separate gates: whether the job can be checked, whether the real
        // CAT-PTT is ready, and whether the single shot may send.
        Fb2MvpManuellerAntwortSendeauftragBereit = $"Auftrag: {FormatiereBereit(ergebnis.SendeauftragPruefbar)} · CAT-PTT: {FormatiereBereit(ergebnis.EchteCatPttBereit)} · Einzelschuss: {FormatiereBereit(ergebnis.DarfSenden)}";
        Fb2MvpManuellerAntwortSendeauftragRahmen = string.IsNullOrWhiteSpace(ergebnis.RahmenText)
            ? "Rahmen: -"
            : $"Rahmen: {KuerzeText(ergebnis.RahmenText, 170)}";
        Fb2MvpManuellerAntwortSendeauftragNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpManuellerAntwortSendeauftragPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        // Like the manual answer, the job has no frame header to fall back on, so a missing
        // sequence number becomes "-".
        var sequenz = ergebnis.Sequenznummer?.ToString(CultureInfo.InvariantCulture) ?? "-";
        FuegePaketMonitorHinzu(
            ergebnis.SendeauftragPruefbar ? "Plan" : "Sperre",
            sequenz,
            "FB2-MVP-Antwortauftrag",
            ergebnis.SendeauftragPruefbar ? $"{art}-Sendeauftrag prüfbar, Einzelschuss bleibt gesperrt." : ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "FB2-MVP-Antwortauftrag",
            ergebnis.SendeauftragPruefbar ? "Prüfbar" : "Sperre",
            ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
    }

    /// <summary>
    /// Fourth stage. It stores the single-shot result and its ready time but leaves the sent flag
    /// and sent time as they are. Those were already reset by the earlier stages, so calling this
    /// after a send does not clear the record of that send.
    /// </summary>
    private void UebernehmeFb2MvpAntwortEinzelschuss(
        Fb2MvpManuellerAntwortEinzelschussErgebnis ergebnis,
        Fb2LaborSendung sendung)
    {
        _fb2MvpLetzterAntwortEinzelschuss = ergebnis;
        _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt = ergebnis.DarfEinzelschussStarten ? DateTimeOffset.UtcNow : null;

        var art = ergebnis.AntwortArt switch
        {
            null => "offen",
            Fb2MvpRueckmeldungArt.Nack => "NACK",
            _ => "ACK"
        };

        Fb2MvpAntwortEinzelschussStatus = ergebnis.Kurzfassung;
        Fb2MvpAntwortEinzelschussBereit = $"Einzelschuss: {FormatiereBereit(ergebnis.DarfEinzelschussStarten)} · CAT-PTT: {FormatiereBereit(ergebnis.EchteCatPttWirdVerwendet)} · Automatik: {(ergebnis.KeineAutomatik ? "aus" : "aktiv")}";
        // The frame text comes from the prepared transmission, not from the result object, because
        // the single-shot result carries no frame text of its own.
        Fb2MvpAntwortEinzelschussRahmen = string.IsNullOrWhiteSpace(sendung.Rahmen.RahmenText)
            ? "Rahmen: -"
            : $"Rahmen: {KuerzeText(sendung.Rahmen.RahmenText, 170)}";
        Fb2MvpAntwortEinzelschussNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpAntwortEinzelschussPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        // The sequence falls back to the transmission frame's header. Since that header number is
        // not nullable, this entry never shows "-", unlike the other answer stages.
        var sequenz = ergebnis.Sequenznummer?.ToString(CultureInfo.InvariantCulture)
            ?? sendung.Rahmen.Kopf.Sequenznummer.ToString(CultureInfo.InvariantCulture);
        FuegePaketMonitorHinzu(
            ergebnis.DarfEinzelschussStarten ? "Plan" : "Sperre",
            sequenz,
            "FB2-MVP-ACK/NACK-Einzelschuss",
            ergebnis.DarfEinzelschussStarten
                ? $"{art}-Einzelschuss bereit, {sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s."
                : ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "FB2-MVP-ACK/NACK-Einzelschuss",
            ergebnis.DarfEinzelschussStarten ? "Bereit" : "Sperre",
            ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
    }

    /// <summary>
    /// Shows the round-trip status with its traffic-light text in the headline. It logs diagnosis
    /// and monitor entries and then refreshes the QSO assistant, which runs after the points are
    /// rebuilt.
    /// </summary>
    private void UebernehmeFb2MvpRundlaufstatus(Fb2MvpRundlaufstatusErgebnis ergebnis)
    {
        Fb2MvpRundlaufAmpelStatus = $"FB2-MVP-Rundlauf Ampel {ergebnis.Ampel}: {ergebnis.Kurzfassung}";
        Fb2MvpRundlaufNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpRundlaufPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        FuegeDiagnoseHinzu("FB2-MVP-Rundlauf", ergebnis.Ampel, ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
        // A complete round trip shows "OK" in the monitor, otherwise the traffic-light text. "-"
        // is used because this entry is not tied to one packet.
        FuegePaketMonitorHinzu(ergebnis.RundlaufVollstaendig ? "OK" : ergebnis.Ampel, "-", "FB2-MVP-Rundlauf", ergebnis.NaechsteAktion);
        AktualisiereFb2MvpQsoAssistent();
    }

    /// <summary>
    /// Timeout evaluation. The monitor logic is the reverse of the round trip: the traffic light
    /// appears only when an error or timeout exists, and otherwise the entry shows "OK".
    /// </summary>
    private void UebernehmeFb2MvpTimeouts(Fb2MvpRundlaufTimeoutErgebnis ergebnis)
    {
        Fb2MvpTimeoutStatus = $"FB2-MVP-Timeouts Ampel {ergebnis.Ampel}: {ergebnis.Kurzfassung}";
        Fb2MvpTimeoutNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpTimeoutPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        FuegeDiagnoseHinzu("FB2-MVP-Timeouts", ergebnis.Ampel, ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
        FuegePaketMonitorHinzu(ergebnis.FehlerOderTimeoutVorhanden ? ergebnis.Ampel : "OK", "-", "FB2-MVP-Timeouts", ergebnis.NaechsteAktion);
        AktualisiereFb2MvpQsoAssistent();
    }

    private void UebernehmeFb2MvpFeldtestAbnahme(Fb2MvpFeldtestAbnahmeErgebnis ergebnis)
    {
        // This is the same lookup pattern as for TX safety: exact ordinal name, first match wins.
        // The fallback is already lowercase here.
        var automatikgrenze = ergebnis.Punkte
            .FirstOrDefault(punkt => string.Equals(punkt.Bereich, "Automatikgrenze", StringComparison.Ordinal))
            ?.Status ?? "offen";

        Fb2MvpFeldtestAbnahmeStatus = $"FB2-MVP-Feldtest-Abnahme Ampel {ergebnis.Ampel}: {ergebnis.Kurzfassung}";
        Fb2MvpFeldtestAbnahmeBereit = $"Abnahme: {FormatiereBereit(ergebnis.AbnahmeBereit)} · QSO-Protokoll: {FormatiereBereit(ergebnis.QsoProtokollPflichtErfuellt)} · Automatikgrenze: {automatikgrenze.ToLowerInvariant()}";
        Fb2MvpFeldtestAbnahmeNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpFeldtestAbnahmePunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        FuegeDiagnoseHinzu("FB2-MVP-Feldtest-Abnahme", ergebnis.Ampel, ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
        // Field-test acceptance reports "OK" only when acceptance is ready. Any other state shows
        // the traffic-light text, and no follow-up refresh is triggered.
        FuegePaketMonitorHinzu(ergebnis.AbnahmeBereit ? "OK" : ergebnis.Ampel, "-", "FB2-MVP-Abnahme", ergebnis.NaechsteAktion);
    }

    /// <summary>
    /// Shows a received ACK/NACK and whether it could be matched to the test packet. It then runs
    /// the two-station update attempts and finally the live-practice refresh.
    /// </summary>
    private void UebernehmeFb2MvpRueckmeldungRx(Fb2MvpRueckmeldungRxErgebnis ergebnis)
    {
        var art = ergebnis.RueckmeldungArt switch
        {
            null => "offen",
            Fb2MvpRueckmeldungArt.Nack => "NACK",
            _ => "ACK"
        };

        Fb2MvpRueckmeldungRxStatus = ergebnis.Kurzfassung;
        Fb2MvpRueckmeldungRxBereit = $"Zuordnung: {FormatiereBereit(ergebnis.RueckmeldungZugeordnet)} · Typ: {art} · Automatik: {(ergebnis.AutomatischeAntwortBleibtGesperrt ? "gesperrt" : "aktiv")}";
        Fb2MvpRueckmeldungRxNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpRueckmeldungRxPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        // This uses three fallbacks: the decoded content's sequence, then the header of the last
        // received reply frame stored in `_fb2MvpLetzterRueckmeldungRxRahmen`, then "-".
        var sequenz = ergebnis.Inhalt?.Sequenznummer.ToString(CultureInfo.InvariantCulture)
            ?? _fb2MvpLetzterRueckmeldungRxRahmen?.Kopf.Sequenznummer.ToString(CultureInfo.InvariantCulture)
            ?? "-";
        FuegePaketMonitorHinzu(
            ergebnis.RueckmeldungZugeordnet ? "RX" : "Sperre",
            sequenz,
            "FB2-MVP-ACK/NACK-RX",
            ergebnis.RueckmeldungZugeordnet ? $"{art} dem Testpaket zugeordnet, keine automatische Antwort." : ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-RX", ergebnis.RueckmeldungZugeordnet ? "Zuordnung" : "Sperre", ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
        // These calls run after the monitor and diagnosis entries for the received reply have been
        // written.
        VersucheFb2MvpZweiStationenPassiveTestTxBeobachtungZuAktualisieren();
        VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren();
        AktualisiereFb2ZweiStationenLivePraxis("ACK/NACK-RX");
    }

    /// <summary>
    /// Shows the operating release. The same result is then passed to
    /// ErzeugeFb2MvpKettenstatusErgebnis, so the chain status is derived from this release and not
    /// from stored fields alone.
    /// </summary>
    private void AktualisiereFb2MvpBetriebsfreigabe(Fb2MvpBetriebsfreigabeErgebnis ergebnis)
    {
        Fb2MvpBetriebsfreigabeStatus = ergebnis.Kurzfassung;
        Fb2MvpBetriebsfreigabeNaechsteAktion = ergebnis.NaechsteAktion;
        // The third part reads "gesperrt" or "freigegeben" from the flag. It does not reuse
        // FormatiereBereit, because it shows a lock and not a readiness.
        Fb2MvpBetriebsfreigabeBereit = $"Dauer-RX: {FormatiereBereit(ergebnis.BereitFuerDauerRx)} · Testaudio: {FormatiereBereit(ergebnis.BereitFuerKontrolliertesTestaudio)} · produktiver TX: {(ergebnis.ProduktiverTxBleibtGesperrt ? "gesperrt" : "freigegeben")}";
        Fb2MvpBetriebsfreigabePunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpBetriebsfreigabePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis(ergebnis));
    }

    /// <summary>
    /// Takes over a dry send job. It stores the readiness and TX-lock flags and resets all artifact
    /// and WAV-RX tracking, because any earlier artifact check belongs to an older job. The code
    /// then writes the artifact only when the job is ready, and rebuilds the chain status after
    /// either branch.
    /// </summary>
    private void UebernehmeFb2MvpSendeauftrag(
        Fb2MvpSendeauftragErgebnis ergebnis,
        Fb2LaborSendung sendung,
        Fb2ModusDefinition definition,
        ushort sequenznummer)
    {
        _fb2MvpLetzterSendeauftragBereit = ergebnis.BereitZumVormerken;
        _fb2MvpProduktiverTxBleibtGesperrt = ergebnis.ProduktiverTxBleibtGesperrt;
        // These four resets (saved false, checked false, match false, zero deviations) happen
        // before the branch below. A blocked job therefore never shows the results of an earlier
        // job's check.
        _fb2MvpLetztesSendeauftragArtefaktGespeichert = false;
        _fb2MvpLetzteSendeauftragWavRxGeprueft = false;
        _fb2MvpLetzteSendeauftragWavRxPasst = false;
        _fb2MvpLetzteSendeauftragWavRxAbweichungen = 0;
        Fb2MvpSendeauftragStatus = ergebnis.Kurzfassung;
        Fb2MvpSendeauftragDetails = $"Sequenz {sequenznummer}, {definition.AnzeigeName}, {sendung.NutzdatenBytes} Byte, {sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s. Produktiver FB2-TX bleibt gesperrt.";
        // Shortened with 150 instead of the 170 used elsewhere. The raw frame text is used without
        // a blank check.
        Fb2MvpSendeauftragRahmen = "Rahmen: " + KuerzeText(sendung.Rahmen.RahmenText, 150);
        Fb2MvpSendeauftragPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion));
        }

        if (ergebnis.BereitZumVormerken)
        {
            // Only a ready job replaces the last packet frame and writes an artifact. A blocked
            // job leaves LetzterPaketRahmen unchanged.
            LetzterPaketRahmen = sendung.Rahmen.RahmenText;
            SchreibeFb2MvpSendeauftragArtefakt(ergebnis, sendung);
        }
        else
        {
            Fb2MvpSendeauftragArtefaktStatus = "FB2-MVP-Sendeauftrag-Artefakt: nicht geschrieben, Trockenauftrag ist gesperrt.";
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: nicht geprüft, weil kein Artefakt geschrieben wurde.";
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel Rot, Trockenauftrag gesperrt.";
            // The empty path means no JSON artifact belongs to the current job. The WAV-RX points
            // are cleared for the same reason.
            _letzterFb2MvpSendeauftragJsonPfad = string.Empty;
            Fb2MvpSendeauftragWavRxPunkte.Clear();
        }

        // Called after both branches, so the chain status sees the reset fields and any result of
        // writing the artifact.
        UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());

        // Computed once because the overview, the monitor and the diagnosis-adjacent text all
        // reuse it. The character count is the full frame length, not the shortened display.
        PaketStatus = ergebnis.BereitZumVormerken
            ? $"FB2-MVP-Auftrag trocken vorbereitet: {definition.AnzeigeName}, Sequenz {sequenznummer}, {sendung.Rahmen.RahmenText.Length} Zeichen, ohne Audio, ohne PTT."
            : "FB2-MVP-Auftrag gesperrt: " + ergebnis.NaechsteAktion;

        AktualisiereFb2LaborUebersicht(
            "MVP-Auftrag",
            definition.Modus,
            sequenznummer,
            null,
            sendung.DauerSekunden,
            PaketStatus,
            ergebnis.NaechsteAktion);

        // Unlike the other takeovers, the monitor kind is "Plan" in both cases. A blocked job
        // shows up only through the "gesperrt" wording in PaketStatus.
        FuegePaketMonitorHinzu("Plan", sequenznummer.ToString(), "FB2-MVP", PaketStatus);
        FuegeDiagnoseHinzu("FB2-MVP-Auftrag", ergebnis.BereitZumVormerken ? "Trocken" : "Sperre", ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
    }
}
