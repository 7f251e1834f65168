/*
 * Builds the field-test beta documents of the start run as a chain, in which each stage is made
 * from its predecessor by a static factory on FunkbrueckeFeldtestBeta. Each builder takes its
 * predecessor as an optional argument. When that argument is null, the builder creates the
 * predecessor itself with defaults, so one call on a late stage rebuilds every earlier stage from
 * current view-model state. Multi-station results come either freshly from the selected case or
 * from the _mehrstationsFeldtestErgebnisse dictionary, and the follow-up checklist also reads
 * _feldtestBetaLiveNachversuchErledigteQuellen. The start package, field-team checklist and
 * release check each build input, radio-data check, evidence package, start check, resume check
 * and test mode in one fixed order, so their parts share the same instances.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Resolves the multi-station result for a live takeover in three steps. If there is no case
    /// number, it returns null. If the currently selected case has that number, it computes a fresh
    /// result from the selection, so the live state takes precedence over a stored one. Otherwise
    /// it returns the stored result for that number, or null when none was stored.
    /// </summary>
    private FunkbrueckeMehrstationsFeldtestErgebnis ErmittleMehrstationsErgebnisFuerLiveUebernahme(FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung rueckfuehrung)
    {
        if (rueckfuehrung.MehrstationsFallNummer is not { } fallNummer)
        {
            return null;
        }

        // The null-conditional yields null when nothing is selected, and null never equals the
        // case number, so the stored lookup is used in that case.
        if (AusgewaehlterFeldtestMehrstationsFall?.FallNummer == fallNummer)
        {
            return ErzeugeAktuellesMehrstationsErgebnis(AusgewaehlterFeldtestMehrstationsFall);
        }

        return _mehrstationsFeldtestErgebnisse.TryGetValue(fallNummer, out var ergebnis) ? ergebnis : null;
    }

    /// <summary>
    /// Builds the storage check for a live takeover, creating the takeover from current state when
    /// none is passed. The test case stays null when the takeover has no case number or when no
    /// generated case has that number, and it is passed on as null.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme liveUebernahme = null)
    {
        var uebernahme = liveUebernahme ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme();
        FunkbrueckeMehrstationsFeldtestfall fall = null;
        if (uebernahme.MehrstationsFallNummer is { } fallNummer)
        {
            // The case list is generated anew on every call, so cases are matched only by Nummer,
            // and the first match wins.
            fall = FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle()
                .FirstOrDefault(fall => fall.Nummer == fallNummer);
        }

        // The start release is built fresh here on each call instead of being taken from the
        // takeover.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveSpeicherpruefung(
            uebernahme,
            fall,
            ErmittleMehrstationsErgebnisFuerLiveSpeicherpruefung(uebernahme),
            ErzeugeFeldtestBetaFeldversuchsStartfreigabe());
    }

    /// <summary>
    /// Uses the same resolution as for the live takeover: a matching selected case takes precedence
    /// over the stored result, so the storage check works against the live selection when it fits.
    /// </summary>
    private FunkbrueckeMehrstationsFeldtestErgebnis ErmittleMehrstationsErgebnisFuerLiveSpeicherpruefung(FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme uebernahme)
    {
        if (uebernahme.MehrstationsFallNummer is not { } fallNummer)
        {
            return null;
        }

        if (AusgewaehlterFeldtestMehrstationsFall?.FallNummer == fallNummer)
        {
            return ErzeugeAktuellesMehrstationsErgebnis(AusgewaehlterFeldtestMehrstationsFall);
        }

        return _mehrstationsFeldtestErgebnisse.TryGetValue(fallNummer, out var ergebnis) ? ergebnis : null;
    }

    /// <summary>
    /// Builds the final comparison. When only the takeover is passed, the storage check is derived
    /// from that same takeover, so both refer to the same case. When both arguments are passed,
    /// they are used exactly as given. Unlike the storage check, the result handed over here comes
    /// only from the stored results, never from the live selection.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme liveUebernahme = null, FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung liveSpeicherpruefung = null)
    {
        var uebernahme = liveUebernahme ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme();
        var speicherpruefung = liveSpeicherpruefung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(uebernahme);

        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveAbschlussabgleich(
            uebernahme,
            speicherpruefung,
            ErmittleGespeichertesMehrstationsErgebnisFuerLiveAbschlussabgleich(uebernahme));
    }

    /// <summary>
    /// From here on each builder follows one pattern: a null predecessor is replaced by building it
    /// with defaults, so a call with no argument rebuilds every earlier stage, back to the live
    /// takeover.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(
        FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich liveAbschlussabgleich = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveNachversuchauftrag(
            liveAbschlussabgleich ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich());
    }

    /// <summary>
    /// The checklist also receives _feldtestBetaLiveNachversuchErledigteQuellen. The same follow-up
    /// order can therefore give different checklists as that shared set changes between calls.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag liveNachversuchauftrag = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveNachversuchAbhakliste(
            liveNachversuchauftrag ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(),
            _feldtestBetaLiveNachversuchErledigteQuellen);
    }

    private FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste liveNachversuchAbhakliste = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(
            liveNachversuchAbhakliste ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste());
    }

    /// <summary>
    /// Assembles the start-run package from five parts. Missing parts are built in a chain: the
    /// practice start first, then the real-trial preparation from that start's protocol, then the
    /// run card from that preparation. Passing only praxisstart therefore keeps all three
    /// consistent. The recheck and the export package check are built independently when missing.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufPaket ErzeugeFeldtestBetaFeldversuchStartlaufPaket(
        FunkbrueckeBetaPraxisstart praxisstart = null,
        FunkbrueckeBetaEchterVersuchVorbereitung echterVersuch = null,
        FunkbrueckeBetaVersuchslaufkarte laufkarte = null,
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung nachpruefung = null,
        FunkbrueckeBetaExportpaketPruefung exportpaket = null)
    {
        var beta = praxisstart ?? ErzeugeFeldtestBetaPraxisstart();
        // The protocol of beta is created only when echterVersuch is null, because the ?? operator
        // does not evaluate its right side otherwise.
        var versuch = echterVersuch ?? ErzeugeFeldtestBetaEchterVersuchVorbereitung(ErzeugeFeldtestBetaPraxisstartProtokoll(beta));
        var karte = laufkarte ?? ErzeugeFeldtestBetaVersuchslaufkarte(versuch);
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufPaket(
            beta,
            versuch,
            karte,
            nachpruefung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(),
            exportpaket ?? ErzeugeFeldtestBetaExportpaketPruefung());
    }

    private FunkbrueckeBetaFeldversuchStartlaufCheckliste ErzeugeFeldtestBetaFeldversuchStartlaufCheckliste(
        FunkbrueckeBetaFeldversuchStartlaufPaket paket = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufCheckliste(paket ?? ErzeugeFeldtestBetaFeldversuchStartlaufPaket());
    }

    /// <summary>
    /// Builds the start-run protocol at the current time, with EigenesRufzeichen given for both of
    /// the two callsign arguments.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufProtokoll ErzeugeFeldtestBetaFeldversuchStartlaufProtokoll(
        FunkbrueckeBetaFeldversuchStartlaufCheckliste checkliste = null)
    {
        // The tour target is MeshZielRufzeichen trimmed and upper-cased, for example " abc "
        // becomes "ABC". A null, empty or whitespace-only value falls back to
        // LeitstationRufzeichen, which is passed without trimming or case change.
        var touren = MeshZielRufzeichen;
        if (string.IsNullOrWhiteSpace(touren))
        {
            touren = LeitstationRufzeichen;
        }
        else
        {
            touren = touren.Trim().ToUpperInvariant();
        }

        // C# evaluates arguments left to right, so a missing checklist, and the whole chain behind
        // it, is built before DateTimeOffset.Now is read for this stage.
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufProtokoll(
            checkliste ?? ErzeugeFeldtestBetaFeldversuchStartlaufCheckliste(),
            DateTimeOffset.Now,
            EigenesRufzeichen,
            EigenesRufzeichen,
            touren);
    }

    private FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich ErzeugeFeldtestBetaFeldversuchStartlaufNachweisabgleich(
        FunkbrueckeBetaFeldversuchStartlaufProtokoll protokoll = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufNachweisabgleich(
            protokoll ?? ErzeugeFeldtestBetaFeldversuchStartlaufProtokoll());
    }

    /// <summary>
    /// This stage and every later one reads DateTimeOffset.Now only after its predecessor has been
    /// built. In a chain built from scratch, each stage's time is therefore taken after the times
    /// of all earlier stages.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag ErzeugeFeldtestBetaFeldversuchStartlaufAbgabeauftrag(
        FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich nachweisabgleich = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufAbgabeauftrag(
            nachweisabgleich ?? ErzeugeFeldtestBetaFeldversuchStartlaufNachweisabgleich(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The feedback order is made only from the submission order, so any change to earlier stages
    /// reaches it only through a rebuild of that order.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag ErzeugeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag(
        FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag abgabeauftrag = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufRueckmeldeauftrag(
            abgabeauftrag ?? ErzeugeFeldtestBetaFeldversuchStartlaufAbgabeauftrag(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The capture form is stamped separately from the feedback order it is built on, so the two
    /// times can differ.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen ErzeugeFeldtestBetaFeldversuchStartlaufErfassungsbogen(
        FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag rueckmeldeauftrag = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufErfassungsbogen(
            rueckmeldeauftrag ?? ErzeugeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// Without an argument this rebuilds the capture form and every stage before it, and it reads
    /// the clock again at each stage.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung ErzeugeFeldtestBetaFeldversuchStartlaufErfassungspruefung(
        FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen bogen = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufErfassungspruefung(
            bogen ?? ErzeugeFeldtestBetaFeldversuchStartlaufErfassungsbogen(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// Each call without an argument yields new time stamps across the whole chain, even if no
    /// view-model state changed in between.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmehilfe(
        FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung pruefung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmehilfe(
            pruefung ?? ErzeugeFeldtestBetaFeldversuchStartlaufErfassungspruefung(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The takeover check takes only the takeover aid; earlier stages reach it solely through that
    /// object.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmepruefung(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe hilfe = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmepruefung(
            hilfe ?? ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmehilfe(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// A passed check is used as it is. Only a null argument triggers the rebuild of the takeover
    /// aid and of the stages before it.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung pruefung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmeauftrag(
            pruefung ?? ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmepruefung(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The takeover feedback is built from the takeover order and stamped with its own current
    /// time.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag auftrag = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmerueckmeldung(
            auftrag ?? ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The follow-up release sits between the takeover feedback and the follow-up start order.
    /// Building it with no argument runs the chain back through the start-run protocol to the
    /// practice start.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe ErzeugeFeldtestBetaFeldversuchStartlaufFolgefreigabe(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung rueckmeldung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgefreigabe(
            rueckmeldung ?? ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The follow-up start order is the first stage of the follow-up run, and every later follow-up
    /// stage depends on it.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag(
        FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe freigabe = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufStartauftrag(
            freigabe ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgefreigabe(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The follow-up run passes through listening-window record, send release, send record and
    /// after-run record in that fixed order, each made only from its direct predecessor.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag auftrag = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufHorchfensterbeleg(
            auftrag ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The send release is built from the listening-window record, so a send release always has
    /// such a record behind it.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg beleg = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufSendefreigabe(
            beleg ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The send record is built from the send release and stamped with its own current time.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe freigabe = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufSendebeleg(
            freigabe ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The after-run record is built from the send record, which in turn rebuilds the send release
    /// when it is missing.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg beleg = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufNachlaufbeleg(
            beleg ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The closing decision is built from the after-run record, so it covers the full follow-up run
    /// before it.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg beleg = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufAbschlussentscheidung(
            beleg ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// The closing follow-up work is the last stage. A call without an argument is the deepest
    /// rebuild in this chain: it reads view-model state and the clock anew for every stage.
    /// </summary>
    private FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung entscheidung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
            entscheidung ?? ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(),
            DateTimeOffset.Now);
    }

    /// <summary>
    /// Unlike the two lookups above, this one ignores the selected case. It returns only a stored
    /// result, or null when the takeover has no case number or nothing is stored under it.
    /// </summary>
    private FunkbrueckeMehrstationsFeldtestErgebnis ErmittleGespeichertesMehrstationsErgebnisFuerLiveAbschlussabgleich(FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme uebernahme)
    {
        if (uebernahme.MehrstationsFallNummer is not { } fallNummer)
        {
            return null;
        }

        return _mehrstationsFeldtestErgebnisse.TryGetValue(fallNummer, out var ergebnis) ? ergebnis : null;
    }

    /// <summary>
    /// Builds the beta checklist from an input that is created anew on each call.
    /// </summary>
    private IReadOnlyList<FunkbrueckeFeldtestBetaCheckpunkt> ErzeugeFeldtestBetaCheckpunkte()
    {
        return FunkbrueckeFeldtestBeta.ErzeugeCheckliste(ErzeugeFeldtestBetaEingang());
    }

    /// <summary>
    /// Checks real radio traces against the multi-station evaluations as they are computed at the
    /// time of the call.
    /// </summary>
    private FunkbrueckeBetaFunkdatenPruefung ErzeugeFeldtestBetaFunkdatenPruefung()
    {
        return FunkbrueckeFeldtestBeta.PruefeEchteFunkspuren(ErzeugeMehrstationsBewertungen());
    }

    /// <summary>
    /// Builds the parts in dependency order. The evidence package needs the input and the
    /// radio-data check, the start check needs the package, and the test mode needs the input,
    /// start check and package. The resume check needs only the input.
    /// </summary>
    private FunkbrueckeBetaStartpaket ErzeugeFeldtestBetaStartpaket()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var paket = ErzeugeFeldtestBetaNachweisPaket(eingang, funkdatenPruefung);
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, paket);
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var testmodus = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(eingang, startcheck, paket);
        return ErzeugeFeldtestBetaStartpaket(eingang, startcheck, paket, wiederaufnahme, testmodus);
    }

    private FunkbrueckeBetaStartpaket ErzeugeFeldtestBetaStartpaket(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaStartcheck startcheck,
        FunkbrueckeBetaNachweisPaket paket,
        FunkbrueckeBetaWiederaufnahmePruefung wiederaufnahme,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        // Same target rule as in the start-run protocol: the trimmed, upper-cased mesh target,
        // otherwise the lead station callsign unchanged.
        var ziel = MeshZielRufzeichen;
        if (string.IsNullOrWhiteSpace(ziel))
        {
            ziel = LeitstationRufzeichen;
        }
        else
        {
            ziel = ziel.Trim().ToUpperInvariant();
        }

        var softwareVersion = ErmittleSoftwareVersion();
        // The source line interpolates software version, own callsign, target and report stations;
        // with target "ABC" it contains "Ziel ABC".
        var berichtsquelle = $"Software {softwareVersion}, eigene Station {EigenesRufzeichen}, Ziel {ziel}, Berichtsstationen {FeldtestBerichtBeteiligteStationen}.";
        var betriebsart = ErzeugeFrequenzStartcheckStatus();
        // String interpolation formats the power value with the current culture, so the decimal
        // separator can vary between systems.
        var frequenzUndProfil = $"{betriebsart} Betriebsart {BetriebsartAnzeige}, Profil {ProfilName}, Leistung {SendeleistungWatt} W.";
        // The safety text is fixed and does not depend on any setting.
        var sicherheit = "Abbruchwort STOPP, Not-Aus sichtbar, PTT-Sicherheit aktiv, Kanalprüfung und FB1-Horchfenster vor jeder Aussendung.";
        // The schedule is derived from the same test mode that is passed on to the factory, so
        // both describe the same steps.
        var zeitplan = ErzeugeBetaStartpaketZeitplan(testmodus);
        var exportpfade = ErzeugeBetaStartpaketExportpfade();
        return FunkbrueckeFeldtestBeta.ErzeugeStartpaket(
            eingang,
            startcheck,
            paket,
            wiederaufnahme,
            testmodus,
            berichtsquelle,
            frequenzUndProfil,
            sicherheit,
            zeitplan,
            exportpfade);
    }

    /// <summary>
    /// Repeats the start-package sequence so that the checklist and the start package it receives
    /// are built from the same input, test mode and radio-data check instances.
    /// </summary>
    private FunkbrueckeBetaFeldteamCheckliste ErzeugeFeldtestBetaFeldteamCheckliste()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var paket = ErzeugeFeldtestBetaNachweisPaket(eingang, funkdatenPruefung);
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, paket);
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var testmodus = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(eingang, startcheck, paket);
        var startpaket = ErzeugeFeldtestBetaStartpaket(eingang, startcheck, paket, wiederaufnahme, testmodus);
        return ErzeugeFeldtestBetaFeldteamCheckliste(eingang, startpaket, testmodus, funkdatenPruefung);
    }

    /// <summary>
    /// Builds each earlier part once and passes the same instances on, so all parts the release
    /// check compares come from one pass instead of separate rebuilds.
    /// </summary>
    private FunkbrueckeBetaReleasecheck ErzeugeFeldtestBetaReleasecheck()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var paket = ErzeugeFeldtestBetaNachweisPaket(eingang, funkdatenPruefung);
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, paket);
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var testmodus = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(eingang, startcheck, paket);
        var startpaket = ErzeugeFeldtestBetaStartpaket(eingang, startcheck, paket, wiederaufnahme, testmodus);
        var feldteam = ErzeugeFeldtestBetaFeldteamCheckliste(eingang, startpaket, testmodus, funkdatenPruefung);
        return ErzeugeFeldtestBetaReleasecheck(eingang, paket, startcheck, startpaket, feldteam, testmodus, funkdatenPruefung);
    }

    /// <summary>
    /// The radio-data check defaults to null and is passed through as given; it is not rebuilt here
    /// when it is missing. The report status is read from FeldtestBerichtStatus at call time, and
    /// the export paths are computed again.
    /// </summary>
    private FunkbrueckeBetaReleasecheck ErzeugeFeldtestBetaReleasecheck(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaNachweisPaket paket,
        FunkbrueckeBetaStartcheck startcheck,
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung = null)
    {
        var berichtStatus = FeldtestBerichtStatus;
        var exportpfade = ErzeugeBetaStartpaketExportpfade();
        return FunkbrueckeFeldtestBeta.ErzeugeReleasecheck(
            eingang,
            startpaket,
            feldteam,
            paket,
            startcheck,
            testmodus,
            berichtStatus,
            exportpfade,
            funkdatenPruefung);
    }
}
