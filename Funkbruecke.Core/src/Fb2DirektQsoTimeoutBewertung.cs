namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet, ob ein offenes Direkt-WAV-Testangebot aus Testinfrastruktur-Sicht faellig ist.
/// Die Klasse oeffnet niemals den FB-FT-Sendeschluessel. Sie trifft keine
/// Schluesselentscheidung und ersetzt keine menschliche OPERATOR_QTC-Freigabe.
/// </summary>
public sealed record Fb2DirektQsoTimeoutBewertung(
    bool IstFaellig,
    TimeSpan Restzeit,
    string Status,
    string Detail);
