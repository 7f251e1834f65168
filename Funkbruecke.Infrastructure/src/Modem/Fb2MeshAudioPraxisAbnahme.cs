namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// A-B-C mesh practice acceptance: verdict, the round trip it was judged on and its check points.
/// </summary>
public sealed record Fb2MeshAudioPraxisAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2MeshAudioRundlaufErgebnis Rundlauf,
    IReadOnlyList<Fb2MeshAudioPraxisAbnahmePunkt> Punkte);
