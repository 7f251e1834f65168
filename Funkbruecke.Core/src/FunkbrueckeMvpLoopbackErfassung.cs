/*
 * Declares two immutable records that only carry loopback capture results as data; they hold no
 * logic, so every flag, count and text is set by whoever constructs them.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte by list reference, so equal but separately built point lists
/// make two results unequal.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(
    string Status,
    bool GeraeteLoopbackBereit,
    bool LoopbackErfasst,
    bool AudioEingangAktiv,
    bool HfPfadGetrennt,
    bool PttGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string LoopbackKennung,
    string AudioAusgang,
    int ErwarteteSamples,
    int ErfassteSamples,
    int Symbolfenster,
    ushort LoopbackPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Loopbackzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt> Punkte);
/// <summary>
/// Holds one numbered check entry as plain text fields, without validating Nummer or Status.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopbackpunkt(int Nummer, string Bereich, string Status, string Nachweis, string Freigabe, string NaechsteAktion)
{
}
