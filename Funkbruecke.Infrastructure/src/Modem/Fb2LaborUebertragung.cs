/*
 * Renders FB2 frames as audio and searches audio sample buffers for FB2 frames or FB2L link
 * beacons. On the send side, text or a ready frame is encoded and rendered by one of two modems:
 * the 2-FSK modem for ZweiFskRobust (100 baud, mark 1600 Hz, space 1200 Hz) and the multi-FSK
 * modem for every other mode (base 900 Hz, with 180 passed alongside). On the receive side, each
 * mode is tried over a grid of start-sample and frequency-offset candidates. The first beacon or
 * frame found wins; if none is found, the highest-quality failed attempt is reported.
 * SucheAudioSamples runs this reception over several modes and can add a multi-reception pass that
 * looks for several transmissions in one buffer. It removes duplicates by a content key and picks
 * one best result. FuehreTextLoopbackAus chains ErzeugeTextSendung and EmpfangeAudioSamples and
 * checks that the header and text survive the round trip.
 */
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed class Fb2LaborUebertragung
{
    /// <summary>
    /// Renders and demodulates every mode except ZweiFskRobust.
    /// </summary>
    private readonly MehrFskModemExperiment _modem;
    /// <summary>
    /// Used only for ZweiFskRobust, both for rendering and for demodulation.
    /// </summary>
    private readonly ZweiFskModemExperiment _zweiFskModem;

    public Fb2LaborUebertragung(
        MehrFskModemExperiment? modem = null,
        ZweiFskModemExperiment? zweiFskModem = null)
    {
        // A null argument creates a default modem, so the class also works without injected
        // instances.
        _modem = modem ?? new MehrFskModemExperiment();
        _zweiFskModem = zweiFskModem ?? new ZweiFskModemExperiment();
    }

    /// <summary>
    /// Encodes text as a packet frame, renders it to audio and demodulates it again in memory.
    /// Success needs a decoded frame with the sent header fields and identical payload text.
    /// Argument, format and overflow errors become a failed result; other exceptions propagate.
    /// </summary>
    public Fb2LaborLoopbackErgebnis FuehreTextLoopbackAus(
        string absender,
        string empfaenger,
        string text,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        int abtastrate = 48_000)
    {
        // This lookup sits outside the try block, so any exception it throws propagates instead of
        // becoming a failed result.
        var definition = Fb2ModusKatalog.Hole(modus);
        // Null text is treated as empty, so the later comparison against the decoded payload
        // always has a non-null string to compare.
        var sicherText = text ?? string.Empty;

        try
        {
            // The rendered samples go straight back into the receiver at the same sample rate and
            // with no frequency correction, which makes this a noise-free round trip.
            var sendung = ErzeugeTextSendung(absender, empfaenger, sicherText, modus, sequenznummer, abtastrate);

            var empfang = EmpfangeAudioSamples(sendung.Samples, modus, abtastrate);
            // A link beacon found in the audio counts as success for the receiver but leaves
            // Rahmen null, so it also ends up in this failure branch, with the receiver's own
            // message.
            if (!empfang.Erfolgreich || empfang.Rahmen is null)
            {
                return new Fb2LaborLoopbackErgebnis(
                    false,
                    modus,
                    definition.AnzeigeName,
                    sequenznummer,
                    sendung.Rahmen.RahmenText,
                    EmpfangenerRahmen: null,
                    sicherText,
                    sendung.DauerSekunden,
                    empfang.SignalQualitaet,
                    sendung.SampleAnzahl,
                    empfang.SymbolAnzahl,
                    empfang.Meldung);
            }

            var empfangeneLoop = empfang.RahmenText;
            var erkannt = empfang.Rahmen;
            // The bytes are decoded as UTF-8 to mirror the encoding in ErzeugeTextSendung; invalid
            // byte sequences become replacement characters, so the text comparison then fails.
            var empfangenerText = Encoding.UTF8.GetString(erkannt.Nutzdaten);
            // Both conditions must hold: the header must match after callsign cleanup, and the
            // text must be ordinally identical to the text that was sent.
            if (!IstErwarteterRahmen(erkannt, absender, empfaenger, modus, sequenznummer) || empfangenerText != sicherText)
            {
                return new Fb2LaborLoopbackErgebnis(
                    false,
                    modus,
                    definition.AnzeigeName,
                    sequenznummer,
                    empfangeneLoop,
                    erkannt,
                    empfangenerText,
                    sendung.DauerSekunden,
                    empfang.SignalQualitaet,
                    sendung.SampleAnzahl,
                    empfang.SymbolAnzahl,
                    "FB2-Laborrahmen wurde demoduliert, passt aber nicht zum gesendeten Rahmen.");
            }

            // The message shows the duration with one decimal and the quality as a whole
            // percentage; for example, a quality of 0.873 is shown as about 87 percent.
            return new Fb2LaborLoopbackErgebnis(
                true,
                modus,
                definition.AnzeigeName,
                sequenznummer,
                empfangeneLoop,
                erkannt,
                empfangenerText,
                sendung.DauerSekunden,
                empfang.SignalQualitaet,
                sendung.SampleAnzahl,
                empfang.SymbolAnzahl,
                $"FB2-Labor {definition.AnzeigeName}: Sequenz {sequenznummer}, {sendung.NutzdatenBytes} Byte, {sendung.DauerSekunden:0.0} s, Qualität {empfang.SignalQualitaet:P0}.");
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            // The failed result keeps the caller's text but reports no frame text, zero duration,
            // zero quality and zero counts, because the failure may have happened before any audio
            // existed.
            return new Fb2LaborLoopbackErgebnis(
                false,
                modus,
                definition.AnzeigeName,
                sequenznummer,
                string.Empty,
                EmpfangenerRahmen: null,
                sicherText,
                0.0,
                0.0,
                0,
                0,
                $"FB2-Labor {definition.AnzeigeName} fehlgeschlagen: {ex.Message}");
        }
    }

    /// <summary>
    /// Always builds a frame of kind Paket from the UTF-8 bytes of the text. The duration is the
    /// sample count divided by the rate; for example, 96000 samples at 48000 Hz give 2.0 s.
    /// </summary>
    public Fb2LaborSendung ErzeugeTextSendung(
        string absender,
        string empfaenger,
        string text,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        int abtastrate = 48_000)
    {
        var sicherText = text ?? string.Empty;
        var nutzdaten = Encoding.UTF8.GetBytes(sicherText);
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, modus, sequenznummer, absender, empfaenger, nutzdaten);
        var samples = ErzeugeAudioSamples(rahmen.RahmenText, modus, abtastrate);
        var dauerSekunden = samples.Length / (double)abtastrate;

        // Text transmissions are never shifted in frequency, so the offset is recorded as zero.
        return new Fb2LaborSendung(rahmen, samples, sicherText, nutzdaten.Length, abtastrate, dauerSekunden, 0d);
    }

    /// <summary>
    /// The mode comes from the frame header rather than from a parameter. The optional random
    /// offset shifts every tone the modem emits and is stored in the result, so a receiver test can
    /// know which shift was used.
    /// </summary>
    public Fb2LaborSendung ErzeugeRahmenSendung(
        Fb2Rahmen rahmen,
        int abtastrate = 48_000,
        bool nutzeZufaelligenKollisionsversatz = false)
    {
        // The header and text of the frame are read below, so a null frame is rejected right away
        // with ArgumentNullException.
        ArgumentNullException.ThrowIfNull(rahmen);

        var frequenzVersatzHz = nutzeZufaelligenKollisionsversatz
            ? Fb2FrequenzVersatzKollisionsschutz.WaehleZufaelligenVersatzHz(rahmen.Kopf.Modus)
            : 0d;
        var samples = ErzeugeAudioSamples(rahmen.RahmenText, rahmen.Kopf.Modus, abtastrate, frequenzVersatzHz);
        var dauerSekunden = samples.Length / (double)abtastrate;
        // The payload bytes are read back as UTF-8 text; payloads that are not text give
        // replacement characters here.
        var sicherText = Encoding.UTF8.GetString(rahmen.Nutzdaten);

        return new Fb2LaborSendung(rahmen, samples, sicherText, rahmen.Nutzdaten.Length, abtastrate, dauerSekunden, frequenzVersatzHz);
    }

    /// <summary>
    /// Searches one mode over start and frequency candidates and returns at the first candidate
    /// whose demodulated text holds a link beacon or a frame. If none does, it returns the
    /// best-quality attempt with Erfolgreich false. Argument, format and overflow exceptions become
    /// a failed result; other exceptions propagate.
    /// </summary>
    public Fb2AudioEmpfangsErgebnis EmpfangeAudioSamples(
        IReadOnlyList<double> samples,
        Fb2UebertragungsModus modus,
        int abtastrate = 48_000,
        double frequenzKorrekturHz = 0d,
        bool sucheKollisionsversatzKandidaten = false)
    {
        var definition = Fb2ModusKatalog.Hole(modus);

        try
        {
            // ZweiFskRobust is sent to its own path before the empty check, because that path does
            // its own empty check with a 2-FSK-specific message.
            if (modus == Fb2UebertragungsModus.ZweiFskRobust)
            {
                return EmpfangeZweiFskAudioSamples(samples, abtastrate, frequenzKorrekturHz, sucheKollisionsversatzKandidaten);
            }

            if (samples.Count == 0)
            {
                return new Fb2AudioEmpfangsErgebnis(false, modus, definition.AnzeigeName, string.Empty, null, null, string.Empty, 0.0, 0, 0, "Keine FB2-Audio-Samples vorhanden.");
            }

            var modusDefinition = Fb2ModusKatalog.Hole(modus);
            // Integer division: a symbol rate of 50 baud at 48000 Hz would give 960 samples per
            // symbol. Math.Max keeps the value at least 1 when the rate is below the symbol rate.
            var samplesProSymbol = Math.Max(1, abtastrate / modusDefinition.SymbolrateBaud);
            var meldung = "Kein FB2-Rahmen erkannt.";
            MehrFskDemodulationsErgebnis? besteDemodulation = null;

            // Candidates are tried in order and the first hit returns. Start offsets come in
            // ascending order, always beginning with 0, and a known frequency correction is tried
            // before its neighbours.
            foreach (var startOffset in ErzeugeStartKandidaten(samples, samplesProSymbol))
            {
                // Each start offset copies the rest of the buffer, so the cost grows with the
                // number of candidates times the buffer length.
                var ausgerichteteSamples = samples.Skip(startOffset).ToArray();
                foreach (var frequenzOffsetHz in ErzeugeFrequenzKandidaten(frequenzKorrekturHz, modus, modusDefinition.IstOfdm, sucheKollisionsversatzKandidaten))
                {
                    // The base frequency 900 Hz is shifted by the candidate offset; the other
                    // values are the ones ErzeugeAudioSamples uses for sending, so sender and
                    // receiver agree on the tone layout.
                    var demodulation = _modem.DemoduliereText(ausgerichteteSamples, modus, 900d + frequenzOffsetHz, 180d, abtastrate);
                    // Failed demodulations are tracked as well, so the final failure can report
                    // the text of the highest-quality attempt; with strict greater-than, ties keep
                    // the earlier attempt.
                    if (besteDemodulation is null || demodulation.SignalQualitaet > besteDemodulation.SignalQualitaet)
                    {
                        besteDemodulation = demodulation;
                    }

                    if (!demodulation.Erfolgreich)
                    {
                        meldung = demodulation.Meldung;
                        continue;
                    }

                    // The beacon check comes first, so text that would also parse as a generic
                    // frame is reported as a beacon.
                    if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(demodulation.Text, out var linkBakeText, out var linkBake, out var linkBakeMeldung) &&
                        linkBake is not null)
                    {
                        return new Fb2AudioEmpfangsErgebnis(
                            true,
                            modus,
                            definition.AnzeigeName,
                            linkBakeText,
                            Rahmen: null,
                            linkBake,
                            demodulation.Text,
                            demodulation.SignalQualitaet,
                            demodulation.SymbolAnzahl,
                            startOffset,
                            $"FB2-Audio-RX {definition.AnzeigeName}: FB2L von {linkBake.Rufzeichen}, Qualität {demodulation.SignalQualitaet:P0}, Startsample {startOffset}, Frequenzkorrektur {frequenzOffsetHz:+0;-0;0} Hz.",
                            SnrDb: SchaetzeSnrDb(demodulation.SignalQualitaet),
                            FrequenzAbweichungHz: frequenzOffsetHz);
                    }

                    if (Fb2RahmenCodec.VersucheFindenRahmen(demodulation.Text, out var gefundenerRahmenText, out var gefundenerRahmen, out var rahmenMeldung) &&
                        gefundenerRahmen is not null)
                    {
                        return new Fb2AudioEmpfangsErgebnis(
                            true,
                            modus,
                            definition.AnzeigeName,
                            gefundenerRahmenText,
                            gefundenerRahmen,
                            null,
                            demodulation.Text,
                            demodulation.SignalQualitaet,
                            demodulation.SymbolAnzahl,
                            startOffset,
                            $"FB2-Audio-RX {definition.AnzeigeName}: {gefundenerRahmen.Kopf.Art}, Sequenz {gefundenerRahmen.Kopf.Sequenznummer}, Qualität {demodulation.SignalQualitaet:P0}, Startsample {startOffset}, Frequenzkorrektur {frequenzOffsetHz:+0;-0;0} Hz.",
                            SnrDb: SchaetzeSnrDb(demodulation.SignalQualitaet),
                            FrequenzAbweichungHz: frequenzOffsetHz);
                    }

                    // The frame codec's message is preferred; the beacon codec's message is used
                    // only when the frame message is blank.
                    meldung = string.IsNullOrWhiteSpace(rahmenMeldung) ? linkBakeMeldung : rahmenMeldung;
                }
            }

            // No candidate produced a frame or beacon; the start sample is reported as 0
            // regardless of which attempt scored best.
            return new Fb2AudioEmpfangsErgebnis(
                false,
                modus,
                definition.AnzeigeName,
                string.Empty,
                null,
                null,
                besteDemodulation?.Text ?? string.Empty,
                besteDemodulation?.SignalQualitaet ?? 0.0,
                besteDemodulation?.SymbolAnzahl ?? 0,
                0,
                $"FB2-Audio-RX {definition.AnzeigeName}: {meldung}");
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            return new Fb2AudioEmpfangsErgebnis(
                false,
                modus,
                definition.AnzeigeName,
                string.Empty,
                null,
                null,
                string.Empty,
                0.0,
                0,
                0,
                $"FB2-Audio-RX {definition.AnzeigeName} fehlgeschlagen: {ex.Message}");
        }
    }

    /// <summary>
    /// The send offset shifts both 2-FSK tones equally, so the 400 Hz gap between mark and space is
    /// kept; in multi-FSK it shifts the base frequency.
    /// </summary>
    private double[] ErzeugeAudioSamples(string rahmenText, Fb2UebertragungsModus modus, int abtastrate, double sendeVersatzHz = 0d)
    {
        if (modus != Fb2UebertragungsModus.ZweiFskRobust)
        {
            return _modem.ErzeugeAudioSamples(rahmenText, modus, 900d + sendeVersatzHz, 180d, abtastrate);
        }

        return _zweiFskModem.ErzeugeGerahmteAudioSamples(
            rahmenText,
            baudrate: 100,
            markHz: 1600d + sendeVersatzHz,
            spaceHz: 1200d + sendeVersatzHz,
            abtastrate: abtastrate);
    }

    /// <summary>
    /// Works like the multi-FSK search in EmpfangeAudioSamples but with fixed 2-FSK parameters, and
    /// it reports the bit count where the other path reports symbols. It is only called from inside
    /// the caller's try block, so the same exception types are turned into a failed result there.
    /// </summary>
    private Fb2AudioEmpfangsErgebnis EmpfangeZweiFskAudioSamples(
        IReadOnlyList<double> samples,
        int abtastrate,
        double frequenzKorrekturHz,
        bool sucheKollisionsversatzKandidaten)
    {
        var definition = Fb2ModusKatalog.Hole(Fb2UebertragungsModus.ZweiFskRobust);
        if (samples.Count == 0)
        {
            return new Fb2AudioEmpfangsErgebnis(
                false,
                Fb2UebertragungsModus.ZweiFskRobust,
                definition.AnzeigeName,
                string.Empty,
                null,
                null,
                string.Empty,
                0.0,
                0,
                0,
                "Keine FB2-2-FSK-Audio-Samples vorhanden.");
        }

        // One 2-FSK bit at 48000 Hz and 100 baud spans 480 samples.
        var samplesProSymbol = Math.Max(1, abtastrate / 100);
        var meldung = "Kein FB2-2-FSK-Rahmen erkannt.";
        ZweiFskDemodulationsErgebnis? besteDemodulation = null;

        foreach (var startOffset in ErzeugeStartKandidaten(samples, samplesProSymbol))
        {
            var ausgerichteteSamples = samples.Skip(startOffset).ToArray();
            // Passing istOfdm false means that, with a known correction, the neighbouring
            // candidates are spaced 25 Hz apart.
            foreach (var frequenzOffsetHz in ErzeugeFrequenzKandidaten(frequenzKorrekturHz, Fb2UebertragungsModus.ZweiFskRobust, istOfdm: false, sucheKollisionsversatzKandidaten))
            {
                var demodulation = _zweiFskModem.DemoduliereText(
                    ausgerichteteSamples,
                    baudrate: 100,
                    markHz: 1600d + frequenzOffsetHz,
                    spaceHz: 1200d + frequenzOffsetHz,
                    abtastrate: abtastrate);
                if (besteDemodulation is null || demodulation.SignalQualitaet > besteDemodulation.SignalQualitaet)
                {
                    besteDemodulation = demodulation;
                }

                if (!demodulation.Erfolgreich)
                {
                    meldung = demodulation.Meldung;
                    continue;
                }

                if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(demodulation.Text, out var linkBakeText, out var linkBake, out var linkBakeMeldung) &&
                    linkBake is not null)
                {
                    return new Fb2AudioEmpfangsErgebnis(
                        true,
                        Fb2UebertragungsModus.ZweiFskRobust,
                        definition.AnzeigeName,
                        linkBakeText,
                        Rahmen: null,
                        linkBake,
                        demodulation.Text,
                        demodulation.SignalQualitaet,
                        demodulation.BitAnzahl,
                        startOffset,
                        $"FB2-2-FSK-RX: FB2L von {linkBake.Rufzeichen}, Qualität {demodulation.SignalQualitaet:P0}, Startsample {startOffset}, Frequenzkorrektur {frequenzOffsetHz:+0;-0;0} Hz.",
                        SnrDb: SchaetzeSnrDb(demodulation.SignalQualitaet),
                        FrequenzAbweichungHz: frequenzOffsetHz);
                }

                if (Fb2RahmenCodec.VersucheFindenRahmen(demodulation.Text, out var gefundenerRahmenText, out var gefundenerRahmen, out var rahmenMeldung) &&
                    gefundenerRahmen is not null)
                {
                    return new Fb2AudioEmpfangsErgebnis(
                        true,
                        Fb2UebertragungsModus.ZweiFskRobust,
                        definition.AnzeigeName,
                        gefundenerRahmenText,
                        gefundenerRahmen,
                        null,
                        demodulation.Text,
                        demodulation.SignalQualitaet,
                        demodulation.BitAnzahl,
                        startOffset,
                        $"FB2-2-FSK-RX: {gefundenerRahmen.Kopf.Art}, Sequenz {gefundenerRahmen.Kopf.Sequenznummer}, Qualität {demodulation.SignalQualitaet:P0}, Startsample {startOffset}, Frequenzkorrektur {frequenzOffsetHz:+0;-0;0} Hz.",
                        SnrDb: SchaetzeSnrDb(demodulation.SignalQualitaet),
                        FrequenzAbweichungHz: frequenzOffsetHz);
                }

                meldung = string.IsNullOrWhiteSpace(rahmenMeldung) ? linkBakeMeldung : rahmenMeldung;
            }
        }

        return new Fb2AudioEmpfangsErgebnis(
            false,
            Fb2UebertragungsModus.ZweiFskRobust,
            definition.AnzeigeName,
            string.Empty,
            null,
            null,
            besteDemodulation?.Text ?? string.Empty,
            besteDemodulation?.SignalQualitaet ?? 0.0,
            besteDemodulation?.BitAnzahl ?? 0,
            0,
            $"FB2-2-FSK-RX: {meldung}");
    }

    /// <summary>
    /// Maps quality linearly from 0..1 onto -14..32 dB: 0 gives -14, 0.5 gives 9 and 1 gives 32;
    /// values outside 0..1 are clamped first.
    /// </summary>
    private static double SchaetzeSnrDb(double signalQualitaet)
    {
        return Math.Clamp(Math.Clamp(signalQualitaet, 0d, 1d) * 46d - 14d, -14d, 32d);
    }

    /// <summary>
    /// A known correction whose magnitude is at least 0.001 Hz takes precedence over the
    /// collision-offset search. It is clamped to ±180 Hz and then tried along with neighbours and
    /// 0. For example, 40 Hz without OFDM gives 40, 15, 65, -10, 90 and 0. A correction of 300
    /// becomes 180, and its neighbours 205 and 230 lie outside that range.
    /// </summary>
    private static IReadOnlyList<double> ErzeugeFrequenzKandidaten(
        double bekannteKorrekturHz,
        Fb2UebertragungsModus modus,
        bool istOfdm,
        bool sucheKollisionsversatzKandidaten)
    {
        if (Math.Abs(bekannteKorrekturHz) >= 0.001)
        {
            var basis = Math.Clamp(bekannteKorrekturHz, -180d, 180d);
            var schritt = istOfdm ? 15d : 25d;
            return new[]
            {
                basis,
                basis - schritt,
                basis + schritt,
                basis - 2d * schritt,
                basis + 2d * schritt,
                0d
            };
        }

        // Collision candidates come from Fb2FrequenzVersatzKollisionsschutz only when requested
        // and no correction is known.
        var empfangsKandidaten = sucheKollisionsversatzKandidaten
            ? Fb2FrequenzVersatzKollisionsschutz.ErmittleEmpfangsKandidaten(modus)
            : Array.Empty<double>();

        // If the collision source returns no candidates, only the unshifted frequency is tried.
        return empfangsKandidaten.Count > 0 ? empfangsKandidaten : new[] { 0d };
    }

    /// <summary>
    /// An empty mode list means every mode in MehrFskModemExperiment.UnterstuetzteModi is tried.
    /// Each mode is received once; the multi-reception pass runs only when collision search is on.
    /// Results are merged, duplicates are removed by key, and one best result is chosen, preferring
    /// those that match the expectation.
    /// </summary>
    public Fb2AudioSuchErgebnis SucheAudioSamples(
        IReadOnlyList<double> samples,
        IReadOnlyList<Fb2UebertragungsModus> modi,
        Fb2LaborRxErwartung? erwartung = null,
        int abtastrate = 48_000,
        double frequenzKorrekturHz = 0d,
        bool sucheKollisionsversatzKandidaten = false)
    {
        var modusListe = modi.Count > 0 ? modi : MehrFskModemExperiment.UnterstuetzteModi;
        var ergebnisse = modusListe
            .Select(modus => EmpfangeAudioSamples(samples, modus, abtastrate, frequenzKorrekturHz, sucheKollisionsversatzKandidaten))
            .ToArray();
        var mehrfachErgebnisse = sucheKollisionsversatzKandidaten
            ? SammleMehrfachEmpfangsErgebnisse(samples, modusListe, abtastrate, frequenzKorrekturHz, sucheKollisionsversatzKandidaten: true)
            : Array.Empty<Fb2AudioEmpfangsErgebnis>();
        // Failed single-mode results are dropped; multi-reception results are already successful
        // only. Duplicates with the same key keep the entry with the highest quality.
        var gueltigeErgebnisse = ergebnisse
            .Where(ergebnis => ergebnis.Erfolgreich)
            .Concat(mehrfachErgebnisse)
            .GroupBy(ErzeugeEmpfangsSchluessel)
            .Select(gruppe => gruppe.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).First())
            .ToArray();

        if (gueltigeErgebnisse.Length == 0)
        {
            // The best failure is picked by quality; it is null only when no mode was tried at
            // all.
            var bestesFehlerergebnis = ergebnisse.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).FirstOrDefault();
            return new Fb2AudioSuchErgebnis(
                false,
                bestesFehlerergebnis,
                ergebnisse,
                Array.Empty<Fb2AudioEmpfangsErgebnis>(),
                $"FB2-RX-Suche: kein gültiger Rahmen in {ergebnisse.Length} Modusversuch(en) gefunden.",
                Fb2AudioSuchBilanz.Erzeuge(ergebnisse, Array.Empty<Fb2AudioEmpfangsErgebnis>()));
        }

        // Without an expectation, or when no result matches it, the choice falls back to all valid
        // results.
        var erwartungspassendeErgebnisse = erwartung is null
            ? Array.Empty<Fb2AudioEmpfangsErgebnis>()
            : gueltigeErgebnisse.Where(ergebnis => VergleicheRxErgebnis(erwartung, ergebnis).Passt).ToArray();
        // Ties in quality are broken in favour of frames over beacons, since true sorts first in
        // descending order.
        var bestes = (erwartungspassendeErgebnisse.Length > 0 ? erwartungspassendeErgebnisse : gueltigeErgebnisse)
            .OrderByDescending(ergebnis => ergebnis.SignalQualitaet)
            .ThenByDescending(ergebnis => ergebnis.Rahmen is not null)
            .First();
        var passungsText = erwartungspassendeErgebnisse.Length > 0 ? "passend zur Erwartung" : "nach gültigem Rahmen und Qualität";
        var bilanz = Fb2AudioSuchBilanz.Erzeuge(ergebnisse, gueltigeErgebnisse);

        return new Fb2AudioSuchErgebnis(
            true,
            bestes,
            ergebnisse,
            gueltigeErgebnisse,
            $"FB2-RX-Suche: {gueltigeErgebnisse.Length}/{ergebnisse.Length} gültig, bestes Ergebnis {bestes.ModusName} ({passungsText}). Mehrfach-RX: {bilanz.MehrfachRxDetail}",
            bilanz);
    }

    /// <summary>
    /// Empty audio gives an empty list without running any demodulation. Results from all modes are
    /// merged and made unique by key, then sorted by start sample and, at equal starts, by
    /// descending quality.
    /// </summary>
    private IReadOnlyList<Fb2AudioEmpfangsErgebnis> SammleMehrfachEmpfangsErgebnisse(
        IReadOnlyList<double> samples,
        IReadOnlyList<Fb2UebertragungsModus> modi,
        int abtastrate,
        double frequenzKorrekturHz,
        bool sucheKollisionsversatzKandidaten)
    {
        if (samples.Count == 0)
        {
            return Array.Empty<Fb2AudioEmpfangsErgebnis>();
        }

        var ergebnisse = new List<Fb2AudioEmpfangsErgebnis>();
        foreach (var modus in modi)
        {
            ergebnisse.AddRange(SammleMehrfachEmpfangsErgebnisseFuerModus(
                samples,
                modus,
                abtastrate,
                frequenzKorrekturHz,
                sucheKollisionsversatzKandidaten));
        }

        return ergebnisse
            .GroupBy(ErzeugeEmpfangsSchluessel)
            .Select(gruppe => gruppe.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).First())
            .OrderBy(ergebnis => ergebnis.StartSample)
            .ThenByDescending(ergebnis => ergebnis.SignalQualitaet)
            .ToArray();
    }

    /// <summary>
    /// Collects every decodable transmission in one mode from three sources. The first is a full
    /// sweep over the extended start candidates times the frequency candidates. The second is a
    /// follow-up window after each hit from that sweep. The third is a window at each active signal
    /// region separated by silence.
    /// </summary>
    private IReadOnlyList<Fb2AudioEmpfangsErgebnis> SammleMehrfachEmpfangsErgebnisseFuerModus(
        IReadOnlyList<double> samples,
        Fb2UebertragungsModus modus,
        int abtastrate,
        double frequenzKorrekturHz,
        bool sucheKollisionsversatzKandidaten)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        // ZweiFskRobust has no catalog symbol rate here and always uses 100 baud.
        var samplesProSymbol = modus == Fb2UebertragungsModus.ZweiFskRobust
            ? Math.Max(1, abtastrate / 100)
            : Math.Max(1, abtastrate / modusDefinition.SymbolrateBaud);
        var ergebnisse = new List<Fb2AudioEmpfangsErgebnis>();

        foreach (var startOffset in ErzeugeStartKandidaten(samples, samplesProSymbol, erweiterteStartsuche: true))
        {
            var ausgerichteteSamples = samples.Skip(startOffset).ToArray();
            foreach (var frequenzOffsetHz in ErzeugeFrequenzKandidaten(frequenzKorrekturHz, modus, modusDefinition.IstOfdm, sucheKollisionsversatzKandidaten))
            {
                string demodulierterText;
                double signalQualitaet;
                int symbolAnzahl;
                if (modus == Fb2UebertragungsModus.ZweiFskRobust)
                {
                    var demodulation = _zweiFskModem.DemoduliereText(
                        ausgerichteteSamples,
                        baudrate: 100,
                        markHz: 1600d + frequenzOffsetHz,
                        spaceHz: 1200d + frequenzOffsetHz,
                        abtastrate: abtastrate);
                    demodulierterText = demodulation.Text;
                    signalQualitaet = demodulation.SignalQualitaet;
                    symbolAnzahl = demodulation.BitAnzahl;
                }
                else
                {
                    var demodulation = _modem.DemoduliereText(
                        ausgerichteteSamples,
                        modus,
                        900d + frequenzOffsetHz,
                        180d,
                        abtastrate);
                    demodulierterText = demodulation.Text;
                    signalQualitaet = demodulation.SignalQualitaet;
                    symbolAnzahl = demodulation.SymbolAnzahl;
                }

                // Unlike EmpfangeAudioSamples, the sweep does not stop at the first hit, so
                // several transmissions at different offsets can all be collected.
                FuegeMehrfachErgebnisHinzu(
                    ergebnisse,
                    modus,
                    definition.AnzeigeName,
                    demodulierterText,
                    signalQualitaet,
                    symbolAnzahl,
                    startOffset,
                    frequenzOffsetHz);
            }
        }

        // The loop runs over a snapshot because follow-up results are appended to the same list.
        // Modifying a List while iterating it with foreach throws, and the snapshot also keeps the
        // new results from being followed again.
        foreach (var ergebnis in ergebnisse.ToArray())
        {
            // Skips at least 8 symbols, or the length of the decoded transmission if that is
            // longer. For example, a 2-FSK hit at sample 1000 with 300 bits at 480 samples per bit
            // continues at 1000 + max(3840, 144000) = 145000.
            var folgeStart = ergebnis.StartSample + Math.Max(samplesProSymbol * 8, ergebnis.SymbolAnzahl * samplesProSymbol);
            // There is no follow-up when less than one symbol of samples would remain.
            if (folgeStart >= samples.Count - samplesProSymbol)
            {
                continue;
            }

            var ausgerichteteSamples = samples.Skip(folgeStart).ToArray();
            // The tail is received by a full search, so its StartSample is relative to the tail;
            // folgeStart is added back to make it absolute.
            var folgeErgebnis = EmpfangeAudioSamples(ausgerichteteSamples, modus, abtastrate, frequenzKorrekturHz, sucheKollisionsversatzKandidaten);
            if (folgeErgebnis.Erfolgreich)
            {
                ergebnisse.Add(folgeErgebnis with
                {
                    StartSample = folgeErgebnis.StartSample + folgeStart,
                    Meldung = $"{folgeErgebnis.Meldung} Mehrfach-RX-Folgefenster ab Sample {folgeStart}."
                });
            }
        }

        foreach (var signalbereichStart in FindeAktiveSignalbereiche(samples, samplesProSymbol))
        {
            // A region at position 0 is skipped, because the start candidates of the first sweep
            // always include offset 0.
            if (signalbereichStart <= 0 || signalbereichStart >= samples.Count - samplesProSymbol)
            {
                continue;
            }

            var ausgerichteteSamples = samples.Skip(signalbereichStart).ToArray();
            var signalbereichErgebnis = EmpfangeAudioSamples(ausgerichteteSamples, modus, abtastrate, frequenzKorrekturHz, sucheKollisionsversatzKandidaten);
            if (signalbereichErgebnis.Erfolgreich)
            {
                ergebnisse.Add(signalbereichErgebnis with
                {
                    StartSample = signalbereichErgebnis.StartSample + signalbereichStart,
                    Meldung = $"{signalbereichErgebnis.Meldung} Mehrfach-RX-Signalbereich ab Sample {signalbereichStart}."
                });
            }
        }

        // A transmission found by more than one source collapses to its highest-quality entry.
        return ergebnisse
            .GroupBy(ErzeugeEmpfangsSchluessel)
            .Select(gruppe => gruppe.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).First())
            .ToArray();
    }

    /// <summary>
    /// Adds a successful result only when the text holds a beacon or a frame, checking the beacon
    /// first; otherwise nothing is added, and the codec messages are discarded.
    /// </summary>
    private static void FuegeMehrfachErgebnisHinzu(
        ICollection<Fb2AudioEmpfangsErgebnis> ergebnisse,
        Fb2UebertragungsModus modus,
        string modusName,
        string text,
        double signalQualitaet,
        int symbolAnzahl,
        int startSample,
        double frequenzOffsetHz)
    {
        if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(text, out var linkBakeText, out var linkBake, out _) && linkBake is not null)
        {
            ergebnisse.Add(new Fb2AudioEmpfangsErgebnis(
                true,
                modus,
                modusName,
                linkBakeText,
                Rahmen: null,
                linkBake,
                text,
                signalQualitaet,
                symbolAnzahl,
                startSample,
                $"FB2-Mehrfach-RX {modusName}: FB2L von {linkBake.Rufzeichen}, Frequenzkorrektur {frequenzOffsetHz:+0;-0;0} Hz.",
                SnrDb: SchaetzeSnrDb(signalQualitaet),
                FrequenzAbweichungHz: frequenzOffsetHz));
            return;
        }

        if (Fb2RahmenCodec.VersucheFindenRahmen(text, out var rahmenText, out var rahmen, out _) && rahmen is not null)
        {
            ergebnisse.Add(new Fb2AudioEmpfangsErgebnis(
                true,
                modus,
                modusName,
                rahmenText,
                rahmen,
                null,
                text,
                signalQualitaet,
                symbolAnzahl,
                startSample,
                $"FB2-Mehrfach-RX {modusName}: {rahmen.Kopf.Absender} -> {rahmen.Kopf.Empfaenger}, Sequenz {rahmen.Kopf.Sequenznummer}, Frequenzkorrektur {frequenzOffsetHz:+0;-0;0} Hz.",
                SnrDb: SchaetzeSnrDb(signalQualitaet),
                FrequenzAbweichungHz: frequenzOffsetHz));
        }
    }

    /// <summary>
    /// Frames are keyed by header fields and payload checksum but not by start sample, so one frame
    /// found at several offsets or frequencies collapses into one entry. The frame key uses the
    /// mode from the header, while the beacon and text keys use the mode the receiver used. The
    /// text key relies on string.GetHashCode, which is stable only within one process run.
    /// </summary>
    private static string ErzeugeEmpfangsSchluessel(Fb2AudioEmpfangsErgebnis ergebnis)
    {
        if (ergebnis.Rahmen is not null)
        {
            var kopf = ergebnis.Rahmen.Kopf;
            return $"R:{kopf.Modus}:{kopf.Art}:{kopf.Sequenznummer}:{kopf.Absender}:{kopf.Empfaenger}:{kopf.NutzdatenPruefsumme}";
        }

        if (ergebnis.LinkBake is not null)
        {
            return $"L:{ergebnis.Modus}:{ergebnis.LinkBake.Rufzeichen}:{ergebnis.LinkBake.ErzeugtUnix}";
        }

        return $"T:{ergebnis.Modus}:{ergebnis.StartSample}:{ergebnis.Text.GetHashCode(StringComparison.Ordinal)}";
    }

    /// <summary>
    /// Builds the expected RX values from a transmission, taking the display name and short name
    /// from the mode catalog.
    /// </summary>
    public static Fb2LaborRxErwartung ErzeugeRxErwartung(Fb2LaborSendung sendung)
    {
        var kopf = sendung.Rahmen.Kopf;
        var definition = Fb2ModusKatalog.Hole(kopf.Modus);
        return new Fb2LaborRxErwartung(
            kopf.Modus,
            definition.AnzeigeName,
            definition.Kurzname,
            kopf.Sequenznummer,
            kopf.Absender,
            kopf.Empfaenger,
            sendung.Nutztext,
            sendung.NutzdatenBytes,
            sendung.Rahmen.RahmenText,
            sendung.DauerSekunden);
    }

    /// <summary>
    /// The checks run in a fixed order: missing expectation, failed reception, beacon instead of
    /// frame, missing frame, and then a field-by-field comparison. Passt is true only when every
    /// field matches exactly, with ordinal and therefore case-sensitive string comparison.
    /// </summary>
    public static Fb2LaborRxVergleich VergleicheRxErgebnis(Fb2LaborRxErwartung? erwartung, Fb2AudioEmpfangsErgebnis ergebnis)
    {
        if (erwartung is null)
        {
            return new Fb2LaborRxVergleich(
                ErwartungVorhanden: false,
                Passt: false,
                Status: "RX-Vergleich ohne Erwartung: Es wurde noch kein FB2-Testaudio als Zielrahmen gemerkt.",
                NaechsteAktion: "Erst FB2-Testaudio ausgeben oder den RX als freie Laborprüfung werten.");
        }

        if (!ergebnis.Erfolgreich)
        {
            return new Fb2LaborRxVergleich(
                ErwartungVorhanden: true,
                Passt: false,
                Status: $"RX-Vergleich offen: erwartet {erwartung.Kurzbeschreibung}, aber kein gültiger FB2-Rahmen empfangen.",
                NaechsteAktion: "Passenden Modus wählen, Audioeingang prüfen oder Testaudio erneut ausgeben.");
        }

        if (ergebnis.LinkBake is not null)
        {
            return new Fb2LaborRxVergleich(
                ErwartungVorhanden: true,
                Passt: false,
                Status: $"RX-Vergleich passt nicht: empfangen wurde eine FB2L-Link-Bake von {ergebnis.LinkBake.Rufzeichen}, erwartet war {erwartung.Kurzbeschreibung}.",
                NaechsteAktion: "Für Testaudio-Vergleich einen generischen FB2-Paketrahmen empfangen.");
        }

        if (ergebnis.Rahmen is null)
        {
            return new Fb2LaborRxVergleich(
                ErwartungVorhanden: true,
                Passt: false,
                Status: $"RX-Vergleich offen: erwartet {erwartung.Kurzbeschreibung}, aber kein FB2-Paketrahmen übernommen.",
                NaechsteAktion: "Audio-RX erneut prüfen.");
        }

        // All differences are collected instead of stopping at the first, so the status lists
        // every mismatch at once.
        var abweichungen = new List<string>();
        var rahmen = ergebnis.Rahmen;
        // The mode the receiver used and the mode written in the frame header are checked
        // separately, since a frame can be demodulated under a different evaluation mode than the
        // one in its header.
        if (ergebnis.Modus != erwartung.Modus)
        {
            abweichungen.Add($"RX-Auswertung {Fb2ModusKatalog.Hole(ergebnis.Modus).AnzeigeName} statt {erwartung.ModusName}");
        }

        if (rahmen.Kopf.Modus != erwartung.Modus)
        {
            abweichungen.Add($"Rahmenmodus {Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).AnzeigeName} statt {erwartung.ModusName}");
        }

        if (rahmen.Kopf.Sequenznummer != erwartung.Sequenznummer)
        {
            abweichungen.Add($"Sequenz {rahmen.Kopf.Sequenznummer} statt {erwartung.Sequenznummer}");
        }

        if (!rahmen.Kopf.Absender.Equals(erwartung.Absender, StringComparison.Ordinal))
        {
            abweichungen.Add($"Absender {rahmen.Kopf.Absender} statt {erwartung.Absender}");
        }

        if (!rahmen.Kopf.Empfaenger.Equals(erwartung.Empfaenger, StringComparison.Ordinal))
        {
            abweichungen.Add($"Empfänger {rahmen.Kopf.Empfaenger} statt {erwartung.Empfaenger}");
        }

        // The full frame text comparison also catches payload differences that the header fields
        // do not cover.
        if (!rahmen.RahmenText.Equals(erwartung.RahmenText, StringComparison.Ordinal))
        {
            abweichungen.Add("Rahmeninhalt weicht ab");
        }

        if (abweichungen.Count > 0)
        {
            return new Fb2LaborRxVergleich(
                ErwartungVorhanden: true,
                Passt: false,
                Status: $"RX-Vergleich passt nicht: {string.Join("; ", abweichungen)}.",
                NaechsteAktion: "Modus, Sequenz und Audio-Routing prüfen, dann Testaudio/RX wiederholen.");
        }

        return new Fb2LaborRxVergleich(
            ErwartungVorhanden: true,
            Passt: true,
            Status: $"RX-Vergleich passt: {erwartung.Kurzbeschreibung} wurde empfangen.",
            NaechsteAktion: "Nächsten FB2-Testaudio-/RX-Durchlauf starten oder Modus wechseln.");
    }

    /// <summary>
    /// Returns ascending, unique start offsets that always include 0. It adds the first loud sample
    /// if at least one symbol remains after it, plus positions ±2 symbols around the coarse RMS
    /// start in steps of 1/8 symbol. With 480 samples per symbol that is a step of 60 over ±960,
    /// giving up to 33 positions.
    /// </summary>
    private static IReadOnlyList<int> ErzeugeStartKandidaten(IReadOnlyList<double> samples, int samplesProSymbol, bool erweiterteStartsuche = false)
    {
        var kandidaten = new SortedSet<int> { 0 };
        var signalStart = FindeSignalStart(samples, samplesProSymbol);
        var feinstartIndex = FindeFeinenSignalStart(samples);
        var schrittweite = Math.Max(1, samplesProSymbol / 8);
        var abstand = samplesProSymbol * 2;

        if (feinstartIndex >= 0 && feinstartIndex < samples.Count - samplesProSymbol)
        {
            kandidaten.Add(feinstartIndex);
        }

        for (var version = signalStart - abstand; version <= signalStart + abstand; version += schrittweite)
        {
            if (version >= 0 && version < samples.Count - samplesProSymbol)
            {
                kandidaten.Add(version);
            }
        }

        // The normal search is not capped; only the extended search below limits the count.
        if (!erweiterteStartsuche)
        {
            return kandidaten.ToArray();
        }

        // The extended search adds the same ±2-symbol grid around each local burst start that
        // FindeSignalStartKandidaten finds.
        foreach (var lokalerBeginn in FindeSignalStartKandidaten(samples, samplesProSymbol))
        {
            for (var version = lokalerBeginn - abstand; version <= lokalerBeginn + abstand; version += schrittweite)
            {
                if (version >= 0 && version < samples.Count - samplesProSymbol)
                {
                    kandidaten.Add(version);
                }
            }
        }

        // The first 48 offsets in ascending order are kept, so grids around late bursts can be
        // dropped when there are many candidates.
        return kandidaten.Take(48).ToArray();
    }

    /// <summary>
    /// Slides a window of 4 symbols, but at least 64 samples, forward one symbol at a time and
    /// computes its RMS. A start is recorded wherever the RMS rises from below to at or above the
    /// threshold, which is 25% of the loudest window and at least 0.01. At most 8 starts are
    /// returned.
    /// </summary>
    private static IReadOnlyList<int> FindeSignalStartKandidaten(IReadOnlyList<double> samples, int samplesProSymbol)
    {
        if (samples.Count == 0)
        {
            return Array.Empty<int>();
        }

        // If there are fewer than 64 samples, the window is longer than the buffer, no window fits
        // and the result is empty.
        var fenster = Math.Clamp(samplesProSymbol * 4, 64, Math.Max(64, samples.Count));
        var schritt = Math.Max(1, samplesProSymbol);
        var rmsWerte = new List<(int Start, double Rms)>();
        for (var start = 0; start + fenster <= samples.Count; start += schritt)
        {
            var quadrat = 0d;
            for (var i = start; i < start + fenster; i++)
            {
                quadrat += samples[i] * samples[i];
            }

            rmsWerte.Add((start, Math.Sqrt(quadrat / fenster)));
        }

        if (rmsWerte.Count == 0)
        {
            return Array.Empty<int>();
        }

        var maxRms = rmsWerte.Max(wert => wert.Rms);
        var schwelle = Math.Max(0.01, maxRms * 0.25);
        var lokaleStarts = new List<int>();
        var vorherAktiv = false;
        foreach (var (start, rms) in rmsWerte)
        {
            var aktiv = rms >= schwelle;
            if (aktiv && !vorherAktiv)
            {
                lokaleStarts.Add(start);
            }

            vorherAktiv = aktiv;
        }

        return lokaleStarts.Take(8).ToArray();
    }

    /// <summary>
    /// A region starts at the first sample whose magnitude reaches 8% of the peak, with a minimum
    /// of 0.01, after at least ruheSchwelle quiet samples. The quiet counter starts full, so the
    /// first loud sample in the buffer always opens a region. Buffers with a peak below 0.001 give
    /// no regions.
    /// </summary>
    private static IReadOnlyList<int> FindeAktiveSignalbereiche(IReadOnlyList<double> samples, int samplesProSymbol)
    {
        if (samples.Count == 0)
        {
            return Array.Empty<int>();
        }

        var maxAmplitude = samples.Max(sample => Math.Abs(sample));
        if (maxAmplitude < 0.001)
        {
            return Array.Empty<int>();
        }

        var schwelle = Math.Max(0.01, maxAmplitude * 0.08);
        // This is 16 symbols, but at least 2048 samples; at 480 samples per symbol that is 7680
        // samples, or 0.16 s at 48000 Hz.
        var ruheSchwelle = Math.Max(samplesProSymbol * 16, 2048);
        var bereiche = new List<int>();
        var imAktivenBereich = false;
        var ruheZaehler = ruheSchwelle;
        for (var i = 0; i < samples.Count; i++)
        {
            if (Math.Abs(samples[i]) >= schwelle)
            {
                if (!imAktivenBereich && ruheZaehler >= ruheSchwelle)
                {
                    bereiche.Add(i);
                }

                imAktivenBereich = true;
                // A loud sample inside a region resets the quiet counter, so short gaps do not
                // split a region.
                ruheZaehler = 0;
            }
            else if (imAktivenBereich)
            {
                ruheZaehler++;
                if (ruheZaehler >= ruheSchwelle)
                {
                    imAktivenBereich = false;
                }
            }
            else
            {
                // Outside a region, the counter stays at its limit, so the next loud sample opens
                // a new region.
                ruheZaehler = Math.Min(ruheSchwelle, ruheZaehler + 1);
            }
        }

        return bereiche.Take(8).ToArray();
    }

    /// <summary>
    /// Returns the index of the first sample whose magnitude reaches 12% of the peak, with a
    /// minimum of 0.02; for example, a peak of 0.5 gives a threshold of 0.06. Returns 0 when the
    /// buffer is empty or no sample is loud enough.
    /// </summary>
    private static int FindeFeinenSignalStart(IReadOnlyList<double> samples)
    {
        if (samples.Count == 0)
        {
            return 0;
        }

        var maxAmplitude = samples.Max(sample => Math.Abs(sample));
        var schwelle = Math.Max(0.02, maxAmplitude * 0.12);
        for (var i = 0; i < samples.Count; i++)
        {
            if (Math.Abs(samples[i]) >= schwelle)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the start of the first window whose RMS reaches 25% of the loudest window, with a
    /// minimum of 0.01. The window length is clamped to at least 16 samples, and windows overlap by
    /// three quarters; for example, 480 samples give steps of 120. If every window is below 0.01,
    /// or the buffer is shorter than the window, FirstOrDefault yields the default tuple and the
    /// result is 0.
    /// </summary>
    private static int FindeSignalStart(IReadOnlyList<double> samples, int fenster)
    {
        fenster = Math.Clamp(fenster, 16, Math.Max(16, samples.Count));
        var schritt = Math.Max(1, fenster / 4);
        var rmsWerte = new List<(int Start, double Rms)>();
        for (var start = 0; start + fenster <= samples.Count; start += schritt)
        {
            var quadrat = 0d;
            for (var i = start; i < start + fenster; i++)
            {
                quadrat += samples[i] * samples[i];
            }

            rmsWerte.Add((start, Math.Sqrt(quadrat / fenster)));
        }

        if (rmsWerte.Count == 0)
        {
            return 0;
        }

        var maxRms = rmsWerte.Max(wert => wert.Rms);
        var schwelle = Math.Max(0.01, maxRms * 0.25);
        return rmsWerte.FirstOrDefault(wert => wert.Rms >= schwelle).Start;
    }

    /// <summary>
    /// Requires kind Paket and compares against cleaned callsigns, because the expected callsigns
    /// are given here in raw form.
    /// </summary>
    private static bool IstErwarteterRahmen(
        Fb2Rahmen rahmen,
        string absender,
        string empfaenger,
        Fb2UebertragungsModus modus,
        ushort sequenznummer)
    {
        var bereinigterAbsender = BereinigeRufzeichen(absender);
        var bereinigterEmpfaenger = BereinigeRufzeichen(empfaenger);

        return rahmen.Kopf.Art == Fb2RahmenArt.Paket &&
               rahmen.Kopf.Modus == modus &&
               rahmen.Kopf.Sequenznummer == sequenznummer &&
               rahmen.Kopf.Absender.Equals(bereinigterAbsender, StringComparison.Ordinal) &&
               rahmen.Kopf.Empfaenger.Equals(bereinigterEmpfaenger, StringComparison.Ordinal);
    }

    /// <summary>
    /// Trims and upper-cases with the invariant culture, keeps only letters, digits, '-' and '/',
    /// and truncates to 12 kept characters; for example, " ab1cd/p " becomes "AB1CD/P". If nothing
    /// is left, the result is "UNBEKANNT".
    /// </summary>
    private static string BereinigeRufzeichen(string? rufzeichen)
    {
        var quelle = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        var ergebnis = new string(quelle.Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen == '-' || zeichen == '/').Take(12).ToArray());
        return string.IsNullOrWhiteSpace(ergebnis) ? "UNBEKANNT" : ergebnis;
    }
}
