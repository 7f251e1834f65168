using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Timers;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Returns the last saved WAV and its check unchanged in each of these cases: no save was
    /// requested, the run is not ready, there are no samples, the recording is unchanged, or
    /// writing fails. Only a successful write replaces them.
    /// </summary>
    private (Fb2RxAudioAufnahmeDateien? Dateien, Fb2RxAudioAufnahmePruefung? Pruefung) SpeichereFb2MvpCaptureWavWennMoeglich(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf messlauf)
    {
        if (!_fb2MvpCaptureWavSpeichernAngefordert)
        {
            return (_fb2MvpLetzteCaptureWavDateien, _fb2MvpLetzteCaptureWavPruefung);
        }

        if (!messlauf.MesslaufBereit)
        {
            return (_fb2MvpLetzteCaptureWavDateien, _fb2MvpLetzteCaptureWavPruefung);
        }

        var aufzeichnung = ErzeugeFb2MvpCaptureAufzeichnung();
        if (aufzeichnung is null)
        {
            return (_fb2MvpLetzteCaptureWavDateien, _fb2MvpLetzteCaptureWavPruefung);
        }

        // Both stored results must exist for the skip. After a failed first write the same
        // recording is tried again.
        if (_fb2MvpLetzteCaptureAufzeichnungPruefsumme == aufzeichnung.AufzeichnungPruefsumme
            && _fb2MvpLetzteCaptureWavDateien is not null
            && _fb2MvpLetzteCaptureWavPruefung is not null)
        {
            return (_fb2MvpLetzteCaptureWavDateien, _fb2MvpLetzteCaptureWavPruefung);
        }

        try
        {
            // The receive counter is clamped into the ushort range, and local time is passed to
            // the store.
            var dateien = _fb2RxAudioAufnahmeSpeicher.Speichere(
                aufzeichnung,
                (ushort)Math.Clamp(_rxSequenz, 0, ushort.MaxValue),
                DateTimeOffset.Now);
            // The check reads the file back from the path that was just written.
            var pruefung = _fb2RxAudioAufnahmeSpeicher.Pruefe(dateien.WavPfad);

            _fb2MvpLetzteCaptureAufzeichnungPruefsumme = aufzeichnung.AufzeichnungPruefsumme;
            _fb2MvpLetzteCaptureWavDateien = dateien;
            _fb2MvpLetzteCaptureWavPruefung = pruefung;
            // The stored RX evaluation is reset so the new file is evaluated afresh. A null sample
            // checksum cannot equal the new check's checksum, so the evaluation runs again.
            _fb2MvpLetzteCaptureRxSamplePruefsumme = null;
            _fb2MvpLetzteCaptureWavGeladen = false;
            _fb2MvpLetzteCaptureRxRahmenErkannt = false;
            _fb2MvpLetzteCaptureRxSymboltreffer = 0;
            _fb2MvpLetzteCaptureRxSymbolabweichungen = 0;

            return (dateien, pruefung);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungStatus = $"Warnung: Capture-WAV konnte nicht geschrieben werden: {ex.Message}";
            return (_fb2MvpLetzteCaptureWavDateien, _fb2MvpLetzteCaptureWavPruefung);
        }
    }

    private Fb2SchmalbandAudioRxTestAufzeichnung? ErzeugeFb2MvpCaptureAufzeichnung()
    {
        // An empty snapshot yields null, and the caller then keeps the previous files.
        var rohsamples = ErzeugeFb2AudioRxSnapshot();
        if (rohsamples.Length == 0)
        {
            return null;
        }

        // The same 48000 is passed to SucheAudioSamples when the saved WAV is evaluated. Changing
        // one without the other makes capture and search disagree.
        return Fb2SchmalbandAudioRxTestAufzeichnungCodec.ErzeugeAufzeichnung(
            rohsamples,
            48000,
            true,
            "FB2-MVP-Capture-Messlauf");
    }

    /// <summary>
    /// Evaluates the saved WAV at most once per sample checksum. Nothing happens without a file,
    /// without a check, or when the check forbids re-evaluation.
    /// </summary>
    private void AktualisiereFb2MvpCaptureWavRxAuswertungWennMoeglich()
    {
        var dateien = _fb2MvpLetzteCaptureWavDateien;
        var pruefung = _fb2MvpLetzteCaptureWavPruefung;
        if (dateien is null || pruefung is null || !pruefung.KannErneutAusgewertetWerden)
        {
            return;
        }

        if (_fb2MvpLetzteCaptureRxSamplePruefsumme == pruefung.SamplePruefsumme)
        {
            return;
        }

        try
        {
            var aufnahme = _fb2RxAudioAufnahmeSpeicher.LadeAufzeichnung(
                dateien.WavPfad,
                "FB2-MVP-Capture-WAV-RX");
            var ergebnis = _fb2LaborUebertragung.SucheAudioSamples(
                aufnahme.Samples.ToArray(),
                ErmittleFb2LaborSuchModi(),
                _fb2LaborRxErwartung,
                48000,
                0d,
                true);
            var bestes = ergebnis.BestesErgebnis;

            _fb2MvpLetzteCaptureRxSamplePruefsumme = pruefung.SamplePruefsumme;
            _fb2MvpLetzteCaptureWavGeladen = true;
            // A frame counts as recognised only on success with a frame, a link beacon, or
            // non-blank frame text.
            _fb2MvpLetzteCaptureRxRahmenErkannt = bestes?.Erfolgreich == true
                && (bestes.Rahmen is not null || bestes.LinkBake is not null || !string.IsNullOrWhiteSpace(bestes.RahmenText));
            // With no best result, the mode field lists the modes that were searched.
            _fb2MvpLetzteCaptureRxModus = bestes?.ModusName ?? FormatiereFb2LaborModi(ErmittleFb2LaborSuchModi());
            _fb2MvpLetzteCaptureRxSymboltreffer = bestes?.SymbolAnzahl ?? 0;
            // Without a recognised frame every matched symbol counts as a deviation. For example,
            // 37 symbols give 37 deviations unrecognised and 0 recognised.
            _fb2MvpLetzteCaptureRxSymbolabweichungen = _fb2MvpLetzteCaptureRxRahmenErkannt
                ? 0
                : Math.Max(0, _fb2MvpLetzteCaptureRxSymboltreffer);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or FormatException)
        {
            _fb2MvpLetzteCaptureWavGeladen = false;
            _fb2MvpLetzteCaptureRxRahmenErkannt = false;
            _fb2MvpLetzteCaptureRxModus = $"WAV-RX offen: {ex.Message}";
            _fb2MvpLetzteCaptureRxSymboltreffer = 0;
            _fb2MvpLetzteCaptureRxSymbolabweichungen = 0;
        }
    }

    /// <summary>
    /// Looks only at the newest artefact. Both "none stored" and the listed exceptions give null.
    /// </summary>
    private Fb2MvpArtefaktWiederanalyseBilanz? LadeAktuelleFb2MvpArtefaktBilanz()
    {
        try
        {
            var letztes = _fb2MvpArtefaktSpeicher
                .LadeUebersicht(1)
                .FirstOrDefault();
            return letztes is null
                ? null
                : _fb2MvpArtefaktSpeicher.ErzeugeWiederanalyseBilanz(letztes.JsonPfad);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Each factory in this chain builds its predecessor only when the argument is null. A caller
    /// that already holds a step passes it in, so the step is not rebuilt and everything stays
    /// based on one instance.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback ErzeugeFeldtestBetaFolgebelegFb2MvpAudioLoopback(
        FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung? pruefung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioLoopback(
            pruefung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpAudioPttPruefung());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer ErzeugeFeldtestBetaFolgebelegFb2MvpSamplepuffer(
        FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback? loopback = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpSamplepuffer(
            loopback ?? ErzeugeFeldtestBetaFolgebelegFb2MvpAudioLoopback());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis ErzeugeFeldtestBetaFolgebelegFb2MvpRxLaborereignis(
        FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer? samplepuffer = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpRxLaborereignis(
            samplepuffer ?? ErzeugeFeldtestBetaFolgebelegFb2MvpSamplepuffer());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg ErzeugeFeldtestBetaFolgebelegFb2MvpArtefaktbeleg(
        FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis? laborereignis = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpArtefaktbeleg(
            laborereignis ?? ErzeugeFeldtestBetaFolgebelegFb2MvpRxLaborereignis());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufAbhakplan ErzeugeFeldtestBetaFolgebelegFeldlaufAbhakplan(
        FunkbrueckeBetaStartprotokoll? startprotokoll = null,
        FunkbrueckeBetaFolgebelegFeldlaufErfassung? erfassung = null,
        FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung? kopplung = null)
    {
        // Resolved first so the coupling is built from the same start protocol that goes into the
        // plan.
        startprotokoll ??= ErzeugeFeldtestBetaStartprotokoll();
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbhakplan(
            startprotokoll,
            erfassung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufErfassung(),
            kopplung ?? ErzeugeFeldtestBetaFolgebelegFb2StartprotokollKopplung(startprotokoll));
    }

    private FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisVorbereitung(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakplan? abhakplan = null,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt? arbeitspunkt = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisVorbereitung(
            abhakplan ?? ErzeugeFeldtestBetaFolgebelegFeldlaufAbhakplan(),
            arbeitspunkt ?? ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(),
            FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich(
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung? vorbereitung = null,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? bewertungen = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisAbgleich(
            vorbereitung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisVorbereitung(),
            bewertungen ?? ErzeugeMehrstationsBewertungen());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufStartauftrag ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakplan? abhakplan = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung? vorbereitung = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich? abgleich = null,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt? arbeitspunkt = null)
    {
        // The order follows the dependencies: the preparation needs the plan and work point, and
        // the comparison needs the preparation. Passing each step on keeps all four based on the
        // same objects.
        abhakplan ??= ErzeugeFeldtestBetaFolgebelegFeldlaufAbhakplan();
        arbeitspunkt ??= ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt();
        vorbereitung ??= ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisVorbereitung(abhakplan, arbeitspunkt);
        abgleich ??= ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich(vorbereitung);

        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufStartauftrag(
            abhakplan,
            vorbereitung,
            abgleich,
            arbeitspunkt);
    }

    private FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg ErzeugeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag? startauftrag = null,
        string? technischeHorchfensterFreigabe = null,
        string? letzterHorchfensterStatus = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufHorchfensterbeleg(
            startauftrag ?? ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag(),
            technischeHorchfensterFreigabe ?? ErzeugeFb1HorchfensterStartfreigabeStatus(),
            letzterHorchfensterStatus ?? Fb1HorchfensterStatus);
    }

    private FunkbrueckeBetaFolgebelegFeldlaufSendebeleg ErzeugeFeldtestBetaFolgebelegFeldlaufSendebeleg(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag? startauftrag = null,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg? horchfensterbeleg = null,
        string? letzterPaketRahmen = null,
        string? sendemotorStatus = null)
    {
        // The listening window record is built from this same start order.
        startauftrag ??= ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag();
        horchfensterbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(startauftrag);

        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufSendebeleg(
            startauftrag,
            horchfensterbeleg,
            letzterPaketRahmen ?? LetzterPaketRahmen,
            sendemotorStatus ?? SendemotorStatus);
    }

    private FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg ErzeugeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg(
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg? sendebeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich? nachweisAbgleich = null,
        FunkbrueckeBetaNachversuchAuswertung? nachversuch = null)
    {
        // When omitted, the proof comparison and the follow-up evaluation are built on their own,
        // not from the given send record.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachlaufbeleg(
            sendebeleg ?? ErzeugeFeldtestBetaFolgebelegFeldlaufSendebeleg(),
            nachweisAbgleich ?? ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich(),
            nachversuch ?? ErzeugeFeldtestBetaNachversuchAuswertung());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag? startauftrag = null,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg? horchfensterbeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg? sendebeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg? nachlaufbeleg = null)
    {
        // These three steps share one start order. The follow-up record below is then built from
        // this send record.
        startauftrag ??= ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag();
        horchfensterbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(startauftrag);
        sendebeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufSendebeleg(startauftrag, horchfensterbeleg);

        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussentscheidung(
            startauftrag,
            horchfensterbeleg,
            sendebeleg,
            nachlaufbeleg ?? ErzeugeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg(sendebeleg));
    }

    private FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit(
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung? entscheidung = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich? nachweisAbgleich = null,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussNacharbeit(
            entscheidung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung(),
            nachweisAbgleich ?? ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich(),
            funkdatenPruefung ?? ErzeugeFeldtestBetaFunkdatenPruefung());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussprotokoll(
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung? entscheidung = null,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit? nacharbeit = null)
    {
        // The decision is resolved first so the follow-up work is derived from it. Reports go to
        // the "feldtest-berichte" folder under the data folder and carry local time.
        entscheidung ??= ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung();
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussprotokoll(
            entscheidung,
            nacharbeit ?? ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit(entscheidung),
            DateTimeOffset.Now,
            EigenesRufzeichen,
            Path.Combine(ErmittleDatenOrdner(), "feldtest-berichte"));
    }

    private FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll ErzeugeFeldtestBetaFolgebelegFeldlaufPraxisprotokoll(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag? startauftrag = null,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg? horchfensterbeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg? sendebeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg? nachlaufbeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung? entscheidung = null,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit? nacharbeit = null,
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll? abschlussprotokoll = null)
    {
        // The full chain is built in dependency order, each step from its predecessors, so the
        // practice protocol sees one consistent set.
        startauftrag ??= ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag();
        horchfensterbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(startauftrag);
        sendebeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufSendebeleg(startauftrag, horchfensterbeleg);
        nachlaufbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg(sendebeleg);
        entscheidung ??= ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung(
            startauftrag,
            horchfensterbeleg,
            sendebeleg,
            nachlaufbeleg);
        nacharbeit ??= ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit(entscheidung);

        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufPraxisprotokoll(
            startauftrag,
            horchfensterbeleg,
            sendebeleg,
            nachlaufbeleg,
            entscheidung,
            nacharbeit,
            abschlussprotokoll ?? ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussprotokoll(entscheidung, nacharbeit));
    }

    private FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske ErzeugeFeldtestBetaFolgebelegFeldlaufLiveBedienmaske(
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag? startauftrag = null,
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg? horchfensterbeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg? sendebeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg? nachlaufbeleg = null,
        FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll? praxisprotokoll = null)
    {
        // The same chain is built as for the practice protocol, and that protocol is then made
        // from these four steps.
        startauftrag ??= ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag();
        horchfensterbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(startauftrag);
        sendebeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufSendebeleg(startauftrag, horchfensterbeleg);
        nachlaufbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg(sendebeleg);
        praxisprotokoll ??= ErzeugeFeldtestBetaFolgebelegFeldlaufPraxisprotokoll(
            startauftrag,
            horchfensterbeleg,
            sendebeleg,
            nachlaufbeleg);

        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveBedienmaske(
            startauftrag,
            horchfensterbeleg,
            sendebeleg,
            nachlaufbeleg,
            praxisprotokoll);
    }

    private FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen ErzeugeFeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen(
        FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske? liveBedienmaske = null,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg? nachlaufbeleg = null)
    {
        // Resolved first and passed to the control mask too, so the mask and the sheet share one
        // follow-up record.
        nachlaufbeleg ??= ErzeugeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg();
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveErfassungsbogen(
            liveBedienmaske ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveBedienmaske(nachlaufbeleg: nachlaufbeleg),
            nachlaufbeleg);
    }

    private FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung ErzeugeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung(
        FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen? liveErfassungsbogen = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveRueckfuehrung(
            liveErfassungsbogen ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen(),
            FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(
        FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung? liveRueckfuehrung = null)
    {
        // Used twice below, so it is resolved once to keep both uses on the same object.
        liveRueckfuehrung ??= ErzeugeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung();
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveUebernahme(
            liveRueckfuehrung,
            ErmittleMehrstationsErgebnisFuerLiveUebernahme(liveRueckfuehrung));
    }
}
