/*
 * Round-trip and rejection tests for three codecs: FB2 frames (Fb2RahmenCodec), FB1 packets
 * (FunkbrueckePaketCodec) and file chunks (DateiTransferCodec with DateiChunkSammler). Each test
 * encodes with the codec itself and decodes the result again, checking that header fields and
 * payload survive. It then checks that damaged, incomplete or oversized input is refused through a
 * false return or an exception and yields no data. Kippe damages one frame part while keeping it
 * decodable text.
 */
using System.Text;
using Funkbruecke.Core.Kern;
using Xunit;

namespace Funkbruecke.Tests.Core;

public class CodecTests
{
    // A short text stays uncompressed (frame version 1); a long repetitive text goes the
    // compressed path (version 2). Both must come back byte for byte.
    [Theory]
    [InlineData("Hallo DK5XYZ, Test 1.")]
    [InlineData("Lagemeldung Abschnitt Nord, alles ruhig. Lagemeldung Abschnitt Nord, alles ruhig. Lagemeldung Abschnitt Nord, alles ruhig. Lagemeldung Abschnitt Nord, alles ruhig.")]
    public void Fb2Rahmen_Rundlauf_liefert_Kopf_und_Nutzdaten_unveraendert(string text)
    {
        var nutzdaten = Encoding.UTF8.GetBytes(text);
        // The sender is given with spaces and in lower case; the decoded header must show it
        // trimmed and upper-cased.
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.VierFsk, 4711, " do9qrt/p ", "DK5XYZ", nutzdaten);

