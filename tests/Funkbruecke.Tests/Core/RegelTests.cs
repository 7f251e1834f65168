using System.Text;
using Funkbruecke.Core.Kern;
using Xunit;

namespace Funkbruecke.Tests.Core;

public class RegelTests
{
    [Fact]
    public void Stationsprofil_mit_Rufzeichen_und_Locator_ist_gueltig_und_normalisiert()
    {
        var profil = new StationsProfil(" do9qrt/p ", "Eva", "Köln", "jo30 lw", "FT-991A", "USB", "Dipol", true);

        var bewertung = StationsProfilPruefung.Bewerte(profil);

        Assert.True(bewertung.IstGueltig, bewertung.Meldung);
        Assert.True(bewertung.RufzeichenIstMeshAdresse);
        Assert.Equal("DO9QRT/P", bewertung.NormalisiertesRufzeichen);
        Assert.Equal("JO30LW", bewertung.NormalisierterLocator);
        Assert.Empty(bewertung.Hinweise);
    }

    // Only callsign and locator decide validity; a 4-character square is not enough.
    [Theory]
    [InlineData("--", "JO30LW")]
    [InlineData("DO9QRT", "JO30")]
    [InlineData("DO9QRT", "XX99ZZ")]
    public void Stationsprofil_ohne_Rufzeichen_oder_mit_falschem_Locator_ist_ungueltig(string rufzeichen, string locator)
    {
        var bewertung = StationsProfilPruefung.Bewerte(new StationsProfil(rufzeichen, "Eva", "Köln", locator, "FT-991A", "USB", "Dipol", true));

        Assert.False(bewertung.IstGueltig);
        Assert.NotEmpty(bewertung.Hinweise);
        Assert.StartsWith("Stationsprofil unvollständig", bewertung.Meldung);
    }

    [Fact]
    public void Stationsprofil_fehlende_Zusatzangaben_geben_nur_Hinweise()
    {
        var bewertung = StationsProfilPruefung.Bewerte(new StationsProfil("DO9QRT", "", "", "JO30LW", "", "", "", false));

        Assert.True(bewertung.IstGueltig);
        Assert.Equal(4, bewertung.Hinweise.Count);
    }

    // The catalogue states that every recommended frequency, with its profile and start mode,
    // passes the frequency check.
    [Fact]
    public void Empfohlene_Aktivitaetsfrequenzen_bestehen_die_Frequenzpruefung()
    {
        Assert.All(Fb2Frequenzprofile.EmpfohleneAktivitaetsfrequenzen, empfehlung =>
        {
            var pruefung = Fb2Frequenzprofile.Pruefe(empfehlung.FrequenzHz, empfehlung.Betriebsprofil, empfehlung.StartModus);
            Assert.True(pruefung.Freigegeben, $"{empfehlung.Name}: {pruefung.Meldung}");
        });
    }

    [Fact]
    public void Frequenz_auf_APRS_wird_gesperrt()
    {
        var pruefung = Fb2Frequenzprofile.Pruefe(144_800_000, Fb2Betriebsprofil.FmNormal, Fb2UebertragungsModus.ZweiFskRobust);

        Assert.False(pruefung.Freigegeben);
    }

    // The narrowband chain block -> FEC -> symbols -> phases must accept its own output and refuse
    // a symbol block whose values were altered.
    [Fact]
    public void Schmalband_Symbol_und_Phasenplan_besteht_die_eigene_Pruefung_und_erkennt_Aenderungen()
    {
        var profil = Fb2SchmalbandProfilKatalog.Robust;
        var bloecke = Fb2SchmalbandBlockCodec.ErzeugeBloecke(profil, 21, Encoding.UTF8.GetBytes("FB2 Schmalband Referenztext"));
        var symbolplan = Fb2SchmalbandSymbolPlaner.ErzeugeSymbolplan(Fb2SchmalbandFecInterleaver.ErzeugeLaborcode(bloecke));
        var phasenplan = Fb2SchmalbandPhasenPlaner.ErzeugePhasenplan(symbolplan);

        Assert.All(symbolplan.Bloecke, block => Assert.True(Fb2SchmalbandSymbolPlaner.PruefeSymbolblock(profil, block)));
        Assert.All(phasenplan.Bloecke, block => Assert.True(Fb2SchmalbandPhasenPlaner.PruefePhasenblock(profil, block)));
        Assert.Equal(symbolplan.Bloecke.Sum(block => block.SymbolAnzahl), phasenplan.SymbolAnzahl);

        var block = symbolplan.Bloecke[0];
        var gruppe = block.Gruppen[^1];
        var werte = gruppe.Symbolwerte.ToArray();
        werte[0] ^= 1;
        var veraendert = block with { Gruppen = [.. block.Gruppen.SkipLast(1), gruppe with { Symbolwerte = werte }] };
        Assert.False(Fb2SchmalbandSymbolPlaner.PruefeSymbolblock(profil, veraendert));
    }

    // Both stations count their sequences on their own, so the peer's new message may carry a lower
    // number than the one this station just sent; it must still be taken as a new message.
    [Fact]
    public void Nachricht_der_Gegenstation_mit_kleinerer_eigener_Sequenz_wird_nach_eigenem_Senden_angenommen()
    {
        var gesendet = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.VierFsk, 40, "DO9QRT", "DK5XYZ", Encoding.UTF8.GetBytes("Lage ruhig"));
        var zustand = Fb2DirektQsoPruefung.BeginneAusgehendesQso(gesendet, DateTimeOffset.UtcNow);
        var antwort = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.VierFsk, 7, "DK5XYZ", "DO9QRT", Encoding.UTF8.GetBytes("Hier auch"));

        var bewertung = Fb2DirektQsoPruefung.BewerteRx(zustand, antwort, "DO9QRT");

        Assert.Equal(Fb2DirektRxKategorie.Nutzdaten, bewertung.Kategorie);
    }

    // A probe planned now must move the next check into the future, or the coupling check
    // "Frequenzschonung" fails after every repeat negotiation.
    [Fact]
    public void Wiederholte_Modusaushandlung_legt_die_naechste_Pruefung_in_die_Zukunft()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var lage = new Fb2NachbarModusAushandlungsLage("DO9QRT", "DK5XYZ", Fb2UebertragungsModus.AchtFsk, Fb2UebertragungsModus.AchtFsk, Fb2UebertragungsModus.VierFsk,
            jetzt.AddMinutes(-20), jetzt, KanalFrei: true, Fb1HorchfensterBereit: true, BereitsInWarteschlange: false);

        var entscheidung = Fb2NachbarModusAushandlung.Bewerte(lage);

        Assert.True(entscheidung.SollProbeEinplanen);
        Assert.Equal(jetzt.AddMinutes(15), entscheidung.NaechstePruefung);
    }
}
