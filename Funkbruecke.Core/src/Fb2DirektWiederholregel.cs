/*
 * Decides whether a repeat of a direct-mode FB2 sequence may be queued, counting attempts against
 * a limit. Bewerte first clamps both counters, then checks for an already queued repeat before the
 * limit. Because of that order, a ready job keeps its counter and is never reported as over the
 * limit.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2DirektWiederholLage(
    ushort Sequenznummer,
    int BisherigeWiederholungen,
    int MaximaleWiederholungen,
    bool AuftragBereitsBereit);

public sealed record Fb2DirektWiederholBewertung(
    Fb2DirektWiederholEntscheid Entscheid,
    bool DarfEinreihen,
    int NaechsteWiederholung,
    string Status,
    string Detail);

public static class Fb2DirektWiederholregel
{
    public static Fb2DirektWiederholBewertung Bewerte(Fb2DirektWiederholLage lage)
    {
        // A negative maximum becomes 0, and the count is clamped into 0..maximum. With maximum 3,
        // a count of 5 reads as 3 and a count of -1 as 0.
        var maximal = Math.Max(0, lage.MaximaleWiederholungen);
        var bisher = Math.Clamp(lage.BisherigeWiederholungen, 0, maximal);

        // An existing queued repeat wins over every other case and leaves NaechsteWiederholung at
        // the clamped count.
        if (lage.AuftragBereitsBereit)
        {
            return new Fb2DirektWiederholBewertung(
                Fb2DirektWiederholEntscheid.BereitsBereit,
                DarfEinreihen: false,
                NaechsteWiederholung: bisher,
                Status: $"Wiederholung Sequenz {lage.Sequenznummer} liegt bereits bereit.",
                Detail: $"Zähler bleibt bei {bisher}/{maximal}; die Sendeautomatik übernimmt den vorhandenen Auftrag.");
        }

        // This also catches every case with maximum 0, since the clamped count is then 0.
        if (bisher >= maximal)
        {
            return new Fb2DirektWiederholBewertung(
                Fb2DirektWiederholEntscheid.LimitErreicht,
                DarfEinreihen: false,
                NaechsteWiederholung: bisher,
                Status: $"Wiederholungslimit für Sequenz {lage.Sequenznummer} erreicht.",
                Detail: $"Keine weitere Wiederholung: {bisher}/{maximal} Versuche sind bereits vorgemerkt.");
        }

        // The returned number is the attempt about to be queued. For example, 1 earlier repeat
        // with maximum 3 gives "Versuch 2/3" and DarfEinreihen true.
        var naechste = bisher + 1;
        return new Fb2DirektWiederholBewertung(
            Fb2DirektWiederholEntscheid.Vorbereiten,
            DarfEinreihen: true,
            NaechsteWiederholung: naechste,
            Status: $"Wiederholung Sequenz {lage.Sequenznummer} vorbereiten.",
            Detail: $"Versuch {naechste}/{maximal}; gleiche Sequenz und gleicher Nutzdaten-CRC bleiben erhalten, der Modus darf robuster werden.");
    }
}
