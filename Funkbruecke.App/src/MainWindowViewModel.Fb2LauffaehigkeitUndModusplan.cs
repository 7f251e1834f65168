/*
 * Works out how ready FB2 operation is and chooses FB2 transmission modes for the main window view
 * model. AktualisiereFb2Lauffaehigkeit first derives a practice-trial assessment from the current
 * view-model state. That verdict feeds the RC readiness check, and the two results fill the status
 * texts, the checkpoint rows, the blocker hint and the short practice summary. Mode choice runs on
 * three separate paths: a payload-size plan limited by the operating profile, a send-mode decision
 * that production evidence or neighbour logic can override, and an adaptive correction that may
 * swap the chosen row. The selection methods return their result and also write status and detail
 * properties as they go.
 */
using System.Globalization;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The practice assessment has to exist before the RC assessment, because the RC check takes
    /// its IstLauffaehigFuerPraxisprobe verdict as its last input.
    /// </summary>
    private void AktualisiereFb2Lauffaehigkeit()
    {
        var bewertung = ErzeugeFb2LauffaehigkeitsBewertung();
        var rcBewertung = ErzeugeFb2RcBereitschaftBewertung(bewertung);
        // The status line appends the next action only while RC is not ready.
        // EinfachFb2LauffaehigkeitNaechsteAktion is set in both cases.
        EinfachFb2LauffaehigkeitStatus = rcBewertung.IstRcBereit
            ? $"RC-Check: {rcBewertung.ErfuelltePunkte}/{rcBewertung.GesamtPunkte} bereit. FB2-Praxisprobe: {bewertung.ErfuelltePunkte}/{bewertung.GesamtPunkte} bereit."
            : $"RC-Check: {rcBewertung.ErfuelltePunkte}/{rcBewertung.GesamtPunkte} bereit. FB2-Praxisprobe: {bewertung.ErfuelltePunkte}/{bewertung.GesamtPunkte} bereit. {rcBewertung.NaechsteAktion}";
        EinfachFb2LauffaehigkeitDetail = rcBewertung.Detail + " FB2-Lage: " + bewertung.Detail;
        EinfachFb2LauffaehigkeitNaechsteAktion = rcBewertung.NaechsteAktion;
        AktualisiereFb2RcCheckpunkte(rcBewertung);
        AktualisiereFb2PraxisKurzstatus(bewertung);
    }

    /// <summary>
    /// Builds the positional situation record: the argument order must match the constructor, and
    /// several slots are fixed to true. ACK evidence counts if any of these holds: a queued job
    /// needs ACK, the ARQ window has entries, or the ACK/NACK text contains "OK" or "Wiederholen".
    /// Two fastest-mode slots are filled, one capped at 2400 Hz and one uncapped through
    /// int.MaxValue. Mesh reach counts if a route has at most 6 hops or any current mesh link
    /// exists. Many flags come from substring checks on displayed status text, so rewording those
    /// texts changes the verdict.
    /// </summary>
    private Fb2LauffaehigkeitsBewertung ErzeugeFb2LauffaehigkeitsBewertung()
    {
        return Fb2LauffaehigkeitsAbnahme.Bewerte(new Fb2LauffaehigkeitsLage(
            true,
            true,
            KanalFreiPruefungAktiv && Fb1HorchfensterAktiv,
            AusgewaehlterAudioAusgang is not null,
            !PttAktiv && !CatBeschaeftigt,
            LiveZweiFskRxAktiv && KanalFreiPruefungAktiv && Fb1HorchfensterAktiv,
            Sendewarteschlange.Any(auftrag => auftrag.AckErforderlich)
                || _arqSendefenster.Eintraege.Any()
                || EinfachQsoAckNackStatus.Contains("OK", StringComparison.OrdinalIgnoreCase)
                || EinfachQsoAckNackStatus.Contains("Wiederholen", StringComparison.OrdinalIgnoreCase),
            Fb2DauerRxAktiv,
            PaketMonitor.Any(zeile => zeile.Status.Contains("FB2", StringComparison.OrdinalIgnoreCase)),
            true,
            true,
            UnterstuetzteFb2AudioModi.Count > 0 && !string.IsNullOrWhiteSpace(EinfachFb2Moduswahl),
            ErmittleSchnellstenUnterstuetztenFb2Modus(2400),
            ErmittleSchnellstenUnterstuetztenFb2Modus(int.MaxValue),
            true,
            true,
            Teilnehmer.Any(teilnehmer => !teilnehmer.Rufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
                && !teilnehmer.Rufzeichen.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase)),
            MeshRouten.Any(route => VersucheHopsZuLesen(route.Hops, out var hops) && hops <= 6)
                || ErzeugeMeshLinks(DateTimeOffset.UtcNow).Any(),
            Fb2MeshAutomatikFreigabeAktiv,
            NachversuchRufzeichenRegex.IsMatch(EigenesRufzeichen),
            MaidenheadLocator.IstGueltigerLocator(StationsProfilPruefung.NormalisiereLocator(StationsLocator)),
            !string.IsNullOrWhiteSpace(OperatorName)
                && !string.IsNullOrWhiteSpace(StationsQth)
                && !string.IsNullOrWhiteSpace(StationsTrxBeschreibung)
                && !string.IsNullOrWhiteSpace(StationsAntenneBeschreibung),
            _fb2DirektPraxisTrockenlaufBestanden
                || (EinfachFb2ZweiStationenLiveStatus.Contains("bereit", StringComparison.OrdinalIgnoreCase)
                    || EinfachFb2ZweiStationenLiveStatus.Contains("bestanden", StringComparison.OrdinalIgnoreCase)
                    || EinfachFb2DirektQsoStatus.Contains("abgeschlossen", StringComparison.OrdinalIgnoreCase)),
            _fb2MeshPraxisTrockenlaufBestanden
                || Fb2MeshPraxisStatus.Contains("bestanden", StringComparison.OrdinalIgnoreCase)
                || Fb2MeshPraxisDetail.Contains("bestanden", StringComparison.OrdinalIgnoreCase)
                || Fb2MeshPraxisStatus.Contains("praktisch abgesichert", StringComparison.OrdinalIgnoreCase)),
            _fb2ProduktivNachweise);
    }

    /// <summary>
    /// Practice passes more easily here than in the full assessment. Any queued job whose type or
    /// frame text contains "FB2", or any packet-monitor row with an FB2 status, is enough. TX
    /// safety demands no PTT, no send engine running under either flag, no automatic send-engine
    /// check, and an idle CAT link.
    /// </summary>
    private Fb2RcBereitschaftBewertung ErzeugeFb2RcBereitschaftBewertung(Fb2LauffaehigkeitsBewertung fb2Bewertung)
    {
        // Only whether Item1 of the returned tuple has a value, together with Item3, flows into
        // the RC check below.
        var frequenzStand = ErmittlePruefbareFrequenz();
        var praxisBestanden = _fb2DirektPraxisTrockenlaufBestanden
            || _fb2MeshPraxisTrockenlaufBestanden
            || Sendewarteschlange.Any(auftrag => auftrag.Typ.Contains("FB2", StringComparison.OrdinalIgnoreCase)
                || auftrag.RahmenText.Contains("FB2", StringComparison.OrdinalIgnoreCase))
            || PaketMonitor.Any(zeile => zeile.Status.Contains("FB2", StringComparison.OrdinalIgnoreCase));

        return Fb2RcBereitschaftPruefung.Bewerte(new Fb2RcBereitschaftLage(
            NachversuchRufzeichenRegex.IsMatch(EigenesRufzeichen),
            AusgewaehlterAudioEingang is not null,
            AusgewaehlterAudioAusgang is not null,
            AudioEingangAktiv && Fb2DauerRxAktiv,
            frequenzStand.Item1.HasValue,
            frequenzStand.Item3,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            !PttAktiv,
            !SendemotorLaeuft
                && !_sendemotorLaeuftIntern
                && !_automatischeSendemotorPruefungLaeuft
                && !CatBeschaeftigt,
            praxisBestanden,
            fb2Bewertung.IstLauffaehigFuerPraxisprobe));
    }

    /// <summary>
    /// Clears the collection before refilling it, so that repeated calls do not pile up rows. Each
    /// row shows the point number in invariant culture, its area, "bereit" or "offen", and the UI
    /// hint. The last column prefixes the action to the evidence when the point is met and to the
    /// next action when it is open.
    /// </summary>
    private void AktualisiereFb2RcCheckpunkte(Fb2RcBereitschaftBewertung rcBewertung)
    {
        EinfachFb2RcCheckpunkte.Clear();
        foreach (var punkt in rcBewertung.Punkte)
        {
            var (aktion, pfad) = ErmittleRcBedienhilfe(punkt);
            EinfachFb2RcCheckpunkte.Add(new Fb2RcCheckpunktZeile(
                punkt.Nummer.ToString(CultureInfo.InvariantCulture),
                punkt.Bereich,
                punkt.Erfuellt ? "bereit" : "offen",
                aktion,
                pfad,
                punkt.Erfuellt ? $"{aktion}: {punkt.Nachweis}" : $"{aktion}: {punkt.NaechsteAktion}"));
        }

        // The blocker is the first open point in the order the RC check returns them. An empty
        // point list also counts as all ready.
        var naechsterOffenerPunkt = rcBewertung.Punkte.FirstOrDefault(punkt => !punkt.Erfuellt);
        if (naechsterOffenerPunkt is null)
        {
            EinfachFb2RcBlockerHinweis = "RC-Check: alle Punkte bereit - RC-Trockenlauf oder Feldtestprotokoll vorbereiten.";
            return;
        }

        var (blockerAktion, blockerPfad) = ErmittleRcBedienhilfe(naechsterOffenerPunkt);
        EinfachFb2RcBlockerHinweis = $"RC-Blocker: {naechsterOffenerPunkt.Bereich} - {blockerAktion}: {blockerPfad}.";
    }

    /// <summary>
    /// Maps an RC area name to the UI section and hint shown beside it. Names must match exactly;
    /// any other name falls through to ("Status", "bereit"/"prüfen"). For example, an open "Audio"
    /// point gives ("Geräte", "Audio/RX starten").
    /// </summary>
    private static (string Aktion, string Pfad) ErmittleRcBedienhilfe(Fb2RcBereitschaftPunkt punkt)
    {
        return punkt.Bereich switch
        {
            "Stationsadresse" => punkt.Erfuellt
                ? ("Einstellungen", "Profil ok")
                : ("Einstellungen", "Rufzeichen prüfen"),
            "Audio" => punkt.Erfuellt
                ? ("Geräte", "Audio ok")
                : ("Geräte", "Audio/RX starten"),
            "Frequenz" => punkt.Erfuellt
                ? ("Funkgerät", "Frequenz ok")
                : ("Funkgerät", "Vorlage prüfen"),
            "Kanalwache" => punkt.Erfuellt
                ? ("Auto", "Kanalwache ok")
                : ("Auto", "Kanalwache ein"),
            "TX-Sicherheit" => punkt.Erfuellt
                ? ("PTT", "TX frei")
                : ("PTT", "PTT/Sendemotor stoppen"),
            "Warteschlange" => punkt.Erfuellt
                ? ("Chat", "Auftrag bereit")
                : ("Chat", "Nachricht einreihen"),
            "Praxis-Abnahme" => punkt.Erfuellt
                ? ("FB2 prüfen", "Praxis ok")
                : ("FB2 prüfen", "Trockenlauf starten"),
            _ => punkt.Erfuellt
                ? ("Status", "bereit")
                : ("Status", "prüfen")
        };
    }

    /// <summary>
    /// Condenses the practice state into one summary line and one detail line.
    /// </summary>
    private void AktualisiereFb2PraxisKurzstatus(Fb2LauffaehigkeitsBewertung bewertung)
    {
        // Unlike the full assessment, a live two-station status counts here only with "bestanden",
        // not with "bereit", so the two views can disagree.
        var direktQsoBereit = _fb2DirektPraxisTrockenlaufBestanden
            || EinfachFb2ZweiStationenLiveStatus.Contains("bestanden", StringComparison.OrdinalIgnoreCase)
            || EinfachFb2DirektQsoStatus.Contains("abgeschlossen", StringComparison.OrdinalIgnoreCase);
        var warteschlangeAktiv = Sendewarteschlange.Any(auftrag => auftrag.Typ.Contains("FB2", StringComparison.OrdinalIgnoreCase));
        var meshBereit = _fb2MeshPraxisTrockenlaufBestanden
            || Fb2MeshPraxisStatus.Contains("bestanden", StringComparison.OrdinalIgnoreCase);
        // FB2L counts as reported when the web status mentions sending, sent or accepted, matched
        // case-insensitively.
        var fb2lGemeldet = Fb2lWebStatus.Contains("sendet", StringComparison.OrdinalIgnoreCase)
            || Fb2lWebStatus.Contains("gesendet", StringComparison.OrdinalIgnoreCase)
            || Fb2lWebStatus.Contains("angenommen", StringComparison.OrdinalIgnoreCase);
        // The point counts come from the practice assessment, not from the RC check.
        EinfachFb2PraxisKurzstatus = $"Praxis: {(direktQsoBereit ? "Direkt-QSO bereit" : "Direkt-QSO offen")} · {(meshBereit ? "Mesh bereit" : "Mesh offen")} · {(fb2lGemeldet ? "FB2L gemeldet" : "FB2L offen")} · {bewertung.ErfuelltePunkte}/{bewertung.GesamtPunkte}.";
        // The mode choice is shown only if at least one audio mode is supported and the choice is
        // non-blank. Otherwise the line says "offen".
        EinfachFb2PraxisKurzdetail = $"{(warteschlangeAktiv ? "Warteschlange aktiv" : "Warteschlange leer")}; Modus {(UnterstuetzteFb2AudioModi.Count > 0 && !string.IsNullOrWhiteSpace(EinfachFb2Moduswahl) ? EinfachFb2Moduswahl : "offen")}; Sendemotor: {SendemotorStatus}; Mesh: {Fb2MeshModusentscheidungStatus}; FB2L: {Fb2lWebStatus}";
    }

    /// <summary>
    /// This takes the supported mode with the highest raw bitrate whose estimated bandwidth fits
    /// the limit. If no supported mode fits, or none is supported, it returns robust 2-FSK.
    /// </summary>
    private Fb2UebertragungsModus ErmittleSchnellstenUnterstuetztenFb2Modus(int maximaleBandbreiteHz) =>
        UnterstuetzteFb2AudioModi
            .Where(modus => Fb2ModusKatalog.Hole(modus).GeschaetzteBandbreiteHz <= maximaleBandbreiteHz)
            .OrderByDescending(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .FirstOrDefault(Fb2UebertragungsModus.ZweiFskRobust);

    /// <summary>
    /// Keeps only the digit characters and parses them joined together. "3 Hops" gives 3, and "2-4"
    /// gives 24. Null or digit-free text parses an empty string, which fails and leaves hops at 0.
    /// Digit runs too long for int also fail.
    /// </summary>
    private static bool VersucheHopsZuLesen(string? text, out int hops)
    {
        var filtered = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        return int.TryParse(filtered, NumberStyles.Integer, CultureInfo.InvariantCulture, out hops);
    }

    /// <summary>
    /// Counts the payload in UTF-8 bytes, so non-ASCII characters take more than one byte each.
    /// Example: 100 bytes aims for OFDM normal. The cascade then supplies the slowest allowed mode
    /// whose raw bitrate reaches that target's rate.
    /// </summary>
    private EinfachFb2ModusPlan ErzeugeEinfachFb2ModusPlan(string rahmenText)
    {
        var nutzdatenBytes = Encoding.UTF8.GetByteCount(rahmenText);
        // Larger payloads map to slower target modes. For example, 1000 bytes falls in the 1600
        // band and gives 32-MFSK.
        var zielModus = nutzdatenBytes switch
        {
            <= 80 => Fb2UebertragungsModus.OfdmSchnell,
            <= 180 => Fb2UebertragungsModus.OfdmNormal,
            <= 420 => Fb2UebertragungsModus.OfdmRobust,
            <= 900 => Fb2UebertragungsModus.VierundsechzigMfsk,
            <= 1600 => Fb2UebertragungsModus.ZweiunddreissigMfsk,
            <= 2600 => Fb2UebertragungsModus.SechzehnMfsk,
            <= 5000 => Fb2UebertragungsModus.AchtFsk,
            _ => Fb2UebertragungsModus.VierFsk
        };
        // Only the target mode's raw bitrate is carried forward. The target mode itself is used
        // again only in the justification text.
        var zielBitrate = Fb2ModusKatalog.Hole(zielModus).RohbitrateBitProSekunde;
        var betriebsprofil = ErmittleFb2Betriebsprofil();
        var profil = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        // The cascade holds MVP modes that are both supported and allowed by the profile. It is
        // sorted by ascending raw bitrate, which lets the FirstOrDefault below return the slowest
        // adequate mode.
        var modusKaskade = Fb2MvpBetriebsfreigabePruefung.MvpModi
            .Where(modus => UnterstuetzteFb2AudioModi.Contains(modus))
            .Where(modus => Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus))
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();
        // This picks the slowest cascade mode that reaches the target bitrate. If none reaches it,
        // it takes the fastest cascade mode. If the cascade is empty, it falls back to
        // OFDM normal, even though that mode may be unsupported.
        var gewaehlterModus = modusKaskade.FirstOrDefault(
            modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde >= zielBitrate,
            modusKaskade.LastOrDefault(Fb2UebertragungsModus.OfdmNormal));
        var definition = Fb2ModusKatalog.Hole(gewaehlterModus);
        // The send time is estimated from the chosen mode's definition, not from the target's.
        var geschaetzteSendezeitSekunden = BerechneEinfachFb2SendezeitSekunden(nutzdatenBytes, definition);
        // The justification names the profile as the limit whenever the chosen mode differs from
        // the size-based target, including when the chosen mode is faster.
        var begruendung = gewaehlterModus == zielModus
            ? "Paketgröße passt zum Profil."
            : $"Profil {profil.AnzeigeName} begrenzt Vorschlag {Fb2ModusKatalog.Hole(zielModus).AnzeigeName}.";

        return new EinfachFb2ModusPlan(definition, nutzdatenBytes, geschaetzteSendezeitSekunden, begruendung);
    }

    /// <summary>
    /// Fills the lab mode rows lazily when the list is empty, then keeps the allowed rows whose
    /// mode is supported, sorted by ascending bitrate. With no such row, it resets the choice
    /// status and returns null before asking the decision component.
    /// </summary>
    private Fb2LaborModusZeile? ErmittleEinfachFb2Sendemodus()
    {
        if (Fb2LaborModi.Count == 0)
        {
            AktualisiereFb2LaborModi();
        }

        var verfuegbareModi = Fb2LaborModi
            .Where(zeile => zeile.Erlaubt)
            .Where(zeile => UnterstuetzteFb2AudioModi.Contains(zeile.Modus))
            .OrderBy(zeile => zeile.Definition.RohbitrateBitProSekunde)
            .ToArray();
        if (verfuegbareModi.Length == 0)
        {
            AktualisiereEinfachFb2ModuswahlStatus(null);
            return null;
        }

        var bedienziel = ErmittleBedienzielRufzeichen();
        var profil = ErmittleFb2Betriebsprofil();
        var strategie = ErmittleEinfachFb2ModusStrategie(EinfachFb2Moduswahl);
        var gelernterHinwegModus = ErmittleGelerntenFb2HinwegModus(bedienziel);
        // The strategy comes from the user's mode-choice text, and the learned outbound mode is
        // looked up per target callsign.
        var entscheidung = Fb2SendemodusEntscheider.Entscheide(new Fb2SendemodusEntscheidungsLage(
            profil,
            strategie,
            UnterstuetzteFb2AudioModi,
            bedienziel,
            gelernterHinwegModus,
            false,
            false));
        // The neighbour entry is keyed by the normalized target callsign. If no entry exists,
        // nachbarZiel stays at its default value.
        _fb2NachbarModi.TryGetValue(NormalisiereRufzeichen(bedienziel, string.Empty), out var nachbarZiel);
        if (entscheidung.Erfolgreich)
        {
            var nachweisWahl = Fb2ProduktivnachweisPruefung.WaehleModus(
                EigenesRufzeichen,
                bedienziel,
                entscheidung.Modus,
                nachbarZiel,
                _fb2StationsProduktivNachweise,
                _fb2ProduktivNachweise);
            // Evidence overrides the decision only if it picks a different mode or is
            // field-confirmed. Even then, the evidence mode must be one of the available rows;
            // otherwise control falls through to the decision's own mode.
            if (nachweisWahl.Modus != entscheidung.Modus || nachweisWahl.Feldbestaetigt)
            {
                var nachweisModusZeile = verfuegbareModi.FirstOrDefault(eintrag => eintrag.Modus == nachweisWahl.Modus);
                if (nachweisModusZeile is not null)
                {
                    EinfachFb2ModuswahlStatus = nachweisWahl.Status;
                    EinfachFb2ModusPraxisStatus = $"Praxisgrenze: {nachweisModusZeile.Definition.AnzeigeName} aus Produktivnachweis-/Nachbarlogik.";
                    EinfachFb2ModusPraxisDetail = nachweisWahl.Detail;
                    return nachweisModusZeile;
                }
            }
        }

        // On a failed decision, the reason goes into the choice status and the decision's display
        // text goes into the detail.
        if (!entscheidung.Erfolgreich)
        {
            EinfachFb2ModuswahlStatus = $"FB2-Moduswahl: {entscheidung.Begruendung}";
            EinfachFb2ModusPraxisStatus = ErzeugeEinfachFb2ModusPraxisStatus(null);
            EinfachFb2ModusPraxisDetail = entscheidung.Anzeige;
            return null;
        }

        // A successful decision still blocks transmission when its mode has no available row, for
        // example a mode that the profile allows but the lab rows mark as not allowed.
        var modusZeile = verfuegbareModi.FirstOrDefault(eintrag => eintrag.Modus == entscheidung.Modus);
        if (modusZeile is null)
        {
            EinfachFb2ModuswahlStatus = $"Übertragung gesperrt: {Fb2ModusKatalog.Hole(entscheidung.Modus).AnzeigeName} ist in der Oberfläche nicht verfügbar.";
            EinfachFb2ModusPraxisStatus = ErzeugeEinfachFb2ModusPraxisStatus(null);
            EinfachFb2ModusPraxisDetail = entscheidung.Anzeige;
            return null;
        }

        // The helper runs first, and the assignment after it sets the final text of
        // EinfachFb2ModuswahlStatus.
        AktualisiereEinfachFb2ModuswahlStatus(modusZeile);
        EinfachFb2ModuswahlStatus = $"FB2-Moduswahl: {entscheidung.Anzeige}";
        EinfachFb2ModusPraxisDetail = entscheidung.Anzeige;
        return modusZeile;
    }

    /// <summary>
    /// Always publishes the correction's status and display text first. The original row comes back
    /// unchanged when the correction fails or changes nothing.
    /// </summary>
    private Fb2LaborModusZeile WendeAdaptiveDirektModuskorrekturAn(string ziel, Fb2LaborModusZeile modusZeile, int nutzdatenBytes)
    {
        var korrektur = BewerteAdaptiveDirektModuskorrektur(ziel, modusZeile.Modus, nutzdatenBytes);
        EinfachFb2AdaptiveModusStatus = korrektur.Status;
        EinfachFb2AdaptiveModusDetail = korrektur.Anzeige;
        if (!korrektur.Erfolgreich || !korrektur.HatGeaendert)
        {
            return modusZeile;
        }

        // The lookup covers only lab rows marked as allowed; the supported-audio-mode list is not
        // consulted here.
        var korrigierteZeile = Fb2LaborModi.Where(zeile => zeile.Erlaubt).FirstOrDefault(entry => entry.Modus == korrektur.Nachher);
        // When the corrected level has no allowed row, both status fields are overwritten to say
        // that the previous mode stays active.
        if (korrigierteZeile is null)
        {
            EinfachFb2AdaptiveModusStatus = "Adaptive Moduskorrektur: Korrektur nicht verfügbar.";
            EinfachFb2AdaptiveModusDetail = korrektur.Anzeige + " Die Zielstufe ist in der Oberfläche nicht freigegeben; bisheriger Modus bleibt aktiv.";
            return modusZeile;
        }

        // A successful correction also rewrites the mode-choice status and practice detail, so
        // they describe the corrected mode rather than the one first chosen.
        EinfachFb2ModuswahlStatus = $"FB2-Moduswahl: adaptiv korrigiert auf {korrigierteZeile.Definition.AnzeigeName}.";
        EinfachFb2ModusPraxisDetail = korrektur.Anzeige;
        return korrigierteZeile;
    }
}
