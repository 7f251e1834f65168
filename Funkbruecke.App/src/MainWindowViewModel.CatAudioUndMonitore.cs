/*
 * Takes live 2-FSK demodulation results, ARQ acknowledgements, radio CAT snapshots and audio
 * measurements and turns them into view-model state and bounded display logs. Each live result
 * goes to one of three routes: it is processed as a new frame, recorded again as an already-known
 * frame, or searched for a link beacon or FB2 frame. Audio events are coalesced under
 * `_audioMessungSync` so that at most one throttled UI update is queued at a time. That update
 * drains the shared sample buffer and passes it to the live-RX buffer. Before PTT, the send-safety
 * check gathers power, frequency and level warnings, and a watchdog tracks how long transmit has
 * run. Every monitor list puts the newest row at index 0 and drops the oldest rows at the end once
 * its cap is reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private void UebernehmeLiveDemodulationsErgebnis(ZweiFskDemodulationsErgebnis ergebnis)
    {
        try
        {
            // Quality arrives as a fraction and is shown as a whole percent clamped to 0..100; for
            // example 0.873 becomes 87, and 1.2 becomes 100.
            LetzteSignalQualitaetProzent = (int)Math.Clamp(Math.Round(ergebnis.SignalQualitaet * 100), 0, 100);

            // A result without a usable decoded packet may still contain an FB2 link beacon or an
            // FB2 frame in its raw text, so those are looked for before giving up.
            if (!ergebnis.Erfolgreich
                || ergebnis.Paket is null
                || string.IsNullOrWhiteSpace(ergebnis.RahmenText))
            {
                // The beacon is tried before the general FB2 frame search, so text that matches
                // both is handled as a beacon.
                if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(ergebnis.Text, out var bakeRahmenText, out var bake, out _)
                    && bake is not null)
                {
                    // The accumulated live samples are discarded once something was decoded, so
                    // the same audio is not evaluated again.
                    _liveRxSamples.Clear();
                    VerarbeiteFb2LinkBake(bake, bakeRahmenText, "Live-2-FSK-RX");
                }
                else if (Fb2RahmenCodec.VersucheFindenRahmen(ergebnis.Text, out var fb2RahmenText, out var fb2Rahmen, out _)
                    && fb2Rahmen is not null)
                {
                    _liveRxSamples.Clear();
                    VerarbeiteFb2Rahmen(fb2Rahmen, fb2RahmenText, "Live-2-FSK-RX");
                }
                else if (ergebnis.SignalQualitaet > 0.12)
                {
                    DemodulatorStatus = "Live-RX sucht: " + ergebnis.Meldung;
                }

                return;
            }

            // A frame identical to the last accepted one is not processed a second time. It only
            // refreshes the FB1 listen-window bookkeeping (time, frame, sender), so a repeated
            // transmission still counts as recently heard.
            if (ergebnis.RahmenText == _letzterLiveRxRahmen)
            {
                _letztesFb1SignalGehoert = DateTimeOffset.UtcNow;
                _letztesFb1HorchfensterRahmen = ergebnis.RahmenText;
                _letztesFb1SignalAbsender = ergebnis.Paket.Absender;
                Fb1HorchfensterStatus = $"FB1-Rahmen erneut gehört: Sequenz {ergebnis.Paket.Sequenznummer}.";
                DemodulatorStatus = $"Live-RX: Sequenz {ergebnis.Paket.Sequenznummer} bereits übernommen.";
                return;
            }

            // The frame is remembered before it is processed, so a repeat that arrives while
            // processing runs is treated as a duplicate.
            _letzterLiveRxRahmen = ergebnis.RahmenText;
            _liveRxSamples.Clear();
            UebernehmeDemodulationsErgebnis(ergebnis);
        }
        finally
        {
            // The running flag is cleared on every exit path, including early returns and
            // exceptions, so the next live evaluation is not blocked.
            _liveRxAuswertungLaeuft = false;
        }
    }

    /// <summary>
    /// A packet counts as addressed to this station when the receiver matches the own callsign or
    /// the broadcast callsign, ignoring case.
    /// </summary>
    private bool IstAnEigeneStation(string empfaenger)
    {
        return empfaenger.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
            || empfaenger.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase);
    }

    private void MarkiereSendungBestaetigt(ushort sequenznummer)
    {
        // The ARQ window returns the matching entry, or null when it holds no open sending for
        // this sequence. The queue rows are relabelled in either case.
        var eintrag = _arqSendefenster.Bestaetige(sequenznummer, DateTimeOffset.UtcNow);
        MarkiereSendungenZuSequenz(sequenznummer, "bestätigt per ACK");
        if (eintrag is not null)
        {
            FuegePaketMonitorHinzu("RX", sequenznummer.ToString(), "ACK", $"ARQ-Sendung an {eintrag.Ziel} bestätigt.");
            FuegeDiagnoseHinzu("ARQ", "OK", $"Sequenz {sequenznummer} wurde per ACK bestätigt.");
            AktualisiereArqAnzeige($"ARQ Sequenz {sequenznummer} bestätigt.");
        }
        else
        {
            AktualisiereArqAnzeige(null);
        }
    }

    private void MarkiereSendungAbgelehnt(ushort sequenznummer)
    {
        // NACK marks the entry in the ARQ window and, when it exists, re-checks the window at once
        // with `true`, instead of waiting for the next regular check.
        var eintrag = _arqSendefenster.MarkiereNack(sequenznummer, DateTimeOffset.UtcNow);
        MarkiereSendungenZuSequenz(sequenznummer, "NACK, Wiederholung nötig");
        if (eintrag is not null)
        {
            FuegePaketMonitorHinzu("RX", sequenznummer.ToString(), "NACK", $"ARQ-Sendung an {eintrag.Ziel} wurde abgelehnt.");
            FuegeDiagnoseHinzu("ARQ", "NACK", $"Sequenz {sequenznummer}: Wiederholung wird sofort geprüft.");
            PruefeArqFenster(true);
        }
        else
        {
            AktualisiereArqAnzeige(null);
        }
    }

    /// <summary>
    /// Relabels every queue row that belongs to the sequence and returns whether any row changed.
    /// </summary>
    private bool MarkiereSendungenZuSequenz(ushort sequenznummer, string status)
    {
        var muster = $"Sequenz {sequenznummer}";
        var geaendert = false;

        for (var index = 0; index < Sendewarteschlange.Count; index++)
        {
            // Because && binds tighter than ||, a row matches either by its stored sequence number
            // or by the text "Sequenz N" inside its content (case-insensitive). The second route
            // covers rows that carry no number.
            if (Sendewarteschlange[index].Sequenznummer is var nummer
                && nummer is not null
                && nummer == sequenznummer
                || Sendewarteschlange[index].Inhalt.Contains(muster, StringComparison.OrdinalIgnoreCase))
            {
                // Rows are records, so the changed copy is written back by index to make the
                // collection report the change.
                Sendewarteschlange[index] = Sendewarteschlange[index] with { Status = status };
                geaendert = true;
            }
        }

        return geaendert;
    }

    /// <summary>
    /// Updates status and last-seen time of a known participant, found by callsign ignoring case;
    /// the stored role and signal text stay unchanged.
    /// </summary>
    private void AktualisiereTeilnehmer(string rufzeichen, string rolle, string status, string zuletzt)
    {
        for (var index = 0; index < Teilnehmer.Count; index++)
        {
            if (Teilnehmer[index].Rufzeichen.Equals(rufzeichen, StringComparison.OrdinalIgnoreCase))
            {
                Teilnehmer[index] = Teilnehmer[index] with
                {
                    Status = status,
                    Zuletzt = zuletzt
                };
                AktualisiereZielRufzeichenAuswahl();
                return;
            }
        }

        // An unknown callsign is inserted at the top with a placeholder signal value; the role
        // argument is only used here.
        Teilnehmer.Insert(0, new TeilnehmerZeile(rufzeichen, rolle, "+? dB", status, zuletzt));
        AktualisiereZielRufzeichenAuswahl();
    }

    /// <summary>
    /// Rebuilds the target callsign choices: the broadcast callsign always comes first, then every
    /// participant callsign (trimmed, upper-case, de-duplicated ignoring case) except the own one.
    /// </summary>
    private void AktualisiereZielRufzeichenAuswahl()
    {
        var auswahl = new SortedSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            BroadcastRufzeichen
        };

        foreach (var teilnehmer in Teilnehmer)
        {
            var rufzeichen = teilnehmer.Rufzeichen.Trim().ToUpperInvariant();
            if (!string.IsNullOrWhiteSpace(rufzeichen)
                && !rufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
                && !rufzeichen.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
            {
                auswahl.Add(rufzeichen);
            }
        }

        // The currently entered target stays selectable even if no participant has it. An empty
        // entry is treated as broadcast, and any other entry must match the callsign regex and
        // must not be the own call.
        var aktuellesZiel = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? BroadcastRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();
        if (!string.IsNullOrWhiteSpace(aktuellesZiel)
            && !aktuellesZiel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
            && (aktuellesZiel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase)
                || NachversuchRufzeichenRegex.IsMatch(aktuellesZiel)))
        {
            auswahl.Add(aktuellesZiel);
        }

        // Broadcast sorts first, the rest alphabetically. For example participants "dl1abc",
        // "DK2XY" and the own call yield [broadcast, DK2XY, DL1ABC].
        var neueAuswahl = auswahl
            .OrderBy(ziel => ziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(ziel => ziel, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // When the list already holds the same entries in the same order, it is left untouched so
        // bound views receive no change notifications.
        if (ZielRufzeichenAuswahl.Count == neueAuswahl.Length
            && ZielRufzeichenAuswahl.SequenceEqual(neueAuswahl, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        ZielRufzeichenAuswahl.Clear();
        foreach (var ziel in neueAuswahl)
        {
            ZielRufzeichenAuswahl.Add(ziel);
        }
    }

    /// <summary>
    /// Maps packet types to display labels; any value without a case falls back to its enum name.
    /// The following status mappers work the same way.
    /// </summary>
    private static string PaketTypText(PaketTyp typ)
    {
        return typ switch
        {
            PaketTyp.Chat => "Chat",
            PaketTyp.Ack => "ACK",
            PaketTyp.Nack => "NACK",
            PaketTyp.Status => "Status",
            PaketTyp.Formular => "Formular",
            PaketTyp.DateiChunk => "Datei-Chunk",
            PaketTyp.Weiterleitung => "Weiterleitung",
            PaketTyp.Stationskennung => "Stationskennung",
            _ => typ.ToString()
        };
    }

    private static string PaketPrioritaetText(PaketPrioritaet prioritaet)
    {
        return prioritaet switch
        {
            PaketPrioritaet.Routine => "Routine",
            PaketPrioritaet.Wichtig => "Wichtig",
            PaketPrioritaet.Dringend => "Dringend",
            PaketPrioritaet.Notfall => "Notfall",
            _ => prioritaet.ToString()
        };
    }

    private static string ArqStatusText(ArqSendeStatus status)
    {
        return status switch
        {
            ArqSendeStatus.Wartet => "wartet",
            ArqSendeStatus.Wiederholt => "wiederholt",
            ArqSendeStatus.Bestaetigt => "bestätigt",
            ArqSendeStatus.Nack => "NACK",
            ArqSendeStatus.Fehlgeschlagen => "fehlgeschlagen",
            _ => status.ToString()
        };
    }

    private static string StationsAbnahmeStatusKurztext(StationsAbnahmeStatus status)
    {
        return status switch
        {
            StationsAbnahmeStatus.Ok => "OK",
            StationsAbnahmeStatus.Warnung => "Warnung",
            StationsAbnahmeStatus.Sperre => "Sperre",
            StationsAbnahmeStatus.Unbekannt => "Unbekannt",
            _ => status.ToString()
        };
    }

    private static string BetriebsStartStatusKurztext(BetriebsStartStatus status)
    {
        return status switch
        {
            BetriebsStartStatus.Ok => "OK",
            BetriebsStartStatus.Warnung => "Warnung",
            BetriebsStartStatus.Sperre => "Sperre",
            _ => status.ToString()
        };
    }

    private static string AudioKalibrierungStatusKurztext(AudioKalibrierungStatus status)
    {
        return status switch
        {
            AudioKalibrierungStatus.Ok => "OK",
            AudioKalibrierungStatus.Warnung => "Warnung",
            AudioKalibrierungStatus.Sperre => "Sperre",
            _ => status.ToString()
        };
    }

    private static string RigBetriebsStatusKurztext(RigBetriebsStatus status)
    {
        return status switch
        {
            RigBetriebsStatus.Ok => "OK",
            RigBetriebsStatus.Warnung => "Warnung",
            RigBetriebsStatus.Sperre => "Sperre",
            _ => status.ToString()
        };
    }

    /// <summary>
    /// Per-user application-data folder with a "FunkBruecke" subfolder; the path is only built
    /// here, the folder is not created.
    /// </summary>
    private static string ErmittleDatenOrdner()
    {
        return System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "FunkBruecke");
    }

    /// <summary>
    /// Prefers the informational version of the assembly and falls back to Major.Minor.Build of the
    /// assembly version, or "unbekannt" when neither yields a value.
    /// </summary>
    private static string ErmittleSoftwareVersion()
    {
        var version = typeof(MainWindowViewModel)
            .Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        var bereinigt = BereinigeVersionsText(version);
        if (!string.IsNullOrWhiteSpace(bereinigt))
        {
            return bereinigt;
        }

        var fallback = typeof(MainWindowViewModel).Assembly.GetName().Version;
        return fallback is null ? "unbekannt" : $"v{fallback.Major}.{fallback.Minor}.{fallback.Build}";
    }

    private static string BereinigeVersionsText(string? version)
    {
        // Build metadata after the first '+' is cut off and a "v" prefix is added when missing
        // (either case counts as present). For example "1.4.2+abc123" becomes "v1.4.2". Null or
        // blank input gives an empty string, which makes the caller use the fallback.
        var text = (version ?? string.Empty).Split('+', 2)[0].Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        return text.StartsWith("v", StringComparison.OrdinalIgnoreCase)
            ? text
            : $"v{text}";
    }

    private async Task LeseCatStatusInternAsync()
    {
        try
        {
            // The busy flag stays set for the whole read and is cleared in finally, so it is reset
            // even when the read throws.
            CatBeschaeftigt = true;
            var momentaufnahme = await _catSteuerung.LeseStatusAsync();
            UebernehmeCatMomentaufnahme(momentaufnahme);
            CatStatus = $"CAT verbunden: {AusgewaehlterCatPort} mit {AusgewaehlteBaudrate} Baud";
            FuegeDiagnoseHinzu("CAT", "OK", "Status gelesen: " + momentaufnahme.LetzteAntwort);
            // The command column shows a fixed list of query commands; only the answer column
            // comes from the snapshot.
            FuegeCatMonitorHinzu("RX", "FA; MD0; SM0; PC; AC; RM6;", momentaufnahme.LetzteAntwort, "OK");
        }
        catch (Exception fehler)
        {
            // Any exception is shown in the status text, the diagnostics and the CAT monitor; it
            // is not rethrown.
            CatStatus = "CAT-Fehler: " + fehler.Message;
            FuegeDiagnoseHinzu("CAT", "Fehler", fehler.Message);
            FuegeCatMonitorHinzu("CAT", "Status", "-", fehler.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    /// <summary>
    /// Guard for CAT actions: returns false and tells the user to connect first when CAT is not
    /// connected.
    /// </summary>
    private bool PruefeCatVerbunden()
    {
        if (CatVerbunden)
        {
            return true;
        }

        FuegeDiagnoseHinzu("CAT", "Hinweis", "Bitte zuerst die CAT-Verbindung herstellen.");
        CatStatus = "CAT ist noch nicht verbunden.";
        return false;
    }

    /// <summary>
    /// Default send limits of a fresh session: 30 s maximum send time, 30 W profile power and PTT
    /// only on a checked frequency. These are the same values the constructor sets.
    /// </summary>
    private static Sicherheitsgrenzen DefaultSicherheitsgrenzen() => new(
        MaximaleSendezeitSekunden: 30,
        MaximaleSendeleistungWatt: 30,
        PttNurBeiFrequenzOk: true);

    /// <summary>
    /// Collects every send-safety warning and returns whether PTT may be keyed. The result is true
    /// when there are no warnings, or when warnings are set not to block PTT. For example, 50 W
    /// against a 30 W limit plus a level of 97 with audio checking on gives "Leistung 50 W über
    /// Profilgrenze 30 W; Audiopegel zu hoch" and returns false while the PTT lock is on.
    /// </summary>
    private bool PruefeSendesicherheit(out string warnungen)
    {
        var warnungsListe = new List<string>();

        if (SendeleistungWatt > MaximaleProfilLeistungWatt)
        {
            warnungsListe.Add($"Leistung {SendeleistungWatt} W über Profilgrenze {MaximaleProfilLeistungWatt} W");
        }

        // The frequency checks run only while frequency warnings are enabled; otherwise the
        // frequency is not inspected at all.
        if (FrequenzwarnungAktiv)
        {
            try
            {
                var frequenz = CatFrequenzFormatierer.ParseFrequenzHz(FrequenzEingabe);
                var bereich = AmateurfunkBandplan.FindeBereich(frequenz);
                if (bereich is null)
                {
                    warnungsListe.Add($"Frequenz {CatFrequenzFormatierer.FormatiereHz(frequenz)} außerhalb hinterlegter Amateurfunkbereiche");
                }
                else
                {
                    // Inside a known band, the frequency is also checked against the FB2 channel
                    // plan for the current operating profile and lab mode. A plan refusal becomes
                    // a warning, but the band description is still written to the status.
                    var fb2KanalplanFb2 = Fb2Frequenzprofile.Pruefe(frequenz, ErmittleFb2Betriebsprofil(), ErmittleAusgewaehltenFb2LaborModus());
                    var bandArt = bereich.IstUkw ? "UKW" : "KW";
                    if (!fb2KanalplanFb2.Freigegeben)
                    {
                        warnungsListe.Add(fb2KanalplanFb2.Meldung);
                    }

                    FrequenzVorlageStatus = $"{bandArt}-FB2-Frequenz geprüft: {CatFrequenzFormatierer.FormatiereHz(frequenz)} im {bereich.Band}-Band. {Fb2Frequenzprofile.BeschreibePruefung(fb2KanalplanFb2)}";
                }
            }
            catch (Exception fehler)
            {
                // An unparseable frequency entry, or any other failure during the frequency
                // checks, becomes a warning instead of an exception.
                warnungsListe.Add(fehler.Message);
            }
        }

        if (AudioProfilPruefungAktiv && AudioPegel > 95)
        {
            warnungsListe.Add("Audiopegel zu hoch");
        }

        // `warnungen` is set on every path, with "keine Warnungen" when the list is empty.
        warnungen = warnungsListe.Count == 0 ? "keine Warnungen" : string.Join("; ", warnungsListe);
        SicherheitsStatus = warnungsListe.Count == 0
            ? "Sicherheitsprüfung bestanden."
            : "Sicherheitswarnung: " + warnungen;

        return warnungsListe.Count == 0 || !PttSperreBeiWarnung;
    }

    /// <summary>
    /// Starting records the TX start time and runs the watchdog timer with the full time budget.
    /// Stopping clears the start time and restores the full budget for the next transmission.
    /// </summary>
    private void AktualisiereTxWatchdog(bool aktiv)
    {
        if (aktiv)
        {
            _txStart = DateTimeOffset.UtcNow;
            TxRestzeitSekunden = MaximaleSendezeitSekunden;
            _txWatchdogTimer.Start();
            SicherheitsStatus = $"TX-Watchdog aktiv: maximal {MaximaleSendezeitSekunden} s.";
            return;
        }

        _txWatchdogTimer.Stop();
        _txStart = null;
        TxRestzeitSekunden = MaximaleSendezeitSekunden;
        SicherheitsStatus = "PTT aus, Watchdog bereit.";
    }

    /// <summary>
    /// On each check, PTT off or a missing start time resets the watchdog. Otherwise the elapsed
    /// whole seconds are floored; for example, with a 30 s limit and 12.7 s elapsed, 18 s remain,
    /// and at 30.2 s elapsed PTT is switched off.
    /// </summary>
    private async Task PruefeTxWatchdogAsync()
    {
        if (!PttAktiv || _txStart is null)
        {
            AktualisiereTxWatchdog(false);
            return;
        }

        var verstrichen = (int)Math.Floor((DateTimeOffset.UtcNow - _txStart.Value).TotalSeconds);
        TxRestzeitSekunden = Math.Max(0, MaximaleSendezeitSekunden - verstrichen);
        SicherheitsStatus = $"TX aktiv: noch {TxRestzeitSekunden} s bis Watchdog-Abschaltung.";

        if (verstrichen >= MaximaleSendezeitSekunden)
        {
            FuegeDiagnoseHinzu("Sicherheit", "Watchdog", "Maximale Sendezeit erreicht, PTT wird abgeschaltet.");
            await PttAus();
        }
    }

    /// <summary>
    /// Applies a CAT snapshot. Frequency display and input always follow the radio, while the other
    /// values only change when the snapshot carries them.
    /// </summary>
    private void UebernehmeCatMomentaufnahme(CatMomentaufnahme momentaufnahme)
    {
        _letzteCatMomentaufnahme = momentaufnahme;
        FrequenzAnzeige = CatFrequenzFormatierer.FormatiereHz(momentaufnahme.FrequenzHz);
        FrequenzEingabe = momentaufnahme.FrequenzHz.ToString();

        // An empty or "unbekannt" mode keeps the previously shown mode, so the rig tile repeats
        // the last known mode.
        if (!string.IsNullOrWhiteSpace(momentaufnahme.Betriebsart)
            && momentaufnahme.Betriebsart != "unbekannt")
        {
            BetriebsartAnzeige = momentaufnahme.Betriebsart;
        }

        AktualisiereStatusKachel("Rig", "FT-991A", $"{BetriebsartAnzeige} · VFO A");

        if (momentaufnahme.Smeter is { } smeter)
        {
            AktualisiereStatusKachel("S-Meter", smeter.ToString(), "CAT-Wert gelesen");
        }

        if (momentaufnahme.Swr is { } swr)
        {
            AktualisiereStatusKachel("SWR", swr.ToString("0.0"), "CAT-Meter gelesen");
        }

        if (momentaufnahme.LeistungWatt is { } leistung)
        {
            // A power reading from the radio also overwrites the send power setting, which the
            // send-safety check compares against the profile limit.
            SendeleistungWatt = leistung;
            AktualisiereStatusKachel("Leistung", $"{leistung} W", "CAT-Wert gelesen");
        }

        if (!string.IsNullOrWhiteSpace(momentaufnahme.TunerStatus))
        {
            // Only "aktiv" or "abgestimmt" count as tuner on; any other non-empty text sets it
            // off.
            TunerAktiv = momentaufnahme.TunerStatus is "aktiv" or "abgestimmt";
            AktualisiereStatusKachel("Tuner", momentaufnahme.TunerStatus, "CAT-Wert gelesen");
        }
    }

    /// <summary>
    /// Sends one raw CAT command without reading an answer; this happens only while connected, and
    /// errors are logged rather than thrown.
    /// </summary>
    private async Task SendeCatEinfachAsync(string befehl, string erfolgsMeldung)
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        try
        {
            CatBeschaeftigt = true;
            await _catSteuerung.SendeRohbefehlAsync(befehl, false);
            FuegeCatMonitorHinzu("TX", befehl, "keine Antwort erwartet", "gesendet");
            FuegeDiagnoseHinzu("CAT", "OK", erfolgsMeldung);
        }
        catch (Exception fehler)
        {
            FuegeDiagnoseHinzu("CAT", "Fehler", fehler.Message);
            FuegeCatMonitorHinzu("CAT", befehl, "-", fehler.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    /// <summary>
    /// Runs on whatever thread raises the audio event, so the shared measurement and sample buffer
    /// are changed only under the lock. Samples from every event are kept, but a new UI update is
    /// posted only when none is pending.
    /// </summary>
    private void AudioDienst_MessungEmpfangen(object? sender, AudioMessung messung)
    {
        lock (_audioMessungSync)
        {
            _neuesteAudioMessung = messung;
            _audioUiSamplePuffer.AddRange(messung.Samples);
            BegrenzeAudioUiSamplePuffer();
            if (_audioUiAktualisierungGeplant)
            {
                return;
            }

            _audioUiAktualisierungGeplant = true;
        }

        PlaneAudioUiAktualisierung();
    }

    /// <summary>
    /// Trimming starts only above the maximum and then keeps the newest samples down to the target
    /// size. For example, with 10 000 buffered and a target of 4 000, the oldest 6 000 are removed.
    /// </summary>
    private void BegrenzeAudioUiSamplePuffer()
    {
        if (_audioUiSamplePuffer.Count <= AudioUiMaxGepufferteSamples)
        {
            return;
        }

        _audioUiSamplePuffer.RemoveRange(0, _audioUiSamplePuffer.Count - AudioUiZielGepufferteSamples);
    }

    private void PlaneAudioUiAktualisierung()
    {
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                // The posted job waits until the update interval has passed since the last UI
                // refresh, which throttles refreshes to that interval however often measurements
                // arrive.
                var wartezeit = _letzteAudioUiAktualisierung + TimeSpan.FromMilliseconds(AudioUiAktualisierungIntervallMs) - DateTimeOffset.UtcNow;
                if (wartezeit > TimeSpan.Zero)
                {
                    await Task.Delay(wartezeit);
                }

                UebernehmeAudioMessungGedrosselt();
            }
            catch (Exception fehler)
            {
                // If the update fails, the pending flag is cleared here; otherwise no later
                // measurement would ever post another update.
                lock (_audioMessungSync)
                {
                    _audioUiAktualisierungGeplant = false;
                }

                StartFehlerProtokoll.NotiereFehler("Audio-UI", fehler);
            }
        }, DispatcherPriority.Background);
    }

    private void UebernehmeAudioMessungGedrosselt()
    {
        AudioMessung? messung;
        double[] uiSamples;
        // Latest measurement and buffered samples are taken and the buffer is emptied in one
        // locked step, and the pending flag is cleared so the next event can post again.
        lock (_audioMessungSync)
        {
            messung = _neuesteAudioMessung;
            uiSamples = _audioUiSamplePuffer.ToArray();
            _audioUiSamplePuffer.Clear();
            _audioUiAktualisierungGeplant = false;
        }

        if (messung is null)
        {
            return;
        }

        var zeitpunkt = DateTimeOffset.UtcNow;
        _letzteAudioUiAktualisierung = zeitpunkt;
        AudioPegel = messung.PegelProzent;
        AudioSpitzenwertProzent = (int)Math.Clamp(Math.Round(messung.Spitzenwert * 100), 0, 100);
        WasserfallSpektrum = messung.Spektrum;
        // Mark and space frequencies are mapped to waterfall bins on every refresh, so changed
        // tone settings show up without a new spectrum layout.
        WasserfallMarkBin = FrequenzZuWasserfallBin(MarkFrequenzHz);
        WasserfallSpaceBin = FrequenzZuWasserfallBin(SpaceFrequenzHz);
        AudioGain = _audioDienst.Gain;
        AudioStatus = $"Audioeingang aktiv: Pegel {messung.PegelProzent} %, Spitze {AudioSpitzenwertProzent} %.";
        AktualisiereKanalFreiStatusAusAudio();

        // The audio status tile is refreshed at most once per second, even when the level display
        // updates more often.
        if (zeitpunkt - _letzteAudioStatusKachelAktualisierung >= TimeSpan.FromSeconds(1))
        {
            _letzteAudioStatusKachelAktualisierung = zeitpunkt;
            AktualisiereStatusKachel("Audio", $"{messung.PegelProzent} %", messung.Spitzenwert > 0.9 ? "Clipping-Gefahr" : "Eingang aktiv");
        }

        // The drained samples are handed to the live-RX buffer, which is the input path for live
        // demodulation.
        AktualisiereLiveRxPuffer(uiSamples);
    }

    /// <summary>
    /// Updated at most once per second. The text only reports the setting and the current level;
    /// the level itself decides nothing here.
    /// </summary>
    private void AktualisiereKanalFreiStatusAusAudio()
    {
        var jetzt = DateTimeOffset.UtcNow;
        if (jetzt - _letzteKanalFreiAudioStatusAktualisierung < TimeSpan.FromSeconds(1))
        {
            return;
        }

        _letzteKanalFreiAudioStatusAktualisierung = jetzt;
        if (!KanalFreiPruefungAktiv)
        {
            KanalFreiStatus = "FB1-Kanalprüfung ist deaktiviert.";
            return;
        }

        KanalFreiStatus = Fb1HorchfensterAktiv
            ? $"FB1-Kanalprüfung aktiv: vor TX {Fb1HorchfensterSekunden} s Horchfenster; RX-Pegel {AudioPegel} % ist nur Anzeige."
            : $"FB1-Horchfenster aus: RX-Pegel {AudioPegel} % ist nur Anzeige.";
    }

    /// <summary>
    /// Tiles are matched by exact, case-sensitive title. A match is replaced with a new tile
    /// object, and an unknown title is appended.
    /// </summary>
    private void AktualisiereStatusKachel(string titel, string wert, string zusatz)
    {
        for (var index = 0; index < StatusKacheln.Count; index++)
        {
            if (StatusKacheln[index].Titel == titel)
            {
                StatusKacheln[index] = new StatusKachel(titel, wert, zusatz);
                return;
            }
        }

        StatusKacheln.Add(new StatusKachel(titel, wert, zusatz));
    }

    /// <summary>
    /// Newest entry at the top; above 80 entries the oldest are removed from the end.
    /// </summary>
    private void FuegeDiagnoseHinzu(string bereich, string status, string meldung)
    {
        Diagnose.Insert(0, new DiagnoseZeile(bereich, status, meldung));
        while (Diagnose.Count > 80)
        {
            Diagnose.RemoveAt(Diagnose.Count - 1);
        }
    }

    private void FuegeCatMonitorHinzu(string richtung, string befehl, string antwort, string ergebnis)
    {
        LetzterCatBefehl = $"{befehl} → {ergebnis}";
        // Timestamps use local time of day; answer and result share one column, separated by " ·
        // ".
        CatMonitor.Insert(0, new CatMonitorZeile(DateTime.Now.ToString("HH:mm:ss"), richtung, befehl, antwort + " · " + ergebnis));
        while (CatMonitor.Count > 40)
        {
            CatMonitor.RemoveAt(CatMonitor.Count - 1);
        }
    }

    private void FuegeAudioMonitorHinzu(string richtung, string aktion, string ergebnis)
    {
        AudioMonitor.Insert(0, new AudioMonitorZeile(DateTime.Now.ToString("HH:mm:ss"), richtung, aktion, ergebnis));
        while (AudioMonitor.Count > 40)
        {
            AudioMonitor.RemoveAt(AudioMonitor.Count - 1);
        }
    }

    /// <summary>
    /// Each packet row is also mirrored into the main RX or TX monitor.
    /// </summary>
    private void FuegePaketMonitorHinzu(string richtung, string sequenz, string status, string beschreibung)
    {
        var zeile = new PaketMonitorZeile(DateTime.Now.ToString("HH:mm:ss"), richtung, sequenz, status, beschreibung);
        PaketMonitor.Insert(0, zeile);
        FuegeHauptRxTxMonitorHinzu(zeile);
        // The row is also copied to the FB2 live log when status or description mention FB2, or
        // when the status contains "OK" or "Wiederholen" (all case-insensitive substring checks).
        if (status.Contains("FB2", StringComparison.OrdinalIgnoreCase)
            || beschreibung.Contains("FB2", StringComparison.OrdinalIgnoreCase)
            || status.Contains("OK", StringComparison.OrdinalIgnoreCase)
            || status.Contains("Wiederholen", StringComparison.OrdinalIgnoreCase))
        {
            FuegeFb2LiveEreignisHinzu($"Paket {richtung}", status, "Seq " + sequenz + ": " + beschreibung);
        }
        // The packet monitor is capped at 50 here, not by the RX/TX display limit.
        while (PaketMonitor.Count > 50)
        {
            PaketMonitor.RemoveAt(PaketMonitor.Count - 1);
        }
    }

    /// <summary>
    /// Only the directions "RX" and "TX" (ignoring case) are mirrored; rows with any other
    /// direction stay in the packet monitor only.
    /// </summary>
    private void FuegeHauptRxTxMonitorHinzu(PaketMonitorZeile zeile)
    {
        if (zeile.Richtung.Equals("RX", StringComparison.OrdinalIgnoreCase))
        {
            HauptRxMonitor.Insert(0, zeile);
            BegrenzeAnzeigeListe(HauptRxMonitor, MaxHauptRxTxAnzeige);
            return;
        }

        if (zeile.Richtung.Equals("TX", StringComparison.OrdinalIgnoreCase))
        {
            HauptTxMonitor.Insert(0, zeile);
            BegrenzeAnzeigeListe(HauptTxMonitor, MaxHauptRxTxAnzeige);
        }
    }

    /// <summary>
    /// Field-test events carry a full date in their timestamp, are also forwarded to the FB2 live
    /// log, and are capped at 40 entries. Both summary texts are then refreshed.
    /// </summary>
    private void FuegeFb2DirektFeldtestEintrag(string schritt, string status, string detail)
    {
        Fb2DirektFeldtestEreignisse.Insert(0, new Fb2DirektFeldtestZeile(
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            schritt,
            status,
            detail));
        FuegeFb2LiveEreignisHinzu(schritt, status, detail);

        while (Fb2DirektFeldtestEreignisse.Count > 40)
        {
            Fb2DirektFeldtestEreignisse.RemoveAt(Fb2DirektFeldtestEreignisse.Count - 1);
        }

        EinfachFb2FeldtestProtokollStatus = $"FB2-Protokoll: {Fb2DirektFeldtestEreignisse.Count} Ereignis(se) gesammelt.";
        EinfachFb2FeldtestProtokollDetail = string.IsNullOrWhiteSpace(_letzterFb2DirektFeldtestProtokollPfad)
            ? "Noch nicht gespeichert."
            : "Letzte Datei: " + _letzterFb2DirektFeldtestProtokollPfad;
    }

    /// <summary>
    /// When no mode is passed, the current two-station live mode name is used. Blank texts get
    /// fallback words, and the detail is shortened to 220 characters.
    /// </summary>
    private void FuegeFb2LiveEreignisHinzu(string quelle, string status, string detail, string modus = "")
    {
        var liveModus = string.IsNullOrWhiteSpace(modus)
            ? ErmittleFb2ZweiStationenLiveModusName()
            : modus.Trim();
        Fb2LiveEreignisse.Insert(0, new Fb2LiveEreignisZeile(
            DateTime.Now.ToString("HH:mm:ss"),
            BereinigeLiveText(quelle, "FB2"),
            BereinigeLiveText(status, "Info"),
            KuerzeText(BereinigeLiveText(detail, "kein Detail"), 220),
            liveModus));

        while (Fb2LiveEreignisse.Count > 80)
        {
            Fb2LiveEreignisse.RemoveAt(Fb2LiveEreignisse.Count - 1);
        }

        // The summary line uses the source and status text as passed in, not the cleaned versions
        // stored in the row.
        EinfachFb2LiveEreignisStatus = $"FB2-Live: {Fb2LiveEreignisse.Count} Ereignis(se), zuletzt {quelle} · {status}.";
    }
}
