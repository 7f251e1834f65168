/*
 * Immutable records describe a message packet and the outcome of payload compression, pairing the
 * chosen codec with the byte counts before and after.
 */
namespace Funkbruecke.Core.Kern;

public sealed record NachrichtenPaket(
    Guid Id,
    PaketTyp Typ,
    PaketPrioritaet Prioritaet,
    string Absender,
    string Empfaenger,
    int Sequenznummer,
    DateTimeOffset Zeitstempel,
    string Nutzlast,
    string Pruefsumme,
    bool BestaetigungErforderlich);

public enum NutzdatenKompressionsart : byte
{
    Keine = 0,
    /// <summary>
    /// These byte values are written into the envelope header, so they must stay stable.
    /// </summary>
    Brotli = 1
}

public sealed record NutzdatenKompressionsErgebnis(
    NutzdatenKompressionsart Art,
    int OriginalBytes,
    int UebertrageneBytes,
    byte[] Daten)
{
    public bool IstKomprimiert => Art != NutzdatenKompressionsart.Keine;
}
