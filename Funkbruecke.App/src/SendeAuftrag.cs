/*
 * Holds the display records for a radio message view: status tiles, message lines, send jobs and a
 * simple mode plan. The send job derives everything it shows from its type, frame text, explicit
 * mode and hint texts. Its priority comes from SendeauftragPriorisierung.Bewerte and its frame
 * details from Fb2RahmenCodec, Fb2ModusKatalog and Fb2AirtimeSchaetzer. Every derived property is
 * recomputed on each access, so the frame text is decoded again each time.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record StatusKachel(string Titel, string Wert, string Zusatz);
public sealed record NachrichtenZeile(string Zeit, string Richtung, string Von, string An, string Prioritaet, string Text, string Status, string Modus = "")
{
    public string Kopfzeile => $"{Von} → {An} · {Prioritaet}";
    public bool HatModus => !string.IsNullOrWhiteSpace(Modus);
    /// <summary>
    /// A blank or whitespace Modus yields an empty string rather than a bare "Modus: " label.
    /// </summary>
    public string ModusAnzeige => HatModus ? "Modus: " + Modus : "";
}

public sealed record SendeAuftrag(string Typ, string Ziel, string Inhalt, string Status, string RahmenText = "", bool AckErforderlich = false, ushort? Sequenznummer = null, string KompressionsHinweis = "", string Modus = "", string ProduktivNachweisHinweis = "")
{
    public SendeauftragPrioritaet Sendeprioritaet => SendeauftragPriorisierung.Bewerte(Typ, RahmenText, AckErforderlich, Status);
    public bool HatKompressionsHinweis => !string.IsNullOrWhiteSpace(KompressionsHinweis);
    public string GeplanterModus => ErmittleGeplantenModus(Modus, RahmenText, Typ);
    public bool HatGeplantenModus => !string.IsNullOrWhiteSpace(GeplanterModus);
    public string ModusAnzeige => HatGeplantenModus ? "Modus: " + GeplanterModus : "Modus: noch nicht geplant";
    public string ZielAnzeige => !string.IsNullOrWhiteSpace(Ziel) ? "Ziel: " + Ziel.Trim() : "Ziel: offen";
    public string ModusBegruendung => ErgaenzeProduktivNachweis(ErmittleModusBegruendung(Modus, RahmenText, Typ), ProduktivNachweisHinweis);
    public bool HatModusBegruendung => !string.IsNullOrWhiteSpace(ModusBegruendung);
    /// <summary>
    /// Without frame text the plan stays empty, even though Sendeprioritaet can still be evaluated.
    /// </summary>
    public string Sendeplan => string.IsNullOrWhiteSpace(RahmenText) ? "" : Sendeprioritaet.AnzeigeText;

    /// <summary>
    /// Precedence is explicit mode, then beacon type, then decoded frame header, then the FB1
    /// fallback. For example, a blank Modus with Typ "Mesh-Bake" gives the beacon mode name
    /// whatever the frame text holds.
    /// </summary>
    private static string ErmittleGeplantenModus(string modus, string rahmenText, string typ)
    {
        if (!string.IsNullOrWhiteSpace(modus))
        {
            return modus.Trim();
        }

        if (IstBakeAuftrag(typ))
        {
            return Fb2ModusKatalog.Hole(Fb2NachbarModusAushandlung.BakeModus).AnzeigeName;
        }

        if (Fb2RahmenCodec.VersucheDekodieren(rahmenText, out var rahmen, out _) && rahmen is not null)
        {
            return Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).AnzeigeName;
        }

        // This is reached only when the frame text does not decode, so an unreadable frame on a
        // "Manuelle PTT" job yields no planned mode.
        if (!string.IsNullOrWhiteSpace(rahmenText)
            && !typ.Equals("Manuelle PTT", StringComparison.OrdinalIgnoreCase))
        {
            return "FB1/klassisch";
        }

        return string.Empty;
    }

    /// <summary>
    /// The order differs from ErmittleGeplantenModus: a decodable frame outranks an explicit mode
    /// here. A job with Modus "X" and a valid frame therefore shows "X" as its planned mode but
    /// explains the frame header's mode.
    /// </summary>
    private static string ErmittleModusBegruendung(string modus, string rahmenText, string typ)
    {
        if (IstBakeAuftrag(typ))
        {
            return "Modusgrund: Baken werden immer in 2-FSK robust gesendet; " +
                   "die schnellere bidirektionale Modusaushandlung startet erst danach sparsam pro Nachbar.";
        }

        if (Fb2RahmenCodec.VersucheDekodieren(rahmenText, out var rahmen, out _) && rahmen is not null)
        {
            var definition = Fb2ModusKatalog.Hole(rahmen.Kopf.Modus);
            // Names the next more robust mode after the header mode as the fallback.
            var rueckfall = Fb2ModusKatalog.Hole(Fb2ModusKatalog.NaechstRobuster(rahmen.Kopf.Modus));
            // Airtime is estimated from the whole frame text at the header's mode.
            var airtime = Fb2AirtimeSchaetzer.SchaetzeText(rahmenText, rahmen.Kopf.Modus);
            return
                $"Modusgrund: Paketrahmen nutzt {definition.AnzeigeName}, Rückfall {rueckfall.AnzeigeName}, " +
                $"ca. {definition.GeschaetzteBandbreiteHz:N0} Hz, {definition.RohbitrateBitProSekunde:N0} bit/s, " +
                $"geschätzt {airtime.Sekunden:0.0} s Airtime; Sendemotor sendet genau diesen Modus nach freiem Kanal.";
        }

        // An explicit mode is only explained when the frame text does not decode.
        if (!string.IsNullOrWhiteSpace(modus))
        {
            return "Modusgrund: Vorgabe aus Bedienung, Profil oder Mesh-Route ist " +
                   modus.Trim() + "; der Rahmen wird vor TX damit geprüft.";
        }

        if (string.IsNullOrWhiteSpace(rahmenText) ||
            typ.Equals("Manuelle PTT", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        return "Modusgrund: klassischer FB1-/Kompatibilitätsauftrag ohne FB2-Modusleiter.";
    }

    /// <summary>
    /// With base "A" and hint " B ", the result is "A Produktivnachweis: B". With an empty base,
    /// the hint stands alone behind its label.
    /// </summary>
    private static string ErgaenzeProduktivNachweis(string basisText, string produktivNachweisHinweis)
    {
        if (string.IsNullOrWhiteSpace(produktivNachweisHinweis))
        {
            return basisText;
        }

        return string.IsNullOrWhiteSpace(basisText)
            ? "Produktivnachweis: " + produktivNachweisHinweis.Trim()
            : basisText + " Produktivnachweis: " + produktivNachweisHinweis.Trim();
    }

    /// <summary>
    /// Matching ignores case, so "mesh-bake" and "FB2L-BAKE" both count as beacons.
    /// </summary>
    private static bool IstBakeAuftrag(string typ)
    {
        return typ.Equals("Mesh-Bake", StringComparison.OrdinalIgnoreCase) ||
               typ.Equals("FB2L-Bake", StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// Carries a chosen mode with its payload size, estimated airtime in seconds and a reason text. No
/// values are derived here.
/// </summary>
public sealed record EinfachFb2ModusPlan(
    Fb2ModusDefinition Definition,
    int NutzdatenBytes,
    double SendezeitSekunden,
    string Begruendung);
