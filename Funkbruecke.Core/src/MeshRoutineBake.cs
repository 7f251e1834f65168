/*
 * Classifies a requested packet type into a rule that says whether it is the routine beacon and
 * whether it may be sent automatically. Bewerte trims the input and compares it
 * case-insensitively. Only the compact FB2L beacon type gets both flags set; three mesh and status
 * names are marked diagnosis only; any other input is marked as no beacon job.
 */
namespace Funkbruecke.Core.Kern;

/// Entscheidet, welche Mesh-/FB2L-Pakete im automatischen Routineverkehr gesendet werden dürfen.
public sealed record MeshRoutineBakeRegel(string Typ, bool IstRoutineBake, bool DarfAutomatischSenden, string Status, string Begruendung);

public static class MeshRoutineBakeRegeln
{
    /// Die einzige im automatischen Routineverkehr aktivierte Bake-Form.
    public const string KompakteRoutineBakeTyp = "FB2L-Bake";

    public static MeshRoutineBakeRegel Bewerte(string typ)
    {
        var normiert = (typ ?? string.Empty).Trim();
        // The returned Typ is the constant rather than the input, so an input such as "fb2l-bake"
        // comes back in the constant's spelling.
        if (normiert.Equals(KompakteRoutineBakeTyp, StringComparison.OrdinalIgnoreCase))
            return new(KompakteRoutineBakeTyp, true, true, "Routine erlaubt", "Kompakte FB2L-Link-Baken sind der einzige automatische Routine-Bake-Pfad.");

        if (normiert.Equals("Mesh-Bake", StringComparison.OrdinalIgnoreCase) ||
            normiert.Equals("Mesh-Status", StringComparison.OrdinalIgnoreCase) ||
            normiert.Equals("Status", StringComparison.OrdinalIgnoreCase))
            return new(string.IsNullOrWhiteSpace(normiert) ? "Mesh-Status" : normiert, false, false, "Nur Diagnose",
                "Große Mesh-Statuspakete sind Empfangs-/Diagnosedaten und werden nicht als automatische Routine-Bake gesendet.");

        // Null, empty or whitespace-only input ends up here and is reported with the type
        // "unbekannt".
        return new(string.IsNullOrWhiteSpace(normiert) ? "unbekannt" : normiert, false, false, "Kein Bake-Auftrag",
            "Der Auftrag gehört nicht zum automatischen Mesh-Routineverkehr.");
    }
}
