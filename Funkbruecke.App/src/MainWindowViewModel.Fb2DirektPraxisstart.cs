/*
 * Builds the FB2 direct practice-start checklist and the guided two-station radio trial for the
 * simple view. Both commands collect the current station state into Lage records: call sign,
 * target, frequency, mode, power, audio, CAT, PTT, channel watch and send queue. They hand these
 * records to the Core evaluators and write the returned status, detail and next-action texts into
 * view-model properties, diagnostics and the field-test log. The chain runs in a fixed order:
 * Praxisstart, two-station evaluation, hardware path, Auto-QSO, automation flow, Praxisblock,
 * TX/RX acceptance, then the field-proof proposal. A proposal stored in
 * _fb2DirektFeldnachweisVorschlag by the acceptance step is read by the automation evaluation on
 * the next run.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Command that runs every evaluation once and fills the hardware, trial, field-test and live
    /// checklists from the results. It only reads state and writes display texts, diagnostics and
    /// log entries; nothing here keys the transmitter.
    /// </summary>
    [RelayCommand]
    private void BereiteFb2DirektHardwareChecklisteVor()
    {
        var ziel = ErmittleBedienzielRufzeichen();
        var modus = ErmittleEinfachFb2Sendemodus();
        var frequenz = ErmittlePruefbareFrequenz();
        // The send-content flag is true when the queue holds at least one FB2 job or the send text
        // is not blank.
        var praxisstart = BewerteFb2DirektPraxisstart(ziel, frequenz, Sendewarteschlange.Any(IstFb2Sendeauftrag) || !string.IsNullOrWhiteSpace(SendeText));
        var versuch = ErzeugeFb2ZweiStationenFunkversuch(ziel, modus);
        var versuchBewertung = BewerteFb2ZweiStationenPraxisstart(versuch, praxisstart);
        // Passing true counts the field-test protocol as active even when no field-test events
        // exist yet.
        var hardwarepfad = BewerteFt991aEchtenHardwarepfad(praxisprotokollWirdAktiviert: true);
        // Auto-QSO depends on the two-station result, and the automation flow depends on Auto-QSO,
        // so these calls must keep this order.
        var autoQso = BewerteFb2DirektAutoQso(versuchBewertung, ziel, modus);
        var automatikablauf = BewerteEinfachZweiStationenAutomatikablauf(versuch, modus, autoQso);
        UebernehmeEinfachZweiStationenAutomatikablauf(automatikablauf, "Hardwarecheckliste");
        UebernehmeFb2Praxisblock(praxisstart, hardwarepfad, autoQso, automatikablauf, "Hardwarecheckliste");
        AktualisiereFb2HardwareTxRxAbnahme(hardwarepfad, "Hardwarecheckliste");
        // Only the exact role text "Station A" is labelled as sending first; any other role text
        // is shown as listening first.
        var station = EinfachStationsrolle + ": " + (EinfachStationsrolle == "Station A" ? "sendet zuerst" : "hört zuerst");
        var profil = modus?.Definition.AnzeigeName ?? "kein erlaubter FB2-Modus";
        var feldnachweis = "Feldnachweis wird nach passendem FB2-OK vorgeschlagen; gespeichert wird erst nach echtem Funkversuch und Bestätigung. Danach zählt er für die direkte Nachbarverbindung bidirektional.";

        // Stages outside the three named ones, including any added later, are shown as "gesperrt".
        EinfachFb2HardwareChecklisteStatus = $"Praxisstart: {praxisstart.PraxisstartStufe switch { Fb2DirektPraxisstartStufe.AutomatikBereit => "automatisches Senden bereit", Fb2DirektPraxisstartStufe.TrockenPruefbar => "Trockenlauf bereit", Fb2DirektPraxisstartStufe.EmpfangBereit => "Empfang bereit", _ => "gesperrt" }}; {hardwarepfad.Status}; Geräteprüfung {praxisstart.BereitePunkte}/{praxisstart.GesamtPunkte} Punkte bereit.";
        EinfachFb2HardwareChecklisteDetail = $"{praxisstart.Sicherheitslinie} {hardwarepfad.Detail} {praxisstart.NormalerBedienhinweis} Nächste Aktion: {hardwarepfad.NaechsteAktion}";
        var geraetezustand = $"Hardware: CAT {(CatVerbunden ? "verbunden" : "offen")}, echte CAT-PTT {(SendemotorEchtePttFreigegeben ? "frei" : "gesperrt")}, PTT {(PttAktiv ? "aktiv" : "aus")}, Audio RX/TX {(AudioEingangAktiv ? "RX aktiv" : "RX offen")}/{(AusgewaehlterAudioAusgang == null ? "TX offen" : "TX gewählt")}, Not-Aus sichtbar prüfen.";
        // The short ready text is used only at stage AutomatikBereit; otherwise the lock and
        // warning counts from the Praxisstart evaluation are shown.
        EinfachFb2FunkversuchChecklisteStatus = praxisstart.PraxisstartStufe == Fb2DirektPraxisstartStufe.AutomatikBereit
            ? "Funkversuch-Checkliste: startklar für einen beaufsichtigten FB2-Automatiklauf; " + autoQso.Status
            : $"Funkversuch-Checkliste: {praxisstart.Kurzstatus}; {praxisstart.Sperren} Sperre(n), {praxisstart.Warnungen} Hinweis(e).";
        EinfachFb2FunkversuchChecklisteDetail = $"{geraetezustand} {versuchBewertung.Detail} {autoQso.Detail} Danach nur die Nachricht in die Warteschlange legen; FunkBrücke übernimmt Kanalwache, TX und RX.";

        // Replaces the status, detail and next action set by
        // UebernehmeEinfachZweiStationenAutomatikablauf with the hardware checklist view.
        EinfachFeldtestChecklisteStatus = EinfachFb2HardwareChecklisteStatus;
        EinfachFeldtestChecklisteDetail = $"{praxisstart.Sicherheitslinie} {geraetezustand} Rolle: {station}; Profil/Modus: {profil}; Zwei-Stationen: {versuchBewertung.Status}; Auto-QSO: {autoQso.Status}; Feldnachweis: {feldnachweis}";
        EinfachFeldtestChecklisteNaechsteAktion = praxisstart.PraxisstartStufe == Fb2DirektPraxisstartStufe.AutomatikBereit
            ? "Testleitung, Frequenz, Leistung, Not-Aus und Abbruchwort laut bestätigen; danach Nachricht nur in die Warteschlange legen."
            : praxisstart.NaechsteAktion;
        EinfachFb2ZweiStationenLiveStatus = versuchBewertung.Status + " Auto-QSO: " + autoQso.Status;
        EinfachFb2ZweiStationenLiveDetail = $"{versuchBewertung.Detail} {hardwarepfad.Detail} {autoQso.Detail}";
        // The single-job instruction appears only when both the two-station check and Auto-QSO are
        // ready; otherwise both next actions are joined.
        EinfachFb2ZweiStationenLiveNaechsteAktion = versuchBewertung.IstBereit && autoQso.IstLauffaehig ? "Einen einzigen Nutzauftrag in die Warteschlange legen und RX/ACK beobachten." : versuchBewertung.NaechsteAktion + " " + autoQso.NaechsteAktion;

        var einstufung = $"{praxisstart.Sicherheitslinie} {praxisstart.NormalerBedienhinweis} · {praxisstart.Detail} · {hardwarepfad.Detail} · {versuchBewertung.Detail} · {autoQso.Detail} · Rolle: {station} · Profil/Modus: {profil} · Feldnachweis: {feldnachweis}";
        // The same combined classification text goes to both the diagnostics list and the FB2
        // field-test log.
        FuegeDiagnoseHinzu("FB2-Hardwarecheck", praxisstart.Status.ToString(), einstufung);
        FuegeFb2DirektFeldtestEintrag("Hardwarecheck", $"{praxisstart.BereitePunkte}/{praxisstart.GesamtPunkte}", einstufung);
    }

    /// <summary>
    /// Maps the view-model state onto a Fb2DirektBetriebsbereitschaftLage and lets the Core check
    /// decide the stage and the point counts. The argument order must match the record constructor
    /// exactly, because many of the values are plain bools.
    /// </summary>
    private Fb2DirektBetriebsbereitschaftBewertung BewerteFb2DirektPraxisstart(string ziel, (long? Herz, string Text, bool Erkannt) frequenz, bool hatSendetextOderAuftrag)
    {
        var zielGueltig = IstGueltigesEinfachZiel(ziel, out _);
        // istNutzbetrieb and sendeblockGrund both come from PruefeSendesicherheit, so a send block
        // reaches the evaluation together with its reason.
        var istNutzbetrieb = PruefeSendesicherheit(out var sendeblockGrund);
        var lage = new Fb2DirektBetriebsbereitschaftLage(
            EigenesRufzeichen,
            ziel,
            zielGueltig,
            frequenz.Erkannt,
            frequenz.Text,
            !string.IsNullOrWhiteSpace(BetriebsartAnzeige),
            BetriebsartAnzeige,
            SendeleistungWatt,
            MaximaleProfilLeistungWatt,
            AusgewaehlterAudioEingang is not null,
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            AusgewaehlterAudioAusgang is not null,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            !PttAktiv,
            CatVerbunden,
            CatBeschaeftigt,
            SendemotorEchtePttFreigegeben,
            istNutzbetrieb,
            sendeblockGrund,
            hatSendetextOderAuftrag);

        return Fb2DirektBetriebsbereitschaftPruefung.Bewerte(lage);
    }

    /// <summary>
    /// Builds the trial plan from the current display values; without a mode, the placeholder short
    /// name "offen" is passed.
    /// </summary>
    private Fb2ZweiStationenFunkversuch ErzeugeFb2ZweiStationenFunkversuch(string ziel, Fb2LaborModusZeile? modus)
    {
        return Fb2ZweiStationenFunkversuchPlan.Auftrag(
            EigenesRufzeichen,
            ziel,
            FrequenzAnzeige,
            BetriebsartAnzeige,
            SendeleistungWatt,
            modus?.Definition.Kurzname ?? "offen");
    }

    /// <summary>
    /// Evaluates the two-station start using only the local station's state. Version, frequency,
    /// profile, mode name and Praxisstart stage are each passed twice from the same values.
    /// </summary>
    private Fb2ZweiStationenPraxisstartBewertung BewerteFb2ZweiStationenPraxisstart(Fb2ZweiStationenFunkversuch versuch, Fb2DirektBetriebsbereitschaftBewertung stationAPraxisstart)
    {
        // Exactly one FB2 job must be queued for the single-job flag; zero or two jobs make it
        // false.
        var nutzauftraege = Sendewarteschlange.Count(IstFb2Sendeauftrag);
        var empfangsbereit = AudioEingangAktiv && Fb2DauerRxAktiv;
        var kanalUndHorchfenster = KanalFreiPruefungAktiv && Fb1HorchfensterAktiv;
        // Here the channel counts as checked merely when PTT is off, which is looser than the
        // channel check in BewerteFt991aEchtenHardwarepfad.
        var kanalGeprueft = !PttAktiv;
        var modusName = ErmittleFb2ZweiStationenLiveModusName();
        var lage = new Fb2ZweiStationenPraxisstartLage(
            SoftwareVersion,
            SoftwareVersion,
            FrequenzAnzeige,
            FrequenzAnzeige,
            ErmittleFb2Betriebsprofil().ToString(),
            ErmittleFb2Betriebsprofil().ToString(),
            modusName,
            modusName,
            nutzauftraege == 1,
            nutzauftraege,
            empfangsbereit && kanalGeprueft,
            kanalGeprueft,
            kanalGeprueft,
            stationAPraxisstart.PraxisstartStufe,
            stationAPraxisstart.PraxisstartStufe,
            empfangsbereit,
            kanalUndHorchfenster);

        return Fb2ZweiStationenFunkversuchPlan.BewertePraxisstart(versuch, lage);
    }

    /// <summary>
    /// Collects the conditions for a real transmit path over CAT, audio and channel watch and lets
    /// Ft991aPraxistestPlan judge them.
    /// </summary>
    private Ft991aEchterHardwarepfadBewertung BewerteFt991aEchtenHardwarepfad(bool praxisprotokollWirdAktiviert)
    {
        var frequenz = ErmittlePruefbareFrequenz();
        // Power must lie within 1 W and the profile maximum inclusive; for example, 5 W with a 10
        // W maximum passes, while 0 W fails.
        var leistungPlausibel = SendeleistungWatt >= 1 && SendeleistungWatt <= MaximaleProfilLeistungWatt;
        // A free channel also requires the FB1 lock time to have passed and the channel status
        // text to contain no blocking phrase.
        var kanalGeprueft = KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && !PttAktiv && _fb1KanalGesperrtBis <= DateTimeOffset.UtcNow && !EnthaeltSperrendenKanaltext(KanalFreiStatus);
        // The send engine counts as ready only when neither PTT, CAT, the engine nor the automatic
        // engine check is busy.
        var sendemotorBereit = !PttAktiv && !CatBeschaeftigt && !SendemotorLaeuft && !_sendemotorLaeuftIntern && !_automatischeSendemotorPruefungLaeuft;
        var lage = new Ft991aEchterHardwarepfadLage(
            CatVerbunden,
            frequenz.FrequenzHz.HasValue && frequenz.Freigegeben,
            frequenz.Text,
            IstFb2DatenBetriebsart(BetriebsartAnzeige),
            BetriebsartAnzeige,
            leistungPlausibel,
            SendeleistungWatt,
            !PttAktiv,
            true,
            AudioEingangAktiv,
            AusgewaehlterAudioEingang?.Name ?? string.Empty,
            AusgewaehlterAudioAusgang is not null,
            AusgewaehlterAudioAusgang?.Name ?? string.Empty,
            kanalGeprueft,
            Fb1HorchfensterAktiv,
            SendemotorEchtePttFreigegeben,
            sendemotorBereit,
            Fb2DirektFeldtestEreignisse.Count > 0 || praxisprotokollWirdAktiviert,
            ErmittleFb2Betriebsprofil(),
            AusgewaehlterFb2LaborModus?.Modus ?? ErmittleAusgewaehltenFb2LaborModus());
        return Ft991aPraxistestPlan.BewerteEchtenHardwarepfad(lage);
    }

    /// <summary>
    /// Runs a local Auto-QSO round trip with the current target and mode, then scores it. A missing
    /// mode, an invalid target or an exception each yield a not-runnable result instead of
    /// throwing.
    /// </summary>
    private Fb2DirektAutoQsoBewertung BewerteFb2DirektAutoQso(Fb2ZweiStationenPraxisstartBewertung praxisstart, string ziel, Fb2LaborModusZeile? modus)
    {
        if (modus is null)
        {
            return new Fb2DirektAutoQsoBewertung(false, "FB2-Direkt-Auto-QSO noch nicht lauffähig.", "Kein erlaubter FB2-Modus im aktuellen Profil.", "FB2-Profil und Moduswahl prüfen.", ["FB2-Modus fehlt."]);
        }
        if (!IstGueltigesEinfachZiel(ziel, out var zielGrund))
        {
            return new Fb2DirektAutoQsoBewertung(false, "FB2-Direkt-Auto-QSO noch nicht lauffähig.", "Ziel gesperrt: " + zielGrund, "Gültiges Zielrufzeichen eintragen.", ["Ziel: " + zielGrund]);
        }
        try
        {
            // Uses the next sequence number without changing _sequenz, clamped to 1..65535; for
            // example, 41 gives 42, and a successor above 65535 stays at 65535.
            var sequenz = (ushort)Math.Clamp(_sequenz + 1, 1, ushort.MaxValue);
            // A blank send text is replaced by a fixed probe text; otherwise the trimmed text goes
            // through KuerzeText with limit 120.
            var text = string.IsNullOrWhiteSpace(SendeText) ? "FB2-Auto-QSO-Prüfung" : KuerzeText(SendeText.Trim(), 120);
            var rundlauf = Fb2DirektAutomatikRundlauf.FuehreAus(EigenesRufzeichen, ziel, modus.Modus, sequenz, text);
            // The RX flag requires audio input, continuous FB2 RX and PTT off together.
            return Fb2DirektAutomatikRundlauf.BewerteAutoQso(new Fb2DirektAutoQsoLage(praxisstart, rundlauf, true, true, AudioEingangAktiv && Fb2DauerRxAktiv && !PttAktiv, !PttAktiv));
        }
        catch (Exception ex)
        {
            // The exception message appears both in the detail text and as the only listed issue.
            return new Fb2DirektAutoQsoBewertung(false, "FB2-Direkt-Auto-QSO noch nicht lauffähig.", "Lokaler Auto-QSO-Rundlauf konnte nicht bewertet werden: " + ex.Message, "Ziel, Rufzeichen und Modus prüfen.", [ex.Message]);
        }
    }

    /// <summary>
    /// Describes the automation flow for the current role and hands it to the trial plan's
    /// evaluator.
    /// </summary>
    private Fb2ZweiStationenAutomatikablauf BewerteEinfachZweiStationenAutomatikablauf(Fb2ZweiStationenFunkversuch versuch, Fb2LaborModusZeile? modus, Fb2DirektAutoQsoBewertung autoQso)
    {
        var nutzauftraege = Sendewarteschlange.Count(IstFb2Sendeauftrag);
        var modusName = modus?.Definition.AnzeigeName ?? ErmittleFb2ZweiStationenLiveModusName();
        // The field proof counts as checked if a proposal is already stored, or if field-test
        // events exist and the QSO completion status contains "OK" in any case.
        var feldnachweisGeprueft = _fb2DirektFeldnachweisVorschlag is not null || (Fb2DirektFeldtestEreignisse.Count > 0 && EinfachFb2QsoAbschlussStatus.Contains("OK", StringComparison.OrdinalIgnoreCase));
        var lage = new Fb2ZweiStationenAutomatiklage(
            versuch,
            EinfachStationsrolle,
            AudioEingangAktiv && Fb2DauerRxAktiv,
            KanalFreiPruefungAktiv && Fb1HorchfensterAktiv,
            nutzauftraege == 1,
            autoQso.IstLauffaehig || Sendewarteschlange.Any(IstFb2AntwortSendeauftrag),
            !string.IsNullOrWhiteSpace(modusName) && !modusName.Equals("offen", StringComparison.OrdinalIgnoreCase),
            modusName,
            AudioEingangAktiv && Fb2DauerRxAktiv && !PttAktiv,
            !PttAktiv,
            feldnachweisGeprueft);

        return Fb2ZweiStationenFunkversuchPlan.BewerteAutomatikablauf(lage);
    }

    /// <summary>
    /// Copies an automation result into the two-station and field-test fields, tagging the status
    /// with its source.
    /// </summary>
    private void UebernehmeEinfachZweiStationenAutomatikablauf(Fb2ZweiStationenAutomatikablauf ablauf, string quelle)
    {
        EinfachZweiStationenStatus = ablauf.Status + " Quelle: " + quelle + ".";
        EinfachZweiStationenDetail = ablauf.Detail;
        EinfachZweiStationenNaechsteAktion = ablauf.NaechsteAktion;
        EinfachFeldtestChecklisteStatus = ablauf.Status;
        // Flattens the checklist points, for example "1 RX: bereit · 2 TX: offen".
        EinfachFeldtestChecklisteDetail = string.Join(" · ", ablauf.Punkte.Select(punkt => punkt.Nummer + " " + punkt.Bereich + ": " + punkt.Status));
        EinfachFeldtestChecklisteNaechsteAktion = ablauf.NaechsteAktion;
    }

    /// <summary>
    /// Summarises the four evaluations into one Praxisblock line for the given source.
    /// </summary>
    private void UebernehmeFb2Praxisblock(
        Fb2DirektBetriebsbereitschaftBewertung praxisstart,
        Ft991aEchterHardwarepfadBewertung hardwarepfad,
        Fb2DirektAutoQsoBewertung autoQso,
        Fb2ZweiStationenAutomatikablauf automatikablauf,
        string quelle)
    {
        // The block is ready only when all four parts are ready; any single failure leaves it
        // waiting.
        var bereit = praxisstart.PraxisstartStufe == Fb2DirektPraxisstartStufe.AutomatikBereit
            && hardwarepfad.IstBereit
            && autoQso.IstLauffaehig
            && automatikablauf.IstBereit;
        EinfachFb2PraxisblockStatus = bereit
            ? "FB2-Praxisblock bereit: " + quelle + "."
            : "FB2-Praxisblock wartet: " + quelle + ".";
        EinfachFb2PraxisblockDetail = $"Praxisstart {praxisstart.Status}; Hardware {hardwarepfad.Status}; Auto-QSO {autoQso.Status}; Ablauf {automatikablauf.Status}.";
        EinfachFb2PraxisblockNaechsteAktion = bereit
            ? "Nutzer reiht nur die Nachricht ein; FunkBrücke übernimmt Kanalwache, TX, RX und Rückmeldung."
            : praxisstart.NaechsteAktion + " " + hardwarepfad.NaechsteAktion + " " + autoQso.NaechsteAktion + " " + automatikablauf.NaechsteAktion;
    }

    /// <summary>
    /// Evaluates the hardware TX/RX acceptance from explicit frames, or from the last recorded ones
    /// when none are given. It then refreshes the field-proof proposal from the result.
    /// </summary>
    private void AktualisiereFb2HardwareTxRxAbnahme(Ft991aEchterHardwarepfadBewertung hardwarepfad, string quelle, Fb2Rahmen? gesendeterPaketrahmen = null, Fb2Rahmen? empfangenerPaketrahmen = null, Fb2Rahmen? rueckmeldeRahmen = null)
    {
        var lage = ErzeugeFb2HardwareTxRxAbnahmelage(hardwarepfad, gesendeterPaketrahmen, empfangenerPaketrahmen, rueckmeldeRahmen);
        var abnahme = Fb2HardwareTxRxAbnahme.Bewerte(lage);
        EinfachFb2HardwareTxRxAbnahmeStatus = abnahme.Status + " Quelle: " + quelle + ".";
        EinfachFb2HardwareTxRxAbnahmeDetail = abnahme.Detail;
        EinfachFb2HardwareTxRxAbnahmeNaechsteAktion = abnahme.NaechsteAktion;
        AktualisiereFb2FeldnachweisAusAbnahme(lage, abnahme, quelle);
    }

    /// <summary>
    /// Chooses the frames and timestamps the acceptance record needs, falling back step by step to
    /// stored MVP and trial state.
    /// </summary>
    private Fb2HardwareTxRxAbnahmeLage ErzeugeFb2HardwareTxRxAbnahmelage(Ft991aEchterHardwarepfadBewertung hardwarepfad, Fb2Rahmen? gesendeterPaketrahmen, Fb2Rahmen? empfangenerPaketrahmen, Fb2Rahmen? rueckmeldeRahmen)
    {
        // Sent frame order: explicit argument, then last MVP test TX, then the last value in
        // _fb2DirektOffeneRahmen, else null.
        var gesendet = gesendeterPaketrahmen ?? _fb2MvpLetzterTestTxRahmen ?? _fb2DirektOffeneRahmen.Values.LastOrDefault();
        // A received frame is used only if it matches the sent frame; with no sent frame, there is
        // none.
        var empfangen = empfangenerPaketrahmen ?? FindePassendenFb2GegenstationsRx(gesendet);
        var rueckmelde = rueckmeldeRahmen ?? _fb2MvpLetzterRueckmeldungRxRahmen;
        // DateTimeOffset.MinValue in _letzteTatsaechlicheSendung means no send yet and becomes
        // null, which leaves the TX-seen flag false.
        var zuTxMs = _fb2MvpLetzterTestTxGesendetZeitpunkt ?? (_letzteTatsaechlicheSendung == DateTimeOffset.MinValue ? (DateTimeOffset?)null : _letzteTatsaechlicheSendung);
        // The RX time of the feedback frame is preferred over that of the counter-station frame.
        var rxMs = _fb2MvpLetzterRueckmeldungRxZeitpunkt ?? _fb2MvpLetzterGegenstationsRxZeitpunkt;
        return new Fb2HardwareTxRxAbnahmeLage(
            hardwarepfad,
            gesendet,
            empfangen,
            rueckmelde,
            zuTxMs.HasValue,
            !PttAktiv,
            AudioEingangAktiv && Fb2DauerRxAktiv && KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && !PttAktiv,
            zuTxMs,
            rxMs);
    }

    /// <summary>
    /// Returns the last counter-station frame only if it echoes the sent frame's header.
    /// </summary>
    private Fb2Rahmen? FindePassendenFb2GegenstationsRx(Fb2Rahmen? gesendet)
    {
        if (gesendet is null || _fb2MvpLetzterGegenstationsRxRahmen is null) return null;
        var rx = _fb2MvpLetzterGegenstationsRxRahmen;
        // A match needs a control frame with equal sequence, mode and both checksums, and the same
        // sender and receiver ignoring case. Sender and receiver are compared directly, not
        // swapped.
        return rx.Kopf.Art == Fb2RahmenArt.Steuerung
            && rx.Kopf.Sequenznummer == gesendet.Kopf.Sequenznummer
            && rx.Kopf.Modus == gesendet.Kopf.Modus
            && rx.Kopf.Absender.Equals(gesendet.Kopf.Absender, StringComparison.OrdinalIgnoreCase)
            && rx.Kopf.Empfaenger.Equals(gesendet.Kopf.Empfaenger, StringComparison.OrdinalIgnoreCase)
            && rx.Kopf.KopfPruefsumme == gesendet.Kopf.KopfPruefsumme
            && rx.Kopf.NutzdatenPruefsumme == gesendet.Kopf.NutzdatenPruefsumme
            ? rx
            : null;
    }

    /// <summary>
    /// Derives a field-proof proposal from the acceptance result and shows its status; the
    /// timestamp is the current UTC time.
    /// </summary>
    private void AktualisiereFb2FeldnachweisAusAbnahme(Fb2HardwareTxRxAbnahmeLage lage, Fb2HardwareTxRxAbnahmeErgebnis abnahme, string quelle)
    {
        var vorschlag = Fb2FeldnachweisAusAbnahme.Erzeuge(
            lage,
            abnahme,
            FrequenzAnzeige,
            BetriebsartAnzeige,
            DateTimeOffset.UtcNow,
            false,
            "Automatisch aus " + quelle + " vorbereitet; bewusste Speicherung bestätigt den echten Funkversuch.");
        EinfachFb2FeldnachweisAbnahmeStatus = vorschlag.Status;
        EinfachFb2FeldnachweisAbnahmeDetail = vorschlag.Detail;
        EinfachFb2FeldnachweisAbnahmeNaechsteAktion = vorschlag.NaechsteAktion;
        // The proposal is stored only when the acceptance passed and holds a proof; otherwise the
        // previous proposal and field-proof texts stay unchanged.
        if (abnahme.IstBestanden && vorschlag.Feldnachweis.Nachweis is { } nachweis)
        {
            _fb2DirektFeldnachweisVorschlag = nachweis;
            EinfachFb2FeldnachweisStatus = $"FB2-Feldnachweis aus Abnahme vorgeschlagen: Sequenz {nachweis.Sequenznummer}.";
            EinfachFb2FeldnachweisDetail = $"{nachweis.EigeneStation} an {nachweis.Gegenstation}, {nachweis.Frequenz}, {nachweis.Modus}. Speicherung bestätigt den echten beaufsichtigten Funkversuch.";
            EinfachFb2FeldnachweisNaechsteAktion = "Feldnachweis speichern, wenn der Rundlauf wirklich über Funk stattfand.";
            EinfachFb2FeldnachweisDatei = _fb2FeldnachweisSpeicher.DateiPfad;
        }
    }

    /// <summary>
    /// Matches exact FB2-ACK and FB2-NACK types, and any type containing "OK" or "Wiederholen"
    /// ignoring case, for example "FB2-OK".
    /// </summary>
    private static bool IstFb2AntwortSendeauftrag(SendeAuftrag auftrag) =>
        auftrag.Typ.Equals("FB2-ACK", StringComparison.OrdinalIgnoreCase) ||
        auftrag.Typ.Equals("FB2-NACK", StringComparison.OrdinalIgnoreCase) ||
        auftrag.Typ.Contains("OK", StringComparison.OrdinalIgnoreCase) ||
        auftrag.Typ.Contains("Wiederholen", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Detects a data operating mode by substring; for example, "DATA-USB" gives true and "USB"
    /// gives false.
    /// </summary>
    private static bool IstFb2DatenBetriebsart(string betriebsart)
    {
        // A null mode is treated as empty and therefore yields false.
        var text = betriebsart ?? string.Empty;
        return text.Contains("DATA", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("DIG", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("PKT", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Command that prepares the guided two-station trial and lists its required proofs.
    /// </summary>
    [RelayCommand]
    private void StarteFb2DirektFunkversuchFuehrung()
    {
        // Runs the full checklist first, so its texts, diagnostics and log entry exist before the
        // evaluations below run again on the same state.
        BereiteFb2DirektHardwareChecklisteVor();
        var ziel = ErmittleBedienzielRufzeichen();
        // The first queued FB2 job is shown as the bound sequence; an empty queue is reported as
        // unbound.
        var moeglicherFeldnachweis = Sendewarteschlange.FirstOrDefault(IstFb2Sendeauftrag);
        var modus = ErmittleEinfachFb2Sendemodus();
        var versuch = Fb2ZweiStationenFunkversuchPlan.Auftrag(
            EigenesRufzeichen,
            ziel,
            FrequenzAnzeige,
            BetriebsartAnzeige,
            SendeleistungWatt,
            modus?.Definition.Kurzname ?? "offen");
        var frequenz = ErmittlePruefbareFrequenz();
        var praxisstart = BewerteFb2DirektPraxisstart(ziel, frequenz, Sendewarteschlange.Any(IstFb2Sendeauftrag) || !string.IsNullOrWhiteSpace(SendeText));
        var versuchBewertung = BewerteFb2ZweiStationenPraxisstart(versuch, praxisstart);
        var hardwarepfad = BewerteFt991aEchtenHardwarepfad(praxisprotokollWirdAktiviert: true);
        var autoQso = BewerteFb2DirektAutoQso(versuchBewertung, ziel, modus);
        var automatikablauf = BewerteEinfachZweiStationenAutomatikablauf(versuch, modus, autoQso);
        UebernehmeEinfachZweiStationenAutomatikablauf(automatikablauf, "Funkversuch-Führung");
        UebernehmeFb2Praxisblock(praxisstart, hardwarepfad, autoQso, automatikablauf, "Funkversuch-Führung");
        AktualisiereFb2HardwareTxRxAbnahme(hardwarepfad, "Funkversuch-Führung");

        EinfachFb2FunkversuchFuehrungStatus = $"Funkversuch: Ablauf für {EigenesRufzeichen} → {ziel} vorbereitet.";
        EinfachFb2FunkversuchFuehrungDetail = $"{versuch.Ablauf} {(moeglicherFeldnachweis is null ? "Noch kein Warteschlangenauftrag gebunden." : $"Gebundene Sequenz: {moeglicherFeldnachweis.Sequenznummer}.")} {versuch.Sicherheitsregel} Praxisstart: {versuchBewertung.Status} Auto-QSO: {autoQso.Status}";
        EinfachFb2FunkversuchChecklisteStatus = "Funkversuch-Checkliste: Ablauf vorbereitet; " + versuchBewertung.Status;
        EinfachFb2FunkversuchChecklisteDetail = $"{versuch.Sicherheitsregel} {versuchBewertung.Detail} {autoQso.Detail}";
        // Clearing first keeps the list limited to the proofs of the current plan.
        EinfachFb2FunkversuchNachweise.Clear();
        foreach (var nachweis in Fb2ZweiStationenFunkversuchPlan.ErzeugeNachweise(versuch))
        {
            EinfachFb2FunkversuchNachweise.Add(new Fb2ZweiStationenNachweisZeile(nachweis.Nummer, nachweis.Name, nachweis.Status, nachweis.Pflichtnachweis, nachweis.NaechsteAktion, nachweis.Abbruchregel));
        }
        // Overwrites the two-station status and detail that
        // UebernehmeEinfachZweiStationenAutomatikablauf set a few lines earlier.
        EinfachZweiStationenStatus = EinfachFb2FunkversuchFuehrungStatus;
        EinfachZweiStationenDetail = EinfachFb2FunkversuchFuehrungDetail;
        FuegeDiagnoseHinzu("FB2-Funkversuch", "Führung", EinfachFb2FunkversuchFuehrungDetail);
        FuegeFb2DirektFeldtestEintrag("Funkversuch", "Geführt", EinfachFb2FunkversuchFuehrungDetail);
    }
}
