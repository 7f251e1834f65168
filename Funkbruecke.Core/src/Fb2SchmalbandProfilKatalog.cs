/*
 * Holds the narrowband profile table, whose only entry is SB-R, and estimates the airtime a
 * payload needs under a profile. The estimate counts blocks, FEC-expanded bits, pilot bits and the
 * ACK waiting time for each block.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Streng begrenzte FB2-Startprofile für den vorgesehenen 2000-Hz-SSB-Filter.
/// </summary>
public static class Fb2SchmalbandProfilKatalog
{
    /// <summary>Alle Schmalbandprofile in stabiler Entwicklungsreihenfolge.</summary>
    public static IReadOnlyList<Fb2SchmalbandProfilDefinition> Alle => Profile;

    /// <summary>Überlebensfähige SB-R-Startstufe.</summary>
    public static Fb2SchmalbandProfilDefinition Robust => Hole("SB-R");

    /// <summary>Liefert ein Profil ohne Groß-/Kleinschreibung. Unbekannte Namen fallen auf SB-R zurück.</summary>
    public static Fb2SchmalbandProfilDefinition Hole(string kurzname)
    {
        // Matching ignores case; a null or unknown name returns Profile[0], which is SB-R. The
        // block codec's header decoding falls back to this profile for unknown ids as well.
        return Profile.FirstOrDefault(profil =>
                   profil.Kurzname.Equals(kurzname, StringComparison.OrdinalIgnoreCase))
               ?? Profile[0];
    }

    /// <summary>
    /// Reine Planungsrechnung. Fehlergewinn, PTT, Decoder und reales Sendesignal werden hier nicht modelliert.
    /// </summary>
    public static Fb2SchmalbandAirtimeSchaetzung SchaetzeAirtime(
        Fb2SchmalbandProfilDefinition profil,
        int nutzdatenBytes)
    {
        // Negative sizes count as 0. The block count uses the same rounded-up division as the
        // block codec and is at least 1, so 200 bytes at 96 bytes per block give 3 blocks.
        nutzdatenBytes = Math.Max(0, nutzdatenBytes);
        var blockAnzahl = Math.Max(
            1,
            (int)Math.Ceiling(nutzdatenBytes / (double)Math.Max(1, profil.ArqNutzdatenBytesJeBlock)));
        var nutzdatenBits = nutzdatenBytes * 8;
        var gesamtMetadatenBits = profil.StatischerOverheadBits + blockAnzahl * profil.BlockOverheadBits;
        // The FEC input counts each block's header and checksum bits on top of the payload bits.
        var fecEingangBits = nutzdatenBits + blockAnzahl * (profil.KopfBitsJeBlock + profil.PruefsummeBitsJeBlock);
        // The FEC output scales the input by Nenner over Zaehler, rounded up: at a rate of 1/2
        // (Zaehler 1, Nenner 2), 1000 input bits become 2000.
        var fecAusgangBits = (int)Math.Ceiling(fecEingangBits * profil.FecNenner / (double)Math.Max(1, profil.FecZaehler));
        // The bits sent are the static overhead, the pilot bits of every block and the FEC output;
        // the metadata total above is only passed into the result.
        var uebertragungsBits = profil.StatischerOverheadBits + blockAnzahl * profil.PilotBitsJeBlock + fecAusgangBits;
        var sendesekunden = uebertragungsBits / (double)Math.Max(1, profil.RohbitrateBitProSekunde);
        // Adds one ACK window per block, converted to seconds; for example, 3 blocks with a 1000
        // ms window add 3 s.
        var arqSekunden = sendesekunden + blockAnzahl * profil.ArqAckFensterMillisekunden / 1000d;

        return new Fb2SchmalbandAirtimeSchaetzung(
            profil.Kurzname,
            nutzdatenBytes,
            blockAnzahl,
            nutzdatenBits,
            gesamtMetadatenBits,
            fecEingangBits,
            fecAusgangBits,
            uebertragungsBits,
            sendesekunden,
            arqSekunden);
    }

    /// <summary>
    /// Values are passed to the constructor by position, so their order must match
    /// Fb2SchmalbandProfilDefinition. The first entry is what Hole returns for unknown names.
    /// </summary>
    private static readonly Fb2SchmalbandProfilDefinition[] Profile =
    [
        new("SB-R", "FB2-Schmalband robust", "ARDOP-A", 2000, 600, "DBPSK/QPSK adaptiv",
            1200, 600, 64, 160, 96, 96, 32, 1, 2, 1600, 96, 1200, 3,
            "64-Bit-Synchronwort, 160-Bit-Präambel und Pilot-/Trainingssymbole je ARQ-Block.",
            "Rate-1/2-FEC mit Interleaver gegen Fading und kurze Aussetzer.",
            "Robuste SSB-Startstufe für Notfunktexte, Mesh-Steuerverkehr und kleine Pakete.")
    ];
}
