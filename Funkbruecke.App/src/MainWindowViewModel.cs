/*
 * Holds the whole state of the main window's view model: compile-time limits and timings, readonly
 * references to the CAT, audio, modem, storage and mesh services, private working state for FB1,
 * FB2, mesh, file transfer and field-test runs, and a large set of [ObservableProperty] fields.
 * The CommunityToolkit source generator turns each such lower-case field into a public PascalCase
 * property whose setter raises change notification, and that generated code is why the class is
 * declared partial. All state here is plain instance or static fields shared by every member of
 * the class. The three DispatcherTimer fields tick on the Avalonia UI thread. The audio sample
 * buffer sits beside a plain object field suited to use as a lock. Many string properties start
 * with German status text describing an unchecked or blocked state, while many others have no
 * initializer and hold null until first assigned.
 */
using System.Text.Json;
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
    /// Default own callsign as a compile-time constant. The initial sendeText value spells out the
    /// same callsign as a separate literal, so changing this constant does not change that default
    /// message text.
    /// </summary>
    private const string StandardEigenesRufzeichen = "JALDAVAN/P";
    /// <summary>
    /// Callsign of the lead station. Like the own-callsign constant, it is repeated literally
    /// inside the sendeText default, so the two must be edited together to stay consistent.
    /// </summary>
    private const string LeitstationRufzeichen = "TALRONO";
    /// <summary>
    /// Fixed callsign text for addressing every station at once. As a const string, its exact
    /// spelling and upper case are what any ordinal comparison against it will require.
    /// </summary>
    private const string BroadcastRufzeichen = "ALLE";
    /// <summary>
    /// Caps on the lengths of the displayed lists, fixed at compile time. A const int is
    /// substituted into every place that reads it, so none of these can be changed per profile or
    /// at runtime; editing a value means rebuilding.
    /// </summary>
    private const int MaxNachrichtenAnzeige = 90;
    private const int MaxSendewarteschlangeAnzeige = 80;
    private const int MaxLogbuchAnzeige = 80;
    private const int MaxTeilnehmerAnzeige = 60;
    private const int MaxDiagnoseAnzeige = 60;
    private const int MaxMonitorAnzeige = 30;
    /// <summary>
    /// The main RX/TX cap of 40 and the channel-watch cap of 20 also appear as plain numbers inside
    /// the initial einfachFb2RxSortierungDetail text. That text is not derived from these constants
    /// and will not follow a change made here.
    /// </summary>
    private const int MaxHauptRxTxAnzeige = 40;
    private const int MaxKanalwaechterAnzeige = 20;
    private const int MaxDateiTransfersAnzeige = 50;
    /// <summary>
    /// Seconds a direct FB2 send may stay unanswered. Worked example: if the first send and each of
    /// the Fb2DirektMaximaleWiederholungen = 3 repeats waited the full 45 s, the exchange would
    /// span 4 × 45 = 180 s.
    /// </summary>
    private const int Fb2DirektTimeoutSekunden = 45;
    /// <summary>
    /// Upper bound, in seconds, on the evaluation window for continuous FB2 RX. It is larger than
    /// the liveRxPufferSekunden default of 12 s, and the two are separate values rather than one
    /// shared setting.
    /// </summary>
    private const int Fb2DauerRxMaxAuswertefensterSekunden = 30;
    /// <summary>
    /// Delays in milliseconds for deferred UI work: 350 ms for send side planning, 180 ms for the
    /// simple status view and 450 ms for the archive view. Matching bool fields further down
    /// (_sendeNebenplanungGeplant, _einfachStatusAktualisierungGeplant,
    /// _meldungsarchivAktualisierungGeplant) all start false.
    /// </summary>
    private const int SendeNebenplanungVerzoegerungMs = 350;
    private const int EinfachStatusAktualisierungVerzoegerungMs = 180;
    private const int ArchivAnzeigeVerzoegerungMs = 450;
    /// <summary>
    /// Minimum spacing of 20 s between secondary refreshes of the field-test export. The matching
    /// timestamp _letzteFeldtestExportNebenaktualisierung starts at default(DateTimeOffset), so an
    /// elapsed-time check against this interval already passes on its first use.
    /// </summary>
    private const int FeldtestExportNebenaktualisierungIntervallSekunden = 20;
    /// <summary>
    /// Repeat limit for one direct FB2 frame. If the first send is not counted as a repeat, a value
    /// of 3 allows a frame to go out at most 1 + 3 = 4 times.
    /// </summary>
    private const int Fb2DirektMaximaleWiederholungen = 3;
    /// <summary>
    /// Default endpoint for the web map publisher. It is built once when the type initializes and,
    /// being static readonly, cannot be reassigned, so any other endpoint has to come from
    /// somewhere other than this field.
    /// </summary>
    private static readonly Uri Fb2lWebStandardEndpunkt = new("http://127.0.0.1:8788/");
    /// <summary>
    /// Interval between heartbeats to the web map. Its 45 s equals Fb2DirektTimeoutSekunden in
    /// value only; the two are not linked. _letzteFb2lWebSendung starts at default(DateTimeOffset),
    /// so the first interval check is due at once.
    /// </summary>
    private static readonly TimeSpan Fb2lWebHeartbeatIntervall = TimeSpan.FromSeconds(45);
    /// <summary>
    /// FB2 audio modes listed in the order ZweiFskRobust, VierFsk, AchtFsk. The IReadOnlyList type
    /// stops readers from adding or removing entries, so a mode that is not in this list fails any
    /// Contains check made against it.
    /// </summary>
    private static readonly IReadOnlyList<Fb2UebertragungsModus> UnterstuetzteFb2AudioModi =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk
    ];
    /// <summary>
    /// Retention time of 30 minutes for the mesh map history. Because it is a TimeSpan, it can be
    /// subtracted directly from a DateTimeOffset to get a cut-off, for example now minus 30
    /// minutes.
    /// </summary>
    private static readonly TimeSpan MeshKartenVerlaufHaltezeit = TimeSpan.FromMinutes(30);
    /// <summary>
    /// Static readonly fields without an initializer can be assigned only in the static
    /// constructor. These four are therefore null until type initialization finishes, and
    /// afterwards one shared instance of each serves every view model.
    /// </summary>
    private static readonly Regex NachversuchPaketkennungRegex;
    private static readonly Regex NachversuchRufzeichenRegex;
    /// <summary>
    /// One shared JsonSerializerOptions. System.Text.Json caches type metadata per options instance
    /// and makes that instance read-only after its first use, so every setting must be applied
    /// before the first serialize or deserialize call.
    /// </summary>
    private static readonly JsonSerializerOptions ProfilJsonOptionen;
    private static readonly FunkbrueckeFeldtestKurzstartPlan FeldtestKurzstartPlan;

    /// <summary>
    /// Service and storage dependencies. Readonly instance fields can be assigned only in an
    /// initializer or a constructor, so the view model keeps the same service objects for its whole
    /// lifetime.
    /// </summary>
    private readonly YaesuCatSteuerung _catSteuerung;
    private readonly WindowsAudioDienst _audioDienst;
    private readonly ZweiFskModemExperiment _modem;
    private readonly Fb2LaborUebertragung _fb2LaborUebertragung;
    private readonly Fb2LiveRxAudioPuffer _fb2LiveRxAudioPuffer;
    private readonly AbnahmeProtokollSpeicher _abnahmeProtokollSpeicher;
    private readonly Fb2RxPruefberichtSpeicher _fb2RxPruefberichtSpeicher;
    private readonly Fb2RxAudioAufnahmeSpeicher _fb2RxAudioAufnahmeSpeicher;
    private readonly Fb2MvpArtefaktSpeicher _fb2MvpArtefaktSpeicher;
    private readonly Fb2MvpSendeauftragSpeicher _fb2MvpSendeauftragSpeicher;
    private readonly Fb2MvpQsoProtokollSpeicher _fb2MvpQsoProtokollSpeicher;
    private readonly Fb2MvpFeldtestAbnahmeProtokollSpeicher _fb2MvpFeldtestAbnahmeProtokollSpeicher;
    private readonly Fb2FeldnachweisSpeicher _fb2FeldnachweisSpeicher;
    private readonly Fb2RxWavWiederanalyseVergleichSpeicher _fb2RxWavWiederanalyseVergleichSpeicher;
    private readonly Fb1MeldungsArchivSpeicher _fb1ArchivSpeicher;
    private readonly Fb1ArchivExportSpeicher _fb1ArchivExportSpeicher;
    private readonly FeldtestExportSpeicher _feldtestExportSpeicher;
    private readonly FeldtestBerichtSpeicher _feldtestBerichtSpeicher;
    private readonly FeldtestStartmappeSpeicher _feldtestStartmappeSpeicher;
    private readonly FeldtestBerichtEntwurfSpeicher _feldtestBerichtEntwurfSpeicher;
    private readonly FeldtestMehrstationsErgebnisSpeicher _feldtestMehrstationsErgebnisSpeicher;
    private readonly ProfilSpeicher _profilSpeicher;
    private readonly VorlagenSpeicher _vorlagenSpeicher;
    private readonly MeshTabelleSpeicher _meshTabelleSpeicher;
    private readonly MeshKartenSpeicher _meshKartenSpeicher;
    private readonly MeshAusgangskorbSpeicher _meshAusgangskorbSpeicher;
    private readonly Fb2lWebKartenPublisher _fb2lWebKartenPublisher;
    private readonly DateiSendePufferSpeicher _dateiSendePufferSpeicher;
    private readonly ArqSendefenster _arqSendefenster;
    private readonly DateiChunkSammler _dateiChunkSammler;
    /// <summary>
    /// Per-key file transfer state. The string keys use default string equality, which is ordinal
    /// and case-sensitive, so keys that differ only in letter case are separate entries.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<DateiChunkNutzlast>> _dateiSendePuffer;
    /// <summary>
    /// For each key, the set of chunk indexes sent so far. Recording the same index twice in a
    /// HashSet leaves a single entry, so Count is the number of distinct chunks: adding 0, 1, 1, 2
    /// gives Count 3.
    /// </summary>
    private readonly Dictionary<string, HashSet<int>> _dateiTxGesendeteChunks;
    private readonly Dictionary<string, string> _dateiAbsender;
    private readonly Dictionary<string, string> _dateiMeshRueckwege;
    private readonly Dictionary<string, MeshDateiPaketBeobachtung> _meshDateiPakete;
    /// <summary>
    /// Unlike the keyed maps around it, a List keeps insertion order and allows the same link to
    /// appear more than once.
    /// </summary>
    private readonly List<MeshLink> _meshGelernteLinks;
    private readonly Dictionary<string, MeshStationsProfilKurzpaket> _meshStationsProfile;
    /// <summary>
    /// Readonly fixes only the list references. The lab event history and the comparison,
    /// report-reference and outbox lists below can still have entries added or removed.
    /// </summary>
    private readonly List<Fb2LaborEreignisZeile> _fb2LaborEreignisVerlauf;
    private readonly List<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> _fb2RxWavWiederanalyseVergleichEintraege;
    private readonly List<Fb2SchmalbandRxWavPruefberichtReferenz> _fb2RxWavPruefberichtReferenzen;
    private readonly List<MeshAusgangskorbEintrag> _meshAusgangskorbEintraege;
    /// <summary>
    /// Result of the most recent mesh practice round trip; null until one has been stored.
    /// </summary>
    private Fb2MeshPraxisRundlaufErgebnis? _letzterFb2MeshPraxisrundlauf;
    /// <summary>
    /// Both dry-run flags start false, so each dry run counts as not passed until code explicitly
    /// sets its flag.
    /// </summary>
    private bool _fb2DirektPraxisTrockenlaufBestanden;
    private bool _fb2MeshPraxisTrockenlaufBestanden;
    /// <summary>
    /// Avalonia raises DispatcherTimer.Tick on the UI thread, so tick handlers may write the
    /// observable properties directly, but a slow handler freezes the interface while it runs. The
    /// fields are readonly, so each keeps one timer object that is controlled with Start and Stop
    /// rather than replaced.
    /// </summary>
    private readonly DispatcherTimer _txWatchdogTimer;
    private readonly DispatcherTimer _arqTimer;
    private readonly DispatcherTimer _meshTimer;
    /// <summary>
    /// Counters start at 0. In C#'s default unchecked context, incrementing an int past
    /// int.MaxValue wraps it to int.MinValue instead of throwing.
    /// </summary>
    private int _sequenz;
    private int _rxSequenz;
    private int _meshStatusSequenz;
    private MeshPaketMerker? _meshPaketMerker;
    private int _hardwareTestIndex;
    /// <summary>
    /// A nullable start time keeps "no transmission timed" apart from every real moment, which a
    /// plain DateTimeOffset could not express.
    /// </summary>
    private DateTimeOffset? _txStart;
    /// <summary>
    /// Non-nullable timestamps start at default(DateTimeOffset), the smallest value the type can
    /// hold. Worked example: now minus that default is about two thousand years, so a check of the
    /// form now - last &gt;= interval is true on first use, and a "next" time starting there counts
    /// as already due.
    /// </summary>
    private DateTimeOffset _letzteTatsaechlicheSendung;
    private DateTimeOffset _letzteMeshBake;
    private DateTimeOffset _naechsteMeshBake;
    private DateTimeOffset _letzteFb2lWebSendung;
    private DateTimeOffset _naechsterAutomatischerSendeversuch;
    private DateTimeOffset _naechsterKanalwaechterSendeversuch;
    /// <summary>
    /// The lock-until time shares that start value, so a test of the form now &lt;
    /// _fb1KanalGesperrtBis is false until a later time is stored.
    /// </summary>
    private DateTimeOffset _fb1KanalGesperrtBis;
    private DateTimeOffset _letztesFb1SignalGehoert;
    /// <summary>
    /// Last received packet and last CAT snapshot; both are null until the first one arrives.
    /// </summary>
    private FunkbrueckePaket? _letztesEmpfangenesPaket;
    private CatMomentaufnahme? _letzteCatMomentaufnahme;
    /// <summary>
    /// Snapshot of the last saved report draft. Both fields stay null until a draft has been saved
    /// or loaded, and the unsaved-changes check then compares against the defaults only.
    /// </summary>
    private FunkbrueckeFeldtestNotizen? _gespeicherteFeldtestBerichtEntwurfNotizen;
    private FunkbrueckeFeldteamNotizen? _gespeicherteFeldtestBerichtEntwurfFeldteam;
    /// <summary>
    /// Time of the last saved draft. It is nullable, so "never saved" is kept apart from every real
    /// save time.
    /// </summary>
    private DateTimeOffset? _gespeicherterFeldtestBerichtEntwurfZeitpunkt;
    /// <summary>
    /// A nullable confirmation time kept apart from the observable
    /// feldtestBetaStartprotokollBestaetigt bool. The generator does not tie the two together, so
    /// each has to be set on its own.
    /// </summary>
    private DateTimeOffset? _feldtestBetaStartprotokollBestaetigtAm;
    /// <summary>
    /// Last evaluated start release. It stays null until the first real evaluation; its readers
    /// treat null as "not yet computed".
    /// </summary>
    private FunkbrueckeBetaFeldversuchsStartfreigabe? _letzteFeldtestBetaFeldversuchsStartfreigabe;
    /// <summary>
    /// Starts as an empty list through the [] collection expression rather than as null, so it can
    /// be enumerated or counted before the first coupled test mode has been computed.
    /// </summary>
    private IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt>
        _letzterFeldtestBetaGekoppelterTestmodus = [];
    private FunkbrueckeBetaNaechsterFunkarbeitspunkt? _letzterFeldtestBetaNaechsterFunkarbeitspunkt;
    /// <summary>
    /// Nullable target field and text snippet for a work-point takeover; both are null until set.
    /// </summary>
    private string? _funkarbeitspunktUebernahmeZielEingabefeld;
    private string? _funkarbeitspunktUebernahmeTextbaustein;
    private bool _feldtestBerichtEntwurfWirdInternAktualisiert;
    /// <summary>
    /// Multi-station results keyed by an int. A Dictionary holds one value per key, so writing a
    /// second result to the same number through the indexer replaces the first, while Add would
    /// throw.
    /// </summary>
    private readonly Dictionary<int, FunkbrueckeMehrstationsFeldtestErgebnis> _mehrstationsFeldtestErgebnisse = new();
    /// <summary>
    /// StringComparer.Ordinal compares exact code units regardless of culture, so source names that
    /// differ in case or accents count as different entries.
    /// </summary>
    private readonly HashSet<string> _feldtestBetaLiveNachversuchErledigteQuellen = new(StringComparer.Ordinal);
    /// <summary>
    /// Mesh status sequence numbers and the FB2 neighbour maps. Like the other string-keyed maps
    /// here, they use default case-sensitive string equality.
    /// </summary>
    private readonly Dictionary<string, int> _meshStatusSequenzen;
    private readonly Dictionary<string, DateTimeOffset> _fb2NachbarModusAushandlungen;
    private readonly Dictionary<string, Fb2NachbarModusStand> _fb2NachbarModi;
    /// <summary>
    /// These fields are not readonly and are typed as IReadOnlyList, so the whole list is replaced
    /// by assignment rather than edited in place. Code that kept the previous reference still sees
    /// the previous contents.
    /// </summary>
    private IReadOnlyList<Fb2ModusProduktivNachweis> _fb2ProduktivNachweise;
    private IReadOnlyList<Fb2StationsProduktivNachweis> _fb2StationsProduktivNachweise;
    private readonly List<double> _liveRxSamples;
    /// <summary>
    /// Audio UI refresh spacing of 200 ms, which allows at most five refreshes per second.
    /// </summary>
    private const int AudioUiAktualisierungIntervallMs = 200;
    /// <summary>
    /// The sample cap is exactly twice the target: 576000 = 2 × 288000. Trimming from the cap down
    /// to the target removes 288000 samples in one step.
    /// </summary>
    private const int AudioUiMaxGepufferteSamples = 576000;
    private const int AudioUiZielGepufferteSamples = 288000;
    /// <summary>
    /// A plain object field suited to use as a lock for the sample buffer and the newest
    /// measurement. Locking on a private object keeps outside code from taking the same lock.
    /// </summary>
    private readonly object _audioMessungSync;
    private readonly List<double> _audioUiSamplePuffer;
    private AudioMessung _neuesteAudioMessung;
    /// <summary>
    /// The scheduled flag starts false. The two audio-UI timestamps start at
    /// default(DateTimeOffset), so their first interval checks are due immediately.
    /// </summary>
    private bool _audioUiAktualisierungGeplant;
    private DateTimeOffset _letzteAudioUiAktualisierung;
    private DateTimeOffset _letzteAudioStatusKachelAktualisierung;
    private DateTimeOffset _letzteKanalFreiAudioStatusAktualisierung;
    private DateTimeOffset _letzteLiveRxAuswertung;
    private DateTimeOffset _letzteFb2DauerRxAuswertung;
    private DateTimeOffset _letzteFeldtestKurzstartNebenaktualisierung;
    private DateTimeOffset _letzteFeldtestExportNebenaktualisierung;
    /// <summary>
    /// Run-state and scheduled flags. All start false, as every bool field without an initializer
    /// does.
    /// </summary>
    private bool _liveRxAuswertungLaeuft;
    private bool _fb2DauerRxAuswertungLaeuft;
    private bool _liveListenBegrenzungGeplant;
    private bool _liveListenWerdenBegrenzt;
    private bool _sendeNebenplanungGeplant;
    private bool _einfachStatusAktualisierungGeplant;
    private bool _automatischerSendemotorGeplant;
    private bool _automatischeSendemotorPruefungLaeuft;
    private bool _meldungsarchivAktualisierungGeplant;
    /// <summary>
    /// Due time for the archive refresh. It starts at default(DateTimeOffset) and is therefore
    /// already in the past.
    /// </summary>
    private DateTimeOffset _meldungsarchivAktualisierungFaelligAb;
    private int _meldungsarchivAnfrageZaehler;
    private bool _meldungsarchivExportLaeuft;
    private bool _feldtestExportLaeuft;
    private bool _feldtestStartmappeExportLaeuft;
    private bool _feldtestBerichtExportLaeuft;
    /// <summary>
    /// The last live-RX and continuous-RX frame texts are null before any frame. The hit and
    /// duplicate counters below start at 0.
    /// </summary>
    private string? _letzterLiveRxRahmen;
    private string? _letzterFb2DauerRxRahmen;
    private int _fb2DauerRxTreffer;
    private int _fb2DauerRxDuplikate;
    private string? _letztesFb1HorchfensterRahmen;
    private string? _letztesFb1SignalAbsender;
    private string? _letztesKanalwaechterSignalTyp;
    private string? _fb2RxWavMarkierteProtokollId;
    /// <summary>
    /// Private running flags beside the generated SendemotorLaeuft and BetriebsProbelaufLaeuft
    /// properties. The toolkit does not link a private field to a similarly named generated
    /// property, so the values can differ unless code sets them together.
    /// </summary>
    private bool _sendemotorLaeuftIntern;
    private bool _betriebsProbelaufLaeuftIntern;
    private StationsAbnahmeMesswerte _letzteStationsAbnahmeMesswerte;
    private StationsAbnahmeErgebnis _letztesStationsAbnahmeErgebnis;
    /// <summary>
    /// ushort? keeps "no sequence yet" apart from sequence 0. A ushort holds only values from 0 to
    /// 65535.
    /// </summary>
    private ushort? _letzteProbelaufSequenz;
    private DateiEmpfangsErgebnis _letztesUnvollstaendigesDateiErgebnis;
    private MeshDateiDiagnose _letzteMeshDateiDiagnose;
    private MeshDateiVerbundBilanz _letzteMeshDateiVerbundBilanz;
    private Fb2LaborRxErwartung _fb2LaborRxErwartung;
    private bool _fb2LaborLetzterRxVergleichPasst;
    /// <summary>
    /// Nullable checksums. A 16-bit checksum can legitimately be 0, so null is the only way to
    /// express that none has been recorded.
    /// </summary>
    private ushort? _letzteFb2SchmalbandRxKettenEreignisPruefsumme;
    private ushort? _letzteFb2SchmalbandRxKandidatPruefsumme;
    private Fb2SchmalbandRundlaufStatus _letzterFb2SchmalbandRundlaufStatus;
    /// <summary>
    /// Local audio output results. The done and error-free flags start false, and the sample count
    /// and duration start at 0.
    /// </summary>
    private bool _fb2MvpLokaleAudioausgabeAusgefuehrt;
    private bool _fb2MvpLokaleAudioausgabeFehlerfrei;
    private int _fb2MvpLokaleAudioausgabeSamples;
    private double _fb2MvpLokaleAudioausgabeDauerSekunden;
    private Fb2RxAudioAufnahmeDateien _fb2MvpLetzteCaptureWavDateien;
    private Fb2RxAudioAufnahmePruefung _fb2MvpLetzteCaptureWavPruefung;
    /// <summary>
    /// Same nullable-checksum pattern as the RX chain checksums above, here for the last capture
    /// recording and its RX samples.
    /// </summary>
    private ushort? _fb2MvpLetzteCaptureAufzeichnungPruefsumme;
    private ushort? _fb2MvpLetzteCaptureRxSamplePruefsumme;
    private bool _fb2MvpLetzteCaptureWavGeladen;
    private bool _fb2MvpLetzteCaptureRxRahmenErkannt;
    private string? _fb2MvpLetzteCaptureRxModus;
    /// <summary>
    /// Symbol hits and deviations from the last capture decode; both counters start at 0.
    /// </summary>
    private int _fb2MvpLetzteCaptureRxSymboltreffer;
    private int _fb2MvpLetzteCaptureRxSymbolabweichungen;
    private bool _fb2MvpCaptureMesslaufLaeuft;
    private bool _fb2MvpCaptureWavSpeichernAngefordert;
    /// <summary>
    /// Start, stop and last-clear times of the capture run stay null until each event happens. The
    /// start sample count is a plain int starting at 0.
    /// </summary>
    private DateTimeOffset? _fb2MvpCaptureMesslaufGestartetAm;
    private DateTimeOffset? _fb2MvpCaptureMesslaufGestopptAm;
    private DateTimeOffset? _fb2MvpCaptureLetzterPufferGeleertAm;
    private int _fb2MvpCaptureMesslaufStartSamples;
    private string? _fb2MvpCaptureMesslaufLetzteAktion;
    private string? _fb2MvpLetztesTrockenlaufProtokollPfad;
    private string? _letzterFb2MvpSendeauftragJsonPfad;
    private bool _fb2MvpLetzterSendeauftragBereit;
    private bool _fb2MvpLetztesSendeauftragArtefaktGespeichert;
    private bool _fb2MvpLetzteSendeauftragWavRxGeprueft;
    private bool _fb2MvpLetzteSendeauftragWavRxPasst;
    /// <summary>
    /// Deviation count from the last WAV RX check of a send job; 0 until a check writes it.
    /// </summary>
    private int _fb2MvpLetzteSendeauftragWavRxAbweichungen;
    /// <summary>
    /// Test TX, single-shot answer and productive-TX flags. All start false, like every bool field
    /// without an initializer.
    /// </summary>
    private bool _fb2MvpTestTxLaeuft;
    private bool _fb2MvpAntwortEinzelschussLaeuft;
    private bool _fb2MvpProduktiverTxBleibtGesperrt;
    /// <summary>
    /// Last counter-station and feedback receptions. The nullable text, source and time fields
    /// remain null until a frame is recorded.
    /// </summary>
    private Fb2Rahmen _fb2MvpLetzterGegenstationsRxRahmen;
    private string? _fb2MvpLetzterGegenstationsRxRahmenText;
    private string? _fb2MvpLetzterGegenstationsRxQuelle;
    private DateTimeOffset? _fb2MvpLetzterGegenstationsRxZeitpunkt;
    private Fb2Rahmen _fb2MvpLetzterRueckmeldungRxRahmen;
    private string? _fb2MvpLetzterRueckmeldungRxRahmenText;
    private string? _fb2MvpLetzterRueckmeldungRxQuelle;
    private DateTimeOffset? _fb2MvpLetzterRueckmeldungRxZeitpunkt;
    private FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung _fb2MvpLetzteAckNackAuftragsbindung;
    private DateTimeOffset? _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt;
    /// <summary>
    /// The step number is held as the string "12", the same type as
    /// _fb2MvpQsoAssistentNaechsterSchrittNummer below, so the two compare as text: "12" and "012"
    /// would not match.
    /// </summary>
    private const string Fb2MvpQsoAbnahmeSchrittNummer = "12";
    private string? _fb2MvpQsoAssistentNaechsterSchrittNummer;
    private Fb2MvpRueckmeldungErgebnis _fb2MvpLetzteRueckmeldung;
    private DateTimeOffset? _fb2MvpLetzteRueckmeldungZeitpunkt;
    private Fb2MvpManuelleAntwortErgebnis _fb2MvpLetzteManuelleAntwort;
    private DateTimeOffset? _fb2MvpLetzteManuelleAntwortZeitpunkt;
    private Fb2MvpManuellerAntwortSendeauftragErgebnis _fb2MvpLetzterAntwortSendeauftrag;
    private DateTimeOffset? _fb2MvpLetzterAntwortSendeauftragZeitpunkt;
    private Fb2MvpManuellerAntwortEinzelschussErgebnis _fb2MvpLetzterAntwortEinzelschuss;
    private DateTimeOffset? _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt;
    private DateTimeOffset? _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt;
    private bool _fb2MvpLetzterAntwortEinzelschussGesendet;
    private Fb2Rahmen _fb2MvpLetzterTestTxRahmen;
    private Fb2UebertragungsModus? _fb2MvpLetzterTestTxModus;
    private ushort? _fb2MvpLetzteTestTxSequenznummer;
    private DateTimeOffset? _fb2MvpLetzterTestTxGesendetZeitpunkt;
    private FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag _fb2MvpLetzterTestTxAuftrag;
    private FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe _fb2MvpLetzteHarteTestTxFreigabe;
    private string? _letzterEinfachFb2RxPaketSchluessel;
    private Fb2Rahmen _letzterEinfachFb2RxPaketRahmen;
    /// <summary>
    /// Four maps for open direct FB2 sends, all keyed by the same ushort frame number: job, frame,
    /// open-since time and repeat count. A key added to or removed from one map is not added to or
    /// removed from the others, so each frame's data stays consistent only if all four are updated
    /// together. A ushort key allows at most 65536 distinct frame numbers.
    /// </summary>
    private readonly Dictionary<ushort, SendeAuftrag> _fb2DirektOffeneAuftraege;
    private readonly Dictionary<ushort, Fb2Rahmen> _fb2DirektOffeneRahmen;
    /// <summary>
    /// With Fb2DirektTimeoutSekunden = 45, a frame stored here at time t reaches that limit at t +
    /// 45 s.
    /// </summary>
    private readonly Dictionary<ushort, DateTimeOffset> _fb2DirektOffeneSeit;
    private readonly Dictionary<ushort, int> _fb2DirektWiederholungen;
    /// <summary>
    /// Frame numbers whose timeout has been learned. A HashSet keeps each number once, however
    /// often it is added.
    /// </summary>
    private readonly HashSet<ushort> _fb2DirektTimeoutsGelernt;
    private readonly Fb2RxPipelineMerker _fb2RxPipelineMerker;
    private Fb2DirektQsoZustand _fb2DirektQsoZustand;
    private Fb2EinfachQsoBedienphase _einfachFb2QsoBedienphase;
    private Fb2Rahmen _letzterFb2DirektWiederholbarerRahmen;
    private string? _letzterFb2DirektWiederholungsgrund;
    private string? _letzterFb2DirektFeldtestProtokollPfad;
    private Fb2Feldnachweis _fb2DirektFeldnachweisVorschlag;
    private string? _letzterFb2LiveRxPraxisSchluessel;
    private string? _letzterFb2ZweiStationenLivePraxisSchluessel;
    private bool _fb2DirektLokaltestLaeuft;
    /// <summary>
    /// Exchange file names already read. They are compared with default ordinal, case-sensitive
    /// string equality.
    /// </summary>
    private readonly HashSet<string> _fb2DirektGeleseneAustauschdateien;
    private string? _letzteFb2DirektAustauschExportDatei;
    private string? _letzteFb2DirektAustauschImportDatei;
    private FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck _fb2MvpLetzterStartRollencheck;
    private Fb2SchmalbandRxWavRxEntscheidung _letzteFb2RxWavRxEntscheidung;
    private BetriebsStartStatus _letzterBetriebsstartStatus;
    /// <summary>
    /// Start-reload, device-scan and web-send flags; all false at construction.
    /// </summary>
    private bool _startNachladungLaeuft;
    private bool _startNachladungGeplant;
    private bool _geraeteStartscanGeplant;
    private bool _fb2lWebSendungLaeuft;

    /// <summary>
    /// The CommunityToolkit generator turns each [ObservableProperty] field into a public property
    /// with its first letter upper-cased, here PttAktiv. The generated setter compares old and new
    /// values with EqualityComparer&lt;T&gt;.Default, raises PropertyChanging and PropertyChanged
    /// only when they differ, and calls the partial OnPttAktivChanging and OnPttAktivChanged hooks.
    /// </summary>
    [ObservableProperty]
    private bool pttAktiv;

    /// <summary>
    /// The initial label fits the false default of pttAktiv, but the two are independent
    /// properties, so switching PTT does not update this text by itself.
    /// </summary>
    [ObservableProperty]
    private string pttBeschriftung = "Sendung aus";

    /// <summary>
    /// The CAT status text, connected flag and button text all start in the not-connected state.
    /// Like the PTT label, the button text must be changed alongside the flag.
    /// </summary>
    [ObservableProperty]
    private string catStatus = "Keine CAT-Verbindung";

    [ObservableProperty]
    private bool catVerbunden;

    [ObservableProperty]
    private bool catBeschaeftigt;

    [ObservableProperty]
    private string catSchaltflaechenText = "Verbinden";

    /// <summary>
    /// Starts as an empty string rather than null, so the port can be read or bound without a null
    /// check before one is chosen.
    /// </summary>
    [ObservableProperty]
    private string ausgewaehlterCatPort = string.Empty;

    /// <summary>
    /// Default serial speed of 38400 baud.
    /// </summary>
    [ObservableProperty]
    private int ausgewaehlteBaudrate = 38400;

    /// <summary>
    /// Frequency entry held as text, so the field can hold whatever the user types. The default is
    /// nine digits with no separators.
    /// </summary>
    [ObservableProperty]
    private string frequenzEingabe = "144400000";

    [ObservableProperty]
    private string frequenzAnzeige = "Frequenz: noch nicht gelesen";

    /// <summary>
    /// Selected frequency template; null while nothing is selected.
    /// </summary>
    [ObservableProperty]
    private FrequenzVorlageZeile? ausgewaehlteFrequenzVorlage;

    [ObservableProperty]
    private string frequenzVorlageStatus =
        "Frequenzvorlagen sind lokale Vorschläge und ändern noch keinen Funkparameter.";

    [ObservableProperty]
    private string betriebsartAnzeige = "Modus: noch nicht gelesen";

    /// <summary>
    /// "--" is the placeholder for "nothing yet". The same literal starts the last frame, ACK
    /// frame, demodulated text, archive export, field-test export and acceptance protocol
    /// properties.
    /// </summary>
    [ObservableProperty]
    private string letzterCatBefehl = "--";

    /// <summary>
    /// Transmit power defaults to 5 W. It is separate from maximaleProfilLeistungWatt, which comes
    /// from the default safety limits.
    /// </summary>
    [ObservableProperty]
    private int sendeleistungWatt = 5;

    [ObservableProperty]
    private bool tunerAktiv;

    [ObservableProperty]
    private string sicherheitsStatus = "Sicherheitslage noch nicht geprüft.";

    /// <summary>
    /// Four initializers call DefaultSicherheitsgrenzen(). Instance field initializers cannot
    /// reference the instance, so that method must be static, and it runs once per initializer,
    /// four times per view model. Maximum and remaining transmit seconds start equal, so the
    /// remaining time begins at the full limit.
    /// </summary>
    [ObservableProperty]
    private int maximaleSendezeitSekunden = DefaultSicherheitsgrenzen().MaximaleSendezeitSekunden;

    [ObservableProperty]
    private int txRestzeitSekunden = DefaultSicherheitsgrenzen().MaximaleSendezeitSekunden;

    [ObservableProperty]
    private int maximaleProfilLeistungWatt = DefaultSicherheitsgrenzen().MaximaleSendeleistungWatt;

    /// <summary>
    /// The PTT lock defaults to the PttNurBeiFrequenzOk value of the default limits. The bool is
    /// copied once at construction and does not follow later changes to that source.
    /// </summary>
    [ObservableProperty]
    private bool pttSperreBeiWarnung = DefaultSicherheitsgrenzen().PttNurBeiFrequenzOk;

    [ObservableProperty]
    private bool frequenzwarnungAktiv;

    /// <summary>
    /// Audio profile checking is on by default, while the frequency warning starts off.
    /// </summary>
    [ObservableProperty]
    private bool audioProfilPruefungAktiv = true;

    /// <summary>
    /// Default message text. The \n makes it two lines, and it repeats the own and lead-station
    /// callsigns as literals, so it stays unchanged when those constants change.
    /// </summary>
    [ObservableProperty]
    private string sendeText = "JALDAVAN/P -> TALRONO\nHallo Leitstelle, Testsendung.";

    /// <summary>
    /// Audio level and peak percentage both start at 0.
    /// </summary>
    [ObservableProperty]
    private int audioPegel;

    [ObservableProperty]
    private int audioSpitzenwertProzent;

    [ObservableProperty]
    private string audioStatus = "Normaler Modus. Audiosystem noch nicht geprüft.";

    /// <summary>
    /// From here on, most status texts start in German and describe a disabled or blocked initial
    /// state. Each is its own property, so Status, Detail and NaechsteAktion groups stay in step
    /// only if whoever changes one also refreshes the others.
    /// </summary>
    [ObservableProperty]
    private string sendemotorStatus =
        "Automatische Sendung ist deaktiviert. START startet im Trockenlauf oder ohne echte PTT.";

    [ObservableProperty]
    private string sendeautomatikFreigabeStatus =
        "Automatische Sendung ist gesperrt, weil die Freigabe aus ist.";

    [ObservableProperty]
    private string sendeautomatikFreigabeDetail =
        "FB1: Sendemotor direkt prüfen oder manuell senden. FB2-MVP: Sendeplan prüfen.";

    [ObservableProperty]
    private string einfachSendefreigabeStatus =
        "Prüfung ergibt: Sendung blockiert, weil der Sendemotor im FB1-Praxismodus noch gesperrt ist.";

    [ObservableProperty]
    private string einfachSendefreigabePruefpunkte =
        "Sendemotor läuft: Nein. FB1-Übertragung bereit: Ja. Hardwarewerkzeug: nicht freigegeben.";

    [ObservableProperty]
    private string einfachSendefreigabeNaechsteAktion =
        "Sendemotor im FB1-Praxismodus starten oder einen FB2-Sendeplan einplanen.";

    [ObservableProperty]
    private string einfachQsoEmpfangserwartung =
        "Noch keine QSO-Sendung erkannt; Prüfung ergibt: keine passende Antwort erwartet.";

    [ObservableProperty]
    private string einfachQsoAckNackStatus =
        "Richtige Antwort/Gegenantwort wird erst nach einem passenden Empfang erkannt.";

    [ObservableProperty]
    private string einfachQsoWiederholungHinweis =
        "Bei Fehlern oder Timeout wird die nächste passende Antwort automatisch vorgemerkt.";

    [ObservableProperty]
    private string einfachAntwortEmpfang =
        "Empfangskontrolle: noch kein passender Prüfschritt für das Handlabor bekannt.";

    [ObservableProperty]
    private string einfachAntwortStatus =
        "Noch keine Bewertung: es muss zuerst eine passende Empfangsprüfung gestartet werden.";

    [ObservableProperty]
    private string einfachAntwortNaechsteAktion =
        "Den passenden Prüfschritt für diese Station starten, danach die Antwort vorbereiten.";

    [ObservableProperty]
    private string einfachQsoFallStatus =
        "Passende Gegenantwort wartet. Prüfung ergibt: nächster Sendefall ist ein ACK.";

    [ObservableProperty]
    private string einfachQsoFallDetail =
        "Fallauswertung: Empfang: passende Antwort erwartet. Sendung: ACK/NACK wartet.";

    [ObservableProperty]
    private string einfachQsoFallNaechsteAktion =
        "Prüfung ergibt: ACK vorbereiten, weil die letzte erkannte QSO-Antwort OK war.";

    [ObservableProperty]
    private string einfachAntwortRueckwegStatus =
        "Noch keine QSO-Antwort erkannt. Prüfung ergibt: auf Stationsprüfung Rückweg und ACK/NACK achten.";

    [ObservableProperty]
    private string einfachAntwortRueckwegDetail =
        "Erkennung: wartet. Rückweg: wartet. ACK/NACK: wartet.";

    /// <summary>
    /// The initial text is identical to einfachRxNaechsteAktion's, but the two are separate
    /// literals, so editing one leaves the other unchanged.
    /// </summary>
    [ObservableProperty]
    private string einfachAntwortRueckwegNaechsteAktion =
        "Prüfung ergibt: auf noch eine QSO-Antwort für Stationsprüfung warten.";

    [ObservableProperty]
    private string einfachRxStatus =
        "Noch kein passender Empfang für die letzte QSO-Antwort erkannt. Prüfung ergibt: auf Stationsprüfung Antwort warten.";

    [ObservableProperty]
    private string einfachRxDetail =
        "Prüfung: wartet. Rückantwort: wartet.";

    [ObservableProperty]
    private string einfachRxNaechsteAktion =
        "Prüfung ergibt: auf noch eine QSO-Antwort für Stationsprüfung warten.";

    [ObservableProperty]
    private string einfachZweiStationenStatus =
        "Zwei-Stationen-Test ist noch nicht mit passender Live-Antwort belegt.";

    [ObservableProperty]
    private string einfachZweiStationenDetail =
        "Aufgabe: zwei Stationen senden im echten Blockbetrieb und melden Abbruch/QSB/Timeout.";

    [ObservableProperty]
    private string einfachZweiStationenNaechsteAktion =
        "Diesen Test erst nach aktiver Stationszählung oder mindestens zwei passenden Live-Antworten starten.";

    [ObservableProperty]
    private string einfachFb2ZweiStationenLiveStatus =
        "Noch keine MVP-Zwei-Stationen-Auswertung möglich: beide Seiten brauchen gültige RX-Erfolge, ACK/NACK und ein echtes Annehmen der Funkprüfung durch die Gegenstation.";

    [ObservableProperty]
    private string einfachFb2ZweiStationenLiveDetail =
        "MVP-Kette: Sendung -> Empfangsbestätigung/Empfangsnachweis -> gültige RX-Erfolge. RX-Nachweis ist nur Empfang, nicht Druckbereitschaft. Annehmen der Funkprüfung bleibt manuell und blockweise.";

    [ObservableProperty]
    private string einfachFb2ZweiStationenLiveNaechsteAktion =
        "Zwei Stationen verbinden, auf angemessenem Betriebskanal blockweise prüfen; Gegenstation muss Funkprüfung selbst annehmen und gültige RX zählen.";

    [ObservableProperty]
    private string einfachFb2PraxisblockStatus =
        "Live- oder Praxiskette für Einzel-/Zwei-Stationen-Test ist noch nicht passend nachgewiesen. Prüfung erst nach HalbduplexRundlauf im Praxistest.";

    [ObservableProperty]
    private string einfachFb2PraxisblockDetail =
        "FB2-Blocklinie: Kanal prüfen, kurze Sendung, passende Empfangsbestätigung, Empfangsnachweis und RX in FB1 übergeben. RX-Nachweis ist Empfang; Abwarten bis Druckbereitschaft/CL9, QSB oder Timeout.";

    [ObservableProperty]
    private string einfachFb2PraxisblockNaechsteAktion =
        "Zwei Stationen verbinden, auf angemessenem freien/abgestimmtem Kanal prüfen; Gegenstation muss Funkprüfung selbst annehmen. Abwarten bis die Gegenstation Druckbereitschaft/CL9 zeigt, QSB/Timeout wird blockweise bewertet.";

    [ObservableProperty]
    private string einfachFb2HardwareTxRxAbnahmeStatus =
        "TX/RX-Abnahme ist vorbereitet, aber für aktives FB2 noch nicht bestätigt.";

    [ObservableProperty]
    private string einfachFb2HardwareTxRxAbnahmeDetail =
        "Prüfung ergibt: auf lokales Loopback/Capture-Ergebnis warten. Sendung: kurze spätere Testübertragung. Empfang: lokales Fb2Schmalbandrahmen-RX aus vorhandenem WAV/Sample-Puffer.";

    [ObservableProperty]
    private string einfachFb2HardwareTxRxAbnahmeNaechsteAktion =
        "Live-Ereignisse mit RX-Sample-Erwartung, Abweichung und Decodepfad zuerst im Handlabor prüfen; danach HalbduplexRundlauf in echter Praxis starten.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisAbnahmeStatus =
        "Feldnachweis-Abnahme ist vorbereitet, aber noch kein reales QSO-Protokoll bestätigt.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisAbnahmeDetail =
        "Nachweisfelder TNC: beide Stationen, gemeinsame Frequenz, Zeiten, echte Gegenantwort Rückfrage/Empfangsnachweis/Zustimmung, Empfangsnachweis, Zustimmung, Abschluss, Abbruch, Wiederholung, TNC-Hinweis, Abbruchgrund, CL8/CL9, BCL, Wiederholung prüfen, Interferenz, Beobachtung, Artefakte/Prüfbericht/Scope, Sendeauftrag/Antwort-Nonce, ACK/NACK.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisAbnahmeNaechsteAktion =
        "Ersten Schritt der Abnahmekarte öffnen; danach nur dokumentierte Stationen, Frequenzen, Empfangsnachweis-/CL9-Grenzen und Artefaktpfade eintragen.";

    /// <summary>
    /// einfachStationsrolle and einfachStationsrolleStatus start with identical text. As separate
    /// properties, they can diverge once either is set.
    /// </summary>
    [ObservableProperty]
    private string einfachStationsrolle =
        "Prüfung ergibt: Betriebsrolle prüfen, bevor Hauptstation oder zweite Station arbeitet.";

    [ObservableProperty]
    private string einfachStationsrolleStatus =
        "Prüfung ergibt: Betriebsrolle prüfen, bevor Hauptstation oder zweite Station arbeitet.";

    [ObservableProperty]
    private string einfachStationsrolleDetail =
        "Die sichtbare Rollensteuerung übernimmt nur eine freigegebene Rolle in Profil, CAT-Parameter, Eigenes Rufzeichen und Zielauswahl. TNC läuft immer über FB1-Bedienung; FB2 bleibt protokollgebundener FB1-Nachbetrieb bis Praxistest. Laborwerkzeuge sind keine normale Rollenwahl.";

    [ObservableProperty]
    private string einfachFb2MvpKopplungStatus =
        "Noch kein MVP-Kopplungsjournal mit Startrolle, Abbruchursache, Freigabebezug, Wiederholungsentscheidung und Protokollverweis für die nächste Station belegt.";

    [ObservableProperty]
    private string einfachFb2MvpKopplungDetail =
        "Prüfung ergibt: Startprotokoll wählt die passende Rolle, erzeugt kompakten Startstatus, markiert den Nachversuch-Rückwidmungsvorschlag und bindet alle manuellen QSO-Entscheidungen an den Gesamtstart. Noch fehlt das reale Testjournal der nächsten Station.";

    [ObservableProperty]
    private string einfachFb2MvpKopplungNaechsteAktion =
        "Zweiten RaspberryPi laufende MVP-Version zuordnen lassen und Startprotokoll, Startstatus, Startprotokoll-Rückwidmungsvorschlag, Nachversuch-Rückwidmungsvorschlag, Ausnahmebedienung, Retry, Abbruch, Wiederholung, Kompatibilität, Computerbelegung und Protokollverweis dokumentieren.";

    [ObservableProperty]
    private string einfachFb2RxNutzdatenStatus =
        "Empfangsdaten sind für FB2 noch nicht nachgewiesen; Prüfung ergibt: auf erste passende Blöcke und Nutzdatenprüfsumme warten.";

    [ObservableProperty]
    private string einfachFb2RxNutzdatenDetail =
        "Aufgabe: Nutzdaten aus korrekten FB1-Daten-Blöcken übergeben. Prüfung ergibt: Block-Header, Blockprüfung, Nutzdatenprüfsumme, erwartete Sequenznummer, Länge und Blockanzahl prüfen.";

    [ObservableProperty]
    private string einfachFb2RxNutzdatenNaechsteAktion =
        "Prüfung ergibt: bei kurzen Sendungen auf ersten FB2-RX und Nutzdatenprüfsumme warten; Datei-Inhalt nie als Live-Erfolg melden.";

    [ObservableProperty]
    private string einfachFb2RxHaertungStatus =
        "CL8-Muster ist gehärtet geprüft; echte CL9-Klangprüfung im Handlabor und echter HalbduplexRundlauf in Praxis ausstehend.";

    /// <summary>
    /// The airtime target of 0.25 to 0.45 s written here also appears in einfachFb2Moduswahl as a
    /// separate literal, and the two texts are not tied together.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2RxHaertungDetail =
        "Prüfung ergibt: CL8-Muster technisch geprüft, Airtime-Ziel 0,25-0,45 Sekunden. Freigabe braucht zusätzlich CL9-Klang im Handlabor und echten HalbduplexRundlauf in Praxis.";

    [ObservableProperty]
    private string einfachFb2DirektTxStatus =
        "Direkte FB2-Sendung ist noch nicht freigegeben; sie sendet keinen Rahmen.";

    [ObservableProperty]
    private string einfachFb2DirektTxDetail =
        "Prüfung ergibt: nur bei aktiv bestätigtem MVP Block-TX-Bereit; bereits tatsächlich gesendete Blöcke können Verbindungsqualität erst anzeigen.";

    [ObservableProperty]
    private string einfachFb2SendemotorPraxisStatus =
        "FB2-Datenmodus ist messgestützt konfiguriert; Sendepraxis ist noch nicht als normaler Produktivbetrieb apportiert.";

    [ObservableProperty]
    private string einfachFb2SendemotorPraxisDetail =
        "Prüfung ergibt: FB2 ist nur als noch nicht eingeführter Arbeitsbefehl konfiguriert; Praxisbetrieb braucht Handapportur mit derselben STOP-Sperre wie FB1.";

    /// <summary>
    /// The mode text pairs Hamming 16/8 and RS 32/16, each a code rate of 1/2. An RS(32,16) code
    /// corrects up to (32 − 16) / 2 = 8 symbol errors, and the 384-byte tail is 3 × the 128-byte
    /// block.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2Moduswahl =
        "FB2-MVP-Datenmodus-Vorschlag: Block 128 Byte, FEC Hamming 16/8, RS 32/16, Tail 384 Byte, Airtime 0,25-0,45 Sekunden; Labor-/Messmodus.";

    [ObservableProperty]
    private string einfachFb2ModuswahlStatus =
        "FB2-MVP-Datenmodus ist messgestützt konfiguriert; noch kein ausgewähltes Alltagsprofil nach v0.8.170-Handlabor.";

    [ObservableProperty]
    private string einfachFb2ModusPraxisStatus =
        "KM21 ist im v0.8.170-Handlabor-Messbild mit FEC/RS und 512 Byte Reparatur grün, aber noch nicht als Alltagsprofil freigegeben.";

    [ObservableProperty]
    private string einfachFb2ModusPraxisDetail =
        "Prüfung ergibt: KM21 gilt als aktueller produktiver Vorschlag, der FB2-ASCII-Wert ist Profil-ID/Status-String, /P0 bleibt Priorität P0; Zwei-Stationen-v0.8.170-Handlabor steht noch aus.";

    [ObservableProperty]
    private string einfachFb2AdaptiveModusStatus =
        "Adaptive Schmalband-Modusauswahl ist FB2-live: KM21 als Standard, /P0 bleibt in Priorität P0; Zwei-Stationen- und Echtplatz-v0.8.170-Handlabor steht noch aus.";

    [ObservableProperty]
    private string einfachFb2AdaptiveModusDetail =
        "Prüfung ergibt: adaptive Auswahl bleibt innerhalb der labor-/feldpraxisbestätigten FB2-Profile; keine produktive Dateiübertragung und kein Hardware-TX.";

    [ObservableProperty]
    private string einfachFb2DirektPruefungStatus =
        "Direkter FB2-Ablauf kann vorbereitet werden; aktiver Sendelauf bleibt in v0.8.60-MVP gesperrt.";

    [ObservableProperty]
    private string einfachFb2DirektPruefungDetail =
        "Prüfung ergibt: Rahmen vorschlagen, MVP-Plan und MVP-Freigabe operator-lesbar auswerten; direkter Sendelauf bleibt gesperrt.";

    [ObservableProperty]
    private string einfachFb2ReaktionsStatus =
        "Noch keine echte FB2-Sendereaktion ausgewertet; Prüfung ergibt: kurze/lange Sendung, Pause und mehrere Empfänger separat prüfen.";

    /// <summary>
    /// The initial text states fixed ranges (reaction 18 to 18000 ms, pause 1 to 10000 ms). These
    /// are only words in the starting string; no numeric field here holds them.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2ReaktionsDetail =
        "Aufgabe: Sendereaktion, Datenmenge, Pause, Laufleistung und Peer-Abwesenheit dokumentieren; Empfang: auf ACK-Zeitstempel warten. Prüfung ergibt: Reaktionszeit 18-18000 ms, Pause 1-10000 ms, Laufzeit 1,0-30000 ms.";

    [ObservableProperty]
    private string einfachFb2RxZuordnungStatus =
        "RX und TX sind bei dieser Station noch nicht stationsübergreifend zugeordnet; Prüfung ergibt: FB2-RX zählt nicht als gesendete Testübertragung.";

    [ObservableProperty]
    private string einfachFb2RxZuordnungDetail =
        "Aufgabe: Absenderrufzeichen des FB2-Peers mit lokalem Absender prüfen; danach bei passender Sendung mit eigenem/abgestimmtem Empfänger weiter bewerten.";

    [ObservableProperty]
    private string einfachFb2RxSortierungStatus =
        "RX-Puffer ist für gemischte Rahmen vorbereitet; Prüfung ergibt: wartet auf erste FB2-RX-Rahmen.";

    /// <summary>
    /// The initial text names 50, 40, 20 and 60 as literals. These equal MaxDateiTransfersAnzeige,
    /// MaxHauptRxTxAnzeige, MaxKanalwaechterAnzeige and MaxDiagnoseAnzeige/MaxTeilnehmerAnzeige,
    /// but the text is not built from those constants and does not change when they do.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2RxSortierungDetail =
        "Aufgabe: kommende FB2-RX-Rahmen getrennt einsortieren. Prüfung ergibt: 50 Einträge, FB1-Puffer 40, Kanalwächter-Puffer 20, maximal 60 Sortierentscheidungen.";

    [ObservableProperty]
    private string einfachFb2ProduktivRxStatus =
        "Noch keine lokal gesehenen FB2-RX-Rahmen; an einer FB2-Station allein bewerten.";

    /// <summary>
    /// The FB2 productive-RX status and detail start with fixed German text describing that no
    /// frame has been seen yet.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2ProduktivRxDetail =
        "Nur gesehene FB2-Rahmen sind Nachweise; FB1/Fremd brauchen keinen FB2-ACK, Aussetzer brauchen keinen Alarm.";

    [ObservableProperty]
    private string einfachFb2AntwortStatus =
        "Echte FB2-Antwort ist als v0.8.60-MVP in persönlicher Laborbekanntschaft für ACK-Status-Blöcke mit manueller Bestätigung vorbereitet.";

    [ObservableProperty]
    private string einfachFb2AntwortDetail =
        "Erwartung: Startbestätigung zuerst, aber nur ohne passende unverknüpfte Testsendung; Laborrückmeldung/-störung bleiben vorrangig. Unklare Rahmen zuerst klären, danach Rückmeldung vorbereiten, prüfen und manuell senden.";

    [ObservableProperty]
    private string einfachFb2DirektQsoStatus =
        "Noch keine direkte FB2-Antwort ausgewertet; Prüfung ergibt: erste ACK-Reaktion, mehrere Antworten getrennt.";

    /// <summary>
    /// The 30000 ms latency bound in this text equals 30 s, the same number as
    /// Fb2DauerRxMaxAuswertefensterSekunden, but it is a separate literal.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2DirektQsoDetail =
        "Aufgabe: direkte FB2-Gegenantwort prüfen und zum letzten MVP-Sendeauftrag passend machen. Prüfung ergibt: Latenz 0-30000 ms, Bericht 30000 ms ab ACK-Zeitstempel.";

    [ObservableProperty]
    private string einfachFb2QsoEinfachStatus =
        "Einfaches FB2-QSO ist vorbereitet; direkter Sendelauf bleibt aktuell noch MVP-gesperrt.";

    [ObservableProperty]
    private string einfachFb2QsoEinfachDetail =
        "Prüfung ergibt: Primäraktion öffnet den Schwachrahmen-Assistenten, weil der aktive Sendelauf v0.8.60-MVP-gesperrt bleibt; danach RX-Sortierung, Reaktionszeit, Antwort und Latenz prüfen.";

    [ObservableProperty]
    private string einfachFb2QsoEinfachNaechsteAktion =
        "Prüfung ergibt: wartet auf FB2-Prüfdaten, auf eine FB2-Gegenstation oder auf die Laborbenennung einer bil~teralen Messrunde.";

    [ObservableProperty]
    private string einfachFb2QsoPrimaeraktion =
        "Prüfung ergibt: FB2 zunächst Block_Reaktionsmessung öffnen; mit Auswahl ist der Schwachrahmen-Assistent die richtige FB2-Einstiegstür";

    [ObservableProperty]
    private string einfachFb2QsoSekundaeraktion =
        "Prüfung ergibt: Handlabor und Messberichtsansicht sichtbar halten; die v0.8.170-RX-Vorprüfung ist zuerst ein Laborwert";

    [ObservableProperty]
    private string einfachFb2QsoFahrplanStatus =
        "Prüfung ergibt: FB2-Versuch wartet auf Freigabe/Testauftrag; danach Durchsatzmessung und Blockqualität bewerten.";

    /// <summary>
    /// Part counts in the text add up as 2 + 2 + 1 + 1 = 6, the total it shows. The same summary
    /// also appears as a separate literal in einfachFb2QsoAbschlussDetail.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2QsoFahrplanDetail =
        "Erkennung: RX wartet/0 von 2; Rückantwort wartet/0 von 2; ACK im FB2-Rahmen wartet/0 von 1; Kanalprüfung wartet/0 von 1; gesamt 0 von 6. Messschnitt: Nutzdatenrate 0,0 Byte/s, erfolgreiche Blocks 0, Reedversuche 0, Blockfehlerrate 0,0, Durchsatz 0,0 Byte/s, Faktor 0,00, Block-Reparatur aus; v0.8.170-Handlabor wartet; FB1-Nachbetrieb sperrt bis Prüfung.";

    [ObservableProperty]
    private string einfachFb2QsoNaechsterBediengriff =
        "Prüfung ergibt: nach Freigabe schrittweise ersten Block senden; danach Empfangsbestätigung/ACK, Blockbericht, FEC-Zählung und Durchsatzmessung erfassen.";

    [ObservableProperty]
    private string einfachFb2QsoAbschlussStatus =
        "Prüfung ergibt: Abschlusszeit 0 ms, Abschlussaktion Aktionen im FB1-Schwachrahmen-Assistenten, PTT-Schutz im Abschlusslauf FB1-Logik, PTT nach Abschluss Nach jedem Ereignis zurechnen.";

    [ObservableProperty]
    private string einfachFb2QsoAbschlussDetail =
        "Prüfung ergibt: Protokoll Erkennung: RX wartet/0 von 2; Rückantwort wartet/0 von 2; ACK im FB2-Rahmen wartet/0 von 1; Kanalprüfung wartet/0 von 1; gesamt 0 von 6. Messschnitt: Nutzdatenrate 0,0 Byte/s, erfolgreiche Blocks 0, Reedversuche 0, Blockfehlerrate 0,0, Durchsatz 0,0 Byte/s, Faktor 0,00, Block-Reparatur aus.";

    /// <summary>
    /// Initial counts 2 + 2 + 1 + 1 give the stated total of 6. Changing one part count in this
    /// text means fixing the total by hand.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2QsoKernStatus =
        "Prüfung ergibt: Modus wartet/0 von 2, Rückantwort wartet/0 von 2, ACK wartet/0 von 1, Kanal wartet/0 von 1, gesamt 0 von 6";

    [ObservableProperty]
    private string einfachFb2QsoKernDetail =
        "Prüfung ergibt: eine FB1-Station ist blockiert; Plan, Protokoll und Archiv übernehmen die Bedienung. Dual-FB2-MVP: 0% Vorbereitung/0 Proben, lokal 0% Vorbereitung/0 Proben, Wiederholung: kein Durchsatzmessfall, Auswahl Messdatenauswahl 0, Messschnitt: Nutzdatenrate 0,0 Byte/s, erfolgreiche Blocks 0, Reedversuche 0, Blockfehlerrate 0,0, Durchsatz 0,0 Byte/s, Faktor 0,00, Block-Reparatur aus.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenStatus =
        "Nächster Test: zweite lokale Station starten, Rollen prüfen, dann passende FB2-Rückmeldung prüfen.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenDetail =
        "Replay beweist keine Gegenstation. Erst passende zweite Instanz und echte FB2/v0.8.60-MVP-Rückmeldung herstellen. Antwort bleibt manuell.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenSchrittStatus =
        "Nächster Handgriffschritt: Handgriff 0 von 2, Handgriff erledigt.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenNaechsteAktion =
        "Finaler Handgriff: FB2-Startbestätigung in der zweiten Instanz bereitlegen, Ordner anzeigen, kurze Notiz bilden.";

    /// <summary>
    /// A six-step sequence numbered 1/6 to 6/6, with every step waiting at the start.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2ZweiInstanzenKurzablauf =
        "Prüfung ergibt: 1/6 Kurzablauf am zweiten Raspberry: wartet. 2/6 Rücklauf am ersten Raspberry: wartet. 3/6 Startbestätigung bereit: wartet. 4/6 Rückmeldung bereit: wartet. 5/6 Antwort prüfen: wartet. 6/6 Protokoll ergänzen: wartet. Prüfung ergibt: Empfangsbestätigung/ACK, Empfangsnachweis und RX-Auswertung erst mit passender Annotation erfassen.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenBedienhilfe =
        "Keine Replay- und Datei-Erfolge einsetzen: sie beweisen keine zweite Station. Als Nächstes echte FB2/v0.8.60-MVP-Rückmeldung mit zweiter lokaler Station herstellen. Antwort bleibt manuell.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenRundlaufStatus =
        "Prüfung ergibt: Zwei-Instanzen-Rundlauf wartet auf echtes Paketpaar. RX-Erfolge, RX-Aussetzer, RX gesamt, TX gesamt, Diag-Versuche, TNC-Rot, letzter Paketkandidat und Magic-Byte bleiben Nachweis statt Anleitung.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenRundlaufDetail =
        "Erster Log-Satz kann leer sein: Filter steht dennoch im Bericht. Prüfung ergibt: v0.8.60-MVP-Startbestätigung, Prüfablage öffnen, Laborbericht notieren und @protokoll.md ergänzen.";

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenOrdner =
        "Prüfung ergibt: Startbestätigung am zweiten Raspberry bereitlegen, Rückmeldung am ersten Raspberry bereitlegen, Status am zweiten Raspberry lokal prüfen; v0.8.60-MVP-QRG im Rig einmal abgleichen. FB2-TX bleibt gesperrt; Festpunkt v0.8.170-Timing liegt unter Diagnose/Laufvertrag.";

    [ObservableProperty]
    private string einfachFb2AustauschStatus =
        "Prüfung ergibt: v0.8.60-MVP-Startbestätigung erzeugen, dann QSO-Datei exportieren; der lokale TX-Schutz bleibt nach Erfolg aktiv.";

    [ObservableProperty]
    private string einfachFb2AustauschDatei =
        "v0.8.60-MVP-Raspberry-Austauschdatei: Keine Datei exportiert. Status nach dem Senden prüfen.";

    [ObservableProperty]
    private string einfachFb2AustauschSchutzStatus =
        "Prüfung ergibt: Provider sperren die v0.8.60-MVP-TX-Bereitschaft vorzeitig.";

    [ObservableProperty]
    private string einfachFb2HardwareChecklisteStatus =
        "Prüfung ergibt: v0.8.60-MVP-TX-Bereitschaft bleibt gesperrt; Benutzer muss die v0.8.170-Hardwareprüfung bestätigen.";

    [ObservableProperty]
    private string einfachFb2HardwareChecklisteDetail =
        "Vorbereitet: vorgeschlagener Rahmen erzeugen, QSO-Datei austauschen, Startbestätigung prüfen. v0.8.170-Prüfung aktiv v0.8.60-MVP-TX gesperrt.";

    [ObservableProperty]
    private string einfachFb2FunkversuchFuehrungStatus =
        "Prüfung ergibt: Protokoll offen; FT-991a-Belegung und TNC-Termin werden über tatsächliche AutoRig-/Hardwarebefunde des betroffenen Messwerkzeugs geprüft.";

    [ObservableProperty]
    private string einfachFb2FunkversuchFuehrungDetail =
        "Beobachtung: FT-991a-Datenpfad noch nicht belegt; TNC-Terminnachweis prüfen oder testen.";

    [ObservableProperty]
    private string einfachFb2FunkversuchChecklisteStatus =
        "Prüfung ergibt: Hardwareprüfung starten, danach Checkliste offen. v0.8.60-MVP-TX bleibt bis dahin gesperrt.";

    [ObservableProperty]
    private string einfachFb2FunkversuchChecklisteDetail =
        "FT-991a 144.390, TNC 1200, v0.8.60-MVP_QSO, v0.8.170-Prüfung/Mehrstation, v0.8.60-MVP-TX gesperrt.";

    [ObservableProperty]
    private string einfachFb2FehlerhilfeStatus =
        "Prüfung ergibt: Hardwareprüfung offen; Ampel und gestufte Reparatur werden aus tatsächlich bewerteten Messungen abgeleitet.";

    [ObservableProperty]
    private string einfachFb2FehlerhilfeDetail =
        "Hilfefelder TNC/RX: QSB [siehe Berichtsdatei] ohne echte Rückactivity. Timeout [siehe Berichtsdatei/Laufausgabe]. Fremde FB2-Rahmen ignoriert. Reaktionszeit/Pause werden aus tatsächlich gemessenen Puffern bewertet; Puffer klar informatives Diagnoseecho; QSO-Bild verwirrend: RX folgt pro Richtung.";

    [ObservableProperty]
    private string einfachFb2FeldtestProtokollStatus =
        "Prüfung ergibt: kein v0.8.60-MVP-Testprotokoll exportiert.";

    [ObservableProperty]
    private string einfachFb2FeldtestProtokollDetail =
        "Prüfung ergibt: Test-ID noch nicht exportiert als Prüfablage; Prüfbericht Aktionen im Funkarbeitspunkt; Artefalt Schwachrahmen-Artefaktbeleg.";

    [ObservableProperty]
    private string einfachFb2LiveEreignisStatus =
        "Noch kein aktueller v0.8.60-MVP-Durchsatzmessertrag für Laborreparatur: CRC nicht bestätigt; RS Reed nötig; Exportpaket prüfen: erst nach passendem Durchsatzmessbefund verfügbar. Messschnitt: Nutzdatenrate 0,0 Byte/s, erfolgreiche Blocks 0, Reedversuche 0, Blockfehlerrate 0,0, Durchsatz 0,0 Byte/s, Faktor 0,00, RS-Reed-Korrektur aktiv.";

    [ObservableProperty]
    private string einfachFb2LauffaehigkeitStatus =
        "Prüfung ergibt: HalbduplexRundlauf anzuzeigen; betriebsbereit sobald DE/TX-nächste-Aktion und Sendefreigabe grün sind.";

    [ObservableProperty]
    private string einfachFb2LauffaehigkeitDetail =
        "Bereitschaft ist TNC-Modus plus Gerätebauteil grün, Einsatzprofil ohne Autostart FB2_FT991A_TNC 1200 Bd FEC/RS, Rahmenkette FB2_QSO, Handlabor noch nicht passendes Live-QSO-Ereignisprotokoll, Dauerversuch ohne Autostart, letzter TX-Schutz: TX prüfen, letzter Durchsatzmessbefund: noch nicht passende Zweistationsprobe.";

    /// <summary>
    /// Declared without an initializer, so it holds null until first assigned, even though its type
    /// is a non-nullable string. A reader using it earlier gets null.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2LauffaehigkeitNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2RcBlockerHinweis =
        "Prüfung ergibt: derzeit FT-991a-Mehrstationsnachweis, schrittweise ersten v0.8.170-Testblock, manuelle v0.8.60-MVP-Sendeauftrag, physische Empfangsnachweis/Blockgewinnnachweis-Zustimmung, GESENDET und Justierwerkzeugmaske zuerst.";

    [ObservableProperty]
    private string einfachFb2RcTrockenlaufStatus =
        "Noch nicht belegt: terminierter Messwerkzeug-Trockenlauf mit TNC-Terminal, gebundener CAT-Identität, STOP-Prüfung und exportiertem Protokoll-Artefaktbeleg Schwachrahmen-Artefaktbeleg.";

    [ObservableProperty]
    private string einfachFb2RcTrockenlaufDetail =
        "V.24-Belegung/Terminal folgt als eigener Sicherheitsblock; Pakete v0.8.170-Zweistationsnachweis, v0.8.60-MVP-Tx/Sendefreigabe, v0.8.170-Prüfung, Dauerversuch und Aussagefähigkeitssperre bleiben gesperrt; Messwerkzeugblöcke bleiben auswertbar.";

    [ObservableProperty]
    private string einfachFb2RcZweiStationenStatus =
        "Noch nicht belegt: echter Zweistationsnachweis ist erst nach FT-991a-, TNC-, CAT- und MVP-Trockenlauf blockweise vorgesehen.";

    /// <summary>
    /// Like the other uninitialized string properties that follow, these RC and mesh texts are null
    /// until first assigned.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2RcZweiStationenDetail;

    [ObservableProperty]
    private string einfachFb2RcMeshStatus;

    [ObservableProperty]
    private string einfachFb2RcMeshDetail;

    [ObservableProperty]
    private string einfachFb2RcFb2lStatus =
        "Pseudo-QTH als Mesh-Einzelknoten/Fb2Schmalbandlink-Einzelknoten; echte Koordinaten nur über lokale Meldung-/Importmaske nach v0.8.60-MVP-Test/Sendefreigabe.";

    [ObservableProperty]
    private string einfachFb2RcFb2lDetail =
        "Notiz erfassen ist keine fremde Mesh-Notiz-Karte; nächster Schritt v0.8.170-Meldungsdaten als kleine Station übernehmen oder bereinigen; Karten-Pin als Mesh-Einzelknoten/Fb2Schmalbandlink-Einzelknoten erst nach gewähltem Paketpfad.";

    [ObservableProperty]
    private string einfachFb2RcPaketartenStatus;

    [ObservableProperty]
    private string einfachFb2RcPaketartenDetail;

    [ObservableProperty]
    private string einfachFb2RcModusStatus =
        "Aktueller Zweistationsnachweis-F11-Profiltest/Diag-Bootstrap/Tail-Profil ist noch nicht als Zusammenhang bestätigt.";

    [ObservableProperty]
    private string einfachFb2RcModusDetail;

    [ObservableProperty]
    private string einfachFb2RcGesamtMeshStatus =
        "Nur mit den vor-TX-Messwerten lesen: Funktionsprüfung, Zweistationsnachweis, Handlabor-Betriebsfreigabe, aktuelle Entscheidung F11, lokale bestätigte RX ohne echte Empfangsantwort sind noch ausstehende Antworten/RX.";

    [ObservableProperty]
    private string einfachFb2RcGesamtMeshDetail;

    [ObservableProperty]
    private string einfachFb2RcGesamtMeshKette;

    [ObservableProperty]
    private string einfachFb2PraxisKurzstatus;

    [ObservableProperty]
    private string einfachFb2PraxisKurzdetail;

    /// <summary>
    /// Mesh mode decision text. Its detail counterpart below has no initializer and starts as null.
    /// </summary>
    [ObservableProperty]
    private string fb2MeshModusentscheidungStatus =
          "Aktiv ist kurze Bake am Anfang/Ende, Publisher-Heartbeat, Kartenroute, getrennte Routen je Manifestmodus. Automatische Modusumschaltung ist nicht v0.8.60-MVP: kein Testmodusvorschlag für KM21, keine Autoumschaltung ab Empfangsqualität, kein Timeout-Fallback, keine Vorschlagsumschaltung, keine Adresssuche, keine Manifest-Mitlieferung, keine Fremdmesh.";

    [ObservableProperty]
    private string fb2MeshModusentscheidungDetail;

    [ObservableProperty]
    private string fb2NachbarModusAushandlungStatus =
        "FB1-Handshake, Diag-Repeat und Adaptive-Modus bleiben außerhalb der Mesh-Funklast.";

    [ObservableProperty]
    private string fb2NachbarModusAushandlungDetail =
        "DE-Dialog bleibt unverändert.";

    /// <summary>
    /// Neighbour-mode storage status and link-beacon load text. The first starts as null; the
    /// second has a short default.
    /// </summary>
    [ObservableProperty]
    private string fb2NachbarModusSpeicherStatus;

    [ObservableProperty]
    private string fb2LinkBakeFunklastStatus =
        "Kein Funkbudgetbericht.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisStatus =
        "Keine aktuelle Abnahmematrix; Bedienstandards/Feldtest-Betrieb zuerst prüfen, Breitband-Gesamtfreigabe.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisDetail =
        "Erzeugt nur eine Laborarbeitsfassung, keinen Abnahmebericht.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisNaechsteAktion =
        "AutoRig-Prüfung prüfen, @protokoll.md ablegen.";

    [ObservableProperty]
    private string einfachFb2FeldnachweisDatei =
        "Feldnachweis-Prüfung: Letzte exportiert: Feldnachweis-Prüfung: Noch keine Datei erzeugt";

    /// <summary>
    /// QSO path status, detail and next action all start as null.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2QsoPfadStatus;

    [ObservableProperty]
    private string einfachFb2QsoPfadDetail;

    [ObservableProperty]
    private string einfachFb2QsoPfadNaechsteAktion;

    /// <summary>
    /// Starting text for the web map status, describing which data kinds go to the map.
    /// </summary>
    [ObservableProperty]
    private string fb2lWebStatus =
        "Öffentliche Stations-/Link-/Manifestkarte sendet verarbeitete Meshdaten bewusst optional, Kartensichtbarkeitsschalter, Privatkartenserver-Schalter (nicht-öffentlich) und Stationsdetailstufen. Rohpakete, Nutzdaten, Diagnoseausgaben werden nicht gesendet.";

    [ObservableProperty]
    private string einfachFeldtestChecklisteStatus =
        "Auswertung offen oder im Meshbericht.";

    [ObservableProperty]
    private string einfachFeldtestChecklisteDetail;

    [ObservableProperty]
    private string einfachFeldtestChecklisteNaechsteAktion;

    [ObservableProperty]
    private string einfachModusPlanStatus;

    [ObservableProperty]
    private string einfachModusPlanDetail;

    [ObservableProperty]
    private string einfachModusPlanNaechsteAktion;

    [ObservableProperty]
    private string einfachVorTxPruefungStatus;

    [ObservableProperty]
    private string einfachVorTxPruefungDetail;

    [ObservableProperty]
    private string einfachHauptflussStatus;

    [ObservableProperty]
    private string einfachHauptflussDetail;

    [ObservableProperty]
    private string sendeplanStatus;

    [ObservableProperty]
    private string sendeTrockenlaufStatus;

    /// <summary>
    /// With sendemotorSchaltflaechenText set to "START", this describes a stopped send engine. The
    /// private _sendemotorLaeuftIntern flag is a separate value.
    /// </summary>
    [ObservableProperty]
    private bool sendemotorLaeuft;

    [ObservableProperty]
    private string sendemotorSchaltflaechenText = "START";

    /// <summary>
    /// Real PTT release starts false, consistent with pttFreigabeStatus saying that only simulation
    /// runs.
    /// </summary>
    [ObservableProperty]
    private bool sendemotorEchtePttFreigegeben;

    [ObservableProperty]
    private string pttFreigabeStatus = "Echte PTT ist nicht freigegeben; nur Simulationslauf.";

    [ObservableProperty]
    private string demodulatorStatus = "Noch kein 1200-Baud-FFSK-Demodulator implementiert.";

    /// <summary>
    /// Last demodulated text and signal quality start at "--" and 0.
    /// </summary>
    [ObservableProperty]
    private string letzterDemodulierterText = "--";

    [ObservableProperty]
    private int letzteSignalQualitaetProzent;

    [ObservableProperty]
    private bool liveZweiFskRxAktiv;

    /// <summary>
    /// Live receive buffer length defaults to 12 s.
    /// </summary>
    [ObservableProperty]
    private int liveRxPufferSekunden = 12;

    /// <summary>
    /// Modem defaults: 1200 baud, mark 1200 Hz and space 2200 Hz, a shift of 2200 − 1200 = 1000 Hz.
    /// </summary>
    [ObservableProperty]
    private int modemBaudrate = 1200;

    [ObservableProperty]
    private double markFrequenzHz = 1200;

    [ObservableProperty]
    private double spaceFrequenzHz = 2200;

    /// <summary>
    /// Receive frequency search: a 450 Hz range in 12.5 Hz steps gives 450 / 12.5 = 36 steps. 12.5
    /// is exactly representable as a double, so repeated steps add up without rounding drift.
    /// </summary>
    [ObservableProperty]
    private double rxFrequenzSuchbereichHz = 450;

    [ObservableProperty]
    private double rxFrequenzSuchschrittHz = 12.5;

    /// <summary>
    /// Audio input starts off, and its button text shows the action for viewing the input.
    /// </summary>
    [ObservableProperty]
    private bool audioEingangAktiv;

    [ObservableProperty]
    private string audioEingangSchaltflaechenText = "Audioeingang ansehen";

    /// <summary>
    /// Chosen input and output devices; both are null until a device is selected.
    /// </summary>
    [ObservableProperty]
    private AudioGeraet? ausgewaehlterAudioEingang;

    [ObservableProperty]
    private AudioGeraet? ausgewaehlterAudioAusgang;

    /// <summary>
    /// Starts as an empty strip of the 128 spectrum bins the audio service delivers, so the
    /// waterfall has data to draw before the first spectrum arrives.
    /// </summary>
    [ObservableProperty]
    private double[] wasserfallSpektrum = new double[128];

    /// <summary>
    /// Waterfall bin indexes for the mark and space tones. Both start at 0, the first bin, until
    /// set.
    /// </summary>
    [ObservableProperty]
    private int wasserfallMarkBin;

    [ObservableProperty]
    private int wasserfallSpaceBin;

    /// <summary>
    /// Input gain factor of 4.0, separate from the 1.35 display gain of the waterfall. AGC is on by
    /// default.
    /// </summary>
    [ObservableProperty]
    private double audioGain = 4.0;

    [ObservableProperty]
    private double wasserfallAnzeigeGain = 1.35;

    [ObservableProperty]
    private bool audioAgcAktiv = true;

    [ObservableProperty]
    private string betriebsartStatus =
        "Immer eines von zwei: FB1 als Schwachrahmenfunk oder FB2 echtes Schmalband; benötigte Daten werden je nach Betriebsart schrittweise ausgewertet. Empfang: aktuell noch nicht belegt - benötigte Daten werden schrittweise ausgewertet. Sonstiges: Diagnosehilfsmittel, Felddoku und Gesamtwegpfade bleiben nachgeordnet.";

    /// <summary>
    /// The packet status text starts by saying that nothing has been sent yet.
    /// </summary>
    [ObservableProperty]
    private string paketStatus = "Noch kein v0.8.60-MVP-Paket gesendet.";

    /// <summary>
    /// Protocol and multi-station field-test texts without an initializer start as null.
    /// </summary>
    [ObservableProperty]
    private string protokollArbeitsfassungStatus;

    [ObservableProperty]
    private string protokollArbeitsfassungNaechsteAktion;

    [ObservableProperty]
    private string protokollKompatibilitaetsStatus;

    [ObservableProperty]
    private string protokollFeldtestSpezifikationStatus;

    [ObservableProperty]
    private string protokollEinfrierStatus;

    [ObservableProperty]
    private string protokollEinfrierEntscheidungStatus;

    [ObservableProperty]
    private string protokollFeldtestoffenVorpruefungStatus;

    [ObservableProperty]
    private string feldtestMehrstationsStatus;

    [ObservableProperty]
    private string feldtestMehrstationsSpeicherStatus;

    /// <summary>
    /// Selected multi-station case; null while nothing is chosen.
    /// </summary>
    [ObservableProperty]
    private FeldtestMehrstationsFallZeile? ausgewaehlterFeldtestMehrstationsFall;

    [ObservableProperty]
    private string feldtestMehrstationsErfassungsStatus;

    [ObservableProperty]
    private string feldtestMehrstationsPflichtfelder;

    [ObservableProperty]
    private string feldtestMehrstationsPflichtfeldPruefungStatus;

    [ObservableProperty]
    private string feldtestMehrstationsPlatzhalterStatus;

    [ObservableProperty]
    private string feldtestMehrstationsBeobachtungHinweis;

    [ObservableProperty]
    private string feldtestMehrstationsNachweisHinweis;

    [ObservableProperty]
    private string feldtestMehrstationsAbweichungHinweis;

    [ObservableProperty]
    private string feldtestMehrstationsBeispiel;

    [ObservableProperty]
    private string feldtestMehrstationsBeobachtung;

    [ObservableProperty]
    private string feldtestMehrstationsNachweis;

    [ObservableProperty]
    private string feldtestMehrstationsAbweichung;

    /// <summary>
    /// Success confirmation for the multi-station case starts false.
    /// </summary>
    [ObservableProperty]
    private bool feldtestMehrstationsErfolgBestaetigt;

    [ObservableProperty]
    private string letzterPaketRahmen = "--";

    /// <summary>
    /// The received-frame entry starts empty, not null.
    /// </summary>
    [ObservableProperty]
    private string empfangsRahmenEingabe = string.Empty;

    [ObservableProperty]
    private string empfangsStatus = "Noch kein v0.8.60-MVP-Rahmen empfangen.";

    [ObservableProperty]
    private string letztesAckRahmen = "--";

    /// <summary>
    /// Automatic ACK reply is off by default.
    /// </summary>
    [ObservableProperty]
    private bool automatischeAckAntwort;

    [ObservableProperty]
    private string arqStatus = "Noch keine v0.8.60-MVP-Antwort abgeglichen.";

    /// <summary>
    /// ARQ defaults: a 25 s timeout and 3 repeats. If every attempt waited the full timeout, the
    /// first send plus 3 repeats would take 4 × 25 = 100 s. The automatic ARQ switch starts off.
    /// </summary>
    [ObservableProperty]
    private int arqTimeoutSekunden = 25;

    [ObservableProperty]
    private int arqMaximaleWiederholungen = 3;

    [ObservableProperty]
    private bool arqAutomatischAktiv;

    [ObservableProperty]
    private string hardwareTestStatus = "Noch kein geführter Hardwaretest gestartet.";

    [ObservableProperty]
    private string hardwareTestNaechsteAktion =
        "Sicherheitsprüfung starten und Sendeleistung niedrig halten.";

    [ObservableProperty]
    private string hardwareTestFokusStatus =
        "Prüfung ergibt: kein Hardware-Fokus aktiv.";

    /// <summary>
    /// Hardware test detail, rule and protocol texts start as null.
    /// </summary>
    [ObservableProperty]
    private string hardwareTestFokusDetail;

    [ObservableProperty]
    private string hardwareTestSicherheitsregel;

    [ObservableProperty]
    private string hardwareTestProtokollStatus;

    [ObservableProperty]
    private string hardwareTestProtokollHistorieStatus;

    [ObservableProperty]
    private string hardwareTestProtokollVorschau;

    /// <summary>
    /// Audio output for the hardware test starts not released.
    /// </summary>
    [ObservableProperty]
    private bool hardwareTestAudioAusgabeFreigegeben;

    [ObservableProperty]
    private string betriebsProbelaufStatus;

    [ObservableProperty]
    private string betriebsStartMeldung =
        "Startstatus noch nicht geprüft. Der Betriebsstart prüft zuerst Rollen-, Kanaldraht-, Graukasten- und Mesh-Bezug.";

    [ObservableProperty]
    private string betriebsStartNaechsteAktion =
        "Auto-Start jetzt prüfen klicken; danach Abwarten-Bericht und Prüfung prüfen.";

    [ObservableProperty]
    private string betriebsStartProbelaufFreigabe =
        "Sendung und Betriebsfreigabe sind gesperrt, solange Start oder Prüfung offen sind.";

    [ObservableProperty]
    private string rigPruefungMeldung;

    [ObservableProperty]
    private string rigPruefungNaechsteAktion;

    [ObservableProperty]
    private string audioKalibrierungMeldung;

    [ObservableProperty]
    private string audioKalibrierungNaechsteAktion;

    /// <summary>
    /// The dry-run flag starts false with the button text for starting. The private
    /// _betriebsProbelaufLaeuftIntern is a separate value.
    /// </summary>
    [ObservableProperty]
    private bool betriebsProbelaufLaeuft;

    [ObservableProperty]
    private string betriebsProbelaufSchaltflaechenText = "Probelauf starten";

    [ObservableProperty]
    private string stationsAbnahmeMeldung =
        "Echte Stationsabnahme erst nach passender v0.8.60-MVP-Kettenfreigabe.";

    [ObservableProperty]
    private string letztesAbnahmeProtokoll = "--";

    /// <summary>
    /// The archive search text starts empty, not null.
    /// </summary>
    [ObservableProperty]
    private string archivSuchtext = string.Empty;

    [ObservableProperty]
    private string meldungsarchivStatus = "Noch kein Meldungsarchiv gelesen.";

    [ObservableProperty]
    private string letzterArchivExport = "--";

    [ObservableProperty]
    private string feldtestExportStatus = "Noch kein Feldtestexport erzeugt.";

    [ObservableProperty]
    private string letzterFeldtestExport = "--";

    /// <summary>
    /// Most feldtestBeta status texts from here have no initializer and start as null.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaStatus;

    [ObservableProperty]
    private string feldtestBetaFunkdatenStatus;

    [ObservableProperty]
    private string feldtestBetaFunkspurNacharbeitStatus;

    [ObservableProperty]
    private string meshNeustartStatus =
        "Prüfung ergibt: Mesh-Neustart ist ohne vorbereitete Neustartdaten kontextgeprüft.";

    [ObservableProperty]
    private string feldtestSimulationStatus;

    [ObservableProperty]
    private string feldtestBetaKurzstartStatus;

    [ObservableProperty]
    private string feldtestBetaNachweisPaketStatus;

    [ObservableProperty]
    private string feldtestBetaStartcheckStatus;

    [ObservableProperty]
    private string feldtestBetaTechnischeStartfreigabeStatus;

    /// <summary>
    /// One of the few feldtestBeta texts with a starting value.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaTechnischeStartfreigabeLetzteSperre =
        "Keine echte technische Hardwaresperre bekannt, aber noch nicht als Feldtestbereit freigegeben.";

    [ObservableProperty]
    private string feldtestBetaTechnikVorstartProbelaufStatus;

    [ObservableProperty]
    private string feldtestBetaWiederaufnahmeStatus;

    [ObservableProperty]
    private string feldtestBetaStartpaketStatus;

    [ObservableProperty]
    private string feldtestBetaFeldteamStatus;

    [ObservableProperty]
    private string feldtestBetaReleasecheckStatus;

    [ObservableProperty]
    private string feldtestBetaSperrenAufloesungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchDurchlaufStatus;

    [ObservableProperty]
    private string feldtestBetaV090OrganisationscheckStatus;

    [ObservableProperty]
    private string feldtestBetaStartmappeStatus;

    [ObservableProperty]
    private string letzterFeldtestStartmappeExport;

    [ObservableProperty]
    private string feldtestBetaStartmappenGegenpruefungStatus;

    [ObservableProperty]
    private string feldtestBetaStartentscheidungStatus;

    [ObservableProperty]
    private string feldtestBetaFreigabeKetteStatus;

    [ObservableProperty]
    private string feldtestBetaFreigabeKetteNaechsterHandgriff;

    [ObservableProperty]
    private string feldtestBetaFreigabeKetteBenoetigterNachweis;

    [ObservableProperty]
    private string feldtestBetaEchterMehrstationsversuchStatus;

    [ObservableProperty]
    private string feldtestBetaStartprotokollStatus;

    [ObservableProperty]
    private string feldtestBetaStartprotokollZeile;

    /// <summary>
    /// Start-protocol confirmation flag. It starts false and is independent of the nullable
    /// _feldtestBetaStartprotokollBestaetigtAm time.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaStartprotokollBestaetigt;

    [ObservableProperty]
    private string feldtestBetaFeldversuchsStartfreigabeStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchsStartzeit;

    [ObservableProperty]
    private string feldtestBetaFeldversuchsAblaufStatus;

    [ObservableProperty]
    private string feldtestBetaV090StartkandidatStatus;

    [ObservableProperty]
    private string feldtestBetaV090StartkandidatEntscheidung;

    [ObservableProperty]
    private string feldtestBetaPraxisstartStatus;

    [ObservableProperty]
    private string feldtestBetaPraxisstartEntscheidung;

    [ObservableProperty]
    private string feldtestBetaPraxisstartProtokollStatus;

    [ObservableProperty]
    private string feldtestBetaPraxisstartProtokollZeile;

    [ObservableProperty]
    private string feldtestBetaEchterVersuchStatus;

    [ObservableProperty]
    private string feldtestBetaEchterVersuchAnweisung;

    [ObservableProperty]
    private string feldtestBetaEchterVersuchVorTxRegel;

    [ObservableProperty]
    private string feldtestBetaEchterVersuchNachversuchSicherung;

    [ObservableProperty]
    private string feldtestBetaNachversuchStatus;

    [ObservableProperty]
    private string feldtestBetaNachversuchErgebnis;

    [ObservableProperty]
    private string feldtestBetaNachversuchBerichtzeile;

    [ObservableProperty]
    private string feldtestBetaVersuchslaufkarteStatus;

    [ObservableProperty]
    private string feldtestBetaVersuchslaufkarteKopfzeile;

    [ObservableProperty]
    private string feldtestBetaVersuchslaufkarteFolgebelegeStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegStartreihenfolgeStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegDurchfuehrungsplanStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufBegleitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufErfassungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachversuchStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegNachversuchRuecklaufStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MessvorbereitungStatus;

    /// <summary>
    /// Given a starting text, unlike most neighbouring follow-up texts, which start as null.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MessruecklaufStatus =
        "Messrücklauf noch nicht ausgewertet.";

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2LaborampelStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2FeldlaufStartpruefungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2StartprotokollKopplungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2StartprotokollKopplungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpStartentscheidungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpStartentscheidungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioPttPruefungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioPttPruefungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioAusgabepfadStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioAusgabepfadZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestaudioVorbereitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestaudioVorbereitungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestlaufFuehrungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestlaufFuehrungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanZeile;

    /// <summary>
    /// The single-test release text has a starting value; the matching Zeile property below starts
    /// as null.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpEinzeltestFreigabeStatus =
        "Einzeltestfreigabe noch nicht ausgewertet.";

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpEinzeltestFreigabeZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLokaleAudioausgabeStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLokaleAudioausgabeZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpRxErkennungLoopbackStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpRxErkennungLoopbackZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestlaufDiagnoseStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestlaufDiagnoseZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioeingangErfassungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioeingangErfassungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureRxKopplungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureRxKopplungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLoopbackArtefaktStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLoopbackArtefaktZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGefuehrterTestlaufStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGefuehrterTestlaufZeile;

    /// <summary>
    /// The device-check text has a starting value; its Zeile counterpart starts as null.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungStatus =
        "Prüfung ergibt: Geräteprüfung/Feldversuch noch nicht ausgewertet.";

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureMesslaufStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureMesslaufZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFt991aGeraetecheckStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFt991aGeraetecheckZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungStatus;

    /// <summary>
    /// Unusually, the Zeile property has the starting text here while its Status counterpart starts
    /// as null.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungZeile =
        "Station A-Übergabe-Antwortentscheidung ist noch offen.";

    /// <summary>
    /// Capture operation and WAV management texts have starting values; the last WAV path starts as
    /// null.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpCaptureBedienungStatus =
        "WAV-Verwaltung und Auswertung sind noch nicht ausgelöst.";

    [ObservableProperty]
    private string fb2MvpCaptureBedienungZeile;

    [ObservableProperty]
    private string fb2MvpCaptureLetzterWavPfad;

    [ObservableProperty]
    private string fb2MvpCaptureWavVerwaltungStatus =
        "Speicherung, Liste, Ordner, Export, Import/v0.8.170-Prüfung und Auswertung sind für die Handlabormodus-Prüfung noch nicht ausgelöst.";

    [ObservableProperty]
    private string fb2MvpCaptureWavDiagnoseStatus;

    [ObservableProperty]
    private string fb2MvpFt991aTrockenlaufAssistentStatus;

    [ObservableProperty]
    private string fb2MvpGeraeteTrockenlaufProtokollStatus;

    [ObservableProperty]
    private string fb2MvpFunknaeheChecklisteStatus;

    [ObservableProperty]
    private string fb2MvpTrockenlaufProtokollHistorieStatus;

    [ObservableProperty]
    private string fb2MvpTrockenlaufProtokollVorschau;

    [ObservableProperty]
    private string fb2MvpLokalerAudiotestStatus;

    [ObservableProperty]
    private string fb2MvpAudioSollIstStatus;

    [ObservableProperty]
    private string fb2MvpFunknaeheVorpruefungStatus;

    [ObservableProperty]
    private string fb2MvpFunknaeheTrockenlaufStatus;

    [ObservableProperty]
    private string fb2MvpBeaufsichtigterFunknaeheTestStatus;

    [ObservableProperty]
    private string fb2MvpZweiStationenTestvorbereitungStatus;

    [ObservableProperty]
    private string fb2MvpZweiStationenTestvorbereitungZeile;

    [ObservableProperty]
    private string fb2MvpZweiStationenGegenstation;

    /// <summary>
    /// Three confirmations for the two-station test (counter-station, test lead, abort rule), all
    /// false at the start.
    /// </summary>
    [ObservableProperty]
    private bool fb2MvpZweiStationenGegenstationBestaetigt;

    [ObservableProperty]
    private bool fb2MvpZweiStationenTestleitungBestaetigt;

    [ObservableProperty]
    private bool fb2MvpZweiStationenAbbruchregelBestaetigt;

    [ObservableProperty]
    private string fb2MvpZweiStationenEinzelschrittTestauftragStatus;

    [ObservableProperty]
    private string fb2MvpZweiStationenEinzelschrittTestauftragZeile;

    /// <summary>
    /// The sequence number and observation window start at 0 until set. As an int, the sequence
    /// field can hold values outside the 0 to 65535 range of the ushort sequence fields.
    /// </summary>
    [ObservableProperty]
    private int fb2MvpZweiStationenEinzelschrittSequenznummer;

    [ObservableProperty]
    private int fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden;

    [ObservableProperty]
    private string fb2MvpZweiStationenEinzelschrittAbbruchregel;

    [ObservableProperty]
    private string fb2MvpZweiStationenHarteTestTxFreigabeStatus;

    [ObservableProperty]
    private string fb2MvpZweiStationenHarteTestTxFreigabeZeile;

    /// <summary>
    /// Start permissions for the hard test-TX release and the test-TX single shot; both start
    /// false.
    /// </summary>
    [ObservableProperty]
    private bool fb2MvpZweiStationenHarteTestTxFreigabeDarfStarten;

    [ObservableProperty]
    private bool fb2MvpTestTxEinzelschussDarfStarten;

    [ObservableProperty]
    private string fb2MvpZweiStationenPassiveTestTxBeobachtungStatus;

    [ObservableProperty]
    private string fb2MvpZweiStationenPassiveTestTxBeobachtungZeile;

    [ObservableProperty]
    private string fb2MvpZweiStationenAckNackAuftragsbindungStatus;

    [ObservableProperty]
    private string fb2MvpZweiStationenAckNackAuftragsbindungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioLoopbackStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioLoopbackZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpSamplepufferStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpSamplepufferZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpRxLaborereignisStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpRxLaborereignisZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktbelegZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktSpeicherStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktSpeicherZeile;

    [ObservableProperty]
    private string feldtestBetaFb2MvpArtefaktUebersichtStatus;

    [ObservableProperty]
    private string feldtestBetaFb2MvpArtefaktWiederanalyseStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbhakplanStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachweisVorbereitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachweisAbgleichStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufStartauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufStartauftragBefehl;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufHorchfensterbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufSendebelegStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachlaufbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbschlussentscheidungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbschlussNacharbeitStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbschlussprotokollStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufPraxisprotokollStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveBedienmaskeStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveErfassungsbogenStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveRueckfuehrungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus;

    /// <summary>
    /// Can-run flag for the live takeover. It starts false, as does the can-save flag below.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaFolgebelegFeldlaufLiveUebernahmeKannAusfuehren;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus;

    [ObservableProperty]
    private bool feldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungKannSpeichern;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveAbschlussabgleichStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveNachversuchauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufPaketStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufPaketAnsage;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufChecklisteStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufChecklisteLeittext;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufProtokollStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufProtokollZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufNachweisabgleichStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufNachweisabgleichHinweis;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufAbgabeauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufAbgabeauftragZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufRueckmeldeauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufRueckmeldeauftragZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufErfassungsbogenStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufErfassungsbogenZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufErfassungspruefungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufErfassungspruefungZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmehilfeStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmehilfeZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmepruefungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmepruefungZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmeauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmeauftragZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmerueckmeldungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufUebernahmerueckmeldungZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgefreigabeStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgefreigabeZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufStartauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufStartauftragZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendebelegStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendebelegZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitZeile;

    [ObservableProperty]
    private string feldtestBetaStartstatusKompakt;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktStatus;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktDetail;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktUebernahmeText;

    /// <summary>
    /// Can-take-over and can-open flags for the next work point; both start false.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaNaechsterFunkarbeitspunktKannUebernehmen;

    [ObservableProperty]
    private bool feldtestBetaNaechsterFunkarbeitspunktKannOeffnen;

    [ObservableProperty]
    private string feldtestBetaOffeneFeldtestdatenStatus;

    [ObservableProperty]
    private string feldtestBetaOffeneFeldtestdatenFokusStatus;

    [ObservableProperty]
    private string feldtestBetaOffeneFeldtestdatenFilterStatus;

    /// <summary>
    /// The filter for blocking entries only is off by default.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaOffeneFeldtestdatenNurBlockierende;

    [ObservableProperty]
    private string feldtestBetaExportpaketPruefungStatus;

    [ObservableProperty]
    private string feldtestBetaProbelaufStatus;

    [ObservableProperty]
    private string feldteamTeilnehmerBestaetigung;

    [ObservableProperty]
    private string feldteamStandort;

    [ObservableProperty]
    private string feldteamAntenne;

    [ObservableProperty]
    private string feldteamTestfreigabe;

    [ObservableProperty]
    private string feldtestMehrstationsTestmodusStatus;

    [ObservableProperty]
    private string feldtestBerichtStatus;

    [ObservableProperty]
    private string letzterFeldtestBericht;

    [ObservableProperty]
    private string feldtestBerichtEntwurfStatus;

    /// <summary>
    /// The unsaved-changes flag starts false, so a fresh view model reports no unsaved draft.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBerichtEntwurfHatUngespeicherteAenderungen;

    [ObservableProperty]
    private string feldtestBerichtEntwurfZeitachseStatus;

    [ObservableProperty]
    private string letzterFeldtestBerichtEntwurfZeitachsenExport;

    /// <summary>
    /// Selected timeline entry; null while nothing is selected.
    /// </summary>
    [ObservableProperty]
    private FeldtestBerichtEntwurfZeitachsenZeile? ausgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag;

    [ObservableProperty]
    private string feldtestArchivStatus;

    [ObservableProperty]
    private string letzterFeldtestArchivExport;

    [ObservableProperty]
    private string feldtestArchivFilter;

    [ObservableProperty]
    private string feldtestArchivSortierung;

    /// <summary>
    /// Selected archive entry; null while nothing is selected.
    /// </summary>
    [ObservableProperty]
    private FeldtestArchivZeile? ausgewaehlterFeldtestArchivEintrag;

    [ObservableProperty]
    private string feldtestBerichtBeobachtung;

    [ObservableProperty]
    private string feldtestBerichtUrsache;

    [ObservableProperty]
    private string feldtestBerichtMassnahme;

    [ObservableProperty]
    private string feldtestBerichtErgebnis;

    [ObservableProperty]
    private string feldtestBerichtBeteiligteStationen;

    /// <summary>
    /// Profile and station description fields start as null until a profile sets them.
    /// </summary>
    [ObservableProperty]
    private string profilName;

    [ObservableProperty]
    private string stationsRufzeichen;

    [ObservableProperty]
    private string operatorName;

    [ObservableProperty]
    private string stationsLocator;

    [ObservableProperty]
    private string stationsQth;

    [ObservableProperty]
    private string stationsTrxBeschreibung;

    [ObservableProperty]
    private string stationsAntenneBeschreibung;

    [ObservableProperty]
    private string stationsZusatzangaben;

    [ObservableProperty]
    private string stationsProfilStatus;

    [ObservableProperty]
    private string profilStatus;

    [ObservableProperty]
    private string profilDateiPfad;

    /// <summary>
    /// Selections for profile, macro and form; each is null until a row is picked.
    /// </summary>
    [ObservableProperty]
    private ProfilAuswahlZeile? ausgewaehltesProfil;

    [ObservableProperty]
    private MakroZeile? ausgewaehltesMakro;

    [ObservableProperty]
    private string makroName;

    [ObservableProperty]
    private string makroBeschreibung;

    [ObservableProperty]
    private string makroText;

    [ObservableProperty]
    private string makroStatus;

    [ObservableProperty]
    private FormularZeile? ausgewaehltesFormular;

    [ObservableProperty]
    private string formularName;

    [ObservableProperty]
    private string formularKategorie;

    [ObservableProperty]
    private string formularFelderText;

    [ObservableProperty]
    private string formularWerteText;

    [ObservableProperty]
    private string formularStatus;

    [ObservableProperty]
    private string dateiPfadEingabe;

    [ObservableProperty]
    private string dateiNameEingabe;

    [ObservableProperty]
    private string dateiTextEingabe;

    /// <summary>
    /// The chunk size starts at 0 until assigned, and a size of 0 cannot split data into chunks.
    /// </summary>
    [ObservableProperty]
    private int dateiChunkGroesse;

    [ObservableProperty]
    private string dateiTransferStatus;

    [ObservableProperty]
    private string dateiSendePufferStatus;

    [ObservableProperty]
    private string dateiSendePufferChunkAuswahl;

    /// <summary>
    /// Deleting the send buffer starts not released.
    /// </summary>
    [ObservableProperty]
    private bool dateiSendePufferLoeschenFreigegeben;

    [ObservableProperty]
    private DateiSendePufferZeile? ausgewaehlterDateiSendePuffer;

    [ObservableProperty]
    private string meshDateiArbeitsStatus;

    [ObservableProperty]
    private string meshDateiArbeitsFilter;

    [ObservableProperty]
    private MeshDateiArbeitsZeile? ausgewaehlteMeshDateiArbeitsZeile;

    [ObservableProperty]
    private string meshDateiDetailStatus;

    [ObservableProperty]
    private string meshDateiDiagnoseStatus;

    [ObservableProperty]
    private string meshDateiDiagnoseAktion;

    [ObservableProperty]
    private string meshDateiDiagnoseSimulation;

    [ObservableProperty]
    private string meshDateiVerbundStatus;

    [ObservableProperty]
    private string meshDateiWiederanlaufStatus;

    [ObservableProperty]
    private MeshDateiDetailZeile? ausgewaehlteMeshDateiDetailZeile;

    [ObservableProperty]
    private string letzteEmpfangeneDatei;

    [ObservableProperty]
    private string fehlendeDateiChunks;

    [ObservableProperty]
    private string meshZielRufzeichen;

    [ObservableProperty]
    private string meshStatus;

    [ObservableProperty]
    private string meshKartenStatus;

    [ObservableProperty]
    private string meshKartenDateiPfad;

    [ObservableProperty]
    private string meshMehrstationsDiagnoseStatus;

    [ObservableProperty]
    private string feldtestGrenzenStatus;

    [ObservableProperty]
    private string feldtestKurzstartStatus;

    [ObservableProperty]
    private string feldtestKurzstartSicherheitsregel;

    [ObservableProperty]
    private string feldtestDiagnoseStatus;

    [ObservableProperty]
    private string meshAktuelleRoute;

    [ObservableProperty]
    private string fb2PlanStatus;

    [ObservableProperty]
    private string fb2BetriebsprofilStatus;

    [ObservableProperty]
    private string fb2SchmalbandStatus;

    [ObservableProperty]
    private string fb2SchmalbandRahmenStatus;

    [ObservableProperty]
    private string fb2SchmalbandAirtimeStatus;

    [ObservableProperty]
    private string fb2SchmalbandBlockStatus;

    [ObservableProperty]
    private string fb2SchmalbandFecStatus;

    [ObservableProperty]
    private string fb2SchmalbandSymbolStatus;

    [ObservableProperty]
    private string fb2SchmalbandPhasenStatus;

    [ObservableProperty]
    private string fb2SchmalbandBasisbandStatus;

    [ObservableProperty]
    private string fb2SchmalbandSampleStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxVorstufeStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxSyncStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxTrainingStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxSymbolfensterStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxAbtastStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxDemapperStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxDatenStatus;

    [ObservableProperty]
    private string fb2SchmalbandAudioRxNutzdatenStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxQuelleStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxSchattenKetteStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxTestStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxSampleEntscheidungStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxSoftbitDiagnoseStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxDemapperDiagnoseStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxDatenRuecklaufDiagnoseStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxFecNutzdatenDiagnoseStatus;

    [ObservableProperty]
    private string fb2SchmalbandLoopbackStatus;

    [ObservableProperty]
    private string fb2SchmalbandLoopbackDatenStatus;

    [ObservableProperty]
    private string fb2SchmalbandNutzdatenStatus;

    [ObservableProperty]
    private string fb2SchmalbandRundlaufStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxPfadStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxUebergabeStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxKetteStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxLaborStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxSchattenStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxPipelineStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxMassnahmenStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxPruefberichtStatus;

    [ObservableProperty]
    private string fb2SchmalbandRxPruefberichtDetails;

    [ObservableProperty]
    private string fb2SchmalbandRxPruefberichtSpeicherStatus;

    [ObservableProperty]
    private string fb2RxFeldGegenstation;

    [ObservableProperty]
    private string fb2RxFeldTestort;

    [ObservableProperty]
    private string fb2RxFeldFrequenz;

    [ObservableProperty]
    private string fb2RxFeldBetriebsart;

    [ObservableProperty]
    private string fb2RxFeldserienKennung;

    [ObservableProperty]
    private string fb2RxPruefberichtListeStatus;

    [ObservableProperty]
    private string fb2RxWavWiederanalyseStatus;

    [ObservableProperty]
    private string fb2RxWavWiederanalyseBilanzStatus;

    [ObservableProperty]
    private string fb2RxWavWiederanalyseVergleichStatus;

    [ObservableProperty]
    private string fb2RxWavPruefberichtHistorieStatus;

    [ObservableProperty]
    private string fb2RxWavRxEntscheidungStatus;

    [ObservableProperty]
    private string fb2RxWavWiederanalyseVergleichAuswahlStatus;

    [ObservableProperty]
    private string fb2RxWavWiederanalyseVergleichFilter;

    [ObservableProperty]
    private string fb2RxWavRxFeldserienBilanzFilter;

    [ObservableProperty]
    private Fb2RxPruefberichtZeile? ausgewaehlterFb2RxPruefbericht;

    [ObservableProperty]
    private Fb2RxWavRxFeldserienBilanzZeile? ausgewaehlteFb2RxWavRxFeldserienBilanz;

    [ObservableProperty]
    private string fb2RxWavRxFeldserienSprungStatus;

    [ObservableProperty]
    private string fb2RxWavRxFeldserienUrsachenDetail;

    [ObservableProperty]
    private string fb2RxWavRxFeldserienUrsachenExportStatus;

    [ObservableProperty]
    private Fb2BetriebsprofilZeile? ausgewaehltesFb2Betriebsprofil;

    [ObservableProperty]
    private string fb2LinkBakeVorschau;

    [ObservableProperty]
    private string fb2LinkBakeMeshAnbindungStatus;

    [ObservableProperty]
    private string fb2PrimaerHopStatus;

    [ObservableProperty]
    private string fb2ErsatzHopStatus;

    [ObservableProperty]
    private string fb2AirtimeStatus;

    [ObservableProperty]
    private string fb2LaborStatus;

    [ObservableProperty]
    private string fb2LaborUebersichtStatus;

    [ObservableProperty]
    private string fb2LaborLetzterModus;

    [ObservableProperty]
    private string fb2LaborLetzteSequenz;

    [ObservableProperty]
    private string fb2LaborLetzteAktion;

    [ObservableProperty]
    private string fb2LaborLetzteQualitaet;

    [ObservableProperty]
    private string fb2LaborLetzteDauer;

    [ObservableProperty]
    private string fb2LaborNaechsteAktion;

    [ObservableProperty]
    private string fb2LaborErwarteterRxStatus;

    [ObservableProperty]
    private string fb2LaborErwarteterModus;

    [ObservableProperty]
    private string fb2LaborErwarteteSequenz;

    [ObservableProperty]
    private string fb2LaborErwarteteNutzdaten;

    [ObservableProperty]
    private string fb2LaborRxVergleichStatus;

    [ObservableProperty]
    private string fb2LaborEreignisFilter;

    [ObservableProperty]
    private string fb2LaborEreignisFilterStatus;

    [ObservableProperty]
    private string fb2LaborEreignisDetail;

    [ObservableProperty]
    private Fb2LaborEreignisZeile? ausgewaehltesFb2LaborEreignis;

    [ObservableProperty]
    private Fb2LaborModusZeile? ausgewaehlterFb2LaborModus;

    [ObservableProperty]
    private string fb2LaborModusStatus;

    [ObservableProperty]
    private bool fb2TestaudioFreigegeben;

    [ObservableProperty]
    private string fb2TestaudioStatus;

    [ObservableProperty]
    private string fb2AudioRxStatus;

    [ObservableProperty]
    private string fb2MvpBetriebsfreigabeStatus;

    [ObservableProperty]
    private string fb2MvpBetriebsfreigabeNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpBetriebsfreigabeBereit;

    [ObservableProperty]
    private string fb2MvpSendeauftragStatus;

    [ObservableProperty]
    private string fb2MvpSendeauftragDetails;

    [ObservableProperty]
    private string fb2MvpSendeauftragRahmen;

    [ObservableProperty]
    private string fb2MvpSendeauftragArtefaktStatus;

    [ObservableProperty]
    private string fb2MvpSendeauftragWavRxStatus;

    [ObservableProperty]
    private string fb2MvpSendeauftragAmpelStatus;

    [ObservableProperty]
    private string fb2MvpKettenstatus;

    [ObservableProperty]
    private string fb2MvpKettenNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpRxNachweisStatus;

    [ObservableProperty]
    private string fb2MvpRxNachweisBereit;

    [ObservableProperty]
    private string fb2MvpRxNachweisNaechsteAktion;

    [ObservableProperty]
    private bool fb2MvpTestTxFreigegeben;

    [ObservableProperty]
    private string fb2MvpTestTxStatus;

    [ObservableProperty]
    private string fb2MvpTestTxBereit;

    [ObservableProperty]
    private string fb2MvpTestTxNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpGegenstationsRxStatus;

    [ObservableProperty]
    private string fb2MvpGegenstationsRxBereit;

    [ObservableProperty]
    private string fb2MvpGegenstationsRxNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpRueckmeldungStatus;

    [ObservableProperty]
    private string fb2MvpRueckmeldungBereit;

    [ObservableProperty]
    private string fb2MvpRueckmeldungRahmen;

    [ObservableProperty]
    private string fb2MvpRueckmeldungNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpManuelleAntwortStatus;

    [ObservableProperty]
    private string fb2MvpManuelleAntwortBereit;

    [ObservableProperty]
    private string fb2MvpManuelleAntwortRahmen;

    [ObservableProperty]
    private string fb2MvpManuelleAntwortNaechsteAktion;

    [ObservableProperty]
    private bool fb2MvpManuellerAntwortSendeauftragFreigegeben;

    [ObservableProperty]
    private string fb2MvpManuellerAntwortSendeauftragStatus;

    [ObservableProperty]
    private string fb2MvpManuellerAntwortSendeauftragBereit;

    [ObservableProperty]
    private string fb2MvpManuellerAntwortSendeauftragRahmen;

    [ObservableProperty]
    private string fb2MvpManuellerAntwortSendeauftragNaechsteAktion;

    [ObservableProperty]
    private bool fb2MvpAntwortEinzelschussFreigegeben;

    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussStatus;

    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussBereit;

    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussRahmen;

    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpRundlaufAmpelStatus;

    [ObservableProperty]
    private string fb2MvpRundlaufNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpTimeoutStatus;

    [ObservableProperty]
    private string fb2MvpTimeoutNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpQsoAssistentStatus;

    [ObservableProperty]
    private string fb2MvpQsoAssistentAktuellerSchritt;

    [ObservableProperty]
    private string fb2MvpQsoAssistentFortschritt;

    [ObservableProperty]
    private string fb2MvpQsoAssistentNaechsterBedienbefehl;

    [ObservableProperty]
    private string fb2MvpQsoAssistentFuehrung;

    [ObservableProperty]
    private string fb2MvpQsoAssistentSchaltflaechenText;

    [ObservableProperty]
    private string fb2MvpFeldtestStartRollencheckStatus;

    [ObservableProperty]
    private string fb2MvpFeldtestStartRollencheckZeile;

    [ObservableProperty]
    private string fb2MvpFeldtestStartRollencheckNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpQsoProtokollStatus;

    [ObservableProperty]
    private string fb2MvpQsoProtokollVorschau;

    [ObservableProperty]
    private Fb2MvpQsoProtokollZeile? ausgewaehltesFb2MvpQsoProtokoll;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollStatus;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollVorschau;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollPruefung;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollPrueffaelle;

    [ObservableProperty]
    private Fb2MvpFeldtestAbnahmeProtokollZeile? ausgewaehltesFb2MvpFeldtestAbnahmeProtokoll;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeStatus;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeBereit;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeNaechsteAktion;

    [ObservableProperty]
    private string fb2MvpRueckmeldungRxStatus;

    [ObservableProperty]
    private string fb2MvpRueckmeldungRxBereit;

    [ObservableProperty]
    private string fb2MvpRueckmeldungRxNaechsteAktion;

    [ObservableProperty]
    private bool fb2DauerRxAktiv;

    [ObservableProperty]
    private string fb2DauerRxSchaltflaechenText;

    [ObservableProperty]
    private string fb2DauerRxStatus;

    [ObservableProperty]
    private string fb2DauerRxLetzterTreffer;

    [ObservableProperty]
    private string einfachFb2DauerRxStatus;

    [ObservableProperty]
    private string einfachFb2DauerRxDetail;

    [ObservableProperty]
    private string einfachFb2LiveRxStatus;

    [ObservableProperty]
    private string einfachFb2LiveRxDetail;

    [ObservableProperty]
    private string einfachFb2LiveRxNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2MeshAndockStatus;

    [ObservableProperty]
    private bool fb2MeshAutomatikFreigabeAktiv;

    [ObservableProperty]
    private string fb2MeshAutomatikStatus;

    [ObservableProperty]
    private string fb2MeshAutomatikDetail;

    [ObservableProperty]
    private string fb2MeshPraxisfreigabeStatus;

    [ObservableProperty]
    private string fb2MeshPraxisfreigabeDetail;

    [ObservableProperty]
    private string fb2MeshPraxisfreigabeNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2TestTxPraxisStatus;

    [ObservableProperty]
    private string einfachFb2TestTxPraxisDetail;

    [ObservableProperty]
    private bool meshAutomatikAktiv;

    [ObservableProperty]
    private string meshBakeStatus;

    [ObservableProperty]
    private string meshDuplikatStatus;

    [ObservableProperty]
    private string meshZustellStatus;

    [ObservableProperty]
    private string meshFehlerStatus;

    /// <summary>
    /// Mesh intervals, TTL, hop limit and outbox settings start at 0 until assigned; for example, 0
    /// maximum hops.
    /// </summary>
    [ObservableProperty]
    private int meshBakeIntervallMinuten;

    [ObservableProperty]
    private int meshTtlMinuten;

    [ObservableProperty]
    private int meshMaximaleHops;

    [ObservableProperty]
    private int meshDuplikatMerkerMinuten;

    [ObservableProperty]
    private int meshLinkAlterMinuten;

    [ObservableProperty]
    private int meshAusgangskorbWiederholMinuten;

    [ObservableProperty]
    private int meshAusgangskorbMaximaleSendeversuche;

    [ObservableProperty]
    private string meshParameterStatus;

    /// <summary>
    /// The channel-free check is off at the start.
    /// </summary>
    [ObservableProperty]
    private bool kanalFreiPruefungAktiv;

    [ObservableProperty]
    private string kanalFreiStatus;

    [ObservableProperty]
    private bool fb1HorchfensterAktiv;

    /// <summary>
    /// The listening window is 0 s until set.
    /// </summary>
    [ObservableProperty]
    private int fb1HorchfensterSekunden;

    [ObservableProperty]
    private string fb1HorchfensterStatus;

    [ObservableProperty]
    private string kanalwaechterStatus;

    [ObservableProperty]
    private string letzterFb1RahmenStatus;

    /// <summary>
    /// Channel-watch waiting and remaining seconds start at 0, and auto-continue is off.
    /// </summary>
    [ObservableProperty]
    private int kanalwaechterWartezeitSekunden;

    [ObservableProperty]
    private int kanalwaechterRestzeitSekunden;

    [ObservableProperty]
    private bool kanalwaechterAutoFortsetzen;

    [ObservableProperty]
    private string meshSpeicherStatus;

    [ObservableProperty]
    private string meshTabelleDateiPfad;

    [ObservableProperty]
    private string meshAusgangskorbStatus;

    [ObservableProperty]
    private string meshAusgangskorbDateiPfad;

    [ObservableProperty]
    private string fb2MeshLiveStatus;

    [ObservableProperty]
    private string fb2MeshLiveDetail;

    [ObservableProperty]
    private string fb2MeshPraxisStatus;

    [ObservableProperty]
    private string fb2MeshPraxisDetail;

    [ObservableProperty]
    private string fb2MeshPraxisberichtStatus;

    [ObservableProperty]
    private string fb2MeshPraxisberichtPfad;

    [ObservableProperty]
    private string fb2MeshLastStatus;

    [ObservableProperty]
    private string fb2MeshLastDetail;

    /// <summary>
    /// Station header text; null until set.
    /// </summary>
    [ObservableProperty]
    private string stationskopf;

    /// <summary>
    /// Tab indexes start at 0, the first tab.
    /// </summary>
    [ObservableProperty]
    private int hauptTabIndex;

    [ObservableProperty]
    private int seitenTabIndex;

    [ObservableProperty]
    private int einstellungenTabIndex;

    /// <summary>
    /// Settings and about dialogs start hidden.
    /// </summary>
    [ObservableProperty]
    private bool einstellungenDialogSichtbar;

    [ObservableProperty]
    private bool ueberDialogSichtbar;

    /// <summary>
    /// Selections for capture WAV recordings, dry-run protocols, artefacts, file transfers, mesh
    /// outbox and hardware test protocols. Each stays null until a row is picked, and the generated
    /// setter raises notification only when a different row object is set.
    /// </summary>
    [ObservableProperty]
    private Fb2MvpCaptureWavAufnahmeZeile? ausgewaehlteFb2MvpCaptureWavAufnahme;

    [ObservableProperty]
    private Fb2MvpTrockenlaufProtokollZeile? ausgewaehltesFb2MvpTrockenlaufProtokoll;

    [ObservableProperty]
    private FeldtestBetaFb2MvpArtefaktZeile? ausgewaehltesFeldtestBetaFb2MvpArtefakt;

    [ObservableProperty]
    private DateiTransferZeile? ausgewaehlterDateiTransfer;

    [ObservableProperty]
    private MeshAusgangskorbZeile? ausgewaehlterMeshAusgangskorb;

    [ObservableProperty]
    private HardwareTestProtokollZeile? ausgewaehltesHardwareTestProtokoll;
}
