/*
 * Builds and checks a lab round-trip status for a narrowband sample plan without a sound card.
 * ErzeugeStatus runs the plan through an audio-RX chain (snapshot, sync, training, symbol windows,
 * sampling, demapper, data and payload recovery) and, separately, through a loopback chain. It
 * then feeds both into diagnostics, a path selection, a payload handover, a lab acceptance, a
 * shadow acceptance, a processing candidate and a chain event. Each result becomes a stage entry
 * with its own CRC-16, and one status checksum covers all component checksums, the overall flag
 * and the stage checksums. PruefeStatus recomputes those counts, texts and checksums from a stored
 * status and hands each component to its own checker. All checksums use big-endian integers and
 * length-prefixed UTF-8 text, so field order is part of the format.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Stufenübergreifender Laborstatus für den internen SB-R-Rundlauf ohne Soundkarte.
/// Der Status prüft Block-, FEC-/Interleaver- sowie Symbolpläne inklusive Rücktransport bis zur Nutzdatenstufe.
/// </summary>
public static class Fb2SchmalbandRundlauf
{
    /// <summary>
    /// Erzeugt den vollständigen internen RX-Rundlauf unter Verwendung der Laborquelle an der RX-Übergabegrenze.
    /// </summary>
    public static Fb2SchmalbandRundlaufStatus ErzeugeStatus(Fb2SchmalbandSamplePlan samplePlan)
    {
        // Passes no candidate source, so the full overload later falls back to the lab source.
        return ErzeugeStatus(samplePlan, null);
    }

    /// <summary>
    /// Erzeugt den vollständigen internen RX-Rundlauf an der gemeinsamen RX-Übergabegrenze.
    /// <paramref name="audioRxKandidatenQuelle"/> bleibt bewusst gesperrt, bis der Auffangpfad einen echten
    /// Sampleablauf mit aktiver Vorbereitung, Synchronisation, Trainingsauswertung und ausreichender Kapazität liefert.
    /// </summary>
    public static Fb2SchmalbandRundlaufStatus ErzeugeStatus(Fb2SchmalbandSamplePlan samplePlan, Fb2SchmalbandAudioRxKandidatenQuelle? audioRxKandidatenQuelle)
    {
        // Passes no test recording, so the full overload later derives a metadata recording from
        // the chosen source.
        return ErzeugeStatus(samplePlan, audioRxKandidatenQuelle, null);
    }


    /// <summary>
    /// Erzeugt den vollständigen internen RX-Rundlauf an der gemeinsamen RX-Übergabegrenze.
    /// <paramref name="audioRxKandidatenQuelle"/> bleibt bewusst gesperrt, bis der Auffangpfad einen echten
    /// Sampleablauf mit aktiver Vorbereitung, Synchronisation, Trainingsauswertung und ausreichender Kapazität liefert.
    /// <paramref name="audioRxTestAufzeichnung"/> transportiert ausschließlich aktuelle Metadaten des reinen Auffangpfads.
    /// </summary>
    public static Fb2SchmalbandRundlaufStatus ErzeugeStatus(
        Fb2SchmalbandSamplePlan samplePlan,
        Fb2SchmalbandAudioRxKandidatenQuelle? audioRxKandidatenQuelle,
        Fb2SchmalbandAudioRxTestAufzeichnung? audioRxTestAufzeichnung)
    {
        // A null plan throws here, and a plan with no blocks is rejected next, so every later
        // stage sees at least one sample block.
        ArgumentNullException.ThrowIfNull(samplePlan);
        if (samplePlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Der SB-R-Rundlaufstatus benötigt mindestens einen Sampleblock.", nameof(samplePlan));
        }

        // The single source chosen here is reused for the shadow chain, the fallback test
        // recording and the shadow acceptance, so all three refer to the same source.
        var quelle = audioRxKandidatenQuelle ?? Fb2SchmalbandAudioRxKandidatenQuelleCodec.ErzeugeLaborQuelle();
        // Audio-RX chain: each step takes the previous step's result, so this order cannot be
        // rearranged. The sync step gets null as its second argument, and training gets the fixed
        // values 100 and 20.
        var audioRxSnapshot = Fb2SchmalbandAudioRxVorstufe.ErzeugeSnapshot(samplePlan);
        var audioRxSyncTreffer = Fb2SchmalbandAudioRxSynchronisation.ErzeugeTreffer(audioRxSnapshot, null);
        var audioRxTrainingAuswertung = Fb2SchmalbandAudioRxTraining.ErzeugeAuswertung(audioRxSyncTreffer, 100, 20);
        var audioRxSymbolfensterPlan = Fb2SchmalbandAudioRxSymbolfensterPlaner.ErzeugePlan(audioRxTrainingAuswertung);
        var audioRxSymbolAbtastPlan = Fb2SchmalbandAudioRxSymbolAbtastPlaner.ErzeugePlan(audioRxSymbolfensterPlan);
        var audioRxDemapperPlan = Fb2SchmalbandAudioRxDemapper.ErzeugePlan(audioRxSymbolAbtastPlan);
        var audioRxDatenPlan = Fb2SchmalbandAudioRxDatenRuecklauf.ErzeugePlan(audioRxDemapperPlan);
        var audioRxNutzdatenPlan = Fb2SchmalbandAudioRxNutzdatenRueckgewinnung.ErzeugePlan(audioRxDatenPlan);
        // The loopback chain starts again from the sample plan itself rather than from any
        // audio-RX result, so the two chains run side by side.
        var loopbackPlan = Fb2SchmalbandLoopback.ErzeugeLoopback(samplePlan);
        var datenPlan = Fb2SchmalbandLoopbackDatenRueckabbildung.ErzeugeDatenplan(loopbackPlan);
        var nutzdatenPlan = Fb2SchmalbandLoopbackNutzdatenRueckgewinnung.ErzeugeNutzdatenplan(datenPlan);
        // The shadow chain pairs the candidate source with the audio-RX payload plan; the test
        // evaluation below then combines it with a recording.
        var audioRxSchattenKette = Fb2SchmalbandAudioRxSchattenKetteCodec.ErzeugeKette(quelle, audioRxNutzdatenPlan);
        // A caller-supplied recording takes precedence; without one, a metadata-only recording is
        // derived from the source picked above.
        var audioRxTestAuswertung = Fb2SchmalbandAudioRxTestAuswertungCodec.ErzeugeAuswertung(
            audioRxTestAufzeichnung ?? Fb2SchmalbandAudioRxTestAufzeichnungCodec.ErzeugeMetadatenAufzeichnung(quelle),
            audioRxSchattenKette);
        // Diagnostic chain: sample decisions, softbits, demapper, data return and FEC/payload
        // diagnostics each consume the previous plan.
        var audioRxSampleEntscheidungen = Fb2SchmalbandAudioRxSampleEntscheidungsCodec.ErzeugePlan(audioRxTestAuswertung);
        var audioRxSoftbitDiagnose = Fb2SchmalbandAudioRxSoftbitDiagnoseCodec.ErzeugePlan(audioRxSampleEntscheidungen);
        var audioRxDemapperDiagnose = Fb2SchmalbandAudioRxDemapperDiagnoseCodec.ErzeugePlan(audioRxSoftbitDiagnose);
        var audioRxDatenRuecklaufDiagnose = Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseCodec.ErzeugePlan(audioRxDemapperDiagnose);
        var audioRxFecNutzdatenDiagnose = Fb2SchmalbandAudioRxFecNutzdatenDiagnoseCodec.ErzeugePlan(audioRxDatenRuecklaufDiagnose);
        // The selection weighs the audio-RX payload plan against the loopback payload plan and the
        // FEC/payload diagnosis, with a fixed false flag as last argument.
        var rxUebergabeAuswahl = Fb2SchmalbandRxUebergabeAuswahlCodec.ErzeugeAuswahl(audioRxNutzdatenPlan, nutzdatenPlan, audioRxFecNutzdatenDiagnose, false);
        // The handover always takes its bytes from the loopback payload plan; the selection only
        // gates readiness and supplies the source checksum.
        var rxUebergabe = ErzeugeRxUebergabe(nutzdatenPlan, rxUebergabeAuswahl);
        var rxLaborAnnahme = Fb2SchmalbandRxLaborAnnahmeCodec.ErzeugeAnnahme(rxUebergabe, "SB-R-Laborübergabe");
        // The shadow acceptance needs both the selection and the lab acceptance, so it must follow
        // them.
        var rxSchattenAnnahme = Fb2SchmalbandRxSchattenAnnahmeCodec.ErzeugeAnnahme(rxUebergabeAuswahl, rxLaborAnnahme, quelle);
        var rxVerarbeitungsKandidat = Fb2SchmalbandRxVerarbeitungsKandidatCodec.ErzeugeKandidat(rxLaborAnnahme);
        // The chain event is built last because it takes the handover, both acceptances and the
        // processing candidate.
        var rxKettenEreignis = Fb2SchmalbandRxKettenEreignisCodec.ErzeugeEreignis(rxUebergabe, rxLaborAnnahme, rxSchattenAnnahme, rxVerarbeitungsKandidat);
        // Stage order in this list is fixed and matters, because the status checksum hashes the
        // stage checksums in list order.
        var stufen = ErzeugeStufen(samplePlan, audioRxSnapshot, audioRxSyncTreffer, audioRxTrainingAuswertung, audioRxSymbolfensterPlan, audioRxSymbolAbtastPlan, audioRxDemapperPlan, audioRxDatenPlan, audioRxNutzdatenPlan, loopbackPlan, datenPlan, nutzdatenPlan, rxUebergabeAuswahl, rxUebergabe, rxLaborAnnahme, audioRxSchattenKette, audioRxTestAuswertung, audioRxSampleEntscheidungen, audioRxSoftbitDiagnose, audioRxDemapperDiagnose, audioRxDatenRuecklaufDiagnose, audioRxFecNutzdatenDiagnose, rxSchattenAnnahme, rxVerarbeitungsKandidat);
        // Stages flagged invalid are counted as faulty; with all 29 stages valid this gives 29
        // valid and 0 faulty.
        var gueltige = stufen.Count(stufe => stufe.IstGueltig);
        var fehlerhaft = stufen.Count - gueltige;
        // The loopback plans enter only through their stages (fehlerhaft must be 0), while each
        // audio-RX and RX component flag is also required directly. PruefeStatus repeats this
        // exact conjunction, so both places must change together.
        var istGueltig = fehlerhaft == 0 && audioRxSnapshot.IstBereit && audioRxSyncTreffer.IstGefunden && audioRxTrainingAuswertung.IstGueltig && audioRxSymbolfensterPlan.IstGueltig && audioRxSymbolAbtastPlan.IstGueltig && audioRxDemapperPlan.IstGueltig && audioRxDatenPlan.IstGueltig && audioRxNutzdatenPlan.IstGueltig
            && rxUebergabeAuswahl.IstGueltig && rxUebergabe.IstBereit && rxLaborAnnahme.IstGueltig && audioRxSchattenKette.IstGueltig && audioRxTestAuswertung.IstGueltig && audioRxSampleEntscheidungen.IstGueltig && audioRxSoftbitDiagnose.IstGueltig && audioRxDemapperDiagnose.IstGueltig && audioRxDatenRuecklaufDiagnose.IstGueltig && audioRxFecNutzdatenDiagnose.IstGueltig && rxSchattenAnnahme.IstGueltig && rxVerarbeitungsKandidat.IstGueltig;
        // PruefeStatus compares this text character for character, so it must stay identical to
        // the text built there.
        var kurzstatus = istGueltig
            ? "interner SB-R-Rundlauf vollständig, RX-Verarbeitungskandidat geprüft"
            : $"interner SB-R-Rundlauf fehlerhaft: {fehlerhaft} Stufe(n) prüfen";
        // The status checksum takes the chain event's checksum and the computed flag, so it can
        // only be formed after every other part exists.
        var rundlaufPruefsumme = BerechneStatusPruefsumme(
            stufen,
            samplePlan,
            audioRxSnapshot,
            audioRxSyncTreffer,
            audioRxTrainingAuswertung,
            audioRxSymbolfensterPlan,
            audioRxSymbolAbtastPlan,
            audioRxDemapperPlan,
            audioRxDatenPlan,
            audioRxNutzdatenPlan,
            loopbackPlan,
            datenPlan,
            nutzdatenPlan,
            rxUebergabeAuswahl,
            rxUebergabe,
            rxLaborAnnahme,
            audioRxSchattenKette,
            audioRxTestAuswertung,
            audioRxSampleEntscheidungen,
            audioRxSoftbitDiagnose,
            audioRxDemapperDiagnose,
            audioRxDatenRuecklaufDiagnose,
            audioRxFecNutzdatenDiagnose,
            rxSchattenAnnahme,
            rxVerarbeitungsKandidat,
            rxKettenEreignis,
            istGueltig);

        // StufenAnzahl is stored separately from the stage list, and PruefeStatus later requires
        // the two to agree.
        return new Fb2SchmalbandRundlaufStatus(
            samplePlan.Profil,
            samplePlan.Sequenznummer,
            samplePlan,
            audioRxSnapshot,
            audioRxSyncTreffer,
            audioRxTrainingAuswertung,
            audioRxSymbolfensterPlan,
            audioRxSymbolAbtastPlan,
            audioRxDemapperPlan,
            audioRxDatenPlan,
            audioRxNutzdatenPlan,
            loopbackPlan,
            datenPlan,
            nutzdatenPlan,
            rxUebergabeAuswahl,
            rxUebergabe,
            rxLaborAnnahme,
            audioRxSchattenKette,
            audioRxTestAuswertung,
            audioRxSampleEntscheidungen,
            audioRxSoftbitDiagnose,
            audioRxDemapperDiagnose,
            audioRxDatenRuecklaufDiagnose,
            audioRxFecNutzdatenDiagnose,
            rxSchattenAnnahme,
            rxVerarbeitungsKandidat,
            rxKettenEreignis,
            stufen,
            stufen.Count,
            gueltige,
            fehlerhaft,
            istGueltig,
            kurzstatus,
            rundlaufPruefsumme);
    }

    /// <summary>
    /// Erzeugt die strikte Nutzdatenübergabe ausschließlich aus einem vollständig gültigen Nutzdatenplan.
    /// </summary>
    public static Fb2SchmalbandRxUebergabe ErzeugeRxUebergabe(Fb2SchmalbandLoopbackNutzdatenPlan nutzdatenPlan)
    {
        // Without a selection, readiness depends only on the payload plan, and the plan's own
        // checksum becomes the source checksum.
        return ErzeugeRxUebergabe(nutzdatenPlan, null);
    }

    /// <summary>
    /// Erzeugt die strikte Nutzdatenübergabe ausschließlich aus einem vollständig gültigen Nutzdatenplan und
    /// einer bewusst gültigen Auswahl des internen RX-Pfads. Fehlt die Auswahl, bleibt der bisherige
    /// LBK-Kompatibilitätspfad erhalten.
    /// </summary>
    public static Fb2SchmalbandRxUebergabe ErzeugeRxUebergabe(Fb2SchmalbandLoopbackNutzdatenPlan nutzdatenPlan, Fb2SchmalbandRxUebergabeAuswahl? rxUebergabeAuswahl)
    {
        // An invalid plan yields an empty payload, whose CRC still goes into the handover, so an
        // unready handover carries zero bytes but a defined checksum.
        ArgumentNullException.ThrowIfNull(nutzdatenPlan);
        var nutzdaten = nutzdatenPlan.IstGueltig ? nutzdatenPlan.Nutzdaten.ToArray() : [];
        var nutzdatenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten);
        // Ready only when the plan and its payload sequence are valid, the payload length equals
        // the plan's declared byte count, and any given selection is valid with "LBK" as active
        // path. For example, a valid selection naming any other path still leaves the handover
        // unready.
        var bereit = nutzdatenPlan.IstGueltig && nutzdatenPlan.NutzdatenfolgeGueltig && (rxUebergabeAuswahl is null || rxUebergabeAuswahl.IstGueltig)
            && (rxUebergabeAuswahl is null || rxUebergabeAuswahl.AktiverPfad == "LBK")
            && nutzdaten.Length == nutzdatenPlan.NutzdatenBytes;
        // The note has three forms (not ready, no selection, selection summary). Because it is
        // hashed into the handover checksum and shown as the RX stage message, any wording change
        // alters both checksums.
        var hinweis = !bereit
            ? "Nutzlast nicht bereit; interner SB-R-Rundlauf oder RX-Pfadauswahl ist unvollständig oder fehlerhaft."
            : rxUebergabeAuswahl is null
                ? "Nutzlast für spätere FB2-RX-Verarbeitung bereitgestellt; noch ohne echten Audio-RX."
                : $"Nutzlast über RX-Pfadauswahl {rxUebergabeAuswahl.AktiverPfad} bereitgestellt; Audio-RX-Kandidat {(rxUebergabeAuswahl.AudioRxKandidat.IstTechnischBereit ? "prüfbar" : "gesperrt")}, RDF-Schatten {(rxUebergabeAuswahl.AudioRxSchattenKandidat.IstTechnischBereit ? "prüfbar" : "gesperrt")}, Vergleich {(rxUebergabeAuswahl.KandidatenVergleich.IstVollstaendigDeckungsgleich ? "deckungsgleich" : "gesperrt")}, noch ohne produktive Sampleentscheidung.";
        // Source checksum: the selection's own checksum when a selection exists, otherwise the
        // payload plan's checksum.
        var quellPruefsumme = rxUebergabeAuswahl?.AuswahlPruefsumme ?? nutzdatenPlan.PlanPruefsumme;
        // Hashes the source checksum, payload length, payload CRC, readiness byte, note and
        // payload bytes in that order.
        var uebergabePruefsumme = BerechneUebergabePruefsumme(nutzdaten, nutzdatenPruefsumme, bereit, hinweis, quellPruefsumme);
        return new Fb2SchmalbandRxUebergabe(
            nutzdatenPlan,
            nutzdaten,
            nutzdaten.Length,
            nutzdatenPruefsumme,
            bereit,
            hinweis,
            uebergabePruefsumme);
    }

    /// <summary>
    /// Prüft den serialisierbaren Rundlaufstatus unabhängig gegen Zählwerte und Prüfsummen.
    /// </summary>
    public static bool PruefeStatus(Fb2SchmalbandRundlaufStatus? status)
    {
        // A null status or any null component in this list makes the status fail outright, before
        // any recomputation is attempted.
        if (status is null
            || status.SamplePlan is null
            || status.AudioRxSnapshot is null
            || status.AudioRxSyncTreffer is null
            || status.AudioRxTrainingAuswertung is null
            || status.AudioRxSymbolfensterPlan is null
            || status.AudioRxSymbolAbtastPlan is null
            || status.AudioRxDemapperPlan is null
            || status.AudioRxDatenPlan is null
            || status.AudioRxNutzdatenPlan is null
            || status.RxUebergabeAuswahl is null
            || status.RxUebergabe is null
            || status.RxLaborAnnahme is null
            || status.RxSchattenKette is null
            || status.RxTestAuswertung is null
            || status.RxSampleEntscheidungen is null
            || status.RxSoftbitDiagnose is null
            || status.RxDemapperDiagnose is null
            || status.RxDatenRuecklaufDiagnose is null
            || status.RxFecNutzdatenDiagnose is null
            || status.RxSchattenAnnahme is null
            || status.RxVerarbeitungsKandidat is null
            || status.RxKettenEreignis is null
            || status.Stufen is null)
        {
            return false;
        }

        // Only argument, format and overflow exceptions are turned into false; any other exception
        // from the checkers propagates to the caller.
        try
        {
            // Counts are recomputed from the stored stage flags rather than trusted from the
            // stored counters.
            var gueltige = status.Stufen.Count(stufe => stufe.IstGueltig);
            var fehlerhaft = status.Stufen.Count - gueltige;
            // Same conjunction as in ErzeugeStatus, applied to the stored components.
            var istGueltig = fehlerhaft == 0
                && status.AudioRxSnapshot.IstBereit
                && status.AudioRxSyncTreffer.IstGefunden
                && status.AudioRxTrainingAuswertung.IstGueltig
                && status.AudioRxSymbolfensterPlan.IstGueltig
                && status.AudioRxSymbolAbtastPlan.IstGueltig
                && status.AudioRxDemapperPlan.IstGueltig
                && status.AudioRxDatenPlan.IstGueltig
                && status.AudioRxNutzdatenPlan.IstGueltig
                && status.RxUebergabeAuswahl.IstGueltig
                && status.RxUebergabe.IstBereit
                && status.RxLaborAnnahme.IstGueltig
                && status.RxSchattenKette.IstGueltig
                && status.RxTestAuswertung.IstGueltig
                && status.RxSampleEntscheidungen.IstGueltig
                && status.RxSoftbitDiagnose.IstGueltig
                && status.RxDemapperDiagnose.IstGueltig
                && status.RxDatenRuecklaufDiagnose.IstGueltig
                && status.RxFecNutzdatenDiagnose.IstGueltig
                && status.RxSchattenAnnahme.IstGueltig
                && status.RxVerarbeitungsKandidat.IstGueltig;
            // Rebuilt with the same two texts as ErzeugeStatus so the stored short status can be
            // compared exactly.
            var kurzstatus = istGueltig
                ? "interner SB-R-Rundlauf vollständig, RX-Verarbeitungskandidat geprüft"
                : $"interner SB-R-Rundlauf fehlerhaft: {fehlerhaft} Stufe(n) prüfen";
            // Payload CRC recomputed from the stored bytes, to catch a payload or checksum that
            // was changed alone.
            var nutzdatenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(status.RxUebergabe.Nutzdaten);
            // Uses the selection checksum as source checksum, which matches how ErzeugeStatus
            // builds the handover because it always passes a selection there.
            var uebergabePruefsumme = BerechneUebergabePruefsumme(
                status.RxUebergabe.Nutzdaten,
                status.RxUebergabe.NutzdatenPruefsumme,
                status.RxUebergabe.IstBereit,
                status.RxUebergabe.Hinweis,
                status.RxUebergabeAuswahl.AuswahlPruefsumme);
            // The status checksum is rebuilt from the stored stage list and component checksums;
            // each stage checksum is itself verified further down.
            var rundlaufPruefsumme = BerechneStatusPruefsumme(
                status.Stufen,
                status.SamplePlan,
                status.AudioRxSnapshot,
                status.AudioRxSyncTreffer,
                status.AudioRxTrainingAuswertung,
                status.AudioRxSymbolfensterPlan,
                status.AudioRxSymbolAbtastPlan,
                status.AudioRxDemapperPlan,
                status.AudioRxDatenPlan,
                status.AudioRxNutzdatenPlan,
                status.LoopbackPlan,
                status.DatenPlan,
                status.NutzdatenPlan,
                status.RxUebergabeAuswahl,
                status.RxUebergabe,
                status.RxLaborAnnahme,
                status.RxSchattenKette,
                status.RxTestAuswertung,
                status.RxSampleEntscheidungen,
                status.RxSoftbitDiagnose,
                status.RxDemapperDiagnose,
                status.RxDatenRuecklaufDiagnose,
                status.RxFecNutzdatenDiagnose,
                status.RxSchattenAnnahme,
                status.RxVerarbeitungsKandidat,
                status.RxKettenEreignis,
                istGueltig);
            // Counters, flag, short text and checksums must all match their recomputed values. The
            // handover must point to the same payload plan as the status, and every stage checksum
            // must match its stored fields. Stage messages are not re-formatted; only their stored
            // text is hashed. Finally each component's own checker must accept it.
            return status.StufenAnzahl == status.Stufen.Count
                && status.GueltigeStufen == gueltige
                && status.FehlerhafteStufen == fehlerhaft
                && status.IstGueltig == istGueltig
                && status.Kurzstatus == kurzstatus
                && status.RundlaufPruefsumme == rundlaufPruefsumme
                && status.RxUebergabe.NutzdatenBytes == status.RxUebergabe.Nutzdaten.Length
                && status.RxUebergabe.NutzdatenPruefsumme == nutzdatenPruefsumme
                && status.RxUebergabe.UebergabePruefsumme == uebergabePruefsumme
                && status.RxUebergabe.QuellPlan.PlanPruefsumme == status.NutzdatenPlan.PlanPruefsumme
                && status.Stufen.All(stufe => stufe.StufenPruefsumme == BerechneStufenPruefsumme(stufe.Kurzname, stufe.AnzeigeName, stufe.Elemente, stufe.IstGueltig, stufe.Meldung))
                && Fb2SchmalbandAudioRxVorstufe.PruefeSnapshot(status.AudioRxSnapshot)
                && Fb2SchmalbandAudioRxSynchronisation.PruefeTreffer(status.AudioRxSyncTreffer)
                && Fb2SchmalbandAudioRxTraining.PruefeAuswertung(status.AudioRxTrainingAuswertung)
                && Fb2SchmalbandAudioRxSymbolfensterPlaner.PruefePlan(status.AudioRxSymbolfensterPlan)
                && Fb2SchmalbandAudioRxSymbolAbtastPlaner.PruefePlan(status.AudioRxSymbolAbtastPlan)
                && Fb2SchmalbandAudioRxDemapper.PruefePlan(status.AudioRxDemapperPlan)
                && Fb2SchmalbandAudioRxDatenRuecklauf.PruefePlan(status.AudioRxDatenPlan)
                && Fb2SchmalbandAudioRxNutzdatenRueckgewinnung.PruefePlan(status.AudioRxNutzdatenPlan)
                && Fb2SchmalbandRxUebergabeAuswahlCodec.PruefeAuswahl(status.RxUebergabeAuswahl)
                && Fb2SchmalbandRxLaborAnnahmeCodec.PruefeAnnahme(status.RxLaborAnnahme)
                && Fb2SchmalbandAudioRxSchattenKetteCodec.PruefeKette(status.RxSchattenKette)
                && Fb2SchmalbandAudioRxTestAuswertungCodec.PruefeAuswertung(status.RxTestAuswertung)
                && Fb2SchmalbandAudioRxSampleEntscheidungsCodec.PruefePlan(status.RxSampleEntscheidungen)
                && Fb2SchmalbandAudioRxSoftbitDiagnoseCodec.PruefePlan(status.RxSoftbitDiagnose)
                && Fb2SchmalbandAudioRxDemapperDiagnoseCodec.PruefePlan(status.RxDemapperDiagnose)
                && Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseCodec.PruefePlan(status.RxDatenRuecklaufDiagnose)
                && Fb2SchmalbandAudioRxFecNutzdatenDiagnoseCodec.PruefePlan(status.RxFecNutzdatenDiagnose)
                && Fb2SchmalbandRxSchattenAnnahmeCodec.PruefeAnnahme(status.RxSchattenAnnahme)
                && Fb2SchmalbandRxVerarbeitungsKandidatCodec.PruefeKandidat(status.RxVerarbeitungsKandidat)
                && Fb2SchmalbandRxKettenEreignisCodec.PruefeEreignis(status.RxKettenEreignis);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            // A malformed component that makes a checker throw one of these exception types yields
            // false instead of an exception.
            return false;
        }
    }

    /// <summary>
    /// Builds the 29 stage entries in fixed order: transmit-side plans first, then audio-RX,
    /// loopback, selection and handover, acceptances and diagnostics, and the processing candidate
    /// last.
    /// </summary>
    private static IReadOnlyList<Fb2SchmalbandRundlaufStufe> ErzeugeStufen(
        Fb2SchmalbandSamplePlan samplePlan,
        Fb2SchmalbandAudioRxSnapshot audioRxSnapshot,
        Fb2SchmalbandAudioRxSyncTreffer audioRxSyncTreffer,
        Fb2SchmalbandAudioRxTrainingAuswertung audioRxTrainingAuswertung,
        Fb2SchmalbandAudioRxSymbolfensterPlan audioRxSymbolfensterPlan,
        Fb2SchmalbandAudioRxSymbolAbtastPlan audioRxSymbolAbtastPlan,
        Fb2SchmalbandAudioRxDemapperPlan audioRxDemapperPlan,
        Fb2SchmalbandAudioRxDatenPlan audioRxDatenPlan,
        Fb2SchmalbandAudioRxNutzdatenPlan audioRxNutzdatenPlan,
        Fb2SchmalbandLoopbackPlan loopbackPlan,
        Fb2SchmalbandLoopbackDatenPlan datenPlan,
        Fb2SchmalbandLoopbackNutzdatenPlan nutzdatenPlan,
        Fb2SchmalbandRxUebergabeAuswahl rxUebergabeAuswahl,
        Fb2SchmalbandRxUebergabe rxUebergabe,
        Fb2SchmalbandRxLaborAnnahme rxLaborAnnahme,
        Fb2SchmalbandAudioRxSchattenKette rxSchattenKette,
        Fb2SchmalbandAudioRxTestAuswertung rxTestAuswertung,
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan rxSampleEntscheidungen,
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan rxSoftbitDiagnose,
        Fb2SchmalbandAudioRxDemapperDiagnosePlan rxDemapperDiagnose,
        Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan rxDatenRuecklaufDiagnose,
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan rxFecNutzdatenDiagnose,
        Fb2SchmalbandRxSchattenAnnahme rxSchattenAnnahme,
        Fb2SchmalbandRxVerarbeitungsKandidat rxVerarbeitungsKandidat)
    {
        // Unwraps the nested QuellBlock chain of each sample block: one level gives the baseband
        // block, two the phase block, three the symbol block and four (via HoleFecBlock) the FEC
        // block. The FEC block's own QuellBlock is the one checked by the block codec stage.
        var fecBloecke = samplePlan.Bloecke.Select(HoleFecBlock).ToArray();
        var symbolBloecke = samplePlan.Bloecke.Select(block => block.QuellBlock.QuellBlock.QuellBlock).ToArray();
        var phasenBloecke = samplePlan.Bloecke.Select(block => block.QuellBlock.QuellBlock).ToArray();
        var basisbandBloecke = samplePlan.Bloecke.Select(block => block.QuellBlock).ToArray();
        // Messages are formatted with the current culture through string interpolation, so digit
        // grouping can vary. Verification still holds because PruefeStatus hashes the stored
        // message rather than formatting it again. The RXS stage counts a fixed 3 elements, and
        // RXP counts the frame payload bytes or, without a frame, the frame text length.
        return
        [
            ErzeugeStufe(
                "BLK",
                "Blockcodec",
                fecBloecke.Length,
                fecBloecke.All(block => Fb2SchmalbandBlockCodec.PruefeBlock(block.QuellBlock)),
                $"{fecBloecke.Sum(block => block.QuellBlock.FecEingangBits):N0} FEC-Eingangsbit"),
            ErzeugeStufe(
                "FEC",
                "FEC/Interleaver",
                fecBloecke.Length,
                fecBloecke.All(block => Fb2SchmalbandFecInterleaver.PruefeLaborblock(samplePlan.Profil, block)),
                $"{fecBloecke.Sum(block => block.CodierteBits):N0} codierte bit, {fecBloecke.Sum(block => block.InterleaverBits):N0} Interleaverbit"),
            ErzeugeStufe(
                "SYM",
                "Symbolplan",
                symbolBloecke.Sum(block => block.SymbolAnzahl),
                symbolBloecke.All(block => Fb2SchmalbandSymbolPlaner.PruefeSymbolblock(samplePlan.Profil, block)),
                $"{symbolBloecke.Sum(block => block.SymbolAnzahl):N0} Symbol(e)"),
            ErzeugeStufe(
                "PHA",
                "Phasenplan",
                phasenBloecke.Sum(block => block.SymbolAnzahl),
                phasenBloecke.All(block => Fb2SchmalbandPhasenPlaner.PruefePhasenblock(samplePlan.Profil, block)),
                $"{phasenBloecke.Sum(block => block.SymbolAnzahl):N0} Phasenpunkt(e)"),
            ErzeugeStufe(
                "BAS",
                "Basisband",
                basisbandBloecke.Sum(block => block.Segmente.Count),
                basisbandBloecke.All(block => Fb2SchmalbandBasisbandPlaner.PruefeBasisbandblock(samplePlan.Profil, block, samplePlan.AbtastrateHz)),
                $"{samplePlan.GesamtSamples:N0} geplante Samplepositionen"),
            ErzeugeStufe(
                "IQ",
                "I/Q-Samples",
                samplePlan.GesamtSamples,
                samplePlan.Bloecke.All(block => Fb2SchmalbandSampleSynthese.PruefeSampleblock(samplePlan.Profil, block, 48000)),
                $"Peak {samplePlan.Spitzenwert:0.000}, RMS {samplePlan.Effektivwert:0.000}"),
            ErzeugeStufe(
                "ARX",
                "Audio-RX-Vorstufe",
                audioRxSnapshot.Fenster.Count,
                audioRxSnapshot.IstBereit,
                $"{audioRxSnapshot.Fenster.Count:N0} Fenster, Sync ab Sample {audioRxSnapshot.SynchronfensterStartSample:N0}, Daten ab {audioRxSnapshot.ErstesDatenSample:N0}"),
            ErzeugeStufe(
                "ARS",
                "Audio-RX-Synchronwort",
                audioRxSyncTreffer.SuchfensterSampleAnzahl,
                audioRxSyncTreffer.IstGefunden,
                $"Qualität {audioRxSyncTreffer.QualitaetProzent:N0} %, Timing {audioRxSyncTreffer.TimingAbweichungSamples:+#;-#;0} Sample(s), CRC {audioRxSyncTreffer.TrefferPruefsumme:X4}"),
            ErzeugeStufe(
                "ART",
                "Audio-RX-Training",
                audioRxTrainingAuswertung.Fenster.Count,
                audioRxTrainingAuswertung.IstGueltig,
                $"{audioRxTrainingAuswertung.Fenster.Count:N0} Pilotfenster, Frequenz {audioRxTrainingAuswertung.MittlereFrequenzAbweichungHz:+0.0;-0.0;0.0} Hz, Rest {audioRxTrainingAuswertung.MaximaleRestFrequenzAbweichungHz:0.0} Hz"),
            ErzeugeStufe(
                "ARF",
                "Audio-RX-Symbolfenster",
                audioRxSymbolfensterPlan.SymbolAnzahl,
                audioRxSymbolfensterPlan.IstGueltig,
                $"{audioRxSymbolfensterPlan.Fenster.Count:N0} Datenfenster, {audioRxSymbolfensterPlan.SymbolAnzahl:N0} Symbol(e), Startkorrektur {audioRxSymbolfensterPlan.MittlereStartKorrekturSamples:+0.0;-0.0;0.0} Sample(s)"),
            ErzeugeStufe(
                "ARA",
                "Audio-RX-Symbolabtastung",
                audioRxSymbolAbtastPlan.SymbolAnzahl,
                audioRxSymbolAbtastPlan.IstGueltig,
                $"{audioRxSymbolAbtastPlan.SymbolAnzahl:N0} Abtastpunkt(e), {audioRxSymbolAbtastPlan.SoftbitAnzahl:N0} Softbit(s), Qualität {audioRxSymbolAbtastPlan.MittlereQualitaetProzent:N0} %"),
            ErzeugeStufe(
                "ADM",
                "Audio-RX-Demapper",
                audioRxDemapperPlan.SoftbitAnzahl,
                audioRxDemapperPlan.IstGueltig,
                $"{audioRxDemapperPlan.Gruppen.Count:N0} Gruppe(n), {audioRxDemapperPlan.SoftbitAnzahl:N0} Softbit(s), Zuverlässigkeit {audioRxDemapperPlan.MittlereZuverlaessigkeitProzent:N0} %"),
            ErzeugeStufe(
                "ARD",
                "Audio-RX-Datenrücklauf",
                audioRxDatenPlan.InterleaverBytes,
                audioRxDatenPlan.IstGueltig,
                $"{audioRxDatenPlan.InterleaverBytes:N0} Interleaverbyte(s), {audioRxDatenPlan.SystematischeBytes:N0} FEC-Eingangsbyte(s), {audioRxDatenPlan.SoftbitFehler:N0} Softbitfehler"),
            ErzeugeStufe(
                "ARN",
                "Audio-RX-Nutzdatenrücklauf",
                audioRxNutzdatenPlan.NutzdatenBytes,
                audioRxNutzdatenPlan.IstGueltig,
                $"{audioRxNutzdatenPlan.GueltigeBloecke:N0}/{audioRxNutzdatenPlan.Bloecke.Count:N0} Block(e), {audioRxNutzdatenPlan.NutzdatenBytes:N0} Nutzdatenbyte(s), {audioRxNutzdatenPlan.FehlerhafteBytes:N0} Bytefehler"),
            ErzeugeStufe(
                "LBK",
                "Loopback-Symbole",
                loopbackPlan.SymbolAnzahl,
                loopbackPlan.IstGueltig,
                $"{loopbackPlan.GueltigeSymbole:N0}/{loopbackPlan.SymbolAnzahl:N0} Symbol(e), Fehler {loopbackPlan.MaximalerPhasenFehlerGrad:0.00}°"),
            ErzeugeStufe(
                "DAT",
                "Interleaver-/FEC-Rücklauf",
                datenPlan.InterleaverBytes,
                datenPlan.IstGueltig,
                $"{datenPlan.InterleaverBytes:N0} Interleaverbyte(s), {datenPlan.FehlerhafteBytes:N0} Bytefehler"),
            ErzeugeStufe(
                "PAY",
                "Nutzdatenrücklauf",
                nutzdatenPlan.NutzdatenBytes,
                nutzdatenPlan.IstGueltig,
                $"{nutzdatenPlan.GueltigeBloecke:N0}/{nutzdatenPlan.Bloecke.Count:N0} Block(e), {nutzdatenPlan.NutzdatenBytes:N0} Byte"),
            ErzeugeStufe(
                "RXS",
                "FB2-RX-Pfadauswahl",
                3,
                rxUebergabeAuswahl.IstGueltig,
                $"aktiv {rxUebergabeAuswahl.AktiverPfad}, Audio-RX {(rxUebergabeAuswahl.AudioRxKandidat.IstTechnischBereit ? "prüfbar" : "gesperrt")}, RDF-Schatten {(rxUebergabeAuswahl.AudioRxSchattenKandidat.IstTechnischBereit ? "prüfbar" : "gesperrt")}, Loopback {(rxUebergabeAuswahl.LoopbackKandidat.IstTechnischBereit ? "bereit" : "gesperrt")}, Vergleich {(rxUebergabeAuswahl.KandidatenVergleich.IstVollstaendigDeckungsgleich ? "deckungsgleich" : "gesperrt")}"),
            ErzeugeStufe(
                "RX",
                "FB2-RX-Übergabe",
                rxUebergabe.NutzdatenBytes,
                rxUebergabe.IstBereit,
                rxUebergabe.Hinweis),
            ErzeugeStufe(
                "RXL",
                "FB2-RX-Laborannahme",
                rxLaborAnnahme.QuellUebergabe.NutzdatenBytes,
                rxLaborAnnahme.IstGueltig,
                rxLaborAnnahme.Meldung),
            ErzeugeStufe(
                "RSH",
                "FB2-RX-Schattenannahme",
                rxSchattenAnnahme.AudioRxNutzdatenBytes,
                rxSchattenAnnahme.IstGueltig,
                $"Audio-RX {(rxSchattenAnnahme.AudioRxIstGueltig ? "gültig" : "gesperrt")}, Nutzdaten {(rxSchattenAnnahme.NutzdatenGleich ? "gleich" : "abweichend")}, Annahme {(rxSchattenAnnahme.AnnahmeGleich ? "gleich" : "abweichend")}"),
            ErzeugeStufe(
                "RSK",
                "Audio-RX-Schattenkette",
                rxSchattenKette.BereiteStufen,
                rxSchattenKette.IstGueltig,
                $"{rxSchattenKette.BereiteStufen:N0}/{rxSchattenKette.StufenAnzahl:N0} Stufe(n), Fortschritt {rxSchattenKette.FortschrittProzent:N0} %, fehlend {rxSchattenKette.FehlendeSamples:N0} Sample(s)"),
            ErzeugeStufe(
                "RXT",
                "Audio-RX-Testauswertung",
                rxTestAuswertung.Aufzeichnung.SampleAnzahl,
                rxTestAuswertung.IstGueltig,
                $"{(rxTestAuswertung.IstAuswertbar ? "auswertbar" : "wartet")}, Peak {rxTestAuswertung.Aufzeichnung.Spitzenwert:0.000}, RMS {rxTestAuswertung.Aufzeichnung.Effektivwert:0.000}, Abweichung {rxTestAuswertung.SampleAbweichung:+#;-#;0} Sample(s), keine Freigabe"),
            ErzeugeStufe(
                "RSE",
                "Audio-RX-Sampleentscheidungen",
                rxSampleEntscheidungen.EntscheidbareSymbole,
                rxSampleEntscheidungen.IstGueltig,
                $"{(rxSampleEntscheidungen.IstAuswertbar ? "geprüft" : "wartet")}, {rxSampleEntscheidungen.ReferenzTreffer:N0}/{rxSampleEntscheidungen.EntscheidbareSymbole:N0} Treffer, {rxSampleEntscheidungen.Abweichungen:N0} Abweichung(en), Pegel {rxSampleEntscheidungen.MittlererPegelProzent:N0} %, keine Freigabe"),
            ErzeugeStufe(
                "RSB",
                "Audio-RX-Softbitdiagnose",
                rxSoftbitDiagnose.EntscheidbareSoftbits,
                rxSoftbitDiagnose.IstGueltig,
                $"{(rxSoftbitDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, {rxSoftbitDiagnose.ReferenzTreffer:N0}/{rxSoftbitDiagnose.EntscheidbareSoftbits:N0} Softbit-Treffer, {rxSoftbitDiagnose.Abweichungen:N0} Abweichung(en), Zuverlässigkeit {rxSoftbitDiagnose.MittlereZuverlaessigkeitProzent:N0} %, keine Freigabe"),
            ErzeugeStufe(
                "RSD",
                "Audio-RX-Demapperdiagnose",
                rxDemapperDiagnose.AuswertbareGruppen,
                rxDemapperDiagnose.IstGueltig,
                $"{(rxDemapperDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, {rxDemapperDiagnose.AuswertbareGruppen:N0}/{rxDemapperDiagnose.GruppenAnzahl:N0} Gruppe(n), {rxDemapperDiagnose.ReferenzTreffer:N0}/{rxDemapperDiagnose.SoftbitAnzahl:N0} Softbit-Treffer, {rxDemapperDiagnose.Abweichungen:N0} Abweichung(en), keine Freigabe"),
            ErzeugeStufe(
                "RDD",
                "Audio-RX-Datenrücklaufdiagnose",
                rxDatenRuecklaufDiagnose.ByteAnzahl,
                rxDatenRuecklaufDiagnose.IstGueltig,
                $"{(rxDatenRuecklaufDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, {rxDatenRuecklaufDiagnose.AuswertbareBloecke:N0}/{rxDatenRuecklaufDiagnose.BlockAnzahl:N0} Block(e), {rxDatenRuecklaufDiagnose.ByteTreffer:N0}/{rxDatenRuecklaufDiagnose.ByteAnzahl:N0} Byte-Treffer, {rxDatenRuecklaufDiagnose.BitAbweichungen:N0} Bitabweichung(en), keine Freigabe"),
            ErzeugeStufe(
                "RDF",
                "Audio-RX-FEC-/Nutzdatendiagnose",
                rxFecNutzdatenDiagnose.FecEingangBytes,
                rxFecNutzdatenDiagnose.IstGueltig,
                $"{(rxFecNutzdatenDiagnose.IstAuswertbar ? "geprüft" : "wartet")}, {rxFecNutzdatenDiagnose.GueltigeFecBloecke:N0}/{rxFecNutzdatenDiagnose.BlockAnzahl:N0} FEC-Block(e), {rxFecNutzdatenDiagnose.GueltigeNutzdatenBloecke:N0} Nutzdatenblock(e), {rxFecNutzdatenDiagnose.FecEingangByteAbweichungen:N0} FEC- und {rxFecNutzdatenDiagnose.NutzdatenByteAbweichungen:N0} Nutzdatenabweichung(en), keine Freigabe"),
            ErzeugeStufe(
                "RXP",
                "FB2-RX-Verarbeitungskandidat",
                rxVerarbeitungsKandidat.Rahmen?.Kopf.NutzdatenBytes ?? rxVerarbeitungsKandidat.RahmenText.Length,
                rxVerarbeitungsKandidat.IstGueltig,
                rxVerarbeitungsKandidat.Meldung)
        ];
    }

    /// <summary>
    /// Walks four QuellBlock levels down from the sample block to reach the FEC block; a change in
    /// nesting depth must be mirrored in the selectors above.
    /// </summary>
    private static Fb2SchmalbandFecBlock HoleFecBlock(Fb2SchmalbandSampleBlock sampleBlock)
    {
        return sampleBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock;
    }

    /// <summary>
    /// Attaches the checksum at creation so that a stage's fields and checksum always come from the
    /// same values.
    /// </summary>
    private static Fb2SchmalbandRundlaufStufe ErzeugeStufe(
        string kurzname,
        string anzeigeName,
        int elemente,
        bool istGueltig,
        string meldung)
    {
        return new Fb2SchmalbandRundlaufStufe(
            kurzname,
            anzeigeName,
            elemente,
            istGueltig,
            meldung,
            BerechneStufenPruefsumme(kurzname, anzeigeName, elemente, istGueltig, meldung));
    }

    /// <summary>
    /// Field layout: short name and display name as length-prefixed UTF-8, element count as 4
    /// big-endian bytes, one validity byte, then the message. For example, "IQ" is written as 00 00
    /// 00 02 49 51.
    /// </summary>
    private static ushort BerechneStufenPruefsumme(
        string kurzname,
        string anzeigeName,
        int elemente,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeText(daten, kurzname);
        SchreibeText(daten, anzeigeName);
        SchreibeInt32(daten, elemente);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Field order here is the format the stored handover checksum depends on; PruefeStatus calls
    /// this same method, so both sides stay consistent.
    /// </summary>
    private static ushort BerechneUebergabePruefsumme(
        byte[] nutzdaten,
        ushort nutzdatenPruefsumme,
        bool bereit,
        string hinweis,
        ushort quellPruefsumme)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, quellPruefsumme);
        SchreibeInt32(daten, nutzdaten.Length);
        SchreibeUInt16(daten, nutzdatenPruefsumme);
        daten.Add(bereit ? (byte)1 : (byte)0);
        SchreibeText(daten, hinweis);
        daten.AddRange(nutzdaten);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes 25 component checksums (50 bytes), one validity byte, then 2 bytes per stage. With
    /// the 29 stages built by ErzeugeStufen, the CRC covers 109 bytes.
    /// </summary>
    private static ushort BerechneStatusPruefsumme(
        IReadOnlyList<Fb2SchmalbandRundlaufStufe> stufen,
        Fb2SchmalbandSamplePlan samplePlan,
        Fb2SchmalbandAudioRxSnapshot audioRxSnapshot,
        Fb2SchmalbandAudioRxSyncTreffer audioRxSyncTreffer,
        Fb2SchmalbandAudioRxTrainingAuswertung audioRxTrainingAuswertung,
        Fb2SchmalbandAudioRxSymbolfensterPlan audioRxSymbolfensterPlan,
        Fb2SchmalbandAudioRxSymbolAbtastPlan audioRxSymbolAbtastPlan,
        Fb2SchmalbandAudioRxDemapperPlan audioRxDemapperPlan,
        Fb2SchmalbandAudioRxDatenPlan audioRxDatenPlan,
        Fb2SchmalbandAudioRxNutzdatenPlan audioRxNutzdatenPlan,
        Fb2SchmalbandLoopbackPlan loopbackPlan,
        Fb2SchmalbandLoopbackDatenPlan datenPlan,
        Fb2SchmalbandLoopbackNutzdatenPlan nutzdatenPlan,
        Fb2SchmalbandRxUebergabeAuswahl rxUebergabeAuswahl,
        Fb2SchmalbandRxUebergabe rxUebergabe,
        Fb2SchmalbandRxLaborAnnahme rxLaborAnnahme,
        Fb2SchmalbandAudioRxSchattenKette rxSchattenKette,
        Fb2SchmalbandAudioRxTestAuswertung rxTestAuswertung,
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan rxSampleEntscheidungen,
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan rxSoftbitDiagnose,
        Fb2SchmalbandAudioRxDemapperDiagnosePlan rxDemapperDiagnose,
        Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan rxDatenRuecklaufDiagnose,
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan rxFecNutzdatenDiagnose,
        Fb2SchmalbandRxSchattenAnnahme rxSchattenAnnahme,
        Fb2SchmalbandRxVerarbeitungsKandidat rxVerarbeitungsKandidat,
        Fb2SchmalbandRxKettenEreignis rxKettenEreignis,
        bool istGueltig)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, samplePlan.PlanPruefsumme);
        SchreibeUInt16(daten, audioRxSnapshot.SnapshotPruefsumme);
        SchreibeUInt16(daten, audioRxSyncTreffer.TrefferPruefsumme);
        SchreibeUInt16(daten, audioRxTrainingAuswertung.AuswertungPruefsumme);
        SchreibeUInt16(daten, audioRxSymbolfensterPlan.PlanPruefsumme);
        SchreibeUInt16(daten, audioRxSymbolAbtastPlan.PlanPruefsumme);
        SchreibeUInt16(daten, audioRxDemapperPlan.PlanPruefsumme);
        SchreibeUInt16(daten, audioRxDatenPlan.PlanPruefsumme);
        SchreibeUInt16(daten, audioRxNutzdatenPlan.PlanPruefsumme);
        SchreibeUInt16(daten, loopbackPlan.PlanPruefsumme);
        SchreibeUInt16(daten, datenPlan.PlanPruefsumme);
        SchreibeUInt16(daten, nutzdatenPlan.PlanPruefsumme);
        SchreibeUInt16(daten, rxUebergabeAuswahl.AuswahlPruefsumme);
        SchreibeUInt16(daten, rxUebergabe.UebergabePruefsumme);
        SchreibeUInt16(daten, rxLaborAnnahme.AnnahmePruefsumme);
        SchreibeUInt16(daten, rxSchattenKette.KettenPruefsumme);
        SchreibeUInt16(daten, rxTestAuswertung.AuswertungPruefsumme);
        SchreibeUInt16(daten, rxSampleEntscheidungen.PlanPruefsumme);
        SchreibeUInt16(daten, rxSoftbitDiagnose.PlanPruefsumme);
        SchreibeUInt16(daten, rxDemapperDiagnose.PlanPruefsumme);
        SchreibeUInt16(daten, rxDatenRuecklaufDiagnose.PlanPruefsumme);
        SchreibeUInt16(daten, rxFecNutzdatenDiagnose.PlanPruefsumme);
        SchreibeUInt16(daten, rxSchattenAnnahme.SchattenPruefsumme);
        SchreibeUInt16(daten, rxVerarbeitungsKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, rxKettenEreignis.EreignisPruefsumme);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        foreach (var stufe in stufen)
        {
            SchreibeUInt16(daten, stufe.StufenPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// A null value is written like an empty string: a zero length prefix and no bytes. The prefix
    /// keeps adjacent texts apart, so "AB" followed by "C" hashes differently from "A" followed by
    /// "BC".
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Big-endian: 0x1234 is written as 0x12, then 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian with each byte masked, so a negative value such as -1 becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
