/*
 * Assembles the beta field-test start documents for the main window by chaining static factory
 * calls on FunkbrueckeFeldtestBeta, with each stage's result fed into the next. The base chain
 * runs input, radio-data check, evidence package, start check, resumption check, test mode, start
 * package, field-team checklist, release check, run and organisation check.
 * ErzeugeFeldtestBetaLage runs that chain once and hands back every stage, so later builders read
 * one consistent run. Higher builders then add the start folder, open data, start status, export
 * check and trial run, followed by start protocol, start release and procedure. Nothing is cached
 * here, and each parameterless builder rebuilds its inputs on every call.
 */
using System;
using System.Collections.Generic;
using Funkbruecke.Core.Kern;
using System.Globalization;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Runs the base chain up to the release check and turns it into a run. The line order is fixed
    /// because every stage takes earlier results as arguments, so a line moved above its inputs
    /// would not compile.
    /// </summary>
    private FunkbrueckeBetaFeldversuchDurchlauf ErzeugeFeldtestBetaFeldversuchDurchlauf()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var nachweis = ErzeugeFeldtestBetaNachweisPaket(eingang, funkdatenPruefung);
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, nachweis);
        // The resumption check reads only the input, but it must exist before the start package,
        // which takes it as an argument.
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var testmodus = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(eingang, startcheck, nachweis);
        var startpaket = ErzeugeFeldtestBetaStartpaket(eingang, startcheck, nachweis, wiederaufnahme, testmodus);
        var feldteam = ErzeugeFeldtestBetaFeldteamCheckliste(eingang, startpaket, testmodus, funkdatenPruefung);
        var releasecheck = ErzeugeFeldtestBetaReleasecheck(eingang, nachweis, startcheck, startpaket, feldteam, testmodus, funkdatenPruefung);
        return ErzeugeFeldtestBetaFeldversuchDurchlauf(startpaket, feldteam, funkdatenPruefung, releasecheck, testmodus);
    }

    /// <summary>
    /// Adds the report status and freshly built start-package export paths to the given stages.
    /// Both are read at call time, so two calls can differ if either changes in between.
    /// </summary>
    private FunkbrueckeBetaFeldversuchDurchlauf ErzeugeFeldtestBetaFeldversuchDurchlauf(
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        FunkbrueckeBetaReleasecheck releasecheck,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchDurchlauf(
            startpaket,
            feldteam,
            funkdatenPruefung,
            releasecheck,
            testmodus,
            FeldtestBerichtStatus,
            ErzeugeBetaStartpaketExportpfade());
    }

    /// <summary>
    /// Repeats the run builder's chain one stage further, so the run built here feeds the
    /// organisation check.
    /// </summary>
    private FunkbrueckeBetaV090Organisationscheck ErzeugeFeldtestBetaV090Organisationscheck()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var nachweis = ErzeugeFeldtestBetaNachweisPaket(eingang, funkdatenPruefung);
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, nachweis);
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var testmodus = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(eingang, startcheck, nachweis);
        var startpaket = ErzeugeFeldtestBetaStartpaket(eingang, startcheck, nachweis, wiederaufnahme, testmodus);
        var feldteam = ErzeugeFeldtestBetaFeldteamCheckliste(eingang, startpaket, testmodus, funkdatenPruefung);
        var releasecheck = ErzeugeFeldtestBetaReleasecheck(eingang, nachweis, startcheck, startpaket, feldteam, testmodus, funkdatenPruefung);
        var durchlauf = ErzeugeFeldtestBetaFeldversuchDurchlauf(startpaket, feldteam, funkdatenPruefung, releasecheck, testmodus);
        return ErzeugeFeldtestBetaV090Organisationscheck(startpaket, feldteam, releasecheck, durchlauf);
    }

    /// <summary>
    /// Forwards the four stages together with newly built export paths.
    /// </summary>
    private FunkbrueckeBetaV090Organisationscheck ErzeugeFeldtestBetaV090Organisationscheck(
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaReleasecheck releasecheck,
        FunkbrueckeBetaFeldversuchDurchlauf durchlauf)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeV090Organisationscheck(
            startpaket,
            feldteam,
            releasecheck,
            durchlauf,
            ErzeugeBetaStartpaketExportpfade());
    }

    /// <summary>
    /// Builds the full chain once and returns every intermediate stage as a named tuple. Callers
    /// that need several stages then take them from the same run instead of building separate
    /// copies.
    /// </summary>
    private (
        FunkbrueckeFeldtestBetaEingang Eingang,
        FunkbrueckeBetaFunkdatenPruefung FunkdatenPruefung,
        FunkbrueckeBetaNachweisPaket Nachweis,
        FunkbrueckeBetaStartcheck Startcheck,
        FunkbrueckeBetaWiederaufnahmePruefung Wiederaufnahme,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> Testmodus,
        FunkbrueckeBetaStartpaket Startpaket,
        FunkbrueckeBetaFeldteamCheckliste Feldteam,
        FunkbrueckeBetaReleasecheck Releasecheck,
        FunkbrueckeBetaFeldversuchDurchlauf Durchlauf,
        FunkbrueckeBetaV090Organisationscheck V090Organisationscheck) ErzeugeFeldtestBetaLage()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var nachweis = ErzeugeFeldtestBetaNachweisPaket(eingang, funkdatenPruefung);
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, nachweis);
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var testmodus = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(eingang, startcheck, nachweis);
        var startpaket = ErzeugeFeldtestBetaStartpaket(eingang, startcheck, nachweis, wiederaufnahme, testmodus);
        var feldteam = ErzeugeFeldtestBetaFeldteamCheckliste(eingang, startpaket, testmodus, funkdatenPruefung);
        var releasecheck = ErzeugeFeldtestBetaReleasecheck(eingang, nachweis, startcheck, startpaket, feldteam, testmodus, funkdatenPruefung);
        var durchlauf = ErzeugeFeldtestBetaFeldversuchDurchlauf(startpaket, feldteam, funkdatenPruefung, releasecheck, testmodus);
        var organisationscheck = ErzeugeFeldtestBetaV090Organisationscheck(startpaket, feldteam, releasecheck, durchlauf);
        return (eingang, funkdatenPruefung, nachweis, startcheck, wiederaufnahme, testmodus, startpaket, feldteam, releasecheck, durchlauf, organisationscheck);
    }

    /// <summary>
    /// The technical start release is built once and passed both directly and into the pre-start
    /// trial run, so both refer to the same instance.
    /// </summary>
    private FunkbrueckeBetaStartmappe ErzeugeFeldtestBetaStartmappe()
    {
        var lage = ErzeugeFeldtestBetaLage();
        var technischeStartfreigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        return FunkbrueckeFeldtestBeta.ErzeugeStartmappe(
            lage.Startpaket,
            lage.Feldteam,
            lage.Durchlauf,
            lage.V090Organisationscheck,
            lage.Releasecheck,
            FeldtestBerichtStatus,
            ErzeugeBetaStartpaketExportpfade(),
            technischeStartfreigabe,
            ErzeugeFeldtestBetaTechnikVorstartProbelauf(technischeStartfreigabe),
            ErzeugeProtokollEinfrierNachweis(),
            ErzeugeFeldtestoffenVorpruefung());
    }

    /// <summary>
    /// Optional parts default to null, so callers leave out what they have not built.
    /// ErzeugeFeldtestBetaStartmappenDokumentMitStartprotokoll later fills protocol and procedure
    /// by copying the result.
    /// </summary>
    private FunkbrueckeBetaStartmappenDokument ErzeugeFeldtestBetaStartmappenDokument(
        FunkbrueckeBetaStartmappe startmappe,
        FunkbrueckeBetaStartstatus startstatus,
        FunkbrueckeBetaOffeneFeldtestdaten offeneDaten,
        FunkbrueckeBetaExportpaketPruefung exportpaket,
        FunkbrueckeBetaProbelauf probelauf,
        FunkbrueckeBetaStartprotokoll? startprotokoll = null,
        FunkbrueckeBetaFeldversuchsAblauf? feldversuchsAblauf = null,
        FunkbrueckeBetaTechnischeStartfreigabe? technischeStartfreigabe = null,
        FunkbrueckeBetaTechnikVorstartProbelauf? technikVorstartProbelauf = null,
        FunkbrueckeProtokollEinfrierNachweis? protokollEinfrierstand = null,
        FunkbrueckeProtokollFeldtestoffenVorpruefung? feldtestoffenVorpruefung = null)
    {
        // A non-blank mesh target overrides the lead station, so " ab1cd " becomes "AB1CD". Null,
        // empty or whitespace falls back to LeitstationRufzeichen unchanged.
        var leitstationRufzeichen = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? LeitstationRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();

        // Stamps the document with the local time of this call plus the current software version,
        // own callsign, frequency display and mode display.
        return FunkbrueckeFeldtestBeta.ErzeugeStartmappenDokument(
            DateTimeOffset.Now,
            ErmittleSoftwareVersion(),
            EigenesRufzeichen,
            leitstationRufzeichen,
            FrequenzAnzeige,
            BetriebsartAnzeige,
            startmappe,
            startstatus,
            offeneDaten,
            exportpaket,
            probelauf,
            startprotokoll,
            feldversuchsAblauf,
            technischeStartfreigabe,
            technikVorstartProbelauf,
            protokollEinfrierstand,
            feldtestoffenVorpruefung);
    }

    /// <summary>
    /// Builds the document without start protocol or procedure. The start folder and open data come
    /// first because the compact start status needs both, and the trial run needs folder, status,
    /// open data, export check and test mode.
    /// </summary>
    private FunkbrueckeBetaStartmappenDokument ErzeugeFeldtestBetaStartmappenDokument()
    {
        var lage = ErzeugeFeldtestBetaLage();
        var technischeStartfreigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        var technikVorstartProbelauf = ErzeugeFeldtestBetaTechnikVorstartProbelauf(technischeStartfreigabe);
        // The freeze proof and open-test pre-check are built once and passed to both the start
        // folder and the document, so the two see the same instances.
        var protokollEinfrierstand = ErzeugeProtokollEinfrierNachweis();
        var feldtestoffenVorpruefung = ErzeugeFeldtestoffenVorpruefung();

        var startmappe = FunkbrueckeFeldtestBeta.ErzeugeStartmappe(
            lage.Startpaket,
            lage.Feldteam,
            lage.Durchlauf,
            lage.V090Organisationscheck,
            lage.Releasecheck,
            FeldtestBerichtStatus,
            ErzeugeBetaStartpaketExportpfade(),
            technischeStartfreigabe,
            technikVorstartProbelauf,
            protokollEinfrierstand,
            feldtestoffenVorpruefung);

        // Open data here use the unlinked test mode from the chain, whereas
        // ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt uses the mode linked to the start release.
        var offeneDaten = FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(
            lage.Startpaket,
            lage.Feldteam,
            lage.FunkdatenPruefung,
            lage.Releasecheck,
            lage.Testmodus,
            lage.Durchlauf,
            technikVorstartProbelauf,
            feldtestoffenVorpruefung);

        var startstatus = FunkbrueckeFeldtestBeta.ErzeugeKompaktenStartstatus(
            startmappe,
            lage.Durchlauf,
            lage.V090Organisationscheck,
            lage.Releasecheck,
            offeneDaten,
            technikVorstartProbelauf);

        var exportPruefung = ErzeugeFeldtestBetaExportpaketPruefung();
        var probelauf = FunkbrueckeFeldtestBeta.ErzeugeBetaProbelauf(
            startmappe,
            startstatus,
            offeneDaten,
            exportPruefung,
            lage.Testmodus);

        return ErzeugeFeldtestBetaStartmappenDokument(
            startmappe,
            startstatus,
            offeneDaten,
            exportPruefung,
            probelauf,
            technischeStartfreigabe: technischeStartfreigabe,
            technikVorstartProbelauf: technikVorstartProbelauf,
            protokollEinfrierstand: protokollEinfrierstand,
            feldtestoffenVorpruefung: feldtestoffenVorpruefung);
    }

    /// <summary>
    /// Builds the plain document first, then a start protocol, which through its default builds a
    /// start decision and with it another document. The start release comes from that protocol, and
    /// the procedure comes from the release.
    /// </summary>
    private FunkbrueckeBetaStartmappenDokument ErzeugeFeldtestBetaStartmappenDokumentMitStartprotokoll()
    {
        var dokument = ErzeugeFeldtestBetaStartmappenDokument();
        var startprotokoll = ErzeugeFeldtestBetaStartprotokoll();
        var startfreigabe = ErzeugeFeldtestBetaFeldversuchsStartfreigabe(startprotokoll);
        var feldversuchsAblauf = ErzeugeFeldtestBetaFeldversuchsAblauf(startfreigabe);

        // The with expression returns a copy with protocol and procedure set; the document from
        // the first line keeps both unset.
        return dokument with
        {
            Startprotokoll = startprotokoll,
            FeldversuchsAblauf = feldversuchsAblauf
        };
    }

    /// <summary>
    /// Without a document argument a fresh one is built; a caller can pass one in to cross-check
    /// exactly that instance.
    /// </summary>
    private FunkbrueckeBetaStartmappenGegenpruefung ErzeugeFeldtestBetaStartmappenGegenpruefung(
        FunkbrueckeBetaStartmappenDokument? dokument = null)
    {
        dokument ??= ErzeugeFeldtestBetaStartmappenDokument();
        // A missing procedure is rebuilt from the last stored start release, coupled test mode and
        // next work point, but only when all three are set. Otherwise the document is
        // cross-checked without a procedure, and a procedure already present is kept.
        if (dokument.FeldversuchsAblauf is null
            && _letzteFeldtestBetaFeldversuchsStartfreigabe is not null
            && _letzterFeldtestBetaGekoppelterTestmodus is not null
            && _letzterFeldtestBetaNaechsterFunkarbeitspunkt is not null)
        {
            var feldversuchsAblauf = ErzeugeFeldtestBetaFeldversuchsAblauf(
                _letzteFeldtestBetaFeldversuchsStartfreigabe,
                _letzterFeldtestBetaGekoppelterTestmodus,
                _letzterFeldtestBetaNaechsterFunkarbeitspunkt);
            dokument = dokument with { FeldversuchsAblauf = feldversuchsAblauf };
        }

        // Cross-checks the document against the report attachments, the multi-station ratings and
        // the last start-folder export.
        return FunkbrueckeFeldtestBeta.ErzeugeStartmappenGegenpruefung(
            dokument,
            ErzeugeFeldtestBerichtAnlagen(),
            ErzeugeMehrstationsBewertungen(),
            LetzterFeldtestStartmappeExport);
    }

    private FunkbrueckeFeldtestBerichtPruefung ErzeugeFeldtestBerichtPruefungFuerBetaStartentscheidung(
        FunkbrueckeBetaStartmappenGegenpruefung? startmappenGegenpruefung = null)
    {
        // Builds the cross-check only if none was handed in, which lets
        // ErzeugeFeldtestBetaStartentscheidung pass its own.
        startmappenGegenpruefung ??= ErzeugeFeldtestBetaStartmappenGegenpruefung();
        return FunkbrueckeFeldtestExport.PruefeBericht(
            ErzeugeFeldtestExportUebersicht(false, false, false, false, false, false, false),
            ErzeugeFeldtestBerichtAnlagen(),
            ErzeugeFeldtestNotizen(),
            ErzeugeFeldteamNotizen(),
            ErzeugeMehrstationsBewertungen(),
            startmappenGegenpruefung);
    }

    private FunkbrueckeBetaStartentscheidung ErzeugeFeldtestBetaStartentscheidung()
    {
        // The document and the cross-check are built separately. The cross-check receives no
        // document, so it builds its own through its null default, while folder and status come
        // from the document built here.
        var dokument = ErzeugeFeldtestBetaStartmappenDokument();
        var startmappenGegenpruefung = ErzeugeFeldtestBetaStartmappenGegenpruefung();
        // Passing the same cross-check into the report check keeps the decision and the report
        // check on one instance.
        return FunkbrueckeFeldtestBeta.ErzeugeBetaStartentscheidung(
            dokument.Startmappe,
            dokument.Startstatus,
            startmappenGegenpruefung,
            ErzeugeFeldtestBerichtPruefungFuerBetaStartentscheidung(startmappenGegenpruefung),
            ErzeugeMehrstationsBewertungen());
    }

    private FunkbrueckeBetaStartprotokoll ErzeugeFeldtestBetaStartprotokoll(
        FunkbrueckeBetaStartentscheidung? startentscheidung = null)
    {
        // Same fallback as the document builder: a trimmed, upper-cased mesh target if one is set,
        // otherwise the lead station.
        var leitstationRufzeichen = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? LeitstationRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();

        // Without a given decision, a complete new one is built, which in turn rebuilds the
        // document and the cross-check. The own callsign is passed in two argument positions.
        return FunkbrueckeFeldtestBeta.ErzeugeBetaStartprotokoll(
            startentscheidung ?? ErzeugeFeldtestBetaStartentscheidung(),
            DateTimeOffset.Now,
            EigenesRufzeichen,
            EigenesRufzeichen,
            leitstationRufzeichen);
    }

    private FunkbrueckeBetaFeldversuchsStartfreigabe ErzeugeFeldtestBetaFeldversuchsStartfreigabe(
        FunkbrueckeBetaStartprotokoll? startprotokoll = null)
    {
        // Combines the protocol with the confirmation flag and its stored time. Without a protocol
        // argument, a new protocol is built at this moment.
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsStartfreigabe(
            startprotokoll ?? ErzeugeFeldtestBetaStartprotokoll(),
            FeldtestBetaStartprotokollBestaetigt,
            _feldtestBetaStartprotokollBestaetigtAm,
            EigenesRufzeichen);
    }

    /// <summary>
    /// Open data from a fresh chain with the unlinked test mode, with the pre-start trial run taken
    /// from the parameterless overload.
    /// </summary>
    private FunkbrueckeBetaOffeneFeldtestdaten ErzeugeFeldtestBetaOffeneFeldtestdaten()
    {
        var lage = ErzeugeFeldtestBetaLage();
        var technikVorstartProbelauf = ErzeugeFeldtestBetaTechnikVorstartProbelauf();
        return FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(
            lage.Startpaket,
            lage.Feldteam,
            lage.FunkdatenPruefung,
            lage.Releasecheck,
            lage.Testmodus,
            lage.Durchlauf,
            technikVorstartProbelauf,
            ErzeugeFeldtestoffenVorpruefung());
    }

    private FunkbrueckeBetaNaechsterFunkarbeitspunkt ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt()
    {
        var lage = ErzeugeFeldtestBetaLage();
        // The start release is built first because the test mode is linked to it before the open
        // data are derived. That way the open data and the next work point see the same linked
        // mode.
        var startfreigabe = ErzeugeFeldtestBetaFeldversuchsStartfreigabe();
        var testmodus = FunkbrueckeFeldtestBeta.VerknuepfeTestmodusMitStartfreigabe(lage.Testmodus, startfreigabe);
        var offeneDaten = FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(
            lage.Startpaket,
            lage.Feldteam,
            lage.FunkdatenPruefung,
            lage.Releasecheck,
            testmodus,
            lage.Durchlauf,
            ErzeugeFeldtestBetaTechnikVorstartProbelauf(),
            ErzeugeFeldtestoffenVorpruefung());
        return ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(
            startfreigabe,
            testmodus,
            lage.FunkdatenPruefung,
            offeneDaten);
    }

    /// <summary>
    /// Static forwarder that reads no instance state, so callers holding stored stages can get a
    /// work point without rebuilding the chain.
    /// </summary>
    private static FunkbrueckeBetaNaechsterFunkarbeitspunkt ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        FunkbrueckeBetaOffeneFeldtestdaten offeneDaten)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeNaechstenFunkarbeitspunkt(
            startfreigabe,
            testmodus,
            funkdatenPruefung,
            offeneDaten);
    }

    private FunkbrueckeBetaExportpaketPruefung ErzeugeFeldtestBetaExportpaketPruefung()
    {
        // The version and the local date go into the expected EXE and PDF names. The date is
        // formatted as eight digits, year then month then day, with invariant culture so the
        // format does not depend on locale.
        var softwareVersion = ErmittleSoftwareVersion();
        var exportDatum = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        // Passes eight fixed status texts in this order; between calls, only the version and the
        // date vary.
        return FunkbrueckeFeldtestBeta.ErzeugeExportpaketPruefung(
            $"OK: FunkBruecke-v{softwareVersion}-{exportDatum}-win-x64.exe und FunkBruecke-latest-win-x64.exe vorgesehen.",
            $"OK: FunkBruecke-Bedienungsanleitung-v{softwareVersion}-{exportDatum}.pdf und latest-PDF vorgesehen.",
            $"OK: Changelog.txt enthält Version {softwareVersion}.",
            "OK: FB1-Mesh-Protokoll.md wird kopiert.",
            "OK: FB2-Uebertragung.md wird kopiert.",
            "OK: Hauptordner enthält nur aktuelle Release-Dateien.",
            "OK: Ältere EXE- und PDF-Versionen werden nach old verschoben.",
            "OK: Keine .sha256-Dateien im Downloadbereich.");
    }
}
