/*
 * Holds a send job's rank, class and reason, plus a joined display text.
 */
namespace Funkbruecke.Core.Kern;

public sealed record SendeauftragPrioritaet(int Rang, string Klasse, string Begruendung)
{
    public string AnzeigeText => Klasse + ": " + Begruendung;
}
