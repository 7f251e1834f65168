/*
 * Schedules the work that follows window start and bundles repeated UI updates, using Avalonia
 * dispatcher posts at background priority. Each Plane… method sets a guard flag, posts one delayed
 * job and lowers the flag when the job ends, so a burst of triggers within the delay causes a
 * single run. Start loading runs a fixed chain of steps through FuehreStartschrittAsync; after
 * each step the dispatcher is given time to render. Only after the chain succeeds are the timers
 * started and the device scan planned. The automatic send check weighs the queue and station state
 * twice: first for scheduling blocks, then, after RX and channel watch are prepared, for hardware
 * readiness.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;
using System.Threading.Tasks;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    public void PlaneStartdatenNachFensterstart()
    {
        // The flag is not lowered in this method, so after the first call later calls return here
        // without posting anything.
        if (_startNachladungGeplant) return;
        _startNachladungGeplant = true;
        Dispatcher.UIThread.Post(async () =>
        {
            // The 1.2 s pause gives the window time to appear before any loading starts; the whole
            // job runs at Background priority, behind input and rendering.
            await Task.Delay(1200);
            await LadeStartdatenNachFensterstartAsync();
        }, DispatcherPriority.Background);
    }

    private void PlaneGeraeteStartscanNachGrundstart()
    {
        // Guard against overlapping scans; finally lowers it again, so a later call can plan a new
        // scan once this one is over.
        if (_geraeteStartscanGeplant) return;
        _geraeteStartscanGeplant = true;
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                await Task.Delay(1800);
                // FuehreStartschrittAsync passes exceptions through, so a failing CAT scan skips
                // the audio scan and lands in the catch below, which writes the failure into both
                // statuses.
                await FuehreStartschrittAsync("verzögerter CAT-Portscan", AktualisiereCatPorts);
                await Task.Delay(EinfachStatusAktualisierungVerzoegerungMs);
                await FuehreStartschrittAsync("verzögerter Audiogerätescan", AktualisiereAudioGeraete);
                FuegeDiagnoseHinzu("Programmstart", "OK", "CAT- und Audiogeräte wurden nach dem Grundstart verzögert geprüft.");
            }
            catch (Exception ex)
            {
                CatStatus = "Gerätescan nach Programmstart unvollständig: " + ex.Message;
                AudioStatus = "Gerätescan nach Programmstart unvollständig: " + ex.Message;
                FuegeDiagnoseHinzu("Programmstart", "Hinweis", "Verzögerter Gerätescan fehlgeschlagen: " + ex.Message);
            }
            finally
            {
                _geraeteStartscanGeplant = false;
            }
        }, DispatcherPriority.Background);
    }

    private void VerbindeLiveListenBegrenzung()
    {
        // Nachrichten is the only watched list whose additions also feed the main chat; all other
        // subscriptions only request trimming.
        Nachrichten.CollectionChanged += (_, ereignis) =>
        {
            AktualisiereHauptChatAusNachrichtenAenderung(ereignis);
            PlaneLiveListenBegrenzung();
        };
        Sendewarteschlange.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        Logbuch.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        Teilnehmer.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        Diagnose.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        CatMonitor.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        AudioMonitor.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        PaketMonitor.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        KanalwaechterEreignisse.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        DateiTransfers.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
        EmpfangeneFormulare.CollectionChanged += (_, _) => PlaneLiveListenBegrenzung();
    }

    private void PlaneLiveListenBegrenzung()
    {
        // Any number of collection changes before the posted job runs lead to exactly one trimming
        // pass.
        if (_liveListenBegrenzungGeplant) return;
        _liveListenBegrenzungGeplant = true;
        Dispatcher.UIThread.Post(() =>
        {
            BegrenzeLiveListen();
            // The flag is lowered only after trimming, so the removals done by the trimming raise
            // CollectionChanged while it is still set and do not post another pass.
            _liveListenBegrenzungGeplant = false;
        }, DispatcherPriority.Background);
    }

    private void BegrenzeLiveListen()
    {
        // Raised only while the lists are trimmed; finally lowers it even if a removal throws.
        _liveListenWerdenBegrenzt = true;
        try
        {
            BegrenzeAnzeigeListe(Nachrichten, MaxNachrichtenAnzeige);
            // HauptChatVerlauf gets new lines appended at its end, so it is trimmed from the front
            // and the oldest lines go; the other lists keep their first entries and lose the tail.
            BegrenzeAnzeigeListeVonVorn(HauptChatVerlauf, MaxHauptRxTxAnzeige);
            BegrenzeAnzeigeListe(Sendewarteschlange, MaxSendewarteschlangeAnzeige);
            BegrenzeAnzeigeListe(Logbuch, MaxLogbuchAnzeige);
            BegrenzeAnzeigeListe(Teilnehmer, MaxTeilnehmerAnzeige);
            BegrenzeAnzeigeListe(Diagnose, MaxDiagnoseAnzeige);
            BegrenzeAnzeigeListe(CatMonitor, MaxMonitorAnzeige);
            BegrenzeAnzeigeListe(AudioMonitor, MaxMonitorAnzeige);
            BegrenzeAnzeigeListe(PaketMonitor, MaxMonitorAnzeige);
            BegrenzeAnzeigeListe(HauptRxMonitor, MaxHauptRxTxAnzeige);
            BegrenzeAnzeigeListe(HauptTxMonitor, MaxHauptRxTxAnzeige);
            BegrenzeAnzeigeListe(KanalwaechterEreignisse, MaxKanalwaechterAnzeige);
            BegrenzeAnzeigeListe(DateiTransfers, MaxDateiTransfersAnzeige);
            // EmpfangeneFormulare is capped at a fixed 30 entries rather than a named limit.
            BegrenzeAnzeigeListe(EmpfangeneFormulare, 30);
        }
        finally
        {
            _liveListenWerdenBegrenzt = false;
        }
    }

    private static void BegrenzeAnzeigeListe<T>(ObservableCollection<T> liste, int maximaleEintraege)
    {
        // Removes from the end one at a time; with a limit of 3 and 5 entries, index 4 and then
        // index 3 are removed, and one CollectionChanged is raised per removal. A list already at
        // or under the limit is left untouched.
        while (liste.Count > maximaleEintraege)
            liste.RemoveAt(liste.Count - 1);
    }

    private static void BegrenzeAnzeigeListeVonVorn<T>(ObservableCollection<T> liste, int maximaleEintraege)
    {
        // Each RemoveAt(0) shifts all remaining entries, so large overshoots cost one shift per
        // removed item.
        while (liste.Count > maximaleEintraege)
            liste.RemoveAt(0);
    }

    private void AktualisiereHauptChatAusNachrichtenAenderung(NotifyCollectionChangedEventArgs ereignis)
    {
        // Removals, such as those from trimming, carry no NewItems and end here; a replace or add
        // passes its new items on.
        if (ereignis.NewItems is null) return;
        // OfType skips any item that is not a NachrichtenZeile instead of failing on a cast.
        foreach (var nachricht in ereignis.NewItems.OfType<NachrichtenZeile>())
        {
            FuegeHauptChatNachrichtHinzu(nachricht);
        }
    }

    private void FuegeHauptChatNachrichtHinzu(NachrichtenZeile nachricht)
    {
        if (!IstNachrichtImHauptChatSichtbar(nachricht)) return;
        HauptChatVerlauf.Add(nachricht);
        // Trims right away after every addition, so the chat history never exceeds its cap even
        // before the background trimming pass runs.
        BegrenzeAnzeigeListeVonVorn(HauptChatVerlauf, MaxHauptRxTxAnzeige);
    }

    private bool IstNachrichtImHauptChatSichtbar(NachrichtenZeile nachricht)
    {
        // A line counts as visible if it was sent (TX) by the own call sign, or, in either
        // direction, if it is addressed to the own call sign or to the broadcast call sign; all
        // comparisons ignore case. Example: RX from another station to the broadcast call is
        // shown, TX from the own call to anyone is shown, RX between two other stations is not.
        if (nachricht.Richtung.Equals("TX", StringComparison.OrdinalIgnoreCase)
            && nachricht.Von.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            return true;

        return nachricht.An.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
               || nachricht.An.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase);
    }

    private void PlaneSendeNebenplanung()
    {
        // Bundles repeated requests: while a run is pending, further calls are ignored and the
        // single delayed run recomputes the FB2 plan and then the dry run.
        if (_sendeNebenplanungGeplant) return;
        _sendeNebenplanungGeplant = true;
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                await Task.Delay(SendeNebenplanungVerzoegerungMs);
                AktualisiereFb2Planung(false);
                AktualisiereSendeTrockenlauf();
            }
            catch (Exception ex)
            {
                FuegeDiagnoseHinzu("Nebenplanung", "Hinweis", "Sendeplanung konnte nicht automatisch aktualisiert werden: " + ex.Message);
            }
            finally
            {
                _sendeNebenplanungGeplant = false;
            }
        }, DispatcherPriority.Background);
    }

    private void PlaneEinfachStatusAktualisierung(string meldung)
    {
        // Only the message of the first request in a burst is shown; later messages while the
        // update is pending are dropped.
        if (_einfachStatusAktualisierungGeplant) return;

        _einfachStatusAktualisierungGeplant = true;
        // The pending state is visible at once, before the delayed recomputation runs.
        EinfachFb2ReaktionsStatus = "Oberfläche: Statusaktualisierung geplant.";
        EinfachFb2ReaktionsDetail = meldung;
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                await Task.Delay(EinfachStatusAktualisierungVerzoegerungMs);
                // Recomputes the simple-mode views in this fixed order and finishes with the FB2
                // runnability; any exception stops the chain and is reported in the catch below.
                AktualisiereEinfachSendefreigabe();
                AktualisiereEinfachQsoLage();
                AktualisiereEinfachModusPlanVorschau();
                AktualisiereEinfachHauptfluss();
                AktualisiereFb2Lauffaehigkeit();
                EinfachFb2ReaktionsStatus = "Oberfläche: Status aktuell.";
                EinfachFb2ReaktionsDetail = "Warteschlangenänderungen wurden gebündelt verarbeitet.";
            }
            catch (Exception ex)
            {
                EinfachFb2ReaktionsStatus = "Oberfläche: Statusaktualisierung fehlgeschlagen.";
                EinfachFb2ReaktionsDetail = ex.Message;
                FuegeDiagnoseHinzu("Einfachbetrieb", "Hinweis", "Statusaktualisierung konnte nicht automatisch gebündelt werden: " + ex.Message);
            }
            finally
            {
                _einfachStatusAktualisierungGeplant = false;
            }
        }, DispatcherPriority.Background);
    }

    private void PlaneAutomatischenSendemotor(string grund)
    {
        // The sequence status is refreshed on every call, even when a check is already pending and
        // the rest is skipped.
        AktualisiereFb2DirektAutomatikAblauf(grund);
        if (_automatischerSendemotorGeplant) return;

        _automatischerSendemotorGeplant = true;
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                await Task.Delay(150);
                // Passes erzwinge = true, so the throttle time does not block this check and a
                // blocked result is always shown.
                await PruefeAutomatischenSendemotorAsync(grund, true);
            }
            catch (Exception ex)
            {
                FuegeDiagnoseHinzu("Sendeautomatik", "Hinweis", "Automatische Sendeprüfung fehlgeschlagen: " + ex.Message);
            }
            finally
            {
                _automatischerSendemotorGeplant = false;
            }
        }, DispatcherPriority.Background);
    }

    private async Task PruefeAutomatischenSendemotorAsync(string grund, bool erzwinge = false)
    {
        // Timeouts are processed before the queue is searched, so the sequence status and the
        // candidate job reflect them.
        PruefeFb2DirektTimeouts();
        AktualisiereFb2DirektAutomatikAblauf(grund);
        var jetzt = DateTimeOffset.UtcNow;

        var kandidat = FindeNaechstenSendeauftragIndex();
        // First stage: only scheduling state decides here (due job, running check, start loading,
        // send engine, trial run, PTT, CAT busy, throttle). The hardware fields are filled with
        // passing values so they cannot block yet.
        var sendebewertung = Fb2DirektSendeautomatikPruefung.Bewerte(new Fb2DirektSendeautomatikLage(
            HatFaelligenAuftrag: kandidat.HasValue,
            PruefungLaeuft: _automatischeSendemotorPruefungLaeuft,
            StartNachladungLaeuft: _startNachladungLaeuft,
            SendemotorLaeuft: _sendemotorLaeuftIntern || SendemotorLaeuft,
            BetriebsProbelaufLaeuft: _betriebsProbelaufLaeuftIntern,
            PttAktiv: PttAktiv,
            CatBeschaeftigt: CatBeschaeftigt,
            Gedrosselt: !erzwinge && jetzt < _naechsterAutomatischerSendeversuch,
            AudioAusgangVorhanden: true,
            AudioEingangAktiv: true,
            KanalFreiPruefungAktiv: true,
            Fb1HorchfensterAktiv: true,
            Fb1HorchfensterRestSekunden: 0,
            SendesicherheitOk: true,
            Sendesicherheitswarnung: ""));
        if (!sendebewertung.DarfStarten)
        {
            // Forwards erzwinge as statusImmerAnzeigen, so an unforced, quietly blocked check
            // leaves the status texts unchanged.
            UebernehmeSendeautomatikBewertung(sendebewertung, jetzt, erzwinge);
            return;
        }

        // Preparing RX and channel watch may switch on the channel check, the FB1 listen window
        // and audio input, before they are judged in the second stage.
        StelleAutomatikEmpfangUndKanalBereit();
        if (AusgewaehlterAudioAusgang is null)
            AktualisiereAudioGeraete();
        // Wait time is needed only while the FB1 channel is locked by another station; the
        // remaining time is rounded up to whole seconds with a minimum of 1. Example: locked 2.3 s
        // ahead gives 3; locked by the own call sign gives 0.
        var vorTxWartezeit = _fb1KanalGesperrtBis > jetzt
                              && !_letztesFb1SignalAbsender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
            ? Math.Max(1, (int)Math.Ceiling((_fb1KanalGesperrtBis - jetzt).TotalSeconds))
            : 0;
        var hardwareFrei = PruefeSendesicherheit(out var hardwareDetail);
        // Second stage: the scheduling fields are set to passing values, since the first stage
        // already cleared them, and now audio devices, channel watch, listen window, the wait time
        // and the send-safety result decide.
        var bereitschaft = Fb2DirektSendeautomatikPruefung.Bewerte(new Fb2DirektSendeautomatikLage(
            HatFaelligenAuftrag: true,
            PruefungLaeuft: false,
            StartNachladungLaeuft: false,
            SendemotorLaeuft: false,
            BetriebsProbelaufLaeuft: false,
            PttAktiv: PttAktiv,
            CatBeschaeftigt: CatBeschaeftigt,
            Gedrosselt: false,
            AudioAusgangVorhanden: !(AusgewaehlterAudioAusgang is null),
            AudioEingangAktiv: AudioEingangAktiv,
            KanalFreiPruefungAktiv: KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv: Fb1HorchfensterAktiv,
            Fb1HorchfensterRestSekunden: vorTxWartezeit,
            SendesicherheitOk: hardwareFrei,
            Sendesicherheitswarnung: hardwareDetail));
        if (!bereitschaft.DarfStarten)
        {
            // Hardware blocks always show their status, regardless of the block kind.
            UebernehmeSendeautomatikBewertung(bereitschaft, jetzt, statusImmerAnzeigen: true);
            return;
        }

        // The candidate is looked up again after the preparation steps; if none is found the check
        // ends without a status change.
        kandidat = FindeNaechstenSendeauftragIndex();
        if (!kandidat.HasValue) return;
        var auftrag = Sendewarteschlange[kandidat.Value];
        if (IstFb2Sendeauftrag(auftrag))
        {
            var praxisBetriebsbereitschaft = BewerteFb2DirektPraxisstart(auftrag.Ziel, ErmittlePruefbareFrequenz(), hatSendetextOderAuftrag: true);
            // FB2 jobs also need the practice-start stage AutomatikBereit; otherwise the reason is
            // shown and logged and the method returns without setting the throttle time.
            if (praxisBetriebsbereitschaft.PraxisstartStufe != Fb2DirektPraxisstartStufe.AutomatikBereit)
            {
                SendemotorStatus = $"Sendeautomatik wartet: {praxisBetriebsbereitschaft.Kurzstatus}.";
                SendeplanStatus = $"Zurückgestellt: {auftrag.Typ} an {auftrag.Ziel} · {praxisBetriebsbereitschaft.Kurzstatus}.";
                EinfachFb2QsoEinfachNaechsteAktion = praxisBetriebsbereitschaft.NaechsteAktion;
                EinfachFb2SendemotorPraxisStatus = "FB2-Sendeautomatik: Praxisstart nicht HF-bereit.";
                EinfachFb2SendemotorPraxisDetail = $"{praxisBetriebsbereitschaft.Sicherheitslinie} {praxisBetriebsbereitschaft.NormalerBedienhinweis} Nächste Aktion: {praxisBetriebsbereitschaft.NaechsteAktion}";
                FuegeDiagnoseHinzu("Sendeautomatik", "Wartet", EinfachFb2SendemotorPraxisDetail);
                FuegeFb2DirektFeldtestEintrag("Automatik", "wartet", EinfachFb2SendemotorPraxisDetail);
                return;
            }
        }

        // Raising this flag makes any check started meanwhile see PruefungLaeuft in its first
        // stage and stop there.
        _automatischeSendemotorPruefungLaeuft = true;
        // Throttles the next unforced attempt by 3 s, measured from the start of this check rather
        // than from the end of sending.
        _naechsterAutomatischerSendeversuch = jetzt.AddSeconds(3);
        try
        {
            SendemotorStatus = $"Sendeautomatik startet: {auftrag.Typ} an {auftrag.Ziel} · {auftrag.ModusAnzeige}.";
            EinfachFb2QsoEinfachNaechsteAktion = $"{grund}: Warteschlange wird automatisch über den Sendemotor abgearbeitet.";
            AktualisiereFb2DirektAutomatikAblauf("Sendemotor startet");
            FuegeDiagnoseHinzu("Sendeautomatik", "Start", SendemotorStatus);
            // The flag stays raised for the whole send-engine run; finally lowers it and refreshes
            // the sequence status even if StarteSendemotor throws.
            await StarteSendemotor();
        }
        finally
        {
            _automatischeSendemotorPruefungLaeuft = false;
            AktualisiereFb2DirektAutomatikAblauf("Sendemotorprüfung abgeschlossen");
        }
    }

    private void AktualisiereFb2DirektAutomatikAblauf(string grund)
    {
        // fb2Faellig is true for any due job in the queue, whatever its type; ackFaellig only for
        // due FB2-ACK or FB2-NACK jobs.
        var fb2Faellig = Sendewarteschlange.Any(IstSendeauftragFaellig);
        var ackFaellig = Sendewarteschlange.Any(auftrag => IstSendeauftragFaellig(auftrag)
                                                           && (auftrag.Typ.Equals("FB2-ACK", StringComparison.OrdinalIgnoreCase)
                                                               || auftrag.Typ.Equals("FB2-NACK", StringComparison.OrdinalIgnoreCase)));
        // Only whether a timeout frame exists matters; the out value is discarded.
        var timeoutEntgegen = ErmittleFb2DirektTimeoutRahmen(out _) is not null;
        var ablauf = Fb2DirektAutomatikAblaufPruefung.Bewerte(new Fb2DirektAutomatikAblaufLage(
            AudioEingangAktiv: AudioEingangAktiv,
            DauerRxAktiv: Fb2DauerRxAktiv,
            KanalFreiPruefungAktiv: KanalFreiPruefungAktiv,
            FbHorchfensterAktiv: Fb1HorchfensterAktiv,
            HatFaelligenAuftrag: fb2Faellig,
            HatAntwortAuftrag: ackFaellig,
            HatOffenesQso: _fb2DirektOffeneAuftraege.Count > 0,
            HatTimeoutFaelligeWiederholung: timeoutEntgegen,
            SendemotorLaeuft: _sendemotorLaeuftIntern || SendemotorLaeuft,
            PttAktiv: PttAktiv,
            CatBeschaeftigt: CatBeschaeftigt,
            AudioAusgangVorhanden: AusgewaehlterAudioAusgang is not null));
        EinfachFb2SendemotorPraxisStatus = ablauf.Status;
        EinfachFb2SendemotorPraxisDetail = $"{ablauf.Detail} {ablauf.NaechsteAktion} Auslöser: {grund}.";
        // The next action text is overwritten only in the receive, waiting-for-answer and
        // repeat-due phases; in other phases the earlier text is kept.
        if (ablauf.Phase is Fb2DirektAutomatikPhase.EmpfangAktiv
            or Fb2DirektAutomatikPhase.WartetAufAntwort
            or Fb2DirektAutomatikPhase.WiederholungFaellig)
            EinfachFb2QsoEinfachNaechsteAktion = ablauf.NaechsteAktion;
    }

    private void UebernehmeSendeautomatikBewertung(
        Fb2DirektSendeautomatikBewertung bewertung,
        DateTimeOffset jetzt,
        bool statusImmerAnzeigen)
    {
        // A suggested retry delay moves the next allowed attempt; without one the previous
        // throttle time stays.
        if (bewertung.ErneutPruefenNach is { } verzoegerung)
            _naechsterAutomatischerSendeversuch = jetzt + verzoegerung;

        // No-job, check-running, CAT-busy and throttled blocks are routine and stay silent unless
        // the caller forces display; every other block is shown.
        var wartestatusAnzeigen = statusImmerAnzeigen
                                  || bewertung.Blockade is not (
                                      Fb2DirektSendeautomatikBlockade.KeinAuftrag
                                      or Fb2DirektSendeautomatikBlockade.PruefungLaeuft
                                      or Fb2DirektSendeautomatikBlockade.CatBeschaeftigt
                                      or Fb2DirektSendeautomatikBlockade.Gedrosselt);
        if (!wartestatusAnzeigen) return;

        SendemotorStatus = bewertung.Status;
        EinfachFb2QsoEinfachNaechsteAktion = bewertung.NaechsteAktion;
        if (bewertung.DiagnoseSchreiben)
        {
            // Send-safety blocks are logged as Sperre, all others as Wartet, and only when the
            // evaluation asks for a diagnosis entry.
            FuegeDiagnoseHinzu(
                "Sendeautomatik",
                bewertung.Blockade is Fb2DirektSendeautomatikBlockade.Sendesicherheit
                    ? "Sperre"
                    : "Wartet",
                bewertung.Status);
        }
    }

    private void StelleAutomatikEmpfangUndKanalBereit()
    {
        // Collects what was switched on so a single combined note can be written at the end.
        var geaendert = new List<string>();
        if (!KanalFreiPruefungAktiv)
        {
            KanalFreiPruefungAktiv = true;
            geaendert.Add("Kanal-frei-Prüfung eingeschaltet");
        }

        if (!Fb1HorchfensterAktiv)
        {
            Fb1HorchfensterAktiv = true;
            geaendert.Add("FB1-Horchfenster eingeschaltet");
        }

        if (!AudioEingangAktiv)
        {
            // If no input device is selected, the device list is refreshed first; if still none is
            // found, audio RX stays off and nothing is recorded.
            if (AusgewaehlterAudioEingang is null)
                AktualisiereAudioGeraete();
            if (AusgewaehlterAudioEingang is not null)
            {
                // StarteStoppeAudioEingang is reached only while the input is inactive, so here it
                // starts the input.
                StarteStoppeAudioEingang();
                geaendert.Add("Audio-RX gestartet");
            }
        }

        // Set on every call, whether or not anything else changed.
        LiveZweiFskRxAktiv = true;
        var txArbeitLaeuft = PttAktiv || _sendemotorLaeuftIntern || SendemotorLaeuft;
        // Continuous FB2 RX is started only once audio input is running and no PTT or send-engine
        // work is in progress, so it is not switched on during a transmission.
        if (AudioEingangAktiv && !Fb2DauerRxAktiv && !txArbeitLaeuft)
        {
            SchalteFb2DauerRx();
            geaendert.Add("FB2-Dauer-RX gestartet");
        }
        AktualisiereKanalFreiStatus();

        // Status and diagnosis are written only if something was switched on. Example:
        // "Kanal-frei-Prüfung eingeschaltet; Audio-RX gestartet." followed by the fixed note about
        // the FB1 listen window.
        if (geaendert.Count > 0)
        {
            EinfachVorTxPruefungStatus = "Vor-TX-Prüfung: Automatik vorbereitet Kanalwache.";
            EinfachVorTxPruefungDetail = string.Join("; ", geaendert)
                                         + ". Vor PTT folgt weiterhin das verbindliche FB1-Horchfenster.";
            FuegeDiagnoseHinzu("Sendeautomatik", "Vorbereitung", EinfachVorTxPruefungDetail);
        }

        AktualisiereFb2DirektAutomatikAblauf("RX/Kanalwache vorbereitet");
    }

    private async Task LadeStartdatenNachFensterstartAsync()
    {
        // The total time includes the first yield to the UI, and it is reported only on success.
        var gesamtzeit = System.Diagnostics.Stopwatch.StartNew();
        await GibOberflaecheFreiAsync();

        try
        {
            // This step writes its own CatStatus text, so afterwards FuehreStartschrittAsync finds
            // the loading text replaced and keeps this hint; the next step saves the hint and
            // restores it after its own loading text.
            await FuehreStartschrittAsync("CAT-/Audio-Hinweise", () =>
            {
                CatStatus = "CAT-Portscan wird nach dem sichtbaren Grundstart verzögert ausgeführt.";
                AudioStatus = "Audiogerätescan wird nach dem sichtbaren Grundstart verzögert ausgeführt.";
                FuegeDiagnoseHinzu("Schnellstart", "Info", "CAT- und Audiogerätesuche wurden aus der Grundnachladung gelöst.");
            });

            // The first frequency template is selected, or null if the list is empty.
            await FuehreStartschrittAsync("Profil und Vorlagen", () =>
            {
                LadeProfilBeimStart();
                AktualisiereProfilListe();
                AusgewaehlteFrequenzVorlage = FrequenzVorlagen.FirstOrDefault();
                LadeVorlagen();
            });

            await FuehreStartschrittAsync("leichter Mesh-Speicher", () =>
            {
                LadeMeshTabelleBeimStart();
                LadeMeshKartenDatenBeimStart();
                AktualisiereLokalesMeshStationsProfil(DateTimeOffset.UtcNow, speichern: false);
                MeshStatus = "Mesh-Speicher leicht geladen; Routen und Datei-/Ausgangskorbdetails werden bei Bedarf aktualisiert.";
                DateiSendePufferStatus = "Datei-Sendepuffer wird nicht mehr beim Programmstart rekonstruiert, damit die Oberfläche sofort bedienbar bleibt.";
                MeshAusgangskorbStatus = "Mesh-Ausgangskorb wird bei Bedarf geladen; automatische Wiederholungen starten erst nach der Bedienprüfung.";
                FuegeDiagnoseHinzu("Schnellstart", "Info", "Datei- und Mesh-Ausgangskorb-Rekonstruktion wurde aus dem direkten Startpfad verschoben.");
            });

            await FuehreStartschrittAsync("FB2-Planung", () =>
            {
                LadeFb2ProduktivNachweiseAusSpeicher("Startnachladung");
                AktualisiereFeldtestGrenzen();
                AktualisiereFb2LaborModi();
                AktualisiereEinfachFb2ModuswahlStatus();
                AktualisiereEinfachRxLage();
                AktualisiereEinfachQsoLage();
                AktualisiereEinfachModusPlanVorschau();
                AktualisiereEinfachHauptfluss();
                // Resets the FB2 two-window acceptance to step 0 before the FB2 practice and
                // release states are derived.
                SetzeFb2ZweiFensterAbnahme(0);
                AktualisiereFb2LiveRxPraxisstatus("Startnachladung");
                AktualisiereFb2ZweiStationenLivePraxis("Startnachladung");
                AktualisiereFb2MvpBetriebsfreigabe();
                Fb2PlanStatus = "FB2-Planung bereit: Für schnellen Programmstart noch nicht berechnet. Bitte bei Bedarf im FB2-Bereich aktualisieren.";
                Fb2AirtimeStatus = "FB2-Airtime wird erst bei Bedarf berechnet, damit die Oberfläche reaktionsfähig bleibt.";
                Fb2SchmalbandStatus = "FB2-Schmalband bereit: Kurz- und Laboransicht werden bei Bedarf aktualisiert.";
                Fb2RxPruefberichtListeStatus = "FB2-RX-Prüfberichte werden bei Bedarf geladen.";
                Fb2RxWavWiederanalyseVergleichStatus = "WAV-RX-Vergleich wird bei Bedarf geladen.";
                AktualisiereFb2Lauffaehigkeit();
                FuegeDiagnoseHinzu("Schnellstart", "Info", "Schwere FB2-Planung und RX-Historien wurden aus dem direkten Startpfad verschoben.");
            });

            await FuehreStartschrittAsync("Start- und Geräteprüfung", () =>
            {
                AktualisiereArqAnzeige();
                AktualisiereStationsAbnahme("Stations-Abnahme wartet auf den ersten Probelauf.");
                UebernehmeBetriebsstartErgebnis(BewerteBetriebsstart(), "Betriebsstart initial geprüft.");
                UebernehmeRigPruefung(BewerteRigPruefung(), "Rig-Prüfung initial geprüft.");
                UebernehmeAudioKalibrierung(BewerteAudioKalibrierung(), "Audio-/RX-Kalibrierung initial geprüft.");
            });

            await FuehreStartschrittAsync("Archiv- und Feldtest-Schnellhinweise", () =>
            {
                MeldungsarchivStatus = "FB1-Meldungsarchiv wird bei Bedarf geladen, damit die Oberfläche frei bleibt.";
                FeldtestKurzstartStatus = "Feldtest-Kurzstart wird bei Bedarf aktualisiert; Bedienung und Funkbetrieb haben Vorrang.";
                FeldtestMehrstationsStatus = "Mehrstations-Testfälle werden bei Bedarf geladen.";
                FeldtestBerichtEntwurfStatus = "Feldtestbericht-Entwurf wird bei Bedarf geladen.";
                FeldtestBerichtEntwurfZeitachseStatus = "Entwurfs-Zeitachse wird bei Bedarf geladen.";
                LadeMehrstationsFeldtestErgebnisseBeimStart();
                LadeFeldtestBerichtEntwurfBeimStart();
            });

            await FuehreStartschrittAsync("Feldtest- und FB2-Schnellhinweise", () =>
            {
                FeldtestExportStatus = "Feldtest-Exportübersicht wird bei Bedarf berechnet.";
                FeldtestBetaFb2MvpArtefaktUebersichtStatus = "FB2-MVP-Artefaktübersicht wird bei Bedarf geladen.";
                Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie wird bei Bedarf geladen.";
                Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie wird bei Bedarf geladen.";
                SendeTrockenlaufStatus = "Paketwarteschlange-Trockenlauf wird bei Bedarf geprüft.";
            });

            // The first stage of the send check reads this flag as StartNachladungLaeuft, so
            // automatic sending stays blocked until loading has finished here or in the catch.
            _startNachladungLaeuft = false;
            // The timers start and the device scan is planned only after every step succeeded; a
            // failure in any step leaves all three undone.
            _arqTimer.Start();
            _meshTimer.Start();
            PlaneGeraeteStartscanNachGrundstart();
            // Overwrites whatever CatStatus the steps left, with the port and baud rate when CAT
            // is already connected.
            CatStatus = CatVerbunden
                ? $"CAT verbunden: {AusgewaehlterCatPort} mit {AusgewaehlteBaudrate} Baud"
                : "CAT bereit: Portscan läuft verzögert im Hintergrund.";
            AudioStatus = "Audio bereit: Gerätescan läuft verzögert im Hintergrund.";
            EinfachFb2ReaktionsStatus = "Oberfläche: bereit.";
            EinfachFb2ReaktionsDetail = $"Startdaten nachgeladen in {gesamtzeit.ElapsedMilliseconds} ms; schwere Historien bleiben bediengesteuert.";
            FuegeDiagnoseHinzu("Programmstart", "OK", $"Startdaten nachgeladen in {gesamtzeit.ElapsedMilliseconds} ms.");
            StartFehlerProtokoll.NotiereHinweis("ViewModel", $"Startdaten nachgeladen in {gesamtzeit.ElapsedMilliseconds} ms.");
        }
        catch (Exception ex)
        {
            // Any step failure ends the remaining chain; the flag is still lowered so the send
            // automatic is no longer blocked by start loading.
            _startNachladungLaeuft = false;
            StartFehlerProtokoll.NotiereFehler("ViewModel-Nachladung", ex);
            FuegeDiagnoseHinzu("Programmstart", "Fehler", ex.Message);
            // Only CatStatus receives the failure text; AudioStatus keeps its last value.
            CatStatus = "Startdaten konnten nicht vollständig geladen werden: " + ex.Message;
            EinfachFb2ReaktionsStatus = "Oberfläche: Startnachladung unvollständig.";
            EinfachFb2ReaktionsDetail = ex.Message;
        }
    }

    /// <summary>
    /// The action runs synchronously; only the yield after it is awaited. A throwing action skips
    /// the finish log and passes the exception to the caller. The loading text stays in CatStatus
    /// only for the step; unless the action or the user wrote another status meanwhile, the status
    /// from before the step comes back.
    /// </summary>
    private async Task FuehreStartschrittAsync(string name, Action aktion)
    {
        var zeit = System.Diagnostics.Stopwatch.StartNew();
        // Saved before the action runs, so the status from before the step can come back when the
        // loading text is still shown.
        var bisherigerCatStatus = CatStatus;
        CatStatus = "FunkBrücke lädt: " + name + " ...";
        StartFehlerProtokoll.NotiereHinweis("ViewModel-Nachladung", "Startschritt beginnt: " + name);
        aktion();
        StartFehlerProtokoll.NotiereHinweis("ViewModel-Nachladung", $"Startschritt fertig: {name} nach {zeit.ElapsedMilliseconds} ms.");
        await GibOberflaecheFreiAsync();
        // Compares with the exact loading text; any other value, even one equal to the saved
        // status, is left as it is.
        if (CatStatus == "FunkBrücke lädt: " + name + " ...") CatStatus = bisherigerCatStatus;
    }

    private static async Task GibOberflaecheFreiAsync()
    {
        // The short pause and the empty Render-priority callback let input and rendering queued at
        // that priority or higher run before the next step.
        await Task.Delay(60);
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Render);
    }
}
