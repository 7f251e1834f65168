namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertung der im Nachweisfeld enthaltenen FB2-Paketwerte.
/// <c>IstVollstaendig</c> beschreibt ausschließlich das Format.
/// Es erzeugt keine Funkstrecke und keinen Mesh-Befund.
/// </summary>
public sealed record Fb2FeldnachweisBewertung(
    bool IstVollstaendig,
    bool IstMeshTauglich,
    string Status,
    string Detail,
    string NaechsteAktion);
