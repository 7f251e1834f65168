/*
 * Checks a recorded three-station FB2 mesh round trip (origin, relay, target) against a fixed
 * checklist and returns a verdict with one entry per check. Station names are normalized first,
 * and the recorded steps are split into outbound and return steps by their direction text. Each
 * step's frame text is decoded into an FB2 frame and then into a mesh forwarding payload. The
 * checks then compare hop order, addressing, payload kind, hop counter, path, acknowledgement
 * handling, field evidence and automation mode. The overall verdict passes only if every check
 * passes.
 */
using System.IO.Compression;

namespace Funkbruecke.Core.Kern;

public static class Fb2MeshPraxisAbsicherung
{
    public static Fb2MeshPraxisAbsicherungsBewertung BewerteDreiStationen(Fb2MeshPraxisRundlaufErgebnis ergebnis, Fb2MeshPraxisStationen? stationen = null)
    {
        ArgumentNullException.ThrowIfNull(ergebnis);
        // Without explicit stations, the round trip's standard stations are used, so the checks
        // assume its default A-B-C layout.
        stationen ??= Fb2MeshPraxisRundlauf.StandardStationen;
        var ursprung = Normalisiere(stationen.Ursprung);
        var relais = Normalisiere(stationen.Relais);
        var ziel = Normalisiere(stationen.Ziel);
        // The direction texts are matched exactly and case-sensitively, so a step with any other
        // direction falls into neither list and breaks the step-count checks.
        var hinweg = ergebnis.Schritte.Where(schritt => schritt.Richtung == "Hinweg").ToArray();
        var rueckweg = ergebnis.Schritte.Where(schritt => schritt.Richtung == "Rückweg").ToArray();
        // Decoding is materialized here so that every check works on the same decoded tuples.
        var hinwegRahmen = DekodiereSchritte(hinweg).ToArray();
        var rueckRahmen = DekodiereSchritte(rueckweg).ToArray();
        // Steps of type FB2-MESH-ACK-RX record the acknowledgement arriving at the origin rather
        // than sending it on, so they are left out of the sender/receiver check below. The final
        // return frame is instead required to be addressed to the origin.
        var rueckAuftraege = rueckRahmen.Where(daten => !daten.Schritt.Typ.Equals("FB2-MESH-ACK-RX", StringComparison.OrdinalIgnoreCase)).ToArray();

        var punkte = new List<Fb2MeshPraxisAbsicherungsPunkt>
        {
            Punkt("Rundlauf", ergebnis.Bestanden, ergebnis.Detail),
            Punkt("Hinweg A-B-C", hinweg.Length == 2 && IstSchritt(hinweg[0], ursprung, relais) && IstSchritt(hinweg[1], relais, ziel), $"{ursprung} -> {relais} -> {ziel} muss als zwei gerichtete Hop-Sendungen erscheinen."),
            Punkt("Rückweg C-B-A", rueckweg.Length == 3 && IstSchritt(rueckweg[0], ziel, relais) && IstSchritt(rueckweg[1], relais, ursprung) && IstSchritt(rueckweg[2], ursprung, ursprung), $"{ziel} -> {relais} -> {ursprung} muss als Zustellbestätigung zurücklaufen."),
            Punkt("FB2-Rahmen dekodierbar", hinwegRahmen.Concat(rueckRahmen).All(daten => daten.Rahmen is not null && daten.Nutzlast is not null), "Jeder Praxis-Schritt muss einen dekodierbaren FB2-Mesh-Rahmen tragen."),
            Punkt("Sender und Empfänger passen", hinwegRahmen.Concat(rueckAuftraege).All(daten => daten.Rahmen is not null && daten.Rahmen.Kopf.Absender.Equals(daten.Schritt.Station, StringComparison.OrdinalIgnoreCase) && daten.Rahmen.Kopf.Empfaenger.Equals(daten.Schritt.NaechsterHop, StringComparison.OrdinalIgnoreCase)) && rueckRahmen.LastOrDefault().Rahmen?.Kopf.Empfaenger.Equals(ursprung, StringComparison.OrdinalIgnoreCase) == true, "Ausgehende Rahmen müssen vom aktuellen Hop an den nächsten Hop adressiert sein."),
            Punkt("Hinweg-Nutzlast bleibt Zielpaket", hinwegRahmen.All(daten => daten.Nutzlast is { NutzlastArt: "Text", UrsprungRufzeichen: var urs, EndzielRufzeichen: var ez } && urs.Equals(ursprung, StringComparison.OrdinalIgnoreCase) && ez.Equals(ziel, StringComparison.OrdinalIgnoreCase)), "Die Nutzdaten dürfen auf dem Relais nicht in eine Steuernutzlast kippen."),
            Punkt("Rest-Hops sinken", RestHopsSinken(hinwegRahmen.Select(daten => daten.Nutzlast?.RestHops).ToArray()), "Jede Weiterleitung muss den Rest-Hop-Zähler verringern."),
            Punkt("Pfad wächst", hinwegRahmen.Length == 2 && hinwegRahmen[0].Nutzlast?.Pfad.Count == 1 && hinwegRahmen[1].Nutzlast?.Pfad.Count == 2 && hinwegRahmen[1].Nutzlast?.Pfad.Contains(relais, StringComparer.OrdinalIgnoreCase) == true, "Der Relais-Hop muss sichtbar in den Mesh-Pfad eingetragen werden."),
            Punkt("Ziel erzeugt ACK", ergebnis.ZielEmpfang?.Zugestellt == true && ergebnis.ZielEmpfang.WeiterleitungsauftragBereit && ergebnis.ZielEmpfang.Auftrag?.NutzlastArt == "Zustellbestaetigung", "Am Ziel muss eine Zustellbestätigung für den Rückweg entstehen."),
            Punkt("ACK läuft zurück", rueckRahmen.All(daten => daten.Nutzlast is { NutzlastArt: "Zustellbestaetigung", EndzielRufzeichen: var ez } && ez.Equals(ursprung, StringComparison.OrdinalIgnoreCase)), "Die Zustellbestätigung muss bis zum Ursprung adressiert bleiben."),
            Punkt("Kein ACK auf ACK", ergebnis.UrsprungEmpfang?.Zugestellt == true && !ergebnis.UrsprungEmpfang.WeiterleitungsauftragBereit && ergebnis.UrsprungEmpfang.WarteschlangenEintrag is null, "Der Ursprung darf auf eine Zustellbestätigung keine weitere ACK-Kette erzeugen."),
            Punkt("Feldnachweise gekoppelt", HatFeldnachweis(ergebnis.Ausgang.WarteschlangenEintrag) && HatFeldnachweis(ergebnis.RelaisHinweg?.WarteschlangenEintrag) && HatFeldnachweis(ergebnis.ZielEmpfang?.WarteschlangenEintrag) && HatFeldnachweis(ergebnis.RelaisRueckweg?.WarteschlangenEintrag), "Jede automatische Aussendung im Rundlauf braucht einen gekoppelten Nachbar-Feldnachweis."),
            Punkt("Automatikmodi gültig", ergebnis.Schritte.All(schritt => Fb2MeshAutomatik.AutomatikModi.Contains(schritt.Modus)), "Alle Hop-Sendungen müssen einen freigegebenen FB2-Automatikmodus verwenden.")
        };

        var ok = punkte.All(punkt => punkt.Erfuellt);
        // On failure, the detail joins each failed check as "area: detail" with spaces, in
        // checklist order, and the recommendation asks for the failed checks to be fixed first.
        return new Fb2MeshPraxisAbsicherungsBewertung(ok, ok ? "FB2-Mesh-A-B-C: praktisch abgesichert." : "FB2-Mesh-A-B-C: Absicherung unvollständig.", ok ? $"{ursprung} -> {relais} -> {ziel} inklusive Rückweg, Hop-Zähler, Pfad, ACK und Feldnachweisen ist plausibel." : string.Join(" ", punkte.Where(punkt => !punkt.Erfuellt).Select(punkt => punkt.Bereich + ": " + punkt.Detail)), ok ? "A-B-C-Pfad als aktuelle Praxisbasis verwenden und im Feld mit echten Stationen wiederholen." : "Fehlende Prüfpunkte beheben, bevor produktive Mesh-Weiterleitung als lauffähig gilt.", punkte);
    }

