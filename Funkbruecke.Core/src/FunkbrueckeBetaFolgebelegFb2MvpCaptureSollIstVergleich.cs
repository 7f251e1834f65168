namespace Funkbruecke.Core.Kern;

/// <summary>
/// Feste FT-991A-Geräteabnahmepunkte für den FB2-MVP-Stand.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheckpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);

/// <summary>
/// Soll/Ist-Vergleich nach echtem FT-991A-RX-Capture.
/// Der Vergleich ist eine lokale Transparenzprüfung und gibt FB2-MVP-TX nicht frei.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich(
    string Status,
    bool VergleichBereit,
    bool DauerPassend,
    bool SamplesPassend,
    bool RxPassend,
    bool ProduktiverFb2TxWeiterGesperrt,
    string VergleichKennung,
    int SollSamples,
    int IstSamples,
    double SollDauerSekunden,
    double IstDauerSekunden,
    double DauerAbweichungSekunden,
    int SampleAbweichung,
    ushort VergleichPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Vergleichszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleichspunkt> Punkte);
