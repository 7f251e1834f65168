using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
///     Technischer Systemtest-Nachweis ueber alle explizit auswaehlbaren Uebertragungsmodi.
/// </summary>
public sealed record Fb2KernmodusAutomatikMatrix(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2KernmodusAutomatikMatrixPunkt> Punkte);

/// <summary>
///     Einzelner Nachweis fuer einen Uebertragungsmodus im Systemtest-Commander.
/// </summary>
public sealed record Fb2KernmodusAutomatikMatrixPunkt(
    Fb2UebertragungsModus Modus,
    string ModusName,
    string Status,
    bool DirektEndeZuEndeOk,
    bool AutoOkRueckwegOk,
    bool MeshHinRueckwegOk,
    string Nachweis,
    string NaechsteAktion);
