using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eine genau ausgewiesene Stufe der lokalen Produktivkette.
/// </summary>
public sealed record Fb2MeshProduktivKettePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Geschlossene lokale Kette von Server-Eingabe bis Clientausgabe.
/// Die Vier-Stationen-Abnahme bleibt eigenstaendig und wird mitgefuehrt.
/// </summary>
public sealed record Fb2MeshProduktivKetteAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2MeshVierStationenAbnahme VierStationen,
    bool AudioIoBereit,
    IReadOnlyList<Fb2MeshProduktivKettePunkt> Punkte);
