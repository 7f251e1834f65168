/*
 * Checks YaesuCatBefehlssatz, which formats FT-991A CAT commands and reads the radio's replies,
 * against fixed strings. The setters must give exact semicolon-terminated commands. Values outside
 * the frequency or power range must throw ArgumentOutOfRangeException, so nothing is sent.
 * Malformed frequency replies must throw FormatException, and SWR replies without a value must
 * give null.
 */
using Funkbruecke.Infrastructure.Cat;
using Xunit;

namespace Funkbruecke.Tests.Infrastructure;

/// <summary>
/// FT-991A CAT commands as the program sends them, and the replies it reads back.
/// </summary>
public sealed class YaesuCatBefehlssatzTests
{
    [Fact]
    public void Befehle_haben_das_Ft991a_Format()
    {
        // 14,074,000 Hz becomes "FA" plus the zero-padded digits "014074000"; 50 W becomes
        // "PC050".
        Assert.Equal("FA014074000;", YaesuCatBefehlssatz.SetzeVfoAFrequenz(14_074_000));
        Assert.Equal("PC050;", YaesuCatBefehlssatz.SetzeLeistung(50));
        Assert.Equal("AC002;", YaesuCatBefehlssatz.SetzeTuner(true));
        Assert.Equal("AC000;", YaesuCatBefehlssatz.SetzeTuner(false));
        Assert.Equal("TX1;", YaesuCatBefehlssatz.SendePttEin());
        Assert.Equal("TX0;", YaesuCatBefehlssatz.SendePttAus());
    }

    [Theory]
    [InlineData(29_999)]
    [InlineData(450_000_001)]
    public void Frequenz_ausserhalb_des_Geraetebereichs_wird_nicht_gesendet(long frequenzHz)
    {
        // 29,999 Hz and 450,000,001 Hz lie just outside the accepted range.
        Assert.Throws<ArgumentOutOfRangeException>(() => YaesuCatBefehlssatz.SetzeVfoAFrequenz(frequenzHz));
    }

    [Theory]
    [InlineData(4)]
    [InlineData(101)]
    public void Leistung_ausserhalb_5_bis_100_W_wird_nicht_gesendet(int watt)
    {
        // 4 W and 101 W lie just outside the 5 to 100 W range named by the test.
        Assert.Throws<ArgumentOutOfRangeException>(() => YaesuCatBefehlssatz.SetzeLeistung(watt));
    }

    [Fact]
    public void Antworten_werden_gelesen()
    {
        Assert.Equal(14_074_000, YaesuCatBefehlssatz.LeseFrequenzAusAntwort("FA014074000;"));
        // The second argument names the expected prefix, so a reply starting with "FB" is read as
        // 7,074,000 Hz.
        Assert.Equal(7_074_000, YaesuCatBefehlssatz.LeseFrequenzAusAntwort("FB00007074000;", "FB"));
        Assert.Equal("DATA-USB", YaesuCatBefehlssatz.LeseBetriebsartAusAntwort("MD0C;"));
        Assert.Equal("USB", YaesuCatBefehlssatz.LeseBetriebsartAusAntwort("MD02;"));
        Assert.Equal(50, YaesuCatBefehlssatz.LeseLeistungAusAntwort("PC050;"));
        Assert.Equal("aktiv", YaesuCatBefehlssatz.LeseTunerAusAntwort("AC002;"));
        Assert.Equal("aus", YaesuCatBefehlssatz.LeseTunerAusAntwort("AC000;"));
        Assert.Equal(1.5, YaesuCatBefehlssatz.LeseSwrAusAntwort("RM6015;"));
    }

    [Theory]
    [InlineData("FA14074000;")]
    [InlineData("FA0001407400X;")]
    [InlineData("FB00014074000;")]
    [InlineData("FA00014074000")]
    public void Ungueltige_Frequenzantwort_wird_abgelehnt(string antwort)
    {
        // The rejected replies are too short, contain a non-digit, start with "FB" when no prefix
        // is passed, or lack the final semicolon.
        Assert.Throws<FormatException>(() => YaesuCatBefehlssatz.LeseFrequenzAusAntwort(antwort));
    }

    [Theory]
    [InlineData("RM6000;")]
    [InlineData("SM0015;")]
    public void Fehlender_Swr_Wert_ergibt_keinen_Wert(string antwort)
    {
        // "RM6000;" and a reply of another command, "SM0015;", both give null rather than an SWR
        // value.
        Assert.Null(YaesuCatBefehlssatz.LeseSwrAusAntwort(antwort));
    }
}
