/*
 * Each test drives one Fb2LaborUebertragung through text to frame to audio and back, or checks how
 * a failing step is reported. Samples from ErzeugeTextSendung or ErzeugeRahmenSendung go into
 * EmpfangeAudioSamples or SucheAudioSamples. ErzeugeRxErwartung turns a sending into an
 * expectation that VergleicheRxErgebnis holds against a receive result. The last two tests hand
 * the same lab to Fb2DirektAudioTransport.PruefeAudioRealpfad, which runs a whole direct QSO over
 * audio.
 */
using System.Text;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using Xunit;

namespace Funkbruecke.Tests.Infrastructure;

/// <summary>
/// The FB2 lab transmission: text to frame to audio and back, without any sound device.
/// </summary>
public sealed class Fb2LaborUebertragungTests
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so no lab state carries over from one test
    /// to the next.
    /// </summary>
    private readonly Fb2LaborUebertragung _labor = new();

    [Theory]
    [InlineData(Fb2UebertragungsModus.ZweiFskRobust)]
    [InlineData(Fb2UebertragungsModus.VierFsk)]
    [InlineData(Fb2UebertragungsModus.SechzehnMfsk)]
    [InlineData(Fb2UebertragungsModus.OfdmRobust)]
    public void Loopback_dekodiert_was_gesendet_wurde(Fb2UebertragungsModus modus)
    {
        // The sender goes in lower case and must come back as "DO9QRT/P". Sequence 321 must
        // survive as a ushort, and the header must name the mode the samples were made with.
        var ergebnis = _labor.FuehreTextLoopbackAus("do9qrt/p", "DK5XYZ", "Lage ruhig, äöüß 73", modus, 321);

        Assert.True(ergebnis.Erfolgreich, ergebnis.Meldung);
        Assert.Equal("Lage ruhig, äöüß 73", ergebnis.Nutztext);
        Assert.Equal("DO9QRT/P", ergebnis.EmpfangenerRahmen!.Kopf.Absender);
        Assert.Equal((ushort)321, ergebnis.EmpfangenerRahmen.Kopf.Sequenznummer);
        Assert.Equal(modus, ergebnis.EmpfangenerRahmen.Kopf.Modus);
    }

    [Fact]
    public void Modus_ohne_Modem_wird_als_Fehlschlag_gemeldet()
    {
        // The run is expected to end in a failed result with no frame, not in an exception.
        var ergebnis = _labor.FuehreTextLoopbackAus("DO9QRT", "DK5XYZ", "Test", Fb2UebertragungsModus.OfdmSchnell, 1);

        Assert.False(ergebnis.Erfolgreich);
        Assert.Null(ergebnis.EmpfangenerRahmen);
        Assert.Contains("fehlgeschlagen", ergebnis.Meldung);
    }

    [Fact]
    public void Gestoertes_Audio_liefert_keinen_Rahmen()
    {
        var sendung = _labor.ErzeugeTextSendung("DO9QRT", "DK5XYZ", "Lage ruhig", Fb2UebertragungsModus.VierFsk, 7);
        // ToArray gives a separate array, so clearing part of it leaves the sending's own samples
        // as they were.
        var samples = sendung.Samples.ToArray();
        // The middle third is silenced, so payload and checksum no longer fit together.
        Array.Clear(samples, samples.Length / 3, samples.Length / 3);

        // Decoding uses the same mode as the sending, so only the silenced stretch can make it
        // fail.
        var empfang = _labor.EmpfangeAudioSamples(samples, Fb2UebertragungsModus.VierFsk);

        Assert.False(empfang.Erfolgreich);
        Assert.Null(empfang.Rahmen);
    }

    [Fact]
    public void Rx_Vergleich_nennt_die_abweichende_Sequenz()
    {
        var erwartet = _labor.ErzeugeTextSendung("DO9QRT", "DK5XYZ", "Lage ruhig", Fb2UebertragungsModus.VierFsk, 7);
        // The two sendings differ only in sequence number (7 against 8), and only the one with 8
        // is decoded.
        var gesendet = _labor.ErzeugeTextSendung("DO9QRT", "DK5XYZ", "Lage ruhig", Fb2UebertragungsModus.VierFsk, 8);
        var empfang = _labor.EmpfangeAudioSamples(gesendet.Samples, Fb2UebertragungsModus.VierFsk);

        var passend = Fb2LaborUebertragung.VergleicheRxErgebnis(Fb2LaborUebertragung.ErzeugeRxErwartung(gesendet), empfang);
        // The status names the received sequence first and the expected one second, as in "Sequenz
        // 8 statt 7".
        var abweichend = Fb2LaborUebertragung.VergleicheRxErgebnis(Fb2LaborUebertragung.ErzeugeRxErwartung(erwartet), empfang);

        Assert.True(passend.Passt, passend.Status);
        Assert.False(abweichend.Passt);
        Assert.True(abweichend.ErwartungVorhanden);
        Assert.Contains("Sequenz 8 statt 7", abweichend.Status);
    }

    [Fact]
    public void Suche_findet_eine_Sendung_mit_Kollisionsversatz()
    {
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.AchtFsk, 9, "DO9QRT", "DK5XYZ", Encoding.UTF8.GetBytes("Versatz"));
        var sendung = _labor.ErzeugeRahmenSendung(rahmen, nutzeZufaelligenKollisionsversatz: true);

        // Only AchtFsk is searched. The offset candidates must be switched on, or the shifted
        // frame would not be lined up.
        var suche = _labor.SucheAudioSamples(sendung.Samples, [Fb2UebertragungsModus.AchtFsk], sucheKollisionsversatzKandidaten: true);

        Assert.True(suche.Erfolgreich, suche.Meldung);
        Assert.Equal(rahmen.RahmenText, suche.BestesErgebnis.RahmenText);
    }

    [Fact]
    public void Automatischer_Audio_Realpfad_schliesst_das_Qso_ab()
    {
        // Sequence 40. On failure the message lists every step of the run, joined with " | ".
        var abnahme = Fb2DirektAudioTransport.PruefeAudioRealpfad("DO9QRT", "DK5XYZ", Fb2UebertragungsModus.VierFsk, 40, "Lage ruhig", labor: _labor);

        Assert.True(abnahme.IstBestanden, abnahme.Status + " " + string.Join(" | ", abnahme.Lauf.Schritte));
        Assert.Equal(Fb2DirektRxKategorie.Ok, abnahme.Lauf.StationARueckweg.Kategorie);
        Assert.True(abnahme.Lauf.StationARueckweg.Zustand.Abgeschlossen);
    }

    [Fact]
    public void Ohne_Rx_nach_Tx_bleibt_das_Qso_offen()
    {
        var optionen = new Fb2DirektAutomatikPraxisoptionen(RxNachTxWiederAktiv: false);

        // With RX after TX switched off, station A never gets a return leg, so StationARueckweg
        // stays null and the status is the fixed lock text.
        var abnahme = Fb2DirektAudioTransport.PruefeAudioRealpfad("DO9QRT", "DK5XYZ", Fb2UebertragungsModus.VierFsk, 41, "Lage ruhig", optionen, _labor);

        Assert.False(abnahme.IstBestanden);
        Assert.Equal("FB2-Audio-Realpfad gesperrt: RX nach TX und Abschluss.", abnahme.Status);
        Assert.Null(abnahme.Lauf.StationARueckweg);
    }
}
