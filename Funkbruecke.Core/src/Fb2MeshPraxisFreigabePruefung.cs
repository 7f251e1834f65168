/*
 * Combines a route assessment and five operating conditions into six numbered release points and
 * decides whether an FB2 mesh job may be queued automatically. Punkt turns each condition's bool
 * into "OK" or "Sperre" and prefixes blocked evidence. Bewerte then takes the first blocked point
 * in array order for the status, detail and next action. DarfAutomatischEinreihen is true only
 * when no point is blocked. The route point reuses the route assessment's own Detail and
 * NaechsteAktion, while the other points use fixed texts.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Status holds the literal "OK" or "Sperre" as produced by Punkt, and Bewerte compares against
/// exactly these strings.
/// </summary>
public sealed record Fb2MeshPraxisFreigabePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Punkte carries all six points, including those that are OK, so a caller can show the full
/// checklist alongside the overall verdict.
/// </summary>
public sealed record Fb2MeshPraxisFreigabeBewertung(
    bool DarfAutomatischEinreihen,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2MeshPraxisFreigabePunkt> Punkte);

public static class Fb2MeshPraxisFreigabePruefung
{
    public static Fb2MeshPraxisFreigabeBewertung Bewerte(
        Fb2MeshPraxisFreigabeLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Routenbewertung);

        var route = lage.Routenbewertung;
        // The evidence texts are picked from the same flags that decide each point's status, so
        // the wording always matches the point's OK or blocked state.
        var bedienfreigabeNachweis = lage.BedienfreigabeAktiv
            ?
                "Automatische FB2-Mesh-Weiterleitung ist bewusst freigegeben."
            :
                "Automatische FB2-Mesh-Weiterleitung ist noch nicht bewusst freigegeben.";
        var kanalwacheNachweis = lage.KanalwacheAktiv
            ?
                "Kanalprüfung und FB2-/FB2L-Horchfenster sind vor TX aktiv."
            :
                "Kanalprüfung oder FB2-/FB2L-Horchfenster sind vor TX noch nicht aktiv.";
        var sendesicherheitNachweis = lage.SendesicherheitOk
            ?
                "Frequenz, Leistung, Profil, Audioausgang und Not-Aus sind plausibel."
            :
                "Frequenz, Leistung, Profil, Audioausgang oder Not-Aus sind noch nicht plausibel.";
        var txLageNachweis = lage.PttUndSendemotorFrei
            ?
                "PTT ist aus und der Sendemotor ist frei."
            :
                "PTT ist noch aktiv oder der Sendemotor ist belegt.";
        var audioIoNachweis = lage.AudioIoBereit
            ?
                "Audioeingang, Audioausgang und FB2-Dauer-RX sind für Mesh-TX/RX bereit."
            :
                "Audioeingang, Audioausgang oder FB2-Dauer-RX sind für Mesh-TX/RX noch nicht bereit.";

        // The array order sets priority. If both the route and the channel watch are blocked, the
        // status names "Route", because it comes first.
        var punkte = new[]
        {
            Punkt(
                "01",
                "Route",
                route.IstFreigegeben,
                route.Detail,
                route.NaechsteAktion),
            Punkt(
                "02",
                "Bedienfreigabe",
                lage.BedienfreigabeAktiv,
                bedienfreigabeNachweis,
                "Automatische Mesh-Weiterleitung bewusst freigeben oder Auftrag stehen lassen."),
            Punkt(
                "03",
                "Kanalwache",
                lage.KanalwacheAktiv,
                kanalwacheNachweis,
                "Audio-RX, Kanalprüfung und Horchfenster starten."),
            Punkt(
                "04",
                "Sendesicherheit",
                lage.SendesicherheitOk,
                sendesicherheitNachweis,
                "Sendesicherheitswarnungen beheben."),
            Punkt(
                "05",
                "TX-Lage",
                lage.PttUndSendemotorFrei,
                txLageNachweis,
                "Warten, bis PTT aus und kein anderer Sendepfad aktiv ist."),
            Punkt(
                "06",
                "Audio-I/O",
                lage.AudioIoBereit,
                audioIoNachweis,
                "Audioeingang, Audioausgang und FB2-Dauer-RX vor Mesh-Weiterleitung aktivieren.")
        };

        // The search relies on the exact literal "Sperre" written by Punkt; any other spelling
        // would count as not blocked.
        var ersterSperrpunkt = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var warAlleFrei = ersterSperrpunkt is null;

        var status = ersterSperrpunkt is null
            ?
                "FB2-Mesh-Praxisfreigabe bereit."
            :
                $"FB2-Mesh-Praxisfreigabe gesperrt: {ersterSperrpunkt.Bereich}.";

        // For example, with points 02 and 05 blocked the detail is "4/6 Freigabepunkte bereit. "
        // followed by point 02's evidence, which already begins with "Sperre: ". The
        // null-forgiving operator holds because warAlleFrei is false only when a blocked point was
        // found.
        var detail = warAlleFrei
            ?
                $"Route mit {route.HopAnzahl} Hop(s) ist über echte Nachbarlinks belegt; "
                + "der Auftrag darf in die Warteschlange."
            :
                $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Freigabepunkte bereit. "
                + ersterSperrpunkt!.Nachweis;

        // The blocked point's own next action wins. The queueing text is used only when every
        // point is OK.
        return new Fb2MeshPraxisFreigabeBewertung(
            warAlleFrei,
            status,
            detail,
            ersterSperrpunkt?.NaechsteAktion
                ??
                    "FB2-Mesh-Auftrag in die Warteschlange legen; "
                    + "Sendeautomatik prüft direkt vor TX erneut.",
            punkte);
    }

    /// <summary>
    /// OK evidence passes through unchanged, while blocked evidence gets the prefix "Sperre: ". The
    /// next action is stored either way and is shown only when the point is the first one blocked.
    /// </summary>
    internal static Fb2MeshPraxisFreigabePunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
    {
        return new Fb2MeshPraxisFreigabePunkt(
            nummer,
            bereich,
            ok
                ?
                    "OK"
                :
                    "Sperre",
            ok
                ?
                    nachweis
                :
                    $"Sperre: {nachweis}",
            naechsteAktion);
    }
}
