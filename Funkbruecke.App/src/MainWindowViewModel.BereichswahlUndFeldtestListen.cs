/*
 * Turns menu and dialog commands into tab indexes and visibility flags on the main window view
 * model. It also opens external documents and the start log through the operating system shell,
 * and declares the read-only lists behind the window's selections and field-test tables. Each
 * command records what it did through FuegeDiagnoseHinzu, so the diagnostic list shows navigation
 * as well as failures to open. The three commands that open documents or addresses all go through
 * OeffneExterneAdresse, which catches errors so they do not reach the command. The collection
 * properties are get-only and cannot be replaced after construction, so any code that fills them
 * must change them in place.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Avalonia.Threading;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The RelayCommand attribute has the toolkit generate a bindable command for this method, so
    /// the menu passes the area name as the command parameter. Each known name sets only one of two
    /// tab indexes, main or side, and leaves the other as it was. Matching is exact and
    /// case-sensitive after trimming, so "mesh" falls to the default branch.
    /// </summary>
    [RelayCommand]
    private void OeffneBereich(string bereich)
    {
        // A null parameter becomes an empty string. It matches no case and is logged as an unknown
        // area with an empty name instead of throwing.
        var aktuellerBereich = (bereich ?? string.Empty).Trim();

        // Example: " Mesh " is trimmed to "Mesh" and sets SeitenTabIndex to 1, while HauptTabIndex
        // keeps its current value.
        switch (aktuellerBereich)
        {
            // Main tab indexes 0 to 5 follow the order of these six cases, and they select the
            // intended tab only as long as the bound tab control keeps that order.
            case "Einfach":
                HauptTabIndex = 0;
                break;

            case "Betrieb":
                HauptTabIndex = 1;
                break;

            case "Logbuch":
                HauptTabIndex = 2;
                break;

            case "Formulare":
                HauptTabIndex = 3;
                break;

            case "Diagnose":
                HauptTabIndex = 4;
                break;

            case "Einstellungen":
                HauptTabIndex = 5;
                break;

            // Side tab indexes 0 to 7 are independent of the main tab index. "Audio" here selects
            // side tab 5, unlike the settings dialog, where the same name selects tab 2.
            case "Netz":
                SeitenTabIndex = 0;
                break;

            case "Mesh":
                SeitenTabIndex = 1;
                break;

            case "TX":
                SeitenTabIndex = 2;
                break;

            case "Dateien":
                SeitenTabIndex = 3;
                break;

            case "Makros":
                SeitenTabIndex = 4;
                break;

            case "Audio":
                SeitenTabIndex = 5;
                break;

            case "Test":
                SeitenTabIndex = 6;
                break;

            case "Protokoll":
                SeitenTabIndex = 7;
                break;

            // Unknown names change no index and return early, so the "opened" entry below is
            // written only for a matched area.
            default:
                FuegeDiagnoseHinzu("Menü", "Hinweis", $"Unbekannter Bereich: {aktuellerBereich}");
                return;
        }

        FuegeDiagnoseHinzu("Menü", "Ansicht", $"Bereich geöffnet: {aktuellerBereich}");
    }

    /// <summary>
    /// Selects a settings tab and then shows the dialog. The dialog becomes visible for any
    /// parameter, known or not.
    /// </summary>
    [RelayCommand]
    private void ZeigeEinstellungenDialog(string bereich)
    {
        // Only null defaults to "Station". An empty or whitespace-only string trims to empty and
        // then falls to the default arm below.
        var aktuellerBereich = (bereich ?? "Station").Trim();

        // Every unmatched name maps to 0, the same tab as "Station", but the diagnostic line below
        // still records the name as given. For example, "Netz" opens tab 0 and logs "Netz".
        EinstellungenTabIndex = aktuellerBereich switch
        {
            "Station" => 0,
            "CAT" => 1,
            "Audio" => 2,
            "Frequenz" => 3,
            "Sicherheit" => 4,
            "Mesh" => 5,
            _ => 0
        };

        // The index is set before the visibility flag, so a view bound to both already has the
        // requested tab selected when the dialog appears.
        EinstellungenDialogSichtbar = true;
        FuegeDiagnoseHinzu("Menü", "Einstellungen", $"Einstellungsbereich geöffnet: {aktuellerBereich}");
    }

    [RelayCommand]
    private void SchliesseEinstellungenDialog()
    {
        // Only hides the dialog. EinstellungenTabIndex keeps its value until the next
        // ZeigeEinstellungenDialog call sets it again.
        EinstellungenDialogSichtbar = false;
    }

    [RelayCommand]
    private void ZeigeUeberDialog()
    {
        UeberDialogSichtbar = true;
        FuegeDiagnoseHinzu("Hilfe", "Über", $"Versionsinfo geöffnet: {SoftwareVersion}");
    }

    [RelayCommand]
    private void SchliesseUeberDialog()
    {
        UeberDialogSichtbar = false;
    }

    [RelayCommand]
    private void OeffneBedienungsanleitung()
    {
        // The manual's location is a fixed literal here, unlike the download page, which reads
        // UeberDownloadAdresse.
        OeffneExterneAdresse(
            "https://downloads.example/FunkBruecke/FunkBruecke-Bedienungsanleitung-latest.pdf",
            "Bedienungsanleitung");
    }

    [RelayCommand]
    private void OeffneDownloadseite()
    {
        // UeberDownloadAdresse is get-only, so this opens the value assigned during construction.
        OeffneExterneAdresse(UeberDownloadAdresse, "Downloadbereich");
    }

    [RelayCommand]
    private void OeffneStartprotokoll()
    {
        // The file check only decides whether StartFehlerProtokoll gets a note first. The path is
        // handed to the shell whether or not the file exists, and a failure there ends up as a
        // diagnostic entry, not an exception.
        if (!File.Exists(UeberStartprotokollPfad))
        {
            StartFehlerProtokoll.NotiereHinweis("Hilfe", "Startprotokoll wurde über das Menü angefordert.");
        }

        // UeberStartprotokollPfad is recomputed on each read, so the check above and this call
        // each ask ErmittleDatenOrdner for the folder.
        OeffneExterneAdresse(UeberStartprotokollPfad, "Startprotokoll");
    }

    /// <summary>
    /// Async command that awaits PttAus before the process ends, so exit waits for that call to
    /// finish. If PttAus throws, the exception leaves this method and Environment.Exit is not
    /// reached.
    /// </summary>
    [RelayCommand]
    private async Task BeendeProgramm()
    {
        await PttAus();
        // Environment.Exit ends the process with exit code 0 and does not return to this command.
        Environment.Exit(0);
    }

    /// <summary>
    /// Hands a file path or address to the operating system shell and logs the outcome. Any
    /// exception from starting it is caught here, so callers never see one and only the diagnostic
    /// list reports the failure.
    /// </summary>
    private void OeffneExterneAdresse(string ziel, string beschreibung)
    {
        try
        {
            // With UseShellExecute set to true, the shell picks the handler for the target, such
            // as a browser for an address or a viewer for a document. With the .NET default of
            // false, Process.Start would try to run the target as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = ziel,
                UseShellExecute = true
            });

            // Reached only when Process.Start returned without throwing. The returned process is
            // not inspected, so this entry reports that the request was handed on, not that the
            // target loaded.
            FuegeDiagnoseHinzu("Hilfe", "Öffnen", $"{beschreibung} geöffnet: {ziel}");
        }
        catch (Exception exception)
        {
            // Only the exception message goes into the failure entry. Unlike the success entry, it
            // does not repeat the target.
            FuegeDiagnoseHinzu("Hilfe", "Fehler", $"{beschreibung} konnte nicht geöffnet werden: {exception.Message}");
        }
    }

    /// <summary>
    /// The constructor fills this with the three strategies robust, normal and schnell; other code
    /// that compares the selected option has to use the same spelling.
    /// </summary>
    public ObservableCollection<string> EinfachFb2ModuswahlOptionen { get; }

    /// <summary>
    /// Set once in the constructor; the footer text does not change while the program runs.
    /// </summary>
    public string FooterText { get; }

    /// <summary>
    /// Set in the constructor from ErmittleSoftwareVersion, so the about dialog, its title and the
    /// diagnostic entry in ZeigeUeberDialog all show the same text.
    /// </summary>
    public string SoftwareVersion { get; }

    /// <summary>
    /// Computed on each read from SoftwareVersion, which is get-only, so the title stays the same
    /// for the life of the object.
    /// </summary>
    public string UeberTitel => $"FunkBrücke {SoftwareVersion}";

    /// <summary>
    /// Get-only, so it can be assigned only during construction and its text cannot change
    /// afterwards.
    /// </summary>
    public string UeberStatusText { get; }

    /// <summary>
    /// Also get-only and fixed once construction finishes.
    /// </summary>
    public string UeberCopyrightText { get; }

    /// <summary>
    /// Not stored: each read calls ErmittleDatenOrdner and appends the file name
    /// startprotokoll.log, so it follows whatever folder that method returns at the time of the
    /// read.
    /// </summary>
    public string UeberStartprotokollPfad =>
        Path.Combine(ErmittleDatenOrdner(), "startprotokoll.log");

    /// <summary>
    /// Read by OeffneDownloadseite. Being get-only, the download target is fixed once the object is
    /// built.
    /// </summary>
    public string UeberDownloadAdresse { get; }


    /// <summary>
    /// Starts empty. Because the property is get-only, code that lists port names has to update
    /// this instance in place so bound selectors see the changes.
    /// </summary>
    public ObservableCollection<string> VerfuegbareCatPorts { get; } = new();

    /// <summary>
    /// Six fixed serial speeds, from 4800 up to 115200 in ascending order, offered as choices.
    /// </summary>
    public ObservableCollection<int> Baudraten { get; } = new()
    {
        4800, 9600, 19200, 38400, 57600, 115200
    };

    /// <summary>
    /// Input and output devices are kept in two separate collections of the same AudioGeraet type,
    /// and both start empty.
    /// </summary>
    public ObservableCollection<AudioGeraet> AudioEingaenge { get; } = new();

    public ObservableCollection<AudioGeraet> AudioAusgaenge { get; } = new();

    /// <summary>
    /// Five profile labels in display order. Any code that compares a selection against them
    /// depends on the exact spelling, including the slash in the fourth entry.
    /// </summary>
    public ObservableCollection<string> BandProfile { get; } = new()
    {
        "40m fest",
        "20m fest",
        "2m fest",
        "2m/70cm HamNet-Betrieb",
        "Manueller Surplus-Betrieb"
    };

    /// <summary>
    /// The protocol tables from here, like the field-test tables after them, start empty when the
    /// object is created, and each uses a row type of its own.
    /// </summary>
    public ObservableCollection<ProtokollSchichtZeile> ProtokollSchichten { get; } = new();

    public ObservableCollection<ProtokollKompatibilitaetZeile> ProtokollKompatibilitaetsRegeln { get; } = new();

    public ObservableCollection<ProtokollFeldtestVorgabeZeile> ProtokollFeldtestVorgaben { get; } = new();

    public ObservableCollection<ProtokollEinfrierPruefpunktZeile> ProtokollEinfrierPruefpunkte { get; } = new();

    public ObservableCollection<ProtokollEinfrierEntscheidungZeile> ProtokollEinfrierEntscheidungen { get; } = new();

    public ObservableCollection<ProtokollFeldtestoffenVorpruefungZeile> ProtokollFeldtestoffenVorpruefung { get; } = new();

    /// <summary>
    /// Each field-test table is its own ObservableCollection, which raises one change notification
    /// per added or removed row. A refill done row by row therefore updates a bound view once per
    /// row.
    /// </summary>
    public ObservableCollection<FeldtestGrenzeZeile> FeldtestGrenzen { get; } = new();

    public ObservableCollection<FeldtestKurzstartZeile> FeldtestKurzstartSchritte { get; } = new();

    public ObservableCollection<FeldtestMehrstationsFallZeile> FeldtestMehrstationsTestfaelle { get; } = new();

    public ObservableCollection<FeldtestMehrstationsPflichtfeldZeile> FeldtestMehrstationsPflichtfeldZeilen { get; } = new();

    public ObservableCollection<FeldtestExportQuelleZeile> FeldtestExportQuellen { get; } = new();

    /// <summary>
    /// The beta checklist tables from here keep the same pattern: created empty with the object,
    /// get-only, and one row type per table.
    /// </summary>
    public ObservableCollection<FeldtestBetaCheckpunktZeile> FeldtestBetaCheckliste { get; } = new();

    public ObservableCollection<FeldtestBetaFunkspurZeile> FeldtestBetaFunkspuren { get; } = new();

    public ObservableCollection<FeldtestBetaFunkspurNacharbeitZeile> FeldtestBetaFunkspurNacharbeiten { get; } = new();

    public ObservableCollection<FeldtestSimulationZeile> FeldtestSimulationen { get; } = new();

    public ObservableCollection<FeldtestBetaKurzstartZeile> FeldtestBetaKurzstartSchritte { get; } = new();

    public ObservableCollection<FeldtestBetaNachweisPaketZeile> FeldtestBetaNachweisPaket { get; } = new();

    public ObservableCollection<FeldtestBetaStartcheckZeile> FeldtestBetaStartcheckPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaTechnischeStartfreigabeZeile> FeldtestBetaTechnischeStartfreigabePruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaTechnikVorstartProbelaufZeile> FeldtestBetaTechnikVorstartProbelaufSchritte { get; } = new();

    public ObservableCollection<FeldtestBetaWiederaufnahmeZeile> FeldtestBetaWiederaufnahmePruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaStartpaketZeile> FeldtestBetaStartpaketEintraege { get; } = new();

    public ObservableCollection<FeldtestBetaFeldteamZeile> FeldtestBetaFeldteamCheckliste { get; } = new();

    public ObservableCollection<FeldtestBetaReleasecheckZeile> FeldtestBetaReleasecheckPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaSperrenAufloesungZeile> FeldtestBetaSperrenAufloesungen { get; } = new();

    public ObservableCollection<FeldtestBetaFeldversuchDurchlaufZeile> FeldtestBetaFeldversuchDurchlaufPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaV090OrganisationscheckZeile> FeldtestBetaV090OrganisationsPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaStartmappenZeile> FeldtestBetaStartmappenEintraege { get; } = new();

    public ObservableCollection<FeldtestBetaStartmappenGegenpruefungZeile> FeldtestBetaStartmappenGegenpruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaStartentscheidungZeile> FeldtestBetaStartentscheidungsPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFeldversuchsStartfreigabeZeile> FeldtestBetaFeldversuchsStartfreigabePunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFeldversuchsAblaufZeile> FeldtestBetaFeldversuchsAblaufSchritte { get; } = new();

    public ObservableCollection<FeldtestBetaV090StartkandidatZeile> FeldtestBetaV090StartkandidatPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaPraxisstartZeile> FeldtestBetaPraxisstartPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaEchterVersuchZeile> FeldtestBetaEchterVersuchPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaNachversuchZeile> FeldtestBetaNachversuchPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaVersuchslaufkarteZeile> FeldtestBetaVersuchslaufkarteSchritte { get; } = new();

    public ObservableCollection<FeldtestBetaVersuchslaufkarteFolgebelegZeile> FeldtestBetaVersuchslaufkarteFolgebelege { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegStartschrittZeile> FeldtestBetaFolgebelegStartreihenfolge { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegDurchfuehrungsschrittZeile> FeldtestBetaFolgebelegDurchfuehrungsplan { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufPruefpunktZeile> FeldtestBetaFolgebelegFeldlaufBegleitung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufErfassungspunktZeile> FeldtestBetaFolgebelegFeldlaufErfassung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufNachversuchPunktZeile> FeldtestBetaFolgebelegFeldlaufNachversuch { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegNachversuchRuecklaufPunktZeile> FeldtestBetaFolgebelegNachversuchRuecklauf { get; } = new();

    /// <summary>
    /// The Fb2 measurement, lab-light and start-check tables start here and, like the rest, can
    /// only be changed in place.
    /// </summary>
    public ObservableCollection<FeldtestBetaFolgebelegFb2MesspunktZeile> FeldtestBetaFolgebelegFb2Messvorbereitung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MessruecklaufPunktZeile> FeldtestBetaFolgebelegFb2Messruecklauf { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2LaborampelGrundZeile> FeldtestBetaFolgebelegFb2LaborampelGruende { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPunktZeile> FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2StartprotokollKopplungPunktZeile> FeldtestBetaFolgebelegFb2StartprotokollKopplungPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpStartentscheidungPunktZeile> FeldtestBetaFolgebelegFb2MvpStartentscheidungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunktZeile> FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunktZeile> FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungPunktZeile> FeldtestBetaFolgebelegFb2MvpTestaudioVorbereitungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungPunktZeile> FeldtestBetaFolgebelegFb2MvpTestlaufFuehrungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanPunktZeile> FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplanPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabePunktZeile> FeldtestBetaFolgebelegFb2MvpEinzeltestFreigabePunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunktZeile> FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabePunktZeile> FeldtestBetaFolgebelegFb2MvpLokaleAudioausgabePunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunktZeile> FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunktZeile> FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelPunktZeile> FeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampelPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpTestlaufDiagnosePunktZeile> FeldtestBetaFolgebelegFb2MvpTestlaufDiagnosePunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunktZeile> FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungPunktZeile> FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktPunktZeile> FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktPunkte { get; } = new();
    /// <summary>
    /// Declared without blank lines, these follow the same pattern: each is a separate empty
    /// collection created together with the object.
    /// </summary>
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufPunktZeile> FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunktZeile> FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunktZeile> FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunktZeile> FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunktZeile> FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunktZeile> FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunktZeile> FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunktZeile> FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunktZeile> FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunktZeile> FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunkte { get; } = new();
    /// <summary>
    /// From here, several tables share row types. Fb2MvpDiagnoseZeile backs both the capture
    /// diagnosis and the audio target-versus-actual rows, and Fb2MvpAssistentSchrittZeile backs two
    /// step lists, so a change to either type affects both of its tables.
    /// </summary>
    public ObservableCollection<Fb2MvpCaptureWavAufnahmeZeile> Fb2MvpCaptureWavAufnahmen { get; } = new();
    public ObservableCollection<Fb2MvpDiagnoseZeile> Fb2MvpCaptureWavRxDiagnose { get; } = new();
    public ObservableCollection<Fb2MvpAssistentSchrittZeile> Fb2MvpFt991aTrockenlaufAssistentSchritte { get; } = new();
    /// <summary>
    /// Fb2MvpFunknaeheChecklistenZeile is the row type of ten collections, from this checklist down
    /// to the ack/nack binding points. Each is still a separate instance holding its own rows.
    /// </summary>
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpFunknaeheCheckliste { get; } = new();
    public ObservableCollection<Fb2MvpTrockenlaufProtokollZeile> Fb2MvpTrockenlaufProtokollHistorie { get; } = new();
    public ObservableCollection<Fb2MvpAssistentSchrittZeile> Fb2MvpLokalerAudiotestSchritte { get; } = new();
    public ObservableCollection<Fb2MvpDiagnoseZeile> Fb2MvpAudioSollIstZeilen { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpFunknaeheVorpruefungBelege { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpFunknaeheTrockenlaufSchritte { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpBeaufsichtigterFunknaeheTestPlan { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpZweiStationenTestvorbereitungPunkte { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpZweiStationenEinzelschrittTestauftragPunkte { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpZweiStationenHarteTestTxFreigabePunkte { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpFeldtestStartRollencheckPunkte { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpZweiStationenPassiveTestTxBeobachtungPunkte { get; } = new();
    public ObservableCollection<Fb2MvpFunknaeheChecklistenZeile> Fb2MvpZweiStationenAckNackAuftragsbindungPunkte { get; } = new();
    /// <summary>
    /// The audio loopback, sample buffer, lab event and artefact evidence tables return to one row
    /// type per table.
    /// </summary>
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunktZeile> FeldtestBetaFolgebelegFb2MvpAudioLoopbackPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpSamplepufferPunktZeile> FeldtestBetaFolgebelegFb2MvpSamplepufferPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpRxLaborereignisPunktZeile> FeldtestBetaFolgebelegFb2MvpRxLaborereignisPunkte { get; } = new();
    public ObservableCollection<FeldtestBetaFolgebelegFb2MvpArtefaktbelegPunktZeile> FeldtestBetaFolgebelegFb2MvpArtefaktbelegPunkte { get; } = new();

    /// <summary>
    /// Artefacts and their check lines are kept in two separate collections with distinct row
    /// types.
    /// </summary>
    public ObservableCollection<FeldtestBetaFb2MvpArtefaktZeile> FeldtestBetaFb2MvpArtefakte { get; } = new();

    public ObservableCollection<FeldtestBetaFb2MvpArtefaktPruefzeile> FeldtestBetaFb2MvpArtefaktPruefzeilen { get; } = new();

    /// <summary>
    /// The field-run tables from here cover checking off, evidence preparation and comparison, the
    /// start order and the listening, sending and follow-up records, each with its own row type.
    /// </summary>
    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufAbhakpunktZeile> FeldtestBetaFolgebelegFeldlaufAbhakplan { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufNachweisVorbereitungspunktZeile> FeldtestBetaFolgebelegFeldlaufNachweisVorbereitung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufNachweisAbgleichspunktZeile> FeldtestBetaFolgebelegFeldlaufNachweisAbgleich { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufStartauftragSchrittZeile> FeldtestBetaFolgebelegFeldlaufStartauftrag { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufHorchfensterbelegPunktZeile> FeldtestBetaFolgebelegFeldlaufHorchfensterbeleg { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufSendebelegPunktZeile> FeldtestBetaFolgebelegFeldlaufSendebeleg { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufNachlaufbelegPunktZeile> FeldtestBetaFolgebelegFeldlaufNachlaufbeleg { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufAbschlussentscheidungPunktZeile> FeldtestBetaFolgebelegFeldlaufAbschlussentscheidung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeitspunktZeile> FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufAbschlussprotokollPunktZeile> FeldtestBetaFolgebelegFeldlaufAbschlussprotokoll { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufPraxisprotokollSchrittZeile> FeldtestBetaFolgebelegFeldlaufPraxisprotokoll { get; } = new();

    /// <summary>
    /// The live tables start here and cover the operating panel, capture form, return, takeover,
    /// save check and final comparison, each still a separate empty collection.
    /// </summary>
    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveBedienfeldZeile> FeldtestBetaFolgebelegFeldlaufLiveBedienmaske { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveErfassungsfeldZeile> FeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrungspunktZeile> FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveUebernahmefeldZeile> FeldtestBetaFolgebelegFeldlaufLiveUebernahme { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefpunktZeile> FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveAbschlusspruefpunktZeile> FeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveNachversuchpunktZeile> FeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile> FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste { get; } = new();

    public ObservableCollection<FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunktZeile> FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung { get; } = new();

    /// <summary>
    /// Start-run package points and start-run checklist points are two separate tables with
    /// different row types.
    /// </summary>
    public ObservableCollection<FeldtestBetaFeldversuchStartlaufPaketPunktZeile> FeldtestBetaFeldversuchStartlaufPaketPunkte { get; } = new();

    public ObservableCollection<FeldtestBetaFeldversuchStartlaufChecklistenpunktZeile> FeldtestBetaFeldversuchStartlaufChecklistePunkte { get; } = new();

    /// <summary>
    /// Three separate collections share FeldtestBetaOffeneFeldtestdatenZeile. Rows added to this
    /// list do not appear in the filtered or focus list unless code adds them there too, though the
    /// same row object can be placed in more than one.
    /// </summary>
    public ObservableCollection<FeldtestBetaOffeneFeldtestdatenZeile> FeldtestBetaOffeneFeldtestdaten { get; } = new();

    public ObservableCollection<FeldtestBetaOffeneFeldtestdatenZeile> FeldtestBetaOffeneFeldtestdatenGefiltert { get; } = new();

    public ObservableCollection<FeldtestBetaOffeneFeldtestdatenZeile> FeldtestBetaOffeneFeldtestdatenFokus { get; } = new();

    public ObservableCollection<FeldtestBetaExportpaketPruefungZeile> FeldtestBetaExportpaketPruefpunkte { get; } = new();

    public ObservableCollection<FeldtestBetaProbelaufZeile> FeldtestBetaProbelaufSchritte { get; } = new();

    public ObservableCollection<FeldtestMehrstationsTestmodusZeile> FeldtestMehrstationsTestmodusSchritte { get; } = new();

    /// <summary>
    /// The report sections and report attachments close the list. Like every collection here they
    /// are get-only references, so clearing and refilling them is the only way to change what a
    /// bound view shows.
    /// </summary>
    public ObservableCollection<FeldtestBerichtAbschnittZeile> FeldtestBerichtAbschnitte { get; } = new();

    public ObservableCollection<FeldtestBerichtAnlageZeile> FeldtestBerichtAnlagen { get; } = new();
}
