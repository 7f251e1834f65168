/*
 * Declares three sealed records that only hold data, with value equality and no logic: one input
 * situation, one resulting decision, and one named check item with a boolean result.
 */
using System;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The last four parameters have defaults, so callers may omit them: 15 minutes minimum spacing,
/// zero random offset, no confirmed return-path mode (null) and one hop.
/// </summary>
public sealed record Fb2NachbarModusAushandlungsLage(
    string EigeneStation,
    string NachbarStation,
    Fb2UebertragungsModus EigenerProfilMaximalModus,
    Fb2UebertragungsModus GemeldeterProfilMaximalModus,
    Fb2UebertragungsModus GemeldeterAktuellerModus,
    DateTimeOffset? LetzteAushandlung,
    DateTimeOffset Jetzt,
    bool KanalFrei,
    bool Fb1HorchfensterBereit,
    bool BereitsInWarteschlange,
    int MindestAbstandMinuten = 15,
    int ZufallsversatzSekunden = 0,
    Fb2UebertragungsModus? BestaetigterRueckwegModus = null,
    int HopAnzahl = 1);

/// <summary>
/// Every member is positional and required.
/// </summary>
public sealed record Fb2NachbarModusAushandlungsEntscheidung(
    bool SollProbeEinplanen,
    Fb2UebertragungsModus BakeModus,
    Fb2UebertragungsModus ProbeModus,
    Fb2UebertragungsModus AntwortModus,
    Fb2UebertragungsModus HoechsterGemeinsamerModus,
    TimeSpan AntwortTimeout,
    DateTimeOffset NaechstePruefung,
    string Status,
    string Detail,
    string NaechsteAktion);

public sealed record Fb2NachbarModusPraxisPunkt(
    string Name,
    bool Erfuellt,
    string Detail);
