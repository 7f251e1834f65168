/*
 * Protocol maturity, freeze-decision and compatibility states, each with explicit integer values.
 */
namespace Funkbruecke.Core.Kern;
 
/// <summary>
/// Produktiv is 0, so an unset status reads as productive.
/// </summary>
public enum ProtokollBetriebsstatus : int
{
    Produktiv = 0,
    Arbeitsfassung = 1,
    Labor = 2,
    Geplant = 3,
}

public enum ProtokollEinfrierEntscheidungStatus : int
{
    Eingefroren = 0,
    Feldtestoffen = 1,
    LaborGesperrt = 2,
    Altbestand = 3,
}

public enum ProtokollKompatibilitaetsStatus : int
{
    Erlaubt = 0,
    Beobachten = 1,
    Gesperrt = 2,
}