    /// <summary>
    /// Lazily yields one tuple per step, keeping the step even when decoding fails. If the frame
    /// fails, frame and payload are null. If only the payload fails, the frame is kept. The error
    /// text is empty on success.
    /// </summary>
    private static IEnumerable<(Fb2MeshPraxisSchritt Schritt, Fb2Rahmen? Rahmen, MeshWeiterleitungNutzlast? Nutzlast, string Fehler)> DekodiereSchritte(IEnumerable<Fb2MeshPraxisSchritt> schritte)
    {
        foreach (var schritt in schritte)
        {
            if (!Fb2RahmenCodec.VersucheDekodieren(schritt.RahmenText, out var rahmen, out var rahmenFehler) || rahmen is null)
            {
                yield return (schritt, null, null, rahmenFehler);
                continue;
            }

            // The frame's payload bytes are read as UTF-8 text before the mesh payload is decoded.
            if (!MeshWeiterleitungCodec.VersucheDekodieren(System.Text.Encoding.UTF8.GetString(rahmen.Nutzdaten), out var nutzlast, out var nutzlastFehler) || nutzlast is null)
            {
                yield return (schritt, rahmen, null, nutzlastFehler);
                continue;
            }

            yield return (schritt, rahmen, nutzlast, "");
        }
    }

    /// <summary>
    /// Station and next hop are both compared case-insensitively against already normalized names.
    /// </summary>
    private static bool IstSchritt(Fb2MeshPraxisSchritt schritt, string station, string naechsterHop) =>
        schritt.Station.Equals(station, StringComparison.OrdinalIgnoreCase) &&
        schritt.NaechsterHop.Equals(naechsterHop, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Requires at least two values, none of them null, each strictly smaller than the one before.
    /// For example, [3, 2] passes, while [3, 3] and [3] fail.
    /// </summary>
    private static bool RestHopsSinken(IReadOnlyList<int?> restHops)
    {
        if (restHops.Count < 2 || restHops.Any(wert => wert is null))
        {
            return false;
        }

        for (var index = 1; index < restHops.Count; index++)
        {
            if (restHops[index]!.Value >= restHops[index - 1]!.Value)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A null entry fails, because its identifier then counts as blank. The second check is reached
    /// only when the entry is not null.
    /// </summary>
    private static bool HatFeldnachweis(Fb2MeshWarteschlangenEintrag? eintrag) =>
        !string.IsNullOrWhiteSpace(eintrag?.FeldnachweisId) && !string.IsNullOrWhiteSpace(eintrag.FeldnachweisVerbindung);

    private static Fb2MeshPraxisAbsicherungsPunkt Punkt(string bereich, bool erfuellt, string detail) => new(bereich, erfuellt, detail);

    /// <summary>
    /// Null becomes empty, then the value is trimmed and upper-cased. For example, " dl1abc "
    /// becomes "DL1ABC", and a blank value becomes "UNBEKANNT".
    /// </summary>
    private static string Normalisiere(string rufzeichen)
    {
        var wert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(wert) ? "UNBEKANNT" : wert;
    }
}
