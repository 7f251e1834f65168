using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Netz;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Sets the four static readonly fields before any instance uses them. The two patterns are
    /// the ones the field-test short start uses for packet IDs ("Paket-ID 4711", "M-002") and call
    /// signs ("DL1ABC", "N0CALL/P"); profile JSON is written like ProfilSpeicher writes it.
    /// </summary>
    static MainWindowViewModel()
    {
        // Matches a packet reference in one of two forms. In the first, one of the words Paket-ID
        // (hyphen, space or nothing between the parts), Paketkennung, Sequenz, Seq or Datei-ID
        // comes first. Then come optional spaces, an optional ':', '#' or '=', more optional
        // spaces and 1 to 32 letters, digits, '-', '.', '_' or '/'. "Paket-ID 4711" and "seq#A7"
        // both match. The second form is one of the letters M, F, K or P, a hyphen and digits, so
        // "M-002" matches and "X-002" does not. IgnoreCase lets lower-case keywords match as well.
        NachversuchPaketkennungRegex = new Regex(
            @"\b(?:Paket[- ]?ID|Paketkennung|Sequenz|Seq|Datei[- ]?ID)\s*[:#=]?\s*[-A-Z0-9._/]{1,32}\b|\b(?:M|F|K|P)-\d+\b",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        // Matches call-sign-like tokens: one to three letters, one digit, one to four letters,
        // then optionally a slash and a suffix of letters or digits. "DL1ABC" splits into DL, 1
        // and ABC, and "N0CALL/P" into N, 0, CALL and /P. Because of IgnoreCase, "dl1abc" matches
        // too. The word boundaries at both ends stop it from matching inside a longer word such as
        // "XDL1ABCDEFG", where a letter directly follows the longest allowed tail.
        NachversuchRufzeichenRegex = new Regex(
            @"\b[A-Z]{1,3}\d[A-Z]{1,4}(?:/[A-Z0-9]+)?\b",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        ProfilJsonOptionen = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true
        };
        // The short-start plan is built once per process. Because the static constructor finishes
        // before the first instance constructor runs, FeldtestKurzstartPlan is already set when
        // the instance constructor copies its Kurzstatus and Sicherheitsregel into fields.
        FeldtestKurzstartPlan = FunkbrueckeFeldtestKurzstart.ErzeugeStandardplan();
    }

    /// <summary>
    /// Runs in a fixed order. Services and stores come first, then the private tables, counters and
    /// timestamps, then the starting values of the observable fields and bound collections, and
    /// last the timers, event hooks and startup texts. Later steps read what earlier ones set. For
    /// example, the profile fields must be set before AktualisiereStationskennungAusProfil runs,
    /// and Sendewarteschlange must exist before its CollectionChanged hook is attached. Moving a
    /// block upward can therefore reach a field that is still null or not yet at its default.
    /// </summary>
    public MainWindowViewModel()
    {
        // The CAT, audio and modem objects are created directly and without arguments, so this
        // constructor fixes which concrete classes the view model talks to. Using another radio or
        // audio back end means changing these lines.
        _catSteuerung = new YaesuCatSteuerung();
        _audioDienst = new WindowsAudioDienst();
        _modem = new ZweiFskModemExperiment();
        // The FB2 lab transfer and the live RX audio buffer are also created here without
        // arguments, before any audio event is hooked further down.
        _fb2LaborUebertragung = new Fb2LaborUebertragung();
        _fb2LiveRxAudioPuffer = new Fb2LiveRxAudioPuffer();
        // Each store gets the folder from its own ErmittleDatenOrdner() call. The result is not
        // kept in a local variable, so that method runs once per store. Whatever it returns on
        // each call decides where that store's files go.
        _abnahmeProtokollSpeicher = new AbnahmeProtokollSpeicher(ErmittleDatenOrdner());
        _fb2RxPruefberichtSpeicher = new Fb2RxPruefberichtSpeicher(ErmittleDatenOrdner());
        _fb2RxAudioAufnahmeSpeicher = new Fb2RxAudioAufnahmeSpeicher(ErmittleDatenOrdner());
        _fb2MvpArtefaktSpeicher = new Fb2MvpArtefaktSpeicher(ErmittleDatenOrdner());
        _fb2MvpSendeauftragSpeicher = new Fb2MvpSendeauftragSpeicher(ErmittleDatenOrdner());
        _fb2MvpQsoProtokollSpeicher = new Fb2MvpQsoProtokollSpeicher(ErmittleDatenOrdner());
        _fb2MvpFeldtestAbnahmeProtokollSpeicher = new Fb2MvpFeldtestAbnahmeProtokollSpeicher(ErmittleDatenOrdner());
        _fb2FeldnachweisSpeicher = new Fb2FeldnachweisSpeicher(ErmittleDatenOrdner());
        _fb2RxWavWiederanalyseVergleichSpeicher = new Fb2RxWavWiederanalyseVergleichSpeicher(ErmittleDatenOrdner());
        // Unlike its neighbours, the FB1 message archive gets a full file path rather than a
        // folder. Path.Combine joins the data folder with "funkbruecke.db" and inserts a directory
        // separator when the folder string does not already end in one.
        _fb1ArchivSpeicher = new Fb1MeldungsArchivSpeicher(Path.Combine(ErmittleDatenOrdner(), "funkbruecke.db"));
        _fb1ArchivExportSpeicher = new Fb1ArchivExportSpeicher(ErmittleDatenOrdner());
        _feldtestExportSpeicher = new FeldtestExportSpeicher(ErmittleDatenOrdner());
        _feldtestBerichtSpeicher = new FeldtestBerichtSpeicher(ErmittleDatenOrdner());
        _feldtestStartmappeSpeicher = new FeldtestStartmappeSpeicher(ErmittleDatenOrdner());
        _feldtestBerichtEntwurfSpeicher = new FeldtestBerichtEntwurfSpeicher(ErmittleDatenOrdner());
        _feldtestMehrstationsErgebnisSpeicher = new FeldtestMehrstationsErgebnisSpeicher(ErmittleDatenOrdner());
        _profilSpeicher = new ProfilSpeicher(ErmittleDatenOrdner());
        _vorlagenSpeicher = new VorlagenSpeicher(ErmittleDatenOrdner());
        _meshTabelleSpeicher = new MeshTabelleSpeicher(ErmittleDatenOrdner());
        _meshKartenSpeicher = new MeshKartenSpeicher(ErmittleDatenOrdner());
        _meshAusgangskorbSpeicher = new MeshAusgangskorbSpeicher(ErmittleDatenOrdner());
        // The FB2L web map publisher is built without a data folder argument, unlike the stores
        // around it.
        _fb2lWebKartenPublisher = new Fb2lWebKartenPublisher();
        _dateiSendePufferSpeicher = new DateiSendePufferSpeicher(ErmittleDatenOrdner());
        // The ARQ window is created with an 8-second timeout and 3 as its second argument. The
        // same 8 and 3 are written again further down, as arqTimeoutSekunden, as
        // arqMaximaleWiederholungen and inside the arqStatus text. Those copies are separate
        // literals, so changing the window here leaves the displayed numbers at 8 and 3 unless
        // they are edited too.
        _arqSendefenster = new ArqSendefenster(TimeSpan.FromSeconds(8), 3);
        _dateiChunkSammler = new DateiChunkSammler();
        // The file tables use StringComparer.OrdinalIgnoreCase, so keys that differ only in letter
        // case, such as "Datei-A" and "datei-a", reach the same entry. Ordinal comparison does not
        // depend on the machine's culture settings. The four string-keyed file tables hold chunk
        // payload lists, sets of int chunk indexes, sender strings and mesh return-path strings.
        _dateiSendePuffer = new Dictionary<string, IReadOnlyList<DateiChunkNutzlast>>(StringComparer.OrdinalIgnoreCase);
        _dateiTxGesendeteChunks = new Dictionary<string, HashSet<int>>(StringComparer.OrdinalIgnoreCase);
        _dateiAbsender = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        _dateiMeshRueckwege = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Mesh file packet observations and station profile short packets use the same
        // case-insensitive string keys. A key written in different case therefore maps to the one
        // existing entry instead of adding a second.
        _meshDateiPakete = new Dictionary<string, MeshDateiPaketBeobachtung>(StringComparer.OrdinalIgnoreCase);
        // A collection expression ([]) creates an empty instance of the field's declared type.
        // Nothing in this constructor adds to these lists.
        _meshGelernteLinks = [];
        _meshStationsProfile = new Dictionary<string, MeshStationsProfilKurzpaket>(StringComparer.OrdinalIgnoreCase);
        _fb2LaborEreignisVerlauf = [];
        _fb2RxWavWiederanalyseVergleichEintraege = [];
        _fb2RxWavPruefberichtReferenzen = [];
        _meshAusgangskorbEintraege = [];
        // The packet memory keeps entries for 45 minutes and holds at most 600 of them. The 45
        // appears again as meshDuplikatMerkerMinuten and inside the meshDuplikatStatus text. All
        // three are separate literals, so the shown duration matches this argument only while the
        // three are changed together.
        _meshPaketMerker = new MeshPaketMerker(
            TimeSpan.FromMinutes(45),
            maximaleEintraege: 600);
        _letzterFeldtestBetaGekoppelterTestmodus = [];
        // Both hand-over fields start as string.Empty rather than null, so later reads can compare
        // or concatenate them without a null check.
        _funkarbeitspunktUebernahmeZielEingabefeld = string.Empty;
        _funkarbeitspunktUebernahmeTextbaustein = string.Empty;
        // Multi-station results are keyed by int with the default comparer, unlike the
        // string-keyed tables around it.
        _mehrstationsFeldtestErgebnisse = new Dictionary<int, FunkbrueckeMehrstationsFeldtestErgebnis>();
        // Finished Nachversuch sources are kept in a case-insensitive set. Adding a source that
        // differs from a stored one only in letter case makes HashSet.Add return false and stores
        // nothing.
        _feldtestBetaLiveNachversuchErledigteQuellen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Mesh status sequences, neighbour-mode negotiation times and neighbour mode states are
        // three separate tables with case-insensitive string keys. Nothing here links their
        // entries to each other.
        _meshStatusSequenzen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        _fb2NachbarModusAushandlungen = new Dictionary<string, DateTimeOffset>(StringComparer.OrdinalIgnoreCase);
        _fb2NachbarModi = new Dictionary<string, Fb2NachbarModusStand>(StringComparer.OrdinalIgnoreCase);
        _fb2ProduktivNachweise = [];
        _fb2StationsProduktivNachweise = [];
        // Three counters start at fixed values that are unrelated to each other: the send sequence
        // at 42, the receive sequence at 810 and the mesh status sequence at 100. Each is its own
        // field, so changing one start value does not move the others.
        _sequenz = 42;
        _rxSequenz = 810;
        _meshStatusSequenz = 100;
        // DateTimeOffset.MinValue marks these moments as not yet reached. It lies before any real
        // timestamp, so comparing it with DateTimeOffset.UtcNow always finds it earlier. UtcNow
        // minus MinValue still fits in a TimeSpan, but subtracting any positive TimeSpan from
        // MinValue itself throws ArgumentOutOfRangeException.
        _letzteTatsaechlicheSendung = DateTimeOffset.MinValue;
        _letzteMeshBake = DateTimeOffset.MinValue;
        // _naechsteMeshBake is set to MinValue here and replaced near the end of the constructor
        // with a randomized time, after the timers have been created.
        _naechsteMeshBake = DateTimeOffset.MinValue;
        _letzteFb2lWebSendung = DateTimeOffset.MinValue;
        _naechsterAutomatischerSendeversuch = DateTimeOffset.MinValue;
        _naechsterKanalwaechterSendeversuch = DateTimeOffset.MinValue;
        // The FB1 channel block and the last heard FB1 signal also start at MinValue. A "blocked
        // until" time of MinValue is already in the past at any current clock reading.
        _fb1KanalGesperrtBis = DateTimeOffset.MinValue;
        _letztesFb1SignalGehoert = DateTimeOffset.MinValue;
        _liveRxSamples = [];
        // A plain object made only for synchronisation around audio measurement data. It is
        // created before the MessungEmpfangen event is hooked at the end of the constructor, so it
        // is never null once measurements can arrive through that hook.
        _audioMessungSync = new object();
        // The audio UI buffer and the throttle timestamps for audio, status tiles, channel-free
        // status and live RX evaluation start empty or at MinValue. No earlier update is recorded
        // for any of them.
        _audioUiSamplePuffer = [];
        _letzteAudioUiAktualisierung = DateTimeOffset.MinValue;
        _letzteAudioStatusKachelAktualisierung = DateTimeOffset.MinValue;
        _letzteKanalFreiAudioStatusAktualisierung = DateTimeOffset.MinValue;
        _letzteLiveRxAuswertung = DateTimeOffset.MinValue;
        _letzteFb2DauerRxAuswertung = DateTimeOffset.MinValue;
        _letzteFeldtestKurzstartNebenaktualisierung = DateTimeOffset.MinValue;
        _letzteFeldtestExportNebenaktualisierung = DateTimeOffset.MinValue;
        _meldungsarchivAktualisierungFaelligAb = DateTimeOffset.MinValue;
        // The last-frame and last-sender fields start as empty strings, not null, so they can be
        // compared with a newly received frame without a null check.
        _letzterLiveRxRahmen = string.Empty;
        _letzterFb2DauerRxRahmen = string.Empty;
        _letztesFb1HorchfensterRahmen = string.Empty;
        _letztesFb1SignalAbsender = string.Empty;
        // The channel-watch signal type starts as "FB1", before any signal has been heard.
        _letztesKanalwaechterSignalTyp = "FB1";
        _fb2RxWavMarkierteProtokollId = string.Empty;
        // The capture RX mode starts at "AUTO", and the measurement-run action text says that no
        // run has been operated yet.
        _fb2MvpLetzteCaptureRxModus = "AUTO";
        _fb2MvpCaptureMesslaufLetzteAktion = "noch keine Messlauf-Bedienung";
        _fb2MvpLetztesTrockenlaufProtokollPfad = string.Empty;
        _letzterFb2MvpSendeauftragJsonPfad = string.Empty;
        // _fb2MvpProduktiverTxBleibtGesperrt starts true. This matches the "produktiver TX:
        // gesperrt" wording in fb2MvpBetriebsfreigabeBereit and fb2MvpRxNachweisBereit set further
        // down, although those strings are literals and are not built from this flag.
        _fb2MvpProduktiverTxBleibtGesperrt = true;
        _fb2MvpLetzterGegenstationsRxRahmenText = string.Empty;
        _fb2MvpLetzterGegenstationsRxQuelle = "noch kein FB2-Paketrahmen";
        _fb2MvpLetzterRueckmeldungRxRahmenText = string.Empty;
        _fb2MvpLetzterRueckmeldungRxQuelle = "noch kein FB2-ACK/NACK-Steuerrahmen";
        // The QSO assistant step number is the two-character string "01", not an int, so its
        // leading zero is kept as text.
        _fb2MvpQsoAssistentNaechsterSchrittNummer = "01";
        _letzterEinfachFb2RxPaketSchluessel = string.Empty;
        // The four FB2 direct tables all use ushort keys, with values from 0 to 65535. They hold
        // open orders, open frames, the time each became open and repeat counts. The constructor
        // creates all four empty and adds no entries.
        _fb2DirektOffeneAuftraege = new Dictionary<ushort, SendeAuftrag>();
        _fb2DirektOffeneRahmen = new Dictionary<ushort, Fb2Rahmen>();
        _fb2DirektOffeneSeit = new Dictionary<ushort, DateTimeOffset>();
        _fb2DirektWiederholungen = new Dictionary<ushort, int>();
        _fb2DirektTimeoutsGelernt = [];
        // The RX pipeline memory is created with no arguments, next to the empty learned-timeout
        // list.
        _fb2RxPipelineMerker = new Fb2RxPipelineMerker();
        _letzterFb2DirektWiederholungsgrund = string.Empty;
        _letzterFb2DirektFeldtestProtokollPfad = string.Empty;
        _letzterFb2LiveRxPraxisSchluessel = string.Empty;
        _letzterFb2ZweiStationenLivePraxisSchluessel = string.Empty;
        // Exchange files already read are recorded case-insensitively, so two paths that differ
        // only in letter case count as one file.
        _fb2DirektGeleseneAustauschdateien = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        _letzteFb2DirektAustauschExportDatei = string.Empty;
        _letzteFb2DirektAustauschImportDatei = string.Empty;
        // The last operational-start result begins as BetriebsStartStatus.Warnung, not a passing
        // state, because no start check has run yet.
        _letzterBetriebsstartStatus = BetriebsStartStatus.Warnung;
        // _startNachladungLaeuft is true from here on. While it stays true, the Sendewarteschlange
        // change handler hooked at the end of the constructor returns at once, so queue changes
        // during startup loading start no send planning. Nothing in this constructor sets the flag
        // back to false.
        _startNachladungLaeuft = true;
        // Lower-case names are written as fields, while the later PascalCase writes such as
        // CatStatus go through properties. A field write raises no PropertyChanged event. During
        // construction nothing outside this constructor can have subscribed yet, so no change
        // notification is needed here.
        pttBeschriftung = "PTT bereit";
        // The CAT text names COM3 and 38,400 baud as literals, and ausgewaehlterCatPort and
        // ausgewaehlteBaudrate hold the same values as separate literals. 38400 is also one of the
        // Baudraten entries, so the selected rate matches an item in that list.
        catStatus = "CAT bereit: FT-991A an COM3, 38.400 Baud";
        catSchaltflaechenText = "Verbinden";
        ausgewaehlterCatPort = "COM3";
        ausgewaehlteBaudrate = 38400;
        // The frequency input is the plain hertz string "14109500", and the display shows the same
        // value grouped with dots as "14.109.500 Hz". Neither is derived from the other. The FB2
        // RX field frequency further down repeats the display form as yet another literal.
        frequenzEingabe = "14109500";
        frequenzAnzeige = "14.109.500 Hz";
        frequenzVorlageStatus = "FB2-Frequenzprofile: SSB schmal, FM/UKW und Sperrfrequenzen bereit.";
        // DATA-USB is repeated as fb2RxFeldBetriebsart further down, again as a separate literal.
        betriebsartAnzeige = "DATA-USB";
        letzterCatBefehl = "noch kein CAT-Befehl";
        // Transmit power starts at 20 W, under the profile maximum of 30 W.
        sendeleistungWatt = 20;
        sicherheitsStatus = "Sicherheit bereit: PTT-Sperre, Watchdog und Profilregeln aktiv.";
        // The TX remaining time starts equal to the maximum send time, 30 seconds each, set as two
        // separate literals.
        maximaleSendezeitSekunden = 30;
        txRestzeitSekunden = 30;
        maximaleProfilLeistungWatt = 30;
        // The PTT block on warning, the frequency warning and the audio profile check all start
        // switched on, as the sicherheitsStatus text above describes.
        pttSperreBeiWarnung = true;
        frequenzwarnungAktiv = true;
        audioProfilPruefungAktiv = true;
        // The send text starts empty and the audio level at 64, before any audio device has been
        // chosen.
        sendeText = string.Empty;
        audioPegel = 64;
        audioStatus = "Audio bereit: Gerät auswählen und Eingang starten.";
        // From here on most fields hold German status, detail and next-action texts for the
        // simple-mode panels. They are display strings only, and no logic in this constructor
        // reads them back.
        sendemotorStatus = "Sendeautomatik bereit: Nutzer reiht nur ein.";
        sendeautomatikFreigabeStatus = "Automatikfreigabe: wartet auf Nachricht.";
        sendeautomatikFreigabeDetail = "Nach dem Einreihen entscheidet die App Zielroute, Modus, Kanalprüfung, TX-Zeitpunkt und Rückfall.";
        einfachSendefreigabeStatus = "Sendefreigabe: wird geprüft.";
        einfachSendefreigabePruefpunkte = "Kanal offen · Ziel offen · Route offen · Modus offen · PTT offen · Auftrag offen";
        einfachSendefreigabeNaechsteAktion = "Ziel, Route, Modus, Audioausgang und Warteschlange prüfen.";
        einfachQsoEmpfangserwartung = "Empfangserwartung: noch kein ausgehender Auftrag mit OK-Fenster.";
        einfachQsoAckNackStatus = "OK/Wiederholen: noch keine Rückmeldung empfangen.";
        einfachQsoWiederholungHinweis = "Wiederholung: nicht aktiv.";
        einfachAntwortEmpfang = "Letzter Empfang: noch kein Paket.";
        einfachAntwortStatus = "Antwort: kein OK/Wiederholen vorbereitet.";
        einfachAntwortNaechsteAktion = "Bei Empfang legt FunkBrücke die passende Antwort automatisch in die Warteschlange.";
        einfachQsoFallStatus = "QSO-Fall: noch kein empfangenes Paket.";
        einfachQsoFallDetail = "Ein Empfang kann später direkt als Gegenstationsfall geöffnet werden.";
        einfachQsoFallNaechsteAktion = "RX starten oder Empfang simulieren.";
        einfachAntwortRueckwegStatus = "Rückweg: kein Antwortauftrag.";
        einfachAntwortRueckwegDetail = "OK/Wiederholen wird erst nach einem passenden Empfang vorbereitet.";
        einfachAntwortRueckwegNaechsteAktion = "Bei Empfang OK oder Wiederholen wählen.";
        einfachRxStatus = "RX: Audioeingang ist aus.";
        einfachRxDetail = "Noch kein FB1-/FB2-Rahmen im Einfachbetrieb übernommen.";
        einfachRxNaechsteAktion = "Audioeingang starten und auf gültige FB-Rahmen hören.";
        einfachZweiStationenStatus = "Zwei-Stationen-QSO: bereit.";
        einfachZweiStationenDetail = "Station A legt eine Nachricht in die Warteschlange, Station B empfängt und antwortet automatisch mit OK oder Wiederholen.";
        einfachZweiStationenNaechsteAktion = "Nachricht schreiben, Zielrufzeichen prüfen und in die Warteschlange legen.";
        einfachFb2ZweiStationenLiveStatus = "FB2-Zwei-Stationen-Livepraxis: noch kein Rundlauf belegt.";
        einfachFb2ZweiStationenLiveDetail = "Zeigt Sicherheit, RX-Kette, Automatik-TX, Gegenstations-RX, OK/Wiederholen-RX, Auftragsbindung und Mesh-Beobachtung.";
        einfachFb2ZweiStationenLiveNaechsteAktion = "Audioeingang und FB2-Dauer-RX starten, dann Nachricht in die Warteschlange legen und Automatiklauf beobachten.";
        einfachFb2PraxisblockStatus = "FB2-Praxisblock: wartet auf Startprüfung.";
        einfachFb2PraxisblockDetail = "Bündelt Versuchsdaten, Hardwarepfad, Praxisstart, Sendeautomatik und QSO-Abschluss.";
        einfachFb2PraxisblockNaechsteAktion = "Start prüfen oder Nachricht in die Warteschlange legen.";
        einfachFb2HardwareTxRxAbnahmeStatus = "Hardware-TX/RX-Abnahme: noch kein vollständiger Rundlauf.";
        einfachFb2HardwareTxRxAbnahmeDetail = "Prüft Paket, Gegenstations-RX, Rückmeldung, automatische PTT-Führung und RX nach TX.";
        einfachFb2HardwareTxRxAbnahmeNaechsteAktion = "Erst senden, dann Gegenstations-RX und OK/Wiederholen auswerten.";
        einfachFb2FeldnachweisAbnahmeStatus = "Feldnachweis aus Abnahme: wartet auf bestandene Hardware-TX/RX-Abnahme.";
        einfachFb2FeldnachweisAbnahmeDetail = "Ein Nachweis wird erst nach passendem Paket, Gegenstations-RX, OK und bewusster Speicherung nutzbar.";
        einfachFb2FeldnachweisAbnahmeNaechsteAktion = "Echten Zwei-Stationen-Rundlauf durchführen und danach Feldnachweis speichern.";
        // The station role starts as "Station A". The role status and detail texts that follow are
        // written to match it and are not computed from it, so changing the default role means
        // editing all three.
        einfachStationsrolle = "Station A";
        einfachStationsrolleStatus = "Rolle: Station A sendet zuerst.";
        einfachStationsrolleDetail = "Station A bereitet eine Nachricht vor; Station B hört und antwortet automatisch.";
        einfachFb2MvpKopplungStatus = "FB2-MVP-Kopplung: noch kein normaler Auftrag gekoppelt.";
        einfachFb2MvpKopplungDetail = "Ein Chatauftrag kann als beaufsichtigter FB2-MVP-Testauftrag übernommen werden.";
        einfachFb2MvpKopplungNaechsteAktion = "Nachricht vorbereiten und danach Testauftrag koppeln.";
        einfachFb2RxNutzdatenStatus = "FB2-RX: noch keine Nutzdaten übernommen.";
        einfachFb2RxNutzdatenDetail = "Gültige FB2-Paketrahmen werden hier als lesbare Nutzdaten angezeigt.";
        einfachFb2RxNutzdatenNaechsteAktion = "Audio-RX starten oder FB2-Testempfang auswerten.";
        einfachFb2RxHaertungStatus = "RX-Härtung: wartet auf FB2-Rahmen.";
        einfachFb2RxHaertungDetail = "Prüft FB2-Marker, Paketgrenze, Kopf-CRC, Nutzdaten-CRC, Ziel und Antwortzuordnung; RX-Pegel ist nicht entscheidend.";
        einfachFb2DirektTxStatus = "Warteschlange: noch keine FB2-Nachricht vorbereitet.";
        einfachFb2DirektTxDetail = "Nachricht schreiben und einreihen; FunkBrücke prüft RX, Kanal, Modus und TX automatisch.";
        einfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: wartet auf Auftrag.";
        einfachFb2SendemotorPraxisDetail = "FB2-Audio wird erst nach Vor-TX-Prüfung und freiem FB1-Horchfenster erzeugt; PTT bleibt bis dahin aus.";
        // EinfachFb2ModuswahlOptionen is set through its property and lists "robust", "normal" and
        // "schnell". The selected value einfachFb2Moduswahl is "normal", one of those entries, so
        // a bound selection control starts on a listed item.
        EinfachFb2ModuswahlOptionen = ["robust", "normal", "schnell"];
        einfachFb2Moduswahl = "normal";
        einfachFb2ModuswahlStatus = "Übertragung: normal, profilgebunden.";
        einfachFb2ModusPraxisStatus = "Praxisgrenze: Modus wird nach Profil und Strategie gewählt.";
        einfachFb2ModusPraxisDetail = "Zeigt Bitrate, geschätzte Signalbreite und verfügbare FB2-Audiomodi von 2-FSK bis OFDM schnell.";
        einfachFb2AdaptiveModusStatus = "Adaptive Moduskorrektur: wartet auf Linklage.";
        einfachFb2AdaptiveModusDetail = "Nutzpakete werden je nach Linklage eine Stufe hoch oder runter korrigiert; Baken bleiben 2-FSK robust.";
        einfachFb2DirektPruefungStatus = "Test ohne Funk: noch nicht ausgeführt.";
        einfachFb2DirektPruefungDetail = "Prüft Nachricht, Empfang und Antwort lokal ohne PTT und ohne Audioausgabe.";
        einfachFb2ReaktionsStatus = "Oberfläche: bereit.";
        einfachFb2ReaktionsDetail = "Rechenintensive FB2-Prüfungen laufen bei Bedarf außerhalb des UI-Klicks.";
        einfachFb2RxZuordnungStatus = "Empfangen: wartet auf Nachricht oder Antwort.";
        einfachFb2RxZuordnungDetail = "Erkannte FB2-Signale werden der Gegenstation und dem laufenden Gespräch zugeordnet.";
        einfachFb2RxSortierungStatus = "Empfang einsortieren: wartet auf FB2-Rahmen.";
        einfachFb2RxSortierungDetail = "Nutzdaten, OK, Wiederholen, falsches Ziel, Duplikat und alte Sequenz werden getrennt bewertet.";
        einfachFb2ProduktivRxStatus = "Produktiv-RX: wartet auf FB2-Rahmen.";
        einfachFb2ProduktivRxDetail = "Dauer-RX übernimmt gültige FB2-Rahmen in Chat, Monitor, OK/Wiederholen und Mesh.";
        einfachFb2AntwortStatus = "Antwort: keine OK/Wiederholen-Antwort vorbereitet.";
        einfachFb2AntwortDetail = "Nach einem FB2-Paket an diese Station wird OK automatisch vorbereitet; Wiederholen bleibt bei Fehlerbezug möglich.";
        einfachFb2DirektQsoStatus = "Gespräch: wartet auf erste Nachricht.";
        einfachFb2DirektQsoDetail = "A legt eine Nachricht in die Warteschlange; FunkBrücke sendet, empfängt und antwortet automatisch.";
        einfachFb2QsoEinfachStatus = "Bereit für ein FB2-QSO.";
        einfachFb2QsoEinfachDetail = "Nachricht schreiben, Zielstation wählen und einreihen oder Empfang laufen lassen.";
        einfachFb2QsoEinfachNaechsteAktion = "Audioeingang starten, Nachricht schreiben oder auf FB2-Signal warten.";
        einfachFb2QsoPrimaeraktion = "Nachricht schreiben";
        einfachFb2QsoSekundaeraktion = "RX starten";
        einfachFb2QsoFahrplanStatus = "FB2-Fahrplan: wartet auf Start.";
        einfachFb2QsoFahrplanDetail = "Schreiben, Warteschlange, Kanalprüfung, Automatik-TX, Empfang und OK/Wiederholen automatisch zuordnen.";
        einfachFb2QsoNaechsterBediengriff = "Nachricht schreiben oder RX für Station B laufen lassen.";
        einfachFb2QsoAbschlussStatus = "FB2-QSO-Abschluss: noch offen.";
        einfachFb2QsoAbschlussDetail = "Ein FB2-Direkt-QSO ist abgeschlossen, wenn Station A ein passendes OK zur gesendeten Sequenz empfangen hat.";
        einfachFb2QsoKernStatus = "Gesprächszustand: kein aktiver FB2-Direktauftrag.";
        einfachFb2QsoKernDetail = "Sequenz, Ziel, Modus, erwartete Antwort und letzter RX werden nachgeführt.";
        einfachFb2ZweiInstanzenStatus = "QSO-Simulation: noch nicht vorbereitet.";
        einfachFb2ZweiInstanzenDetail = "Erstellt zwei Stationsprofile und einen gemeinsamen Austauschordner ohne PTT.";
        einfachFb2ZweiInstanzenSchrittStatus = "Schrittfolge: Test noch nicht vorbereitet.";
        einfachFb2ZweiInstanzenNaechsteAktion = "Simulation vorbereiten, dann zwei Fenster mit Station A und Station B starten.";
        // The short-run text is "Kurzablauf: " with the result of Fb2ZweiFensterAblauf.Kurztext()
        // appended.
        einfachFb2ZweiInstanzenKurzablauf = "Kurzablauf: " + Fb2ZweiFensterAblauf.Kurztext();
        einfachFb2ZweiInstanzenBedienhilfe = "Beide Fenster bleiben ohne automatische PTT; Sender ablegen und Empfänger lesen ersetzt nur den Funkweg.";
        // Status and acceptance are evaluated with the argument 0 before any two-window run has
        // been recorded, and the two results are joined with " · ". If Status(0) returned S and
        // Kurzstatus were K, the field would read "S · K". BewerteAbnahme(0) is called twice more
        // for the detail text, so it runs three times with the same argument.
        einfachFb2ZweiInstanzenRundlaufStatus = Fb2ZweiFensterAblauf.Status(0)
            + " · "
            + Fb2ZweiFensterAblauf.BewerteAbnahme(0).Kurzstatus;
        // Detail and next action from the same evaluation are joined with a single space into one
        // detail text.
        einfachFb2ZweiInstanzenRundlaufDetail = Fb2ZweiFensterAblauf.BewerteAbnahme(0).Detail + " "
            + Fb2ZweiFensterAblauf.BewerteAbnahme(0).NaechsteAktion;
        // The exchange folder and exchange file start with placeholder texts. The protection text
        // describes the skip rule for own, old and wrongly addressed files, and this constructor
        // does not apply that rule.
        einfachFb2ZweiInstanzenOrdner = "noch kein Austauschordner";
        einfachFb2AustauschStatus = "Austausch: noch keine Datei geschrieben oder gelesen.";
        einfachFb2AustauschDatei = "noch keine Austauschdatei";
        einfachFb2AustauschSchutzStatus = "Austauschschutz: eigene, alte und falsch adressierte Dateien werden beim Lesen übersprungen.";
        einfachFb2HardwareChecklisteStatus = "FB2-Hardwarecheck: noch nicht vorbereitet.";
        einfachFb2HardwareChecklisteDetail = "Prüft Frequenz-/RX-/Audio-/PTT-Punkte für einen beaufsichtigten FB2-Direktversuch.";
        einfachFb2FunkversuchFuehrungStatus = "FB2-Funkversuch: Führung noch nicht gestartet.";
        einfachFb2FunkversuchFuehrungDetail = "Der erste echte Versuch bleibt beaufsichtigt: RX zuerst, Nachricht in die Warteschlange, danach Sendeautomatik und OK/Wiederholen.";
        einfachFb2FunkversuchChecklisteStatus = "Funkversuch-Checkliste: noch nicht festgelegt.";
        einfachFb2FunkversuchChecklisteDetail = "Startdaten, Abbruchregel und Nachweis werden vor dem ersten echten FB2-QSO geprüft.";
        einfachFb2FehlerhilfeStatus = "FB2-Fehlerhilfe: bereit.";
        einfachFb2FehlerhilfeDetail = "Noch kein FB2-Fehlerfall bewertet.";
        einfachFb2FeldtestProtokollStatus = "FB2-Protokoll: noch nicht gespeichert.";
        einfachFb2FeldtestProtokollDetail = "Direkte FB2-Ereignisse werden für den ersten Feldtest gesammelt.";
        einfachFb2LiveEreignisStatus = "FB2-Live: noch kein Ereignis.";
        einfachFb2LauffaehigkeitStatus = "FB2-Praxisprobe: wird geprüft.";
        einfachFb2LauffaehigkeitDetail = "Bewertet Chatbedienung, Sendemotor, RX, Modusautomatik, Mesh, Profil/FB2L und Praxisprobe.";
        einfachFb2LauffaehigkeitNaechsteAktion = "Audio, Warteschlange, Mesh und Profil prüfen.";
        einfachFb2RcBlockerHinweis = "RC-Check: offene Punkte werden hier mit Bedienbereich und nächster Handlung angezeigt.";
        einfachFb2RcTrockenlaufStatus = "RC-Trockenlauf: noch nicht ausgeführt.";
        einfachFb2RcTrockenlaufDetail = "Führt Profil, Audio/RX, Testpaket, Sendemotor-Simulation und Abschlussnachweis ohne HF/PTT zusammen.";
        einfachFb2RcZweiStationenStatus = "Zwei-Stationen-RC: noch nicht vorbereitet.";
        einfachFb2RcZweiStationenDetail = "Prüft A reiht ein, B empfängt, B antwortet automatisch und A schließt das QSO ab.";
        einfachFb2RcMeshStatus = "Mesh-RC: noch nicht vorbereitet.";
        einfachFb2RcMeshDetail = "Prüft A-D über B/C, Hop-Warteschlangen, Rückweg-ACK, Modus und 6-Hop-Grenze.";
        einfachFb2RcFb2lStatus = "FB2L-RC: noch nicht geprüft.";
        einfachFb2RcFb2lDetail = "Prüft Heartbeat, eigene Station, Nachbarn, Links, TTL, grauen Nachlauf und Modusinfos.";
        einfachFb2RcPaketartenStatus = "Paketarten-RC: noch nicht geprüft.";
        einfachFb2RcPaketartenDetail = "Prüft Nachricht, BAKE, PING/RTT, Hop-ACK, Ende-ACK, NACK und Datei-/Blockdaten.";
        einfachFb2RcModusStatus = "Modus-RC: noch nicht geprüft.";
        einfachFb2RcModusDetail = "Prüft BAKE in 2-FSK, SNR-Startmodus, Hoch-/Runterschalten und asymmetrische Hin-/Rückwege.";
        einfachFb2RcGesamtMeshStatus = "RC-Mesh-Gesamt: noch nicht geprüft.";
        einfachFb2RcGesamtMeshDetail = "Fasst Route, Hop-ACK, Ende-ACK, RTT, TTL und Modusregel für den Mehrstationsweg zusammen.";
        einfachFb2RcGesamtMeshKette = "Mesh-Livekette: noch nicht geprüft.";
        einfachFb2PraxisKurzstatus = "Praxis: Direkt-QSO offen · Mesh offen · FB2L offen.";
        einfachFb2PraxisKurzdetail = "Der Praxisstatus wird aus Direkt-QSO, Sendemotor, Mesh-Praxis, Modusautomatik und FB2L-Heartbeat gebildet.";
        // Mesh mode decision, neighbour-mode negotiation and link-beacon load texts start in a
        // waiting state. The negotiation and neighbour-mode tables created above are also empty.
        fb2MeshModusentscheidungStatus = "Mesh-Modusentscheidung: wartet auf Route.";
        fb2MeshModusentscheidungDetail = "Zeigt Primär-Hop, Ersatz-Hop, Profilgrenze und Begründung der aktuellen FB2-Mesh-Moduswahl.";
        fb2NachbarModusAushandlungStatus = "FB2-Nachbarmodus: wartet auf 2-FSK-Bake.";
        fb2NachbarModusAushandlungDetail = "Baken laufen in 2-FSK; erst danach wird pro Nachbar sparsam ein schnellerer Modus in beide Richtungen geprüft.";
        fb2NachbarModusSpeicherStatus = "FB2-Nachbarmodi: noch kein bestätigter Nachbarmodus.";
        fb2LinkBakeFunklastStatus = "FB2L-Funklast: wartet auf Link-Bake.";
        einfachFb2FeldnachweisStatus = "FB2-Feldnachweis: noch kein bestätigtes QSO.";
        einfachFb2FeldnachweisDetail = "Nach einem passenden FB2-OK schlägt FunkBrücke einen Nachweis vor; gespeichert wird erst nach bewusster Bestätigung des echten Funkversuchs.";
        einfachFb2FeldnachweisNaechsteAktion = "Erstes QSO durchführen oder gespeicherte Nachweise laden.";
        einfachFb2FeldnachweisDatei = "noch keine Feldnachweisdatei geladen";
        einfachFb2QsoPfadStatus = "FB2-QSO-Pfad: wartet auf Auftrag.";
        einfachFb2QsoPfadDetail = "Der beaufsichtigte Pfad prüft Auftrag, RX, Test-TX, Gegenstation und OK/Wiederholen.";
        einfachFb2QsoPfadNaechsteAktion = "Chat vorbereiten, koppeln, Test-TX prüfen und Rückmeldung auswerten.";
        einfachFeldtestChecklisteStatus = "Feldtest: Checkliste bereit.";
        einfachFeldtestChecklisteDetail = "1. Frequenz frei 2. RX aktiv 3. Ziel/Rolle klar 4. Warteschlange bereit 5. Automatiklauf beaufsichtigt 6. OK/Wiederholen dokumentiert.";
        einfachFeldtestChecklisteNaechsteAktion = "Vor einem echten Versuch alle Punkte laut vorlesen und im Protokoll sichern.";
        einfachModusPlanStatus = "FB2-Modusplan: wartet auf Nachricht.";
        einfachModusPlanDetail = "Die einfache Nachrichtenvorbereitung wählt einen passenden MVP-Modus bis OFDM schnell.";
        einfachModusPlanNaechsteAktion = "Nachricht schreiben oder FB2-Profil prüfen.";
        einfachVorTxPruefungStatus = "Vor-TX-Prüfung: wartet auf sendefähigen Auftrag.";
        einfachVorTxPruefungDetail = "Vor jeder Aussendung werden Rahmen, Kanalprüfung, Horchfenster, Audio-RX, PTT, CAT und Sicherheitsregeln geprüft.";
        einfachHauptflussStatus = "Hauptfluss: Nachricht einreihen; RX, Kanalprüfung, Senden und Rückmeldung laufen automatisch.";
        einfachHauptflussDetail = "Der Nutzer löst nur das Einreihen aus; die Funkabwicklung läuft über Warteschlange und Automatik.";
        // The send plan text lists the priority order (control traffic, repeats, important
        // payload, routine, beacons) as a fixed string. It is not computed from any queue.
        sendeplanStatus = "Sendeplan bereit: Steuerverkehr vor Wiederholungen, wichtigen Nutzdaten, Routine und Baken.";
        sendeTrockenlaufStatus = "Paketwarteschlange-Trockenlauf bereit: noch nicht geprüft.";
        sendemotorSchaltflaechenText = "Automatik prüfen";
        pttFreigabeStatus = "Sendemotor-PTT ist sicher simuliert. Echte CAT-PTT muss bewusst freigegeben werden.";
        // The demodulator text states 100 baud, which matches modemBaudrate set below as a
        // separate literal.
        demodulatorStatus = "2-FSK-Demodulator bereit: Mark/Space-Erkennung für 100 Baud.";
        letzterDemodulierterText = "noch kein 2-FSK-RX";
        // Live 2-FSK RX starts switched on, with a live RX buffer setting of 35 seconds.
        liveZweiFskRxAktiv = true;
        liveRxPufferSekunden = 35;
        // Modem tones are mark 1600 Hz and space 1200 Hz at 100 baud, giving a shift of 1600 -
        // 1200 = 400 Hz, four times the baud rate. The RX frequency search uses a range value of
        // 50 Hz and a step of 25 Hz.
        modemBaudrate = 100;
        markFrequenzHz = 1600;
        spaceFrequenzHz = 1200;
        rxFrequenzSuchbereichHz = 50;
        rxFrequenzSuchschrittHz = 25;
        audioEingangSchaltflaechenText = "Audio starten";
        // The waterfall mark and space bins, 85 and 64, are fixed literals. They are not computed
        // here from the mark and space frequencies, so changing those tones leaves the bins
        // unchanged.
        wasserfallMarkBin = 85;
        wasserfallSpaceBin = 64;
        // Audio gain starts at 1.0 and the waterfall display gain at 1.30, with automatic gain
        // control switched on.
        audioGain = 1.0;
        wasserfallAnzeigeGain = 1.30;
        audioAgcAktiv = true;
        betriebsartStatus = "FunkBrücke 2-FSK normal, RX/TX, ARQ bereit, FEC aktiv";
        paketStatus = "Paketformat FB1 bereit: Header, Rufzeichen, Sequenz, ACK/NACK, CRC-16.";
        // The protocol texts are read from FunkbrueckeProtokollstand.Aktuell once, at
        // construction. The fields keep those strings until something reassigns them, so later
        // changes in that source do not show up here by themselves.
        protokollArbeitsfassungStatus = FunkbrueckeProtokollstand.Aktuell.ErzeugeKurzstatus();
        protokollArbeitsfassungNaechsteAktion = FunkbrueckeProtokollstand.Aktuell.NaechsteAktion;
        protokollKompatibilitaetsStatus = FunkbrueckeProtokollstand.Aktuell.ErzeugeKompatibilitaetsKurzstatus();
        protokollFeldtestSpezifikationStatus = FunkbrueckeProtokollstand.Aktuell.ErzeugeFeldtestSpezifikationKurzstatus();
        protokollEinfrierStatus = FunkbrueckeProtokollstand.Aktuell.ErzeugeEinfrierKurzstatus();
        protokollEinfrierEntscheidungStatus = FunkbrueckeProtokollstand.Aktuell.ErzeugeEinfrierEntscheidungKurzstatus();
        protokollFeldtestoffenVorpruefungStatus = FunkbrueckeProtokollstand.Aktuell.ErzeugeFeldtestoffenVorpruefungKurzstatus();
        // The count is taken by generating the multi-station test cases only to read Count. With
        // five cases the text would read "Mehrstations-Testfälle: 5 geführte Fälle …".
        // FeldtestMehrstationsTestfaelle itself is created empty further down, so the number in
        // the text and the bound list come from separate sources.
        feldtestMehrstationsStatus = $"Mehrstations-Testfälle: {FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle().Count} geführte Fälle für Zwei- und Drei-Stationen-Versuche.";
        feldtestMehrstationsSpeicherStatus = "Mehrstations-Ergebnisse: noch nicht geladen.";
        feldtestMehrstationsErfassungsStatus = "Mehrstations-Erfassung bereit: Testfall wählen und echte Paketdaten eintragen.";
        // The required-field text lists packet ID, ACK/NACK, route/hop, counterpart, codec and
        // archive proof as a literal. The hint, example and observation texts below repeat those
        // items for data entry.
        feldtestMehrstationsPflichtfelder = "Pflichtfelder: Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis.";
        feldtestMehrstationsPflichtfeldPruefungStatus = "Pflichtfeldprüfung: noch kein Mehrstations-Ergebnis gespeichert.";
        feldtestMehrstationsPlatzhalterStatus = "Platzhalterprüfung: keine Funkarbeitspunkt-Vorlage im Ergebnis.";
        feldtestMehrstationsBeobachtungHinweis = "Beobachtung mit Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Codec eintragen.";
        feldtestMehrstationsNachweisHinweis = "Archiv, Paketmonitor, Route, Ausgangskorb oder Screenshot mit derselben Paket-ID nennen.";
        feldtestMehrstationsAbweichungHinweis = "Nur Abweichungen, Sperren oder offene Punkte eintragen; sonst leer lassen.";
        feldtestMehrstationsBeispiel = "Beispiel: Paket-ID 4711, ACK erhalten, Route A -> B, Codec FB1.";
        feldtestMehrstationsBeobachtung = "noch nicht durchgeführt";
        feldtestMehrstationsNachweis = "noch kein Mehrstations-Nachweis gespeichert";
        // The deviation field starts empty, in line with the hint above that only deviations,
        // blocks or open points are entered there.
        feldtestMehrstationsAbweichung = string.Empty;
        letzterPaketRahmen = "noch kein Paket kodiert";
        empfangsRahmenEingabe = string.Empty;
        empfangsStatus = "FB1-Empfang bereit: Rahmen einfügen oder Empfang simulieren.";
        letztesAckRahmen = "noch kein ACK erzeugt";
        // Automatic ACK replies and automatic ARQ are on from the start. The ARQ text, timeout and
        // repeat values repeat the arguments given to ArqSendefenster above.
        automatischeAckAntwort = true;
        arqStatus = "ARQ bereit: Timeout 8 s, maximal 3 Wiederholungen.";
        arqTimeoutSekunden = 8;
        arqMaximaleWiederholungen = 3;
        arqAutomatischAktiv = true;
        hardwareTestStatus = "Windows-/FT-991A-Praxistest bereit.";
        hardwareTestNaechsteAktion = "Praxistest starten und zuerst ohne Audioausgabe bewerten.";
        hardwareTestFokusStatus = "Praxistest-Fokus: noch kein Schritt bewertet.";
        hardwareTestFokusDetail = "Der erste blockierende oder nächste offene Schritt wird nach der Bewertung hier angezeigt.";
        // The hardware test texts start with audio output described as locked. This is display
        // text only; no output state is set by this line.
        hardwareTestSicherheitsregel = "Audioausgabe ist gesperrt. Testton und 2-FSK werden erst nach bewusster Freigabe ausgegeben.";
        hardwareTestProtokollStatus = "Praxistest-Protokoll bereit: noch nicht gespeichert.";
        hardwareTestProtokollHistorieStatus = "Praxistest-Protokoll-Historie bereit: wartet auf gespeicherte Protokolle.";
        hardwareTestProtokollVorschau = "noch kein Praxistest-Protokoll geladen";
        betriebsProbelaufStatus = "Betriebs-Probelauf bereit: prüft Sicherheit, Audio, Sendemotor, Loopback und ARQ.";
        betriebsStartMeldung = "Betriebsstart bereit: Profil, CAT, Audio, Kanalwächter und erstes FB1-Paket prüfen.";
        betriebsStartNaechsteAktion = "Betriebsstart prüfen.";
        betriebsStartProbelaufFreigabe = "Probelauf-Freigabe noch nicht geprüft.";
        rigPruefungMeldung = "Rig-Prüfung bereit: FT-991A, Frequenz, DATA-USB, Leistung, PTT und Messwerte prüfen.";
        rigPruefungNaechsteAktion = "Rig-Prüfung durchführen.";
        audioKalibrierungMeldung = "Audio-/RX-Kalibrierung bereit: Eingang, Ausgang, Pegel und FB1-RX prüfen.";
        audioKalibrierungNaechsteAktion = "Audio-/RX-Kalibrierung prüfen.";
        betriebsProbelaufSchaltflaechenText = "Probelauf starten";
        stationsAbnahmeMeldung = "Stations-Abnahme noch nicht durchgeführt.";
        letztesAbnahmeProtokoll = "noch kein Abnahmeprotokoll gespeichert";
        // archivSuchtext starts as the empty literal "", the same value as string.Empty.
        archivSuchtext = "";
        meldungsarchivStatus = "FB1-Meldungsarchiv bereit.";
        letzterArchivExport = "noch kein Archivexport gespeichert";
        // The export and beta checklist texts from here on describe how later steps combine
        // acceptance, archive, mesh and protocol data. Each starts in a ready or not-yet-computed
        // wording.
        feldtestExportStatus = "Feldtest-Exportübersicht bereit: Nachweise aus Abnahme, Archiv, Mesh und Protokoll werden zusammengeführt.";
        letzterFeldtestExport = "noch kein Feldtest-Export gespeichert";
        feldtestBetaStatus = "Mehrstations-Beta: Checkliste wird aus Protokoll, Kanal, Mesh, Bericht und Simulationen gebildet.";
        feldtestBetaFunkdatenStatus = "Echte Funkspuren bereit: Paket-ID, ACK, Route, Gegenstation, Codec und Archivnachweis werden aus Mehrstations-Ergebnissen geprüft.";
        feldtestBetaFunkspurNacharbeitStatus = "Funkspur-Nacharbeit bereit: offene Pflichtfelder werden als geführte Aufgaben gesammelt.";
        meshNeustartStatus = "Mesh-Neustartprüfung bereit: gespeicherte Zustellungen werden beim Start bewertet.";
        feldtestSimulationStatus = "Feldtest-Simulationen bereit: Route, TTL, Duplikat, Mesh-ACK, NACK/Resume und Kanalbelegung prüfen.";
        feldtestBetaKurzstartStatus = "Beta-Kurzstart bereit: Rollen, Reihenfolge und Pflichtnachweise werden aus der Beta-Lage abgeleitet.";
        feldtestBetaNachweisPaketStatus = "Beta-Nachweispaket bereit: Abnahme, Archiv, Bericht, Mehrstationsdaten und Protokollstand werden geprüft.";
        feldtestBetaStartcheckStatus = "Beta-Startcheck bereit: Frequenz, Rig, Audio, Route, Ampel und Nachweise werden vor Start bewertet.";
        feldtestBetaTechnischeStartfreigabeStatus = "Technische Startfreigabe bereit: CAT/PTT, Audio, Kanalprüfung, FB1-Horchfenster und TX-Sperren werden geprüft.";
        feldtestBetaTechnischeStartfreigabeLetzteSperre = "Letzte technische Sperre: noch nicht berechnet.";
        feldtestBetaTechnikVorstartProbelaufStatus = "Technik-Vorstart-Probelauf bereit: CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren werden ohne Aussendung simuliert.";
        feldtestBetaWiederaufnahmeStatus = "Beta-Wiederaufnahme bereit: Neustart, Sendepuffer, NACK und Resume werden vor Fortsetzung bewertet.";
        feldtestBetaStartpaketStatus = "Beta-Startpaket bereit: Rollen, Frequenz, Abbruchwort, Zeitplan und Nachweise werden gebündelt.";
        feldtestBetaFeldteamStatus = "Feldteam-Checkliste bereit: Teilnehmer, Funkdaten, echte Nachweise und offene Aufgaben werden zusammengeführt.";
        feldtestBetaReleasecheckStatus = "Beta-Releasecheck bereit: Startpaket, Feldteamfreigabe, echte Nachweise, Bericht und Exportpfade werden abschließend geprüft.";
        feldtestBetaSperrenAufloesungStatus = "Sperrenauflösung bereit: Funkspur-Sperren und manuelle Sperren werden getrennt bewertet.";
        feldtestBetaFeldversuchDurchlaufStatus = "Beta-Feldversuch-Durchlauf bereit: Startpaket, Feldteam, Funkdaten, Bericht, Export und Releasecheck werden zusammen simuliert.";
        feldtestBetaV090OrganisationscheckStatus = "v0.9.0-Organisationscheck bereit: Rollen, Frequenz, Abbruchwort, Nachweise, Freigabe und Exportpaket werden geprüft.";
        feldtestBetaStartmappeStatus = "v0.9.0-Startmappe bereit: Durchlauf, Organisation, Bericht, Exportpaket und Releasefreigabe werden gebündelt.";
        // Placeholder texts such as "noch keine … gespeichert" stand for results not yet produced.
        // The matching store fields created above hold no loaded data at this point.
        letzterFeldtestStartmappeExport = "noch keine v0.9.0-Startmappe gespeichert";
        feldtestBetaStartmappenGegenpruefungStatus = "Startmappen-Gegenprüfung bereit: Export, Berichtanlagen und gespeicherte Mehrstationsdaten werden abgeglichen.";
        feldtestBetaStartentscheidungStatus = "Beta-Startentscheidung bereit: Startmappe, Gegenprüfung, Berichtprüfung und Mehrstationsdaten werden verdichtet.";
        feldtestBetaFreigabeKetteStatus = "Freigabe-Kette bereit: Startentscheidung, Ablaufbelege, Bericht und Mehrstationsdaten werden zusammen bewertet.";
        feldtestBetaFreigabeKetteNaechsterHandgriff = "Nächster Handgriff: Startmappe, Bericht und Ablaufbelege prüfen.";
        feldtestBetaFreigabeKetteBenoetigterNachweis = "Benötigter Nachweis: Startmappe, Exportübersicht, Berichtprüfung und gespeicherte Mehrstationsdaten.";
        feldtestBetaEchterMehrstationsversuchStatus = "Echter Mehrstationsversuch: noch nicht final freigegeben.";
        feldtestBetaStartprotokollStatus = "Testleiter-Startprotokoll bereit: Rufzeichen, Zeitpunkt, Entscheidung und nächste Handlung werden als Freigabezeile gebündelt.";
        feldtestBetaStartprotokollZeile = "noch kein Testleiter-Startprotokoll erzeugt";
        feldtestBetaFeldversuchsStartfreigabeStatus = "Feldversuchs-Startfreigabe bereit: Startprotokoll bewusst bestätigen, bevor der echte Feldversuch beginnt.";
        feldtestBetaFeldversuchsStartzeit = "Startzeit: noch nicht bestätigt";
        feldtestBetaFeldversuchsAblaufStatus = "Feldversuchs-Ablauf bereit: Startfreigabe, Testmodus, Funkarbeitspunkt und Ergebnisübernahme werden gekoppelt geprüft.";
        feldtestBetaV090StartkandidatStatus = "v0.9.0-Startkandidat bereit: Startentscheidung, Freigabe-Kette, Startfreigabe, Ablauf, Funkarbeitspunkt und Exportpaket werden zusammen geprüft.";
        feldtestBetaV090StartkandidatEntscheidung = "v0.9.0-Startkandidat: noch nicht bewertet.";
        feldtestBetaPraxisstartStatus = "Praxisstart bereit: Startkandidat, echte Hardware, Kanalwächter, Feldteam und Sicherung nach dem Versuch werden geführt geprüft.";
        feldtestBetaPraxisstartEntscheidung = "Praxisstart: noch nicht bewertet.";
        feldtestBetaPraxisstartProtokollStatus = "Praxisstart-Protokoll bereit: Testleitung, Zeitpunkt, Freigabe, Prüfpunkte und nächste Aktion werden festgehalten.";
        feldtestBetaPraxisstartProtokollZeile = "noch kein Praxisstart-Protokoll erzeugt";
        feldtestBetaEchterVersuchStatus = "Echter Mehrstations-/Hardwareversuch bereit: Praxisstart-Protokoll, Funkziel, Vor-TX-Regel, Funkspur und Nachversuch-Sicherung werden geführt.";
        feldtestBetaEchterVersuchAnweisung = "noch keine Versuchsanweisung erzeugt";
        feldtestBetaEchterVersuchVorTxRegel = "Vor-TX-Regel: erst nach Praxisstart-Protokoll sichtbar.";
        feldtestBetaEchterVersuchNachversuchSicherung = "Nachversuch-Sicherung: erst nach Praxisstart-Protokoll sichtbar.";
        feldtestBetaNachversuchStatus = "Nachversuch-Auswertung bereit: ACK/NACK, Route/Hop, FB1-Horchfenster, Nacharbeit und Exportpaket werden bewertet.";
        feldtestBetaNachversuchErgebnis = "Nachversuch-Ergebnis: noch nicht bewertet.";
        feldtestBetaNachversuchBerichtzeile = "Nachversuch-Berichtzeile: noch nicht erzeugt.";
        feldtestBetaVersuchslaufkarteStatus = "Versuchslaufkarte bereit: Startfreigabe, Horchfenster, Paket-ID, ACK/NACK, Route und Nachversuch werden als Schrittfolge geführt.";
        feldtestBetaVersuchslaufkarteKopfzeile = "v0.9.5-Laufkarte: noch nicht erzeugt.";
        feldtestBetaVersuchslaufkarteFolgebelegeStatus = "Folgebelege bereit: offene Laufkartenschritte werden für den nächsten echten Versuch gesammelt.";
        feldtestBetaFolgebelegStartreihenfolgeStatus = "Folgebeleg-Startreihenfolge bereit: offene Belege werden in eine praktische Feldreihenfolge gebracht.";
        feldtestBetaFolgebelegDurchfuehrungsplanStatus = "Folgebeleg-Durchführungsplan bereit: Startschritte werden mit Abhakpunkt, Ergebnisziel und Nachversuch-Vorbereitung geführt.";
        feldtestBetaFolgebelegFeldlaufBegleitungStatus = "Folgebeleg-Feldlauf-Begleitung bereit: der erste bereite Schritt wird als Start-, Ergebnis- und Nachversuch-Checkliste geführt.";
        feldtestBetaFolgebelegFeldlaufErfassungStatus = "Folgebeleg-Feldlauf-Erfassung bereit: Ergebnisstatus, Notiz und Nachweis werden je Prüfpunkt vorbereitet.";
        feldtestBetaFolgebelegFeldlaufNachversuchStatus = "Folgebeleg-Feldlauf-Nachversuch bereit: erfasste Prüfpunkte werden auf die Nachversuch-Auswertung zurückgeführt.";
        feldtestBetaFolgebelegNachversuchRuecklaufStatus = "Folgebeleg-Nachversuch-Rücklauf bereit: erledigte Rückwirkungen werden übernommen, offene Punkte bleiben Folgebelege.";
        feldtestBetaFolgebelegFb2MessvorbereitungStatus = "Folgebeleg-FB2-Messvorbereitung bereit: Rücklaufpunkte bekommen passive FB2-Messziele ohne produktive Umschaltung.";
        feldtestBetaFolgebelegFb2MessruecklaufStatus = "Folgebeleg-FB2-Messrücklauf bereit: passive Messpunkte werden als verwertbar, offen oder blockiert bewertet.";
        feldtestBetaFolgebelegFb2LaborampelStatus = "Folgebeleg-FB2-Laborampel bereit: vollständige, offene oder blockierte Laboranlagen werden zusammengefasst.";
        feldtestBetaFolgebelegFb2FeldlaufStartpruefungStatus = "Folgebeleg-FB2-Feldlauf-Startprüfung bereit: FB2-Labor wird vor dem nächsten Feldlauf mitführen, nacharbeiten oder zurückstellen.";
        feldtestBetaFolgebelegFb2StartprotokollKopplungStatus = "Folgebeleg-FB2-Startprotokoll-Ergänzung bereit: FB2-Laborhinweis wird als Vorlesezeile mit dem Startprotokoll gekoppelt.";
        feldtestBetaFolgebelegFb2StartprotokollKopplungZeile = "noch keine FB2-Startprotokoll-Ergänzung erzeugt";
        feldtestBetaFolgebelegFb2MvpStartentscheidungStatus = "Folgebeleg-FB2-MVP-Startentscheidung bereit: erster FB2-MVP-Modus, Laboranlage, Startprotokoll und Rückfallpfad werden vor einer späteren Audio-/PTT-Freigabe entschieden.";
        feldtestBetaFolgebelegFb2MvpStartentscheidungZeile = "noch keine FB2-MVP-Startentscheidung erzeugt";
        feldtestBetaFolgebelegFb2MvpAudioPttPruefungStatus = "Folgebeleg-FB2-MVP-Audio-/PTT-Prüfung bereit: Audioausgabe, PTT-Sperre, Einzeltestgrenze und Rückfallpfad werden vor einem späteren lokalen FB2-MVP-Audiotest geprüft.";
        feldtestBetaFolgebelegFb2MvpAudioPttPruefungZeile = "noch keine FB2-MVP-Audio-/PTT-Prüfung erzeugt";
        feldtestBetaFolgebelegFb2MvpAudioAusgabepfadStatus = "Folgebeleg-FB2-MVP-Audio-Ausgabepfad bereit: Zielausgang wird vorbereitet, bleibt aber stumm und PTT-gesperrt.";
        feldtestBetaFolgebelegFb2MvpAudioAusgabepfadZeile = "noch kein gesperrter FB2-MVP-Audio-Ausgabepfad erzeugt";
        feldtestBetaFolgebelegFb2MvpTestaudioVorbereitungStatus = "Folgebeleg-FB2-MVP-Testaudio-Vorbereitung bereit: lokale Samples werden geplant, Wiedergabe und PTT bleiben gesperrt.";
        feldtestBetaFolgebelegFb2MvpTestaudioVorbereitungZeile = "noch keine FB2-MVP-Testaudio-Vorbereitung erzeugt";
        feldtestBetaFolgebelegFb2MvpTestlaufFuehrungStatus = "Folgebeleg-FB2-MVP-Testlauf-Führung bereit: Sicherheitsprüfung, Artefakt, Soll/Ist-Bilanz und Export werden als Bedienfolge geführt.";
        feldtestBetaFolgebelegFb2MvpTestlaufFuehrungZeile = "noch keine FB2-MVP-Testlauf-Führung erzeugt";
        feldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanStatus = "Folgebeleg-FB2-MVP-Lauffähigkeitsplan bereit: lokale Audioausgabe, Geräte-Loopback, RX-Erkennung und spätere Funkfreigabe werden als gesperrte Stufen geführt.";
        feldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanZeile = "noch kein FB2-MVP-Lauffähigkeitsplan erzeugt";
        feldtestBetaFolgebelegFb2MvpEinzeltestFreigabeStatus = "Folgebeleg-FB2-MVP-Einzeltest-Freigabemaske bereit: lokale Audioausgabe wird vorbereitet, bleibt aber zunächst gesperrt.";
        feldtestBetaFolgebelegFb2MvpEinzeltestFreigabeZeile = "noch keine FB2-MVP-Einzeltest-Freigabemaske erzeugt";
        feldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungStatus = "Folgebeleg-FB2-MVP-Audio-Testausgabe-Vorbereitung bereit: PCM-Puffer wird vorbereitet, Wiedergabe bleibt zunächst gesperrt.";
        feldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungZeile = "noch keine FB2-MVP-Audio-Testausgabe-Vorbereitung erzeugt";
        feldtestBetaFolgebelegFb2MvpLokaleAudioausgabeStatus = "Folgebeleg-FB2-MVP-Lokale-Audioausgabe bereit: wartet auf bewusste lokale Ausgabe ohne PTT.";
        feldtestBetaFolgebelegFb2MvpLokaleAudioausgabeZeile = "noch keine FB2-MVP-Lokale-Audioausgabe erzeugt";
        feldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungStatus = "Folgebeleg-FB2-MVP-Geräte-Loopback-Erfassung bereit: wartet auf Audioeingang, Loopback-Samples und bestätigte HF-Trennung.";
        feldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungZeile = "noch keine FB2-MVP-Geräte-Loopback-Erfassung erzeugt";
        feldtestBetaFolgebelegFb2MvpRxErkennungLoopbackStatus = "Folgebeleg-FB2-MVP-RX-Erkennung-Loopback bereit: wartet auf lokale Loopback-Samples.";
        feldtestBetaFolgebelegFb2MvpRxErkennungLoopbackZeile = "noch keine FB2-MVP-RX-Erkennung gegen Loopback erzeugt";
        feldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelStatus = "Folgebeleg-FB2-MVP-Lauffähigkeitsampel bereit: bewertet nur lokale Lauffähigkeit, produktiver FB2-TX bleibt gesperrt.";
        feldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelZeile = "noch keine FB2-MVP-Lauffähigkeitsampel erzeugt";
        feldtestBetaFolgebelegFb2MvpTestlaufDiagnoseStatus = "Folgebeleg-FB2-MVP-Testlaufdiagnose bereit: schwere Testgruppen werden eingegrenzt und kontrolliert geprüft.";
        feldtestBetaFolgebelegFb2MvpTestlaufDiagnoseZeile = "noch keine FB2-MVP-Testlaufdiagnose erzeugt";
        feldtestBetaFolgebelegFb2MvpAudioeingangErfassungStatus = "Folgebeleg-FB2-MVP-Audioeingang-Erfassung bereit: wartet auf echte lokale Capture-Samples.";
        feldtestBetaFolgebelegFb2MvpAudioeingangErfassungZeile = "noch keine FB2-MVP-Audioeingang-Erfassung erzeugt";
        feldtestBetaFolgebelegFb2MvpCaptureRxKopplungStatus = "Folgebeleg-FB2-MVP-Capture-RX-Kopplung bereit: RX-Erkennung soll echte Capture-Daten verwenden.";
        feldtestBetaFolgebelegFb2MvpCaptureRxKopplungZeile = "noch keine FB2-MVP-Capture-RX-Kopplung erzeugt";
        feldtestBetaFolgebelegFb2MvpLoopbackArtefaktStatus = "Folgebeleg-FB2-MVP-Loopback-Artefakt bereit: JSON/WAV sollen lokale Loopbackläufe reproduzierbar machen.";
        feldtestBetaFolgebelegFb2MvpLoopbackArtefaktZeile = "noch kein FB2-MVP-Loopback-Artefakt erzeugt";
        feldtestBetaFolgebelegFb2MvpGefuehrterTestlaufStatus = "Folgebeleg-FB2-MVP-Geführter-Testlauf bereit: Sicherheitscheck, Audio, Capture, RX, Ampel und Export werden geführt.";
        feldtestBetaFolgebelegFb2MvpGefuehrterTestlaufZeile = "noch kein geführter FB2-MVP-Testlauf erzeugt";
        feldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungStatus = "Folgebeleg-FB2-MVP-Geräteprüfung-Vorbereitung bereit: FT-991A wird zunächst nur als Audiogerät betrachtet.";
        feldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungZeile = "noch keine FB2-MVP-Geräteprüfung-Vorbereitung erzeugt";
        feldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungStatus = "Folgebeleg-FB2-MVP-Funknähe-Vorbereitung bereit: Vor-TX-FB1-Horchfenster und Testleitung werden vorbereitet, Senden bleibt gesperrt.";
        feldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungZeile = "noch keine FB2-MVP-Funknähe-Vorbereitung erzeugt";
        feldtestBetaFolgebelegFb2MvpCaptureMesslaufStatus = "Folgebeleg-FB2-MVP-Capture-Messlauf bereit: Start/Stopp, Live-Samples und gesperrter PTT-/HF-Pfad werden bewertet.";
        feldtestBetaFolgebelegFb2MvpCaptureMesslaufZeile = "noch kein FB2-MVP-Capture-Messlauf erzeugt";
        feldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungStatus = "Folgebeleg-FB2-MVP-Capture-WAV-Speicherung bereit: Live-Samples werden als prüfbare WAV gesichert.";
        feldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungZeile = "noch keine FB2-MVP-Capture-WAV gespeichert";
        feldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungStatus = "Folgebeleg-FB2-MVP-Capture-WAV-RX-Auswertung bereit: gespeicherte WAV wird erneut durch die FB2-RX-Erkennung geschickt.";
        feldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungZeile = "noch keine FB2-MVP-Capture-WAV-RX-Auswertung erzeugt";
        feldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichStatus = "Folgebeleg-FB2-MVP-Capture-Soll/Ist bereit: Testaudio und Capture-WAV werden abgeglichen.";
        feldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichZeile = "noch kein FB2-MVP-Capture-Soll/Ist-Vergleich erzeugt";
        feldtestBetaFolgebelegFb2MvpFt991aGeraetecheckStatus = "Folgebeleg-FB2-MVP-FT-991A-Gerätecheck bereit: Audioausgang, Audioeingang, CAT-Lesen, PTT aus und HF-Sperre werden geführt.";
        feldtestBetaFolgebelegFb2MvpFt991aGeraetecheckZeile = "noch kein FB2-MVP-FT-991A-Gerätecheck erzeugt";
        feldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufStatus = "Folgebeleg-FB2-MVP-Geräte-Trockenlauf bereit: FT-991A-Audiopfad wird ohne PTT und HF geprüft.";
        feldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufZeile = "noch kein FB2-MVP-Geräte-Trockenlauf erzeugt";
        feldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungStatus = "Folgebeleg-FB2-MVP-Funknähe-Entscheidung bereit: Matrix für beaufsichtigten Funknähe-Test ohne automatische Sendefreigabe.";
        feldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungZeile = "noch keine FB2-MVP-Funknähe-Entscheidung erzeugt";
        // The capture control text shows zero samples as a literal. It is not computed from any
        // sample buffer.
        fb2MvpCaptureBedienungStatus = "FB2-MVP-Capture-Bedienung bereit: Messlauf kann geführt gestartet, gestoppt, geleert und gespeichert werden.";
        fb2MvpCaptureBedienungZeile = "Messlauf offen · Start offen · Stopp offen · Samples 0 · WAV offen";
        fb2MvpCaptureLetzterWavPfad = "noch keine manuelle Capture-WAV gespeichert";
        fb2MvpCaptureWavVerwaltungStatus = "FB2-MVP-Capture-WAV-Verwaltung bereit: gespeicherte Aufnahmen werden lokal gelistet.";
        fb2MvpCaptureWavDiagnoseStatus = "FB2-MVP-WAV-RX-Diagnose bereit: wartet auf eine ausgewählte oder gespeicherte Capture-WAV.";
        fb2MvpFt991aTrockenlaufAssistentStatus = "FB2-MVP-FT-991A-Trockenlauf-Assistent bereit: Audio, CAT, PTT aus und HF-Sperre werden geführt geprüft.";
        fb2MvpGeraeteTrockenlaufProtokollStatus = "FB2-MVP-Geräte-Trockenlauf-Protokoll bereit: noch kein Protokoll gespeichert.";
        fb2MvpFunknaeheChecklisteStatus = "FB2-MVP-Funknähe-Checkliste bereit: manuelle Vor-TX-Prüfung ohne automatische Sendefreigabe.";
        fb2MvpTrockenlaufProtokollHistorieStatus = "FB2-MVP-Trockenlauf-Protokoll-Historie bereit: wartet auf gespeicherte Protokolle.";
        fb2MvpTrockenlaufProtokollVorschau = "noch kein Trockenlauf-Protokoll geladen";
        fb2MvpLokalerAudiotestStatus = "FB2-MVP-Lokaler-Audiotest bereit: Audioausgang, Audioeingang, Testaudio, Capture, WAV und RX werden geführt.";
        fb2MvpAudioSollIstStatus = "FB2-MVP-Audio-Soll/Ist bereit: wartet auf lokale Audioausgabe, Capture-WAV und RX-Befund.";
        fb2MvpFunknaeheVorpruefungStatus = "FB2-MVP-Funknähe-Vorprüfung bereit: Live-Beleg für Frequenz-frei, FB1-Horchfenster und Testleitung.";
        fb2MvpFunknaeheTrockenlaufStatus = "FB2-MVP-Funknähe-Trockenlauf bereit: späterer Ablauf wird ohne Aussendung simuliert.";
        fb2MvpBeaufsichtigterFunknaeheTestStatus = "FB2-MVP-beaufsichtigter Funknähe-Test bereit: Vorbereitung bleibt ohne automatische Sendefreigabe.";
        fb2MvpZweiStationenTestvorbereitungStatus = "FB2-MVP-Zwei-Stationen-Testbestätigung bereit: Gegenstation, Testleitung, Abbruchregel, RX-Bereitschaft und FB1-Horchfenster werden geprüft.";
        fb2MvpZweiStationenTestvorbereitungZeile = "noch keine FB2-MVP-Zwei-Stationen-Testbestätigung erzeugt";
        // The FB2 MVP counterpart and, further down, the FB2 RX field counterpart both start as
        // LeitstationRufzeichen.
        fb2MvpZweiStationenGegenstation = LeitstationRufzeichen;
        fb2MvpZweiStationenEinzelschrittTestauftragStatus = "FB2-MVP-Zwei-Stationen-Testauftrag bereit: wartet auf vollständige Testbestätigung.";
        fb2MvpZweiStationenEinzelschrittTestauftragZeile = "noch kein FB2-MVP-Zwei-Stationen-Testauftrag erzeugt";
        // The single-step test order starts at sequence 1 with a 60-second observation window. The
        // stop-rule text lists the conditions as a fixed string.
        fb2MvpZweiStationenEinzelschrittSequenznummer = 1;
        fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden = 60;
        fb2MvpZweiStationenEinzelschrittAbbruchregel = "STOPP bei Fremdsignal, PTT-Unklarheit, falscher Frequenz oder Testleiter-Abbruch.";
        fb2MvpZweiStationenHarteTestTxFreigabeStatus = "FB2-MVP-harte Test-TX-Freigabe bereit: wartet auf Auftrag, RX, Kanal, CAT/PTT und bewusste Bedienfreigabe.";
        fb2MvpZweiStationenHarteTestTxFreigabeZeile = "noch keine harte FB2-MVP-Test-TX-Freigabe erzeugt";
        fb2MvpZweiStationenPassiveTestTxBeobachtungStatus = "FB2-MVP-passive Test-TX-Beobachtung bereit: wartet auf einen gesendeten Test-TX und aktiven Dauer-RX.";
        fb2MvpZweiStationenPassiveTestTxBeobachtungZeile = "noch keine passive FB2-MVP-Test-TX-Beobachtung erzeugt";
        fb2MvpZweiStationenAckNackAuftragsbindungStatus = "FB2-MVP-ACK/NACK-Auftragsbindung bereit: wartet auf passiven ACK/NACK-RX zum letzten Testauftrag.";
        fb2MvpZweiStationenAckNackAuftragsbindungZeile = "noch keine FB2-MVP-ACK/NACK-Auftragsbindung erzeugt";
        feldtestBetaFolgebelegFb2MvpAudioLoopbackStatus = "Folgebeleg-FB2-MVP-Audioton/Loopback bereit: lokaler Audiopuffer, Loopback, PTT-Trennung und Bediengrenze werden ohne TRX-Audioausgabe vorbereitet.";
        feldtestBetaFolgebelegFb2MvpAudioLoopbackZeile = "noch kein FB2-MVP-Audioton/Loopback erzeugt";
        feldtestBetaFolgebelegFb2MvpSamplepufferStatus = "Folgebeleg-FB2-MVP-Samplepuffer/RX-Rücklauf bereit: lokaler Samplepuffer, Pegelgrenze, RX-Rücklaufdiagnose und Sendesperre werden ohne TRX-Ausgabe belegt.";
        feldtestBetaFolgebelegFb2MvpSamplepufferZeile = "noch kein FB2-MVP-Samplepuffer/RX-Rücklauf erzeugt";
        feldtestBetaFolgebelegFb2MvpRxLaborereignisStatus = "Folgebeleg-FB2-MVP-RX-Laborereignis bereit: lokaler RX-Rücklauf, Ereigniskennung, Prüfsummen, Wiederauffindbarkeit und Sendesperre werden ohne TRX-Ausgabe belegt.";
        feldtestBetaFolgebelegFb2MvpRxLaborereignisZeile = "noch kein FB2-MVP-RX-Laborereignis erzeugt";
        feldtestBetaFolgebelegFb2MvpArtefaktbelegStatus = "Folgebeleg-FB2-MVP-Artefaktbeleg bereit: JSON-Artefakt, WAV-Rücklaufhinweis, Metadatenbindung, Prüfsummen und Sendesperre werden ohne TRX-Ausgabe belegt.";
        feldtestBetaFolgebelegFb2MvpArtefaktbelegZeile = "noch kein FB2-MVP-Artefaktbeleg erzeugt";
        feldtestBetaFolgebelegFb2MvpArtefaktSpeicherStatus = "Folgebeleg-FB2-MVP-Artefaktspeicher bereit: JSON-/WAV-Artefakte werden lokal geschrieben, ohne PTT oder Wiedergabe.";
        feldtestBetaFolgebelegFb2MvpArtefaktSpeicherZeile = "noch kein FB2-MVP-Artefakt gespeichert";
        feldtestBetaFb2MvpArtefaktUebersichtStatus = "FB2-MVP-Artefaktübersicht: wartet auf gespeicherte JSON-/WAV-Artefakte.";
        feldtestBetaFb2MvpArtefaktWiederanalyseStatus = "FB2-MVP-Artefaktprüfung: Artefakt auswählen und prüfen; keine Wiedergabe, keine PTT.";
        feldtestBetaFolgebelegFeldlaufAbhakplanStatus = "Folgebeleg-Feldlauf-Abhakplan bereit: Startprotokoll, Vor-TX, FB1/Mesh-Erfassung, FB2-Laborhinweis und Export werden zusammen abgehakt.";
        feldtestBetaFolgebelegFeldlaufNachweisVorbereitungStatus = "Folgebeleg-Feldlauf-Nachweisvorbereitung bereit: Abhakpunkte werden mit Ziel-Fall, Ziel-Feld und Textbaustein vorbereitet.";
        feldtestBetaFolgebelegFeldlaufNachweisAbgleichStatus = "Folgebeleg-Feldlauf-Nachweisabgleich bereit: vorbereitete Ziel-Fälle werden gegen gespeicherte Mehrstationsnachweise geprüft.";
        feldtestBetaFolgebelegFeldlaufStartauftragStatus = "Folgebeleg-Feldlauf-Startauftrag bereit: der nächste echte FB1/Mesh-Lauf wird erst nach freiem Horchfenster geführt.";
        feldtestBetaFolgebelegFeldlaufStartauftragBefehl = "Noch kein Feldlauf-Startauftrag erzeugt.";
        feldtestBetaFolgebelegFeldlaufHorchfensterbelegStatus = "Folgebeleg-Feldlauf-Horchfensterbeleg bereit: der aktuelle FB1-Horchfensterbefund wird vor TX als frei, belegt oder offen bewertet.";
        feldtestBetaFolgebelegFeldlaufSendebelegStatus = "Folgebeleg-Feldlauf-Sendebeleg bereit: Paket-ID, Ziel und TX-Erlaubnis werden nach freiem Horchfenster belegt.";
        feldtestBetaFolgebelegFeldlaufNachlaufbelegStatus = "Folgebeleg-Feldlauf-Nachlaufbeleg bereit: ACK/NACK, Route/Hop, Ziel-Fall und Export werden nach dem Sendebeleg zusammen geprüft.";
        feldtestBetaFolgebelegFeldlaufAbschlussentscheidungStatus = "Folgebeleg-Feldlauf-Abschlussentscheidung bereit: Startauftrag, Horchfenster, Sendebeleg und Nachlauf werden zu einer Abschlusslage gebündelt.";
        feldtestBetaFolgebelegFeldlaufAbschlussNacharbeitStatus = "Folgebeleg-Feldlauf-Abschlussnacharbeit bereit: offene Ziel-Fall-Werte werden nach der Abschlussentscheidung konkret aufgelistet.";
        feldtestBetaFolgebelegFeldlaufAbschlussprotokollStatus = "Folgebeleg-Feldlauf-Abschlussprotokoll bereit: Entscheidung, Nacharbeit, Bericht und Export werden als Schlussbeleg gebündelt.";
        feldtestBetaFolgebelegFeldlaufPraxisprotokollStatus = "Folgebeleg-Feldlauf-Praxisprotokoll bereit: die Feldlaufkette wird als aktuelle Bedienfolge für den Testleiter gebündelt.";
        feldtestBetaFolgebelegFeldlaufLiveBedienmaskeStatus = "Folgebeleg-Feldlauf-Live-Bedienmaske bereit: Ziel, Paket, Horchfenster, TX-Freigabe, ACK/NACK, Route und Handgriff stehen kompakt zusammen.";
        feldtestBetaFolgebelegFeldlaufLiveErfassungsbogenStatus = "Folgebeleg-Feldlauf-Live-Erfassungsbogen bereit: echte Nach-TX-Werte werden als Eingabeliste geführt.";
        feldtestBetaFolgebelegFeldlaufLiveRueckfuehrungStatus = "Folgebeleg-Feldlauf-Live-Rückführung bereit: Live-Werte werden als Mehrstations-Ergebnisentwurf vorbereitet.";
        feldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus = "Folgebeleg-Feldlauf-Live-Übernahme bereit: speicherbare Live-Werte können in die Mehrstations-Erfassung übernommen werden.";
        feldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus = "Folgebeleg-Feldlauf-Live-Speicherprüfung bereit: übernommene Live-Werte werden gegen Startfreigabe, Pflichtfelder und Platzhalter geprüft.";
        feldtestBetaFolgebelegFeldlaufLiveAbschlussabgleichStatus = "Folgebeleg-Feldlauf-Live-Abschlussabgleich bereit: gespeicherte Live-Ergebnisse werden gegen Ziel-Fall, Paket-ID und Feldinhalt geprüft.";
        feldtestBetaFolgebelegFeldlaufLiveNachversuchauftragStatus = "Folgebeleg-Feldlauf-Live-Nachversuchauftrag bereit: offene Abschlussabgleich-Punkte werden als nächster Funk- oder Dokumentationsschritt vorbereitet.";
        feldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus = "Folgebeleg-Feldlauf-Live-Nachversuch-Zielfeldhilfe bereit: Nachversuchpunkte können geöffnet, auf Ziel-Felder vorbereitet, abgehakt und erneut geprüft werden.";
        feldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungStatus = "Folgebeleg-Feldlauf-Live-Nachversuch-Abschlussnachprüfung bereit: Nachversuch-Haken werden vor dem erneuten Abschlussabgleich zusammengefasst.";
        feldtestBetaFeldversuchStartlaufPaketStatus = "Feldversuch-Startlauf-Paket bereit: Startfreigabe, TX/RX-Handgriff, Horchfenster, Nachversuch, Fehlerfallführung und Export werden zusammen geprüft.";
        feldtestBetaFeldversuchStartlaufPaketAnsage = "Startlauf-Ansage: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufChecklisteStatus = "Feldversuch-Startlauf-Checkliste bereit: die Startlauf-Ansage wird in sieben abhakbare Handgriffe übersetzt.";
        feldtestBetaFeldversuchStartlaufChecklisteLeittext = "Startlauf-Checkliste: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufProtokollStatus = "Feldversuch-Startlauf-Protokoll bereit: die abgehakte Checkliste wird als kopierbare Nachweiszeile zusammengefasst.";
        feldtestBetaFeldversuchStartlaufProtokollZeile = "Startlauf-Protokoll: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufNachweisabgleichStatus = "Feldversuch-Startlauf-Nachweisabgleich bereit: Protokollzeile, Stationen, Freigabe, Prüfpunkte und Vor-TX-Regel werden gemeinsam geprüft.";
        feldtestBetaFeldversuchStartlaufNachweisabgleichHinweis = "Startlauf-Nachweisabgleich: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufAbgabeauftragStatus = "Feldversuch-Startlauf-Abgabeauftrag bereit: abgabebereite Startlauf-Nachweise werden als Vorlese- und Ablageauftrag zusammengefasst.";
        feldtestBetaFeldversuchStartlaufAbgabeauftragZeile = "Startlauf-Abgabeauftrag: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufRueckmeldeauftragStatus = "Feldversuch-Startlauf-Rückmeldeauftrag bereit: nach einem freigegebenen Startlauf werden die echten Rückmeldefelder vorbereitet.";
        feldtestBetaFeldversuchStartlaufRueckmeldeauftragZeile = "Startlauf-Rückmeldeauftrag: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufErfassungsbogenStatus = "Feldversuch-Startlauf-Erfassungsbogen bereit: die Rückmeldefelder werden als ausfüllbarer Nachlaufbogen vorbereitet.";
        feldtestBetaFeldversuchStartlaufErfassungsbogenZeile = "Startlauf-Erfassungsbogen: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufErfassungspruefungStatus = "Feldversuch-Startlauf-Erfassungsprüfung bereit: der Nachlaufbogen wird vor der Übernahme auf Pflichtfelder, FB1-Regel und Exportnachweis geprüft.";
        feldtestBetaFeldversuchStartlaufErfassungspruefungZeile = "Startlauf-Erfassungsprüfung: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufUebernahmehilfeStatus = "Feldversuch-Startlauf-Übernahmehilfe bereit: geprüfte Startlaufwerte werden auf Bericht, Mehrstationsfall und Nachversuch zurückgeführt.";
        feldtestBetaFeldversuchStartlaufUebernahmehilfeZeile = "Startlauf-Übernahmehilfe: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufUebernahmepruefungStatus = "Feldversuch-Startlauf-Übernahmeprüfung bereit: Bericht, Mehrstationsfall, Nachversuch und Exportzeile werden vor der echten Übernahme geprüft.";
        feldtestBetaFeldversuchStartlaufUebernahmepruefungZeile = "Startlauf-Übernahmeprüfung: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufUebernahmeauftragStatus = "Feldversuch-Startlauf-Übernahmeauftrag bereit: geprüfte Startlaufwerte werden als konkrete Aufgaben für Bericht, Mehrstationsfall, Nachversuch und Export sortiert.";
        feldtestBetaFeldversuchStartlaufUebernahmeauftragZeile = "Startlauf-Übernahmeauftrag: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufUebernahmerueckmeldungStatus = "Feldversuch-Startlauf-Übernahmerückmeldung bereit: ausgeführte Übernahmeaufgaben werden für Testleitung, Bericht und Export als Rückmeldezeile vorbereitet.";
        feldtestBetaFeldversuchStartlaufUebernahmerueckmeldungZeile = "Startlauf-Übernahmerückmeldung: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgefreigabeStatus = "Feldversuch-Startlauf-Folgefreigabe bereit: Berichtlage, Funkdatenlage, Exportlage, Nacharbeit und Testleitung werden für den nächsten Feldlauf bewertet.";
        feldtestBetaFeldversuchStartlaufFolgefreigabeZeile = "Startlauf-Folgefreigabe: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufStartauftragStatus = "Feldversuch-Startlauf-Folgelauf-Startauftrag bereit: Testleitung, Technikstartcheck, Vor-TX-FB1-Horchfenster, Stationsdaten und Rückfallplan werden für den nächsten Feldlauf vorbereitet.";
        feldtestBetaFeldversuchStartlaufFolgelaufStartauftragZeile = "Startlauf-Folgelauf-Startauftrag: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegStatus = "Feldversuch-Startlauf-Folgelauf-Horchfensterbeleg bereit: freie Frequenz, gültiger FB1-Rahmen, Kollisionsschutz, Testleitung und Exportbeleg werden vor der nächsten Sendefreigabe geprüft.";
        feldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegZeile = "Startlauf-Folgelauf-Horchfensterbeleg: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeStatus = "Feldversuch-Startlauf-Folgelauf-Sendefreigabe bereit: Horchfenster, Testleitung, Paketprüfung, PTT-Sperre und Abbruchregel werden vor dem nächsten Sendebeleg bewertet.";
        feldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeZeile = "Startlauf-Folgelauf-Sendefreigabe: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufSendebelegStatus = "Feldversuch-Startlauf-Folgelauf-Sendebeleg bereit: PTT-Handgriff, Paketrahmen, Antwortlage, Abbruchfall und Exportübergabe werden für den echten Folgelauf dokumentiert.";
        feldtestBetaFeldversuchStartlaufFolgelaufSendebelegZeile = "Startlauf-Folgelauf-Sendebeleg: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegStatus = "Feldversuch-Startlauf-Folgelauf-Nachlaufbeleg bereit: Antwortauswertung, Nachversuchentscheidung, Exportabschluss, Testleitungsrückmeldung und nächster Lauf werden nach dem Sendebeleg zusammengeführt.";
        feldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegZeile = "Startlauf-Folgelauf-Nachlaufbeleg: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungStatus = "Feldversuch-Startlauf-Folgelauf-Abschlussentscheidung bereit: Nachlauf, Abschlusslage, Doppelsendungsschutz, Nachversuchübergabe und Export werden nach dem Nachlauf gemeinsam bewertet.";
        feldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungZeile = "Startlauf-Folgelauf-Abschlussentscheidung: noch nicht erzeugt.";
        feldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitStatus = "Feldversuch-Startlauf-Folgelauf-Abschlussnacharbeit bereit: Abschlussübernahme, offene Nacharbeit, Nachversuchübergabe, Exportmarkierung und nächster Beleg werden nach der Abschlussentscheidung sortiert.";
        feldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitZeile = "Startlauf-Folgelauf-Abschlussnacharbeit: noch nicht erzeugt.";
        // The compact start status and the next-work-point texts start waiting for a start
        // approval. No approval is evaluated here.
        feldtestBetaStartstatusKompakt = "Beta-Startstatus bereit: Startentscheidung wird kompakt als bereit, warnend bereit oder gesperrt angezeigt.";
        feldtestBetaNaechsterFunkarbeitspunktStatus = "Nächster Funkarbeitspunkt bereit: nach der Startfreigabe wird der erste offene Funkfall hervorgehoben.";
        feldtestBetaNaechsterFunkarbeitspunktDetail = "Noch keine Feldversuchs-Startfreigabe ausgewertet.";
        feldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = "Arbeitsanweisung: nach der Startfreigabe zeigt FunkBrücke den nächsten Funkarbeitspunkt mit Ziel-Fall und Pflichtfeldern.";
        feldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus = "Übernahmehilfe: Fall öffnen, dann wird ein Textbaustein für das erste offene Pflichtfeld vorbereitet.";
        feldtestBetaNaechsterFunkarbeitspunktUebernahmeText = "Noch kein Textbaustein vorbereitet.";
        feldtestBetaOffeneFeldtestdatenStatus = "Offene Feldtestdaten bereit: Mess- und Nachweisaufgaben werden nach Station und Phase gesammelt.";
        feldtestBetaOffeneFeldtestdatenFokusStatus = "Fokus blockierende Feldtestdaten bereit: Sperren werden kompakt hervorgehoben.";
        feldtestBetaOffeneFeldtestdatenFilterStatus = "Gesamtliste zeigt alle offenen Feldtestpunkte.";
        // The export package check text lists what will be checked. The matching check-point list
        // is created empty further down.
        feldtestBetaExportpaketPruefungStatus = "Exportpaket-Prüfer bereit: EXE, Anleitung, Changelog, Protokolle, old-Archiv und .sha256-Freiheit werden geprüft.";
        feldtestBetaProbelaufStatus = "Beta-Probelauf bereit: Generalprobe für Rollen, Frequenz, Abbruchwort, Testfälle, Nachweise und Export.";
        feldteamTeilnehmerBestaetigung = "DN1ABC/P bestätigt Station A; DN0XYZ bestätigt Station B.";
        feldteamStandort = "Standort offen";
        feldteamAntenne = "Antenne offen";
        feldteamTestfreigabe = "Testfreigabe offen";
        feldtestMehrstationsTestmodusStatus = "Mehrstations-Testmodus bereit: Station A/B/C werden Schritt für Schritt geführt.";
        feldtestBerichtStatus = "Feldtestbericht-Vorlage bereit: Exportübersicht, Abnahme und Archiv können als Berichtspaket zusammengeführt werden.";
        letzterFeldtestBericht = "noch kein Feldtestbericht gespeichert";
        feldtestBerichtEntwurfStatus = "Feldtestbericht-Entwurf: noch nicht gespeichert.";
        feldtestBerichtEntwurfZeitachseStatus = "Entwurfs-Zeitachse: noch keine Zwischenstände.";
        letzterFeldtestBerichtEntwurfZeitachsenExport = "noch kein Zeitachsen-Export gespeichert";
        feldtestArchivStatus = "Feldtest-Archiv: noch keine Ereignisse geladen.";
        letzterFeldtestArchivExport = "noch kein Feldtest-Archivexport gespeichert";
        // feldtestArchivFilter "Alle" and feldtestArchivSortierung "Neueste zuerst" are the first
        // entries of FeldtestArchivFilterOptionen and FeldtestArchivSortierOptionen, so both
        // selections start on listed options.
        feldtestArchivFilter = "Alle";
        feldtestArchivSortierung = "Neueste zuerst";
        feldtestBerichtBeobachtung = "Mehrstationsversuch vorbereitet; echte Beobachtung nach dem Funkversuch ergänzen.";
        // Cause, action and result of the field test report start as "noch nicht ausgefüllt", and
        // the observation text holds a preparatory note.
        feldtestBerichtUrsache = "noch nicht ausgefüllt";
        feldtestBerichtMassnahme = "noch nicht ausgefüllt";
        feldtestBerichtErgebnis = "noch nicht ausgefüllt";
        feldtestBerichtBeteiligteStationen = "DN1ABC/P, DN0XYZ";
        profilName = "Standardprofil DN1ABC";
        // The station call sign comes from StandardEigenesRufzeichen. Operator, locator, QTH,
        // antenna and extra fields start empty, and the TRX description has a default.
        stationsRufzeichen = StandardEigenesRufzeichen;
        operatorName = "";
        stationsLocator = "";
        stationsQth = "";
        stationsTrxBeschreibung = "Yaesu FT-991A";
        stationsAntenneBeschreibung = "";
        stationsZusatzangaben = "";
        stationsProfilStatus = "Stationsprofil: Rufzeichen ist die Mesh-Adresse; Locator, QTH, TRX und Antenne können ergänzt werden.";
        profilStatus = "Profil bereit: Einstellungen können gespeichert oder geladen werden.";
        // profilDateiPfad starts empty and is replaced through ProfilDateiPfad with the profile
        // store's path near the end of the constructor.
        profilDateiPfad = string.Empty;
        makroName = string.Empty;
        makroBeschreibung = string.Empty;
        makroText = string.Empty;
        makroStatus = "Makro-Vorlagen bereit.";
        formularName = string.Empty;
        formularKategorie = string.Empty;
        formularFelderText = string.Empty;
        formularWerteText = string.Empty;
        formularStatus = "Formular-Vorlagen bereit.";
        dateiPfadEingabe = string.Empty;
        // A default file name and a short text are filled in so a first chunk test can start
        // without typing anything.
        dateiNameEingabe = "lagebericht.txt";
        dateiTextEingabe = "FunkBrücke Dateiübertragung: kurzer Lagebericht für den ersten Chunk-Test.";
        // Chunk size starts at DateiTransferCodec.StandardChunkGroesse, and the status text is
        // built from the codec's limits. If MinimaleChunkGroesse were 32 and MaximaleChunkGroesse
        // 256, the text would end "Chunks 32-256 Byte", with the maximum file size formatted by
        // FormatiereDateigroesse before it.
        dateiChunkGroesse = DateiTransferCodec.StandardChunkGroesse;
        dateiTransferStatus = $"Dateiübertragung bereit: maximal {DateiTransferCodec.FormatiereDateigroesse(DateiTransferCodec.MaximaleDateigroesseBytes)}, Chunks {DateiTransferCodec.MinimaleChunkGroesse}-{DateiTransferCodec.MaximaleChunkGroesse} Byte.";
        dateiSendePufferStatus = "Datei-Sendepuffer bereit.";
        dateiSendePufferChunkAuswahl = string.Empty;
        meshDateiArbeitsStatus = "Mesh-Datei-Arbeitsliste bereit.";
        // meshDateiArbeitsFilter "Offen" is the first entry of MeshDateiArbeitsFilterOptionen
        // created further down.
        meshDateiArbeitsFilter = "Offen";
        meshDateiDetailStatus = "Keine Mesh-Datei ausgewählt.";
        meshDateiDiagnoseStatus = "Mesh-Datei-Diagnose bereit.";
        meshDateiDiagnoseAktion = "Diagnose-Aktion";
        meshDateiDiagnoseSimulation = "Diagnose-Simulation";
        meshDateiVerbundStatus = "Mesh-Datei-Verbund wartet auf Auswahl.";
        meshDateiWiederanlaufStatus = "Mesh-Datei-Wiederanlauf: wartet auf Sendepuffer und Ausgangskorb.";
        letzteEmpfangeneDatei = "noch keine Datei empfangen";
        fehlendeDateiChunks = "keine offenen Datei-Chunks";
        // The mesh target starts as BroadcastRufzeichen. ZielRufzeichenAuswahl starts with that
        // value as its only entry, so the selected target matches a list item.
        meshZielRufzeichen = BroadcastRufzeichen;
        meshStatus = "Mesh bereit: jede Station kann als Weiterleiter arbeiten.";
        meshKartenStatus = "Mesh-Karte bereit: Stationen mit Locator erscheinen nach empfangenen Profil-Kurzpaketen.";
        fb2lWebStatus = "FB2L-Webkarte bereit: eigene Station und frische Mesh-Nachbarn werden automatisch an fb2l.karte.example gemeldet.";
        // The mesh map path starts empty, and the multi-station diagnosis and field-test limits
        // texts start in a waiting state.
        meshKartenDateiPfad = string.Empty;
        meshMehrstationsDiagnoseStatus = "Mehrstationsdiagnose: wartet auf Mesh-Links und Zielroute.";
        feldtestGrenzenStatus = "Feldtestgrenzen: Paketgrößen, Mesh-Zeiten, Retry und Dateilimits warten auf Prüfung.";
        // Both short-start texts come from the plan built once in the static constructor, so every
        // instance shows the same Kurzstatus and Sicherheitsregel.
        feldtestKurzstartStatus = FeldtestKurzstartPlan.Kurzstatus;
        feldtestKurzstartSicherheitsregel = FeldtestKurzstartPlan.Sicherheitsregel;
        feldtestDiagnoseStatus = "Feldtest-Diagnosehilfe: Kanal, Route, ACK, TTL, Retry, NACK und Resume mit Ursache und nächster Handlung.";
        meshAktuelleRoute = "noch keine Route berechnet";
        // The FB2 narrowband texts from here on describe a chain in which each stage waits on the
        // one before it. The block codec waits on the reference frame, FEC on the block codec,
        // symbols on FEC data, and so on down to the RX report. All of them are literal texts, and
        // no stage is computed here.
        fb2PlanStatus = "FB2 bereit: Modusleiter bis OFDM, Link-Bake und Airtime-Schätzung.";
        fb2BetriebsprofilStatus = "FB2-Betriebsprofil: SSB schmal, breite Modi gesperrt.";
        fb2SchmalbandStatus = "FB2-Schmalband: SSB-Kandidaten bis 2,4 kHz warten auf die erste Planung.";
        fb2SchmalbandRahmenStatus = "FB2-Schmalband-Rahmenplan: robustes Profil noch nicht berechnet.";
        fb2SchmalbandAirtimeStatus = "FB2-Schmalband-Airtime: wartet auf Referenzrahmen.";
        fb2SchmalbandBlockStatus = "FB2-Schmalband-Blockcodec: wartet auf Referenzrahmen.";
        fb2SchmalbandFecStatus = "FB2-Schmalband-FEC: wartet auf Blockcodec.";
        fb2SchmalbandSymbolStatus = "FB2-Schmalband-Symbolplan: wartet auf FEC-/Interleaver-Daten.";
        fb2SchmalbandPhasenStatus = "FB2-Schmalband-Phasenplan: wartet auf Symbolgruppen.";
        fb2SchmalbandBasisbandStatus = "FB2-Schmalband-Basisband: wartet auf Phasenplan.";
        fb2SchmalbandSampleStatus = "FB2-Schmalband-Samples: wartet auf Basisbandplan.";
        fb2SchmalbandAudioRxVorstufeStatus = "FB2-Schmalband-Audio-RX-Vorstufe: wartet auf interne Snapshot-Metadaten.";
        fb2SchmalbandAudioRxSyncStatus = "FB2-Schmalband-Audio-RX-Sync: wartet auf Synchronwortfenster.";
        fb2SchmalbandAudioRxTrainingStatus = "FB2-Schmalband-Audio-RX-Training: wartet auf Pilotfenster.";
        fb2SchmalbandAudioRxSymbolfensterStatus = "FB2-Schmalband-Audio-RX-Symbolfenster: wartet auf Trainingkorrekturen.";
        fb2SchmalbandAudioRxAbtastStatus = "FB2-Schmalband-Audio-RX-Abtastung: wartet auf korrigierte Symbolfenster.";
        fb2SchmalbandAudioRxDemapperStatus = "FB2-Schmalband-Audio-RX-Demapper: wartet auf Symbolabtastung.";
        fb2SchmalbandAudioRxDatenStatus = "FB2-Schmalband-Audio-RX-Datenrücklauf: wartet auf Demapper-Softbits.";
        fb2SchmalbandAudioRxNutzdatenStatus = "FB2-Schmalband-Audio-RX-Nutzdatenrücklauf: wartet auf Audio-RX-Datenrücklauf.";
        fb2SchmalbandRxQuelleStatus = "FB2-Schmalband-RX-Quelle: wartet auf Audioeingangspuffer.";
        fb2SchmalbandRxSchattenKetteStatus = "FB2-Schmalband-RX-Schattenkette: wartet auf Eingangspuffer-Metadaten.";
        fb2SchmalbandRxTestStatus = "FB2-Schmalband-RX-Testauswertung: wartet auf kontrollierte Audiosamples.";
        fb2SchmalbandRxSampleEntscheidungStatus = "FB2-Schmalband-RX-Sampleentscheidungen: wartet auf auswertbare Testaufnahme.";
        fb2SchmalbandRxSoftbitDiagnoseStatus = "FB2-Schmalband-RX-Softbitdiagnose: wartet auf kontrollierte Sampleentscheidungen.";
        fb2SchmalbandRxDemapperDiagnoseStatus = "FB2-Schmalband-RX-Demapperdiagnose: wartet auf kontrollierte Softbitdiagnose.";
        fb2SchmalbandRxDatenRuecklaufDiagnoseStatus = "FB2-Schmalband-RX-Datenrücklaufdiagnose: wartet auf kontrollierte Demappergruppen.";
        fb2SchmalbandRxFecNutzdatenDiagnoseStatus = "FB2-Schmalband-RX-FEC-/Nutzdatendiagnose: wartet auf kontrollierte Byte-Kandidaten.";
        fb2SchmalbandLoopbackStatus = "FB2-Schmalband-Loopback: wartet auf interne Samples.";
        fb2SchmalbandLoopbackDatenStatus = "FB2-Schmalband-Datenrücklauf: wartet auf zurückgewonnene Symbole.";
        fb2SchmalbandNutzdatenStatus = "FB2-Schmalband-Nutzdatenrücklauf: wartet auf FEC-Eingangsbytes.";
        fb2SchmalbandRundlaufStatus = "FB2-Schmalband-Rundlauf: wartet auf interne Rundlaufdaten.";
        fb2SchmalbandRxPfadStatus = "FB2-Schmalband-RX-Pfadauswahl: wartet auf Audio-RX- und Loopback-Kandidaten.";
        fb2SchmalbandRxUebergabeStatus = "FB2-Schmalband-RX-Übergabe: wartet auf rückgewonnene Nutzlast.";
        fb2SchmalbandRxKetteStatus = "FB2-Schmalband-RX-Kette: wartet auf RX-Übergabe, Laborannahme und Verarbeitungskandidat.";
        fb2SchmalbandRxLaborStatus = "FB2-Schmalband-RX-Laborannahme: wartet auf RX-Übergabe.";
        fb2SchmalbandRxSchattenStatus = "FB2-Schmalband-RX-Schattenannahme: wartet auf Audio-RX-Kandidaten.";
        fb2SchmalbandRxPipelineStatus = "FB2-Schmalband-RX-Verarbeitung: wartet auf geprüften FB2-Kandidaten.";
        fb2SchmalbandRxMassnahmenStatus = "FB2-Schmalband-RX-Maßnahmen: wartet auf RX-Kettenereignisse.";
        fb2SchmalbandRxPruefberichtStatus = "FB2-Schmalband-RX-Prüfbericht: wartet auf RX-Maßnahmen.";
        fb2SchmalbandRxPruefberichtDetails = "Noch kein kompakter RX-Prüfbericht verfügbar.";
        fb2SchmalbandRxPruefberichtSpeicherStatus = "FB2-RX-Prüfbericht noch nicht gespeichert.";
        // The RX field defaults repeat the CAT defaults: LeitstationRufzeichen as counterpart,
        // "14.109.500 Hz" and "DATA-USB", each a separate literal. A test location and a series
        // identifier are added.
        fb2RxFeldGegenstation = LeitstationRufzeichen;
        fb2RxFeldTestort = "lokaler Laborplatz";
        fb2RxFeldFrequenz = "14.109.500 Hz";
        fb2RxFeldBetriebsart = "DATA-USB";
        fb2RxFeldserienKennung = "SB-R-Feldtest-001";
        fb2RxPruefberichtListeStatus = "Gespeicherte FB2-RX-Prüfberichte noch nicht geladen.";
        fb2RxWavWiederanalyseStatus = "FB2-RX-WAV-Wiederanalyse: wartet auf ausgewählten Prüfbericht mit geprüfter WAV-Datei.";
        fb2RxWavWiederanalyseBilanzStatus = "FB2-RX-WAV-Bilanz: wartet auf die erste Wiederanalyse.";
        fb2RxWavWiederanalyseVergleichStatus = "FB2-RX-WAV-Vergleich: noch keine Wiederanalyse-Bilanz im Verlauf.";
        fb2RxWavPruefberichtHistorieStatus = "FB2-RX-WAV-Historie: wartet auf gespeicherte Prüfberichte.";
        fb2RxWavRxEntscheidungStatus = "FB2-RX-WAV-Entscheidung: wartet auf Prüfbericht-Historie.";
        fb2RxWavWiederanalyseVergleichAuswahlStatus = "FB2-RX-WAV-Auswahlvergleich: noch kein Prüfbericht ausgewählt.";
        // Both WAV filters start on "Alle", the first entry of the matching option lists created
        // further down.
        fb2RxWavWiederanalyseVergleichFilter = "Alle";
        fb2RxWavRxFeldserienBilanzFilter = "Alle";
        fb2RxWavRxFeldserienSprungStatus = "FB2-RX-Feldserienhilfe: Bilanz auswählen und Ursache öffnen.";
        fb2RxWavRxFeldserienUrsachenDetail = "Noch keine Feldserienursache geöffnet.";
        fb2RxWavRxFeldserienUrsachenExportStatus = "Feldserien-Ursachenbericht noch nicht exportiert.";
        fb2LinkBakeVorschau = "FB2L-Link-Bake noch nicht berechnet.";
        fb2LinkBakeMeshAnbindungStatus = "FB2L-Mesh-Anbindung wartet auf eine empfangene Link-Bake.";
        fb2PrimaerHopStatus = "FB2-Primär-Hop noch nicht berechnet.";
        fb2ErsatzHopStatus = "FB2-Ersatz-Hop noch nicht berechnet.";
        fb2AirtimeStatus = "FB2-Airtime wartet auf Sendewarteschlange.";
        fb2LaborStatus = "FB2-Audio bereit: 2-FSK bis OFDM schnell können ohne Funk-TX geprüft werden.";
        fb2LaborUebersichtStatus = "FB2-Audio bereit: Loopback, Testaudio und Audio-RX gemeinsam überwachen.";
        // Last lab values start as "-", which stands for no value yet.
        fb2LaborLetzterModus = "-";
        fb2LaborLetzteSequenz = "-";
        fb2LaborLetzteAktion = "-";
        fb2LaborLetzteQualitaet = "-";
        fb2LaborLetzteDauer = "-";
        fb2LaborNaechsteAktion = "Audiomodus wählen, dann Loopback, Testaudio oder RX starten.";
        fb2LaborErwarteterRxStatus = "Erwarteter FB2-RX: noch kein Testaudio ausgegeben.";
        fb2LaborErwarteterModus = "-";
        fb2LaborErwarteteSequenz = "-";
        fb2LaborErwarteteNutzdaten = "-";
        fb2LaborRxVergleichStatus = "RX-Vergleich wartet auf FB2-Testaudio und Audio-RX.";
        // fb2LaborEreignisFilter "Alle" is the first entry of Fb2LaborEreignisFilterOptionen, and
        // the filter status text says that all events are visible to match.
        fb2LaborEreignisFilter = "Alle";
        fb2LaborEreignisFilterStatus = "FB2-Laborereignisse: alle Ereignisse sichtbar.";
        fb2LaborEreignisDetail = "Noch kein FB2-Laborereignis ausgewählt.";
        fb2LaborModusStatus = "FB2-Audiomodus: Profil wählen, erlaubte Modi werden markiert.";
        fb2TestaudioStatus = "FB2-Testaudio gesperrt: erst freigeben, dann gewählten Audiomodus über den Ausgang ausgeben.";
        fb2AudioRxStatus = "FB2-Audio-RX bereit: Audioeingang starten, dann gewählten Labormodus aus dem Puffer prüfen.";
        fb2MvpBetriebsfreigabeStatus = "FB2-Betriebsfreigabe bereit: 2-FSK bis OFDM schnell, Audio, Horchfenster und PTT-Sperre prüfen.";
        fb2MvpBetriebsfreigabeNaechsteAktion = "MVP prüfen, bevor Dauer-RX oder kontrolliertes Testaudio als nächster Schritt geöffnet wird.";
        // The "Bereit" summary lines such as this one are fixed strings whose parts are joined
        // with " · ". They are not built from the underlying flags here.
        fb2MvpBetriebsfreigabeBereit = "Dauer-RX: offen · Testaudio: offen · produktiver TX: gesperrt";
        fb2MvpSendeauftragStatus = "FB2-MVP-Sendeauftrag trocken: noch nicht geprüft.";
        fb2MvpSendeauftragDetails = "Noch kein FB2-MVP-Auftrag vorbereitet.";
        fb2MvpSendeauftragRahmen = "Rahmen: -";
        fb2MvpSendeauftragArtefaktStatus = "FB2-MVP-Sendeauftrag-Artefakt: noch nicht geschrieben.";
        fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: noch nicht geprüft.";
        fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel offen.";
        fb2MvpKettenstatus = "FB2-MVP-Kettenstatus: noch nicht bewertet.";
        fb2MvpKettenNaechsteAktion = "Erst MVP prüfen, dann FB2-Auftrag und Artefaktprüfung ausführen.";
        fb2MvpRxNachweisStatus = "FB2-MVP-RX-Nachweis: noch nicht bewertet.";
        fb2MvpRxNachweisBereit = "RX-Nachweis: offen · bestätigter Treffer: offen · produktiver TX: gesperrt";
        fb2MvpRxNachweisNaechsteAktion = "Dauer-RX starten und auf erwarteten FB2-Rahmen warten.";
        fb2MvpTestTxStatus = "FB2-MVP-Test-TX: noch nicht geprüft.";
        fb2MvpTestTxBereit = "Einzelschuss: gesperrt · CAT-PTT: gesperrt · Automatik: aus";
        fb2MvpTestTxNaechsteAktion = "Lokale Kette prüfen, CAT verbinden, Kanalwache aktivieren und Test-TX bewusst freigeben.";
        fb2MvpGegenstationsRxStatus = "FB2-MVP-Gegenstations-RX: noch kein FB2-Test-TX-Rahmen ausgewertet.";
        fb2MvpGegenstationsRxBereit = "RX-Nachweis: offen · Rahmen: offen · TX-Sicherheit: bereit";
        fb2MvpGegenstationsRxNaechsteAktion = "Dauer-RX starten oder RX-Suche ausführen, dann Gegenstations-RX prüfen.";
        fb2MvpRueckmeldungStatus = "FB2-MVP-ACK/NACK: noch nicht geprüft.";
        fb2MvpRueckmeldungBereit = "ACK/NACK: offen · Steuerrahmen: offen · Automatik: gesperrt";
        fb2MvpRueckmeldungRahmen = "Rahmen: -";
        fb2MvpRueckmeldungNaechsteAktion = "Gegenstations-RX bestätigen, dann ACK- oder NACK-Regel prüfen.";
        fb2MvpManuelleAntwortStatus = "FB2-MVP-manuelle Antwort: noch nicht vorgemerkt.";
        fb2MvpManuelleAntwortBereit = "Vormerkung: offen · Senden: gesperrt · Automatik: gesperrt";
        fb2MvpManuelleAntwortRahmen = "Rahmen: -";
        fb2MvpManuelleAntwortNaechsteAktion = "ACK- oder NACK-Regel prüfen, dann Antwort manuell vormerken.";
        fb2MvpManuellerAntwortSendeauftragStatus = "FB2-MVP-manueller Antwort-Sendeauftrag: noch nicht geprüft.";
        fb2MvpManuellerAntwortSendeauftragBereit = "Auftrag: offen · CAT-PTT: gesperrt · Einzelschuss: gesperrt";
        fb2MvpManuellerAntwortSendeauftragRahmen = "Rahmen: -";
        fb2MvpManuellerAntwortSendeauftragNaechsteAktion = "Antwort vormerken, Antwort-TX bewusst freigeben und Sendeauftrag prüfen.";
        fb2MvpAntwortEinzelschussStatus = "FB2-MVP-ACK/NACK-Einzelschuss: noch nicht geprüft.";
        fb2MvpAntwortEinzelschussBereit = "Einzelschuss: gesperrt · CAT-PTT: gesperrt · Automatik: aus";
        fb2MvpAntwortEinzelschussRahmen = "Rahmen: -";
        fb2MvpAntwortEinzelschussNaechsteAktion = "Antwortauftrag prüfen, Einzelschuss bewusst freigeben und dann erneut prüfen.";
        fb2MvpRundlaufAmpelStatus = "FB2-MVP-Rundlauf: Ampel offen.";
        fb2MvpRundlaufNaechsteAktion = "Test-TX, Gegenstations-RX, ACK/NACK-Antwort und ACK/NACK-RX nacheinander prüfen.";
        fb2MvpTimeoutStatus = "FB2-MVP-Timeouts: noch nicht bewertet.";
        fb2MvpTimeoutNaechsteAktion = "Rundlauf starten und danach Fristen passiv prüfen.";
        fb2MvpQsoAssistentStatus = "FB2-MVP-QSO-Assistent bereit: geführter Zwei-Stationen-Ablauf wartet auf aktuelle Prüfung.";
        fb2MvpQsoAssistentAktuellerSchritt = "Aktueller Schritt: noch nicht geprüft.";
        // The QSO assistant progress shows "0/12" as a literal. The step list it refers to is
        // created empty further down.
        fb2MvpQsoAssistentFortschritt = "Fortschritt: 0/12 bereit.";
        fb2MvpQsoAssistentNaechsterBedienbefehl = "Nächster Bedienbefehl: QSO-Assistent prüfen.";
        fb2MvpQsoAssistentFuehrung = "Bedienpfad: passive Prüfung ohne PTT, ohne Warteschlange und ohne automatische Wiederholung.";
        fb2MvpQsoAssistentSchaltflaechenText = "Nächsten QSO-Schritt prüfen";
        fb2MvpFeldtestStartRollencheckStatus = "FB2-MVP-Start-/Rollencheck: wartet auf QSO-Assistent oder Rollencheck-Prüfung.";
        fb2MvpFeldtestStartRollencheckZeile = "noch kein FB2-MVP-Start-/Rollencheck erzeugt";
        fb2MvpFeldtestStartRollencheckNaechsteAktion = "Testauftrag, harte Freigabe, Rollen, Kanal und QSO-Protokollpflicht prüfen.";
        fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll: noch nicht gespeichert.";
        fb2MvpQsoProtokollVorschau = "Noch kein FB2-MVP-QSO-Protokoll ausgewählt.";
        fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll: noch nicht gespeichert.";
        fb2MvpFeldtestAbnahmeProtokollVorschau = "Noch kein FB2-MVP-Abnahme-Protokoll ausgewählt.";
        fb2MvpFeldtestAbnahmeProtokollPruefung = "Abnahme-Protokoll-Prüfung: noch nicht ausgeführt.";
        fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle: noch nicht ausgeführt.";
        fb2MvpFeldtestAbnahmeStatus = "FB2-MVP-Feldtest-Abnahme: wartet auf vollständige Nachweiskette.";
        fb2MvpFeldtestAbnahmeBereit = "Abnahme: offen · QSO-Protokoll: offen · Automatik: gesperrt";
        fb2MvpFeldtestAbnahmeNaechsteAktion = "Start-/Rollencheck, RX-/ACK-Fenster, Rundlauf und QSO-Protokoll gemeinsam prüfen.";
        fb2MvpRueckmeldungRxStatus = "FB2-MVP-ACK/NACK-RX: noch kein Steuerrahmen ausgewertet.";
        fb2MvpRueckmeldungRxBereit = "Zuordnung: offen · Typ: offen · Automatik: gesperrt";
        fb2MvpRueckmeldungRxNaechsteAktion = "ACK/NACK-Steuerrahmen empfangen und der Test-TX-Sequenz zuordnen.";
        // Continuous RX starts off. Its button text reads "Dauer-RX starten", and the status texts
        // wait for the audio input.
        fb2DauerRxSchaltflaechenText = "Dauer-RX starten";
        fb2DauerRxStatus = "FB2-Dauer-RX aus: wartet auf Audioeingang und MVP-Freigabe.";
        fb2DauerRxLetzterTreffer = "Noch kein FB2-Dauer-RX-Treffer.";
        einfachFb2DauerRxStatus = "FB2-Auto-RX: aus.";
        einfachFb2DauerRxDetail = "Dauer-RX kann den Audioeingang gedrosselt auf gültige FB2-Rahmen prüfen und Treffer in den normalen RX-Pfad übernehmen.";
        einfachFb2LiveRxStatus = "FB2-Live-RX: wartet auf Audioeingang und Dauer-RX.";
        einfachFb2LiveRxDetail = "Die Praxisliste zeigt Audioquelle, TX-Sperre, Suchmodi, Suchfenster, Decoder, RX-Übernahme und Mesh-Andockpunkt.";
        einfachFb2LiveRxNaechsteAktion = "Audioeingang starten, Dauer-RX einschalten und auf einen echten FB2-Rahmen warten.";
        einfachFb2MeshAndockStatus = "Mesh-Andockpunkt: wartet auf FB2- oder FB2L-Live-RX-Treffer; produktive Weiterleitung bleibt gesperrt.";
        // FB2 mesh automation starts with a blocked text. Its detail lists the conditions that
        // later code is described as checking before anything is queued.
        fb2MeshAutomatikStatus = "FB2-Mesh-Automatik: gesperrt.";
        fb2MeshAutomatikDetail = "Automatische FB2-Mesh-Weiterleitung wird erst nach Feldnachweis, Kanalprüfung, Horchfenster, Sendesicherheit und bewusster Freigabe eingereiht.";
        fb2MeshPraxisfreigabeStatus = "Mesh-Praxisfreigabe: wartet auf Route.";
        fb2MeshPraxisfreigabeDetail = "Prüft Route, Nachbarlink, Bedienfreigabe, Kanalwache, Sendesicherheit und TX-Lage.";
        fb2MeshPraxisfreigabeNaechsteAktion = "Route berechnen oder Nachbar-Feldnachweise laden.";
        einfachFb2TestTxPraxisStatus = "FB2-Test-TX: bereit für beaufsichtigte Einzelschüsse nach Horchfenster; keine Automatik.";
        einfachFb2TestTxPraxisDetail = "Vor jedem Test-TX bleiben Kanalprüfung, bewusste Freigabe, CAT-PTT-Sperre und Einzelschussgrenze sichtbar.";
        // Mesh automation is on. The beacon interval is 5 minutes, TTL 30 minutes, hops at most 6,
        // duplicate memory 45 minutes and link age 30 minutes. meshParameterStatus states TTL,
        // hops, memory and link age as its own literals, so it stays correct only while these
        // values are unchanged.
        meshAutomatikAktiv = true;
        meshBakeStatus = "Automatische Mesh-Bake sparsam aktiv: Routine, ohne ACK, mit Zufallsversatz.";
        meshDuplikatStatus = "Mesh-Duplikatschutz bereit: Paket-IDs werden 45 Minuten gemerkt.";
        meshZustellStatus = "Mesh-Zustellbestätigung bereit: Ende-zu-Ende-ACKs laufen über das Mesh zurück.";
        meshFehlerStatus = "Mesh-Fehlerantwort bereit: unzustellbare Pakete können zum Ursprung zurückgemeldet werden.";
        meshBakeIntervallMinuten = 5;
        meshTtlMinuten = 30;
        meshMaximaleHops = 6;
        meshDuplikatMerkerMinuten = 45;
        meshLinkAlterMinuten = 30;
        // Outbox retries are spaced 2 minutes apart, with at most 3 send attempts.
        meshAusgangskorbWiederholMinuten = 2;
        meshAusgangskorbMaximaleSendeversuche = 3;
        meshParameterStatus = "Mesh-Parameter bereit: TTL 30 min, 6 Hops, Merker 45 min, Links 30 min.";
        // The channel check and the FB1 listening window are on. The window is 3 seconds, and the
        // channel watch waits 15 seconds with automatic continuation switched on.
        kanalFreiPruefungAktiv = true;
        kanalFreiStatus = "FB1-Kanalprüfung bereit: vor jeder Sendung wird auf gültige FB1-Rahmen gehört.";
        fb1HorchfensterAktiv = true;
        fb1HorchfensterSekunden = 3;
        fb1HorchfensterStatus = "FB1-Horchfenster bereit: Nur gültige FB1-Rahmen sperren die Sendung.";
        kanalwaechterStatus = "Kanalwächter frei: kein fremder FB1-Rahmen gehört.";
        letzterFb1RahmenStatus = "noch kein FB1-Rahmen gehört";
        kanalwaechterWartezeitSekunden = 15;
        kanalwaechterAutoFortsetzen = true;
        // Mesh table and outbox paths start empty and the storage texts say when saving happens.
        // No file is read by these lines.
        meshSpeicherStatus = "Mesh-Tabelle wird lokal gespeichert, sobald Statusbaken empfangen werden.";
        meshTabelleDateiPfad = string.Empty;
        meshAusgangskorbStatus = "Mesh-Ausgangskorb bereit: offene Zustellungen werden gespeichert.";
        meshAusgangskorbDateiPfad = string.Empty;
        // FB2 mesh live, practice, report and load texts start waiting, and the report path starts
        // empty.
        fb2MeshLiveStatus = "FB2-Mesh-Live: wartet auf FB2-Mesh-Auftrag.";
        fb2MeshLiveDetail = "Offene FB2-Mesh-Aufträge werden auf Rückweg-ACK, Timeout, Ersatzroute und Fehlerantwort geprüft.";
        fb2MeshPraxisStatus = "FB2-Mesh-Praxisrundlauf: noch nicht gestartet.";
        fb2MeshPraxisDetail = "Der Test führt eine 6-Hop-Kette mit Rückweg-ACK lokal ohne HF durch.";
        fb2MeshPraxisberichtStatus = "FB2-Mesh-Praxisbericht: noch nicht exportiert.";
        fb2MeshPraxisberichtPfad = string.Empty;
        fb2MeshLastStatus = "FB2-Mesh-Lastprüfung: noch nicht gestartet.";
        fb2MeshLastDetail = "Prüft die Live-Bewertung im Hintergrund, damit UI, RX, Warteschlange und Sendemotor nicht synchron blockiert werden.";
        stationskopf = "DN1ABC/P · JO42 · Notfunkprofil Ortsverband";
        FooterText = "© 2026 Max Beispiel, funker@mail.example";
        // The software version is taken from ErmittleSoftwareVersion() at construction time.
        SoftwareVersion = ErmittleSoftwareVersion();
        UeberStatusText = "Prototyp für eine neue digitale Amateurfunk-Betriebsart mit FT-991A-Steuerung, FB1-Betrieb, Mesh und vorbereitetem FB2-Laborpfad.";
        UeberCopyrightText = "© 2026 Max Beispiel, funker@mail.example";
        UeberDownloadAdresse = "https://downloads.funkstation.example/FunkBruecke/";
        // VerfuegbareCatPorts and the audio device lists start empty. Baudraten holds six serial
        // rates from 4800 to 115200, including the 38400 chosen above.
        VerfuegbareCatPorts = [];
        Baudraten = [4800, 9600, 19200, 38400, 57600, 115200];
        AudioEingaenge = [];
        AudioAusgaenge = [];
        // The three band profile labels pair a speed class with a bandwidth of 300 Hz, 1 kHz or
        // 2,4 kHz, the last written with a German decimal comma.
        BandProfile = ["Schmal/robust · 300 Hz", "Normal · 1 kHz", "Schnell · 2,4 kHz"];
        // Each protocol list wraps domain items from FunkbrueckeProtokollstand.Aktuell in a row
        // type. The ObservableCollection constructor enumerates the Select once and copies the
        // rows into its own list, so later additions to the source do not appear in it.
        ProtokollSchichten = new ObservableCollection<ProtokollSchichtZeile>(
            FunkbrueckeProtokollstand.Aktuell.Schichten.Select(schicht => new ProtokollSchichtZeile(schicht)));
        ProtokollKompatibilitaetsRegeln = new ObservableCollection<ProtokollKompatibilitaetZeile>(
            FunkbrueckeProtokollstand.Aktuell.KompatibilitaetsRegeln.Select(regel => new ProtokollKompatibilitaetZeile(regel)));
        ProtokollFeldtestVorgaben = new ObservableCollection<ProtokollFeldtestVorgabeZeile>(
            FunkbrueckeProtokollstand.Aktuell.FeldtestVorgaben.Select(vorgabe => new ProtokollFeldtestVorgabeZeile(vorgabe)));
        // Freeze check points and decisions come from generator methods rather than properties, so
        // the items shown are produced by these calls.
        ProtokollEinfrierPruefpunkte = new ObservableCollection<ProtokollEinfrierPruefpunktZeile>(
            FunkbrueckeProtokollstand.Aktuell.ErzeugeEinfrierPruefpunkte().Select(punkt => new ProtokollEinfrierPruefpunktZeile(punkt)));
        ProtokollEinfrierEntscheidungen = new ObservableCollection<ProtokollEinfrierEntscheidungZeile>(
            FunkbrueckeProtokollstand.Aktuell.ErzeugeEinfrierEntscheidungen().Select(entscheidung => new ProtokollEinfrierEntscheidungZeile(entscheidung)));
        // Only the Pruefpunkte of the generated pre-check are kept. The rest of that result object
        // is not stored.
        ProtokollFeldtestoffenVorpruefung = new ObservableCollection<ProtokollFeldtestoffenVorpruefungZeile>(
            FunkbrueckeProtokollstand.Aktuell.ErzeugeFeldtestoffenVorpruefung().Pruefpunkte
                .Select(punkt => new ProtokollFeldtestoffenVorpruefungZeile(punkt)));
        // The field-test and beta lists from here down start empty, and none of them is filled in
        // this constructor.
        FeldtestGrenzen = [];
        FeldtestKurzstartSchritte = [];
        FeldtestMehrstationsTestfaelle = [];
        FeldtestMehrstationsPflichtfeldZeilen = [];
        FeldtestExportQuellen = [];
        FeldtestBetaCheckliste = [];
        FeldtestBetaFunkspuren = [];
        FeldtestBetaFunkspurNacharbeiten = [];
        FeldtestSimulationen = [];
        FeldtestBetaKurzstartSchritte = [];
        FeldtestBetaNachweisPaket = [];
        FeldtestBetaStartcheckPruefpunkte = [];
        FeldtestBetaTechnischeStartfreigabePruefpunkte = [];
        FeldtestBetaTechnikVorstartProbelaufSchritte = [];
        FeldtestBetaWiederaufnahmePruefpunkte = [];
        FeldtestBetaStartpaketEintraege = [];
        FeldtestBetaFeldteamCheckliste = [];
        FeldtestBetaReleasecheckPruefpunkte = [];
        FeldtestBetaSperrenAufloesungen = [];
        FeldtestBetaFeldversuchDurchlaufPunkte = [];
        FeldtestBetaV090OrganisationsPruefpunkte = [];
        FeldtestBetaStartmappenEintraege = [];
        FeldtestBetaStartmappenGegenpruefpunkte = [];
        FeldtestBetaStartentscheidungsPunkte = [];
        FeldtestBetaFeldversuchsStartfreigabePunkte = [];
        FeldtestBetaFeldversuchsAblaufSchritte = [];
        FeldtestBetaV090StartkandidatPruefpunkte = [];
        FeldtestBetaPraxisstartPruefpunkte = [];
        FeldtestBetaEchterVersuchPruefpunkte = [];
        FeldtestBetaNachversuchPruefpunkte = [];
        FeldtestBetaVersuchslaufkarteSchritte = [];
        FeldtestBetaVersuchslaufkarteFolgebelege = [];
        FeldtestBetaFolgebelegStartreihenfolge = [];
        FeldtestBetaFolgebelegDurchfuehrungsplan = [];
        FeldtestBetaFolgebelegFeldlaufBegleitung = [];
        FeldtestBetaFolgebelegFeldlaufErfassung = [];
        FeldtestBetaFolgebelegFeldlaufNachversuch = [];
        FeldtestBetaFolgebelegNachversuchRuecklauf = [];
        FeldtestBetaFolgebelegFb2Messvorbereitung = [];
        FeldtestBetaFolgebelegFb2Messruecklauf = [];
        FeldtestBetaFolgebelegFb2LaborampelGruende = [];
        FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPruefpunkte = [];
        FeldtestBetaFolgebelegFb2StartprotokollKopplungPruefpunkte = [];
        FeldtestBetaFolgebelegFb2MvpStartentscheidungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunkte = [];
        FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanPunkte = [];
        FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabePunkte = [];
        FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabePunkte = [];
        FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunkte = [];
        FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelPunkte = [];
        FeldtestBetaFolgebelegFb2MvpTestlaufDiagnosePunkte = [];
        FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktPunkte = [];
        FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufPunkte = [];
        FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunkte = [];
        FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunkte = [];
        FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunkte = [];
        FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunkte = [];
        FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunkte = [];
        // The capture, dry-run, proximity-check and two-station lists of the FB2 MVP path also
        // start empty.
        Fb2MvpCaptureWavAufnahmen = [];
        Fb2MvpCaptureWavRxDiagnose = [];
        Fb2MvpFt991aTrockenlaufAssistentSchritte = [];
        Fb2MvpFunknaeheCheckliste = [];
        Fb2MvpTrockenlaufProtokollHistorie = [];
        Fb2MvpLokalerAudiotestSchritte = [];
        Fb2MvpAudioSollIstZeilen = [];
        Fb2MvpFunknaeheVorpruefungBelege = [];
        Fb2MvpFunknaeheTrockenlaufSchritte = [];
        Fb2MvpBeaufsichtigterFunknaeheTestPlan = [];
        Fb2MvpZweiStationenTestvorbereitungPunkte = [];
        Fb2MvpZweiStationenEinzelschrittTestauftragPunkte = [];
        Fb2MvpZweiStationenHarteTestTxFreigabePunkte = [];
        Fb2MvpFeldtestStartRollencheckPunkte = [];
        Fb2MvpZweiStationenPassiveTestTxBeobachtungPunkte = [];
        Fb2MvpZweiStationenAckNackAuftragsbindungPunkte = [];
        FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunkte = [];
        FeldtestBetaFolgebelegFb2MvpSamplepufferPunkte = [];
        FeldtestBetaFolgebelegFb2MvpRxLaborereignisPunkte = [];
        FeldtestBetaFolgebelegFb2MvpArtefaktbelegPunkte = [];
        FeldtestBetaFb2MvpArtefakte = [];
        FeldtestBetaFb2MvpArtefaktPruefzeilen = [];
        FeldtestBetaFolgebelegFeldlaufAbhakplan = [];
        FeldtestBetaFolgebelegFeldlaufNachweisVorbereitung = [];
        FeldtestBetaFolgebelegFeldlaufNachweisAbgleich = [];
        FeldtestBetaFolgebelegFeldlaufStartauftrag = [];
        FeldtestBetaFolgebelegFeldlaufHorchfensterbeleg = [];
        FeldtestBetaFolgebelegFeldlaufSendebeleg = [];
        FeldtestBetaFolgebelegFeldlaufNachlaufbeleg = [];
        FeldtestBetaFolgebelegFeldlaufAbschlussentscheidung = [];
        FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit = [];
        FeldtestBetaFolgebelegFeldlaufAbschlussprotokoll = [];
        FeldtestBetaFolgebelegFeldlaufPraxisprotokoll = [];
        FeldtestBetaFolgebelegFeldlaufLiveBedienmaske = [];
        FeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen = [];
        FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung = [];
        FeldtestBetaFolgebelegFeldlaufLiveUebernahme = [];
        FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung = [];
        FeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich = [];
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag = [];
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste = [];
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung = [];
        FeldtestBetaFeldversuchStartlaufPaketPunkte = [];
        FeldtestBetaFeldversuchStartlaufChecklistePunkte = [];
        FeldtestBetaOffeneFeldtestdaten = [];
        FeldtestBetaOffeneFeldtestdatenGefiltert = [];
        FeldtestBetaOffeneFeldtestdatenFokus = [];
        FeldtestBetaExportpaketPruefpunkte = [];
        FeldtestBetaProbelaufSchritte = [];
        FeldtestMehrstationsTestmodusSchritte = [];
        FeldtestBerichtAbschnitte = [];
        FeldtestBerichtAnlagen = [];
        FeldtestBerichtEntwurfZeitachse = [];
        // Archive filter and sort options start with "Alle" and "Neueste zuerst", the values the
        // archive filter and sort fields were set to above.
        FeldtestArchivFilterOptionen = ["Alle", "Aktueller Entwurf", "Zwischenstände", "Warnung/Sperre", "Freigabe/OK"];
        FeldtestArchivSortierOptionen = ["Neueste zuerst", "Älteste zuerst", "Status", "Quelle"];
        FeldtestArchivEintraege = [];
        // Diagnosis hints are taken from FunkbrueckeFeldtestDiagnose.AlleStandardhinweise, one row
        // per hint.
        FeldtestDiagnoseHinweise = new ObservableCollection<FeldtestDiagnoseZeile>(
            FunkbrueckeFeldtestDiagnose.AlleStandardhinweise
                .Select(hinweis => new FeldtestDiagnoseZeile(hinweis)));
        // FB2 operating profiles get one row per catalog definition from
        // Fb2BetriebsprofilKatalog.Alle.
        Fb2Betriebsprofile = new ObservableCollection<Fb2BetriebsprofilZeile>(
            Fb2BetriebsprofilKatalog.Alle.Select(definition => new Fb2BetriebsprofilZeile(definition)));
        // Frequency templates are built from the recommended activity frequencies. Name, band,
        // frequency in hertz, hint, operating profile and start mode are passed by position to
        // FrequenzVorlageZeile, so this argument order must follow that constructor's parameters.
        FrequenzVorlagen = new ObservableCollection<FrequenzVorlageZeile>(
            Fb2Frequenzprofile.EmpfohleneAktivitaetsfrequenzen
                .Select(empfehlung => new FrequenzVorlageZeile(
                    empfehlung.Name,
                    empfehlung.Band,
                    empfehlung.FrequenzHz,
                    empfehlung.Hinweis,
                    empfehlung.Betriebsprofil,
                    empfehlung.StartModus)));
        GespeicherteProfile = [];
        // Seven status tiles start with placeholder values: rig, SWR, power, audio, tuner, ARQ and
        // identification. Each tile has a title, a value and a hint.
        StatusKacheln =
        [
            new StatusKachel("Rig", "nicht verbunden", "CAT-Port wählen"),
            new StatusKachel("SWR", "-", "erst nach TRX-Status verfügbar"),
            new StatusKachel("Leistung", "-", "Profil setzen"),
            new StatusKachel("Audio", "wartet", "Ein- und Ausgang wählen"),
            new StatusKachel("Tuner", "-", "CAT nicht verbunden"),
            new StatusKachel("ARQ", "leer", "keine offenen Bestätigungen"),
            new StatusKachel("Kennung", "aus", "keine Bake eingereiht")
        ];
        // Message, chat, queue and monitor collections start empty. Sendewarteschlange must exist
        // here, before its CollectionChanged handler is attached further down.
        Nachrichten = [];
        HauptChatVerlauf = [];
        Sendewarteschlange = [];
        // The target selection holds only BroadcastRufzeichen at first, which matches the mesh
        // target set above.
        ZielRufzeichenAuswahl = [BroadcastRufzeichen];
        SendeTrockenlaufZeilen = [];
        Fb2DirektFeldtestEreignisse = [];
        Fb2LiveEreignisse = [];
        Fb2MeshModusentscheidungen = [];
        Fb2Feldnachweise = [];
        ArqEintraege = [];
        Teilnehmer = [];
        Logbuch = [];
        Formulare = [];
        EmpfangeneFormulare = [];
        DateiTransfers = [];
        DateiSendePuffer = [];
        // Mesh file work filter options start with "Offen", the value meshDateiArbeitsFilter
        // holds.
        MeshDateiArbeitsFilterOptionen = ["Offen", "NACK", "Fehler", "Erledigt", "Alle"];
        MeshDateiArbeitsliste = [];
        MeshDateiDetails = [];
        MeshLinks = [];
        MeshRouten = [];
        MeshErreichbarkeiten = [];
        MeshAusgangskorb = [];
        Fb2MeshPraxisSchritte = [];
        Fb2LinkBakeNachbarn = [];
        Fb2LinkBakeMeshAnbindungLinks = [];
        Fb2Modi = [];
        Fb2SchmalbandEmpfehlungen = [];
        Fb2SchmalbandProfile = [];
        Fb2Sendeplan = [];
        // The lab event filter options start with "Alle", the value fb2LaborEreignisFilter was set
        // to.
        Fb2LaborEreignisFilterOptionen =
        [
            "Alle",
            "WAV-RX",
            "deckungsgleich",
            "wartet",
            "CRC abweichend",
            "RXT ungültig",
            "Sperren/Hinweise"
        ];
        // The comparison filter options start with "Alle" and include "Auswahl" and the priority
        // classes P1 to P4. fb2RxWavWiederanalyseVergleichFilter starts on the first entry.
        Fb2RxWavWiederanalyseVergleichFilterOptionen =
        [
            "Alle",
            "Auswahl",
            "P1 kritisch",
            "P2 Abweichung",
            "P3 beobachten",
            "P4 OK",
            "RXT ungültig",
            "CRC abweichend"
        ];
        // The field-series filter options start with "Alle", matching
        // fb2RxWavRxFeldserienBilanzFilter.
        Fb2RxWavRxFeldserienBilanzFilterOptionen =
        [
            "Alle",
            "Gemischte Felddaten",
            "Einheitliche Felddaten",
            "Gegenstation gemischt",
            "Testort gemischt",
            "Frequenz gemischt",
            "Betriebsart gemischt",
            "Echte Feldserie",
            "Abgeleitete Feldserie"
        ];
        Fb2LaborEreignisse = [];
        Fb2SchmalbandRxMassnahmen = [];
        Fb2RxPruefberichte = [];
        Fb2RxWavWiederanalyseBilanz = [];
        Fb2RxWavWiederanalyseVergleich = [];
        Fb2RxWavPruefberichtHistorie = [];
        Fb2RxWavRxFeldserienBilanzen = [];
        Fb2RxWavRxEntscheidungen = [];
        Fb2LaborModi = [];
        Fb2MvpBetriebsfreigabePunkte = [];
        Fb2MvpSendeauftragPunkte = [];
        Fb2MvpSendeauftragWavRxPunkte = [];
        Fb2MvpKettenstatusPunkte = [];
        Fb2MvpRxNachweisPunkte = [];
        Fb2MvpTestTxPunkte = [];
        Fb2MvpGegenstationsRxPunkte = [];
        Fb2MvpRueckmeldungPunkte = [];
        Fb2MvpManuelleAntwortPunkte = [];
        Fb2MvpManuellerAntwortSendeauftragPunkte = [];
        Fb2MvpAntwortEinzelschussPunkte = [];
        Fb2MvpRundlaufPunkte = [];
        Fb2MvpTimeoutPunkte = [];
        Fb2MvpQsoAssistentSchritte = [];
        Fb2MvpQsoProtokollHistorie = [];
        Fb2MvpFeldtestAbnahmeProtokollHistorie = [];
        Fb2MvpFeldtestAbnahmePunkte = [];
        Fb2MvpRueckmeldungRxPunkte = [];
        EinfachFb2QsoEinfachSchritte = [];
        EinfachFb2RcCheckpunkte = [];
        EinfachFb2RcTrockenlaufSchritte = [];
        EinfachFb2RcZweiStationenSchritte = [];
        EinfachFb2RcMeshSchritte = [];
        EinfachFb2RcFb2lSchritte = [];
        EinfachFb2RcPaketartenSchritte = [];
        EinfachFb2RcModusSchritte = [];
        EinfachFb2LiveRxSchritte = [];
        EinfachFb2ZweiFensterSchritte = [];
        EinfachFb2FunkversuchNachweise = [];
        EinfachFb2ZweiStationenLiveSchritte = [];
        KanalwaechterEreignisse = [];
        // Diagnose starts with four info rows, one each for start, CAT, audio and modem.
        Diagnose =
        [
            new DiagnoseZeile("Start", "Info", "FunkBrücke bereit; noch keine Live-Diagnose."),
            new DiagnoseZeile("CAT", "Info", "Nicht verbunden."),
            new DiagnoseZeile("Audio", "Info", "Audio wartet auf Geräteauswahl."),
            new DiagnoseZeile("Modem", "Info", "FB2-Modem bereit.")
        ];
        // The CAT and audio monitors each start with one info row, so the bound lists are not
        // empty at first display.
        CatMonitor =
        [
            new CatMonitorZeile("Start", "Info", "CAT-Schicht bereit", "Port wählen und verbinden")
        ];
        AudioMonitor =
        [
            new AudioMonitorZeile("Start", "Info", "Audio-Schicht bereit", "Windows-Audio über NAudio vorbereitet")
        ];
        PaketMonitor = [];
        HauptRxMonitor = [];
        HauptTxMonitor = [];
        Meldungsarchiv = [];
        HardwareTestProtokollHistorie = [];
        // Hardware test steps are built from Ft991aPraxistestPlan.StandardSchritte. Each step
        // keeps its number, name, proof, stop rule and next action from the plan, and starts with
        // "offen" as state and "Noch nicht ausgeführt" as result.
        HardwareTestSchritte = new ObservableCollection<HardwareTestSchritt>(
            Ft991aPraxistestPlan.StandardSchritte.Select(schritt =>
                new HardwareTestSchritt(
                    schritt.Nummer,
                    schritt.Name,
                    "offen",
                    "Noch nicht ausgeführt",
                    schritt.Nachweis,
                    schritt.Abbruchregel,
                    schritt.NaechsteAktion)));
        // Trial-run steps take number, name and expectation from
        // BetriebsProbelaufPlan.StandardSchritte and start as "offen".
        BetriebsProbelaufSchritte = new ObservableCollection<BetriebsProbelaufSchritt>(
            BetriebsProbelaufPlan.StandardSchritte.Select(schritt =>
                new BetriebsProbelaufSchritt(
                    schritt.Nummer,
                    schritt.Name,
                    "offen",
                    schritt.Erwartung)));
        BetriebsStartSchritte = [];
        RigPruefungZeilen = [];
        AudioKalibrierungZeilen = [];
        StationsAbnahmeZeilen = [];
        Makros = [];

        // The stopwatch starts only after the field and collection setup above. The milliseconds
        // logged at the end therefore cover timer creation, event wiring and the final status
        // writes, not the earlier work.
        var startUhr = Stopwatch.StartNew();
        StartFehlerProtokoll.NotiereHinweis("ViewModel", "Schnellstart-Grunddaten werden vorbereitet.");
        // Three DispatcherTimers are created with intervals and Tick handlers, but none is started
        // in this constructor. Avalonia raises Tick on the UI thread, so the handlers can touch
        // bound properties directly.
        _txWatchdogTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        // The watchdog handler is async and awaits PruefeTxWatchdogAsync. The timer does not wait
        // for that work, so with a 1-second interval a new tick can begin while a slower check is
        // still awaiting.
        _txWatchdogTimer.Tick += async (_, _) => await PruefeTxWatchdogAsync();
        _arqTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        // Each ARQ tick runs four checks in this order: the ARQ window without a forced check,
        // channel-watch resumption, FB2 direct timeouts, and then the automatic send motor with
        // erzwinge false. The send motor comes last in each tick, after the other three have run.
        _arqTimer.Tick += (_, _) =>
        {
            PruefeArqFenster(erzwingePruefung: false);
            PruefeKanalwaechterWiederaufnahme();
            PruefeFb2DirektTimeouts();
            // "Automatik-Takt" is passed as the reason text for this send-motor check.
            PruefeAutomatischenSendemotorAsync("Automatik-Takt", erzwinge: false);
        };
        // The mesh timer ticks every 10 seconds, ten times the ARQ timer's interval.
        _meshTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(10)
        };
        // On each mesh tick, outbox retries are checked first, then the automatic beacon, then
        // FB2L web heartbeat planning.
        _meshTimer.Tick += (_, _) =>
        {
            PruefeMeshAusgangskorbWiederholungen();
            PruefeAutomatischeMeshBake();
            // One UTC timestamp is passed both to ErzeugeMeshLinks and to PlaneFb2lWebHeartbeat,
            // so the links and the heartbeat refer to the same moment.
            var jetzt = DateTimeOffset.UtcNow;
            PlaneFb2lWebHeartbeat(jetzt, ErzeugeMeshLinks(jetzt), "Mesh-Takt", erzwingen: false);
        };

        // The first mesh beacon is due 45 to 134 seconds after construction, because
        // Random.Shared.Next(0, 90) returns 0 through 89. A value of 30, for example, puts it 75
        // seconds ahead. The random part spreads out the first beacons of stations started at the
        // same time.
        _naechsteMeshBake = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(45 + Random.Shared.Next(0, 90));
        // The FB2 profile is set to SsbSchmal, the profile the fb2BetriebsprofilStatus text names.
        // This runs after the timers exist and before the startup texts are written.
        SetzeFb2Betriebsprofil(Fb2Betriebsprofil.SsbSchmal);
        // The station identification is refreshed from the profile only now, after
        // stationsRufzeichen and the other profile fields have their defaults.
        AktualisiereStationskennungAusProfil();
        // These property writes overwrite field defaults set earlier, such as fb2LaborModusStatus
        // and einfachFb2FeldnachweisStatus, with texts saying that the data loads after the window
        // appears. The earlier values of these fields are therefore not what the view first reads.
        Fb2LaborModusStatus = "FB2-Labormodus wird nach dem sichtbaren Fensterstart geladen.";
        Fb2MvpBetriebsfreigabeStatus = "FB2-MVP-Freigabe wird nach dem sichtbaren Fensterstart geprüft.";
        Fb2DauerRxStatus = "FB2-Dauer-RX: Startnachladung wartet.";
        EinfachFb2LiveRxStatus = "FB2-Live-RX: Startnachladung wartet.";
        EinfachFb2ZweiStationenLiveStatus = "FB2-Zwei-Stationen-Livepraxis: Startnachladung wartet.";
        EinfachFb2FeldnachweisStatus = "FB2-Feldnachweis: Historie wird bei Bedarf geladen.";
        EinfachFb2FeldnachweisDetail = "Der Programmstart lädt keine schweren Protokolllisten, damit Klicks sofort reagieren.";
        EinfachFb2FeldnachweisNaechsteAktion = "Bei Bedarf Feldnachweise laden oder nach einem echten QSO speichern.";
        // The proof file path and the profile file path are read from their stores, replacing the
        // placeholder and empty values set earlier.
        EinfachFb2FeldnachweisDatei = _fb2FeldnachweisSpeicher.DateiPfad;
        ProfilDateiPfad = _profilSpeicher.DateiPfad;
        // The first frequency template is preselected. FirstOrDefault returns null if there are no
        // recommendations.
        AusgewaehlteFrequenzVorlage = FrequenzVorlagen.FirstOrDefault();
        // The own station is entered into the participant list under EigenesRufzeichen, with fixed
        // role, state and time texts.
        AktualisiereTeilnehmer(EigenesRufzeichen, "Eigene Station", "bereit", "jetzt");
        // The audio measurement event is hooked only now, after the audio lock object, sample
        // lists and throttle timestamps exist.
        _audioDienst.MessungEmpfangen += AudioDienst_MessungEmpfangen;
        // The live-list limit is wired before the queue handler, and that handler checks
        // _liveListenWerdenBegrenzt to skip changes made while the lists are being trimmed.
        VerbindeLiveListenBegrenzung();
        // After a queue change the handler plans four things in order: side planning, a bundled
        // simple-status update, the automatic send motor and the FB2L web heartbeat.
        Sendewarteschlange.CollectionChanged += (_, _) =>
        {
            // Changes are ignored while startup loading runs or while live lists are being
            // trimmed, so reloading or trimming the queue starts no send planning.
            if (_startNachladungLaeuft || _liveListenWerdenBegrenzt)
            {
                return;
            }

            PlaneSendeNebenplanung();
            PlaneEinfachStatusAktualisierung("Warteschlange geändert; Status wird gebündelt aktualisiert.");
            PlaneAutomatischenSendemotor("Warteschlange geändert");
            // A single timestamp is again shared between link creation and heartbeat planning, as
            // in the mesh tick.
            var jetzt = DateTimeOffset.UtcNow;
            PlaneFb2lWebHeartbeat(jetzt, ErzeugeMeshLinks(jetzt), "Warteschlange geändert", erzwingen: false);
        };

        // CAT, audio, operational-start and reaction texts are overwritten through their
        // properties with startup wording, replacing the defaults written to their fields above.
        CatStatus = "FunkBrücke startet: Oberfläche wird angezeigt, Gerätedaten werden nachgeladen.";
        AudioStatus = "Audio wird nach dem Fensterstart geladen.";
        BetriebsStartMeldung = "Betriebsstart wird nach dem Fensterstart geprüft.";
        EinfachFb2ReaktionsStatus = "Oberfläche: Startdaten werden nachgeladen.";
        EinfachFb2ReaktionsDetail = "Historien und Protokolllisten bleiben bis zur Bedienanforderung zurückgestellt.";
        // The log line reports the elapsed stopwatch time, for example "Schnellstart-Grunddaten
        // bereit nach 120 ms."
        StartFehlerProtokoll.NotiereHinweis("ViewModel", $"Schnellstart-Grunddaten bereit nach {startUhr.ElapsedMilliseconds} ms.");
    }
}