        Assert.True(Fb2RahmenCodec.VersucheDekodieren(rahmen.RahmenText, out var gelesen, out var fehler), fehler);
        Assert.Equal(nutzdaten, gelesen.Nutzdaten);
        Assert.Equal(Fb2RahmenArt.Paket, gelesen.Kopf.Art);
        Assert.Equal(Fb2UebertragungsModus.VierFsk, gelesen.Kopf.Modus);
        Assert.Equal((ushort)4711, gelesen.Kopf.Sequenznummer);
        Assert.Equal("DO9QRT/P", gelesen.Kopf.Absender);
        Assert.Equal("DK5XYZ", gelesen.Kopf.Empfaenger);
        Assert.Equal(rahmen.Kopf.Kompression, gelesen.Kopf.Kompression);
        // The two inputs are 21 and well over 100 characters long, so this only checks that the
        // short one stays uncompressed and the long one is compressed, not where the exact
        // threshold lies.
        Assert.Equal(text.Length > 100, rahmen.Kopf.Kompression != NutzdatenKompressionsart.Keine);
    }

    // Teil 1 = Kopf (Kopf-CRC), Teil 2 = Nutzdaten (Nutzdaten-CRC), Teil 0 = Startmarker.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void Fb2Rahmen_beschaedigter_Rahmen_wird_abgelehnt(int teil)
    {
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.AchtFsk, 12, "DO9QRT", "DK5XYZ", Encoding.UTF8.GetBytes("Kurzmeldung"));
        // The frame text splits on '|' into start marker, header and payload, so each index
        // damages exactly one part.
        var teile = rahmen.RahmenText.Split('|');
        teile[teil] = Kippe(teile[teil]);

        Assert.False(Fb2RahmenCodec.VersucheDekodieren(string.Join('|', teile), out _, out var fehler));
        // A rejection must also carry a readable reason, not just false.
        Assert.False(string.IsNullOrWhiteSpace(fehler));
    }

    [Fact]
    public void Fb2Rahmen_wird_im_Empfangspuffer_zwischen_Stoerzeichen_gefunden()
    {
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.VierFsk, 7, "DO9QRT", "DK5XYZ", Encoding.UTF8.GetBytes("Puffer"));
        // The buffer holds a false start ("FB2|kaputt") before the real frame, so the finder must
        // skip it and return exactly the real frame text.
        var puffer = "xx FB2|kaputt " + rahmen.RahmenText + " ~~ Rauschen";

        Assert.True(Fb2RahmenCodec.VersucheFindenRahmen(puffer, out var text, out var gefunden, out _));
        Assert.Equal(rahmen.RahmenText, text);
        Assert.Equal("Puffer", Encoding.UTF8.GetString(gefunden.Nutzdaten));
    }

    [Fact]
    public void Fb1Paket_Rundlauf_behaelt_Inhalt_und_leitet_PaketId_ab()
    {
        // The umlauts in the text check that the payload survives UTF-8 encoding unchanged.
        var paket = new FunkbrueckePaket(1, PaketTyp.Chat, PaketPrioritaet.Dringend, 42, "DO9QRT", "DK5XYZ", 1_750_000_000, true, "Lage Nord ruhig, äöü");
        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);

        var gelesen = FunkbrueckePaketCodec.Dekodiere(kodiert.RahmenText);

        // The decoded packet equals the input except for PaketId, which decoding fills from
        // ErzeugePaketId; the id starts with "FB1-".
        Assert.Equal(paket with { PaketId = FunkbrueckePaketCodec.ErzeugePaketId(paket) }, gelesen);
        Assert.StartsWith("FB1-", gelesen.PaketId);
    }

    // A frame with a valid checksum whose JSON names no callsigns is refused, not thrown.
    [Fact]
    public void Fb1Paket_ohne_Rufzeichen_wird_abgelehnt()
    {
        // The JSON has no callsign fields, but the frame is built by hand with a matching CRC
        // written as four upper-case hex digits, so only the content check can reject it.
        var json = Encoding.UTF8.GetBytes("{\"version\":1,\"sequenznummer\":5,\"nutzlast\":\"x\"}");
        var rahmen = $"FB1|{Convert.ToBase64String(json)}|{FunkbrueckePaketCodec.Crc16Ccitt(json):X4}";

        Assert.False(FunkbrueckePaketCodec.VersucheDekodieren(rahmen, out _, out _));
    }

    [Fact]
    public void Datei_wird_in_Chunks_zerlegt_und_ueber_die_Nutzlast_wieder_zusammengesetzt()
    {
        // The pattern i*37 mod 251 varies the byte values (for example i=7 gives 259 mod 251 = 8),
        // so chunks put together in the wrong order would show up as different data.
        var daten = Enumerable.Range(0, 700).Select(i => (byte)(i * 37 % 251)).ToArray();
        // The assertion further down confirms that with 120 as the third argument the 700 bytes
        // span more than one chunk.
        var chunks = DateiTransferCodec.ErzeugeChunks("bericht.txt", daten, 120);
        var sammler = new DateiChunkSammler();
        DateiEmpfangsErgebnis? ergebnis = null;

        // Receive in reverse order through the encoded payload, as a radio link would deliver it.
        foreach (var chunk in chunks.Reverse())
        {
            Assert.True(DateiTransferCodec.VersucheDekodieren(DateiTransferCodec.KodiereNutzlast(chunk), out var gelesen, out var fehler), fehler);
            // ergebnis keeps only the latest result; the checks below expect the final call, made
            // with the first chunk, to report the file as complete.
            ergebnis = sammler.Uebernehme(gelesen!);
        }

        Assert.True(chunks.Count > 1);
        Assert.True(ergebnis!.Vollstaendig);
        Assert.True(ergebnis.PruefsummeOk);
        Assert.Equal(daten, ergebnis.Daten);
    }

    [Fact]
    public void Datei_Chunk_mit_Index_ausserhalb_der_Anzahl_wird_abgelehnt()
    {
        // "kurz" fits in one chunk, so an index of 1 lies outside 0..count-1; rejection must also
        // leave the out value null.
        var chunk = DateiTransferCodec.ErzeugeChunks("a.txt", Encoding.UTF8.GetBytes("kurz"))[0] with { ChunkIndex = 1 };

        Assert.False(DateiTransferCodec.VersucheDekodieren(DateiTransferCodec.KodiereNutzlast(chunk), out var gelesen, out _));
        Assert.Null(gelesen);
    }

    [Fact]
    public void Datei_ueber_der_Groessengrenze_wird_nicht_zerlegt()
    {
        // One byte over the limit is the smallest size that must be refused.
        var zuGross = new byte[DateiTransferCodec.MaximaleDateigroesseBytes + 1];

        Assert.Throws<ArgumentException>(() => DateiTransferCodec.ErzeugeChunks("gross.bin", zuGross));
    }

    private static string Kippe(string text)
    {
        // Replaces the middle character with another base64url character so the text stays
        // decodable but its bytes change.
        var zeichen = text.ToCharArray();
        // For a part of length 8 the middle index is 4; swapping 'A' and 'B' always changes that
        // character, and both are valid base64url.
        var mitte = zeichen.Length / 2;
        zeichen[mitte] = zeichen[mitte] == 'A' ? 'B' : 'A';
        return new string(zeichen);
    }
}
