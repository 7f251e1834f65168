namespace Funkbruecke.Core.Kern;

/// <summary>Vorbereitungspunkt für die FB2-MVP-Audiotestausgabe.</summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
