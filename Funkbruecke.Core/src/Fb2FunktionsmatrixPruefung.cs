/*
 * Builds a per-mode release matrix by combining fixed mode lists, the profile catalog and optional
 * productive-evidence records. ErzeugeMitNachweisen merges the evidence per mode, builds one row
 * per catalog mode through ErzeugeZeile, and then counts and summarises the rows. ErzeugeZeile
 * derives the lab, direct and mesh status from list membership. It raises a status to Produktiv
 * only when the evidence allows it, then fills in the profile flags, the assessment text and the
 * next-action text. No state is shared beyond the three read-only mode arrays.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Leitet aus Betriebsprofil-Katalog und gemessenen Produktivnachweisen eine ehrliche
/// FB2-Freigabestufe pro Übertragungsmodus ab.
/// </summary>
public static class Fb2FunktionsmatrixPruefung
{
    /// <summary>
    /// Modes on this list get lab status Labor; every other mode gets Gesperrt. Modes outside the
    /// two automation lists can still show Labor for direct and mesh, but only when they appear
    /// here.
    /// </summary>
    private static readonly Fb2UebertragungsModus[] LaborAudioModi =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
        Fb2UebertragungsModus.ZweiunddreissigMfsk,
        Fb2UebertragungsModus.VierundsechzigMfsk,
        Fb2UebertragungsModus.OfdmRobust,
        Fb2UebertragungsModus.OfdmNormal,
        Fb2UebertragungsModus.OfdmSchnell,
    ];

    // 64-MFSK ist nur als Laborpfad vorgesehen und noch nicht in die
    // automatischen Direkt-/Mesh-Auswahlpolitiken aufgenommen.
    private static readonly Fb2UebertragungsModus[] DirektAutomatikModi =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
        Fb2UebertragungsModus.ZweiunddreissigMfsk,
    ];

    /// <summary>
    /// Only these four modes can become Produktiv for mesh. The direct and the mesh status must
    /// both be Produktiv for a row to count in direktProduktiv, so no mode outside this list can
    /// ever be counted there.
    /// </summary>
    private static readonly Fb2UebertragungsModus[] MeshAutomatikModi =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
    ];

    /// <summary>
    /// Without evidence, no row can reach Produktiv, so direktProduktiv is always 0 and the "no
    /// mode fully productive" texts are chosen.
    /// </summary>
    public static Fb2Funktionsmatrix Erzeuge()
    {
        return ErzeugeMitNachweisen([]);
    }

    /// <summary>
    /// A null sequence is treated as empty.
    /// </summary>
    public static Fb2Funktionsmatrix ErzeugeMitNachweisen(
        IEnumerable<Fb2ModusProduktivNachweis> nachweise)
    {
        // Records for the same mode are merged by OR-ing each flag, so the flags can come from
        // different records. For example, one record with a confirmed direct QSO and another with
        // field evidence together allow direct Produktiv. Sources are joined with ", " after blank
        // entries are dropped and duplicates are removed ignoring case.
        Dictionary<Fb2UebertragungsModus, Fb2ModusProduktivNachweis> nachweisListe =
            (nachweise ?? [])
            .GroupBy(nachweis => nachweis.Modus)
            .ToDictionary(
                gruppe => gruppe.Key,
                gruppe => new Fb2ModusProduktivNachweis(
                    gruppe.Key,
                    gruppe.Any(nachweis => nachweis.DirektQsoBestaetigt),
                    gruppe.Any(nachweis => nachweis.MeshHopBestaetigt),
                    gruppe.Any(nachweis => nachweis.FeldnachweisVorhanden),
                    string.Join(
                        ", ",
                        gruppe.Select(nachweis => nachweis.Quelle)
                            .Where(quelle => !string.IsNullOrWhiteSpace(quelle))
                            .Distinct(StringComparer.OrdinalIgnoreCase)))
            );

        // Rows follow catalog order sorted by raw bit rate, with ties broken by bits per symbol.
        // Modes without merged evidence are passed null.
        var zeilen = Fb2ModusKatalog.Alle
            .OrderBy(definition => definition.RohbitrateBitProSekunde)
            .ThenBy(definition => definition.BitsProSymbol)
            .Select(definition => ErzeugeZeile(
                definition,
                nachweisListe.TryGetValue(definition.Modus, out Fb2ModusProduktivNachweis? nachweis)
                    ? nachweis
                    : null))
            .ToArray();

        // This counts rows where both the direct and the mesh status are Produktiv, not direct
        // alone.
        int direktProduktiv = zeilen.Count(zeile =>
            zeile.DirektAutomatik == Fb2FunktionsStatus.Produktiv &&
            zeile.MeshAutomatik == Fb2FunktionsStatus.Produktiv);
        // This counts rows where either status compares at or above Bereit. Because of the >=
        // comparison, rows that are already Produktiv are included as well.
        int meshProduktiv = zeilen.Count(zeile =>
            zeile.DirektAutomatik >= Fb2FunktionsStatus.Bereit ||
            zeile.MeshAutomatik >= Fb2FunktionsStatus.Bereit);
        int labor = zeilen.Count(zeile => zeile.LaborAudio >= Fb2FunktionsStatus.Labor);
        // Whether any row is fully productive selects both this summary and the next-step text
        // below.
        string gesamtbewertung = direktProduktiv > 0
            ? $"FB2-Funktionsmatrix: {direktProduktiv} Modus/Modi produktiv, {meshProduktiv} bereit, {labor} im Labor."
            : $"FB2-Funktionsmatrix: noch kein Modus vollständig produktiv; {meshProduktiv} bereit, {labor} im Labor.";
        string nachste = direktProduktiv > 0
            ? "Produktive Modi mit echter Gegenstation prüfen und Feldnachweis speichern."
            : "Direkt- und Mesh-Automatik bis mindestens 8-FSK gemeinsam in der Praxis freigeben.";

        return new Fb2Funktionsmatrix(
            zeilen,
            direktProduktiv,
            meshProduktiv,
            labor,
            gesamtbewertung,
            nachste);
    }

    private static Fb2ModusFunktionszeile ErzeugeZeile(
        Fb2ModusDefinition definition,
        Fb2ModusProduktivNachweis? nachweis)
    {
        Fb2UebertragungsModus modus = definition.Modus;
        Fb2FunktionsStatus labor = LaborAudioModi.Contains(modus)
            ? Fb2FunktionsStatus.Labor
            : Fb2FunktionsStatus.Gesperrt;
        // For example, 32-MFSK is Bereit here but only Labor for mesh, and 64-MFSK is Labor for
        // both.
        Fb2FunktionsStatus direkt = DirektAutomatikModi.Contains(modus)
            ? Fb2FunktionsStatus.Bereit
            : labor >= Fb2FunktionsStatus.Labor
                ? Fb2FunktionsStatus.Labor
                : Fb2FunktionsStatus.Gesperrt;
        Fb2FunktionsStatus mesh = MeshAutomatikModi.Contains(modus)
            ? Fb2FunktionsStatus.Bereit
            : labor >= Fb2FunktionsStatus.Labor
                ? Fb2FunktionsStatus.Labor
                : Fb2FunktionsStatus.Gesperrt;

        // Promotion needs a confirmed direct QSO, field evidence and a current status of Bereit. A
        // mode outside DirektAutomatikModi therefore stays below Produktiv whatever evidence it
        // has.
        if (nachweis is not null &&
            nachweis.DirektQsoBestaetigt &&
            nachweis.FeldnachweisVorhanden &&
            direkt == Fb2FunktionsStatus.Bereit)
        {
            direkt = Fb2FunktionsStatus.Produktiv;
        }

        // The same rule applies for mesh, using the mesh-hop flag against MeshAutomatikModi.
        if (nachweis is not null &&
            nachweis.MeshHopBestaetigt &&
            nachweis.FeldnachweisVorhanden &&
            mesh == Fb2FunktionsStatus.Bereit)
        {
            mesh = Fb2FunktionsStatus.Produktiv;
        }

        bool ssb = Fb2BetriebsprofilKatalog.IstModusErlaubt(
            Fb2Betriebsprofil.SsbSchmal,
            modus);
        // FM counts as allowed if either the normal or the wide lab FM profile permits the mode.
        bool fm = Fb2BetriebsprofilKatalog.IstModusErlaubt(
                      Fb2Betriebsprofil.FmNormal,
                      modus)
                  || Fb2BetriebsprofilKatalog.IstModusErlaubt(
                      Fb2Betriebsprofil.FmBreitLabor,
                      modus);

        string bewertung = ErzeugeBewertung(
            labor, direkt, mesh, ssb, fm, nachweis);
        string aktion = ErzeugeNaechsteAktion(
            labor, direkt, mesh, nachweis);

        return new Fb2ModusFunktionszeile(
            modus,
            definition.AnzeigeName,
            definition.GeschaetzteBandbreiteHz,
            definition.RohbitrateBitProSekunde,
            ssb,
            fm,
            labor,
            direkt,
            mesh,
            bewertung,
            aktion);
    }

    private static string ErzeugeBewertung(
        Fb2FunktionsStatus labor,
        Fb2FunktionsStatus direkt,
        Fb2FunktionsStatus mesh,
        bool ssb,
        bool fm,
        Fb2ModusProduktivNachweis? nachweis)
    {
        // SSB takes precedence, so a mode allowed for SSB is labelled "SSB/FM" even when no FM
        // profile permits it.
        string profil = ssb
            ? "SSB/FM"
            : fm
                ? "FM/Labor"
                : "Profil gesperrt";
        string nachweisText = nachweis is null
            ? "keine Produktivnachweise"
            : $"Nachweis Direkt={nachweis.DirektQsoBestaetigt}, Mesh={nachweis.MeshHopBestaetigt}, Feld={nachweis.FeldnachweisVorhanden}";
        return $"{profil}; Labor {labor}, Direkt {direkt}, Mesh {mesh}; {nachweisText}.";
    }

    /// <summary>
    /// The checks run in order and the first match wins.
    /// </summary>
    private static string ErzeugeNaechsteAktion(
        Fb2FunktionsStatus labor,
        Fb2FunktionsStatus direkt,
        Fb2FunktionsStatus mesh,
        Fb2ModusProduktivNachweis? nachweis)
    {
        if (direkt == Fb2FunktionsStatus.Produktiv &&
            mesh == Fb2FunktionsStatus.Produktiv)
        {
            return "Modus produktiv nutzbar halten, Feldnachweise regelmäßig erneuern und Fehlerquote überwachen.";
        }

        // This check comes before the Bereit checks. Any mode with evidence but no field proof
        // gets this advice, whatever its status.
        if (nachweis is not null && !nachweis.FeldnachweisVorhanden)
        {
            return "Feldnachweis speichern, bevor der Modus produktiv freigegeben wird.";
        }

        if (direkt == Fb2FunktionsStatus.Bereit && mesh == Fb2FunktionsStatus.Bereit)
        {
            return "Direkt- und Mesh-Feldtest mit echter Gegenstation durchführen.";
        }

        // This is reached when direct is Bereit but mesh is not, as with 32-MFSK whose mesh status
        // is Labor.
        if (direkt == Fb2FunktionsStatus.Bereit)
        {
            return "Mesh-Automatik und Mehrhop-Rückweg für diesen Modus nachziehen.";
        }

        // Only the lab status decides between the last two texts.
        return labor == Fb2FunktionsStatus.Labor
            ? "Laborpfad stabilisieren, danach für Direkt-/Mesh-Automatik freigeben."
            : "Modus erst implementieren oder bewusst gesperrt lassen.";
    }
}
