/*
 * Immutable result of one automatic mesh assessment, holding the decision, the readiness flag, the
 * objects it rests on and the status texts for display.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2MeshAutomatikBewertung(
    Fb2MeshAutomatikEntscheid Entscheid,
    bool AuftragBereit,
    Fb2MeshUebertragungsPlan Plan,
    Fb2MeshFeldnachweisKopplung Feldnachweis,
    Fb2MeshFreigabeBewertung Freigabe,
    Fb2MeshAuftrag Auftrag,
    Fb2MeshWarteschlangenEintrag WarteschlangenEintrag,
    string Status,
    string Detail,
    string NaechsteAktion);
