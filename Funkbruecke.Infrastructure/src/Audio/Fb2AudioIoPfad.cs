/*
 * Checks whether one station's audio path is ready. It builds a lab text transmission at the
 * station's sample rate, places its samples in a silence-padded buffer, searches that buffer in
 * the chosen mode and compares the best hit with the expected frame. Five numbered points combine
 * the situation flags with the TX and RX results; each becomes "OK" or "Sperre". The first
 * "Sperre" decides the verdict, headline and next action.
 */
using System.Linq;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.Infrastructure.Audio;

/// <summary>
/// Spektrum and Samples are arrays, so record equality compares them by reference, not by contents.
/// </summary>
public sealed record AudioMessung(int PegelProzent, double Spitzenwert, double[] Spektrum, int MarkBin, int SpaceBin, double[] Samples);
/// <summary>
/// Abtastrate drives three steps: generating the transmission, searching it and sizing the padding.
/// It defaults to 48000 Hz.
/// </summary>
public sealed record Fb2AudioIoPfadLage(bool AudioEingangGewaehlt, bool AudioAusgangGewaehlt, bool AudioEingangAktiv, bool AudioAusgangBereit, bool DauerRxAktiv, int Abtastrate = 48000);
public sealed record Fb2AudioIoPfadPunkt(string Nummer, string Bereich, string Status, string Nachweis, string NaechsteAktion);
public sealed record Fb2AudioIoPfadAbnahme(bool IstBestanden, string Status, string Detail, string NaechsteAktion, Fb2LaborSendung? Sendung, Fb2AudioSuchErgebnis? Suche, IReadOnlyList<Fb2AudioIoPfadPunkt> Punkte);

public static class Fb2AudioIoPfad
{
    /// <summary>
    /// Checks the audio I/O path of one station: input, output and continuous RX from the
    /// situation, then a lab transmission of the message that must be found again in the padded
    /// receive buffer and match the sent frame.
    /// </summary>
    public static Fb2AudioIoPfadAbnahme Pruefe(
        Fb2AudioIoPfadLage lage,
        string stationA,
        string stationB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht,
        Fb2LaborUebertragung? labor = null)
    {
        ArgumentNullException.ThrowIfNull(lage);
        // When no lab instance is passed, a fresh default one is used for both generating and
        // searching.
        var laborwerte = labor ?? new Fb2LaborUebertragung();
        var sendung = laborwerte.ErzeugeTextSendung(stationA, stationB, nachricht, modus, sequenznummer, lage.Abtastrate);
        var erwartung = Fb2LaborUebertragung.ErzeugeRxErwartung(sendung);
        // The search is limited to the single requested mode, so a frame in another mode would not
        // count as found.
        var suche = laborwerte.SucheAudioSamples(
            BaueRxPuffer(sendung.Samples, lage.Abtastrate),
            [modus],
            erwartung,
            lage.Abtastrate);
        // Point 05 needs both a successful search and a matching comparison; a found frame with
        // wrong contents still blocks.
        var vergleich = Fb2LaborUebertragung.VergleicheRxErgebnis(erwartung, suche.BestesErgebnis);
        var punkte = new[]
        {
            Punkt("01", "Audioeingang", lage.AudioEingangGewaehlt && lage.AudioEingangAktiv,
                $"Eingang gewählt: {(lage.AudioEingangGewaehlt ? "ja" : "nein")}, Audio-RX {(lage.AudioEingangAktiv ? "aktiv" : "aus")}.",
                "Audioeingang wählen und Audio-RX starten."),
            Punkt("02", "Audioausgang", lage.AudioAusgangGewaehlt && lage.AudioAusgangBereit,
                $"Ausgang gewählt: {(lage.AudioAusgangGewaehlt ? "ja" : "nein")}, bereit: {(lage.AudioAusgangBereit ? "ja" : "nein")}.",
                "Audioausgang wählen und bereitstellen."),
            Punkt("03", "Dauer-RX", lage.DauerRxAktiv,
                $"FB2-Dauer-RX {(lage.DauerRxAktiv ? "aktiv" : "aus")}.",
                "FB2-Dauer-RX einschalten."),
            Punkt("04", "Modem-TX", sendung.SampleAnzahl > 0,
                $"{sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s bei {lage.Abtastrate} Hz.",
                "Modus und Abtastrate für die Audioausgabe prüfen."),
            Punkt("05", "Modem-RX", suche.Erfolgreich && vergleich.Passt,
                vergleich.Status,
                vergleich.NaechsteAktion)
        };
        // Points are scanned in numbering order, so if 01 and 03 both fail, the headline and next
        // action name the audio input.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        return new Fb2AudioIoPfadAbnahme(
            blockierend is null,
            blockierend is null
                ? "FB2-Audio-I/O-Pfad bereit."
                : $"FB2-Audio-I/O-Pfad gesperrt: {blockierend.Bereich}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Audio-I/O-Punkte bestanden. {suche.Meldung}",
            blockierend?.NaechsteAktion ?? "Keine Aktion nötig.",
            sendung,
            suche,
            punkte);
    }

    private static double[] BaueRxPuffer(IReadOnlyList<double> samples, int abtastrate)
    {
        // Adds a tenth of a second of silence on each side, e.g. 4800 zeros at 48000 Hz, giving a
        // buffer of samples plus 9600. Math.Max keeps at least one padding sample when the rate is
        // below 10.
        var vorlauf = Math.Max(1, abtastrate / 10);
        var nachlauf = Math.Max(1, abtastrate / 10);
        var puffer = new double[vorlauf + samples.Count + nachlauf];
        for (var i = 0; i < samples.Count; i++) puffer[vorlauf + i] = samples[i];
        return puffer;
    }
    /// <summary>
    /// A passing point gets "Keine Aktion nötig." in place of its action text, so only blocking
    /// points carry a to-do.
    /// </summary>
    private static Fb2AudioIoPfadPunkt Punkt(string nummer,string bereich,bool ok,string nachweis,string naechsteAktion)=>new(nummer,bereich,ok?"OK":"Sperre",nachweis,ok?"Keine Aktion nötig.":naechsteAktion);
}
