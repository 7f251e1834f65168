/*
 * Immutable record holding one history entry as flat values; as a record, two entries with equal
 * field values compare equal.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The last five strings default to empty, so callers may omit them; BilanzPruefsumme is declared
/// nullable.
/// </summary>
public sealed record Fb2SchmalbandRxWavPruefberichtHistorieEintrag(
    DateTimeOffset ErstelltAm,
    string ProtokollId,
    string ProfilKurzname,
    string AudioAufnahmeId,
    string PruefberichtStatus,
    ushort ProtokollPruefsumme,
    bool PruefberichtGueltig,
    bool HatWiederanalyse,
    string VergleichPrioritaet,
    string VergleichAuffaelligkeit,
    string VergleichStatus,
    ushort? BilanzPruefsumme,
    string NaechsteAktion,
    string FeldserienKennung = "",
    string Gegenstation = "",
    string Testort = "",
    string Frequenz = "",
    string Betriebsart = "");
