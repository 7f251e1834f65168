/*
 * Builds three successive evidence stages for a local FB2 MVP audio test, each gated by the one
 * before. The first is a prepared output order built from a single-test release mask. The second
 * is a local playback record that adds reported playback and live PTT state, and the third is a
 * device loopback capture that adds audio-input, HF-separation and sample-count facts. Each stage
 * evaluates five numbered points marked OK, Warnung or Sperre, counts blocking points through
 * IstSperre, and derives status, summary, output line and next action from that count. A checksum
 * from BerechneFb2MvpFolgePruefsumme over a stage label and invariant-culture field strings ties
 * each stage to its inputs and is carried into the next, so callers run the stages in order and
 * flatten each result with its report-section method.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Stage labels passed as the first argument to BerechneFb2MvpFolgePruefsumme, so the playback
    /// and loopback checksums are computed under different labels even for similar field values;
    /// the preparation stage passes its own label as an inline literal.
    /// </summary>
    private const string LokaleAudioausgabeBereich = "LokaleAudioausgabe";
    private const string GeraeteLoopbackBereich = "GeraeteLoopback";

    /// <summary>
    /// Turns a single-test release into a prepared output order that starts no playback; the flags
    /// and counts it returns are what the playback stage checks next.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung ErzeugeFolgebelegFb2MvpAudioTestausgabeVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe freigabe)
    {
        // The release mask counts only if it is ready, local audio output is still locked, its
        // status is not a Sperre per IstSperre and it reports no blocking points.
        var freigabemaskeOk = freigabe.FreigabemaskeBereit && freigabe.LokaleAudioausgabeWeiterGesperrt && !IstSperre(freigabe.Status) && freigabe.BlockierendePunkte == 0;
        // Buffer readiness includes freigabemaskeOk, so a failed mask also fails the buffer. The
        // rate must be exactly 48000 Hz, at least one sample is needed, and the format only has to
        // contain "PCM" in any letter case, so "pcm16" passes. Audioformat must not be null, since
        // Contains is called on it.
        var pufferOk = freigabemaskeOk && freigabe.SampleAnzahl > 0 && freigabe.AbtastrateHz == 48000 && freigabe.Audioformat.Contains("PCM", StringComparison.OrdinalIgnoreCase);
        var pttGesperrt = freigabe.PttGesperrt;
        var catPttGesperrt = freigabe.CatPttGesperrt;
        var produktiverFb2TxWeiterGesperrt = freigabe.ProduktiverFb2TxWeiterGesperrt;
        // Invariant culture keeps the hashed strings independent of the machine locale, so a
        // duration of 2.5 s is never hashed as "2,5". Duration is hashed with one decimal, so 2.04
        // s and 1.96 s both hash as "2.0" and give the same checksum.
        var pruefsumme = BerechneFb2MvpFolgePruefsumme(
            "AudioTestausgabeVorbereitung",
            [
                freigabe.MvpModus,
                freigabe.AudioAusgang,
                freigabe.Audioformat,
                freigabe.AbtastrateHz.ToString(CultureInfo.InvariantCulture),
                freigabe.SampleAnzahl.ToString(CultureInfo.InvariantCulture),
                freigabe.DauerSekunden.ToString("0.0", CultureInfo.InvariantCulture)
            ]);
        // Identifier made of the hex checksum with at least four digits plus the raw sample count,
        // e.g. checksum 0x1A2B and 96000 samples give "FB2-MVP-AUD-1A2B-96000".
        var kennung = $"FB2-MVP-AUD-{pruefsumme:X4}-{freigabe.SampleAnzahl}";

        // Points 1, 2, 4 and 5 can become Sperre, while point 3 is always OK. Point 5 is OK under
        // the same condition as point 2, since pufferOk already contains freigabemaskeOk.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt(
                1,
                "Freigabemaske",
                freigabemaskeOk ? "OK" : "Sperre",
                freigabe.Kurzfassung,
                "Die Audio-Testausgabe darf nur aus der gesperrten Einzeltest-Freigabemaske vorbereitet werden.",
                freigabemaskeOk ? "Freigabemaske als Bediengrundlage übernehmen." : freigabe.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt(
                2,
                "PCM-Puffer",
                pufferOk ? "OK" : "Sperre",
                $"{freigabe.SampleAnzahl:N0} Samples, {freigabe.AbtastrateHz:N0} Hz, {freigabe.Audioformat}, Prüfsumme {pruefsumme:X4}.",
                "Der Puffer ist nur eine vorbereitete lokale Ausgabequelle und startet keine Wiedergabe.",
                pufferOk ? "PCM-Puffer für spätere lokale Wiedergabe vormerken." : "Sampleanzahl, Abtastrate und Audioformat prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt(
                3,
                "Wiedergabesperre",
                "OK",
                "v0.9.93 bereitet die Ausgabe vor, spielt aber noch nicht.",
                "Wiedergabe braucht später einen eigenen bewussten Bedienhandgriff.",
                "Wiedergabesperre bis zur lokalen Audioausgabe sichtbar lassen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt(
                4,
                "PTT-Trennung",
                pttGesperrt && catPttGesperrt && produktiverFb2TxWeiterGesperrt ? "OK" : "Sperre",
                "PTT, CAT-PTT und produktiver FB2-TX bleiben gesperrt.",
                "Keine Ausgabe darf PTT oder Sendemotor schalten.",
                pttGesperrt && catPttGesperrt && produktiverFb2TxWeiterGesperrt ? "PTT-Trennung in den Ausgabeauftrag übernehmen." : "PTT-Sperre vor dem nächsten Schritt wiederherstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt(
                5,
                "Ausgabeauftrag",
                freigabemaskeOk && pufferOk ? "OK" : "Sperre",
                $"Kennung {kennung}, Ziel {freigabe.AudioAusgang}, Dauer {freigabe.DauerSekunden:0.0} s.",
                "Der Auftrag ist lokal, einmalig und nicht an Mesh, Sendemotor oder CAT-PTT gekoppelt.",
                freigabemaskeOk && pufferOk ? "Als nächsten Schritt die lokale Audioausgabe ohne PTT bewusst bedienen." : "Ausgabeauftrag erst nach bereitem Puffer freigeben.")
        };

        // Counts points that IstSperre reports as blocking; this count, not the individual flags,
        // decides readiness and the status below.
        var blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // Because point 4 also counts, a broken PTT, CAT-PTT or TX lock stops preparation even
        // when mask and buffer are fine.
        var ausgabeauftragVorbereitet = freigabemaskeOk && pufferOk && blockierendePunkte == 0;
        // This stage never reports "OK": with no blocking point the best status is "Warnung".
        var status = blockierendePunkte > 0 ? "Sperre" : "Warnung";
        var kurzfassung = ausgabeauftragVorbereitet
            ? $"FB2-MVP-Audio-Testausgabe-Vorbereitung: lokaler Auftrag {kennung} vorbereitet; Wiedergabe bleibt gesperrt."
            : $"FB2-MVP-Audio-Testausgabe-Vorbereitung: gesperrt, {blockierendePunkte} blockierende Punkt(e); Puffer nicht bereit.";
        var ausgabezeile = $"FB2-MVP-Audio-Testausgabe-Vorbereitung · Status {status} · Kennung {kennung} · Modus {freigabe.MvpModus} · Ausgang {freigabe.AudioAusgang} · Samples {freigabe.SampleAnzahl:N0} · CRC {pruefsumme:X4} · Wiedergabe gesperrt";
        var naechsteAktion = ausgabeauftragVorbereitet
            ? "Lokale Audioausgabe ohne PTT als einmaligen Bedienhandgriff bereitstellen."
            : "Freigabemaske und PCM-Puffer korrigieren; danach Ausgabevorbereitung erneut erzeugen.";

        // The fourth argument is the constant true regardless of input, and punkte.Length is
        // always 5 here.
        return new FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(
            status,
            ausgabeauftragVorbereitet,
            pufferOk,
            true,
            pttGesperrt,
            catPttGesperrt,
            produktiverFb2TxWeiterGesperrt,
            kennung,
            freigabe.MvpModus,
            freigabe.AudioAusgang,
            freigabe.Audioformat,
            freigabe.AbtastrateHz,
            freigabe.SampleAnzahl,
            freigabe.DauerSekunden,
            pruefsumme,
            punkte.Length,
            blockierendePunkte,
            kurzfassung,
            ausgabezeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Report section: the output line followed by every point as "NN Bereich Status: Nachweis …,
    /// Freigabe …", joined with " · ", so point 1 starts "01 Freigabemaske".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpAudioTestausgabeVorbereitungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung vorbereitung)
    {
        var schluesselwerte = string.Join(" · ", vorbereitung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Audio-Testausgabe-Vorbereitung",
            vorbereitung.Status,
            vorbereitung.Kurzfassung,
            $"{vorbereitung.Ausgabezeile} · {schluesselwerte}",
            vorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Records the local playback step. Execution and audio-service health are facts reported by
    /// the caller, and PTT and CAT-PTT activity is checked against the current live state, not only
    /// against the lock flags carried over from preparation.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe ErzeugeFolgebelegFb2MvpLokaleAudioausgabe(
        FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung vorbereitung,
        bool lokaleAudioausgabeAusgefuehrt,
        bool audioDienstFehlerfrei,
        bool pttAktiv,
        bool catPttAktiv)
    {
        // Besides a status that is not a Sperre, the preparation must have
        // AusgabeauftragVorbereitet and PcmPufferBereit set and zero blocking points.
        var ausgabeOk = vorbereitung.AusgabeauftragVorbereitet && vorbereitung.PcmPufferBereit && !IstSperre(vorbereitung.Status) && vorbereitung.BlockierendePunkte == 0;
        // PTT counts as clear only if it was locked at preparation and is not active now; the same
        // rule applies to CAT-PTT on the next line.
        var pttOk = vorbereitung.PttGesperrt && !pttAktiv;
        var catPttOk = vorbereitung.CatPttGesperrt && !catPttAktiv;
        var produktiverFb2TxOk = vorbereitung.ProduktiverFb2TxWeiterGesperrt;
        // Whether output is possible does not depend on whether it was executed, so an unplayed
        // but correctly gated order is still reported as possible.
        var moeglich = ausgabeOk && pttOk && catPttOk && produktiverFb2TxOk;
        // Hashes the preparation identifier, its sample checksum as hex with at least four digits,
        // and both reported flags as "True"/"False", so reporting a different playback outcome
        // changes the checksum.
        var pruefsumme = BerechneFb2MvpFolgePruefsumme(
            LokaleAudioausgabeBereich,
            [
                vorbereitung.AusgabeKennung,
                vorbereitung.SamplePruefsumme.ToString("X4", CultureInfo.InvariantCulture),
                lokaleAudioausgabeAusgefuehrt.ToString(CultureInfo.InvariantCulture),
                audioDienstFehlerfrei.ToString(CultureInfo.InvariantCulture)
            ]);

        // Only points 1, 2 and 5 can block, and together they carry exactly the four conditions
        // that make up moeglich. Point 3 drops to Warnung, not Sperre, when playback is missing or
        // the service reported errors, and point 4 is always OK.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt(
                1,
                "Ausgabeauftrag",
                ausgabeOk ? "OK" : "Sperre",
                vorbereitung.Kurzfassung,
                "Die lokale Ausgabe darf nur aus dem vorbereiteten, PTT-getrennten Ausgabeauftrag starten.",
                ausgabeOk ? "Ausgabeauftrag für den Bedienhandgriff übernehmen." : vorbereitung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt(
                2,
                "PTT aus",
                pttOk && catPttOk ? "OK" : "Sperre",
                $"PTT aktiv {(pttAktiv ? "ja" : "nein")}, CAT-PTT aktiv {(catPttAktiv ? "ja" : "nein")}, Sendemotor gesperrt.",
                "Lokale Audioausgabe darf keine PTT und keinen Sendemotor schalten.",
                pttOk && catPttOk ? "PTT-Sperre im Ausgabenachweis festhalten." : "PTT ausschalten und Ausgabe abbrechen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt(
                3,
                "Lokale Wiedergabe",
                lokaleAudioausgabeAusgefuehrt && audioDienstFehlerfrei ? "OK" : "Warnung",
                lokaleAudioausgabeAusgefuehrt
                    ? $"Lokale Ausgabe {vorbereitung.AusgabeKennung} über {vorbereitung.AudioAusgang} gemeldet; Prüfsumme {pruefsumme:X4}."
                    : "Noch kein erfolgreicher lokaler Ausgabenachweis gemeldet.",
                "Nur lokales Audiogerät, keine PTT, keine HF-Freigabe.",
                lokaleAudioausgabeAusgefuehrt && audioDienstFehlerfrei ? "Audioeingang aktiv lassen und Geräte-Loopback erfassen." : "Lokale Audioausgabe bewusst starten und Ergebnis danach erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt(
                4,
                "Einmaligkeit",
                "OK",
                "Der Ausgabenachweis ist ein Einzeltest; keine automatische Wiederholung.",
                "Weitere Ausgaben brauchen erneut bewusste Bedienung.",
                "Einmaligkeitsregel in Bericht und Export mitführen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt(
                5,
                "Produktivgrenze",
                produktiverFb2TxOk ? "OK" : "Sperre",
                "Produktiver FB2-TX, Mesh-Weiterleitung und Funk-Einzeltest bleiben gesperrt.",
                "Diese Stufe belegt nur lokale Audioausgabe ohne PTT.",
                produktiverFb2TxOk ? "Produktivgrenze sichtbar halten." : "Produktive FB2-TX-Sperre wiederherstellen.")
        };

        var blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // Example: an active PTT yields Sperre even if playback succeeded; no blocks but
        // lokaleAudioausgabeAusgefuehrt false yields Warnung; no blocks with playback executed and
        // the service error-free yields OK.
        var status = blockierendePunkte > 0
            ? "Sperre"
            : lokaleAudioausgabeAusgefuehrt && audioDienstFehlerfrei ? "OK" : "Warnung";
        // Summary and next action are chosen by the same three-way status comparison, so their
        // wording always matches status.
        var kurzfassung = status == "OK"
            ? $"FB2-MVP-Lokale-Audioausgabe: {vorbereitung.DauerSekunden:0.0} s lokal ausgegeben; PTT und produktiver FB2-TX blieben gesperrt."
            : status == "Warnung"
                ? "FB2-MVP-Lokale-Audioausgabe: Ausgabeweg ist bereit, aber noch kein erfolgreicher lokaler Ausgabenachweis vorhanden."
                : $"FB2-MVP-Lokale-Audioausgabe: gesperrt, {blockierendePunkte} blockierende Punkt(e); PTT oder Ausgabeauftrag prüfen.";
        var ausgabezeile = $"FB2-MVP-Lokale-Audioausgabe · Status {status} · Kennung {vorbereitung.AusgabeKennung} · Ausgang {vorbereitung.AudioAusgang} · Samples {vorbereitung.SampleAnzahl:N0} · {vorbereitung.DauerSekunden:0.0} s · Ausgabe {(lokaleAudioausgabeAusgefuehrt ? "erfasst" : "offen")} · PTT gesperrt";
        var naechsteAktion = status == "OK"
            ? "Geräte-Loopback über Audioeingang erfassen und gegen die Ausgabe prüfen."
            : status == "Warnung"
                ? "Lokale Audioausgabe bewusst starten; danach Geräte-Loopback erfassen."
                : "Sperren klären und lokale Audioausgabe erneut vorbereiten.";

        // The third argument is true only when playback was executed and the audio service was
        // error-free; the sixth is the constant true.
        return new FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe(
            status,
            moeglich,
            lokaleAudioausgabeAusgefuehrt && audioDienstFehlerfrei,
            pttOk,
            catPttOk,
            true,
            produktiverFb2TxOk,
            vorbereitung.AusgabeKennung,
            vorbereitung.AudioAusgang,
            vorbereitung.SampleAnzahl,
            vorbereitung.DauerSekunden,
            pruefsumme,
            punkte.Length,
            blockierendePunkte,
            kurzfassung,
            ausgabezeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Same layout as the preparation section, built from the playback stage's output line and
    /// points.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpLokaleAudioausgabeBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe ausgabe)
    {
        var schluesselwerte = string.Join(" · ", ausgabe.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Lokale-Audioausgabe",
            ausgabe.Status,
            ausgabe.Kurzfassung,
            $"{ausgabe.Ausgabezeile} · {schluesselwerte}",
            ausgabe.NaechsteAktion);
    }

    /// <summary>
    /// Checks a device loopback capture against the playback stage. Only the sample count is a
    /// measured number; audio-input activity and HF separation are flags reported by the caller.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung ErzeugeFolgebelegFb2MvpGeraeteLoopbackErfassung(
        FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe ausgabe,
        bool audioEingangAktiv,
        int erfassteSamples,
        bool hfPfadGetrennt)
    {
        // Negative counts are clamped to 0, so -5 planned or captured samples behave, and are
        // hashed, exactly like 0.
        var geplanteSamples = Math.Max(0, ausgabe.SampleAnzahl);
        var erfassteSampleAnzahl = Math.Max(0, erfassteSamples);
        // One 240th of the planned samples, at least 1, or 0 when nothing was planned: 96000
        // planned gives 400, and 100 planned gives 1 because 100 / 240 is 0 in integer division.
        // The value is only passed into the result; no check in this method reads it.
        var minimalLoopbackfenster = geplanteSamples <= 0 ? 0 : Math.Max(1, geplanteSamples / 240);
        // Mirrors the playback stage's gate: output must be possible, PTT locked, status not
        // Sperre and no blocking points. Actual execution of the output is not part of this gate;
        // erfassungBereit checks it.
        var ausgabeOk = ausgabe.LokaleAudioausgabeMoeglich && ausgabe.PttGesperrt && !IstSperre(ausgabe.Status) && ausgabe.BlockierendePunkte == 0;
        // Any missing input, including zero captured samples, leaves the capture not ready, which
        // keeps the status from reaching OK.
        var erfassungBereit = ausgabeOk && ausgabe.LokaleAudioausgabeAusgefuehrt && audioEingangAktiv && hfPfadGetrennt && erfassteSampleAnzahl > 0;
        // At least half of the planned samples, minimum 1, with integer division: 96000 planned
        // needs 48000, and 1 planned needs 1 since 1 / 2 is 0. Nothing planned never counts as
        // enough.
        var genugSamples = geplanteSamples > 0 && erfassteSampleAnzahl >= Math.Max(1, geplanteSamples / 2);
        var moeglich = erfassungBereit && genugSamples;
        var produktiverFb2TxOk = ausgabe.ProduktiverFb2TxWeiterGesperrt;
        // Uses the clamped counts and the playback checksum, and that checksum was itself built
        // from the preparation checksum, so each earlier stage feeds into this one.
        var pruefsumme = BerechneFb2MvpFolgePruefsumme(
            GeraeteLoopbackBereich,
            [
                ausgabe.AusgabeKennung,
                ausgabe.AusgabePruefsumme.ToString("X4", CultureInfo.InvariantCulture),
                geplanteSamples.ToString(CultureInfo.InvariantCulture),
                erfassteSampleAnzahl.ToString(CultureInfo.InvariantCulture),
                audioEingangAktiv.ToString(CultureInfo.InvariantCulture),
                hfPfadGetrennt.ToString(CultureInfo.InvariantCulture)
            ]);
        // Identifier uses captured, not planned, samples: checksum 0x3C0F and 48000 captured give
        // "FB2-MVP-LBK-3C0F-48000".
        var loopbackKennung = $"FB2-MVP-LBK-{pruefsumme:X4}-{erfassteSampleAnzahl}";

        // Points 1, 3 and 5 can block; points 2 and 4 only warn. Whether playback was actually
        // executed has no point of its own.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt(
                1,
                "Audioausgabe",
                ausgabeOk ? "OK" : "Sperre",
                ausgabe.Kurzfassung,
                "Geräte-Loopback braucht eine mögliche lokale Audioausgabe ohne PTT.",
                ausgabeOk ? "Lokale Audioausgabe als Grundlage übernehmen." : ausgabe.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt(
                2,
                "Audioeingang",
                audioEingangAktiv ? "OK" : "Warnung",
                audioEingangAktiv ? "Audioeingang ist aktiv." : "Audioeingang ist noch nicht aktiv.",
                "Loopback-Erfassung braucht den Audioeingang, bleibt aber ohne HF- und PTT-Freigabe.",
                audioEingangAktiv ? "Audioeingang für Loopbackfenster laufen lassen." : "Audioeingang starten und Loopback erneut erfassen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt(
                3,
                "HF-Trennung",
                hfPfadGetrennt ? "OK" : "Sperre",
                hfPfadGetrennt ? "HF-Pfad bleibt getrennt; nur Geräte-/Audio-Loopback." : "HF-Trennung nicht bestätigt.",
                "Kein Funk-Einzeltest, keine PTT, keine HF-Aussendung.",
                hfPfadGetrennt ? "HF-Trennung in den Nachweis übernehmen." : "HF-Pfad trennen und Loopback abbrechen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt(
                4,
                "Samples",
                genugSamples ? "OK" : "Warnung",
                $"{erfassteSampleAnzahl:N0}/{geplanteSamples:N0} Sample(s) erfasst, Loopback-CRC {pruefsumme:X4}.",
                "Erfasste Samples dienen nur als lokaler RX-Vergleichsanker.",
                genugSamples ? "Loopback-Samples für RX-Erkennung übernehmen." : "Mehr Loopback-Samples erfassen oder lokale Ausgabe wiederholen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt(
                5,
                "Sendesperre",
                ausgabe.PttGesperrt && produktiverFb2TxOk ? "OK" : "Sperre",
                "PTT und produktiver FB2-TX bleiben gesperrt.",
                "Loopback-Erfassung darf keine Aussendung auslösen.",
                ausgabe.PttGesperrt && produktiverFb2TxOk ? "Sendesperre sichtbar mitführen." : "PTT-/TX-Sperre wiederherstellen.")
        };

        var blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // OK needs moeglich on top of no blocks. Example: playback never executed, but input
        // active, HF separated and enough samples gives five OK points yet status Warnung, because
        // erfassungBereit is false.
        var status = blockierendePunkte > 0
            ? "Sperre"
            : moeglich ? "OK" : "Warnung";
        var kurzfassung = status == "OK"
            ? $"FB2-MVP-Geräte-Loopback: {erfassteSampleAnzahl:N0} Sample(s) erfasst; RX-Erkennung kann lokal prüfen."
            : status == "Warnung"
                ? "FB2-MVP-Geräte-Loopback: Erfassung wartet auf Audioeingang, Ausgabe oder genügend Samples."
                : $"FB2-MVP-Geräte-Loopback: gesperrt, {blockierendePunkte} blockierende Punkt(e); HF- oder PTT-Sicherheit prüfen.";
        var ausgabezeile = $"FB2-MVP-Geräte-Loopback · Status {status} · Kennung {loopbackKennung} · Ausgang {ausgabe.AudioAusgang} · Samples {erfassteSampleAnzahl:N0}/{geplanteSamples:N0} · Audioeingang {(audioEingangAktiv ? "aktiv" : "aus")} · HF getrennt {(hfPfadGetrennt ? "ja" : "nein")} · PTT gesperrt";
        var naechsteAktion = status == "OK"
            ? "Loopback-Samples mit der FB2-MVP-RX-Erkennung vergleichen."
            : status == "Warnung"
                ? "Audioeingang starten, lokale Ausgabe wiederholen oder längeres Loopbackfenster erfassen."
                : "HF-Trennung und PTT-Sperre klären, dann Loopback erneut erfassen.";

        // erfassungBereit and moeglich are passed separately, so a caller can tell a ready capture
        // with too few samples (true, false) from one that is not ready at all.
        return new FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(
            status,
            moeglich,
            erfassungBereit,
            audioEingangAktiv,
            hfPfadGetrennt,
            ausgabe.PttGesperrt,
            produktiverFb2TxOk,
            loopbackKennung,
            ausgabe.AudioAusgang,
            geplanteSamples,
            erfassteSampleAnzahl,
            minimalLoopbackfenster,
            pruefsumme,
            punkte.Length,
            blockierendePunkte,
            kurzfassung,
            ausgabezeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Reads the loopback line from Loopbackzeile and appends every point in the same "NN Bereich
    /// Status" layout used by the other two sections.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpGeraeteLoopbackErfassungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung loopback)
    {
        var schluesselwerte = string.Join(" · ", loopback.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Geräte-Loopback-Erfassung",
            loopback.Status,
            loopback.Kurzfassung,
            $"{loopback.Loopbackzeile} · {schluesselwerte}",
            loopback.NaechsteAktion);
    }
}
