namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bildet die lokalen Freigabebedingungen für eine spätere echte FB2-Geräteprüfung ab.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(
    string Status,
    bool GeraetepruefungBereit,
    bool AudioAusgangGewaehlt,
    bool AudioEingangGewaehlt,
    bool CatVerbindungErkannt,
    bool PttGesperrt,
    bool HfAusgangGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string AudioAusgang,
    string AudioEingang,
    string CatStatus,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Geraetezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungspunkt> Punkte);
