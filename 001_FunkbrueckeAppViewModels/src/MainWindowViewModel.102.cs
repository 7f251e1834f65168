using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Assets;
using Funkbruecke.App.Validation;
using Funkbruecke.Core.CatControl;
using Funkbruecke.Core.Kern;
using Funkbruecke.Core.Win11;
using Funkbruecke.Core.Usb;
using Funkbruecke.Infrastructure.Rigs;
using Funkbruecke.Infrastructure.Usb;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _stationsZusatzangaben = string.Empty;

    partial void OnStationsZusatzangabenChanged(string value) => AktualisiereStationsprofilStatus();

    [ObservableProperty]
    private MakroZeile? _ausgewaehltesMakro;

    partial void OnAusgewaehltesMakroChanged(MakroZeile? value)
    {
        // A cleared selection leaves the editor fields as they were, so deselecting a row never
        // wipes text being edited.
        if (value is null)
        {
            return;
        }

        MakroName = value.Name;
        MakroBeschreibung = value.Beschreibung;
        MakroText = value.Text;
        MakroStatus = $"Makro „{value.Name}“ geladen.";
    }

    [ObservableProperty]
    private FormularZeile? _ausgewaehltesFormular;

    partial void OnAusgewaehltesFormularChanged(FormularZeile? value)
    {
        if (value is null)
        {
            return;
        }

        FormularName = value.Name;
        FormularKategorie = value.Kategorie;
        FormularFelderText = value.Felder;
        // Values are rebuilt empty from the template rather than copied from the row, so loading a
        // form always starts from blank values.
        FormularWerteText = ErzeugeLeereFormularWerte(value.Vorlage);
        FormularStatus = $"Formular „{value.Name}“ geladen.";
    }

    [ObservableProperty]
    private int _dateiChunkGroesse = 220;

    partial void OnDateiChunkGroesseChanged(int value)
    {
        // Writing the normalised value back runs this handler again with an accepted size; the
        // early return makes sure status and limits are updated only once, for the final value.
        var normalisiert = DateiTransferCodec.NormalisiereChunkGroesse(value);
        if (normalisiert != value)
        {
            DateiChunkGroesse = normalisiert;
            return;
        }

        // The maximum file size shown is the fixed 24576 bytes (24 KiB) and does not depend on the
        // chunk size.
        DateiTransferStatus = $"Dateiübertragung bereit: Chunkgröße {normalisiert} Byte, maximale Datei {DateiTransferCodec.FormatiereDateigroesse(24576L)}.";
        AktualisiereFeldtestGrenzen();
    }

    [ObservableProperty]
    private string _meshDateiArbeitsFilter = "Alle";

    partial void OnMeshDateiArbeitsFilterChanged(string value) => AktualisiereMeshDateiArbeitsliste();

    [ObservableProperty]
    private MeshDateiArbeitsZeile? _ausgewaehlteMeshDateiArbeitsZeile;

    [ObservableProperty]
    private MeshDateiDetailZeile? _ausgewaehlteMeshDateiDetailZeile;

    partial void OnAusgewaehlteMeshDateiArbeitsZeileChanged(MeshDateiArbeitsZeile? value)
    {
        AktualisiereMeshDateiDetails(value?.DateiId);
        AktualisiereMeshDateiVerbundstatus(value?.DateiId, true);
    }

    partial void OnAusgewaehlteMeshDateiDetailZeileChanged(MeshDateiDetailZeile? value)
    {
        MeshDateiDetailStatus = value is null
            ? "Keine Mesh-Datei-Detailzeile ausgewählt."
            : $"Detail ausgewählt: {value.Typ} {value.Chunk}, Aktion: {value.Aktion}.";
    }

    [ObservableProperty]
    private string _meshZielRufzeichen = BroadcastRufzeichen;

    partial void OnMeshZielRufzeichenChanged(string value)
    {
        AktualisiereZielRufzeichenAuswahl();
        // A route is only calculated for a real target; empty input and the broadcast call sign
        // skip routing, and the call-sign comparison ignores case.
        if (!string.IsNullOrWhiteSpace(value) &&
            !value.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            BerechneMeshRoute();
        }

        AktualisiereEinfachSendefreigabe();
        AktualisiereEinfachFb2QsoAblauf();
    }

    [ObservableProperty]
    private string _fb2RxWavWiederanalyseVergleichFilter = "Alle";

    partial void OnFb2RxWavWiederanalyseVergleichFilterChanged(string value) =>
        AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("Filter geändert");

    [ObservableProperty]
    private string _fb2RxWavRxFeldserienBilanzFilter = Fb2RxWavRxFeldserienBilanzFilterAlle;

    partial void OnFb2RxWavRxFeldserienBilanzFilterChanged(string value)
    {
        // Until a first RX decision exists there is nothing to filter, so a filter change has no
        // visible effect and is picked up by the next decision.
        if (_letzteFb2RxWavRxEntscheidung is not null)
        {
            AktualisiereFb2RxWavRxFeldserienBilanzen(_letzteFb2RxWavRxEntscheidung);
        }
    }

    [ObservableProperty]
    private Fb2RxPruefberichtZeile? _ausgewaehlterFb2RxPruefbericht;

    partial void OnAusgewaehlterFb2RxPruefberichtChanged(Fb2RxPruefberichtZeile? value)
    {
        // Clearing the selection also drops the marked protocol id, so the history no longer
        // highlights an old capture.
        if (value is null)
        {
            _fb2RxWavMarkierteProtokollId = string.Empty;
            AktualisiereFb2RxWavWiederanalyseAuswahlStatus(null);
            AktualisiereFb2RxWavPruefberichtHistorie();
            return;
        }

        _fb2RxWavMarkierteProtokollId = value.ProtokollId;
        AktualisiereFb2RxWavWiederanalyseAuswahlStatus(value);
        Fb2RxPruefberichtListeStatus = $"Ausgewählt: {value.Zeit}, {value.Status}, {value.Haupt}, Feldserie {value.Feldserie}, Audio {value.Audio}. {value.AudioPruefung} {Fb2RxWavWiederanalyseVergleichAuswahlStatus}";
        // Only the "Auswahl" filter depends on the selected row, so only then is the comparison
        // view rebuilt; any other filter just refreshes the history.
        if (Fb2RxWavWiederanalyseVergleichFilter.Equals("Auswahl", StringComparison.OrdinalIgnoreCase))
        {
            AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("Auswahl geändert");
        }
        else
        {
            AktualisiereFb2RxWavPruefberichtHistorie();
        }
    }

    [ObservableProperty]
    private Fb2RxWavRxFeldserienBilanzZeile? _ausgewaehlteFb2RxWavRxFeldserienBilanz;

    partial void OnAusgewaehlteFb2RxWavRxFeldserienBilanzChanged(Fb2RxWavRxFeldserienBilanzZeile? value) =>
        AktualisiereFb2RxWavRxFeldserienUrsachenDetail(value);

    [ObservableProperty]
    private Fb2BetriebsprofilZeile? _ausgewaehltesFb2Betriebsprofil;

    partial void OnAusgewaehltesFb2BetriebsprofilChanged(Fb2BetriebsprofilZeile? value)
    {
        if (value is null)
        {
            return;
        }

        // While loading after window start is still running, the FB2 planning data may be
        // incomplete, so only placeholder texts are set and the full refresh is left to the later
        // load.
        if (_startNachladungLaeuft)
        {
            Fb2LaborModusStatus = "FB2-Labormodus wird nach dem Fensterstart geladen.";
            Fb2AirtimeStatus = "FB2-Airtime wird nach dem Fensterstart geladen.";
            return;
        }

        AktualisiereFb2LaborModi();
        AktualisiereFb2Planung();
        AktualisiereEinfachFb2ModuswahlStatus(null);
        AktualisiereEinfachModusPlanVorschau();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    [ObservableProperty]
    private string _fb2LaborEreignisFilter = "Alle";

    partial void OnFb2LaborEreignisFilterChanged(string value) => AktualisiereFb2LaborEreignisFilter(null);

    [ObservableProperty]
    private Fb2LaborEreignisZeile? _ausgewaehltesFb2LaborEreignis;

    partial void OnAusgewaehltesFb2LaborEreignisChanged(Fb2LaborEreignisZeile? value) =>
        AktualisiereFb2LaborEreignisDetail(value);

    [ObservableProperty]
    private Fb2LaborModusZeile? _ausgewaehlterFb2LaborModus;

    partial void OnAusgewaehlterFb2LaborModusChanged(Fb2LaborModusZeile? value)
    {
        AktualisiereFb2LaborModusStatus();
        AktualisiereEinfachFb2ModuswahlStatus(null);
        AktualisiereEinfachModusPlanVorschau();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    [ObservableProperty]
    private bool _fb2TestaudioFreigegeben;

    partial void OnFb2TestaudioFreigegebenChanged(bool value) =>
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();

    [ObservableProperty]
    private bool _fb2MvpTestTxFreigegeben;

    partial void OnFb2MvpTestTxFreigegebenChanged(bool value) =>
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();

    [ObservableProperty]
    private Fb2MvpQsoProtokollZeile? _ausgewaehltesFb2MvpQsoProtokoll;

    partial void OnAusgewaehltesFb2MvpQsoProtokollChanged(Fb2MvpQsoProtokollZeile? value)
    {
        if (value is null)
        {
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        LadeFb2MvpQsoProtokollVorschau(value.JsonPfad);
    }

    [ObservableProperty]
    private Fb2MvpFeldtestAbnahmeProtokollZeile? _ausgewaehltesFb2MvpFeldtestAbnahmeProtokoll;

    partial void OnAusgewaehltesFb2MvpFeldtestAbnahmeProtokollChanged(Fb2MvpFeldtestAbnahmeProtokollZeile? value)
    {
        if (value is null)
        {
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollPruefung = "Abnahme-Protokoll-Prüfung: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle: keine Datei ausgewählt.";
            return;
        }

        LadeFb2MvpFeldtestAbnahmeProtokollVorschau(value.JsonPfad);
    }

    [ObservableProperty]
    private string _fb2RxWavWiederanalyseAuswahlStatus = "FB2-MVP-RX-WAV-Wiederanalyse-Auswahl: Kein Capture markiert.";

    [ObservableProperty]
    private bool _fb2MeshAutomatikFreigabeAktiv;

    partial void OnFb2MeshAutomatikFreigabeAktivChanged(bool value)
    {
        AktualisiereFb2MeshAutomatikFreigabeStatus();
        FuegeDiagnoseHinzu(
            "FB2-Mesh",
            value ? "Freigabe" : "Sperre",
            Fb2MeshAutomatikStatus);
    }

    [ObservableProperty]
    private int _meshBakeIntervallMinuten = 5;

    partial void OnMeshBakeIntervallMinutenChanged(int value)
    {
        // Same pattern for every clamped setting below: an out-of-range value is written back
        // clamped, the handler runs again, and only that second run acts. Example: 45 becomes 30,
        // so the next beacon is scheduled once, with 30 minutes.
        var normalisiert = Math.Clamp(value, 1, 30);
        if (normalisiert != value)
        {
            MeshBakeIntervallMinuten = normalisiert;
            return;
        }

        SetzeNaechsteMeshBake(DateTimeOffset.UtcNow);
    }

    [ObservableProperty]
    private int _meshTtlMinuten = 180;

    partial void OnMeshTtlMinutenChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 1, 1_440);
        if (normalisiert != value)
        {
            MeshTtlMinuten = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    [ObservableProperty]
    private int _meshMaximaleHops = 5;

    partial void OnMeshMaximaleHopsChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 1, 20);
        if (normalisiert != value)
        {
            MeshMaximaleHops = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    [ObservableProperty]
    private int _meshDuplikatMerkerMinuten = 60;

    partial void OnMeshDuplikatMerkerMinutenChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 5, 240);
        if (normalisiert != value)
        {
            MeshDuplikatMerkerMinuten = normalisiert;
            return;
        }

        // The duplicate memory is rebuilt rather than adjusted, so packets remembered under the
        // old window are forgotten. The second argument, 600, stays fixed whatever the window is.
        _meshPaketMerker = new MeshPaketMerker(TimeSpan.FromMinutes(normalisiert), 600);
        AktualisiereMeshParameterStatus();
    }

    [ObservableProperty]
    private int _meshLinkAlterMinuten = 60;

    partial void OnMeshLinkAlterMinutenChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 5, 240);
        if (normalisiert != value)
        {
            MeshLinkAlterMinuten = normalisiert;
            return;
        }

        // Old links are removed first so that the status and mesh view built after it never show
        // links older than the new limit.
        EntferneAlteMeshLinks(DateTimeOffset.UtcNow);
        AktualisiereMeshParameterStatus();
        AktualisiereMesh();
    }

    [ObservableProperty]
    private int _meshAusgangskorbWiederholMinuten = 2;

    partial void OnMeshAusgangskorbWiederholMinutenChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 1, 60);
        if (normalisiert != value)
        {
            MeshAusgangskorbWiederholMinuten = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    [ObservableProperty]
    private int _meshAusgangskorbMaximaleSendeversuche = 3;

    partial void OnMeshAusgangskorbMaximaleSendeversucheChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 1, 10);
        if (normalisiert != value)
        {
            MeshAusgangskorbMaximaleSendeversuche = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    [ObservableProperty]
    private bool _kanalFreiPruefungAktiv = true;

    partial void OnKanalFreiPruefungAktivChanged(bool value)
    {
        AktualisiereKanalFreiStatus();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    [ObservableProperty]
    private bool _fb1HorchfensterAktiv = true;

    partial void OnFb1HorchfensterAktivChanged(bool value)
    {
        AktualisiereKanalFreiStatus();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    [ObservableProperty]
    private int _fb1HorchfensterSekunden = 3;

    /// <summary>
    /// Unlike the enable switch above, a change of seconds does not try to update the hard test TX
    /// release.
    /// </summary>
    partial void OnFb1HorchfensterSekundenChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 1, 15);
        if (normalisiert != value)
        {
            Fb1HorchfensterSekunden = normalisiert;
            return;
        }

        AktualisiereKanalFreiStatus();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
    }

    [ObservableProperty]
    private int _kanalwaechterWartezeitSekunden = 20;

    partial void OnKanalwaechterWartezeitSekundenChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 5, 120);
        if (normalisiert != value)
        {
            KanalwaechterWartezeitSekunden = normalisiert;
            return;
        }

        PruefeKanalwaechterWiederaufnahme();
    }

    [ObservableProperty]
    private Fb2MvpCaptureWavAufnahmeZeile? _ausgewaehlteFb2MvpCaptureWavAufnahme;

    partial void OnAusgewaehlteFb2MvpCaptureWavAufnahmeChanged(Fb2MvpCaptureWavAufnahmeZeile? value)
    {
        if (value is null)
        {
            Fb2MvpCaptureWavVerwaltungStatus = "FB2-MVP-Capture-WAV-Verwaltung: keine Aufnahme ausgewählt.";
            return;
        }

        Fb2MvpCaptureWavVerwaltungStatus = $"FB2-MVP-Capture-WAV-Verwaltung: {value.Dateiname} ausgewählt; Analyse startet erst per Knopfdruck.";
    }

    [ObservableProperty]
    private Fb2MvpTrockenlaufProtokollZeile? _ausgewaehltesFb2MvpTrockenlaufProtokoll;

    partial void OnAusgewaehltesFb2MvpTrockenlaufProtokollChanged(Fb2MvpTrockenlaufProtokollZeile? value)
    {
        if (value is null)
        {
            Fb2MvpTrockenlaufProtokollHistorieStatus = "FB2-MVP-Trockenlauf-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        LadeFb2MvpTrockenlaufProtokollVorschau(value.Pfad);
    }

    [ObservableProperty]
    private HardwareTestProtokollZeile? _ausgewaehltesHardwareTestProtokoll;

    partial void OnAusgewaehltesHardwareTestProtokollChanged(HardwareTestProtokollZeile? value)
    {
        if (value is null)
        {
            HardwareTestProtokollHistorieStatus = "Praxistest-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        LadeHardwareTestProtokollVorschau(value.Pfad);
    }

    [RelayCommand]
    private void OeffneBereich(string bereichsname)
    {
        // Set before anything else so the refreshes and the later load below already see the new
        // area.
        AktuellerBereich = bereichsname;

        if (_startNachladungLaeuft)
        {
            // These areas show FB2 planning, so the plan is computed at once instead of waiting
            // for the background load.
            if (ZielbereichBrauchtFb2PlanungNachStart(bereichsname))
            {
                AktualisiereFb2LaborModi();
                AktualisiereFb2Planung();
                AktualisiereEinfachModuswahlStatus();
                AktualisiereEinfachModusPlanVorschau();
                AktualisiereFb2MvpBetriebsfreigabe();
            }

            // Starts the deferred load at most once, whichever area is opened first.
            NachladungEinmalAnstossen($"Bereichswechsel „{bereichsname}“");
        }
        else if (string.Equals(bereichsname, "FB2-MVP", StringComparison.OrdinalIgnoreCase) &&
                 Fb2LaborModusAuswahl.Count > 0)
        {
            AktualisiereFb2LaborModi();
            AktualisiereFb2Planung();
            AktualisiereEinfachModuswahlStatus();
            AktualisiereEinfachModusPlanVorschau();
            AktualisiereFb2MvpBetriebsfreigabe();
        }

        // Page flags are set by case-insensitive comparison; the switch further down matches names
        // exactly, so "station" sets the page here but skips the refreshes below.
        if (string.Equals(bereichsname, "Station", StringComparison.OrdinalIgnoreCase))
        {
            StationSeiteAnzeigen = true;
            MeshSeiteAnzeigen = false;
            StationmodusAnzeige = false;
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = false;
            MvpSeiteAnzeigen = false;
            EinstellungenSeiteAnzeigen = false;
        }
        else if (string.Equals(bereichsname, "Mesh", StringComparison.OrdinalIgnoreCase))
        {
            StationSeiteAnzeigen = false;
            MeshSeiteAnzeigen = true;
            StationmodusAnzeige = false;
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = false;
            MvpSeiteAnzeigen = false;
            EinstellungenSeiteAnzeigen = false;
        }
        else if (string.Equals(bereichsname, "Stationsmodus", StringComparison.OrdinalIgnoreCase))
        {
            StationSeiteAnzeigen = false;
            MeshSeiteAnzeigen = false;
            StationmodusAnzeige = true;
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = false;
            MvpSeiteAnzeigen = false;
            EinstellungenSeiteAnzeigen = false;
        }
        else if (string.Equals(bereichsname, "FB2-MVP", StringComparison.OrdinalIgnoreCase))
        {
            StationSeiteAnzeigen = false;
            MeshSeiteAnzeigen = false;
            StationmodusAnzeige = false;
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = false;
            MvpSeiteAnzeigen = true;
            EinstellungenSeiteAnzeigen = false;
        }
        else if (string.Equals(bereichsname, "Einstellungen", StringComparison.OrdinalIgnoreCase))
        {
            StationSeiteAnzeigen = false;
            MeshSeiteAnzeigen = false;
            StationmodusAnzeige = false;
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = false;
            MvpSeiteAnzeigen = false;
            EinstellungenSeiteAnzeigen = true;
        }
        else if (string.Equals(bereichsname, "Mehrstationenfester", StringComparison.OrdinalIgnoreCase))
        {
            StationSeiteAnzeigen = false;
            MeshSeiteAnzeigen = false;
            StationmodusAnzeige = false;
            MvpSeiteAnzeigen = false;
            EinstellungenSeiteAnzeigen = false;
            // Only this area leaves the multi-station free-audio window flag set; every other
            // branch clears it.
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = true;
            AktualisiereMehrstationenfesterMvpFreiaudiofensterStatistik();
        }
        else
        {
            StationSeiteAnzeigen = false;
            MeshSeiteAnzeigen = false;
            StationmodusAnzeige = false;
            _mehrstationenfesterMvpFreiaudiofensterGeoeffnet = false;
            MvpSeiteAnzeigen = false;
            EinstellungenSeiteAnzeigen = false;
        }

        AktualisiereSeitenwaelder();
        AktualisiereAnzeigemodus();

        // Form tools are not ready during the deferred load, so this area returns early, after
        // showing a note and starting the load, and none of the area refreshes below run.
        if (_startNachladungLaeuft && string.Equals(bereichsname, "Formular", StringComparison.OrdinalIgnoreCase))
        {
            FormularListeStatus = "Formularwerkzeuge werden nach dem Fensterstart geladen.";
            Diagnoselog.Info("Formular", "Zugriff vorgemerkt", FormularListeStatus);
            NachladungEinmalAnstossen("Bereich Formular");
            return;
        }

        switch (bereichsname)
        {
            case "Start":
                AktualisiereSchnellstatus();
                PruefeEinfachModusbuecherung();
                AktualisiereBereichsstatus("Startseite geöffnet.");
                break;
            case "Station":
                StationSeiteAnzeigen = true;
                MvpSeiteAnzeigen = false;
                EinstellungenSeiteAnzeigen = false;
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Stationsbereich angezeigt.");
                break;
            case "Mesh":
                StationSeiteAnzeigen = false;
                MeshSeiteAnzeigen = true;
                MvpSeiteAnzeigen = false;
                EinstellungenSeiteAnzeigen = false;
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Meshbereich als eigener Arbeitstab angezeigt.");
                break;
            case "Protokoll":
            {
                // The time-range result feeds both the run log and the report entry, and the
                // report result decides whether the run log is closed, so these four calls must
                // stay in this order.
                var fb2RxWavWiederanalyseZeitraumNeu = AktualisiereFb2RxWavWiederanalyseZeitraumQuittierungStatus();
                Fb2WettlaufTechnischOut = BaueFb2RxWavWiederanalyseLaufprotokoll(fb2RxWavWiederanalyseZeitraumNeu);
                var pruefberichtNeu = AktualisiereFb2RxWavPruefberichtEintrag(fb2RxWavWiederanalyseZeitraumNeu);
                PruefeFb2RxWavWiederanalyseLaufprotokollAbschluss(pruefberichtNeu);
                BaueAusgabebereichProtokoll();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Protokollbereich geöffnet.");
                break;
            }
            case "Abbruch":
                Sendedatei = string.Empty;
                Empfangsnutzlast = string.Empty;
                _letzterFunkrahmen = string.Empty;
                _letzteTestPacketEntscheidung = null;
                EingabeTestPacket = string.Empty;
                // Abort clears the inputs and the last decoded frame before the output areas are
                // rebuilt, so those areas show the empty state.
                _satzEingabe.Leere();
                KopiereZuwenigeDatenNachOut();
                SendeStatus = "Bereit";
                MempcheStatus = "Bereit";
                FunkFrameStatus = "Kein Funkrahmen erkannt.";
                AktualisiereSchnellstatus();
                BaueAusgabebereichMempche();
                BaueAusgabebereichLima();
                AktualisiereBereichsstatus("Eingaben und aktuelle Ausgabe gelöscht.");
                break;
            case "VFO A/B":
                AktualisiereRigServiceStatus();
                AktualisiereCatModusBeschreibung();
                AktualisiereCatBefehlsvorschau();
                AktualisiereCatRadiospiegelStatus();
                AktualisiereCatProfilStatus();
                AktualisiereRigStartRezeptStatus();
                AktualisiereCatPraxisstatus();
                AktualisiereCatPraxisLaufstatus();
                AktualisiereCatLaufQuittung();
                AktualisiereCatPraxisProtokollVorbereitung();
                HoleLetzteVfoProtokolle();
                BerechneAsistFallbackAbschluss();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("VFO-A/B-Bereich geöffnet.");
                break;
            case "Rig-Service":
                AktualisiereRigServiceStatus();
                AktualisiereCatModusBeschreibung();
                AktualisiereCatBefehlsvorschau();
                AktualisiereCatRadiospiegelStatus();
                AktualisiereCatProfilStatus();
                AktualisiereRigStartRezeptStatus();
                AktualisiereCatPraxisstatus();
                AktualisiereCatPraxisLaufstatus();
                AktualisiereCatLaufQuittung();
                AktualisiereCatPraxisProtokollVorbereitung();
                HoleLetzteVfoProtokolle();
                BerechneAsistFallbackAbschluss();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Rig-Service-Bereich geöffnet.");
                break;
            case "FB2-MVP":
                PruefeEinschwingPraxisprotokolldateien();
                HoleFb2RxWavVerwalteteAufnahmen();
                AktualisiereCatPraxisstatus();
                AktualisiereCatPraxisLaufstatus();
                AktualisiereCatLaufQuittung();
                AktualisiereCatPraxisProtokollVorbereitung();
                HoleLetzteVfoProtokolle();
                AktualisiereSkriptliteraturStatus();
                AktualisiereFb2LaborModi();
                AktualisiereFb2Planung();
                AktualisiereAirtimeHardwarestatus();
                AktualisiereFb2Airtime();
                KopiereAirtimeAnalyseInMvp();
                BerechneFb2RxErgebnisbewertung();
                BerechneFb2TestaudioFreigabe();
                BerechneFb2MvpAudiopaketvergleich();
                AktualisiereFb2Ptt();
                AktualisiereFb2LaborEreignisse();
                AktualisiereFb2RxAnalyseausblick();
                AktualisiereFb2RxAnalyseMvpWiedervorlage();
                AktualisiereFb2RxPrototyp();
                AktualisiereFb2RxWavAufnahmeerkennung();
                AktualisiereFb2RxAudiofluss();
                AktualisiereFb2RxWavGeraeteunabhaengigkeit();
                AktualisiereFb2RxWavGeraeteunabhaengigkeitVergleich();
                AktualisiereFb2RxWavGeraeteunabhaengigkeitProtokollEintrag();
                AktualisiereFb2RxWavGeraeteunabhaengigkeitHistorie();
                AktualisiereFb2RxWavGeraeteunabhaengigkeitVergleichProtokollEintrag(true);
                AktualisiereFb2RxWavGeraeteunabhaengigkeitVergleichHistorie();
                AktualisiereFb2RxWavDeviceMatrixProtokollEintrag();
                AktualisiereFb2RxWavDeviceMatrixHistorie();
                AktualisiereFb2RxWavWiederanalyse();
                AktualisiereFb2RxWavParameterscan();
                AktualisiereFb2MvpBetriebsfreigabe();
                HoleFb2MvpQsoProtokolle();
                HoleFb2MvpFeldtestAbnahmeProtokolle();
                HoleFb2MvpTrockenlaufProtokolle();
                AktualisiereSchnellstatus();
                // The scan log message is written every time this area opens, even when the scan
                // status has not changed.
                Diagnoselog.Info("FB2-RX", "WAV-Scanprotokoll gespeichert", Fb2RxWavParameterscanProtokollStatus);
                AktualisiereBereichsstatus("FB2-MVP-Bereich geöffnet.");
                break;
            case "Download":
                AktualisiereProjektquelleKopierstatus();
                PruefeExportstandLieferliste();
                PruefePraxisprotokollerinnerung();
                PruefeMvpTrockenlaufProtokollerinnerung();
                AktualisiereMvpTrockenlaufProtokollDateinamen();
                HoleLetzteMvpTrockenlaufProtokolle();
                PruefeCatPraxisProtokollerinnerung();
                AktualisiereCatPraxisProtokollDateinamen();
                HoleLetzteVfoProtokolle();
                BerechneDownloadWarnungen();
                BerechnePruefziele();
                AktualisiereHardwarepruefcheckliste();
                AktualisiereSkriptliteraturStatus();
                AktualisiereExportaktualitaet();
                AktualisiereGeteilteDateienStatus();
                PruefeGeteilteExportaktualitaet();
                AktualisiereFb2MvpBetriebsfreigabe();
                AktualisiereCatPraxisstatus();
                AktualisiereCatPraxisLaufstatus();
                AktualisiereCatLaufQuittung();
                AktualisiereCatPraxisProtokollVorbereitung();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Downloadbereich geöffnet.");
                break;
            case "Diagnose":
                PruefeExportstandLieferliste();
                AktualisiereMeldungsLesehilfe();
                BerechneDownloadWarnungen();
                BerechnePruefziele();
                AktualisiereHardwarepruefcheckliste();
                AktualisiereMvpTrockenlaufProtokollDateinamen();
                HoleLetzteMvpTrockenlaufProtokolle();
                AktualisiereCatPraxisProtokollDateinamen();
                HoleLetzteVfoProtokolle();
                AktualisiereSkriptliteraturStatus();
                AktualisiereGeteilteDateienStatus();
                PruefeGeteilteExportaktualitaet();
                KopiereProjektquelleInHardwarepruefung();
                KopiereProjektquelleInDownload();
                HoleFb2MvpQsoProtokolle();
                HoleFb2MvpFeldtestAbnahmeProtokolle();
                AktualisiereFb2MvpBetriebsfreigabe();
                AktualisiereCatPraxisstatus();
                AktualisiereCatPraxisLaufstatus();
                AktualisiereCatLaufQuittung();
                AktualisiereCatPraxisProtokollVorbereitung();
                PruefeEinschwingPraxisprotokolldateien();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Diagnosebereich geöffnet.");
                break;
            case "Stationsmodus":
                StationSeiteAnzeigen = false;
                MvpSeiteAnzeigen = false;
                EinstellungenSeiteAnzeigen = false;
                HoleLetzteMehrstationenfensterMvpProtokolle();
                AktualisiereStationsstatusFenster(StationsstatusAnzeigeStatus);
                AktualisiereStationsüberwachungsstatus();
                BaueStationsWettlaufmatrix();
                // Opening the station mode always turns the listening window back on, whatever was
                // set before.
                Fb1HorchfensterAktiv = true;
                AktualisiereKanalFreiStatus();
                AktualisiereEinfachFb2QsoAblauf();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("FB1-Stationsmodus-Fenster angezeigt.");
                break;
            case "Mehrstationenfester":
                StationSeiteAnzeigen = false;
                MeshSeiteAnzeigen = false;
                StationmodusAnzeige = false;
                MvpSeiteAnzeigen = false;
                EinstellungenSeiteAnzeigen = false;
                HoleLetzteMehrstationenfensterMvpProtokolle();
                PruefeMehrstationenfesterMvpKurzzeitstabilitaet();
                PruefeWindowsKlangkartenBestand();
                AktualisiereMehrstationenfesterMvpFreiaudiofensterStatistik();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("FB1-Mehrstationenfester-MVP-Fenster angezeigt.");
                break;
            case "Einstellungen":
                StationSeiteAnzeigen = false;
                MvpSeiteAnzeigen = false;
                EinstellungenSeiteAnzeigen = true;
                AktualisiereGeteilteDateienStatus();
                PruefeGeteilteExportaktualitaet();
                AktualisiereSchnellstatus();
                AktualisiereBereichsstatus("Einstellungsbereich geöffnet.");
                break;
            default:
                StationSeiteAnzeigen = false;
                MeshSeiteAnzeigen = false;
                StationmodusAnzeige = false;
                MvpSeiteAnzeigen = false;
                EinstellungenSeiteAnzeigen = false;
                AktualisiereBereichsstatus($"Bereich geöffnet: {bereichsname}");
                break;
        }
    }

    /// <summary>
    /// When the project status note is missing, a fallback text is built that names the export
    /// script so the user can create it; over-long script text is shortened and a warning is
    /// logged.
    /// </summary>
    private void PruefeExportstandLieferliste()
    {
        var diagnoseOrdnerGefunden = DiagnoseOrdnerLiegtVorhanden();
        var ordnername = DiagnoseantwortAnzeigeOrdnername();
        var standStatus = GetestetAnzeige.ProjektstandStatusHinweis;
        var empfohleneSkripte = string.Empty;

        if (string.IsNullOrWhiteSpace(standStatus))
        {
            var skript = ErmittleExportstandSkript(ordnername);
            var breite = PruefeTextbreite(skript, "Projektstand-Hinweis");
            if (breite.Kuerzen)
            {
                skript = breite.Text;
                FuegeDiagnoseHinzu("Projektstand-Hinweis", "Warnung", breite.Hinweis);
            }

            standStatus =
                "Projektstand-Hinweis fehlt im aktuellen Diagnoseordner und im Arbeitsfenster. " +
                $"Diagnoseordner gefunden: {(diagnoseOrdnerGefunden ? "ja" : "nein")}. " +
                $"Letzte Antwort: {Zeilenkuerzung.Kurz(ordnername, 96)}. " +
                $"Exportstand-Skript: {Zeilenkuerzung.Kurz(skript, 260)}";
            FuegeDiagnoseHinzu("Projektstand-Hinweis", "Warnung", standStatus);
        }

        // The script recommendations are only built when the export is out of date; otherwise an
        // empty string is passed to the acceptance check.
        var exportstandAktuell = EinstellungenWerte.ExportstandIstAktuell(GetestetAnzeige.ProjektstandSHA256);
        if (!exportstandAktuell)
        {
            var skript = ErmittleExportstandSkript(ordnername);
            empfohleneSkripte = $"{skript}\n{ErmittleLieferlisteSkript(skript)}";
            var empfehlungenHinweis = EinstellungenWerte.PruefeZielstummelgroesseHinweis(empfohleneSkripte);
            if (!string.IsNullOrWhiteSpace(empfehlungenHinweis))
            {
                Diagnoselog.Warnung("Lieferliste", "Empfehlungen abgeschnitten", empfehlungenHinweis);
                FuegeDiagnoseHinzu("Lieferliste", "Warnung", empfehlungenHinweis);
            }
        }

        DownloadProjektstandsabnahmeStatus = DownloadWarnungen.BerechneProjektstandsabnahme(
            standStatus,
            exportstandAktuell,
            empfohleneSkripte);
        FuegeDiagnoseHinzu(
            "Projektstandsabnahme",
            exportstandAktuell ? "Info" : "Warnung",
            DownloadProjektstandsabnahmeStatus);

        DownloadProjektstandsabnahmeKopierstatus =
            Zielliste.ProjektstandsabnahmeKopiertit(DownloadProjektstandsabnahmeStatus);
        DownloadExportstandSkriptStatus = Zielliste.ExportstandSkript(ordnername);
        DownloadLieferlisteSkriptStatus = Zielliste.LieferlisteSkript(ordnername);
        DownloadExportstandSkriptKopierstatus = Zielliste.ExportstandSkriptKopiertit(ordnername);
        DownloadLieferlisteSkriptKopierstatus = Zielliste.LieferlisteSkriptKopiertit(ordnername);
        DownloadExportstandZweischrittStatus = Zielliste.Exportstandsabnahme(ordnername);
        DownloadExportstandZweischrittKopierstatus = Zielliste.ExportstandsabnahmeKopiertit(ordnername);
        DownloadExportstandBefehlsfolgeStatus = Zielliste.ExportstandBefehlsfolge(ordnername);
        DownloadExportstandBefehlsfolgeKopierstatus = Zielliste.ExportstandBefehlsfolgeKopiertit(ordnername);
    }

    /// <summary>
    /// Same checks as the delivery list check above, but only the test plan status is set; none of
    /// the copy texts are updated.
    /// </summary>
    private void PruefePruefplanExportstand()
    {
        var ordnername = DiagnoseantwortAnzeigeOrdnername();
        var standStatus = GetestetAnzeige.ProjektstandStatusHinweis;

        if (string.IsNullOrWhiteSpace(standStatus))
        {
            var skript = ErmittleExportstandSkript(ordnername);
            var breite = PruefeTextbreite(skript, "Pruefplan-Projektstand-Hinweis");
            if (breite.Kuerzen)
            {
                skript = breite.Text;
                FuegeDiagnoseHinzu("Pruefplan-Projektstand-Hinweis", "Warnung", breite.Hinweis);
            }

            standStatus =
                "Projektstand-Hinweis fehlt im aktuellen Diagnoseordner und im Arbeitsfenster. " +
                $"Diagnoseordner gefunden: {(DiagnoseOrdnerLiegtVorhanden() ? "ja" : "nein")}. " +
                $"Letzte Antwort: {Zeilenkuerzung.Kurz(ordnername, 96)}. " +
                $"Exportstand-Skript: {Zeilenkuerzung.Kurz(skript, 260)}";
            FuegeDiagnoseHinzu("Pruefplan-Projektstand-Hinweis", "Warnung", standStatus);
        }

        var exportstandAktuell = EinstellungenWerte.ExportstandIstAktuell(GetestetAnzeige.ProjektstandSHA256);
        if (!exportstandAktuell)
        {
            var skript = ErmittleExportstandSkript(ordnername);
            var empfehlungen = $"{skript}\n{ErmittleLieferlisteSkript(skript)}";
            var empfehlungenHinweis = EinstellungenWerte.PruefeZielstummelgroesseHinweis(empfehlungen);
            if (!string.IsNullOrWhiteSpace(empfehlungenHinweis))
            {
                Diagnoselog.Warnung(
                    "Pruefplan-Projektstand-Hinweis",
                    "Empfehlungen abgeschnitten",
                    empfehlungenHinweis);
                FuegeDiagnoseHinzu("Pruefplan-Projektstand-Hinweis", "Warnung", empfehlungenHinweis);
            }
        }

        DownloadPruefplanProjektstandHinweisStatus = DownloadWarnungen.BerechnePruefplanExportstand(
            standStatus,
            exportstandAktuell);
        FuegeDiagnoseHinzu(
            "Pruefplan-Exportstand",
            exportstandAktuell ? "Info" : "Warnung",
            DownloadPruefplanProjektstandHinweisStatus);
    }

    /// <summary>
    /// Runs at most once per start: after the first trigger the flag blocks further calls, and
    /// outside the deferred load this does nothing.
    /// </summary>
    private void NachladungEinmalAnstossen(string ausloeser)
    {
        if (!_startNachladungLaeuft || _startNachladungGestartet)
        {
            return;
        }

        _startNachladungGestartet = true;
        NachladungEinmalAnstossenUmMitternacht(ausloeser);
    }

    /// <summary>
    /// These areas need the FB2 plan straight away during the deferred load; the others wait for
    /// it.
    /// </summary>
    private bool ZielbereichBrauchtFb2PlanungNachStart(string bereichsname)
    {
        return string.Equals(bereichsname, "Station", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(bereichsname, "Mesh", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(bereichsname, "FB2-MVP", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(bereichsname, "Stationsmodus", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(bereichsname, "Mehrstationenfester", StringComparison.OrdinalIgnoreCase);
    }

    [RelayCommand]
    private void ZeigeEinstellungenDialog(string bereichsname)
    {
        EinstellungenBereichsname = bereichsname;
        EinstellungenStatus = $"{bereichsname} angezeigt.";
        EinstellungenDialogAnzeigen = true;
    }

    [RelayCommand]
    private void SchliesseEinstellungenDialog()
    {
        EinstellungenDialogAnzeigen = false;
    }

    [RelayCommand]
    private void ZeigeUeberDialog()
    {
        UeberDialogAnzeigen = true;
    }

    [RelayCommand]
    private void SchliesseUeberDialog()
    {
        UeberDialogAnzeigen = false;
    }

    [RelayCommand]
    private void OeffneBedienungsanleitung()
    {
        var anleitungDatei = Path.Combine(
            AppContext.BaseDirectory,
            "Dokumentation",
            "Bedienungsanleitung.md");
        // Checked up front so a missing manual gives a clear status with the path searched, cut to
        // 220 characters, instead of a start error from the viewer.
        if (!File.Exists(anleitungDatei))
        {
            AssetGesamtstatus =
                "Bedienungsanleitung fehlt. Öffnen nicht möglich. Bitte Programm vollständig neu entpacken. " +
                $"Gesuchte Datei: {Zeilenkuerzung.Kurz(anleitungDatei, 220)}";
            Diagnoselog.Warnung("Bedienungsanleitung", "Datei fehlt", AssetGesamtstatus);
            return;
        }

        // Without a browser the Markdown file opens in notepad as plain text; the name is handed
        // to Process.Start and any start failure lands in the catch below.
        String programm = RigDiagnose.FindeAnwendung(["msedge", "chrome"]) ?? "notepad";
        Diagnoselog.Info("Bedienungsanleitung", "Öffnen angefordert", $"Programm: {programm}");
        try
        {
            // UseShellExecute is false, so the program name is resolved as an executable and the
            // file path goes in as one argument, spaces included, without quoting.
            var psi = new System.Diagnostics.ProcessStartInfo(programm)
            {
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(anleitungDatei);
            System.Diagnostics.Process.Start(psi);
            AssetGesamtstatus = $"Bedienungsanleitung geöffnet mit {DarstellungName.Anwendung(programm)}.";
            Diagnoselog.Info("Bedienungsanleitung", "Geöffnet", AssetGesamtstatus);
        }
        catch (Exception ex)
        {
            AssetGesamtstatus = $"Nicht geöffnet: {Zeilenkuerzung.Kurz(ex.Message, 180)}";
            Diagnoselog.Warnung("Bedienungsanleitung", "Öffnen abgelehnt", AssetGesamtstatus);
        }
    }

    [RelayCommand]
    private void OeffneDownloadseite()
    {
        // Passed as a single ArgumentList entry with shell execution off, so the address reaches
        // the browser unchanged and is never run through the shell.
        const String downloadadresse = "https://downloads.example/Funkbruecke";
        // When no browser is found, the address is handed to explorer.exe instead, which lets the
        // system pick the handler.
        String programm = RigDiagnose.FindeAnwendung(["msedge", "chrome"]) ?? "explorer.exe";
        Diagnoselog.Info("Downloadseite", "Öffnen angefordert", $"Programm: {programm}");
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo(programm)
            {
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(downloadadresse);
            System.Diagnostics.Process.Start(psi);
            AssetGesamtstatus = $"Downloadadresse geöffnet mit {DarstellungName.Anwendung(programm)}.";
            Diagnoselog.Info("Downloadseite", "Geöffnet", AssetGesamtstatus);
        }
        catch (Exception ex)
        {
            AssetGesamtstatus = $"Nicht geöffnet: {Zeilenkuerzung.Kurz(ex.Message, 180)}";
            Diagnoselog.Warnung("Downloadseite", "Öffnen abgelehnt", AssetGesamtstatus);
        }
    }

    [RelayCommand]
    private void OeffneStartprotokoll()
    {
        // The check comes before any program lookup, so a missing log file only sets a status and
        // starts no process.
        if (!File.Exists(Funkbruecke.App.Infrastructure.Startprotokoll.Pfad))
        {
            AssetGesamtstatus = "Startprotokoll fehlt. Öffnen nicht möglich. Bitte Programm vollständig neu entpacken.";
            Diagnoselog.Warnung("Startprotokoll", "Datei fehlt", AssetGesamtstatus);
            return;
        }

        // Editors are tried in this order and notepad is the last resort, so the log always gets
        // some program even when none of the names is found.
        String programm = RigDiagnose.FindeAnwendung(["notepad.exe", "notepad", "code.cmd", "code"]) ?? "notepad";
        Diagnoselog.Info("Startprotokoll", "Öffnen angefordert", $"Programm: {programm}");
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo(programm)
            {
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Funkbruecke.App.Infrastructure.Startprotokoll.Pfad);
            System.Diagnostics.Process.Start(psi);
            AssetGesamtstatus = $"Startprotokoll geöffnet mit {DarstellungName.Anwendung(programm)}.";
            Diagnoselog.Info("Startprotokoll", "Geöffnet", AssetGesamtstatus);
        }
        catch (Exception ex)
        {
            AssetGesamtstatus = $"Nicht geöffnet: {Zeilenkuerzung.Kurz(ex.Message, 180)}";
            Diagnoselog.Warnung("Startprotokoll", "Öffnen abgelehnt", AssetGesamtstatus);
        }
    }

    [RelayCommand]
    private async Task BeendeProgramm()
    {
        AssetGesamtstatus = "Programm wird beendet.";
        Diagnoselog.Info("Programm", "Beenden angefordert");
        // PTT is released before the window closes so the transmitter never stays keyed after
        // exit; the two awaits run one after the other, and the multi-station window is ended only
        // after both.
        await TrennePttSichergestelltAsync();
        await TrennePttSichergestelltVorCloseAsync();
        await BeendeMehrstationenfesterMvpVorSchliessenAsync("Programmbeenden");
        FuegeDiagnoseHinzu("Programm", "Info", "Programm wird beendet.");
        // Null when no window has registered a close handler; the diagnostic log is still ended
        // afterwards.
        SchliesseFenster?.Invoke();
        // Ending the log comes last, so every entry written during shutdown above is still
        // recorded.
        Diagnoselog.EinstiegBeenden();
    }

    [RelayCommand]
    private void AktualisiereCatPorts()
    {
        // The serial port list fully replaces the suggestion list; with no port the list stays
        // empty and the current CAT selection is left unchanged.
        var ports = RigDiagnose.ListeSeriellePorts();
        CatPortsNachErkennung = string.Join(Environment.NewLine, ports);
        CatSchnittstelleVorschlagsliste.Clear();
        if (ports.Count > 0)
        {
            foreach (var port in ports)
            {
                CatSchnittstelleVorschlagsliste.Add(port);
            }

            // Only the recommended port is placed in the input; the full list stays available as
            // suggestions.
            var vorschlag = RigProfilservice.EmpfiehlSchnittstelle(RigtypGewaehlt, ports);
            CatSchnittstelleInput = vorschlag;
            CatProfilanpassungsstatus = $"CAT-Gerät erkannt: {DarstellungName.CatSchnittstelle(vorschlag)}. Zeigt noch auf das SignaLink-USB-Audiogerät? Dann unten „Profil an CAT-Schnittstelle anpassen“ wählen.";
            CatPortInfoTitel = "CAT-Gerät erkannt";
            CatPortInfo = "Eine oder mehrere serielle Schnittstellen wurden gefunden. Wenn bereits eine davon eindeutig passt, ist sie schon ausgewählt. Falls jede Schnittstelle ausprobiert werden soll, die Auswahl leeren.";
        }
        else
        {
            CatPortInfoTitel = "Warnung";
            CatPortInfo = "Kein serielles CAT-Gerät erkannt. USB-Kabel prüfen und dann CAT-Geräte erneut suchen wählen.";
        }

        // The USB init ports and the pin check are refreshed even when no serial port was found.
        CatUsbInitPortsNachErkennung = string.Join(Environment.NewLine, ListeCatUsbInitPorts());
        PruefeCatUsbInitPinStatus();
        AktualisiereRigStartRezeptStatus();
        AktualisiereCatSchnittstellenVorschlagsstatus();
        AktualisiereCatMenuerklaerung();
    }

    [RelayCommand]
    private void AktualisiereAudioGeraete()
    {
        var mapping = RigDiagnose.ListeSignaLinkAudioGeraete();
        // A null result becomes the empty mapping, so the calls below never need a null check.
        _signaLinkAnschlussMapping = mapping ?? SignaLinkAnschlussMapping.Leer;
        // Without mapped devices this falls back to the plain audio device list, kept only when
        // the name contains "Inputs" or "Outputs", case ignored.
        var geraetenamen = _signaLinkAnschlussMapping.Geraete.Count > 0
            ? _signaLinkAnschlussMapping.Geraete.Select(g => g.Name).ToList()
            : RigDiagnose.ListeAudioGeraete();
        AudioGeraeteNachErkennung = string.Join(Environment.NewLine, geraetenamen);
        AudioGeraeteMapping = _signaLinkAnschlussMapping.AlsText();

        var ausgewaehlt = _signaLinkAnschlussMapping.Geraete.Count > 0
            ? _signaLinkAnschlussMapping.ListePassenderGeraeteimmenFuer(geraetenamen)
            : geraetenamen.Where(n =>
                n.Contains("Inputs",  StringComparison.OrdinalIgnoreCase) ||
                n.Contains("Outputs", StringComparison.OrdinalIgnoreCase)).ToList();
        AudioGeraetVorschlagsliste.Clear();
        if (ausgewaehlt.Count > 0)
        {
            foreach (var geraet in ausgewaehlt)
            {
                AudioGeraetVorschlagsliste.Add(DarstellungName.AudioGeraet(geraet));
            }

            var quelleAusMapping = _signaLinkAnschlussMapping.ListePassenderGeraeteimmenFuer(ausgewaehlt);
            // The source prefers a mapped input and falls back to the first matching device.
            AudioQuelleName = quelleAusMapping.Count > 0 ? quelleAusMapping[0] : ausgewaehlt[0];
            var zielAusMapping = _signaLinkAnschlussMapping.ListePassenderGeraeteimmenFuer(ausgewaehlt, suchtAudioAusgabe: true);
            // The target prefers a mapped output, then the second device, then the first. With a
            // single device, source and target end up the same.
            AudioZielName = zielAusMapping.Count > 0 ? zielAusMapping[0] : (ausgewaehlt.Count > 1 ? ausgewaehlt[1] : ausgewaehlt[0]);
            GetestetAnzeige.SetzeAudioauswahl(AudioQuelleName, AudioZielName);
        }
        else
        {
            AudioGeraeteInfoTitel = "Warnung";
            AudioGeraeteInfo = "Keine passenden SignaLink-WMME-Geräte gefunden. USB-Kabel anschließen und dann SignaLink erneut suchen wählen.";
        }

        // This suggestion runs even when no device matched, so the "recognised" texts below are
        // set in that case too.
        var vorschlag = _signaLinkAnschlussMapping.BestesVorschlagsgeraet
            ?? RigProfilservice.EmpfiehlAudioGeraet(RigtypGewaehlt, ausgewaehlt);
        AudioGeraetInput = DarstellungName.AudioGeraet(vorschlag);
        AudioGeraeteProfilStatus = $"SignaLink-Gerät erkannt: {DarstellungName.AudioGeraet(vorschlag)}. VFO B muss springen, damit die Lautstärke sichtbar wird.";
        AudioGeraetInfoTitel = "SignaLink-Geräte erkannt";
        AudioGeraetInfo = "SignaLink-Audiogeräte wurden gefunden. Wenn bereits passende Geräte ausgewählt sind, muss unten nichts geändert werden.";
        AktualisiereCatSchnittstellenVorschlagsstatus();
        AktualisiereCatMenuerklaerung();
    }
}
