using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>Freigabeprüfung für den FB2-MVP-Einzeltest (kein PTT/TX).</summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe(
    string Status,
    bool FreigabemaskeBereit,
    bool LokaleAudioausgabeWeiterGesperrt,
    bool PttGesperrt,
    bool CatPttGesperrt,
    bool SendemotorGesperrt,
    bool NotAusBestaetigungErforderlich,
    bool PegelgrenzenBelegt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string MvpModus,
    string AudioAusgang,
    string Audioformat,
    int AbtastrateHz,
    int SampleAnzahl,
    double DauerSekunden,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Freigabezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt> Punkte);
