/*
 * Declares three immutable positional records that hold data but no logic; the form record holds a
 * list of field records.
 */
namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// The counts are passed in separately from Punkte, and the constructor does not check that
    /// they match the list.
    /// </summary>
    public sealed record FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag(
        DateTimeOffset ErstelltAm,
        string Status,
        bool RueckmeldungVorbereitet,
        int AnzahlPunkte,
        int BlockierendePunkte,
        string Kurzfassung,
        string Rueckmeldezeile,
        string Nachlaufziel,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufRueckmeldepunkt> Punkte);

    /// <summary>
    /// Record equality compares all eight values, so two fields with equal Nummer but different
    /// text are unequal.
    /// </summary>
    public sealed record FunkbrueckeBetaFeldversuchStartlaufErfassungsfeld(
        int Nummer,
        string Feld,
        string Status,
        string Pflichtwert,
        string Beispiel,
        string Eingabehinweis,
        bool Pflichtfeld,
        bool Blockierend);

    /// <summary>
    /// The field counts are supplied by the caller, not computed from Felder.
    /// </summary>
    public sealed record FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen(
        DateTimeOffset ErstelltAm,
        string Status,
        bool BogenBereit,
        int AnzahlFelder,
        int Pflichtfelder,
        int BlockierendeFelder,
        string Kurzfassung,
        string Formularzeile,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufErfassungsfeld> Felder);
}
