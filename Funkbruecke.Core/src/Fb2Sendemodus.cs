using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zentrale Entscheidung für Senden/Empfangen: MVP-Pfad bleibt FB2, Mesh ist BAKE,
/// Kommunikationspartner können einen Modus vereinbaren.
/// </summary>
public sealed record Fb2SendemodusEntscheidungsLage(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2MvpModusStrategie Strategie,
    IEnumerable<Fb2UebertragungsModus> TechnischUnterstuetzteModi,
    string Zielstation,
    Fb2UebertragungsModus? AusgehandelterHinwegModus = null,
    bool IstMeshBake = false,
    bool IstModusProbe = false);

/// <summary>
/// Modus is the chosen transmit mode and RueckfallModus is the fallback mode. IstAusgehandelt is
/// set when the mode was agreed with the partner station.
/// </summary>
public sealed record Fb2SendemodusEntscheidung(
    bool Erfolgreich,
    Fb2UebertragungsModus Modus,
    Fb2UebertragungsModus RueckfallModus,
    bool IstAusgehandelt,
    string Quelle,
    string Begruendung,
    string Anzeige);
