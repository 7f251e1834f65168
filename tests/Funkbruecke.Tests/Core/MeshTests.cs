/*
 * Tests the mesh layer on the standard three-station practice setup from Fb2MeshPraxisRundlauf
 * (origin, relay, target). It covers a full round trip, the relay's decision on received frames,
 * the release checks for outgoing jobs, and the hop limit and age filter of MeshRoutenRechner.
 * EmpfangeBeimRelais wraps a forwarding payload in an FB2 frame from the origin and evaluates it
 * as the relay, using the practice links, measurements and two proofs. Ausgangslage builds an
 * outgoing situation at the origin. Jetzt fixes the clock, so link ages and timestamps do not
 * depend on when the tests run.
 */
using System.Text;
using Funkbruecke.Core.Kern;
using Xunit;

namespace Funkbruecke.Tests.Core;

public class MeshTests
{
    private static readonly DateTimeOffset Jetzt = new(2026, 6, 20, 12, 0, 0, TimeSpan.Zero);
    private static readonly Fb2MeshPraxisStationen Stationen = Fb2MeshPraxisRundlauf.StandardStationen;

    [Fact]
    public void Dreistationen_Rundlauf_stellt_zu_und_bestaetigt_ueber_das_Relais()
    {
        // In the full run the relay must be the next hop, the target must receive the text, the
        // origin must get a delivery confirmation back, and every step must use one of the
        // automation modes.
        var ergebnis = Fb2MeshPraxisRundlauf.FuehreDreiStationenRundlaufAus(Jetzt);

        Assert.True(ergebnis.Bestanden, ergebnis.Status + " " + ergebnis.Detail);
        Assert.Equal(Stationen.Relais, ergebnis.Ausgang.Auftrag.NaechsterHop);
        Assert.Equal(Fb2MeshEmpfangsEntscheid.Zugestellt, ergebnis.ZielEmpfang.Entscheid);
        Assert.Equal(Fb2MeshEmpfangsEntscheid.Zugestellt, ergebnis.UrsprungEmpfang.Entscheid);
        Assert.Equal(MeshNutzlastArt.Zustellbestaetigung, ergebnis.UrsprungEmpfang.Weiterleitung?.NutzlastArt);
        Assert.All(ergebnis.Schritte, schritt => Assert.Contains(schritt.Modus, Fb2MeshAutomatik.AutomatikModi));
    }

    [Fact]
    public void Relais_leitet_fremdes_Ziel_mit_einem_Hop_weniger_weiter()
    {
        // The relay forwards a payload for the target: four remaining hops become three, and the
        // next hop is the target.
        var bewertung = EmpfangeBeimRelais(Weiterleitung(restHops: 4));

        Assert.Equal(Fb2MeshEmpfangsEntscheid.WeiterleitungBereit, bewertung.Entscheid);
        Assert.False(bewertung.Zugestellt);
        Assert.Equal(Stationen.Ziel, bewertung.Auftrag?.NaechsterHop);
        Assert.Equal(3, bewertung.Auftrag?.Weiterleitung.RestHops);
    }

    // Without remaining hops, or with the relay already in the path (a loop), the text must not
    // travel on; at most an error reply goes back to the origin.
    [Theory]
    [InlineData(0, false)]
    [InlineData(4, true)]
    public void Relais_leitet_ohne_Rest_Hops_oder_bei_Schleife_nicht_weiter(int restHops, bool schleife)
    {
        // In the loop case the path already contains the relay, so it would receive its own
        // forwarded text again.
        IReadOnlyList<string>? pfad = schleife ? [Stationen.Ursprung, Stationen.Relais] : null;

        var bewertung = EmpfangeBeimRelais(Weiterleitung(restHops, pfad));

        Assert.Equal(Fb2MeshEmpfangsEntscheid.Gesperrt, bewertung.Entscheid);
        Assert.False(bewertung.Zugestellt);
        // An error reply is optional; if one is produced, it must be an error payload addressed to
        // the origin.
        if (bewertung.Auftrag is { } antwort)
        {
            Assert.Equal(MeshNutzlastArt.Fehler, antwort.NutzlastArt);
            Assert.Equal(Stationen.Ursprung, antwort.EndzielRufzeichen);
        }
    }

    [Fact]
    public void Relais_verarbeitet_Duplikat_nicht_erneut()
    {
        // A duplicate is blocked without any follow-up: neither a forwarding job nor a hop
        // confirmation.
        var bewertung = EmpfangeBeimRelais(Weiterleitung(restHops: 4), duplikat: true);

        Assert.Equal(Fb2MeshEmpfangsEntscheid.Gesperrt, bewertung.Entscheid);
        Assert.Null(bewertung.Auftrag);
        Assert.Null(bewertung.HopBestaetigungsAuftrag);
    }

    [Fact]
    public void Rahmen_an_andere_Station_wird_nur_beobachtet()
    {
        // A frame addressed to another station is not treated as a mesh packet for the relay, so
        // no job is prepared.
        var bewertung = EmpfangeBeimRelais(Weiterleitung(restHops: 4), adressiertAn: "DL9FREMD");

        Assert.Equal(Fb2MeshEmpfangsEntscheid.KeinMeshPaket, bewertung.Entscheid);
        Assert.False(bewertung.WeiterleitungsauftragBereit);
        Assert.Null(bewertung.Auftrag);
    }

