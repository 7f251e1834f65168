/*
 * Decides whether a queue entry may be queued for FB2 mesh transmission, based on whether it
 * carries a field-proof reference. Bewerte returns a coupled flag with status, detail and
 * next-step texts. Entries whose type does not start with FB2-MESH pass without any reference.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2MeshWarteschlangenEintrag(
    string Typ,
    string Ziel,
    string Status,
    string RahmenText,
    bool AckErforderlich,
    ushort Sequenznummer,
    string FeldnachweisId = "",
    string FeldnachweisVerbindung = "",
    string FeldnachweisStatus = "");

public sealed record Fb2MeshWarteschlangenNachweisBewertung(
    bool IstGekoppelt,
    string Status,
    string Detail,
    string NaechsteAktion);

public static class Fb2MeshWarteschlangenNachweisPruefung
{
    public static Fb2MeshWarteschlangenNachweisBewertung Bewerte(Fb2MeshWarteschlangenEintrag eintrag)
    {
        ArgumentNullException.ThrowIfNull(eintrag);

        var id = !string.IsNullOrWhiteSpace(eintrag.FeldnachweisId);
        var verbindung = !string.IsNullOrWhiteSpace(eintrag.FeldnachweisVerbindung);
        // The prefix test ignores case, so a type of "fb2-mesh-x" counts as mesh. Non-mesh entries
        // pass even when both reference fields are empty.
        if (!eintrag.Typ.StartsWith("FB2-MESH", StringComparison.OrdinalIgnoreCase))
        {
            return new(
                true,
                "Warteschlangen-Nachweis: nicht für Mesh erforderlich.",
                "Der Auftrag ist kein FB2-Mesh-Auftrag.",
                "Normalen Sendepfad prüfen.");
        }

        // Both the ID and the connection must be non-blank, and whitespace alone counts as
        // missing. The detail text shows "fehlt" in place of each missing part.
        if (!id || !verbindung)
        {
            return new(
                false,
                "FB2-Mesh-Warteschlange gesperrt: Feldnachweisreferenz fehlt.",
                $"Auftrag {eintrag.Typ} an {eintrag.Ziel}, Sequenz {eintrag.Sequenznummer}, Nachweis-ID {(id ? eintrag.FeldnachweisId : "fehlt")}, Verbindung {(verbindung ? eintrag.FeldnachweisVerbindung : "fehlt")}.",
                "Passenden mesh-tauglichen Nachbar-Feldnachweis vor dem Einreihen koppeln.");
        }

        // FeldnachweisStatus is never checked and is appended as it is. An empty status leaves the
        // detail ending after the connection sentence.
        return new(
            true,
            "FB2-Mesh-Warteschlange mit Feldnachweis gekoppelt: " + eintrag.FeldnachweisId + ".",
            $"{eintrag.Typ} an {eintrag.Ziel}, Sequenz {eintrag.Sequenznummer}, Verbindung {eintrag.FeldnachweisVerbindung}. {eintrag.FeldnachweisStatus}",
            "Vor TX erneut Kanalprüfung, Horchfenster und Sendesicherheit prüfen.");
    }
}
