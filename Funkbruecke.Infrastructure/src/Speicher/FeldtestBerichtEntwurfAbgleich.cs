/*
 * Decides whether the draft being edited differs from its last saved state, checking the
 * field-test notes and the field-team notes separately with the types' own inequality operator. If
 * either saved value is null, the matching default becomes the basis, so a never-saved draft still
 * equal to its defaults counts as unchanged.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public static class FeldtestBerichtEntwurfAbgleich
{
    public static bool HatUngespeicherteAenderungen(
        FunkbrueckeFeldtestNotizen aktuelleNotizen,
        FunkbrueckeFeldtestNotizen gespeicherteNotizen,
        FunkbrueckeFeldtestNotizen standardNotizen)
    {
        // Callers without field-team notes land here: empty notes stand in as current and default,
        // and the saved value is null.
        return HatUngespeicherteAenderungen(
            aktuelleNotizen,
            gespeicherteNotizen,
            standardNotizen,
            new FunkbrueckeFeldteamNotizen(string.Empty, string.Empty, string.Empty, string.Empty),
            null,
            new FunkbrueckeFeldteamNotizen(string.Empty, string.Empty, string.Empty, string.Empty));
    }

    public static bool HatUngespeicherteAenderungen(
        FunkbrueckeFeldtestNotizen aktuelleNotizen,
        FunkbrueckeFeldtestNotizen gespeicherteNotizen,
        FunkbrueckeFeldtestNotizen standardNotizen,
        FunkbrueckeFeldteamNotizen aktuelleFeldteam,
        FunkbrueckeFeldteamNotizen gespeicherteFeldteam,
        FunkbrueckeFeldteamNotizen standardFeldteam)
    {
        var vergleichsbasis = gespeicherteNotizen ?? standardNotizen;
        var feldteam = gespeicherteFeldteam ?? standardFeldteam;
        return aktuelleNotizen != vergleichsbasis || aktuelleFeldteam != feldteam;
    }
}