    [Fact]
    public void Ausgangsauftrag_bleibt_ohne_Bedienfreigabe_gesperrt()
    {
        // Everything except the operator release is granted, so the blockade must name exactly
        // that missing release.
        var lage = Ausgangslage(bedienfreigabe: false);

        var bewertung = Fb2MeshAutomatik.BereiteAusgangsauftrag(lage);

        Assert.False(bewertung.AuftragBereit);
        Assert.Equal(Fb2MeshFreigabeBlockade.BedienfreigabeFehlt, bewertung.Freigabe.Blockade);
    }

    [Fact]
    public void Ausgangsauftrag_ohne_Route_zum_Ziel_wird_nicht_eingeplant()
    {
        // The practice links do not know this end target, so with release granted the blockade
        // must be the missing route.
        var lage = Ausgangslage(bedienfreigabe: true) with { EndzielRufzeichen = "DL0KEINER" };

        var bewertung = Fb2MeshAutomatik.BereiteAusgangsauftrag(lage);

        Assert.False(bewertung.AuftragBereit);
        Assert.Equal(Fb2MeshFreigabeBlockade.RouteFehlt, bewertung.Freigabe.Blockade);
    }

    // A -> B -> C -> D is three hops: found with a limit of 3, refused with a limit of 2.
    [Theory]
    [InlineData(3, true)]
    [InlineData(2, false)]
    public void Routensuche_haelt_die_Hopgrenze_ein(int maximaleHops, bool erwartetGefunden)
    {
        MeshLink[] links =
        [
            Link("DA1A", "DB1B"),
            Link("DB1B", "DC1C"),
            Link("DC1C", "DD1D")
        ];

        // The hop count is three, and the next hop is the far end of the first link.
        var route = MeshRoutenRechner.BerechneRoute("DA1A", "DD1D", links, Jetzt, maximaleHops);

        Assert.Equal(erwartetGefunden, route is not null);
        if (route is not null)
        {
            Assert.Equal(3, route.HopAnzahl);
            Assert.Equal("DB1B", route.NaechsterHop);
        }
    }

    [Fact]
    public void Routensuche_uebergeht_veraltete_Links()
    {
        // A link last heard two hours before Jetzt counts as outdated, so with this one link no
        // route exists.
        MeshLink[] links = [Link("DA1A", "DB1B") with { ZuletztGehoert = Jetzt.AddHours(-2) }];

        Assert.Null(MeshRoutenRechner.BerechneRoute("DA1A", "DB1B", links, Jetzt));
    }

    /// <summary>
    /// Every test link is heard exactly at Jetzt, so a link only becomes old through an explicit
    /// with override.
    /// </summary>
    private static MeshLink Link(string von, string nach) => new(von, nach, 90, 200, 2, 90, Jetzt);

    /// <summary>
    /// Addressed to the target from the origin; the default path holds only the origin, and the
    /// timestamp is Jetzt in Unix seconds.
    /// </summary>
    private static MeshWeiterleitungNutzlast Weiterleitung(int restHops, IReadOnlyList<string>? pfad = null) => new(
        Stationen.Ziel,
        Stationen.Ursprung,
        pfad ?? [Stationen.Ursprung],
        restHops,
        "Lage Nord ruhig",
        "M-0001",
        Jetzt.ToUnixTimeSeconds());

    private static Fb2MeshEmpfangsBewertung EmpfangeBeimRelais(
        MeshWeiterleitungNutzlast weiterleitung,
        bool duplikat = false,
        string? adressiertAn = null)
    {
        // The frame comes from the origin and goes to the relay unless adressiertAn names another
        // station.
        var rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            Fb2UebertragungsModus.VierFsk,
            0x0100,
            Stationen.Ursprung,
            adressiertAn ?? Stationen.Relais,
            Encoding.UTF8.GetBytes(MeshWeiterleitungCodec.Kodiere(weiterleitung)));
        // The relay evaluates the frame as its own station, with proofs for the links from the
        // origin to the relay and from the relay to the target, and passes the duplicate flag as
        // the last argument.
        return Fb2MeshAutomatik.VerarbeiteEmpfang(new Fb2MeshEmpfangsLage(
            Stationen.Relais,
            rahmen,
            Fb2MeshPraxisRundlauf.ErzeugePraxisLinks(Jetzt, Stationen),
            Fb2MeshPraxisRundlauf.ErzeugePraxisMessungen(Jetzt, Stationen),
            [
                Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(Jetzt, Stationen.Ursprung, Stationen.Relais, 0x032A),
                Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(Jetzt, Stationen.Relais, Stationen.Ziel, 0x032B)
            ],
            Fb2Betriebsprofil.FmNormal,
            true, true, true, true, false, false,
            Jetzt,
            0x0200,
            duplikat));
    }

    /// <summary>
    /// An outgoing text from the origin to the target, with a proof only for the link from the
    /// origin to the relay; bedienfreigabe is the first of the flags.
    /// </summary>
    private static Fb2MeshAutomatikLage Ausgangslage(bool bedienfreigabe) => new(
        Stationen.Ursprung,
        Stationen.Ziel,
        "Lage Nord ruhig",
        MeshNutzlastArt.Text,
        Fb2MeshPraxisRundlauf.ErzeugePraxisLinks(Jetzt, Stationen),
        Fb2MeshPraxisRundlauf.ErzeugePraxisMessungen(Jetzt, Stationen),
        [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(Jetzt, Stationen.Ursprung, Stationen.Relais, 0x032A)],
        Fb2Betriebsprofil.FmNormal,
        bedienfreigabe, true, true, true, false, false,
        Jetzt,
        0x0300);
}
