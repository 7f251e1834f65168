using Funkbruecke.App.ViewModels;
using Funkbruecke.Core.Kern;
using Xunit;

namespace Funkbruecke.Tests.App;

public class ZeilenRegelTests
{
    [Theory]
    [InlineData("Text", "HALLO", "8-FSK", "Modus: 8-FSK")]
    [InlineData("Mesh-Bake", "HALLO", "", "Modus: 2-FSK robust")]
    [InlineData("Text", "HALLO", "", "Modus: FB1/klassisch")]
    [InlineData("Manuelle PTT", "HALLO", "", "Modus: noch nicht geplant")]
    [InlineData("Text", "", "", "Modus: noch nicht geplant")]
    public void Sendeauftrag_plant_den_Modus_in_fester_Reihenfolge(string typ, string rahmenText, string modus, string erwartet)
    {
        var auftrag = new SendeAuftrag(typ, "DB0NFB", "Inhalt", "wartet", rahmenText, Modus: modus);

        Assert.Equal(erwartet, auftrag.ModusAnzeige);
    }

    [Fact]
    public void Sendeauftrag_mit_Fb2_Rahmen_nimmt_den_Rahmenmodus_ausser_bei_Baken()
    {
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.AchtFsk, 7, "DL1ABC", "DB0NFB", [1, 2, 3]);

        var paket = new SendeAuftrag("Paket", "DB0NFB", "Inhalt", "wartet", rahmen.RahmenText);
        var bake = new SendeAuftrag("mesh-bake", "", "Bake", "wartet", rahmen.RahmenText);

        Assert.Equal("8-FSK", paket.GeplanterModus);
        Assert.StartsWith("Modusgrund: Paketrahmen nutzt 8-FSK, Rückfall 4-FSK", paket.ModusBegruendung);
        Assert.Equal("2-FSK robust", bake.GeplanterModus);
    }

    [Fact]
    public void Produktivnachweis_steht_auch_ohne_Modusgrund()
    {
        var auftrag = new SendeAuftrag("Manuelle PTT", "", "", "offen", "PTT", ProduktivNachweisHinweis: " Beleg 4 ");

        Assert.Equal("Produktivnachweis: Beleg 4", auftrag.ModusBegruendung);
    }

    [Fact]
    public void Formularzeile_markiert_Pflichtfelder_in_Vorlagenreihenfolge()
    {
        var vorlage = new FormularVorlage("Lagemeldung", "Einsatz",
        [
            new FormularFeld("name", "Name", "Text", true),
            new FormularFeld("ort", "Ort", "Text", false),
            new FormularFeld("datum", "Datum", "Datum", true),
        ]);

        var zeile = new FormularZeile(vorlage, "bereit");

        Assert.Equal("Name*, Ort, Datum*", zeile.Felder);
        Assert.Equal("Lagemeldung · Einsatz", zeile.ToString());
    }

    [Theory]
    [InlineData("20m Digital", "nur usb-Betrieb", true)]
    [InlineData("40m USB", "", true)]
    [InlineData("20m FT8", "Digital", false)]
    public void Frequenzvorlage_erkennt_Usb_Vorschlaege(string name, string hinweis, bool usb)
    {
        var zeile = new FrequenzVorlageZeile(name, "20m", 14_074_000, hinweis);

        Assert.Equal(usb, zeile.IstUsbVorschlag);
        Assert.Equal(usb, zeile.Anzeige.StartsWith("20m · USB-Vorschlag · ", StringComparison.Ordinal));
        Assert.Equal(!usb, zeile.Anzeige.Contains(name, StringComparison.Ordinal));
        Assert.EndsWith(" · Modus offen", zeile.Anzeige);
    }

    [Theory]
    [InlineData(ProtokollKompatibilitaetsStatus.Erlaubt, "erlaubt")]
    [InlineData(ProtokollKompatibilitaetsStatus.Gesperrt, "gesperrt")]
    [InlineData((ProtokollKompatibilitaetsStatus)9, "9")]
    public void Kompatibilitaetsstatus_wird_fuer_die_Anzeige_benannt(ProtokollKompatibilitaetsStatus status, string erwartet)
    {
        Assert.Equal(erwartet, ProtokollKompatibilitaetZeile.FormatiereStatus(status));
    }
}
