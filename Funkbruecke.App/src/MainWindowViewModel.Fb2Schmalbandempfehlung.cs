/*
 * Fills the main window's FB2 narrowband recommendation table and its many narrowband status
 * texts. The full method turns the reference text into UTF-8 bytes and runs them for the robust
 * class through a chain of planners: blocks, FEC/interleaver, symbols, phases, baseband at 48000
 * Hz and samples. It then passes the sample plan, a shadow RX source and a test recording to
 * Fb2SchmalbandRundlauf.ErzeugeStatus. Every RX, loopback and diagnostic figure shown afterwards
 * is read from that one round-trip result, which is also stored in
 * _letzterFb2SchmalbandRundlaufStatus. The short method fills the same table and headline but
 * replaces the planner statuses with skip notices.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds the recommendation rows, the one-row profile table and every narrowband status
    /// string from the robust class and the given reference text. It ends by handing the robust
    /// class and the chain event to three follow-up methods. Each call replans from scratch; the
    /// only state it reads is _sequenz, and it does not change that field.
    /// </summary>
    private void AktualisiereFb2SchmalbandEmpfehlungen(Fb2Betriebsprofil betriebsprofil, string referenzText)
    {
        // The table is cleared first, so rows from an earlier call never pile up. Afterwards it
        // holds exactly one row per entry of EmpfohleneSsbStufen, in catalog order.
        Fb2SchmalbandEmpfehlungen.Clear();

        foreach (var empfehlung in Fb2SchmalbandKatalog.EmpfohleneSsbStufen)
        {
            var kandidat = empfehlung.Kandidat;

            // The row shows the rate range as robust-to-fast, e.g. 300 and 1200 give "300-1,200
            // bit/s" in an English culture, since N0 adds the culture's group separator.
            // AdaptiveRueckschaltung picks "adaptiv" or "fest".
            Fb2SchmalbandEmpfehlungen.Add(new Fb2SchmalbandZeile(
                empfehlung.Stufe,
                kandidat.Kurzname,
                kandidat.AnzeigeName,
                $"{kandidat.BandbreiteHz:N0} Hz",
                $"{kandidat.RobusteNutzrateBitProSekunde:N0}-{kandidat.SchnelleNutzrateBitProSekunde:N0} bit/s",
                $"{kandidat.RobustheitProzent} %",
                kandidat.AdaptiveRueckschaltung ? "adaptiv" : "fest",
                empfehlung.Begruendung));
        }

        // Joins stage and short name of each recommendation in catalog order, e.g. two entries
        // give "A X, B Y". The headline lists the same order as the table.
        var reihenfolge = string.Join(
            ", ",
            Fb2SchmalbandKatalog.EmpfohleneSsbStufen.Select(empfehlung => empfehlung.Stufe + " " + empfehlung.Kandidat.Kurzname));

        // Only the SsbSchmal profile is labelled as the active source. Any other profile makes the
        // text say the table is a reference, naming that profile's display name from
        // Fb2BetriebsprofilKatalog.Hole.
        var quelle = betriebsprofil == Fb2Betriebsprofil.SsbSchmal
            ? "aktives SSB-Profil"
            : "Referenz trotz aktivem Profil " + Fb2BetriebsprofilKatalog.Hole(betriebsprofil).AnzeigeName;

        // The 2400 Hz limit is a literal formatted with N0. It does not come from the candidates'
        // BandbreiteHz, so it stays the same whatever the catalog holds.
        Fb2SchmalbandStatus =
            $"FB2-Schmalband ({quelle}): {reihenfolge}; alle bis {2400:N0} Hz, noch Planung ohne TX.";
        // Only the robust class is planned and shown below; the other recommended stages appear
        // only as table rows.
        var robusteBetriebsklasse = Fb2SchmalbandProfilKatalog.Robust;
        // A null reference text is treated as empty, giving zero bytes. The count is in UTF-8
        // bytes, not characters: "Grüße" has 5 characters but encodes to 7 bytes, because ü and ß
        // take two bytes each.
        var referenzAudioBytes = Encoding.UTF8.GetBytes(referenzText ?? string.Empty);
        var referenzAudioByteAnzahl = referenzAudioBytes.Length;
        // The airtime estimate works from the byte count alone, apart from the block plan. Its
        // ArqBloecke feeds the profile row and the airtime status, while the block status counts
        // robusteBlockplan.Bloecke.
        var robusteAirtime = Fb2SchmalbandProfilKatalog.SchaetzeAirtime(
            robusteBetriebsklasse,
            referenzAudioByteAnzahl);
        // The sequence number is one above _sequenz, clamped to 0..65535 before the cast so it
        // cannot wrap. If _sequenz is 65535, the sum 65536 is clamped to 65535 rather than
        // becoming 0.
        var robusteBlockplan = Fb2SchmalbandBlockCodec.ErzeugeBloecke(
            robusteBetriebsklasse,
            (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue),
            referenzAudioBytes);
        // Each planner takes only the output of the one before it, so their order is fixed.
        // Changing an earlier stage changes every later plan and checksum.
        var robusterFecPlan = Fb2SchmalbandFecInterleaver.ErzeugeLaborcode(robusteBlockplan);
        var robusterSymbolplan = Fb2SchmalbandSymbolPlaner.ErzeugeSymbolplan(robusterFecPlan);
        var robusterPhasenplan = Fb2SchmalbandPhasenPlaner.ErzeugePhasenplan(robusterSymbolplan);
        // The 48000 Hz sample rate is set here. The basisband status reports it back through
        // AbtastrateHz and derives SamplesProSymbol and GesamtSamples from it.
        var robusterBasisbandplan = Fb2SchmalbandBasisbandPlaner.ErzeugeBasisbandplan(robusterPhasenplan, 48000);
        var robusterSampleplan = Fb2SchmalbandSampleSynthese.ErzeugeSampleplan(robusterBasisbandplan);
        // The shadow source is built without arguments, while the test recording is built from the
        // planned samples. Both go into the round-trip evaluation together with the sample plan.
        var schattenAudioRxKandidatenQuelle = ErzeugeFb2SchmalbandAudioRxKandidatenQuelle();
        var robusteAudioRxTestAufzeichnung = ErzeugeFb2SchmalbandAudioRxTestAufzeichnung(robusterSampleplan);
        // One call yields every RX, loopback, handover and diagnostic result used below. Nothing
        // in this method evaluates those stages itself.
        var rundlaufStatus = Fb2SchmalbandRundlauf.ErzeugeStatus(
            robusterSampleplan,
            schattenAudioRxKandidatenQuelle,
            robusteAudioRxTestAufzeichnung);
        // The round-trip result is stored before any status text is written.
        _letzterFb2SchmalbandRundlaufStatus = rundlaufStatus;
        // These locals only alias parts of the round-trip result for the status strings; nothing
        // is recomputed.
        var audioRxSnapshot = rundlaufStatus.AudioRxSnapshot;
        var audioRxSyncTreffer = rundlaufStatus.AudioRxSyncTreffer;
        var audioRxTrainingAuswertung = rundlaufStatus.AudioRxTrainingAuswertung;
        var robusterAudioRxSymbolfensterPlan = rundlaufStatus.AudioRxSymbolfensterPlan;
        var robusterAbtastPlan = rundlaufStatus.AudioRxSymbolAbtastPlan;
        var robusterDemapperPlan = rundlaufStatus.AudioRxDemapperPlan;
        var robusterAudioRxDatenPlan = rundlaufStatus.AudioRxDatenPlan;
        var robusterAudioRxNutzdatenPlan = rundlaufStatus.AudioRxNutzdatenPlan;
        var robusterLoopbackPlan = rundlaufStatus.LoopbackPlan;
        var robusterLoopbackDatenPlan = rundlaufStatus.DatenPlan;
        var robusterLoopbackNutzdatenPlan = rundlaufStatus.NutzdatenPlan;
        var robusteRxUebergabeAuswahl = rundlaufStatus.RxUebergabeAuswahl;
        var robusteRxUebergabe = rundlaufStatus.RxUebergabe;
        var robusteRxLaborAnnahme = rundlaufStatus.RxLaborAnnahme;
        var robusteAudioRxSchattenKette = rundlaufStatus.RxSchattenKette;
        var robusteAudioRxTestAuswertung = rundlaufStatus.RxTestAuswertung;
        var robusterSampleEntscheidungsPlan = rundlaufStatus.RxSampleEntscheidungen;
        var robusterSoftbitDiagnosePlan = rundlaufStatus.RxSoftbitDiagnose;
        var robusterDemapperDiagnosePlan = rundlaufStatus.RxDemapperDiagnose;
        var robusterDatenRuecklaufDiagnosePlan = rundlaufStatus.RxDatenRuecklaufDiagnose;
        var robusterFecNutzdatenDiagnosePlan = rundlaufStatus.RxFecNutzdatenDiagnose;
        var robusteRxSchattenAnnahme = rundlaufStatus.RxSchattenAnnahme;
        // The shadow source is replaced by the one carried in the shadow acceptance. The RX source
        // status further down reports this instance, not the one created before the round trip.
        schattenAudioRxKandidatenQuelle = robusteRxSchattenAnnahme.AudioRxKandidatenQuelle;
        var robusterRxVerarbeitungsKandidat = rundlaufStatus.RxVerarbeitungsKandidat;
        var robustesRxKettenEreignis = rundlaufStatus.RxKettenEreignis;
        // The candidate comparison comes from the handover selection, not straight from the
        // round-trip result.
        var robusterRxKandidatenVergleich = robusteRxUebergabeAuswahl.KandidatenVergleich;
        // A fully congruent comparison becomes a short fixed phrase; otherwise its Sperrgrund is
        // shown verbatim in the RX path status.
        var rxMassnahmeEinzeiler = robusterRxKandidatenVergleich.IstVollstaendigDeckungsgleich
            ? "Vergleich deckungsgleich"
            : robusterRxKandidatenVergleich.Sperrgrund;
        // The profile table is rebuilt with exactly one row, the robust class. Its last column
        // combines ARQ block count, total bits and the send and ACK-inclusive times formatted by
        // FormatiereFb2Dauer.
        Fb2SchmalbandProfile.Clear();
        Fb2SchmalbandProfile.Add(new Fb2SchmalbandProfilZeile(
            robusteBetriebsklasse.Kurzname,
            robusteBetriebsklasse.Modulation,
            $"{robusteBetriebsklasse.BandbreiteHz:N0} Hz",
            $"Sync {robusteBetriebsklasse.SynchronwortBits} bit · Präambel {robusteBetriebsklasse.PraeambelBits} bit · Pilot {robusteBetriebsklasse.PilotBitsJeBlock} bit/Block",
            $"{robusteBetriebsklasse.Fec} · Interleaver {robusteBetriebsklasse.InterleaverTiefeMillisekunden:N0} ms",
            $"ARQ {robusteBetriebsklasse.ArqNutzdatenBytesJeBlock} B/Block · ACK {robusteBetriebsklasse.ArqAckFensterMillisekunden:N0} ms · max. {robusteBetriebsklasse.MaximaleWiederholungen} Wiederholungen",
            $"{robusteAirtime.ArqBloecke} Block(s), {robusteAirtime.GesamtBits:N0} bit, TX {FormatiereFb2Dauer(robusteAirtime.SendezeitSekunden)}, mit ACK {FormatiereFb2Dauer(robusteAirtime.GesamtzeitMitAckSekunden)}"));
        // The frame status shows the class's Synchronisation text unchanged.
        Fb2SchmalbandRahmenStatus =
            $"FB2-Schmalband-Rahmenplan {robusteBetriebsklasse.Kurzname}: {robusteBetriebsklasse.Synchronisation}";
        Fb2SchmalbandAirtimeStatus =
            $"FB2-Schmalband-Airtime {robusteBetriebsklasse.Kurzname}: {referenzAudioByteAnzahl} Byte Nutzdaten, {robusteAirtime.ArqBloecke} ARQ-Block(s), {robusteAirtime.GesamtBits:N0} bit inklusive FEC/Sync/Piloten, mit ACK-Fenstern {FormatiereFb2Dauer(robusteAirtime.GesamtzeitMitAckSekunden)}.";
        // The block status takes its count from the real block plan, which can differ from the
        // airtime estimate's ArqBloecke.
        Fb2SchmalbandBlockStatus =
            $"FB2-Schmalband-Blockcodec {robusteBetriebsklasse.Kurzname}: {robusteBlockplan.Bloecke.Count} ARQ-Block(s), {robusteBetriebsklasse.ArqNutzdatenBytesJeBlock} B max., FEC-Eingang {robusteBlockplan.FecEingangBits:N0} bit, Kopf-/Nutzdaten-CRC prüfbar; noch ohne Modulation.";
        // Indexes the first FEC block, so the FEC plan must contain at least one block when this
        // line runs.
        Fb2SchmalbandFecStatus =
            $"FB2-Schmalband-FEC {robusteBetriebsklasse.Kurzname}: Rate-1/2-Laborcode {robusterFecPlan.CodierteBits:N0} bit, Interleaver {robusterFecPlan.InterleaverTiefeMillisekunden:N0} ms, {robusterFecPlan.Bloecke[0].InterleaverSpalten} Spalten im ersten Block; noch ohne Modulation.";
        // Joins the short names of the groups in the first symbol block with "/", e.g. groups P, S
        // and D give "P/S/D". This also needs at least one symbol block.
        var robusteSymbolgruppen = string.Join("/", robusterSymbolplan.Bloecke[0].Gruppen.Select(gruppe => gruppe.Kurzname));
        Fb2SchmalbandSymbolStatus =
            $"FB2-Schmalband-Symbolplan {robusteBetriebsklasse.Kurzname}: {robusterSymbolplan.SymbolAnzahl:N0} Symbol(e), Gruppen {robusteSymbolgruppen}, Symbolzeit {FormatiereFb2Dauer(robusterSymbolplan.SendezeitSekunden)}; noch ohne Audio.";
        // Like the FEC and symbol lines, this assumes the phase plan has at least one block.
        var ersterRobusterPhasenBlock = robusterPhasenplan.Bloecke[0];
        Fb2SchmalbandPhasenStatus =
            $"FB2-Schmalband-Phasenplan {robusteBetriebsklasse.Kurzname}: {robusterPhasenplan.SymbolAnzahl:N0} Phasenpunkt(e), Start {robusterPhasenplan.StartphaseGrad}°, Ende {robusterPhasenplan.EndphaseGrad}°, erster Block {ersterRobusterPhasenBlock.Gruppen.Count} Gruppe(n); noch ohne Audio.";
        Fb2SchmalbandBasisbandStatus =
            $"FB2-Schmalband-Basisband {robusteBetriebsklasse.Kurzname}: {robusterBasisbandplan.AbtastrateHz:N0} Hz, {robusterBasisbandplan.SamplesProSymbol} Samples/Symbol, {robusterBasisbandplan.GesamtSamples:N0} geplante Samples, {robusterBasisbandplan.Pulsform} β={robusterBasisbandplan.RollOff:0.00}; noch ohne Audiosamples.";
        // X4 prints checksums as four uppercase hex digits with leading zeros, e.g. 0x0A3 becomes
        // "00A3". The same format is used for every CRC below.
        Fb2SchmalbandSampleStatus =
            $"FB2-Schmalband-Samples {robusteBetriebsklasse.Kurzname}: {robusterSampleplan.GesamtSamples:N0} interne I/Q-Samples, Peak {robusterSampleplan.Spitzenwert:0.000}, RMS {robusterSampleplan.Effektivwert:0.000}, CRC {robusterSampleplan.PlanPruefsumme:X4}; noch ohne Audioausgabe.";
        Fb2SchmalbandAudioRxVorstufeStatus =
            $"FB2-Schmalband-Audio-RX-Vorstufe {robusteBetriebsklasse.Kurzname}: {audioRxSnapshot.Fenster.Count:N0} Fenster, Sync {audioRxSnapshot.SynchronfensterSampleAnzahl:N0} Samples ab {audioRxSnapshot.SynchronfensterStartSample:N0}, Daten ab {audioRxSnapshot.ErstesDatenSample:N0}, CRC {audioRxSnapshot.SnapshotPruefsumme:X4}; noch ohne produktive Demodulation.";
        // The "+#;-#;0" format signs the timing offset explicitly: 3 gives "+3", -2 gives "-2" and
        // 0 gives "0".
        Fb2SchmalbandAudioRxSyncStatus =
            $"FB2-Schmalband-Audio-RX-Sync {robusteBetriebsklasse.Kurzname}: {(audioRxSyncTreffer.IstGefunden ? "gefunden" : "unsicher")}, Qualität {audioRxSyncTreffer.QualitaetProzent:N0} %, Timing {audioRxSyncTreffer.TimingAbweichungSamples:+#;-#;0} Sample(s), CRC {audioRxSyncTreffer.TrefferPruefsumme:X4}; noch ohne Nutzdaten-Demodulation.";
        Fb2SchmalbandAudioRxTrainingStatus =
            $"FB2-Schmalband-Audio-RX-Training {robusteBetriebsklasse.Kurzname}: {(audioRxTrainingAuswertung.IstGueltig ? "geprüft" : "gesperrt")}, {audioRxTrainingAuswertung.Fenster.Count:N0} Pilotfenster, Suchbereich ±{audioRxTrainingAuswertung.FrequenzSuchbereichHz} Hz, Rest {audioRxTrainingAuswertung.MaximaleRestFrequenzAbweichungHz:0.0}/{audioRxTrainingAuswertung.ZielRestabweichungHz} Hz, Qualität {audioRxTrainingAuswertung.QualitaetProzent:N0} %, CRC {audioRxTrainingAuswertung.AuswertungPruefsumme:X4}; noch ohne Nutzdaten-Demodulation.";
        // The start correction uses the same three-section idea with one decimal: 0.4 gives
        // "+0.4", -1.5 gives "-1.5" and 0 gives "0.0".
        Fb2SchmalbandAudioRxSymbolfensterStatus =
            $"FB2-Schmalband-Audio-RX-Symbolfenster {robusteBetriebsklasse.Kurzname}: {(robusterAudioRxSymbolfensterPlan.IstGueltig ? "geplant" : "gesperrt")}, {robusterAudioRxSymbolfensterPlan.Fenster.Count:N0} Datenfenster, {robusterAudioRxSymbolfensterPlan.SymbolAnzahl:N0} Symbol(e), Startkorrektur {robusterAudioRxSymbolfensterPlan.MittlereStartKorrekturSamples:+0.0;-0.0;0.0} Sample(s), Rest {robusterAudioRxSymbolfensterPlan.MittlereRestFrequenzAbweichungHz:0.0} Hz, CRC {robusterAudioRxSymbolfensterPlan.PlanPruefsumme:X4}; noch ohne Nutzdaten-Demodulation.";
        Fb2SchmalbandAudioRxAbtastStatus =
            $"FB2-Schmalband-Audio-RX-Abtastung {robusteBetriebsklasse.Kurzname}: {(robusterAbtastPlan.IstGueltig ? "geplant" : "gesperrt")}, {robusterAbtastPlan.SymbolAnzahl:N0} Abtastpunkt(e), {robusterAbtastPlan.SoftbitAnzahl:N0} Softbit(s), Qualität {robusterAbtastPlan.MittlereQualitaetProzent:N0} %, CRC {robusterAbtastPlan.PlanPruefsumme:X4}; noch ohne Symbolentscheidung.";
        Fb2SchmalbandAudioRxDemapperStatus =
            $"FB2-Schmalband-Audio-RX-Demapper {robusteBetriebsklasse.Kurzname}: {(robusterDemapperPlan.IstGueltig ? "gruppiert" : "gesperrt")}, {robusterDemapperPlan.Gruppen.Count:N0} Gruppe(n), {robusterDemapperPlan.SoftbitAnzahl:N0} Softbit(s), Zuverlässigkeit {robusterDemapperPlan.MittlereZuverlaessigkeitProzent:N0} %, CRC {robusterDemapperPlan.PlanPruefsumme:X4}; noch ohne echte Sampleentscheidung.";
        Fb2SchmalbandAudioRxDatenStatus =
            $"FB2-Schmalband-Audio-RX-Datenrücklauf {robusteBetriebsklasse.Kurzname}: {(robusterAudioRxDatenPlan.IstGueltig ? "vorbereitet" : "gesperrt")}, {robusterAudioRxDatenPlan.InterleaverBytes:N0} Interleaverbyte(s), {robusterAudioRxDatenPlan.SystematischeBytes:N0} FEC-Eingangsbyte(s), {robusterAudioRxDatenPlan.SoftbitFehler:N0} Softbitfehler, CRC {robusterAudioRxDatenPlan.PlanPruefsumme:X4}; noch ohne echte RX-Samples.";
        Fb2SchmalbandAudioRxNutzdatenStatus =
            $"FB2-Schmalband-Audio-RX-Nutzdatenrücklauf {robusteBetriebsklasse.Kurzname}: {(robusterAudioRxNutzdatenPlan.IstGueltig ? "rekonstruiert" : "gesperrt")}, {robusterAudioRxNutzdatenPlan.GueltigeBloecke:N0}/{robusterAudioRxNutzdatenPlan.Bloecke.Count:N0} Block(e), {robusterAudioRxNutzdatenPlan.NutzdatenBytes:N0} Nutzdatenbyte(s), {robusterAudioRxNutzdatenPlan.FehlerhafteBytes:N0} Bytefehler, CRC {robusterAudioRxNutzdatenPlan.PlanPruefsumme:X4}; noch ohne echte RX-Samples.";
        // Reports the shadow source reassigned from the shadow acceptance. EingangAktiv and
        // IstBereit are shown as separate phrases, so an active input can still read "noch nicht
        // bereit".
        Fb2SchmalbandRxQuelleStatus =
            $"FB2-Schmalband-RX-Quelle {robusteBetriebsklasse.Kurzname}: {schattenAudioRxKandidatenQuelle.EingangSamples:N0} Samples, {schattenAudioRxKandidatenQuelle.DauerSekunden:0.0} s, {(schattenAudioRxKandidatenQuelle.EingangAktiv ? "Audioeingang aktiv" : "Audioeingang pausiert")}, {(schattenAudioRxKandidatenQuelle.IstBereit ? "als Schattenquelle vorbereitet" : "noch nicht bereit")}, CRC {schattenAudioRxKandidatenQuelle.QuellePruefsumme:X4}; noch ohne produktive Sampleentscheidung.";
        // Each of the six shadow-chain stages gets its own bereit/wartet word next to the
        // BereiteStufen/StufenAnzahl count.
        Fb2SchmalbandRxSchattenKetteStatus =
            $"FB2-Schmalband-RX-Schattenkette {robusteBetriebsklasse.Kurzname}: {robusteAudioRxSchattenKette.BereiteStufen:N0}/{robusteAudioRxSchattenKette.StufenAnzahl:N0} Stufe(n), Sync {(robusteAudioRxSchattenKette.SynchronwortBereit ? "bereit" : "wartet")}, Training {(robusteAudioRxSchattenKette.TrainingBereit ? "bereit" : "wartet")}, Fenster {(robusteAudioRxSchattenKette.SymbolfensterBereit ? "bereit" : "wartet")}, Demapper {(robusteAudioRxSchattenKette.DemapperBereit ? "bereit" : "wartet")}, FEC {(robusteAudioRxSchattenKette.DatenRuecklaufBereit ? "bereit" : "wartet")}, Nutzdaten {(robusteAudioRxSchattenKette.NutzdatenRuecklaufBereit ? "bereit" : "wartet")}, fehlend {robusteAudioRxSchattenKette.FehlendeSamples:N0} Sample(s), CRC {robusteAudioRxSchattenKette.KettenPruefsumme:X4}; nur Schattenmetadaten.";
        // Compares the recording's sample count with the expected frame length; the signed
        // Abweichung uses the same format as the timing offset. IstAuswertbar and IstFreigegeben
        // are shown separately, so an evaluable recording can still lack release.
        Fb2SchmalbandRxTestStatus =
            $"FB2-Schmalband-RX-Testauswertung {robusteBetriebsklasse.Kurzname}: {(robusteAudioRxTestAuswertung.IstAuswertbar ? "auswertbar" : "wartet")}, {robusteAudioRxTestAuswertung.Aufzeichnung.SampleAnzahl:N0}/{robusteAudioRxTestAuswertung.ErwarteteRahmenSamples:N0} Sample(s), Abweichung {robusteAudioRxTestAuswertung.SampleAbweichung:+#;-#;0}, Peak {robusteAudioRxTestAuswertung.Aufzeichnung.Spitzenwert:0.000}, RMS {robusteAudioRxTestAuswertung.Aufzeichnung.Effektivwert:0.000}, CRC {robusteAudioRxTestAuswertung.AuswertungPruefsumme:X4}; {(robusteAudioRxTestAuswertung.IstFreigegeben ? "freigegeben" : "keine produktive RX-Freigabe")}.";
        // Each of the next five diagnostic statuses shows hits over decidable items, then
        // deviations and a checksum. It ends with "freigegeben" only when that plan's
        // IstFreigegeben is set, otherwise "nur Diagnose".
        Fb2SchmalbandRxSampleEntscheidungStatus =
            $"FB2-Schmalband-RX-Sampleentscheidungen {robusteBetriebsklasse.Kurzname}: {(robusterSampleEntscheidungsPlan.IstAuswertbar ? "geprüft" : "wartet")}, {robusterSampleEntscheidungsPlan.ReferenzTreffer:N0}/{robusterSampleEntscheidungsPlan.EntscheidbareSymbole:N0} Treffer, {robusterSampleEntscheidungsPlan.Abweichungen:N0} Abweichung(en), Pegel {robusterSampleEntscheidungsPlan.MittlererPegelProzent:N0} %, CRC {robusterSampleEntscheidungsPlan.PlanPruefsumme:X4}; {(robusterSampleEntscheidungsPlan.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxSoftbitDiagnoseStatus =
            $"FB2-Schmalband-RX-Softbitdiagnose {robusteBetriebsklasse.Kurzname}: {(robusterSoftbitDiagnosePlan.IstAuswertbar ? "geprüft" : "wartet")}, {robusterSoftbitDiagnosePlan.ReferenzTreffer:N0}/{robusterSoftbitDiagnosePlan.EntscheidbareSoftbits:N0} Softbit-Treffer, {robusterSoftbitDiagnosePlan.Abweichungen:N0} Abweichung(en), Zuverlässigkeit {robusterSoftbitDiagnosePlan.MittlereZuverlaessigkeitProzent:N0} %, CRC {robusterSoftbitDiagnosePlan.PlanPruefsumme:X4}; {(robusterSoftbitDiagnosePlan.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxDemapperDiagnoseStatus =
            $"FB2-Schmalband-RX-Demapperdiagnose {robusteBetriebsklasse.Kurzname}: {(robusterDemapperDiagnosePlan.IstAuswertbar ? "geprüft" : "wartet")}, {robusterDemapperDiagnosePlan.AuswertbareGruppen:N0}/{robusterDemapperDiagnosePlan.GruppenAnzahl:N0} Gruppe(n), {robusterDemapperDiagnosePlan.ReferenzTreffer:N0}/{robusterDemapperDiagnosePlan.SoftbitAnzahl:N0} Softbit-Treffer, {robusterDemapperDiagnosePlan.Abweichungen:N0} Abweichung(en), CRC {robusterDemapperDiagnosePlan.PlanPruefsumme:X4}; {(robusterDemapperDiagnosePlan.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxDatenRuecklaufDiagnoseStatus =
            $"FB2-Schmalband-RX-Datenrücklaufdiagnose {robusteBetriebsklasse.Kurzname}: {(robusterDatenRuecklaufDiagnosePlan.IstAuswertbar ? "geprüft" : "wartet")}, {robusterDatenRuecklaufDiagnosePlan.AuswertbareBloecke:N0}/{robusterDatenRuecklaufDiagnosePlan.BlockAnzahl:N0} Block(e), {robusterDatenRuecklaufDiagnosePlan.ByteTreffer:N0}/{robusterDatenRuecklaufDiagnosePlan.ByteAnzahl:N0} Byte-Treffer, {robusterDatenRuecklaufDiagnosePlan.BitAbweichungen:N0} Bitabweichung(en), CRC {robusterDatenRuecklaufDiagnosePlan.PlanPruefsumme:X4}; {(robusterDatenRuecklaufDiagnosePlan.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        Fb2SchmalbandRxFecNutzdatenDiagnoseStatus =
            $"FB2-Schmalband-RX-FEC-/Nutzdatendiagnose {robusteBetriebsklasse.Kurzname}: {(robusterFecNutzdatenDiagnosePlan.IstAuswertbar ? "geprüft" : "wartet")}, {robusterFecNutzdatenDiagnosePlan.GueltigeFecBloecke:N0}/{robusterFecNutzdatenDiagnosePlan.BlockAnzahl:N0} FEC-Block(e), {robusterFecNutzdatenDiagnosePlan.GueltigeNutzdatenBloecke:N0} Nutzdatenblock(e), {robusterFecNutzdatenDiagnosePlan.FecEingangByteAbweichungen:N0} FEC- und {robusterFecNutzdatenDiagnosePlan.NutzdatenByteAbweichungen:N0} Nutzdatenabweichung(en), CRC {robusterFecNutzdatenDiagnosePlan.PlanPruefsumme:X4}; {(robusterFecNutzdatenDiagnosePlan.IstFreigegeben ? "freigegeben" : "nur Diagnose")}.";
        // The three loopback statuses read the internal loopback plans of the round-trip result,
        // not the audio RX plans shown above.
        Fb2SchmalbandLoopbackStatus =
            $"FB2-Schmalband-Loopback {robusteBetriebsklasse.Kurzname}: {robusterLoopbackPlan.GueltigeSymbole:N0}/{robusterLoopbackPlan.SymbolAnzahl:N0} Symbol(e) intern zurückgewonnen, max. Fehler {robusterLoopbackPlan.MaximalerPhasenFehlerGrad:0.00}°, Amp {robusterLoopbackPlan.MittlereAmplitude:0.000}; ohne RX-Audio.";
        Fb2SchmalbandLoopbackDatenStatus =
            $"FB2-Schmalband-Datenrücklauf {robusteBetriebsklasse.Kurzname}: {robusterLoopbackDatenPlan.GueltigeBloecke:N0}/{robusterLoopbackDatenPlan.Bloecke.Count:N0} Block(e), {robusterLoopbackDatenPlan.InterleaverBytes:N0} Interleaverbyte(s), {robusterLoopbackDatenPlan.SystematischeBytes:N0} FEC-Eingangsbyte(s), {robusterLoopbackDatenPlan.FehlerhafteBytes:N0} Bytefehler; ohne RX-Audio.";
        Fb2SchmalbandNutzdatenStatus =
            $"FB2-Schmalband-Nutzdatenrücklauf {robusteBetriebsklasse.Kurzname}: {robusterLoopbackNutzdatenPlan.GueltigeBloecke:N0}/{robusterLoopbackNutzdatenPlan.Bloecke.Count:N0} Block(e), {robusterLoopbackNutzdatenPlan.NutzdatenBytes:N0} Nutzdatenbyte(s), {robusterLoopbackNutzdatenPlan.FehlerhafteBytes:N0} Bytefehler, CRC {robusterLoopbackNutzdatenPlan.PlanPruefsumme:X4}; ohne RX-Audio.";
        // Summarises the round trip as valid stages over all stages plus failed stages, and
        // appends the result's own Kurzstatus text.
        Fb2SchmalbandRundlaufStatus =
            $"FB2-Schmalband-Rundlauf {robusteBetriebsklasse.Kurzname}: {rundlaufStatus.GueltigeStufen:N0}/{rundlaufStatus.StufenAnzahl:N0} Stufen gültig, {rundlaufStatus.FehlerhafteStufen:N0} Fehler, CRC {rundlaufStatus.RundlaufPruefsumme:X4}; {rundlaufStatus.Kurzstatus}.";
        // Lists three candidates: audio RX, RDF shadow and loopback. It adds their pairwise byte
        // deviations, the comparison phrase from above and whether the switch to audio RX is
        // released.
        Fb2SchmalbandRxPfadStatus =
            $"FB2-Schmalband-RX-Pfadauswahl {robusteBetriebsklasse.Kurzname}: aktiv {robusteRxUebergabeAuswahl.AktiverPfad}, Audio-RX {(robusteRxUebergabeAuswahl.AudioRxKandidat.IstTechnischBereit ? "prüfbar" : "gesperrt")} ({robusteRxUebergabeAuswahl.AudioRxKandidat.NutzdatenBytes:N0} Byte, CRC {robusteRxUebergabeAuswahl.AudioRxKandidat.NutzdatenPruefsumme:X4}), RDF-Schatten {(robusteRxUebergabeAuswahl.AudioRxSchattenKandidat.IstTechnischBereit ? "prüfbar" : "gesperrt")} ({robusteRxUebergabeAuswahl.AudioRxSchattenKandidat.NutzdatenBytes:N0} Byte, CRC {robusteRxUebergabeAuswahl.AudioRxSchattenKandidat.NutzdatenPruefsumme:X4}), Loopback {(robusteRxUebergabeAuswahl.LoopbackKandidat.IstTechnischBereit ? "bereit" : "gesperrt")} ({robusteRxUebergabeAuswahl.LoopbackKandidat.NutzdatenBytes:N0} Byte), ARX/LBK {robusterRxKandidatenVergleich.AudioRxMitLoopbackByteAbweichungen:N0}, RDF/LBK {robusterRxKandidatenVergleich.RdfMitLoopbackByteAbweichungen:N0}, ARX/RDF {robusterRxKandidatenVergleich.AudioRxMitRdfByteAbweichungen:N0}; {rxMassnahmeEinzeiler}; {(robusteRxUebergabeAuswahl.UmschaltungFreigegeben ? "Audio-RX freigegeben" : "Audio-RX noch nicht freigegeben")}; CRC {robusteRxUebergabeAuswahl.AuswahlPruefsumme:X4}.";
        Fb2SchmalbandRxUebergabeStatus =
            $"FB2-Schmalband-RX-Übergabe {robusteBetriebsklasse.Kurzname}: {robusteRxUebergabe.NutzdatenBytes:N0} Byte Nutzlast, CRC {robusteRxUebergabe.NutzdatenPruefsumme:X4}, {(robusteRxUebergabe.IstBereit ? "bereit" : "nicht bereit")}; noch ohne echten FB2-RX.";
        // The chain status shows Meldung without a closing period, unlike the other statuses.
        Fb2SchmalbandRxKetteStatus =
            $"FB2-Schmalband-RX-Kette {robusteBetriebsklasse.Kurzname}: {robustesRxKettenEreignis.Status}, Schatten {(robustesRxKettenEreignis.IstSchattenAbweichung ? "Abweichung" : "deckungsgleich")}, CRC {robustesRxKettenEreignis.EreignisPruefsumme:X4}; {robustesRxKettenEreignis.Meldung}";
        Fb2SchmalbandRxLaborStatus =
            $"FB2-Schmalband-RX-Laborannahme {robusteBetriebsklasse.Kurzname}: {(robusteRxLaborAnnahme.IstGueltig ? "angenommen" : "gesperrt")}, {(robusteRxLaborAnnahme.IstFb2Rahmen ? "FB2-Rahmen erkannt" : "Laborpayload")}, CRC {robusteRxLaborAnnahme.AnnahmePruefsumme:X4}; noch ohne produktiven FB2-RX.";
        // The shadow acceptance status shows payload equality and acceptance equality separately,
        // so one can read "gleich" while the other reads "abweichend".
        Fb2SchmalbandRxSchattenStatus =
            $"FB2-Schmalband-RX-Schattenannahme {robusteBetriebsklasse.Kurzname}: {(robusteRxSchattenAnnahme.IstGueltig ? "deckungsgleich" : "gesperrt")}, Quelle {(robusteRxSchattenAnnahme.EingangspufferQuelleBereit ? "Eingangspuffer bereit" : "Laborquelle")}, Schattenkette {robusteRxSchattenAnnahme.AudioRxSchattenKette.BereiteStufen:N0}/{robusteRxSchattenAnnahme.AudioRxSchattenKette.StufenAnzahl:N0}, Audio-RX {(robusteRxSchattenAnnahme.AudioRxIstFb2Rahmen ? "FB2-Rahmen" : "Laborpayload")}, {robusteRxSchattenAnnahme.AudioRxNutzdatenBytes:N0} Byte, Nutzdaten {(robusteRxSchattenAnnahme.NutzdatenGleich ? "gleich" : "abweichend")}, Annahme {(robusteRxSchattenAnnahme.AnnahmeGleich ? "gleich" : "abweichend")}, CRC {robusteRxSchattenAnnahme.SchattenPruefsumme:X4}; keine aktive Übergabe.";
        // The three follow-up calls run only after every status above has been written. They all
        // get the same robust class and chain event, and the pipeline check also gets the
        // processing candidate.
        AktualisiereFb2SchmalbandRxMassnahmen(robusteBetriebsklasse, robustesRxKettenEreignis);
        AktualisiereFb2SchmalbandRxLaborEreignis(robusteBetriebsklasse, robustesRxKettenEreignis);
        PruefeFb2SchmalbandRxPipelineKandidat(
            robusteBetriebsklasse,
            robusterRxVerarbeitungsKandidat,
            robustesRxKettenEreignis);
    }
    /// <summary>
    /// Fast variant: rebuilds the same recommendation table and headline without planning or the
    /// round trip. It writes placeholders for the planner and pipeline statuses. It never assigns
    /// the profile table, the airtime, frame, RX and loopback statuses, or
    /// _letzterFb2SchmalbandRundlaufStatus, so those keep whatever an earlier full run left.
    /// </summary>
    private void AktualisiereFb2SchmalbandEmpfehlungenKurz(Fb2Betriebsprofil betriebsprofil)
    {
        // Cleared first, as in the full method, so the table ends with one row per recommended
        // stage.
        Fb2SchmalbandEmpfehlungen.Clear();

        foreach (var empfehlung in Fb2SchmalbandKatalog.EmpfohleneSsbStufen)
        {
            var kandidat = empfehlung.Kandidat;

            Fb2SchmalbandEmpfehlungen.Add(new Fb2SchmalbandZeile(
                empfehlung.Stufe,
                kandidat.Kurzname,
                kandidat.AnzeigeName,
                $"{kandidat.BandbreiteHz:N0} Hz",
                $"{kandidat.RobusteNutzrateBitProSekunde:N0}-{kandidat.SchnelleNutzrateBitProSekunde:N0} bit/s",
                $"{kandidat.RobustheitProzent} %",
                kandidat.AdaptiveRueckschaltung ? "adaptiv" : "fest",
                empfehlung.Begruendung));
        }

        // Same order string and source choice as the full method, so both headlines list the
        // stages identically.
        var reihenfolge = string.Join(
            ", ",
            Fb2SchmalbandKatalog.EmpfohleneSsbStufen.Select(empfehlung => empfehlung.Stufe + " " + empfehlung.Kandidat.Kurzname));
        var quelle = betriebsprofil == Fb2Betriebsprofil.SsbSchmal
            ? "aktives SSB-Profil"
            : "Referenz trotz aktivem Profil " + Fb2BetriebsprofilKatalog.Hole(betriebsprofil).AnzeigeName;

        // The headline points to FB2-Aktualisieren for the full analysis instead of naming the
        // 2400 Hz limit.
        Fb2SchmalbandStatus =
            $"FB2-Schmalband ({quelle}): {reihenfolge}; Kurzansicht geladen. Vollständige SB-R-/RX-Laboranalyse per FB2-Aktualisieren.";
        // Only the six planner statuses and the pipeline status get skip notices. Every other
        // narrowband status keeps its previous text.
        Fb2SchmalbandBlockStatus = "FB2-SB-R-Blockcodec: beim Schnellstart übersprungen.";
        Fb2SchmalbandFecStatus = "FB2-SB-R-FEC/Interleaver: beim Schnellstart übersprungen.";
        Fb2SchmalbandSymbolStatus = "FB2-SB-R-Symbole: beim Schnellstart übersprungen.";
        Fb2SchmalbandPhasenStatus = "FB2-SB-R-Phasen: beim Schnellstart übersprungen.";
        Fb2SchmalbandBasisbandStatus = "FB2-SB-R-Basisband: beim Schnellstart übersprungen.";
        Fb2SchmalbandSampleStatus = "FB2-SB-R-Samples: beim Schnellstart übersprungen.";
        // The pipeline status is set directly here, because this variant never calls
        // PruefeFb2SchmalbandRxPipelineKandidat.
        Fb2SchmalbandRxPipelineStatus = "FB2-Schmalband-RX-Verarbeitung: vollständige Laboranalyse beim Schnellstart übersprungen.";
    }
}
