/*
 * Measures how much of a shared channel a periodic link beacon takes up. Bewerte builds a sample
 * beacon with zero to two neighbours and encodes it with Fb2LinkBakeCodec. It then estimates the
 * beacon's airtime in the robust two-FSK mode and expresses that airtime as a percentage of the
 * beacon interval. BewerteNachbarzahlen runs Bewerte once per requested neighbour count with a
 * shared interval, so the results can be compared side by side.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Rechnet Link-Bake-Zusatzlast gegen Kanalkapazitaet und QSO-Reserve gegen.
/// </summary>
public static class Fb2LinkBakeFunklastBilanz
{
    /// <summary>Bewertet mehrere Nachbarzahlen mit gleichem Intervall.</summary>
    public static IReadOnlyList<Fb2LinkBakeFunklastSzenario> BewerteNachbarzahlen(
        IEnumerable<int> nachbarzahlen,
        int intervallMinuten = 5)
    {
        return nachbarzahlen
            .Select(nachbarn => Bewerte(nachbarn, intervallMinuten))
            .ToArray();
    }

    /// <summary>Bewertet eine Link-Bake anhand von Nachbarzahl und Bake-Intervall.</summary>
    public static Fb2LinkBakeFunklastSzenario Bewerte(int nachbarn, int intervallMinuten = 5)
    {
        // The sample beacon has only two neighbour entries, so larger counts are capped at two and
        // negative counts give an empty list. The interval is held between one and sixty minutes,
        // which also keeps the division below away from zero.
        nachbarn = Math.Clamp(nachbarn, 0, 2);
        intervallMinuten = Math.Clamp(intervallMinuten, 1, 60);

        var bake = ErzeugeMessBake(nachbarn);
        var rahmen = Fb2LinkBakeCodec.Kodiere(bake);
        var airtime = Fb2AirtimeSchaetzer.SchaetzeText(rahmen, Fb2UebertragungsModus.ZweiFskRobust);
        var intervallSekunden = intervallMinuten * 60.0;
        // This is the share of the interval spent transmitting. For example, 6 s of airtime every
        // 5 minutes gives 6 / 300 * 100 = 2 %, which lands in the OK band. Above 8 % the beacon is
        // marked as too heavy for normal QSO traffic.
        var kanalanteil = airtime.Sekunden / intervallSekunden * 100.0;
        var reserve = Math.Max(0, 100.0 - kanalanteil);
        var bewertung = kanalanteil switch
        {
            <= 4.0 => "OK: kompakte FB2L-Bake lässt sehr viel Reserve für QSO und Weiterleitung.",
            <= 8.0 => "Warnung: Bake bleibt nutzbar, sollte aber nicht dichter geplant werden.",
            _ => "Sperre: Bake-Last ist für normalen QSO-Betrieb zu hoch."
        };

        return new Fb2LinkBakeFunklastSzenario(
            nachbarn,
            rahmen.Length,
            Encoding.UTF8.GetByteCount(rahmen),
            airtime.Sekunden,
            intervallMinuten,
            kanalanteil,
            reserve,
            bewertung);
    }

    /// <summary>
    /// Neighbours are taken from the front of the fixed list, so a count of one always uses the
    /// first entry and results repeat exactly between runs.
    /// </summary>
    private static Fb2LinkBake ErzeugeMessBake(int nachbarn)
    {
        var nachbarlisten = new[]
        {
            new Fb2LinkBakeNachbar("DL1ABC", Fb2UebertragungsModus.ZweiFskRobust, Fb2UebertragungsModus.ZweiFskRobust, 92, 420, 18),
            new Fb2LinkBakeNachbar("N1CALL", Fb2UebertragungsModus.VierFsk, Fb2UebertragungsModus.ZweiFskRobust, 87, 610, 42)
        };
        return new Fb2LinkBake(
            "N0CALL/P",
            1,
            new DateTimeOffset(2026, 6, 20, 12, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(),
            300,
            Fb2UebertragungsModus.VierFsk,
            Fb2UebertragungsModus.ZweiFskRobust,
            Fb2UebertragungsModus.ZweiFskRobust,
            Fb2UebertragungsModus.ZweiFskRobust,
            4,
            470,
            nachbarlisten.Take(nachbarn).ToArray(),
            "0.9.301");
    }
}

/// <summary>Ergebnis einer Bake-zu-Funklast-Bewertung fuer eine Nachbarzahl.</summary>
public sealed record Fb2LinkBakeFunklastSzenario(
    int Nachbarn,
    int Zeichen,
    int NutzdatenBytes,
    double BakeSekunden,
    int IntervallMinuten,
    double KanalanteilProzent,
    double QsoReserveProzent,
    string Bewertung);
