/*
 * Turns the view model's live state into measurement records for station acceptance, the rig check
 * and audio calibration, hands them to static evaluators, and copies each result back into display
 * rows, a status tile and a diagnostics entry. It also builds and queues the first start packet,
 * picks the next due send job by priority rank, and runs the free-channel check before a
 * transmission. The channel check works in stages: configuration gates first, then an existing
 * channel lock, then a timed listen followed by a demodulation pass over captured RX audio. Its
 * result updates the fields the lock stage reads on the next call, so successive checks depend on
 * each other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Takes a snapshot of CAT, send-engine, audio and power state for the acceptance record. The
    /// safety verdict comes from PruefeSendesicherheit and its out detail is discarded.
    /// </summary>
    private StationsAbnahmeMesswerte ErzeugeStationsAbnahmeMesswerte(int? rxQualitaetProzent)
    {
        var sendesicherheit = PruefeSendesicherheit(out _);
        var catVerbunden = CatVerbunden;
        var sendemotorFreigegeben = SendemotorEchtePttFreigegeben;
        var virtuellerAudioausgangGewaehlt = AusgewaehlterAudioAusgang is not null;
        var eingangGewaehlt = AusgewaehlterAudioEingang is not null;
        var sendeleistungWatt = SendeleistungWatt;
        var maximaleProfilLeistungWatt = MaximaleProfilLeistungWatt;
        // A cached CAT snapshot can outlive the connection, so SWR and S-meter are read from it
        // only while CAT is connected and are null otherwise.
        var swr = CatVerbunden ? _letzteCatMomentaufnahme?.Swr : null;
        var smeter = CatVerbunden ? _letzteCatMomentaufnahme?.Smeter : null;

        return new StationsAbnahmeMesswerte(
            catVerbunden,
            sendemotorFreigegeben,
            sendesicherheit,
            virtuellerAudioausgangGewaehlt,
            eingangGewaehlt,
            sendeleistungWatt,
            maximaleProfilLeistungWatt,
            swr,
            smeter,
            AudioPegel,
            rxQualitaetProzent);
    }

    /// <summary>
    /// Reuses the measurements cached from the last acceptance run if there are any, and only
    /// otherwise builds them fresh. A signal quality of 0 or less counts as "no reading" and is
    /// passed as null. The finished protocol goes to the protocol store, which returns the JSON and
    /// HTML paths that are then shown and logged.
    /// </summary>
    private AbnahmeProtokollDateien SpeichereAbnahmeProtokollIntern(
        ushort? sequenznummer,
        StationsAbnahmeErgebnis ergebnis)
    {
        var messwerte = _letzteStationsAbnahmeMesswerte
                        ?? ErzeugeStationsAbnahmeMesswerte(
                            LetzteSignalQualitaetProzent > 0
                                ? LetzteSignalQualitaetProzent
                                : null);

        var protokoll = new StationsAbnahmeProtokoll(
            Guid.NewGuid().ToString("N"),
            DateTimeOffset.Now,
            ErmittleSoftwareVersion(),
            EigenesRufzeichen,
            LeitstationRufzeichen,
            "Yaesu FT-991A",
            CatVerbunden ? AusgewaehlterCatPort : "nicht verbunden",
            AusgewaehlteBaudrate,
            FrequenzAnzeige,
            BetriebsartAnzeige,
            sequenznummer,
            CatVerbunden && SendemotorEchtePttFreigegeben ? "CAT-PTT" : "Simulation",
            AusgewaehlterAudioEingang?.AnzeigeName ?? "nicht gewählt",
            AusgewaehlterAudioAusgang?.AnzeigeName ?? "nicht gewählt",
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            ergebnis.Gesamtstatus,
            ergebnis.Meldung,
            messwerte,
            ergebnis.Eintraege,
            BetriebsProbelaufSchritte.Select(schritt => new BetriebsProbelaufProtokollSchritt(
                schritt.Nummer,
                schritt.Name,
                schritt.Status,
                schritt.Ergebnis)).ToArray());

        var dateien = _abnahmeProtokollSpeicher.Speichere(protokoll);

        LetztesAbnahmeProtokoll = $"JSON: {dateien.JsonPfad} · HTML: {dateien.HtmlPfad}";
        FuegeDiagnoseHinzu(
            "Abnahme",
            "Protokoll",
            $"Abnahmeprotokoll gespeichert: {Path.GetFileName(dateien.JsonPfad)} und {Path.GetFileName(dateien.HtmlPfad)}.");
        // The quick-start and export summaries are refreshed after storing because they reflect
        // the newly written protocol.
        AktualisiereFeldtestKurzstart();
        AktualisiereFeldtestExportUebersichtGedrosselt();

        return dateien;
    }

    /// <summary>
    /// True only if the send window holds an entry with this sequence number whose status is
    /// Bestaetigt; a missing or unconfirmed sequence gives false.
    /// </summary>
    private bool IstArqSequenzBestaetigt(ushort sequenznummer)
    {
        return _arqSendefenster.Eintraege.Any(eintrag =>
            eintrag.Sequenznummer == sequenznummer &&
            eintrag.Status == ArqSendeStatus.Bestaetigt);
    }

    /// <summary>
    /// Replaces all start rows with the result's steps rather than merging them, and joins the
    /// caller's prefix and the result message with a single space.
    /// </summary>
    private void UebernehmeBetriebsstartErgebnis(BetriebsStartErgebnis ergebnis, string meldungsVorspann)
    {
        BetriebsStartSchritte.Clear();
        foreach (var schritt in ergebnis.Schritte)
        {
            BetriebsStartSchritte.Add(new BetriebsStartZeile(
                schritt.Bereich,
                BetriebsStartStatusKurztext(schritt.Status),
                schritt.Wert,
                schritt.Empfehlung));
        }

        var startStatus = BetriebsStartStatusKurztext(ergebnis.Gesamtstatus);
        // The trial-run release is derived from the same start result, so it always matches the
        // rows shown.
        var probelaufFreigabe = BetriebsStartAssistent.ErzeugeProbelaufFreigabe(ergebnis);
        BetriebsStartMeldung = $"{meldungsVorspann} {ergebnis.Meldung}";
        BetriebsStartNaechsteAktion = ergebnis.NaechsteAktion;
        BetriebsStartProbelaufFreigabe = probelaufFreigabe.Meldung;
        // Keeps the overall start status in a field so it can be used after this method returns.
        _letzterBetriebsstartStatus = ergebnis.Gesamtstatus;
        AktualisiereStatusKachel(
            "Start",
            startStatus,
            ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "Betriebsstart",
            startStatus,
            BetriebsStartMeldung);
        AktualisiereFeldtestKurzstart();
    }

    /// <summary>
    /// Builds the rig-check inputs. The local catVerbunden additionally requires a CAT snapshot,
    /// and it is passed next to the raw CatVerbunden property, so "connected but nothing read yet"
    /// stays distinguishable.
    /// </summary>
    private RigBetriebsPruefungErgebnis BewerteRigPruefung()
    {
        var (frequenzHz, frequenzText, frequenzPruefungFreigegeben) = ErmittlePruefbareFrequenz();
        var sendesicherheit = PruefeSendesicherheit(out _);
        var catVerbunden = CatVerbunden && _letzteCatMomentaufnahme is not null;
        // The displayed mode wins; the snapshot mode is used only when the display text is blank,
        // and "unbekannt" is the last fallback.
        var betriebsart = !string.IsNullOrWhiteSpace(BetriebsartAnzeige)
            ? BetriebsartAnzeige
            : _letzteCatMomentaufnahme?.Betriebsart ?? "unbekannt";
        // Only an exact, case-insensitive "DATA-USB" counts as data mode; "USB" or "DATA-LSB" give
        // false.
        var betriebsartDatenmodus = betriebsart.Equals("DATA-USB", StringComparison.OrdinalIgnoreCase);
        // "nicht lesbar" marks a missing CAT link, while "unbekannt" means connected but no tuner
        // value available.
        var tunerStatus = CatVerbunden
            ? _letzteCatMomentaufnahme?.TunerStatus ?? "unbekannt"
            : "nicht lesbar";

        return RigBetriebsPruefung.Bewerte(new RigBetriebsPruefungMesswerte(
            CatVerbunden,
            catVerbunden,
            CatVerbunden ? $"{AusgewaehlterCatPort} {AusgewaehlteBaudrate} Baud" : AusgewaehlterCatPort,
            frequenzHz,
            frequenzText,
            frequenzPruefungFreigegeben,
            betriebsart,
            betriebsartDatenmodus,
            SendeleistungWatt,
            MaximaleProfilLeistungWatt,
            sendesicherheit,
            SendemotorEchtePttFreigegeben,
            PttAktiv,
            CatVerbunden ? _letzteCatMomentaufnahme?.Smeter : null,
            CatVerbunden ? _letzteCatMomentaufnahme?.Swr : null,
            tunerStatus));
    }

    /// <summary>
    /// Same pattern as the start result: the rows are cleared and refilled, then the message, the
    /// next action, the status tile and the diagnostics are updated from one status text.
    /// </summary>
    private void UebernehmeRigPruefung(RigBetriebsPruefungErgebnis ergebnis, string meldungsVorspann)
    {
        RigPruefungZeilen.Clear();
        foreach (var eintrag in ergebnis.Eintraege)
        {
            RigPruefungZeilen.Add(new RigPruefungAnzeigeZeile(
                eintrag.Bereich,
                RigBetriebsStatusKurztext(eintrag.Status),
                eintrag.Wert,
                eintrag.Empfehlung));
        }

        var rigStatus = RigBetriebsStatusKurztext(ergebnis.Gesamtstatus);
        RigPruefungMeldung = $"{meldungsVorspann} {ergebnis.Meldung}";
        RigPruefungNaechsteAktion = ergebnis.NaechsteAktion;
        AktualisiereStatusKachel(
            "Rig-Prüfung",
            rigStatus,
            ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "Rig-Prüfung",
            rigStatus,
            RigPruefungMeldung);
    }

    /// <summary>
    /// Parses the entered frequency, checks it against the FB2 profile and lab mode, and describes
    /// its band-plan position. Any exception, from parsing or from the checks, yields a null
    /// frequency, an error text and no release instead of propagating.
    /// </summary>
    private (long? FrequenzHz, string Text, bool Freigegeben) ErmittlePruefbareFrequenz()
    {
        try
        {
            var frequenzHz = CatFrequenzFormatierer.ParseFrequenzHz(FrequenzEingabe);
            var profil = ErmittleFb2Betriebsprofil();
            var laborModus = ErmittleAusgewaehltenFb2LaborModus();
            var fb2Plan = Fb2Frequenzprofile.Pruefe(frequenzHz, profil, laborModus);
            var bandplan = AmateurfunkBandplan.BeschreibeFrequenz(frequenzHz);
            var freigegeben = fb2Plan.Freigegeben;

            return (
                frequenzHz,
                $"{CatFrequenzFormatierer.FormatiereHz(frequenzHz)} · {bandplan} · {Fb2Frequenzprofile.BeschreibePruefung(fb2Plan)}",
                freigegeben);
        }
        catch (Exception ex)
        {
            return (null, $"Frequenzfehler: {ex.Message}", false);
        }
    }

    /// <summary>
    /// Collects the audio calibration inputs. Signal quality 0 or less becomes null, and an RX
    /// frame counts as received whenever the last live RX frame text is not blank.
    /// </summary>
    private AudioKalibrierungErgebnis BewerteAudioKalibrierung()
    {
        var eingangGewaehlt = AusgewaehlterAudioEingang is not null;
        var ausgangGewaehlt = AusgewaehlterAudioAusgang is not null;
        var audioEingangAktiv = AudioEingangAktiv;
        var liveEmpfangAktiv = LiveZweiFskRxAktiv;
        var audioPegel = AudioPegel;
        var spitzenwertProzent = AudioSpitzenwertProzent;
        var kanalQualitaetProzent = LetzteSignalQualitaetProzent > 0
            ? LetzteSignalQualitaetProzent
            : (int?)null;
        var rxRahmenErhalten = !string.IsNullOrWhiteSpace(_letzterLiveRxRahmen);

        return AudioKalibrierungAssistent.Bewerte(new AudioKalibrierungMesswerte(
            eingangGewaehlt,
            ausgangGewaehlt,
            audioEingangAktiv,
            liveEmpfangAktiv,
            audioPegel,
            spitzenwertProzent,
            kanalQualitaetProzent,
            rxRahmenErhalten));
    }

    /// <summary>
    /// Refreshes the audio calibration rows and feeds the "Audio-RX" status tile, so the tile
    /// always reflects the most recent evaluation.
    /// </summary>
    private void UebernehmeAudioKalibrierung(AudioKalibrierungErgebnis ergebnis, string meldungsVorspann)
    {
        AudioKalibrierungZeilen.Clear();
        foreach (var eintrag in ergebnis.Eintraege)
        {
            AudioKalibrierungZeilen.Add(new AudioKalibrierungAnzeigeZeile(
                eintrag.Bereich,
                AudioKalibrierungStatusKurztext(eintrag.Status),
                eintrag.Wert,
                eintrag.Empfehlung));
        }

        var audioStatus = AudioKalibrierungStatusKurztext(ergebnis.Gesamtstatus);
        AudioKalibrierungMeldung = $"{meldungsVorspann} {ergebnis.Meldung}";
        AudioKalibrierungNaechsteAktion = ergebnis.NaechsteAktion;
        AktualisiereStatusKachel(
            "Audio-RX",
            audioStatus,
            ergebnis.NaechsteAktion);
        FuegeDiagnoseHinzu(
            "Audio-Kalibrierung",
            audioStatus,
            AudioKalibrierungMeldung);
    }

    /// <summary>
    /// Advances _sequenz, builds and encodes a chat packet, and records the encoded frame as
    /// LetzterPaketRahmen, which the listen window later compares against to recognise its own
    /// echo. The sequence number shown afterwards is read from the packet. X4 prints the checksum
    /// as four uppercase hex digits.
    /// </summary>
    private void BereiteBetriebsstartPaketVor()
    {
        _sequenz++;
        var inhalt = $"BETRIEBSSTART {EigenesRufzeichen}: Profil {ProfilName}, {FrequenzAnzeige}, {BetriebsartAnzeige}, Audio und Kanalwächter werden geprüft.";
        var paket = ErzeugeChatPaket(inhalt);
        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
        LetzterPaketRahmen = kodiert.RahmenText;
        PaketStatus = $"FB1 Betriebsstart Sequenz {paket.Sequenznummer}: {kodiert.RahmenText.Length} Zeichen, CRC {kodiert.Pruefsumme:X4}, sendebereit.";

        // Inserting at index 0 keeps the newest message at the top of the list.
        Nachrichten.Insert(0, new NachrichtenZeile(
            DateTime.Now.ToString("HH:mm:ss"),
            "TX",
            EigenesRufzeichen,
            LeitstationRufzeichen,
            "Routine",
            inhalt,
            "Betriebsstart vorbereitet",
            ""));

        // The type "Betriebsstart" and a status containing "bereit" are exactly what
        // FindeBetriebsstartSendeauftragIndex and IstSendeauftragFaellig look for. Acknowledgement
        // is required for this job.
        Sendewarteschlange.Insert(0, new SendeAuftrag(
            "Betriebsstart",
            LeitstationRufzeichen,
            $"Sequenz {paket.Sequenznummer}",
            "bereit zum Senden",
            kodiert.RahmenText,
            true,
            paket.Sequenznummer,
            "",
            "",
            ""));
        SendemotorStatus = $"Betriebsstart-Sequenz {paket.Sequenznummer} liegt sendebereit in der Warteschlange.";
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "Betriebsstart", "Erstes FB1-Paket für den geführten Betriebsstart vorbereitet.");
        FuegeDiagnoseHinzu("Betriebsstart", "FB1", $"Startpaket Sequenz {paket.Sequenznummer} vorbereitet: CRC {kodiert.Pruefsumme:X4}.");
    }

    /// <summary>
    /// Reuses an existing due start job. Only when none exists is a new packet prepared and the
    /// search repeated, and that second search can still return null if the new entry is not
    /// considered due.
    /// </summary>
    private int? StelleBetriebsstartSendeauftragSicher()
    {
        var index = FindeBetriebsstartSendeauftragIndex();
        if (index is not null)
        {
            return index;
        }

        BereiteBetriebsstartPaketVor();
        return FindeBetriebsstartSendeauftragIndex();
    }

    /// <summary>
    /// Rebuilds the trial-run list from the standard plan with every step set to "offen", so
    /// results from a previous run are discarded.
    /// </summary>
    private void SetzeAlleBetriebsProbelaufSchritteZurueck()
    {
        BetriebsProbelaufSchritte.Clear();
        foreach (var schritt in BetriebsProbelaufPlan.StandardSchritte)
        {
            BetriebsProbelaufSchritte.Add(new BetriebsProbelaufSchritt(
                schritt.Nummer,
                schritt.Name,
                "offen",
                schritt.Erwartung));
        }

        BetriebsProbelaufStatus = "Betriebs-Probelauf gestartet.";
        FuegeDiagnoseHinzu("Probelauf", "Start", "Ende-zu-Ende-Probelauf gestartet.");
    }

    /// <summary>
    /// An index outside the list is ignored. The step record is replaced through a with-expression
    /// instead of being changed in place, and the overall trial-run status takes the step's result
    /// text.
    /// </summary>
    private void SetzeBetriebsProbelaufSchritt(int index, string status, string ergebnis)
    {
        if (index < 0 || index >= BetriebsProbelaufSchritte.Count)
        {
            return;
        }

        BetriebsProbelaufSchritte[index] = BetriebsProbelaufSchritte[index] with
        {
            Status = status,
            Ergebnis = ergebnis
        };
        BetriebsProbelaufStatus = ergebnis;
    }

    /// <summary>
    /// Marks only the first step whose status is "läuft"; if no step is running, nothing changes.
    /// </summary>
    private void MarkiereLaufendenBetriebsProbelaufSchrittAlsFehler(string meldung)
    {
        for (var index = 0; index < BetriebsProbelaufSchritte.Count; index++)
        {
            if (BetriebsProbelaufSchritte[index].Status == "läuft")
            {
                SetzeBetriebsProbelaufSchritt(index, "Fehler", meldung);
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds the dry-run rows from a fresh report. Any exception is turned into status text so
    /// that the command never throws into the UI.
    /// </summary>
    [RelayCommand]
    private void AktualisiereSendeTrockenlauf()
    {
        try
        {
            var bericht = ErzeugeSendeTrockenlaufBericht();
            SendeTrockenlaufZeilen.Clear();
            foreach (var zeile in bericht.Zeilen)
            {
                SendeTrockenlaufZeilen.Add(new SendeTrockenlaufZeile(
                    zeile.Reihenfolge,
                    zeile.Typ,
                    zeile.Ziel,
                    zeile.Klasse,
                    zeile.Rang.ToString(CultureInfo.InvariantCulture),
                    zeile.Entscheidung,
                    zeile.Kanalregel,
                    zeile.NaechsteAktion));
            }

            SendeTrockenlaufStatus = $"{bericht.Status}: {bericht.Kurzfassung} Nächster Schritt: {bericht.NaechsteAktion}";
        }
        catch (Exception ex)
        {
            SendeTrockenlaufStatus = "Paketwarteschlange-Trockenlauf nicht möglich: " + ex.Message;
        }
    }

    /// <summary>
    /// The channel counts as quiet only if the check is enabled, PTT is off and the lock time has
    /// passed; the comparison uses UTC to match how the listen window reads the lock. Listening
    /// readiness additionally needs the listen window and the audio input to be active.
    /// </summary>
    private SendeauftragTrockenlaufBericht ErzeugeSendeTrockenlaufBericht()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var kanalRuhig = KanalFreiPruefungAktiv && !PttAktiv && _fb1KanalGesperrtBis <= jetzt;
        var fb1Horchbereit = KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && AudioEingangAktiv;

        return SendeauftragPriorisierung.ErzeugeTrockenlauf(
            Sendewarteschlange.Select(auftrag => new SendeauftragTrockenlaufEingabe(
                auftrag.Typ,
                auftrag.Ziel,
                auftrag.Inhalt,
                auftrag.Status,
                auftrag.RahmenText,
                auftrag.AckErforderlich,
                auftrag.Sequenznummer)),
            kanalRuhig,
            fb1Horchbereit,
            PttAktiv,
            KanalFreiPruefungAktiv);
    }

    /// <summary>
    /// Scores every queue entry, keeps only due entries, and orders them by ascending rank, with
    /// queue position breaking ties. For example, due jobs at index 0 with rank 2 and at index 3
    /// with rank 1 give index 3. As a side effect SendeplanStatus is set whether or not a job is
    /// found.
    /// </summary>
    private int? FindeNaechstenSendeauftragIndex()
    {
        var kandidaten = Enumerable.Range(0, Sendewarteschlange.Count)
            .Select(index => (
                Index: index,
                Auftrag: Sendewarteschlange[index],
                Prioritaet: SendeauftragPriorisierung.Bewerte(
                    Sendewarteschlange[index].Typ,
                    Sendewarteschlange[index].RahmenText,
                    Sendewarteschlange[index].AckErforderlich,
                    Sendewarteschlange[index].Status)))
            .Where(kandidat => IstSendeauftragFaellig(kandidat.Auftrag))
            .OrderBy(kandidat => kandidat.Prioritaet.Rang)
            .ThenBy(kandidat => kandidat.Index)
            .ToArray();

        if (kandidaten.Length == 0)
        {
            SendeplanStatus = "Sendeplan bereit: keine sendefähigen FB1-/FB2-Rahmen in der Warteschlange.";
            return null;
        }

        var naechster = kandidaten[0];
        SendeplanStatus = $"Nächster Auftrag: {naechster.Auftrag.Typ} an {naechster.Auftrag.Ziel} · {naechster.Auftrag.ModusAnzeige} · {naechster.Prioritaet.AnzeigeText}.";
        return naechster.Index;
    }

    /// <summary>
    /// Returns the position of the first due job whose type is "Betriebsstart" (compared
    /// case-insensitively), or null when there is none.
    /// </summary>
    private int? FindeBetriebsstartSendeauftragIndex()
    {
        var indexe = Enumerable.Range(0, Sendewarteschlange.Count)
            .Where(index =>
                Sendewarteschlange[index].Typ.Equals("Betriebsstart", StringComparison.OrdinalIgnoreCase) &&
                IstSendeauftragFaellig(Sendewarteschlange[index]))
            .ToArray();
        return indexe.Length > 0 ? indexe[0] : null;
    }

    /// <summary>
    /// A job is due only if its frame starts with one of the three known prefixes and its status
    /// contains "bereit", "Wiederholung" or "freien Kanal", case-insensitively. A job with the
    /// status "gesendet", for example, is not due.
    /// </summary>
    private static bool IstSendeauftragFaellig(SendeAuftrag auftrag)
    {
        if (!IstFb1Sendeauftrag(auftrag) && !IstFb2Sendeauftrag(auftrag) && !IstFb2lSendeauftrag(auftrag))
        {
            return false;
        }

        return auftrag.Status.Contains("bereit", StringComparison.OrdinalIgnoreCase) ||
               auftrag.Status.Contains("Wiederholung", StringComparison.OrdinalIgnoreCase) ||
               auftrag.Status.Contains("freien Kanal", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstFb1Sendeauftrag(SendeAuftrag auftrag)
    {
        return auftrag.RahmenText.StartsWith("FB1|", StringComparison.Ordinal);
    }

    /// <summary>
    /// The prefixes include the trailing pipe, so an "FB2L|" frame is not matched by this FB2
    /// check.
    /// </summary>
    private static bool IstFb2Sendeauftrag(SendeAuftrag auftrag)
    {
        return auftrag.RahmenText.StartsWith("FB2|", StringComparison.Ordinal);
    }

    private static bool IstFb2lSendeauftrag(SendeAuftrag auftrag)
    {
        return auftrag.RahmenText.StartsWith("FB2L|", StringComparison.Ordinal);
    }

    /// <summary>
    /// The gates are checked in a fixed order: check disabled, PTT already active, listen window
    /// disabled. Each gate returns "not free" with its own message and refreshes the quick start.
    /// Only when all gates pass does the listen window actually run.
    /// </summary>
    private async Task<KanalPruefungErgebnis> PruefeKanalFreiVorSendungAsync(SendeAuftrag auftrag)
    {
        if (!KanalFreiPruefungAktiv)
        {
            KanalFreiStatus = "Kanal nicht freigegeben: FB2-/FB2L-Kanalprüfung ist deaktiviert.";
            AktualisiereFeldtestKurzstart();
            return new KanalPruefungErgebnis(
                false,
                "Kanal nicht freigegeben: FB2-/FB2L-Kanalprüfung ist deaktiviert.");
        }

        if (PttAktiv)
        {
            KanalFreiStatus = "Kanal nicht frei: PTT ist bereits aktiv.";
            AktualisiereFeldtestKurzstart();
            return new KanalPruefungErgebnis(false, "Kanal nicht frei: PTT ist bereits aktiv.");
        }

        if (!Fb1HorchfensterAktiv)
        {
            KanalFreiStatus = "Kanal nicht freigegeben: FB2-/FB2L-Horchfenster ist deaktiviert; RX-Pegel wird nicht als Ersatzprüfung genutzt.";
            Fb1HorchfensterStatus = "Kanal nicht freigegeben: FB2-/FB2L-Horchfenster ist deaktiviert; RX-Pegel wird nicht als Ersatzprüfung genutzt.";
            AktualisiereFeldtestKurzstart();
            return new KanalPruefungErgebnis(
                false,
                "Kanal nicht freigegeben: FB2-/FB2L-Horchfenster ist deaktiviert; RX-Pegel wird nicht als Ersatzprüfung genutzt.");
        }

        var ergebnis = await PruefeFb1HorchfensterAsync(auftrag);
        KanalFreiStatus = ergebnis.Meldung;
        AktualisiereFeldtestKurzstart();
        return ergebnis;
    }

    /// <summary>
    /// While a lock is active, the lock applies only if the job's frame differs from the last frame
    /// heard. If they are the same, the lock is skipped and a new listen follows.
    /// </summary>
    private async Task<KanalPruefungErgebnis> PruefeFb1HorchfensterAsync(SendeAuftrag auftrag)
    {
        var jetzt = DateTimeOffset.UtcNow;
        if (_fb1KanalGesperrtBis > jetzt &&
            !_letztesFb1HorchfensterRahmen.Equals(auftrag.RahmenText, StringComparison.Ordinal))
        {
            // If the last signal heard came from our own callsign, it was our own echo, so the
            // lock is ignored and the channel is reported free.
            if (_letztesFb1SignalAbsender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            {
                var meldung = "FB2-/FB2L-Horchfenster frei: zuletzt gehört war eigenes " + _letztesKanalwaechterSignalTyp + "-Echo.";
                Fb1HorchfensterStatus = meldung;
                return new KanalPruefungErgebnis(true, meldung);
            }

            // The remaining lock time is rounded up to whole seconds, so 2.3 s left shows as 3 s.
            KanalwaechterRestzeitSekunden = Math.Max(1, (int)Math.Ceiling((_fb1KanalGesperrtBis - jetzt).TotalSeconds));
            var blockierungsmeldung = FunkbrueckeFeldtestDiagnose.ErzeugeKurzmeldung(
                FeldtestDiagnoseStoerung.KanalBelegt,
                $"Restwartezeit {KanalwaechterRestzeitSekunden} s.");
            Fb1HorchfensterStatus = blockierungsmeldung;
            return new KanalPruefungErgebnis(false, blockierungsmeldung);
        }

        // Without an active audio input the channel cannot be checked, so it is reported as not
        // free rather than assumed free.
        if (!AudioEingangAktiv)
        {
            var meldung = FunkbrueckeFeldtestDiagnose.ErzeugeKurzmeldung(
                FeldtestDiagnoseStoerung.KanalNichtPruefbar,
                "");
            Fb1HorchfensterStatus = meldung;
            return new KanalPruefungErgebnis(false, meldung);
        }

        // The listen time is clamped to 1–15 s, so a setting of 30 listens 15 s and a setting of 0
        // listens 1 s. The await keeps the caller responsive during the wait.
        var dauer = Math.Clamp(Fb1HorchfensterSekunden, 1, 15);
        Fb1HorchfensterStatus = $"Höre {dauer} s auf gültige FB2-/FB2L- und Legacy-FB1-Rahmen vor {auftrag.Typ}; RX-Pegel wird ignoriert.";
        await Task.Delay(TimeSpan.FromSeconds(dauer));

        // Requests a snapshot 8 longer than the listen time. With 48000 as the demodulator's rate,
        // fewer than 48000 entries is less than one second of audio, which is too little for a
        // frame, so the channel is treated as free.
        var buffer = ErzeugeFb1HorchfensterSnapshot(dauer + 8);
        if (buffer.Length < 48000)
        {
            var meldung = "FB2-/FB2L-Horchfenster frei: zu wenig RX-Audio für einen Rahmen, kein gültiger Rahmen erkannt.";
            Fb1HorchfensterStatus = meldung;
            return new KanalPruefungErgebnis(true, meldung);
        }

        // The modem settings are copied into locals before Task.Run, so the background
        // demodulation uses fixed values and does not read view-model properties.
        var baudrate = ModemBaudrate;
        var markHz = MarkFrequenzHz;
        var spaceHz = SpaceFrequenzHz;
        var suchbereichHz = RxFrequenzSuchbereichHz;
        var suchschrittHz = RxFrequenzSuchschrittHz;
        var demodulation = await Task.Run(() => _modem
            .DemoduliereFb1RahmenMitTaktsuche(buffer, baudrate, markHz, spaceHz, 48000,
                frequenzSuchbereichHz: suchbereichHz, frequenzSchrittHz: suchschrittHz));

        // If no FB1 packet was decoded, the decoded text gets a chance as an FB2 signal, whose
        // result is used when that succeeds. Otherwise the channel is free; the RX level is
        // deliberately not used as a substitute check.
        if (!demodulation.Erfolgreich || demodulation.Paket is null || string.IsNullOrWhiteSpace(demodulation.RahmenText))
        {
            if (VersucheVerarbeiteFb2HorchfensterSignal(demodulation.Text, auftrag, out var fb2Ergebnis))
            {
                return fb2Ergebnis!;
            }

            var meldung = $"FB2-/FB2L-Horchfenster frei: kein gültiger FB2-, FB2L- oder Legacy-FB1-Rahmen erkannt. RX-Pegel {AudioPegel} % wird nicht bewertet.";
            Fb1HorchfensterStatus = meldung;
            return new KanalPruefungErgebnis(true, meldung);
        }

        // A frame from our own callsign that matches the last sent frame or this job's frame is
        // treated as an echo and does not block the channel.
        if (demodulation.Paket.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase) &&
            (demodulation.RahmenText.Equals(LetzterPaketRahmen, StringComparison.Ordinal) ||
             demodulation.RahmenText.Equals(auftrag.RahmenText, StringComparison.Ordinal)))
        {
            var meldung = $"FB2-/FB2L-Horchfenster frei: eigenes Legacy-FB1-Echo Sequenz {demodulation.Paket.Sequenznummer} ignoriert.";
            Fb1HorchfensterStatus = meldung;
            return new KanalPruefungErgebnis(true, meldung);
        }

        // Records the time, frame and sender of a foreign frame; the lock branch at the top of
        // this method compares against these fields on the next call.
        _letztesFb1SignalGehoert = DateTimeOffset.UtcNow;
        _letztesFb1HorchfensterRahmen = demodulation.RahmenText;
        _letztesFb1SignalAbsender = demodulation.Paket.Absender;

        var sperrmeldung = FunkbrueckeFeldtestDiagnose.ErzeugeKurzmeldung(
            FeldtestDiagnoseStoerung.KanalBelegt,
            $"Sequenz {demodulation.Paket.Sequenznummer} von {demodulation.Paket.Absender} gehört.");
        Fb1HorchfensterStatus = sperrmeldung;
        // Each distinct frame is passed to demodulation processing only once, so hearing the same
        // frame again does not process it twice. The channel is then reported busy.
        if (demodulation.RahmenText != _letzterLiveRxRahmen)
        {
            _letzterLiveRxRahmen = demodulation.RahmenText;
            UebernehmeDemodulationsErgebnis(demodulation);
        }
        return new KanalPruefungErgebnis(false, sperrmeldung);
    }
}
