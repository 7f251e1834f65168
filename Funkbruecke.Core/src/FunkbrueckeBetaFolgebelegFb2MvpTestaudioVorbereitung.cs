/*
 * Two immutable records carry data only. One is a test-audio preparation result with lock flags,
 * audio parameters, limits, point counts and a list of points. The other is a single numbered
 * test-run step. Neither record computes or validates anything.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Pruefpunkte and BlockierendePunkte are stored separately from Punkte, so nothing keeps them
/// consistent with the list. Record equality compares the Punkte list by reference, not by its
/// elements.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung(string Status, bool TestaudioVorbereitet, bool WiedergabeWeiterGesperrt, bool PttGesperrt, bool ProduktiverFb2TxWeiterGesperrt, string MvpModus, string AudioAusgang, string Audioformat, int AbtastrateHz, int SampleAnzahl, double DauerSekunden, double SpitzenwertGrenze, double EffektivwertGrenze, int Pruefpunkte, int BlockierendePunkte, string Kurzfassung, string Testaudiozeile, string NaechsteAktion, IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt> Punkte);

public sealed record FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt(int Nummer, string Handgriff, string Status, string Erwartung, string Nachweis, string NaechsteAktion);
