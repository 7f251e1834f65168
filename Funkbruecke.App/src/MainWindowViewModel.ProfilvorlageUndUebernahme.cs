/*
 * Builds station profiles from named templates and applies a loaded or generated profile to the
 * view model's bound properties, clamping and defaulting each value on the way in. After the
 * values are set, the apply step refreshes the demodulator, ARQ, mesh, safety and acceptance
 * status displays and writes a status line and a diagnostic entry. The file also archives finished
 * transmit jobs, keeping FB2, FB2L and FB1 frames apart, and runs a loopback trial: one queued job
 * goes through the send engine, and a frame can be modulated to audio and demodulated again
 * without a radio. Send-engine runs are guarded by `_sendemotorLaeuftIntern`, which is set before
 * the run and cleared in a `finally` block.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Template names are matched exactly and case-sensitively; any unknown name, including null or
    /// empty, falls through to the "Portabel" defaults. Only the four UKW templates set
    /// `FrequenzEingabe`, so the other templates keep whatever frequency the base profile carries.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeProfil ErzeugeProfilVorlage(string vorlage)
    {
        // Fields that no template sets, such as the callsign, CAT port, audio devices and gains,
        // come unchanged from this base profile.
        FunkbrueckeProfil basis = ErzeugeProfilAusOberflaeche();
        // Each arm copies the base with `with` and replaces only the listed fields. For example,
        // "Notfunk" gives 75 baud with mark 1500 Hz and space 1100 Hz (a 400 Hz shift), 12 s ARQ
        // timeout and 6 retries. Every arm sets `SendemotorEchtePttFreigegeben` to false.
        FunkbrueckeProfil profil = vorlage switch
        {
            "Heimstation" => basis with
            {
                ProfilName = "Heimstation DN0XYZ",
                SendeleistungWatt = 25,
                MaximaleProfilLeistungWatt = 50,
                MaximaleSendezeitSekunden = 45,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1600,
                SpaceFrequenzHz = 1200,
                RxFrequenzSuchbereichHz = 50,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 8,
                ArqMaximaleWiederholungen = 3,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 35,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 5,
                MeshTtlMinuten = 30,
                MeshMaximaleHops = 8,
                MeshDuplikatMerkerMinuten = 45,
                MeshLinkAlterMinuten = 30,
                MeshAusgangskorbWiederholMinuten = 2,
                MeshAusgangskorbMaximaleSendeversuche = 3,
                Fb2Betriebsprofil = Fb2Betriebsprofil.SsbSchmal
            },
            "Notfunk" => basis with
            {
                ProfilName = "Notfunk robust DN0XYZ",
                SendeleistungWatt = 15,
                MaximaleProfilLeistungWatt = 25,
                MaximaleSendezeitSekunden = 25,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 75,
                MarkFrequenzHz = 1500,
                SpaceFrequenzHz = 1100,
                RxFrequenzSuchbereichHz = 75,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 12,
                ArqMaximaleWiederholungen = 6,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 45,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 4,
                MeshTtlMinuten = 45,
                MeshMaximaleHops = 10,
                MeshDuplikatMerkerMinuten = 60,
                MeshLinkAlterMinuten = 45,
                MeshAusgangskorbWiederholMinuten = 2,
                MeshAusgangskorbMaximaleSendeversuche = 5,
                Fb2Betriebsprofil = Fb2Betriebsprofil.SsbSchmal
            },
            "Labor" => basis with
            {
                ProfilName = "Labor trocken DN0XYZ",
                SendeleistungWatt = 5,
                MaximaleProfilLeistungWatt = 5,
                MaximaleSendezeitSekunden = 15,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = false,
                AudioProfilPruefungAktiv = false,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1700,
                SpaceFrequenzHz = 1300,
                RxFrequenzSuchbereichHz = 100,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 6,
                ArqMaximaleWiederholungen = 1,
                ArqAutomatischAktiv = false,
                LiveZweiFskRxAktiv = false,
                LiveRxPufferSekunden = 20,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 10,
                MeshTtlMinuten = 10,
                MeshMaximaleHops = 4,
                MeshDuplikatMerkerMinuten = 15,
                MeshLinkAlterMinuten = 10,
                MeshAusgangskorbWiederholMinuten = 1,
                MeshAusgangskorbMaximaleSendeversuche = 2,
                Fb2Betriebsprofil = Fb2Betriebsprofil.FmBreitLabor
            },
            "UKW6m" => basis with
            {
                ProfilName = "UKW 6 m DN0XYZ",
                FrequenzEingabe = "50330000",
                SendeleistungWatt = 10,
                MaximaleProfilLeistungWatt = 20,
                MaximaleSendezeitSekunden = 20,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1600,
                SpaceFrequenzHz = 1200,
                RxFrequenzSuchbereichHz = 75,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 8,
                ArqMaximaleWiederholungen = 4,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 35,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 4,
                MeshTtlMinuten = 25,
                MeshMaximaleHops = 6,
                MeshDuplikatMerkerMinuten = 40,
                MeshLinkAlterMinuten = 30,
                MeshAusgangskorbWiederholMinuten = 2,
                MeshAusgangskorbMaximaleSendeversuche = 4,
                Fb2Betriebsprofil = Fb2Betriebsprofil.FmNormal
            },
            "UKW4m" => basis with
            {
                ProfilName = "UKW 4 m DN0XYZ",
                FrequenzEingabe = "70180000",
                SendeleistungWatt = 5,
                MaximaleProfilLeistungWatt = 10,
                MaximaleSendezeitSekunden = 15,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1600,
                SpaceFrequenzHz = 1200,
                RxFrequenzSuchbereichHz = 75,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 9,
                ArqMaximaleWiederholungen = 4,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 35,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 4,
                MeshTtlMinuten = 20,
                MeshMaximaleHops = 6,
                MeshDuplikatMerkerMinuten = 35,
                MeshLinkAlterMinuten = 25,
                MeshAusgangskorbWiederholMinuten = 2,
                MeshAusgangskorbMaximaleSendeversuche = 4,
                Fb2Betriebsprofil = Fb2Betriebsprofil.FmNormal
            },
            "UKW2m" => basis with
            {
                ProfilName = "UKW 2 m DN0XYZ",
                FrequenzEingabe = "144950000",
                SendeleistungWatt = 10,
                MaximaleProfilLeistungWatt = 25,
                MaximaleSendezeitSekunden = 20,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1600,
                SpaceFrequenzHz = 1200,
                RxFrequenzSuchbereichHz = 75,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 8,
                ArqMaximaleWiederholungen = 4,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 35,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 3,
                MeshTtlMinuten = 20,
                MeshMaximaleHops = 6,
                MeshDuplikatMerkerMinuten = 35,
                MeshLinkAlterMinuten = 25,
                MeshAusgangskorbWiederholMinuten = 2,
                MeshAusgangskorbMaximaleSendeversuche = 4,
                Fb2Betriebsprofil = Fb2Betriebsprofil.FmNormal
            },
            "UKW70cm" => basis with
            {
                ProfilName = "UKW 70 cm DN0XYZ",
                FrequenzEingabe = "432500000",
                SendeleistungWatt = 10,
                MaximaleProfilLeistungWatt = 20,
                MaximaleSendezeitSekunden = 20,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1600,
                SpaceFrequenzHz = 1200,
                RxFrequenzSuchbereichHz = 100,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 7,
                ArqMaximaleWiederholungen = 4,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 35,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 3,
                MeshTtlMinuten = 20,
                MeshMaximaleHops = 6,
                MeshDuplikatMerkerMinuten = 35,
                MeshLinkAlterMinuten = 25,
                MeshAusgangskorbWiederholMinuten = 2,
                MeshAusgangskorbMaximaleSendeversuche = 4,
                Fb2Betriebsprofil = Fb2Betriebsprofil.FmNormal
            },
            _ => basis with
            {
                ProfilName = "Portabel DN0XYZ",
                SendeleistungWatt = 10,
                MaximaleProfilLeistungWatt = 15,
                MaximaleSendezeitSekunden = 20,
                PttSperreBeiWarnung = true,
                FrequenzwarnungAktiv = true,
                AudioProfilPruefungAktiv = true,
                ModemBaudrate = 100,
                MarkFrequenzHz = 1600,
                SpaceFrequenzHz = 1200,
                RxFrequenzSuchbereichHz = 50,
                RxFrequenzSuchschrittHz = 25,
                ArqTimeoutSekunden = 10,
                ArqMaximaleWiederholungen = 4,
                ArqAutomatischAktiv = true,
                LiveZweiFskRxAktiv = true,
                LiveRxPufferSekunden = 35,
                SendemotorEchtePttFreigegeben = false,
                MeshBakeIntervallMinuten = 6,
                MeshTtlMinuten = 30,
                MeshMaximaleHops = 8,
                MeshDuplikatMerkerMinuten = 45,
                MeshLinkAlterMinuten = 30,
                MeshAusgangskorbWiederholMinuten = 3,
                MeshAusgangskorbMaximaleSendeversuche = 4,
                Fb2Betriebsprofil = Fb2Betriebsprofil.SsbSchmal
            }
        };

        // The result is not range-checked here; `UebernehmeProfil` applies the clamps when the
        // profile is loaded.
        return profil;
    }

    /// <summary>
    /// Falls back first to the SSB row and then to the first row of the catalog list; only an
    /// empty list leaves the selection null.
    /// </summary>
    private void SetzeFb2Betriebsprofil(Fb2Betriebsprofil profil)
    {
        // If several rows carry the same profile value, the first matching row is chosen.
        Fb2BetriebsprofilZeile? zeile = Fb2Betriebsprofile.FirstOrDefault(zeile => zeile.Profil == profil)
            ?? Fb2Betriebsprofile.FirstOrDefault(zeile => zeile.Profil == Fb2Betriebsprofil.SsbSchmal)
            ?? Fb2Betriebsprofile.FirstOrDefault();

        AusgewaehltesFb2Betriebsprofil = zeile;
    }

    /// <summary>
    /// Matching is an exact, case-sensitive string comparison on the stored file path.
    /// </summary>
    private void WaehleProfilInListe(string profilPfad)
    {
        ProfilAuswahlZeile? eintrag = GespeicherteProfile.FirstOrDefault(profil => profil.DateiPfad == profilPfad);
        // An unknown path leaves the current selection unchanged rather than clearing it.
        if (eintrag != null)
        {
            AusgewaehltesProfil = eintrag;
        }
    }

    /// <summary>
    /// Copies every profile value into the bound properties, repairing blank text and out-of-range
    /// numbers, and then refreshes the dependent displays. The refresh calls come after every field
    /// is assigned, so any of them that read these properties see the loaded values rather than the
    /// previous ones.
    /// </summary>
    private void UebernehmeProfil(FunkbrueckeProfil profil, string erfolgsmeldung)
    {
        // The path comes from `_profilSpeicher`, not from the profile argument.
        ProfilDateiPfad = _profilSpeicher.DateiPfad;
        // A blank or whitespace-only name is replaced by a default; any other name is trimmed.
        ProfilName = string.IsNullOrWhiteSpace(profil.ProfilName) ? "Standardprofil DN0XYZ" : profil.ProfilName.Trim();
        StationsRufzeichen = NormalisiereRufzeichen(profil.EigenesRufzeichen, StandardEigenesRufzeichen);
        OperatorName = profil.OperatorName.Trim();
        StationsLocator = StationsProfilPruefung.NormalisiereLocator(profil.StationsLocator);
        StationsQth = profil.StationsStandortQth.Trim();
        StationsTrxBeschreibung = string.IsNullOrWhiteSpace(profil.StationsTrxBeschreibung) ? "Yaesu FT-991A" : profil.StationsTrxBeschreibung.Trim();
        StationsAntenneBeschreibung = profil.StationsAntennenBeschreibung.Trim();
        StationsZusatzangaben = profil.StationsZusatzangaben.Trim();

        // A blank CAT port leaves the current port selection as it is.
        if (!string.IsNullOrWhiteSpace(profil.CatPort))
        {
            // A port that is not in the list is appended first, so the selected value always has a
            // matching list item.
            if (!VerfuegbareCatPorts.Contains(profil.CatPort))
            {
                VerfuegbareCatPorts.Add(profil.CatPort);
            }

            AusgewaehlterCatPort = profil.CatPort;
        }

        // A zero or negative baud rate becomes 38400. A rate that is not listed, such as 57600, is
        // appended, for the same reason as the port.
        int baudrate = profil.CatBaudrate > 0 ? profil.CatBaudrate : 38400;
        if (!Baudraten.Contains(baudrate))
        {
            Baudraten.Add(baudrate);
        }

        AusgewaehlteBaudrate = baudrate;
        UebernehmeProfilFrequenz(profil.FrequenzEingabe);
        // Out-of-range values are pulled to the nearest bound rather than rejected. For example,
        // 250 W becomes 100 W and a 3 s transmit limit becomes 5 s.
        SendeleistungWatt = Math.Clamp(profil.SendeleistungWatt, 1, 100);
        MaximaleProfilLeistungWatt = Math.Clamp(profil.MaximaleProfilLeistungWatt, 1, 100);
        MaximaleSendezeitSekunden = Math.Clamp(profil.MaximaleSendezeitSekunden, 5, 600);
        // The transmit countdown restarts from the clamped maximum, not from the profile's raw
        // value.
        TxRestzeitSekunden = MaximaleSendezeitSekunden;
        PttSperreBeiWarnung = profil.PttSperreBeiWarnung;
        FrequenzwarnungAktiv = profil.FrequenzwarnungAktiv;
        AudioProfilPruefungAktiv = profil.AudioProfilPruefungAktiv;
        // Audio devices are chosen before the gains are set; a device number that no longer exists
        // keeps the previous device.
        UebernehmeAudioAuswahl(profil);
        AudioGain = Math.Clamp(profil.AudioGain, 0.1, 5.0);
        WasserfallAnzeigeGain = Math.Clamp(profil.WasserfallAnzeigeGain, 0.2, 5.0);
        AudioAgcAktiv = profil.AudioAgcAktiv;
        LiveZweiFskRxAktiv = profil.LiveZweiFskRxAktiv;
        LiveRxPufferSekunden = Math.Clamp(profil.LiveRxPufferSekunden, 5, 60);
        // Mark and space are clamped separately to 200–2800 Hz.
        ModemBaudrate = Math.Clamp(profil.ModemBaudrate, 25, 300);
        MarkFrequenzHz = Math.Clamp(profil.MarkFrequenzHz, 200, 2800);
        SpaceFrequenzHz = Math.Clamp(profil.SpaceFrequenzHz, 200, 2800);
        RxFrequenzSuchbereichHz = Math.Clamp(profil.RxFrequenzSuchbereichHz, 0, 200);
        RxFrequenzSuchschrittHz = Math.Clamp(profil.RxFrequenzSuchschrittHz, 5, 100);
        ArqTimeoutSekunden = Math.Clamp(profil.ArqTimeoutSekunden, 3, 60);
        ArqMaximaleWiederholungen = Math.Clamp(profil.ArqMaximaleWiederholungen, 0, 10);
        ArqAutomatischAktiv = profil.ArqAutomatischAktiv;
        // Zero or negative mesh values are first replaced by a default and then clamped. For
        // example, 0 becomes 5 minutes and 45 becomes 30. These fallbacks (hops 6, resend attempts
        // 3) differ from some template values.
        MeshBakeIntervallMinuten = Math.Clamp(profil.MeshBakeIntervallMinuten <= 0 ? 5 : profil.MeshBakeIntervallMinuten, 1, 30);
        MeshTtlMinuten = Math.Clamp(profil.MeshTtlMinuten <= 0 ? 30 : profil.MeshTtlMinuten, 1, 1440);
        MeshMaximaleHops = Math.Clamp(profil.MeshMaximaleHops <= 0 ? 6 : profil.MeshMaximaleHops, 1, 20);
        MeshDuplikatMerkerMinuten = Math.Clamp(profil.MeshDuplikatMerkerMinuten <= 0 ? 45 : profil.MeshDuplikatMerkerMinuten, 5, 240);
        MeshLinkAlterMinuten = Math.Clamp(profil.MeshLinkAlterMinuten <= 0 ? 30 : profil.MeshLinkAlterMinuten, 5, 240);
        MeshAusgangskorbWiederholMinuten = Math.Clamp(profil.MeshAusgangskorbWiederholMinuten <= 0 ? 2 : profil.MeshAusgangskorbWiederholMinuten, 1, 60);
        MeshAusgangskorbMaximaleSendeversuche = Math.Clamp(profil.MeshAusgangskorbMaximaleSendeversuche <= 0 ? 3 : profil.MeshAusgangskorbMaximaleSendeversuche, 1, 10);
        // The stored enum goes through the catalog lookup, and the catalog's `Profil` is then
        // matched against the list rows, with the SSB row or the first row as fallback.
        SetzeFb2Betriebsprofil(Fb2BetriebsprofilKatalog.Hole(profil.Fb2Betriebsprofil).Profil);
        AktualisiereMeshParameterStatus();
        // Real PTT is always switched off on load, whatever the profile says. The notice below is
        // added only when the profile had it enabled.
        SendemotorEchtePttFreigegeben = false;
        string pttHinweis = profil.SendemotorEchtePttFreigegeben
            ? " Echte Sendemotor-PTT bleibt aus Sicherheitsgründen manuell gesperrt."
            : "";

        // The safety check runs for its side effects; its out result is discarded here.
        PruefeSendesicherheit(out _);
        SetzeDemodulatorParameterStatus();
        AktualisiereArqAnzeige("Profil geladen: ARQ-Parameter übernommen.");
        AktualisiereStationsAbnahme("Profilwerte wurden übernommen.");
        AktualisiereStatusKachel("Profil", "aktiv", ProfilName);
        AktualisiereStationskennungAusProfil(null);
        // The German quotation marks and the optional PTT notice are part of the visible status
        // text.
        ProfilStatus = $"{erfolgsmeldung} Aktiv: „{ProfilName}“.{pttHinweis}";
        FuegeDiagnoseHinzu("Profil", "OK", erfolgsmeldung + " " + ProfilName);
    }

    /// <summary>
    /// A blank input keeps the current frequency and display untouched.
    /// </summary>
    private void UebernehmeProfilFrequenz(string frequenzEingabe)
    {
        if (string.IsNullOrWhiteSpace(frequenzEingabe))
        {
            return;
        }

        // The trimmed text is stored even if parsing then fails, so the input field shows the
        // profile value while the display shows the hint.
        FrequenzEingabe = frequenzEingabe.Trim();

        try
        {
            long hz = CatFrequenzFormatierer.ParseFrequenzHz(FrequenzEingabe);
            FrequenzAnzeige = CatFrequenzFormatierer.FormatiereHz(hz);
        }
        catch
        {
            // Any exception from parsing or formatting ends up here.
            FrequenzAnzeige = "Profilfrequenz prüfen";
        }
    }

    private void UebernehmeAudioAuswahl(FunkbrueckeProfil profil)
    {
        // A null device number keeps the current selection. A number with no matching device also
        // keeps it, through the `??` fallback.
        if (profil.AudioEingangNummer is { } eingangNummer)
        {
            AusgewaehlterAudioEingang = AudioEingaenge.FirstOrDefault(geraet => geraet.Nummer == eingangNummer) ?? AusgewaehlterAudioEingang;
        }

        if (profil.AudioAusgangNummer is { } ausgangNummer)
        {
            AusgewaehlterAudioAusgang = AudioAusgaenge.FirstOrDefault(geraet => geraet.Nummer == ausgangNummer) ?? AusgewaehlterAudioAusgang;
        }
    }

    /// <summary>
    /// Routes a finished transmit job to the right log. FB2 jobs are decoded and written to the
    /// direct field-test list, FB2L jobs produce only a diagnostic entry, and all other jobs are
    /// decoded as FB1 packets and saved to the FB1 archive.
    /// </summary>
    private void ArchiviereSendeauftrag(SendeAuftrag auftrag, string status)
    {
        // The FB2 and FB2L checks return before the FB1 decoder runs, so only the remaining jobs
        // reach the FB1 archive.
        if (IstFb2Sendeauftrag(auftrag))
        {
            if (Fb2RahmenCodec.VersucheDekodieren(auftrag.RahmenText, out Fb2Rahmen? fb2Rahmen, out string fb2Fehler) && fb2Rahmen is not null)
            {
                FuegeFb2DirektFeldtestEintrag(
                    "TX-Archiv",
                    status,
                    $"FB2-Sequenz {fb2Rahmen.Kopf.Sequenznummer} an {fb2Rahmen.Kopf.Empfaenger}, {Fb2ModusKatalog.Hole(fb2Rahmen.Kopf.Modus).AnzeigeName}, CRC {fb2Rahmen.Kopf.NutzdatenPruefsumme:X4}.");
            }
            else
            {
                FuegeDiagnoseHinzu("FB2-Archiv", "Fehler", "FB2-TX-Rahmen konnte nicht protokolliert werden: " + fb2Fehler);
            }

            return;
        }

        if (IstFb2lSendeauftrag(auftrag))
        {
            FuegeDiagnoseHinzu("FB2L-Archiv", "TX", "FB2L-Auftrag " + auftrag.Ziel + " wurde als Live-Ereignis protokolliert; kein FB1-Archivversuch nötig.");
            return;
        }

        // A frame that fails to decode is reported and not archived; nothing is thrown.
        if (!FunkbrueckePaketCodec.VersucheDekodieren(auftrag.RahmenText, out FunkbrueckePaket? paket, out string fehler) || paket is null)
        {
            FuegeDiagnoseHinzu("Archiv", "Fehler", "TX-Rahmen konnte nicht archiviert werden: " + fehler);
            return;
        }

        ArchivierePaket(paket, auftrag.RahmenText, "TX", status);
    }

    /// <summary>
    /// Writes one archive record and schedules the archive view to refresh. Storage exceptions are
    /// caught, shown in the diagnostics and the archive status, and not rethrown.
    /// </summary>
    private void ArchivierePaket(FunkbrueckePaket paket, string rahmenText, string richtung, string status)
    {
        try
        {
            // Each record gets a new GUID in "N" format (32 hex digits, no hyphens) and a UTC
            // timestamp. The frequency and mode recorded are the current display values at archive
            // time.
            _fb1ArchivSpeicher.Speichere(new Fb1ArchivEintrag(
                Guid.NewGuid().ToString("N"),
                DateTimeOffset.UtcNow,
                richtung,
                PaketTypText(paket.Typ),
                PaketPrioritaetText(paket.Prioritaet),
                paket.Sequenznummer,
                paket.Absender,
                paket.Empfaenger,
                status,
                paket.Nutzlast,
                rahmenText,
                FrequenzAnzeige,
                BetriebsartAnzeige));
            // The refresh is scheduled only after a successful save.
            PlaneMeldungsarchivAktualisierung("FB1-Meldungsarchiv wird nachgeführt.");
        }
        catch (Exception ex)
        {
            FuegeDiagnoseHinzu("Archiv", "Fehler", ex.Message);
            MeldungsarchivStatus = "Archivfehler: " + ex.Message;
        }
    }

    /// <summary>
    /// Sends one queued job through the send engine as a trial and throws unless the job ends
    /// waiting for an ACK or confirmed. A second call while a run is active throws immediately.
    /// </summary>
    private async Task SendeProbelaufAuftragAsync(ushort sequenznummer, int audioAusgangNummer)
    {
        if (_sendemotorLaeuftIntern)
        {
            throw new InvalidOperationException("Der Sendemotor ist bereits aktiv.");
        }

        // `FirstOrDefault` on the index range yields 0 when nothing matches, so the next check
        // reads the job at that index again. For example, with queue sequences [7, 9] and input 5,
        // the index is 0, 7 ≠ 5, and the call throws.
        int indexInWarteschlange = Enumerable.Range(0, Sendewarteschlange.Count)
            .FirstOrDefault(i => Sendewarteschlange[i].Sequenznummer == sequenznummer);
        // The empty-queue test comes first, so indexing never runs on an empty list.
        if (Sendewarteschlange.Count == 0 || Sendewarteschlange[indexInWarteschlange].Sequenznummer != sequenznummer)
        {
            throw new InvalidOperationException($"Sequenz {sequenznummer} liegt nicht in der Sendewarteschlange.");
        }

        // The internal flag and the bound flags are set only after validation succeeds, so a
        // rejected call leaves them unchanged.
        _sendemotorLaeuftIntern = true;
        SendemotorLaeuft = true;
        SendemotorSchaltflaechenText = "Automatik läuft ...";

        try
        {
            bool erfolgreich = await SendeAuftragMitMotorAsync(indexInWarteschlange, audioAusgangNummer);
            if (!erfolgreich)
            {
                // A failed run reports the current channel-free status text as the exception
                // message.
                throw new InvalidOperationException(KanalFreiStatus);
            }
        }
        finally
        {
            // Runs on success and on any exception: PTT is released, receive readiness is
            // restored, and the button and flags are reset.
            await SetzePttFuerSendemotorAsync(false);
            StelleRxBereitschaftNachTxHer();
            SendemotorLaeuft = false;
            SendemotorSchaltflaechenText = "Automatik prüfen";
            _sendemotorLaeuftIntern = false;
        }

        // The job is found again by sequence number rather than by the earlier index. A job that
        // is no longer in the queue gives an empty status and therefore throws.
        string statusNachAblauf = Sendewarteschlange.FirstOrDefault(auftrag => auftrag.Sequenznummer == sequenznummer)?.Status ?? "";
        // Both status checks ignore case and only need the phrase to appear somewhere in the
        // status text.
        if (!statusNachAblauf.Contains("wartet auf ACK", StringComparison.OrdinalIgnoreCase)
            && !statusNachAblauf.Contains("bestätigt", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"Sendemotor hat Sequenz {sequenznummer} nicht erfolgreich abgeschlossen: {statusNachAblauf}");
        }
    }

    /// <summary>
    /// Performs a software loopback: the frame text is modulated to samples at 48000 Hz with the
    /// current baud rate, mark and space, then demodulated with clock search, using the same RX
    /// search range and step.
    /// </summary>
    private ZweiFskDemodulationsErgebnis DemoduliereProbelaufRahmen(string rahmenText)
    {
        double[] samples = _modem.ErzeugeGerahmteAudioSamples(
            rahmenText,
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            48000);

        ZweiFskDemodulationsErgebnis demodulation = _modem.DemoduliereFb1RahmenMitTaktsuche(
            samples,
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            48000,
            null,
            RxFrequenzSuchbereichHz,
            RxFrequenzSuchschrittHz);
        // Text and quality are stored before the success check, so a failed run still shows what
        // was decoded.
        LetzterDemodulierterText = demodulation.Text;
        // Quality 0.0–1.0 becomes a rounded percentage clamped to 0–100. For example, 0.874 gives
        // 87 and 1.2 gives 100.
        LetzteSignalQualitaetProzent = (int)Math.Clamp(Math.Round(demodulation.SignalQualitaet * 100), 0, 100);

        // Success alone is not enough; a missing decoded packet also counts as a failure.
        if (!demodulation.Erfolgreich || demodulation.Paket is null)
        {
            throw new InvalidOperationException("Loopback-Demodulation fehlgeschlagen: " + demodulation.Meldung);
        }

        FuegeAudioMonitorHinzu("Loopback", "2-FSK", $"Probelaufrahmen mit Qualität {LetzteSignalQualitaetProzent} % demoduliert.");
        return demodulation;
    }

    /// <summary>
    /// Builds measurement values, rates them, and rebuilds the acceptance rows, message and status
    /// tile. A passed quality value wins. Otherwise the last quality is used only if it is above 0,
    /// so 0 % counts as no measurement: a last value of 63 gives 63, and 0 gives null.
    /// </summary>
    private StationsAbnahmeErgebnis AktualisiereStationsAbnahme(string meldung, int? rxQualitaetProzent = null)
    {
        int? rxQualitaet = rxQualitaetProzent ?? (LetzteSignalQualitaetProzent > 0 ? LetzteSignalQualitaetProzent : null);
        StationsAbnahmeMesswerte messwerte = ErzeugeStationsAbnahmeMesswerte(rxQualitaet);
        StationsAbnahmeErgebnis ergebnis = StationsAbnahmePruefung.Bewerte(messwerte);

        // The latest measurements and result are kept in fields as well as returned.
        _letzteStationsAbnahmeMesswerte = messwerte;
        _letztesStationsAbnahmeErgebnis = ergebnis;
        // The rows are cleared and fully rebuilt, one per result entry, in result order.
        StationsAbnahmeZeilen.Clear();
        foreach (StationsAbnahmeEintrag eintrag in ergebnis.Eintraege)
        {
            StationsAbnahmeZeilen.Add(
                new StationsAbnahmeZeile(
                    eintrag.Bereich,
                    StationsAbnahmeStatusKurztext(eintrag.Status),
                    eintrag.Wert,
                    eintrag.Bewertung));
        }

        StationsAbnahmeMeldung = meldung + " " + ergebnis.Meldung;
        int sperren = ergebnis.Eintraege.Count(eintrag => eintrag.Status == StationsAbnahmeStatus.Sperre);
        int warnungen = ergebnis.Eintraege.Count(eintrag => eintrag.Status == StationsAbnahmeStatus.Warnung);
        // The tile shows the overall status and counts, e.g. "2 Warn · 1 Sperre".
        AktualisiereStatusKachel("Abnahme", StationsAbnahmeStatusKurztext(ergebnis.Gesamtstatus), $"{warnungen} Warn · {sperren} Sperre");
        return ergebnis;
    }

}
