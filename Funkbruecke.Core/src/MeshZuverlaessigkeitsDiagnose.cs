/*
 * Estimates how much of each interval the periodic mesh status packets from many stations would
 * occupy on air, and rates the load as a scenario with a status. BewerteNetzgroessen runs Bewerte
 * once for each station count, using shared default parameters.
 */
namespace Funkbruecke.Core.Kern;

/// Eine reine Funklast-Schätzung für einen dichten Bereich mit vielen Stationen.
public static class MeshFunklastBilanz
{
    public static IReadOnlyList<MeshFunklastSzenario> BewerteNetzgroessen(IReadOnlyList<int> stationen,
        int direkteNachbarnJeStation = 3, int topologieLinksJeBake = 2, int intervallMinuten = 5) =>
        stationen.Select(anzahl => Bewerte(anzahl, direkteNachbarnJeStation, topologieLinksJeBake, intervallMinuten)).ToArray();

    public static MeshFunklastSzenario Bewerte(int stationen, int direkteNachbarnJeStation, int topologieLinksJeBake, int intervallMinuten)
    {
        // Out-of-range inputs are clamped rather than rejected: 0 stations count as 1, and a
        // 120-minute interval counts as 60.
        stationen = Math.Clamp(stationen, 1, 200);
        direkteNachbarnJeStation = Math.Clamp(direkteNachbarnJeStation, 0, 6);
        topologieLinksJeBake = Math.Clamp(topologieLinksJeBake, 0, 8);
        intervallMinuten = Math.Clamp(intervallMinuten, 1, 60);
        var nutzdaten = SchaetzeMeshStatusBytes(direkteNachbarnJeStation, topologieLinksJeBake);
        var airtime = Fb2AirtimeSchaetzer.SchaetzeNutzdaten(nutzdaten, Fb2UebertragungsModus.ZweiFskRobust, 24, 96);
        var intervallSek = intervallMinuten * 60d;
        // This is the combined load of all stations as a share of one interval. For example, 10
        // stations at 3 s each over 300 s give 10 %.
        var prozent = stationen * airtime.Sekunden / intervallSek * 100d;
        var rest = Math.Max(0d, 100d - prozent);
        // The total airtime of all stations is divided by 4.8 and rounded up, then clamped to
        // 1..240 when the result is built.
        var minuten = (int)Math.Ceiling(stationen * airtime.Sekunden / 4.8);
        // A load of up to 8 % is OK, a load above 8 % and up to 15 % is a warning, and anything
        // higher is blocked. A load of 10 % yields "Warnung".
        var status = prozent <= 8 ? "OK" : prozent <= 15 ? "Warnung" : "Sperre";
        return new(stationen, direkteNachbarnJeStation, topologieLinksJeBake, intervallMinuten,
            Math.Clamp(minuten, 1, 240), nutzdaten, airtime.Sekunden, prozent, rest, status);
    }

    /// <summary>
    /// With the defaults of 3 neighbours and 2 links this gives 186 + 102 + 84 = 372 bytes.
    /// </summary>
    private static int SchaetzeMeshStatusBytes(int direkteNachbarnJeStation, int topologieLinksJeBake)
        => 186 + direkteNachbarnJeStation * 34 + topologieLinksJeBake * 42;
}

/// Eine kompakte Einschätzung mehrerer gleichzeitig bekannter Stationen.
public sealed record MeshMehrstationsDiagnose(
    int GueltigeLinks,
    int AbgelaufeneLinks,
    int SchwacheLinks,
    int ErreichbareStationen,
    string Status,
    string Meldung,
    string NaechsteAktion);
