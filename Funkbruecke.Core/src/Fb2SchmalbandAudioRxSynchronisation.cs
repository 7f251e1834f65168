/*
 * Decides whether a sync word counts as found near the sync window of a SB-R audio RX snapshot,
 * and records the result with a CRC-16 checksum. ErzeugeTreffer builds a search window around the
 * expected start and derives the timing offset, a quality score and a message from the found
 * start. PruefeTreffer rebuilds the hit from its source snapshot and stored found start, then
 * compares every field. The helpers at the end write fields as big-endian bytes for the checksums.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüft im SB-R-Audio-RX-Snapshot, ob das erwartete Synchronfenster auffällt.
/// Diese Klasse ist keine Demodulation, sondern der vorgelagerte Rahmenfang.
/// </summary>
public static class Fb2SchmalbandAudioRxSynchronisation {
    /// <summary>
    /// Without gefundenerStartSample the found start equals the expected one, so the offset is 0
    /// and the quality is 100 if the snapshot is ready. Each derived value goes into both the
    /// record and its checksum, which lets PruefeTreffer reproduce it exactly.
    /// </summary>
    public static Fb2SchmalbandAudioRxSyncTreffer ErzeugeTreffer(
        Fb2SchmalbandAudioRxSnapshot snapshot,
        int? gefundenerStartSample = null) {
        ArgumentNullException.ThrowIfNull(snapshot);

        var erwarteterStartSample = snapshot.SynchronfensterStartSample;
        var gefunden = gefundenerStartSample ?? erwarteterStartSample;
        // The margin is four symbols on each side: at 8 samples per symbol that is 32 samples, and
        // a symbol length of zero still gives a margin of 1.
        var randSamples = Math.Max(1, snapshot.SamplesProSymbol * 4);
        // Clamped at sample 0, while the count still adds the full margin twice. An expected start
        // of 10 with a margin of 32 therefore gives a window that begins at 0 and reaches further
        // right than left.
        var suchfensterStart = Math.Max(0, erwarteterStartSample - randSamples);
        var suchfensterAnzahl = snapshot.SynchronfensterSampleAnzahl + randSamples * 2;

        var timingAbweichungSamples = gefunden - erwarteterStartSample;
        // Example: 4 samples at 8000 Hz give 0.5 ms, rounded to six decimals. The divisor is at
        // least 1.
        var timingAbweichungMillisekunden = RundeMillisekunden(timingAbweichungSamples * 1_000.0 / Math.Max(1, snapshot.AbtastrateHz));
        // Depends only on the profile and the sequence number, not on the found position.
        var synchronwortPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(ErzeugeSynchronwortBytes(snapshot.Profil, snapshot.Sequenznummer));
        var qualitaet = BerechneQualitaet(snapshot, gefunden, suchfensterStart, suchfensterAnzahl);

        // PruefeSnapshot rebuilds the whole snapshot from its plan, so creating a hit re-derives
        // the complete window layout.
        var snapshotIstPruefbar = snapshot.IstBereit && Fb2SchmalbandAudioRxVorstufe.PruefeSnapshot(snapshot);
        var liegtImSuchfenster = gefunden >= suchfensterStart
            && gefunden + snapshot.SynchronfensterSampleAnzahl <= suchfensterStart + suchfensterAnzahl;
        // At 8 samples per symbol the tolerance is 4. An offset of 4 gives quality 50 and counts
        // as found. An offset of 5 exceeds the tolerance, and its quality falls to 38 because
        // Math.Round(62.5) yields 62.
        var istGefunden = snapshotIstPruefbar
            && liegtImSuchfenster
            && Math.Abs(timingAbweichungSamples) <= Math.Max(1, snapshot.SamplesProSymbol / 2)
            && qualitaet >= 50;

        var meldung = ErzeugeMeldung(snapshotIstPruefbar, liegtImSuchfenster, istGefunden, timingAbweichungSamples, timingAbweichungMillisekunden, qualitaet);

        return new Fb2SchmalbandAudioRxSyncTreffer(
            snapshot,
            suchfensterStart,
            suchfensterAnzahl,
            erwarteterStartSample,
            gefunden,
            timingAbweichungSamples,
            timingAbweichungMillisekunden,
            qualitaet,
            synchronwortPruefsumme,
            istGefunden,
            meldung,
            BerechneTrefferPruefsumme(
                snapshot,
                suchfensterStart,
                suchfensterAnzahl,
                erwarteterStartSample,
                gefunden,
                timingAbweichungSamples,
                timingAbweichungMillisekunden,
                qualitaet,
                synchronwortPruefsumme,
                istGefunden,
                meldung));
    }

    /// <summary>
    /// Returns false for null input or when the rebuild throws one of the listed exception types.
    /// Only the millisecond value is compared with a tolerance of 1e-6.
    /// </summary>
    public static bool PruefeTreffer(Fb2SchmalbandAudioRxSyncTreffer treffer) {
        if (treffer is null || treffer.QuellSnapshot is null) {
            return false;
        }

        try {
            var erwartet = ErzeugeTreffer(treffer.QuellSnapshot, treffer.GefundenerStartSample);
            return treffer.SuchfensterStartSample == erwartet.SuchfensterStartSample
                && treffer.SuchfensterSampleAnzahl == erwartet.SuchfensterSampleAnzahl
                && treffer.ErwarteterStartSample == erwartet.ErwarteterStartSample
                && treffer.GefundenerStartSample == erwartet.GefundenerStartSample
                && treffer.TimingAbweichungSamples == erwartet.TimingAbweichungSamples
                && Math.Abs(treffer.TimingAbweichungMillisekunden - erwartet.TimingAbweichungMillisekunden) <= 0.000001
                && treffer.QualitaetProzent == erwartet.QualitaetProzent
                && treffer.SynchronwortPruefsumme == erwartet.SynchronwortPruefsumme
                && treffer.IstGefunden == erwartet.IstGefunden
                && treffer.Meldung == erwartet.Meldung
                && treffer.TrefferPruefsumme == erwartet.TrefferPruefsumme;
        } catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException) {
            return false;
        }
    }

    /// <summary>
    /// Quality falls by 100 points per symbol of offset and is clamped to 0..100; 2 samples off at
    /// 8 samples per symbol gives 100 - 25 = 75. It is 0 when the snapshot is not ready or the sync
    /// window does not fit the search window.
    /// </summary>
    private static int BerechneQualitaet(
        Fb2SchmalbandAudioRxSnapshot snapshot,
        int gefundenerStart,
        int suchfensterStart,
        int suchfensterAnzahl) {
        var liegtImSuchfenster = gefundenerStart >= suchfensterStart
            && gefundenerStart + snapshot.SynchronfensterSampleAnzahl <= suchfensterStart + suchfensterAnzahl;

        if (!snapshot.IstBereit || !liegtImSuchfenster) {
            return 0;
        }

        var abweichung = Math.Abs(gefundenerStart - snapshot.SynchronfensterStartSample);
        return Math.Clamp(100 - (int)Math.Round(abweichung * 100.0 / Math.Max(1, snapshot.SamplesProSymbol)), 0, 100);
    }

    /// <summary>
    /// Only the first failing check (readiness, then position, then the found flag) picks the text.
    /// The text enters the hit checksum, so changing its wording changes TrefferPruefsumme.
    /// </summary>
    private static string ErzeugeMeldung(
        bool snapshotBereit,
        bool istImSuchfenster,
        bool istGefunden,
        int timingAbweichungSamples,
        double timingAbweichungMillisekunden,
        int qualitaetProzent) {
        if (!snapshotBereit) {
            return "Synchronwortsuche gesperrt: Audio-RX-Snapshot ist nicht bereit.";
        }

        if (!istImSuchfenster) {
            return "Synchronwortsuche ohne Treffer: gefundene Position liegt außerhalb des Suchfensters.";
        }

        if (!istGefunden) {
            // The format +#;-#;0 prints an explicit sign, for example +4, -3 or 0.
            return $"Synchronwort unsicher: Timing {timingAbweichungSamples:+#;-#;0} Sample(s), {timingAbweichungMillisekunden:+0.000;-0.000;0.000} ms, Qualität {qualitaetProzent} %.";
        }

        return $"Synchronwort intern gefunden: Timing {timingAbweichungSamples:+#;-#;0} Sample(s), {timingAbweichungMillisekunden:+0.000;-0.000;0.000} ms, Qualität {qualitaetProzent} %.";
    }

    /// <summary>
    /// One byte per started 8 bits of sync word length, with at least one: 16 bits give 2 bytes, 13
    /// bits give 2, and 0 bits give 1.
    /// </summary>
    private static byte[] ErzeugeSynchronwortBytes(Fb2SchmalbandProfilDefinition profil, ushort sequenznummer) {
        var bytes = profil.SynchronwortBits / 8.0;
        var bytesJeWort = Math.Max(1, (int)Math.Ceiling(bytes));
        var basis = Encoding.UTF8.GetBytes($"{profil.Kurzname}|{profil.Synchronisation}|{sequenznummer:X4}|SB-R-SYNC");
        var daten = new byte[bytesJeWort];

        for (var index = 0; index < daten.Length; index++) {
            // Each byte comes from a CRC over the same text plus a two-byte big-endian index, so
            // the CRC differs per position. Even indices take its high byte and odd indices its
            // low byte.
            var block = new byte[basis.Length + 2];
            Array.Copy(basis, block, basis.Length);
            block[^2] = (byte)(index >> 8);
            block[^1] = (byte)(index & 0xFF);
            var crc = FunkbrueckePaketCodec.Crc16Ccitt(block);
            daten[index] = (byte)(index % 2 == 0 ? (crc >> 8) : (crc & 0xFF));
        }

        return daten;
    }

    /// <summary>
    /// The snapshot enters only through its own checksum. The write order is fixed, so reordering
    /// it changes every checksum.
    /// </summary>
    private static ushort BerechneTrefferPruefsumme(
        Fb2SchmalbandAudioRxSnapshot snapshot,
        int suchfensterStartSample,
        int suchfensterSampleAnzahl,
        int erwarteterStartSample,
        int gefundenerStartSample,
        int timingAbweichungSamples,
        double timingAbweichungMillisekunden,
        int qualitaetProzent,
        ushort synchronwortPruefsumme,
        bool istGefunden,
        string meldung) {
        var daten = new List<byte>();
        SchreibeUInt16(daten, snapshot.SnapshotPruefsumme);
        SchreibeInt32(daten, suchfensterStartSample);
        SchreibeInt32(daten, suchfensterSampleAnzahl);
        SchreibeInt32(daten, erwarteterStartSample);
        SchreibeInt32(daten, gefundenerStartSample);
        SchreibeInt32(daten, timingAbweichungSamples);
        // Milliseconds are stored scaled by 1,000,000, so 0.5 ms becomes 500000. This matches the
        // six-decimal rounding.
        SchreibeInt32(daten, Skaliere(timingAbweichungMillisekunden));
        SchreibeInt32(daten, qualitaetProzent);
        SchreibeUInt16(daten, synchronwortPruefsumme);
        daten.Add((byte)(istGefunden ? 1 : 0));
        SchreibeText(daten, meldung);
        return FunkbrueckePaketCodec.Crc16Ccitt([.. daten]);
    }

    private static double RundeMillisekunden(double millisekunden) {
        return Math.Round(millisekunden, 6);
    }

    private static int Skaliere(double wert, int faktor = 1_000_000) {
        return (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    private static void SchreibeText(List<byte> daten, string wert) {
        // A null text is written as length 0, the same as an empty string.
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert) {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeInt32(List<byte> daten, int wert) {
        // Big-endian, with negative values in two's complement: -1 becomes FF FF FF FF.
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
