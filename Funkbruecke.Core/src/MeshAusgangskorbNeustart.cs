/*
 * Sums up a saved mesh outbox after a restart as a level, a report line, a suggested action and
 * the counts behind them. Open and due entries are judged by MeshAusgangskorbRegeln. Delivered and
 * failed entries are matched by status text, ignoring case.
 */
namespace Funkbruecke.Core.Kern;

public static class MeshAusgangskorbNeustart
{
    public static MeshAusgangskorbNeustartPruefung Pruefe(
        IReadOnlyList<MeshAusgangskorbEintrag> eintraege,
        DateTimeOffset jetzt)
    {
        var offen = eintraege.Count(MeshAusgangskorbRegeln.IstOffen);
        var faellig = eintraege.Count(eintrag =>
            MeshAusgangskorbRegeln.IstFaellig(eintrag, jetzt));
        var zugestellt = eintraege.Count(eintrag =>
            eintrag.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase));
        var fehlgeschlagen = eintraege.Count(eintrag =>
            eintrag.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase));
        // Blank IDs are skipped. Each ID held by two or more entries counts once, so IDs "a", "A",
        // "a" give 1.
        var doppelteIds = eintraege
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.PaketId))
            .GroupBy(eintrag => eintrag.PaketId, StringComparer.OrdinalIgnoreCase)
            .Count(gruppe => gruppe.Count() > 1);
        // Any duplicate gives Sperre, even when entries are open or due. Otherwise one open or due
        // entry is enough for Warnung.
        var stufe = doppelteIds > 0
            ? "Sperre"
            : faellig > 0 || offen > 0 ? "Warnung"
                : "OK";
        // Within Warnung, due retries win over merely open deliveries when the action is chosen.
        var maßnahme = stufe switch
        {
            "Sperre" =>
                "Doppelte Paket-IDs bereinigen und Ausgangskorb vor dem Feldtest neu prüfen.",
            "Warnung" when faellig > 0 =>
                "Fällige Mesh-Wiederholungen nach Neustart kontrolliert auslösen oder abbrechen.",
            "Warnung" =>
                "Offene Mesh-Zustellungen nach Neustart beobachten und Route/ACK prüfen.",
            _ => "Neustartnachweis mit Feldtestbericht archivieren.",
        };
        return new MeshAusgangskorbNeustartPruefung(
            stufe,
            $"Mesh-Neustart: {eintraege.Count} gespeicherte Paketstatus, {offen} offen, {faellig} fällig, {zugestellt} zugestellt, {fehlgeschlagen} fehlgeschlagen, {doppelteIds} doppelte Paket-ID(s).",
            maßnahme,
            eintraege.Count,
            offen,
            faellig,
            zugestellt,
            fehlgeschlagen,
            doppelteIds);
    }
}
